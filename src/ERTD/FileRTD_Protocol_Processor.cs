/*
 * Collects received text or bytes into a line buffer and passes the whole buffer to listeners
 * after every receive. Incoming bytes are decoded with TextEncoding, then each character is added
 * under a lock. In text mode the Separator is expanded to tab stops and lines are cut at
 * LineLength. A newline pads the line with spaces, so DataBuffer reads as fixed-width rows. In
 * binary mode characters are appended unchanged. Clear resets the buffer, and serialization
 * carries only the layout settings and encoding, not the buffered text.
 */
namespace Privifen.V7000.ERTD
{
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using System.Text;
    using System.Xml.Serialization;

    [System.Serializable]
    public class FileRTD_Protocol_Processor : Base_Protocol_Processor, ISerializable
    {
        #region Members

        /// <summary>
        /// One StringBuilder per line. The list always holds at least one entry, and _currentLine
        /// indexes its last entry, because a newline both increments _currentLine and appends a new
        /// builder.
        /// </summary>
        private List<StringBuilder> _fileData = new List<StringBuilder>();
        private int _currentLine = 0;
        private Encoding textEncoding = Encoding.Default;

        /// <summary>
        /// Excluded from serialization, but the field initializer still creates it when the
        /// deserialization constructor runs.
        /// </summary>
        [System.NonSerialized]
        private object syncObject = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// use this for serializing
        /// </summary>
        public FileRTD_Protocol_Processor()
        {
            this.TextMode = true;
            this.Separator = '\t';
            this.TabSize = 8;
            this.LineLength = 80;
            // Creates the first, empty line so that _fileData[_currentLine] is valid before any
            // data arrives.
            this._fileData.Add(new StringBuilder(this.LineLength));
        }

        #endregion

        #region Properties
        public bool TextMode 
        { 
            get; 
            set; 
        }

        public char Separator 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Width of a text-mode line: characters past it are dropped, and a newline pads the line
        /// up to it.
        /// </summary>
        public int LineLength 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Must be greater than zero, because it is the divisor when a separator is expanded to the
        /// next tab stop.
        /// </summary>
        public int TabSize 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// What text encoding should be used to convert the text from Bytes to Text.
        /// stored separately from the Text Encoding to allow for better Xml Serialization.
        /// </summary>
        [XmlIgnore]
        public Encoding TextEncoding
        {
            get
            {
                return textEncoding;
            }
            set
            {
                this.textEncoding = value;
            }
        }

        [XmlAttribute("TextEncodingSerialized")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string TextEncodingSerialized
        {
            get
            {
                return this.TextEncoding.WebName;
            }
            set
            {
                // A null name or the default encoding's name maps to Encoding.Default. Any other
                // name goes to Encoding.GetEncoding, which throws for a name it does not know.
                if (value == null || value == Encoding.Default.WebName)
                    this.TextEncoding = Encoding.Default;
                else
                    this.TextEncoding = Encoding.GetEncoding(value);
            }
        }

        public int CurrentLine
        {
            get
            {
                return _currentLine;
            }
        }

        /// <summary>
        /// Length of the line being filled; the tab-stop and truncation logic in AddRxData(char)
        /// reads it.
        /// </summary>
        public int CurrentLineLength
        {
            get
            {
                return _fileData[_currentLine].Length;
            }
        }

        /// <summary>
        /// Lines are joined without separators, and in text mode every finished line is LineLength
        /// characters. For example, with LineLength 80, "AB\nC" yields "AB", 78 spaces and "C", 81
        /// characters in all.
        /// </summary>
        public string DataBuffer
        {
            get
            {
                StringBuilder sb;
                // The capacity is only a size hint taken from the finished lines; the
                // StringBuilder grows as needed.
                if (this.TextMode)
                    sb = new StringBuilder(this.CurrentLine * this.LineLength);
                else
                    sb = new StringBuilder();

                // The same lock as the adders, so no line is added or changed while it is read.
                lock (this.syncObject)
                {
                    foreach (StringBuilder line in _fileData)
                    {
                        sb.Append(line);
                    }
                }

                return sb.ToString();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This will clear all the buffered data
        /// used normal between server clears
        /// </summary>
        public void Clear()
        {
            // Replaces all lines with one empty line and resets _currentLine, which keeps the
            // one-line invariant.
            lock (this.syncObject)
            {
                _fileData.Clear();
                _currentLine = 0;
                _fileData.Add(new StringBuilder(this.LineLength));
            }
        }

        /// <summary>
        /// Sets Source, appends the text, then raises the update with the full buffer rather than
        /// just the new text.
        /// </summary>
        public void AddRxData(string rxData, string source)
        {
            this.Source = source;
            this.AddRxData(rxData);
            ErtdDataArgs e = new ErtdDataArgs(this.DataBuffer);
            this.OnUpdateDataCommand(e);
        }

        /// <summary>
        /// Raw Event Callback
        /// </summary>
        /// <param name="rxData"></param>
        /// <param name="source"></param>
        public override void AddRxData(byte[] rxData, string source)
        {
            this.Source = source;
            string rxDataAsString = this.TextEncoding.GetString(rxData);
            this.AddRxData(rxDataAsString);
            ErtdDataArgs e = new ErtdDataArgs(this.DataBuffer);
            this.OnUpdateDataCommand(e);
        }

        /// <summary>
        /// Raw Event Callback
        /// </summary>
        /// <param name="rxData"></param>
        /// <param name="source"></param>
        public override void AddRxData(byte[] rxData, int start, int count, string source)
        {
            this.Source = source;
            // Decodes only the count bytes that begin at start.
            string rxDataAsString = this.TextEncoding.GetString(rxData, start, count);
            this.AddRxData(rxDataAsString);
            ErtdDataArgs e = new ErtdDataArgs(this.DataBuffer);
            this.OnUpdateDataCommand(e);
        }

        /// <summary>
        /// Adds each character of the data to the buffer
        /// thread-safe
        /// </summary>
        /// <param name="data">string data: may be of 0 length</param>
        private void AddRxData(string data)
        {
            // Holding the lock for the whole string keeps its characters together in the buffer.
            // AddRxData(char) takes no lock itself, so it must only be reached from here.
            lock (this.syncObject)
            {
                foreach (char ch in data)
                {
                    this.AddRxData(ch);
                }
            }
        }

        private void AddRxData(char ch)
        {
            // Binary mode appends every character, newline included, to the current line with no
            // length limit, so binary data never starts a new line.
            if (!this.TextMode)
            {
                _fileData[_currentLine].Append(ch);
            }
            else if (ch == this.Separator)
            {
                // Pads to the next multiple of TabSize. With TabSize 8 and a 3-character line, 8 -
                // 3 % 8 = 5 spaces bring the length to 8; at length 8, a full 8 spaces are added.
                // The spaces pass back through this method, so they stop at LineLength.
                int SpacesToPad = this.TabSize - ((this.CurrentLineLength) % this.TabSize);
                for (int i = 0; i < SpacesToPad; i++)
                    this.AddRxData(' ');
            }
            else if (ch == '\n')
            {
                // Fills the line to LineLength before starting the next one, so each finished line
                // has the same width.
                if (this.CurrentLineLength < this.LineLength)
                    _fileData[_currentLine].Append(' ', this.LineLength - this.CurrentLineLength);

                _currentLine++;
                _fileData.Add(new StringBuilder(this.LineLength));
            }
            else if (this.CurrentLineLength < this.LineLength)
            {
                // Any other character, including '\r', is stored only while the line has room.
                // Once LineLength is reached, the rest is dropped until the next newline.
                _fileData[_currentLine].Append(ch);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Compares the layout settings, the line counts and the joined text; Source and
        /// TextEncoding are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            FileRTD_Protocol_Processor file = obj as FileRTD_Protocol_Processor;
            if (file == null)
                return false;
            else if (this.TextMode != file.TextMode)
                return false;
            else if (this.TabSize != file.TabSize)
                return false;
            else if (this.Separator != file.Separator)
                return false;
            else if (this.LineLength != file.LineLength)
                return false;
            else if (this._currentLine != file._currentLine)
                return false;
            else if (this._fileData.Count != file._fileData.Count)
                return false;
            else if (!this.DataBuffer.Equals(file.DataBuffer))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Uses the buffered text, as Equals does, so equal processors hash alike.
            return _currentLine ^ this.DataBuffer.GetHashCode();
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected FileRTD_Protocol_Processor(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            this.Separator = (char)info.GetValue("Separator", typeof(char));
            this.LineLength = (int)info.GetValue("LineLength", typeof(int));
            this.TabSize = (int)info.GetValue("TabSize", typeof(int));
            this.TextMode = (bool)info.GetValue("TextMode", typeof(bool));
            this.TextEncodingSerialized = (string)info.GetValue("TextEncoding", typeof(string));
            // Only settings are restored, so the buffer starts as a single empty line with
            // _currentLine at 0.
            this._fileData.Add(new StringBuilder(this.LineLength));
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            // Base state is added first. The keys added below must match those read by the
            // deserialization constructor.
            base.GetObjectData(info, context);

            info.AddValue("Separator", this.Separator);
            info.AddValue("LineLength", this.LineLength);
            info.AddValue("TabSize", this.TabSize);
            info.AddValue("TextMode", this.TextMode);
            info.AddValue("TextEncoding", this.TextEncodingSerialized);

        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            this.GetObjectData(info, context);
        }
        #endregion
    }
}
