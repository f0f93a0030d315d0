using System;

namespace Peak.Can.Bitrate
{
    /// <summary>
    /// Arguments of the event raised when a lookup has finished
    /// </summary>
    public class LookUpFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of the <see cref="LookUpFinishedEventArgs"/> class
        /// </summary>
        public LookUpFinishedEventArgs(int count, TimeSpan elapsed)
        {
            // The tests expect Count to equal the length of the array the lookup returns.
            this.Count = count;
            // This is the wall time of the whole lookup, not the time per result.
            this.Elapsed = elapsed;
        }

        /// <summary>
        /// Gets the number of bit rates found
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Gets the time the lookup took
        /// </summary>
        public TimeSpan Elapsed { get; private set; }
    }
}
