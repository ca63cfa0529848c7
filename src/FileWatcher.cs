using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Security.Cryptography;
using CloudRecorderClient.Properties;
using System.Timers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Drawing.Design;

namespace CloudRecorderClient
{
    /// <summary>
    /// The numeric values are stored in StatusValue, so reordering or inserting members changes the
    /// meaning of rows already saved.
    /// </summary>
    public enum ConvertQueueStatusEnum
    {
        [AliasName("未処理")]
        Found = 0,
        [AliasName("変換中")]
        Converting,
        [AliasName("変換完了")]
        Converted,
        [AliasName("転送中")]
        Uploading,
        [AliasName("転送完了")]
        Uploaded,
        [AliasName("完了")]
        Completed,
        [AliasName("ファイルが見つからない")]
        ErrorNotFound,
        [AliasName("変換エラー")]
        ErrorConvert,
        [AliasName("アップロードリクエスト失敗")]
        ErrorUploadRequest,
        [AliasName("転送エラー")]
        ErrorUploadTransfer,
        [AliasName("失敗")]
        Failed,
        [AliasName("失敗（リトライ済）")]
        MaxRetried,
    }

    public class FileWatcher
    {
        FileSystemWatcher watcher;
        System.Timers.Timer fileSizeCheckTimer;
        // Each file being checked, with its size at the last check.
        Dictionary<string, long> fileSizes = new Dictionary<string, long>();

        /// <summary>
        /// 監視開始
        /// </summary>
        public void StartWatching(Form form)
        {
            // A second call while watching is ignored. If the folder is missing, watcher stays
            // unset, so a later call tries again.
            if (watcher != null) { return; }

            // 監視対象ディレクトリ確認
            var path = Settings.Default.TargetFolderPath;
            if (!Directory.Exists(path))
            {
                Program.mainWindow.ShowBalloonMessage("監視対象フォルダエラー",
                    string.Format("監視対象フォルダ 「{0}」が存在しません。", path)
                    );
                return;
            }

            watcher = new FileSystemWatcher();

            watcher.Path = path;
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
            watcher.Filter = "*.wav";
            // Events are raised on the form's thread, so the Sleep calls in the handlers and
            // ProcessNewFile block the UI. Mono delivers them only through a created handle, which a
            // form that was never shown does not have yet.
            var handle = form.Handle;
            watcher.SynchronizingObject = form;
            watcher.Changed += new FileSystemEventHandler(watcher_Changed);
            watcher.Created += new FileSystemEventHandler(watcher_Changed);

            // 監視開始
            watcher.EnableRaisingEvents = true;

            Program.mainWindow.ShowBalloonMessage("監視開始", "監視を開始しました。");

            fileSizeCheckTimer = new System.Timers.Timer();
            // Ticks on the form's thread too, so ProcessNewFile and its warning run there.
            fileSizeCheckTimer.SynchronizingObject = form;
            fileSizeCheckTimer.Elapsed += new ElapsedEventHandler(timer_tick);
            // The timer starts disabled and runs only after a file is created.
            fileSizeCheckTimer.Interval = 1000;
            fileSizeCheckTimer.Enabled = false;
        }

        /// <summary>
        /// 監視停止
        /// </summary>
        public void StopWatching()
        {
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
                watcher = null;
            }
            if (fileSizeCheckTimer != null)
            {
                fileSizeCheckTimer.Enabled = false;
            }
        }

        /// <summary>
        /// ファイル変更/作成時の処理
        /// </summary>
        private void watcher_Changed(object source, FileSystemEventArgs e)
        {
            // ファイル作成時のみ処理。
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    // Each new file is checked on its own, also while others are still being checked.
                    var filePath = e.FullPath;

                    System.Threading.Thread.Sleep(100);
                    if (File.Exists(filePath))
                    {
                        var file = new FileInfo(filePath);
                        fileSizes[filePath] = file.Length;
                        if (!fileSizeCheckTimer.Enabled)
                        {
                            fileSizeCheckTimer.Enabled = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 1秒毎にファイルサイズを確認し、変化がなければ録音終了と判断し送信を開始する。
        /// </summary>
        private void timer_tick(object sender, EventArgs e)
        {
            // The timer is stopped during each check and restarted only while the size keeps
            // changing, so it works as a one-shot timer repeated every second.
            fileSizeCheckTimer.Enabled = false;
            foreach (var filePath in fileSizes.Keys.ToList())
            {
                var file = new FileInfo(filePath);
                long fileSize;
                // A file deleted or renamed since the last check, or already taken by a check
                // that ran during a warning below, is no longer followed.
                if (!fileSizes.TryGetValue(filePath, out fileSize) || !file.Exists)
                {
                    fileSizes.Remove(filePath);
                }
                // Recording is taken as finished when the size is the same as one second earlier.
                else if (fileSize == file.Length)
                {
                    fileSizes.Remove(filePath);
                    ProcessNewFile(filePath);
                }
                else
                {
                    fileSizes[filePath] = file.Length;
                    fileSizeCheckTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// 新規録音ファイル発見時の処理
        /// </summary>
        private bool ProcessNewFile(string wavFilePath)
        {
            RecordFileMetaInfo metaInfo = new RecordFileMetaInfo(wavFilePath);
            // Adds an extra wait of WaitTimer seconds plus 50 ms after the size stops changing,
            // before the wave check.
            System.Threading.Thread.Sleep(50 + (int)Settings.Default.WaitTimer * 1000);
            if (!metaInfo.IsValidWaveFile(wavFilePath)) // 書式チェック
            {
                // A file that fails the check and also fails ParseWaveFile is dropped silently;
                // the naming-rule warning appears only when parsing succeeds.
                if (!metaInfo.ParseWaveFile()) { return false; }
                MessageBox.Show(
                    "通話録音ファイルが命名規則に沿っていません。ソフトフォンの設定をご確認ください。" + Environment.NewLine + Path.GetFileNameWithoutExtension(wavFilePath),
                    "命名規則エラー",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning
                    );
                return false;
            }

            Program.LogInfo("ファイル発見 : " + wavFilePath);

            // DBにエントリ追加
            using (ConvertQueueManager context = new ConvertQueueManager())
            {
                ConvertQueueEntry newEntry = new ConvertQueueEntry();

                newEntry.FilePath = wavFilePath;
                newEntry.FileName = Path.GetFileName(wavFilePath);
                newEntry.Status = ConvertQueueStatusEnum.Found;
                newEntry.Found = DateTime.Now;
                newEntry.CallerIdName = metaInfo.CallerIdName;
                newEntry.CallerIdNumber = metaInfo.CallerIdNumber;
                newEntry.AccountName = metaInfo.AccountName;
                newEntry.ComputerUser = metaInfo.ComputerUser;
                newEntry.Length = metaInfo.Length;
                newEntry.Recorded = metaInfo.Recorded;

                // New entries start at zero retries with no server file ID; BatchThread sets both
                // later.
                newEntry.RetryTime = 0;
                newEntry.UploadedFileId = null;

                context.ConvertQueueEntries.Add(newEntry);
                context.SaveChanges();
                return true;
            }
        }
    }
}
