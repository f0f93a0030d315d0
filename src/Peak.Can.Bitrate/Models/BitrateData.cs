namespace Peak.Can.Bitrate.Models
{
    /// <summary>
    /// Represents the single CAN bit rate
    /// </summary>
    public class BitrateItem
    {
        /// <summary>
        /// Gets or sets the item index
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets an optional value in text format
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the type of calculation that generates this item
        /// </summary>
        public BitrateType CalculationType { get; set; }

        /// <summary>
        /// Gets or sets the clock frequency that is used in this bit rate setting
        /// </summary>
        public int ClockFrequency { get; set; }

        /// <summary>
        /// Gets or sets the BRP value of this bit rate
        /// </summary>
        public int BRP { get; set; }

        /// <summary>
        /// Gets or sets the TSEG1 value of this bit rate
        /// </summary>
        public int TSEG1 { get; set; }

        /// <summary>
        /// Gets or sets the TSEG2 value of this bit rate
        /// </summary>
        public int TSEG2 { get; set; }

        /// <summary>
        /// Gets or sets the SJW value of this bit rate
        /// </summary>
        public int SJW { get; set; }
    }

    /// <summary>
    /// Represents a CAN FD bit rate
    /// </summary>
    public class BitrateItemFD
    {
        /// <summary>
        /// Gets or sets the 'ID' value
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets a value in readable text
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the clock frequency that is used in this bit rate.
        /// </summary>
        public uint ClockFrequency { get; set; }

        /// <summary>
        /// Gets or sets the BRP value of the arbitration part of this bit rate
        /// </summary>
        public uint ArbitrationBRP { get; set; }

        /// <summary>
        /// Gets or sets the TSEG1 value of the arbitration part of this bit rate
        /// </summary>
        public uint ArbitrationTSEG1 { get; set; }

        /// <summary>
        /// Gets or sets the TSEG2 value of the arbitration part of this bit rate
        /// </summary>
        public uint ArbitrationTSEG2 { get; set; }

        /// <summary>
        /// Gets or sets the SJW value of the arbitration part of this bit rate
        /// </summary>
        public uint ArbitrationSJW { get; set; }

        /// <summary>
        /// Gets or sets the BRP value of the data part of this bit rate
        /// </summary>
        public uint DataBRP { get; set; }

        /// <summary>
        /// Gets or sets the TSEG1 value of the data part of this bit rate
        /// </summary>
        public uint DataTSEG1 { get; set; }

        /// <summary>
        /// Gets or sets the TSEG2 value of the data part of this bit rate
        /// </summary>
        public uint DataTSEG2 { get; set; }

        /// <summary>
        /// Gets or sets the SJW value of the data part of this bit rate
        /// </summary>
        public uint DataSJW { get; set; }
    }
}
