/*
 * Checks the SQL Server Compact queue database that Helpers.UseNewDatabase points at a fresh
 * folder. Entries written by one context must be read back by another with their fields intact. A
 * stored model that no longer matches the code must make a forced initialization drop and recreate
 * the database.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

namespace CloudRecorderClient.Tests
{
    public class QueueDatabaseTests
    {
        [Fact]
        public void EntriesOutliveTheContext()
        {
            var folder = Helpers.UseNewDatabase();
            Helpers.AddEntry(new ConvertQueueEntry { FileName = "a.wav", Recorded = new DateTime(2020, 1, 2, 3, 4, 5), Status = ConvertQueueStatusEnum.Converting });

            using (var db = new ConvertQueueManager())
            {
                // Single also proves that exactly one row exists.
                var entry = db.ConvertQueueEntries.Single();
                Assert.Equal("a.wav", entry.FileName);
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), entry.Recorded);
                Assert.Equal(ConvertQueueStatusEnum.Converting, entry.Status);
            }
            // The file name is the one UseNewDatabase puts in the connection string.
            Assert.True(File.Exists(Path.Combine(folder, "VTUploader.sdf")));
        }

        [Fact]
        public void ModelChangeDropsAndRecreatesTheDatabase()
        {
            Helpers.UseNewDatabase();
            Helpers.AddEntry(new ConvertQueueEntry { FileName = "a.wav" });
            using (var db = new ConvertQueueManager())
            {
                // The stored model becomes that of an entry whose FileName had another name.
                var model = db.Database.SqlQuery<byte[]>("SELECT Model FROM __MigrationHistory").Single();
                string xml;
                // Entity Framework stores the model as gzip-compressed XML, so it is unpacked,
                // edited and packed again.
                using (var reader = new StreamReader(new GZipStream(new MemoryStream(model), CompressionMode.Decompress)))
                {
                    // Renaming one quoted property name is enough to make the stored model differ
                    // from the code's model.
                    xml = reader.ReadToEnd().Replace("\"FileName\"", "\"OldFileName\"");
                }
                var changed = new MemoryStream();
                using (var gzip = new GZipStream(changed, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(xml);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                // The compressed bytes are bound to @p0, the first parameter passed.
                db.Database.ExecuteSqlCommand("UPDATE __MigrationHistory SET Model = @p0", changed.ToArray());
                Assert.False(db.Database.CompatibleWithModel(true));

                // Forced initialization with an incompatible model recreates the database, as the
                // two asserts below confirm: the model matches again and the earlier row is gone.
                db.Database.Initialize(true);

                Assert.True(db.Database.CompatibleWithModel(true));
                Assert.Equal(0, db.ConvertQueueEntries.Count());
            }
        }
    }
}
