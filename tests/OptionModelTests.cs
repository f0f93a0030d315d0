/*
 * Checks that the option models BitrateLookupInfo and BitrateLookupInfoFD pass their tolerance and
 * data-phase filter settings through to the seekers, by asserting on results shaped by those
 * settings.
 */
using System.Linq;
using Peak.Can.Bitrate.Models;
using Xunit;

namespace Peak.Can.Bitrate.Tests
{
    public class OptionModelTests
    {
        [Fact]
        public void LookupInfoHandsOnTheTolerance()
        {
            SingleBitrate[] found = new BitrateSeeker(new BitrateLookupInfo { TargetedBitsPerSecond = 333333, BitrateTolerance = 1 }).LookUp();
            Assert.NotEmpty(found);
            // Each result must stay within the 1 % tolerance band around 333333.
            Assert.All(found, br => Assert.InRange(br.BitsPerSecond, 333333 * 0.99, 333333 * 1.01));
        }

        [Fact]
        public void LookupInfoFDHandsOnTheDataTolerance()
        {
            BitrateLookupInfoFD options = new BitrateLookupInfoFD
            {
                TargetedArbitrationBitsPerSecond = 500000,
                TargetedDataBitsPerSecond = 3333333,
                DataBitrateTolerance = 1
            };
            // 80 MHz / 3333333 is not a whole number of quanta, so at that clock a data setting
            // needs the tolerance.
            Assert.NotEmpty(new BitrateSeekerFD(options).LookUpFD());
        }

        [Fact]
        public void LookupInfoFDHandsOnTheDataFilter()
        {
            BitrateLookupInfoFD options = new BitrateLookupInfoFD
            {
                TargetedArbitrationBitsPerSecond = 500000,
                TargetedDataBitsPerSecond = 2000000,
                DataFilterBy = FilterOptions.Frequency | FilterOptions.SamplePoint,
                DataMinimumSamplePoint = 70,
                DataMaximumSamplePoint = 80
            };
            CanFDBitrate[] pairs = new BitrateSeekerFD(options).LookUpFD();
            Assert.NotEmpty(pairs);
            // Only the data halves are checked against the 70 to 80 % sample point window.
            Assert.All(pairs.Select(p => p.Data), br => Assert.InRange(BitrateSeekerTests.SamplePoint(br), 70, 80));
        }
    }
}
