/*
 * Carries ERTD bytes over a serial line. Under a lock, Open drops any previous port, builds a
 * SerialPort from the five line settings, hooks its DataReceived handler and opens it. Bytes read
 * in that handler are queued as received data, and SendErtd writes through Write before handing
 * the buffer to the base class. The serialPort field is the shared state: IsOpen tests it,
 * ClosePort clears it under the lock before disposing, and the handler compares against it to tell
 * a live port's failure from a replaced one's.
 */
using System;
using System.IO.Ports;
using System.Security.Permissions;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// Serial port link. Bytes from DataReceived are received with the port name as source. Only
    /// the settings written in GetObjectData survive binary serialization, and the port is rebuilt
    /// by Open.
    /// </summary>
    [Serializable]
    public class ERTD_Serial : ERTD_Base, ISerializable
    {
        #region Private Variables

        /// <summary>
        /// Guards serialPort; Monitor locks are reentrant, so ClosePort can lock again while Open
        /// already holds the lock.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private Object lockObj = new Object();
        [NonSerialized]
        [XmlIgnore]
        private SerialPort serialPort = null;

        #endregion

        #region Public Properties

        public string PortName
        { get; set; }

        public int BaudRate
        { get; set; }

        public Parity Parity
        { get; set; }

        public int DataBits
        { get; set; }

        public StopBits StopBits
        { get; set; }

        public override string ConnectionInfo
        {
            get
            {
                // For example, COM1 at the defaults gives "Serial: COM1 19200,None,8,One".
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, ConnectionInfoFormat, PortName, BaudRate, Parity, DataBits, StopBits);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The line settings start at GpiSI32Port's defaults: 19200 baud, no parity, 8 data bits,
        /// one stop bit.
        /// </summary>
        public ERTD_Serial()
        {
            // An empty name stays until it is set; SerialPort rejects it, so Open would throw and
            // end in OnError.
            PortName = string.Empty;
            BaudRate = 19200;
            Parity = Parity.None;
            DataBits = 8;
            StopBits = StopBits.One;
            ConnectionInfoFormat = "Serial: {0} {1},{2},{3},{4}";
        }

        #endregion

        #region Public Methods

        public override bool IsOpen()
        {
            // This is true from the moment Open assigns the port, before port.Open succeeds; a
            // failed open clears it again in the catch.
            return serialPort != null;
        }

        /// <summary>
        /// Drops any port already held and opens it again. A failure is logged and leaves the link
        /// in the Error state with its message.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public override void Open()
        {
            try
            {
                lock (lockObj)
                {
                    base.Open();
                    // Releases a port left from an earlier Open before a new one claims the name.
                    ClosePort();
                    SerialPort port = new SerialPort(PortName, BaudRate, Parity, DataBits, StopBits);
                    // The port is stored before port.Open, so if opening throws, the catch's
                    // ClosePort finds and disposes it.
                    serialPort = port;
                    // The handler is hooked before opening, so data arriving as soon as the port
                    // opens has a handler.
                    port.DataReceived += serialPort_DataReceived;
                    port.Open();
                    OnPortStateChanged(ErtdPortState.Open);
                }
            }
            catch (Exception ex)
            {
                // This runs outside the lock, and ClosePort takes the lock itself.
                ClosePort();
                Logger.LogError(ex.Message);
                OnError(ex);
            }
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public override void Close()
        {
            // The finally block raises Closed even if base.Close or disposal throws.
            try
            {
                base.Close();
                ClosePort();
            }
            finally
            {
                OnPortStateChanged(ErtdPortState.Closed);
            }
        }

        /// <summary>
        /// Writes the buffer to the port. The buffer is dropped while the link is closed.
        /// </summary>
        public override void SendErtd(byte[] ertdBuffer)
        {
            // Write returns false for a closed port, a null or empty buffer, or a failed write,
            // and then the base class never sees the buffer.
            if (Write(ertdBuffer))
                base.SendErtd(ertdBuffer);
        }

        /// <summary>
        /// The port has one far end, so destination only labels the data event.
        /// </summary>
        public override void SendErtd(byte[] ertdBuffer, string destination)
        {
            if (Write(ertdBuffer))
                base.SendErtd(ertdBuffer, destination);
        }

        #endregion

        #region Serial Port

        private bool Write(byte[] ertdBuffer)
        {
            // A local copy keeps a ClosePort on another thread from nulling the field between the
            // check and the write.
            SerialPort port = serialPort;
            if (port == null || ertdBuffer == null || ertdBuffer.Length == 0)
                return false;
            try
            {
                port.Write(ertdBuffer, 0, ertdBuffer.Length);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.Message);
                OnError(ex);
                return false;
            }
        }

        /// <summary>
        /// SerialPort raises this event on a worker thread. A failure is reported only while the
        /// port is still the one in use.
        /// </summary>
        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort port = sender as SerialPort;
            if (port == null)
                return;
            try
            {
                // This is a snapshot of the waiting bytes; Read may return fewer, so count rather
                // than available bounds the queued data.
                int available = port.BytesToRead;
                if (available > 0)
                {
                    byte[] data = new byte[available];
                    int count = port.Read(data, 0, available);
                    QueueReceiveErtd(data, 0, count, PortName);
                }
            }
            catch (Exception ex)
            {
                // Once ClosePort has cleared or replaced serialPort, errors from the old port are
                // dropped without logging.
                if (port == serialPort)
                {
                    Logger.LogError(ex.Message);
                    OnError(ex);
                }
            }
        }

        private void ClosePort()
        {
            lock (lockObj)
            {
                var port = serialPort;
                if (port != null)
                {
                    // The field is cleared before unhooking and disposing, so a DataReceived call
                    // still running sees that its port is no longer current.
                    serialPort = null;
                    port.DataReceived -= serialPort_DataReceived;
                    port.Dispose();
                }
            }
        }

        #endregion

        #region Serialization

        protected ERTD_Serial(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            // Field initializers run in this constructor too, so lockObj is recreated and
            // serialPort starts null; the keys match those GetObjectData writes.
            PortName = (string)info.GetValue("PortName", typeof(string));
            BaudRate = (int)info.GetValue("BaudRate", typeof(int));
            Parity = (Parity)info.GetValue("Parity", typeof(Parity));
            DataBits = (int)info.GetValue("DataBits", typeof(int));
            StopBits = (StopBits)info.GetValue("StopBits", typeof(StopBits));
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            base.GetObjectData(info, context);
            info.AddValue("PortName", PortName);
            info.AddValue("BaudRate", BaudRate);
            info.AddValue("Parity", Parity);
            info.AddValue("DataBits", DataBits);
            info.AddValue("StopBits", StopBits);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            GetObjectData(info, context);
        }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            // The SerialPort is released only on an explicit Dispose, not on the finalizer path.
            if (disposing)
                ClosePort();
            base.Dispose(disposing);
        }

        #endregion
    }
}
