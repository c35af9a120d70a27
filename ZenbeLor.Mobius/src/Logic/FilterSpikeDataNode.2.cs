/*
 * Filters copied spike packets and passes them on. ReceiveDataPacket takes a snapshot of the
 * settings under ssLock and copies the incoming TypeSpikeData. It then hands the copy to one
 * filter method, chosen by the filter type: a Bessel low-pass or high-pass of 2 or 9 poles, or a
 * running-mean smoothing that starts 0 or 100 ms into each trace. Each filter method walks the
 * active channels among the 64 and replaces each spike's trace values with the filtered array, and
 * FilterOneChannelSmoothing does the per-trace work for smoothing. ReadSettingsFromXml and
 * SaveSettingsToStream hold the same ssLock as the snapshot.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Windows.Forms;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Filters Spike Data.
	/// </summary>
	public class FilterSpikeDataNode : BaseConsumerNode
	{
		// Constant Definitions
		private const int nChannels = 64;

		// Data Members
		public object ssLock = new object();
		public FilterSpikeDataSettings settings = new FilterSpikeDataSettings();


		/* 
		 * Constructors / Initialization
		 */
		public FilterSpikeDataNode(Node node, Protocol protocol)
            : base(node, protocol)
		{

		}

		
		/* 
		 * Input
		 */
		override public void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
		{
			// A null packet is dropped and nothing is forwarded.
			if(dpea == null) { return; }
			if(!(dpea.Data is TypeSpikeData)) { throw PDebug.Ex(this, "Data type mismatch"); }

			FilterSpikeDataSettings settingsSnapshot;
			lock(ssLock)
			{
				// Filtering reads only this snapshot, so a settings load that arrives during
				// filtering takes effect from the next packet.
				settingsSnapshot = (FilterSpikeDataSettings)settings.Clone();
			}

			TypeSpikeData spikeData = new TypeSpikeData((TypeSpikeData)dpea.Data);
	
			// Each filter type fixes the pole count or smoothing offset passed below. None falls
			// through every branch and the copy is forwarded unfiltered, while any other value
			// throws with its numeric value.
			if(settingsSnapshot.FilterType == FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass2)
			{
				FilterDataBesselLowPass(ref spikeData, settingsSnapshot, 2);
			}
			else if(settingsSnapshot.FilterType == FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass9)
			{
				FilterDataBesselLowPass(ref spikeData, settingsSnapshot, 9);
			}
			else if(settingsSnapshot.FilterType == FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass2)
			{
				FilterDataBesselHighPass(ref spikeData, settingsSnapshot, 2);
			}
			else if(settingsSnapshot.FilterType == FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass9)
			{
				FilterDataBesselHighPass(ref spikeData, settingsSnapshot, 9);
			}
			else if(settingsSnapshot.FilterType == FilterSpikeDataSettings.FilterTypeEnum.Smoothing)
			{
				FilterDataSmoothing(ref spikeData, settingsSnapshot, 0.0);
			}
            else if (settingsSnapshot.FilterType == FilterSpikeDataSettings.FilterTypeEnum.Smoothing100)
			{
				FilterDataSmoothing(ref spikeData, settingsSnapshot, 100.0);
			}
			else if(settingsSnapshot.FilterType != FilterSpikeDataSettings.FilterTypeEnum.None)
			{
                throw PDebug.Ex(this, "Invalid filter type: " + (int)settingsSnapshot.FilterType);
			}

			FirePacketReady(new DataPacketEventArgs(spikeData));
		}


		private void FilterDataBesselHighPass(ref TypeSpikeData spikeData, FilterSpikeDataSettings settingsSnapshot, int poles)
		{
            if (settingsSnapshot.FilterType != FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass2 && settingsSnapshot.FilterType != FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass9)
			{
				throw PDebug.Ex(this, "Wrong filter type");
			}

			if (spikeData == null) return;

			if (poles <= 0) { throw PDebug.Ex(this, "Filter: Illegal number of poles."); }

			double cutoffFrequency_Hz = settingsSnapshot.FilterParam;
			bool[] IsActiveChannel = spikeData.BlockInfo.ActiveChannels_ref;

			// make sure the cutoffFrequency is never equal or bigger than 0.5*sampling rate (Nyquist), because 
			// this would produce an error:
			if(cutoffFrequency_Hz >= (0.5 * spikeData.BlockInfo.SamplingFreq_Hz))
			{
				// Example: at 20000 Hz sampling, a 12000 Hz cutoff is lowered to 9999 Hz, one
				// hertz below half the sampling rate.
				cutoffFrequency_Hz = (0.5 * spikeData.BlockInfo.SamplingFreq_Hz) - 1;
			}

			// apply highpass filter
			NationalInstruments.Analysis.Dsp.Filters.BesselHighpassFilter hpFilter
				= new NationalInstruments.Analysis.Dsp.Filters.BesselHighpassFilter(poles, spikeData.BlockInfo.SamplingFreq_Hz, cutoffFrequency_Hz);
			{
				for (int ch = 0; ch < nChannels; ch++) {
					if(IsActiveChannel[ch])
					{
						foreach(Spike spike in spikeData.SpikesInAllChannels[ch])
						{
							double[] yvals = spike.Trace.YValues;
							// Resetting before every spike makes each trace start from a fresh
							// filter state, so the end of one spike does not carry into the start
							// of the next.
							hpFilter.Reset();
							double[] yFiltered = hpFilter.FilterData(yvals);
							spike.Trace.YValues = yFiltered;
						}
					}
				}
			}
		}


		/// <summary>
		/// A single filter object serves every spike of every active channel and is reset between
		/// spikes. It is built from the pole count, the sampling rate and the clamped cutoff.
		/// </summary>
		private void FilterDataBesselLowPass(ref TypeSpikeData spikeData, FilterSpikeDataSettings settingsSnapshot, int poles)
		{
			if(settingsSnapshot.FilterType != FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass2
				&& settingsSnapshot.FilterType != FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass9)
			{
				throw PDebug.Ex(this, "Wrong filter type");
			}

			if(spikeData == null) return;

			if(poles <= 0) { throw PDebug.Ex(this, "Filter: Illegal number of poles."); }

			double cutoffFrequency_Hz;
			lock(ssLock)
			{
				cutoffFrequency_Hz = settingsSnapshot.FilterParam;
			}
			bool[] IsActiveChannel = spikeData.BlockInfo.ActiveChannels_ref;

			// make sure the cutoffFrequency is never equal or bigger than 0.5*sampling rate (Nyquist), because 
			// this would produce an error:
			if(cutoffFrequency_Hz >= (0.5 * spikeData.BlockInfo.SamplingFreq_Hz))
			{
				cutoffFrequency_Hz = (0.5 * spikeData.BlockInfo.SamplingFreq_Hz) - 1;
			}

			// apply lowpass filter			
			NationalInstruments.Analysis.Dsp.Filters.BesselLowpassFilter lpFilter
				= new NationalInstruments.Analysis.Dsp.Filters.BesselLowpassFilter(poles, spikeData.BlockInfo.SamplingFreq_Hz, cutoffFrequency_Hz);

			{
				for (int ch = 0; ch < nChannels; ch++) {
					if(IsActiveChannel[ch])
					{
						foreach(Spike spike in spikeData.SpikesInAllChannels[ch])
						{
							double[] yvals = spike.Trace.YValues;
							lpFilter.Reset();
							double[] yFiltered = lpFilter.FilterData(yvals);
							spike.Trace.YValues = yFiltered;
						}
					}
				}
			}
		}


		/// <summary>
		/// Spikes on channels flagged inactive are left as they are. Each active spike's trace is
		/// swapped for the array that FilterOneChannelSmoothing builds.
		/// </summary>
		private void FilterDataSmoothing(ref TypeSpikeData spikeData, FilterSpikeDataSettings settingsSnapshot, double offset_ms)
		{
			if(settingsSnapshot.FilterType != FilterSpikeDataSettings.FilterTypeEnum.Smoothing
				&& settingsSnapshot.FilterType != FilterSpikeDataSettings.FilterTypeEnum.Smoothing100)
			{
				throw PDebug.Ex(this, "Wrong filter type");
			}

			if(spikeData == null) return;

			bool[] IsActiveChannel = spikeData.BlockInfo.ActiveChannels_ref;
			double[] yvals = null;
			double[] yvalsFiltered = null;
			for(int ch = 0; ch < nChannels; ch++)
			{
				if(IsActiveChannel[ch])
				{
					foreach(Spike spike in spikeData.SpikesInAllChannels[ch])
					{
						yvals = spike.Trace.YValues;
						yvalsFiltered = null;
						// FilterOneChannelSmoothing always allocates the output, so each spike
						// gets its own array.
						FilterOneChannelSmoothing(yvals, ref yvalsFiltered, spikeData.BlockInfo.SamplingFreq_Hz, settingsSnapshot, offset_ms);
						spike.Trace.YValues = yvalsFiltered;
					}
				}
			}
		}

		/// <summary>
		/// Computes a running mean of odd width over yvals, starting offset_ms into the trace.
		/// Points before the offset keep their raw values. A trace shorter than the offset plus the
		/// window comes back as an unchanged copy.
		/// </summary>
		private void FilterOneChannelSmoothing(double[] yvals, 
			ref double[] yFiltered, double samplingFreq_Hz, FilterSpikeDataSettings settingsSnapshot, double offset_ms)
		{
			//---------------------------------
			// Preparation
			//---------------------------------
			double samplingFreqPerms = samplingFreq_Hz / 1000.0;

			// At 25000 Hz there are 25 points per ms, so a 100 ms offset is 2500 points. An offset
			// past the end is clamped to the trace length, which then fails the length check
			// below.
			int offsetPoints = (int)(samplingFreqPerms * offset_ms);    // Offset of filter window in points
			offsetPoints = (offsetPoints > yvals.Length) ? yvals.Length : offsetPoints;
            int len = yvals.Length;
			yFiltered = new double[len];
			yvals.CopyTo(yFiltered, 0);

			double filterWindowLength_ms = settingsSnapshot.FilterParam;
			// Rounds the point count down to an even number and adds one. At 25 points per ms, 1
			// ms gives 25 points and a width of 25 with MidPoint 12, and 0.4 ms gives 10 points
			// and a width of 11. A FilterParam of 0 gives a width of 1, which leaves the values
			// unchanged.
			int WindowSize = (int)(filterWindowLength_ms * samplingFreqPerms) / 2 * 2 + 1; // odd: the running sum below spans p - MidPoint .. p + MidPoint
			int MidPoint = WindowSize/2;


			// Example: with offset 0 and width 25, a 30-point trace is filtered, but with width 31
			// it is returned as the copy.
			if(offsetPoints + WindowSize > len)
			{
				// trace too short to filter
				return;
			}

			// Initialize sum and avg
			double summation = 0;
			double avg = 0;
			// The first window covers offsetPoints through offsetPoints + WindowSize - 1 and is
			// centred on offsetPoints + MidPoint.
			for(int p = offsetPoints; p < offsetPoints + WindowSize; p++)
			{
				summation = summation + yvals[p];
			}
			avg = summation / WindowSize;

			// Set first points to first computed point(MidPoint)
			for(int p = offsetPoints; p <= offsetPoints + MidPoint && p < len; p++)
			{
				yFiltered[p] = avg;
			}

			// Go through whole trace and average points
			for(int p = offsetPoints + MidPoint + 1; p < (len-MidPoint); p++)
			{
				summation = summation - yvals[(p-MidPoint) - 1];
				summation = summation + yvals[p+MidPoint];
				yFiltered[p] = summation / WindowSize;
			}

			// Set last points to last computed point
			avg = summation / WindowSize;
			for(int p = len - MidPoint; p < len; p++)
			{
				yFiltered[p] = avg;
			}
		}


        override public void ReadSettingsFromXml(XmlTextReader tr)
        {
			// Uses the same lock as the snapshot in ReceiveDataPacket, so a packet never clones a
			// half-loaded settings object.
			lock(ssLock)
			{
				settings.ReadFromXml(tr);
			}
        }


        override public void SaveSettingsToStream(StreamWriter sw)
        {
			lock(ssLock)
			{
				settings.SaveToStream(sw);
			}
        }

    } // end class FilterSpikeDataNode 
} // end namespace ZenbeLor.Mobius.Logic
