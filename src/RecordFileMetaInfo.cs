/*
 * Reads a recording's RIFF/WAVE header to get its length in seconds, takes the call details from
 * its file name, and sizes its Ogg file into upload chunks. ParseWaveFile reads the file at
 * WaveFilepath, which the constructor sets. IsValidWaveFile runs ParseWaveFile first and then the
 * name check, so Length may already be set when the name is rejected. ParseOggFile needs
 * OggFilepath to be assigned beforehand.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using CloudRecorderClient.Properties;

namespace CloudRecorderClient
{
    /// <summary>
    /// 録音ファイルの情報。ファイル名は
    /// rec_YYYY-MM-DD-HH-mm-ss-{コンピューターユーザー}-{発信者名}-{発信者番号}-{アカウント名}.wav
    /// </summary>
    public class RecordFileMetaInfo
    {
        static readonly Regex NamingRule = new Regex(@"^rec_(\d{4}-\d{2}-\d{2}-\d{2}-\d{2}-\d{2})-([^-]*)-([^-]*)-([^-]*)-([^-]*)\.wav$", RegexOptions.IgnoreCase);

        public string WaveFilepath { get; set; }
        public string OggFilepath { get; set; }

        /// <summary>
        /// 録音の長さ（秒）
        /// </summary>
        public int Length { get; set; }
        public DateTime Recorded { get; set; }
        public string ComputerUser { get; set; }
        public string CallerIdName { get; set; }
        public string CallerIdNumber { get; set; }
        public string AccountName { get; set; }

        /// <summary>
        /// OGGファイルのバイト数
        /// </summary>
        public int Filesize { get; set; }
        public int ChankCount { get; set; }

        public RecordFileMetaInfo(string waveFilepath)
        {
            WaveFilepath = waveFilepath;
        }

        /// <summary>
        /// RIFF/WAVEヘッダを読み、データのバイト数とバイトレートから長さを求める。
        /// </summary>
        public bool ParseWaveFile()
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(WaveFilepath)))
                {
                    if (ReadId(reader) != "RIFF") { return false; }
                    reader.ReadUInt32();
                    if (ReadId(reader) != "WAVE") { return false; }

                    uint byteRate = 0;
                    // The loop goes on while there is room for another 8-byte chunk header (4-byte
                    // id plus 4-byte size).
                    while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                    {
                        string id = ReadId(reader);
                        long size = reader.ReadUInt32();
                        if (id == "fmt ")
                        {
                            // Skips the format tag, the channel count and the sample rate (2 + 2 +
                            // 4 bytes) to reach the byte rate. Subtracting 12 leaves the seek
                            // below to skip only the rest of the fmt chunk.
                            reader.ReadBytes(8);
                            byteRate = reader.ReadUInt32();
                            size -= 12;
                        }
                        else if (id == "data")
                        {
                            // A data chunk that comes before any fmt chunk leaves the length
                            // unknown.
                            if (byteRate == 0) { return false; }
                            // Integer division truncates. For example, 16-bit mono at 16000 Hz has
                            // a byte rate of 32000, so 96000 data bytes give 3 seconds and 95999
                            // give 2.
                            Length = (int)(size / byteRate);
                            return true;
                        }
                        // Chunks are padded to an even size.
                        reader.BaseStream.Seek(size + (size & 1), SeekOrigin.Current);
                    }
                }
            }
            catch (IOException)
            {
            }
            // This is reached when there is no data chunk, or on an IOException. A missing file or
            // a truncated header (EndOfStreamException) counts as an IOException.
            return false;
        }

        /// <summary>
        /// At the end of the stream this returns fewer than four characters, so no id comparison
        /// matches.
        /// </summary>
        static string ReadId(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        /// <summary>
        /// ファイルが存在し、WAVEファイルで、命名規則に沿っていればtrue。通話情報をファイル名から読む。
        /// </summary>
        public bool IsValidWaveFile(string path)
        {
            if (!File.Exists(path) || !ParseWaveFile()) { return false; }

            var match = NamingRule.Match(Path.GetFileName(path));
            DateTime recorded;
            // TryParseExact rejects digit groups that the regex accepts but that form no real
            // date, such as month 13.
            if (!match.Success || !DateTime.TryParseExact(match.Groups[1].Value, "yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out recorded))
            {
                return false;
            }
            Recorded = recorded;
            ComputerUser = match.Groups[2].Value;
            CallerIdName = match.Groups[3].Value;
            CallerIdNumber = match.Groups[4].Value;
            AccountName = match.Groups[5].Value;
            return true;
        }

        /// <summary>
        /// OGGファイルのバイト数と、ChankSizeごとに送るチャンクの数を求める。
        /// </summary>
        public void ParseOggFile()
        {
            Filesize = (int)new FileInfo(OggFilepath).Length;
            // This is ceiling division. For example, a Filesize of 10000 with a ChankSize of 4096
            // gives (10000 + 4095) / 4096 = 3 chunks, and an empty file gives 0.
            ChankCount = (Filesize + Settings.Default.ChankSize - 1) / Settings.Default.ChankSize;
        }
    }
}
