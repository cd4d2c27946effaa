using System;
using System.Globalization;

namespace Privifen.V7000
{
	/// <summary>
	/// <para>A set of convert methods that have been optimized to avoid throwing exceptions and to
	/// return instead return some default value.
	/// </para>
	/// 
	/// <para>All exceptions thrown will be eaten whether its a number is too high for a given type
	/// a bad string is parsed or <c>null</c> is passed.
	/// </para>
	/// 
	/// <para><c>NOTE:</c> These methods should not used when the small amount of performance is counting.
	/// 			    For example:
	/// <code>    string label = test as String ?? String.Empty;</code>
	/// 			    is 4 times faster than:
	/// <code>    label = SafeConvert.ToString(test);</code>
	/// 			    This is falling into the performance abuse category most likely. Your own
	/// 			    judgment should be applied to determine whether SafeConvert should be used or not.
	/// 			    
	/// </para>
	/// </summary>
	public static class SafeConvert
	{
		#region ToBool

		/// <summary>
		/// Convert an <c>object</c> into a <c>Boolean</c>
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <returns>Converted value</returns>
		public static bool ToBool( object value )
		{
			// No default is given, so anything that cannot be read as a boolean comes back as
			// false.
			return ToBool( value, false );
		}

		/// <summary>
		/// Convert an object into a <c>Boolean</c>
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns>Converted value</returns>
		public static bool ToBool( object value, bool defaultValue )
		{
			// The order of the checks matters. Null and DBNull are handled first, then blank
			// strings, then non-string IConvertible values, and only then the text tokens.
			try {
				if ( value == null || value is DBNull )
				{
					return defaultValue;
				}
				bool isString;
				if ( TestForEmptyString( value, out isString ) )
				{
					return defaultValue;
				}
				// Strings are kept off this path so they can reach the looser text checks below. A
				// string's own ToBoolean accepts only "True" or "False". Numbers arrive here, and
				// any non-zero value gives true.
				if ( value is IConvertible && !isString )
				{
					return ( ( IConvertible ) value ).ToBoolean( null );
				}
				int intValue;
				// The text is trimmed so that " yes " still matches the tokens below.
				String stringValue = value.ToString().Trim();
				// Y, YES, T and TRUE are matched without regard to case. Any other word is not
				// matched as a token.
				if ( String.Compare( stringValue, "Y", StringComparison.OrdinalIgnoreCase ) == 0 )
				{
					return true;
				}
				if ( String.Compare( stringValue, "YES", StringComparison.OrdinalIgnoreCase ) == 0 )
				{
					return true;
				}
				if ( String.Compare( stringValue, "T", StringComparison.OrdinalIgnoreCase ) == 0 )
				{
					return true;
				}
				if ( String.Compare( stringValue, "TRUE", StringComparison.OrdinalIgnoreCase ) == 0 )
				{
					return true;
				}
				// Integer text gives true when non-zero, such as "2". "0" drops through to the
				// final false.
				if ( Int32.TryParse( stringValue, out intValue ) )
				{
					if ( intValue != 0 )
					{
						return true;
					}
				}
				else
				{
					// Text that is neither a token nor an integer, such as "no" or "maybe",
					// returns false and not defaultValue.
					return false;
				}
			} catch {
				// This catches IConvertible types that throw from ToBoolean, such as a DateTime,
				// and returns defaultValue for them.
				return defaultValue;
			}
			return false;
		}

		#endregion  ToBool


		#region ToDecimal

		/// <summary>
		/// Convert an object into a <see cref="decimal">Decimal</see> value.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <returns>Value converted into a <c>Decimal</c></returns>
		public static decimal ToDecimal( object value )
		{
			// By default the value is parsed with invariant culture, so "." is the decimal
			// separator whatever the machine culture.
			return ToDecimal( value, decimal.Zero, NumberStyles.Float, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a Decimal value with a default value returned
		/// in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <returns>Value converted into a System.Decimal or defaultValue on failure.</returns>
		public static decimal ToDecimal( object value, decimal defaultValue )
		{
			return ToDecimal( value, defaultValue, NumberStyles.Float, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a Decimal value with a numeric style and a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <returns>Value converted into a System.Decimal or defaultValue on failure.</returns>
		public static decimal ToDecimal( object value,
									 decimal defaultValue,
									 NumberStyles style )
		{
			return ToDecimal( value, defaultValue, style, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a Decimal value with a numeric style and a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <param name="cultureInfo">Culture Information</param>
		/// <returns>Value converted into a System.Decimal or defaultValue on failure.</returns>
		public static decimal ToDecimal( object value,
									 decimal defaultValue,
									 NumberStyles style,
									 IFormatProvider cultureInfo )
		{
			try
			{
				// A null value gives a null strValue here and is caught by the check below. A
				// string that is empty or only white space returns defaultValue.
				string strValue = value as String;
				if ( strValue != null && IsNullOrWhiteSpace( strValue ) ) {
					return defaultValue;
				}
				if ( value == null || value is DBNull ) {
					return defaultValue;
				}
				// A bool's text is "True" or "False", so bool values map to 1 or 0 here, as do
				// those two words typed as text.
				if ( value.ToString().Equals( "True", StringComparison.OrdinalIgnoreCase ) ) {
					return decimal.One;
				}
				else if ( value.ToString().Equals( "False", StringComparison.OrdinalIgnoreCase ) ) {
					return Decimal.Zero;
				}

				IConvertible convertible = value as IConvertible;
				// Non-string convertibles such as int or double convert directly and skip the
				// symbol stripping.
				if ( convertible != null && strValue == null ) {
					return convertible.ToDecimal( null );
				}
				else if ( strValue != null ) {
					// Grouping commas and the '#', '$' and '%' symbols are removed before parsing.
					// For example, "$1,234.50" gives 1234.50 and "50%" gives 50, not 0.5.
					strValue = strValue.Replace( ",", string.Empty );
					strValue = strValue.Replace( "#", string.Empty );
					strValue = strValue.Replace( "$", string.Empty );
					strValue = strValue.Replace( "%", string.Empty );
					value = strValue;
				}
				// Decimal.Parse throws on text that is still malformed, and the catch below turns
				// that into defaultValue.
				return Decimal.Parse( value.ToString(), style, cultureInfo );
			}
			catch {
				return defaultValue;
			}
		}

		#endregion ToDecimal


		#region ToDouble

		/// <summary>
		/// Convert an object into a <c>Double</c> value.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <returns>Value converted into a <see cref="double">Double</see>.</returns>
		public static double ToDouble( object value )
		{
			// NumberStyles.Float accepts a sign, a decimal point and an exponent, but not grouping
			// commas. Unlike ToDecimal, this method strips no symbols.
			return ToDouble( value, 0.0, NumberStyles.Float );
		}

		/// <summary>
		/// Convert an object into a <c>Double</c> value with a default value returned
		/// in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <returns>Value converted into a <c>System.Double</c> or defaultValue on failure.</returns>
		public static double ToDouble( object value, double defaultValue )
		{
			return ToDouble( value, defaultValue, NumberStyles.Float );
		}

		/// <summary>
		/// Convert an object into a <c>Double</c> value with a numeric style and a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <returns>Value converted into a <c>System.Double</c> or defaultValue on failure.</returns>
		public static double ToDouble( object value,
									 double defaultValue,
									 NumberStyles style )
		{
			try
			{
				if ( value == null || value is DBNull ) {
					return defaultValue;
				}
				if ( TestForEmptyString( value ) ) {
					return defaultValue;
				}
				if ( value.ToString().Equals( "True", StringComparison.OrdinalIgnoreCase ) ) {
					return 1.0;
				}
				else if ( value.ToString().Equals( "False", StringComparison.OrdinalIgnoreCase ) ) {
					return 0.0;
				}
				IConvertible convertible = value as IConvertible;
				// Non-string convertibles convert directly. A value outside double's range cannot
				// occur, since every numeric type fits.
				if ( convertible != null && !( value is string ) ) {
					return convertible.ToDouble( null );
				}
				double result;
				// The null format provider means the current culture is used here. "1.5" can
				// therefore fail, and fall back to defaultValue, under a culture that uses a comma
				// as the decimal separator.
				return Double.TryParse( value.ToString(), style, null, out result ) ? result : defaultValue;
			}
			catch {
				return defaultValue;
			}
		}

		#endregion  ToDouble


		#region ToFloat

		/// <summary>
		/// Convert an object into a <c>float</c> value.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <returns>Value converted into a <c>float</c>.</returns>
		public static float ToFloat( object value )
		{
			return ToFloat( value, 0.0f, NumberStyles.Float );
		}

		/// <summary>
		/// Convert an object into a <c>float</c> value with a default value returned
		/// in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <returns>Value converted into a <c>float</c> or defaultValue on failure.</returns>
		public static float ToFloat( object value, float defaultValue )
		{
			return ToFloat( value, defaultValue, NumberStyles.Float );
		}

		/// <summary>
		/// Convert an object into a <c>float</c> value with a numeric style and a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <returns>Value converted into a <c>float</c> or defaultValue on failure.</returns>
		public static float ToFloat( object value,
									 float defaultValue,
									 NumberStyles style )
		{
			try {
				if ( value == null || value is DBNull ) {
					return defaultValue;
				}
				if ( TestForEmptyString( value ) ) {
					return defaultValue;
				}
				if ( value.ToString().Equals( "True", StringComparison.OrdinalIgnoreCase ) ) {
					return 1.0f;
				} else if ( value.ToString().Equals( "False", StringComparison.OrdinalIgnoreCase ) ) {
					return 0.0f;
				}
				if ( value is IConvertible && !( value is string ) ) {
					// The value goes through double and is then narrowed to float. Values beyond
					// float's range become infinity instead of failing.
					return ( float ) ( ( IConvertible ) value ).ToDouble( null );
				}
				float result;
				return float.TryParse( value.ToString(), style, null, out result ) ? result : defaultValue;
			}
			catch {
				return defaultValue;
			}
		}

		#endregion  ToFloat


		#region ToGuid

		/// <summary>
		/// Convert an object into a <c>Guid</c> value.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <returns>Value converted into a <c>Guid</c>.</returns>
		public static Guid ToGuid( object value )
		{
			// Text that is not in a Guid format returns Guid.Empty, as blanks do.
			if ( value == null || value is DBNull ) {
				return Guid.Empty;
			}
			if ( TestForEmptyString( value ) ) {
				return Guid.Empty;
			}

			Guid result;
			return Guid.TryParse( value.ToString(), out result ) ? result : Guid.Empty;
		}

		#endregion  ToGuid


		#region ToInt16

		/// <summary>
		/// Convert an object into a <c>Int16</c> value.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <returns>Value converted into a <see cref="Int16">Int16</see>.</returns>
		public static Int16 ToInt16( object value )
		{
			return ToInt16( value, 0, NumberStyles.Integer, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>Int16</c> value with a default value returned
		/// in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <returns>Value converted into a <c>System.Int16</c> or defaultValue on failure.</returns>
		public static Int16 ToInt16( object value, Int16 defaultValue )
		{
			return ToInt16( value, defaultValue, NumberStyles.Integer, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>Int16</c> value with a numeric style and a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <returns>Value converted into a <c>System.Int16</c> or defaultValue on failure.</returns>
		public static Int16 ToInt16( object value,
									 Int16 defaultValue,
									 NumberStyles style )
		{
			return ToInt16( value, defaultValue, style, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>Int16</c> value with a numeric style and a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <param name="cultureInfo">Culture Information</param>
		/// <returns>Value converted into a <c>System.Int16</c> or defaultValue on failure.</returns>
		public static Int16 ToInt16( object value,
									 Int16 defaultValue,
									 NumberStyles style,
									 IFormatProvider cultureInfo )
		{
			try {
				if ( value == null || value is DBNull ) {
					return defaultValue;
				}
				if ( TestForEmptyString( value ) ) {
					return defaultValue;
				}
				if ( value is IConvertible ) {
					// Invariant formatting, as in ToInt32, keeps a decimal comma from being stripped
					// as a grouping symbol.
					string strValue = ( ( IConvertible ) value ).ToString( CultureInfo.InvariantCulture );
					// Symbols are stripped as in ToDecimal, so "1,200" gives 1200.
					strValue = strValue.Replace( ",", string.Empty );
					strValue = strValue.Replace( "#", string.Empty );
					strValue = strValue.Replace( "$", string.Empty );
					strValue = strValue.Replace( "%", string.Empty );
					if ( strValue.Equals( "True", StringComparison.OrdinalIgnoreCase ) ) {
						return 1;
					}
					else if ( strValue.Equals( "False", StringComparison.OrdinalIgnoreCase ) ) {
						return 0;
					}
					// Text with a fraction, such as "12.5", fails under NumberStyles.Integer and
					// gives defaultValue. So does a value out of range, such as 40000, through
					// OverflowException.
					value = strValue;
				}
				return Int16.Parse( value.ToString(), style, cultureInfo );
			}
			catch {
				return defaultValue;
			}
		}

		#endregion  ToInt16


		#region ToInt32

		/// <summary>
		/// Convert an object into a <c>Int32</c> value.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <returns>Value converted into a <see cref="Int32">Int32</see>.</returns>
		public static Int32 ToInt32( object value )
		{
			return ToInt32( value, 0, NumberStyles.Integer, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>Int32</c> value with a numeric style
		/// in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <returns>Value converted into a <c>System.Int32</c> or defaultValue on failure.</returns>
		public static Int32 ToInt32( object value, NumberStyles style )
		{
			return ToInt32( value, 0, style, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>Int32</c> value with a default value returned
		/// in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <returns>Value converted into a <c>System.Int32</c> or defaultValue on failure.</returns>
		public static Int32 ToInt32( object value, Int32 defaultValue )
		{
			return ToInt32( value, defaultValue, NumberStyles.Integer, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>Int32</c> value with a numeric style and a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <returns>Value converted into a <c>System.Int32</c> or defaultValue on failure.</returns>
		public static Int32 ToInt32( object value,
									  Int32 defaultValue,
									  NumberStyles style )
		{
			return ToInt32( value, defaultValue, style, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>Int32</c> value with a numeric style, culture specific formatting,
		/// and a default value returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <param name="cultureInfo">Culture specific formatting information for conversion.</param>
		/// <returns>Value converted into a <c>System.Int32</c> or defaultValue on failure.</returns>
		public static Int32 ToInt32( object value,
									  Int32 defaultValue,
									  NumberStyles style,
									  IFormatProvider cultureInfo )
		{
			try {
				if ( value == null || value is DBNull ) {
					return defaultValue;
				}
				if ( TestForEmptyString( value ) ) {
					return defaultValue;
				}

				IConvertible convertible = value as IConvertible;
				if ( convertible != null ) {
					// The text is formatted with invariant culture, so a double always uses "." no
					// matter the machine culture.
					string strValue = convertible.ToString( CultureInfo.InvariantCulture );
					strValue = strValue.Replace( ",", string.Empty );
					strValue = strValue.Replace( "#", string.Empty );
					strValue = strValue.Replace( "$", string.Empty );
					strValue = strValue.Replace( "%", string.Empty );
					if ( strValue.Equals( "True", StringComparison.OrdinalIgnoreCase ) ) {
						return 1;
					}
					else if ( strValue.Equals( "False", StringComparison.OrdinalIgnoreCase ) ) {
						return 0;
					}
					// A double such as 3.0 formats as "3" and parses. 3.7 formats as "3.7" and
					// fails, which returns defaultValue; it is not rounded.
					return Int32.Parse( strValue, style, cultureInfo );
				}
				else {
					// Values that are not IConvertible are parsed from their ToString text,
					// without symbol stripping.
					return Int32.Parse( value.ToString(), style, cultureInfo );
				}
			}
			catch {
				return defaultValue;
			}
		}

		#endregion  ToInt32


		#region ToInt64

		/// <summary>
		/// Convert an object into a <c>Int64</c> value.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <returns>Value converted into a <see cref="Int64">Int64</see>.</returns>
		public static Int64 ToInt64( object value )
		{
			return ToInt64( value, 0, NumberStyles.Integer, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>Int64</c> value with a numeric style and a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <returns>Value converted into a <c>System.Int64</c> or defaultValue on failure.</returns>
		public static Int64 ToInt64( object value, NumberStyles style )
		{
			return ToInt64( value, 0, style, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>Int64</c> value with a default value returned
		/// in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <returns>Value converted into a <c>System.Int64</c> or defaultValue on failure.</returns>
		public static Int64 ToInt64( object value, Int64 defaultValue )
		{
			return ToInt64( value, defaultValue, NumberStyles.Integer, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>Int64</c> value with a numeric style and a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <returns>Value converted into a <c>System.Int64</c> or defaultValue on failure.</returns>
		public static Int64 ToInt64( object value,
									  Int64 defaultValue,
									  NumberStyles style )
		{
			return ToInt64( value, defaultValue, style, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>Int64</c> value with a numeric style
		/// and culture specific formatting.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <param name="cultureInfo">Culture specific formatting information for conversion.</param>
		/// <returns>Value converted into a <c>System.Int64</c> or defaultValue on failure.</returns>
		public static Int64 ToInt64( object value,
									  Int64 defaultValue,
									  NumberStyles style,
									  IFormatProvider cultureInfo )
		{
			try {
				if ( value == null || value is DBNull ) {
					return defaultValue;
				}
				if ( TestForEmptyString( value ) ) {
					return defaultValue;
				}
				if ( value is IConvertible ) {
					// Invariant formatting, as in ToInt32 and ToUInt32, keeps the separators stable
					// across machine cultures.
					string strValue = ( ( IConvertible ) value ).ToString( CultureInfo.InvariantCulture );
					strValue = strValue.Replace( ",", string.Empty );
					strValue = strValue.Replace( "#", string.Empty );
					strValue = strValue.Replace( "$", string.Empty );
					strValue = strValue.Replace( "%", string.Empty );
					if ( strValue.Equals( "True", StringComparison.OrdinalIgnoreCase ) ) {
						return 1;
					}
					else if ( strValue.Equals( "False", StringComparison.OrdinalIgnoreCase ) ) {
						return 0;
					}
					value = strValue;
				}

				// Text outside the Int64 range throws OverflowException, which returns
				// defaultValue.
				return Int64.Parse( value.ToString(), style, cultureInfo );
			}
			catch {
				return defaultValue;
			}
		}

		#endregion  ToInt64


		#region ToString

		/// <summary>
		/// Convert an object into a System.String.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <returns>Value converted into a System.String</returns>
		public static String ToString( object value )
		{
			return ToString( value, string.Empty );
		}

		/// <summary>
		/// Convert an object into a System.String with a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <returns>Value converted into a System.String or defaultValue on failure.</returns>
		public static String ToString( object value, string defaultValue )
		{
			// Null, DBNull, and any value whose text is empty or only white space all return
			// defaultValue. Non-blank values keep their untrimmed text.
			if ( value == null || value is DBNull || String.IsNullOrEmpty(value.ToString().Trim())) {
				return defaultValue;
			}
			// This will handle the case for all IConvertibel types
			IConvertible convertible = value as IConvertible;
			if ( convertible != null ) {
				// The null provider formats with the current culture. For example, a double 1.5
				// can come back as "1,5".
				return convertible.ToString( null );
			}
			return value.ToString();
		}

		/// <summary>
		/// Convert an object into a trimmed System.String.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <returns>Value converted into a System.String</returns>
		public static String ToTrimmedString( object value )
		{
			// With the empty-string default, ToString never returns null here, so Trim cannot fail
			// on a null result.
			return ToString(value).Trim();
		}

		#endregion  ToString


		#region ToUInt16

		/// <summary>
		/// Convert an object into a <c>UInt16</c> value.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <returns>Value converted into a <see cref="UInt16">UInt16</see>.</returns>
		public static UInt16 ToUInt16( object value )
		{
			return ToUInt16( value, 0, NumberStyles.Integer, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>UInt16</c> value with a default value returned
		/// in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <returns>Value converted into a <c>System.UInt16</c> or defaultValue on failure.</returns>
		public static UInt16 ToUInt16( object value, UInt16 defaultValue )
		{
			return ToUInt16( value, defaultValue, NumberStyles.Integer, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>UInt16</c> value with a numeric style and a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <returns>Value converted into a <c>System.UInt16</c> or defaultValue on failure.</returns>
		public static UInt16 ToUInt16( object value,
										UInt16 defaultValue,
										NumberStyles style )
		{
			return ToUInt16( value, defaultValue, style, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>UInt16</c> value with a numeric style and a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <returns>Value converted into a <c>System.UInt16</c> or defaultValue on failure.</returns>
		public static UInt16 ToUInt16( object value,
										UInt16 defaultValue,
										NumberStyles style,
										IFormatProvider cultureInfo )
		{
			try {
				// The check order matches the other integer converters: null or DBNull, then a
				// blank string, then convertible text.
				if ( value == null || value is DBNull ) {
					return defaultValue;
				}
				if ( TestForEmptyString( value ) ) {
					return defaultValue;
				}
				if ( value is IConvertible ) {
					string strValue = ( ( IConvertible ) value ).ToString( CultureInfo.InvariantCulture );
					strValue = strValue.Replace( ",", string.Empty );
					strValue = strValue.Replace( "#", string.Empty );
					strValue = strValue.Replace( "$", string.Empty );
					strValue = strValue.Replace( "%", string.Empty );
					if ( strValue.Equals( "True", StringComparison.OrdinalIgnoreCase ) ) {
						return 1;
					}
					else if ( strValue.Equals( "False", StringComparison.OrdinalIgnoreCase ) ) {
						return 0;
					}
					value = strValue;
				}
				// Negative text such as "-1" is out of range for UInt16 and returns defaultValue.
				return UInt16.Parse( value.ToString(), style, cultureInfo );
			}
			catch {
				return defaultValue;
			}
		}

		#endregion  ToUInt16


		#region ToUInt32

		/// <summary>
		/// Convert an object into a <c>UInt32</c> value.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <returns>Value converted into a <see cref="UInt32">UInt32</see>.</returns>
		public static UInt32 ToUInt32( object value )
		{
			return ToUInt32( value, 0, NumberStyles.Integer, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>UInt32</c> value with a numeric style
		/// and a default value returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <returns>Value converted into a <c>System.UInt32</c> or defaultValue on failure.</returns>
		public static UInt32 ToUInt32( object value,
										NumberStyles style )
		{
			return ToUInt32( value, 0, style, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>UInt32</c> value with a default value returned
		/// in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <returns>Value converted into a <c>System.UInt32</c> or defaultValue on failure.</returns>
		public static UInt32 ToUInt32( object value, uint defaultValue )
		{
			return ToUInt32( value, defaultValue, NumberStyles.Integer, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>UInt32</c> value with a numeric style and a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <returns>Value converted into a <c>System.UInt32</c> or defaultValue on failure.</returns>
		public static UInt32 ToUInt32( object value,
										UInt32 defaultValue,
										NumberStyles style )
		{
			return ToUInt32( value, defaultValue, style, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Convert an object into a <c>UInt32</c> value with a numeric style and a default value
		/// returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to be converted.</param>
		/// <param name="defaultValue">Value to be returned if conversion fails.</param>
		/// <param name="style">Number style used when converting.</param>
		/// <returns>Value converted into a <c>System.UInt32</c> or defaultValue on failure.</returns>
		public static UInt32 ToUInt32( object value,
										UInt32 defaultValue,
										NumberStyles style,
										IFormatProvider cultureInfo )
		{
			try {
				if ( value == null || value is DBNull )	{
					return defaultValue;
				}
				if ( TestForEmptyString( value ) ) {
					return defaultValue;
				}
				IConvertible convertible = value as IConvertible;
				if ( convertible != null ) {
					// Invariant formatting, as in ToInt32, keeps the separators stable across
					// machine cultures.
					string strValue = convertible.ToString( CultureInfo.InvariantCulture );
					strValue = strValue.Replace( ",", string.Empty );
					strValue = strValue.Replace( "#", string.Empty );
					strValue = strValue.Replace( "$", string.Empty );
					strValue = strValue.Replace( "%", string.Empty );
					if ( strValue.Equals( "True", StringComparison.OrdinalIgnoreCase ) ) {
						return 1;
					}
					else if ( strValue.Equals( "False", StringComparison.OrdinalIgnoreCase ) ) {
						return 0;
					}
					// The stripped string is itself IConvertible. Its invariant ToString returns
					// the same text for parsing.
					convertible = strValue;
					return UInt32.Parse( convertible.ToString( CultureInfo.InvariantCulture ), style, cultureInfo );
				}
				else {
					// Negative or oversized text throws inside Parse and is turned into
					// defaultValue.
					return UInt32.Parse( value.ToString(), style, cultureInfo );
				}
			}
			catch {
				return defaultValue;
			}
		}

		#endregion  ToUInt32

		#region Helper Methods

		/// <summary>
		/// This overload is for callers that only need the blank test and not the isString flag.
		/// </summary>
		private static bool TestForEmptyString(object value) 
		{
			bool isString;
			return TestForEmptyString(value, out isString );
		}

		/// <summary>
		/// Checks to see if an conversion object (typically a string) is empty
		/// </summary>
		/// <param name="value">Object to test</param>
		/// <returns>True if the object is an empty string</returns>
		private static bool TestForEmptyString(object value, out bool isString ) 
		{
			// Only real strings count. An object whose ToString is blank is not treated as empty
			// here.
			isString = value is String;
			if ( isString && IsNullOrWhiteSpace(value.ToString()) ) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Converts an object to a <see cref="System.DateTime">DateTime</see>.
		/// </summary>
		/// <param name="value">Value to convert to a DateTime.</param>
		/// <returns>Converted DateTime or Minimum DateTime configured.</returns>
		public static DateTime ToDateTime( object value )
		{
			// Failed conversions return 7 January 1970 by default, so callers comparing against
			// DateTime.MinValue will not detect a failure.
			return ToDateTime( value, new DateTime( 1970, 01, 07 ), CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Converts an object to a <see cref="System.DateTime">DateTime</see> with a distinct
		/// default DateTime value returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to convert to a DateTime.</param>
		/// <param name="defaultDateTime">Value to be returned if conversion fails.</param>
		/// <returns>Converted DateTime or defaultDateTime on failure.</returns>
		public static DateTime ToDateTime( object value, DateTime defaultDateTime )
		{
			return ToDateTime( value, defaultDateTime, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Converts an object to a <see cref="System.DateTime">DateTime</see> with a distinct
		/// default DateTime value returned in case of conversion error.
		/// </summary>
		/// <param name="value">Value to convert to a DateTime.</param>
		/// <param name="defaultDateTime">Value to be returned if conversion fails.</param>
		/// <param name="cultureInfo">Culture Specific Conversion</param>
		/// <returns>Converted DateTime or defaultDateTime on failure.</returns>
		public static DateTime ToDateTime( object value, DateTime defaultDateTime, IFormatProvider cultureInfo )
		{
			// DBNull has a single instance, DBNull.Value, so a reference comparison finds it.
			if ( value == null || value == DBNull.Value ) {
				return defaultDateTime;
			}
			if ( TestForEmptyString( value ) ) {
				return defaultDateTime;
			}
			try {
				DateTime result;
				if ( value is DateTime ) {
					// A DateTime value is returned as it is; the culture plays no part for this
					// branch.
					result = Convert.ToDateTime( value, cultureInfo );
					return result;
				}
				else if ( DateTime.TryParse( value.ToString(), cultureInfo, DateTimeStyles.None, out result ) ) {
					return result;
				}
			} catch {
				return defaultDateTime;
			}

			return defaultDateTime;
		}

		/// <summary>
		/// Converts a string of Base64 encoded bytes obtained from V7TimeStamp.RecordTimeStampHex,
		/// into a binary record time stamp byte[] with three elements.
		/// </summary>
		/// <param name="recordTimestamp">
		/// A base 64 encoded string of record time stamp bytes from V7TimeStamp.RecordTimeStampHex.
		/// </param>
		/// <returns>
		/// A byte[] of three elements
		/// </returns>
		public static byte[] ConvertRecordTimestampToBinary( string recordTimestamp )
		{
			// Null or malformed Base64 throws to the caller. The length of the resulting array is
			// not checked against three.
			return Convert.FromBase64String(recordTimestamp);
		}

		/// <summary>
		/// Converts a byte[] of three elements to a base 64 encoded string which is serviceable
		/// as the recordTimestamp parameter for V7TimeStamp.RecordTimeStampHex.
		/// </summary>
		/// <param name="recordTimestamp">
		/// A byte[] of three elements
		/// </param>
		/// <returns>
		/// A base 64 encoded string of record time stamp bytes serviceable for input to 
		/// V7TimeStamp.RecordTimeStampHex.
		/// </returns>
		public static string ConvertRecordTimestampToString( byte[] recordTimestamp )
		{
			// A null array throws ArgumentNullException. Any length is encoded, not just three
			// bytes.
			return Convert.ToBase64String(recordTimestamp);
		}

		/// <summary>
		/// Indicates whether a specified string is null, empty, or consists only of white-space characters.
		/// </summary>
		/// <param name="value">A string.</param>
		/// <returns>true if the value parameter is null or an empty string (""), or if value
		/// consists exclusively of white-space characters.</returns>
		private static bool IsNullOrWhiteSpace(String value)
		{
			// Trim removes all leading and trailing white space, so "   " counts as blank.
			if (String.IsNullOrEmpty(value) || String.IsNullOrEmpty(value.Trim()))
				return true;
			return false; 
		}


		#endregion

	}
}
