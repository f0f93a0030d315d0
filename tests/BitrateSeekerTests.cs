/*
 * Checks BitrateSeeker and SingleBitrate. Lookups must return exact rates inside the controller
 * limits of each mode, and filters and tolerance narrow or widen the results. The events and the
 * async call must agree with a plain lookup, the SJA1000 register encoding must pack its fields as
 * expected, and setters must reject out-of-range values. SamplePoint gives the share of the bit,
 * in percent, that lies before the sample point, counting the sync quantum with TSEG1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Peak.Can.Bitrate.Tests
{
    public class BitrateSeekerTests
    {
        internal static double SamplePoint(SingleBitrate br)
        {
            // Example: TSEG1 13 and TSEG2 2 give 14 x 100 / 16 = 87.5.
            return (1d + br.TSEG1) * 100 / (1 + br.TSEG1 + br.TSEG2);
        }

        [Fact]
        public void LookUpFindsExactRatesAndHonoursFilters()
        {
            SingleBitrate[] all = new BitrateSeeker(500000).LookUp();
            Assert.NotEmpty(all);
            Assert.All(all, br =>
            {
                Assert.Equal(500000d, br.BitsPerSecond);
                Assert.InRange((uint)br.Frequency, 20000000u, 80000000u);
                Assert.True(SamplePoint(br) >= 50);
            });
            // 24 MHz / (3 x (1 + 13 + 2)) = 500000, so this setting must be among the unfiltered
            // results.
            Assert.Contains(all, br => br.Frequency == ClockFrequency.Mhz_24 &&
                br.BRP == 3 && br.TSEG1 == 13 && br.TSEG2 == 2 && br.SJW == 1);

            // The asserts below pair these positional arguments: sample point 80 to 85 %, 10 to 20
            // time quanta per bit, and SJW 1, on 40 MHz only.
            BitrateSeeker seeker = new BitrateSeeker(500000, BitrateType.Default, 80, 85, 10, 20, 1,
                new[] { ClockFrequency.Mhz_40 }, FilterOptions.All);
            SingleBitrate[] filtered = seeker.LookUp();
            Assert.NotEmpty(filtered);
            Assert.All(filtered, br =>
            {
                Assert.Equal(ClockFrequency.Mhz_40, br.Frequency);
                Assert.InRange(SamplePoint(br), 80, 85);
                Assert.InRange(1 + br.TSEG1 + br.TSEG2, 10u, 20u);
                Assert.Equal(1u, br.SJW);
            });
        }

        [Theory]
        [InlineData(500000, 0x001Cu)]
        [InlineData(125000, 0x031Cu)]
        public void Sja1000LookUpIncludesLegacyValues(int bitrate, uint btr0btr1)
        {
            SingleBitrate[] found = new BitrateSeeker(bitrate, BitrateType.SJA1000).LookUp();
            Assert.All(found, br => Assert.Equal(ClockFrequency.Mhz_08, br.Frequency));
            // 0x001C decodes to BRP 1, TSEG1 13, TSEG2 2 and SJW 1, giving 8 MHz / 16 = 500000;
            // 0x031C has BRP 4, giving 125000.
            Assert.Contains(found, br => br.BTR0BTR1 == btr0btr1);
        }

        [Fact]
        public void ToleranceWidensTheSearch()
        {
            BitrateSeeker seeker = new BitrateSeeker(333333, BitrateType.ArbitrationPhase, 75, 85, 8, 385, uint.MaxValue,
                new[] { ClockFrequency.Mhz_80 }, FilterOptions.Frequency);
            // 80 MHz / 333333 is about 240.0002 quanta, not a whole number, so no exact setting
            // exists until a tolerance is set.
            Assert.Empty(seeker.LookUp());

            seeker.BitrateTolerance = 1;
            SingleBitrate[] found = seeker.LookUp();
            Assert.NotEmpty(found);
            // With a tolerance of 1, every result must lie within 1 % of the target.
            Assert.All(found, br => Assert.InRange(br.BitsPerSecond, 333333 * 0.99, 333333 * 1.01));
        }

        [Theory]
        [InlineData(BitrateType.FlexCAN, 500000, 8000000u, 256u, 2u, 16u, 2u, 8u, 4u)]
        [InlineData(BitrateType.DataPhase, 2000000, 20000000u, 1024u, 1u, 32u, 1u, 16u, 16u)]
        public void LookUpStaysInsideTheControllerLimits(BitrateType mode, int bitrate, uint minClock, uint maxBrp,
            uint minTseg1, uint maxTseg1, uint minTseg2, uint maxTseg2, uint maxSjw)
        {
            SingleBitrate[] found = new BitrateSeeker(bitrate, mode).LookUp();
            Assert.NotEmpty(found);
            Assert.All(found, br =>
            {
                // The ranges in each InlineData row are the FlexCAN and data phase limits from
                // CalculationLimits.
                Assert.InRange((uint)br.Frequency, minClock, 80000000u);
                Assert.InRange(br.BRP, 1u, maxBrp);
                Assert.InRange(br.TSEG1, minTseg1, maxTseg1);
                Assert.InRange(br.TSEG2, minTseg2, maxTseg2);
                Assert.InRange(br.SJW, 1u, maxSjw);
            });
        }

        [Fact]
        public async Task EventsAndAsyncMatchThePlainLookUp()
        {
            BitrateSeeker seeker = new BitrateSeeker(1000000);
            List<SingleBitrate> raised = new List<SingleBitrate>();
            List<int> counts = new List<int>();
            seeker.OnBitrateFound += (s, e) => raised.Add(e.Bitrate);
            seeker.OnLookupFinished += (s, e) => counts.Add(e.Count);

            SingleBitrate[] found = seeker.LookUp();
            Assert.Equal(found, raised);
            Assert.Equal(new[] { found.Length }, counts);
            // SingleBitrate compares by value, so the async lookup must give equal settings in the
            // same order.
            Assert.Equal(found, await seeker.LookUpAsync());
        }

        [Fact]
        public void Btr0Btr1EncodesTheSja1000Registers()
        {
            Assert.Equal(0x001Cu, SingleBitrate.GetBtr0Btr1(1, 13, 2, 1, SampleMode.OneSample));
            // BTR0 = (2-1)<<6 | (4-1) = 0x43; BTR1 = 0x80 for three samples | (3-1)<<4 | (16-1) =
            // 0xAF.
            Assert.Equal(0x43AFu, SingleBitrate.GetBtr0Btr1(4, 16, 3, 2, SampleMode.ThreeSample));
            // BRP 65 and SJW 5 exceed the register field limits of 64 and 4.
            Assert.Throws<ArgumentOutOfRangeException>(() => SingleBitrate.GetBtr0Btr1(65, 13, 2, 1, SampleMode.OneSample));
            Assert.Throws<ArgumentOutOfRangeException>(() => SingleBitrate.GetBtr0Btr1(1, 13, 2, 5, SampleMode.OneSample));
        }

        [Fact]
        public void SettersRejectInvalidValues()
        {
            BitrateSeeker seeker = new BitrateSeeker(500000);
            Assert.Throws<ArgumentOutOfRangeException>(() => seeker.BitrateTolerance = 100);
            Assert.Throws<ArgumentOutOfRangeException>(() => seeker.BitrateTolerance = -1);
            Assert.Throws<ArgumentException>(() => seeker.Mode = (BitrateType)9);
            BitrateSeekerFD seekerFD = new BitrateSeekerFD(500000, 2000000);
            Assert.Throws<ArgumentOutOfRangeException>(() => seekerFD.ArbitrationBitrateTolerance = 100);
            Assert.Throws<ArgumentOutOfRangeException>(() => seekerFD.DataBitrateTolerance = -1);
        }
    }
}
