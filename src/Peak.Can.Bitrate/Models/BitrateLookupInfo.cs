namespace Peak.Can.Bitrate.Models
{
    /// <summary>
    /// Bit rate seeking options
    /// </summary>
    public class BitrateLookupInfo
    {
        /// <summary> Creates a new instance of the <see cref="BitrateLookupInfo"/> class </summary>
        public BitrateLookupInfo()
        {
            this.MaximumBitratesCount = -1;
            // With 0 the seeker has no real target, so callers are expected to set this.
            this.TargetedBitsPerSecond = 0;
            // Only 80 MHz is used by default. Each instance gets its own array, so editing one
            // instance's list leaves the others unchanged.
            this.TargetedFrequencies = new ClockFrequency[] { ClockFrequency.Mhz_80};
            this.CalculationType = BitrateType.ArbitrationPhase;
            this.FilterBy = FilterOptions.Frequency;
            // With a tolerance of 0 only exact rates match. 333333 bit/s has none at 80 MHz, since
            // 80000000 / 333333 ≈ 240.0002 is not a whole product of BRP and quanta, but 1 %
            // admits 80000000 / 240 = 333333.33.
            this.BitrateTolerance = 0;
            // The 75..85 % window lies above CalculationLimits.MinimumValidSamplePoint (50 %).
            this.MinimumSamplePoint = 75d;
            this.MaximumSamplePoint = 85d;
            this.MinimumQuantumCount = 3;
            // 385 = 1 + 256 + 128, the longest bit the arbitration limits allow.
            this.MaximumQuantumCount = CalculationLimits.ArbitrationPhase.MaximumTimeQuanta;
            // 128 is the arbitration SJW maximum. SingleBitrate holds any SJW at its mode's
            // maximum, so in SJA1000 mode this becomes 4.
            this.SynchronizationJumpWidth = CalculationLimits.ArbitrationPhase.MaximumSynchronizationJumpWidth;
        }

        /// <summary>
        /// Maximum number of bitrates to be returned
        /// </summary>
        public int MaximumBitratesCount { get; set; }

        /// <summary>
        /// Nominal bit rate target
        /// </summary>
        public int TargetedBitsPerSecond { get; set; }

        /// <summary>
        /// Frequencies to be used during calculation
        /// </summary>
        public ClockFrequency[] TargetedFrequencies { get; set; }

        /// <summary>
        /// Type of calculation algorithm
        /// </summary>
        public BitrateType CalculationType { get; set; }

        /// <summary>
        /// Percentage of tolrance for bit rate calculation
        /// </summary>
        public double BitrateTolerance { get; set; }

        /// <summary>
        /// Filtering type
        /// </summary>
        public FilterOptions FilterBy { get; set; }

        /// <summary>
        /// Minimum number of time quanta
        /// </summary>
        public uint MinimumQuantumCount { get; set; }

        /// <summary>
        /// Maximum number of time quanta
        /// </summary>
        public uint MaximumQuantumCount { get; set; }

        /// <summary>
        /// Minimum percentage of sample point
        /// </summary>
        public double MinimumSamplePoint { get; set; }

        /// <summary>
        /// Maximum percentage of sample point
        /// </summary>
        public double MaximumSamplePoint { get; set; }

        /// <summary>
        /// SJW target value
        /// </summary>
        public uint SynchronizationJumpWidth { get; set; }
    }

    /// <summary>
    /// Represents a single search options
    /// </summary>
    public class BitrateLookupInfoFD
    {
        /// <summary> Creates a new instance of the <see cref="BitrateLookupInfoFD"/> class </summary>
        public BitrateLookupInfoFD()
        {
            this.MaximumBitratesCount = -1;
            this.TargetedArbitrationBitsPerSecond = 0;
            this.TargetedDataBitsPerSecond = 0;
            // Both phases share one list of clocks, which fits CanFDBitrate.IsValid requiring the
            // two settings to use the same frequency.
            this.TargetedFrequencies = new ClockFrequency[] { ClockFrequency.Mhz_80 };
            this.ArbitrationFilterBy = FilterOptions.Frequency;
            this.DataFilterBy = FilterOptions.Frequency;
            this.ArbitrationBitrateTolerance = 0;
            // 3333333 bit/s has no exact setting at 80 MHz (80000000 / 3333333 ≈ 24.000002), so a
            // data target like that needs a tolerance such as 1 % to give pairs.
            this.DataBitrateTolerance = 0;
            this.ArbitrationMinimumSamplePoint = 75d;
            this.ArbitrationMaximumSamplePoint = 85d;
            this.ArbitrationMinimumQuantumCount = 3;
            this.ArbitrationMaximumQuantumCount = CalculationLimits.ArbitrationPhase.MaximumTimeQuanta;
            this.ArbitrationSynchronizationJumpWidth = CalculationLimits.ArbitrationPhase.MaximumSynchronizationJumpWidth;
            this.DataMinimumSamplePoint = 75d;
            this.DataMaximumSamplePoint = 85d;
            this.DataMinimumQuantumCount = 3;
            this.DataMaximumQuantumCount = 385;
            // 16 is the SJW maximum of the data phase limits.
            this.DataSynchronizationJumpWidth = CalculationLimits.DataPhase.MaximumSynchronizationJumpWidth;
        }

        /// <summary>
        /// Maximum number of bitrates to be returned
        /// </summary>
        public int MaximumBitratesCount { get; set; }

        /// <summary>
        /// Arbitration bit rate target
        /// </summary>
        public int TargetedArbitrationBitsPerSecond { get; set; }

        /// <summary>
        /// Data bit rate target
        /// </summary>
        public int TargetedDataBitsPerSecond { get; set; }

        /// <summary>
        /// Frequencies to be used during calculation
        /// </summary>
        public ClockFrequency[] TargetedFrequencies { get; set; }

        /// <summary>
        /// Percentage of tolrance for Arbitration bit rate calculation
        /// </summary>
        public double ArbitrationBitrateTolerance { get; set; }

        /// <summary>
        /// Percentage of tolrance for Data bit rate calculation
        /// </summary>
        public double DataBitrateTolerance { get; set; }

        /// <summary>
        /// Arbitration filtering type
        /// </summary>
        public FilterOptions ArbitrationFilterBy { get; set; }

        /// <summary>
        /// Data filtering type
        /// </summary>
        public FilterOptions DataFilterBy { get; set; }

        /// <summary>
        /// Minimum number of time quanta for Arbitration
        /// </summary>
        public uint ArbitrationMinimumQuantumCount { get; set; }

        /// <summary>
        /// Maximum number of time quanta for Arbitration
        /// </summary>
        public uint ArbitrationMaximumQuantumCount { get; set; }

        /// <summary>
        /// Minimum percentage of sample point for Arbitration
        /// </summary>
        public double ArbitrationMinimumSamplePoint { get; set; }

        /// <summary>
        /// Maximum percentage of sample point for Arbitration
        /// </summary>
        public double ArbitrationMaximumSamplePoint { get; set; }

        /// <summary>
        /// Targeted value for the SJW for Arbitration
        /// </summary>
        public uint ArbitrationSynchronizationJumpWidth { get; set; }

        /// <summary>
        /// Minimum number of time quanta for Data phase
        /// </summary>
        public uint DataMinimumQuantumCount { get; set; }

        /// <summary>
        /// Maximum number of time quanta for Data phase
        /// </summary>
        public uint DataMaximumQuantumCount { get; set; }

        /// <summary>
        /// Minimum percentage of sample point for Data phase
        /// </summary>
        public double DataMinimumSamplePoint { get; set; }

        /// <summary>
        /// Maximum percentage of sample point for Data phase
        /// </summary>
        public double DataMaximumSamplePoint { get; set; }

        /// <summary>
        /// Targeted value for the SJW for Data phase
        /// </summary>
        public uint DataSynchronizationJumpWidth { get; set; }
    }
}
