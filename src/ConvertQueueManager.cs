/*
 * Stores the queue of recordings to convert and upload through an Entity Framework context with
 * one table of ConvertQueueEntry rows. The table lives in a SQL Server Compact file under the
 * user's local application data folder. The static constructor points every context at that file
 * before first use. Each row holds the file's name and path, the transfer times, bandwidth, retry
 * count and status. Non-mapped properties turn status and bandwidth into the text that the viewer
 * grid binds to.
 */
using System;
using System.Windows.Forms;
using System.Data.Entity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Infrastructure;

namespace CloudRecorderClient
{
    public class ConvertQueueManager : DbContext
    {
        /// <summary>
        /// ConvertQueueEntryのオブジェクト群を作る。
        /// </summary>
        public DbSet<ConvertQueueEntry> ConvertQueueEntries { get; set; }

        static ConvertQueueManager()
        {
            string path = Application.LocalUserAppDataPath;

            // The connection factory is process-wide, so it is set in the static constructor,
            // before any context opens. The file is VTUploader.sdf in
            // Application.LocalUserAppDataPath.
            Database.DefaultConnectionFactory = new SqlCeConnectionFactory("System.Data.SqlServerCe.4.0", "", string.Format("Data Source={0}\\VTUploader.sdf", path));

            // When the entity model no longer matches the database, the whole file is dropped and
            // recreated, so every queued entry is lost on such a change.
            Database.SetInitializer<ConvertQueueManager>(new DropCreateDatabaseIfModelChanges<ConvertQueueManager>());
        }
    }

    /// <summary>
    /// 変換キューに入るエントリ
    /// </summary>
    public class ConvertQueueEntry
    {
        /// <summary>
        /// エントリのID
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// 録音ファイルにつけられている通話情報付きファイル名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 録音ファイルのパス
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// マシンに録音ファイルが発見された日時
        /// </summary>
        public DateTime? Found { get; set; }

        /// <summary>
        /// 転送が開始された日時
        /// </summary>
        public DateTime? TransferBeginAt { get; set; }

        /// <summary>
        /// 転送が完了した日時
        /// </summary>
        public DateTime? TransferEndAt { get; set; }

        /// <summary>
        /// 実効帯域
        /// </summary>
        public double ActualBandwidth { get; set; }

        /// <summary>
        /// 転送を試みた回数
        /// </summary>
        public int RetryTime { get; set; }

        /// <summary>
        /// アップロードされたファイルのDBID
        /// </summary>
        public int? UploadedFileId { get; set; }

        /// <summary>
        /// EntityFmaworkがEnumを直接保存できないのでワークアラウンド
        /// </summary>
        public int StatusValue { get; set; }

        /// <summary>
        /// ステータス
        /// </summary>
        [NotMapped]
        public ConvertQueueStatusEnum Status 
        {
            get
            {
                // Casts the stored int straight back, so a value that is not defined in the enum
                // still converts without error.
                return (ConvertQueueStatusEnum)StatusValue;
            }
            set
            {
                // Only StatusValue is persisted, so setting Status is the change that SaveChanges
                // stores.
                StatusValue = (int)value;
            }
        }

        /// <summary>
        /// 画面表示用
        /// </summary>
        [NotMapped]
        public String ActualBandwidthText 
        {
            get
            {
                // Zero or negative bandwidth shows as an empty cell.
                if (ActualBandwidth > 0)
                {
                    // Divides by 1024 and keeps one decimal place; for example, 153600 gives
                    // "150.0kbps".
                    return String.Format("{0:F1}kbps", (ActualBandwidth / 1024));
                }

                return "";
            }
        }

        [NotMapped]
        public String StatusText
        {
            get
            {
                return Status.ToAliasName();
            }
        }

        public String Log { get; set; }

        public String CallerIdName { get; set; }

        public String CallerIdNumber { get; set; }

        public String AccountName { get; set; }

        public String ComputerUser { get; set; }

        public int Length { get; set; }

        public DateTime Recorded { get; set; }
    }
}
