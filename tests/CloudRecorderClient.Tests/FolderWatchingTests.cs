/*
 * Starts MainWindow's folder watcher through its tray menu handlers and checks what reaches the
 * ConvertQueueEntries table. Valid recordings are queued with details taken from the name and the
 * header. Nothing is queued while watching is paused. A badly named file raises a message box, and
 * a file with a valid name but no wave content is dropped silently. A file still being written is
 * queued only once it stops growing. Each test gets a new database and folder, and WaitTimer is
 * set to 0 before the window is built.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CloudRecorderClient.Properties;
using Xunit;

namespace CloudRecorderClient.Tests
{
    public class FolderWatchingTests
    {
        static MainWindow Watch(string folder)
        {
            Helpers.UseNewDatabase();
            Settings.Default.WaitTimer = 0;
            var window = Helpers.NewMainWindow(folder);
            // Calls the same handler as the tray menu's start item.
            Helpers.Call(window, "startWatcherMenu_Click", null, EventArgs.Empty);
            return window;
        }

        static string[] Queued(int seconds)
        {
            // Pumps window messages until at least one entry exists or the time runs out, so an
            // empty result means nothing was queued within that time.
            Helpers.PumpUntil(() => Queued().Any(), seconds);
            return Queued();
        }

        static string[] Queued()
        {
            using (var db = new ConvertQueueManager()) return db.ConvertQueueEntries.Select(e => e.FileName).ToArray();
        }

        [Fact]
        public void NewRecordingsAreQueuedAsFoundAlsoWhenCreatedTogether()
        {
            var folder = Helpers.NewFolder();
            var window = Watch(folder);
            var path = Helpers.WriteWave(Path.Combine(folder, "rec_2024-02-29-13-05-09-taro-Yamada-0312345678-6510@116613.wav"), 3);
            // Written straight after the first file, so both files appear in the folder together
            // and both must still be queued.
            Helpers.WriteWave(Path.Combine(folder, "rec_2024-02-29-13-05-10-taro-Sato-0312345679-6510@116613.wav"), 3);

            Assert.True(Helpers.PumpUntil(() => Queued().Length == 2, 10));
            window.PauseWatcher();
            using (var db = new ConvertQueueManager())
            {
                var entry = db.ConvertQueueEntries.Single(e => e.FilePath == path);
                Assert.Equal(path, entry.FilePath);
                Assert.Equal(ConvertQueueStatusEnum.Found, entry.Status);
                // These values come from the file name's timestamp and third field, while the
                // length of 3 seconds comes from the wave header.
                Assert.Equal(new DateTime(2024, 2, 29, 13, 5, 9), entry.Recorded);
                Assert.Equal("Yamada", entry.CallerIdName);
                Assert.Equal(3, entry.Length);
            }
        }

        [Fact]
        public void TrayMenuStopsAndStartsWatching()
        {
            var folder = Helpers.NewFolder();
            var window = Watch(folder);
            var start = Helpers.Field<ToolStripMenuItem>(window, "startWatcherMenu");
            var pause = Helpers.Field<ToolStripMenuItem>(window, "pauseWatcherMenu");
            // Watching has already started, so the start item is disabled.
            Assert.False(start.Enabled);

            Helpers.Call(window, "pauseWatcherMenu_Click", null, EventArgs.Empty);
            Assert.True(start.Enabled && !pause.Enabled);
            Helpers.WriteWave(Path.Combine(folder, "rec_2024-01-01-00-00-00-a-b-c-d.wav"), 1);
            // The file written while paused is not queued, and it is not picked up after
            // restarting either, as the single name expected below shows.
            Assert.Empty(Queued(4));

            Helpers.Call(window, "startWatcherMenu_Click", null, EventArgs.Empty);
            Assert.True(pause.Enabled && !start.Enabled);
            Helpers.WriteWave(Path.Combine(folder, "rec_2024-01-01-00-00-01-a-b-c-d.wav"), 1);
            Assert.Equal(new[] { "rec_2024-01-01-00-00-01-a-b-c-d.wav" }, Queued(10));
            window.PauseWatcher();
        }

        [Fact]
        public void BadNameWarnsNonWaveIsDroppedAndGrowingFileWaits()
        {
            var folder = Helpers.NewFolder();
            var window = Watch(folder);

            // The next message box is answered with OK, and its text is returned. Here the text
            // says the recording file name breaks the naming rule and the softphone settings
            // should be checked, followed by the name without its extension.
            var answer = Helpers.AnswerMessageBox("OK");
            Helpers.WriteWave(Path.Combine(folder, "call-20240101.wav"), 1);
            Helpers.PumpUntil(() => answer.IsCompleted, 20);
            Assert.Equal("通話録音ファイルが命名規則に沿っていません。ソフトフォンの設定をご確認ください。" + Environment.NewLine + "call-20240101", answer.Result);

            answer = Helpers.AnswerMessageBox("OK", 5);
            File.WriteAllText(Path.Combine(folder, "rec_2024-01-01-00-00-00-a-b-c-d.wav"), "no wave");
            Helpers.PumpUntil(() => answer.IsCompleted, 6);
            // A null result means no message box appeared for a file that has a valid name but no
            // wave header.
            Assert.Null(answer.Result);
            Assert.Empty(Queued());

            // A recording still being written: the header first, then the data in steps.
            var growing = Path.Combine(folder, "rec_2024-01-01-00-00-01-a-b-c-d.wav");
            var whole = File.ReadAllBytes(Helpers.WriteWave(Path.Combine(Helpers.NewFolder(), "whole.wav"), 2));
            // The file grows in 16000-byte appends with about 0.6 seconds of message pumping in
            // between, and it must stay unqueued after each append, including the last one.
            for (int written = 0; written < whole.Length; written += 16000)
            {
                using (var stream = new FileStream(growing, FileMode.Append))
                {
                    stream.Write(whole, written, Math.Min(16000, whole.Length - written));
                }
                Helpers.PumpUntil(() => false, 0.6);
                Assert.Empty(Queued());
            }
            // Once writing has stopped, exactly one entry appears.
            Assert.Single(Queued(10));
            window.PauseWatcher();
        }
    }
}
