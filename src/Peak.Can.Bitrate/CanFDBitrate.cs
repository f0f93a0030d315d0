namespace Peak.Can.Bitrate
{
    /// <summary>
    /// Represents a CAN FD bit rate: a pair of arbitration and data phase settings
    /// </summary>
    public class CanFDBitrate
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="CanFDBitrate"/> class
        /// </summary>
        public CanFDBitrate(SingleBitrate arbitration, SingleBitrate data)
        {
            // Neither phase is copied. Both are kept as given, and IsValid reads them each time it
            // is asked.
            this.Arbitration = arbitration;
            this.Data = data;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the arbitration phase setting
        /// </summary>
        public SingleBitrate Arbitration { get; private set; }

        /// <summary>
        /// Gets the data phase setting
        /// </summary>
        public SingleBitrate Data { get; private set; }

        /// <summary>
        /// Gets a value indicating if both settings run on the same clock frequency
        /// and the data phase is not slower than the arbitration phase
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Equal rates count as valid. For example, 500 kbit/s with 2 Mbit/s on one clock
                // is valid, while 1 Mbit/s with 500 kbit/s is not, and neither is a pair whose
                // phases use different clocks.
                return this.Arbitration.Frequency == this.Data.Frequency &&
                    this.Data.BitsPerSecond >= this.Arbitration.BitsPerSecond;
            }
        }

        #endregion
    }
}
