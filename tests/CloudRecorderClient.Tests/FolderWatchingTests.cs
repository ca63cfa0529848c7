using System.IO;
using System.Linq;
using CloudRecorderClient.Properties;
using Xunit;

namespace CloudRecorderClient.Tests
{
    public class FolderWatchingTests
    {
        [Fact]
        public void NewRecordingIsQueuedAsFound()
        {
            Helpers.UseNewDatabase();
            var folder = Helpers.NewFolder();
            Settings.Default.Initialized = true;
            Settings.Default.TargetFolderPath = folder;
            Settings.Default.WaitTimer = 0;
            Program.Watcher = new FileWatcher();
            Program.mainWindow = new MainWindow();
            Program.mainWindow.StartWatcher();

            var path = Helpers.WriteWave(Path.Combine(folder, "rec_2024-02-29-13-05-09-taro-Yamada-0312345678-6510@116613.wav"), 3);

            Assert.True(Helpers.PumpUntil(() => { using (var db = new ConvertQueueManager()) return db.ConvertQueueEntries.Any(); }, 10));
            Program.mainWindow.PauseWatcher();
            using (var db = new ConvertQueueManager())
            {
                var entry = db.ConvertQueueEntries.Single();
                Assert.Equal(path, entry.FilePath);
                Assert.Equal(ConvertQueueStatusEnum.Found, entry.Status);
                Assert.Equal("Yamada", entry.CallerIdName);
                Assert.Equal(3, entry.Length);
            }
        }
    }
}
