/*
 * Process-wide single LogWriter that writes timestamped lines to System.Diagnostics.Trace. It has
 * its own EventLogEntryType with only Error.
 */
using System;
using System.Diagnostics;

namespace MelviRix.Log
{
    public enum EventLogEntryType
    {
        Error
    }

    /// <summary>
    /// 写日志 (Trace)
    /// </summary>
    public class LogWriter
    {
        private static LogWriter _instance = new LogWriter();

        public static LogWriter Instance
        {
            get { return _instance; }
        }

        private LogWriter() { }

        public void WriteToLog(EventLogEntryType type, string message)
        {
            // Produces lines like "yyyy-MM-dd HH:mm:ss Error: message" in local time. Where they
            // go depends on the configured Trace listeners.
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, type, message));
        }
    }
}
