/*
 * Turns each block of 64-channel voltage samples into a set of detected spikes and passes them
 * downstream as a new data packet. For each active channel a small state machine scans the
 * samples. A spike is marked when the signal crosses the positive or negative threshold and then
 * returns past half that threshold. The peak between those two points centres a window of pre and
 * post samples. Settings are shared with other threads under ssLock and cloned once per packet, so
 * a whole block is analysed with one consistent set of thresholds and window lengths.
 */
using System;
using System.Xml;
using System.IO;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;

namespace ZenbeLor.Mobius.Logic {
    public class ExtractSpikesNode : BaseConsumerNode {

        private const int nChannels = 64;
        private const int defaultClusterNumber = -1;

        public object ssLock=new object();
        public ExtractSpikesSettings settings = new ExtractSpikesSettings();             // settings from Visible Zone


        public ExtractSpikesNode(Node node, Protocol protocol)
            : base(node, protocol) {
        }

        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea) {

            TypeMed64Data med64Data;
            ExtractSpikesSettings mySettings;
            TypeSpikeData extractedSpikeData;
            DataPacketEventArgs outPacket;

            lock (ssLock) {
                // When extraction is disabled the packet produces no output at all, not even a
                // forwarded copy.
                if (settings.DisableExtraction)
                    return;
            }

            if (!(dpea.Data is TypeMed64Data))
                throw PDebug.Ex(this, "Data type mismatch");


            med64Data = (TypeMed64Data)dpea.Data;

            lock (ssLock) {
                // The clone is taken under the lock and then used without it, so settings changed
                // during extraction only take effect from the next packet.
                mySettings = (ExtractSpikesSettings)settings.Clone();
            }

            extractedSpikeData = new TypeSpikeData(DoSpikeExtraction(med64Data, mySettings));
            outPacket = new DataPacketEventArgs(extractedSpikeData);
            FirePacketReady(outPacket);
        }


        private TypeSpikeData DoSpikeExtraction(TypeMed64Data med64Data, ExtractSpikesSettings settingsSnapshot) {
            if (med64Data == null)
                return null;

            // Only full 64-channel blocks are accepted, because every per-channel array below has
            // a fixed size of 64.
            if (med64Data.BlockInfo.NumChannels != nChannels)
                throw PDebug.Ex(this, "Number of channels mismatch");

            if (med64Data.BlockInfo.BlockDuration_ms <= 0)
                throw PDebug.Ex(this, "med64Data.SampleBlockDuration_ms" + med64Data.BlockInfo.BlockDuration_ms);

            // Get the cluster number for each channel
            int[] clusterNumbers = new int[med64Data.BlockInfo.NumChannels];
            for (int i = 0; i < clusterNumbers.Length; i++)
                clusterNumbers[i] = 0;


            int[] preNumPoints = new int[nChannels];
            int[] postNumPoints = new int[nChannels];
            double[] preTime_ms = new double[nChannels];
            double[] postTime_ms = new double[nChannels];
            // The lower limit for each window is two sample periods in ms; at 20000 Hz this is
            // 2000 / 20000 = 0.1 ms.
            double minTime_ms = 2000.0 / med64Data.BlockInfo.SamplingFreq_Hz; 
            // Samples per ms are rounded to a whole number. For example, 20000 Hz gives 20, so a
            // 1.5 ms pre window becomes round(20 × 1.5) = 30 points, while 25600 Hz rounds to 26.
            double pointsPerMS = Math.Round(med64Data.BlockInfo.SamplingFreq_Hz / 1000.0);

            for (int i = 0; i < nChannels; i++) {
                double pre_ms = settingsSnapshot.GetPre_ms(i);
                if (pre_ms < minTime_ms) pre_ms = minTime_ms;
                double post_ms = settingsSnapshot.GetPost_ms(i);
                if (post_ms < minTime_ms) post_ms = minTime_ms;
                preNumPoints[i] = (int)Math.Round(pointsPerMS * pre_ms);
                postNumPoints[i] = (int)Math.Round(pointsPerMS * post_ms);
                preTime_ms[i] = pre_ms;
                postTime_ms[i] = post_ms;
            }



            // Do the spike extraction
            TypeSpikeData spikes = new TypeSpikeData(clusterNumbers, med64Data.BlockInfo, false,
                settingsSnapshot.PosThresholds_mV_ref, settingsSnapshot.NegThresholds_mV_ref, preNumPoints,preTime_ms,postTime_ms, med64Data.DaqVoltageRange_V);

            for (int i = 0; i < nChannels; i++) {
                // Inactive channels are skipped, so nothing is extracted from them.
                if (med64Data.BlockInfo.IsActiveChannel(i))
                    ExtractFromOneChannel(med64Data, i, ref spikes, settingsSnapshot, preNumPoints[i], postNumPoints[i]);
            }



            return spikes;
        }

        private void ExtractFromOneChannel(TypeMed64Data med64Data, int channel, ref TypeSpikeData spikes, ExtractSpikesSettings settingsSnapshot, int preSize, int postSize) {
            if (med64Data == null)
                return;

            // Data
            double[,] matrix = med64Data.DataMatrix;

            // Threshold stuff
            double posThreshold = settingsSnapshot.GetPosThreshold_mV(channel);
            double negThreshold = settingsSnapshot.GetNegThreshold_mV(channel);
            int spikeCount = 0;

            // State machine for detecting threshold crossing
            int thresholdIndex = -1;
            int slopeIndex = -1;
            int thresholdSign = 0;

            // Peak detection
            int maxIndex;

            // Loop over data until MaxSpikes spikes are extracted from this channel
            int datalen = med64Data.XValues.Length;
            // Starts at 1 because each step compares sample i with sample i - 1.
            int i = 1;
            int myMaxSpikes;
            lock (ssLock) {
                // The cap is read from the shared settings under the lock and is half of MaxSpikes
                // rounded up; for example, MaxSpikes 5 allows 3 spikes per channel.
                myMaxSpikes = (int)Math.Ceiling(settings.MaxSpikes / 2.0);
            }
            // The i + postSize bound keeps every post window inside the block, so only a pre
            // window can run off the start of the data.
            while (i + postSize < datalen && spikeCount < myMaxSpikes) {
                double prevValue = matrix[i - 1, channel];
                double currValue = matrix[i, channel];

                // A threshold of 0 disables that polarity. A new crossing is accepted only when
                // none is pending, and it records the last sample at or below the threshold.
                if (posThreshold != 0 && thresholdIndex == -1 && slopeIndex == -1 && prevValue <= posThreshold && currValue > posThreshold) {
                    // Found positive rising threshold crossing
                    thresholdIndex = i - 1;
                    // The spike is complete only when the signal then falls below half the
                    // threshold; with a threshold of 0.04 mV the fall must pass 0.02 mV. The
                    // negative branches mirror this with negative values.
                    thresholdSign = 1;
                    i++;
                }
                else if (negThreshold != 0 && thresholdIndex == -1 && slopeIndex == -1 && prevValue >= negThreshold && currValue < negThreshold) {
                    // Found negative rising threshold crossing
                    thresholdIndex = i - 1;
                    thresholdSign = -1;
                    i++;
                }
                else if (posThreshold != 0 && thresholdIndex != -1 && slopeIndex == -1 && thresholdSign == 1 && prevValue >= posThreshold / 2 && currValue < posThreshold / 2) {
                    // Found positive falling slope crossing
                    slopeIndex = i;
                    i++;
                }
                else if (negThreshold != 0 && thresholdIndex != -1 && slopeIndex == -1 && thresholdSign == -1 && prevValue <= negThreshold / 2 && currValue > negThreshold / 2) {
                    // Found negative falling slope crossing
                    slopeIndex = i;
                    i++;
                }
                else if (thresholdIndex != -1 && slopeIndex != -1 && thresholdSign != 0) {
                    // Found a spike; now find the peak...
                    maxIndex = thresholdIndex;
                    // The peak is searched from the crossing to the return sample inclusive: the
                    // largest value for a positive spike, the smallest for a negative one.
                    for (int j = thresholdIndex + 1; j <= slopeIndex; j++) {
                        if (thresholdSign > 0) {
                            if (matrix[j, channel] > matrix[maxIndex, channel])
                                maxIndex = j;
                        }
                        else if (thresholdSign < 0) {
                            if (matrix[j, channel] < matrix[maxIndex, channel])
                                maxIndex = j;
                        }
                        else {
                            throw PDebug.Ex(this, "Invalid spikeSign value");
                        }
                    }

                    // Create spike trace and add to array list
                    Trace spikeTrace = GetSpikeTrace(matrix, med64Data.XValues, channel, maxIndex, preSize, postSize, med64Data.BlockInfo.SamplingFreq_Hz);
                    // The trace window is centred on the peak sample, not on the threshold
                    // crossing.
                    Spike spike = new Spike(spikeTrace, defaultClusterNumber, preSize, thresholdSign, channel);
                    spikes.SpikesInAllChannels[channel].Add(spike);
                    // The jump below moves i to the end of this spike's post window if that is
                    // ahead of i. Otherwise i stays where it is and the next pass rechecks the
                    // same sample for a new crossing.
                    spikeCount++;

                    // Skip past the post window so pre and post settings of successive spikes don't overlap.
                    i = (maxIndex + postSize > i) ? (maxIndex + postSize) : i;

                    // Reset state
                    thresholdIndex = -1;
                    slopeIndex = -1;
                    thresholdSign = 0;
                }
                else {
                    i++;
                }
            }

        }

        private Trace GetSpikeTrace(double[,] matrix, double[] xvals, int chan, int startIndex, int preSize, int postSize, double samplingFrequency_Hz) {
            if (matrix == null || xvals == null)
                return null;
            int size = preSize + postSize + 1;
            double[] xs = new double[size];
            double[] ys = new double[size];

            for (int i = 0; i < size; i++) {
                int idx = startIndex - preSize + i;

                // Samples before the start or past the end of the block become NaN, so every trace
                // has exactly preSize + postSize + 1 points; for example, 20 + 40 + 1 = 61.
                if (idx < 0 || idx >= matrix.GetLength(0)) {
                    xs[i] = double.NaN;
                    ys[i] = double.NaN;
                }
                else {
                    xs[i] = xvals[idx];
                    ys[i] = matrix[idx, chan];
                }
            }
            return new Trace(xs, ys, samplingFrequency_Hz);
        }


        #region Settings stuff
        public override void ReadSettingsFromXml(XmlTextReader tr) {
            // Reading and saving take the same lock as extraction, so a packet never clones a
            // half-read settings object.
            lock (ssLock) {
                settings.ReadFromXml(tr);
            }
        }

        public override void SaveSettingsToStream(StreamWriter sw) {
            lock (ssLock) {
                settings.SaveToStream(sw);
            }
        }

        #endregion

    }
}
