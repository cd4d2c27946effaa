using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using System.IO;

namespace Privifen.V7000
{
	#region Interface Definitions: ILogger, ILogger_V1
	/// <summary>
	/// Logging interface for tracking events.
	/// </summary>
	public interface ILogger
	{

		#region Methods
		/// <summary>
		/// Write an error event to the log.
		/// </summary>
		/// <param name="message">The message to log.</param>
		void LogError(string message);

		/// <summary>
		/// Write a warning event to the log.
		/// </summary>
		/// <param name="message">The message to log.</param>
		void LogWarning(string message);

		/// <summary>
		/// Write an informational event to the log.
		/// </summary>
		/// <param name="message">The message to log.</param>
		void LogInfo(string message);

		/// <summary>
		/// Write a trace event to the log.
		/// </summary>
		/// <param name="message">The message to log.</param>
		void LogTrace(string message);
		#endregion
	}
	/// <summary>
	/// Logging interface for tracking events.
	/// </summary>
	public interface ILogger_V1 : ILogger
	{
		#region Properties
		/// <summary>
		/// The level is read and written through the logger itself. Values follow the LogLevel
		/// enum, which runs from None (0) to Trace (40) in steps of 10.
		/// </summary>
		LogLevel LogLevel { get; set; }
		#endregion
	}
	/// <summary>
	/// Defines common levels.
	/// </summary>
	public enum LogLevel : int
	{
		#region None ...
		/// <summary>
		/// No logging.
		/// </summary>
		None = 0, // NONE:			Nothing is to be logged.

		/// <summary>
		/// Error logging.
		/// </summary>
		Error = 10, // ERROR:		Only error messages are to be logged.

		/// <summary>
		/// Warning logging.
		/// </summary>
		Warning = 20, // WARNING:		Only warning messages are to be logged.

		/// <summary>
		/// Information only logging.
		/// </summary>
		Information = 30, // INFORMATION:	Only informational messages are to be logged.

		/// <summary>
		/// Logging frequently, for development and debugging.
		/// </summary>
		Trace = 40, // TRACE:		Log large amount of detailed information.
		#endregion
	}
	#endregion


	#region Enumerations
	/// <summary>
	/// The two bits combine, so VMaxConfig | SerialConfig is 3. No name has the value 0, so an
	/// empty set prints as "0".
	/// </summary>
	[Flags()]
	public enum SendSignConfigMode
	{
		VMaxConfig = 1 << 0,
		SerialConfig = 1 << 1
	}
	/// <summary>
	/// These numbers differ from LogLevel (Warning is 3 here and 20 there). A cast between the two
	/// enums maps Warning to 3, which has no LogLevel name, so convert by name or through a table.
	/// </summary>
	public enum V7DEBUG_LEVEL : int
	{
		None = 0,
		Error = 1,
		FrequentError = 2,
		Warning = 3,
		Info = 4,
		Trace = 5,
		DeepTrace = 6
	}
	/// <summary>
	/// Maximum (6) is one past the last real request (ADJUST_ASPECT_WINDOW = 5), so valid requests
	/// are NONE to 5.
	/// </summary>
	public enum V7VL_REQUEST : UInt32
	{
		NONE = 0,
		DEFAULT_ALL		= 1,
		FULL_SCREEN		= 2,
		FULL_ASPECT_VIDEO	= 3,
		ADJUST_ASPECT_VIDEO	= 4,
		ADJUST_ASPECT_WINDOW	= 5,
		Maximum			= 6,
	};
	/// <summary>
	/// Values are fixed explicitly, so reordering members does not change them, but changing a
	/// number changes what a stored or sent value means.
	/// </summary>
	public enum V7_BULB_COMPRESS_TYPE : int
	{
		NONE = 0,
		RUNLENGTH = 1,
		TOP_4 = 2,
		TOP_2 = 3,
		TOP_1 = 4,
		RLE_WORD = 5,
		VIDC = 6,
		RLE_RGB = 7,
		XOR_RLE = 8,
	}

	public enum V7_COLOR_POINTS_TYPE : int
	{
		SIGN = 0,
		SHOWN = 1
	};

	/// <summary>
	/// C# has no octal literals, so the leading zeros are ignored: LOW = 10, MED = 30, HIGH = 50.
	/// </summary>
	public enum V7_COMPRESS_TYPE : int
	{
		NONE = 0,
		LOW = 010,
		MED = 030,
		HIGH = 050,
	};

	public enum V7_CRTD_PORT : int
	{
		/// <summary>
		/// default(V7_CRTD_PORT) is COM (0), not Null, so an unset field reads as COM unless it is
		/// set to Null explicitly.
		/// </summary>
		Null = -1,
		#region COM ...
		/// <summary>
		/// Set master clock = 200000000 0 **0 0 0 0 1.
		/// </summary>
		COM = 0,
		#endregion

		#region IPX ...
		/// <summary>
		/// Set master clock = 300100100 1 0000 0 1 0 001 1.
		/// </summary>
		IPX = 1,
		#endregion

		#region UDPIP ...
		/// <summary>
		/// Set master clock = 300100200 1 0000 0 1 1 001 0.
		/// </summary>
		UDPIP = 2,
		#endregion

		#region TCPIP ...
		/// <summary>
		/// Set master clock = 300100200 1 0000 0 1 1 001 0.
		/// </summary>
		/// Make TCPIP unique otherwise changing
		/// clientport triggers a change in serverport and vice versa
		/// during auto-detection of TCPIP preview source.
		TCPIP = 3,
		#endregion
		/// <summary>
		/// Implicitly 4, one past TCPIP. Valid ports are COM through TCPIP, with Null kept outside
		/// that range.
		/// </summary>
		Maximum
	}
	/// <summary>
	/// ManualBright is 0 and ManualDim is 1 here, but V7_SIGN_DIM_MODE has them the other way
	/// round. A plain cast between the two enums therefore swaps bright and dim.
	/// </summary>
	public enum V7_DIMMING_STATE : int
	{
		#region ManualBright ...
		ManualBright = 0,
		#endregion

		#region ManualDim ...
		ManualDim = 1,
		#endregion

		#region Remote ...
		Remote = 2,
		#endregion
		/// <summary>
		/// The level numbers run opposite to the values: Manual7 = 3 and Manual0 = 10, so ManualN
		/// has the value 10 - N.
		/// </summary>
		Manual7 = 3,
		Manual6 = 4,
		Manual5 = 5,
		Manual4 = 6,
		Manual3 = 7,
		Manual2 = 8,
		Manual1 = 9,
		Manual0 = 10,
		DimValue = 11,
		/// <summary>
		/// Implicitly 12, one past DimValue (11).
		/// </summary>
		Maximum
	}
	/// <summary>
	/// Defines the possible values for Sign's 'Edition' setting.
	/// </summary>
	public enum V7_EDITION : int
	{
		#region Old = -1
		/// <summary>
		/// 'Old' is an invalid value for Sign's Edition setting. We will pretend that 'old' signs are 'None' so as to minimize workarounds in other code.
		/// </summary>
		Old = -1,
		#endregion

		#region None = 0
		/// <summary>
		/// The sign does not have a valid or known Edition setting, or else the sign is not connected.
		/// </summary>
		None = 0,
		#endregion

		#region Full = 1
		/// <summary>
		/// Sign has the 'Full' edition of sign software.
		/// </summary>
		Full = 1,
		#endregion

		#region LE = 2
		/// <summary>
		/// Sign has the 'Limited Edition' of sign software.
		/// </summary>
		LE = 1 << 1,
		#endregion

		#region VE = 4
		/// <summary>
		/// Sign has the 'Video Edition' of sign software.
		/// </summary>
		VE = 1 << 2,
		#endregion

		#region Edit = 8
		/// <summary>
		/// Sign has the 'Edit' mode.
		/// </summary>
		Edit = 1 << 3,
		#endregion
		/// <summary>
		/// Implicitly 9, one past Edit (8). It is not a combination of the editions above.
		/// </summary>
		Maximum
	}
	/// <summary>
	/// Members without an explicit value count up from the previous one. BLANK_SIGN is 0 and
	/// QUEUE_WINDOW_FIRST is 23; REQ_SERVERS is 201 and LIST_QUEUE is 206; SYNC_REQUEST is 701 and
	/// DIAGNOSTIC is 702; INT_REQ_STATS is 801 and INT_LIST_DATA is 804. Inserting a member inside
	/// a run shifts every later member of that run.
	/// </summary>
	public enum V7_ERTD_COMMANDS : int
	{
		V7_ERTD_NULL = -1,		// No command source

		/// <summary>
		/// default(V7_ERTD_COMMANDS) is BLANK_SIGN, not V7_ERTD_NULL, so an unset value means
		/// "blank the sign".
		/// </summary>
		V7_ERTD_BLANK_SIGN = 0,		// Blank sign Command 
		V7_ERTD_DIMMING,		// Immediate Dimming Value 
		V7_ERTD_START_SEQ,		// Start sequence 
		V7_ERTD_SELECT_FRAME,		// Select a single frame to Display 
		V7_ERTD_SEND_DATA,		// Connected Data Cmd Text Line 
		V7_ERTD_CAPTURE,		// Capture Current Sign Image 
		V7_ERTD_START_SCHED,		// Start a timed schedule Event 
		V7_ERTD_END_SCHED,		// Terminate an timer controlled schedule 
		V7_ERTD_BLANK_DATA,		// Clears the connected data line segment 
		V7_ERTD_START_LONG_SEQ,		// Start a sequence that queries for more data in same UDP. 
		V7_ERTD_START_LONG_SCHED,	// Start a schedule that queries for more data in same UDP. 
		V7_ERTD_CAPTURE_LONG_SEQ,	// Start a sequence to provide tokens in next UDP.
		V7_ERTD_SEND_UNICODE_DATA,	// Connected Data Cmd Text Line For UNICODE supported signs 
		V7_ERTD_OPEN_WINDOW,		// Open a window and display a message if used with V7_ERTD_SEND_DATA.
		V7_ERTD_PAUSE,			// Pause a play mode.
		V7_ERTD_RESUME,			// Resume a play mode.
		V7_ERTD_LOOP_QUEUE,		// Enter loop Queue state
		V7_ERTD_UNLOOP_QUEUE,		// Leave loop queue state
		V7_ERTD_QUEUE_SEQ,		// Queue a sequence to playback
		V7_ERTD_QUEUE_WINDOW,		// Queue a window to playback
		V7_ERTD_QUEUE_NEXT,		// Advance Queue to next item
		V7_ERTD_QUEUE_CLEAR,		// Clear the Queue.
		V7_ERTD_QUEUE_SEQ_FIRST,	// Queue a sequence to playback first
		V7_ERTD_QUEUE_WINDOW_FIRST,	// Queue a window to playback first
		V7_ERTD_TAB_SEP_DATA=101,	// Connected Data Cmd Tab separated list
		V7_ERTD_REQ_SERVERS=201,	// Request Available File Servers
		V7_ERTD_LIST_SERVERS,		// List Available File Servers
		V7_ERTD_REQ_FILES,		// Request Available Sign Files
		V7_ERTD_LIST_FILES,		// List Available Sign Files
		V7_ERTD_REQ_QUEUE,		// Request Queue contents.
		V7_ERTD_LIST_QUEUE,		// Show Queue contents.
		V7_ERTD_SYNC_REQUEST=701,	// Return status and time.
		V7_ERTD_DIAGNOSTIC,		// Status Request
		V7_ERTD_INT_REQ_STATS=801,	// International Status request
		V7_ERTD_INT_REQ_CONFIG,		// International Config request
		V7_ERTD_INT_CONFIG_DATA,	// International Config source
		V7_ERTD_INT_LIST_DATA,		// International List source
		V7_ERTD_ERROR_RESPONCE=900	// Responce Error
	};
	public enum V7_FRAME_EFFECT_STATE : int
	{
		DONE = 0,
		ENTRY_MODE,
		HOLD_MODE,
		EXIT_MODE
	};
	/// <summary>
	/// The _DTS variants are the base list plus 10 (LibraryList 0 becomes 10), and
	/// SequenceList_DTS_Frams is SequenceList plus 20.
	/// </summary>
	public enum V7_FILE_LIST_TYPE : int
	{
		LibraryList = 0,
		SequenceList = 1,
		LibraryList_DTS = 10,
		SequenceList_DTS = 11,
		SequenceList_DTS_Frams = 21
	};
	public enum V7_FILE_SERVER_TYPE : int
	{
		All = 0,
		Local_Only
	};
	/// <summary>
	/// Numbering starts at 1, so default(V7_FUNCTION_MODE) is 0 and matches no name.
	/// </summary>
	public enum V7_FUNCTION_MODE : int
	{
		Play = 1,
		Queue = 2,
		DefaultSequence = 3,
		ValidateSequence = 4
	};
	public enum V7_MONOCHROME_COLOR
	{
		#region White ...
		White = 0,
		#endregion

		#region Red ...
		Red = 1,
		#endregion

		#region Green ...
		Green = 2,
		#endregion

		#region Blue ...
		Blue = 3,
		#endregion

		#region Yellow ...
		Yellow = 4
		#endregion
	}
	/// <summary>
	/// Defines the possible values for Sign's 'Output Orientation' setting.
	/// </summary>
	public enum V7_OUTPUT_ORIENTATION : int
	{
		#region Vertical = 0
		/// <summary>
		/// Value parsed from configuration as c-mode bit 27 = 0.
		/// </summary>
		Vertical = 0,
		#endregion

		#region Horizontal = 1
		/// <summary>
		/// Value parsed from configuration as c-mode bit 27 = 1.
		/// </summary>
		Horizontal = 1,
		#endregion

		/// <summary>
		/// Custom_ComboBoxIndex is 3 and Custom is 99. Values 4 to 98 have no name, and Maximum
		/// (100) is one past Custom.
		/// </summary>
		Quad_2x2 = 2,

		#region PresetCustom_ :: 
		Custom_ComboBoxIndex = 3,
		#endregion

		#region Custom = 99
		/// <summary>
		/// Uninitialized or unmatched value determined from configuration, or value assigned by code elsewhere in program indicating a 3rd Party Sign Controller.
		/// </summary>
		Custom = 99,
		#endregion
		Maximum = 100
	}
	/// <summary>
	/// Defines the possible values for Sign's 'Pixel Technology' setting.
	/// </summary>
	public enum V7_PIXEL_TECH : int
	{
		/// <summary>
		/// Minimum has the same value as Incandescent (1). Valid values are Minimum up to Maximum -
		/// 1, which is 1 to 3; 0 has no name.
		/// </summary>
		Minimum = 1,

		#region Incandescent = 1
		/// <summary>
		/// Value parsed from configuration as c-mode bit 30 = 0.
		/// </summary>
		Incandescent = 1,
		#endregion

		#region Reflective = 2
		/// <summary>
		/// Value parsed from configuration as c-mode bit 30 = 0 && bit 27 = 0.
		/// </summary>
		Reflective = 2,
		#endregion

		#region LED = 3
		/// <summary>
		/// Value parsed from configuration as c-mode bit 30 = 1 or bit 27 = 1.
		/// </summary>
		LED = 3,
		#endregion
		Maximum = 4
	}
	public enum V7_PLAY_SEQ_MODE : int
	{
		Null = 0,

		Continuous = 1,		// Run continuously until told otherwise
		SingleStep = 2,		// Only play a sequences next frame one time.
		SelectedFrame = 3,	// Only display a specific frame
		NumberOfTimes = 4,	// Play all frames several times
		Stop = 5,		// Stop current mode and Stop all frames on sign
		Blank = 6,		// Clear all frames from sign
		LiveVideo = 7,		// Display last video frame
		ShowFrame = 8,		// Show a still frame.
		NextQueueItem = 9,	// Move next in the queue to display
		CalibrationData = 10,	// Calibrate the sign with current 1D color array
		CalibrationFile = 11,	// Calibrate the sign with a 1D color array from file
		SendSignConfig = 12,	// Send the sign configuration data
		Pause = 13,		// Hold Current Play mode
		Resume = 14,		// Resume Play if in Pause mode
		LoopQueue = 15,		// Loop Queue back to start
		UnloopQueue = 16,	// Leave Loop Queue when done
		/// <summary>
		/// Implicitly 17, one past UnloopQueue (16).
		/// </summary>
		Maximum
	}
	/// <summary>
	/// Defines the possible values for Sign's DDP-2000 'Driver Mode' setting.
	/// </summary>
	public enum V7_RTD_PROTOCOL
	{
		#region STANDARD ...
		//Standard Data       Standard Protocol
		//Connected Data      Standard Protocol

		//Program Clock       Standard Protocol
		//Sound Source        Standard Protocol
		//String 1 - 12       Standard Protocol
		//Inquiries           Standard Protocol
		//Request Queue       Standard Protocol
		//Request Sequence    Standard Protocol
		//Request RTD Receivers Standard Protocol
		STANDARD = 0,
		#endregion

		#region ENHANCED ...
		//Standard Data       *** No RTD Data Received Here ***
		//Connected Data      Enhanced Protocol

		//Connected Data      Enhanced Protocol
		//Program Clock       Enhanced Protocol
		//Sound Source        Enhanced Protocol
		//String 1 - 12       Enhanced Protocol
		//Inquiries           Enhanced Protocol
		//Request Queue       Enhanced Protocol
		//Request Sequence    Enhanced Protocol
		//Request RTD Receivers Enhanced Protocol
		ENHANCED,
		#endregion

		#region CHYRON ...
		//*** No Standard Data ***
		//Connected Data      Chyron Protocol
		//Program Clock       Chyron Protocol
		CHYRON,
		#endregion

		#region DATAVIEW ...
		//*** No Standard Data ***
		//Connected Data      Dataview Protocol
		//Hash Commands       Dataview Protocol
		//Program Clock       Dataview Protocol
		//String 1 - 12       Dataview protocol
		DATAVIEW,
		#endregion

		#region SONY_ODETICS ...
		//*** No Standard Data ***
		//Connected Data      Sony Odetics Protocol
		//Program Clock       Sony Odetics Protocol
		SONY_ODETICS,
		#endregion

		#region VDCP ...
		//*** No Standard Data ***
		//String 1 - 12       VDCP Data Format #1
		VDCP,
		#endregion

		#region CUSTOM ...
		//Standard Data       Based On Symbol Selection Values
		//Connected Data      Custom Protocol
		//Connected Data      Custom Protocol
		//Program Clock       Custom Protocol
		//Sound Source        Custom Protocol
		//String 1 - 12       Custom Protocol
		CUSTOM,
		#endregion
		/// <summary>
		/// Implicitly 7: STANDARD is 0 and CUSTOM is 6.
		/// </summary>
		PROTOCOL_MAX
	};
	/// <summary>
	/// Defines the possible values for Sign's DDP-2000 'Driver Port' setting.
	/// </summary>
	public enum V7_RTD_SOURCE
	{
		NONE = 0,		// Default
		COM = 1,
		IPX = 2,
		FILE = 3,
		PIPE = 4,
		OTHER = 5,
		UDPIP = 6,
		/// <summary>
		/// Implicitly 7, so SOURCE_MAX is 8.
		/// </summary>
		TCPIP,
		SOURCE_MAX
	};
	/// <summary>
	/// Defines the possible values for Sign's 'Sign Colors' setting.
	/// </summary>
	public enum V7_SIGN_COLOR
	{
		/// <summary>
		/// Minimum has the same value as Monochrome. Because of the alias, ToString() on 0 may
		/// return either name.
		/// </summary>
		Minimum = 0,

		#region Monochrome = 0
		/// <summary>
		/// One pixel per word, single upper 16 bit field, 'Sign Colors' as 'Monochrome'.
		/// </summary>
		Monochrome = 0,
		#endregion

		#region QuadColor = 1
		/// <summary>
		/// Two pixel per word, lower fld= pixel 1 upper fld=pixel 2; Each pixel has 8bits = v1000 legacy 4 color (monochrome, red, yellow, green).
		/// </summary>
		QuadColor,
		#endregion

		#region TriColor = 2
		/// <summary>
		/// One pixel per word, single upper 16 bit field, 'Sign Colors' as 'Tri Colors'.
		/// </summary>
		TriColor,
		#endregion

		#region Quad256Color = 3
		/// <summary>
		/// 1 pixel with 2 words, lower field = quad red, upper field = quad green.
		/// Each pixel has an 8-bit RGB dac (256 colors)
		/// </summary>
		Quad256Color,
		#endregion

		#region Mono256Color = 4
		/// <summary>
		/// Two words per pixel.  Lower field is mono indicator other is intensity.
		/// </summary>
		Mono256Color,
		#endregion

		#region Quad64KColor = 5
		/// <summary>
		/// 2 pixels per word, lower fld= pixel 1 red-green, upper fld=pixel 2 red-green
		/// Each pixel has an 8-bit RGB dac (256 colors)
		/// </summary>
		Quad64KColor,
		#endregion

		#region Mono64KColor = 6
		/// <summary>
		/// One word per pixel.  Lower field is mono indicator other is intensity
		/// </summary>
		Mono64KColor,
		#endregion

		#region Tri256Color = 7
		/// <summary>
		/// 1 pixel with 2 words, lower field = red-green, upper field = green-blue
		/// Each pixel has an 8-bit RGB dac (256 colors)
		/// </summary>
		Tri256Color,
		#endregion

		#region Quad16MColor = 8
		/// <summary>
		/// 4 pixels with 3 words, lower two fields pixel 1/red pixel 2/red, second word pixel1/green pixel2/gr, 3rd word pixel1/blue pix2/bl
		/// </summary>
		Quad16MColor,
		#endregion

		#region RGB64Color = 9
		/// <summary>
		/// 3 pixel words, lower fld= pixel 1 , upper fld=pixel 2; and other pixel in third word
		/// upper red bit MSB, 1 secondary bit and lower function bit for each output
		/// </summary>
		RGB64Color,
		#endregion

		#region RGB4KColor = 10
		/// <summary>
		/// Upper 4 bits of each field, red, green, blue.  Lower 4 bits = luminance.
		/// </summary>
		RGB4KColor,
		#endregion

		#region RGB16MColor = 11
		/// <summary>
		/// 1 pixel per 3 words, 8 bits per color, lowest byte red, msb blue
		/// </summary>
		RGB16MColor,
		#endregion

		#region Mono16MColor = 12
		/// <summary>
		/// 1 pixel per 3 words, 8 bits per color, lowest byte red, msb blue
		/// </summary>
		Mono16MColor,
		#endregion

		#region RGB32KDibColor = 13
		//Double word, uppper 16 bits= dot 0 of pixel, Lower 16 bits = dot 1
		//Each dot is 5/5/5/1: R/G/B/Function.  All pixels are composite
		RGB32KDibColor,
		#endregion

		#region RGB16MDibColor = 14
		//*** PIXEL COLOR Undefined in DOC SOT 920-0184 ***
		RGB16MDibColor,
		#endregion

		#region RGB1BDibColor = 15
		//bit flavor
		//*** PIXEL COLOR Undefined in DOC SOT 920-0184 ***
		RGB1BDibColor,
		#endregion

		#region RGB16MDibColorAlpha = 16
		//true color with alpha
		//32 bit, t tttt ttt T -> Tdd R.R RRR -> rrr R.R RRR -> msb ddd d
		// T -> Alpha value (through color) t -> trans color d -> color (r, g, b)
		RGB16MDibColorAlpha,
		#endregion

		#region RGB64KDibColor = 17
		//16 bit 5 6 5
		RGB64KDibColor,
		#endregion

		#region Mono256DibColor = 18
		//color index or 8 bit mono, intensity
		Mono256DibColor,
		#endregion

		#region YCbCr422Color = 19
		/// <summary>
		/// Implicitly 19, so Maximum is 20, one past the last format.
		/// </summary>
		YCbCr422Color,
		#endregion
		Maximum
	};
	/// <summary>
	/// Defines the possible values for Sign's 'Dimming Mode' setting.
	/// </summary>
	public enum V7_SIGN_DIM_MODE : int
	{
		/// <summary>
		/// V1000 setting 'ManualDim' = static dimming to a manual value
		/// </summary>
		ManualDim = 0,

		/// <summary>
		/// V1000 setting 'Bright' = static dimming to "bright" value
		/// </summary>
		ManualBright = 1,

		#region PhotocellDirect ...
		/// <summary>
		/// Photocell as direct control:
		/// Sign power is completely controlled by the photocell.
		/// What the photocell reads, is the dimming level.
		/// 
		/// New dimming property address
		/// Mscc 10c0.01.0101.0000FFFE
		/// </summary>
		PhotocellDirect,
		#endregion

		#region PhotocellRemote ...
		/// <summary>
		/// Photocell as remote control:
		/// The photocell layer is considered a master layer.
		/// Any dimming value supplied will act as a percentage of total power output.
		/// i.e.:  If we were at a percentage of 50% for our dimming layer, and the photocell yieled
		/// a power output of 70%, the combination would be 70% of 50%, or 35%.
		/// </summary>
		PhotocellRemote,
		#endregion

		#region Scheduled ...
		/// <summary>
		/// Scheduled dimming mode uses the 'Solar' component of the 'Schedule' information to determine the dimming value to be set on the VP7000.
		/// </summary>
		Scheduled,
		#endregion
		//VMax compatibility:
		Manual,
		/// <summary>
		/// Implicitly 6. Manual is 5, and the members before it are PhotocellDirect 2,
		/// PhotocellRemote 3 and Scheduled 4.
		/// </summary>
		Astronomical,
		/// <summary>
		/// Implicitly 7.
		/// </summary>
		Maximum
	};
	/// <summary>
	/// Defines the possible values for Sign's 'Gamma Correction' setting.
	/// </summary>
	public enum V7_SIGN_GAMMA_MODE
	{
		#region Disabled ...
		/// <summary>
		/// Implicitly 0, so default(V7_SIGN_GAMMA_MODE) is Disabled. The members after it count up
		/// to PointsDimming = 4.
		/// </summary>
		Disabled,
		#endregion
		Manual,
		Dimming,
		PointsManual,
		PointsDimming,
	};
	/// <summary>
	/// Defines the possible values for Sign's DDP-2000 'Sign Output Port' setting.
	/// </summary>
	public enum V7_TXD_OUTPUT
	{
		NONE = 0,		// Not enabled
		COM = 1,
		IPX = 2,
		RTD = 3,		// Output based on RTD input
		UDPIP = 4,
		/// <summary>
		/// Implicitly 5.
		/// </summary>
		TCPIP,		// Use the incoming Source for Output as well.
	};
	/// <summary>
	/// Defines the possible values for Sign's DDP-2000 'Sign Output Port' setting.
	/// </summary>
	public enum V7_TXD_PROTOCOL
	{
		#region None ...
		/// <summary>
		/// Not enabled
		/// </summary>
		NONE = 0,
		#endregion
		/// <summary>
		/// Implicitly 1. STANDARD is 2, ENHANCED is 3 and CRLF is 4.
		/// </summary>
		SOUND_BURST,

		#region Standard ...
		/// <summary>
		/// Use A standard protocol for data output: HearBeat|SourceType|data,data,data......
		/// </summary>
		STANDARD,
		#endregion

		#region Enhanced ...
		/// <summary>
		/// Use An Enhanced protocol for data output: HearBeat|SourceName|HanlderName|data,data,data......
		/// </summary>
		ENHANCED,
		#endregion

		#region Unknown ...
		/// <summary>
		/// Udefined CrLf: HearBeat|SourceType|11|||data,data,data......
		/// </summary>
		CRLF
		#endregion
	};
	/// <summary>
	/// Defines the possible values for Sign's DDP-2000 'Deinterlacing Mode' setting.
	/// </summary>
	public enum V7_VLINK_DEINT_MODE
	{
		DEINT_MODE_NA = -1,
		DEINT_MODE_STATIC_MESH = 1,
		DEINT_MODE_2_FIELD = 2,
		DEINT_MODE_3_FIELD = 3,
		/// <summary>
		/// Unlike the Maximum members elsewhere, this is the last valid value itself (an alias of
		/// DEINT_MODE_3_FIELD), so range checks must include it. The value 0 has no name.
		/// </summary>
		DEINT_MODE_MAX = 3
	};
	/// <summary>
	/// Defines the possible values for Sign's DDP-2000 'Frame Rate' setting.
	/// </summary>
	public enum V7_VLINK_FRM_MODE
	{
		FRM_MODE_NA = -1,
		FRM_MODE_30FPS_SYNC = 1,
		FRM_MODE_60FPS_SYNC = 2,
		FRM_MODE_ADJUST_EXT_SYNC = 3,
		FRM_MODE_ADJUST_FREE = 4,
		FRM_MODE_30FPS_COMPAT = 5,
		FRM_MODE_60FPS_COMPAT = 6,
		/// <summary>
		/// An alias of FRM_MODE_60FPS_COMPAT, so it is an inclusive upper bound. The value 0 has no
		/// name.
		/// </summary>
		FRM_MODE_MAX = 6
	};
	/// <summary>
	/// Defines the possible values for Sign's DDP-2000 'Video Input Port' setting.
	/// </summary>
	public enum V7_VLINK_INPUT : uint
	{
		/// <summary>
		/// Values are implicit positions from 0 (Composite4 is 5, DVI2 is 19, Maximum is 20). The
		/// position is not the hardware code in V7_VLINK_INPUT_CODE; for example, Composite4 is 5
		/// here but COMP4 is 4 there, so convert by name or through a table.
		/// </summary>
		Composite1,
		Composite2,
		Composite3,
		SVideo1,
		SVideo2,
		Composite4,
		Component1,
		VGA1,
		SDI1,
		SDI2,
		SDI3,
		SVideo3,
		SVideo4,
		Component2,
		Component3,
		Component4,
		DVI1,
		SDI4,
		VGA2,
		DVI2,
		Maximum
	};
	public enum V7_VLINK_INPUT_CODE : UInt32
	{
		/// <summary>
		/// The leading zeros are decimal. The tens digit gives the connector kind (0 composite, 1
		/// S-Video, 2 component, 3 VGA, 4 SDI, 5 DVI) and the units digit gives the connector
		/// number, so SDI3 is 43.
		/// </summary>
		None = 00,
		COMP1 = 01,
		COMP2 = 02,
		COMP3 = 03,
		COMP4 = 04,
		SVID1 = 11,
		SVID2 = 12,
		SVID3 = 13,
		SVID4 = 14,
		COMPONENT1 = 21,
		COMPONENT2 = 22,
		COMPONENT3 = 23,
		COMPONENT4 = 24,
		VGA1 = 31,
		VGA2 = 32,
		SDI1 = 41,
		SDI2 = 42,
		SDI3 = 43,
		SDI4 = 44,
		DVI1 = 51,
		DVI2 = 52
	};
	public enum V7_VLINK_SOURCE : uint
	{
		VENUS,
		VIDEO,
		WINDOWED,
		OVERLAYED,
		CHROMA,
		/// <summary>
		/// An alias of CHROMA (4), so it is an inclusive upper bound.
		/// </summary>
		MAX = CHROMA
	}
	public enum V7_VLINK_TIME_CONST_MODE : byte
	{
		/// <summary>
		/// Each value is the ASCII code of its letter: TV is 84 and Video is 86.
		/// </summary>
		TV = (byte)'T',
		Video = (byte)'V'
	}
	/// <summary>
	/// Defines the possible values for Sign's 'vLink Type' property.
	/// </summary>
	public enum V7_VLINK_TYPE : int
	{
		VL_NONE = 0,
		VL_UNKNOWN = 1,
		VL_1000 = 1000,
		VL_2000 = 2000,
		VL_2500 = 2500,
		VL_3000 = 3000,
		VL_3500_SDI = 3500,
		/// <summary>
		/// The variants are the base model number plus 10: 3500 SDI and 3510 VGA, 4000 HD and 4010
		/// DVI.
		/// </summary>
		VL_3500_VGA = 3510,
		VL_4000_HD = 4000,
		VL_4000_DVI = 4010,
		VIP_4400 = 4400,
		VL_4500 = 4500,
		VL_4750 = 4750
	}
	public enum V7_VLINK_VIDEO_FMT : UInt32
	{
		/// <summary>
		/// AUTO is 0, so default(V7_VLINK_VIDEO_FMT) is AUTO. Maximum is 10.
		/// </summary>
		AUTO,
		NTSC,
		PAL,
		SECAM,
		VGA,
		SVGA,			// 640x480 to 2048x1536
		XGA,
		SXGA,
		UXGA,
		WXGA,
		Maximum
	};
	public enum V7_VLINK_ZORDER_CMD : UInt32
	{
		SET,
		TOP,
		BOTTOM,
		UP,
		DOWN,
		/// <summary>
		/// An alias of DOWN (4), so it is an inclusive upper bound.
		/// </summary>
		MAX = DOWN
	}
	/// <summary>
	/// Defines the possible options for hiding/showing the various windows.
	/// </summary>
	/// <remarks>Flags enables value bits to be combined.</remarks>
	[Flags()]
	public enum V7_WINDOW_MODE
	{
		#region None ...
		/// <summary>
		/// No windows should be displayed on the sign.
		/// </summary>
		None = -1,
		#endregion

		#region Copy ...
		/// <summary>
		/// Windows should be displayed 'Copy' mode.
		/// </summary>
		Copy,
		#endregion

		#region Overlay ...
		/// <summary>
		/// Windows should be displayed 'Overlay' mode.
		/// </summary>
		Overlay,
		#endregion

		#region Outline ...
		/// <summary>
		/// Windows should be displayed 'Outline' mode.
		/// </summary>
		Outline,
		#endregion

		/// <summary>
		/// The values are numeric: None is -1 (all bits set), Copy is 0 (and so also the default),
		/// Overlay is 1, Outline is 2 and Maximum is 3. Maximum therefore equals Overlay | Outline,
		/// and HasFlag(Copy) is always true.
		/// </summary>
		Maximum
	};
	#endregion
}
