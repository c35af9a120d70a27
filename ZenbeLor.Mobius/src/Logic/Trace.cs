/*
 * Stores one sampled signal as matching X and Y arrays together with its sampling rate, checked
 * and copied when constructed.
 */
using System;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class Trace : ICloneable
    {
        private double[] xValues;
        private double[] yValues;
        private readonly double samplingFrequency_Hz;

        /// <summary>
        /// Rejects a non-positive rate, null or empty arrays, and unequal lengths by throwing the
        /// exception built by PDebug.Ex; both arrays are then cloned so the caller's arrays are not
        /// shared.
        /// </summary>
        public Trace(double[] xValues, double[] yValues, double samplingFrequency_Hz)
        {
            if (samplingFrequency_Hz <= 0.0) { throw PDebug.Ex(this, "Invalid sampling frequency: " + samplingFrequency_Hz); }
            if (xValues == null || xValues.Length == 0) { throw PDebug.Ex(this, "xValues is null or empty"); }
            if (yValues == null || yValues.Length == 0) { throw PDebug.Ex(this, "yValues is null or empty"); }
            if (xValues.Length != yValues.Length) { throw PDebug.Ex(this, "mismatch between length of X and Y values"); }
            this.xValues = (double[])xValues.Clone();
            this.yValues = (double[])yValues.Clone();
            this.samplingFrequency_Hz = samplingFrequency_Hz;
        }

        #region ICloneable Members

        public object Clone()
        {
            return new Trace(xValues, yValues, samplingFrequency_Hz);
        }

        #endregion

        /// <summary>
        /// Unlike the constructor, the setters store the given array itself without any checks, so
        /// a later Clone, which re-runs those checks, can throw.
        /// </summary>
        public double[] XValues
        {
            get { return xValues; }
            set { xValues = value; }
        }

        public double[] YValues
        {
            get { return yValues; }
            set { yValues = value; }
        }

        public double SamplingFrequency_Hz
        {
            get { return samplingFrequency_Hz; }
        }

        public double Duration_ms
        {
            // Uses the sample count minus one, since N samples span N-1 intervals: 1001 samples at
            // 1000 Hz give 1000 ms.
            get { return 1000 * (xValues.Length - 1) / samplingFrequency_Hz; }
        }

    }
}
