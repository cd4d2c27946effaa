using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;

namespace Privifen.V7000.ERTD
{
    [Serializable]
    public class ERTD_MulticastClient : ERTD_UDP, ISerializable
    {
        #region Private Variables

        /// <summary>
        /// Serializes the address setter against Open. The field initializer runs in every
        /// constructor, including the deserialization one, so the lock object is never null even
        /// though it is not serialized.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private Object lockObj = new Object();
        /// <summary>
        /// Broadcast is the "no group" value: Open skips the membership and multicast options when
        /// it sees it.
        /// </summary>
        private IPAddress _ipAddressMulticast = IPAddress.Broadcast;
        /// <summary>
        /// Inclusive bounds used by IsValidMulticastAddress.
        /// </summary>
        private readonly IPAddress ipAddressMulticastStart = IPAddress.Parse("224.0.0.0");
        private readonly IPAddress ipAddressMulticastEnd = IPAddress.Parse("239.255.255.255");
        /// <summary>
        /// Stored here and pushed to the socket on Open, or at once if the setter runs while the
        /// client is open.
        /// </summary>
        private int multicastTimeToLive = 2;
        private bool multicastLoopback = true;

        #endregion

        #region Public Properties

        /// <summary>
        /// Address to send the udp packets.
        /// </summary>
        public string AddressMulticast
        {
            get
            {
                return this._ipAddressMulticast.ToString();
            }
            set
            {
                lock (this.lockObj)
                {
                    // Null or empty input clears the group back to broadcast instead of throwing.
                    if (String.IsNullOrEmpty(value))
                    {
                        this._ipAddressMulticast = IPAddress.Broadcast;
                    }
                    else
                    {
                        // Text that is not an IP address makes Parse throw before any field
                        // changes, so the old address and AddressSend stay as they were.
                        IPAddress tempAddress = IPAddress.Parse(value);
                        if (this.IsValidMulticastAddress(tempAddress))
                            this._ipAddressMulticast = tempAddress;
                        else
                            this._ipAddressMulticast = IPAddress.Broadcast;
                    }

                    // Only the send address changes here. Group membership is set only in Open, so
                    // a new group is joined only after the next Open.
                    this.AddressSend = this._ipAddressMulticast.ToString();
                }
            }
        }

        /// <summary>
        ///  Number of routers a UDP packet can pass through before it expires.
        /// </summary>
        public int MulticastTimeToLive
        {
            get
            {
                return this.multicastTimeToLive;
            }
            set
            {
                // The value is always stored. The socket is updated only when open, because
                // otherwise there is no socket to set.
                this.multicastTimeToLive = value;
                if (this.IsOpen())
                    this.UdpSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, this.multicastTimeToLive);
            }
        }

        /// <summary>
        /// Will messages be looped back to your own
        /// Multicast client or not.
        /// </summary>
        public bool MulticastLoopback
        {
            get
            {
                return this.multicastLoopback;
            }
            set
            {
                this.multicastLoopback = value;
                if (this.IsOpen())
                    this.UdpSocket.MulticastLoopback = this.multicastLoopback;
            }
        }

        /// <summary>
        /// Connection information
        /// </summary>
        public override string ConnectionInfo
        {
            get
            {
                // Arguments fill {0} to {3} of the default format in this order: port, bind,
                // multicast, send.
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, this.ConnectionInfoFormat, this.Port, this.AddressBind, this.AddressMulticast, this.AddressSend);
            }
        }

        #endregion

        #region Constructors

        public ERTD_MulticastClient()
        {
            this._ipAddressMulticast = IPAddress.Broadcast;
            this.ConnectionInfoFormat = getDefaultConnectionInfoFormat();
        }

        public ERTD_MulticastClient(int port)
           : base(port)
        {
            this._ipAddressMulticast = IPAddress.Broadcast;
            this.ConnectionInfoFormat = getDefaultConnectionInfoFormat();
        }

        public ERTD_MulticastClient(int port, string address)
            : base(port)
        {
            // Unlike the setter, this constructor does not check the range, so any parsable
            // address, even a non-multicast one, is kept as the group.
            this._ipAddressMulticast = IPAddress.Parse(address);
            this.AddressSend = this._ipAddressMulticast.ToString();
            this.ConnectionInfoFormat = getDefaultConnectionInfoFormat();
        }

        private static string getDefaultConnectionInfoFormat()
        {
            return "MulticastClient: Port={0} Bind={1} Multicast={2} Send={3}";
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Compares the addresses as numbers, so both bounds count as valid.
        /// </summary>
        private bool IsValidMulticastAddress(IPAddress tempAddress)
        {
            long testAddress = this.GetAddressValue(tempAddress.GetAddressBytes());
            long startAddress = this.GetAddressValue(this.ipAddressMulticastStart.GetAddressBytes());
            long endAddress = this.GetAddressValue(this.ipAddressMulticastEnd.GetAddressBytes());

            return (testAddress >= startAddress && testAddress <= endAddress);
        }

        /// <summary>
        /// This method using all of the bytes to get a value representing the IPv4 address
        /// we are multicasting to.
        /// </summary>
        /// <param name="tempBytes">The byte array representation of the IPv4 address.</param>
        /// <returns>A unique value for an IPv4 address.</returns>
        private long GetAddressValue(byte[] tempBytes)
        {
            long addressValue = 0;
            foreach (byte b in tempBytes)
            {
                addressValue *= 256;
                addressValue += Convert.ToInt16(b);
            }
            return addressValue;
        }

        [System.Security.Permissions.EnvironmentPermission(System.Security.Permissions.SecurityAction.LinkDemand, Unrestricted = true)]
        public override void Open()
        {
            try
            {
                lock (this.lockObj)
                {
                    // Closing first means a repeated Open replaces the previous socket instead of
                    // adding to it. The option calls below use the UdpSocket that OpenHelper
                    // leaves behind.
                    this.Close();
                    this.OpenHelper();

                    // In broadcast mode no group is joined, and the TTL and loopback settings are
                    // not applied on open.
                    if (!IPAddress.Broadcast.Equals(this._ipAddressMulticast))
                    {
                        // So, I recently discovered that I am able to setup more than one socket on the same machine
                        // but with a different bindIP and 1 common multicast ip. As long as I do not enabled multicast
                        // loop back, it works.
                        UdpSocket.SetSocketOption(
                            SocketOptionLevel.IP,
                            SocketOptionName.AddMembership,
                            new MulticastOption(this._ipAddressMulticast, IPAddress.Parse(this.AddressBind)));

                        // TTL and loopback are applied only after the join succeeds; a failed join
                        // skips them and goes to the catch.
                        this.UdpSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, this.multicastTimeToLive);
                        this.UdpSocket.MulticastLoopback = this.multicastLoopback;
                    }

                    // Open state is reported only once every step above has succeeded.
                    this.OnPortStateChanged(ErtdPortState.Open);
                }
            }
            catch (System.Net.Sockets.SocketException err)
            {
                // Socket errors are logged and the port is closed again. Nothing is rethrown, so
                // the caller learns of the failure only through the log and the port state.
                Logger.LogError(err.Message);
                this.Close();
            }
            catch (Exception err)
            {
                Logger.LogError(err.Message);
                this.Close();
            }
        }

        #endregion

        #region Serialization

        protected ERTD_MulticastClient(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            // Use the info.GetValue calls to retrieve the
            //  values from the serialization stream.

            this._ipAddressMulticast = IPAddress.Parse((string)info.GetValue("AddressMulticast", typeof(string)));
            // Loopback is not read back, so a deserialized client keeps the field's initial value
            // of true.
            this.multicastTimeToLive = (int)info.GetValue("MulticastTimeToLive", typeof(int));
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand,
            SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            base.GetObjectData(info, context);

            // Multicast Client Properties.
            info.AddValue("Port", this.Port, typeof(int));
            // These entries repeat values that ERTD_UDP writes under its own "Udp" keys, so the
            // names do not clash.
            info.AddValue("AddressBind", this.AddressBind, typeof(string));
            // Written as text, because the deserializing constructor parses it with
            // IPAddress.Parse.
            info.AddValue("AddressMulticast", this._ipAddressMulticast.ToString(), typeof(string));
            info.AddValue("AddressSend", this.AddressSend, typeof(string));
            info.AddValue("RxBufferSize", this.RxBufferSize, typeof(int));

            // Multicast variables.
            info.AddValue("MulticastTimeToLive", this.multicastTimeToLive, typeof(int));
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand,
           Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // Forwards to the virtual method, so a derived class's override still runs through the
            // interface.
            this.GetObjectData(info, context);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Empty for now.
            }

            // Nothing is released here; all cleanup is left to the UDP base.
            base.Dispose(disposing);
        }

        #endregion
    }
}
