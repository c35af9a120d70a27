using System;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Class to hold averages across all epcodes
    /// </summary>
    public class EPAverages : ICloneable
    {
        #region Constructors

        public EPAverages(int numChannels, int[] numMeasuresPerChannel, int numPhases)
        {
            this.numChannels = numChannels;
            this.numMeasuresPerChannel = numMeasuresPerChannel;
            this.numPhases = numPhases;


            //NOTE: Cannot use Array.CreateInstance because we need to access it using a [X][X][X] indexer.
            //      Alternatively we could use GetValue(X, X, X), which has much worse performance
            epAverages = new double[numChannels][][];
            epStdDevs = new double[numChannels][][];
            for (int ch = 0; ch < numChannels; ch++)
            {
                int nMes = numMeasuresPerChannel[ch];
                epAverages[ch] = new double[nMes][];
                epStdDevs[ch] = new double[nMes][];

                for (int ms = 0; ms < nMes; ms++)
                {
                    epAverages[ch][ms] = new double[numPhases];
                    epStdDevs[ch][ms] = new double[numPhases];
                    for (int p = 0; p < numPhases; p++)
                    {
                        epAverages[ch][ms][p] = double.NaN;
                        epStdDevs[ch][ms][p] = double.NaN;
                    }
                }
            }
        }

        #endregion

        #region ICloneable implementation

        public object Clone()
        {
            //first create empty EPAveraging object
            EPAverages ret = new EPAverages(this.numChannels, (int[])this.numMeasuresPerChannel.Clone(), this.numPhases);

            //now go through our arrays and copy them to the clone
            for (int ch = 0; ch < numChannels; ch++)
            {
                for (int ms = 0; ms < numMeasuresPerChannel[ch]; ms++)
                {
                    for (int p = 0; p < numPhases; p++)
                    {
                        ret.epAverages[ch][ms][p] = this.epAverages[ch][ms][p];
                        ret.epStdDevs[ch][ms][p] = this.epStdDevs[ch][ms][p];
                    }
                }
            }
            return ret;
        }
        #endregion

        #region Properties

        public double[][][] EPAveragesData
        {
            get { return epAverages; }
        }

        public double[][][] EPStdDevsData
        {
            get { return epStdDevs; }
        }


        #endregion

        #region Private fields

        public double[][][] epAverages;
        public double[][][] epStdDevs;

        private int numChannels;
        private int[] numMeasuresPerChannel;
        private int numPhases;

        #endregion
    }
}
