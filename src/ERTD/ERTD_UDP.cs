using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Security.Permissions;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// UDP endpoint bound to AddressBind:Port. Every datagram received is passed on as received
    /// data, with the sender's endpoint as its source, and sent data goes to AddressSend:Port.
    /// Only the settings written in GetObjectData survive binary serialization, and the socket is
    /// rebuilt by Open.
    /// </summary>
    [Serializable]
    public class ERTD_UDP : ERTD_Base, ISerializable
    {
        #region Private Variables

        [NonSerialized]
        [XmlIgnore]
        private Object lockObj = new Object();
        [NonSerialized]
        [XmlIgnore]
        private Socket udpSocket = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// Port that is both bound and sent to.
        /// </summary>
        public int Port
        { get; set; }

        /// <summary>
        /// Local address the socket is bound to.
        /// </summary>
        public string AddressBind
        { get; set; }

        /// <summary>
        /// Address that SendErtd(buffer) sends to.
        /// </summary>
        public string AddressSend
        { get; set; }

        /// <summary>
        /// Size of the buffer each datagram is read into; longer datagrams are cut short.
        /// </summary>
        public int RxBufferSize
        { get; set; }

        /// <summary>
        /// The open socket, or null while the link is closed.
        /// </summary>
        [XmlIgnore]
        public Socket UdpSocket
        {
            get { return udpSocket; }
        }

        public override string ConnectionInfo
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, ConnectionInfoFormat, Port, AddressBind, AddressSend);
            }
        }

        #endregion

        #region Constructors

        public ERTD_UDP()
        {
            AddressBind = "0.0.0.0";
            AddressSend = "255.255.255.255";
            RxBufferSize = 65536;
            ConnectionInfoFormat = "UDP: Port={0} Bind={1} Send={2}";
        }

        public ERTD_UDP(int port)
            : this()
        {
            Port = port;
        }

        #endregion

        #region Public Methods

        public override bool IsOpen()
        {
            return udpSocket != null;
        }

        /// <summary>
        /// Close runs first, so calling Open again reopens the socket. A failure is logged and
        /// leaves the link in the Error state.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public override void Open()
        {
            try
            {
                lock (lockObj)
                {
                    Close();
                    OpenHelper();
                    OnPortStateChanged(ErtdPortState.Open);
                }
            }
            catch (Exception ex)
            {
                CloseSocket();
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
                CloseSocket();
            }
            finally
            {
                OnPortStateChanged(ErtdPortState.Closed);
            }
        }

        /// <summary>
        /// Sends to AddressSend:Port. The buffer is dropped while the link is closed.
        /// </summary>
        public override void SendErtd(byte[] ertdBuffer)
        {
            if (SendTo(ertdBuffer, AddressSend + ":" + Port))
                base.SendErtd(ertdBuffer);
        }

        /// <summary>
        /// Sends to the "address:port" that destination names.
        /// </summary>
        public override void SendErtd(byte[] ertdBuffer, string destination)
        {
            if (SendTo(ertdBuffer, destination))
                base.SendErtd(ertdBuffer, destination);
        }

        #endregion

        #region Socket

        /// <summary>
        /// Raises Opening, creates the socket with address reuse and broadcast allowed, binds it to
        /// AddressBind:Port and starts the receive thread. The caller raises the Open state.
        /// </summary>
        protected void OpenHelper()
        {
            base.Open();
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udpSocket = socket;
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.EnableBroadcast = true;
            socket.Bind(new IPEndPoint(IPAddress.Parse(AddressBind), Port));
            Thread thread = new Thread(ReceiveThread);
            thread.IsBackground = true;
            thread.Start(socket);
        }

        private bool SendTo(byte[] ertdBuffer, string destination)
        {
            Socket socket = udpSocket;
            if (socket == null || ertdBuffer == null || ertdBuffer.Length == 0)
                return false;
            try
            {
                socket.SendTo(ertdBuffer, IPEndPoint.Parse(destination));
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
        /// Reads datagrams until the socket is closed. Close clears udpSocket before closing the
        /// socket, so only a failure of the socket still in use is reported.
        /// </summary>
        private void ReceiveThread(object state)
        {
            Socket socket = (Socket)state;
            byte[] buffer = new byte[RxBufferSize];
            try
            {
                while (true)
                {
                    EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    int count = socket.ReceiveFrom(buffer, ref remote);
                    byte[] data = new byte[count];
                    Buffer.BlockCopy(buffer, 0, data, 0, count);
                    QueueReceiveErtd(data, 0, count, remote.ToString());
                }
            }
            catch (Exception ex)
            {
                if (socket == udpSocket)
                {
                    Logger.LogError(ex.Message);
                    OnError(ex);
                }
            }
        }

        private void CloseSocket()
        {
            lock (lockObj)
            {
                var socket = udpSocket;
                if (socket != null)
                {
                    udpSocket = null;
                    socket.Close();
                }
            }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// The keys carry a "Udp" prefix, so they do not clash with the keys that
        /// ERTD_MulticastClient adds on top.
        /// </summary>
        protected ERTD_UDP(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            Port = (int)info.GetValue("UdpPort", typeof(int));
            AddressBind = (string)info.GetValue("UdpAddressBind", typeof(string));
            AddressSend = (string)info.GetValue("UdpAddressSend", typeof(string));
            RxBufferSize = (int)info.GetValue("UdpRxBufferSize", typeof(int));
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            base.GetObjectData(info, context);
            info.AddValue("UdpPort", Port);
            info.AddValue("UdpAddressBind", AddressBind);
            info.AddValue("UdpAddressSend", AddressSend);
            info.AddValue("UdpRxBufferSize", RxBufferSize);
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
                CloseSocket();
            base.Dispose(disposing);
        }

        #endregion
    }
}
