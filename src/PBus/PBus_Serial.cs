using System;
using System.IO.Ports;

namespace Privifen.V7000.PBus
{
    /// <summary>
    /// PBus on a serial port, with 8 data bits. Port is the serial port name.
    /// </summary>
    [Serializable]
    public class PBus_Serial : PBus_BaseTransport
    {
        #region Members

        [NonSerialized]
        private SerialPort serialPort = null;

        #endregion

        #region Properties

        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }

        #endregion

        #region Constructors

        public PBus_Serial()
        {
            BaudRate = 19200;
            Parity = Parity.None;
            StopBits = StopBits.One;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens the serial port, closing any port this object already holds.
        /// </summary>
        public override bool Open()
        {
            Close();

            SerialPort port = null;
            try
            {
                port = new SerialPort(Port, BaudRate, Parity, 8, StopBits);
                port.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                port.Open();
            }
            catch (Exception)
            {
                if (port != null)
                    port.Dispose();
                return false;
            }

            serialPort = port;
            return true;
        }

        public override void Close()
        {
            if (serialPort != null)
            {
                serialPort.DataReceived -= new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                serialPort.Close();
                serialPort.Dispose();
                serialPort = null;
            }
        }

        /// <summary>
        /// Writes the frame. Write errors are dropped, like a frame lost on the line.
        /// </summary>
        protected override void Send(byte[] frame)
        {
            SerialPort port = serialPort;
            if (port == null)
                return;

            try
            {
                lock (port)
                {
                    port.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// SerialPort raises this event on a worker thread; the bytes waiting are read and passed
        /// to the processor.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort port = sender as SerialPort;
            if (port == null)
                return;

            try
            {
                int bytesToRead = port.BytesToRead;
                if (bytesToRead > 0)
                {
                    byte[] data = new byte[bytesToRead];
                    int bytesRead = port.Read(data, 0, bytesToRead);
                    OnReceived(data, bytesRead);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
