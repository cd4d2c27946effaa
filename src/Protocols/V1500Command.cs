namespace Privifen.V7000.Protocols
{
    /// <summary>
    /// The command byte that opens a V1500 frame's payload.
    /// </summary>
    public enum V1500Command : byte
    {
        /// <summary>
        /// Starts a message: the named input is set.
        /// </summary>
        RUN_MSG = 0x01,
        /// <summary>
        /// Stops a message: the named input is cleared.
        /// </summary>
        STOP_MSG = 0x02
    }
}
