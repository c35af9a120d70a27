/*
 * Detects threshold-crossing spikes on 64 channels of forward data blocks and cuts a window around
 * each peak, keeping a fifo of consecutive blocks so a window near a block edge can draw on
 * neighbouring blocks. ProcessPacket mirrors each packet's channel states into settings, sizes the
 * fifo from the longest pre and post lengths, and once enough blocks follow the analysed one,
 * calls ExtractLongSpikes on it with a settings snapshot taken under ssLock. ExtractLongSpikes
 * scans each active channel over the whole fifo with ExtractSpikesFromChannel, which keeps only
 * spikes whose peak lies in the analysed block, and GetSpikeTrace copies each window. The
 * postLength_blocks field carries over from ProcessPacket to the stop methods, which export the
 * blocks still waiting in the fifo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using System.IO;

using ZenbeLor.Tools.Diagnostics;

using ZenbeLor.Mobius.Logic;


namespace ZenbeLor.Mobius.Logic
{
    public class ExtractLongSpikesNode : BaseConsumerNode
    {
        private const int nChannels = 64;
        /// <summary>
        /// Cluster number given to every Spike created here.
        /// </summary>
        private const int defaultClusterNumber = -1;
        private const int maxSpikeCountPerChannel = 200;

        /// <summary>
        /// Guards the reads of pre and post lengths and the settings clones, so extraction works
        /// from a snapshot rather than the shared object.
        /// </summary>
        public object ssLock = new object();
        /// <summary>
        /// Besides the user's values, ProcessPacket writes each incoming packet's enabled and
        /// checked channel states into this object.
        /// </summary>
        public ExtractLongSpikesSettings settings = new ExtractLongSpikesSettings();

        /// <summary>
        /// Holds the analysed block plus up to preLength_blocks before it and postLength_blocks
        /// after it; resized on every forward block.
        /// </summary>
        private DataBlockFifo fifo = null;
        private int fifoLength_blocks = 1;
        /// <summary>
        /// The clone of the most recent packet; it is the object inserted into the fifo.
        /// </summary>
        private TypeMed64Data med64data;
        private int index;
        /// <summary>
        /// Kept after ProcessPacket returns because both stop methods use it to find the blocks not
        /// yet exported.
        /// </summary>
        private int postLength_blocks;
        private int preLength_blocks;

        public ExtractLongSpikesNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            // Starts at one block; ProcessPacket sets the real limit before the first insert.
            fifo = new DataBlockFifo((uint)fifoLength_blocks);
        }

        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            // A null packet is ignored; any payload other than TypeMed64Data throws.
            if (dpea == null) { return;  }
            if (!(dpea.Data is TypeMed64Data)) { throw PDebug.Ex(this, "Data type mismatch"); }
            // A null list means nothing is ready yet, so nothing is fired.
            List<DataPacketEventArgs> dpeaList = ProcessPacket(dpea);
            if (dpeaList == null) 
            { 
                return;
            }

            foreach(DataPacketEventArgs e in dpeaList)
            {
                FirePacketReady(e);
            }
        }

        /// <summary>
        /// Same processing as ReceiveDataPacket, but the spike packets are returned for the caller
        /// to fire; dpea must not be null here.
        /// </summary>
        public List<DataPacketEventArgs> ReceiveDataPacketSpecial(object sender, DataPacketEventArgs dpea)
        {
            if (!(dpea.Data is TypeMed64Data)) { throw PDebug.Ex(this, "Data type mismatch"); }
            return ProcessPacket(dpea);
        }


        private List<DataPacketEventArgs> ProcessPacket(DataPacketEventArgs dpea)
        {
            // The incoming object is only read; all later changes, including the channel states
            // written below, go to the clone.
            TypeMed64Data med64dataTarget = (TypeMed64Data)dpea.Data;

            // Copy.
            med64data = (TypeMed64Data)med64dataTarget.Clone();
            int numChannelsActive = 0;

            for (int i = 0; i < med64data.BlockInfo.ActiveChannels_ref.Length; i++)
            {
                // Set the display state for the control on the UI to match the incoming data packet.
                if (med64data.BlockInfo.ActiveChannels_ref[i])
                {
                    // If a channel is enabled but not displayed, we will be able to
                    // click on the checkbox for the control on the UI.
                    settings.SetEnabledChannelState(i, true);
                }
                else if (!med64data.BlockInfo.ActiveChannels_ref[i])
                {
                    // If a channel is disabled, it will not be displayed, and we will
                    // not be able to click on the checkbox for the control on the UI.
                    settings.SetEnabledChannelState(i, false);
                    // A disabled channel is also unchecked, so it stays out of extraction until it
                    // is enabled and checked again.
                    settings.SetCheckedChannelState(i, false);
                }

                // Set the display state for the data packet event args to match the control's state.
                med64data.BlockInfo.ActiveChannels_ref[i] = settings.GetCheckedChannelState(i);

                // The counter goes up for each unchecked channel, so with all 64 unchecked it
                // reaches the array length and the check below stops processing.
                if (!settings.GetCheckedChannelState(i))
                {
                    numChannelsActive++;
                }
            }

            // Don't update GUI or continue processing if no channels are checked.
            if (numChannelsActive == med64data.BlockInfo.ActiveChannels_ref.Length)
            {
                return null;
            }

            // Lets the UI show the channel states just written into settings.
            if (iNodeUi != null) { iNodeUi.SetSettings(); }

            // Only forward blocks are exported to spikes.
            if (med64data.BlockInfo.TypeOfBlock != DataBlockInfo.BlockType.Forward) {
                // Returns null for every non-forward block, so only forward blocks reach the fifo.
                return null;
            }

            if (med64data.BlockInfo.IsFirstBlockOfTrace)
            {
                // A new trace empties the fifo so samples from the previous trace never enter a
                // window.
                fifo.Clear();
            }

            double postLength_ms;
            double preLength_ms;
            lock (ssLock)
            {
                postLength_ms = settings.GetMaxPost_ms();
                preLength_ms = settings.GetMaxPre_ms();
            }

            // Returning here keeps the two divisions below from using a zero block duration.
            if (med64data.BlockInfo.BlockDuration_ms == 0)
            {
                PDebug.Tag("med64data.BlockInfo.BlockDuration_ms == 0");
                return null;
            }
            // With a 2.5 ms post length in 100 ms blocks this is ceil(0.025) = 1; in 2 ms blocks
            // it is ceil(1.25) = 2.
            postLength_blocks = (int) Math.Ceiling(postLength_ms / med64data.BlockInfo.BlockDuration_ms);

            preLength_blocks = (int) Math.Ceiling(preLength_ms / med64data.BlockInfo.BlockDuration_ms);

            // With one pre block and one post block the limit is 3: one block before the analysed
            // block, the block itself, and one after.
            fifo.BufferLimit = (uint)(preLength_blocks + 1 + postLength_blocks);

            // A block already held is not inserted a second time.
            if (!fifo.BufferContainsBlock(med64data))
            {
                if (med64data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                {
                    fifo.InsertAtFront(med64data);
                }
                else if (med64data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward || med64data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld)
                {
                    fifo.InsertAtEnd(med64data);
                }
                else
                {
                    throw PDebug.Ex(this, "Invalid block type");
                }
            }
            
            // The analysed block needs postLength_blocks blocks after it; with postLength_blocks
            // 1, nothing is output until two blocks are held.
            if (fifo.BufferLength < postLength_blocks + 1)
            {
                return null;
            }

            // Snapshot the settings.
            ExtractLongSpikesSettings settingsSnapshot;

            lock (ssLock)
            {
                settingsSnapshot = (ExtractLongSpikesSettings)settings.Clone();
            }

            TypeMed64Data med64Block = null;

            // The analysed block sits postLength_blocks + 1 from the end: with 2 blocks and
            // postLength_blocks 1 it is index 0, with 3 blocks index 1, leaving one earlier block
            // in front.
            index = fifo.BufferLength - (postLength_blocks + 1) < 0 ? 0 : fifo.BufferLength - (postLength_blocks + 1);
            med64Block = fifo.GetBlock(index);
            PDebug.Tag(this, "fifo length = " + fifo.BufferLength + " index = " + index + " block number = " + med64Block.BlockInfo.BlockNumber);

            List<DataPacketEventArgs> spikeList = new List<DataPacketEventArgs>();

            // Capture spikes from fifo.
            TypeSpikeData spike_64Data = ExtractLongSpikes(fifo, settingsSnapshot, index);
            // Spikes from the whole fifo are scanned, but only those peaking in the block at index
            // are kept.
            TypeSpikeData spikeData = new TypeSpikeData(spike_64Data);
            DataPacketEventArgs dpea_spike = new DataPacketEventArgs(spikeData);
            PDebug.Tag(this, "Export spike block number = " + spikeData.BlockInfo.BlockNumber);

            spikeList.Add(dpea_spike);

            // Capture spikes from bottom of med64data completely
            // to the end of the fifo if med64data was the last block of the trace.
            if (med64data.BlockInfo.IsLastBlockOfTrace)
            {
                // On the trace's last block the blocks after index have no later data coming, so
                // each is exported now with whatever samples the fifo holds.
                index++;
                while (index < fifo.BufferLength)
                {
                    spike_64Data = ExtractLongSpikes(fifo, settingsSnapshot, index);
                    spikeData = new TypeSpikeData(spike_64Data);
                    dpea_spike = new DataPacketEventArgs(spikeData);
                    PDebug.Tag(this, "Export spike block number = " + spikeData.BlockInfo.BlockNumber);
                    spikeList.Add(dpea_spike);
                    index++;
                }
                fifo.Clear(); // flushed; a later stop must not send these spikes again
            }

            return spikeList;
        }

        // Extract a full set of spikes from fifo object, but only record the
        // spikes with at least one sample in the current block.
        private TypeSpikeData ExtractLongSpikes(DataBlockFifo fifo, ExtractLongSpikesSettings settingsSnapshot, int currentBlockIndex)
        {
            TypeMed64Data dataBuffer = fifo.GetBlock(currentBlockIndex);
            if (dataBuffer == null) { return null; }
            if (dataBuffer.BlockInfo.NumChannels != nChannels) { throw PDebug.Ex(this, "Number of channels mismatch"); }

            if (dataBuffer.BlockInfo.BlockDuration_ms <= 0)
            {
                throw PDebug.Ex(this, "med64Data.SampleBlockDuration_ms = " + dataBuffer.BlockInfo.BlockDuration_ms);
            }


            // The loop stops at the first active channel, so the counter ends as 0 or 1 and only
            // tells whether any channel is active.
            int numChannelsActive = 0;
            for (int channel = 0; channel < dataBuffer.BlockInfo.ActiveChannels_ref.Length; channel++)
            {
                if (dataBuffer.BlockInfo.ActiveChannels_ref[channel])
                {
                    numChannelsActive++;
                    break;
                }
            }

            if (numChannelsActive == 0)
            {
                PDebug.Tag(this, "No active channels.");
                return null;
            }

            int[] preMaxSize_samples = new int[nChannels];
            int[] postMaxSize_samples = new int[nChannels];

            double[] preMax_ms = new double[nChannels];
            double[] postMax_ms = new double[nChannels];

            // This is the length of two samples, so no window side is shorter than two samples; at
            // 20000 Hz it is 0.1 ms.
            double minimumSpikeTime_ms = 2000d / dataBuffer.BlockInfo.SamplingFreq_Hz;
            // Rounded to whole kHz: 20000 Hz gives 20 samples per ms.
            double samplesPerMs = Math.Round(dataBuffer.BlockInfo.SamplingFreq_Hz / 1000d);

            for (int traceChannel = 0; traceChannel < nChannels; traceChannel++)
            {
                if (dataBuffer.BlockInfo.IsActiveChannel(traceChannel))
                {
                    double pre = settingsSnapshot.GetPre_ms(traceChannel);

                    if (pre < minimumSpikeTime_ms)
                    {
                        pre = minimumSpikeTime_ms;
                    }

                    double post = settingsSnapshot.GetPost_ms(traceChannel);

                    if (post < minimumSpikeTime_ms)
                    {
                        post = minimumSpikeTime_ms;
                    }

                    // With 20 samples per ms, a 1 ms pre length becomes 20 samples and a 2.5 ms
                    // post length becomes 50.
                    preMaxSize_samples[traceChannel] = (int)Math.Round(samplesPerMs * pre);
                    postMaxSize_samples[traceChannel] = (int)Math.Round(samplesPerMs * post);

                    preMax_ms[traceChannel] = pre;
                    postMax_ms[traceChannel] = post;
                }
            }

            // Passed to TypeSpikeData with one zero entry per channel.
            int[] spikeCounts = new int[dataBuffer.BlockInfo.NumChannels];

            TypeSpikeData tspike = new TypeSpikeData(
                spikeCounts, dataBuffer.BlockInfo,
                false,
                settingsSnapshot.PosThresholds_mV_ref,
                settingsSnapshot.NegThresholds_mV_ref,
                preMaxSize_samples, preMax_ms, postMax_ms,
                dataBuffer.DaqVoltageRange_V
                );

            // loop 1: iterate across all the channels
            for (int traceChannel = 0; traceChannel < nChannels; traceChannel++)
            {
                if (dataBuffer.BlockInfo.IsActiveChannel(traceChannel))
                {
                    // All fifo blocks of this channel joined into one array, so a window can cross
                    // block boundaries.
                    double[] allyvalsDouble = fifo.GetFifoYVals((uint)traceChannel);
                    double[] xvals = fifo.GetFifoXVals();
                    // Point count from duration and rounded rate, truncated: 100 ms at 20 per ms
                    // gives 2000.
                    int currentBlockCount_pts = (int)(dataBuffer.BlockInfo.BlockDuration_ms * samplesPerMs);
                    int currentBlockStart_pts = 0;
                    // The analysed block's first point is the sum of the point counts of the
                    // blocks before it; at index 1 with 2000-point blocks it starts at 2000.
                    for (int blockIndex = 0; blockIndex < currentBlockIndex; blockIndex++) // upper limit excluded
                    {
                        currentBlockStart_pts += (int)(fifo.GetBlock(blockIndex).BlockInfo.BlockDuration_ms * samplesPerMs);
                    }
                    List<Spike> ss = ExtractSpikesFromChannel(traceChannel, allyvalsDouble, xvals, dataBuffer.BlockInfo.SamplingFreq_Hz,
                        preMaxSize_samples[traceChannel], postMaxSize_samples[traceChannel],
                        settingsSnapshot.GetPosThreshold_mV(traceChannel), settingsSnapshot.GetNegThreshold_mV(traceChannel),
                        currentBlockStart_pts, currentBlockCount_pts);
                    if (ss != null)
                        foreach (Spike s in ss)
                            tspike.SpikesInAllChannels[traceChannel].Add(s);
                }
            } // end iterate across channels


            return tspike;

        }

        // Take start and stop thresholds given in mV and produce spike traces.
        private List<Spike> ExtractSpikesFromChannel(int channel, double[] yvals, double[] xvals, double samplingFreqHz, int preSize, int postSize, double posThreshold_mV, double negThreshold_mV, int blockStart_pts, int blockSize_pts)
        {

            int spikeCount = 0;

            int spikeStart = -1;
            int spikeStop = -1;

            int spikeSign = 0;
            int currentIndex = 0;
            List<Spike> ss = new List<Spike>();

            // Scans the whole fifo from index 1, because each step reads yvals[index - 1]; only
            // the peak test below narrows to the analysed block.
            for (int index = 1; index < yvals.Length;)
            {
                double previous = yvals[index - 1];
                double current = yvals[index];

                // Positive threshold found.
                if (posThreshold_mV != 0 && // ignore empty fields
                    spikeStart == -1 && spikeStop == -1 &&
                    previous <= posThreshold_mV && current > posThreshold_mV)
                {
                    spikeSign = +1;
                    spikeStart = index - 1;

                    index = index + 1;
                }

                // Negative threshold found.
                else if (negThreshold_mV != 0 && // ignore empty fields
                         spikeStart == -1 && spikeStop == -1 &&
                         previous >= negThreshold_mV && current < negThreshold_mV)
                {
                    spikeSign = -1;
                    spikeStart = index - 1;

                    index = index + 1;
                }

                // Positive stop found.
                else if (posThreshold_mV != 0 && // ignore empty fields
                         spikeStart != -1 && spikeStop == -1 && spikeSign == +1 &&
                         previous >= posThreshold_mV / 2 && current < posThreshold_mV / 2)
                {
                    spikeStop = index;

                    index = index + 1;
                }

                // Negative stop found.
                else if (negThreshold_mV != 0 && // ignore empty fields
                         spikeStart != -1 && spikeStop == -1 && spikeSign == -1 &&
                         previous <= negThreshold_mV / 2 && current > negThreshold_mV / 2)
                {
                    spikeStop = index;

                    index = index + 1;
                }

                // An entire spike was captured.
                else if (spikeStart != -1 && spikeStop != -1 && spikeSign != 0) // start and stop must be found first, then spike windows extracted
                {
                    int peakIndex = spikeStart;

                    // Find the peak.
                    for (currentIndex = spikeStart + 1; currentIndex <= spikeStop; currentIndex++)
                    {
                        if (spikeSign == +1)
                        {
                            if (yvals[currentIndex] > yvals[peakIndex])
                            {
                                peakIndex = currentIndex;
                            }
                        }
                        else if (spikeSign == -1)
                        {
                            if (yvals[currentIndex] < yvals[peakIndex])
                            {
                                peakIndex = currentIndex;
                            }
                        }
                        else
                        {
                            throw PDebug.Ex(this, "Invalid spikeSign value");
                        }
                    } // end find the peak

                    // check if index of peak point is within the current block of data
                    if (peakIndex >= blockStart_pts && peakIndex < (blockStart_pts + blockSize_pts))
                    {
                        // peakIndex is in units of sample number.
                        Trace resultingSpikeTrace = GetSpikeTrace(yvals, xvals, peakIndex, preSize, postSize, samplingFreqHz);

                        // A null trace means the window ran past the data held, so this spike is
                        // not recorded.
                        if (resultingSpikeTrace != null)
                        {
                            // Capture spike.
                            Spike spike = new Spike(resultingSpikeTrace, defaultClusterNumber, preSize, spikeSign, channel);

                            ss.Add(spike);

                            spikeCount++;
                        }
                    }

                    // Jumps to the end of the spike's post-region when that lies ahead, so the
                    // next search never starts inside a window already cut.
                    index = ((peakIndex + postSize > index) ? peakIndex + postSize : index);

                    // Reset for next spike.
                    spikeStart = -1;
                    spikeStop = -1;
                    // Back to idle; if index did not move, the current sample is tested again as a
                    // possible start.
                    spikeSign = 0;
                }
                else
                {
                    index = index + 1;
                } // end find spike set
            } // end parse one channel of one block

            return ss;
        }

        // Get moving window traces.
        private Trace GetSpikeTrace(double[] yvals, double[] xvals, int peakIndex, int preSize, int postSize, double samplingFrequency_Hz)
        {
            // Returns null for missing arrays, which the caller treats like an incomplete window.
            if (yvals == null || xvals == null)
            {
                PDebug.Tag(this, "Null values passed in.");
                return null;
            }

            // The peak lands at position preSize; with preSize 20 and postSize 50 the trace holds
            // 71 samples.
            int rangeSize = preSize + postSize + 1;

            double[] xSet = new double[rangeSize];
            double[] ySet = new double[rangeSize];

            // A negative peak index or one past the array's length throws.
            if (peakIndex < 0 || peakIndex > yvals.Length)
            {
                PDebug.Tag(this, "Start index outside capture window.");
                throw new Exception("Start index out of range.");
            }

            // Loop across the size of the spike.
            // Using the pre and post widths, capture the trace and return it.
            for (int i = 0; i < rangeSize; i++)
            {
                int readIndex = peakIndex - preSize + i;
                int yValsLength = yvals.GetLength(0);

                // Positions before the first sample repeat sample 0: with peakIndex 3 and preSize
                // 5 the first two positions copy index 0.
                if (readIndex < 0) // Before time 0 or before trace data available.
                {
                    xSet[i] = xvals[0]; // Return to time 0.
                    ySet[i] = yvals[0]; // Return to value at time 0.
                }
                else if (readIndex >= yValsLength) // After end of available trace data.
                {
                    // Exclude this spike. More data is needed.
                    return null;
                }
                else
                {
                    xSet[i] = xvals[readIndex];
                    ySet[i] = yvals[readIndex];
                }
            } // end loop across spike size

            return new Trace(xSet, ySet, samplingFrequency_Hz);
        }


        // OnStop flush out all remaining spikes in fifo
        public List<DataPacketEventArgs> CleanupOnStopSpecial()
        {
            if (fifo == null || fifo.BufferLength == 0)
            {
                PDebug.Tag(this, "Fifo null or empty.");
                return null;
            }
                
            ExtractLongSpikesSettings settingsSnapshot;

            lock (ssLock)
            {
                settingsSnapshot = (ExtractLongSpikesSettings)settings.Clone();
            }

            TypeMed64Data med64Block = null;

            // Uses the same position ProcessPacket would analyse for the current fifo length.
            int fifoIndex = fifo.BufferLength - (postLength_blocks + 1) < 0 ? 0 : fifo.BufferLength - (postLength_blocks + 1);
            med64Block = fifo.GetBlock(fifoIndex);
            PDebug.Tag(this, "fifo length = " + fifo.BufferLength + " index = " + fifoIndex + " block number = " + med64Block.BlockInfo.BlockNumber);
            // With 3 blocks and postLength_blocks 1 the index moves from 1 to 2, so only the last
            // block is exported; with a single block the condition fails and block 0, never
            // exported yet, is included.
            if (fifo.BufferLength > postLength_blocks) { fifoIndex++; } // the last packet exported this block already

            List<DataPacketEventArgs> spikeList = new List<DataPacketEventArgs>();

            while (fifoIndex < fifo.BufferLength)
            {
                TypeSpikeData spike_64Data = ExtractLongSpikes(fifo, settingsSnapshot, fifoIndex);
                TypeSpikeData spikeData = new TypeSpikeData(spike_64Data);
                DataPacketEventArgs dpea_spike = new DataPacketEventArgs(spikeData);
                PDebug.Tag(this, "Export spike block number = " + spikeData.BlockInfo.BlockNumber);
                spikeList.Add(dpea_spike);
                fifoIndex++;
            }
            
            // Emptied so a second stop call finds nothing to send again.
            fifo.Clear();


            return spikeList;
        }


        /// <summary>
        /// Fires the same remaining spike packets as CleanupOnStopSpecial; the fifo is left as it
        /// is here and is cleared by the InitOn methods at the next start.
        /// </summary>
        protected override void CleanupBeforeStop()
        {
            if (fifo == null || fifo.BufferLength == 0)
            {
                PDebug.Tag(this, "Fifo null or empty.");
                return;
            }

            ExtractLongSpikesSettings settingsSnapshot;

            lock (ssLock)
            {
                settingsSnapshot = (ExtractLongSpikesSettings)settings.Clone();
            }

            TypeMed64Data med64Block = null;

            int fifoIndex = fifo.BufferLength - (postLength_blocks + 1) < 0 ? 0 : fifo.BufferLength - (postLength_blocks + 1);
            med64Block = fifo.GetBlock(fifoIndex);
            PDebug.Tag(this, "fifo length = " + fifo.BufferLength + " index = " + fifoIndex + " block number = " + med64Block.BlockInfo.BlockNumber);
            if (fifo.BufferLength > postLength_blocks) { fifoIndex++; } // the last packet exported this block already

            List<DataPacketEventArgs> spikeList = new List<DataPacketEventArgs>();

            while (fifoIndex < fifo.BufferLength)
            {
                TypeSpikeData spike_64Data = ExtractLongSpikes(fifo, settingsSnapshot, fifoIndex);
                TypeSpikeData spikeData = new TypeSpikeData(spike_64Data);
                DataPacketEventArgs dpea_spike = new DataPacketEventArgs(spikeData);
                PDebug.Tag(this, "Export spike block number = " + spikeData.BlockInfo.BlockNumber);
                spikeList.Add(dpea_spike);
                fifoIndex++;
            }

            if (spikeList == null) { return; }
            foreach (DataPacketEventArgs pargs in spikeList)
            {
                FirePacketReady(pargs);
            }

        }


        // INIT
        public override string InitOnStartFromStop()
        {
            // A run started from stop begins with an empty fifo, so no block from the last run
            // enters a window.
            fifo.Clear();
            return null;
        }


        // When starting on record, clear the fifo
        public override string InitOnRecordFromStop()
        {
            fifo.Clear();
            return null;
        }




        // When starting on step forward, clear the fifo
        public override string InitOnStepFwdFromStop()
        {
            fifo.Clear();
            return null;
        } // END INIT





        // SAVE/LOAD 


        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            // Holds ssLock while parsing, so a snapshot is never taken from half-read settings.
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }// END LOAD



        // SAVE
        public override void SaveSettingsToStream(System.IO.StreamWriter sw)
        {
            // Locked, so a save does not interleave with a snapshot or length read under the same
            // lock.
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }



    } // END NODE
} // END NAMESPACE
