using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Security.Permissions;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// TCP server that listens on AddressBind:Port and accepts any number of connections. Each
    /// connection's bytes are received with its endpoint text as source. Only the settings written
    /// in GetObjectData survive binary serialization, and the sockets are rebuilt by Open.
    /// </summary>
    [Serializable]
    public class ERTD_TCP_Host : ERTD_Base, ISerializable
    {
        #region Private Variables

        private const int rxBufferSize = 65536;

        [NonSerialized]
        [XmlIgnore]
        private Object lockObj = new Object();
        [NonSerialized]
        [XmlIgnore]
        private Socket listener = null;
        [NonSerialized]
        [XmlIgnore]
        private List<Socket> connections = new List<Socket>();

        #endregion

        #region Public Properties

        /// <summary>
        /// Local address the host listens on.
        /// </summary>
        public string AddressBind
        { get; set; }

        /// <summary>
        /// Port the host listens on.
        /// </summary>
        public int Port
        { get; set; }

        public override string ConnectionInfo
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, ConnectionInfoFormat, AddressBind, Port);
            }
        }

        #endregion

        #region Constructors

        public ERTD_TCP_Host()
        {
            AddressBind = "0.0.0.0";
            ConnectionInfoFormat = "TCP Host: {0}:{1}";
        }

        #endregion

        #region Public Methods

        public override bool IsOpen()
        {
            return listener != null;
        }

        /// <summary>
        /// Drops the listener and every connection already held and listens again. A failure is
        /// logged and leaves the link in the Error state with its message.
        /// </summary>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public override void Open()
        {
            try
            {
                lock (lockObj)
                {
                    base.Open();
                    CloseSockets();
                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    listener = socket;
                    socket.Bind(new IPEndPoint(IPAddress.Parse(AddressBind), Port));
                    socket.Listen();
                    OnPortStateChanged(ErtdPortState.Open);
                    Thread thread = new Thread(AcceptThread);
                    thread.IsBackground = true;
                    thread.Start(socket);
                }
            }
            catch (Exception ex)
            {
                CloseSockets();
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
                CloseSockets();
            }
            finally
            {
                OnPortStateChanged(ErtdPortState.Closed);
            }
        }

        /// <summary>
        /// Writes the buffer to every connection. The buffer is dropped while the link is closed.
        /// </summary>
        public override void SendErtd(byte[] ertdBuffer)
        {
            if (Write(ertdBuffer, null))
                base.SendErtd(ertdBuffer);
        }

        /// <summary>
        /// Writes the buffer to the connection whose endpoint text is destination.
        /// </summary>
        public override void SendErtd(byte[] ertdBuffer, string destination)
        {
            if (Write(ertdBuffer, destination))
                base.SendErtd(ertdBuffer, destination);
        }

        #endregion

        #region Socket

        /// <summary>
        /// Writes to every connection, or only to the one named by destination when it is not
        /// null, and tells whether any connection took the buffer.
        /// </summary>
        private bool Write(byte[] ertdBuffer, string destination)
        {
            if (!IsOpen() || ertdBuffer == null || ertdBuffer.Length == 0)
                return false;
            Socket[] targets;
            lock (lockObj)
                targets = connections.ToArray();
            bool written = false;
            foreach (Socket connection in targets)
            {
                try
                {
                    if (destination == null || destination == connection.RemoteEndPoint.ToString())
                    {
                        connection.Send(ertdBuffer);
                        written = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex.Message);
                    OnError(ex);
                }
            }
            return written;
        }

        /// <summary>
        /// Accepts connections until the listener is closed, and starts a reader for each.
        /// </summary>
        private void AcceptThread(object state)
        {
            Socket socket = (Socket)state;
            try
            {
                while (true)
                {
                    Socket connection = socket.Accept();
                    lock (lockObj)
                    {
                        // Close ran while this connection was being accepted.
                        if (socket != listener)
                        {
                            connection.Close();
                            return;
                        }
                        connections.Add(connection);
                    }
                    Thread thread = new Thread(ReceiveThread);
                    thread.IsBackground = true;
                    thread.Start(connection);
                }
            }
            catch (Exception ex)
            {
                if (socket == listener)
                {
                    Logger.LogError(ex.Message);
                    OnError(ex);
                }
            }
        }

        /// <summary>
        /// Reads one connection until the far end closes it or it fails. A failure of a
        /// connection Close has not already dropped is logged and raised through OnError.
        /// </summary>
        private void ReceiveThread(object state)
        {
            Socket connection = (Socket)state;
            byte[] buffer = new byte[rxBufferSize];
            try
            {
                string source = connection.RemoteEndPoint.ToString();
                int count;
                while ((count = connection.Receive(buffer)) > 0)
                {
                    byte[] data = new byte[count];
                    Buffer.BlockCopy(buffer, 0, data, 0, count);
                    QueueReceiveErtd(data, 0, count, source);
                }
                RemoveConnection(connection);
            }
            catch (Exception ex)
            {
                if (RemoveConnection(connection))
                {
                    Logger.LogError(ex.Message);
                    OnError(ex);
                }
            }
        }

        private bool RemoveConnection(Socket connection)
        {
            lock (lockObj)
            {
                bool held = connections.Remove(connection);
                connection.Close();
                return held;
            }
        }

        private void CloseSockets()
        {
            lock (lockObj)
            {
                var socket = listener;
                if (socket != null)
                {
                    listener = null;
                    socket.Close();
                }
                foreach (Socket connection in connections)
                    ERTD_TCP.CloseGracefully(connection);
                connections.Clear();
            }
        }

        #endregion

        #region Serialization

        protected ERTD_TCP_Host(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            AddressBind = (string)info.GetValue("AddressBind", typeof(string));
            Port = (int)info.GetValue("Port", typeof(int));
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            base.GetObjectData(info, context);
            info.AddValue("AddressBind", AddressBind);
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
                CloseSockets();
            base.Dispose(disposing);
        }

        #endregion
    }
}
