using System;

namespace Privifen.V7000.PBus
{
    /// <summary>
    /// This class contains the device address passed when a PBus query is received.
    /// </summary>
    public class PBusAddressArgs : EventArgs
    {
        /// <summary>
        /// Address of the device that is asked for.
        /// </summary>
        public int Address { get; set; }
    }
}
