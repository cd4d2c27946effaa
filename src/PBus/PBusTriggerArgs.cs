using System;

namespace Privifen.V7000.PBus
{
    /// <summary>
    /// This class contains the address mask and function passed when a PBus trigger is received.
    /// </summary>
    public class PBusTriggerArgs : EventArgs
    {
        /// <summary>
        /// One bit per device address: bit N set means the trigger is for address N.
        /// </summary>
        public int AddressMask { get; set; }

        /// <summary>
        /// Function number carried by the trigger.
        /// </summary>
        public int Function { get; set; }

        /// <summary>
        /// True when bit <paramref name="address"/> of AddressMask is set. Addresses outside 0 to
        /// 31 never match.
        /// </summary>
        /// <param name="address">Device address, 0 to 31.</param>
        public bool DoesAddressMatchMask(int address)
        {
            if (address < 0 || address > 31)
                return false;

            return ((AddressMask >> address) & 1) != 0;
        }
    }
}
