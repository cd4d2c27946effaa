using System;
using System.Runtime.Serialization;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// Standard real-time-data protocol processor: the ERTD frame without the packet length
    /// field, so a packet ends at its end byte.
    /// </summary>
    [Serializable]
    public class SRTD_Protocol_Processor : ERTD_Protocol_Processor, ISerializable
    {
        public SRTD_Protocol_Processor()
        {
            CheckPacketLength = false;
        }

        #region Serialization
        protected SRTD_Protocol_Processor(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            CheckPacketLength = false;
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
