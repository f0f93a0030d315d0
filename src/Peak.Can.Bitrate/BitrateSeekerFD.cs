using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Peak.Can.Bitrate
{
    /// <summary>
    /// Helper class that seek possible bit rate calculations according to the given information
    /// </summary>
    public class BitrateSeekerFD
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="BitrateSeekerFD"/> class
        /// </summary>
        /// <param name="options">Bit rate generation options</param>
        public BitrateSeekerFD(Models.BitrateLookupInfoFD options)
            : this(options.TargetedArbitrationBitsPerSecond,
                options.TargetedDataBitsPerSecond,
                options.ArbitrationMinimumSamplePoint,
                options.ArbitrationMaximumSamplePoint,
                options.DataMinimumSamplePoint,
                options.DataMaximumSamplePoint,
                options.ArbitrationMinimumQuantumCount,
                options.ArbitrationMaximumQuantumCount,
                options.DataMinimumQuantumCount,
                options.DataMaximumQuantumCount,
                options.ArbitrationSynchronizationJumpWidth,
                options.DataSynchronizationJumpWidth,
                options.TargetedFrequencies,
                options.ArbitrationFilterBy,
                options.DataFilterBy,
                options.ArbitrationBitrateTolerance,
                options.DataBitrateTolerance)
        { }

        /// <summary>
        /// Creates a new instance of the <see cref="BitrateSeekerFD"/> class
        /// </summary>
        public BitrateSeekerFD(int targetedArbitrationBitsPerSecond = 0,
            int targetedDataBitsPerSecond = 0,
            // Minimum sample point value for the Arbitration phase
            double targetedArbitrationMinSamplePoint = 75d,
            // Maximum sample point value for the  Arbitration phase
            double targetedArbitrationMaxSamplePoint = 85d,
            // Minimum sample point value for the Data phase
            double targetedDataMinSamplePoint = 75d,
            // Maximum sample point value for the  Data phase
            double targetedDataMaxSamplePoint = 85d,
            // Minimum number of Time Quantums for the Arbitration phase
            uint targetArbitrationMinTqs = 8,
            // Maximum number of Time Quantums for the Arbitration phase
            uint targetArbitrationMaxTqs = 385,
            // Minimum number of Time Quantums for the Data phase
            uint targetDataMinTqs = 8,
            // Maximum number of Time Quantums for the Data phase
            uint targetDataMaxTqs = 49,
            // Targeted Value for the SJW parameter for the Arbitration phase
            uint targetArbitrationSjw = uint.MaxValue,
            // Targeted Value for the SJW parameter for the Data phase
            uint targetDataSjw = uint.MaxValue,
            // Defined frequencies that can be used to filter calculations
            ClockFrequency[] frequencies = null,
            // Filter options for Arbitrationbit rate
            FilterOptions arbitrationFilterOptions = FilterOptions.Frequency,
            // Filter options for Data bit rate
            FilterOptions dataFilterOptions = FilterOptions.Frequency,
            // Tolerance in percentage for Arbitration bit rate
            double arbitrationBitrateTolerance = 0,
            // Tolerance in percentage for Data  bit rate
            double dataBitratetolerance = 0)
        {
            // Starts as an empty array so that LastResults is never null before the first lookup.
            this.LastResults = new CanFDBitrate[0];
            this.TargetedArbitrationBitsPerSecond = targetedArbitrationBitsPerSecond;
            this.TargetedDataBitsPerSecond = targetedDataBitsPerSecond;
            this.ArbitrationMinimumSamplePoint = targetedArbitrationMinSamplePoint;
            this.ArbitrationMaximumSamplePoint = targetedArbitrationMaxSamplePoint;
            this.DataMinimumSamplePoint = targetedDataMinSamplePoint;
            this.DataMaximumSamplePoint = targetedDataMaxSamplePoint;
            this.ArbitrationMinimumQuantumCount = targetArbitrationMinTqs;
            this.ArbitrationMaximumQuantumCount = targetArbitrationMaxTqs;
            this.DataMinimumQuantumCount = targetDataMinTqs;
            this.DataMaximumQuantumCount = targetDataMaxTqs;
            this.ArbitrationSynchronizationJumpWidth = targetArbitrationSjw;
            this.DataSynchronizationJumpWidth = targetDataSjw;
            // A null set falls back to every frequency except Default and Mhz_08. Both phase
            // lookups always filter by this list.
            if (frequencies == null)
                this.TargetedFrequencies =
                    (from ClockFrequency item in System.Enum.GetValues(typeof(ClockFrequency))
                     where item != ClockFrequency.Default && item != ClockFrequency.Mhz_08
                     select item
                     ).ToArray();
            else
                this.TargetedFrequencies = frequencies;
            this.ArbitrationFilterBy = arbitrationFilterOptions;
            this.DataFilterBy = dataFilterOptions;
            // The tolerances are assigned last. A nonzero value switches the matching Allow flag
            // on, and a zero value leaves it at its default of false.
            this.ArbitrationBitrateTolerance = arbitrationBitrateTolerance;
            this.DataBitrateTolerance = dataBitratetolerance;
        }

        #endregion

        #region Filtering

        /// <summary>
        /// Seek for Bitrates
        /// </summary>
        /// <returns>Array with all setting fulfilling the defined conditions</returns>
        public async Task<CanFDBitrate[]> LookUpBitratesAsync()
        {
            // Runs on a thread-pool thread, so the events of this class are raised on that thread.
            return await Task.Run(() => { return this.LookUpFD(); });
        }

        /// <summary>
        /// Seek for Bitrates
        /// </summary>
        /// <returns>Array with all setting fulfilling the defined conditions</returns>
        public CanFDBitrate[] LookUpFD()
        {
            // LastResults is replaced before OnLookupFinished fires, and the elapsed time covers
            // both phase lookups and the pairing.
            Stopwatch s = new Stopwatch();
            s.Start();
            this.LastResults = this.LookUp();
            s.Stop();
            OnLookupFinished?.Invoke(this, new LookUpFinishedEventArgs(this.LastResults.Length, s.Elapsed));
            return this.LastResults;
        }

        /// <summary> Seeks all possible bit rates for given options </summary>
        /// <returns> A list of all possible bit rates that match given options </returns>
        private CanFDBitrate[] LookUp()
        {
            SingleBitrate[] arbitration;
            SingleBitrate[] data;

            // Prepare a list where to all found options will be added
            System.Collections.Generic.List<CanFDBitrate> found = new System.Collections.Generic.List<CanFDBitrate>();
            // Seek all possible arbitration phase bit rates
            BitrateSeeker sa = new BitrateSeeker(0, BitrateType.Default, 75, 85, 8, CalculationLimits.ArbitrationPhase.MaximumTimeQuanta, uint.MaxValue, null, FilterOptions.None);
            // The Frequency flag is always added below, so this list always applies. A null list
            // makes the lookup throw.
            sa.RequiredFrequencies = this.TargetedFrequencies;
            sa.AllowTolerance = this.AllowArbitrationTolerance;
            // When AllowArbitrationTolerance is false, a stored tolerance is ignored and exact
            // matching is used.
            sa.BitrateTolerance = this.AllowArbitrationTolerance ? this.ArbitrationBitrateTolerance : 0;
            // Mode is set explicitly because the constructor's Default maps to ArbitrationPhase
            // only by way of SetMode.
            sa.Mode = BitrateType.ArbitrationPhase;
            sa.FilterBy = this.ArbitrationFilterBy | FilterOptions.Frequency;
            sa.MinimumTimeQuantumCount = this.ArbitrationMinimumQuantumCount;
            sa.MaximumTimeQuantumCount = this.ArbitrationMaximumQuantumCount;
            sa.MinimumSamplePoint = this.ArbitrationMinimumSamplePoint;
            sa.MaximumSamplePoint = this.ArbitrationMaximumSamplePoint;
            sa.SynchronizationJumpWidth = this.ArbitrationSynchronizationJumpWidth;
            sa.TargetedBitsPerSecond = this.TargetedArbitrationBitsPerSecond;
            // The same seeker is reused for the data phase, so every setting that differs per
            // phase is reassigned below. RequiredFrequencies and IncludeLegacySja1000Values carry
            // over unchanged.
            arbitration = sa.LookUp();

            // Seek all possible data phase bit rates
            sa.AllowTolerance = this.AllowDataTolerance;
            // Passing 0 keeps AllowTolerance at the value just assigned, because a zero tolerance
            // never switches it on.
            sa.BitrateTolerance = this.AllowDataTolerance ? this.DataBitrateTolerance : 0;
            sa.Mode = BitrateType.DataPhase;
            sa.FilterBy = this.DataFilterBy | FilterOptions.Frequency;
            sa.MinimumTimeQuantumCount = this.DataMinimumQuantumCount;
            sa.MaximumTimeQuantumCount = this.DataMaximumQuantumCount;
            sa.MinimumSamplePoint = this.DataMinimumSamplePoint;
            sa.MaximumSamplePoint = this.DataMaximumSamplePoint;
            // SJW is reassigned even when both phases use automatic mode, so the arbitration value
            // cannot leak into the data lookup.
            sa.SynchronizationJumpWidth = this.DataSynchronizationJumpWidth;
            sa.TargetedBitsPerSecond = this.TargetedDataBitsPerSecond;
            // The pairing below loops over each arbitration prescaler. Without
            // UseArbitrationPrescalerAsDataPrescaler, every data result is paired with every
            // arbitration result, so the work grows with the product of both counts.
            data = sa.LookUp();

            // Now, combines arbitration and data phase information
            // For this, all prescaler values of the arbitration phase will be compared with 
            // all prescalers of the Data phase
            for (uint iBRP = 1; iBRP <= CalculationLimits.ArbitrationPhase.MaximumPrescaler; iBRP++)
            {
                // Prescaler of arbitration phase
                SingleBitrate[] candidatesArbitration = (from bitrate in arbitration
                                                         where bitrate.BRP == iBRP
                                                         select bitrate).ToArray();

                // Prescaler of Data phase
                SingleBitrate[] candidatesData = this.UseArbitrationPrescalerAsDataPrescaler ?
                    (from bitrate in data where bitrate.BRP == iBRP select bitrate).ToArray() :
                    data;

                // This loop represents the arbitrations prescalers, saved in a table of candidates
                foreach (SingleBitrate nbtSetting in candidatesArbitration)
                {
                    // This loop represents the data prescalers, saved in a table of candidates
                    foreach (SingleBitrate dataSetting in candidatesData)
                    {
                        // Creates an bit rate pair from the arbitration and
                        // data bit rates to create a FD.BitRate value
                        CanFDBitrate combination = new CanFDBitrate(nbtSetting, dataSetting);
                        // Only pairs that CanFDBitrate reports as valid are kept and announced.
                        if (combination.IsValid)
                        { 
                            found.Add(combination);
                            OnBitrateFound?.Invoke(this, new CanFdBitrateFoundEventArgs(combination));
                        }
                    }
                }
            }
            // The result is empty when either phase found nothing or no pair is valid.
            return found.ToArray();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets possible CAN clock frequencies that should be used for the look up
        /// </summary>
        public ClockFrequency[] TargetedFrequencies { get; set; }
        /// <summary>
        /// Gets or sets the targeted bit rate for the Arbitration phase
        /// </summary>
        public int TargetedArbitrationBitsPerSecond { get; set; }

        /// <summary>
        /// Gets or sets the targeted bit rate for the Data Phase
        /// </summary>
        public int TargetedDataBitsPerSecond { get; set; }

        /// <summary>
        /// Gets or sets filtering options for Arbitration phase bit rate seeking
        /// </summary>
        public FilterOptions ArbitrationFilterBy { get; set; }

        /// <summary>
        /// Gets or sets filtering options for DataPhase bit rate seeking
        /// </summary>
        public FilterOptions DataFilterBy { get; set; }

        /// <summary>
        /// Gets or sets a value indicating if tolerance is defines in percentage for Arbitration phase
        /// </summary>
        public bool AllowArbitrationTolerance { get; set; }

        /// <summary>
        /// Gets or sets the bit rate tolerance in percentage for Arbitration phase
        /// </summary>
        public double ArbitrationBitrateTolerance
        {
            // Assigning through this property runs the range check and can switch
            // AllowArbitrationTolerance on.
            get { return this.m_ArbitrationTolerance; }
            set { this.SetArbitrationBitrateTolerance(value); }
        }
        private double m_ArbitrationTolerance;

        /// <summary>
        /// Gets or sets a value indicating if tolerance is defines in percentage for Data phase
        /// </summary>
        public bool AllowDataTolerance { get; set; }

        /// <summary>
        /// Gets or sets the bit rate tolerance in percentage for Data phase
        /// </summary>
        public double DataBitrateTolerance
        {
            // Assigning through this property runs the range check and can switch
            // AllowDataTolerance on.
            get { return this.m_DataTolerance; }
            set { this.SetDataBitrateTolerance(value); }
        }
        private double m_DataTolerance;

        /// <summary>
        /// Gets or sets the Minimum value for the the Sample Point of the Arbitration phase
        /// </summary>
        public double ArbitrationMinimumSamplePoint { get; set; }

        /// <summary>
        /// Gets or sets the maximum value for the the Sample Point of the Arbitration phase
        /// </summary>
        public double ArbitrationMaximumSamplePoint { get; set; }

        /// <summary>
        /// Gets or sets the Minimum value for the the Sample Point of the Data phase
        /// </summary>
        public double DataMinimumSamplePoint { get; set; }

        /// <summary>
        /// Gets or sets the maximum value for the the Sample Point of the Data phase
        /// </summary>
        public double DataMaximumSamplePoint { get; set; }

        /// <summary>
        /// Gets or sets the minimum value of Time Quantums per bit for the Arbitration phase
        /// </summary>
        public uint ArbitrationMinimumQuantumCount { get; set; }

        /// <summary>
        /// Gets or sets the maximum value of Time Quantums per bit for the Arbitration phase
        /// </summary>
        public uint ArbitrationMaximumQuantumCount { get; set; }

        /// <summary>
        /// Gets or sets the minimum value of Time Quantums per bit for the Data phase
        /// </summary>
        public uint DataMinimumQuantumCount { get; set; }

        /// <summary>
        /// Gets or sets the maximum value of Time Quantums per bit for the Data phase
        /// </summary>
        public uint DataMaximumQuantumCount { get; set; }

        /// <summary>
        /// Gets or sets the value of the Synchronization Jump Width for the Arbitration phase.
        /// It can be set automatically ( = 4294967295).
        /// </summary>
        public uint ArbitrationSynchronizationJumpWidth { get; set; }

        /// <summary>
        /// Gets or sets the value of the Synchronization Jump Width for the Data phase.
        /// It can be set automatically ( = 4294967295).
        /// </summary>
        public uint DataSynchronizationJumpWidth { get; set; }

        /// <summary>
        /// Indicates if the arbitration phase prescaler values must be used as data phase values
        /// </summary>
        public bool UseArbitrationPrescalerAsDataPrescaler { get; set; }

        /// <summary>
        /// Gets the result of the last calculation
        /// </summary>
        public CanFDBitrate[] LastResults { get; private set; }

        /// <summary>Set the value for the <see cref="P:ArbitrationBitrateTolerance"/> property/></summary>
        /// <param name="value"> Value to set </param>
        private void SetArbitrationBitrateTolerance(double value)
        {
            // The accepted range is 0 up to but not including 100, the same as BitrateSeeker.
            if ((value < 0) || (value >= 100))
                throw new System.ArgumentOutOfRangeException("BitrateSeekerFD.ArbitrationBitrateTolerance",
                    "The given value is outside the limits (min: 0.00 - max: 99.99)");

            this.m_ArbitrationTolerance = value;
            // Only a nonzero value switches the flag on. Setting 0 never switches it off.
            if (value != 0)
                this.AllowArbitrationTolerance = true;
        }

        /// <summary>Set the value for the <see cref="P:DataBitrateTolerance"/> property/></summary>
        /// <param name="value"> Value to set </param>
        private void SetDataBitrateTolerance(double value)
        {
            // The accepted range is 0 up to but not including 100, the same as BitrateSeeker.
            if ((value < 0) || (value >= 100))
                throw new System.ArgumentOutOfRangeException("BitrateSeekerFD.DataBitrateTolerance",
                    "The given value is outside the limits (min: 0.00 - max: 99.99)");

            this.m_DataTolerance = value;
            // Only a nonzero value switches the flag on. Setting 0 never switches it off.
            if (value != 0)
                this.AllowDataTolerance = true;
        }


        /// <summary>
        /// Event raised after a lookup has finished
        /// </summary>
        public event LookUpFinishedEventHandler OnLookupFinished;

        /// <summary>
        /// Event raised after a new bit rate has been found
        /// </summary>
        public event CanFdBitrateFoundEventHandler OnBitrateFound;
        #endregion
    }
}
