/*
 * Describes one field of a fixed-width record template: name, position, width, justification
 * letter and a short sample text, read from and written to one INI section. The constructors go
 * through the property setters, which reduce justification to one of four letters and cut sample
 * text to 40 characters, while the INI load writes the backing fields directly. The offset is
 * never stored in INI, so the template reader supplies it from the running total of earlier
 * widths.
 */
using System;
using System.Globalization;
using Privifen.V7000.INI;

namespace Privifen.V7000.ITF
{
    public class V7K_ITF_Item
    {
        private string itemName;
        private int itemOffset;
        private int itemLength;
        private string itemJustify;
        private string itemSampleText;

        /// <summary>
        /// The four letters Justify is reduced to; RtdBufBuilder pads right for R, centers for C
        /// and pads left for anything else, including N.
        /// </summary>
        public const string JustifyNone = "N";
        public const string JustifyLeft = "L";
        public const string JustifyRight = "R";
        public const string JustifyCenter = "C";

        public string Name
        {
            get { return itemName; }
            private set { itemName = value; }
        }

        public int Offset
        {
            get { return itemOffset; }
 			private set { itemOffset = value; }
        }

        public int Length
        {
            get { return itemLength; }
 			private set { itemLength = value; }
        }

        public string Justify
        {
            get { return itemJustify; }
            private set 
            { 
                if (String.IsNullOrEmpty(value))
                {
                    itemJustify = JustifyNone;
                    return;
                }                
                // Only the first character matters, case-insensitively: "right" becomes R, while
                // "x" becomes N.
                switch (value.Substring(0, 1).ToUpper(CultureInfo.InvariantCulture))
                {
                    case "L":
                        itemJustify = JustifyLeft;
                        break;
                    case "C":
                        itemJustify = JustifyCenter;
                        break;
                    case "R":
                       itemJustify = JustifyRight;
                        break;
                    default:
                        itemJustify = JustifyNone;
                        break;
                }
            }
        }

        public string SampleText
        {
            get { return itemSampleText; }
            private set 
            {
                if (String.IsNullOrEmpty(value))
                {
                    itemSampleText = String.Empty;
                    return;
                }
                //sample text is for displaying in UI and cannot exceed 40 char
                if (value.Length <= 40)
                {
                    itemSampleText = value;
                }
                else
                {
                    itemSampleText = value.Substring(0, 40);
                }                
            }
        }

        public V7K_ITF_Item()
        {
            Name = String.Empty;
            Offset = 0;
            Length = 0;
            Justify = JustifyNone;
            SampleText = String.Empty;
        }

		/// <summary>
		/// Offset starts at 0; Add and AddRange copy the item into one placed after the existing
		/// items.
		/// </summary>
		public V7K_ITF_Item(string name, int length, string justify, string sampleText)
		{
			Name = name;
            Offset = 0;
            Length = length;
            Justify = justify;
            SampleText = sampleText;
		}

        public V7K_ITF_Item(string name, int offset, int length, string justify, string sampleText)
        {
            Name = name;
            Offset = offset;
            Length = length;
            Justify = justify;
            SampleText = sampleText;
        }

        /// <summary>
        /// Assigns backing fields directly, so Justify and Sample_Text keep their INI text as is,
        /// without the setters' normalising and 40-character cut.
        /// </summary>
        private void Load(IIniFile iniFile, string section)
        {
            itemName = iniFile.ReadString(section, "Name");
            itemLength = iniFile.ReadInteger(section, "Length", 0);
            itemJustify = iniFile.ReadString(section, "Justify", V7K_ITF_Item.JustifyNone);
            itemSampleText = iniFile.ReadString(section, "Sample_Text");
        }

        /// <summary>
        /// Offset comes from the caller, since the section holds only the width.
        /// </summary>
        public static V7K_ITF_Item Load(IIniFile iniFile, string section, int offset)
        {
		    V7K_ITF_Item item = new V7K_ITF_Item();
		    item.Load(iniFile, section);
            item.Offset = offset;
            return item;
        }

        /// <summary>
        /// Writes the same four keys Load reads; Offset is left out and recomputed from widths on
        /// the next load.
        /// </summary>
        public void Write(IIniFile iniFile, string section)
        {
            iniFile.Write(section, "Name", itemName);
            iniFile.Write(section, "Length", itemLength);
            iniFile.Write(section, "Justify", itemJustify);
            iniFile.Write(section, "Sample_Text", itemSampleText);
        }

        public override string ToString()
        {
            return String.Format("{0}, {1}, {2}, {3}, {4}", Name, Offset, Length, Justify, SampleText);
        }
    }
}
