using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The database, the settings and the program's static state are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudRecorderClient.Tests
{
    static class Helpers
    {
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
        /// A 16-bit mono PCM wave file of 8000 samples a second, silent.
        /// </summary>
        public static string WriteWave(string path, int seconds)
        {
            const int byteRate = 16000;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + seconds * byteRate);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(byteRate);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(seconds * byteRate);
                writer.Write(new byte[seconds * byteRate]);
            }
            return path;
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
        /// Runs the message loop until the condition holds or the seconds pass.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition, int seconds)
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
