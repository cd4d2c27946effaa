// PixelFormat is marked Windows-only, but its values are plain enum constants here.
#pragma warning disable CA1416
using System;
using System.Drawing.Imaging;
using System.Globalization;
using Xunit;

namespace Privifen.V7000.Tests
{
    /// <summary>
    /// Rules and fall-backs of SafeConvert, V7ColorTech, V7PixelTech and V7Constants.
    /// </summary>
    public class CoreRulesTests
    {
        #region SafeConvert

        /// <summary>
        /// Each pair is a value and the result expected when true is the default. DBNull,
        /// whitespace and a DateTime must give the default; 5 and "2" read as true; " yes " is
        /// trimmed before its token is matched.
        /// </summary>
        public static TheoryData<object, bool> BoolCases => new TheoryData<object, bool>
        {
            { DBNull.Value, true }, { "  ", true }, { DateTime.Now, true }, { 5, true },
            { " yes ", true }, { "2", true }, { "0", false }, { "no", false }
        };

        /// <summary>The default (true here) comes back only for blanks and values that throw.</summary>
        [Theory]
        [MemberData(nameof(BoolCases))]
        public void ToBoolReadsTokensNumbersAndFallsBack(object value, bool expected)
        {
            // With true as the default, the cases that expect true cannot tell a read value from a
            // fallback. Only "0" and "no" show that a value was really read.
            Assert.Equal(expected, SafeConvert.ToBool(value, true));
        }

        /// <summary>Every converter here is given 7 as its default.</summary>
        [Theory]
        [InlineData("Decimal", "$1,234.50", 1234.5)]
        [InlineData("Decimal", "50%", 50)]
        [InlineData("Decimal", false, 0)]
        [InlineData("Decimal", "  ", 7)]
        [InlineData("Decimal", "1.2.3", 7)]
        [InlineData("Double", "1e3", 1000)]
        [InlineData("Double", "1,000", 7)]
        [InlineData("Double", "TRUE", 1)]
        [InlineData("Float", 1e300, double.PositiveInfinity)]
        [InlineData("Int16", "1,200", 1200)]
        [InlineData("Int16", "12.5", 7)]
        [InlineData("Int32", 3.0, 3)]
        [InlineData("Int32", 3.7, 7)]
        [InlineData("Int32", "#1,000%", 1000)]
        [InlineData("Int32", true, 1)]
        [InlineData("Int32", null, 7)]
        [InlineData("Int64", "99999999999999999999", 7)]
        [InlineData("UInt16", "-1", 7)]
        [InlineData("UInt32", "4,000,000,000", 4000000000)]
        [InlineData("UInt32", "False", 0)]
        public void NumberConvertersStripSymbolsAndFallBack(string kind, object value, double expected)
        {
            // Worked cases: "$1,234.50" loses its currency sign and grouping comma, and "50%"
            // gives 50, not 0.5. Double refuses "1,000" while Int16 reads "1,200", so only Double
            // keeps the comma. "TRUE" and true read as 1, false as 0. 3.0 converts to 3 but 3.7
            // gives the default, so fractions are refused, not rounded. Int64 overflow and UInt16
            // "-1" fall back, while Float lets 1e300 become infinity.
            Assert.Equal(expected, ConvertAs(kind, value));
        }

        /// <summary>
        /// Each converter's result is widened to double, so one theory can compare every type
        /// against the same expected column.
        /// </summary>
        private static double ConvertAs(string kind, object value)
        {
            switch (kind)
            {
                // Decimal needs an explicit cast to double. 1234.5 and 50 are exact in both types,
                // so the equality check holds.
                case "Decimal": return (double)SafeConvert.ToDecimal(value, 7m);
                case "Double": return SafeConvert.ToDouble(value, 7.0);
                // The float result widens to double. A float infinity becomes
                // double.PositiveInfinity, which is what the 1e300 case expects.
                case "Float": return SafeConvert.ToFloat(value, 7f);
                case "Int16": return SafeConvert.ToInt16(value, (short)7);
                case "Int32": return SafeConvert.ToInt32(value, 7);
                case "Int64": return SafeConvert.ToInt64(value, 7L);
                case "UInt16": return SafeConvert.ToUInt16(value, (ushort)7);
                // Any kind string not matched above, not only "UInt32", lands here.
                default: return SafeConvert.ToUInt32(value, 7u);
            }
        }

        /// <summary>A decimal comma in the machine culture must not turn 1.5 into 15.</summary>
        [Fact]
        public void IntegerConvertersIgnoreACommaDecimalCulture()
        {
            // The culture is per thread and shared with later tests on it, so it is restored in
            // finally even when an assertion fails.
            CultureInfo saved = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes 1.5 as "1,5". If the converters formatted the number as text and
                // then stripped commas as grouping, they would read 15.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                foreach (string kind in new[] { "Int16", "Int32", "Int64", "UInt16", "UInt32" })
                {
                    // Every integer converter must give its default 7, the same refusal of a
                    // fraction as the 3.7 case.
                    Assert.Equal(7, ConvertAs(kind, 1.5));
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        /// <summary>
        /// Null, blank and unparsable text all give the built-in fallback of 7 January 1970.
        /// "2021-03-04 05:06" must parse with zero seconds.
        /// </summary>
        [Theory]
        [InlineData(null, "1970-01-07")]
        [InlineData(" ", "1970-01-07")]
        [InlineData("garbage", "1970-01-07")]
        [InlineData("2021-03-04 05:06", "2021-03-04T05:06:00")]
        public void ToDateTimeFallsBackToSeventhOfJanuary1970(string value, string expected)
        {
            // Only one argument is passed, so the expected fallback is ToDateTime's own default,
            // not one supplied by the caller.
            Assert.Equal(DateTime.Parse(expected), SafeConvert.ToDateTime(value));
        }

        [Fact]
        public void ToGuidGivesEmptyForBlanksAndBadText()
        {
            // Blank text, DBNull and bad text must all give Guid.Empty rather than throw.
            Assert.Equal(Guid.Empty, SafeConvert.ToGuid(" "));
            Assert.Equal(Guid.Empty, SafeConvert.ToGuid(DBNull.Value));
            Assert.Equal(Guid.Empty, SafeConvert.ToGuid("not a guid"));
        }

        #endregion

        #region V7ColorTech and V7PixelTech

        /// <summary>
        /// 0 and 19 map straight to their members. -1 and 20 are outside that span and fall back to
        /// RGB16MDibColor.
        /// </summary>
        [Theory]
        [InlineData(-1, V7_SIGN_COLOR.RGB16MDibColor)]
        [InlineData(0, V7_SIGN_COLOR.Monochrome)]
        [InlineData(19, V7_SIGN_COLOR.YCbCr422Color)]
        [InlineData(20, V7_SIGN_COLOR.RGB16MDibColor)]
        public void SignColorCastFallsBackToRgb16MDib(int color, V7_SIGN_COLOR expected)
        {
            Assert.Equal(expected, V7ColorTech.SignColorCast(color));
        }

        /// <summary>
        /// Flags: M mono, Q quad, T tri, R RGB, Y YCbCr, 2 256-colour, 6 64K-colour, P paged.
        /// </summary>
        [Theory]
        [InlineData(V7_SIGN_COLOR.Monochrome, "MP")]
        [InlineData(V7_SIGN_COLOR.Quad256Color, "Q2P")]
        [InlineData(V7_SIGN_COLOR.Mono64KColor, "M6P")]
        [InlineData(V7_SIGN_COLOR.Tri256Color, "TP")]
        [InlineData(V7_SIGN_COLOR.RGB4KColor, "RP")]
        [InlineData(V7_SIGN_COLOR.RGB16MDibColor, "R")]
        [InlineData(V7_SIGN_COLOR.RGB1BDibColor, "R")]
        [InlineData(V7_SIGN_COLOR.Mono256DibColor, "")]
        [InlineData(V7_SIGN_COLOR.YCbCr422Color, "YP")]
        [InlineData((V7_SIGN_COLOR)99, "P")]
        public void ColorFamiliesAndPagedTest(V7_SIGN_COLOR color, string expected)
        {
            // The flags are joined in a fixed order (M Q T R Y 2 6 P), so each expected string
            // checks all eight predicates at once. The DIB colours lack P, Mono256DibColor belongs
            // to no family, and the unlisted value 99 is still taken as paged.
            string flags = (V7ColorTech.IsMonochromeSign(color) ? "M" : "")
                + (V7ColorTech.IsQuadColorSign(color) ? "Q" : "")
                + (V7ColorTech.IsTriColorSign(color) ? "T" : "")
                + (V7ColorTech.IsRGBColorSign(color) ? "R" : "")
                + (V7ColorTech.IsYCbCrColor(color) ? "Y" : "")
                + (V7ColorTech.Is256ColorSign(color) ? "2" : "")
                + (V7ColorTech.Is64KColorSign(color) ? "6" : "")
                + (V7ColorTech.IsPagedColorSign(color) ? "P" : "");
            Assert.Equal(expected, flags);
        }

        /// <summary>
        /// Each colour must give one default format. Maximum, which is not a real colour, gives
        /// PixelFormat.Undefined.
        /// </summary>
        [Theory]
        [InlineData(V7_SIGN_COLOR.Minimum, PixelFormat.Format1bppIndexed)]
        [InlineData(V7_SIGN_COLOR.TriColor, PixelFormat.Format4bppIndexed)]
        [InlineData(V7_SIGN_COLOR.Mono16MColor, PixelFormat.Format8bppIndexed)]
        [InlineData(V7_SIGN_COLOR.RGB64Color, PixelFormat.Format24bppRgb)]
        [InlineData(V7_SIGN_COLOR.RGB32KDibColor, PixelFormat.Format16bppRgb555)]
        [InlineData(V7_SIGN_COLOR.RGB1BDibColor, PixelFormat.Format48bppRgb)]
        [InlineData(V7_SIGN_COLOR.RGB16MDibColorAlpha, PixelFormat.Format32bppArgb)]
        [InlineData(V7_SIGN_COLOR.YCbCr422Color, PixelFormat.Format24bppRgb)]
        [InlineData(V7_SIGN_COLOR.Maximum, PixelFormat.Undefined)]
        public void DefaultPixelFormatPerColor(V7_SIGN_COLOR color, PixelFormat expected)
        {
            Assert.Equal(expected, V7ColorTech.GetDefaultPixelFormat(color));
        }

        /// <summary>
        /// The lookup ignores case, and the reverse mapping returns the canonical spelling. For
        /// example, "MONO256B" gives Mono256DibColor, which then gives "Mono256B".
        /// </summary>
        [Theory]
        [InlineData("rgb16m", V7_SIGN_COLOR.RGB16MColor, "RGB16M")]
        [InlineData("Quad16", V7_SIGN_COLOR.QuadColor, "Quad16")]
        [InlineData("MONO256B", V7_SIGN_COLOR.Mono256DibColor, "Mono256B")]
        [InlineData("ycbcr422", V7_SIGN_COLOR.YCbCr422Color, "YCbCr422")]
        public void ColorTechStringsMapBothWaysIgnoringCase(string text, V7_SIGN_COLOR color, string canonical)
        {
            Assert.Equal(color, V7ColorTech.GetColorFromString(text));
            Assert.Equal(canonical, V7ColorTech.ColorTechString(color));
        }

        /// <summary>
        /// Value 0 gives an empty string, and each named technology gives its one-letter code.
        /// </summary>
        [Theory]
        [InlineData((V7_PIXEL_TECH)0, "")]
        [InlineData(V7_PIXEL_TECH.Incandescent, "I")]
        [InlineData(V7_PIXEL_TECH.Reflective, "R")]
        [InlineData(V7_PIXEL_TECH.LED, "L")]
        public void PixelTechStringFollowsEnumNumbering(V7_PIXEL_TECH tech, string expected)
        {
            Assert.Equal(expected, V7PixelTech.PixelTechString(tech));
        }

        [Fact]
        public void TechStringLookupsFailOutsideTheirTables()
        {
            // An unknown name gives Maximum as the not-found result. Null throws
            // NullReferenceException rather than ArgumentNullException.
            Assert.Equal(V7_SIGN_COLOR.Maximum, V7ColorTech.GetColorFromString("Mono2"));
            Assert.Throws<NullReferenceException>(() => V7ColorTech.GetColorFromString(null));
            // Maximum is past the end of both string tables, so these lookups throw instead of
            // returning a fallback.
            Assert.Throws<IndexOutOfRangeException>(() => V7ColorTech.ColorTechString(V7_SIGN_COLOR.Maximum));
            Assert.Throws<IndexOutOfRangeException>(() => V7PixelTech.PixelTechString(V7_PIXEL_TECH.Maximum));
        }

        #endregion

        #region V7Constants

        /// <summary>
        /// Worked results: 6 is valid for nothing, and 9 only as DIB rows. 7, 12 and 18 are valid
        /// as rows of both kinds but not as columns. 16 and 20 are valid for all four checks. DIB
        /// and paged columns must always agree.
        /// </summary>
        [Theory]
        [InlineData(6u, false, false, false)]
        [InlineData(7u, true, true, false)]
        [InlineData(9u, true, false, false)]
        [InlineData(12u, true, true, false)]
        [InlineData(16u, true, true, true)]
        [InlineData(18u, true, true, false)]
        [InlineData(20u, true, true, true)]
        public void SizeValidity(uint n, bool dibRows, bool pagedRows, bool columns)
        {
            // Comparing tuples puts all four results in one assertion, so a failure shows every
            // check together.
            Assert.Equal((dibRows, pagedRows, columns, columns),
                         (V7Constants.IsValidDibRows(n), V7Constants.IsValidPagedRows(n),
                          V7Constants.IsValidDibColumns(n), V7Constants.IsValidPagedColumns(n)));
        }

        /// <summary>
        /// Sizes below the minimum are raised: 3 gives 7, 8 and 16. 17 rounds up to 18 paged rows
        /// and 20 columns, while DIB rows keep 17. At uint.MaxValue, DIB rows stay put but paged
        /// rows and columns wrap to 0.
        /// </summary>
        [Theory]
        [InlineData(3u, 7u, 8u, 16u)]
        [InlineData(7u, 7u, 8u, 16u)]
        [InlineData(16u, 16u, 16u, 16u)]
        [InlineData(17u, 17u, 18u, 20u)]
        [InlineData(uint.MaxValue, uint.MaxValue, 0u, 0u)]
        public void GetValidSizesRaiseToMinimumRoundUpAndWrapAtMaximum(uint n, uint dibRows, uint pagedRows, uint columns)
        {
            Assert.Equal((dibRows, pagedRows, columns, columns),
                         (V7Constants.GetValidDibRows(n), V7Constants.GetValidPagedRows(n),
                          V7Constants.GetValidDibColumns(n), V7Constants.GetValidPagedColumns(n)));
        }

        #endregion
    }
}
