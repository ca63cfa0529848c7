/*
 * Drives BatchThread against the local upload service and checks the queue statuses, the
 * converted, uploaded and deleted files, the batch time window, and BandwidthManager's throttling.
 * Each test sets the Settings.Default values it relies on, because those values persist between
 * tests. The batch tests add entries and then poll their stored status through Helpers while the
 * thread runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CloudRecorderClient.Properties;
using Xunit;

namespace CloudRecorderClient.Tests
{
    public class BatchUploadTests : IDisposable
    {
        public void Dispose()
        {
            // xUnit disposes each test's instance after the test, so the service started by a test
            // is stopped before the next one.
            Helpers.StopService();
        }

        [Fact]
        public void BatchPassMarksVanishedFileThenConvertsUploadsAndDeletesPerModeAndFailedEncodingRetries()
        {
            var storage = Helpers.StartService();
            Helpers.UseNewDatabase();
            var folder = Helpers.NewFolder();
            Settings.Default.IsBatchMode = false;
            // With 4096-byte chunks, the three-second recording below yields an Ogg file of more
            // than three chunks, so its upload needs at least four chunk calls.
            Settings.Default["ChankSize"] = 4096;
            Settings.Default.TargetBandwidth = 2000;
            // Asks for the WAV file to be deleted after a successful upload, so the Ogg file is
            // kept.
            Settings.Default.DeleteMode = "WAVファイルを削除する";
            // No file is written for this entry, so the pass must mark it ErrorNotFound.
            var vanished = Helpers.AddEntry(new ConvertQueueEntry { FilePath = Path.Combine(folder, "rec_2020-01-01-00-00-00-a-b-c-d.wav") });
            var wav = Helpers.WriteWave(Path.Combine(folder, "rec_2020-01-01-00-00-01-a-b-c-d.wav"), 3);
            var first = Helpers.AddEntry(new ConvertQueueEntry { FilePath = wav });
            // oggenc refuses the bitrate of 64 for a wave of 8000 samples a second.
            var narrowWav = Helpers.WriteWave(Path.Combine(folder, "rec_2020-01-01-00-00-03-a-b-c-d.wav"), 1, 8000);
            var narrow = Helpers.AddEntry(new ConvertQueueEntry { FilePath = narrowWav });

            Helpers.WithBatchThread(() =>
            {
                Assert.True(Helpers.WaitFor(first.Id, ConvertQueueStatusEnum.Completed, 60));
                Assert.Equal(ConvertQueueStatusEnum.ErrorNotFound, Helpers.Reload(vanished.Id).Status);
                var entry = Helpers.Reload(first.Id);
                // Both timestamps are set around the transfer, and the measured bandwidth must be
                // positive.
                Assert.True(entry.TransferBeginAt <= entry.TransferEndAt);
                Assert.True(entry.ActualBandwidth > 0);
                var ogg = Path.ChangeExtension(wav, ".ogg");
                Assert.False(File.Exists(wav));
                Assert.True(new FileInfo(ogg).Length > 3 * 4096);
                // The stored copy must match the local Ogg file byte for byte, which proves the
                // chunks were joined in order.
                Assert.Equal(File.ReadAllBytes(ogg), File.ReadAllBytes(Path.Combine(storage, Path.GetFileName(ogg))));

                // The delete mode is changed while the thread runs, and the next entry follows it:
                // the WAV file stays and the Ogg file goes.
                Settings.Default.DeleteMode = "OGGファイルを削除する";
                wav = Helpers.WriteWave(Path.Combine(folder, "rec_2020-01-01-00-00-02-a-b-c-d.wav"), 1);
                var second = Helpers.AddEntry(new ConvertQueueEntry { FilePath = wav });
                Assert.True(Helpers.WaitFor(second.Id, ConvertQueueStatusEnum.Completed, 60));
                Assert.True(File.Exists(wav));
                Assert.False(File.Exists(Path.ChangeExtension(wav, ".ogg")));

                // The failed conversion is retried until it gives up, leaving its WAV file in
                // place and nothing on the server.
                Assert.Equal(ConvertQueueStatusEnum.MaxRetried, Helpers.Reload(narrow.Id).Status);
                Assert.True(File.Exists(narrowWav));
                Assert.False(File.Exists(Path.Combine(storage, Path.GetFileName(Path.ChangeExtension(narrowWav, ".ogg")))));
            });
        }

        [Fact]
        public void NothingRunsOutsideTheBatchWindowRefusedUploadEndsMaxRetriedAndFailedPassIsNotTheLast()
        {
            Helpers.StartService();
            Helpers.UseNewDatabase();
            // The service refuses this password, so every upload attempt fails.
            Settings.Default.Password = "wrong";
            // The window opens two hours from now and lasts an hour, so the current time is
            // outside it even when the hours wrap past midnight. For example, at 10:15 the window
            // is 12 to 13.
            var later = DateTime.Now.AddHours(2);
            Settings.Default.IsBatchMode = true;
            Settings.Default.BatchTimeStartHour = later.Hour;
            Settings.Default.BatchTimeEndHour = later.AddHours(1).Hour;
            var wav = Helpers.WriteWave(Path.Combine(Helpers.NewFolder(), "rec_2020-01-01-00-00-01-a-b-c-d.wav"), 1);
            var entry = Helpers.AddEntry(new ConvertQueueEntry { FilePath = wav });

            Helpers.WithBatchThread(() =>
            {
                // Seven seconds outside the window leave the entry Found and unconverted.
                Thread.Sleep(7000);
                Assert.Equal(ConvertQueueStatusEnum.Found, Helpers.Reload(entry.Id).Status);
                Assert.False(File.Exists(Path.ChangeExtension(wav, ".ogg")));

                Settings.Default.IsBatchMode = false;
                // Leaving batch mode lets the pass run, and each refused upload counts one retry
                // until three retries give MaxRetried.
                Assert.True(Helpers.WaitFor(entry.Id, ConvertQueueStatusEnum.MaxRetried, 40));
                Assert.Equal(3, Helpers.Reload(entry.Id).RetryTime);

                // Every save fails during a pass, then works again.
                Settings.Default.Password = "secret";
                using (var db = new ConvertQueueManager())
                {
                    // The trigger aborts every UPDATE on the table, so the pass cannot save any
                    // status change. Inserts are unaffected, so the entry below is still added.
                    // Once the trigger is dropped, the entry must complete, which shows the thread
                    // keeps going after a failed pass.
                    db.Database.ExecuteSqlCommand("CREATE TRIGGER fail BEFORE UPDATE ON ConvertQueueEntries BEGIN SELECT RAISE(ABORT, 'failed'); END");
                    entry = Helpers.AddEntry(new ConvertQueueEntry { FilePath = wav });
                    Thread.Sleep(7000);
                    db.Database.ExecuteSqlCommand("DROP TRIGGER fail");
                }
                Assert.True(Helpers.WaitFor(entry.Id, ConvertQueueStatusEnum.Completed, 30));
            });
        }

        /// <summary>
        /// Turns minute-of-day offsets into hour and minute settings, adding 1440 so that negatives
        /// wrap. For example, -20 becomes 1420, which is 23:40, and 1460 becomes 0:20.
        /// </summary>
        static bool InWindow(int startMinuteOfDay, int endMinuteOfDay)
        {
            Settings.Default.BatchTimeStartHour = (startMinuteOfDay + 1440) % 1440 / 60;
            Settings.Default.BatchTimeStartMinute = (startMinuteOfDay + 1440) % 60;
            Settings.Default.BatchTimeEndHour = (endMinuteOfDay + 1440) % 1440 / 60;
            Settings.Default.BatchTimeEndMinute = (endMinuteOfDay + 1440) % 60;
            return (bool)Helpers.Call(new BatchThread(), "IsBatchTime");
        }

        [Fact]
        public void BatchWindowInsideOutsideAndAcrossMidnight()
        {
            int now = (int)DateTime.Now.TimeOfDay.TotalMinutes;
            Assert.True(InWindow(now - 30, now + 30));
            // Both ends lie ahead of now.
            Assert.False(InWindow(now + 30, now + 60));
            // Start after end: the window runs over midnight.
            Assert.True(InWindow(now + 60, now + 30));
            // The window runs over midnight but leaves out the current time.
            Assert.False(InWindow(now + 30, now - 30));
        }

        [Fact]
        public void BandwidthManagerSleepsUntilTheCapIsMet()
        {
            Settings.Default.TargetBandwidth = 20;
            var bandwidth = new BandwidthManager();
            bandwidth.BeginTransfer();
            // A target of 20 kbit/s is 20 * 1024 / 8 = 2560 bytes a second, so 5120 bytes sent at
            // once need about two seconds of waiting.
            bandwidth.EndUploadChank(20 * 1024 / 8 * 2);
            var watch = Stopwatch.StartNew();
            bandwidth.Wait();
            Assert.InRange(watch.ElapsedMilliseconds, 1800, 2500);
            Assert.InRange(bandwidth.CurrentBandwidth, 18 * 1024, 20 * 1024);
        }
    }
}
