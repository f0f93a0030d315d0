using System;
using System.Linq;
using Peak.Can.Bitrate.Models;

namespace Peak.Can.Bitrate.Example
{
    /// <summary>
    /// Seeks the bit timing settings of a nominal bit rate and, optionally, of a CAN FD data bit rate on 80 MHz.
    /// Usage: Example nominal-bit-rate [data-bit-rate]
    /// </summary>
    public static class Program
    {
        private static string Format(SingleBitrate br)
        {
            return string.Format("clock {0} Hz, BRP {1}, TSEG1 {2}, TSEG2 {3}, SJW {4}: {5} bit/s",
                (uint)br.Frequency, br.BRP, br.TSEG1, br.TSEG2, br.SJW, br.BitsPerSecond);
        }

        /// <summary>
        /// Prints the settings found for the bit rates given on the command line
        /// </summary>
        public static void Main(string[] args)
        {
            BitrateLookupInfo options = new BitrateLookupInfo
            {
                TargetedBitsPerSecond = int.Parse(args[0]),
                FilterBy = FilterOptions.Frequency | FilterOptions.SamplePoint
            };
            SingleBitrate[] found = new BitrateSeeker(options).LookUp();
            Console.WriteLine("{0} settings for {1} bit/s on 80 MHz with sample points of 75-85%", found.Length, options.TargetedBitsPerSecond);
            foreach (SingleBitrate br in found.Take(5))
                Console.WriteLine("  " + Format(br));

            if (args.Length < 2)
                return;

            BitrateLookupInfoFD optionsFD = new BitrateLookupInfoFD
            {
                TargetedArbitrationBitsPerSecond = options.TargetedBitsPerSecond,
                TargetedDataBitsPerSecond = int.Parse(args[1])
            };
            CanFDBitrate[] pairs = new BitrateSeekerFD(optionsFD).LookUpFD();
            Console.WriteLine("{0} CAN FD pairs for {1} / {2} bit/s on 80 MHz", pairs.Length,
                optionsFD.TargetedArbitrationBitsPerSecond, optionsFD.TargetedDataBitsPerSecond);
            foreach (CanFDBitrate pair in pairs.Take(5))
                Console.WriteLine("  arbitration " + Format(pair.Arbitration) + Environment.NewLine + "  data        " + Format(pair.Data));
        }
    }
}
