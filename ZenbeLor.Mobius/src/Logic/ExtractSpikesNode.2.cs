using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using Amadeus.SoftScope;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Comm;
using ZenbeLor.Mobius.Data;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Catches packets with raw data, sends extracted spikes with data blocks to child node(s).
    /// </summary>
    public class ExtractSpikesNode : BaseConsumerNode
    {
        // Constant Definitions
        private const int nChannels = 64;
        private const int defaultClusterNumber = -1;

		// Data Members
		public object ssLock = new object();                    // thread synchronization
        public ExtractSpikesSettings settings = new ExtractSpikesSettings();
    
        // Constructors 

		public ExtractSpikesNode(Node node, Protocol protocol) :
			base(node, protocol)
        {

		}

        // Events

        override public void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
			if(dpea == null) { return; }
			lock(ssLock)
			{
				if(settings.DisableExtraction) { return; }
			}
			if(!(dpea.Data is TypeMed64Data)) { throw PDebug.Ex(this, "Data type mismatch"); }
			
			TypeMed64Data med64Data = (TypeMed64Data)dpea.Data;

			ExtractSpikesSettings settingsSnapshot;
			lock(ssLock)
			{
				settingsSnapshot = (ExtractSpikesSettings)settings.Clone();
			}

			TypeSpikeData spikeData = new TypeSpikeData(DoSpikeExtraction(med64Data, settingsSnapshot));

			DataPacketEventArgs newDpea = new DataPacketEventArgs(spikeData);
			FirePacketReady(newDpea);
        }

        private TypeSpikeData DoSpikeExtraction(TypeMed64Data med64Data, ExtractSpikesSettings settingsSnapshot)
        {
            if (med64Data == null) return null;

            // check if the med64Data has the right number of channels
			if(med64Data.BlockInfo.NumChannels != nChannels) { throw PDebug.Ex(this, "Number of channels mismatch"); }

			//---------------------------------
			// Initializations
			//---------------------------------
			if(med64Data.BlockInfo.BlockDuration_ms <= 0) { throw PDebug.Ex(this, "med64Data.SampleBlockDuration_ms"+med64Data.BlockInfo.BlockDuration_ms); }

			// create array for counting spikes per channel
			int[] numberOfSpikes = new int[med64Data.BlockInfo.NumChannels];
			for(int i = 0; i < numberOfSpikes.Length; i++)
			{
				numberOfSpikes[i] = 0;
			}

			// convert pre and post spike times to ints (optimized version of converting where needed)
			int[] preSize = new int[nChannels];
			int[] postSize = new int[nChannels];
			double[] pre_ms = new double[nChannels];
			double[] post_ms = new double[nChannels];
			double factor = 2000 / med64Data.BlockInfo.SamplingFreq_Hz;
			double samplingFreqPerms = Math.Round(med64Data.BlockInfo.SamplingFreq_Hz / (double)1000); // needed only to handle jitter in sampling rate

			for(int i = 0; i < nChannels; i++)	// for each channel
			{
				double pre = settingsSnapshot.GetPre_ms(i);
				if(pre < factor) { pre = factor; }
				double post = settingsSnapshot.GetPost_ms(i);
				if(post < factor) { post = factor; }
				preSize[i] = (int)Math.Round(samplingFreqPerms * pre);
				postSize[i] = (int)Math.Round(samplingFreqPerms * post);

				// fix stored values after optimization
				pre_ms[i] = pre;
				post_ms[i] = post;
			}

			// initialize result object
			TypeSpikeData spikeData = new TypeSpikeData(numberOfSpikes, med64Data.BlockInfo, false,
				settingsSnapshot.PosThresholds_mV_ref, settingsSnapshot.NegThresholds_mV_ref,
				preSize, pre_ms, post_ms, med64Data.DaqVoltageRange_V);

			//---------------------------------
            // Spike Extraction per Channel
			//---------------------------------
			// for each channel
			for(int ch = 0; ch < nChannels; ch++)	
			{
				if(med64Data.BlockInfo.IsActiveChannel(ch))
				{
					ExtractFromOneChannel(med64Data, ch, ref spikeData, 
						settingsSnapshot, preSize[ch], postSize[ch]);
				}
			}
			return spikeData;
        }


		/// <summary>
		/// Extracts spikes from channel channel and adds them to spikes
		/// </summary>
		/// <param name="med64Data">data from one block from all channels</param>
		/// <param name="channel">channel</param>
		private void ExtractFromOneChannel(TypeMed64Data med64Data, int channel,
			ref TypeSpikeData spikes , ExtractSpikesSettings settingsSnapshot, int preSize, int postSize)
		{
			if (med64Data == null) return;
			double[,] matrix = med64Data.DataMatrix;
			
			//---------------------------------
			// Initializations
			//---------------------------------
			// get thresholds from settings
			double posThreshold_mV = settingsSnapshot.GetPosThreshold_mV(channel);
			double negThreshold_mV = settingsSnapshot.GetNegThreshold_mV(channel);

			// Initialize variables
			int spikesCount = 0;
			int startIndex   = -1;
			int endIndex     = -1;
			int spikeSign = 0; //element of {0, 1, -1}
            int len = med64Data.XValues.Length;


            int maxCount;
			lock(ssLock)
			{
				maxCount = (int)Math.Ceiling(settings.MaxSpikes/2.0);   // maximal spike number in each channel
			}


			int i = 1;
			while((i + postSize < len) && (spikesCount < maxCount))
			{
				double previousData = matrix[i-1, channel];
				double         data = matrix[i  , channel];

				//---------------------------------
				// ExtractSpikesSettings state machine
				//---------------------------------

				// Begin of spike
				if((posThreshold_mV !=0) && (startIndex == -1) 
                    && (endIndex == -1) 
					&& (previousData <= posThreshold_mV) 
					&& (data > posThreshold_mV))
				{
					startIndex = i - 1;	// set spike start index
					spikeSign = 1;
					i++;
				}
				else if((negThreshold_mV != 0) && (startIndex == -1)
                    && (endIndex == -1) 
					&& (previousData >= negThreshold_mV) 
					&& (data < negThreshold_mV))
				{
					startIndex = i - 1;	// set spike start index
					spikeSign = -1;
					i++;
				}

					// end of spike
				else if((posThreshold_mV != 0) && (startIndex != -1)
                    && (endIndex == -1) 
                    && (spikeSign == 1)
					&& (previousData >= (posThreshold_mV / 2))
					&& (data < (posThreshold_mV / 2)))
				{
					endIndex = i;
					i++;
				}
				else if((negThreshold_mV !=0) && (startIndex != -1)
                    && (endIndex == -1) 
                    && (spikeSign == -1)
					&& (previousData <= (negThreshold_mV / 2)) 
					&& (data > (negThreshold_mV / 2)))
				{
					endIndex = i;
					i++;
				}
					// after end of spike save spike; reset start and end index
				else if(startIndex != -1 && endIndex != -1 && spikeSign != 0)
				{
					// get spike maximum or minimum
					int spikeIndexMaxMin = startIndex;				
					for(int j = startIndex+1; j <= endIndex; j++)
					{
						if(spikeSign == 1)	// positive spike: find peak
						{
							if(matrix[j,channel] > matrix[spikeIndexMaxMin,channel]) { spikeIndexMaxMin = j; } 
						}
						else if(spikeSign == -1)	// negative spike: find peak
						{
							if(matrix[j,channel] < matrix[spikeIndexMaxMin,channel]) { spikeIndexMaxMin = j; } 
						}
						else { throw PDebug.Ex(this,"Invalid spikeSign value"); }
					}

					// get spike
					Trace spikeTrace = GetSpikeTrace(matrix, med64Data.XValues, 
						channel, spikeIndexMaxMin, preSize, postSize,
						med64Data.BlockInfo.SamplingFreq_Hz);

					// add spike to spikelist
					Spike spike = new Spike(spikeTrace, -1, preSize, spikeSign, channel);
					spikes.SpikesInAllChannels[channel].Add(spike);

					spikesCount++;

					i = (spikeIndexMaxMin+postSize) > i ? (spikeIndexMaxMin+postSize) : i;
					startIndex = -1;
					endIndex = -1;
					spikeSign = 0;
				}
					// spike detection parameters didn't match
				else
				{
					i++;
				}
			} // end while
		} // end ExtractFromOneChannel




		private Trace GetSpikeTrace(double[,] matrix, double[] xvals, int chan, 
            int startIndex, int preSize, int postSize, double samplingFrequency_Hz)
		{
			if(matrix == null || xvals == null) { return null; }

			int traceLen = preSize + postSize + 1;
			double[] xtrace = new double[traceLen];
			double[] ytrace = new double[traceLen];

			for(int i = 0; i < traceLen; i++)
			{
				int absIndex = startIndex - preSize + i;
				if(absIndex < 0 || absIndex >= matrix.GetLength(0))
				{
					// trace beyond borders of sample block; should never happen!
					xtrace[i] = double.NaN;
					ytrace[i] = double.NaN;
					continue;
				}
				xtrace[i] = xvals[absIndex];
				ytrace[i] = matrix[absIndex, chan];
			}
			return new Trace(xtrace, ytrace, samplingFrequency_Hz);
		}


        override public void ReadSettingsFromXml(XmlTextReader tr)
        {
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

    } // end class ExtractSpikesNode
} // end namespace ZenbeLor.Mobius.Logic
