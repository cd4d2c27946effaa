/*
 * Builds framed command packets for an MDP sign. Text, ASCII data and dimming requests become a
 * payload that FormatMdpData wraps with a 0x55 0xAA preamble, address, length, tag command and two
 * checksums. Text sends first derive a control byte from the current dimming level and the buffer
 * and update choices. Every send and dimming call advances the shared tag command through
 * UpdateTagCmd. The dimming methods change dimmingLevel and autoDimming, which later text sends
 * read. Only those two settings and the tag command are carried through serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// Formats data to be sent by a MDP sign  
    /// </summary>
    [System.Serializable]
    public class Mdp_Protocol_Formatter : Base_Protocol_Formatter, ISerializable
    {
        /// <summary>
        /// Maps upper-case letters, digits and space to the byte pattern sent for each;
        /// EncodeString sends characters missing from it as 0x00.
        /// </summary>
        [System.NonSerialized]
        static Dictionary<char, byte> lookupTable;

        static byte[] lookupBCD;

        #region Members
        /// <summary>
        /// Index into the intensity table used for every control byte. Values 0 to 15 are valid,
        /// and anything else encodes as 0.
        /// </summary>
        private int dimmingLevel = 15;
        private bool autoDimming = false;

        /// <summary>
        /// Tag command byte sent in each packet. UpdateTagCmd changes it before every packet is
        /// built, so it is state shared across calls.
        /// </summary>
        private byte tagCmd = 0x05;
        #endregion

        #region Constructors
        static Mdp_Protocol_Formatter()
        {
            lookupTable = new Dictionary<char, byte>();
            lookupBCD = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x10, 0x11, 0x12, 0x13, 0x14, 
                                    0x15, 0x16, 0x17, 0x18, 0x19, 0x20, 0x21, 0x22, 0x23, 0x24, 0x25, 0x26, 0x27, 0x28, 0x29, 
                                    0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x40, 0x41, 0x42, 0x43, 0x44, 
                                    0x45, 0x46, 0x47, 0x48, 0x49, 0x50, 0x51, 0x52, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59
                                   };

            lookupTable.Add(' ', 0x00);

            lookupTable.Add('0', 0x3F);
            lookupTable.Add('1', 0x06);
            lookupTable.Add('2', 0x5B);
            lookupTable.Add('3', 0x4F);
            lookupTable.Add('4', 0x66);

            lookupTable.Add('5', 0x6D);
            lookupTable.Add('6', 0x7D);
            lookupTable.Add('7', 0x07);
            lookupTable.Add('8', 0x7F);
            lookupTable.Add('9', 0x67);

            lookupTable.Add('A', 0x77);
            lookupTable.Add('B', 0x7C);
            lookupTable.Add('C', 0x39);
            lookupTable.Add('D', 0x5E);
            lookupTable.Add('E', 0x79);

            lookupTable.Add('F', 0x71);
            lookupTable.Add('H', 0x76);
            lookupTable.Add('I', 0x06);
            lookupTable.Add('J', 0x0E);
            lookupTable.Add('L', 0x38);

            lookupTable.Add('N', 0x37);
            lookupTable.Add('O', 0x3F);
            lookupTable.Add('P', 0x73);
            lookupTable.Add('R', 0x50);
            lookupTable.Add('S', 0x6d); // Set to match 5

            lookupTable.Add('T', 0x78);
            lookupTable.Add('U', 0x3E);
            lookupTable.Add('Y', 0x6E);
        }

        public Mdp_Protocol_Formatter()
            : base()
        { }
        #endregion

        #region Properties

        public int DimmingLevel
        {
            get
            {
                return dimmingLevel;
            }
            set
            {
                this.dimmingLevel = value;
            }
        }

        public bool AutoDimming
        {
            get
            {
                return autoDimming;
            }
            set
            {
                this.autoDimming = value;
            }
        }

        public byte TagCmd
        {
            get { return tagCmd; }
            set { tagCmd = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// create the byte array to send a MDP command
        /// <para>
        /// [00] 0x55
        /// [01] 0xAA
        /// [02] Address
        /// [03] Length
        /// [04] Tag command
        /// [05] Header Checksum
        /// [06] Data (0 to 255)
        /// [06 + Length] Data Checksum
        /// </para>
        /// </summary>
        /// <param name="TagCmd">Protocol Command Tag to pass to sign</param>
        /// <param name="Address">Address of the sign: 0x80 to 0x9F</param>
        /// <param name="data">any data that you want to send</param>
        public static byte[] FormatMdpData(byte Address, byte TagCmd, byte[] data)
        {
            // The header is six bytes. Data, when present, adds its own bytes plus one checksum
            // byte, so 3 data bytes give a 10-byte packet.
            int size = 6;
            int data_length = 0;
            if (data != null && data.Length != 0)
            {
                data_length = data.Length;
                size += data_length + 1;
            }
            byte[] buffer = new byte[size];

            buffer[0] = 0x55;
            buffer[1] = 0xAA;
            buffer[2] = Address;
            // Convert.ToByte throws OverflowException for more than 255 data bytes, so callers
            // must cap payloads at 255.
            buffer[3] = System.Convert.ToByte(data_length);
            buffer[4] = TagCmd;
            //Header CheckSum Calculation
            int checksum = 0;
            // The header checksum is the negated byte sum, so bytes 0 to 5 sum to 0 mod 256. For
            // example, 0x55 + 0xAA + address 0x80 + length 0 + tag 0x05 = 0x184, and -0x184 & 0xFF
            // = 0x7C.
            for (int i = 0; i < 5; i++)
                checksum -= buffer[i];
            buffer[5] = (byte)(checksum & 0xFF);

            //Data Handling
            if (data != null && data.Length != 0)
            {
                System.Buffer.BlockCopy(data, 0, buffer, 6, data.Length);

                //Data CheckSum Calculation
                checksum = 0;
                // The payload follows the same rule: the data bytes plus their checksum sum to 0
                // mod 256.
                for (int i = 0; i < data.Length; i++)
                    checksum -= data[i];

                buffer[6 + data.Length] = (byte)(checksum & 0xFF);
            }

            return buffer;
        }

        public static bool EncodeDigit(char ch, bool hSeg, out byte digit)
        {
            digit = 0;

            // Upper-casing lets lower-case letters use the table's upper-case entries.
            ch = System.Char.ToUpper(ch);

            if (lookupTable.ContainsKey(ch))
            {
                // When hSeg is set, the high bit 0x80 is added on top of the table pattern.
                digit = (byte)(lookupTable[ch] | (hSeg ? 0x80 : 0x00));

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the table entry masked with 0x1D for levels 0 to 15, and 0 outside that range.
        /// The mask leaves bits 0x02 and 0x20 free for UpdateControlByte.
        /// </summary>
        public static byte EncodeDimmingControl(int dimmingLevel)
        {
            byte[] bIntensityTable = { 
                0x1D, //0000	Bright
                0xFF, //0001
                0xFF, //0010
                0xFF, //0011   
                0xFF, //0100	
                0xFF, //0101   
                0xFF, //0110	
                0xFF, //0111 
                0xFF, //1000	 
                0xFF, //1001	
                0xFF, //1010	
                0xFF, //1011	
                0xFF, //1100	
                0xFF, //1101	
                0xFF, //1110	
                0x00  //1111	Dim
            };

            if (dimmingLevel >= 0 && dimmingLevel < 16)
            {
                return (byte)(bIntensityTable[dimmingLevel] & 0x1D);
            }
            else
                return 0;
        }
        #endregion

        #region Prototype Functions

        /// <summary>
        /// Encodes the text as digits and formats it for the sign
        /// </summary>
        /// <param name="offset">Address of the sign</param>
        /// <returns></returns>
        public override byte[] ERTDSendData(BufferDestinations destination, UpdateMode mode, uint offset, string data)
        {
            // The offset is truncated to its low byte and used as the packet address.
            byte bOffset = (byte)offset;

            byte controlByte = this.UpdateControlByte(destination, mode);

            // Advances the tag before the packet is built, so each packet carries a new tag value.
            this.UpdateTagCmd();

            // data must not be null, because its Length is read here.
            List<byte> messageBytes = new List<byte>(data.Length + 1);
            messageBytes.Add(controlByte);
            byte[] encodedData = this.EncodeString(data);
            messageBytes.AddRange(encodedData);
            return Mdp_Protocol_Formatter.FormatMdpData(bOffset, tagCmd, messageBytes.ToArray());
        }

        /// <summary>
        /// Encodes each character of the text as a digit
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private byte[] EncodeString(string text)
        {
            //buffer for text (255 characters);
            List<byte> digits = new List<byte>(text.Length + 1);
            foreach (char c in text)
            {
                byte digit;
                bool hSeg = false;
                // hSeg is always false here, so encoded text never carries the 0x80 bit.
                if (EncodeDigit(c, hSeg, out digit))
                {
                    digits.Add(digit);
                }
                else
                {
                    // An unknown character is sent as 0x00, the same byte as a space.
                    digits.Add(0x00);
                }
                // Stops at 254 encoded digits, so with the control byte the payload is at most
                // 255 bytes, which fits the length byte in FormatMdpData.
                if (!(digits.Count < 0xFE))
                {
                    break;
                }
            }
            return digits.ToArray();
        }

        private byte UpdateControlByte(BufferDestinations destination, UpdateMode mode)
        {
            byte controlByte = EncodeDimmingControl(this.dimmingLevel);
            // Second or both buffers set 0x02, and UpdateDisplays sets 0x20. For example, level 15
            // with BothBuffers and UpdateDisplays gives 0x00 | 0x02 | 0x20 = 0x22.
            if (destination == BufferDestinations.SecondBuffer || destination == BufferDestinations.BothBuffers)
                controlByte |= 0x02;

            if (mode == UpdateMode.UpdateDisplays)
                controlByte |= 0x20;
            return controlByte;
        }

        private void UpdateTagCmd()
        {
            // Adding 16 counts up only the upper four bits and leaves the low bits untouched. In
            // C#'s default unchecked context, 0xF5 + 16 wraps to 0x05.
            this.tagCmd += 16;

            // Bit 0x02 flags automatic dimming, and the 253 mask clears it. Starting from 0x05,
            // the add gives 0x15, which becomes 0x17 with autoDimming and stays 0x15 without it.
            if (autoDimming)
                this.tagCmd |= 2;
            else
                this.tagCmd = (byte)(this.tagCmd & 253);
        }

        /// <summary>
        /// Formats the data as ASCII text for the sign
        /// </summary>
        public override byte[] ERTDSendUnicodeData(BufferDestinations destination, UpdateMode mode, uint offset, string data)
        {
            byte bOffset = (byte)offset;

            byte controlByte = this.UpdateControlByte(destination, mode);

            this.UpdateTagCmd();

            List<byte> messageBytes = new List<byte>(data.Length + 1);
            messageBytes.Add(controlByte);
            // Encoding.ASCII replaces non-ASCII characters with '?'.
            byte[] newData = Encoding.ASCII.GetBytes(data);
            foreach (byte b in newData)
            {
                messageBytes.Add(b);
                // Stops when the list, control byte included, reaches 255 bytes, the most the
                // length byte can hold.
                if (!(messageBytes.Count < 0xFF))
                {
                    break;
                }
            }
            return Mdp_Protocol_Formatter.FormatMdpData(bOffset, tagCmd, messageBytes.ToArray());
        }

        /// <summary>
        /// Sets the dimming state shared with later sends and returns a header-only packet for the
        /// sign.
        /// </summary>
        public override byte[] ERTDDimming(int sign, DimmingControl dimmingControl)
        {
            if (dimmingControl == DimmingControl.Manual)
            {
                // Manual keeps the current level and only turns automatic dimming off.
                this.autoDimming = false;
            }
            else if (dimmingControl == DimmingControl.ManualBright)
            {
                this.autoDimming = false;
                // Level 0 is the table's "Bright" end of the sign's range.
                this.dimmingLevel = 0;
            }
            else if (dimmingControl == DimmingControl.ManualDim)
            {
                this.autoDimming = false;
                this.dimmingLevel = 15;
            }
            else
            {
                // Any other control value turns automatic dimming on and keeps the level.
                this.autoDimming = true;
            }

            this.UpdateTagCmd();
            // sign is truncated to a byte address; null data gives a 6-byte packet with length 0.
            return Mdp_Protocol_Formatter.FormatMdpData((byte)sign, this.tagCmd, null);
        }

        public override byte[] ERTDDimming(int sign, DimmingControl dimmingControl, DimmingOptions options)
        {
            if (options == null)
                throw new System.ArgumentNullException("options");

            // Manual without a DimValue falls through to the final branch.
            if (dimmingControl == DimmingControl.Manual && options.DimValue.HasValue)
            {
                this.autoDimming = false;
                // Shifting right by 3 divides by 8, so a DimValue of 100 gives level 12. Values of
                // 128 or more give levels above 15, which EncodeDimmingControl encodes as 0.
                this.dimmingLevel = (options.DimValue.Value >> 3);
            }
            else if (dimmingControl == DimmingControl.PhotocellDirect)
            {
                this.autoDimming = true;
            }
            else if (dimmingControl == DimmingControl.Scheduled)
            {
                this.autoDimming = true;
            }
            else if (dimmingControl == DimmingControl.Astronomical)
            {
                this.autoDimming = true;
            }
            else
            {
                this.autoDimming = false;
                // Uses the enum member's numeric value divided by 8 as the level.
                this.dimmingLevel = (((int)dimmingControl) >> 3);
            }

            this.UpdateTagCmd();
            return Mdp_Protocol_Formatter.FormatMdpData((byte)sign, this.tagCmd, null);
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Restores only the three settings; lookupTable is static and is filled by the static
        /// constructor.
        /// </summary>
        protected Mdp_Protocol_Formatter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            this.DimmingLevel = (int)info.GetValue("DimmingLevel", typeof(int));
            this.AutoDimming = (bool)info.GetValue("AutoDimming", typeof(bool));
            this.TagCmd = (byte)info.GetValue("TagCmd", typeof(byte));
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            base.GetObjectData(info, context);

            info.AddValue("DimmingLevel", this.DimmingLevel);
            info.AddValue("AutoDimming", this.AutoDimming);
            info.AddValue("TagCmd", this.TagCmd);
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new System.ArgumentNullException("info");

            // Writes the same three values as the public GetObjectData, so the key names in both
            // must stay in step with the deserialization constructor.
            base.GetObjectData(info, context);

            info.AddValue("DimmingLevel", this.DimmingLevel);
            info.AddValue("AutoDimming", this.AutoDimming);
            info.AddValue("TagCmd", this.TagCmd);
        }
        #endregion
    }
}
