/*
 * Decodes framed messages arriving on a serial line and turns them into set or cleared events on
 * 32 general-purpose inputs. Open creates and opens a SerialPort and subscribes to its
 * DataReceived event. Each chunk of bytes read there is fed one byte at a time through a frame
 * state machine whose buffer, count and checksum fields persist between events, so a frame split
 * across reads still completes. A complete frame whose checksums pass is handed to ProcessData,
 * which reads an input number from the payload and triggers that input. Only the five serial
 * settings are saved by serialization, and equality compares those same settings.
 */
using System;
using System.Text;
using System.Globalization;
using System.IO.Ports;
using Privifen.V7000.Protocols;

namespace Privifen.V7000.GPIO
{
    [Serializable]
    public class GpiSI32Port : IGeneralPurposeIOPort, IDisposable, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private const string catagory = "GpiSI32Port";

        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private SerialPort serialPort = null;
        /// <summary>
        /// Holds the bytes of the frame being assembled; index 0 is always the first sync byte,
        /// because the count resets whenever a frame is rejected or finished.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private byte[] dataBuffer = new byte[1024];
        /// <summary>
        /// Number of bytes of the current frame stored in dataBuffer; it also drives the frame
        /// state machine, since each value selects which part of the frame the next byte belongs
        /// to.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private Int32 dataRecieved = 0;

        // V1500 Protocol Data
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private byte protocolAddress = 0;
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private byte protocolDataCount = 0;
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private byte protocolTag = 0;
        /// <summary>
        /// Running negative sum of the bytes seen so far, so a correct group of bytes leaves it at
        /// zero in its low 8 bits.
        /// </summary>
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private int protocolChecksum = 0;
       
        // Properties
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private IGeneralPurposeInput[] inputs = null;
        [NonSerialized]
        [System.Xml.Serialization.XmlIgnore]
        private IGeneralPurposeOutput[] outputs = null;

        /// <summary>
        /// The XML element name is "Name" so it matches the public Name property and the key used
        /// by the serialization members.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Name")]
        private string portName = String.Empty;
        public Int32 BaudRate { get; set; }
        public Parity Parity { get; set; }
        public Int32 DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public String Name
        {
            get { return portName; }
            set { portName = value; }
        }
        String IGeneralPurposeIOPort.Name
        {
            get { return this.Name; }
            set { this.Name = value; }
        }
        /// <summary>
        /// Each call wraps the current array in a new read-only view; callers can't replace
        /// elements but still see the same input objects.
        /// </summary>
        protected System.Collections.ObjectModel.ReadOnlyCollection<IGeneralPurposeInput> Inputs
        {
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<IGeneralPurposeInput>(this.inputs); }
        }
        protected System.Collections.ObjectModel.ReadOnlyCollection<IGeneralPurposeOutput> Outputs
        {
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<IGeneralPurposeOutput>(this.outputs); }
        }

        System.Collections.ObjectModel.ReadOnlyCollection<IGeneralPurposeInput> IGeneralPurposeIOPort.Inputs
        {
            get { return this.Inputs; }
        }
        System.Collections.ObjectModel.ReadOnlyCollection<IGeneralPurposeOutput> IGeneralPurposeIOPort.Outputs
        {
            get { return this.Outputs; }
        }

        /// <summary>
        /// Builds 32 inputs named Input1 to Input32 and no outputs, and sets the default line
        /// settings of 19200 baud, 8 data bits, no parity and one stop bit.
        /// </summary>
        public GpiSI32Port()
        {
            // Initialzie the inputs.
            inputs = new GeneralPurposeInput[32];
            for (int count = 0; count < inputs.Length; count++)
            {
                String name = String.Format(CultureInfo.CurrentCulture, "Input{0}", count + 1);
                inputs[count] = new GeneralPurposeInput(this, name);
            }

            // Initialize the outputs.
            outputs = new GeneralPurposeOutput[0];

            // Set the Default serial port settings.
            BaudRate = 19200;
            Parity = System.IO.Ports.Parity.None;
            DataBits = 8;
            StopBits = System.IO.Ports.StopBits.One;
        }

        /// <summary>
        /// Returns false if the port can't be opened; any exception from SerialPort.Open is caught,
        /// and the unopened instance is kept until the next Close.
        /// </summary>
        public Boolean Open()
        {
            // Releases any earlier port first, so calling Open again reopens the port with the
            // current settings.
            Close();

            serialPort = new System.IO.Ports.SerialPort(portName, BaudRate, Parity, DataBits, StopBits);

            try
            {
                serialPort.Open();
            }
            catch (Exception)
            {
            }

            if (serialPort == null || !serialPort.IsOpen)
            {
                return false;
            }

            // Subscribed only after a successful open, so a failed Open never receives data.
            serialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(serialPort_DataReceived);

            return true;
        }

        /// <summary>
        /// Reads whatever bytes are waiting and passes them to the frame parser; any exception from
        /// reading or parsing is caught here so it does not escape the event.
        /// </summary>
        private void serialPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            System.IO.Ports.SerialPort port = sender as System.IO.Ports.SerialPort;
            if (port == null) return;

            try
            {
                Int32 bytesToRead = port.BytesToRead;
                if (bytesToRead > 0)
                {
                    Byte[] dataBytes = new Byte[bytesToRead];
                    Int32 bytesRead = port.Read(dataBytes, 0, bytesToRead);

                    ReceiveData(dataBytes, 0, bytesRead);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Frame layout: 0x55, 0xAA, address, data count, tag, header checksum, then the data bytes
        /// and a final checksum byte. The loop runs while count is below bytesRead and the array
        /// length; with the offset of 0 used here, that covers every byte read.
        /// </summary>
        private void ReceiveData(byte[] dataBytes, Int32 offset, Int32 bytesRead)
        {
            Int32 count = offset;
            while (count < bytesRead && count < dataBytes.Length)
            {
                HandleBufferOverflow();
                this.dataBuffer[this.dataRecieved++] = dataBytes[count];

                // First byte must be 0x55; anything else is discarded so the parser resyncs on the
                // next byte.
                if (this.dataRecieved == 1)
                {
                    if (this.dataBuffer[0] != 0x55)
                    {
                        this.dataRecieved = 0;
                    }
                    else
                    {
                        this.protocolAddress = 0x00;
                        this.protocolDataCount = 0x00;
                        this.protocolTag = 0x00;
                        // Starts a new header sum; the earlier fields are cleared so a rejected
                        // header can't leave stale values behind.
                        this.protocolChecksum = -this.dataBuffer[0];
                    }
                }
                else if (this.dataRecieved == 2)
                {
                    if (this.dataBuffer[1] != 0xAA)
                    {
                        this.dataRecieved = 0;
                    }
                    else
                        this.protocolChecksum -= this.dataBuffer[1];
                }
                else if (this.dataRecieved < 7)
                {
                    this.protocolChecksum -= this.dataBuffer[this.dataRecieved - 1];

                    if (this.dataRecieved == 6)
                    {
                        if (Convert.ToByte(this.protocolChecksum & 0xFF) == 0)
                        {
                            this.protocolAddress = this.dataBuffer[2];
                            this.protocolDataCount = this.dataBuffer[3];
                            this.protocolTag = this.dataBuffer[4];
                            // The data section gets its own checksum, so the sum restarts from
                            // zero.
                            this.protocolChecksum = 0;

                            // If there is no data, then done
                            if (this.protocolDataCount == 0)
                                this.dataRecieved = 0;
                        }
                        else
                        {
                            this.dataRecieved = 0;
                        }
                    }
                }
                else if (this.dataRecieved < this.protocolDataCount + 8)
                {
                    this.protocolChecksum -= this.dataBuffer[dataRecieved - 1];

                    if (this.dataRecieved == this.protocolDataCount + 7)
                    {
                        // The data bytes plus their checksum byte must sum to 0 mod 256; the
                        // payload copy leaves the checksum byte out.
                        if (Convert.ToByte(this.protocolChecksum & 0xFF) == 0)
                        {
                            Byte[] dataPayload = new Byte[(Int32)this.protocolDataCount];
                            Buffer.BlockCopy(this.dataBuffer, 6, dataPayload, 0, (Int32)this.protocolDataCount);
                            ProcessData(this.protocolAddress, dataPayload);
                            this.dataRecieved = 0;
                        }
                        else
                        {
                            this.dataRecieved = 0;
                        }
                    }
                }

                count++;
            }
        }

        /// <summary>
        /// Returns true only when the payload names a valid input and it was triggered. Byte 0 is
        /// the command; a start command sets the input and a stop command clears it, and both need
        /// more than 8 payload bytes.
        /// </summary>
        private bool ProcessData(Byte address, Byte[] data)
        {
            if (data == null || data.Length < 2) return false;

            switch ((V1500Command)data[0])
            {
                case V1500Command.RUN_MSG:
                    if (data.Length > 8)
                    {
                        Int32 i = GetItemFromMessage(data);
                        if (i != 0)
                        {
                            this.inputs[i - 1].Trigger(GpiState.Set);
                            return true;
                        }
                    }

                    break;

                case V1500Command.STOP_MSG:
                    if (data.Length > 8)
                    {
                        Int32 i = GetItemFromMessage(data);
                        if (i != 0)
                        {
                            this.inputs[i - 1].Trigger(GpiState.Cleared);
                            return true;
                        }
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// Returns a 1-based input number, or 0 when none can be found. The text starts after the
        /// first two payload bytes and is split on backslashes; the second part must be longer than
        /// 5 characters, and its text from the sixth character on must parse as an integer from 1
        /// to the input count. For example, a second part of "abcde7" yields 7, which triggers
        /// inputs[6].
        /// </summary>
        private Int32 GetItemFromMessage(Byte[] data)
        {
            if (data == null || data.Length < 1) return 0;

            Int32 index = 0;
            String title = String.Empty;
            String msg = String.Empty;
            String stringMSG = Encoding.Default.GetString(data, 2, data.Length - 2);
            String[] messageStrings = stringMSG.Split('\\');
            if (messageStrings.Length > 1)
            {
                title = messageStrings[0];
                msg = messageStrings[1];

                if (msg.Length > 5)
                {
                    if (Int32.TryParse(msg.Substring(5), out index))
                    {
                        if (index > 0 && index <= this.inputs.Length)
                        {
                            return index;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Grows the buffer by 1024 bytes before a write that would overrun it, keeping the bytes
        /// already received.
        /// </summary>
        private void HandleBufferOverflow()
        {
            if (this.dataRecieved >= this.dataBuffer.Length)
            {
                Byte[] temp = new Byte[this.dataBuffer.Length + 1024];
                Buffer.BlockCopy(this.dataBuffer, 0, temp, 0, this.dataBuffer.Length);
                this.dataBuffer = temp;
            }
        }

        /// <summary>
        /// Can be called repeatedly; after the first call serialPort is null and nothing happens.
        /// Removing a new delegate for the same method detaches the handler added in Open.
        /// </summary>
        public void Close()
        {
            if (serialPort != null)
            {
                serialPort.DataReceived -= new System.IO.Ports.SerialDataReceivedEventHandler(serialPort_DataReceived);
                serialPort.Close();
                serialPort.Dispose();
                serialPort = null;
            }
        }

        /// <summary>
        /// Two ports are equal when their name and line settings match, whether or not either is
        /// open. Both this and GetHashCode expect portName to be non-null; it starts as
        /// String.Empty.
        /// </summary>
        public override bool Equals(object obj)
        {
            GpiSI32Port dataObj = obj as GpiSI32Port;
            if (dataObj == null) return false;

            if (!this.portName.Equals(dataObj.portName)) return false;
            if (!this.BaudRate.Equals(dataObj.BaudRate)) return false;
            if (!this.Parity.Equals(dataObj.Parity)) return false;
            if (!this.DataBits.Equals(dataObj.DataBits)) return false;
            if (!this.StopBits.Equals(dataObj.StopBits)) return false;

            return true;
        }

        /// <summary>
        /// XOR of the same five values Equals compares, so equal ports hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            Int32 hash = 0;

            hash ^= this.portName.GetHashCode();
            hash ^= this.BaudRate.GetHashCode();
            hash ^= this.Parity.GetHashCode();
            hash ^= this.DataBits.GetHashCode();
            hash ^= this.StopBits.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Chains to the default constructor so the inputs are rebuilt, then restores the five
        /// settings under the keys that GetObjectData writes.
        /// </summary>
        protected GpiSI32Port(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : this()
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            this.portName = (string)info.GetValue("Name", typeof(string));
            this.BaudRate = (Int32)info.GetValue("BaudRate", typeof(int));
            this.Parity = (System.IO.Ports.Parity)info.GetValue("Parity", typeof(System.IO.Ports.Parity));
            this.DataBits = (Int32)info.GetValue("DataBits", typeof(int));
            this.StopBits = (System.IO.Ports.StopBits)info.GetValue("StopBits", typeof(System.IO.Ports.StopBits));
        }

        /// <summary>
        /// The keys here must match those read by the serialization constructor.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        protected virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            info.AddValue("Name", this.portName);
            info.AddValue("BaudRate", this.BaudRate);
            info.AddValue("Parity", this.Parity);
            info.AddValue("DataBits", this.DataBits);
            info.AddValue("StopBits", this.StopBits);
        }

        /// <summary>
        /// Forwards to the protected virtual method so a subclass can add its own values.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            GetObjectData(info, context);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // Disposing only closes the port, so calling it twice or before Open does nothing.
            Close();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
