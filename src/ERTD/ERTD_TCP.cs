using System;
using System.Net.Sockets;
using System.Threading;
using System.Security.Permissions;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// TCP client that connects to Address:Port on Open and reads on its own thread until the far
    /// end closes the connection. Only the settings written in GetObjectData survive binary
    /// serialization, and the socket is rebuilt by Open.
    /// </summary>
    [Serializable]
    public class ERTD_TCP : ERTD_Base, ISerializable
    {
        #region Private Variables

        private const int rxBufferSize = 65536;

        [NonSerialized]
        [XmlIgnore]
        private Object lockObj = new Object();
        [NonSerialized]
        [XmlIgnore]
        private Socket tcpSocket = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// Address or host name of the far end.
        /// </summary>
        public string Address
        { get; set; }

        /// <summary>
        /// Port of the far end.
        /// </summary>
        public int Port
        { get; set; }

        public override string ConnectionInfo
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, ConnectionInfoFormat, Address, Port);
            }
        }

        #endregion

        #region Constructors

        public ERTD_TCP()
        {
            Address = string.Empty;
            ConnectionInfoFormat = "TCP: {0}:{1}";
        }

        #endregion

        #region Public Methods

        public override bool IsOpen()
        {
            return tcpSocket != null;
        }

        /// <summary>
        /// Drops any connection already held and connects again. A failure is logged and leaves
        /// the link in the Error state with its message.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public override void Open()
        {
            try
            {
                lock (lockObj)
                {
                    base.Open();
                    CloseSocket(tcpSocket);
                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    tcpSocket = socket;
                    socket.Connect(Address, Port);
                    // The reader starts only after the Open state is raised, so a far end that
                    // closes at once is reported after Open.
                    OnPortStateChanged(ErtdPortState.Open);
                    Thread thread = new Thread(ReceiveThread);
                    thread.IsBackground = true;
                    thread.Start(socket);
                }
            }
            catch (Exception ex)
            {
                CloseSocket(tcpSocket);
                Logger.LogError(ex.Message);
                OnError(ex);
            }
        }

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public override void Close()
        {
            try
            {
                base.Close();
                CloseSocket(tcpSocket);
            }
            finally
            {
                OnPortStateChanged(ErtdPortState.Closed);
            }
        }

        /// <summary>
        /// Writes the buffer to the connection. The buffer is dropped while the link is closed.
        /// </summary>
        public override void SendErtd(byte[] ertdBuffer)
        {
            if (Write(ertdBuffer))
                base.SendErtd(ertdBuffer);
        }

        /// <summary>
        /// The client has one connection, so destination only labels the data event.
        /// </summary>
        public override void SendErtd(byte[] ertdBuffer, string destination)
        {
            if (Write(ertdBuffer))
                base.SendErtd(ertdBuffer, destination);
        }

        #endregion

        #region Socket

        private bool Write(byte[] ertdBuffer)
        {
            Socket socket = tcpSocket;
            if (socket == null || ertdBuffer == null || ertdBuffer.Length == 0)
                return false;
            try
            {
                socket.Send(ertdBuffer);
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
        /// Reads until the far end closes (Closed state) or the connection fails (Error state).
        /// Close releases the socket first, so nothing is reported for a socket it closed.
        /// </summary>
        private void ReceiveThread(object state)
        {
            Socket socket = (Socket)state;
            byte[] buffer = new byte[rxBufferSize];
            try
            {
                string source = socket.RemoteEndPoint.ToString();
                int count;
                while ((count = socket.Receive(buffer)) > 0)
                {
                    byte[] data = new byte[count];
                    Buffer.BlockCopy(buffer, 0, data, 0, count);
                    QueueReceiveErtd(data, 0, count, source);
                }
                if (CloseSocket(socket))
                    OnPortStateChanged(ErtdPortState.Closed);
            }
            catch (Exception ex)
            {
                if (CloseSocket(socket))
                {
                    Logger.LogError(ex.Message);
                    OnError(ex);
                }
            }
        }

        /// <summary>
        /// Closes the socket if it is still the one in use, and tells whether it was.
        /// </summary>
        private bool CloseSocket(Socket socket)
        {
            lock (lockObj)
            {
                if (socket == null || socket != tcpSocket)
                    return false;
                tcpSocket = null;
                CloseGracefully(socket);
                return true;
            }
        }

        /// <summary>
        /// Shutdown makes the close graceful; closing a socket with a read pending would otherwise
        /// reset the connection. A socket that is not connected has nothing to shut down.
        /// </summary>
        internal static void CloseGracefully(Socket socket)
        {
            try
            {
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
            }
            socket.Close();
        }

        #endregion

        #region Serialization

        protected ERTD_TCP(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            Address = (string)info.GetValue("Address", typeof(string));
            Port = (int)info.GetValue("Port", typeof(int));
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            base.GetObjectData(info, context);
            info.AddValue("Address", Address);
            info.AddValue("Port", Port);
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
            if (disposing)
                CloseSocket(tcpSocket);
            base.Dispose(disposing);
        }

        #endregion
    }
}
