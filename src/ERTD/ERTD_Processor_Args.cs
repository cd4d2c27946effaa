using System;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// This class contains the information common to all ERTD command and response arguments.
    /// </summary>
    public class ErtdBaseArgs : EventArgs
    {
        /// <summary>
        /// This property identifies the source of the command.
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// This property contains the command identifier.
        /// </summary>
        public int CommandID { get; set; }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ErtdBaseArgs()
        {
            // Source starts as an empty string and never null, so handlers can compare it without
            // a null check.
            Source = "";
            CommandID = 0;
        }
    }

    /// <summary>
    /// This class contains information that is passed when a raw ERTD command is received that cannot be 
    /// parsed into a command.
    /// </summary>
    public class ErtdRawCmdArgs : ErtdBaseArgs
    {
        /// <summary>
        /// This property contains the raw bytes withing the ERTD command.
        /// </summary>
        public byte[] Data { get; set; }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ErtdRawCmdArgs() { this.Data = null; }
    }

    /// <summary>
    /// This class contains information that is passed when various ERTD commands and 
    /// responses are received.
    /// </summary>
    public class ErtdDataArgs : ErtdBaseArgs
    {
        /// <summary>
        /// Destination memory to be updated.
        /// </summary>
        public BufferDestinations Dest { get; set; }

        /// <summary>
        /// This is the memory update mode. This mode can specify that the unicode data is displayed immediately
        /// after download, or the user must play a command to display the data.
        /// </summary>
        public UpdateMode Mode { get; set; }

        /// <summary>
        /// Zero-based pixel start location for the update
        /// </summary>
        public uint Offset { get; set; }

        /// <summary>
        /// This property contains the update data.
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ErtdDataArgs()
        {
            // By default the data goes to both buffers and the display is not updated, so the data
            // is not shown until a later command.
            Dest = BufferDestinations.BothBuffers;
            Mode = UpdateMode.DontUpdateDisplays;
            Offset = 0;
            Data = "";
        }
        /// <summary>
        /// Convenience constructor
        /// </summary>
        public ErtdDataArgs(string data) { this.Data = data; }
    }

    /// <summary>
    /// This class contains information that is passed when various ERTD commands and 
    /// responses are received.
    /// </summary>
    public class ErtdSignArgs : ErtdBaseArgs
    {
        /// <summary>
        /// This property contains the sign reference number.
        /// </summary>
        public uint SignNumber { get; set; }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ErtdSignArgs()
        {
            // Sign number 0 is the default when no sign is given.
            SignNumber = 0;
        }
        /// <summary>
        /// Convenience constructor
        /// </summary>
        public ErtdSignArgs(uint signNumber) { this.SignNumber = signNumber; }
    }

    /// <summary>
    /// This class contains information that is passed when a blank sign ERTD command is
    /// received.
    /// </summary>
    public class ErtdBlankArgs : ErtdSignArgs
    {
        /// <summary>
        /// This property specifies the display should be reset to some default setting.
        /// </summary>
        public bool PlayDefault { get; set; }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ErtdBlankArgs() { this.PlayDefault = false; }
    }
}
