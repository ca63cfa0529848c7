using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CloudRecorderClient.Properties;
using System.Windows.Forms;
using Xunit;

// The database, the settings and the program's static state are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudRecorderClient.Tests
{
    static class Helpers
    {
        static Helpers()
        {
            // The log set up as Main does before any thread starts.
            My.Log.DefaultFileLogWriter.AutoFlush = true;
            My.Log.DefaultFileLogWriter.Delimiter = ",";
        }

        /// <summary>
        /// Points the queue database at a new empty folder, the same way ConvertQueueManager names it.
        /// </summary>
        public static string UseNewDatabase()
        {
            RuntimeHelpers.RunClassConstructor(typeof(ConvertQueueManager).TypeHandle);
            var folder = NewFolder();
            Database.DefaultConnectionFactory = new SqlCeConnectionFactory("System.Data.SqlServerCe.4.0", "", string.Format("Data Source={0}\\VTUploader.sdf", folder));
            return folder;
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "crc-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A 16-bit mono PCM wave file of 16000 samples a second, or the rate given, of noise.
        /// </summary>
        public static string WriteWave(string path, int seconds, int rate = 16000)
        {
            int byteRate = rate * 2;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + seconds * byteRate);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(rate);
                writer.Write(byteRate);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(seconds * byteRate);
                var noise = new byte[seconds * byteRate];
                new Random(seconds).NextBytes(noise);
                writer.Write(noise);
            }
            return path;
        }

        /// <summary>
        /// The settings window of a set-up program for the folder, with its watcher, as Main makes them.
        /// </summary>
        public static MainWindow NewMainWindow(string folder)
        {
            Settings.Default.Initialized = true;
            Settings.Default.TargetFolderPath = folder;
            Settings.Default.UserID = "taro";
            Settings.Default.Password = "secret";
            Program.Watcher = new FileWatcher();
            Program.mainWindow = new MainWindow();
            return Program.mainWindow;
        }

        public static ConvertQueueEntry AddEntry(ConvertQueueEntry entry)
        {
            using (var db = new ConvertQueueManager())
            {
                db.ConvertQueueEntries.Add(entry);
                db.SaveChanges();
            }
            return entry;
        }

        public static ConvertQueueEntry Reload(int id)
        {
            using (var db = new ConvertQueueManager())
            {
                return db.ConvertQueueEntries.Find(id);
            }
        }

        /// <summary>
        /// Calls a private method; a Type as target calls a static one.
        /// </summary>
        public static object Call(object target, string method, params object[] args)
        {
            var type = target as Type ?? target.GetType();
            return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(target is Type ? null : target, args);
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        /// <summary>
        /// Clicks the button of the next message box, from any thread, and gives the box's text; null when
        /// none shows within the seconds.
        /// </summary>
        public static Task<string> AnswerMessageBox(string button, int seconds = 20)
        {
            return Task.Run(() =>
            {
                var end = DateTime.Now.AddSeconds(seconds);
                while (DateTime.Now < end)
                {
                    Thread.Sleep(100);
                    var box = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
                    var click = box == null ? null : box.Controls.OfType<Button>().FirstOrDefault(b => b.Text == button);
                    if (click != null)
                    {
                        box.BeginInvoke((Action)click.PerformClick);
                        return Field<string>(box, "msgbox_text");
                    }
                }
                return null;
            });
        }

        static Process service;

        public static void StopService()
        {
            if (service != null)
            {
                service.Kill();
                service = null;
            }
        }

        /// <summary>
        /// Starts a recording service stand-in of its own for the test, on a free port, with the account
        /// taro/secret and 36000 seconds, and points UploadBaseUrl at it. Gives its storage folder.
        /// </summary>
        public static string StartService()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var storage = NewFolder();
            var server = Process.Start(new ProcessStartInfo("mono", string.Format("UploadServer.exe port={0} storage={1} account=taro:secret:36000", port, storage))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            });
            service = server;
            // Its first line says it listens; the others are read so that it never blocks.
            server.StandardOutput.ReadLine();
            new Thread(() => { while (server.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();
            Settings.Default["UploadBaseUrl"] = string.Format("http://localhost:{0}/", port);
            Settings.Default.UserID = "taro";
            Settings.Default.Password = "secret";
            return storage;
        }

        /// <summary>
        /// Waits until the entry has the status, or the seconds pass.
        /// </summary>
        public static bool WaitFor(int id, ConvertQueueStatusEnum status, int seconds)
        {
            return PumpUntil(() => Reload(id).Status == status, seconds);
        }

        /// <summary>
        /// Runs the batch thread's loop until the action ends. The program runs oggenc.exe from the folder
        /// of the running exe, which under dotnet test is the test host's: the stand-in goes there too.
        /// </summary>
        public static void WithBatchThread(Action action)
        {
            var encoder = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "oggenc.exe");
            if (!File.Exists(encoder))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "oggenc.exe"), encoder);
            }
            var thread = new Thread(new BatchThread().Start) { IsBackground = true };
            thread.Start();
            try
            {
                action();
            }
            finally
            {
                while (!thread.Join(1000)) { thread.Abort(); }
            }
        }

        /// <summary>
        /// Runs the message loop until the condition holds or the seconds pass.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition, double seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) { return false; }
                Application.DoEvents();
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
