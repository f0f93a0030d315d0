using System;

namespace Peak.Can.Bitrate
{
    /// <summary>
    /// Arguments of the event raised when a CAN FD bit rate is found
    /// </summary>
    public class CanFdBitrateFoundEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of the <see cref="CanFdBitrateFoundEventArgs"/> class
        /// </summary>
        public CanFdBitrateFoundEventArgs(CanFDBitrate bitrate)
        {
            // The pair and both of its settings are kept by reference, so a handler that sets SJW
            // changes the same objects.
            this.Bitrate = bitrate;
        }

        /// <summary>
        /// Gets the found bit rate
        /// </summary>
        public CanFDBitrate Bitrate { get; private set; }
    }
}
