using System;
using System.Globalization;
using System.Text;
using System.IO.Compression;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;

namespace Privifen.V7000.ERTD
{

    /// <summary>
    /// Privifen ERTD Protocol Formatter. 
    /// </summary>
    [Serializable()]
    public class ERTD_Protocol_Formater : Base_Protocol_Formatter, ISerializable
    {
        /// <summary>
        /// These are the control codes used for encapsulating the message. 
        /// The start of heading (SOH), start of text (STX), End of transmission (EOT) are needed by the ERTD protocol.
        /// The SYN and ETB are used to form a constant length encapsulation frame.
        /// </summary>
        public enum ErtdCtrlCodes : byte
        {
            /// <summary>
            /// Start of heading control code
            /// </summary>
            SOH = 1,
            /// <summary>
            /// Start of text control code
            /// </summary>
            STX = 2,
            /// <summary>
            /// End of transmission control code
            /// </summary>
            EOT = 4,
            /// <summary>
            /// Synchronous idle control code
            /// </summary>
            SYN = 22,
            /// <summary>
            /// End of text block control code
            /// </summary>
            ETB = 23
        }

        /// <summary>
        /// ERTD Command Enumeration.
        /// </summary>
        /// <remarks>
        /// Order of the items is important.  This provides the command number.
        /// </remarks>
#pragma warning disable 1591 //Disable documentation warnings
        public enum ErtdCmds
        {
            /// <summary>
            /// The values after ErtdCmdNull are implicit, from 0 upward, and each is sent as the
            /// three-digit command number. Inserting or reordering items here changes the number
            /// sent for every command after that point. ErtdCmdBlank is sent as "000" and
            /// ErtdCmdQueueUnicodeSequence as "026".
            /// </summary>
            ErtdCmdNull = -1,
            ErtdCmdBlank,
            ErtdCmdDim,
            ErtdCmdStartSequence,
            ErtdCmdSelectFrame,
            ErtdCmdSendData,
            ErtdCmdCaptureRTD,
            ErtdCmdStartSchedule,
            ErtdCmdEndSchedule,
            ErtdCmdBlankRTDData,
            ErtdCmdStartLongSequence, //Supports 32 Character File Name
            ErtdCmdStartLongSchedule, //Supports 32 Character File Name
            ErtdCmdCaptureLongRTD, //Supports 32 Character File Name
            ErtdCmdSendUnicodeData, //Broken from ErtdCmdSendData to send unicode
            ErtdCmdOpenCloseWindow,
            ErtdCmdPause,
            ErtdCmdResume,
            ErtdCmdLoopQueue,
            ErtdCmdUnLoopQueue,
            ErtdCmdQueueSequenceLast,
            ErtdCmdQueueOpenCloseWndLast,
            ErtdCmdQueueNext,
            ErtdCmdClearQueue,
            ErtdCmdQueueSequenceFirst,
            ErtdCmdQueueOpenCloseWndFirst,
            ErtdCmdStartUnicodeSequence,
            ErtdCmdStartUnicodeSchedule,
            ErtdCmdQueueUnicodeSequence,

            /// <summary>
            /// The explicit values start new numbered blocks. Items after each explicit value count
            /// up from it, so ErtdCmdTimecode is 34 and ErtdCmdListQueue is 206.
            /// </summary>
            ErtdCmdSendUtf8Data = 30,
            ErtdCmdStartUtf8Sequence,
            ErtdCmdStartUtf8Schedule,
            ErtdCmdQueueUtf8Sequence,
            ErtdCmdTimecode,

            ErtdCmdTSDData = 101,

            ErtdCmdRequestServers = 201,
            ErtdCmdListServers,
            ErtdCmdRequestFiles,
            ErtdCmdListFiles,
            ErtdCmdRequestQueue,
            ErtdCmdListQueue,

            // ERTD V7 <--> ERTD V7 Commands
            ErtdCmdSyncRequest = 701,
            ErtdCmdV7Diagnostics = 702,
            
            ErtdCmdIntRequestStats = 801,
            ErtdCmdIntRequestConfig,
            ErtdCmdIntConfigData,
            ErtdCmdIntListData,

            ErtdCmdErrorResponce = 900
        }

#pragma warning restore 1591 //Restore documentation warnings

        private object lockObj = new object();
        private char CmdLabel = '0';

        /// <summary>
        /// Gets or sets the command label ('0' through '9'). Values outside that range are ignored.
        /// </summary>
        public char CommandLabel
        {
            get { return CmdLabel; }
            set
            {
                if ((int) value >= 48 && (int) value <= 57)
                    CmdLabel = value;
            }
        }

        /// <summary>
        /// Indicates if the packet length should be added to the message.
        /// </summary>
        public bool SetPacketLength { get; set; }

        /// <summary>
        /// Indicates if unicode data should be sent as UTF-8.
        /// </summary>
        public bool UseUTF8 { get; set; }

        /// <summary>
        /// Protocol Formatter constructor. Enables setting the packet length.
        /// </summary>
        public ERTD_Protocol_Formater()
        {
            SetPacketLength = true;
        }

        //Formats data frame
        private byte[] ErtdTransport(byte[] Command)
        {
            try
            {
                //Allocate space for the new message.  The +12 is for the SYN + Command Label + Padding/msgLength + Checksum + ETB
                var transportCMD = new byte[Command.Length + 12];

                // The lock keeps the label read, the frame build and the label step together, so
                // two concurrent callers cannot send the same label or skip one.
                lock (lockObj)
                {
                    //First char should be a SYN
                    transportCMD[0] = (byte)ErtdCtrlCodes.SYN;

                    //Second char should be the command Label
                    transportCMD[1] = Convert.ToByte(CmdLabel);

                    //Pad the next 7 bytes with 0's
                    for (int i = 0; i < 7; i++) transportCMD[2 + i] = (byte)'0';

                    //Write if packet length should be set
                    if (SetPacketLength)
                    {
                        //Copy 6 chars of packet length into bytes 3 through 8
                        byte[] msgLength = Encoding.ASCII.GetBytes(string.Format("{0,6:d6}", Command.Length));
                        // This overwrites bytes 3 to 8 with the six-digit command length, for
                        // example 37 becomes "000037". Byte 2 keeps its '0'. When SetPacketLength
                        // is false, all seven bytes stay '0'.
                        Buffer.BlockCopy(msgLength, 0, transportCMD, 3, 6);
                    }

                    //Starting at byte 9 copy the Command into the tranportCMD
                    Buffer.BlockCopy(Command, 0, transportCMD, 9, Command.Length);

                    //Calculate the checksum.  Accumulate the checksum starting at second byte does not include SYN
                    //Stop after all bytes in Command were accumulated.
                    byte accumCheckSum = 0;
                    // The checksum covers the label, the seven padding or length bytes and the
                    // command, from index 1 up to the last command byte, and leaves out the SYN. A
                    // byte sum wraps modulo 256, so only the low eight bits of the total are kept.
                    for (int i = 1; i < Command.Length + 9; i++)
                    {
                        accumCheckSum += transportCMD[i];
                    }

                    // This renders the checksum as two uppercase hex characters, for example 0x3C
                    // becomes "3C" and 0x05 becomes "05".
                    string strChecksum = string.Format(CultureInfo.InvariantCulture,"{0,2:X2}", accumCheckSum);

                    //Copy the two char checksum after the command, followed by the ETB
                    transportCMD[9 + Command.Length] = Convert.ToByte(strChecksum[0]);
                    transportCMD[9 + Command.Length + 1] = Convert.ToByte(strChecksum[1]);
                    transportCMD[9 + Command.Length + 2] = (byte)ErtdCtrlCodes.ETB;

                    // Label '0' is never advanced, so an instance left at '0' sends every frame
                    // with '0'. Any other label steps 1 to 9 and wraps back to '1', never to '0'.
                    // The step happens after the label is written, so the next frame gets the next
                    // label.
                    if (CmdLabel != '0')
                        CmdLabel++;
                    if (CmdLabel > '9')
                        CmdLabel = '1';

                    return transportCMD;
                }
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and null is returned in place of a frame.
                Logger.LogError("ErtdTransport Error='" + ex.ToString() + "'.");
            }

            return null;
        }

        //Formats an ERTD message with a custom header
        private byte[] ErtdFormatCmd(ErtdCmds cmdId, string header)
        {
            // Message body is SOH, the command number padded to three digits, the header, then
            // EOT. Command 4 is written as "004" and command 801 as "801".
            string cmd = string.Format(CultureInfo.InvariantCulture,
                "{0,1}{1,3:d3}{2}{3,1}",
                (char) ErtdCtrlCodes.SOH,
                (int) cmdId,
                header,
                (char) ErtdCtrlCodes.EOT);

            // The text is encoded with the inherited Encoding, so header characters that it cannot
            // represent do not survive into the frame.
            var cmdbytes = Encoding.GetBytes(cmd);
            return ErtdTransport(cmdbytes);
        }

        //Formats an ERTD message with a custom header and data
        private byte[] ErtdFormatCmd(ErtdCmds cmdId, string header, string data)
        {
            // Same as the header-only form, but an STX separates the header from the data before
            // the closing EOT.
            string cmd = string.Format(CultureInfo.InvariantCulture,
                "{0,1}{1,3:d3}{2}{3,1}{4}{5,1}",
                (char)ErtdCtrlCodes.SOH,
                (int)cmdId,
                header,
                (char)ErtdCtrlCodes.STX,
                data,
                (char)ErtdCtrlCodes.EOT);

            var cmdbytes = Encoding.GetBytes(cmd);
            return ErtdTransport(cmdbytes);
        }

        //Formats an ERTD message with a custom header and unicode data
        private byte[] ErtdFormatUnicodeCmd(ErtdCmds cmdId, string header, string data)
        {
            // The capacity is only a starting estimate of two bytes per character plus framing;
            // the list grows if the data needs more.
            var dataList = new List<byte>(data.Length*2 + header.Length + 6);

            // The command id and the header are always ASCII; only the part after STX is encoded
            // as UTF-16.
            byte[] cmdIdBytes = Encoding.ASCII.GetBytes( string.Format(CultureInfo.InvariantCulture,
                                                                "{0,1}{1,3:d3}",
                                                                (char)ErtdCtrlCodes.SOH,
                                                                (int)cmdId));
            dataList.AddRange(cmdIdBytes);

            byte[] headerBytes = Encoding.ASCII.GetBytes(header);
            dataList.AddRange(headerBytes);

            dataList.Add((byte) ErtdCtrlCodes.STX);

            // Encoding.Unicode writes UTF-16 little-endian, two bytes per BMP character, and
            // GetBytes adds no byte order mark.
            byte[] dataBytes = Encoding.Unicode.GetBytes(data);
            dataList.AddRange(dataBytes);

            dataList.Add((byte)ErtdCtrlCodes.EOT);

            return ErtdTransport(dataList.ToArray());
        }

        // Formats an ERTD message with a custom header and UTF data
        private byte[] ErtdFormatUtf8Cmd(ErtdCmds cmdId, string header, string data)
        {
            var dataList = new List<byte>(data.Length * 2 + header.Length + 6);

            var cmdIdBytes = Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, "{0,1}{1,3:d3}",(char)ErtdCtrlCodes.SOH, (int)cmdId));
            dataList.AddRange(cmdIdBytes);

            byte[] headerBytes = Encoding.ASCII.GetBytes(header);
            dataList.AddRange(headerBytes);

            dataList.Add((byte)ErtdCtrlCodes.STX);

            // UTF-8 gives one byte per ASCII character and two to four bytes for others. The
            // receiver tells this form apart by its Utf8 command number, not by any marker in the
            // data.
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            dataList.AddRange(dataBytes);

            dataList.Add((byte)ErtdCtrlCodes.EOT);

            return ErtdTransport(dataList.ToArray());
        }


        //Formats an ERTD message with a custom header and the sign number
        private byte[] ERTDFormatSignCmd(ErtdCmds Cmd, int sign)
        {
            // The sign number is padded to two digits, for example 3 becomes "03". Values of 100
            // or more widen the field instead of being cut.
            string Header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}", sign);
            return ErtdFormatCmd(Cmd, Header);
        }

        private bool NeedsUnicode(string library, string fileName)
        {
            // The file name is tested first, and the library is checked only if the file name
            // encodes cleanly.
            bool useUnicode = NeedsUnicode(fileName);
            if(!useUnicode)
                useUnicode = NeedsUnicode(library);

            return useUnicode;
        }

        private bool NeedsUnicode(string data)
        {
            bool useUnicode = false;

            // This round-trips the text through the inherited Encoding. Any character that cannot
            // be represented comes back changed, and that mismatch is what selects the Unicode or
            // UTF-8 path.
            var byteArray = Encoding.GetBytes(data);

            if (!data.Equals(Encoding.GetString(byteArray)))
            {
                useUnicode = true;
            }

            return useUnicode;
        }


        #region Command formaters
        /// <summary>
        /// Formats the command to set the frame dimming.
        /// </summary>
        /// <param name="frame">Frame number to dimm</param>
        /// <param name="dimmingControl">Adjust the dimming settings</param>
        /// <param name="data">The full display formatted data</param>
        /// <returns></returns>
        public override byte[] ERTDFrameDimmingData(uint frame, DimmingControl dimmingControl,string data)
        {

            // This builds three complete frames back to back: select frame, dim, then send data,
            // each with its own label and checksum. The sign field in the first two is fixed at
            // 00.
            var dataList = new List<byte>();

            string header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,4:d4}", 0, frame);
            dataList.AddRange(ErtdFormatCmd(ErtdCmds.ErtdCmdSelectFrame, header));

            header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}", 0, (int)dimmingControl);
            dataList.AddRange(ErtdFormatCmd(ErtdCmds.ErtdCmdDim, header));

            // Destination and update mode are written as one digit each, followed by a five-digit
            // offset of zero.
            header = string.Format(CultureInfo.InvariantCulture, "{0,1:d}{1,1:d}{2,5:d5}", BufferDestinations.DisplayBuffer, UpdateMode.UpdateDisplays , 0);

            dataList.AddRange(ErtdFormatCmd(ErtdCmds.ErtdCmdSendData, header, data));
           
            return dataList.ToArray();
        }

        /// <summary>
        /// Formats the command to blank the display.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <remarks>
        /// Default to blank without playing the default.
        /// </remarks>
        public override byte[] ERTDBlank(int sign)
        {
            return ERTDFormatSignCmd(ErtdCmds.ErtdCmdBlank, sign);
        }

        /// <summary>
        /// Formats the command to blank the display.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="playDefault">Turns off or on the display running the default sequence.</param>
        /// <remarks>
        /// True or false indicates if the default sequence should run.
        /// </remarks>
        public override byte[] ERTDBlank(int sign, bool playDefault)
        {
            string Header = string.Format(CultureInfo.InvariantCulture,"{0,2:d2}{1,1:d1}", sign, Convert.ToInt32(playDefault));
            return ErtdFormatCmd(ErtdCmds.ErtdCmdBlank, Header);
        }

        /// <summary>
        /// Formats the command to set the sign dimming.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="dimmingControl">Adjust the dimming settings</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException">The dimming control is set to manual.</exception>
        /// <remarks>
        /// This overload should not be used when  <see cref="DimmingControl"/> is set to Manual mode.
        /// Use <see cref="ERTDDimming(int,DimmingControl,DimmingOptions)"/> when Manual mode is used.
        /// </remarks>
        public override byte[] ERTDDimming(int sign, DimmingControl dimmingControl)
        {
            // Manual mode needs a dim value, which only the options overload can supply.
            if (dimmingControl == DimmingControl.Manual)
                throw new InvalidOperationException("Cannot set manual mode without value option.");

            string Header = string.Format(CultureInfo.InvariantCulture,"{0,2:d2}{1,2:d2}", sign, (int)dimmingControl);
            return ErtdFormatCmd(ErtdCmds.ErtdCmdDim, Header);
        }

        /// <summary>
        /// Formats the command to set the sign dimming.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="dimmingControl">Adjust the dimming settings</param>
        /// <param name="options">The override parameters over the defaults.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">options is null.</exception>
        /// <remarks>
        /// Any properties that are set within the optional parameter will override the default values.  Properties that are null will use the sign defaults.
        /// </remarks>
        public override byte[] ERTDDimming(int sign, DimmingControl dimmingControl, DimmingOptions options)
        {
            if (options == null)
                throw new ArgumentNullException("options");

            string Header;
            // The branches are tested from the most specific option set to the least. If the
            // required options for a mode are missing, the header falls through to the sign and
            // mode only, and the sign uses its own defaults.
            if (dimmingControl == DimmingControl.Manual && options.DimValue.HasValue) {

                Header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}{2,3:d3}",
                                                          sign,
                                                          (int) dimmingControl,
                                                          options.DimValue.Value);
            }
            else if (dimmingControl == DimmingControl.PhotocellDirect && 
                     options.PhotocellOffset.HasValue &&
                     options.MinValue.HasValue && options.MaxValue.HasValue) 
            {

                // The format "000;-00" keeps a signed offset at three characters from -99 to 999.
                // For example, 5 becomes "005" and -5 becomes "-05".
                Header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}{2}{3,3:d3}{4,3:d3}",
                                                           sign,
                                                           (int)dimmingControl,
                                                           options.PhotocellOffset.Value.ToString("000;-00", CultureInfo.InvariantCulture),
                                                           options.MinValue.Value,
                                                           options.MaxValue.Value);
            }
            else if ((dimmingControl == DimmingControl.PhotocellDirect) && 
                      options.PhotocellOffset.HasValue) {
                Header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}{2}",
                                                           sign,
                                                           (int)dimmingControl,
                                                           options.PhotocellOffset.Value.ToString("000;-00", CultureInfo.InvariantCulture));

            }else if (dimmingControl == DimmingControl.Scheduled && 
                      options.MinValue.HasValue && options.MaxValue.HasValue) 
            {
                Header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}{2,3:d3}{3,3:d3}",
                                                          sign,
                                                          (int) dimmingControl,
                                                          options.MinValue.Value,
                                                          options.MaxValue.Value);

            }
            else if (dimmingControl == DimmingControl.Astronomical && 
                     options.MinValue.HasValue && options.MaxValue.HasValue &&
                      options.SunriseOffset.HasValue && options.SunsetOffset.HasValue) 
            {

                Header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}{2,3:d3}{3,3:d3}{4}{5}",
                                                            sign,
                                                            (int)dimmingControl,
                                                            options.MinValue.Value,
                                                            options.MaxValue.Value,
                                                            options.SunriseOffset.Value.ToString("000;-00", CultureInfo.InvariantCulture),
                                                            options.SunsetOffset.Value.ToString("000;-00", CultureInfo.InvariantCulture));
            }else if (dimmingControl == DimmingControl.Astronomical && options.MinValue.HasValue && options.MaxValue.HasValue) 
            {

                Header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}{2,3:d3}{3,3:d3}",
                                                           sign,
                                                            (int)dimmingControl,
                                                            options.MinValue.Value,
                                                            options.MaxValue.Value);
            }
            else {
                Header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}", sign, (int)dimmingControl);
            }

            return ErtdFormatCmd(ErtdCmds.ErtdCmdDim, Header);
        }

        /// <summary>
        /// Formats the command to play a sequence on the sign.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="displayMode">Defines if the sequence is displayed once or looped.</param>
        /// <param name="numberOfTimes">Number of times to play the sequence (if play start and stop times are set).</param>
        /// <param name="drive">Drive containing the sign file.</param>
        /// <param name="library">Sign library name.</param>
        /// <param name="fileName">Sign file name.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <exception cref="ArgumentNullException">library is null.</exception>
        /// <exception cref="ArgumentException">fileName is null or an empty string.</exception>
        public override byte[] ERTDStartSequence(int sign, DisplayModes displayMode, int numberOfTimes, char drive, string library, string fileName)
        {
            return ERTDStartSequence(sign, displayMode, numberOfTimes, drive, library, fileName, null);
        }

        /// <summary>
        /// Formats the command to play a sequence on the sign.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="displayMode">Defines if the sequence is displayed once or looped.</param>
        /// <param name="numberOfTimes">Number of times to play the sequence (if play start and stop times are set).</param>
        /// <param name="drive">Drive containing the sign file.</param>
        /// <param name="library">Sign library name.</param>
        /// <param name="fileName">Sign file name.</param>
        /// <param name="playTime">The time to play the RTD</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <exception cref="ArgumentNullException">library is null.</exception>
        /// <exception cref="ArgumentException">fileName is null or an empty string.</exception>
        public byte[] ERTDStartSequence(int sign, DisplayModes displayMode, int numberOfTimes, char drive, string library, string fileName, DateTime? playTime)
        {
            // library may be empty but not null; fileName must be non-empty.
            if (library == null)
                throw new ArgumentNullException("library");
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName is null or empty.");

            bool needsUnicode = NeedsUnicode(library, fileName);


            // The tab-separated form carries names of any length and any characters, and it is the
            // only form that can hold a play time. So Unicode text, names over 32 characters or a
            // play time all force it. UseUTF8 picks between the UTF-8 and UTF-16 command numbers.
            if (needsUnicode || library.Length > 32 || fileName.Length > 32 || playTime.HasValue)
            {
                // Sign, display mode and count are written as two digits, one digit and five
                // digits in every branch.
                string header = string.Format(CultureInfo.InvariantCulture,
                                              "{0,2:d2}{1,1:d}{2,5:d5}",
                                              sign,
                                              displayMode,
                                              numberOfTimes);

                string len32File;
                if (playTime.HasValue)
                {
                    // Time parts are written without zero padding. For example, 14:05:00.250 is
                    // written as "14:5:0.250".
                    len32File = string.Format( "{0,1}\t{1}\t{2}\t{3}:{4}:{5}.{6}",
                                drive,
                                library,
                                fileName,
                                playTime.Value.Hour, playTime.Value.Minute, playTime.Value.Second, playTime.Value.Millisecond);
                }
                else
                {
                    len32File = string.Format( "{0,1}\t{1}\t{2}",
                                drive,
                                library,
                                fileName);
                }

                if (UseUTF8)
                    return ErtdFormatUtf8Cmd(ErtdCmds.ErtdCmdStartUtf8Sequence, header, len32File);
                else
                    return ErtdFormatUnicodeCmd(ErtdCmds.ErtdCmdStartUnicodeSequence, header, len32File);
            }
            else if (library.Length > 8 || fileName.Length > 8)
            {
                // Names of 9 to 32 characters use the long command with two 32-wide left-justified
                // fields. The alignment pads but never truncates, which is why the length tests
                // come first.
                string header = string.Format(CultureInfo.InvariantCulture,
                                              "{0,2:d2}{1,1:d}{2,5:d5}{3,1}{4,-32:s32}{5,-32:s32}",
                                              sign,
                                              displayMode,
                                              numberOfTimes,
                                              drive,
                                              library,
                                              fileName);
                return ErtdFormatCmd(ErtdCmds.ErtdCmdStartLongSequence, header);
            }
            else
            {
                // Names of up to 8 characters use the original command, with 8-wide fields padded
                // with spaces.
                string header = string.Format(CultureInfo.InvariantCulture,
                              "{0,2:d2}{1,1:d}{2,5:d5}{3,1}{4,-8:s8}{5,-8:s8}",
                              sign,
                              displayMode,
                              numberOfTimes,
                              drive,
                              library,
                              fileName);
                return ErtdFormatCmd(ErtdCmds.ErtdCmdStartSequence, header);
            }
        }

        /// <summary>
        /// Formats the command to set the diagnostics
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="cmdParams">The parameters for the V7 indiagnostics.</param>
        /// <returns>The formatted ERTD command.</returns>
        public byte[] FormatV7DiagnosticCommand(int sign, Dictionary<string,string> cmdParams)
        {
            var cmdStr = new StringBuilder();
            // Each pair is written as key=value followed by a tab, so the text ends with a
            // trailing tab. An empty dictionary leaves only the sign.
            foreach (var param in cmdParams)
            {
                cmdStr.AppendFormat("{0}={1}\t",param.Key,param.Value);
            }

            // The sign number here is not padded, so sign 3 is written as "3" and sign 12 as "12".
            var header = string.Format(CultureInfo.InvariantCulture, "{0}{1}", sign, cmdStr);
            return ErtdFormatCmd(ErtdCmds.ErtdCmdV7Diagnostics, header);
        }

        /// <summary>
        /// Formats the command to capture display data.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="sourceFile">The source capture file.</param>
        /// <param name="destinationFile">The destination capture file.</param>
        /// <param name="deleteExistingDestinationFile">Indicates if an existing capture file should be deleted first.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <exception cref="ArgumentNullException">sourceFile is null.</exception>
        /// <exception cref="ArgumentNullException">destinationFile is null.</exception>
        /// <exception cref="ArgumentException">One of the file names is longer than 32 characters.</exception>
        /// <remarks>
        /// The drive letter and file names can be up to 32 characters long.
        /// </remarks>
        public override byte[] ERTDCaptureSequence(int sign, ErtdCaptureFileSpec sourceFile, ErtdCaptureFileSpec destinationFile, bool deleteExistingDestinationFile)
        {
            if (sourceFile == null)
                throw new ArgumentNullException("sourceFile");
            if (destinationFile == null)
                throw new ArgumentNullException("destinationFile");
            // The names are measured before choosing a layout because the 32-wide fields only pad
            // and would let a longer name widen the message.
            if (sourceFile.Library.Length > 32 || sourceFile.Filename.Length > 32 || destinationFile.Library.Length > 32 || destinationFile.Filename.Length > 32) {

                throw new ArgumentException("File name is longer than 32 characters.");
            }

            string header;
            // A single name over 8 characters moves all four names into the 32-wide layout; the
            // two layouts are never mixed.
            if (sourceFile.Library.Length > 8 || sourceFile.Filename.Length > 8 || destinationFile.Library.Length > 8 || destinationFile.Filename.Length > 8)
            {
                // Each file spec is drive, library, file name and a four-digit frame number. A
                // final digit of 1 or 0 tells whether to delete the existing destination.
                header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,1}{2,-32:s32}{3,-32:s32}{4,4:d4}{5,1}{6,-32:s32}{7,-32:s32}{8,4:d4}{9}",
                                 sign,
                                 sourceFile.DriveLetter,
                                 sourceFile.Library,
                                 sourceFile.Filename,
                                 sourceFile.FrameNumber,
                                 destinationFile.DriveLetter,
                                 destinationFile.Library,
                                 destinationFile.Filename,
                                 destinationFile.FrameNumber,
                                 deleteExistingDestinationFile ? 1 : 0);

                return ErtdFormatCmd(ErtdCmds.ErtdCmdCaptureLongRTD, header);
            }
            else
            {
                header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,1}{2,-8:s8}{3,-8:s8}{4,4:d4}{5,1}{6,-8:s8}{7,-8:s8}{8,4:d4}{9}",
                                 sign,
                                 sourceFile.DriveLetter,
                                 sourceFile.Library,
                                 sourceFile.Filename,
                                 sourceFile.FrameNumber,
                                 destinationFile.DriveLetter,
                                 destinationFile.Library,
                                 destinationFile.Filename,
                                 destinationFile.FrameNumber,
                                 deleteExistingDestinationFile ? 1 : 0);

                return ErtdFormatCmd(ErtdCmds.ErtdCmdCaptureRTD, header);
            }
        }

        /// <summary>
        /// Integration command to open or close a window.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="window">The window number.</param>
        /// <param name="windowCommand">The window command.</param>
        /// <param name="row">The row (Y-coordinate) in pixels.</param>
        /// <param name="column">The column (X-coordinate) in pixels.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDOpenWindow(int sign, uint window, ErtdWindowCmds windowCommand, int row, int column)
        {
            // This is window as two digits, the window command converted to a single character,
            // then row and column as six digits each.
            string header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}{2,1}{3,6:d6}{4,6:d6}",
                                          sign,
                                          window,
                                          Convert.ToChar(windowCommand, CultureInfo.InvariantCulture),
                                          row,
                                          column);
            return ErtdFormatCmd(ErtdCmds.ErtdCmdOpenCloseWindow, header);
        }

        /// <summary>
        /// Integration command to queue an open or close a window.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="window">The window number.</param>
        /// <param name="windowCommand">The window command.</param>
        /// <param name="row">The row (Y-coordinate) in pixels.</param>
        /// <param name="column">The column (X-coordinate) in pixels.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDQueueWindow(int sign, uint window, ErtdWindowCmds windowCommand, int row, int column)
        {
            // Same layout as ERTDOpenWindow; only the command number differs, so the sign queues
            // the change at the end of its queue instead of applying it now.
            string header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}{2,1}{3,6:d6}{4,6:d6}",
                                          sign,
                                          window,
                                          Convert.ToChar(windowCommand, CultureInfo.InvariantCulture),
                                          row,
                                          column);
            return ErtdFormatCmd(ErtdCmds.ErtdCmdQueueOpenCloseWndLast, header);
        }

        /// <summary>
        /// Sets the active frame on the sign.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="frameNumber">The frame number.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <remarks>
        /// This is really an test method. Select Frame will not advance once the end of the RTD is reached.
        /// </remarks>
        public override byte[] ERTDSelectFrame(int sign, int frameNumber)
        {
            string header = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,4:d4}", sign, frameNumber);
            return ErtdFormatCmd(ErtdCmds.ErtdCmdSelectFrame, header);
        }

        /// <summary>
        /// Sends data to the sign.
        /// </summary>
        /// <param name="destination">The destination controller buffer.</param>
        /// <param name="mode">Update mode.</param>
        /// <param name="offset">The display byte offset to write to.</param>
        /// <param name="data">The data to write.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If offset is more than the 5 bytes.</exception>
        public override byte[] ERTDSendData(BufferDestinations destination, UpdateMode mode, uint offset, string data)
        {
            // Five digits is the widest offset the header holds, so 99999 is the largest accepted
            // value.
            if (offset > 99999)
                throw new ArgumentOutOfRangeException("offset", "Offset must be less than 100000");

            // Data the inherited Encoding cannot carry is redirected to the Unicode command.
            // Otherwise the single-byte form is used.
            var needsUnicode = NeedsUnicode(data);

            if(needsUnicode)
                return ERTDSendUnicodeData(destination, mode, offset, data);

            else
            {
                string header = string.Format(CultureInfo.InvariantCulture, "{0,1:d}{1,1:d}{2,5:d5}", destination, mode, offset);

                return ErtdFormatCmd(ErtdCmds.ErtdCmdSendData, header, data);
            }
        }

        /// <summary>
        /// Sends unicode data to the sign. Will send data as UTF-8 if UseUTF8 is true. Will send data as UTF-16 if not.
        /// </summary>
        /// <param name="destination">The destination controller buffer.</param>
        /// <param name="mode">Update mode.</param>
        /// <param name="offset">The display byte offset to write to.</param>
        /// <param name="data">The data to write.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If offset is more than the 5 bytes.</exception>
        public override byte[] ERTDSendUnicodeData(BufferDestinations destination, UpdateMode mode, uint offset, string data)
        {
            if (offset > 99999)
                throw new ArgumentOutOfRangeException("offset", "Offset must be less than 100000");

            // The header stays ASCII in the same layout as the single-byte send, so only the data
            // encoding and command number change.
            string header = string.Format(CultureInfo.InvariantCulture,
                "{0,1:d}{1,1:d}{2,5:d5}", destination, mode, offset);

            if (UseUTF8)
                return ErtdFormatUtf8Cmd(ErtdCmds.ErtdCmdSendUtf8Data, header, data);
            else
                return ErtdFormatUnicodeCmd(ErtdCmds.ErtdCmdSendUnicodeData, header, data);
        }

        /// <summary>
        /// Sends UTF8 data to the sign.
        /// </summary>
        /// <param name="destination">The destination controller buffer.</param>
        /// <param name="mode">Update mode.</param>
        /// <param name="offset">The display byte offset to write to.</param>
        /// <param name="data">The data to write.</param>
        /// <returns>The formatted ERTD command.</returns>
        public byte[] ERTDSendUtf8Data(BufferDestinations destination, UpdateMode mode, uint offset, string data)
        {
            if (offset > 99999)
                throw new ArgumentOutOfRangeException("offset", "Offset must be less than 100000");

            // This always sends UTF-8, whatever UseUTF8 is set to.
            string header = string.Format(CultureInfo.InvariantCulture, "{0,1:d}{1,1:d}{2,5:d5}", destination, mode, offset);

            return ErtdFormatUtf8Cmd(ErtdCmds.ErtdCmdSendUtf8Data, header, data);
        }


        /// <summary>
        /// Sends Timecode data to the sign.
        /// </summary>
        /// <param name="framerate">The frame rate of the timecode.</param>
        /// <param name="timecode">The timecode.</param>
        /// <returns>The formatted ERTD command.</returns>
        public byte[] ERTDSendTimecode(FrameRates framerate, string timecode)
        {

            // The frame rate is written as its integer value in a field at least two wide, padded
            // with a leading space rather than a zero.
            var header = string.Format(CultureInfo.InvariantCulture, "{0,2:d}", Convert.ToInt32(framerate));

            // The timecode goes out with the UTF-8 framer under the ErtdCmdTimecode number.
            return ErtdFormatUtf8Cmd(ErtdCmds.ErtdCmdTimecode, header, timecode);
        }


        /// <summary>
        /// Formats the command to start the initial ERTD schedule.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="drive">Drive containing the sign file.</param>
        /// <param name="library">Sign library name.</param>
        /// <param name="fileName">Sign file name.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <exception cref="ArgumentNullException">library is null.</exception>
        /// <exception cref="ArgumentException">fileName is null or an empty string.</exception>
        public override byte[] ERTDStartSchedule(int sign, char drive, string library, string fileName)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName is null or empty.");

            bool needsUnicode = NeedsUnicode(library, fileName);

            // Schedules follow the same three tiers as sequences: tab-separated for Unicode or
            // names over 32 characters, 32-wide fields for 9 to 32, and 8-wide fields otherwise.
            if (needsUnicode || library.Length > 32 || fileName.Length > 32)
            {
                string header = string.Format(CultureInfo.InvariantCulture,
                                              "{0,2:d2}",
                                              sign);
                // In the tab-separated form the drive, library and file name travel in the data
                // part, not in the header.
                string len32File = string.Format( "{0,1}\t{1}\t{2}",
                                                        drive,
                                                        library,
                                                        fileName);

                if (UseUTF8)
                    return ErtdFormatUtf8Cmd(ErtdCmds.ErtdCmdStartUtf8Schedule, header, len32File);
                else
                    return ErtdFormatUnicodeCmd(ErtdCmds.ErtdCmdStartUnicodeSchedule, header, len32File);
            }
            else if (library.Length > 8 || fileName.Length > 8)
            {
                string header = string.Format(CultureInfo.InvariantCulture,
                                              "{0,2:d2}{1,1}{2,-32:s32}{3,-32:s32}",
                                              sign,
                                              drive,
                                              library,
                                              fileName);
                return ErtdFormatCmd(ErtdCmds.ErtdCmdStartLongSchedule, header);
            }
            else
            {
                string header = string.Format(CultureInfo.InvariantCulture,
                                              "{0,2:d2}{1,1}{2,-8:s8}{3,-8:s8}",
                                              sign,
                                              drive,
                                              library,
                                              fileName);
                return ErtdFormatCmd(ErtdCmds.ErtdCmdStartSchedule, header);
            }
        }

        /// <summary>
        /// Formats the command to end the the ERTD schedule.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <remarks>
        /// Not required for ERTD V6 controllers.
        /// </remarks>
        public override byte[] ERTDEndSchedule(int sign)
        {
            return ERTDFormatSignCmd(ErtdCmds.ErtdCmdEndSchedule, sign);
        }

        /// <summary>
        /// Formats the command to blank data in the display's frame buffer.
        /// </summary>
        /// <param name="destination">The destination controller buffer.</param>
        /// <param name="mode">Update mode.</param>
        /// <param name="blankInfo">The display offset and length to blank.</param>
        /// <exception cref="ArgumentNullException">blankInfo is null.</exception>
        /// <returns>The formatted ERTD command.</returns>
        /// <remarks>
        /// This message can only blank up to 10 different offset and lengths. To blank an entire display use a single offset of 0 and length of the entire display.
        /// To blank a single byte use an offset of the character location to blank and a length of 1.
        /// </remarks>
        public override byte[] ERTDBlankData(BufferDestinations destination, UpdateMode mode, ErtdBlankData[] blankInfo)
        {

            if (blankInfo == null)
                throw new ArgumentNullException("blankInfo");

            // 102 characters are the two digits for destination and mode plus ten offset and
            // length pairs of ten characters each.
            var tempStr = new StringBuilder(102);

            tempStr.AppendFormat(CultureInfo.InvariantCulture, "{0,1:d}{1,1:d}", destination, mode);
            foreach (ErtdBlankData sd in blankInfo)
            {
                // A null entry still takes up a slot, written as a zero offset and zero length.
                if (sd == null)
                    tempStr.AppendFormat(CultureInfo.InvariantCulture, "{0,5:d5}{1,5:d5}", 0, 0);
                else
                    tempStr.AppendFormat(CultureInfo.InvariantCulture, "{0,5:d5}{1,5:d5}", sd.Offset, sd.Length);

                // Entries after the tenth are dropped.
                if (tempStr.Length >= 102)
                    break;
            }

            // Fewer than ten entries are filled with zero pairs, so an empty array sends ten zero
            // pairs and the data part is always 102 characters.
            while (tempStr.Length < 102)
            {
                tempStr.AppendFormat(CultureInfo.InvariantCulture, "{0,5:d5}{1,5:d5}", 0, 0);
            }

            return ErtdFormatCmd(ErtdCmds.ErtdCmdBlankRTDData, tempStr.ToString());
        }

        #endregion


        #region Queue Format Commands

        /// <summary>
        /// Queued sequences always use the 32-wide name fields, so callers must keep names to 32
        /// characters.
        /// </summary>
        private byte[] ERTDQueueSequence(ErtdCmds cmd, int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName)
        {
            string header = string.Format(CultureInfo.InvariantCulture,
                                          "{0,2:d2}{1,1:d}{2,5:d5}{3,1}{4,-32:s32}{5,-32:s32}",
                                          sign,
                                          displayMode,
                                          count,
                                          drive,
                                          library,
                                          fileName);

            return ErtdFormatCmd(cmd, header);
        }

        /// <summary>
        /// This layout adds a five-digit run count after the file name.
        /// </summary>
        private byte[] ErtdQueueSequence(ErtdCmds cmd, int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName, uint numberOfRuntimes)
        {
            // Values above five digits are clamped to 99999 instead of being rejected.
            if (numberOfRuntimes > 99999) 
                numberOfRuntimes = 99999;

            string header = string.Format(CultureInfo.InvariantCulture,
                                          "{0,2:d2}{1,1:d}{2,5:d5}{3,1}{4,-32:s32}{5,-32:s32}{6,5:d5}",
                                          sign,
                                          displayMode,
                                          count,
                                          drive,
                                          library,
                                          fileName,
                                          numberOfRuntimes);

            return ErtdFormatCmd(cmd, header);
        }

        
        /// <summary>
        /// Formats the command to play a sequence on the sign.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="displayMode">Defines if the sequence is displayed once or looped.</param>
        /// <param name="count">If looped, this determines the number of times the sequence is looped. 0 will loop infinitely.</param>
        /// <param name="drive">Drive containing the sign file.</param>
        /// <param name="library">Sign library name.</param>
        /// <param name="fileName">Sign file name.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <exception cref="ArgumentNullException">library is null.</exception>
        /// <exception cref="ArgumentException">fileName is null or an empty string.</exception>
        /// <remarks>
        /// This command will queue the sequence to run next. When the currently running sequence completes the sequence at the top of the
        /// queue will play. 
        /// </remarks>
        public override byte[] ERTDQueueSequenceFirst(int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName is null or empty.");
            // The 32-character limit is checked here because the queue layout has no tab-separated
            // form for longer names.
            if (library.Length > 32 || fileName.Length > 32)
                throw new ArgumentException("File name is longer than 32 characters.");

            return ERTDQueueSequence(ErtdCmds.ErtdCmdQueueSequenceFirst, sign, displayMode, count, drive, library, fileName);
        }

        /// <summary>
        /// Formats the command to play a sequence on the sign.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="displayMode">Defines if the sequence is displayed once or looped.</param>
        /// <param name="count">If looped, this determines the number of times the sequence is looped. 0 will loop infinitely.</param>
        /// <param name="drive">Drive containing the sign file.</param>
        /// <param name="library">Sign library name.</param>
        /// <param name="fileName">Sign file name.</param>
        /// <param name="numberOfRuntimes">The number of times the file should be played, limited to 99999.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <exception cref="ArgumentNullException">library is null.</exception>
        /// <exception cref="ArgumentException">fileName is null or an empty string.</exception>
        /// <remarks>
        /// This command will place the queued item at the the run next spot and play it. 
        /// </remarks>
        public override byte[] ERTDQueueSequenceFirst(int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName, uint numberOfRuntimes)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName is null or empty.");
            if (library.Length > 32 || fileName.Length > 32)
                throw new ArgumentException("File name is longer than 32 characters.");

            return ErtdQueueSequence(ErtdCmds.ErtdCmdQueueSequenceFirst, sign, displayMode, count, drive, library, fileName, numberOfRuntimes);
        }

        /// <summary>
        /// Formats the command to play a sequence on the sign.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="displayMode">Defines if the sequence is displayed once or looped.</param>
        /// <param name="count">If looped, this determines the number of times the sequence is looped. 0 will loop infinitely.</param>
        /// <param name="drive">Drive containing the sign file.</param>
        /// <param name="library">Sign library name.</param>
        /// <param name="fileName">Sign file name.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <exception cref="ArgumentNullException">library is null.</exception>
        /// <exception cref="ArgumentException">fileName is null or an empty string.</exception>
        /// <remarks>
        /// This command will queue an item to be played when the currently queued items have finished playing. 
        /// </remarks>
        public override byte[] ERTDQueueSequenceLast(int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName is null or empty.");
            if (library.Length > 32 || fileName.Length > 32)
                throw new ArgumentException("File name is longer than 32 characters.");

            return ERTDQueueSequence(ErtdCmds.ErtdCmdQueueSequenceLast, sign, displayMode, count, drive, library, fileName);
        }


        /// <summary>
        /// Formats the command to play a sequence on the sign.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="displayMode">Defines if the sequence is displayed once or looped.</param>
        /// <param name="count">If looped, this determines the number of times the sequence is looped. 0 will loop infinitely.</param>
        /// <param name="drive">Drive containing the sign file.</param>
        /// <param name="library">Sign library name.</param>
        /// <param name="fileName">Sign file name.</param>
        /// <param name="numberOfRuntimes">The number of times the file should be played, limited to 99999.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <exception cref="ArgumentNullException">library is null.</exception>
        /// <exception cref="ArgumentException">fileName is null or an empty string.</exception>
        /// <remarks>
        /// This command will queue an item to be played when the currently queued items have finished playing. 
        /// </remarks>
        public override byte[] ERTDQueueSequenceLast(int sign, DisplayModes displayMode, uint count, char drive, string library, string fileName, uint numberOfRuntimes)
        {
            if (library == null)
                throw new ArgumentNullException("library");
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("fileName is null or empty.");
            if (library.Length > 32 || fileName.Length > 32)
                throw new ArgumentException("File name is longer than 32 characters.");

            return ErtdQueueSequence(ErtdCmds.ErtdCmdQueueSequenceLast, sign, displayMode, count, drive, library, fileName, numberOfRuntimes);
        }

        /// <summary>
        /// Formats the command to run the next RTD in the queue.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDQueueNext(int sign)
        {
            return ERTDFormatSignCmd(ErtdCmds.ErtdCmdQueueNext, sign);
        }

        /// <summary>
        /// Formats the command to clear any queued events.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <remarks>
        /// Note there is no affect if the current RTD has play once set as the display mode.
        /// </remarks>
        public override byte[] ERTDClearQueue(int sign)
        {
            return ERTDFormatSignCmd(ErtdCmds.ErtdCmdClearQueue, sign);
        }

        /// <summary>
        /// Formats the command to pause the sequence at the specified frame group.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDPause(int sign)
        {
            return ERTDFormatSignCmd(ErtdCmds.ErtdCmdPause, sign);
        }

        /// <summary>
        /// Formats the command to resume a paused sequence.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDResume(int sign)
        {
            return ERTDFormatSignCmd(ErtdCmds.ErtdCmdResume, sign);
        }

        /// <summary>
        /// Formats the command to loop the current sequence.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDLoopQueue(int sign)
        {
            return ERTDFormatSignCmd(ErtdCmds.ErtdCmdLoopQueue, sign);
        }

        /// <summary>
        /// Formats the command to remove the current sequence looping.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <remarks>
        /// The sequence will stop after the current play through. Any queued items will then resume.
        /// </remarks>
        public override byte[] ERTDUnLoopQueue(int sign)
        {
            return ERTDFormatSignCmd(ErtdCmds.ErtdCmdUnLoopQueue, sign);
        }

        #endregion


        #region Update Format Commands
        /// <summary>
        /// Formats the command to send Tab Separated Data (TSD) to the sign.
        /// </summary>
        /// <param name="destination">The destination controller buffer.</param>
        /// <param name="mode">Update mode.</param>
        /// <param name="offset">The display message offset in bytes.</param>
        /// <param name="data">The data to write.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <remarks>
        /// TSD is used to set individual fields in an RTD file. The offset is based on the location within the RTD file. The offset addresses the start of the fields on the fields level line.
        /// 
        /// You must write to the "fields" level file which sets the text fields being used. Using this command without previously writing to the "fields" level, results in undefined behavior.
        /// 
        /// This command does not work when sequence dimming options have been set. When sequence dimming options are set, care must be taken to write the equivalent number of tab notation as
        /// read from the file.
        /// </remarks>
        public override byte[] ERTDSendTabSepData(BufferDestinations destination, UpdateMode mode, int offset, string data)
        {
            // The offset is written as five digits but is not range-checked here. Negative or
            // six-digit values change the header width.
            string header = string.Format(CultureInfo.InvariantCulture, "{0,1:d}{1,1:d}{2,5:d5}", destination, mode, offset);

            return ErtdFormatCmd(ErtdCmds.ErtdCmdTSDData, header, data);
        }
        #endregion


        #region Listing Format Commands
        /// <summary>
        /// Formats the command to request servers associated with GWSONLINE.INI
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="requestType">Denote if single server list or the state list are requested.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDRequestServers(int sign, ServerMode requestType)
        {
            // Request type is written as its integer value in two digits, after the two-digit
            // sign.
            string requestHeader = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}", sign, (int)requestType);

            return ErtdFormatCmd(ErtdCmds.ErtdCmdRequestServers, requestHeader);
        }

        /// <summary>
        /// Formats the command to list servers associated with GWSONLINE.INI
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="requestType">Denote if single server list or the state list are requested.</param>
        /// <param name="data">The list of servers.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDSendServers(int sign, ServerMode requestType, string data)
        {
            string requestHeader = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}", sign, (int)requestType);

            return ErtdFormatCmd(ErtdCmds.ErtdCmdListServers, requestHeader, data);
        }

        /// <summary>
        /// Requests the file list be sent.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="requestType">The mode to list the files in.</param>
        /// <param name="server">The server(s) to list files from.</param>
        /// <param name="library">The library to list files from.</param>
        /// <param name="extension">The extension of the files to list. Use FileListFilter.All to show all files.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <remarks>
        /// Even though the all types flag can be used. You must still specify three questions marks "???".
        /// </remarks>
        public override byte[] ERTDRequestFiles(int sign, FileListMode requestType, string server, string library, string extension)
        {
            // Server and library use 32-wide fields and the extension a 3-wide field. All are
            // left-justified and padded, never truncated, so a name that is too long shifts the
            // fields after it.
            string requestHeader = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}{2,-32:s32}{3,-32:s32}{4,-3:s3}",
                                                 sign,
                                                 (int)requestType,
                                                 server,
                                                 library,
                                                 extension);

            return ErtdFormatCmd(ErtdCmds.ErtdCmdRequestFiles, requestHeader);
        }

        /// <summary>
        /// Formats the command to list the files associated with the response to a ErtdCmdRequestFiles command.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="requestType">The mode to list the files in.</param>
        /// <param name="server">The server(s) the library is on.</param>
        /// <param name="library">The library to list files from.</param>
        /// <param name="extension">File extension. Three characters.</param>
        /// <param name="data">The list of files.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDListFiles(int sign, FileListMode requestType, string server, string library, string extension, string data)
        {
            // The header matches ERTDRequestFiles, so a reply can echo the request fields,
            // followed by the list as data.
            string requestHeader = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,2:d2}{2,-32:s32}{3,-32:s32}{4,-3:s3}",
                                                 sign,
                                                 (int)requestType,
                                                 server,
                                                 library,
                                                 extension);

            return ErtdFormatCmd(ErtdCmds.ErtdCmdListFiles, requestHeader, data);
        }

        /// <summary>
        /// Formats the command to request the sign's queue list.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDRequestQueue(int sign)
        {
            return ERTDFormatSignCmd(ErtdCmds.ErtdCmdRequestQueue, sign);
        }

        /// <summary>
        /// Formats the command to list the queue list.
        /// </summary>
        /// <param name="sign">The sign number.</param>
        /// <param name="data">The queue's list.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDListQueue(int sign, string data)
        {
            // The header holds only the two-digit sign; the queue list follows as data.
            string requestHeader = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}", sign);

            return ErtdFormatCmd(ErtdCmds.ErtdCmdListQueue, requestHeader, data);
        }
        #endregion

        #region PC Commands
        /// <summary>
        /// Formats the command to sync sign RTD with another sign.
        /// </summary>
        /// <param name="group">Frame group number to sync with.</param>
        /// <param name="frame">Frame number to sync with.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDSyncRequest(uint group, uint frame)
        {
            // This is a two-digit frame group followed by a five-digit frame number, for example
            // group 3 and frame 120 become "0300120".
            string msgData = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}{1,5:d5}", group, frame);

            return ErtdFormatCmd(ErtdCmds.ErtdCmdSyncRequest, msgData);
        }

        #endregion

        #region Interface Format Commands
        /// <summary>
        /// Formats a request for stats message.
        /// </summary>
        /// <param name="interfaceName">Interface name.</param>
        /// <param name="formatName">The format name to update.</param>
        /// <param name="appendFormat">Indicates if the format should be created when it does not already exist.</param>
        /// <param name="rtdOffset">Display buffer offset.</param>
        /// <param name="data">Data to be loaded in the format.</param>
        /// <param name="requestPlay">Indicates if the RTD should be played.</param>
        /// <param name="requestPlayFile">File play information.</param>
        /// <returns>The formatted ERTD command.</returns>
        /// <exception cref="ArgumentException">interfaceName is null or empty.</exception>
        /// <exception cref="ArgumentNullException">requestPlayFile is null.</exception>
        /// <exception cref="ArgumentException">formatName is null or empty.</exception>
        /// <exception cref="ArgumentException">format name is greater than 32 characters.</exception>
        /// <exception cref="ArgumentException">library name is greater than 32 characters.</exception>
        /// <exception cref="ArgumentException">file name is greater than 32 characters.</exception>
        public override byte[] ERTDInterfaceRequestStats(string interfaceName, string formatName, bool appendFormat, uint rtdOffset, string data, bool requestPlay, RequestPlayFile requestPlayFile)
        {

            if (string.IsNullOrEmpty(interfaceName))
                throw new ArgumentException("Error: The parameter interfaceName is null or empty.");
            if (string.IsNullOrEmpty(formatName))
                throw new ArgumentException("Error: The parameter formatName is null or empty.");
            if (requestPlayFile == null)
                throw new ArgumentNullException("requestPlayFile");

            // 32 is the width of the fixed name fields in the header that follows.
            if (interfaceName.Length > 32)
                throw new ArgumentException("Error: The parameter interfaceName is too long.");
            if (formatName.Length > 32)
                throw new ArgumentException("Error: The parameter formatName is too long.");
            if (requestPlay) {
                if (requestPlayFile == null)
                    throw new ArgumentException("Error: requestPlayFile parameter is null when requestPlay is true.");

                // Play file names are checked only when they will be written into the header.
                if (requestPlayFile.Library.Length > 32) {
                    throw new ArgumentException("Error: The parameter requestPlayFile.Library is too long.");
                }

                if (requestPlayFile.Filename.Length > 32) {
                    throw new ArgumentException("Error: The parameter requestPlayFile.Filename is too long.");
                }
            }

            string requestPlayCmd;
            if (requestPlay) {
                // The play block is 2 + 1 + 5 + 1 + 32 + 32 + 4 = 77 characters.
                requestPlayCmd = string.Format(CultureInfo.InvariantCulture,
                                                                     "{0,2:d2}{1,1}{2,5:d5}{3,1}{4,-32:s32}{5,-32:s32}{6,4:d4}",
                                                                     requestPlayFile.SignNumber,
                                                                     (int)requestPlayFile.DisplayMode,
                                                                     requestPlayFile.TimesToDisplay,
                                                                     requestPlayFile.DriveLetter,
                                                                     requestPlayFile.Library,
                                                                     requestPlayFile.Filename,
                                                                     requestPlayFile.FrameNumber);
            }
            else {
                // When no play is requested, 77 spaces hold the place of the play block so that
                // the fields after it stay at the same positions.
                requestPlayCmd = string.Format(CultureInfo.InvariantCulture, "{0,-77:s77}", " ");
            }


            // This is the play block, a five-digit offset, two 32-wide names, one digit for the
            // append flag, then eight trailing spaces.
            string requestHeader = string.Format(CultureInfo.InvariantCulture,
                                                 "{0}{1,5:d5}{2,-32:s32}{3,-32:s32}{4,1}        ",
                                                 requestPlayCmd,
                                                 rtdOffset,
                                                 interfaceName,
                                                 formatName,
                                                 appendFormat ? 1 : 0);
            return ErtdFormatCmd(ErtdCmds.ErtdCmdIntRequestStats, requestHeader, data);
        }

        /// <summary>
        /// Formats a request for sign config message.
        /// </summary>
        /// <param name="interfaceName">Sends the background interface name.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDInterfaceRequestConfig(string interfaceName)
        {
            // The header is the name padded to 32 characters followed by eight spaces.
            string requestHeader = string.Format(CultureInfo.InvariantCulture, "{0,-32:s32}        ", interfaceName);
            return ErtdFormatCmd(ErtdCmds.ErtdCmdIntRequestConfig, requestHeader);
        }

        /// <summary>
        /// Formats a send config message.
        /// </summary>
        /// <param name="interfaceName">Sends the background interface name.</param>
        /// <param name="data">Background interface config data.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDInterfaceConfigData(string interfaceName, string data)
        {
            string requestHeader = string.Format(CultureInfo.InvariantCulture, "{0,-32:s32}        ", interfaceName);
            return ErtdFormatCmd(ErtdCmds.ErtdCmdIntConfigData, requestHeader, data);
        }

        /// <summary>
        /// Formats a send list message.
        /// </summary>
        /// <param name="interfaceName">Sends the interface name.</param>
        /// <param name="teamName">Sends the team or comp name.</param>
        /// <param name="data">List of sport data.</param>
        /// <returns>The formatted ERTD command.</returns>
        public override byte[] ERTDInterfaceListData(string interfaceName, string teamName, string data)
        {
            // Two 32-wide names followed by eight spaces give a 72-character header.
            string requestHeader = string.Format(CultureInfo.InvariantCulture, "{0,-32:s32}{1,-32:s32}        ", interfaceName, teamName);
            return ErtdFormatCmd(ErtdCmds.ErtdCmdIntListData, requestHeader, data);
        }

        #endregion

        #region Response Format Commands
        /// <summary>
        /// Format an ERTD responce message.
        /// </summary>
        /// <param name="errorCode">ErrorCode to send.</param>
        /// <returns>Formated ErtdCmdErrorResponce.</returns>
        public override byte[] ERTDSendResponce(ErrorCodes errorCode)
        {
            // The error code is written as two digits.
            var requestHeader = string.Format(CultureInfo.InvariantCulture, "{0,2:d2}", (int)errorCode);
            return ErtdFormatCmd(ErtdCmds.ErtdCmdErrorResponce, requestHeader);
        }

        #endregion

        /// <summary>
        /// Indicates if the specified object is equal this instance.
        /// </summary>
        /// <param name="obj">The object to compare to.</param>
        /// <returns>True if the instances are equal.</returns>
        public override bool Equals(object obj)
        {
            ERTD_Protocol_Formater objPF = obj as ERTD_Protocol_Formater;

            if (objPF == null)
                return false;
            // The label takes part in equality, so two formatters with the same base state but
            // different labels are not equal.
            if (!this.CmdLabel.Equals(objPF.CmdLabel))
                return false;

            return base.Equals(obj);
        }

        /// <summary>
        /// Gets the ERTD Protocol Formatter's hash code.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The hash is the label's character code, for example 48 for '0'.
            return this.CmdLabel;
        }

        /// <summary>
        /// Used to convert the color code from the RTD to the proper ASCII character.
        /// </summary>
        /// <param name="color">Color code.</param>
        /// <returns>ASCII char representation.</returns>
        public char GetColorValue(int color)
        {
            var character = ' ';
            // Only codes with the high bit set are treated as color characters and decoded through
            // the inherited Encoding. All others give a space.
            if ((color & 0x80) != 0)
            {
                byte[] byteValue = new byte[1] { (byte)color };
                var charValue = this.Encoding.GetChars(byteValue);

                character = charValue[0];
            }

            return character;
        }

        /// <summary>
        /// Gets the character used to encode the colors in the ERTD Text Based messages.
        /// </summary>
        /// <param name="color">The color to encode.</param>
        /// <returns>The color character in a string.</returns>
        public static string GetColorAttributes(Color color)
        {
            var colors = new StringBuilder("  ");

            // Bit 7 of each channel builds the foreground value (R=4, G=2, B=1) and bit 6 builds
            // the background value. 128 sets the high bit that marks the character as a color
            // code. Pure red (255, 0, 0) gives 132 for both.
            var foreColorVal =  ((color.R & 128) != 0 ? 4 : 0) |
                                ((color.G & 128) != 0 ? 2 : 0) |
                                ((color.B & 128) != 0 ? 1 : 0) |
                                128;

            var backColorVal =  ((color.R & 64) != 0 ? 4 : 0) |
                                ((color.G & 64) != 0 ? 2 : 0) |
                                ((color.B & 64) != 0 ? 1 : 0) |
                                128;
               
            // Background comes first, then foreground.
            colors[0] = Convert.ToChar(backColorVal);
            colors[1] = Convert.ToChar(foreColorVal);

            return colors.ToString();
        }

        #region Serialization Methods
        /// <summary>
        /// Used to deserialize a format object.
        /// </summary>
        /// <param name="info">The SerializationInfo.</param>
        /// <param name="context">The StreamingContext.</param>
        /// <exception cref="ArgumentNullException">info is null.</exception>
        protected ERTD_Protocol_Formater(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            if(info == null)
                throw new ArgumentNullException("info");

            // The label is restored under the same "CommandLabel" key that GetObjectData writes.
            this.CmdLabel = (char)info.GetValue("CommandLabel", typeof(char));
            SetPacketLength = true;
        }

        /// <summary>
        /// Set custom serialization information.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming Context.</param>
        [System.Security.Permissions.SecurityPermission(
                   System.Security.Permissions.SecurityAction.Demand,
                   SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info,
            StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // Base state is written first, then the label.
            base.GetObjectData(info, context);

            info.AddValue("CommandLabel", this.CmdLabel);
        }

        /// <summary>
        /// Set custom serialization information through the ISerializable interface.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming Context.</param>
        [System.Security.Permissions.SecurityPermission(
                   System.Security.Permissions.SecurityAction.LinkDemand,
                   Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info,
            StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // The interface call forwards to the public override so both paths write the same
            // data.
            GetObjectData(info, context);
        }

        #endregion

        /// <summary>
        /// Data frame encryption type.
        /// </summary>
        public enum EncryptionType
        {
            /// <summary>
            /// Use no encryption.
            /// </summary>
            None = 0,
            /// <summary>
            /// Use deflate compression.
            /// </summary>
            Deflate,
            /// <summary>
            /// Use AES encryption algorythm.
            /// </summary>
            Aes,
            /// <summary>
            /// Use deflate compression and AES encryption.
            /// </summary>
            AesDeflate
        }
    }
}
