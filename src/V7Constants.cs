using System;

namespace Privifen.V7000
{
	/// <summary>
	/// Constants used by V7000 components.
	/// </summary>
	public static class V7Constants
	{
		/// <summary>
		/// Default username used by V7 components.
		/// </summary>
		public static string DefaultUserName
		{
			// This is a static, settable value shared by every caller in the process. A change
			// made by one component is seen by all the others.
			get { return defaultUserName; }
			set { defaultUserName = value; }
		}
		/// <summary>
		/// Default password used by V7 components.
		/// </summary>
		public static string DefaultPassword
		{
			get { return defaultPassword; }
			set { defaultPassword = value; }
		}
		
		/// <summary>
		/// Internal username used for logging into comm directory
		/// </summary>
		private static string defaultUserName = ".\\V7000";
		/// <summary>
		/// Internal password used for logging into comm directory
		/// </summary>
		private static string defaultPassword = "<DEFAULT_PASSWORD>";
		
		/// <summary>
		/// Maximum number of direct signs
		/// </summary>
		public const int MaximumDirectSigns = 24;

		/// <summary>
		/// Theoretical maximum rows of a V7 Sign.
		/// </summary>
		public const int MaximumRows = 2048;

		/// <summary>
		/// Theoretical maximum columns of a V7 Sign.
		/// </summary>
		public const int MaximumCols = 65536;

		/// <summary>
		/// Maximum rows supported by a V7 LE controller.
		/// </summary>
		public const int MaximumLERows = 128;

		/// <summary>
		/// Maximum columns supported by a V7 LE controller.
		/// </summary>
		public const int MaximumLEColumns = 512;

		/// <summary>
		/// Minimum rows for a V7 sign.
		/// </summary>
		public const int MinimumRows = 7;

		/// <summary>
		/// Minimum columns for a V7 sign.
		/// </summary>
		public const int MinimumColumns = 16;

		/// <summary>
		/// Base DIB sign rows.
		/// </summary>
		public const int BaseDIBRows = 1;

		/// <summary>
		/// Base DIB sign columns.
		/// </summary>
		public const int BaseDIBColumns = 4;

		/// <summary>
		/// Base paged sign rows.
		/// </summary>
		public const int BasePagedRows = 2;

		/// <summary>
		/// Base paged sign columns.
		/// </summary>
		public const int BasePagedColumns = 4;

		/// <summary>
		/// Base full color quad window rows.
		/// </summary>
		public const int BaseQuadWindowRows = 2;

		/// <summary>
		/// Base paged window columns
		/// </summary>
		public const int BasePagedWindowColumns = 8;

		/// <summary>
		/// Maximum pages in a sign.
		/// </summary>
		public const int MaximumPages = 32;

		/// <summary>
		/// Maximum number of pixels in a sign.
		/// </summary>
		public const int MaximumPixels = (8 * 1024 * 1024);

		/// <summary>
		/// Maximum bulb size of a V7 sign.
		/// </summary>
		public const int MaximumBulbSize = (32 * 1024 * 1024);

		/// <summary>
		/// The maximum number of frames a V7 sign can support.
		/// </summary>
		public const int MaximumFrames = 5000;

		/// <summary>
		/// The maximum number of sign windows.
		/// </summary>
		public const int MaximumSignWindows = 32;

		/// <summary>
		/// Maximum V7 message data fonts.
		/// </summary>
		public const int MaximumData_Fonts = 16;

		/// <summary>
		/// Maximum include depth.
		/// </summary>
		public const int MaximumInclude_Depth = 8;

		/// <summary>
		/// The maximum length of a valid sign label.
		/// </summary>
		public const int MaximumSignNameLength = 64;

		/// <summary>
		/// The maximum length of any filename.
		/// </summary>
		public const int MaximumFileLength = 32;

		
		/// <summary>
		/// Maximum amount of temp sensors a V7 sign supports.
		/// </summary>
		public const int MaximumTempSensors = 4;

		/// <summary>
		/// Maximum number of times for a V7 base time display.
		/// </summary>
		public const int MaximumNumberOfTimes = 10000;

		/// <summary>
		/// Maximum number of RTMC message faces a sign can support.
		/// </summary>
		public const int MaximumSignFaces = 8;

		/// <summary>
		/// Maximum number of RTD controller outputs a V7 sign supports.
		/// </summary>
		public const int MaximumSignOutputs = 4;

		/// <summary>
		/// Maximum number of VLinks a V7 RTD outputing sign supports.
		/// </summary>
		public const int MaximumSignVLinks = 6;

		/// <summary>
		/// Maximum number of VLink channels a sign responds to.
		/// </summary>
		public const int MaximumVLinkChannels = 4;

		/// <summary>
		/// Maximum analog (VMax) signs that can be controlled with VLinks.
		/// </summary>
		public const int MaximumVMax4Signs = 16;

		/// <summary>
		/// Maximum digital (DigitalDataSearch) signs controlled with VLinks.
		/// </summary>
		public const int MaximumVMax4DDS = 16;

		/// <summary>
		/// Maximum normal message faces controlled with VLinks.
		/// </summary>
		public const int MaximumVMax4FACES = 16;

		/// <summary>
		/// Maximum individual RTL fields per sign.
		/// </summary>
		public const int MaximumRTLRTD_Fields = 4;

		/// <summary>
		/// Maximum RTD sign controller number which may be mapped to a V7 RTD-MAX sign.
		/// </summary>
		public const int MaximumRTDSign_Number = 99;

		/// <summary>
		/// Default number of buffered frames.
		/// </summary>
		public const int DefaultBufferedFrames = 8;

		/// <summary>
		/// Maximum ANSI path.
		/// </summary>
		public const int MaximumPath = 260;

		/// <summary>
		/// Maximum DOS Filename.
		/// </summary>
		public const int MaximumDOSFilename = 8;

		/// <summary>
		/// Maximum DOS Extension.
		/// </summary>
		public const int MaximumDOSExtention = 3;

        /// <summary>
        /// Maximum valid path length - 260 + nul + comma
        /// </summary>
        public const int MaximumPathLength = 262;

		/// <summary>
		/// Maximum Rtd Inputs for the RTM07-XI
		/// </summary>
		public const int MaximumRtdInputs = 24;

		/// <summary>
		/// Name of the wpf Vsign service
		/// </summary>
		public const string SignServiceName = "V7Sign";

		/// <summary>
		/// Name of the wpf remote service
		/// </summary>
		public const string RemoteServiceName = "V7Remote";

		/// <summary>
		/// Name of the wpf CustomRTD service
		/// </summary>
		public const string CustomRTDServiceName = "V7CRtdS";

		/// <summary>
		/// Name of the wpf Group Service
		/// </summary>
		public const string GroupServiceName = "V7Group";
		
		/// <summary>
		/// Designator for preview signs appears at the beginning of the sign name.
		/// </summary>
		public const string PreviewSignPrefix = "_PREVIEW_";

		/// <summary>
		/// Maximum VLink Brightness Control Value
		/// </summary>
		public const int MaximumVLinkBrightness = 0xFF;
		/// <summary>
		/// Maximum VLink Contrast Control Value
		/// </summary>
		public const int MaximumVLinkContrast =   0x7F;

		/// <summary>
		/// Maximum VLink Hue Control Value
		/// </summary>
		public const int MaximumVLinkHue =        0xFF;

		/// <summary>
		/// Maximum VLink Saturation Control Value
		/// </summary>
		public const int MaximumVLinkSaturation = 0x7F;


		/// <summary>
		/// Determines if the DIB rows are valid.
		/// </summary>
		/// <param name="rows">Rows to check</param>
		/// <returns>True if valid.</returns>
		public static bool IsValidDibRows(UInt32 rows)
		{
			// BaseDIBRows is 1, so every count of 7 or more is valid and any smaller count is not.
			// For example, 9 is valid and 6 is not.
			return (rows == V7Constants.MinimumRows ||
					(rows >= V7Constants.MinimumRows &&
					 rows%V7Constants.BaseDIBRows == 0));
		}

		/// <summary>
		/// Determines if the DIB columns are valid.
		/// </summary>
		/// <param name="columns">Columns to check.</param>
		/// <returns>True if valid.</returns>
		public static bool IsValidDibColumns(UInt32 columns)
		{
			// The column count must be at least 16 and a multiple of 4. For example, 20 is valid,
			// and 18 and 12 are not.
			return (columns >= V7Constants.MinimumColumns && 
					columns%V7Constants.BaseDIBColumns == 0);
		}

		/// <summary>
		/// Determines if the rows are valid for a Paged-Color Sign.
		/// </summary>
		/// <param name="rows">Rows to test.</param>
		/// <returns>True if valid.</returns>
		public static bool IsValidPagedRows(UInt32 rows)
		{
			// The row count may be exactly 7, or an even number of at least 8. For example, 7 and
			// 10 are valid, and 9 is not.
			return (rows == V7Constants.MinimumRows ||
					(rows >= V7Constants.MinimumRows && rows%V7Constants.BasePagedRows == 0));
		}

		/// <summary>
		/// Determines if the column width is valid for a Paged-Color Sign.
		/// </summary>
		/// <param name="columns">Columns to check.</param>
		/// <returns>True if valid.</returns>
		public static bool IsValidPagedColumns(UInt32 columns)
		{
			// This rule is the same as for DIB columns: at least 16 and a multiple of 4.
			return (columns >= V7Constants.MinimumColumns && 
					columns%V7Constants.BasePagedColumns == 0);
		}

		/// <summary>
		/// Gets a valid number of rows for a DIB Sign.
		/// </summary>
		/// <param name="rows">Rows to check</param>
		/// <returns>Always returns a valid Dib Row</returns>
		public static UInt32 GetValidDibRows(UInt32 rows)
		{
			// Counts below MinimumRows are raised to it, so 3 gives 7. Dividing by 1 returns any
			// other count unchanged.
			return Math.Max( rows, V7Constants.MinimumRows )/V7Constants.BaseDIBRows;
		}

		/// <summary>
		/// Gets a valid number of columns for a DIB Sign.
		/// </summary>
		/// <param name="columns">Columns to check.</param>
		/// <returns>Always returns a valid column width.</returns>
		public static UInt32 GetValidDibColumns(UInt32 columns)
		{
			// This rounds up to the next multiple of 4. For example, 17 gives 20 and 16 stays 16.
			// Counts below MinimumColumns are raised to it first, so 5 gives 16.
			return ((Math.Max( columns, V7Constants.MinimumColumns ) + (V7Constants.BaseDIBColumns - 1))/
					V7Constants.BaseDIBColumns) * V7Constants.BaseDIBColumns;
		}

		/// <summary>
		/// Gets a paged bumper rows from an integer.
		/// </summary>
		/// <param name="rows">Rows to check</param>
		/// <returns>Always valid paged bumper rows.</returns>
		public static UInt32 GetValidPagedRows(UInt32 rows)
		{
			// This rounds up to an even number. For example, 7 gives 8, even though
			// IsValidPagedRows accepts 7. Counts below MinimumRows are raised to it first, so 3
			// gives 8. The uint arithmetic is unchecked, so 4294967295 wraps to 0.
			uint bumperRows = (Math.Max( rows, V7Constants.MinimumRows ) + (V7Constants.BasePagedRows - 1))/
									V7Constants.BasePagedRows;
			return bumperRows * V7Constants.BasePagedRows;
		}

		/// <summary>
		/// Gets a paged bumper columns from an integer.
		/// </summary>
		/// <param name="columns">Columns to check.</param>
		/// <returns>Always returns valid paged column width.</returns>
		public static UInt32 GetValidPagedColumns(UInt32 columns)
		{
			// This rounds up to a multiple of 4. For example, 17 gives 20, and counts below
			// MinimumColumns are raised to it first, so 5 gives 16. The same unchecked wrap
			// applies near UInt32.MaxValue.
			uint bumperColumns = (Math.Max( columns, V7Constants.MinimumColumns ) + (V7Constants.BasePagedColumns - 1))/
									V7Constants.BasePagedColumns;
			return bumperColumns * V7Constants.BasePagedColumns;
		}
	}
}
