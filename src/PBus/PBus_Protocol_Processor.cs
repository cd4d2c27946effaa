using System;

namespace Privifen.V7000.PBus
{
    /// <summary>
    /// Parses PBus frames from received bytes and raises an event for each trigger or query.
    /// <para>
    /// A frame uses the MDP framing built by Mdp_Protocol_Formatter.FormatMdpData:
    /// 0x55, 0xAA, address, payload length, tag, header checksum, then, when the length is not
    /// zero, the payload and a payload checksum.
    /// </para>
    /// </summary>
    public class PBus_Protocol_Processor
    {
        #region Constants

        /// <summary>
        /// Tag 'T': address 0, payload the 32-bit address mask (most significant byte first) and
        /// the function number.
        /// </summary>
        internal const byte TriggerTag = 0x54;

        /// <summary>
        /// Tag 'Q': address the device asked for, no payload.
        /// </summary>
        internal const byte QueryTag = 0x51;

        /// <summary>
        /// Tag 'R': address 0, payload the device name in ASCII.
        /// </summary>
        internal const byte ResponseTag = 0x52;

        /// <summary>
        /// Six header bytes, up to 255 payload bytes and the payload checksum.
        /// </summary>
        private const int maxFrameLength = 262;

        #endregion

        #region Members

        private byte[] frame = new byte[maxFrameLength];
        private int received = 0;

        #endregion

        #region Events

        /// <summary>
        /// Raised for each trigger frame received.
        /// </summary>
        public event EventHandler<PBusTriggerArgs> TriggerEvent;

        /// <summary>
        /// Raised for each query frame received.
        /// </summary>
        public event EventHandler<PBusAddressArgs> QueryEvent;

        #endregion

        #region Methods

        /// <summary>
        /// Adds received bytes to the processor. The parse state is kept between calls, so a
        /// frame may be split across several calls.
        /// </summary>
        /// <param name="rxData">A byte array of the received data.</param>
        /// <param name="start">Start index of the data to add.</param>
        /// <param name="count">Count of bytes.</param>
        public void AddRxData(byte[] rxData, int start, int count)
        {
            for (int i = start; i < start + count; i++)
            {
                AddRxData(rxData[i]);
            }
        }

        /// <summary>
        /// Adds a single received byte. A bad sync byte or checksum drops the frame, and the parser
        /// waits for the next 0x55.
        /// </summary>
        private void AddRxData(byte rxByte)
        {
            frame[received++] = rxByte;

            if (received == 1)
            {
                if (rxByte != 0x55)
                    received = 0;
            }
            else if (received == 2)
            {
                if (rxByte != 0xAA)
                    received = 0;
            }
            else if (received == 6)
            {
                if (Checksum(0, 6) != 0)
                {
                    received = 0;
                }
                else if (frame[3] == 0)
                {
                    ProcessFrame();
                    received = 0;
                }
            }
            else if (received > 6 && received == frame[3] + 7)
            {
                if (Checksum(6, frame[3] + 1) == 0)
                    ProcessFrame();

                received = 0;
            }
        }

        /// <summary>
        /// A block is good when its bytes, check byte included, add up to a multiple of 256.
        /// </summary>
        private int Checksum(int start, int count)
        {
            int sum = 0;
            for (int i = start; i < start + count; i++)
            {
                sum += frame[i];
            }

            return sum & 0xFF;
        }

        /// <summary>
        /// Raises the event for a complete frame. Trigger frames need their five payload bytes,
        /// and frames with any other tag raise nothing.
        /// </summary>
        private void ProcessFrame()
        {
            switch (frame[4])
            {
                case TriggerTag:
                    EventHandler<PBusTriggerArgs> trigger = TriggerEvent;
                    if (frame[3] == 5 && trigger != null)
                    {
                        trigger(this, new PBusTriggerArgs()
                        {
                            AddressMask = (frame[6] << 24) | (frame[7] << 16) | (frame[8] << 8) | frame[9],
                            Function = frame[10],
                        });
                    }
                    break;

                case QueryTag:
                    EventHandler<PBusAddressArgs> query = QueryEvent;
                    if (query != null)
                        query(this, new PBusAddressArgs() { Address = frame[2] });
                    break;
            }
        }

        #endregion
    }
}
