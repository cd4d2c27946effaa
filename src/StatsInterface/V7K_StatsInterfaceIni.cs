/*
 * Holds the settings of a stats interface and reads or writes them in an INI file with three
 * sections: Configuration, Formats and FieldParams. Load overwrites each Configuration value only
 * when the key is present, using the current values as defaults, and rebuilds the Formats and
 * FieldParams arrays from a Count key plus numbered entries. Save writes the same layout back, and
 * Filename selects the file both use.
 */
using System;
using System.Linq;
using System.Text;
using Privifen.V7000.INI;

namespace Privifen.V7000.StatsInterface
{
    /// <summary>
    /// Defaults that Load keeps when the Configuration section lacks a key.
    /// </summary>
    public class V7K_SII_Configuration
    {
        public string ComboBox1Label { get; set; }
        public string ComboBox2Label { get; set; }
        public string ComboBoxField { get; set; }
        public int RequestCommand { get; set; }
        
        public V7K_SII_Configuration()
        {
            ComboBox1Label = "Guest:";
            ComboBox2Label = "Home:";
            ComboBoxField = "";
            RequestCommand = 801;
        }
    }

    /// <summary>
    /// One entry of a format line; Optional fields are written wrapped in parentheses.
    /// </summary>
    public class V7K_SII_Format_Field
    {
        public string Name { get; set; }
        public bool Optional { get; set; }

        public V7K_SII_Format_Field()
        {
            Name = "";
            Optional = false;
        }
    }

    public class V7K_SII_Format
    {
        public string Name { get; set; }
        public V7K_SII_Format_Field[] Fields { get; set; }

        public V7K_SII_Format()
        {
            Name = "";
            Fields = new V7K_SII_Format_Field[0];
        }
    }

    /// <summary>
    /// One FieldParams line, stored as identifier, control size, control text and maximum length
    /// separated by commas.
    /// </summary>
    public class V7K_SII_FieldParam
    {
        public string FieldIdentifier { get; set; }
        public int ControlSize { get; set; }
        public string ControlText { get; set; }
        public int MaxFieldLength { get; set; }

        public V7K_SII_FieldParam()
        {
            FieldIdentifier = "";
            ControlSize = 0;
            ControlText = "";
            MaxFieldLength = 0;            
        }

    }

    public class V7K_StatsInterfaceIni
    {

        /// <summary>
        /// Single INI object shared by Load and Save; Filename reads and sets its file name.
        /// </summary>
        IIniFile iniFile = new IniFile();
        public string Filename
        {
            get
            {
                return iniFile.Filename;
            }
            set
            {
                iniFile.Filename = value;
            }
        }

        public string InterfaceName { get; set; }

        private const string c_Configuration = "Configuration";
        private const string c_Formats = "Formats";
        private const string c_FieldParams = "FieldParams";

        public V7K_SII_Configuration Configuration { get; set; }
        public V7K_SII_Format[] Formats { get; set; }
        public V7K_SII_FieldParam[] FieldParams { get; set; }

        public V7K_StatsInterfaceIni()
        {
            Configuration = new V7K_SII_Configuration();
            Formats = new V7K_SII_Format[0];
            FieldParams = new V7K_SII_FieldParam[0];
        }

        public void Load()
        {
            // Each read falls back to the current value, so a missing key keeps the default or the
            // value from a previous Load.
            Configuration.ComboBox1Label = iniFile.ReadString(c_Configuration, "ComboBox1Label", Configuration.ComboBox1Label);
            Configuration.ComboBox2Label = iniFile.ReadString(c_Configuration, "ComboBox2Label", Configuration.ComboBox2Label);
            Configuration.ComboBoxField = iniFile.ReadString(c_Configuration, "ComboBoxField", Configuration.ComboBoxField);
            Configuration.RequestCommand = iniFile.ReadInteger(c_Configuration, "RequestCommand", Configuration.RequestCommand);
           


            
            // Format lines are FormatN=name followed by tab-separated field names, with N counting
            // from 1 up to Count.
            int formatCount = iniFile.ReadInteger(c_Formats, "Count", 0);
            // The array is replaced, not merged, so formats beyond the new Count are dropped.
            Formats = new V7K_SII_Format[formatCount];
            for (int i = 0; i < formatCount; i++)
            {
                Formats[i] = new V7K_SII_Format();
                string formatKey = String.Format("Format{0}", i + 1);
                string[] values = iniFile.ReadString(c_Formats, formatKey).Split('\t');
                if (values.Length > 0)
                {
                    Formats[i].Name = values[0];
                    // Save writes a trailing tab, but reading drops it, so a reloaded line holds
                    // just the name and the saved fields.
                    Formats[i].Fields = new V7K_SII_Format_Field[values.Length - 1];
                    for (int j = 0; j < values.Length - 1; j++)
                    {
                        Formats[i].Fields[j] = new V7K_SII_Format_Field();
                        Formats[i].Fields[j].Name = values[j + 1];
                        // A name starting with "(" is optional; Trim strips parentheses at both
                        // ends, so "(Score)" becomes Score.
                        if (!String.IsNullOrEmpty(Formats[i].Fields[j].Name) && Formats[i].Fields[j].Name[0] == '(')
                        {
                            Formats[i].Fields[j].Optional = true;
                            Formats[i].Fields[j].Name = Formats[i].Fields[j].Name.Trim("()".ToCharArray());
                        }
                    }
                }
            }
            



            int fieldParamCount = iniFile.ReadInteger(c_FieldParams, "Count", 0);
            FieldParams = new V7K_SII_FieldParam[fieldParamCount];
            for (int i = 0; i < fieldParamCount; i++)
            {
                FieldParams[i] = new V7K_SII_FieldParam();
                string fieldName = String.Format("Field{0}", i + 1);
                string[] values = iniFile.ReadString(c_FieldParams, fieldName).Split(',');
                // A line with fewer than four comma-separated values leaves that entry at its
                // defaults, and a non-numeric size or length makes Convert.ToInt32 throw out of
                // Load, leaving later array slots null.
                if (values.Length >= 4)
                {
                    FieldParams[i].FieldIdentifier = values[0].Trim();
                    FieldParams[i].ControlSize = Convert.ToInt32(values[1].Trim());
                    // ControlText may itself hold commas, so it takes every value between the
                    // second and the last.
                    FieldParams[i].ControlText = String.Join(",", values, 2, values.Length - 3).Trim();
                    // After ControlText takes "x,y" from "A, 5, x,y, 10", the last value, 10,
                    // becomes the maximum length.
                    FieldParams[i].MaxFieldLength = Convert.ToInt32(values[values.Length - 1].Trim());
                }
            }
        }
        
        /// <summary>
        /// Writes Configuration first, then each section's Count before its numbered entries.
        /// </summary>
        public void Save()
        {
            iniFile.Write(c_Configuration, "ComboBox1Label", Configuration.ComboBox1Label);
            iniFile.Write(c_Configuration, "ComboBox2Label", Configuration.ComboBox2Label);
            iniFile.Write(c_Configuration, "ComboBoxField", Configuration.ComboBoxField);
            iniFile.Write(c_Configuration, "RequestCommand", Configuration.RequestCommand);
            
            
            
            iniFile.Write(c_Formats, "Count", Formats.Length);
            for (int i = 0; i < Formats.Length; i++)
            {
                string formatKey = String.Format("Format{0}", i + 1);
                StringBuilder strBuilder = new StringBuilder();
                // A format with no fields is written as its name alone.
                strBuilder.Append(Formats[i].Name);
                if (Formats[i].Fields.Length > 0)
                {
                    strBuilder.Append("\t");

                    for (int j = 0; j < Formats[i].Fields.Length; j++)
                    {
                        if (Formats[i].Fields[j].Optional)
                        {
                            // Parentheses mark optional fields, matching the check in Load.
                            strBuilder.Append("(" + Formats[i].Fields[j].Name + ")");
                        }
                        else
                        {
                            strBuilder.Append(Formats[i].Fields[j].Name);
                        }
                        // Each field, including the last, is followed by a tab.
                        strBuilder.Append("\t");
                    }
                }
                iniFile.Write(c_Formats, formatKey, strBuilder.ToString());
            }
            



            // Entries go out as FieldN with N from 1, matching the keys Load reads.
            iniFile.Write(c_FieldParams, "Count", FieldParams.Length);
            for (int i = 0; i < FieldParams.Length; i++)
            {
                string fieldName = String.Format("Field{0}", i + 1);
                StringBuilder strBuilder = new StringBuilder();
                strBuilder.Append(FieldParams[i].FieldIdentifier);
                strBuilder.Append(",");
                strBuilder.Append(FieldParams[i].ControlSize.ToString());
                strBuilder.Append(",");
                // ControlText is written as is; Load recovers any commas in it by taking the size
                // from the second value and the maximum length from the last.
                strBuilder.Append(FieldParams[i].ControlText);
                strBuilder.Append(",");
                strBuilder.Append(FieldParams[i].MaxFieldLength.ToString());
                iniFile.Write(c_FieldParams, fieldName, strBuilder.ToString());
            }
        }
    }
}
