using System;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

using Privifen.V7000.ERTD;

namespace Privifen.V7000.PBus
{
    /// <summary>
    /// Common part of the PBus transports: builds the trigger and query response frames and hands
    /// every received byte to the Protocol_Processor. A derived class opens the link, reads from
    /// it and sends the frames.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(PBus_Serial))]
    [XmlInclude(typeof(PBus_Udp))]
    [XmlInclude(typeof(PBus_TcpHost))]
    public abstract class PBus_BaseTransport : IDisposable
    {
        #region Members

        /// <summary>
        /// The longest name a query response carries.
        /// </summary>
        private const int maxNameLength = 254;

        /// <summary>
        /// Runtime state: not serialized, and made anew by OnDeserializing so that a deserialized
        /// transport has a processor before its owner subscribes to the events.
        /// </summary>
        [NonSerialized]
        private PBus_Protocol_Processor protocolProcessor = new PBus_Protocol_Processor();

        #endregion

        #region Properties

        /// <summary>
        /// Where the transport connects: a serial port name, or a UDP or TCP port number as text.
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        /// Parses the received bytes and raises the trigger and query events.
        /// </summary>
        [XmlIgnore]
        public PBus_Protocol_Processor Protocol_Processor
        {
            get { return protocolProcessor; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens the link. Returns false when it cannot be opened.
        /// </summary>
        public abstract bool Open();

        /// <summary>
        /// Closes the link. Closing a closed link does nothing.
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Sends a trigger frame: address 0, tag 'T', the address mask most significant byte
        /// first, then the function number as one byte.
        /// </summary>
        public void Trigger(int addressMask, int function)
        {
            byte[] payload = new byte[]
            {
                (byte)(addressMask >> 24),
                (byte)(addressMask >> 16),
                (byte)(addressMask >> 8),
                (byte)addressMask,
                (byte)function,
            };

            Send(Mdp_Protocol_Formatter.FormatMdpData(0, PBus_Protocol_Processor.TriggerTag, payload));
        }

        /// <summary>
        /// Sends a query response frame: address 0, tag 'R', the name in ASCII cut to 254 bytes.
        /// </summary>
        public void QueryResponse(string name)
        {
            byte[] payload = Encoding.ASCII.GetBytes(name);
            if (payload.Length > maxNameLength)
                Array.Resize(ref payload, maxNameLength);

            Send(Mdp_Protocol_Formatter.FormatMdpData(0, PBus_Protocol_Processor.ResponseTag, payload));
        }

        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Sends one frame on the link. Does nothing while the link is closed.
        /// </summary>
        protected abstract void Send(byte[] frame);

        /// <summary>
        /// Hands received bytes to the processor. Readers on several threads take turns, and an
        /// exception from an event handler is dropped so that it does not stop the reader.
        /// </summary>
        protected void OnReceived(byte[] data, int count)
        {
            try
            {
                lock (protocolProcessor)
                {
                    protocolProcessor.AddRxData(data, 0, count);
                }
            }
            catch (Exception)
            {
            }
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            protocolProcessor = new PBus_Protocol_Processor();
        }

        #endregion
    }
}
