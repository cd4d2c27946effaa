namespace Privifen.V7000.GPIO
{
    /// <summary>
    /// State of a general purpose input or output.
    /// </summary>
    public enum GpiState
    {
        /// <summary>
        /// No state has been seen or set yet.
        /// </summary>
        Unknown,
        /// <summary>
        /// The input is triggered, or the output is on.
        /// </summary>
        Set,
        /// <summary>
        /// The input is released, or the output is off.
        /// </summary>
        Cleared
    }
}
