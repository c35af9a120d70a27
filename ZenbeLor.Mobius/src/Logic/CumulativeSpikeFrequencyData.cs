/*
 * Stores per-channel, per-cluster time series of binned spike frequencies and their time stamps,
 * grown one point at a time. Each channel has numClusters+1 slots: slot 0 holds outliers and
 * cluster k sits in slot k+1. Add appends one value to every slot of a channel at once, so all
 * slots of a channel always hold numPoints[channel] values. Getters return copies of one slot or
 * sums over slots, ResetChannel rebuilds one channel when its cluster count changes, and Clone
 * makes a deep copy.
 */
using System;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic 
{
	public class CumulativeSpikeFrequencyData : ICloneable
	{
		/// <summary>
		/// Returns 0 for an out-of-range channel rather than throwing, unlike NumPoints, which
		/// indexes the array directly.
		/// </summary>
		public int NumClusters(int channel) 
		{
			if ((channel >= 0) && (channel < numChannels))
				return numClusters[channel];
			else
				return 0;
		}
		double[][][] spikeFreqs = null;		// order by 'channel'->'cluster'->'num of points'
		double[][][] spikeFreqsTime = null;	// order by 'channel'->'cluster'->'num of points'
		int[] numPoints = null;				// order by 'channel'
		readonly int numChannels;			// number of channels
		readonly int[] numClusters;			// order by 'channel'
		readonly double binningWindowSize_ms;	// signal processing: interval of spike frequency averaging

		/// <summary>
		/// numClusters must hold at least numChannels entries, or Clear throws
		/// IndexOutOfRangeException. A window of zero is accepted; only negative values are
		/// rejected. The cluster counts are copied, so ResetChannel never alters the caller's
		/// array.
		/// </summary>
		public CumulativeSpikeFrequencyData(int numChannels, int[] numClusters, double binningWindowSize_ms) 
		{
			if (numChannels < 1) 
				throw PDebug.Ex(this, "numChannels: " + numChannels);

			if (binningWindowSize_ms < 0) 
				throw PDebug.Ex(this, "binningWindowSize_ms: " + binningWindowSize_ms);

			this.numChannels = numChannels;
			this.numClusters = (int[]) numClusters.Clone();
			this.binningWindowSize_ms = binningWindowSize_ms;
			Clear();
		}

		/// <summary>
		/// Builds a fresh container with the current cluster counts and copies each slot into new
		/// arrays. A slot that is still null because nothing was added becomes an empty array in
		/// the clone.
		/// </summary>
		public object Clone() 
		{
			CumulativeSpikeFrequencyData clone = new CumulativeSpikeFrequencyData(numChannels, numClusters, binningWindowSize_ms);

			for (int i = 0; i < numChannels; i++) 
			{
				clone.numPoints[i] = numPoints[i];

				for (int j = -1; j < numClusters[i]; j++) 
				{
					int c = j + 1; // offset index by 1 because the 0-th spot goes to the outliers

					clone.spikeFreqs[i][c] = new double[numPoints[i]];
					if (spikeFreqs[i][c] != null)
						spikeFreqs[i][c].CopyTo(clone.spikeFreqs[i][c], 0);

					clone.spikeFreqsTime[i][c] = new double[numPoints[i]];
					if (spikeFreqsTime[i][c] != null)
						spikeFreqsTime[i][c].CopyTo(clone.spikeFreqsTime[i][c], 0);
				}
			}

			return clone;
		}

		/// <summary>
		/// Allocates the outer arrays only; the per-slot point arrays stay null until the first Add
		/// grows them.
		/// </summary>
		private void Clear() 
		{
			numPoints = new int[numChannels];
			for (int i = 0; i < numChannels; i++) 
			{
				numPoints[i] = 0;
			}

			spikeFreqs = new double[numChannels][][];
			for (int i = 0; i < numChannels; i++) 
			{
				int numClustersPlusOne = numClusters[i] + 1; // needed so we store an extra spot for the outliers
				spikeFreqs[i] = new double[numClustersPlusOne][];
			}

			spikeFreqsTime = new double[numChannels][][];
			for (int i = 0; i < numChannels; i++) 
			{
				int numClustersPlusOne = numClusters[i] + 1; // needed so we store an extra spot for the outliers
				spikeFreqsTime[i] = new double[numClustersPlusOne][];
			}
		}

		public double BinningWindowSize_ms 
		{
			get { return binningWindowSize_ms; }
		}

		public double[][][] SpikeFreqs 
		{
			get { return spikeFreqs; }
		}

		public double[][][] SpikeFreqsTime 
		{
			get { return spikeFreqsTime; }
		}

		public int NumPoints(int channel) 
		{
			return numPoints[channel];
		}

		/// <summary>
		/// Returns 0 when no channel has points yet.
		/// </summary>
		public int MaxNumPoints() 
		{
			int maxPoints = 0;

			for (int i = 0; i < numChannels; i++) 
			{
				if (maxPoints < numPoints[i])
					maxPoints = numPoints[i];
			}

			return maxPoints;
		}

		/// <summary>
		/// Ties go to the lowest channel index; for point counts {3, 5, 5} the result is 1.
		/// </summary>
		public int MaxNumPointsChannel() 
		{
			int maxPointsChannel = 0;

			for (int i = 1; i < numChannels; i++) 
			{
				if (numPoints[maxPointsChannel] < numPoints[i])
					maxPointsChannel = i;
			}

			return maxPointsChannel;
		}

		public int NumChannels 
		{
			get { return numChannels; }
		}

		/// <summary>
		/// Add new spike tick values for the specified channel and cluster. The number of ticks must 
		/// equal the number of clusters assigned to the channel. Add 1 to account for the fact that 
		/// the 0th cluster is reserved for the outliers.
		/// </summary>
		/// <param name="channel">number of the channel</param>
		/// <param name="newFreqsTime_ms">spanning the region of a trace the spikes were binned over</param>
		/// <param name="newFreqs_Hz">binned spike frequency</param>
		public void Add(int channel, double[] newFreqsTime_ms, double[] newFreqs_Hz) 
		{
			// For a channel with two clusters, both arrays need three entries, ordered outliers,
			// cluster 0, cluster 1. A wrong length throws before any slot is touched.
			if (newFreqs_Hz.Length != (numClusters[channel] + 1)) // Add 1 to account for outliers
				throw PDebug.Ex(this, "newFreqs[channel] does not match the expected number of clusters");

			if (newFreqsTime_ms.Length != (numClusters[channel] + 1)) // Add 1 to account for outliers
				throw PDebug.Ex(this, "newFreqsTime_ms[channel] does not match the expected number of clusters");

			for (int i = -1; i < numClusters[channel]; i++) 
			{
				int c = i + 1; // the 0th spot is reserved for outliers
				// Array.Resize copies the existing series into an array one element longer, so the
				// new value lands at index numPoints[channel]. The count is incremented only after
				// every slot has grown, which keeps all slots the same length.
				Array.Resize(ref spikeFreqs[channel][c], numPoints[channel] + 1);
				spikeFreqs[channel][c][numPoints[channel]] = newFreqs_Hz[c];

				Array.Resize(ref spikeFreqsTime[channel][c], numPoints[channel] + 1);
				spikeFreqsTime[channel][c][numPoints[channel]] = newFreqsTime_ms[c];
			}
			numPoints[channel]++;
		}

		/// <summary>
		/// Retrieve a channel's spike frequency time-series for the specified cluster.
		/// </summary>
		/// <param name="channel">integer index of the channel to be returned</param>
		/// <param name="cluster">marking the cluster whose freqs are to be returned</param>
		/// <returns>array of frequencies</returns>
		public double[] GetFreqs(int channel, int cluster) 
		{
			// A cluster of -1 selects the outlier slot. The result is a new array, so callers can
			// change it without affecting the stored series.
			if (spikeFreqs == null)
				return null;

			double[] freqs = new double[numPoints[channel]];
			int c = cluster + 1; // the 0th spot is reserved for outliers
			if (spikeFreqs[channel][c] != null)
				spikeFreqs[channel][c].CopyTo(freqs, 0);

			return freqs;
		}

		/// <summary>
		/// Retrieve a channel's spike frequency time-series, summed over all of the channel's clusters.
		/// </summary>
		/// <param name="channel">integer index of the channel to be returned</param>
		/// <returns>array of frequencies</returns>
		public double[] GetFreqs(int channel) 
		{
			if (spikeFreqs == null)
				return null;

			// Each point is the sum over every slot, outliers included. For outliers at 2 Hz,
			// cluster 0 at 5 Hz and cluster 1 at 3 Hz, the result is 10 Hz. A point stored as -1
			// in every slot sums to -(numClusters+1), for example -3 with two clusters.
			double[] freqs = new double[numPoints[channel]];
			for (int k = 0; k < numPoints[channel]; k++) 
			{
				for (int j = -1; j < numClusters[channel]; j++) 
				{
					int c = j + 1; // the 0th spot is reserved for outliers
					freqs[k] += spikeFreqs[channel][c][k];
				}
			}

			return freqs;
		}

		/// <summary>
		/// Retrieve a channel's spike time-series for the specified cluster.
		/// </summary>
		public double[] GetFreqsTime(int channel, int cluster) 
		{
			if (spikeFreqsTime == null)
				return null;

			// A cluster of -1 selects the outlier slot, and the returned array is a copy.
			double[] times = new double[numPoints[channel]];
			int c = cluster + 1; // the 0th spot is reserved for outliers
			if (spikeFreqsTime[channel][c] != null)
				spikeFreqsTime[channel][c].CopyTo(times, 0);

			return times;
		}

		/// <summary>
		/// Summed over all of the channel's clusters, retrieve a channel's spike time-series.
		/// </summary>
		/// <param name="channel">integer index of the channel to be returned</param>
		/// <returns>array of time stamps</returns>
		public double[] GetFreqsTime(int channel) 
		{
			if (spikeFreqsTime == null)
				return null;

			double[] times = new double[numPoints[channel]];
			for (int k = 0; k < numPoints[channel]; k++) 
			{
				for (int j = 0; j <= numClusters[channel]; j++) 
				{
					times[k] += spikeFreqsTime[channel][j][k];
				}
			}

			return times;
		}

		/// <summary>
		/// If two datasets come from different sessions, this method will be used to prepare 
		/// their containers to have a different number of clusters.
		/// </summary>
		public void ResetChannel(int channel, int nClusters) 
		{
			// Only this channel is discarded: its cluster count, both slot arrays and its point
			// count start over. Other channels keep their series, so channels can end up with
			// different point counts.
			numClusters[channel] = nClusters;

			int numClustersPlusOne = numClusters[channel] + 1; // needed so we store an extra spot for the outliers
			spikeFreqs[channel] = new double[numClustersPlusOne][];
			spikeFreqsTime[channel] = new double[numClustersPlusOne][];
			numPoints[channel] = 0;
		}
	}
}
