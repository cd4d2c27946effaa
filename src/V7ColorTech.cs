using System;
using System.Drawing.Imaging;

#region V7 Color Tech
namespace Privifen.V7000
{
	/// <summary>
	/// A static helper class for dealing with V7 Color Techs.
	/// </summary>
	public static class V7ColorTech
	{
		/// <summary>
		/// Encapsulates V7_SIGN_COLOR enum detection.
		/// </summary>
		/// <param name="color"><see cref="int">Integer</see> representation of a <see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see></param>
		/// <returns>true if the colour is in the appropriate range, false otherwise</returns>
		/// <see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see>
		public static bool IsSignColorValid(int color)
		{
			// Values 0 through 19 inclusive are accepted.
			return (color >= 0 && color < (int)V7_SIGN_COLOR.Maximum);
		}

		/// <summary>
		/// Encapsulates Monochrome Sign detection.
		/// </summary>
		/// <param name="type"><see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see> value</param>
		/// <returns>true if <paramref name="type">type</paramref> is a monochrome type</returns>
		/// <see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see>
		public static bool IsMonochromeSign(V7_SIGN_COLOR type)
		{
			// Any enum value not listed here, including out-of-range casts, reports false.
			switch (type)
			{
				case V7_SIGN_COLOR.Minimum:
				case V7_SIGN_COLOR.Mono256Color:
				case V7_SIGN_COLOR.Mono64KColor:
				case V7_SIGN_COLOR.Mono16MColor:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Encapsulates Quad Sign detection.
		/// </summary>
		/// <param name="type"><see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see> value</param>
		/// <returns>true if <paramref name="type">type</paramref> is a quad type</returns>
		/// <see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see>
		public static bool IsQuadColorSign(V7_SIGN_COLOR type)
		{
			switch (type)
			{
				case V7_SIGN_COLOR.QuadColor:
				case V7_SIGN_COLOR.Quad256Color:
				case V7_SIGN_COLOR.Quad64KColor:
				case V7_SIGN_COLOR.Quad16MColor:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Encapsulates Tri Sign detection.
		/// </summary>
		/// <param name="type"><see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see> value</param>
		/// <returns>true if <paramref name="type">type</paramref> is a tri type</returns>
		/// <see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see>
		public static bool IsTriColorSign(V7_SIGN_COLOR type)
		{
			return (type == V7_SIGN_COLOR.TriColor || type == V7_SIGN_COLOR.Tri256Color);
		}

		/// <summary>
		/// Encapsulates RGB Sign detection.
		/// </summary>
		/// <param name="type"><see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see> value</param>
		/// <returns>true if <paramref name="type">type</paramref> is an RGB type</returns>
		/// <see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see>
		public static bool IsRGBColorSign(V7_SIGN_COLOR type)
		{
			return (type == V7_SIGN_COLOR.RGB64Color ||
					type == V7_SIGN_COLOR.RGB4KColor ||
					type == V7_SIGN_COLOR.RGB16MColor ||
					type == V7_SIGN_COLOR.RGB32KDibColor ||
					type == V7_SIGN_COLOR.RGB16MDibColor ||
					type == V7_SIGN_COLOR.RGB1BDibColor ||
					type == V7_SIGN_COLOR.RGB16MDibColorAlpha ||
					type == V7_SIGN_COLOR.RGB64KDibColor);
		}

		/// <summary>
		/// Encapsulates YCbCr Sign detection.
		/// </summary>
		/// <param name="type"><see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see> value</param>
		/// <returns>true if <paramref name="type">type</paramref> is a YCbCr type</returns>
		/// <see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see>
		public static bool IsYCbCrColor(V7_SIGN_COLOR type)
		{
			return (type == V7_SIGN_COLOR.YCbCr422Color);
		}

		/// <summary>
		/// Encapsulates 256-Color Sign detection.
		/// </summary>
		/// <param name="type"><see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see> value</param>
		/// <returns>true if <paramref name="type">type</paramref> is a 256-color type</returns>
		/// <see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see>
		public static bool Is256ColorSign(V7_SIGN_COLOR type)
		{
			return (type == V7_SIGN_COLOR.Quad256Color || type == V7_SIGN_COLOR.Mono256Color);
		}

		/// <summary>
		/// Encapsulates 64k-Color Sign detection.
		/// </summary>
		/// <param name="type"><see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see> value</param>
		/// <returns>true if <paramref name="type">type</paramref> is a 64k-color type</returns>
		/// <see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see>
		public static bool Is64KColorSign(V7_SIGN_COLOR type)
		{
			return (type == V7_SIGN_COLOR.Quad64KColor || type == V7_SIGN_COLOR.Mono64KColor);
		}

		/// <summary>
		/// Encapsulates Paged-Color Sign detection.
		/// </summary>
		/// <param name="type"><see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see> value</param>
		/// <returns>
		/// true if <paramref name="type">type</paramref> is a paged-color type,
		/// false if it is a flat-frame type
		/// </returns>
		/// <see cref="V7_SIGN_COLOR">V7_SIGN_COLOR</see>
		public static bool IsPagedColorSign(V7_SIGN_COLOR type)
		{
			// The test is a negation. Every value not in the DIB list counts as paged, including
			// YCbCr422Color and out-of-range values.
			return (!(type == V7_SIGN_COLOR.RGB32KDibColor ||
					  type == V7_SIGN_COLOR.RGB16MDibColor ||
					  type == V7_SIGN_COLOR.RGB1BDibColor ||
					  type == V7_SIGN_COLOR.RGB16MDibColorAlpha ||
					  type == V7_SIGN_COLOR.RGB64KDibColor ||
					  type == V7_SIGN_COLOR.Mono256DibColor));
		}

		/// <summary>
		/// Returns the corresponding Privifen.V7000.RGBA PixelFormat that should
		/// be used with the specified V7_SIGN_COLOR type.  This is the PixelFormat in which
		/// frame data will internally be represented (actual frame data may
		/// differ in terms of bpp, but not in terms of its interpretation).
		/// </summary>
		/// <param name="type">
		/// Color Type of Sign
		/// </param>
		/// <returns>
		/// The RGBA PixelFormat indicated.
		/// </returns>
		public static PixelFormat GetDefaultPixelFormat(V7_SIGN_COLOR type)
		{
			// Any type not handled by the switch, such as an out-of-range value, returns
			// PixelFormat.Undefined.
			PixelFormat colorFormat = PixelFormat.Undefined;
			switch (type)
			{
				case V7_SIGN_COLOR.Minimum:
					colorFormat = PixelFormat.Format1bppIndexed;
					break;
				case V7_SIGN_COLOR.QuadColor:
				case V7_SIGN_COLOR.TriColor:
				case V7_SIGN_COLOR.Quad256Color:
				case V7_SIGN_COLOR.Mono256Color:
					colorFormat = PixelFormat.Format4bppIndexed;
					break;
				case V7_SIGN_COLOR.Quad64KColor:
				case V7_SIGN_COLOR.Mono64KColor:
				case V7_SIGN_COLOR.Tri256Color:
				case V7_SIGN_COLOR.Quad16MColor:
					colorFormat = PixelFormat.Format8bppIndexed;
					break;
				case V7_SIGN_COLOR.RGB64Color:
				case V7_SIGN_COLOR.RGB4KColor:
				case V7_SIGN_COLOR.RGB16MColor:
					colorFormat = PixelFormat.Format24bppRgb;
					break;
				// Mono16MColor shares the 8bpp indexed format with the other 64K and 16M paged
				// types, even though it is listed separately.
				case V7_SIGN_COLOR.Mono16MColor:
					colorFormat = PixelFormat.Format8bppIndexed;
					break;
				case V7_SIGN_COLOR.RGB32KDibColor:
					colorFormat = PixelFormat.Format16bppRgb555;
					break;
				case V7_SIGN_COLOR.RGB16MDibColor:
					colorFormat = PixelFormat.Format24bppRgb;
					break;
				case V7_SIGN_COLOR.RGB1BDibColor:
					colorFormat = PixelFormat.Format48bppRgb;
					break;
				case V7_SIGN_COLOR.RGB16MDibColorAlpha:
					colorFormat = PixelFormat.Format32bppArgb;
					break;
				case V7_SIGN_COLOR.RGB64KDibColor:
				case V7_SIGN_COLOR.Mono256DibColor:
				case V7_SIGN_COLOR.YCbCr422Color:
					colorFormat = PixelFormat.Format24bppRgb;
					break;
			}
			return colorFormat;
		}

		/// <summary>
		/// Returns a valid member of the V7_SIGN_COLOR enum, or, defaults to
		/// V7_SIGN_COLOR.RGB16MDibColor if the specified value does not represent
		/// a valid color.
		/// </summary>
		/// <param name="color">
		/// A candidate int representing a V7_SIGN_COLOR
		/// </param>
		/// <returns>
		/// A valid V7_SIGN_COLOR
		/// </returns>
		public static V7_SIGN_COLOR SignColorCast(int color)
		{
			// An out-of-range number falls back to RGB16MDibColor instead of failing. For example,
			// -1 and 25 both give RGB16MDibColor.
			if (V7ColorTech.IsSignColorValid(color))
			{
				return (V7_SIGN_COLOR)color;
			}
			else
			{
				return V7_SIGN_COLOR.RGB16MDibColor;
			}
		}

		/// <summary>
		/// Returns a string representing the string description of a V7_SIGN_COLOR instance
		/// as understood by the V7 Sign Server.
		/// </summary>
		/// <param name="ColorTech">
		/// A V7_SIGN_COLOR instance indicating the color technology
		/// </param>
		/// <returns>
		/// The V7 Sign Server color tech string corresponding to the specified color tech.
		/// </returns>
		public static string ColorTechString(V7_SIGN_COLOR ColorTech)
		{
			// The enum's numeric value is used directly as the table index, so the table order
			// must match the enum numbering. The table names every colour below Maximum; Maximum
			// or any other value past the end of the table throws IndexOutOfRangeException.
			return V7_COLOR_STR_LUT[Convert.ToInt32(ColorTech, System.Globalization.CultureInfo.InvariantCulture)];
		}

		/// <summary>
		/// Returns a V7_SIGN_COLOR indicating the color tech corresponding to a
		/// specified string that is understood by V7 Sign Server. If the string is
		/// not understood, V7_SIGN_COLOR.Maximum is returned.
		/// </summary>
		/// <param name="color">
		/// The V7 Sign Server color tech to translate into a V7_SIGN_COLOR.  See LUT
		/// in ColorTechString to see editor color tech names that are understood.
		/// </param>
		/// <returns>
		/// A V7_SIGN_COLOR instance corresponding to the provided string.
		/// </returns>
		public static V7_SIGN_COLOR GetColorFromString(String color)
		{
			// Matching ignores case, so "rgb16m" finds "RGB16M". The index found is cast straight
			// back to the enum, which relies on the same ordering. A null color throws.
			for ( int position = 0; position < V7_COLOR_STR_LUT.Length; position++ )
			{
				if ( color.Equals(V7_COLOR_STR_LUT[position], StringComparison.OrdinalIgnoreCase) )
				{
					return (V7_SIGN_COLOR)position;
				}
			}
			// Maximum is the not-found marker. Callers must test for it before using the result as
			// a real colour.
			return V7_SIGN_COLOR.Maximum;
		}

		/// <summary>
		/// Entry order is the contract with V7_SIGN_COLOR numbering. Inserting or reordering
		/// entries changes both the string lookup and the reverse lookup.
		/// </summary>
		static private String[] V7_COLOR_STR_LUT =
			{
				/* V7_SIGN_COLOR_MONO1       */  "Mono1",
				/* V7_SIGN_COLOR_QUAD16      */  "Quad16",
				/* V7_SIGN_COLOR_TRI3        */  "Tri3",
				/* V7_SIGN_COLOR_QUAD256     */  "Quad256",
				/* V7_SIGN_COLOR_MONO4       */  "Mono4",
				/* V7_SIGN_COLOR_QUAD64K     */  "Quad64K",
				/* V7_SIGN_COLOR_MONO16      */  "Mono16",
				/* V7_SIGN_COLOR_TRI256      */  "Tri256",
				/* V7_SIGN_COLOR_QUAD16000   */  "Quad16M",
				/* V7_SIGN_COLOR_RGB64       */  "RGB64",
				/* V7_SIGN_COLOR_RGB4K       */  "RGB4K",
				/* V7_SIGN_COLOR_RGB16M      */  "RGB16M",
				/* V7_SIGN_COLOR_MONO64      */  "Mono64",
				/* V7_SIGN_COLOR_RGB32KB     */  "RGB32KB",
				/* V7_SIGN_COLOR_RGB16MB     */  "RGB16MB",
				/* V7_SIGN_COLOR_RGB1BB      */  "RGB1BB",
				/* V7_SIGN_COLOR_RGB16MAB    */  "RGB16MAB",
				/* V7_SIGN_COLOR_RG64KB      */  "RG64KB",
				/* V7_SIGN_COLOR_MONO256B    */  "Mono256B",
				/* V7_SIGN_COLOR_YCBCR422    */  "YCbCr422"
			};
	}

}
#endregion  V7 Color Tech
