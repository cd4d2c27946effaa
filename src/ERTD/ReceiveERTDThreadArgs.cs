/*
 * Carries a slice of a byte buffer, marked by a start index and a count, together with an
 * ERTD_Base, a source string and a tag object. It also renders the source and that slice as
 * readable text. All fields are settable both through the constructor and through properties.
 */
using System;
using System.Text;

namespace Privifen.V7000.ERTD
    {
    public class ReceiveERTDThreadArgs
        {
        ERTD_Base ertdBase;
        byte[] ertdBuffer;
        int start;
        int count;
        string source;
        object tag;

        public ERTD_Base ErtdBase { get { return ertdBase; } set { ertdBase = value; } }
        public byte[] ErtdBuffer { get { return ertdBuffer; } set { ertdBuffer = value; } }
        public int Start { get { return start; } set { start = value; } }
        public int Count { get { return count; } set { count = value; } }
        public string Source { get { return source; } set { source = value; } }
        public object Tag { get { return tag; } set { tag = value; } }

        public ReceiveERTDThreadArgs() { }
        public ReceiveERTDThreadArgs(ERTD_Base ertd, byte[] ertdBuffer, int start, int count, string source, object tag)
            {
            ertdBase = ertd;
            this.ertdBuffer = ertdBuffer;
            this.start = start;
            this.count = count;
            this.source = source;
            this.tag = tag;
            }

        public override string ToString()
            {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Source='{0}' Buffer=", source);
            int printed = 0;

            // Walks the slice from Start up to Start+Count, exclusive; with Count zero the text
            // ends at "Buffer=".
            for (int i = Start; i < Start + Count; i++)
                {
                sb.Append(ErtdBuffer[i].ToString());
                sb.Append(" ");
                // The limit is tested after each value is appended, so a 40-byte slice prints 33
                // values and then "...".
                if (++printed > 32)
                    {
                    sb.Append("...");
                    break;
                    }
                }

            // Drops the space left after the last value when the slice fits without the ellipsis.
            return sb.ToString().TrimEnd(' ');
            }
        }
    }
