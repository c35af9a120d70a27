/*
 * Holds one sampled trace as equal-length x and y arrays with a positive sampling frequency.
 */
using System;
using System.Diagnostics;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	public class Trace : ICloneable
	{
		private  double[] xValues;
		private  double[] yValues;
		
		private double samplingFrequency_Hz;

		/// <summary>
		/// Rejects a non-positive frequency and null, empty or unequal arrays, then stores copies
		/// so later changes to the caller's arrays do not reach this trace.
		/// </summary>
		public Trace(double[] xValues, double[] yValues, double samplingFrequency_Hz)
		{
			if (samplingFrequency_Hz <= 0)
				throw PDebug.Ex(this, "Invalid sampling frequency: " + samplingFrequency_Hz);
			if (xValues == null || xValues.Length == 0)
				throw PDebug.Ex(this, "xValues is null or empty");
			if (yValues == null || yValues.Length == 0)
				throw PDebug.Ex(this, "yValues is null or empty");
			if (xValues.Length != yValues.Length)
				throw PDebug.Ex(this, "mismatch between length of X and Y values");
			
			this.xValues = (double[])xValues.Clone();
			this.yValues = (double[])yValues.Clone();
			this.samplingFrequency_Hz = samplingFrequency_Hz;
		}

		public object Clone()
		{
			return new Trace(xValues, yValues, samplingFrequency_Hz);
		}

		public double[] XValues
		{
			set { xValues = value; }
			get { return xValues; }
		}
		public double[] YValues
		{
			set { yValues = value; }
			get { return yValues; }
		}
		public double SamplingFrequency_Hz
		{
			get { return samplingFrequency_Hz; }
		}
		public double Duration_ms
		{
			// Counts the intervals between samples: 1001 samples at 1000 Hz give 1000 ms, and a
			// single sample gives 0.
			get { return 1000.0 * (xValues.Length-1)/samplingFrequency_Hz; }
		}
	}
}
