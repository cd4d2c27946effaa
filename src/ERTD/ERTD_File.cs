/*
 * Links one file to the ERTD data flow, either as an input that is read or as an output that is
 * written. In read mode, Open either polls on a timer every RefreshRate milliseconds or, with
 * RefreshRate 0, watches the file's directory. ReadFile strips any byte order mark, switching
 * TextEncoding to match, and queues the contents for the base receive path when they changed. In
 * write mode, SendData merges text at an offset into a whole-file buffer and SendErtd takes raw
 * bytes; with RefreshRate 0 each change is written at once, otherwise a timer rewrites the latest
 * content each tick. Writes go to a temp file that then replaces the target, retried while the
 * file is locked. Open, Close and timer ticks share lockObj, writes share writeLockObj, and
 * existence changes raise PathExistsStateChangedEvent.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// Binary serialization goes through ISerializable, so only the values GetObjectData writes
    /// travel; every NonSerialized field here comes back from its initializer or default.
    /// </summary>
    [Serializable]
    public class ERTD_File : ERTD_Base, ISerializable
    {
        /// <summary>
        /// Chains to the Uri constructor with no path, so all defaults are set and Open reports an
        /// error until FilePath is assigned.
        /// </summary>
        public ERTD_File()
            : this((Uri)null)
        {
        }
        /// <summary>
        /// Held by Open, Close and the timer callbacks, so a timer tick does not run in the middle
        /// of swapping the watcher or timer.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private object lockObj = new Object();
        /// <summary>
        /// Serializes the actual writes in WriteFile; SendData and SendErtd take only this lock,
        /// not lockObj.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private object writeLockObj = new Object();
        /// <summary>
        /// Whole-file text image built by WriteTextFile; null until the first SendData, and what
        /// the write timer rewrites when text was sent last.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        protected string stringBuffer = null;
        /// <summary>
        /// Chooses whether the write timer rewrites stringBuffer (true) or lastBytesSent (false);
        /// WriteDataFile clears it and WriteTextFile sets it.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        protected bool lastWriteWasText = true;

        /// <summary>
        /// Last-write time seen by the previous ReadFile; Open resets it to MinValue so the first
        /// read is not skipped by the date test.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        protected DateTime fileDateTime = DateTime.MinValue;
        [NonSerialized]
        [XmlIgnore]
        private FileSystemWatcher watcher = null;
        /// <summary>
        /// Holds the polling read timer, the write timer or the one-shot reopen timer, depending on
        /// mode and on how Open last ended; IsOpen treats any of them as open.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private System.Threading.Timer timer = null;
        [NonSerialized]
        [XmlIgnore]
        private FileRTD_Protocol_Processor _fileRTD = new FileRTD_Protocol_Processor();
        /// <summary>
        /// The processor the text settings and the BOM switch go to: the link's
        /// ErtdProtocolProcessor when that is a FileRTD_Protocol_Processor, as after Clone or an
        /// XML read, else the link's own one.
        /// </summary>
        private FileRTD_Protocol_Processor fileRTD
        {
            get { return ErtdProtocolProcessor as FileRTD_Protocol_Processor ?? _fileRTD; }
        }

        /// <summary>
        /// Marks write mode with RefreshRate 0 as open, since that mode has neither a watcher nor a
        /// timer to test.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private Boolean writeOnChangeOpened = false;
        /// <summary>
        /// Last buffer passed to SendErtd, kept for change detection and for the write timer; Open
        /// resets it to null.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private byte[] lastBytesSent;
        /// <summary>
        /// The current encoding's preamble decoded with Encoding.Default, refreshed whenever
        /// TextEncoding is set, including by ReadFileBytes.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        protected String bom = String.Empty;
        /// <summary>
        /// Contents last queued by ReadFile, BOM removed; Open sets it empty, so an empty file on
        /// the first read queues nothing while any other content counts as a change.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private byte[] lastBytesRead;
        protected DateTime FileDateTime
        {
            get
            {
                return fileDateTime;
            }
        }
        protected FileSystemWatcher Watcher
        {
            get
            {
                return watcher;
            }
        }
        protected System.Threading.Timer Timer
        {
            get
            {
                return timer;
            }
        }
        [XmlIgnore]
        public Uri FilePath
        {
            get;
            set;
        }
        /// <summary>
        /// Carries FilePath through XML serialization, as FilePath itself is XmlIgnore; null maps
        /// to null both ways, and any other string must parse as an absolute Uri or the setter
        /// throws.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public String FilePathString
        {
            get
            {
                return (FilePath == null) ? null : FilePath.ToString();
            }
            set
            {
                FilePath = (value == null) ? null : new Uri(value);
            }
        }
        [XmlIgnore]
        public Encoding TextEncoding
        {
            get
            {
                return fileRTD.TextEncoding;
            }
            set
            {
                // Set on the processor first, since the getter reads the encoding back through
                // fileRTD for the preamble below.
                fileRTD.TextEncoding = value;
                // Keeps bom in step with the encoding even when ReadFileBytes switches it after
                // spotting a byte order mark.
                bom = Encoding.Default.GetString(TextEncoding.GetPreamble());
            }
        }
        [XmlAttribute("TextEncoding")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string TextEncodingSerialized
        {
            get
            {
                // Stores the encoding by its WebName, such as "utf-8" for Encoding.UTF8.
                return TextEncoding.WebName;
            }
            set
            {
                // A null attribute, or the name the system default encoding reports, maps back to
                // Encoding.Default itself; any other name goes through Encoding.GetEncoding, which
                // throws for names it does not know.
                if (value == null || value == Encoding.Default.WebName)
                    TextEncoding = Encoding.Default;
                else
                    TextEncoding = Encoding.GetEncoding(value);
            }
        }
        /// <summary>
        /// Sets the direction: true watches or polls the file for input, false writes SendData and
        /// SendErtd output to it.
        /// </summary>
        public bool ReadingFile
        {
            get;
            set;
        }
        /// <summary>
        /// Milliseconds between timer ticks; 0 reads via a FileSystemWatcher or writes immediately
        /// on each change, and any positive value polls or rewrites on a timer instead.
        /// </summary>
        public int RefreshRate
        {
            get;
            set;
        }
        #region FileRTD
        public Boolean TextMode
        {
            get
            {
                return fileRTD.TextMode;
            }
            set
            {
                fileRTD.TextMode = value;
            }
        }
        public char Separator
        {
            get
            {
                return fileRTD.Separator;
            }
            set
            {
                fileRTD.Separator = value;
            }
        }
        public int LineLength
        {
            get
            {
                return fileRTD.LineLength;
            }
            set
            {
                fileRTD.LineLength = value;
            }
        }
        public int TabSize
        {
            get
            {
                return fileRTD.TabSize;
            }
            set
            {
                fileRTD.TabSize = value;
            }
        }
        #endregion
        public override string ConnectionInfo
        {
            get
            {
                return String.Format(System.Globalization.CultureInfo.InvariantCulture, ConnectionInfoFormat, FilePath, RefreshRate, Separator, LineLength, TabSize, (ReadingFile) ? "Read" : "Write", TextEncoding.ToString());
            }
        }
        [XmlIgnore]
        public bool FileExists
        {
            get
            {
                return fileExists;
            }
            // Acts only on a real change, so repeated deletes or creates do not repeat the error
            // or event; the error is reported before subscribers hear of the change.
            private set
            {
                if (fileExists != value)
                {
                    fileExists = value;
                    if (!fileExists)
                        OnError(string.Format("Cannot read file because it does not exist: {0}", this.FilePath.LocalPath));

                    if (PathExistsStateChangedEvent != null)
                        PathExistsStateChangedEvent(this, new PathExistsStateChangedEventArgs { PathType = PathType.File, Exists = fileExists });
                }
            }
        }
        [XmlIgnore]
        public bool DirectoryExists
        {
            get
            {
                return directoryExists;
            }
            // Same change-only rule as FileExists; the message names the parent directory of the
            // configured file.
            private set
            {
                if (directoryExists != value)
                {
                    directoryExists = value;
                    if (!directoryExists)
                        OnError(string.Format("The directory does not exist: {0}", Path.GetDirectoryName(this.FilePath.LocalPath)));

                    if (PathExistsStateChangedEvent != null)
                        PathExistsStateChangedEvent(this, new PathExistsStateChangedEventArgs { PathType = PathType.Directory, Exists = directoryExists });

                }
            }
        }
        public enum PathType
        {
            File,
            Directory
        }
        public event EventHandler<PathExistsStateChangedEventArgs> PathExistsStateChangedEvent;

        /// <summary>
        /// Starts true, so the first report that the file is missing raises the error and event,
        /// while a file present from the start raises nothing.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private bool fileExists = true;

        [NonSerialized]
        [XmlIgnore]
        private bool directoryExists = true;

        /// <summary>
        /// When set, a failed Open caused by an ArgumentException, or a watcher error, schedules
        /// one Open retry five seconds later.
        /// </summary>
        public bool ReOpenOnError
        {

            get;
            set;
        }
        /// <summary>
        /// Largest file size read so far, starting at 2; sets the length of the zero buffer sent on
        /// delete.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private int maxBytesRead = 2;
        /// <summary>
        /// When set, deleting the watched file queues a zero-filled buffer as received data, sized
        /// by maxBytesRead.
        /// </summary>
        public bool BlankDataOnDelete
        {
            get
            {
                return blankDataOnDelete;
            }
            set
            {
                blankDataOnDelete = value;
            }
        }
        [NonSerialized]
        [XmlIgnore]
        private bool blankDataOnDelete = false;

        /// <summary>
        /// Defaults: read mode, text mode, tab separator, tab size 8, lines of 80, system default
        /// encoding, watcher-based reading and no reopen.
        /// </summary>
        public ERTD_File(Uri path)
        {
            ReadingFile = true;
            TextMode = true;
            FilePath = path;
            RefreshRate = 0;
            Separator = '\t';
            TabSize = 8;
            LineLength = 80;
            TextEncoding = Encoding.Default;
            ReOpenOnError = false;
            ConnectionInfoFormat = "({5}) {0}";

            // The settings above went through fileRTD; assigning it here makes the link's
            // processor the object that holds them.
            ErtdProtocolProcessor = fileRTD;
            ErtdProtocolFormatter = new Base_Protocol_Formatter();
        }
        /// <summary>
        /// Read mode counts as open with a watcher or a timer, and write mode with the
        /// immediate-write flag or a timer. A pending reopen timer also counts, so a retried Open
        /// first closes and disposes it.
        /// </summary>
        public override bool IsOpen()
        {
            if (ReadingFile)
                return (watcher != null) || (timer != null);
            else
                return writeOnChangeOpened || (timer != null);
        }
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public override void Open()
        {
            // Resets change tracking so the first read or write after opening is not dropped as a
            // repeat, except that an empty file still equals the empty lastBytesRead.
            lastBytesSent = null;
            fileDateTime = DateTime.MinValue;
            lastBytesRead = new byte[] { };
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            try
            {
                lock (lockObj)
                {
                    base.Open();
                    // Reopening an open link closes it first, so the old watcher or timer is
                    // disposed before new ones are built; Close also calls base.Close and reports
                    // Closed.
                    if (IsOpen())
                        Close();

                    // Returns without reporting Open, so IsOpen stays false and only the error is
                    // raised.
                    if (FilePath == null)
                    {
                        OnError("The file path has not been configured.");
                        return;
                    }

                    if (!ValidatePath())
                        return;

                    if (ReadingFile)
                    {
                        if (RefreshRate > 0)
                        {
                            // Created with an infinite due time so no tick can fire before the
                            // port state is reported Open below; the period is RefreshRate.
                            timer = new System.Threading.Timer(FileTimerCallback, this, Timeout.Infinite, RefreshRate);
                        }
                        else
                        {
                            // Watches the parent directory filtered to the file name, so creation,
                            // deletion and renames of the file are seen as well as writes.
                            string directory = System.IO.Path.GetDirectoryName(this.FilePath.LocalPath);
                            // IsFile is false for non-file URIs such as http ones, which cannot be
                            // watched.
                            if (this.FilePath.IsFile)
                            {
                                // The FileSystemWatcher constructor throws ArgumentException when
                                // the directory does not exist, which the first catch below
                                // handles.
                                watcher = new FileSystemWatcher(directory, System.IO.Path.GetFileName(this.FilePath.LocalPath));
                                // Reached only after the constructor succeeded, so a directory
                                // that had been flagged missing is reported back as present.
                                DirectoryExists = true;
                                // Handlers are attached between BeginInit and EndInit, and events
                                // start only once EnableRaisingEvents is set.
                                watcher.BeginInit();
                                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
                                watcher.Changed += watcher_Changed;
                                watcher.Renamed += watcher_Renamed;
                                watcher.Deleted += watcher_Deleted;
                                watcher.Created += watcher_Created;
                                watcher.Error += watcher_Error;
                                watcher.EndInit();
                                watcher.EnableRaisingEvents = true;
                            }
                            else
                            {
                                OnError("The configured file path is not valid.");
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (RefreshRate > 0)
                        {
                            timer = new System.Threading.Timer(WriteFileTimerCallback, this, Timeout.Infinite, RefreshRate);
                        }
                        else
                        {
                            // Immediate write mode has nothing to start; this flag alone makes
                            // IsOpen true.
                            writeOnChangeOpened = true;
                        }
                    }
                    // Reported before the timer is started or the first read runs, so subscribers
                    // see Open before any data.
                    OnPortStateChanged(ErtdPortState.Open);
                    if (timer != null)
                    {
                        // Starts the first tick at once, then every RefreshRate milliseconds.
                        timer.Change(0, RefreshRate);
                    }
                    else
                    {
                        if (ReadingFile)
                        {
                            // The watcher only reports later changes, so the current contents are
                            // read once here.
                            ReadFile();
                        }
                    }
                }
            }
            catch (System.ArgumentException ae)
            {
                // Reached when the watched directory does not exist, among other argument
                // failures; the link is closed, optionally retried after five seconds, and flagged
                // as missing its directory.
                Logger.LogError(ae.Message);
                Close();

                if (ReOpenOnError)
                {
                    // One-shot timer, due in 5000 ms with no period. Set after Close so it
                    // survives; ReOpenPortCallback then calls Open, which disposes it through
                    // Close.
                    timer = new System.Threading.Timer(ReOpenPortCallback, this, 5 * 1000, Timeout.Infinite);
                }
                // Set after Close, so the directory error and PathExistsStateChangedEvent follow
                // the Closed report.
                DirectoryExists = false;
            }
            catch (Exception ex)
            {
                // Any other failure is reported and the link closed, with no retry.
                Logger.LogError(ex.Message);
                OnError(ex);
                Close();
            }
        }
        /// <summary>
        /// Rejects local paths containing a character from GetInvalidPathChars and reports the
        /// first such index; being virtual, subclasses can replace the check.
        /// </summary>
        protected virtual bool ValidatePath()
        {
            char[] invalidPathCharacters = System.IO.Path.GetInvalidPathChars();
            int index = this.FilePath.LocalPath.IndexOfAny(invalidPathCharacters);
            if (index != -1)
            {
                OnError(String.Format("The {1} file path contains some invalid characters at index: {0}.", index, this.FilePath.LocalPath));
                return false;
            }
            else
                return true;
        }
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public override void Close()
        {
            try
            {
                // base.Close runs before the lock is taken; the finally below reports Closed even
                // if teardown throws.
                base.Close();

                lock (lockObj)
                {
                    if (watcher != null)
                    {
                        // Handlers are removed before Dispose, so later events from the old
                        // watcher find no handler on this link.
                        watcher.Changed -= watcher_Changed;
                        watcher.Renamed -= watcher_Renamed;
                        watcher.Deleted -= watcher_Deleted;
                        watcher.Created -= watcher_Created;
                        watcher.Error -= watcher_Error;
                        watcher.Dispose();
                        watcher = null;
                    }
                    if (timer != null)
                    {
                        timer.Dispose();
                        timer = null;
                    }
                    writeOnChangeOpened = false;
                }
            }
            finally
            {
                OnPortStateChanged(ErtdPortState.Closed);
            }
        }
        /// <summary>
        /// Two links share an endpoint when they point at the same path in the same direction;
        /// Uri's != compares by value, so two equal Uri objects match.
        /// </summary>
        public override bool EndpointEquals(ERTD_Base ertd)
        {
            if (!(ertd is ERTD_File))
                return false;
            ERTD_File fileERTD = (ERTD_File)ertd;
            if (ReadingFile != fileERTD.ReadingFile)
                return false;
            else if (FilePath != fileERTD.FilePath)
                return false;
            return true;
        }
        /// <summary>
        /// Full equality adds every setting that affects reading or writing, then defers to
        /// base.Equals for the inherited state.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ERTD_File))
                return false;
            ERTD_File fileERTD = (obj as ERTD_File);
            if (FilePath != fileERTD.FilePath)
                return false;
            else if (ReadingFile != fileERTD.ReadingFile)
                return false;
            else if (RefreshRate != fileERTD.RefreshRate)
                return false;
            else if (TextMode != fileERTD.TextMode)
                return false;
            else if (Separator != fileERTD.Separator)
                return false;
            else if (LineLength != fileERTD.LineLength)
                return false;
            else if (TabSize != fileERTD.TabSize)
                return false;
            else if (TextEncoding != fileERTD.TextEncoding)
                return false;
            else
                return base.Equals(obj);
        }
        /// <summary>
        /// XORs each setting; bools become 0 or 1 and the separator char widens to its code,
        /// covering the fields Equals compares here.
        /// </summary>
        public override int GetHashCode()
        {
            // A link with no path yet hashes its path as 0, as Equals also accepts a null path.
            return (FilePath == null ? 0 : FilePath.GetHashCode()) ^
                Convert.ToInt32(ReadingFile) ^
                RefreshRate ^
                Separator ^
                LineLength ^
                TabSize ^
                Convert.ToInt32(TextMode) ^
                TextEncoding.GetHashCode();
        }

        /// <summary>
        /// Raw byte output, dropped unless the link is open in write mode.
        /// </summary>
        public override void SendErtd(Byte[] ertdBuffer)
        {
            WriteFile(() =>
            {
                WriteDataFile(ertdBuffer);
            });
        }
        /// <summary>
        /// Text output placed at a character offset in the whole-file text image, dropped unless
        /// the link is open in write mode.
        /// </summary>
        public override void SendData(BufferDestinations destination, UpdateMode mode, uint offset, String data)
        {
            WriteFile(() =>
            {
                WriteTextFile(offset, data);
            });
        }
        /// <summary>
        /// Runs a write under writeLockObj after checking the link is open for writing, so a closed
        /// or read-mode link ignores sends. Failures are logged with the path, reported through
        /// OnError and rethrown to the caller.
        /// </summary>
        private void WriteFile(Action action)
        {
            try
            {
                lock (writeLockObj)
                {
                    if (!IsOpen() || ReadingFile)
                        return;
                    action();
                }
            }
            catch (UnauthorizedAccessException unAuthAcc)
            {
                string errorMessage = BuildAndLogExceptionString(unAuthAcc, string.Format("Insufficient Write Permissions to the path ({0})", FilePath.ToString()));
                    OnError(errorMessage);

                throw; 
            }
           catch (IOException ioEx)
            {
                string errorMessage = BuildAndLogExceptionString(ioEx, string.Format("Problem Encountered writing to the path ({0})", FilePath.ToString()));
                OnError(errorMessage);

                throw; 
            }
            catch (Exception ex)
            {
                string errorMessage = BuildAndLogExceptionString(ex, string.Format("Exception while writing file ({0})", FilePath.ToString()));
                OnError(errorMessage);

                throw; 
            }
        }
        private void WriteDataFile(Byte[] ertdBuffer)
        {
            // Null or empty buffers are ignored and leave lastBytesSent and lastWriteWasText as
            // they were.
            if (ertdBuffer == null || ertdBuffer.Length == 0)
                return;
            // With RefreshRate 0 the file is written only when the bytes differ from the last
            // send; with a timer the buffer is only stored and the next tick writes it.
            if (RefreshRate == 0)
            {
                if (lastBytesSent == null || lastBytesSent.Length != ertdBuffer.Length)
                    WriteBytes(ertdBuffer);
                else
                {
                    for (int i = 0; i < lastBytesSent.Length; i++)
                    {
                        if (lastBytesSent[i] != ertdBuffer[i])
                        {
                            WriteBytes(ertdBuffer);
                            break;
                        }
                    }
                }
            }
            // Stored even when unchanged or not written, and marks bytes as the last kind sent so
            // the write timer rewrites them.
            lastBytesSent = ertdBuffer;
            lastWriteWasText = false;
        }
        private void WriteTextFile(uint offset, String data)
        {
            // Caps the offset at 2^20-1 so the int cast below cannot go negative and padding stays
            // bounded.
            if (offset > 1048575)
                throw new ArgumentOutOfRangeException("offset", "Offset must be less than 1048576");
            Int32 off = (Int32)offset;
            // Worked cases: an empty buffer with offset 3 and "ab" becomes "   ab"; a buffer "
            // ab" with offset 7 and "x" pads to "   ab  x"; a buffer "hello" with offset 3 and
            // "pXYZ" becomes "helpXYZ".
            if (String.IsNullOrEmpty(stringBuffer))
                stringBuffer = data.PadLeft(off + data.Length);
            else if (stringBuffer.Length <= off)
                stringBuffer = stringBuffer.PadRight(off) + data;
            else
            {
                // Fully inside the buffer, the tail after the new text is kept: "hello world" with
                // offset 6 and "there" gives "hello there".
                if (stringBuffer.Length >= (off + data.Length))
                {
                    // An identical overwrite returns without writing or changing lastWriteWasText,
                    // unless bytes were written since, which replaced the text in the file.
                    if (lastWriteWasText && data.Equals(stringBuffer.Substring(off, data.Length)))
                        return;
                    data += stringBuffer.Substring(off + data.Length);
                }
                stringBuffer = stringBuffer.Substring(0, off) + data;
            }
            // With a timer the text is only buffered; WriteFileTimerCallback writes stringBuffer
            // on the next tick.
            if (RefreshRate == 0)
                WriteText(stringBuffer);
            lastWriteWasText = true;
        }
        /// <summary>
        /// Writes the whole text to a .tmp file beside the target, then deletes the target and
        /// moves the temp file into its place, so the target is replaced by a complete file rather
        /// than rewritten in place; locked-file failures are retried by AttemptFileIO.
        /// </summary>
        protected virtual void WriteText(String text)
        {
            OnTxActivity();
            string filePath = this.FilePath.LocalPath;

            AttemptFileIO(3, 10, () =>
            {       
                  //Writing File
                  File.WriteAllText(filePath + ".tmp", text, TextEncoding);

                 if (File.Exists(filePath))
                 {
                     File.Delete(filePath);
                     File.Move(filePath + ".tmp", filePath);
                 }
                 else
                     File.Move(filePath + ".tmp", filePath);

                // OnTxData gets the encoded text without a preamble, even though WriteAllText
                // writes one for encodings that have it.
                OnTxData(TextEncoding.GetBytes(text));
            }
                );
        }
        /// <summary>
        /// Same temp-file swap and retry as WriteText, for raw bytes.
        /// </summary>
        protected virtual void WriteBytes(Byte[] ertdBuffer)
        {
            OnTxActivity();
            string filePath = this.FilePath.LocalPath;
            AttemptFileIO(3, 10, () =>
            {
                //Writing File
                File.WriteAllBytes(filePath + ".tmp", ertdBuffer);

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    File.Move(filePath + ".tmp", filePath);
                }
                else
                    File.Move(filePath + ".tmp", filePath);
               

                OnTxData(ertdBuffer);
            }

                );
        }

        /// <summary>
        /// Reads the configured file once with the same retries and BOM handling as ReadFile,
        /// without queueing anything; a missing file raises FileNotFoundException, which
        /// AttemptFileIO rethrows at once since it is not a lock error.
        /// </summary>
        public virtual byte[] TestConfiguredFilePath()
        {
            byte[] fileBytes = null;
            AttemptFileIO(3, 10, () =>
            {

                if (File.Exists(this.FilePath.LocalPath))
                    fileBytes = ReadFileBytes();
                else
                    throw new FileNotFoundException("Failed to read file because it does not exist.", FilePath.LocalPath);

                
            }
                );
            return fileBytes;
        }
        #region FileSystemWatcher Events
        /// <summary>
        /// Creation of the watched file flips FileExists back to true and reads it.
        /// </summary>
        private void watcher_Created(object sender, FileSystemEventArgs e)
        {
            if (IsCorrectFile(e.Name))
            {
                this.FileExists = true;
                FileChanged(e.Name);
            }
        }
        private void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            if (IsCorrectFile(e.Name))
            {
                // A brief pause and recheck, so a file replaced by delete then move, as WriteText
                // does, is not reported missing.
                Thread.Sleep(10);
                if (!File.Exists(this.FilePath.LocalPath))
                {
                    this.FileExists = false;
                    if (blankDataOnDelete)
                    {
                        // Zero-filled, at least as long as any read so far, and passed to
                        // QueueReceiveErtd like real content.
                        byte[] blank = new byte[maxBytesRead];
                        QueueReceiveErtd(blank, 0, blank.Length, e.Name);
                    }
                }
            }
        }
        private void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            // Renaming away from the configured name counts as deletion, and renaming onto it as
            // creation followed by a read; both apply when only the case of the name changes.
            if (IsCorrectFile(e.OldName))
                this.FileExists = false;
            if (IsCorrectFile(e.Name))
            {
                this.FileExists = true;
                FileChanged(e.Name);
            }
        }
        private void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // The name filter is rechecked in FileChanged, which also catches read failures so
            // they do not escape the watcher thread.
            FileChanged(e.Name);
        }
        private void watcher_Error(object sender, ErrorEventArgs e)
        {
            // A watcher error, such as a buffer overflow or loss of the watched directory, closes
            // the link and marks the directory missing, with an optional retry in five seconds.
            Close();
            this.DirectoryExists = false;
            if (ReOpenOnError)
                timer = new System.Threading.Timer(ReOpenPortCallback, this, 5 * 1000, Timeout.Infinite);
        }
        #endregion
        /// <summary>
        /// Matches a bare file name against the configured one, ignoring case.
        /// </summary>
        private bool IsCorrectFile(string filePath)
        {
            string fileName = System.IO.Path.GetFileName(FilePath.LocalPath);
            return (filePath.Equals(fileName, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Errors go to both OnError and OnThreadPoolException rather than being thrown, since this
        /// runs on the watcher's callback thread.
        /// </summary>
        private void FileChanged(string fileName)
        {
            try
            {
                string testForFile = System.IO.Path.GetFileName(FilePath.LocalPath);
                if (fileName.Equals(testForFile, StringComparison.OrdinalIgnoreCase))
                {
                    ReadFile();
                }
            }
            catch (Exception eox)
            {
                OnError(eox);
                OnThreadPoolException(eox);
            }
        }
        /// <summary>
        /// Skips the read when the last-write time has not moved; File.GetLastWriteTime does not
        /// throw for a missing file, so the existence check inside handles that case.
        /// </summary>
        protected virtual void ReadFile()
        {
            DateTime lastWrite = File.GetLastWriteTime(this.FilePath.LocalPath);
            if (lastWrite != fileDateTime)
            {
                fileDateTime = lastWrite;
                // Queues the bytes only when they differ from the last queued contents, so a
                // touched but unchanged file sends nothing.
                AttemptFileIO(3, 10, () =>
                {
                    if (File.Exists(this.FilePath.LocalPath))
                    {
                        byte[] bytes = ReadFileBytes();
                        // Only grows: reads of 10 then 4 bytes leave it at 10.
                        maxBytesRead = Math.Max(maxBytesRead, bytes.Length);
                        if (!ByteArraysEqual(bytes, lastBytesRead))
                        {
                            lastBytesRead = bytes;
                            QueueReceiveErtd(lastBytesRead, 0, lastBytesRead.Length, FilePath.LocalPath);
                        }
                        else
                        {
                        }
                    }
                    else
                    {
                        // Sets FileExists false, raising the error and event once, then reports
                        // the missing file to the thread-pool handler.
                        FileExists = false;
                        OnThreadPoolException(new FileNotFoundException("Failed to read file because it does not exist.", FilePath.LocalPath));
                    }
                });


            }
            else if (RefreshRate > 0)    //same write date, but need to send data again.
            {
                // With polling, an unchanged file is resent each tick from lastBytesRead; with the
                // watcher nothing is sent.
                QueueReceiveErtd(lastBytesRead, 0, lastBytesRead.Length, FilePath.LocalPath);
            }

        }

        /// <summary>
        /// Reference-equal arrays, including two nulls, are equal and a single null is not;
        /// otherwise the lengths and then each byte are compared.
        /// </summary>
        public bool ByteArraysEqual(byte[] b1, byte[] b2)
        {
            if (b1 == b2) return true;
            if (b1 == null || b2 == null) return false;
            if (b1.Length != b2.Length) return false;
            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i]) return false;
            }
            return true;
        }


        /// <summary>
        /// Each buffer here is a whole file's contents, and fileRTD.Clear runs before base handles
        /// it.
        /// </summary>
        protected internal override void ReceiveErtd(byte[] ertdBuffer, int start, int count, string source)
        {
            fileRTD.Clear();
            base.ReceiveErtd(ertdBuffer, start, count, source);
        }
        /// <summary>
        /// Parameterless delegate taken by WriteFile and AttemptFileIO; inside this class it hides
        /// System.Action.
        /// </summary>
        private delegate void Action();
        /// <summary>
        /// Reruns the action while it fails with a lock error, sleeping retryDelay ms between
        /// tries; other IOExceptions are rethrown at once with a note in Data, and non-IO
        /// exceptions pass straight through.
        /// </summary>
        private void AttemptFileIO(int maxRetrys, int retryDelay, Action fileIoAction)
        {
            int retryCount = 0;
            while (true)
            {
                try
                {
                    fileIoAction();

                    break;
                }
                catch (IOException ex)
                {
                    
                    if (!IsFileLocked(ex))
                    {
                        ex.Data.Add("File Issue", "File wasn't locked but we still failed to write!");
                        throw;
                    }
                    // Post-increment: with maxRetrys 3, failures at counts 0 to 3 sleep and retry,
                    // so the fifth locked failure is rethrown after five attempts.
                    if (retryCount++ > maxRetrys)
                    {
                        ex.Data.Add("File Issue", "Failed three attempts to write the file.");
                        throw;
                    }
                    
                    
                    
                    System.Threading.Thread.Sleep(retryDelay);
                }
            }
        }

        /// <summary>
        /// Reads the whole file and strips a leading byte order mark, switching TextEncoding to
        /// match; without one, the bytes and the encoding are left alone.
        /// </summary>
        private byte[] ReadFileBytes()
        {
            byte[] bytes = File.ReadAllBytes(this.FilePath.LocalPath);
            // The four-byte UTF-32 LE mark is checked first because it begins with the two-byte
            // UTF-16 LE mark FF FE.
            if (bytes.Length > 3 && bytes[0] == 0xFF && bytes[1] == 0xFE && bytes[2] == 0x00 && bytes[3] == 0x00)
            {
                TextEncoding = Encoding.UTF32;
                byte[] bytesMinusBOM = new byte[bytes.Length - 4];
                Buffer.BlockCopy(bytes, 4, bytesMinusBOM, 0, bytesMinusBOM.Length);
                return bytesMinusBOM;
            }
            else if (bytes.Length > 1 && bytes[0] == 0xFF && bytes[1] == 0xFE)
            {
                // A file of exactly FF FE yields an empty array and still switches to UTF-16 LE.
                TextEncoding = Encoding.Unicode;
                byte[] bytesMinusBOM = new byte[bytes.Length - 2];
                Buffer.BlockCopy(bytes, 2, bytesMinusBOM, 0, bytesMinusBOM.Length);
                return bytesMinusBOM;
            }
            else if (bytes.Length > 2 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF)
            {
                TextEncoding = Encoding.UTF8;
                byte[] bytesMinusBOM = new byte[bytes.Length - 3];
                Buffer.BlockCopy(bytes, 3, bytesMinusBOM, 0, bytesMinusBOM.Length);
                return bytesMinusBOM;
            }
            else if (bytes.Length > 1 && bytes[0] == 0xFE && bytes[1] == 0xFF)
            {
                TextEncoding = Encoding.BigEndianUnicode;
                byte[] bytesMinusBOM = new byte[bytes.Length - 2];
                Buffer.BlockCopy(bytes, 2, bytesMinusBOM, 0, bytesMinusBOM.Length);
                return bytesMinusBOM;
            }
            else
                return bytes;
        }
        /// <summary>
        /// Gets a value indicating whether the file the exception is refering to is locked.
        /// </summary>
        /// <param name="exception">The exception raised by file IO.</param>
        /// <returns>Indicates whether the file the exception is refering to is locked.</returns>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        static bool IsFileLocked(IOException exception)
        {
            // The low 16 bits of the HRESULT hold the Win32 error code; 32 is a sharing violation
            // and 33 a lock violation.
            int errorCode = Marshal.GetHRForException(exception) & ((1 << 16) - 1);
            exception.Data.Add("HR Error Code", errorCode.ToString());
            return errorCode == 32 || errorCode == 33;
        }

        /// <summary>
        /// Logs the message plus the exception text, and the inner exception's message on its own
        /// line, returning the combined text for OnError.
        /// </summary>
        protected string BuildAndLogExceptionString(Exception ex, string errorMessage)
        {
            string errorString = string.Format("{0}: {1}", errorMessage, ex.Message);
            Logger.LogError(errorString);

            if (ex.InnerException != null)
            {
                string innerExceptionString = string.Format("----Inner Exception: {0}", ex.InnerException.Message);
                Logger.LogError(innerExceptionString);
                errorString += Environment.NewLine + innerExceptionString;
            }
            return errorString;
        }
        /// <summary>
        /// Polling read tick: runs ReadFile under lockObj and reports any failure instead of
        /// throwing, as an exception escaping a timer callback ends the process.
        /// </summary>
        protected static void FileTimerCallback(Object state)
        {
            ERTD_File thisObj = state as ERTD_File;
            if (thisObj == null)
                return;
            if (thisObj.FilePath == null)
            {
                thisObj.OnError("The file path is currently null.");
            }
            else
            {
                try
                {
                    lock (thisObj.lockObj)
                    {
                        thisObj.ReadFile();
                    }
                }
                catch (Exception ex)
                {
                    thisObj.OnError(ex);
                    thisObj.OnThreadPoolException(ex);
                }
            }
        }
        /// <summary>
        /// Write tick: rewrites whichever content was sent last, text or bytes, on every tick
        /// whether or not it changed, through WriteFile so a closed or read-mode link writes
        /// nothing.
        /// </summary>
        private static void WriteFileTimerCallback(Object state)
        {
            ERTD_File fileERTD = state as ERTD_File;
            try
            {
                if (fileERTD == null)
                    return;
                // Taken before WriteFile's writeLockObj; sends from SendData or SendErtd take only
                // the inner lock.
                lock (fileERTD.lockObj)
                {
                    if (fileERTD.lastWriteWasText)
                    {
                        if (fileERTD.stringBuffer != null)
                            fileERTD.WriteFile(() => { fileERTD.WriteText(fileERTD.stringBuffer); });
                    }
                    else
                    {
                        if (fileERTD.lastBytesSent != null)
                            fileERTD.WriteFile(() => { fileERTD.WriteBytes(fileERTD.lastBytesSent); });
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access denial is reported with a hint about a read-only target.
                fileERTD.OnThreadPoolException(ex, ex.Message + " Please make sure the file is not readonly.");
            }
            catch (Exception ex)
            {
                fileERTD.OnThreadPoolException(ex);
            }
        }

        /// <summary>
        /// Fired once by the reopen timer; Open closes and disposes that timer before building a
        /// new watcher or timer.
        /// </summary>
        private static void ReOpenPortCallback(Object state)
        {
            ERTD_File thisFile = state as ERTD_File;
            if (thisFile == null)
                return;

            thisFile.Open();
        }

        /// <summary>
        /// Restores only the fields GetObjectData writes. TextEncoding is the deserialized
        /// processor's; ReOpenOnError is not recovered.
        /// </summary>
        protected ERTD_File(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            // Separator, LineLength, TabSize and TextMode go through fileRTD, so they land on the
            // processor base restored when it is a FileRTD_Protocol_Processor.
            FilePath = (Uri)info.GetValue("FilePath", typeof(Uri));
            ReadingFile = (bool)info.GetValue("ReadingFile", typeof(bool));
            RefreshRate = (int)info.GetValue("RefreshRate", typeof(int));
            Separator = (char)info.GetValue("Separator", typeof(char));
            LineLength = (int)info.GetValue("LineLength", typeof(int));
            TabSize = (int)info.GetValue("TabSize", typeof(int));
            TextMode = (bool)info.GetValue("TextMode", typeof(bool));
        }

        /// <summary>
        /// Writes the seven keys the serialization constructor reads back; the names must match on
        /// both sides.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            base.GetObjectData(info, context);
            info.AddValue("FilePath", FilePath);
            info.AddValue("ReadingFile", ReadingFile);
            info.AddValue("RefreshRate", RefreshRate);
            info.AddValue("Separator", Separator);
            info.AddValue("LineLength", LineLength);
            info.AddValue("TabSize", TabSize);
            info.AddValue("TextMode", TextMode);
        }

        /// <summary>
        /// Explicit interface entry that forwards to the virtual overload, so subclass overrides
        /// still run.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            GetObjectData(info, context);
        }

        /// <summary>
        /// Takes each field into a local and nulls it before disposing, so IsOpen no longer sees
        /// it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                var oldWatcher = watcher;
                if (oldWatcher != null)
                {
                    watcher = null;
                    oldWatcher.Dispose();
                }
                var oldTimer = timer;
                if (oldTimer != null)
                {
                    timer = null;
                    oldTimer.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
