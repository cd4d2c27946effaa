/*
 * Extends the UDP link so that its send address follows a group address and its socket carries a
 * multicast time to live. Setting AddressMulticast rewrites AddressSend. The TTL setter writes to
 * the socket only while one is open, so Open reapplies the stored value once the socket exists.
 * Binding, receiving and sending are left to ERTD_UDP, and serialization adds two keys to the ones
 * ERTD_UDP writes.
 */
using System;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// UDP endpoint that sends to a multicast group without joining it. It binds and receives as
    /// ERTD_UDP does.
    /// </summary>
    [Serializable]
    public class ERTD_MulticastHost : ERTD_UDP, ISerializable
    {
        #region Private Variables

        /// <summary>
        /// Starts equal to ERTD_UDP's default send address, the limited broadcast address.
        /// </summary>
        private string addressMulticast = "255.255.255.255";
        private int multicastTimeToLive = 2;

        #endregion

        #region Public Properties

        /// <summary>
        /// Group the udp packets are sent to.
        /// </summary>
        public string AddressMulticast
        {
            get { return addressMulticast; }
            set
            {
                addressMulticast = value;
                // Sending always goes to the group address.
                AddressSend = value;
            }
        }

        /// <summary>
        ///  Number of routers a UDP packet can pass through before it expires.
        /// </summary>
        public int MulticastTimeToLive
        {
            get { return multicastTimeToLive; }
            set
            {
                multicastTimeToLive = value;
                // While the link is closed, UdpSocket is null, so the value is only stored here
                // until Open applies it.
                if (IsOpen())
                    UdpSocket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, multicastTimeToLive);
            }
        }

        public override string ConnectionInfo
        {
            get
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, ConnectionInfoFormat, Port, AddressBind, AddressMulticast, MulticastTimeToLive);
            }
        }

        #endregion

        #region Constructors

        public ERTD_MulticastHost()
        {
            // Sets the default send address from the group field, so AddressSend and
            // AddressMulticast start with the same value.
            AddressSend = addressMulticast;
            ConnectionInfoFormat = "MulticastHost: Port={0} Bind={1} Multicast={2} TTL={3}";
        }

        #endregion

        #region Public Methods

        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public override void Open()
        {
            base.Open();
            // Applies the time to live to the socket base.Open left open, if any.
            MulticastTimeToLive = multicastTimeToLive;
        }

        #endregion

        #region Serialization

        protected ERTD_MulticastHost(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            // Fields are restored directly rather than through the setters, so AddressSend keeps
            // the value the base constructor read from its own key.
            addressMulticast = (string)info.GetValue("AddressMulticast", typeof(string));
            multicastTimeToLive = (int)info.GetValue("MulticastTimeToLive", typeof(int));
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            // The base keys are written first; these unprefixed names sit beside ERTD_UDP's
            // Udp-prefixed ones.
            base.GetObjectData(info, context);
            info.AddValue("AddressMulticast", addressMulticast);
            info.AddValue("MulticastTimeToLive", multicastTimeToLive);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            // The explicit interface member forwards to the virtual method, so a formatter calling
            // through ISerializable still reaches an override in a derived class.
            GetObjectData(info, context);
        }

        #endregion
    }
}
