using System;

namespace Privifen.V7000
{
	/// <summary>
	/// A static helper class for dealing with V7 Pixel Techs.
	/// </summary>
	public static class V7PixelTech
	{
		/// <summary>
		/// Returns a string representing the string description of a V7_PIXEL_TECH instance
		/// as understood by the V7 Sign Server.
		/// </summary>
		/// <param name="PixelTech">
		/// A V7_PIXEL_TECH instance corresponding to a pixel tech.
		/// </param>
		/// <returns>
		/// A string that is understood by the V7 Sign Server as indication of pixel tech.
		/// </returns>
		public static string PixelTechString(V7_PIXEL_TECH PixelTech)
		{
			// The enum's numeric value indexes the table, so the table order must follow
			// V7_PIXEL_TECH numbering. A value past the end throws.
			return V7_PIXEL_STR_LUT[ Convert.ToInt32( PixelTech, System.Globalization.CultureInfo.InvariantCulture ) ];
		}

		static private String[] V7_PIXEL_STR_LUT =
			{
				"",
				"I",
				"R",
				"L"
			};
	}
}
