using System;
using System.Runtime.Serialization;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// Standard real-time-data protocol formatter: the ERTD frame without the packet length
    /// field.
    /// </summary>
    [Serializable]
    public class SRTD_Protocol_Formatter : ERTD_Protocol_Formater, ISerializable
    {
        /// <summary>
        /// Protocol Formatter constructor. Leaves the packet length out of the message.
        /// </summary>
        public SRTD_Protocol_Formatter()
        {
            SetPacketLength = false;
        }

        #region Serialization
        protected SRTD_Protocol_Formatter(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            SetPacketLength = false;
        }

        [System.Security.Permissions.SecurityPermission(
                   System.Security.Permissions.SecurityAction.LinkDemand,
                   Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            GetObjectData(info, context);
        }
        #endregion
    }
}
