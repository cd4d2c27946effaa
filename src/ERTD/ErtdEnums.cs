// The ERTD code names three enums that V7Types.cs already holds under other names.
global using DimmingControl = Privifen.V7000.V7_SIGN_DIM_MODE;
global using FileListMode = Privifen.V7000.V7_FILE_LIST_TYPE;
global using ServerMode = Privifen.V7000.V7_FILE_SERVER_TYPE;

namespace Privifen.V7000.ERTD
{
    /// <summary>
    /// How a sequence is played. The formatters write the number; the processor reads '1' and
    /// '2' as SingleStep and SelectedFrame.
    /// </summary>
    public enum DisplayModes
    {
        Continuous = 0,
        SingleStep = 1,
        SelectedFrame = 2
    }

    /// <summary>
    /// The buffer that real-time data is written to.
    /// </summary>
    public enum BufferDestinations
    {
        DisplayBuffer = 0,
        CaptureBuffer = 1,
        BothBuffers = 2,
        /// <summary>
        /// The MDP formatter's second buffer, the same as CaptureBuffer.
        /// </summary>
        SecondBuffer = CaptureBuffer
    }

    /// <summary>
    /// Whether the displays are updated once the data has arrived.
    /// </summary>
    public enum UpdateMode
    {
        DontUpdateDisplays = 0,
        UpdateDisplays = 1
    }

    /// <summary>
    /// Each value is its command letter: the processor casts the upper-cased letter's code, and
    /// the formatter writes Convert.ToChar of the value.
    /// </summary>
    public enum ErtdWindowCmds
    {
        Open = 'O',
        Close = 'C'
    }

    /// <summary>
    /// Result of processing a command. ERTDSendResponce writes the code as two digits.
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        /// Nothing was processed.
        /// </summary>
        ErtdError_None = -1,
        ErtdError_OK = 0,
        ErtdError_InvalidCommand = 99
    }

    /// <summary>
    /// State of a link's channel, raised through ERTD_Base.PortStateEvent.
    /// </summary>
    public enum ErtdPortState
    {
        Closed,
        Opening,
        Open,
        Closing,
        Error
    }

    /// <summary>
    /// Frame rate of a timecode.
    /// </summary>
    public enum FrameRates
    {
        TimeOfDay = 0
    }
}
