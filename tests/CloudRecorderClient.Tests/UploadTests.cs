/*
 * Runs FileUploader and BatchThread against a separate upload service process that
 * Helpers.StartService starts for each test and points the settings at. Dispose kills it after
 * each test. An upload goes request, then chunk, then finish, and each later call uses the id
 * returned by the request.
 */
using System;
using System.IO;
using CloudRecorderClient.Properties;
using Xunit;

namespace CloudRecorderClient.Tests
{
    public class UploadTests : IDisposable
    {
        /// <summary>
        /// xUnit calls this after each test, also when the test fails.
        /// </summary>
        public void Dispose()
        {
            Helpers.StopService();
        }

        [Fact]
        public void UploaderTalksToTheServiceAndQuotaTextFollowsIt()
        {
            var storage = Helpers.StartService();
            var uploader = new FileUploader();
            var chank = Path.Combine(Helpers.NewFolder(), "a.ogg_0001.chank");
            File.WriteAllBytes(chank, new byte[] { 1, 2, 3 });

            Assert.True(uploader.CanLogin("taro", "secret"));
            Assert.False(uploader.CanLogin("taro", "wrong"));
            // Item1 reports success and Item2 is the upload id; the size 3 and chunk count 1 match
            // the chunk file.
            var request = uploader.RequestUploadFile("taro", "secret", "quota.ogg", 7200, DateTime.Now, "u", "n", "1", "a", 3, 1);
            Assert.True(request.Item1);
            Assert.True(uploader.UploadChank("taro", "secret", request.Item2, chank, 3, 1));
            Assert.True(uploader.FinishUpload("taro", "secret", request.Item2));
            // After finishing, the service stores the data under the requested file name.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(storage, "quota.ogg")));
            // A wrong password is refused even with a valid id.
            Assert.False(uploader.CancelUpload("taro", "wrong", request.Item2));

            var quota = uploader.GetQuota("taro", "secret");
            Assert.True(quota.Item1);
            // 36000 is the number of seconds the account was given when the service started.
            Assert.Equal(36000, quota.Item2);
            new BatchThread().GetQuota();
            // Item3 is taken as the used seconds: the percentage is used / 36000 × 100, which is
            // used / 360, rounded to one decimal, against the 10 hours that 36000 seconds make.
            Assert.Equal(string.Format("録音可能時間:10時間 のうち {0}%を使用中", Math.Round(quota.Item3 / 360d, 1)), Program.QuotaString);

            // With a wrong stored password the quota fetch fails and the placeholder text is set.
            Settings.Default.Password = "wrong";
            new BatchThread().GetQuota();
            Assert.Equal("-----サービス使用状況を取得できません-----", Program.QuotaString);
        }

        [Fact]
        public void RestartCancelsBegunUploadAndRequeuesUnfinishedEntries()
        {
            Helpers.StartService();
            Helpers.UseNewDatabase();
            var uploader = new FileUploader();
            // Begins an upload so that the service holds an open id for the entry below.
            int id = uploader.RequestUploadFile("taro", "secret", "begun.ogg", 1, DateTime.Now, "", "", "", "", 10, 1).Item2;
            var begun = Helpers.AddEntry(new ConvertQueueEntry { Status = ConvertQueueStatusEnum.Uploading, UploadedFileId = id, RetryTime = 2 });
            var failed = Helpers.AddEntry(new ConvertQueueEntry { Status = ConvertQueueStatusEnum.MaxRetried, RetryTime = 3 });
            var done = Helpers.AddEntry(new ConvertQueueEntry { Status = ConvertQueueStatusEnum.Completed, UploadedFileId = 1 });

            // Passing the Type makes Helpers.Call invoke the private static method.
            Helpers.Call(typeof(Program), "InitializeUncompletedUpload");

            var entry = Helpers.Reload(begun.Id);
            // The Uploading entry is reset to Found, with its upload id and retry count cleared.
            Assert.Equal(ConvertQueueStatusEnum.Found, entry.Status);
            Assert.Null(entry.UploadedFileId);
            Assert.Equal(0, entry.RetryTime);
            // MaxRetried entries are requeued too, while Completed entries keep their status and
            // id.
            Assert.Equal(ConvertQueueStatusEnum.Found, Helpers.Reload(failed.Id).Status);
            Assert.Equal(ConvertQueueStatusEnum.Completed, Helpers.Reload(done.Id).Status);
            Assert.Equal(1, Helpers.Reload(done.Id).UploadedFileId);
            // The service has dropped the upload.
            Assert.False(uploader.CancelUpload("taro", "secret", id));
        }
    }
}
