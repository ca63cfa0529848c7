/*
 * Tests RecordFileMetaInfo on files made by Helpers.WriteWave. The recording name is split at
 * hyphens into a timestamp and four call fields. The wave header gives the length in seconds, and
 * ParseOggFile gives the file size and the number of ChankSize pieces needed to cover it.
 */
using System;
using System.IO;
using CloudRecorderClient.Properties;
using Xunit;

namespace CloudRecorderClient.Tests
{
    public class RecordFileMetaInfoTests
    {
        [Fact]
        public void NamedWaveFileGivesCallFieldsAndLength()
        {
            // After the timestamp come the user, an empty field from the double hyphen, the number
            // and the account. The file is five seconds of 16000-sample audio.
            var path = Helpers.WriteWave(Path.Combine(Helpers.NewFolder(), "rec_2012-03-04-05-06-07-hoge--050000000-6510@116613.wav"), 5);
            var info = new RecordFileMetaInfo(path);

            Assert.True(info.IsValidWaveFile(path));
            Assert.Equal(new DateTime(2012, 3, 4, 5, 6, 7), info.Recorded);
            Assert.Equal("hoge", info.ComputerUser);
            Assert.Equal("", info.CallerIdName);
            Assert.Equal("050000000", info.CallerIdNumber);
            Assert.Equal("6510@116613", info.AccountName);
            // 5 seconds: 5 × 32000 = 160000 data bytes, divided by the byte rate of 32000.
            Assert.Equal(5, info.Length);
        }

        [Fact]
        public void BadNameImpossibleDateNonWaveAndMissingFileAreRejected()
        {
            var folder = Helpers.NewFolder();
            // Only two fields follow the timestamp instead of four, so the name check fails, yet
            // ParseWaveFile below still succeeds on its content.
            var badName = Helpers.WriteWave(Path.Combine(folder, "rec_2012-03-04-05-06-07-hoge-050000000.wav"), 1);
            // The timestamp names a day that does not exist in that year.
            var badDate = Helpers.WriteWave(Path.Combine(folder, "rec_2013-02-29-05-06-07-a-b-c-d.wav"), 1);
            var notWave = Path.Combine(folder, "rec_2012-03-04-05-06-07-a-b-c-d.wav");
            // Begins with the RIFF text but has no valid wave header.
            File.WriteAllText(notWave, "RIFF, but no wave at all");
            // This file is never created.
            var missing = Path.Combine(folder, "rec_2012-03-04-05-06-08-a-b-c-d.wav");

            Assert.False(new RecordFileMetaInfo(badName).IsValidWaveFile(badName));
            Assert.True(new RecordFileMetaInfo(badName).ParseWaveFile());
            Assert.False(new RecordFileMetaInfo(badDate).IsValidWaveFile(badDate));
            Assert.False(new RecordFileMetaInfo(notWave).IsValidWaveFile(notWave));
            Assert.False(new RecordFileMetaInfo(notWave).ParseWaveFile());
            Assert.False(new RecordFileMetaInfo(missing).IsValidWaveFile(missing));
            Assert.False(new RecordFileMetaInfo(missing).ParseWaveFile());
        }

        [Fact]
        public void ChankCountCoversTheOggFile()
        {
            var ogg = Path.Combine(Helpers.NewFolder(), "a.ogg");
            var info = new RecordFileMetaInfo("a.wav") { OggFilepath = ogg };

            // Exactly two chunks' worth gives 2, and one more byte needs a third: the count is the
            // size divided by ChankSize, rounded up.
            File.WriteAllBytes(ogg, new byte[Settings.Default.ChankSize * 2]);
            info.ParseOggFile();
            Assert.Equal(2, info.ChankCount);

            File.WriteAllBytes(ogg, new byte[Settings.Default.ChankSize * 2 + 1]);
            info.ParseOggFile();
            Assert.Equal(Settings.Default.ChankSize * 2 + 1, info.Filesize);
            Assert.Equal(3, info.ChankCount);
        }
    }
}
