using System;

namespace Peak.Can.Bitrate
{
    /// <summary>
    /// Arguments of the event raised when a CAN bit rate is found
    /// </summary>
    public class CanBitrateFoundEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of the <see cref="CanBitrateFoundEventArgs"/> class
        /// </summary>
        public CanBitrateFoundEventArgs(SingleBitrate bitrate)
        {
            // The instance is kept by reference. SJW has a public setter, so a handler that
            // changes it changes the same object.
            this.Bitrate = bitrate;
        }

        /// <summary>
        /// Gets the found bit rate
        /// </summary>
        public SingleBitrate Bitrate { get; private set; }
    }
}
