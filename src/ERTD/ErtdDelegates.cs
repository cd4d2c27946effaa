/*
 * Declares the handler types for the ERTD events. Each takes the sender and an argument object:
 * the link group covers raw data, activity and port-state changes, and the processor group has one
 * handler per command or reply the protocol processor reports. Subscribers must match these
 * signatures exactly.
 */
using System;

namespace Privifen.V7000.ERTD
{
    #region Link Events
    public delegate void ErtdRawDataEventHandler(object sender, ErtdRawDataArgs e);
    /// <summary>
    /// Takes plain EventArgs, so a handler learns only that activity happened and who raised it.
    /// </summary>
    public delegate void ErtdActivityEventHandler(object sender, EventArgs e);
    public delegate void ErtdPortStateEventHandler(object sender, ErtdPortStateEventArgs e);
    #endregion

    #region Protocol Processor Events
    public delegate void ErtdRawCommandEventHandler(object sender, ErtdRawCmdArgs e);
    public delegate void ErtdBlankEventHandler(object sender, ErtdBlankArgs e);
    public delegate void ErtdDimmingEventHandler(object sender, ErtdDimmingArgs e);
    public delegate void ErtdPlayFileEventHandler(object sender, ErtdPlayFileArgs e);
    public delegate void ErtdFrameEventHandler(object sender, ErtdFrameArgs e);
    public delegate void ErtdDataEventHandler(object sender, ErtdDataArgs e);
    /// <summary>
    /// The argument type is ErtdCaptureRTDArgs, not a name that matches the handler.
    /// </summary>
    public delegate void ErtdCaptureSequenceEventHandler(object sender, ErtdCaptureRTDArgs e);
    /// <summary>
    /// Schedule playback receives ErtdFileSpecArgs, the file-spec argument type.
    /// </summary>
    public delegate void ErtdPlayScheduleEventHandler(object sender, ErtdFileSpecArgs e);
    public delegate void ErtdSignEventHandler(object sender, ErtdSignArgs e);
    public delegate void ErtdBlankDataEventHandler(object sender, ErtdBlankRtdDataArgs e);
    public delegate void ErtdWindowEventHandler(object sender, ErtdWindowArgs e);
    public delegate void ErtdQueueFileEventHandler(object sender, ErtdQueueFileArgs e);
    public delegate void ErtdQueueWindowEventHandler(object sender, ErtdQueueWindowArgs e);
    public delegate void ErtdTimecodeEventHandler(object sender, ErtdTimecodeArgs e);
    public delegate void ErtdRequestServersEventHandler(object sender, ErtdRequestServersArgs e);
    public delegate void ErtdListServersEventHandler(object sender, ErtdListServersArgs e);
    public delegate void ErtdRequestFilesEventHandler(object sender, ErtdRequestFilesArgs e);
    public delegate void ErtdListFilesEventHandler(object sender, ErtdListFilesArgs e);
    public delegate void ErtdListQueueEventHandler(object sender, ErtdListQueueArgs e);
    public delegate void ErtdSyncRequestEventHandler(object sender, ErtdSyncRequestArgs e);
    /// <summary>
    /// These four argument types are spelled with an upper-case ERTD prefix, unlike the Ertd
    /// handler names, and must be referenced as written.
    /// </summary>
    public delegate void ErtdIntRequestStatsEventHandler(object sender, ERTDIntRequestStatsArgs e);
    public delegate void ErtdIntRequestConfigEventHandler(object sender, ERTDIntRequestConfigArgs e);
    public delegate void ErtdIntConfigDataEventHandler(object sender, ERTDIntConfigDataArgs e);
    public delegate void ErtdIntListDataEventHandler(object sender, ERTDIntListDataArgs e);
    public delegate void ErtdErrorEventHandler(object sender, ErtdErrorArgs e);
    #endregion
}
