using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Privifen.V7000.PBus
{
    /// <summary>
    /// PBus on TCP as the listening side. Port is the TCP port number as text; the listener
    /// accepts any number of peers on all addresses. Frames from every peer are read, and each
    /// sent frame goes to every peer.
    /// </summary>
    [Serializable]
    public class PBus_TcpHost : PBus_BaseTransport
    {
        #region Members

        [NonSerialized]
        private TcpListener listener = null;

        /// <summary>
        /// The connected peers, and the lock for them. A new list is made on each Open, and Close
        /// sets the field to null, so a peer accepted after Close is not kept.
        /// </summary>
        [NonSerialized]
        private List<TcpClient> peers = null;

        #endregion

        #region Methods

        /// <summary>
        /// Starts listening, closing any listener and peers this object already holds.
        /// </summary>
        public override bool Open()
        {
            Close();

            TcpListener newListener;
            try
            {
                newListener = new TcpListener(IPAddress.Any, int.Parse(Port, CultureInfo.InvariantCulture));
                newListener.Start();
            }
            catch (Exception)
            {
                return false;
            }

            List<TcpClient> newPeers = new List<TcpClient>();
            listener = newListener;
            peers = newPeers;
            new Thread(() => AcceptLoop(newListener, newPeers)) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// Stops listening and closes every peer.
        /// </summary>
        public override void Close()
        {
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }

            List<TcpClient> current = peers;
            if (current != null)
            {
                lock (current)
                {
                    peers = null;
                    foreach (TcpClient peer in current)
                    {
                        peer.Close();
                    }
                    current.Clear();
                }
            }
        }

        /// <summary>
        /// Writes the frame to every peer. A peer that fails the write is closed and dropped.
        /// </summary>
        protected override void Send(byte[] frame)
        {
            List<TcpClient> current = peers;
            if (current == null)
                return;

            lock (current)
            {
                foreach (TcpClient peer in current.ToArray())
                {
                    try
                    {
                        peer.GetStream().Write(frame, 0, frame.Length);
                    }
                    catch (Exception)
                    {
                        current.Remove(peer);
                        peer.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Accepts peers until the listener is stopped, and starts a reader for each.
        /// </summary>
        private void AcceptLoop(TcpListener acceptListener, List<TcpClient> acceptPeers)
        {
            while (true)
            {
                TcpClient peer;
                try
                {
                    peer = acceptListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Stopping the listener ends the wait with an exception.
                    return;
                }

                lock (acceptPeers)
                {
                    if (peers != acceptPeers)
                    {
                        peer.Close();
                        return;
                    }
                    acceptPeers.Add(peer);
                }

                new Thread(() => ReadLoop(peer, acceptPeers)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Reads from one peer until it disconnects or is closed, then drops it.
        /// </summary>
        private void ReadLoop(TcpClient peer, List<TcpClient> readPeers)
        {
            byte[] buffer = new byte[1024];
            try
            {
                NetworkStream stream = peer.GetStream();
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    OnReceived(buffer, count);
                }
            }
            catch (Exception)
            {
            }

            lock (readPeers)
            {
                readPeers.Remove(peer);
            }
            peer.Close();
        }

        #endregion
    }
}
