namespace Privifen.V7000.INI
{
    /// <summary>
    /// Reads and writes the [Section] Key=Value lines of an INI file.
    /// </summary>
    public interface IIniFile
    {
        /// <summary>
        /// The file that is read and written.
        /// </summary>
        string Filename { get; set; }

        /// <summary>
        /// Reads a value; "" when the key is missing.
        /// </summary>
        string ReadString(string section, string key);

        /// <summary>
        /// Reads a value; defaultValue when the key is missing.
        /// </summary>
        string ReadString(string section, string key, string defaultValue);

        /// <summary>
        /// Reads a whole number; 0 when the key is missing or not a number.
        /// </summary>
        int ReadInteger(string section, string key);

        /// <summary>
        /// Reads a whole number; defaultValue when the key is missing or not a number.
        /// </summary>
        int ReadInteger(string section, string key, int defaultValue);

        /// <summary>
        /// Writes a value at once; a null value removes the key.
        /// </summary>
        void Write(string section, string key, string value);

        /// <summary>
        /// Writes a whole number at once.
        /// </summary>
        void Write(string section, string key, int value);
    }
}
