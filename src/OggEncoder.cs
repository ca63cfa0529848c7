using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace CloudRecorderClient
{
    public class OggEncoder
    {
        private const int EncoderTimeSpan = 20000;
        private const int EncoderTimeLimit = 300000; // oggencの動作処理時間が5分を超えた場合は変換を諦める。

        /// <summary>
        /// Returns true once oggenc exits within the limit with exit code 0; false when it fails,
        /// on timeout (oggenc is then killed), or when starting it throws.
        /// </summary>
        public bool Encode(string wavFilePath, string oggFilePath, int bitrate)
        {
            try
            {
                using (Process process = new Process())
                {
                    string args = String.Format("-b {0} \"{1}\" -o \"{2}\"", bitrate, wavFilePath, oggFilePath);
                    // oggenc.exe must sit in the same folder as the application executable.
                    process.StartInfo.FileName = Path.GetDirectoryName(Application.ExecutablePath) + "\\oggenc.exe";
                    process.StartInfo.Arguments = args;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.UseShellExecute = false;
                    Program.LogInfo("エンコード開始 : " + wavFilePath);
                    process.Start();
                    var timeCount = 0;
                    // Waits in 20000 ms steps; 300000 / 20000 gives at most 15 waits.
                    do
                    {
                        var isExit = process.WaitForExit(EncoderTimeSpan);
                        if(isExit)
                        {
                            // oggenc reports a failed encoding, such as a bitrate the wave's
                            // sample rate does not allow, by a non-zero exit code.
                            if (process.ExitCode != 0) { return false; }
                            Program.LogInfo("エンコード成功");
                            return true;
                        }
                        timeCount += EncoderTimeSpan;
                    } while(EncoderTimeLimit > timeCount);

                    process.Kill();
                    return false;
                }
            }
            catch (Exception e)
            {
                Program.LogError("エンコード失敗 : " + e.StackTrace);
                return false;
            }
        }
    }
}
