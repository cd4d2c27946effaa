/*
 * Rebuilds framed packets that arrive one byte at a time, keeping a separate buffer for each
 * Source, and checks each packet's checksum. Each accepted packet is then decoded by fixed byte
 * offsets into an event-args object, and the matching event is raised. AddRxData collects the
 * bytes, ProcessProtocol reads the command ID and command code into shared fields, and then one
 * Process* handler reads those fields to fill its event args. Buffers that stay idle longer than
 * CleanupTimespan are evicted each time a new source is seen, or when DataCleanup is called.
 */
namespace Privifen.V7000.ERTD
{
	using System;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Security.Permissions;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

	/// <summary>
	/// Binary serialization writes only what the base class writes, and the deserialization
	/// constructor resets this class's settings to their defaults.
	/// </summary>
	[Serializable]
	public class ERTD_Protocol_Processor : Base_Protocol_Processor, ISerializable
	{
		#region Private Constants and variables
		/// <summary>
		/// 0x00080000 is 524288 bytes. No buffer may grow to this size: reaching it clears the
		/// buffer. A length field that works out to this size or more is treated as unknown (0).
		/// </summary>
		private const int								maxDataSize					= 0x00080000;	// 512K size (more than large enough)

		/// <summary>
		/// Used by both constructors, and as the fallback when the XML value is blank.
		/// </summary>
		private static readonly TimeSpan				defaultCleanupTimespan		= TimeSpan.FromMinutes(10);

		/// <summary>
		/// The command code of the most recent packet with at least 13 bytes. ProcessProtocol sets
		/// it, and the dispatch switch reads it. It holds ErtdCmdNull until the first such packet
		/// arrives.
		/// </summary>
		private ERTD_Protocol_Formater.ErtdCmds			_ErtdCmd;

		/// <summary>
		/// A buffer is evicted once its LastUsedTime is older than now minus this span.
		/// SourceRxData refreshes LastUsedTime each time it returns an existing entry.
		/// </summary>
		[XmlIgnore]
		public TimeSpan CleanupTimespan { get; set; }

		/// <summary>
		/// Carries CleanupTimespan through XML as an xs:duration, so 10 minutes is written as
		/// "PT10M". A null, empty or whitespace value restores the 10-minute default. A non-blank
		/// value that XmlConvert cannot parse throws from XmlConvert.ToTimeSpan.
		/// </summary>
		[XmlElement("CleanupTimespan", DataType = "duration")]
		[System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public string XmlCleanupTimespan
		{
			get { return System.Xml.XmlConvert.ToString(CleanupTimespan); }
			set { CleanupTimespan = string.IsNullOrWhiteSpace(value) ? defaultCleanupTimespan : System.Xml.XmlConvert.ToTimeSpan(value); }
		}

		/// <summary>
		/// When false, GetPacketLength always returns 0. Every byte after a SYN then meets the
		/// length test, and a packet ends at the first ETB whose checksum matches. A SYN arriving
		/// mid-packet also restarts the buffer in this mode.
		/// </summary>
		public bool				CheckPacketLength{ get; set; }

		/// <summary>
		/// Selects which per-source buffer AddRxData uses, and is copied into every event args
		/// object.
		/// </summary>
		protected override string Source
		{
			// The stored value is always upper case whenever it was set through this property.
			// Setting null leaves the previous value unchanged.
			get { return base.Source; }
			//Always store source in upper-case.
			set { if (value != null) base.Source = value.ToUpper(CultureInfo.InvariantCulture); }
		}

		/// <summary>
		/// Returns the buffer for the current Source, creating it if needed. Each new buffer
		/// preallocates a list with capacity maxDataSize.
		/// </summary>
		private BufferItem SourceRxData
		{
			get
			{
				// Source is read once, so the lookup and the insert use the same key.
				var source = Source;

				// CleanupDataDictionary takes the same lock again from inside this block. That
				// works because Monitor locks can be re-entered by the thread that holds them.
				lock (_dataDictionary)
				{
					if (!_dataDictionary.ContainsKey(source))
					{
						var item = new BufferItem(new List<Byte>(maxDataSize));
						_dataDictionary.Add(source, item);
						// Eviction runs only when a new source appears. If every source is already
						// known, idle buffers stay until DataCleanup is called.
						CleanupDataDictionary();

						return item;
					}
					else
					{
						var item = _dataDictionary[source];
						// Refreshing the time on each access keeps an active source from being
						// evicted.
						item.LastUsedTime = DateTime.Now;
						return item;
					}
				}
			}
		}

		/// <summary>
		/// Removes every entry whose LastUsedTime is older than CleanupTimespan. With the 10-minute
		/// default, an entry last used 11 minutes ago is removed and one used 9 minutes ago is
		/// kept.
		/// </summary>
		private void CleanupDataDictionary()
		{
			var removeTime = DateTime.Now - CleanupTimespan;
			// Keys are collected first and removed afterwards, because removing from a Dictionary
			// while enumerating it throws InvalidOperationException.
			var keysToRemove = new List<string>();

			lock (_dataDictionary)
			{
				foreach (var dictionaryItem in _dataDictionary)
				{
					if (dictionaryItem.Value.LastUsedTime < removeTime)
						keysToRemove.Add(dictionaryItem.Key);
				}

				foreach (var key in keysToRemove)
				{
					_dataDictionary.Remove(key);
				}
			}
		}
		#endregion

        /// <summary>
        /// Serves as the lock for AddRxData, Clear and DataCleanup, so appends, clears and cleanups
        /// on the buffers do not interleave.
        /// </summary>
        [NonSerialized]
        private readonly object syncObject = new Object();
        /// <summary>
        /// The single-digit command ID from byte 1 of the latest packet. Every handler copies it
        /// into its event args, and Equals and GetHashCode depend on it.
        /// </summary>
        private int     _CommandID  = 0;

        /// <summary>
        /// Maps each source to its buffer, comparing keys without regard to case. The initial
        /// capacity of 1 grows as more sources appear.
        /// </summary>
        private Dictionary<string, BufferItem> _dataDictionary = new Dictionary<string, BufferItem>(1, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Sets base.Source directly, so the upper-casing setter is skipped.
        /// </summary>
        public ERTD_Protocol_Processor()
        {
			base.Source				= String.Empty;
            _ErtdCmd                = ERTD_Protocol_Formater.ErtdCmds.ErtdCmdNull;
			// Length checking is on by default.
			CheckPacketLength		= true;
			CleanupTimespan			= defaultCleanupTimespan;
        }

        /// <summary>
        /// Adds one received byte to the current source's buffer. When the byte completes a packet
        /// whose checksum matches, that packet is dispatched from inside this call, while
        /// syncObject is still held.
        /// </summary>
        protected override void AddRxData(byte rxByte)
        {
			try
			{
				lock (syncObject)
				{
					BufferItem item = SourceRxData;
					var buffer = item.Data;
					// A snapshot of the stored length. Setting this local to 0 below affects only
					// the rest of this call. The stored item.PacketLength changes only where it is
					// assigned directly.
					int packetLength = item.PacketLength;

					// reset buffer if SYN is found and buffer is full (previous msg timed out)
					if (rxByte == (byte)ERTD_Protocol_Formater.ErtdCtrlCodes.SYN && !(buffer.Count < packetLength ))
					{
						// A SYN restarts the buffer only when no length is known (0) or the known
						// length has already been reached. If the known length is 51 and 20 bytes
						// are buffered, a SYN is appended as data instead.
						buffer.Clear();
						packetLength = 0;
						buffer.Add(rxByte);
					}
					else if(buffer.Count > 0)
					{
						// Bytes that arrive while the buffer is empty (before any SYN) match
						// neither branch and are dropped.
						buffer.Add(rxByte);
						// While the length is still 0 (fewer than 9 bytes, or CheckPacketLength
						// off), this test passes for every byte, so any ETB triggers a checksum
						// check.
						if(buffer.Count >= packetLength)
						{
                            // Resetting the stored length to 0 lets the next SYN start a new
                            // buffer even if this packet fails its checksum.
                            item.PacketLength = 0;
							// Only ETB as the final byte can complete a packet. Otherwise the
							// bytes stay buffered until a SYN restarts the buffer or the size cap
							// clears it.
							if (rxByte == (byte)ERTD_Protocol_Formater.ErtdCtrlCodes.ETB)
							{
								var data = buffer.ToArray();
								// Verify packet contents
								if (!(data.Length < 12))
								{
									// Frames shorter than 12 bytes are never checked or
									// dispatched.
									int sum = 0;
									// Sums bytes 1 through Length-4. This skips the leading SYN
									// and the last three bytes, which are two checksum characters
									// followed by ETB. In a 12-byte frame, the sum covers indexes
									// 1 to 8.
									for (int i = 1; i < data.Length - 3; i++)
										sum += data[i];

									// The two ASCII characters just before ETB, read as a
									// hexadecimal number.
									string checksumText = Encoding.ASCII.GetString(data, data.Length-3, 2);
									int checksum = SafeConvert.ToInt32(checksumText, NumberStyles.HexNumber);

									// Only the low 8 bits of the sum are compared. A sum of 0x1A3
									// gives 0xA3, which matches the text "A3".
									if (checksum == (sum & 0xFF))
									{
										// The buffer is not cleared after dispatch. It is reset by
										// the next SYN, because the stored length is already 0.
										ProcessProtocol(data);
									}
								}
							}
						}
					}

					// Once 9 bytes are buffered, the length field at bytes 3 to 8 is complete. It
					// is read exactly once per frame, and from then on it decides when a SYN may
					// restart the buffer.
					if (buffer.Count == 9)
					{
						// get packet length
						item.PacketLength = GetPacketLength(buffer.ToArray());
					}

					// Clears the buffer when it reaches 524288 bytes, so one source cannot grow
					// without limit.
					if (buffer.Count + 1 > maxDataSize)
					{
						Logger.LogWarning(string.Format("Recieved data size from {1} has grew to {0} bytes and has been cleared.", buffer.Count, Source));
						buffer.Clear();
						packetLength = 0;
					}
				}
			}
			catch(Exception exc)
			{
				// Any exception, including one thrown by an event subscriber during dispatch, is
				// logged and not rethrown to the code feeding bytes in.
				Logger.LogError(exc.ToString());
			}
        }

        /// <summary>
        /// Discards any partly received packet for the current Source, and creates an empty buffer
        /// if that source has none yet.
        /// </summary>
        public void Clear()
        {
			// The lookup happens outside syncObject. It is protected by the dictionary's own lock.
			var item = SourceRxData;
			// The same lock as AddRxData, so a clear cannot run in the middle of an append.
			lock (syncObject)
			{
				item.Data.Clear();
				// Clearing the stored length means the next SYN always starts a new frame.
				item.PacketLength = 0;
			}
        }

		/// <summary>
		/// Evicts idle buffers, then clears any remaining buffer that has reached the size cap.
		/// This can be called periodically so idle sources are removed even when no new source
		/// appears.
		/// </summary>
		public void DataCleanup()
		{
			// The same lock as AddRxData, so no source is added or appended to meanwhile.
			lock (syncObject)
			{
				CleanupDataDictionary();
				foreach (var dictionaryItem in _dataDictionary)
				{
					// Uses the same cap test as AddRxData. Unlike Clear, this leaves PacketLength
					// unchanged.
					if (dictionaryItem.Value.Data.Count + 1 > maxDataSize)
					{
						Logger.LogWarning(string.Format("Recieved data size from {1} has grew to {0} bytes and has been cleared.", dictionaryItem.Value.Data.Count, dictionaryItem.Key));
						dictionaryItem.Value.Data.Clear();
					}
				}
			}
		}

        /// <summary>
        /// Gives the expected total frame size: the six-character length field at bytes 3 to 8,
        /// plus 9. A field of "    42" gives 51, so the packet is complete once 51 bytes are
        /// buffered.
        /// </summary>
        private int GetPacketLength(byte[] rxData)
        {
			if (!CheckPacketLength)
				return 0;

            //Length field
            string lengthString = Encoding.ASCII.GetString(rxData, 3, 6).TrimStart();

            // A value of 0 or less gets nothing added and is returned unchanged. AddRxData treats
            // it like 0, because a buffer count is never below it.
            int length = SafeConvert.ToInt32(lengthString);
            if (length > 0)
                length += 9;

            // Lengths at or above the cap are treated as unknown, so one wrong field cannot hold
            // back SYN detection across most of the buffer.
            if (length >= maxDataSize)
                return 0;

            return length;
        }

        /// <summary>
        /// The two characters at bytes 13 and 14. Most sign-level handlers read this field.
        /// </summary>
        private uint GetSignNumber(byte[] rxData)
        {
            return GetUInt(rxData, 13, 2);
        }

        /// <summary>
        /// Decodes an accepted frame. It sets _CommandID and _ErtdCmd, raises the raw-command
        /// event, and then calls the handler chosen by the command code. The handler's code is
        /// returned, or ErtdError_None when the frame is too short or the code has no case.
        /// </summary>
        private ErrorCodes ProcessProtocol(byte[] rxData)
        {
            ErrorCodes retCode      = ErrorCodes.ErtdError_None;

            try
            {
				// A 12-byte frame passes the checksum in AddRxData but stops here, so it raises no
				// events at all.
				if (rxData.Length < 13)
					return ErrorCodes.ErtdError_None;

                //Command ID
                string cmdId        = Encoding.ASCII.GetString(rxData, 1, 1);
                // Must be set before TriggerRawCommandEvent and the handlers run, because they all
                // copy it into their event args.
                _CommandID          = SafeConvert.ToInt32(cmdId);

                //Trigger Raw command event
                TriggerRawCommandEvent(rxData);

                //Command
                _ErtdCmd            = (ERTD_Protocol_Formater.ErtdCmds)GetUInt(rxData, 10, 3);

                // Reads the three characters at bytes 10 to 12. A value with no case raises only
                // the raw event, and leaves retCode at ErtdError_None.
                switch (_ErtdCmd)
                {
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdBlank:              retCode = ProcessBlank(rxData);                     break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdDim:                retCode = ProcessDimming(rxData);                   break;
                    // Sequence, capture and schedule commands come in short and long forms. These
                    // differ only in name field width: 8 characters or 32.
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdStartSequence:      retCode = ProcessPlaySequence(rxData, 8);           break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdStartLongSequence:  retCode = ProcessPlaySequence(rxData, 32);          break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdStartUnicodeSequence: retCode = ProcessPlayUnicodeSequence(rxData);     break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdStartUtf8Sequence:  retCode = ProcessPlayUtf8Sequence(rxData); break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdSelectFrame:        retCode = ProcessSelectedFrame(rxData);             break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdSendData:           retCode = ProcessData(rxData);                      break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdSendUnicodeData:	retCode = ProcessUnicodeData(rxData);               break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdSendUtf8Data:		retCode = ProcessUtf8Data(rxData);                  break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdCaptureRTD:         retCode = ProcessCaptureSequence(rxData, 8);        break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdCaptureLongRTD:     retCode = ProcessCaptureSequence(rxData, 32);       break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdStartSchedule:      retCode = ProcessPlaySchedule(rxData, 8);           break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdStartLongSchedule:  retCode = ProcessPlaySchedule(rxData, 32);          break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdEndSchedule:        retCode = ProcessEndSchedule(rxData);               break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdBlankRTDData:       retCode = ProcessBlankData(rxData);                 break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdOpenCloseWindow:    retCode = ProcessWindowOpen(rxData);                break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdPause:              retCode = ProcessPauseSign(rxData);                 break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdResume:             retCode = ProcessResumeSign(rxData);                break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdLoopQueue:          retCode = ProcessLoopQueue(rxData);                 break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdUnLoopQueue:        retCode = ProcessUnloopQueue(rxData);               break;
                    // The First and Last queue variants share one handler, which receives the
                    // command so subscribers can tell them apart.
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdQueueSequenceLast:  retCode = ProcessQueueSequence(rxData, _ErtdCmd);   break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdQueueOpenCloseWndLast:  retCode = ProcessQueueWindow(rxData, _ErtdCmd);   break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdQueueNext:          retCode = ProcessQueueNext(rxData);                 break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdClearQueue:         retCode = ProcessQueueClear(rxData);                break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdQueueSequenceFirst: retCode = ProcessQueueSequence(rxData, _ErtdCmd);   break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdQueueOpenCloseWndFirst: retCode = ProcessQueueWindow(rxData, _ErtdCmd); break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdTimecode:           retCode = ProcessTimecode(rxData);                  break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdTSDData:            retCode = ProcessTabSepData(rxData);                break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdRequestServers:     retCode = ProcessRequestServers(rxData);            break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdListServers:        retCode = ProcessListServers(rxData);               break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdRequestFiles:       retCode = ProcessRequestFiles(rxData);              break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdListFiles:          retCode = ProcessListFiles(rxData);                 break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdRequestQueue:       retCode = ProcessRequestQueue(rxData);              break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdListQueue:          retCode = ProcessListQueue(rxData);                 break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdSyncRequest:        retCode = ProcessSyncRequest(rxData);               break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdIntRequestStats:    retCode = ProcessIntRequestStats(rxData);           break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdIntRequestConfig:   retCode = ProcessIntRequestConfig(rxData);          break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdIntConfigData:      retCode = ProcessIntConfigData(rxData);             break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdIntListData:        retCode = ProcessIntListData(rxData);               break;
                    case ERTD_Protocol_Formater.ErtdCmds.ErtdCmdErrorResponce:      retCode = ProcessErrorNumber(rxData);               break;
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, and retCode keeps whatever it held before the
                // exception. This covers handler faults such as out-of-range conversions or a
                // too-short field, and no event is raised after the point of failure.
                Logger.LogError(e.Message);
            }
            // AddRxData does not use this value, so invalid commands only lack their event.
            return retCode;
        }

        /// <summary>
        /// Raises the raw-command event with the whole frame before any handler validates it, so
        /// subscribers see even frames that the specific handler later rejects.
        /// </summary>
        private void TriggerRawCommandEvent(byte[] rxData)
        {
            try
            {
                ErtdRawCmdArgs evtArgs  = new ErtdRawCmdArgs();
                evtArgs.Source          = Source;
                evtArgs.CommandID       = _CommandID;
                evtArgs.Data            = rxData;

                // Exceptions from subscribers are swallowed here, so a faulty raw handler does not
                // stop the specific command from being dispatched.
                OnRawCommand(evtArgs);
            }
            catch (Exception)
            {
            }
        }

        //*********************************************
        // Sign Control Command Processing
        //*********************************************
        private ErrorCodes ProcessBlank(byte[] RxData)
        {
            // The handlers below share one pattern. Each checks a minimum frame length, fills an
            // args object from fixed offsets, and raises one event. Each minimum counts the fields
            // it reads plus the trailing checksum and ETB bytes.
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 18) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdBlankArgs evtArgs = new ErtdBlankArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;
            evtArgs.SignNumber      = GetSignNumber(RxData);

			// Data field is optional - so don't flag as error
			if (RxData.Length > 18)
				evtArgs.PlayDefault = Convert.ToBoolean(GetUInt(RxData, 15, 1));

			OnBlankCommand(evtArgs);

            return retCode;
        }

        private ErrorCodes ProcessDimming(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 21) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdDimmingArgs evtArgs = new ErtdDimmingArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;
            evtArgs.SignNumber      = GetSignNumber(RxData);
            // Two characters at 15 and 16 choose the mode, and the mode decides which optional
            // fields follow.
            evtArgs.DimmingMode     = (DimmingControl)GetUInt(RxData, 15, 2);

            if (evtArgs.DimmingMode == DimmingControl.Manual)
			{
                if (RxData.Length < 23) return ErrorCodes.ErtdError_InvalidCommand;

				// Manual mode requires the three-digit value at 17 to 19. Convert.ToByte throws
				// for anything over 255, so "300" is logged by ProcessProtocol and no dimming
				// event is raised.
				evtArgs.Options.DimValue = Convert.ToByte(GetUInt(RxData, 17, 3));
            }
            else if (evtArgs.DimmingMode == DimmingControl.PhotocellDirect && (RxData.Length > 22))
            {
				// A signed three-character offset. Min and max follow only when the frame has at
				// least 29 bytes.
				evtArgs.Options.PhotocellOffset = Convert.ToInt16(GetInt(RxData, 17, 3));
				if (RxData.Length >= 29)
				{
					// The (Byte) cast does not throw in the default unchecked context, unlike
					// Convert.ToByte above, so "300" becomes 44.
					evtArgs.Options.MinValue = (Byte) GetUInt(RxData, 20, 3);
					evtArgs.Options.MaxValue = (Byte) GetUInt(RxData, 23, 3);
				}
            }
            else if (evtArgs.DimmingMode == DimmingControl.Scheduled && (RxData.Length > 25))
            {
				// Scheduled mode reads min from bytes 17 to 19 and max from bytes 20 to 22, but
				// only when the frame is longer than 25 bytes. Otherwise just the mode is
				// reported.
				evtArgs.Options.MinValue = (Byte) GetUInt(RxData, 17, 3);
				evtArgs.Options.MaxValue = (Byte) GetUInt(RxData, 20, 3);
            }
			else if (evtArgs.DimmingMode == DimmingControl.Astronomical && (RxData.Length > 25))
			{
				evtArgs.Options.MinValue = (Byte) GetUInt(RxData, 17, 3);
				evtArgs.Options.MaxValue = (Byte) GetUInt(RxData, 20, 3);
				if (RxData.Length >= 32)
				{
					// Sunrise and sunset offsets are read only when the frame has at least 32
					// bytes. Shorter astronomical frames carry just min and max.
					evtArgs.Options.SunriseOffset = Convert.ToInt16(GetInt(RxData, 23, 3));
					evtArgs.Options.SunsetOffset = Convert.ToInt16(GetInt(RxData, 26, 3));
				}
			}

            OnDimmingCommand(evtArgs);

            return retCode;
        }

        /// <summary>
        /// Length is 8 or 32 and sets the width of the library and file name fields. The minimum is
        /// 25 + 2×Length, which is 41 or 89 bytes.
        /// </summary>
        private ErrorCodes ProcessPlaySequence(byte[] RxData, int Length)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < (25 + (Length * 2))) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdPlayFileArgs evtArgs = new ErtdPlayFileArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;
            evtArgs.SignNumber      = GetSignNumber(RxData);

            // A '1' at byte 15 means single step and a '2' means selected frame. Any other
            // character, including '0' or a space, means continuous.
            switch (Convert.ToChar(RxData[15]))
            {
                case '1':   evtArgs.Mode = DisplayModes.SingleStep; break;
                case '2':   evtArgs.Mode = DisplayModes.SelectedFrame; break;
                default:    evtArgs.Mode = DisplayModes.Continuous; break;
            }
            evtArgs.Count           = GetUInt(RxData, 16, 5);
			// Byte 21 is upper-cased, so a lower-case drive letter arrives in upper case.
			evtArgs.DriveLetter		= Convert.ToChar(Encoding.GetString(RxData, 21, 1).ToUpper(CultureInfo.CurrentCulture).Substring(0, 1), CultureInfo.CurrentCulture);
            evtArgs.Library         = Encoding.GetString(RxData, 22, Length).Trim();
            // For Length 8, the library is read from bytes 22 to 29 and the file name from bytes
            // 30 to 37, with padding trimmed.
            evtArgs.Filename        = Encoding.GetString(RxData, 22 + Length, Length).Trim();

            OnPlayFileCommand(evtArgs);

            return retCode;
        }

        /// <summary>
        /// Mode and count are at the same offsets as the fixed-width form. Drive, library and file
        /// name instead arrive as one tab-separated UTF-16 block between STX and EOT, searched from
        /// byte 21.
        /// </summary>
        private ErrorCodes ProcessPlayUnicodeSequence(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
			if (RxData.Length < 25) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdPlayFileArgs evtArgs = new ErtdPlayFileArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            evtArgs.SignNumber = GetSignNumber(RxData);

            switch (Convert.ToChar(RxData[15]))
            {
                case '1': evtArgs.Mode = DisplayModes.SingleStep; break;
                case '2': evtArgs.Mode = DisplayModes.SelectedFrame; break;
                default: evtArgs.Mode = DisplayModes.Continuous; break;
            }
            evtArgs.Count = GetUInt(RxData, 16, 5);

            //Get Drive, Library, Filename from Unicode Data

            //StartUnicode data (position 21)
            string cmdData = GetUnicodeData(RxData, 21);
            string[] cmdParts = cmdData.Split('\t');

            // Fewer than three tab-separated parts is rejected. Parts after the third are ignored.
            if (cmdParts.Length < 3) return ErrorCodes.ErtdError_InvalidCommand;

            // Takes the first character as given, without upper-casing. An empty first part
            // throws, and ProcessProtocol logs the exception.
            evtArgs.DriveLetter = cmdParts[0][0];
            evtArgs.Library = cmdParts[1];
            evtArgs.Filename = cmdParts[2];

            OnPlayFileCommand(evtArgs);

            return retCode;
        }

        /// <summary>
        /// Same as the Unicode form, except that the text between STX and EOT is decoded as UTF-8.
        /// </summary>
        private ErrorCodes ProcessPlayUtf8Sequence(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 25) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdPlayFileArgs evtArgs = new ErtdPlayFileArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            evtArgs.SignNumber = GetSignNumber(RxData);

            switch (Convert.ToChar(RxData[15]))
            {
                case '1': evtArgs.Mode = DisplayModes.SingleStep; break;
                case '2': evtArgs.Mode = DisplayModes.SelectedFrame; break;
                default: evtArgs.Mode = DisplayModes.Continuous; break;
            }
            evtArgs.Count = GetUInt(RxData, 16, 5);

            //Get Drive, Library, Filename from UTF-8 Data

            //Start UTF-8 data (position 21)
            string cmdData = GetUtf8Data(RxData, 21);
            string[] cmdParts = cmdData.Split('\t');

            if (cmdParts.Length < 3) return ErrorCodes.ErtdError_InvalidCommand;

            // Takes the first character as given, without upper-casing. An empty first part
            // throws, and ProcessProtocol logs the exception.
            evtArgs.DriveLetter = cmdParts[0][0];
            evtArgs.Library = cmdParts[1];
            evtArgs.Filename = cmdParts[2];

            OnPlayFileCommand(evtArgs);

            return retCode;
        }

        private ErrorCodes ProcessSelectedFrame(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 22) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdFrameArgs evtArgs = new ErtdFrameArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;
            evtArgs.SignNumber      = GetSignNumber(RxData);
            // The frame number is four characters at bytes 15 to 18.
            evtArgs.FrameNumber     = GetUInt(RxData, 15, 4);

            OnSelectFrameCommand(evtArgs);

            return retCode;
        }

        //*********************************************
        // RTD Control Command Processing
        //*********************************************
        private ErrorCodes ProcessData(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 24) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdDataArgs evtArgs = new ErtdDataArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;

            // A '2' means both buffers and a '1' means the capture buffer. Any other character
            // means the display buffer.
            switch (Convert.ToChar(RxData[13]))
            {
                case '2': evtArgs.Dest = BufferDestinations.BothBuffers; break;
                case '1': evtArgs.Dest = BufferDestinations.CaptureBuffer; break;
                default: evtArgs.Dest = BufferDestinations.DisplayBuffer; break;
            }

            //Do not update displays
            if (Convert.ToChar(RxData[14]) == '0')
                evtArgs.Mode = UpdateMode.DontUpdateDisplays;
            else
                evtArgs.Mode = UpdateMode.UpdateDisplays;

            // The five-character offset at bytes 15 to 19 is passed on unchanged.
            evtArgs.Offset          = GetUInt(RxData, 15, 5);
			// Text lies between the first STX at or after byte 20 and the next EOT. Without an STX
			// the result is empty.
			evtArgs.Data            = GetAsciiData(RxData, 20);

            OnUpdateDataCommand(evtArgs);
            return retCode;
        }

        private ErrorCodes ProcessUnicodeData(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 24) return ErrorCodes.ErtdError_InvalidCommand;
            ErtdDataArgs evtArgs    = new ErtdDataArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;

            switch (Convert.ToChar(RxData[13]))
            {
                case '2': evtArgs.Dest = BufferDestinations.BothBuffers; break;
                case '1': evtArgs.Dest = BufferDestinations.CaptureBuffer; break;
                default: evtArgs.Dest = BufferDestinations.DisplayBuffer; break;
            }

            //Do not update displays
            if (Convert.ToChar(RxData[14]) == '0')
                evtArgs.Mode        = UpdateMode.DontUpdateDisplays;
            else
                evtArgs.Mode        = UpdateMode.UpdateDisplays;

            evtArgs.Offset          = GetUInt(RxData, 15, 5);
            // Same layout as ProcessData, but the text between STX and EOT is decoded as UTF-16.
            evtArgs.Data            = GetUnicodeData(RxData, 20);

            OnUpdateDataCommand(evtArgs);

            return retCode;
        }


        private ErrorCodes ProcessUtf8Data(byte[] RxData)
        {
            ErrorCodes retCode      = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 24) return ErrorCodes.ErtdError_InvalidCommand;
            ErtdDataArgs evtArgs    = new ErtdDataArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;

            switch (Convert.ToChar(RxData[13]))
            {
                case '2': evtArgs.Dest = BufferDestinations.BothBuffers; break;
                case '1': evtArgs.Dest = BufferDestinations.CaptureBuffer; break;
                default: evtArgs.Dest = BufferDestinations.DisplayBuffer; break;
            }

            //Do not update displays
            if (Convert.ToChar(RxData[14]) == '0')
                evtArgs.Mode        = UpdateMode.DontUpdateDisplays;
            else
                evtArgs.Mode        = UpdateMode.UpdateDisplays;

            evtArgs.Offset          = GetUInt(RxData, 15, 5);
			// Same layout as ProcessData, but the text between STX and EOT is decoded as UTF-8.
			evtArgs.Data            = GetUtf8Data(RxData, 20);

            OnUpdateDataCommand(evtArgs);

            return retCode;
        }

        /// <summary>
        /// Reads a source and a destination file spec of the same width, plus a delete flag. The
        /// minimum is 29 + 4×Length. For Length 8, the destination drive is at byte 36, the flag at
        /// byte 57, and the minimum length is 61.
        /// </summary>
        private ErrorCodes ProcessCaptureSequence(byte[] RxData, int Length)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < (29 + (Length * 4))) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdCaptureRTDArgs evtArgs = new ErtdCaptureRTDArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            evtArgs.SignNumber = GetSignNumber(RxData);

            //Source
			evtArgs.SourceFile.DriveLetter = Convert.ToChar(Encoding.GetString(RxData, 15, 1).ToUpper(CultureInfo.CurrentCulture).Substring(0, 1), CultureInfo.CurrentCulture);
            evtArgs.SourceFile.Library = Encoding.GetString(RxData, 16, Length).Trim();
            evtArgs.SourceFile.Filename = Encoding.GetString(RxData, 16 + Length, Length).Trim();
            // The source frame number takes four characters right after the two names.
            evtArgs.SourceFile.FrameNumber = GetUInt(RxData, (16 + (Length * 2)), 4);

            //Destination
            int temppos = 20 + (Length * 2);
			evtArgs.DestinationFile.DriveLetter = Convert.ToChar(Encoding.GetString(RxData, temppos, 1).ToUpper(CultureInfo.CurrentCulture).Substring(0, 1), CultureInfo.CurrentCulture);
            evtArgs.DestinationFile.Library = Encoding.GetString(RxData, temppos + 1, Length).Trim();
            evtArgs.DestinationFile.Filename = Encoding.GetString(RxData, temppos + 1 + Length, Length).Trim();
            evtArgs.DestinationFile.FrameNumber = GetUInt(RxData, temppos + 1 + (Length * 2), 4);

            // temppos now points at the delete flag, just past the destination's drive, library,
            // file name and four frame digits.
            temppos += (1 + (Length * 2) + 4);

			// SafeConvert.ToBool reads the single character at the position computed above.
			evtArgs.DeleteExistingDestinationSequence = SafeConvert.ToBool(Encoding.GetString(RxData, temppos, 1));
			
            OnCaptureCommand(evtArgs);

            return retCode;
        }

        /// <summary>
        /// The drive is at byte 15, the library at 16, and the file name at 16 + Length. The
        /// minimum is 18 + 2×Length, which is 34 or 82 bytes.
        /// </summary>
        private ErrorCodes ProcessPlaySchedule(byte[] RxData, int Length)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < (18 + (Length * 2))) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdFileSpecArgs evtArgs = new ErtdFileSpecArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;
            evtArgs.SignNumber      = GetSignNumber(RxData);

			evtArgs.DriveLetter = Convert.ToChar(Encoding.GetString(RxData, 15, 1).ToUpper(CultureInfo.CurrentCulture).Substring(0, 1), CultureInfo.CurrentCulture);
            evtArgs.Library = Encoding.GetString(RxData, 16, Length).Trim();
            evtArgs.Filename = Encoding.GetString(RxData, 16 + Length, Length).Trim();

            OnPlayScheduleCommand(evtArgs);

            return retCode;
        }

        /// <summary>
        /// Carries only the sign number, like the pause, resume, loop and unloop handlers.
        /// </summary>
        private ErrorCodes ProcessEndSchedule(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 18) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdSignArgs evtArgs = new ErtdSignArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            evtArgs.SignNumber = GetSignNumber(RxData);

            OnEndScheduleCommand(evtArgs);

            return retCode;
        }

        /// <summary>
        /// Reads up to ten pairs of five-character fields (offset, length) starting at byte 15.
        /// Each pair is read only if it ends before the last four bytes.
        /// </summary>
        private ErrorCodes ProcessBlankData(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 29) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdBlankRtdDataArgs evtArgs = new ErtdBlankRtdDataArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;
            switch (Convert.ToChar(RxData[13]))
            {
                case '2': evtArgs.Dest = BufferDestinations.BothBuffers; break;
                case '1': evtArgs.Dest = BufferDestinations.CaptureBuffer; break;
                default: evtArgs.Dest = BufferDestinations.DisplayBuffer; break;
            }

            //Do not update displays
            if (Convert.ToChar(RxData[14]) == '0') evtArgs.Mode = UpdateMode.DontUpdateDisplays;
            else evtArgs.Mode = UpdateMode.UpdateDisplays;

            //Data - Populate blank data fields.
            int tempOffset = 15;
            
            for (int i = 0; i < 10 ; i++)
            {
				// Example: a 29-byte frame reads one pair from bytes 15 to 24. The next pair would
				// start at 25, and 35 > 25 stops the loop. Slots after the last pair read are not
				// assigned here.
				if (tempOffset + 10 > (RxData.Length - 4))
					break;

                evtArgs.BlankData[i]        = new ErtdBlankData();
                evtArgs.BlankData[i].Offset = GetUInt(RxData, tempOffset, 5);
                tempOffset                  += 5;
                evtArgs.BlankData[i].Length = GetUInt(RxData, tempOffset, 5);
                tempOffset                  += 5;
            }   

            OnBlankDataCommand(evtArgs);

            return retCode;
        }

        //*********************************************
        // Window Control Command Processing
        //*********************************************
        private ErrorCodes ProcessWindowOpen(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 21) return ErrorCodes.ErtdError_InvalidCommand;
            ErtdWindowArgs evtArgs  = new ErtdWindowArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;
            evtArgs.SignNumber      = GetSignNumber(RxData);
            evtArgs.WindowNumber    = GetUInt(RxData, 15, 2);
            string commandLetter    = Encoding.GetString(RxData, 17, 1).ToUpper(CultureInfo.InvariantCulture);
            // The enum value is the upper-cased letter's character code, so 'a' and 'A' both
            // become 65.
            evtArgs.Command         = (ErtdWindowCmds)(short)Convert.ToChar(commandLetter.Substring(0, 1), CultureInfo.InvariantCulture);

            // Row (bytes 18 to 23) is read only when at least four bytes follow it. Column (bytes
            // 24 to 29) is read under the same rule, and only if row was read.
            if (RxData.Length > 27)
            {
                evtArgs.Row         = GetInt(RxData, 18, 6);

                if (RxData.Length > 33)
                {
                    evtArgs.Column  = GetInt(RxData, 24, 6);
                }
            }

            OnWindowOpenCommand(evtArgs);
            return retCode;
        }

        //*********************************************
        // Sign Pause Control Command Processing
        //*********************************************
        private ErrorCodes ProcessPauseSign(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 18) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdSignArgs evtArgs = new ErtdSignArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            evtArgs.SignNumber = GetSignNumber(RxData);

            OnPauseSignCommand(evtArgs);

            return retCode;
        }

        private ErrorCodes ProcessResumeSign(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 18) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdSignArgs evtArgs = new ErtdSignArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            evtArgs.SignNumber = GetSignNumber(RxData);

            OnResumeSignCommand(evtArgs);

            return retCode;
        }

        //*********************************************
        // Message Queue Command Processing
        //*********************************************
        private ErrorCodes ProcessLoopQueue(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 18) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdSignArgs evtArgs = new ErtdSignArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            evtArgs.SignNumber = GetSignNumber(RxData);

            OnLoopQueueCommand(evtArgs);

            return retCode;
        }

        private ErrorCodes ProcessUnloopQueue(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 18) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdSignArgs evtArgs = new ErtdSignArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            evtArgs.SignNumber = GetSignNumber(RxData);

            OnUnloopQueueCommand(evtArgs);

            return retCode;
        }


        /// <summary>
        /// Always uses 32-character names, giving a minimum of 89 bytes. The cmd parameter records
        /// whether the sequence is queued first or last.
        /// </summary>
        private ErrorCodes ProcessQueueSequence(byte[] RxData, ERTD_Protocol_Formater.ErtdCmds cmd)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 89) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdQueueFileArgs evtArgs   = new ErtdQueueFileArgs();
            evtArgs.Source              = Source;
            evtArgs.CommandID           = _CommandID;
            evtArgs.SignNumber          = GetSignNumber(RxData);

            switch (Convert.ToChar(RxData[15]))
            {
                case '1': evtArgs.Mode  = DisplayModes.SingleStep; break;
                case '2': evtArgs.Mode  = DisplayModes.SelectedFrame; break;
                default: evtArgs.Mode   = DisplayModes.Continuous; break;
            }
            evtArgs.Count               = GetUInt(RxData, 16, 5);
			evtArgs.DriveLetter			= Convert.ToChar(Encoding.GetString(RxData, 21, 1).ToUpper(CultureInfo.CurrentCulture).Substring(0, 1), CultureInfo.CurrentCulture);
            evtArgs.Library             = Encoding.GetString(RxData, 22, 32).Trim();
            evtArgs.Filename            = Encoding.GetString(RxData, 54, 32).Trim();

            int index = (22 + 32 + 32);
            // The run count at bytes 86 to 90 is read only if the frame has room for it plus the
            // three trailing bytes, that is at least 94 bytes.
            if (RxData.Length >= (index + 5 + 3))
            {
                evtArgs.NumRunTimes     = GetUInt(RxData, index, 5);
            }
            
            evtArgs.ErtdCommand         = cmd;
            OnQueueFileCommand(evtArgs);

            return retCode;
        }

        /// <summary>
        /// Same field layout as ProcessWindowOpen, plus the First or Last command passed in.
        /// </summary>
        private ErrorCodes ProcessQueueWindow(byte[] RxData, ERTD_Protocol_Formater.ErtdCmds cmd)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 21) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdQueueWindowArgs evtArgs = new ErtdQueueWindowArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            evtArgs.SignNumber = GetSignNumber(RxData);
            evtArgs.WindowNumber = GetUInt(RxData, 15, 2);
            string commandLetter = Encoding.GetString(RxData, 17, 1).ToUpper(CultureInfo.InvariantCulture);
            // The enum value is the upper-cased letter's character code, so 'a' and 'A' both
            // become 65.
            evtArgs.Command = (ErtdWindowCmds)(short)Convert.ToChar(commandLetter.Substring(0, 1), CultureInfo.InvariantCulture);

            if (RxData.Length > 27)
            {
                evtArgs.Row = GetInt(RxData, 18, 6);

                if (RxData.Length > 33)
                {
                    evtArgs.Column = GetInt(RxData, 24, 6);
                }
            }

            evtArgs.ErtdCommand = cmd;
            OnQueueWindowCommand(evtArgs);
            return retCode;
        }

        /// <summary>
        /// Requires 19 bytes, one more than the other sign-only commands.
        /// </summary>
        private ErrorCodes ProcessQueueNext(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 19) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdSignArgs evtArgs = new ErtdSignArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;
            evtArgs.SignNumber      = GetSignNumber(RxData);

            OnQueueNextCommand(evtArgs);

            return retCode;
        }

        private ErrorCodes ProcessQueueClear(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 19) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdSignArgs evtArgs = new ErtdSignArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            evtArgs.SignNumber = GetSignNumber(RxData);

            OnQueueClearCommand(evtArgs);

            return retCode;
        }

        //*********************************************
        // Timecode Control Command Processing
        //*********************************************
        private ErrorCodes ProcessTimecode(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 19) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdTimecodeArgs evtArgs = new ErtdTimecodeArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            // Frame rate is two characters at bytes 13 and 14. The timecode text is the UTF-8
            // block between STX and EOT, searched from byte 15.
            evtArgs.FrameRate = (FrameRates)GetUInt(RxData, 13, 2);
            evtArgs.Timecode = GetUtf8Data(RxData, 15);

            OnTimecodeCommand(evtArgs);

            return retCode;
        }

        //*********************************************
        // TDS Data Command Processing
        //*********************************************
        private ErrorCodes ProcessTabSepData(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 24) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdDataArgs evtArgs = new ErtdDataArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            switch (Convert.ToChar(RxData[13]))
            {
                case '2': evtArgs.Dest = BufferDestinations.BothBuffers; break;
                case '1': evtArgs.Dest = BufferDestinations.CaptureBuffer; break;
                default: evtArgs.Dest = BufferDestinations.DisplayBuffer; break;
            }

            //Do Not Update Displays
            if (Convert.ToChar(RxData[14]) == '0') evtArgs.Mode = UpdateMode.DontUpdateDisplays;
            else evtArgs.Mode = UpdateMode.UpdateDisplays;

            evtArgs.Offset = GetUInt(RxData, 15, 5);
            // Unlike the STX-based readers, this takes every byte from 21 up to the last four
            // bytes, decoded with the inherited Encoding. A 30-byte frame yields bytes 21 to 25.
            evtArgs.Data = Encoding.GetString(RxData, 21, RxData.Length - 25);

            OnUpdateTabSepDataCommand(evtArgs);
            return retCode;
        }

        //*********************************************
        // Message Server Command Processing
        //*********************************************
        private ErrorCodes ProcessRequestServers(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 21) return ErrorCodes.ErtdError_InvalidCommand;
            ErtdRequestServersArgs evtArgs = new ErtdRequestServersArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            evtArgs.SignNumber = GetSignNumber(RxData);
            // The two-character request type is read as signed and cast to ServerMode.
            evtArgs.RequestType = (ServerMode)GetInt(RxData, 15, 2);
            OnRequestServersCommand(evtArgs);

            return retCode;
        }

        private ErrorCodes ProcessListServers(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 22) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdListServersArgs evtArgs = new ErtdListServersArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            evtArgs.SignNumber = GetSignNumber(RxData);
            evtArgs.RequestType = (ServerMode)GetInt(RxData, 15, 2);
            // The raw list runs from byte 18 up to the last four bytes, so a 22-byte frame gives
            // an empty string.
            evtArgs.RawData = Encoding.GetString(RxData, 18, RxData.Length - 22);

            OnListServersCommand(evtArgs);
            return retCode;
        }

        private ErrorCodes ProcessRequestFiles(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 88) return ErrorCodes.ErtdError_InvalidCommand;
            ErtdRequestFilesArgs evtArgs = new ErtdRequestFilesArgs();
            evtArgs.Source      = Source;
            evtArgs.CommandID   = _CommandID;
            evtArgs.SignNumber  = GetSignNumber(RxData);
            evtArgs.RequestType = (FileListMode)GetInt(RxData, 15, 2);
            // Server and library are 32-character fields, and the extension is 3 characters. All
            // three are trimmed.
            evtArgs.Server      = Encoding.GetString(RxData, 17, 32).Trim();
            evtArgs.Library     = Encoding.GetString(RxData, 49, 32).Trim();
            evtArgs.Extention   = Encoding.GetString(RxData, 81, 3).Trim();

            OnRequestFilesCommand(evtArgs);

            return retCode;
        }

        private ErrorCodes ProcessListFiles(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 89) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdListFilesArgs evtArgs   = new ErtdListFilesArgs();
            evtArgs.Source              = Source;
            evtArgs.CommandID           = _CommandID;
            evtArgs.SignNumber          = GetSignNumber(RxData);
            evtArgs.RequestType         = (FileListMode)GetInt(RxData, 15, 2);
            evtArgs.Server              = Encoding.GetString(RxData, 17, 32).Trim();
            evtArgs.Library             = Encoding.GetString(RxData, 49, 32).Trim();
            evtArgs.Extention           = Encoding.GetString(RxData, 81, 3).Trim();
            // Same header as RequestFiles. The list text runs from byte 85 up to the last four
            // bytes.
            evtArgs.RawData             = Encoding.GetString(RxData, 85, RxData.Length - 89);

            OnListFilesCommand(evtArgs);

            return retCode;
        }

        //*********************************************
        // Message Queue Command Processing
        //*********************************************
        private ErrorCodes ProcessRequestQueue(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 19) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdSignArgs evtArgs = new ErtdSignArgs();
            evtArgs.Source      = Source;
            evtArgs.CommandID   = _CommandID;
            evtArgs.SignNumber  = GetSignNumber(RxData);

            OnRequestQueueCommand(evtArgs);

            return retCode;
        }

        private ErrorCodes ProcessListQueue(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 20) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdListQueueArgs evtArgs   = new ErtdListQueueArgs();
            evtArgs.Source              = Source;
            evtArgs.CommandID           = _CommandID;
            evtArgs.SignNumber          = GetSignNumber(RxData);
            // The text between the first STX at or after byte 15 and the next EOT.
            evtArgs.RawData             = GetAsciiData(RxData, 15);

            OnListQueueCommand(evtArgs);

            return retCode;
        }

        //*********************************************
        // Sync Command Processing
        //*********************************************
        private ErrorCodes ProcessSyncRequest(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 20) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdSyncRequestArgs evtArgs = new ErtdSyncRequestArgs();
            evtArgs.Source              = Source;
            evtArgs.CommandID           = _CommandID;
            // Carries a sync group (bytes 13 to 14) and a frame (bytes 15 to 19), with no sign
            // number.
            evtArgs.SyncGroup           = GetUInt(RxData, 13, 2);
            evtArgs.SyncFrame           = GetUInt(RxData, 15, 5);

            OnSyncRequestCommand(evtArgs);

            return retCode;
        }

        //*********************************************
        // Encrypted Command Processing
        //*********************************************
        private ErrorCodes ProcessEncryptedData(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 24) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdDataArgs evtArgs    = new ErtdDataArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;

            switch (Convert.ToChar(RxData[13]))
            {
                case '2': evtArgs.Dest = BufferDestinations.BothBuffers; break;
                case '1': evtArgs.Dest = BufferDestinations.CaptureBuffer; break;
                default: evtArgs.Dest = BufferDestinations.DisplayBuffer; break;
            }

            //Do not update displays
            if (Convert.ToChar(RxData[14]) == '0') evtArgs.Mode = UpdateMode.DontUpdateDisplays;
            else evtArgs.Mode = UpdateMode.UpdateDisplays;

            evtArgs.Offset  = GetUInt(RxData, 15, 5);
            int dataLen     = GetInt(RxData, 20, 2);
            string enKey    = Encoding.GetString(RxData, 22, 16);
            // Decodes bytes 39 up to the last four as UTF-16 text.
            evtArgs.Data    = System.Text.Encoding.Unicode.GetString(RxData, 39, RxData.Length - 43);

            OnUpdateDataCommand(evtArgs);

            return retCode;
        }

        //*********************************************
        // Inter-Protocol Command Processing
        //*********************************************
        private ErrorCodes ProcessIntRequestStats(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 173) return ErrorCodes.ErtdError_InvalidCommand;

            ERTDIntRequestStatsArgs evtArgs = new ERTDIntRequestStatsArgs();
            evtArgs.Source = Source;
            evtArgs.CommandID = _CommandID;
            evtArgs.RequestPlayFile.SignNumber = GetUInt(RxData, 13, 2);
            // The single character at byte 15 is converted to a number and cast to DisplayModes.
            evtArgs.RequestPlayFile.DisplayMode = (DisplayModes)SafeConvert.ToInt32(Encoding.GetString(RxData, 15, 1), 0);
            evtArgs.RequestPlayFile.TimesToDisplay = GetUInt(RxData, 16, 5);
            // Takes the drive character as given, without upper-casing.
            evtArgs.RequestPlayFile.DriveLetter = Encoding.GetString(RxData, 21, 1)[0];
            evtArgs.RequestPlayFile.Library = Encoding.GetString(RxData, 22, 32).Trim();
            evtArgs.RequestPlayFile.Filename = Encoding.GetString(RxData, 54, 32).Trim();
            evtArgs.RequestPlayFile.FrameNumber = GetUInt(RxData, 86, 4);
            evtArgs.RTDOffset = GetUInt(RxData, 90, 5);
            evtArgs.InterfaceName = Encoding.GetString(RxData, 95, 32).Trim();
            evtArgs.FormatName = Encoding.GetString(RxData, 127, 32).Trim();
			// AppendFormat comes from byte 159, read with SafeConvert.ToBool and an explicit false
			// argument.
			evtArgs.AppendFormat = SafeConvert.ToBool(Encoding.GetString(RxData, 159, 1), false);
			// Bytes 160 to 168 are skipped. The text runs from byte 169 up to the last four bytes.
			evtArgs.Data = Encoding.GetString(RxData, 169, RxData.Length - 173);

            OnIntRequestStatsCommand(evtArgs);
            return retCode;
        }

        private ErrorCodes ProcessIntRequestConfig(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 57) return ErrorCodes.ErtdError_InvalidCommand;
            ERTDIntRequestConfigArgs evtArgs  = new ERTDIntRequestConfigArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;
            // Only the 32-character interface name at bytes 13 to 44 is read.
            evtArgs.InterfaceName   = Encoding.GetString(RxData, 13, 32).Trim();
            OnIntRequestConfigCommand(evtArgs);

            return retCode;
        }

        private ErrorCodes ProcessIntConfigData(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 58) return ErrorCodes.ErtdError_InvalidCommand;
            ERTDIntConfigDataArgs evtArgs = new ERTDIntConfigDataArgs();
            evtArgs.Source             = Source;
            evtArgs.CommandID          = _CommandID;
            evtArgs.InterfaceName      = Encoding.GetString(RxData, 13, 32).Trim();
            // The config text is found by searching for STX from byte 53.
            evtArgs.Data               = GetAsciiData(RxData, 53);
            OnIntConfigDataCommand(evtArgs);

            return retCode;
        }

        private ErrorCodes ProcessIntListData(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 90) return ErrorCodes.ErtdError_InvalidCommand;
            ERTDIntListDataArgs evtArgs = new ERTDIntListDataArgs();
            evtArgs.Source              = Source;
            evtArgs.CommandID           = _CommandID;
            evtArgs.InterfaceName       = Encoding.GetString(RxData, 13, 32).Trim();
            evtArgs.TeamName            = Encoding.GetString(RxData, 45, 32).Trim();
            evtArgs.RawData             = GetAsciiData(RxData, 85);
            // The raw text is read first, and the factory then builds the data records from it.
            evtArgs.DataItems           = ERTDListDataFactory.CreateDataRecords(evtArgs.RawData);
            OnIntListDataCommand(evtArgs);

            return retCode;
        }

        //*********************************************
        // Error Response Processing
        //*********************************************
        private ErrorCodes ProcessErrorNumber(byte[] RxData)
        {
            ErrorCodes retCode = ErrorCodes.ErtdError_OK;

            //Make sure at least we have the basic components
            if (RxData.Length < 19) return ErrorCodes.ErtdError_InvalidCommand;

            ErtdErrorArgs evtArgs   = new ErtdErrorArgs();
            evtArgs.Source          = Source;
            evtArgs.CommandID       = _CommandID;
            // Only the two-character error number at bytes 13 and 14 is reported.
            evtArgs.ErrorNumber     = GetUInt(RxData, 13, 2);

            OnErrorCommand(evtArgs);
            return retCode;
        }


        //Data Extraction Internal Functions
        #region Data Extraction

        private string GetUnicodeData(byte[] RxData, int initStart)
        {
            // Text runs from just after the first STX to the next EOT. Both searches stop three
            // bytes before the end, clear of the checksum and ETB.
            int start = FindStartOfData(RxData, initStart);

            int end = FindEndOfData(RxData, start);

            // If there is no STX, start lands at Length-3 and the result is an empty string.
            return Encoding.Unicode.GetString(RxData, start, end - start);
        }

        private string GetUtf8Data(byte[] RxData, int initStart)
        {
            int start = FindStartOfData(RxData, initStart);

            int end = FindEndOfData(RxData, start);

            // Decodes the same STX-to-EOT span as UTF-8.
            return Encoding.UTF8.GetString(RxData, start, end - start);
        }

        private string GetAsciiData(byte[] RxData, int initStart)
        {
            int start = FindStartOfData(RxData, initStart);
            
            int end = FindEndOfData(RxData, start);

            // Decodes the same STX-to-EOT span with the inherited Encoding.
            return Encoding.GetString(RxData, start, end - start);
        }

        /// <summary>
        /// Returns the index just past the first STX, searching from initialStart up to Length-4.
        /// Example: in a 30-byte frame with STX at 20, it returns 21. With no STX it returns
        /// Length-3.
        /// </summary>
        private static int FindStartOfData(byte[] RxData, int initialStart = 12)
        {
            int start = initialStart;

            for (; start < (RxData.Length - 3); start++)
            {
                if (RxData[start] == (byte)ERTD_Protocol_Formater.ErtdCtrlCodes.STX)
                {
                    start++; //Go 1 past STX  
                    break;
                }
            }
            return start;
        }

        /// <summary>
        /// Returns the index of the first EOT at or after startOffset, or Length-3 if none is
        /// found. Example: EOT at 26 after a start of 21 gives a span of 5 bytes.
        /// </summary>
        private static int FindEndOfData(byte[] RxData, int startOffset)
        {
            int end = startOffset;

            for (; end < (RxData.Length - 3); end++)
            {
                if (RxData[end] == (byte)ERTD_Protocol_Formater.ErtdCtrlCodes.EOT)
                {
                    break;
                }
            }
            return end;
        }

        #endregion

		/// <summary>
		/// Two processors are equal only if their last command IDs match and base.Equals also
		/// accepts them.
		/// </summary>
		public override bool Equals(object obj)
		{
			var proc = obj as ERTD_Protocol_Processor;
			if (proc == null)
				return false;

			if (_CommandID != proc._CommandID)
				return false;
	
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Returns the last command ID, so processors that compare equal always share a hash.
			// The hash changes as packets arrive.
			return _CommandID;
		}

        // The special constructor is used to deserialize values.
        protected ERTD_Protocol_Processor(SerializationInfo info, StreamingContext context) : base(info, context) 
       { 
			if (info == null)
				throw new ArgumentNullException("info");
			// Nothing of this class is read back from info. Source, command, length checking and
			// cleanup span all restart at constructor defaults, and the buffers start empty.
			base.Source				= String.Empty;
            _ErtdCmd                = ERTD_Protocol_Formater.ErtdCmds.ErtdCmdNull;
			CheckPacketLength		= true;
			CleanupTimespan			= defaultCleanupTimespan;
	   }

        // The GetObjectData is called when serializing this object.  The
        // info parameter holds the data that needs to be populated.  The
        // context parameter specifies the context for the serialization.
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Validate the info parameter.
			if (info == null)
				throw new ArgumentNullException("info");

			// Adds nothing beyond the base data, matching the deserialization constructor, which
			// reads nothing of its own.
			base.GetObjectData(info, context);
        }

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			// The explicit interface member forwards to the public override, so both serialization
			// paths write the same data.
			GetObjectData(info, context);
		}
    }
}
