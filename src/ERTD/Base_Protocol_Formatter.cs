using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Xml.Serialization;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// This class contains the common properties and methods required to format commands and responses
    /// to be output via the ERTD protocol. This is an abstract class which requires derived classes in 
    /// order to be used.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ERTD_Protocol_Formater))]
    [XmlInclude(typeof(SRTD_Protocol_Formatter))]
    public class Base_Protocol_Formatter : ISerializable
    {
        #region Properties

        /// <summary>
        /// Reference to ERTD object using this processor/formatter
        /// </summary>
        [NonSerialized]
        private ERTD_Base ertdHost;
        /// <summary>
        /// Reference to ERTD object using this processor/formatter
        /// </summary>
        protected ERTD_Base ErtdHost
        {
            // Not serialized, so after any deserialization this stays null until a derived class
            // or caller sets it again.
            get { return this.ertdHost; }
            set { this.ertdHost = value; }
        }

        /// <summary>
        /// Object used to log information and errors at run-time.
        /// </summary>
        [NonSerialized]
        private LoggerBase logger = new TraceLogger();
        /// <summary>
        /// Object used to log information and errors at run-time.
        /// </summary>
        public LoggerBase Logger
        {
            get { return this.logger; }
            // A null passed in is ignored, so the logger stays usable and can still be replaced.
            set { if (value != null) this.logger = value; }
        }

        /// <summary>
        /// Encoding used to access the command and response data
        /// </summary>
        [NonSerialized]
        private Encoding encoding = Encoding.Default;
        /// <summary>
        /// Encoding used to access the command and response data
        /// </summary>
        [XmlIgnore]
        public Encoding Encoding
        {
            // Defaults to Encoding.Default, the system ANSI code page, so command bytes can differ
            // between machines with different regional settings.
            get { return this.encoding; }
            set { this.encoding = value; }
        }

        /// <summary>
        /// Encoding used to access the command and response data
        /// </summary>
        [XmlElement("Encoding")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int XmlEncoding
        {
            // The encoding goes to XML as its code page number because Encoding itself is marked
            // XmlIgnore. For example, UTF-8 is written as 65001.
            get { return this.encoding.CodePage; }
            // Encoding.GetEncoding throws for a code page number the platform does not support, so
            // a bad Encoding element fails deserialization here.
            set { this.encoding = Encoding.GetEncoding(value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The parameterless constructor is needed by XmlSerializer. It leaves the host null.
        /// </summary>
        public Base_Protocol_Formatter() { }
        public Base_Protocol_Formatter(ERTD_Base host) { this.ertdHost = host; }

        #endregion

        #region Virtual Public Formatting Methods

        
        /// <summary>
        /// Every formatting method here returns null. Callers must treat null as "not supported by
        /// this formatter", and derived formatters override only the commands they produce.
        /// </summary>
        public virtual byte[] ERTDFrameDimmingData(uint frame, DimmingControl dimmingControl, string data)
        {
            return null;
        }
        public virtual byte[] ERTDSyncRequest(uint group, uint frame)
        {
            return null;
        }
        public virtual byte[] ERTDInterfaceRequestStats(string interfaceName, string formatName, bool appendFormat, uint rtdOffset, string data, bool requestPlay, RequestPlayFile requestPlayFile)
        {
            return null;
        }
        public virtual byte[] ERTDInterfaceRequestConfig(string interfaceName)
        {
            return null;
        }
        public virtual byte[] ERTDInterfaceConfigData(string interfaceName, string data)
        {
            return null;
        }
        public virtual byte[] ERTDInterfaceListData(string interfaceName, string teamName, string data)
        {
            return null;
        }
        
        
        public virtual byte[] ERTDBlank(int sign)
        {
            return null;
        }

        
        public virtual byte[] ERTDBlank(int sign, bool playDefault)
        {
            return null;
        }

        
        public virtual byte[] ERTDDimming(int sign, DimmingControl dimmingControl)
        {
            return null;
        }

        
        public virtual byte[] ERTDDimming(int sign, DimmingControl dimmingControl, DimmingOptions options)
        {
            return null;
        }

        
        public virtual byte[] ERTDStartSequence(int sign, DisplayModes displayMode, int numberOfTimes, char drive, string library, string fileName)
        {
            return null;
        }

        
        public virtual byte[] ERTDCaptureSequence(int sign, ErtdCaptureFileSpec sourceFile, ErtdCaptureFileSpec destinationFile, bool deleteExistingDestinationFile)
        {
            return null;
        }

        
        public virtual byte[] ERTDOpenWindow(int sign, uint window, ErtdWindowCmds windowCommand, int row, int column)
        {
            return null;
        }

        
        public virtual byte[] ERTDQueueWindow(int sign, uint window, ErtdWindowCmds windowCommand, int row, int column)
        {
            return null;
        }

        
        public virtual byte[] ERTDSelectFrame(int sign, int frameNumber)
        {
            return null;
        }

        
        public virtual byte[] ERTDSendData(BufferDestinations destination, UpdateMode mode, uint offset, string data)
        {
            return null;
        }

        public virtual byte[] ERTDSendUnicodeData(BufferDestinations destination, UpdateMode mode, uint offset, string data)
        {
            return null;
        }
        
        public virtual byte[] ERTDStartSchedule(int sign, char drive, string library, string fileName)
        {
            return null;
        }

        
        public virtual byte[] ERTDEndSchedule(int sign)
        {
            return null;
        }

        
        public virtual byte[] ERTDBlankData(BufferDestinations destination, UpdateMode mode, ErtdBlankData[] blankInfo)
        {
            return null;
        }

        
        public virtual byte[] ERTDQueueSequenceFirst(int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName)
        {
            return null;
        }
        public virtual byte[] ERTDQueueSequenceFirst(int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName, uint numberOfRuntimes)
        {
            return null;
        }

        
        public virtual byte[] ERTDQueueSequenceLast(int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName)
        {
            return null;
        }
        public virtual byte[] ERTDQueueSequenceLast(int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName, uint numberOfRuntimes)
        {
            return null;
        }

        
        public virtual byte[] ERTDQueueNext(int sign)
        {
            return null;
        }

        
        public virtual byte[] ERTDClearQueue(int sign)
        {
            return null;
        }

        
        public virtual byte[] ERTDPause(int sign)
        {
            return null;
        }

        
        public virtual byte[] ERTDResume(int sign)
        {
            return null;
        }

        
        public virtual byte[] ERTDLoopQueue(int sign)
        {
            return null;
        }

        
        public virtual byte[] ERTDUnLoopQueue(int sign)
        {
            return null;
        }

        
        public virtual byte[] ERTDSendTabSepData(BufferDestinations destination, UpdateMode mode, int offset, string data)
        {
            return null;
        }

        
        public virtual byte[] ERTDRequestServers(int sign, ServerMode requestType)
        {
            return null;
        }

        
        public virtual byte[] ERTDSendServers(int sign, ServerMode requestType, string data)
        {
            return null;
        }

        
        /// <summary>
        /// A null array returns null without calling the string overload. An empty array reaches
        /// that overload with an empty string.
        /// </summary>
        public virtual byte[] ERTDSendServers(int sign, ServerMode requestType, string[] servers)
        {
            if (null == servers)
                return null;

            StringBuilder sb = new StringBuilder();
            // Each server name is followed by a newline, including the last one. For example,
            // {"a","b"} becomes "a\nb\n". A null entry adds only "\n".
            foreach (string svr in servers)
                sb.AppendFormat("{0}\n", svr);

            // The joined list goes through the virtual string overload, so a derived class that
            // overrides only that overload also covers this one.
            return this.ERTDSendServers(sign, requestType, sb.ToString());
        }

        
        public virtual byte[] ERTDRequestFiles(int sign, FileListMode requestType, string server, string library, string extension)
        {
            return null;
        }

        
        public virtual byte[] ERTDListFiles(int sign, FileListMode requestType, string server, string library, string extension, string data)
        {
            return null;
        }

        
        public virtual byte[] ERTDRequestQueue(int sign)
        {
            return null;
        }

        
        public virtual byte[] ERTDListQueue(int sign, string data)
        {
            return null;
        }

        
        public virtual byte[] ERTDSendResponce(ErrorCodes errorCode)
        {
            return null;
        }
        #endregion

        /// <summary>
        /// Equality depends only on the exact runtime type, since no state is compared. A null
        /// argument or one of another type returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            Base_Protocol_Formatter formatter = obj as Base_Protocol_Formatter;
            if (formatter == null || this.GetType() != formatter.GetType())
                return false;
            return true;
        }
        public override int GetHashCode()
        {
            // The type's hash, so formatters that Equals calls equal hash alike.
            return this.GetType().GetHashCode();
        }

        #region ISerializable Members

        /// <summary>
        /// Saving data from the environment to a remoting stream
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected Base_Protocol_Formatter(SerializationInfo info, StreamingContext context)
        {
            // No fields are restored. The host, logger and encoding keep their field initializers
            // or stay null after runtime deserialization.
            if (info == null)
                throw new ArgumentNullException("info");
        }

        /// <summary>
        /// Saving data from the environment to a remoting stream
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Nothing is written to the stream, so derived classes must add their own state here
            // if they need it to survive serialization.
            if (info == null)
                throw new ArgumentNullException("info");
        }
        #endregion
    }
}
