/*
 * Checks how MyLengthHelper formats and parses lengths, and checks that cloning a print job copies
 * its printer setting instead of sharing it.
 */
using System.Globalization;
using RenlaNor;
using Xunit;
using TSDL = RenlaNor.MyLengthHelper.TSDL;

namespace RenlaNor.Tests
{
    public class DataRulesTests
    {
        [Theory]
        [InlineData(-1.5, 0, "-2")]
        [InlineData(1.25, 1, "1.3")]
        [InlineData(2.04, 1, "2")]
        [InlineData(2.125, 2, "2.13")]
        [InlineData(1.5, 2, "1.5")]
        [InlineData(3.001, 2, "3")]
        public void LengthsRoundHalfAwayFromZeroAndDropTrailingZeros(double length, int digits, string shown)
        {
            // The digit count is cast to the TSDL enum. For example, 2.125 with 2 digits is
            // expected as 2.13, and -1.5 with 0 digits as -2, since halves round away from zero.
            Assert.Equal(shown, MyLengthHelper.ToString(length, (TSDL)digits));
        }

        [Fact]
        public void ZeroLengthShowsEmpty()
        {
            // 0.00005 counts as zero here, so it is expected to show as an empty string.
            Assert.Equal("", MyLengthHelper.ToStringZTE(0.00005));
        }

        [Fact]
        public void ParsedLengthsRoundToHundredthsAndFallBackToTheDefault()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Parsing follows the current culture, so it is set to invariant to make '.' the
            // decimal separator, and the finally block restores it for later tests.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal(1.26, MyLengthHelper.FromString("1.256"));
                Assert.Equal(-1.5, MyLengthHelper.FromString("-1.5"));
                // A text that is no number gives the default that was passed in, itself rounded to
                // hundredths: 2.345 is expected as 2.35.
                Assert.Equal(2.35, MyLengthHelper.FromString("mm", 2.345));
                Assert.Equal(0.0, MyLengthHelper.FromString(null));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ClonedPrintJobHasItsOwnPrinterSetting()
        {
            var job = new PrintJobSetting { PrinterSetting = new PrinterSetting { GapType = 1 } };
            var copy = job.Clone();
            // The copy's setting is changed after cloning, so the original still having GapType 1
            // shows that Clone made a separate PrinterSetting.
            copy.PrinterSetting.GapType = 2;
            copy.JobCopies = 3;
            Assert.Equal(1, job.PrinterSetting.GapType);
            Assert.Equal(1, job.JobCopies);
            Assert.Equal(2, copy.PrinterSetting.GapType);
        }
    }
}
