/*
 * Abstract base for loggers, with one method per message kind and a LogTypes flag set that starts
 * with all four kinds enabled. The XmlInclude attributes let XmlSerializer handle the two listed
 * subclasses through this base type.
 */
namespace Privifen.V7000.ERTD
{
    using System.Xml.Serialization;

    [XmlInclude(typeof(TraceLogger))]
    [XmlInclude(typeof(FileLogger))]
    public abstract class LoggerBase
    {
        private LogTypes logTypes;

        public abstract void LogError(string message);

        public abstract void LogWarning(string message);

        public abstract void LogInfo(string message);

        public abstract void LogTrace(string message);

        public LogTypes LogTypes
        {
            get
            {
                return logTypes;
            }
            set
            {
                logTypes = value;
            }
        }

        protected LoggerBase()
        {
            this.logTypes = LogTypes.Error | LogTypes.Info | LogTypes.Trace | LogTypes.Warning;
        }
    }
}
