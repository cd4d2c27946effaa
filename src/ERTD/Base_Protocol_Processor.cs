using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Xml.Serialization;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// This class contains the common properties and methods shared by Protocol Processors for the 
    /// purposes of sending ERTD commands/responses via TCP/IP, RS-232, or UDP. The base ERTD
    /// Library was provided to protect agains the user duplicating common portions of the given processor
    /// logic for each processor type. Only these processor types are supported, but more could be added. 
    /// This is an abstract class, so in order to use you'll have to create a derived class.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ERTD_Protocol_Processor))]
    [XmlInclude(typeof(SRTD_Protocol_Processor))]
    [XmlInclude(typeof(FileRTD_Protocol_Processor))]
    public class Base_Protocol_Processor : ISerializable
    {
        #region Properties

        /// <summary>
        /// Object containing information about the ERTD command or response source.
        /// </summary>
        [NonSerialized]
        private string _Source = "";
        /// <summary>
        /// Object containing information about the ERTD command or response source.
        /// </summary>
        protected virtual string Source
        {
            // Source holds only the value from the most recent AddRxData call. Bytes from
            // different sources passed to the same processor share this one value.
            get { return this._Source; }
            set { this._Source = value; }
        }

        /// <summary>
        /// Object containing information about the ERTD command or response source.
        /// </summary>
        protected ERTD_Base ErtdHost
        {
            get { return this.ertdHost; }
            set { this.ertdHost = value; }
        }
        /// <summary>
        /// Object containing information about the ERTD command or response source.
        /// </summary>
        [NonSerialized]
        private ERTD_Base ertdHost;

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
            // The same rule applies here: a null passed in is ignored, so the logger stays usable.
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
            // Defaults to Encoding.Default. GetUInt and GetInt do not use it; they always decode
            // as ASCII.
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
            get { return this.encoding.CodePage; }
            // An unsupported code page makes Encoding.GetEncoding throw during XML
            // deserialization.
            set { this.encoding = Encoding.GetEncoding(value); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Used by XmlSerializer. The host stays null until it is assigned.
        /// </summary>
        public Base_Protocol_Processor() { }
        public Base_Protocol_Processor(ERTD_Base host) { this.ertdHost = host; }

        #endregion

        #region Event Declarations and Handlers

        /// <summary>
        /// Event handler ErtdRawCommand event. This event is called 
        /// when an unparsed raw command has been received
        /// </summary>
        public event ErtdRawCommandEventHandler EventRawCommand;

        /// <summary>
        /// Event handler ErtdBlank event. This event is called when a blank
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdBlankEventHandler EventBlankSign;

        /// <summary>
        /// Event handler ErtdDimming event. This event is called when a dimming command
        /// is received by this implementation of ERTD.
        /// </summary>
        public event ErtdDimmingEventHandler EventDimming;

        /// <summary>
        /// Event handler ErtdPlayFile event. This event is called when a file play command
        /// is received by this implementation of ERTD.
        /// </summary>
        public event ErtdPlayFileEventHandler EventPlayFile;

        /// <summary>
        /// Event handler ErtdSelectFrame event. This event is called when a select frame
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdFrameEventHandler EventSelectedFrame;

        /// <summary>
        /// Event handler ErtdUpdateData event. This event is called when a realtime data
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdDataEventHandler EventRealTimeData;
       
        /// <summary>
        /// Event handler ErtdCaptureSequence event. This event is called when a capture
        /// sequence command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdCaptureSequenceEventHandler EventCaptureSequence;
        
        /// <summary>
        /// Event handler ErtdPlaySchedule event. This event is called when a play
        /// schedule command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdPlayScheduleEventHandler EventPlaySchedule;

        /// <summary>
        /// Event handler ErtdEndSchedule event. This event is called when an end schedule
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdSignEventHandler EventEndSchedule;

        /// <summary>
        /// Event handler ErtdBlankData event. This event is called when a blank data 
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdBlankDataEventHandler EventBlankData;

        /// <summary>
        /// Event handler ErtdWindowOpen event. This event is called when a window open
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdWindowEventHandler EventWindowOpen;

        /// <summary>
        /// Event handler ErtdPauseSign event. This event is called when a pause sign
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdSignEventHandler EventPauseSign;
        
        /// <summary>
        /// Event handler ErtdResumeSign event. This event is called when a resume sign
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdSignEventHandler EventResumeSign;

        /// <summary>
        /// Event handler ErtdLoopQueue event. This event is called when a loop queue
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdSignEventHandler EventLoopQueue;

        /// <summary>
        /// Event handler ErtdUnloopQueue event. This event is called when an unloop queue
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdSignEventHandler EventUnloopQueue;

        /// <summary>
        /// Event handler ErtdQueueFile event. This event is called when a queue file
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdQueueFileEventHandler EventQueueFile;

        /// <summary>
        /// Event handler ErtdQueueWindow event. This event is called when a queue window
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdQueueWindowEventHandler EventQueueWindow;

        /// <summary>
        /// Event handler ErtdQueueNext event. This event is called when a queue next
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdSignEventHandler EventQueueNext;

        /// <summary>
        /// Event handler ErtdQueueClear event. This event is called when a queue clear
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdSignEventHandler EventQueueClear;

        /// <summary>
        /// Event handler ErtdTimecode event. This event is called when a timecode
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdTimecodeEventHandler EventTimecode;

        /// <summary>
        /// Event handler ErtdTabDelData event. This event is called when a request for
        /// tab-separated data commands is received by this implementation of ERTD.
        /// </summary>
        public event ErtdDataEventHandler EventTabSepData;

        /// <summary>
        /// Event handler ErtdRequestServers event. This event is called when a request
        /// for a list of servers by this implementation of ERTD.
        /// </summary>
        public event ErtdRequestServersEventHandler EventRequestServers;

        /// <summary>
        /// Event handler ErtdListServers event. This event is called when a list of server
        /// commands is received by this implementation of ERTD.
        /// </summary>
        public event ErtdListServersEventHandler EventListServers;

        /// <summary>
        /// Event handler ErtdRequestFiles event. This event is called when a list file request
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdRequestFilesEventHandler EventRequestFiles;

        /// <summary>
        /// Event handler ErtdListFiles event. This event is called when a file list
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdListFilesEventHandler EventListFiles;

        /// <summary>
        /// Event handler ErtdRequestQueue event. This event is called when a queue request
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdSignEventHandler EventRequestQueue;

        /// <summary>
        /// Event handler ErtdListQueue event. This event is called when a queue list
        /// command is received by this implementation of ERTD.
        /// </summary>
        public event ErtdListQueueEventHandler EventListQueue;

        /// <summary>
        /// Event handler ErtdSyncRequest event. This event is sent when one of our
        /// </summary>
        public event ErtdSyncRequestEventHandler EventSyncRequest;

        /// <summary>
        /// Event handler ErtdIntRequestStats event. This event is sent when one of our
        /// </summary>
        public event ErtdIntRequestStatsEventHandler EventIntRequestStats;

        /// <summary>
        /// Event handler ErtdIntRequestConfig event. This event is sent when one of our
        /// </summary>
        public event ErtdIntRequestConfigEventHandler EventIntRequestConfig;

        /// <summary>
        /// Event handler ErtdIntConfigData event. This event is sent when one of our
        /// </summary>
        public event ErtdIntConfigDataEventHandler EventIntConfigData;

        /// <summary>
        /// Event handler ErtdIntListData event. This event is sent when one of our
        /// </summary>
        public event ErtdIntListDataEventHandler EventIntListData;

        /// <summary>
        /// Event handler ErtdError event. This event is called when a error
        /// is received by this implementation of ERTD.
        /// </summary>
        public event ErtdErrorEventHandler EventErrorNumber;

        #endregion

        /// <summary>
        /// This method is used to add raw received bytes to the processor to be parsed into commands.
        /// </summary>
        /// <param name="rxData">A byte array of the recevied data.</param>
        /// <param name="source">This string can be used to identify the source of the command and be
        /// used to compile a list of commands/response by a specific source.</param>
        public virtual void AddRxData(byte[] rxData, string source)
        {
            // A null buffer is ignored and does not change Source. An empty buffer does change
            // Source but adds no bytes.
            if (null == rxData)
                return;
            // Source is set before any byte is added, so every event raised while these bytes are
            // parsed can report this source.
            this.Source = source;
            for (int i = 0; i < rxData.Length; i++)
            {
                // Bytes are fed one at a time, so a command may be split across calls. Parsing
                // state lives in the derived class's single-byte overload.
                this.AddRxData(rxData[i]);
            }
        }

        /// <summary>
        /// This method is used to add raw received bytes to the processor to be parsed into commands.
        /// </summary>
        /// <param name="rxData">A byte array of the recevied data.</param>
        /// <param name="start">Start index of data to add to processor buffer.</param>
        /// <param name="count">Count of bytes.</param>
        /// <param name="source">This string can be used to identify the source of the command and be
        /// used to compile a list of commands/response by a specific source.</param>
        public virtual void AddRxData(byte[] rxData, int start, int count, string source)
        {
            if (null == rxData)
                return;
            this.Source = source;
            // start and count are not checked. A range past the end of the array throws
            // IndexOutOfRangeException after the earlier bytes have already been added.
            for (int i = start; i < start + count; i++)
            {
                this.AddRxData(rxData[i]);
            }
        }

        /// <summary>
        /// This method is used to add a single byte of received data.
        /// </summary>
        /// <param name="rxByte">This is the received byte of data</param>
        protected virtual void AddRxData(byte rxByte)
        {
            
        }

        /// <summary>
        /// This method is a conversion method used to convert the desired portion of a byte array to an unsigned integer.
        /// </summary>
        /// <returns>uint</returns>
        protected uint GetUInt(byte[] rxData, int offset, int length)
        {
            // The field is decoded as ASCII no matter what the Encoding property is set to. offset
            // and length must lie inside rxData, or GetString throws.
            string s = Encoding.ASCII.GetString(rxData, offset, length);
            // The digit text is converted with SafeConvert.ToUInt32, so any handling of bad or
            // empty text comes from that helper and not from here.
            return SafeConvert.ToUInt32(s);
        }
        /// <summary>
        /// This method is a conversion method used to convert the desired portion of a byte array to an int.
        /// </summary>
        /// <returns>int</returns>
        protected int GetInt(byte[] rxData, int offset, int length)
        {
            string s = Encoding.ASCII.GetString(rxData, offset, length);
            // The same ASCII decoding is used as in GetUInt, but the value is signed.
            return SafeConvert.ToInt32(s);
        }

        #region Virtual Processing Methods
        
        /// <summary>
        /// This method is used to inovke the ErtdRawCommand protocol event. This method should be called each time a complete
        /// raw ERTD command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Event Args</param>
        protected virtual void OnRawCommand(ErtdRawCmdArgs e)
        {
            // The null check and the invoke read the event field twice. A handler removed on
            // another thread between the two reads can cause a NullReferenceException, and every
            // On method below follows the same pattern.
            if (EventRawCommand != null)
                EventRawCommand(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdBlank protocol event. This method should be called each time a complete
        /// ERTD blank command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Blank Request</param>
        protected virtual void OnBlankCommand(ErtdBlankArgs e)
        {
            // Only subscribers are notified. Without a subscriber the parsed blank command is
            // dropped without notice.
            if (EventBlankSign != null)
                EventBlankSign(this, e);
        }
        
        /// <summary>
        /// This method is used to inovke the ErtdDimming protocol event. This method should be called each time a complete
        /// ERTD dimming command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Dimming Control Request</param>
        protected virtual void OnDimmingCommand(ErtdDimmingArgs e)
        {
            if (EventDimming != null)
                EventDimming(this, e);
        }
        
        /// <summary>
        /// This method is used to inovke the ErtdPlayFile protocol event. This method should be called each time a complete
        /// ERTD play file command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Play File Request</param>
        protected virtual void OnPlayFileCommand(ErtdPlayFileArgs e)
        {
            if (EventPlayFile != null)
                EventPlayFile(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdSelectFrame protocol event. This method should be called each time a complete
        /// ERTD select frame command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Select Frame Request</param>
        protected virtual void OnSelectFrameCommand(ErtdFrameArgs e)
        {
            // This raises the EventSelectedFrame event. The name differs from the method name.
            if (EventSelectedFrame != null)
                EventSelectedFrame(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdUpdateData protocol event. This method should be called each time a complete
        /// ERTD update data command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Send Data Request</param>
        protected virtual void OnUpdateDataCommand(ErtdDataArgs e)
        {
            // This raises EventRealTimeData, which has the same handler type as EventTabSepData.
            // The two are told apart only by which On method the parser calls.
            if (EventRealTimeData != null)
                EventRealTimeData(this, e);
        }
        
        /// <summary>
        /// This method is used to inovke the ErtdCaptureSequence protocol event. This method should be called each time a complete
        /// ERTD capture sequence command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Capture Squence Request</param>
        protected virtual void OnCaptureCommand(ErtdCaptureRTDArgs e)
        {
            if (EventCaptureSequence != null)
                EventCaptureSequence(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdPlaySchedule protocol event. This method should be called each time a complete
        /// ERTD play schedule command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Play Schedule Request</param>
        protected virtual void OnPlayScheduleCommand(ErtdFileSpecArgs e)
        {
            // Play schedule arguments use ErtdFileSpecArgs, not a schedule-specific args type.
            if (EventPlaySchedule != null)
                EventPlaySchedule(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdEndSchedule protocol event. This method should be called each time a complete
        /// ERTD end schedule command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the End Schedule Request</param>
        protected virtual void OnEndScheduleCommand(ErtdSignArgs e)
        {
            // End schedule carries only the sign number, in ErtdSignArgs.
            if (EventEndSchedule != null)
                EventEndSchedule(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdBlankData protocol event. This method should be called each time a complete
        /// ERTD blank data command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Blank Realtime Data Request</param>
        protected virtual void OnBlankDataCommand(ErtdBlankRtdDataArgs e)
        {
            if (EventBlankData != null)
                EventBlankData(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdWindowOpen protocol event. This method should be called each time a complete
        /// ERTD window open command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Window Open Request</param>
        protected virtual void OnWindowOpenCommand(ErtdWindowArgs e)
        {
            if (EventWindowOpen != null)
                EventWindowOpen(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdPauseSign protocol event. This method should be called each time a complete
        /// ERTD pause sign command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Pause Display Request</param>
        protected virtual void OnPauseSignCommand(ErtdSignArgs e)
        {
            if (EventPauseSign != null)
                EventPauseSign(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdResumeSign protocol event. This method should be called each time a complete
        /// ERTD resume sign command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Resume Display Request</param>
        protected virtual void OnResumeSignCommand(ErtdSignArgs e)
        {
            if (EventResumeSign != null)
                EventResumeSign(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdLoopQueue protocol event. This method should be called each time a complete
        /// ERTD loop queue command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Loop Queue</param>
        protected virtual void OnLoopQueueCommand(ErtdSignArgs e)
        {
            if (EventLoopQueue != null)
                EventLoopQueue(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdUnloopQueue protocol event. This method shoapd be called each time a complete
        /// ERTD unloop queue command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Unloop Queue</param>
        protected virtual void OnUnloopQueueCommand(ErtdSignArgs e)
        {
            if (EventUnloopQueue != null)
                EventUnloopQueue(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdQueueFile protocol event. This method should be called each time a complete
        /// ERTD queue file command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Queue File Request</param>
        protected virtual void OnQueueFileCommand(ErtdQueueFileArgs e)
        {
            if (EventQueueFile != null)
                EventQueueFile(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdQueueWindow protocol event. This method should be called each time a complete
        /// ERTD queue window command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Queue Window Request</param>
        protected virtual void OnQueueWindowCommand(ErtdQueueWindowArgs e)
        {
            if (EventQueueWindow != null)
                EventQueueWindow(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdQueueNext protocol event. This method should be called each time a complete
        /// ERTD queue next request command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Queue Next Request</param>
        protected virtual void OnQueueNextCommand(ErtdSignArgs e)
        {
            if (EventQueueNext != null)
                EventQueueNext(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdQueueClear protocol event. This method should be called each time a complete
        /// ERTD queue clear command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Queue Clear Request</param>
        protected virtual void OnQueueClearCommand(ErtdSignArgs e)
        {
            if (EventQueueClear != null)
                EventQueueClear(this, e);
        }
        
        /// <summary>
        /// This method is used to inovke the ErtdTabDelData protocol event. This method should be called each time a complete
        /// ERTD tab-delimited data command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Update Tab-Separated Data Request</param>
        protected virtual void OnUpdateTabSepDataCommand(ErtdDataArgs e)
        {
            // Tab-separated data goes to EventTabSepData, not EventRealTimeData, even though both
            // use ErtdDataArgs.
            if (EventTabSepData != null)
                EventTabSepData(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdTimecode protocol event. This method should be called each time a complete
        /// ERTD timecode command is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Information about the Timecode Request</param>
        protected virtual void OnTimecodeCommand(ErtdTimecodeArgs e)
        {
            if (EventTimecode != null)
                EventTimecode(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdRequestServers protocol event. This event is sent when one of our
        /// </summary>
        /// <param name="e">Information</param>
        protected virtual void OnRequestServersCommand(ErtdRequestServersArgs e)
        {
            if (EventRequestServers != null)
                EventRequestServers(this, e);
        }
        /// <summary>
        /// This method is used to inovke the ErtdListServers protocol event. This event is sent when one of our
        /// </summary>
        /// <param name="e">Information</param>
        protected virtual void OnListServersCommand(ErtdListServersArgs e)
        {
            if (EventListServers != null)
                EventListServers(this, e);
        }
        /// <summary>
        /// This method is used to inovke the ErtdRequestFiles protocol event. This event is sent when one of our
        /// </summary>
        /// <param name="e">Information</param>
        protected virtual void OnRequestFilesCommand(ErtdRequestFilesArgs e)
        {
            if (EventRequestFiles != null)
                EventRequestFiles(this, e);
        }
        /// <summary>
        /// This method is used to inovke the ErtdListFiles protocol event. This event is sent when one of our
        /// </summary>
        /// <param name="e">Information</param>
        protected virtual void OnListFilesCommand(ErtdListFilesArgs e)
        {
            if (EventListFiles != null)
                EventListFiles(this, e);
        }
        /// <summary>
        /// This method is used to inovke the ErtdRequestQueue protocol event. This event is sent when one of our
        /// </summary>
        /// <param name="e">Information</param>
        protected virtual void OnRequestQueueCommand(ErtdSignArgs e)
        {
            // A queue request carries only the sign number, like the other sign-only commands.
            if (EventRequestQueue != null)
                EventRequestQueue(this, e);
        }
        /// <summary>
        /// This method is used to inovke the ErtdListQueue protocol event. This event is sent when one of our
        /// </summary>
        /// <param name="e">Information</param>
        protected virtual void OnListQueueCommand(ErtdListQueueArgs e)
        {
            if (EventListQueue != null)
                EventListQueue(this, e);
        }
        /// <summary>
        /// This method is used to inovke the ErtdSyncRequest protocol event. This event is sent when one of our
        /// </summary>
        /// <param name="e">Information</param>
        protected virtual void OnSyncRequestCommand(ErtdSyncRequestArgs e)
        {
            if (EventSyncRequest != null)
                EventSyncRequest(this, e);
        }
        /// <summary>
        /// This method is used to inovke the ErtdIntRequestStats protocol event. This event is sent when one of our
        /// </summary>
        /// <param name="e">Information</param>
        protected virtual void OnIntRequestStatsCommand(ERTDIntRequestStatsArgs e)
        {
            if (EventIntRequestStats != null)
                EventIntRequestStats(this, e);
        }
        /// <summary>
        /// This method is used to inovke the ErtdIntRequestConfig protocol event. This event is sent when one of our
        /// </summary>
        /// <param name="e">Information</param>
        protected virtual void OnIntRequestConfigCommand(ERTDIntRequestConfigArgs e)
        {
            if (EventIntRequestConfig != null)
                EventIntRequestConfig(this, e);
        }
        /// <summary>
        /// This method is used to inovke the ErtdIntConfigData protocol event. This event is sent when one of our
        /// </summary>
        /// <param name="e">Information</param>
        protected virtual void OnIntConfigDataCommand(ERTDIntConfigDataArgs e)
        {
            if (EventIntConfigData != null)
                EventIntConfigData(this, e);
        }
        /// <summary>
        /// This method is used to inovke the ErtdIntListData protocol event. This event is sent when one of our
        /// </summary>
        /// <param name="e">Information</param>
        protected virtual void OnIntListDataCommand(ERTDIntListDataArgs e)
        {
            if (EventIntListData != null)
                EventIntListData(this, e);
        }

        /// <summary>
        /// This method is used to inovke the ErtdError protocol event. This method should be called each time a complete
        /// ERTD error command/response is received which could not be parsed into a recognized ERTD command.
        /// </summary>
        /// <param name="e">Event Arguments</param>
        protected virtual void OnErrorCommand(ErtdErrorArgs e)
        {
            // This raises EventErrorNumber.
            if (EventErrorNumber != null)
                EventErrorNumber(this, e);
        }

        #endregion

        /// <summary>
        /// Equality depends only on the exact runtime type. Two processors of the same class are
        /// equal whatever their host, source, encoding or subscribers.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
                return false;
            return true;
        }
        public override int GetHashCode()
        {
            // The type's hash, so processors that are equal by type hash alike.
            return this.GetType().GetHashCode();
        }

        #region ISerializable Members

        /// <summary>
        /// Saving data from the environment to a remoting stream
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected Base_Protocol_Processor(SerializationInfo info, StreamingContext context)
        {
            // No state is restored from the stream. Events, host and source start empty after
            // runtime deserialization.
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
            // Nothing is written to the stream. Subscribers and parsing state are not carried
            // over.
            if (info == null)
                throw new ArgumentNullException("info");
        }
        #endregion
    }

}
