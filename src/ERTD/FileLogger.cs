/*
 * Each Log method passes its level to Write. Write filters by level, builds a tab-separated line
 * of local time to the millisecond, level name and text, and appends it to FileName.
 */
namespace Privifen.V7000.ERTD
{
    using System;
    using System.Globalization;
    using System.IO;

    /// <summary>
    /// Appends one line per message (time, level, text) to FileName, only for the levels set in
    /// LogTypes.
    /// </summary>
    public class FileLogger : LoggerBase
    {
        private readonly object lockObj = new object();

        public string FileName { get; set; }

        public FileLogger()
        {
            FileName = string.Empty;
        }

        public FileLogger(string fileName)
        {
            FileName = fileName;
        }

        public override void LogError(string message)
        {
            Write(LogTypes.Error, message);
        }

        public override void LogWarning(string message)
        {
            Write(LogTypes.Warning, message);
        }

        public override void LogInfo(string message)
        {
            Write(LogTypes.Info, message);
        }

        public override void LogTrace(string message)
        {
            Write(LogTypes.Trace, message);
        }

        private void Write(LogTypes level, string message)
        {
            // A level is written only when its bit is set in LogTypes. An empty FileName, as the
            // parameterless constructor leaves it, turns all writing off.
            if ((LogTypes & level) == 0 || string.IsNullOrEmpty(FileName))
                return;
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}{3}",
                DateTime.Now, level, message, Environment.NewLine);
            // The lock serializes appends from one instance only. Two loggers pointed at the same
            // file are not serialized against each other.
            lock (lockObj)
                File.AppendAllText(FileName, line);
        }
    }
}
