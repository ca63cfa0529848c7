/*
 * Polls the local recording queue in a loop, encodes each waiting wave recording to Ogg and
 * uploads it to the service in chunks, refreshing the quota text along the way. Start runs
 * forever: every 5 seconds it checks the optional batch time window, takes one entry with status
 * Found, validates its file and passes it to ConvertAndUpload. ConvertAndUpload moves the entry
 * through its statuses and saves after each stage. Start counts failures in RetryTime, requeueing
 * the entry until the third failure marks it MaxRetried. The schedule properties read the settings
 * on every use, so changed settings apply on the next pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CloudRecorderClient.Properties;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Threading;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace CloudRecorderClient
{
    public class BatchThread
    {
        /// <summary>
        /// The four schedule properties truncate the decimal settings toward zero; IsBatchTime
        /// passes them straight to the DateTime constructor, so an hour outside 0–23 or a minute
        /// outside 0–59 throws there.
        /// </summary>
        public int StartHour
        {
            get { return decimal.ToInt32(Settings.Default.BatchTimeStartHour); }
        }
        public int StartMinute
        {
            get { return decimal.ToInt32(Settings.Default.BatchTimeStartMinute); }
        }
        public int EndHour
        {
            get { return decimal.ToInt32(Settings.Default.BatchTimeEndHour); }
        }
        public int EndMinute
        {
            get { return decimal.ToInt32(Settings.Default.BatchTimeEndMinute); }
        }

        /// <summary>
        /// 容量取得
        /// </summary>
        public void GetQuota()
        {
            FileUploader uploader = new FileUploader();
            var quotaResult = uploader.GetQuota(Settings.Default.UserID, Settings.Default.Password, Settings.Default.UrlSuffix);

            if (quotaResult.Item1)
            {
                // Example: 36000 quota seconds and 9000 used show 10 hours and 25%; the hour count
                // uses integer division, so 5400 seconds shows 1.
                var quotaSec = quotaResult.Item2;
                var usedSec = quotaResult.Item3;
                string quotaString = string.Format("録音可能時間:{0}時間 のうち {1}%を使用中",
                    quotaSec / (60 * 60),
                    Math.Round(((double)usedSec / (double)quotaSec * 100d), 1)
                    );
                Program.QuotaString = quotaString;
                Program.LogInfo("容量確認: " + quotaString);
            }
            else
            {
                // On failure only the display text changes; nothing is logged.
                Program.QuotaString = "-----サービス使用状況を取得できません-----";
            }
        }

        public void Start()
        {
            try
            {
                // Keeps the out-of-window message to one log line per stretch outside the window;
                // it is cleared again once a pass gets past the window check.
                bool batchDiscarded = false; // バッチ範囲外になってから判定済みならtrue
                GetQuota();

                var quotaTimer = 0;

                while (true)
                {
                    ConvertQueueManager context = null;
                    try
                    {
                        // 5秒間隔で処理、60秒間隔で容量取得
                        Thread.Sleep(5000);
                        // The counter moves on every 5-second pass, also outside the batch window,
                        // so at 12 passes the quota is refreshed about once a minute.
                        quotaTimer++;
                        if (quotaTimer % 12 == 0)
                        {
                            GetQuota();
                            quotaTimer = 0;
                        }

                        // 時間範囲判定
                        if (Settings.Default.IsBatchMode)
                        {
                            if (IsBatchTime())
                            {
                                // Inside the window this line is logged on every pass, about every
                                // 5 seconds.
                                Program.LogInfo(string.Format("バッチモードOn 開始時間 {0:D2}:{1:D2} - 終了時間{2:D2}:{3:D2} 条件時間内", StartHour, StartMinute, EndHour, EndMinute));
                            }
                            else
                            {
                                if(!batchDiscarded)
                                {
                                    Program.LogInfo(string.Format("バッチモードOn 開始時間 {0:D2}:{1:D2} - 終了時間{2:D2}:{3:D2} 条件時間外", StartHour, StartMinute, EndHour, EndMinute));
                                    batchDiscarded = true;
                                }
                                // Skips the queue for this pass; the finally block still runs,
                                // with context still null.
                                continue;
                            }
                        }
                        batchDiscarded = false;

                        // A new context per pass, disposed in the finally block, so entity state
                        // is never carried between passes.
                        context = new ConvertQueueManager();
                        // Only Found entries are picked, one per pass; with no ordering, which one
                        // comes first is up to the query.
                        var unprocessed = context.ConvertQueueEntries.Where(q => q.StatusValue == (int)ConvertQueueStatusEnum.Found);
                        if (unprocessed.Any())
                        {
                            ConvertQueueEntry firstItem = unprocessed.First();
                            RecordFileMetaInfo metainfo = new RecordFileMetaInfo(firstItem.FilePath);
                            if (!metainfo.IsValidWaveFile(firstItem.FilePath))
                            {
                                // A file that fails validation is set aside at once, without
                                // counting a retry.
                                firstItem.Status = ConvertQueueStatusEnum.ErrorNotFound;
                                context.SaveChanges();
                                continue;
                            }
                            
                            var convertAndUploadResult = ConvertAndUpload(firstItem, metainfo, context);
                            if (!convertAndUploadResult)
                            {
                                // The status written inside ConvertAndUpload is replaced here.
                                // Example: after failures with RetryTime 0 and then 1, the entry
                                // goes back to Found; the third failure raises RetryTime to 3 and
                                // sets MaxRetried.
                                firstItem.RetryTime += 1;
                                if (firstItem.RetryTime >= 3)
                                {
                                    firstItem.Status = ConvertQueueStatusEnum.MaxRetried;
                                }
                                else
                                {
                                    firstItem.Status = ConvertQueueStatusEnum.Found;
                                }
                                context.SaveChanges();

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed pass is logged and the loop goes on with the next one.
                        Program.LogError(ex.StackTrace);
                    }
                    finally
                    {
                        if (context != null) { context.Dispose(); }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only a failure before the first pass ends the thread; only the stack trace is
                // logged.
                Program.LogError(ex.StackTrace);
            }

        }

        /// <summary>
        /// Both bounds are built on today's date. When start is before end the window is a plain
        /// inclusive span; otherwise it wraps midnight. Example: 22:00–06:00 gives true at 23:30
        /// and at 03:00, and false at 12:00. Equal start and end always give true. Since now
        /// carries seconds, 06:00:30 is already past a 06:00 end.
        /// </summary>
        private bool IsBatchTime()
        {
            var now = DateTime.Now;
            var start = new DateTime(now.Year, now.Month, now.Day, StartHour, StartMinute, 0);
            var end = new DateTime(now.Year, now.Month, now.Day, EndHour, EndMinute, 0);

            if(start < end)
            {
                return start <= now && now <= end;
            }
            else
            {
                return start <= now  || now <= end;
            }
        }

        /// <summary>
        /// 変換→アップロードを一貫して行う
        /// </summary>
        /// <param name="entry">queueのentry</param>
        /// <param name="metainfo">ファイルのメタ情報</param>
        /// <param name="context">DbContext</param>
        /// <returns>処理成功時true, 失敗はfalse</returns>
        private static bool ConvertAndUpload(ConvertQueueEntry entry, RecordFileMetaInfo metainfo, ConvertQueueManager context)
        {
            // Chunk files written during the upload; the finally block deletes them whatever the
            // outcome.
            List<string> tmpFiles = new List<string>();
            try
            {
                Program.LogInfo("処理開始 : " + metainfo.WaveFilepath);

                string wavFilePath = entry.FilePath;
                // The last four characters are replaced, so C:\rec\a.wav becomes C:\rec\a.ogg; a
                // path shorter than four characters throws and ends in the catch block.
                string oggFilePath = wavFilePath.Substring(0, wavFilePath.Length - 4) + ".ogg";
                metainfo.OggFilepath = oggFilePath;

                // Saved before encoding so the queue shows Converting while the encode runs.
                entry.Status = ConvertQueueStatusEnum.Converting;
                context.SaveChanges();

                OggEncoder encoder = new OggEncoder();
                var encodeResult = encoder.Encode(wavFilePath, oggFilePath, Settings.Default.Bitrate);
                if (encodeResult)
                {
                    entry.Status = ConvertQueueStatusEnum.Converted;
                    context.SaveChanges();
                    Program.LogInfo("ファイル 「" + oggFilePath + "」のエンコードに成功しました。アップロードを開始します。");
                }
                else
                {
                    // Not saved here; the SaveChanges in the finally block writes it.
                    entry.Status = ConvertQueueStatusEnum.ErrorConvert;
                    Program.LogError("ファイル 「" + oggFilePath + "」のエンコードに失敗しました。");
                    return false;
                }

                // Runs only after a successful encode, because it reads the Ogg file whose details
                // the upload request sends.
                metainfo.ParseOggFile();

                FileUploader uploader = new FileUploader();

                // 転送帯域管理開始
                BandwidthManager bandwidth = new BandwidthManager();
                bandwidth.BeginTransfer();
                entry.TransferBeginAt = DateTime.Now;
                context.SaveChanges();

                // ファイルID, チャンクサイズ取得
                var requestResult = uploader.RequestUploadFile(Settings.Default.UserID, Settings.Default.Password,
                    Path.GetFileName(oggFilePath), metainfo.Length, metainfo.Recorded, metainfo.ComputerUser,
                    metainfo.CallerIdName, metainfo.CallerIdNumber, metainfo.AccountName, metainfo.Filesize, metainfo.ChankCount, Settings.Default.UrlSuffix);

                // Item2 is the new file id on success; on failure it is appended to the error log
                // text.
                if (!requestResult.Item1)
                {
                    entry.Status = ConvertQueueStatusEnum.ErrorUploadRequest;
                    var errDetail = "ファイル 「" + oggFilePath + "」のアップロードリクエストに失敗しました。";
                    Program.LogError(errDetail + requestResult.Item2);
                    return false;
                }
                else
                {
                    Program.LogInfo("アップロードリクエスト成功");
                }
                int fileId = requestResult.Item2;
                entry.UploadedFileId = fileId;
                entry.Status = ConvertQueueStatusEnum.Uploading;
                context.SaveChanges();

                // ファイルアップロード
                byte[] fileData = File.ReadAllBytes(oggFilePath);
                int _chankSize = Settings.Default.ChankSize;
                string _localCacheFolder = Application.LocalUserAppDataPath;
                bool uploadSuccess = true;

                int chankIndex = 0;
                int remaining = fileData.Length;
                while (remaining > 0)
                {
                    // The last chunk holds only what is left, so every byte is sent exactly once.
                    int size = Math.Min(_chankSize, remaining);
                    byte[] chank = new byte[size];
                    // The source position is chankIndex * _chankSize. Example: with a chunk size of
                    // 1000 and 2500 bytes, the chunks are 1000, 1000 and 500 bytes, numbered 1, 2
                    // and 3.
                    Array.Copy(fileData, chankIndex * _chankSize, chank, 0, size);
                    // Example: the third chunk of a.ogg is written as a.ogg_0003.chank in the
                    // local app-data folder; chunk numbers start at 1.
                    var chankPath = string.Format("{0}\\{1}_{2:D4}.chank", _localCacheFolder, Path.GetFileName(oggFilePath), chankIndex + 1);
                    File.WriteAllBytes(chankPath, chank);
                    tmpFiles.Add(chankPath);

                    var transferResult = uploader.UploadChank(Settings.Default.UserID, Settings.Default.Password, fileId, chankPath, size, chankIndex + 1, Settings.Default.UrlSuffix);
                    if (!transferResult)
                    {
                        entry.Status = ConvertQueueStatusEnum.ErrorUploadTransfer;
                        Program.LogError(string.Format("チャンクアップロード失敗 : {0}の{1}番目のチャンクのアップロードに失敗", oggFilePath, chankIndex + 1));
                        uploadSuccess = false;
                        break;
                    }

                    chankIndex++;
                    // Reports each sent chunk's size to the bandwidth manager, then calls Wait
                    // before the next chunk.
                    bandwidth.EndUploadChank(size);
                    bandwidth.Wait();
                    // Subtracts a full chunk even after a short last one. Example: 2500 bytes with
                    // size 1000 leaves 1500, 500, then -500, which ends the loop.
                    remaining -= _chankSize;
                }
                // The ErrorUploadTransfer status set in the loop is saved by the finally block.
                if (!uploadSuccess) { return false; }

                // 後処理
                var finishResult = uploader.FinishUpload(Settings.Default.UserID, Settings.Default.Password, fileId, Settings.Default.UrlSuffix);
                if (finishResult)
                {
                    entry.Status = ConvertQueueStatusEnum.Completed;
                    Program.LogInfo("ファイル 「" + oggFilePath + "」のアップロード完了");
                    // EndTransfer is called before CurrentBandwidth is read and stored with the
                    // entry.
                    bandwidth.EndTransfer();
                    entry.TransferEndAt = DateTime.Now;
                    entry.ActualBandwidth = bandwidth.CurrentBandwidth;
                    context.SaveChanges();
                    // The mode must match one of these strings exactly; any other value deletes
                    // nothing. Deletion runs only after Completed has been saved.
                    switch (Settings.Default.DeleteMode)
                    {
                        case "削除しない":
                            break;
                        case "WAVファイルを削除する":
                            File.Delete(entry.FilePath);
                            break;
                        case "OGGファイルを削除する":
                            File.Delete(oggFilePath);
                            break;
                        case "WAV・OGGファイル両方を削除する":
                            File.Delete(entry.FilePath);
                            File.Delete(oggFilePath);
                            break;
                        default:
                            break;
                    }

                    return true;
                }
                else
                {
                    // No status is set here, so the entry keeps Uploading until Start requeues it.
                    var errDetail = "ファイル 「" + oggFilePath + "」のアップロードに失敗しました。";
                    Program.LogError(errDetail);
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Any exception gives false, so Start counts it as a retry like any other failure.
                Program.LogError("ConvertAndUpload失敗 : " + ex.StackTrace);
                return false;
            }
            finally
            {
                foreach (string item in tmpFiles)
                {
                    File.Delete(item);
                }
                // Saves the status set on whichever path returned, including the error statuses
                // set just before an early return.
                context.SaveChanges();
            }
        }
    }
}
