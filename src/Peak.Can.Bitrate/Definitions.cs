using System;

namespace Peak.Can.Bitrate
{
    /// <summary>
    /// CAN Controller
    /// </summary>
    public enum BitrateType : byte
    {
        /// <summary>Calculation over Nominal Bit Rate</summary>
        Default = 0x00,
        /// <summary>Calculation based on SJA1000 controller</summary>
        SJA1000 = 0x01,
        /// <summary>Calculation based on CAN 2.0B with Arbitration phase</summary>
        ArbitrationPhase = 0x02,
        /// <summary>Calculation based on CAN 2.0B with Data phase</summary>
        DataPhase = 0x03,
        /// <summary>Calculation based on FlexCAN (Freescale microcontrollers)</summary>
        FlexCAN = 0x04,
    };

    /// <summary>
    /// Operands to determine the best solution for the calculation
    /// </summary>
    public enum Operands
    {
        /// <summary>Use the Clock Frequency to determine the nicest nominal bitrate value</summary>
        Frequency = 0,
        /// <summary>Use the BPR to determine the nicest nominal bitrate value</summary>
        BPR = 1,
        /// <summary>Use TSeg1 to determine the nicest nominal bitrate value</summary>
        TSEG1 = 2,
        /// <summary>Use TSeg2 to determine the nicest nominal bitrate value</summary>
        TSEG2 = 3,
        /// <summary>Use SJW to determine the nicest nominal bitrate value</summary>
        SJW = 4,
    }

    /// <summary>
    /// Defines the calculations interpretation of the SAMPLE_MODE, only valid for the SJA1000 algorithm
    /// </summary>
    public enum SampleMode : byte
    {
        /// <summary>Only one sample</summary>
        OneSample = 0x00,
        /// <summary>Three samples for higher electromagnetic noise robustness</summary>
        ThreeSample = 0x01
    }

    /// <summary>
    /// CAN clock frequencies
    /// </summary>
    public enum ClockFrequency : uint
    {
        /// <summary>
        /// Zero is the enum's default value, so an unassigned ClockFrequency field, or a cast from
        /// 0, reads as Default rather than as a real clock rate.
        /// </summary>
        Default = 0,
        /// <summary>
        /// Each value is the clock rate in hertz, so a plain cast gives the frequency directly:
        /// (uint)Mhz_08 is 8000000. Every member, up to 80000000, stays below int.MaxValue
        /// (2147483647), so it also fits BitrateItem.ClockFrequency, which is an int. BitrateItemFD
        /// stores the frequency as a uint, matching this enum.
        /// </summary>
        Mhz_08 = 8000000,
        Mhz_20 = 20000000,
        Mhz_24 = 24000000,
        Mhz_30 = 30000000,
        Mhz_40 = 40000000,
        Mhz_60 = 60000000,
        Mhz_80 = 80000000,
    }

    /// <summary>
    /// Defines the filter to be used during calculation
    /// </summary>
    [Flags]
    public enum FilterOptions
    {
        /// <summary>Calculate for all available options</summary>
        None = 0,
        /// <summary>filter by Clock Frequency</summary>
        Frequency = 0x01,
        /// <summary>filter by Sample point</summary>
        SamplePoint = 0x02,
        /// <summary>filter by Quantum</summary>
        TimeQuanta = 0x08,
        /// <summary>filter by SJW</summary>
        SynchronizationJumpWidth = 0x10,
        /// <summary>Use all available filtering options</summary>
        All = 0xFF,
    }

    /// <summary>
    /// Represents a CAN Bit Rate found during lookup
    /// </summary>
    public delegate void CanBitrateFoundEventHandler(object sender, CanBitrateFoundEventArgs args);

    /// <summary>
    /// Represents a CAN FD Bit Rate found during lookup
    /// </summary>
    public delegate void CanFdBitrateFoundEventHandler(object sender, CanFdBitrateFoundEventArgs args);

    /// <summary>
    /// Represents the notification of finished lookup
    /// </summary>
    public delegate void LookUpFinishedEventHandler(object sender, LookUpFinishedEventArgs args);
}
