using System;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class CumulativeEPMeasuresData : ICloneable
    {
        private double[][][]				        measures;
        private double[][][]                        measureTimes;
        
        private int							        numChannels;
        private int							        numMeasures;
	    
		public CumulativeEPMeasuresData()
		{}

		public CumulativeEPMeasuresData(int numChannels, int numMeasures)
        {
            if (numChannels < 1)
                throw PDebug.Ex(this, "numChannels: "+numChannels);

            this.numChannels = numChannels;
            this.numMeasures = numMeasures;

            // Allocate the number of channels - no sub-arrays are allocated.
            // Their lengths will become the number of data points collected.
            this.measures = new double[numChannels][][];
            this.measureTimes = new double[numChannels][][];
            for (int i=0;i<numChannels;i++)
            {
                this.measures[i] = new double[numMeasures][];
                this.measureTimes[i] = new double[numMeasures][];
            }
        }

        #region Data Access Functions
        // Clone
        // Purpose:  Implements a valid cloning operation for this CumulativeEPMeasuresData object.
        public object Clone()
        {
            // Create a new object of the same type
            CumulativeEPMeasuresData newCloned = new CumulativeEPMeasuresData(this.numChannels,this.numMeasures);

            // For each channel
            for (int chan=0;chan<this.numChannels;chan++)
            {
                // For each measure type
                for (int mt = 0; mt < this.numMeasures; mt++)
                {
                    if (this.measures[chan][mt] != null)
                    {
                        int length = this.measures[chan][mt].Length;
                        newCloned.Measures[chan][mt] = new double[length];
                        newCloned.MeasureTimes[chan][mt] = new double[length];
                        for (int i = 0; i < length; i++)
                        {
                            newCloned.Measures[chan][mt][i] = this.measures[chan][mt][i];
                            newCloned.MeasureTimes[chan][mt][i] = this.measureTimes[chan][mt][i];
                        }
                    }
                }    
            }

            // Return the object as type object
            return(newCloned);
        }

        // Add
        // Purpose:  Adds a data point (value & timestamp) to one of the measure arrays.
        public void Add(int channel, int selectedMeasure, double value, double timeStamp)
        {
            if (this.numChannels < 1)
                throw PDebug.Ex(this, "numChannels: "+this.numChannels);

            try
            {
                // If this is the first measure for this channel
                if (this.measures[channel][selectedMeasure] == null)
                {
                    // Allocate array only one element - will be resized later
                    this.measures[channel][selectedMeasure] = new double[1];
                    this.measureTimes[channel][selectedMeasure] = new double[1];
                }
                // Use the array resizing function to resize the arrays
                else
                {
                    Array.Resize(ref this.measures[channel][selectedMeasure], this.measures[channel][selectedMeasure].Length+1);
                    Array.Resize(ref this.measureTimes[channel][selectedMeasure], this.measureTimes[channel][selectedMeasure].Length+1);
                }

                // Add the data to the last position in the array
                this.measures[channel][selectedMeasure][this.measures[channel][selectedMeasure].Length-1] = value;
                this.measureTimes[channel][selectedMeasure][this.measureTimes[channel][selectedMeasure].Length-1] = timeStamp;
            }
            catch (IndexOutOfRangeException ex)
            {
                PDebug.Tag(ex.Message);
                PDebug.Tag("1st dimension length = "+this.measures.GetLength(0));
                PDebug.Tag("2nd dimension length = "+this.numMeasures);
                PDebug.Tag("requested channel = "+channel+", measure = "+selectedMeasure);
                throw ex;
            }
        }

        // Measures
        // Purpose:  Property access to the recorded data objects.
        public double[][][] Measures { get { return(this.measures); } }
        public double[][][] MeasureTimes { get { return(this.measureTimes); } }

        // NumChannels,NumMeasures
        // Purpose:  Property access to # of channels and measures.
        public int NumChannels { get { return(this.numChannels); } }
        public int NumMeasures { get { return(this.numMeasures); } }
        
        // NumActiveMeasures
        // Purpose:  Counts the number of measures allocated for the given channel.  A measure
        //           is "active" if even 1 point was recorded for that type.
        public int NumActiveMeasures(int channel)
        {
            int numActive = 0;
            
            // For each of the possible measures
            for(int mt=0; mt<this.numMeasures; mt++)
                if (this.measures[channel][mt] != null)
                    numActive += 1;

            return(numActive);
        }

        // NumPoints
        // Purpose:  Access the number of points recorded for any given channel & measure
        public int NumPoints(int channel, int measure)
        {
            if (this.numChannels < 1)
                throw PDebug.Ex(this, "numChannels: "+this.numChannels);

            if (this.measures[channel][measure] == null)
            {
                PDebug.Tag(this, "This array is null.");
                return(0);
            }
            else
                return(this.measures[channel][measure].Length);
        }

        // MaxNumPoints
        // Purpose:  Returns the maximum # of measured points for any channel.
        public int MaxNumPoints
        {
            get
            {
                int numActive = 0;

                // For each of the possible measures
                for (int ch = 0; ch < this.numChannels; ch++)
                for(int mt=0; mt<this.numMeasures; mt++)
                    if (this.measures[ch][mt] != null)
                        if (this.measures[ch][mt].Length > numActive)
                            numActive = this.measures[ch][mt].Length;

                return(numActive);
            }
        }

        // GetMeasure
        // Purpose:  Access the collection for any measure of any channel
        public double[] GetMeasure(int channel, EPMeasures.MeasureTypes measure)
        {
            if (this.measures == null)
                return(null);
            else                
                return((double[])this.measures[channel][(int)measure]?.Clone());
        }

        // GetMeasureTimes
        // Purpose:  Access the timestamps for any measure of any channel
        public double[] GetMeasureTimes(int channel, EPMeasures.MeasureTypes measure)
        {
            if (this.measureTimes == null)
                return(null);
            else                
                return((double[])this.measureTimes[channel][(int)measure]?.Clone());
        }
        #endregion

        // Reset
        // Purpose:  Resets the memory for all channels/measures
        public void Reset(int numChannels, int numMeasures)
        {
            if (numChannels < 1)
                throw PDebug.Ex(this, "numChannels: "+numChannels);

            this.numChannels = numChannels;
            this.numMeasures = numMeasures;

            // Allocate the number of channels - no sub-arrays are allocated.
            // Their lengths will become the number of data points collected.
            this.measures = new double[numChannels][][];
            this.measureTimes = new double[numChannels][][];
            for (int i=0;i<numChannels;i++)
            {
                this.measures[i] = new double[numMeasures][];
                this.measureTimes[i] = new double[numMeasures][];
            }
        }

        #region Debug
        public void DumpChannel(int channel, EPMeasures.MeasureTypes measure)
        {
            System.Console.WriteLine("[{0}.DumpChannel] Channel {1}: ",this.GetType(),channel);
            for(int point=0;this.measures[channel][(int)measure] != null && point < this.measures[channel][(int)measure].Length;point++)
			{
				System.Console.Write("{0}:{1} ",this.measureTimes[channel][(int)measure][point], this.measures[channel][(int)measure][point]);
			}
			System.Console.WriteLine();
        }
        #endregion
    }
}
