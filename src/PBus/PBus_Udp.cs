using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Privifen.V7000.PBus
{
    /// <summary>
    /// PBus on UDP. Port is the UDP port number as text; the socket is bound on all addresses.
    /// Each frame goes to the endpoint last heard from, or to the broadcast address on Port
    /// before anyone has been heard.
    /// </summary>
    [Serializable]
    public class PBus_Udp : PBus_BaseTransport
    {
        #region Members

        [NonSerialized]
        private UdpClient udpClient = null;

        [NonSerialized]
        private IPEndPoint sendEndPoint = null;

        #endregion

        #region Methods

        /// <summary>
        /// Binds the socket on all addresses and starts reading, closing any socket this object
        /// already holds. The address is shared, so other bus members on this machine can bind
        /// the same port.
        /// </summary>
        public override bool Open()
        {
            Close();

            UdpClient client = new UdpClient(AddressFamily.InterNetwork);
            try
            {
                int port = int.Parse(Port, CultureInfo.InvariantCulture);
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                client.Client.Bind(new IPEndPoint(IPAddress.Any, port));
                sendEndPoint = new IPEndPoint(IPAddress.Broadcast, port);
            }
            catch (Exception)
            {
                client.Close();
                return false;
            }

            udpClient = client;
            new Thread(ReceiveLoop) { IsBackground = true }.Start(client);
            return true;
        }

        public override void Close()
        {
            if (udpClient != null)
            {
                udpClient.Close();
                udpClient = null;
            }
        }

        protected override void Send(byte[] frame)
        {
            UdpClient client = udpClient;
            if (client == null)
                return;

            try
            {
                client.Send(frame, frame.Length, sendEndPoint);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads datagrams until the socket is closed. The sender of each datagram becomes the
        /// endpoint that later frames are sent to.
        /// </summary>
        private void ReceiveLoop(object state)
        {
            UdpClient client = (UdpClient)state;
            while (true)
            {
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = client.Receive(ref remote);
                }
                catch (Exception)
                {
                    // Closing the socket ends the wait with an exception.
                    return;
                }

                sendEndPoint = remote;
                OnReceived(data, data.Length);
            }
        }

        #endregion
    }
}
