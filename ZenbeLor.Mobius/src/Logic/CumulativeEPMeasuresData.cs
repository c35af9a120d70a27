/*
 * Stores, for each channel and measure, a growing list of values recorded trial by trial, with a
 * parallel list of timestamps in the same shape. The sized constructor or Reset creates the
 * channel and measure slots, and Add appends one value and its timestamp to a slot. Readers can
 * count points, get copies of one slot, or print a slot. Clone makes a deep copy that shares no
 * arrays with the source. An instance made with the default constructor has no arrays, and Add on
 * it always throws.
 */
using System;

using ZenbeLor.Mobius.Logic.Tools;

using ZenbeLor.Tools.Diagnostics;


namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Data structure for cumulative EP Measures.  
    /// 
    /// This data structure is 3-D array of doubles.  The 1st dimension is the channel number.  The 2nd
    /// dimension is the measure number.  The 3rd dimension is an array of values for that channel
    /// and measure.  Each value in the 3rd dimension is a scalar, and they are added sequentially
    /// in 'trial' order.
    /// </summary>
    public class CumulativeEPMeasuresData : ICloneable
    {
        /// <summary>
        /// Indexed [channel][measure][trial]. A trial array stays null until the first Add for that
        /// pair, so readers must test for null first.
        /// </summary>
        private double[][][] measures;  // for 1st dim=numChannels X 2nd=numMeasures X 3rd= each array of values for that chan/measure

	    /// <summary>
	    /// Kept in step with measures: every Add grows both inner arrays together, so index p in
	    /// one pairs with index p in the other.
	    /// </summary>
	    private double[][][] measureTimes;  // same structure as measures; store the timestamps of each measure as well

	    private int numChannels;

	    private int numMeasures;

        /// <summary>
        /// Default constructor
        /// </summary>
        public CumulativeEPMeasuresData()
        {
        }

        /// <summary>
        /// Constructor that initializes the data structure, does not allocate the 3rd dimension
        /// </summary>
        /// <param name="numChannels"></param>
        /// <param name="numMeasures"></param>
        public CumulativeEPMeasuresData(int numChannels, int numMeasures)
        {
            // Zero or negative channel counts are rejected; numMeasures is not checked here.
            if (numChannels < 1) {
                throw PDebug.Ex(this, "numChannels: " + numChannels);
            }
            this.numChannels = numChannels;
            this.numMeasures = numMeasures;

            // alloc the space for the measures
            measures = new double[numChannels][][];
            measureTimes = new double[numChannels][][];
            // Only the first two dimensions are allocated; each trial array is created later by
            // Add.
            for (int i = 0; i < numChannels; i++) {
                measures[i] = new double[numMeasures][];
                measureTimes[i] = new double[numMeasures][];
            }
        }

        #region ICloneable Members

        /// <summary>
        /// Builds new outer arrays of the same sizes, then copies each non-null value and timestamp
        /// array element by element, so changes to the clone never reach this instance. Pairs that
        /// were never added to stay null in the clone.
        /// </summary>
        public object Clone()
        {
            CumulativeEPMeasuresData cloned = new CumulativeEPMeasuresData(this.numChannels, this.numMeasures);

            for (int c=0; c < this.numChannels; c++) {
                for (int m=0; m < this.numMeasures; m++) {
                    if (this.measures[c][m] != null) {
                        // Length is taken from measures alone, which relies on Add having kept
                        // measureTimes the same length.
                        int numPoints = this.measures[c][m].Length;
                        cloned.Measures[c][m] = new Double[numPoints];   // 'create' the array
                        cloned.MeasureTimes[c][m] = new Double[numPoints];   // 'create' the array
                        // do array copy with a loop
                        for (int p=0; p < numPoints; p++) {
                            cloned.Measures[c][m][p] = this.measures[c][m][p];
                            cloned.MeasureTimes[c][m][p] = this.measureTimes[c][m][p];
                        }
                    }
                }
            }

            return (object) cloned;
        }

        #endregion

        /// <summary>
        /// Add a new data to the stored array of values for the chanel and measure for that stimulus.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="selectedMeasure"></param>
        /// <param name="value"></param>
        public void Add(int channel, int selectedMeasure, double value, double timeStamp)
        {
            // Also stops an instance built with the default constructor, where numChannels is
            // still 0 and the arrays are null.
            if (numChannels < 1) {
                throw PDebug.Ex(this, "numChannels: " + numChannels);
            }            
            try {
                // The first value for a pair creates a one-element array, and each later value
                // grows it by one with Array.Resize, which copies the whole array. For example,
                // the third Add on a pair of length 2 resizes it to 3 and writes index 2, and n
                // calls cost about n squared over 2 element copies in total.
                if (measures[channel][selectedMeasure] == null) {
                    measures[channel][selectedMeasure] = new Double[1];
                    measureTimes[channel][selectedMeasure] = new Double[1];
                } else {
                    Array.Resize(ref measures[channel][selectedMeasure], measures[channel][selectedMeasure].Length + 1);
                    Array.Resize(ref measureTimes[channel][selectedMeasure], measureTimes[channel][selectedMeasure].Length + 1);
                }
                measures[channel][selectedMeasure][measures[channel][selectedMeasure].Length - 1] = value;
                measureTimes[channel][selectedMeasure][measureTimes[channel][selectedMeasure].Length - 1] = timeStamp;
            } catch (IndexOutOfRangeException ex) {
                PDebug.Tag(ex.Message);
                PDebug.Tag("1st dimension length = " + this.measures.GetLength(0));
                PDebug.Tag("2nd dimension length = " + this.numMeasures);
                PDebug.Tag("requested channel = " + channel + ", measure = " + selectedMeasure);
                throw ex;
            }
        }


        /// <summary>
        /// Returns the live arrays, not a copy, so writes through it change this instance and can
        /// break the pairing with MeasureTimes.
        /// </summary>
        public double[][][] Measures
        {
            get { return measures; }
        }

        public double[][][] MeasureTimes
        {
            get { return measureTimes; }
        }

        public int NumChannels
        {
            get { return numChannels; }
        }

        public int NumMeasures
        {
            get { return numMeasures; }
        }
        
        /// <summary>
        /// Counts the measures on this channel that have had at least one Add, meaning their arrays
        /// are non-null.
        /// </summary>
        public int NumActiveMeasures(int channel)
        {
            int numActiveMeasures = 0;
            for (int c = 0; c < numMeasures; c++) {
                if (measures[channel][c] != null) {
                    numActiveMeasures++;
                }
            }
            return numActiveMeasures;
        }
        /// <summary>
        /// Number of values measured for a given channel and measure combination
        /// </summary>
        public int NumPoints(int channel, int measure)
        {
            if (numChannels < 1) {
                throw PDebug.Ex(this, "numChannels: " + numChannels);
            }            
            // A pair that was never added to reports 0 points and a log line instead of failing.
            if (measures[channel][measure] == null) {
                PDebug.Tag(this, "This array is null.");
                return 0;
            }
            else
                return measures[channel][measure].Length;
        }

        /// <summary>
        /// Gives the longest trial array over all channels and measures. For example, lengths 3, 5
        /// and null give 5, and the result is 0 when nothing was added.
        /// </summary>
        public int MaxNumPoints
        {
            get
            {
                int maxPoints = 0;
                for (int chan = 0; chan < numChannels; chan++) {
                    for (int measure = 0; measure < numMeasures; measure++) {
                        if (measures[chan][measure] != null && measures[chan][measure].Length > maxPoints)
                            maxPoints = measures[chan][measure].Length;
                    }
                }

                return maxPoints;
            }
        }

        /// <summary>
        /// Get an array of the values stored for a given channel and measure combination
        /// </summary>
        public double[] GetMeasure(int channel, EPMeasures.MeasureTypes measure)
        {
            if (measures == null) {
                return null;
            }
            else {
                // The enum value is cast to int and used as the measure index. Clone on a double
                // array gives an independent copy, so callers may change the result freely; a pair with no
                // values yet gives null, as does a store with no arrays.
                return (double[])measures[channel][(int)measure]?.Clone();
            }
        }

        /// <summary>
        /// Get an array of the timestamps stored for a given channel and measure combination
        /// </summary>
        public double[] GetMeasureTimes(int channel, EPMeasures.MeasureTypes measure)
        {
            if (measureTimes == null) {
                return null;
            }
            else {
                return (double[])measureTimes[channel][(int)measure]?.Clone();
            }
        }

        /// <summary>
        /// Discards all stored values and timestamps by allocating fresh outer arrays in which
        /// every trial array is null.
        /// </summary>
        public void Reset(int numChannels, int numMeasures)
        {
            if (numChannels < 1) {
                throw PDebug.Ex(this, "numChannels: " + numChannels);
            }            
            this.numChannels = numChannels;
            this.numMeasures = numMeasures;
            // alloc the space for the measures
            measures = new double[numChannels][][];
            measureTimes = new double[numChannels][][];
            for (int i = 0; i < numChannels; i++) {
                measures[i] = new double[numMeasures][];
                measureTimes[i] = new double[numMeasures][];
            }
        }

        public void DumpChannel(int channel, EPMeasures.MeasureTypes measure)
        {
            Console.WriteLine("[{0}.DumpChannel] Channel {1}: ", this.GetType(), channel);
            // Prints each entry as timestamp:value on one line. A pair with no data prints only
            // the header and an empty line.
            for (int i = 0; measures[channel][(int) measure] != null && i < measures[channel][(int) measure].Length; i++) {
                Console.Write("{0}:{1} ", measureTimes[channel][(int)measure][i], measures[channel][(int)measure][i]);
            }
            Console.WriteLine();
        }
        
    }
}
