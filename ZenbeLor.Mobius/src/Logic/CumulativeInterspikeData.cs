/*
 * Accumulates, per channel, a growing series of frequency values and matching time values for each
 * cluster slot. Each channel has numClusters + 1 slots, and cluster c is stored at slot c + 1, so
 * cluster -1 sits in slot 0. Add appends one value to every slot of a channel at once and then
 * bumps that channel's point count, which keeps all slots of a channel the same length. The
 * getters copy one slot or sum across slots, and ResetChannel empties one channel under a new
 * cluster count.
 */
using System;
using System.Collections.Generic;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Keeps a timeseries of spike frequency estimates
	/// </summary>
	public class CumulativeInterspikeData : ICloneable
	{
		/// <summary>
		/// Indexed [channel][slot][point]; a slot stays null until the first Add, and again after a
		/// reset.
		/// </summary>
		double[][][] spikeFreqs;		
		double[][][] spikeFreqsTime;
		int[] numPoints;

		readonly int numChannels;
		readonly int[] numClusters;
		readonly double binningWindowSize_ms;

		public int NumClusters(int channel)
		{
			if (0 <= channel && channel < numChannels)
			{
				return this.numClusters[channel];
			}
			return 0;
		}


		public CumulativeInterspikeData(int numChannels,
			int[] numClusters,
			double binningWindowSize_ms)
		{
			if (numChannels < 1)
				throw PDebug.Ex(this, "numChannels: " + numChannels);
			if (binningWindowSize_ms < 0)
				throw PDebug.Ex(this, "binningWindowSize_ms: " + binningWindowSize_ms);

			this.numChannels = numChannels;
			// Cloned so later changes to the caller's array do not alter this object; ResetChannel
			// writes only to this copy.
			this.numClusters = (int[])numClusters.Clone();
			this.binningWindowSize_ms = binningWindowSize_ms;

			Clear();
		}

		public object Clone()
		{
			CumulativeInterspikeData x =
				new CumulativeInterspikeData(
				this.numChannels,
				this.numClusters,
				this.binningWindowSize_ms);

			for (int ch = 0; ch < numChannels; ch++)
			{
				x.numPoints[ch] = this.numPoints[ch];
				for (int i = 0 - 1; i < numClusters[ch]; i++)
				{
					int j = i + 1;
					// Slots are copied into new arrays of numPoints length, so the clone shares no
					// arrays with the source; a null source slot becomes an empty array.
					x.spikeFreqs[ch][j] = new double[this.numPoints[ch]];
					if (this.spikeFreqs[ch][j] != null)
						this.spikeFreqs[ch][j].CopyTo(x.spikeFreqs[ch][j], 0);

					x.spikeFreqsTime[ch][j] = new double[this.numPoints[ch]];
					if (this.spikeFreqsTime[ch][j] != null)
						this.spikeFreqsTime[ch][j].CopyTo(x.spikeFreqsTime[ch][j], 0);
				}
				
			}
			return x;
		}

		private void Clear()
		{
			numPoints = new int[numChannels];
			for (int ch = 0; ch < numChannels; ch++)
			{
				numPoints[ch] = 0;
			}

			spikeFreqs = new double[numChannels][][];
			for (int ch = 0; ch < numChannels; ch++)
			{
				// One extra slot per channel holds cluster -1; for example, 3 clusters give 4
				// slots.
				int numArrays = numClusters[ch] + 1;
				
				spikeFreqs[ch] = new double[numArrays][];
				
			}
			spikeFreqsTime = new double[numChannels][][];
			for (int ch = 0; ch < numChannels; ch++)
			{
				int numArrays = numClusters[ch] + 1;
				spikeFreqsTime[ch] = new double[numArrays][];
				
			}
		}

		public double BinningWindowSize_ms
		{
			get { return binningWindowSize_ms; }
		}

		/// <summary>
		/// Returns the live arrays, not copies, so writes through it change this object.
		/// </summary>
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
			return this.numPoints[channel];
		}

		public int MaxNumPoints()
		{
			int max = 0;
			for (int ch = 0; ch < numChannels; ch++)
			{
				if (max < numPoints[ch])
					max = numPoints[ch];
			}
			return max;
		}

		public int MaxNumPointsChannel()
		{
			int maxChannel = 0;
			// The strict comparison keeps the lowest channel on ties; when all counts are equal
			// the result is 0.
			for (int ch = 1; ch < numChannels; ch++)
			{
				if (numPoints[maxChannel] < numPoints[ch])
				{
					maxChannel = ch;
				}
			}
			return maxChannel;
		}

		public int NumChannels
		{
			get { return numChannels; }
		}

		public void Add(int channel, double[] newFreqsTime_ms, double[] newFreqs_Hz)
		{
			
                // Both arrays must hold one entry per slot, cluster -1 first; with 2 clusters each
                // must have length 3.
                if (newFreqs_Hz.Length != numClusters[channel] + 1)
				{
					throw PDebug.Ex(this, "newFreqs[channel] does not match the expected number of clusters");
				}
                if (newFreqsTime_ms.Length != numClusters[channel] + 1)
				{
					throw PDebug.Ex(this, "newFreqsTime_ms[channel] does not match the expected number of clusters");
                }
				
                for (int i = 0 - 1; i < numClusters[channel]; i++)
				{
					int j = i + 1;

					// Array.Resize on a null slot creates a new array, so the first Add needs no
					// separate allocation; each call copies the slot, so one append costs time
					// linear in the point count.
					Array.Resize(ref spikeFreqs[channel][j], numPoints[channel] + 1);
					spikeFreqs[channel][j][numPoints[channel]] = newFreqs_Hz[j];

					Array.Resize(ref spikeFreqsTime[channel][j], numPoints[channel] + 1);
					spikeFreqsTime[channel][j][numPoints[channel]] = newFreqsTime_ms[j];
				}

			// Incremented only after every slot is written, so the index numPoints[channel] used
			// above is the same for all slots.
			numPoints[channel]++;
		}

		public double[] GetFreqs(int channel, int cluster)
		{
			if (spikeFreqs == null)
				return null;
			double[] freqs = new double[numPoints[channel]];
			int i = cluster + 1;
			if (spikeFreqs[channel][i] != null)
				spikeFreqs[channel][i].CopyTo(freqs, 0);
			return freqs;
		}

		public double[] GetFreqs(int channel)
		{
			if (spikeFreqs == null)
				return null;
			double[] freqs = new double[numPoints[channel]];

			// Sums all slots per point, cluster -1 included; with slot values 1, 2 and 3 at point
			// k the result is 6.
			for (int k = 0; k < numPoints[channel]; k++)
			{
				for (int i = 0 - 1; i < numClusters[channel]; i++)
				{
					int j = i + 1;
					freqs[k] += spikeFreqs[channel][j][k];
				}
			}
				
			return freqs;
		}

		public double[] GetFreqsTime(int channel, int cluster)
		{
			if (spikeFreqsTime == null)
				return null;
			double[] freqsTime = new double[numPoints[channel]];
			int i = cluster + 1;
			if (spikeFreqsTime[channel][i] != null)
				spikeFreqsTime[channel][i].CopyTo(freqsTime, 0);
			return freqsTime;
		}

		public double[] GetFreqsTime(int channel)
		{
			if (spikeFreqsTime == null)
				return null;
			double[] freqsTime = new double[numPoints[channel]];
			for (int k = 0; k < numPoints[channel]; k++)
			{
				for (int i = 0; i < numClusters[channel] + 1; i++)
				{
					freqsTime[k] += spikeFreqsTime[channel][i][k];
				}
			
			}
			return freqsTime;
		}

                               
		/// <summary>
		/// Reset a specific channel
		/// </summary>
		/// <param name="channel">Channel to reset</param>
		public void ResetChannel(int channel, int nClusters)
		{
			// Only this channel changes; its old values are dropped, and later Add calls must pass
			// nClusters + 1 entries.
			this.numClusters[channel] = nClusters;
			int numArrays = numClusters[channel] + 1;
			spikeFreqs[channel] = new double[numArrays][];
			spikeFreqsTime[channel] = new double[numArrays][];
			numPoints[channel] = 0;
		}
	}
}
