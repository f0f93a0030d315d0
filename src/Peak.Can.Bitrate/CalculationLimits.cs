namespace Peak.Can.Bitrate
{
    /// <summary>
    /// Bit timing limits of the CAN controllers used by each calculation mode
    /// </summary>
    public static class CalculationLimits
    {
        #region Types

        /// <summary>
        /// Ranges of the bit timing values of a CAN controller.
        /// TSEG1 includes the propagation segment, so a bit is 1 + TSEG1 + TSEG2 time quanta
        /// </summary>
        public class DataRanges
        {
            /// <summary>Gets the minimum clock frequency, in Hz</summary>
            public uint MinimumFrequency { get; internal set; }

            /// <summary>Gets the maximum clock frequency, in Hz</summary>
            public uint MaximumFrequency { get; internal set; }

            /// <summary>Gets the minimum value of the prescaler (BRP)</summary>
            public uint MinimumPrescaler { get; internal set; }

            /// <summary>Gets the maximum value of the prescaler (BRP)</summary>
            public uint MaximumPrescaler { get; internal set; }

            /// <summary>Gets the maximum number of time quanta per bit</summary>
            public uint MaximumTimeQuanta { get; internal set; }

            /// <summary>Gets the minimum value of TSEG1</summary>
            public uint MinimumTimeSegment1 { get; internal set; }

            /// <summary>Gets the maximum value of TSEG1</summary>
            public uint MaximumTimeSegment1 { get; internal set; }

            /// <summary>Gets the minimum value of TSEG2</summary>
            public uint MinimumTimeSegment2 { get; internal set; }

            /// <summary>Gets the maximum value of TSEG2</summary>
            public uint MaximumTimeSegment2 { get; internal set; }

            /// <summary>Gets the maximum value of the Synchronization Jump Width</summary>
            public uint MaximumSynchronizationJumpWidth { get; internal set; }
        }

        #endregion

        #region Limits

        /// <summary>
        /// Minimum valid sample point in percentage (CiA). Settings below it are not used
        /// </summary>
        public const double MinimumValidSamplePoint = 50;

        /// <summary>
        /// Limits of the SJA1000 controller
        /// </summary>
        private static readonly DataRanges Sja1000 = new DataRanges
        {
            MinimumFrequency = 8000000, MaximumFrequency = 8000000,
            MinimumPrescaler = 1, MaximumPrescaler = 64, MaximumTimeQuanta = 25,
            MinimumTimeSegment1 = 1, MaximumTimeSegment1 = 16,
            MinimumTimeSegment2 = 1, MaximumTimeSegment2 = 8,
            MaximumSynchronizationJumpWidth = 4
        };

        /// <summary>
        /// Limits of the arbitration phase (CAN FD nominal bit rate)
        /// </summary>
        public static readonly DataRanges ArbitrationPhase = new DataRanges
        {
            MinimumFrequency = 20000000, MaximumFrequency = 80000000,
            MinimumPrescaler = 1, MaximumPrescaler = 1024, MaximumTimeQuanta = 385,
            MinimumTimeSegment1 = 1, MaximumTimeSegment1 = 256,
            MinimumTimeSegment2 = 1, MaximumTimeSegment2 = 128,
            MaximumSynchronizationJumpWidth = 128
        };

        /// <summary>
        /// Limits of the data phase (CAN FD data bit rate)
        /// </summary>
        public static readonly DataRanges DataPhase = new DataRanges
        {
            MinimumFrequency = 20000000, MaximumFrequency = 80000000,
            MinimumPrescaler = 1, MaximumPrescaler = 1024, MaximumTimeQuanta = 49,
            MinimumTimeSegment1 = 1, MaximumTimeSegment1 = 32,
            MinimumTimeSegment2 = 1, MaximumTimeSegment2 = 16,
            MaximumSynchronizationJumpWidth = 16
        };

        /// <summary>
        /// Limits of the FlexCAN controller (Freescale microcontrollers)
        /// </summary>
        private static readonly DataRanges FlexCan = new DataRanges
        {
            MinimumFrequency = 8000000, MaximumFrequency = 80000000,
            MinimumPrescaler = 1, MaximumPrescaler = 256, MaximumTimeQuanta = 25,
            MinimumTimeSegment1 = 2, MaximumTimeSegment1 = 16,
            MinimumTimeSegment2 = 2, MaximumTimeSegment2 = 8,
            MaximumSynchronizationJumpWidth = 4
        };

        /// <summary>
        /// Gets the limits of the given calculation mode
        /// </summary>
        /// <param name="mode">Calculation mode (Default is the arbitration phase)</param>
        /// <returns>The bit timing ranges of the mode</returns>
        public static DataRanges GetLimits(BitrateType mode)
        {
            // Any mode without its own case, Default included, gets the arbitration limits, so a
            // mode added to BitrateType falls here until it has a case. The returned objects are
            // shared static instances and every caller sees the same values.
            switch (mode)
            {
                // The SJA1000 clock is fixed at 8 MHz because minimum and maximum frequency are
                // equal. BRP 1..64, TSEG1 1..16, TSEG2 1..8 and SJW up to 4 are the same ranges
                // GetBtr0Btr1 enforces.
                case BitrateType.SJA1000:
                    return Sja1000;
                // Each MaximumTimeQuanta is 1 + MaximumTimeSegment1 + MaximumTimeSegment2: data 1
                // + 32 + 16 = 49, arbitration 1 + 256 + 128 = 385.
                case BitrateType.DataPhase:
                    return DataPhase;
                // FlexCAN needs at least 2 quanta in each segment, so its shortest bit is 1 + 2 +
                // 2 = 5 quanta, against 3 for the other modes.
                case BitrateType.FlexCAN:
                    return FlexCan;
                default:
                    return ArbitrationPhase;
            }
        }

        #endregion
    }
}
