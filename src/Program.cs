/*
 * Starts the uploader as a single process. A named mutex blocks a second copy, a background batch
 * thread is started, and the main window either starts watching or shows itself. Before the
 * message loop runs, every queue entry that is not Completed is reset to Found, and any upload it
 * had registered on the server is cancelled. The main window, the watcher and the quota text are
 * kept in static members for other classes to use. The three level helpers all log through Log.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using System.Threading;

namespace CloudRecorderClient
{
    static class Program
    {
        public static MainWindow mainWindow;

        static string strAppConstName = "VTUploader";
        
        public static ConvertQueueViewer convertQueueViewer;

        private static Mutex mutexObject;

        public static FileWatcher Watcher { get; set; }

        public static bool IsBatchMode { get; set; }

        public static Thread BatchThread { get; set; }

        public static string QuotaString { get; set; }

        /// <summary>
        /// レジストリのDBのパスを保存するパス
        /// </summary>
        public static string DBFolderPath
        {
            get
            {
                // Reads from the current user's hive. A missing key makes OpenSubKey return null,
                // and the NullReferenceException catch turns that into a null result.
                string strKey = @"SOFTWARE\ZALVONOR\VTUploader";
                string strValueName = "DBFolderPath";

                try
                {
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(strKey);
                    string strRet = (string)key.GetValue(strValueName);
                    key.Close();
                    return strRet;
                }
                catch (NullReferenceException)
                {
                    return null;
                }
            }

            set
            {
                string strKey = @"SOFTWARE\ZALVONOR\VTUploader";
                string strValueName = "DBFolderPath";

                try
                {
                    // CreateSubKey opens or creates the key, so the first write also creates the
                    // path. Any failure is rethrown, wrapped with a message.
                    RegistryKey key = Registry.CurrentUser.CreateSubKey(strKey);
                    key.SetValue(strValueName, value);
                    key.Close();
                }
                catch (Exception e)
                {
                    throw new Exception("レジストリの書き込みに失敗しました", e);
                }
            }
        }

        public static void Log(string message, System.Diagnostics.TraceEventType eventType)
        {
            // Prefixes the local time and a comma to the message, and flushes after every entry.
            My.Log.WriteEntry(DateTime.Now.ToString() + "," + message, eventType);
            My.Log.DefaultFileLogWriter.Flush();
        }

        public static void LogInfo(string message)
        {
            Log(message, System.Diagnostics.TraceEventType.Information);
        }

        public static void LogWarn(string message)
        {
            Log(message, System.Diagnostics.TraceEventType.Warning);
        }

        public static void LogError(string message)
        {
            Log(message, System.Diagnostics.TraceEventType.Error);
        }

        /// <summary>
        /// アプリケーションのメインエントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                // The mutex name is the constant application name. An ApplicationException at
                // creation is treated the same as another copy running.
                mutexObject = new Mutex(false, strAppConstName);
            }
            catch (System.ApplicationException)
            {
                MessageBox.Show("すでに起動しています。2つ同時には起動できません。", "多重起動禁止");
                return;
            }
            // WaitOne(0) tries to take ownership without waiting; false means another process
            // holds the mutex.
            if (!mutexObject.WaitOne(0, false))
            {
                MessageBox.Show("すでに起動しています。2つ同時には起動できません。", "多重起動禁止");
                mutexObject.Close();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            My.Log.DefaultFileLogWriter.AutoFlush = true;
            My.Log.DefaultFileLogWriter.Delimiter = ",";

            // Placeholder text that is shown until the service usage has been fetched.
            QuotaString = "-----サービス使用状況の取得中-----";

            Watcher = new FileWatcher();

            mainWindow = new MainWindow();

            BatchThread batchThread = new BatchThread();
            BatchThread = new Thread(batchThread.Start);
            // Mono can swallow the abort that Exit sends during an upload; the thread must not keep
            // the process alive.
            BatchThread.IsBackground = true;
            BatchThread.Start();

            // When the saved settings are marked initialized, watching starts without showing the
            // window; otherwise the window is shown.
            if (Properties.Settings.Default.Initialized)
            {
                mainWindow.StartWatcher();
            }
            else
            {
                mainWindow.Show();
            }

            try
            {
                LogInfo("未完了アイテム初期化");
                // Failures here are logged and startup continues, so a failure while cancelling or
                // saving does not stop the application.
                InitializeUncompletedUpload();
            }
            catch (Exception ex)
            {
                LogError(ex.StackTrace);
            }

            try
            {
                LogInfo("アプリケーション起動");
                // Application.Run with no form keeps the message loop running until
                // Application.Exit is called, even with no window open.
                Application.Run();
            }
            catch (Exception ex)
            {
                LogError(ex.StackTrace);
            }

            // Released only after the loop ends, so a second instance stays blocked for the whole
            // run.
            mutexObject.ReleaseMutex();
            mutexObject.Close();
        }

        static void InitializeUncompletedUpload()
        {
            using (ConvertQueueManager db = new ConvertQueueManager())
            {
                // Filters on StatusValue, because Status is not mapped and could not be translated
                // into the query.
                var incompleteItems = from q in db.ConvertQueueEntries where q.StatusValue != (int)ConvertQueueStatusEnum.Completed select q;
                foreach (ConvertQueueEntry item in incompleteItems)
                {
                    if (item.UploadedFileId != null)
                    {
                        FileUploader uploader = new FileUploader();
                        uploader.CancelUpload(Properties.Settings.Default.UserID, Properties.Settings.Default.Password, item.UploadedFileId.Value, "");
                        
                        item.UploadedFileId = null;
                        item.RetryTime = 0;
                    }
                    
                    item.Status = ConvertQueueStatusEnum.Found;

                    // Saves after each entry, so entries handled before a failure keep their
                    // reset.
                    db.SaveChanges();
                }
            }
        }
    }
}
