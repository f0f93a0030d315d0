/*
 * Checks BitrateSeekerFD. Pairs found by LookUpFD share one clock and hit both targeted rates
 * exactly, and the shared-prescaler switch forces equal BRPs. The events and the async call report
 * the same results as a plain lookup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Peak.Can.Bitrate.Tests
{
    public class BitrateSeekerFDTests
    {
        [Fact]
        public void LookUpFDPairsSettingsOfOneClock()
        {
            BitrateSeekerFD seeker = new BitrateSeekerFD(500000, 2000000);
            CanFDBitrate[] pairs = seeker.LookUpFD();
            Assert.NotEmpty(pairs);
            Assert.All(pairs, p =>
            {
                Assert.Equal(p.Arbitration.Frequency, p.Data.Frequency);
                Assert.Equal(500000d, p.Arbitration.BitsPerSecond);
                Assert.Equal(2000000d, p.Data.BitsPerSecond);
            });

            seeker.UseArbitrationPrescalerAsDataPrescaler = true;
            CanFDBitrate[] shared = seeker.LookUpFD();
            Assert.NotEmpty(shared);
            Assert.All(shared, p => Assert.Equal(p.Arbitration.BRP, p.Data.BRP));

            // A data rate below the arbitration rate yields no pairs, which matches the rule that
            // CanFDBitrate.IsValid checks.
            Assert.Empty(new BitrateSeekerFD(1000000, 500000).LookUpFD());
        }

        [Fact]
        public async Task EventsAndAsyncMatchThePlainLookUpFD()
        {
            BitrateSeekerFD seeker = new BitrateSeekerFD(1000000, 4000000, frequencies: new[] { ClockFrequency.Mhz_40 });
            List<CanFDBitrate> raised = new List<CanFDBitrate>();
            List<int> counts = new List<int>();
            seeker.OnBitrateFound += (s, e) => raised.Add(e.Bitrate);
            seeker.OnLookupFinished += (s, e) => counts.Add(e.Count);

            CanFDBitrate[] found = seeker.LookUpFD();
            Assert.NotEmpty(found);
            // CanFDBitrate does not override Equals, so this checks that the same pair instances
            // were raised, in the same order.
            Assert.Equal(found, raised);
            Assert.Equal(new[] { found.Length }, counts);
            CanFDBitrate[] again = await seeker.LookUpBitratesAsync();
            // The second lookup builds new pair objects, so the pairs are compared through their
            // SingleBitrate halves, whose Equals compares values.
            Assert.Equal(found.Select(p => p.Arbitration), again.Select(p => p.Arbitration));
            Assert.Equal(found.Select(p => p.Data), again.Select(p => p.Data));
        }
    }
}
