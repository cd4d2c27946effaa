/*
 * Gives every ERTD transport one shared base. It builds protocol packets with a replaceable
 * formatter and pushes each one through SendErtd. Received bytes go into a queue that a
 * thread-pool worker drains into RxDataEvent and the protocol processor. Derived transports call
 * QueueReceiveErtd when bytes arrive and override Open, Close, IsOpen, SendErtd and
 * ConnectionInfo; the base versions only raise events and manage the worker's event handle. The
 * receive list is also the lock that guards both the list and the worker's running flag, which
 * Open, Close, Dispose, QueueReceiveErtd and the worker all touch. Port state lives in
 * CurrentPortState, and a send or receive made while in error announces the port as Open again.
 */
using System;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// The XmlInclude entries let XmlSerializer write and read these derived transports through a
    /// reference typed as ERTD_Base; a transport without an entry here cannot round-trip that way.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ERTD_Serial))]
    [XmlInclude(typeof(ERTD_File))]
    [XmlInclude(typeof(ERTD_FTP))]
    [XmlInclude(typeof(ERTD_UDP))]
    [XmlInclude(typeof(ERTD_TCP))]
    [XmlInclude(typeof(ERTD_TCP_Host))]
    [XmlInclude(typeof(ERTD_MulticastClient))]
    [XmlInclude(typeof(ERTD_MulticastHost))]
    public class ERTD_Base : ICloneable, ISerializable, IDisposable
    {
        #region Member Variables
        /// <summary>
        /// ReceiveErtd hands every received slice to this processor; it is part of the serialized
        /// state and can be replaced through ErtdProtocolProcessor.
        /// </summary>
        private Base_Protocol_Processor _ErtdProtocolProcessor = new ERTD_Protocol_Processor();
        /// <summary>
        /// Every Send* helper builds its packet with this formatter before calling SendErtd; it is
        /// serialized alongside the processor.
        /// </summary>
        private Base_Protocol_Formatter _ErtdProtocolFormatter = new ERTD_Protocol_Formater();

        /// <summary>
        /// Set while a ProcessRxList worker is queued or draining the list, and reset by that
        /// worker when it finds the list empty; null means Close or Dispose released it. It is only
        /// read or replaced while rxDataList is locked.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private ManualResetEvent rxThreadRunning = new ManualResetEvent(false);
        /// <summary>
        /// Queue of received slices waiting for the worker, taken from the front. It is also the
        /// lock object for itself and for rxThreadRunning.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private List<ReceiveERTDThreadArgs> rxDataList = new List<ReceiveERTDThreadArgs>();
        [NonSerialized]
        [XmlIgnore]
        private ErtdPortState currentPortState;

        /// <summary>
        /// Becomes true when the state changes to Error and false on a change to any other state;
        /// OnTxData and ReceiveErtd read it to announce recovery with an Open state change.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private bool lastAttemptWasError = false;

        /// <summary>
        /// Clone writes its failures here; the Logger setter keeps this field from ever being null.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private LoggerBase logger = new TraceLogger();
        #endregion

        #region Public Properties

        public LoggerBase Logger
        {
            get { return logger; }
            // A null value installs a fresh TraceLogger instead, so callers such as Clone can log
            // without a null check.
            set
            {
                if (value != null)
                    logger = value;
                else
                    logger = new TraceLogger();
            }
        }

        /// <summary>
        /// Size budget for one outgoing packet. SendData and SendUnicodeData subtract 24 from it
        /// before splitting a payload. It takes part in Equals, GetHashCode and serialization.
        /// </summary>
        public uint MaxPacketSize
        { get; set; }

        public string ConnectionInfoFormat
        { get; set; }

        /// <summary>
        /// Derived transports override this to describe their endpoint. Equals and GetHashCode use
        /// it, so two plain base instances always match on this constant text.
        /// </summary>
        public virtual string ConnectionInfo
        {
            get { return "Not Implemented"; }
        }

        public string Description
        { get; set; }

        /// <summary>
        /// Returns the live list the worker drains, so code touching it from outside must lock on
        /// it, as the worker does.
        /// </summary>
        public List<ReceiveERTDThreadArgs> RxDataList
        { get { return rxDataList; } }

        public Base_Protocol_Processor ErtdProtocolProcessor
        {
            get { return this._ErtdProtocolProcessor; }
            set { this._ErtdProtocolProcessor = value; }
        }

        public Base_Protocol_Formatter ErtdProtocolFormatter
        {
            get { return this._ErtdProtocolFormatter; }
            set { this._ErtdProtocolFormatter = value; }
        }

        [XmlIgnore]
        public ErtdPortState CurrentPortState
        {
            get { return currentPortState; }
            // Only a real change does anything. A change to Error sets the error latch, and a
            // change to any other state clears the latch and empties CurrentErrorMessage. No event
            // is raised here; OnPortStateChanged and OnError do that.
            protected set
            {
                if (currentPortState != value)
                {
                    currentPortState = value;

                    if (currentPortState == ErtdPortState.Error)
                        lastAttemptWasError = true;
                    else
                    {
                        lastAttemptWasError = false;
                        CurrentErrorMessage = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Written by OnError before the state turns to Error, and emptied when the state later
        /// changes to something else.
        /// </summary>
        [XmlIgnore]
        public string CurrentErrorMessage
        { get; protected set; }
        #endregion

        #region Events

        /// <summary>
        /// Tx events are raised on the caller's thread from the base SendErtd. Rx events are raised
        /// from ReceiveErtd, which for queued data runs on a thread-pool thread inside
        /// ProcessRxList.
        /// </summary>
        public event ErtdRawDataEventHandler TxDataEvent;
        public event ErtdRawDataEventHandler RxDataEvent;
        public event ErtdActivityEventHandler TxActivityEvent;
        public event ErtdActivityEventHandler RxActivityEvent;
        /// <summary>
        /// Raised by OnPortStateChanged and OnError, including when the new state equals the
        /// current one.
        /// </summary>
        public event ErtdPortStateEventHandler PortStateEvent;
        /// <summary>
        /// Receives exceptions thrown while the worker processes a queued slice, since nothing else
        /// on that thread could observe them.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> ThreadPoolExceptionEvent;
        #endregion

        #region Event Dispatch Methods
        protected virtual void OnError(Exception ex)
        {
            OnError(ex.Message);
        }
        /// <summary>
        /// The message is stored before the state changes. The setter keeps it when entering Error
        /// and, when the port is already in Error, leaves it untouched, so the newest message
        /// survives. The event fires on every call, even for a repeated error.
        /// </summary>
        protected virtual void OnError(string errorMessage)
        {
            CurrentErrorMessage = errorMessage;
            CurrentPortState = ErtdPortState.Error;
            // Copying the delegate to a local first means a handler that unsubscribes between the
            // null test and the call cannot cause a null invocation.
            ErtdPortStateEventHandler handler = PortStateEvent;
            if (handler != null)
                handler(this, new ErtdPortStateEventArgs(ErtdPortState.Error) {ErrorMessage = errorMessage});

        }
        protected internal virtual void OnPortStateChanged(ErtdPortState state)
        {
            OnPortStateChanged(state, null);
        }
        /// <summary>
        /// Changes the state through the setter, so a move from Error to Open clears the latch and
        /// message, then raises PortStateEvent on every call. The item text is this.ToString() when
        /// Open, Close or the recovery checks call it.
        /// </summary>
        protected internal virtual void OnPortStateChanged(ErtdPortState state, string item)
        {
            CurrentPortState = state;
            ErtdPortStateEventHandler handler = PortStateEvent;
            if (handler != null)
                handler(this, new ErtdPortStateEventArgs(state, item));
        }
        protected virtual void OnTxActivity()
        {
            ErtdActivityEventHandler handler = TxActivityEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        protected void OnTxData(byte[] ertdBuffer, string source)
        {
            // A successful send while in error counts as proof the port works again, so Open is
            // announced, which clears the latch and message through the setter.
            if (CurrentPortState == ErtdPortState.Error || lastAttemptWasError)
                OnPortStateChanged(ErtdPortState.Open, this.ToString());

            ErtdRawDataEventHandler handler = TxDataEvent;
            if (handler != null)
            {
                handler(this, new ErtdRawDataArgs(ertdBuffer) {Source = source});
            }
        }
        /// <summary>
        /// Sends with an empty Source in the event arguments.
        /// </summary>
        protected void OnTxData(byte[] ertdBuffer)
        {
            OnTxData(ertdBuffer, string.Empty);
        }
        protected virtual void OnRxActivity()
        {
            ErtdActivityEventHandler handler = RxActivityEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// The description is optional; the one-argument overload passes null, which is what the
        /// worker uses.
        /// </summary>
        protected internal virtual void OnThreadPoolException(Exception ex, string description)
        {
            EventHandler<ExceptionEventArgs> ehndlr = ThreadPoolExceptionEvent;
            if (ThreadPoolExceptionEvent != null)
                ehndlr(this, new ExceptionEventArgs(ex, description));
        }
        protected internal virtual void OnThreadPoolException(Exception ex)
        {
            OnThreadPoolException(ex, null);
        }
        #endregion

        #region Public Methods and Functions

        public ERTD_Base()
        {
            // With the default of 65536, SendData splits text into chunks of 65512 characters and
            // SendUnicodeData into chunks of 32756.
            MaxPacketSize = 65536;
            Description = string.Empty;
            ConnectionInfoFormat = string.Empty;            
            // No handler can be attached yet, so no PortStateEvent fires; the latch and message
            // are cleared only if Closed differs from the field's default value.
            CurrentPortState = ErtdPortState.Closed;
        }

        /// <summary>
        /// The base Open does no connection work: it announces Opening and recreates the worker's
        /// event if Close or Dispose released it.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void Open()
        {
            OnPortStateChanged(ErtdPortState.Opening, this.ToString());
            // Taking the lock keeps this recreation from racing QueueReceiveErtd, which also
            // creates the event when it finds null.
            lock (rxDataList)
            {
                if (rxThreadRunning == null)
                    rxThreadRunning = new ManualResetEvent(false);
            }
        }
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public virtual void Close()
        {
            // The field is cleared under the receive-list lock before the handle is closed. The
            // worker and QueueReceiveErtd then see null instead of a closed handle. A set event
            // belongs to a worker that is still draining the list; it is left to that worker, which
            // resets it, so data queued after Close does not start a second worker beside it.
            OnPortStateChanged(ErtdPortState.Closing, this.ToString());
            lock (rxDataList)
            {
                var handle = rxThreadRunning;
                if (handle != null && !handle.WaitOne(0, false))
                {
                    rxThreadRunning = null;
                    handle.Close();
                }
            }
        }
        /// <summary>
        /// The base always reports closed; transports override this with their own connection test.
        /// </summary>
        public virtual bool IsOpen()
        {
            return false;
        }
        /// <summary>
        /// The base version writes nothing to any transport. It drops null or empty buffers
        /// silently, then raises TxActivityEvent and TxDataEvent. Every Send* helper ends here, so
        /// an override that writes to a transport raises these events only by calling the base
        /// method.
        /// </summary>
        public virtual void SendErtd(byte[] ertdBuffer)
        {
            if (ertdBuffer == null || ertdBuffer.Length == 0)
                return;
            OnTxActivity();
            OnTxData(ertdBuffer);
        }
        /// <summary>
        /// The destination becomes the Source of the TxDataEvent arguments.
        /// </summary>
        public virtual void SendErtd(byte[] ertdBuffer, string destination)
        {
            if (ertdBuffer == null || ertdBuffer.Length == 0)
                return;
            OnTxActivity();
            OnTxData(ertdBuffer, destination);
        }
        /// <summary>
        /// Appends the slice and starts a worker only when none is running. Slices that arrive
        /// while a worker is draining are picked up by that same worker, in arrival order.
        /// </summary>
        protected virtual void QueueReceiveErtd(byte[] ertdBuffer, int start, int count, string source)
        {
            var rargs = new ReceiveERTDThreadArgs(this, ertdBuffer, start, count, source, null);
            lock (rxDataList)
            {
                rxDataList.Add(rargs);

                // Close leaves the field null, or set while a worker still drains the list, so
                // data that arrives after Close still gets a working event and is processed.
                if (rxThreadRunning == null)
                    rxThreadRunning = new ManualResetEvent(false);
                // WaitOne with a zero timeout polls the event without blocking. The event is set
                // before the work item is queued, so the next arrival under the lock sees it and
                // does not queue a second worker.
                if (!rxThreadRunning.WaitOne(0, false))
                {
                    rxThreadRunning.Set();
                    // The instance is passed as state because ProcessRxList is static.
                    ThreadPool.QueueUserWorkItem(ProcessRxList, this);
                }
            }
        }
        /// <summary>
        /// Takes one slice from the front under the lock and processes it outside the lock, so
        /// transports can keep queuing meanwhile. The emptiness check and the reset happen under
        /// the same lock as QueueReceiveErtd's test, so a slice added right after the worker exits
        /// sees a reset event and starts a new worker rather than being stranded.
        /// </summary>
        private static void ProcessRxList(object ertdGeneric)
        {
            ERTD_Base ertd = ertdGeneric as ERTD_Base;
            if (ertd == null)
                return;
            do
            {
                ReceiveERTDThreadArgs rargs;
                lock (ertd.rxDataList)
                {
                    if (ertd.rxDataList.Count < 1)
                    {
                        var handle = ertd.rxThreadRunning;
                        // Skips the reset when Close or Dispose has already released the handle.
                        if (handle != null && handle.SafeWaitHandle != null)
                        {
                            handle.Reset();
                        }
                        return;
                    }
                    // Taking index 0 and removing it keeps slices in the order QueueReceiveErtd
                    // added them.
                    rargs = ertd.rxDataList[0];
                    ertd.rxDataList.RemoveAt(0);
                }
                // A throwing handler or processor is reported through ThreadPoolExceptionEvent, so
                // it neither ends the process nor stops this worker before the list is drained.
                try
                {
                    ertd.ReceiveErtd(rargs.ErtdBuffer, rargs.Start, rargs.Count, rargs.Source);
                }
                catch (Exception ex)
                {
                    ertd.OnThreadPoolException(ex);
                }
            } while (true);
        }

        /// <summary>
        /// Rejects a null buffer, raises RxActivityEvent and announces recovery from an error, as
        /// OnTxData does. Then it gives RxDataEvent a new array holding only the slice and passes
        /// the original buffer, with its start and count, to the processor. For example, start 4
        /// and count 3 give Data holding buffer bytes 4, 5 and 6.
        /// </summary>
        protected internal virtual void ReceiveErtd(byte[] ertdBuffer, int start, int count, string source)
        {
            if (ertdBuffer == null)
                throw new ArgumentNullException("ertdBuffer");
            OnRxActivity();

            if (CurrentPortState == ErtdPortState.Error || lastAttemptWasError)
                OnPortStateChanged(ErtdPortState.Open, this.ToString());
            ErtdRawDataEventHandler RxDataEventHndlr = RxDataEvent;
            if (RxDataEventHndlr != null)
            {
                ErtdRawDataArgs eargs = new ErtdRawDataArgs();
                eargs.Data = new byte[count];
                eargs.Source = source;
                // If start plus count runs past the buffer, the indexer throws here and the
                // processor is not reached; on the worker thread that exception goes to
                // ThreadPoolExceptionEvent.
                for (int i = 0; i < count; i++)
                    eargs.Data[i] = ertdBuffer[start + i];
                RxDataEventHndlr(this, eargs);
            }
            // The processor is called whether or not any RxDataEvent handler is attached.
            ErtdProtocolProcessor.AddRxData(ertdBuffer, start, count, source);
        }
        #endregion

        #region Format new ERTD methods here
        /// <summary>
        /// Like every Send* helper below, this builds the packet with the current formatter and
        /// passes it to SendErtd, which drops a null or empty result.
        /// </summary>
        public void SendFrameDimmingData(uint frame, DimmingControl dimming, string data)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDFrameDimmingData(frame, dimming, data);
            SendErtd(buffer);
        }
        /// <summary>
        /// Compares the first length bytes. Any exception in the loop, such as an index past the
        /// end of a shorter buffer, returns false instead of propagating. A length of zero or less
        /// returns true.
        /// </summary>
        protected static bool BuffersEqual(byte[] buf1, byte[] buf2, int length)
        {
            if (buf1 == null)
                throw new ArgumentNullException("buf1");
            if (buf2 == null)
                throw new ArgumentNullException("buf2");
            try
            {
                for (int i = 0; i < length; i++)
                {
                    if (buf1[i] != buf2[i])
                        return false;
                }
                return true;
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// Sends a blank frame message to the sign.
        /// </summary>
        /// <param name="sign">The sign Id.</param>
        public void SendBlank(int sign)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDBlank(sign);
            SendErtd(buffer);
        }
        public void SendBlank(int sign, bool playDefault)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDBlank(sign, playDefault);
            SendErtd(buffer);
        }
        public void SendDimming(int sign, DimmingControl dimmingControl)
        {
            // Manual mode is refused here because it needs the value carried by the DimmingOptions
            // overload.
            if (dimmingControl == DimmingControl.Manual)
                throw new InvalidOperationException("Cannot set manual mode without value option.");
            byte[] buffer = ErtdProtocolFormatter.ERTDDimming(sign, dimmingControl);
            SendErtd(buffer);
        }
        public void SendDimming(int sign, DimmingControl dimmingControl, DimmingOptions options)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDDimming(sign, dimmingControl, options);
            SendErtd(buffer);
        }
        public void SendSelectFrame(int sign, int frame)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDSelectFrame(sign, frame);
            SendErtd(buffer);
        }
        public void SendStartSequence(int sign, DisplayModes displayMode, int numberOfTimes, char drive, string library, string fileName)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDStartSequence(sign, displayMode, numberOfTimes, drive, library, fileName);
            SendErtd(buffer);

        }
        public void SendCaptureSequence(int sign, ErtdCaptureFileSpec sourceFile, ErtdCaptureFileSpec destinationFile, bool deleteExistingDestFile)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDCaptureSequence(sign, sourceFile, destinationFile, deleteExistingDestFile);
            SendErtd(buffer);

        }
        public void SendOpenWindow(int sign, uint window, ErtdWindowCmds windowCommand, int row, int column)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDOpenWindow(sign, window, windowCommand, row, column);
            SendErtd(buffer);
        }
        public void SendQueueWindow(int sign, uint window, ErtdWindowCmds windowCommand, int row, int column)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDQueueWindow(sign, window, windowCommand, row, column);
            SendErtd(buffer);
        }
        public void SendPause(int sign)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDPause(sign);
            SendErtd(buffer);
        }
        public void SendResume(int sign)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDResume(sign);
            SendErtd(buffer);
        }
        public void SendLoopQueue(int sign)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDLoopQueue(sign);
            SendErtd(buffer);
        }
        public void SendUnloopQueue(int sign)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDUnLoopQueue(sign);
            SendErtd(buffer);
        }
        /// <summary>
        /// Sends one or more data packets.
        /// Auto adjusts packet size based on the amount of data are in the packet.
        /// </summary>
        /// <param name="destination">Buffer Destination</param>
        /// <param name="mode">Update Mode</param>
        /// <param name="offset">Byte Offset</param>
        /// <param name="data">Data to  send</param>
        public virtual void SendData(BufferDestinations destination, UpdateMode mode, uint offset, string data)
        {
            // Splits the text into chunks of MaxPacketSize minus 24 characters. All chunks but the
            // last go out with DontUpdateDisplays, and only the final chunk carries the caller's
            // mode. Example with MaxPacketSize 1024: chunks of 1000, so 2500 characters go out at
            // offset, offset plus 1000 and offset plus 2000, the last one 500 long.
            if (data == null)
                throw new ArgumentNullException("data");
            uint maxPacket = MaxPacketSize - 24;
            if (data.Length > maxPacket)
            {
                for (uint i = 0; i < data.Length; i += maxPacket)
                {
                    // A remainder longer than one chunk means more packets follow, so this one
                    // must not trigger a display update.
                    if ((data.Length - i) > maxPacket)
                    {
                        string partial = data.Substring((int)i, (int)maxPacket);
                        byte[] buffer = ErtdProtocolFormatter.ERTDSendData(destination, UpdateMode.DontUpdateDisplays, offset + i, partial);
                        SendErtd(buffer);
                    }
                    else
                    {
                        string partial = data.Substring((int)i);
                        byte[] buffer = ErtdProtocolFormatter.ERTDSendData(destination, mode, offset + i, partial);
                        SendErtd(buffer);
                        break;
                    }
                }
            }
            else
            {
                // Text that fits in one chunk, including an empty string, goes out as a single
                // packet with the caller's mode.
                byte[] buffer = ErtdProtocolFormatter.ERTDSendData(destination, mode, offset, data);
                SendErtd(buffer);
            }
        }
        /// <summary>
        /// Sends one or more data packets.
        /// Auto adjusts packet size based on the amount of data are in the packet.
        /// </summary>
        /// <param name="destination">Buffer Destination</param>
        /// <param name="mode">Update Mode</param>
        /// <param name="offset">Byte Offset</param>
        /// <param name="data">Data string to send</param>
        public void SendUnicodeData(BufferDestinations destination, UpdateMode mode, uint offset, string data)
        {
            // Same splitting as SendData, but the chunk size is halved, so MaxPacketSize 1024
            // gives 500 characters per chunk. Each chunk's offset is the starting offset plus the
            // chunk's character index.
            if (data == null)
                throw new ArgumentNullException("data");
            uint maxPacket = (MaxPacketSize - 24) / 2;
            if (data.Length > maxPacket)
            {
                for (uint i = 0; i < data.Length; i += maxPacket)
                {
                    if ((data.Length - i) > maxPacket)
                    {
                        string partial = data.Substring((int)i, (int)maxPacket);
                        byte[] buffer = ErtdProtocolFormatter.ERTDSendUnicodeData(destination, UpdateMode.DontUpdateDisplays, offset + i, partial);
                        SendErtd(buffer);
                    }
                    else
                    {
                        string partial = data.Substring((int)i);
                        byte[] buffer = ErtdProtocolFormatter.ERTDSendUnicodeData(destination, mode, offset + i, partial);
                        SendErtd(buffer);
                        break;
                    }
                }
            }
            else
            {
                byte[] buffer = ErtdProtocolFormatter.ERTDSendUnicodeData(destination, mode, offset, data);
                SendErtd(buffer);
            }

        }
        public void SendStartSchedule(int sign, char drive, string library, string fileName)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDStartSchedule(sign, drive, library, fileName);
            SendErtd(buffer);
        }
        public void SendEndSchedule(int sign)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDEndSchedule(sign);
            SendErtd(buffer);
        }
        public void SendBlankData(BufferDestinations destination, UpdateMode mode, ErtdBlankData[] blankInfo)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDBlankData(destination, mode, blankInfo);
            SendErtd(buffer);
        }
        public void SendQueueSequenceFirst(int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDQueueSequenceFirst(sign, displayMode, count, drive, library, fileName);
            SendErtd(buffer);
        }
        public void SendQueueSequenceFirst(int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName, uint numberOfRuntimes)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDQueueSequenceFirst(sign, displayMode, count, drive, library, fileName, numberOfRuntimes);
            SendErtd(buffer);
        }
        public void SendQueueSequenceLast(int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDQueueSequenceLast(sign, displayMode, count, drive, library, fileName);
            SendErtd(buffer);
        }
        public void SendQueueSequenceLast(int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName, uint numberOfRuntimes)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDQueueSequenceLast(sign, displayMode, count, drive, library, fileName, numberOfRuntimes);
            SendErtd(buffer);
        }
        public void SendQueueNext(int sign)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDQueueNext(sign);
            SendErtd(buffer);
        }
        public void SendClearQueue(int sign)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDClearQueue(sign);
            SendErtd(buffer);
        }
        /// <summary>
        /// Sends a Tab Separated Data packet
        /// </summary>
        /// <param name="destination">Buffer destination</param>
        /// <param name="mode">Update Mode</param>
        /// <param name="offset">Offset byte</param>
        /// <param name="data">Data to send. Columns are Tab Separated and Rows are Carriage Return Seperated</param>
        public void SendTabSepData(BufferDestinations destination, UpdateMode mode, int offset, string data)
        {
            // Unlike SendData, this sends the whole text as one packet without checking its length
            // against MaxPacketSize.
            byte[] buffer = ErtdProtocolFormatter.ERTDSendTabSepData(destination, mode, offset, data);
            SendErtd(buffer);
        }
        public void SendRequestServers(int sign, ServerMode requestType)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDRequestServers(sign, requestType);
            SendErtd(buffer);
        }
        public void SendListServers(int sign, ServerMode requestType, string data)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDSendServers(sign, requestType, data);
            SendErtd(buffer);
        }
        public void SendListServers(int sign, ServerMode requestType, string[] servers)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDSendServers(sign, requestType, servers);
            SendErtd(buffer);
        }
        public void SendRequestFiles(int sign, FileListMode requestType, string server, string library, string extension)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDRequestFiles(sign, requestType, server, library, extension);
            SendErtd(buffer);
        }
        public void SendListFiles(int sign, FileListMode requestType, string server, string library, string extension, string data)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDListFiles(sign, requestType, server, library, extension, data);
            SendErtd(buffer);
        }
        public void SendRequestQueue(int sign)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDRequestQueue(sign);
            SendErtd(buffer);
        }
        public void SendListQueue(int sign, string data)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDListQueue(sign, data);
            SendErtd(buffer);
        }
        public void SendSyncRequest(uint group, uint frame)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDSyncRequest(group, frame);
            SendErtd(buffer);
        }
        public void SendIntRequestStats(string interfaceName, string formatName, bool appendFormat, uint rtdOffset, string data, bool requestPlay, RequestPlayFile requestPlayFile)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDInterfaceRequestStats(interfaceName, formatName,
                appendFormat, rtdOffset, data, requestPlay, requestPlayFile);
            SendErtd(buffer);
        }
        public void SendIntRequestConfig(string interfaceName)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDInterfaceRequestConfig(interfaceName);
            SendErtd(buffer);
        }
        public void SendIntConfigData(string interfaceName, string data)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDInterfaceConfigData(interfaceName, data);
            SendErtd(buffer);
        }
        public void SendIntListData(string interfaceName, string teamName, string data)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDInterfaceListData(interfaceName, teamName, data);
            SendErtd(buffer);
        }
        public void SendResponce(ErrorCodes errorCode)
        {
            byte[] buffer = ErtdProtocolFormatter.ERTDSendResponce(errorCode);

            SendErtd(buffer);
        }
        #endregion

        #region Clone, Equals, GetHashCode
        /// <summary>
        /// Makes a deep copy by a binary round trip through GetObjectData and the serialization
        /// constructor. Only the processor, formatter, packet size, format and description carry
        /// over. The copy starts with no event subscribers, an empty receive list and a fresh
        /// TraceLogger, and its port state stays at the field's default.
        /// </summary>
        public object Clone()
        {
            object newObj = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(4096))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(ms, this);
                    ms.Position = 0;
                    newObj = bf.Deserialize(ms);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown with its original stack, so callers
                // still see the serialization error.
                Logger.LogError(ex.Message);
                throw;
            }
            return newObj;
        }

        /// <summary>
        /// Checks to see if the endpoint is the same for both instances.  The base
        /// implementation compares the instances with Equals.
        /// </summary>
        /// <param name="ertd">ERTD instance to be compared against</param>
        /// <returns>Returns true if Equals returns true, otherwise false is returned.</returns>
        public virtual bool EndpointEquals(ERTD_Base ertd)
        {
            return this.Equals(ertd);
        }
        /// <summary>
        /// Checks if the ERTD_Base is the same as the object given.  This compares ConnectionInfo,
        /// ConnectionInfoFormat, Description and MaxPacketSize to determine equality.
        /// </summary>
        /// <param name="obj">ERTD_Base (or derived) instance to be compared against.</param>
        /// <returns>Returns true if the compared properties are the same for both ERTD instances, otherwise false is returned.</returns>
        public override bool Equals(object obj)
        {
            ERTD_Base other = obj as ERTD_Base;
            if (other == null)
                return false;
            if (!ConnectionInfo.Equals(other.ConnectionInfo))
                return false;
            if (!ConnectionInfoFormat.Equals(other.ConnectionInfoFormat))
                return false;
            // Two null descriptions count as equal, and one null against a value counts as
            // unequal.
            if (Description != null || other.Description != null)
            {
                if (Description == null || other.Description == null)
                    return false;
                if (!Description.Equals(other.Description))
                    return false;
            }
            if (!MaxPacketSize.Equals(other.MaxPacketSize))
                return false;
            return true;
        }
        /// <summary>
        /// Gets the hash code of the ERTD_Base from the properties compared in Equals.
        /// </summary>
        /// <returns>Hash code of the compared properties</returns>
        public override int GetHashCode()
        {
            // Hashes exactly the fields Equals compares, so equal instances hash alike; a null
            // description contributes 0.
            return ConnectionInfo.GetHashCode()
                   ^ ConnectionInfoFormat.GetHashCode()
                   ^ (Description != null ? Description.GetHashCode() : 0)
                   ^ (int)MaxPacketSize;
        }
        #endregion

        #region ISerializable Members

        /// <summary>
        /// The key names match those GetObjectData writes. A derived type that stores more data
        /// adds keys in its override and reads them in its own constructor chained to this one.
        /// Non-serialized fields come only from their initializers, so port state and subscribers
        /// are not restored.
        /// </summary>
        protected ERTD_Base(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            _ErtdProtocolProcessor = (Base_Protocol_Processor)info.GetValue("ErtdProtocolProcessor", typeof(Base_Protocol_Processor));
            _ErtdProtocolFormatter = (Base_Protocol_Formatter)info.GetValue("ErtdProtocolFormatter", typeof(Base_Protocol_Formatter));
            MaxPacketSize = (uint)info.GetValue("MaxPacketSize", typeof(uint));
            ConnectionInfoFormat = (string)info.GetValue("ConnectionInfoFormat", typeof(string));
            Description = (string)info.GetValue("Description", typeof(string));
        }
        /// <summary>
        /// Virtual so transports can append their endpoint settings after the five base values.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");
            info.AddValue("ErtdProtocolProcessor", _ErtdProtocolProcessor);
            info.AddValue("ErtdProtocolFormatter", _ErtdProtocolFormatter);
            info.AddValue("MaxPacketSize", MaxPacketSize);
            info.AddValue("ConnectionInfoFormat", ConnectionInfoFormat);
            info.AddValue("Description", Description);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Unlike Close, this releases the event even while it is set. With disposing false nothing
        /// is released, because the only resource here is a managed wait handle.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Same release as in Close, under the same receive-list lock, so the worker and
                // QueueReceiveErtd see null instead of a closed handle.
                lock (rxDataList)
                {
                    var handle = rxThreadRunning;
                    if (handle != null)
                    {
                        rxThreadRunning = null;
                        handle.Close();
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
