using System;

namespace Peak.Can.Bitrate
{
    /// <summary>
    /// Represents one bit timing setting of a CAN controller
    /// </summary>
    public class SingleBitrate
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="SingleBitrate"/> class.
        /// An SJW above the maximum of the mode is held at that maximum
        /// </summary>
        public SingleBitrate(BitrateType mode, ClockFrequency frequency, uint brp, uint tseg1, uint tseg2, uint sjw, SampleMode sampleMode)
        {
            this.Mode = mode;
            this.Frequency = frequency;
            this.BRP = brp;
            this.TSEG1 = tseg1;
            this.TSEG2 = tseg2;
            // The SJW is clamped only here. For example, 128 in SJA1000 mode becomes 4. The public
            // setter does not clamp, so a later assignment can go past the mode's maximum.
            this.SJW = Math.Min(sjw, CalculationLimits.GetLimits(mode).MaximumSynchronizationJumpWidth);
            this.SampleCount = sampleMode;
        }

        /// <summary>
        /// Creates a copy of the given <see cref="SingleBitrate"/>
        /// </summary>
        public SingleBitrate(SingleBitrate other)
            : this(other.Mode, other.Frequency, other.BRP, other.TSEG1, other.TSEG2, other.SJW, other.SampleCount)
        { }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the calculation mode of this setting
        /// </summary>
        public BitrateType Mode { get; private set; }

        /// <summary>
        /// Gets the clock frequency of this setting
        /// </summary>
        public ClockFrequency Frequency { get; private set; }

        /// <summary>
        /// Gets the prescaler (BRP)
        /// </summary>
        public uint BRP { get; private set; }

        /// <summary>
        /// Gets the time segment 1 (TSEG1), propagation segment included
        /// </summary>
        public uint TSEG1 { get; private set; }

        /// <summary>
        /// Gets the time segment 2 (TSEG2)
        /// </summary>
        public uint TSEG2 { get; private set; }

        /// <summary>
        /// Gets or sets the Synchronization Jump Width (SJW)
        /// </summary>
        public uint SJW { get; set; }

        /// <summary>
        /// Gets the sample mode
        /// </summary>
        public SampleMode SampleCount { get; private set; }

        /// <summary>
        /// Gets the bit rate of this setting: clock / (BRP x (1 + TSEG1 + TSEG2))
        /// </summary>
        public double BitsPerSecond
        {
            // ClockFrequency is cast through uint to get the clock in Hz. For example, 24 MHz with
            // BRP 3, TSEG1 13 and TSEG2 2 gives 24000000 / (3 × 16) = 500000.
            get { return (double)(uint)this.Frequency / (this.BRP * (1 + this.TSEG1 + this.TSEG2)); }
        }

        /// <summary>
        /// Gets the SJA1000 bus timing registers of this setting (BTR0 in the high byte, BTR1 in the low one)
        /// </summary>
        public uint BTR0BTR1
        {
            // This throws ArgumentOutOfRangeException for any setting outside the SJA1000 fields,
            // such as an arbitration setting with BRP above 64.
            get { return GetBtr0Btr1(this.BRP, this.TSEG1, this.TSEG2, this.SJW, this.SampleCount); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Calculates the SJA1000 bus timing registers (BTR0 in the high byte, BTR1 in the low one)
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">A value does not fit its register field</exception>
        public static uint GetBtr0Btr1(uint brp, uint tseg1, uint tseg2, uint sjw, SampleMode sampleMode)
        {
            // The ranges are checked before the 1 is subtracted, because with uint 0 - 1 wraps to
            // 0xFFFFFFFF and would spill into the neighbouring bit fields.
            if (brp < 1 || brp > 64)
                throw new ArgumentOutOfRangeException("brp", "The given value is outside the limits (min: 1 - max: 64)");
            if (tseg1 < 1 || tseg1 > 16)
                throw new ArgumentOutOfRangeException("tseg1", "The given value is outside the limits (min: 1 - max: 16)");
            if (tseg2 < 1 || tseg2 > 8)
                throw new ArgumentOutOfRangeException("tseg2", "The given value is outside the limits (min: 1 - max: 8)");
            if (sjw < 1 || sjw > 4)
                throw new ArgumentOutOfRangeException("sjw", "The given value is outside the limits (min: 1 - max: 4)");

            // BTR0 holds SJW - 1 in bits 7..6 and BRP - 1 in bits 5..0. For example, BRP 4 with
            // SJW 2 gives 0x43.
            uint btr0 = ((sjw - 1) << 6) | (brp - 1);
            // BTR1 holds the three-sample flag in bit 7, TSEG2 - 1 in bits 6..4 and TSEG1 - 1 in
            // bits 3..0. For example, TSEG1 16, TSEG2 3 with three samples gives 0x80 | 0x20 |
            // 0x0F = 0xAF.
            uint btr1 = ((sampleMode == SampleMode.ThreeSample ? 1u : 0u) << 7) | ((tseg2 - 1) << 4) | (tseg1 - 1);
            // For example, BRP 1, TSEG1 13, TSEG2 2, SJW 1 and one sample give 0x001C.
            return (btr0 << 8) | btr1;
        }

        /// <summary>
        /// Determines whether the given object is a setting with the same values
        /// </summary>
        public override bool Equals(object obj)
        {
            // Equality includes SJW, which is mutable. Changing it while the object sits in a
            // hashed collection loses the entry.
            SingleBitrate other = obj as SingleBitrate;
            return other != null &&
                this.Mode == other.Mode &&
                this.Frequency == other.Frequency &&
                this.BRP == other.BRP &&
                this.TSEG1 == other.TSEG1 &&
                this.TSEG2 == other.TSEG2 &&
                this.SJW == other.SJW &&
                this.SampleCount == other.SampleCount;
        }

        /// <summary>
        /// Gets a hash code from the values of this setting
        /// </summary>
        public override int GetHashCode()
        {
            // Fields overlap in the shifted bits, which is fine for a hash since equal settings
            // still give equal codes. The cast to int relies on unchecked conversion, the C#
            // default.
            return (int)((uint)this.Frequency ^ (this.BRP << 20) ^ (this.TSEG1 << 10) ^ (this.TSEG2 << 2) ^
                (this.SJW << 14) ^ ((uint)this.Mode << 28) ^ ((uint)this.SampleCount << 31));
        }

        #endregion
    }
}
