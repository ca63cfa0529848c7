using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using Xunit;

namespace CloudRecorderClient.Tests
{
    public class QueueDatabaseTests
    {
        [Fact]
        public void EntriesOutliveTheContext()
        {
            using (var db = new ConvertQueueManager())
            {
                db.ConvertQueueEntries.Add(new ConvertQueueEntry { FileName = "a.wav", Recorded = new DateTime(2020, 1, 2, 3, 4, 5), Status = ConvertQueueStatusEnum.Converting });
                db.SaveChanges();
            }
            using (var db = new ConvertQueueManager())
            {
                var entry = db.ConvertQueueEntries.OrderByDescending(e => e.Id).First();
                Assert.Equal("a.wav", entry.FileName);
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), entry.Recorded);
                Assert.Equal(ConvertQueueStatusEnum.Converting, entry.Status);
            }
        }
    }
}
