using Peak.Can.Bitrate.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Peak.Can.Bitrate
{
    /// <summary>
    /// Helper class that collects possible bit rate calculations according to the given information
    /// </summary>
    public class BitrateSeeker
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="BitrateSeeker"/> class
        /// </summary>
        public BitrateSeeker(BitrateLookupInfo options)
            : this(options.TargetedBitsPerSecond,
                options.CalculationType,
                options.MinimumSamplePoint,
                options.MaximumSamplePoint,
                options.MinimumQuantumCount,
                options.MaximumQuantumCount,
                options.SynchronizationJumpWidth,
                options.TargetedFrequencies,
                options.FilterBy)
        {
            // This runs after the chained constructor has reset AllowTolerance to false and the
            // tolerance to 0. A nonzero tolerance from the options therefore turns AllowTolerance
            // back on, and a zero tolerance leaves it off.
            this.BitrateTolerance = options.BitrateTolerance;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="BitrateSeeker"/> class
        /// </summary>
        public BitrateSeeker(int targetedBitsPerSecond = 0,
            // The type of algorith to be used
            BitrateType mode = BitrateType.Default,
            // Minimum sample point value
            double targetedMinSamplePoint = 75d,
            // Maximum sample point value
            double targetedMaxSamplePoint = 85d,
            // Minimum number of Time Quantums 
            uint targetedMinTqs = 8,
            // Maximum number of Time Quantums 
            uint targetedMaxTqs = 385,
            // Targeted Value for the SJW parameter
            uint targetedSjw = uint.MaxValue,
            // Defined frequencies that can be used to filter calculations
            ClockFrequency[] frequencies = null,
            // Defines the filter options
            FilterOptions filter = FilterOptions.None)
        {
            // Starts as an empty array so that LastResults is never null before the first lookup.
            this.LastResults = new SingleBitrate[0];
            // Creates an instance where all fields are all default, the minimum sample point is 75% and the
            // maximum sample point is 85%
            this.Mode = mode == 0 ? BitrateType.ArbitrationPhase : mode;
            this.TargetedBitsPerSecond = targetedBitsPerSecond;
            this.FilterBy = filter;
            this.AllowTolerance = false;
            this.BitrateTolerance = 0;
            this.IncludeLegacySja1000Values = true;
            this.MinimumSamplePoint = targetedMinSamplePoint;
            this.MaximumSamplePoint = targetedMaxSamplePoint;
            this.MinimumTimeQuantumCount = targetedMinTqs;
            this.MaximumTimeQuantumCount = targetedMaxTqs;
            this.SynchronizationJumpWidth = targetedSjw;
            // Without an explicit set, every frequency except Default and Mhz_08 is allowed. Seek
            // consults this list only when FilterBy includes FilterOptions.Frequency; otherwise
            // every enum value inside the mode limits is tried.
            if (frequencies == null)
                this.RequiredFrequencies =
                    (from ClockFrequency item in Enum.GetValues(typeof(ClockFrequency))
                     where item != ClockFrequency.Default && item != ClockFrequency.Mhz_08
                     select item
                     ).ToArray();
            else
                this.RequiredFrequencies = frequencies;
        }

        /// <summary>
        /// Asynchronously seek for Bit rates
        /// </summary>
        /// <returns>Array with all setting fulfilling the defined conditions</returns>
        public async Task<SingleBitrate[]> LookUpAsync()
        {
            // Runs on a thread-pool thread, so OnBitrateFound and OnLookupFinished are raised on
            // that thread, not on the caller's.
            return await Task.Run(() => { return this.LookUp(); });
        }

        /// <summary>
        /// Seek for Bit rates
        /// </summary>
        /// <returns>Array with all setting fulfilling the defined conditions</returns>
        public SingleBitrate[] LookUp()
        {
            // The measured time covers only Seek, not event handling after it. LastResults is
            // updated before OnLookupFinished fires, so handlers see the new results.
            Stopwatch s = new Stopwatch();
            s.Start();
            this.LastResults = this.Seek();
            s.Stop();
            OnLookupFinished?.Invoke(this, new LookUpFinishedEventArgs(this.LastResults.Length, s.Elapsed));
            return this.LastResults;
        }

        #endregion

        #region BPR calculations

        /// <summary>
        /// Seeks the values that fulfil the condition
        /// </summary>
        /// <returns></returns>
        private SingleBitrate[] Seek()
        {
            double foundSample;
            uint minimumBRP, maximumBRP, iTSEG1, iTSEG2, iBRP, nominal;
            List<SingleBitrate> bitrates = new List<SingleBitrate>();
            // Without the SynchronizationJumpWidth filter flag, the SJW of each candidate follows
            // its TSEG2, and the configured SJW does not restrict the results.
            bool AutomaticSjw = (this.FilterBy & FilterOptions.SynchronizationJumpWidth) != FilterOptions.SynchronizationJumpWidth;
            // Prescaler, segment and frequency bounds all come from the current mode, so changing
            // Mode changes the search space.
            CalculationLimits.DataRanges limits = CalculationLimits.GetLimits(this.m_Mode);

            // Calculates the min and max values for the bit rate settings
            // (using tolerance if given)
            double usedTolerance = this.AllowTolerance ? this.BitrateTolerance : 0;
            // Bounds of the accepted bit rate. Example: a target of 500000 with a 2% tolerance
            // gives 490000 to 510000. A zero tolerance collapses both bounds to the target.
            double minBitRate = this.TargetedBitsPerSecond - (this.TargetedBitsPerSecond * (usedTolerance / 100F));
            double maxBitRate = this.TargetedBitsPerSecond + (this.TargetedBitsPerSecond * (usedTolerance / 100F));

            // Process all available frequencies
            foreach (ClockFrequency frequency in Enum.GetValues(typeof(ClockFrequency)))
            {
                // asserts that the frequency value is inside the limits of the
                // selected operation mode
                if ((uint)frequency < limits.MinimumFrequency || (uint)frequency > limits.MaximumFrequency)
                    continue;

                // If a defined set of frequencies has been defined, jump if
                // the current item's value is not part of the set
                if ((this.FilterBy & FilterOptions.Frequency) == FilterOptions.Frequency &&
                    !this.RequiredFrequencies.Contains(frequency))
                    continue;

                // Calculates the best CAN Clock frequency for the given bit rate.
                // For this, a first approximation is made using the maximum
                // and minimum values for the bit rate.
                minimumBRP = (uint)Math.Ceiling((uint)frequency / maxBitRate);
                // The nominal divider is the product BRP × TQ per bit. Example: 80 MHz at exactly
                // 500000 gives 160..160. When the division is not exact, as with 80 MHz / 333333 ≈
                // 240.0002, the ceiling (241) exceeds the floor (240). The clamp below then leaves
                // a single pass with nominal = 240.
                maximumBRP = (uint)Math.Floor((uint)frequency / minBitRate);

                // The minumum BRP obtained via division could be bigger than the 
                // maximum BRP also obtained via division. So, the smallest between
                // both values must be chosen
                if (maximumBRP < minimumBRP)
                    minimumBRP = maximumBRP;

                // Calculates all possible combinations of bit timing settings that
                // satisfy the bit rate limits
                for (nominal = minimumBRP; nominal <= maximumBRP; nominal++)
                {
                    // The nominal BRP value is splitted in its BRP and TSEGs values
                    // (The nominal BRP value is a product of the 3 parameters)
                    for (iBRP = limits.MinimumPrescaler; iBRP <= limits.MaximumPrescaler; iBRP++)
                    {
                        // Only prescalers that divide the nominal value exactly are used. Example:
                        // nominal 160 with iBRP 2 gives 80 TQ per bit, which is then checked
                        // against MaximumTimeQuanta.
                        if (nominal % iBRP != 0)
                            continue;

                        uint TQ = nominal / iBRP;
                        if (TQ > limits.MaximumTimeQuanta)
                            continue;

                        // Calculates the values for TSEG1 and TSEG2
                        for (iTSEG1 = limits.MinimumTimeSegment1; iTSEG1 <= limits.MaximumTimeSegment1; iTSEG1++)
                        {
                            // One TQ per bit is the sync segment, so TQ = 1 + TSEG1 + TSEG2. When
                            // iTSEG1 + 1 exceeds TQ, the unsigned subtraction wraps to a very
                            // large value, and the TSEG2 range check below is what discards it.
                            iTSEG2 = TQ -1 - iTSEG1;
                            if (iTSEG2 < limits.MinimumTimeSegment2 || iTSEG2 > limits.MaximumTimeSegment2)
                                continue;

                            // Calculates the sample point
                            foundSample = ((1D + iTSEG1) / (1D + iTSEG1 + iTSEG2)) * 100;

                            // If the Sample Point is below the minimum valid value (50% by CiA), do not use it. It could make the controller unstable
                            if (foundSample < CalculationLimits.MinimumValidSamplePoint)
                                continue;

                            // If a filter is defined, and it is based on Sample Point, the sample point of 
                            // the actual bitrate setting must be inside the filter limits
                            if ((this.FilterBy & FilterOptions.SamplePoint) == FilterOptions.SamplePoint)
                                if (foundSample < this.MinimumSamplePoint || foundSample > this.MaximumSamplePoint)
                                    continue;

                            // If a filter is defined, and it is based on Time Quantums, the total number of TQs
                            // of the actual bitrate setting must be inside the filter limits
                            if ((this.FilterBy & FilterOptions.TimeQuanta) == FilterOptions.TimeQuanta)
                            {
                                // The total here always equals TQ from the prescaler split.
                                uint TotalTq = 1 + iTSEG1 + iTSEG2;
                                if (TotalTq < this.MinimumTimeQuantumCount || TotalTq > this.MaximumTimeQuantumCount)
                                    continue;
                            }

                            // In automatic calculation mode, the SJW parameter is taken from TSEG2.
                            // Otherwise, the targeted SJW value must not be bigger than TSEG2
                            if (AutomaticSjw)
                                SynchronizationJumpWidth = iTSEG2;
                            else if (SynchronizationJumpWidth > iTSEG2)
                                continue;

                            // builds a new Bit Rate setting from all calculated values
                            SingleBitrate newBr = new SingleBitrate(this.m_Mode,
                                frequency,
                                iBRP,
                                iTSEG1,
                                iTSEG2,
                                SynchronizationJumpWidth,
                                SampleMode.OneSample
                            );

                            // A candidate is dropped if the constructed setting does not hold
                            // exactly the SJW that was requested.
                            if (newBr.SJW != SynchronizationJumpWidth)
                                continue;

                            // If there is no tolerance, any calculated BR must be inside the range of minimum
                            // and maximum clock relative to the targeted bite rate value
                            if (!(usedTolerance == 0 && newBr.BitsPerSecond != TargetedBitsPerSecond))
                            {
                                // For all other standard BRs, check if the given frequency
                                // can provide this same standard BR with other SJW
                                if (AutomaticSjw && this.IncludeLegacySja1000Values)
                                {
                                    // A candidate reaches this block only when tolerance is
                                    // nonzero or its bit rate matches the target exactly. With a
                                    // tolerance, the nominal range above has already enforced the
                                    // bounds.
                                    SingleBitrate std;
                                    // Only 24 MHz and 8 MHz settings can produce a standard
                                    // variant. The variant is added at most once, even when
                                    // several candidates map to it.
                                    if (this.CheckForStandardBitrate(newBr, out std) && (!bitrates.Contains(std)))
                                    {
                                        // The standard variant is listed ahead of the candidate it
                                        // was derived from, and both are announced through
                                        // OnBitrateFound.
                                        bitrates.Add(std);
                                        OnBitrateFound?.Invoke(this, new CanBitrateFoundEventArgs(std));
                                    }
                                }
                                // Finally adds the BR value to the collection
                                bitrates.Add(newBr);
                                OnBitrateFound?.Invoke(this, new CanBitrateFoundEventArgs(newBr));
                            }
                        }
                    }
                }
            }
            // The result is empty when no frequency, prescaler or segment combination passes every
            // filter.
            return bitrates.ToArray();
        }

        /// <summary>
        /// Checks if the generated bit rate equals a standard bit rate value
        /// </summary>
        private bool CheckForStandardBitrate(SingleBitrate foundBr, out SingleBitrate stdBr)
        {
            // stdBr is null whenever the frequency is neither 24 MHz nor 8 MHz.
            stdBr = null;
            // For standard CAN (ISO 11898)
            if (foundBr.Frequency == ClockFrequency.Mhz_24)
                return this.CheckForStandardCanBitrate(foundBr, out stdBr);

            // For SJA1000
            if (foundBr.Frequency == ClockFrequency.Mhz_08)
                return this.CheckForStandardSja1000Bitrate(foundBr, out stdBr);

            return false;
        }

        /// <summary>
        /// Checks if the generated bit rate equals a standard bit rate value using the BTR0BTR1 values
        /// </summary>
        private bool CheckForStandardCanBitrate(SingleBitrate foundBr, out SingleBitrate stdBr)
        {
            // stdBr is meaningful only when true is returned. On false it may hold the last copy
            // that was tried.
            stdBr = null;

            // BRP is divided by 3 below, so values under 3 would give a zero prescaler. Integer
            // division truncates: a BRP of 6 or 7 both give 2.
            if (foundBr.BRP < 3)
                return false;

            // SJW values are tried from 1 up to TSEG2, so the lowest matching SJW wins. If TSEG2
            // is 0, nothing is tried.
            for (uint sjw = 1; sjw <= foundBr.TSEG2; sjw++)
            {
                // Each attempt works on a copy, so the candidate passed in is never modified.
                stdBr = new SingleBitrate(foundBr);
                stdBr.SJW = sjw;

                // A failure to compute BTR0BTR1 for one SJW is ignored, and the next SJW is tried.
                try
                {
                    // Calculates the complementary BTR0BTR1 value according to the 
                    // BRP, TSEG1 and TSEG parameter values
                    uint btr0btr1 = SingleBitrate.GetBtr0Btr1(
                        stdBr.BRP / 3,
                        stdBr.TSEG1,
                        stdBr.TSEG2,
                        sjw,
                        stdBr.SampleCount);

                    // This list is the same as the one in CheckForStandardSja1000Bitrate, so both
                    // must be changed together.
                    switch (btr0btr1)
                    {
                        case 0x0014: // 1 MBit/sec
                        case 0x0016: // 800 kBit/sec
                        case 0x001C: // 500 kBit/sec
                        case 0x011C: // 250 kBit/sec
                        case 0x031C: // 125 kBit/sec
                        case 0x1414:
                        case 0x432F: // 100 kBit/sec
                        case 0x472F: // 50 kBit/sec
                        case 0x532F: // 20 kBit/sec
                        case 0x672F: // 10 kBit/sec
                        case 0x7f7F: // 5 Kbit/sec
                        case 0x852B:
                        case 0x8B2F:
                        case 0xC34E:
                            return true;
                    }
                }
                catch { }
            }
            return false;
        }

        /// <summary>
        /// Checks if the generated bit rate equals a standard bit rate value
        /// </summary>
        private bool CheckForStandardSja1000Bitrate(SingleBitrate foundBr, out SingleBitrate stdBr)
        {
            stdBr = null;
            try
            {
                // Unlike the 24 MHz check, any exception ends the whole search and returns false
                // instead of trying the next SJW.
                for (uint sjw = 1; sjw <= foundBr.TSEG2; sjw++)
                {
                    stdBr = new SingleBitrate(foundBr);
                    stdBr.SJW = sjw;

                    // The value comes from the copy's own BTR0BTR1 property, with no BRP scaling.
                    switch (stdBr.BTR0BTR1)
                    {
                        case 0x0014: // 1 MBit/sec
                        case 0x0016: // 800 kBit/sec
                        case 0x001C: // 500 kBit/sec
                        case 0x011C: // 250 kBit/sec
                        case 0x031C: // 125 kBit/sec
                        case 0x1414:
                        case 0x432F: // 100 kBit/sec
                        case 0x472F: // 50 kBit/sec
                        case 0x532F: // 20 kBit/sec
                        case 0x672F: // 10 kBit/sec
                        case 0x7f7F: // 5 Kbit/sec
                        case 0x852B:
                        case 0x8B2F:
                        case 0xC34E:
                            return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Event raised after a lookup has finished
        /// </summary>
        public event LookUpFinishedEventHandler OnLookupFinished;

        /// <summary>
        /// Event raised after a new bit rate has been found
        /// </summary>
        public event CanBitrateFoundEventHandler OnBitrateFound;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the targeted bit rate values
        /// </summary>
        public int TargetedBitsPerSecond { get; set; }

        /// <summary>
        /// Gets the calculation mode of the seeker
        /// </summary>
        public BitrateType Mode
        {
            get { return this.m_Mode; }
            set { this.SetMode(value); }
        }
        private BitrateType m_Mode;

        /// <summary>
        /// Gets the result of the last calculation
        /// </summary>
        public SingleBitrate[] LastResults { get; private set; }
        /// <summary>
        /// Gets a value indicating if tolerance is defines in percentage
        /// </summary>
        public bool AllowTolerance { get; set; }

        /// <summary>
        /// Gets the bit rate tolerance in percentage
        /// </summary>
        public double BitrateTolerance
        {
            get { return this.m_bitrateTolerance; }
            set { this.SetBitrateTolerance(value); }
        }
        private double m_bitrateTolerance;

        /// <summary>
        /// Gets the filtering options to be used during lookup
        /// </summary>
        public FilterOptions FilterBy { get; set; }

        /// <summary>
        /// Gets the possible CAN clock frequencies that should be used for the look up
        /// </summary>
        public ClockFrequency[] RequiredFrequencies { get; set; }

        /// <summary>
        /// Gets the minimum value for the the sample point
        /// </summary>
        public double MinimumSamplePoint { get; set; }

        /// <summary>
        /// Gets the maximum value for the the sample point
        /// </summary>
        public double MaximumSamplePoint { get; set; }

        /// <summary>
        /// Gets the minimum value of Quantums per bit
        /// </summary>
        public uint MinimumTimeQuantumCount { get; set; }

        /// <summary>
        /// Gets the maximum value of Quantums per bit
        /// </summary>
        public uint MaximumTimeQuantumCount { get; set; }

        /// <summary>
        /// Gets the value of the Synchronization Jump Width.
        /// It can be set automatically ( = 4294967295).
        /// </summary>
        public uint SynchronizationJumpWidth { get; set; }

        /// <summary>
        /// Indicates if CAN bit rates must be calculated with
        /// a automatic SJA1000 values
        /// </summary>
        public bool IncludeLegacySja1000Values { get; set; }

        /// <summary>Set the value for the <see cref="P:Mode"/> property</summary>
        /// <param name="value"> Value to set </param>
        private void SetMode(BitrateType value)
        {
            // Default is stored as ArbitrationPhase, so Mode never reads back as Default. Any
            // value outside the listed ones throws.
            switch (value)
            {
                case BitrateType.Default:
                    this.m_Mode = BitrateType.ArbitrationPhase;
                    break;
                case BitrateType.SJA1000:
                case BitrateType.ArbitrationPhase:
                case BitrateType.DataPhase:
                case BitrateType.FlexCAN:
                    this.m_Mode = value;
                    break;
                default:
                    throw new ArgumentException("BitrateSeeker.SetMode",
                        "The given argument is not a valid CalculationType value");
            }
        }

        /// <summary>Set the value for the <see cref="P:BitrateTolerance"/> property</summary>
        /// <param name="value"> Value to set </param>
        private void SetBitrateTolerance(double value)
        {
            // The accepted range is 0 up to but not including 100. A value of 100 would make the
            // lower bit rate bound zero.
            if ((value < 0) || (value >= 100))
                throw new ArgumentOutOfRangeException("BitrateSeeker.BitrateTolerance",
                    "The given value is outside the limits (min: 0.00 - max: 99.99)");

            this.m_bitrateTolerance = value;
            // Only a nonzero value switches AllowTolerance on. Setting 0 leaves the flag as it
            // was, and Seek then uses no tolerance only because the value is 0.
            if (value != 0)
                this.AllowTolerance = true;
        }

        #endregion
    }
}
