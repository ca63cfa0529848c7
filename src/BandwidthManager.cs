/*
 * Paces an upload to a configured rate. BeginTransfer resets the byte count and the start time,
 * and EndUploadChank adds each chunk that has been sent. Wait then sleeps until the average rate
 * falls to TargetBandwidth. CurrentBandwidth reports the average so far in bits per second.
 */
using System;
using System.Threading;

namespace CloudRecorderClient
{
    public class BandwidthManager
    {
        private long uploadedDataSize;
        private DateTime beginAt;
        private DateTime endAt;

        public int TargetBandwidth
        {
            get
            {
                return Decimal.ToInt32(Properties.Settings.Default.TargetBandwidth) * 1024; // KBpsからbpsに変換。
            }
        }

        public double CurrentBandwidth 
        {
            get
            {
                // 転送開始からの経過秒数。
                var traceSeconds = (DateTime.Now - beginAt).TotalSeconds;

                // 現在転送済みのビット数。
                var uploadedBitSizeUntilNow = uploadedDataSize * 8;

                // (転送済みビット数) / (経過秒数) = 現在の平均帯域
                return uploadedBitSizeUntilNow / traceSeconds;
            }
        }

        public void BeginTransfer()
        {
            // Must run before the first chunk, because the byte total and every elapsed-time
            // figure are measured from beginAt.
            uploadedDataSize = 0;
            beginAt = DateTime.Now;
        }

        public void EndTransfer()
        {
            endAt = DateTime.Now;
        }

        public void EndUploadChank(int chankSize)
        {
            uploadedDataSize += chankSize;
        }

        /// <summary>
        /// アップロードの継続をチェックしスリープする。
        /// 帯域を抑えるために制御して少しスリープさせる。
        /// ずっとスリープさせると接続が切れるので、休み休み。
        /// </summary>
        public void Wait()
        {
            // bpsからByte数に変換して、アップロード済みのデータサイズから指定帯域で転送するのに必要な秒数を算出する。
            var requiredSeconds = uploadedDataSize / (this.TargetBandwidth / 8);

            // 転送開始からの経過秒数。
            var traceSeconds = (DateTime.Now - beginAt).TotalSeconds;

            // 実際に転送開始してからかかった秒数から、指定帯域で転送するのに必要な秒数を引いて
            // 一定以上の余裕がある場合はスリープをかける。

            var sleepTime = requiredSeconds - traceSeconds;

            // 一定以上の余裕がある場合はスリープ
            if (sleepTime > 0)
            {
                // Example: a setting of 100 gives 102400 bps, which is 12800 bytes a second. After
                // 64000 bytes, requiredSeconds is 5, rounded down to whole seconds by the integer
                // division. At 3.2 s elapsed this sleeps 1800 ms.
                Thread.Sleep((Int32)(sleepTime * 1000));
            }
        }
    }
}
