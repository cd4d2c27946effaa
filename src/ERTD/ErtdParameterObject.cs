using System;
using System.Globalization;
using System.Text;

namespace Privifen.V7000.ERTD
{
    public class ErtdDimmingArgs : ErtdSignArgs
    {
        /// <summary>
        /// The method for the controller to determine day or night lighting condition.
        /// </summary>
        public DimmingControl DimmingMode { get; set; }

        /// <summary>
        /// Additional options the controller should consider when changing dimming values.
        /// </summary>
        public DimmingOptions Options { get; set; }

        /// <summary>
        /// Defaults to sign 0 in ManualBright mode, with an options object that has every value
        /// unset.
        /// </summary>
        public ErtdDimmingArgs()
        {
            SignNumber = 0;
            DimmingMode = DimmingControl.ManualBright;
            Options = new DimmingOptions();
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.AppendFormat("Dimming SignNumber={0} Mode={1}", SignNumber, DimmingMode);
            // Options is used without a null check, so assigning null to it makes ToString throw.
            str.AppendFormat(" Options='{0}'", Options.ToString());
            return str.ToString();
        }
    }

    public class ErtdFrameArgs : ErtdSignArgs
    {
        /// <summary>
        /// The frame to finish the command on (ie: open/close, blitz etc.)
        /// </summary>
        public uint FrameNumber { get; set; }

        public ErtdFrameArgs()
        {
            SignNumber = 0;
            FrameNumber = 0;
        }
    }

    public class ErtdWindowArgs : ErtdSignArgs
    {
        /// <summary>
        /// The window instance these paramaters are intended for.
        /// </summary>
        public uint WindowNumber { get; set; }

        /// <summary>
        /// The function you want to invoke with this window.
        /// </summary>
        public ErtdWindowCmds Command { get; set; }

        /// <summary>
        /// The row offset to target the start of the window's contents.
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// The colum offset to target the start of the window's contents.
        /// </summary>
        public int Column { get; set; }

        public ErtdWindowArgs()
        {
            SignNumber = 0;
            WindowNumber = 0;
            Command = ErtdWindowCmds.Open;
            Row = 0;
            Column = 0;
        }
    }

    public class ErtdFileSpecArgs : ErtdSignArgs
    {
        /// <summary>
        /// The drive letter to open the library on (ie: A / B / C / etc)
        /// </summary>
        public char DriveLetter { get; set; }

        /// <summary>
        /// The library name to open.
        /// </summary>
        public string Library { get; set; }

        /// <summary>
        /// The file name to open.
        /// </summary>
        public string Filename { get; set; }

        public ErtdFileSpecArgs()
        {
            SignNumber = 0;
            DriveLetter = 'C';
            Library = string.Empty;
            Filename = string.Empty;
        }

        /// <summary>
        /// The strings are stored as given and are never checked for null or empty values.
        /// </summary>
        public ErtdFileSpecArgs(uint sign, char drive, string library, string fileName)
        {
            SignNumber = sign;
            DriveLetter = drive;
            Library = library;
            Filename = fileName;
        }
    }

    public class ErtdPlayFileArgs : ErtdFileSpecArgs
    {
        /// <summary>
        /// The mode the sequence should run in.
        /// </summary>
        public DisplayModes Mode { get; set; }

        /// <summary>
        /// Used when <see cref="Mode"/> is set to Fixed Count and determines the number of times the 
        /// sequence should run.
        /// </summary>
        public uint Count { get; set; }

        /// <summary>
        /// Continuous mode with a Count of 0; Count only matters when Mode is Fixed Count.
        /// </summary>
        public ErtdPlayFileArgs()
        {
            SignNumber = 0;
            Mode = DisplayModes.Continuous;
            Count = 0;
            DriveLetter = 'C';
            Library = string.Empty;
            Filename = string.Empty;
        }

        /// <summary>
        /// Sets the inherited file fields directly instead of chaining to the base constructor, so
        /// the base defaults never run.
        /// </summary>
        public ErtdPlayFileArgs(uint sign, DisplayModes displayMode, uint count, char drive, string library, string fileName)
        {
            SignNumber = sign;
            Mode = displayMode;
            Count = count;
            DriveLetter = drive;
            Library = library;
            Filename = fileName;
        }
    }

    /// <summary>
    /// Class for storing sequence information for a CaptureRTD function.
    /// </summary>
    public class ErtdCaptureFileSpec
    {
        /// <summary>
        /// The drive letter to access the library (ie: A / B / C / etc)
        /// </summary>
        public char DriveLetter { get; set; }

        /// <summary>
        /// The name of the library to access the specified sequence from.
        /// </summary>
        public string Library { get; set; }

        /// <summary>
        /// The name of the sequence to access.
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// The frame within the sequence to capture.
        /// </summary>
        public uint FrameNumber { get; set; }

        public ErtdCaptureFileSpec() { }

        public override string ToString()
        {
            // Fields are separated by spaces, so a library or file name that contains a space
            // cannot be split back apart reliably.
            return string.Format(CultureInfo.CurrentCulture, "{0} {1} {2} {3}", 
                                 this.DriveLetter, this.Library, this.Filename, this.FrameNumber);
        }
    }

    /// <summary>
    /// Class for paramaters of the Capture RTD command.
    /// </summary>
    public class ErtdCaptureRTDArgs : ErtdSignArgs
    {
        /// <summary>
        /// The sequence the command should capture a frame from.
        /// </summary>
        public ErtdCaptureFileSpec SourceFile { get; set; }

        /// <summary>
        /// The frame the command should copy the SourceFile data to.
        /// </summary>
        public ErtdCaptureFileSpec DestinationFile { get; set; }

        /// <summary>
        /// Flag indicating whether the controller should create a new sequence if the 
        /// specified destination file already exists.
        /// </summary>
        public bool DeleteExistingDestinationSequence { get; set; }

        /// <summary>
        /// Both file specs are created up front so callers can set their fields without null
        /// checks. DeleteExistingDestinationSequence stays false.
        /// </summary>
        public ErtdCaptureRTDArgs()
        {
            SourceFile = new ErtdCaptureFileSpec();
            DestinationFile = new ErtdCaptureFileSpec();
        }
    }

    /// <summary>
    /// Class for defining a particular area within RTD data
    /// </summary>
    public class ErtdBlankData
    {
        /// <summary>
        /// Offset from the beginning of the Data to the beginning of the block being configured
        /// </summary>
        public uint Offset { get; set; }

        /// <summary>
        /// Length of the block of data being configured
        /// </summary>
        public uint Length { get; set; }

        public ErtdBlankData() { }

        public ErtdBlankData(uint offset, uint length)
        {
            this.Offset = offset;
            this.Length = length;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} {1}", this.Offset, this.Length);
        }
    }

    /// <summary>
    /// Paramaters for the BlankRTDData command.
    /// </summary>
    public class ErtdBlankRtdDataArgs : ErtdBaseArgs
    {
        /// <summary>
        /// The destination data buffer.
        /// </summary>
        public BufferDestinations Dest { get; set; }

        /// <summary>
        /// The update mode to use when processing this command.
        /// </summary>
        public UpdateMode Mode { get; set; }

        /// <summary>
        /// A collection of <see cref="ErtdBlankData"/> definitions of areas of data to be updated.
        /// </summary>
        public ErtdBlankData[] BlankData { get; set; }

        public ErtdBlankRtdDataArgs()
        {
            // The ten slots start as null, so code that reads BlankData has to skip unfilled
            // entries.
            BlankData = new ErtdBlankData[10];
        }
    }

    /// <summary>
    /// Contains additional parameters used by ErtdSendClient.QueueFile. 
    /// </summary>
    public class ErtdQueueFileArgs : ErtdPlayFileArgs
    {
        /// <summary>
        /// Allows the user to set one of the Queue commands to be sent
        /// instead of the default ERTD_ID_QUEUE_SEQ_LAST.
        /// </summary>
        public ERTD_Protocol_Formater.ErtdCmds ErtdCommand { get; set; }

        /// <summary>
        /// The number of repeats for the animation to run once the current animation loops completes
        /// its last queued loop
        /// </summary>
        public uint? NumRunTimes { get; set; }

        /// <summary>
        /// Queues the sequence last unless the caller picks another queue command.
        /// </summary>
        public ErtdQueueFileArgs()
        {
            ErtdCommand = ERTD_Protocol_Formater.ErtdCmds.ErtdCmdQueueSequenceLast;
        }
    }

    /// <summary>
    /// Contains additional parameters used by ErtdSendClient.QueueWindow. 
    /// </summary>
    public class ErtdQueueWindowArgs : ErtdWindowArgs
    {
        /// <summary>
        /// Allows the user to set the Queue mode to be sent
        /// instead of the default ERTD_ID_QUEUE_OPEN_CLOSE_WND_LAST.
        /// </summary>
        public ERTD_Protocol_Formater.ErtdCmds ErtdCommand { get; set; }

        public ErtdQueueWindowArgs()
        {
            ErtdCommand = ERTD_Protocol_Formater.ErtdCmds.ErtdCmdQueueOpenCloseWndLast;
        }
    }

    public class ErtdTimecodeArgs : ErtdBaseArgs
    {
        /// <summary>
        /// Determines how the timecode string is processed or output.  Defaults to <see cref="FrameRates.TimeOfDay"/>.
        /// </summary>
        public FrameRates FrameRate { get; set; }

        /// <summary>
        /// The timecode represented as a string of decimal numbers
        /// </summary>
        public string Timecode { get; set; }

        /// <summary>
        /// TimeOfDay frame rate and an empty timecode by default.
        /// </summary>
        public ErtdTimecodeArgs()
        {
            FrameRate = FrameRates.TimeOfDay;
            Timecode = string.Empty;
        }

        /// <summary>
        /// Chains to the default constructor so that FrameRate is still TimeOfDay.
        /// </summary>
        public ErtdTimecodeArgs(string timecode)
            : this()
        {
            this.Timecode = timecode;
        }
    }

    public class ErtdRequestServersArgs : ErtdSignArgs
    {
        /// <summary>
        /// Type of server to request
        /// </summary>
        public ServerMode RequestType { get; set; }
    }

    public class ErtdListServersArgs : ErtdRequestServersArgs
    {
        public string RawData { get; set; }

        public string[] Servers
        {
            get
            {
                // Entries are separated by newlines and blank lines are dropped, so "a\n\nb\n"
                // gives two servers. Reading this property throws if RawData is null.
                return this.RawData.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }

    /// <summary>
    /// Class for returning a libraries list in one of the following
    /// common structures:
    /// library name, server name
    /// library name
    /// Use the ToString function to return the ',' delimited data.
    /// </summary>
    public class ErtdListName
    {
        /// <summary>
        /// Carries the default name of the library
        /// </summary>
        public string Name { get; set; }

        public ErtdListName() { }

        public override string ToString()
        {
            // Returns only the name and adds no comma, unlike the derived classes.
            return this.Name;
        }
    }

    /// <summary>
    /// Class for returning a libraries list in the following structure:
    /// library name, library date, library time, library size
    /// Use the ToString function to return the ',' delimited data.
    /// </summary>
    public class ErtdListNameDateTimeSize : ErtdListName
    {
        /// <summary>
        /// Carries the modification date and time of the sequence or library
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// The size of the sequence or library
        /// </summary>
        public long Size { get; set; }

        public ErtdListNameDateTimeSize() { }

        /// <summary>
        /// Combines all of the files fields (file name, file date, file time, file size)
        /// into a comma delimited string
        /// </summary>
        /// <returns>a comma delimited string containing all the field values</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(this.Name + ",");
            // The date and time use the current culture, so the text of this field depends on the
            // machine's locale.
            sb.Append(this.DateTime.ToShortDateString() + " " + this.DateTime.ToShortTimeString() + ",");
            // This string ends with a comma, while the frames subclass ends with the frame count.
            sb.Append(this.Size.ToString(CultureInfo.InvariantCulture) + ",");

            return sb.ToString();
        }
    }

    /// <summary>
    /// Class for returning a sequence list in the following structure:
    /// library name, library date, library time, library size, number of frames
    /// Use the ToString function to return the ',' delimited data.
    /// </summary>
    public class ErtdListNameDateTimeSizeFrames : ErtdListNameDateTimeSize
    {
        /// <summary>
        /// The number of frames of the sequence
        /// </summary>
        public uint Frames { get; set; }

        public ErtdListNameDateTimeSizeFrames() { }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(this.Name + ",");
            sb.Append(this.DateTime.ToShortDateString() + " " + this.DateTime.ToShortTimeString() + ",");
            sb.Append(this.Size.ToString(CultureInfo.InvariantCulture) + ",");
            sb.Append(this.Frames.ToString(CultureInfo.InvariantCulture));

            return sb.ToString();
        }
    }

    /// <summary>
    /// Arguments for requesting and parsing a list of sequences or libraries on a sign from a 
    /// specified server
    /// </summary>
    public class ErtdRequestFilesArgs : ErtdSignArgs
    {
        /// <summary>
        /// The mode of the list to return, one of being libraries, sequences or queued sequences
        /// </summary>
        public FileListMode RequestType { get; set; }

        /// <summary>
        /// The name of the server that the library list is to be returned from
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// The library name that a sequence list is to be returned from
        /// </summary>
        public string Library { get; set; }

        /// <summary>
        /// The extension (type) of the file that is to be returned in the list
        /// </summary>
        public string Extention { get; set; }
    }

    /// <summary>
    /// Arguments for requesting and parsing a list of sequences or libraries on a sign from a 
    /// specified server
    /// </summary>
    public class ErtdListFilesArgs : ErtdRequestFilesArgs
    {
        /// <summary>
        /// The un-parsed response from the sign
        /// </summary>
        public string RawData { get; set; }

        /// <summary>
        /// The collection of file definitions in the RawData
        /// </summary>
        public string[] Files
        {
            get
            {
                // A trailing newline is trimmed first to avoid a final empty entry, but blank
                // lines in the middle still give empty strings. "x\n\ny\n" gives "x", "", "y".
                // Reading this property throws if RawData is null.
                return this.RawData.TrimEnd(new char[] { '\n' }).Split(new char[] { '\n' });
            }
        }

        /// <summary>
        /// Chooses the most specific record type from the number of tab-separated fields. Four or
        /// more fields give a name, date, size and frames record, with any extra fields ignored.
        /// Three fields give a name, date and size record. Fewer fields give a name-only record,
        /// and with two fields the second is dropped.
        /// </summary>
        public static ErtdListName ParseItem(string data)
        {
            // Null throws here, before the try block, so the exception reaches the caller and is
            // not swallowed.
            if (data == null) throw new ArgumentNullException("data");

            ErtdListName files = null;

            // Any parse failure, such as a bad date, is swallowed and the method returns null, so
            // callers must check for null.
            try
            {
                string[] items = data.Split(new char[] { '\t' });

                if (items.Length >= 4)
                {
                    ErtdListNameDateTimeSizeFrames frameFiles = new ErtdListNameDateTimeSizeFrames();
                    frameFiles.Name = items[0];
                    // Dates are parsed with the invariant culture, which is independent of the
                    // culture used later to format them.
                    frameFiles.DateTime = DateTime.Parse(items[1], CultureInfo.InvariantCulture);
                    frameFiles.Size = SafeConvert.ToInt64(items[2]);
                    frameFiles.Frames = SafeConvert.ToUInt32(items[3]);
                    files = frameFiles;
                }
                else if (items.Length == 3)
                {
                    ErtdListNameDateTimeSize sizeFiles = new ErtdListNameDateTimeSize();
                    sizeFiles.Name = items[0];
                    sizeFiles.DateTime = DateTime.Parse(items[1], CultureInfo.InvariantCulture);
                    sizeFiles.Size = SafeConvert.ToInt64(items[2]);
                    files = sizeFiles;
                }
                else
                {
                    files = new ErtdListName();
                    files.Name = items[0];
                }
            }
            catch { }

            return files;
        }
    }

    /// <summary>
    /// Parameters for the ListQueue command.
    /// </summary>
    public class ErtdListQueueArgs : ErtdSignArgs
    {
        /// <summary>
        /// The raw RTD response data to the QueueList command.
        /// </summary>
        public string RawData { get; set; }
    }

    /// <summary>
    /// Class for requesting a sequence status, including the sync group and sequence instance
    /// </summary>
    public class ErtdSyncRequestArgs : ErtdBaseArgs
    {
        /// <summary>
        /// Sequence's Sync Group
        /// </summary>
        public uint SyncGroup { get; set; }

        /// <summary>
        /// Sequence instance / position within its sync group
        /// </summary>
        public uint SyncFrame { get; set; }
    }

    public class ERTDIntRequestStatsArgs : ErtdBaseArgs
    {
        public RequestPlayFile RequestPlayFile { get; set; }
        public uint RTDOffset { get; set; }
        public string InterfaceName { get; set; }
        public string FormatName { get; set; }
        public bool AppendFormat { get; set; }
        public string Data { get; set; }

        public ERTDIntRequestStatsArgs()
        {
            this.RequestPlayFile = new RequestPlayFile();
        }
    }

    public class ERTDIntRequestConfigArgs : ErtdBaseArgs
    {
        public string InterfaceName { get; set; }
    }

    public class ERTDIntConfigDataArgs : ErtdBaseArgs
    {
        public string InterfaceName { get; set; }
        public string Data { get; set; }
    }

    public class ERTDIntListDataRecord
    {
        public string Number { get; set; }
        public string Name { get; set; }
        public string Position { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}", Number, Name, Position);
        }
    }

    public class ERTDIntListDataArgs : ErtdBaseArgs
    {
        public string InterfaceName { get; set; }
        public string TeamName { get; set; }
        public string RawData { get; set; }
        public ERTDIntListDataRecord[] DataItems { get; set; }
    }

    public class ErtdErrorArgs : ErtdBaseArgs
    {
        public uint ErrorNumber { get; set; }

        public ErtdErrorArgs()
        {
            this.ErrorNumber = 0;
        }

        public ErtdErrorArgs(uint errNumber)
        {
            this.ErrorNumber = errNumber;
        }
    }

    public class ErtdPortStateEventArgs : EventArgs
    {
        public ErtdPortState State { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Item can only be set through a constructor; the first two constructors leave it null.
        /// </summary>
        public string Item { get; private set; }

        public ErtdPortStateEventArgs()
        {
            State = ErtdPortState.Closed;
            ErrorMessage = string.Empty;
        }

        public ErtdPortStateEventArgs(ErtdPortState state)
        {
            State = state;
            ErrorMessage = string.Empty;
        }

        public ErtdPortStateEventArgs(ErtdPortState state, string item)
        {
            State = state;
            this.Item = item;
            ErrorMessage = string.Empty;
        }

        public ErtdPortStateEventArgs(ErtdPortState state, string item, string errorMessage)
        {
            State = state;
            this.Item = item;
            // A null message is stored as empty, so ErrorMessage is never null when set through a
            // constructor.
            ErrorMessage = errorMessage ?? string.Empty;
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            // ErrorMessage is left out of this text; Item is added only when it is non-empty.
            str.AppendFormat(CultureInfo.InvariantCulture, "State={0}", this.State.ToString());
            if (!string.IsNullOrEmpty(this.Item))
                str.AppendFormat(CultureInfo.InvariantCulture, " Item={0}", Item);


            return str.ToString();
        }
    }

    public class ErtdRawDataArgs : EventArgs
    {
        public byte[] Data { get; set; }
        public string Source { get; set; }

        public ErtdRawDataArgs()
        {
            Data = null;
            this.Source = string.Empty;
        }

        /// <summary>
        /// Chains to the default constructor so that Source starts empty. The array is stored as
        /// passed, not copied.
        /// </summary>
        public ErtdRawDataArgs(byte[] data)
            : this()
        {
            Data = data;
        }

    }
}
