using System;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Spike is a datatype that contains: 
    ///     an integer cluster number, 
    ///     a Trace object with data from the spike, 
    ///     an position of the peak of the spike (int peakInd_pts)
    ///     and the time distance from the beginning to the end of the trace (double mwTime_ms).
    ///     
    ///     The start of mwTime_ms is by definition 0ms. This enables the data to be used in 
    ///     Network-Independent operation of networks, as it defines the envelope without
    ///     using any absolute variables.
    /// </summary>
    public class Spike: ICloneable
    {
        int cluster;
        readonly Trace trace;
        readonly int preSize_pts;
        readonly int sign;
        int channel;

        public Spike(Trace trace, int cluster, int preSize_pts, int sign, int channel)
        {
            this.trace = (Trace)trace.Clone();
            this.cluster = cluster;
            this.preSize_pts = preSize_pts;
            this.sign = sign;
            this.channel = channel;
        }

        public Object Clone()
        {
            return new Spike(trace, cluster, preSize_pts, sign, channel);
        }

        /// <summary>
        /// Read Only: Remains the same during node cycle, so it might as well be read only.
		/// Just actually make it read only so that it can be safely passed around asynchronously.
        /// </summary>
        public int Channel
        {
            get { return channel; }
        }

        /// <summary>
        /// Read Only: Remains the same during node cycle, so it might as well be read only.
        /// </summary>
        public int PreSize_pts
        {
            get { return preSize_pts; }
        }

		/// <summary>
		/// Read Only: Remains the same during node cycle, so it might as well be read only.
		/// Just actually make it read only so that it can be safely passed around asynchronously.
		/// </summary>
		public int Sign
        {
            get { return sign; }
        }

        /// <summary>
        /// Read/Write: Changes throughout node cycle.
        /// </summary>
        public int Cluster
        {
            get { return cluster; }
            set { cluster = value; }
        }

		/// <summary>
		/// Read Only: Passed in at construction.
		/// Just actually make it read only so that it can be safely passed around asynchronously.
		/// </summary>
		public Trace Trace
        {
            get { return trace; }
        }

		/// <summary>
		/// Read Only: Passed in at construction.
		/// Just actually make it read only so that it can be safely passed around asynchronously.
		/// </summary>
		public double PeakTime_ms
        {
            get 
            {
                if (this.trace == null ||
                    this.trace.XValues == null ||
                    this.preSize_pts + 1 >= this.trace.XValues.Length)
                {
                    throw new Exception("Spike: PeakTime_ms has bad input!");
                }
                return this.trace.XValues[this.preSize_pts]; 
            }
        }

		/// <summary>
		/// Read Only: Passed in at construction.
		/// Just actually make it read only so that it can be safely passed around asynchronously.
		/// </summary>
		public double PeakValue_mV
        {
            get 
            {
                if (this.trace == null ||
                    this.trace.YValues == null ||
                    this.preSize_pts + 1 >= this.trace.YValues.Length)
                {
                    throw new Exception("Spike: PeakValue_mV has bad input!");
                }
                return this.trace.YValues[this.preSize_pts]; 
            }
        }
    }
}
