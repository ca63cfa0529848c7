/*
 * Times one operation: Start records the moment, and EndAndLog logs the message with the elapsed
 * milliseconds, truncated to whole milliseconds by the int cast.
 */
using System;

namespace CloudRecorderClient
{
    class TimeCoder
    {
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }

        public void Start()
        {
            StartTime = DateTime.Now;
        }

        public void EndAndLog(String message)
        {
            EndTime = DateTime.Now;

            int timeCount = (int)(EndTime - StartTime).TotalMilliseconds;

            Program.LogInfo(String.Format("[WebServiceResponseTimeLog] : {0},{1:D}ms", message, timeCount));
        }
    }
}
