/*
 * Each Log method passes the message to the matching System.Diagnostics.Trace call, but only when
 * that level's bit is set in LogTypes. Output goes wherever the configured trace listeners send
 * it.
 */
namespace Privifen.V7000.ERTD
{
    using System.Diagnostics;

    /// <summary>
    /// Writes each message through System.Diagnostics.Trace, only for the levels set in LogTypes.
    /// </summary>
    public class TraceLogger : LoggerBase
    {
        public override void LogError(string message)
        {
            if ((LogTypes & LogTypes.Error) != 0)
                Trace.TraceError(message);
        }

        public override void LogWarning(string message)
        {
            if ((LogTypes & LogTypes.Warning) != 0)
                Trace.TraceWarning(message);
        }

        public override void LogInfo(string message)
        {
            if ((LogTypes & LogTypes.Info) != 0)
                Trace.TraceInformation(message);
        }

        public override void LogTrace(string message)
        {
            // The trace level has no TraceX counterpart, so WriteLine emits the message without
            // the event type the other three levels attach.
            if ((LogTypes & LogTypes.Trace) != 0)
                Trace.WriteLine(message);
        }
    }
}
