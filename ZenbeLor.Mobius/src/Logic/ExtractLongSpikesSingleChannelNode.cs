/*
 * Detects long spike waveforms on one selected channel of 64-channel recordings and forwards them
 * downstream as spike data. Each incoming Forward block is cloned and appended to a FIFO. The
 * FIFO's capacity is recomputed on every block from the widest pre/post window and the block
 * duration, so a spike near a block edge can be cut out whole. Once the FIFO is full, one buffered
 * block is chosen (block 0 for the first output of a trace, block 1 after that) and the selected
 * channel's samples across the whole FIFO are searched. numBlocksOutput, lastSpikeIndex and the
 * FIFO carry state from one block to the next, and all access to settings takes ssLock. Nested
 * NUnit tests drive the threshold search and the window cutting directly on synthetic buffers.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

using NUnit.Framework;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.Logic
{
    public class ExtractLongSpikesSingleChannelNode : BaseConsumerNode
    {
        /// <summary>
        /// Every block must carry exactly this many channels, or DoSpikeExtraction throws.
        /// </summary>
        private const int nChannels = 64;

        private const int defaultClusterNumber = -1;

        private const int maxSpikeCountPerChannel = 200;

        /// <summary>
        /// Guards settings: every read or write of settings in this class takes this lock, and
        /// extraction itself works on a cloned snapshot.
        /// </summary>
        public object ssLock = new object();

        public ExtractLongSpikesSingleChannelSettings settings = new ExtractLongSpikesSingleChannelSettings();

        /// <summary>
        /// Counts the blocks output since the current trace started. Zero selects the first-output
        /// layout for FIFO sizing, block choice and search range.
        /// </summary>
        private int numBlocksOutput;

        /// <summary>
        /// Target FIFO capacity in blocks, recomputed on each block. DoSpikeExtraction also reads
        /// it to decide whether stored spike positions must be shifted.
        /// </summary>
        private int fifoLength_blocks = 1;

        private DataBlockFifo fifo;

        /// <summary>
        /// Per channel, the buffer index where the search stopped after the last spike. It is
        /// passed by ref so the position survives from one block to the next.
        /// </summary>
        private int[] lastSpikeIndex;

        /// <summary>
        /// Number of blocks spanned by the widest pre plus post window, plus one millisecond.
        /// </summary>
        private int spikeLength_blocks;

        /// <summary>
        /// Blocks per trace; a value of 1 switches the FIFO and the search to single-block mode.
        /// </summary>
        private int numBlocksToBeAcquired_blocks;


        /// <summary>
        /// The FIFO starts with room for one block. Positions in lastSpikeIndex start at zero until
        /// the first block of a trace sets them to 1.
        /// </summary>
        public ExtractLongSpikesSingleChannelNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            this.fifo = new DataBlockFifo((uint)this.fifoLength_blocks);
            this.lastSpikeIndex = new int[nChannels];
        }

        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            // A null packet is ignored, with no output and no change to state.
            if (dpea == null)
            {
                return;
            }
            // When extraction is disabled, the block is dropped before buffering, so the FIFO does
            // not advance.
            lock (ssLock)
            {
                if (settings.DisableExtraction) { return; }    
            }
        
            if (!(dpea.Data is TypeMed64Data))
            {
                throw PDebug.Ex(this, "Data type mismatch");
            }

            TypeMed64Data med64Data = (TypeMed64Data)dpea.Data;
            // The FIFO buffers this clone, not the object carried in the packet.
            med64Data = (TypeMed64Data)med64Data.Clone();

            // Only Forward blocks go on; all other types return here with nothing buffered or
            // fired.
            if (med64Data.BlockInfo.TypeOfBlock != DataBlockInfo.BlockType.Forward)
            {
                return;
            }

            // A new trace restarts the output count and empties the FIFO, so samples from the
            // previous trace never enter the search window.
            if (med64Data.BlockInfo.IsFirstBlockOfTrace)
            {
                this.numBlocksOutput = 0;
                this.fifo.Clear();
            }

            double maxPost_ms;
            double maxPre_ms;
            lock (this.ssLock)
            {
                maxPost_ms = this.settings.GetMaxPost_ms();
                maxPre_ms = this.settings.GetMaxPre_ms();
            }

            // Guards both ceiling divisions below against a zero block duration; the block is
            // logged and dropped.
            if (med64Data.BlockInfo.BlockDuration_ms == 0)
            {
                PDebug.Tag("med64data.BlockInfo.BlockDuration_ms == 0");
                return;
            }

            // Example: a 1000 ms trace in 100 ms blocks gives 10 blocks.
            this.numBlocksToBeAcquired_blocks = (int)Math.Ceiling(
                    med64Data.BlockInfo.TraceDuration_ms / med64Data.BlockInfo.BlockDuration_ms);

            // Example: pre 5 ms and post 20 ms with 100 ms blocks give ceil(26 / 100) = 1 block.
            this.spikeLength_blocks = (int)Math.Ceiling(
                ((maxPre_ms + maxPost_ms + 1) / med64Data.BlockInfo.BlockDuration_ms));
            // A single-block trace needs only that block. The first output needs its block plus
            // spikeLength_blocks following ones. Later outputs also keep one earlier block in
            // front.
            if (this.numBlocksToBeAcquired_blocks == 1)
            {
                this.fifoLength_blocks = 1;
                if ((uint)this.fifoLength_blocks != this.fifo.BufferLimit)
                {
                    this.fifo.BufferLimit = (uint)this.fifoLength_blocks;
                }
            }
            else if (this.numBlocksOutput == 0)
            {
                this.fifoLength_blocks = this.spikeLength_blocks + 1;
                if ((uint)this.fifoLength_blocks != this.fifo.BufferLimit)
                {
                     this.fifo.BufferLimit = (uint)this.fifoLength_blocks;
                }
            }
            else
            {
                this.fifoLength_blocks = this.spikeLength_blocks + 2;
                if ((uint)this.fifoLength_blocks != this.fifo.BufferLimit)
                {
                     this.fifo.BufferLimit = (uint)this.fifoLength_blocks;
                }
            }

            // A block already in the FIFO is not inserted twice.
            if (!this.fifo.BufferContainsBlock(med64Data))
            {
                if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                {
                    this.fifo.InsertAtFront(med64Data);
                }
                else if ((med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward)
                    || (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld))
                {
                    this.fifo.InsertAtEnd(med64Data);
                }
                else
                {
                    throw PDebug.Ex(this, "Invalid block type");
                }
                    
            }

            // Output waits until the FIFO is full. With spikeLength_blocks = 1: the first block
            // leaves 1 of 2 slots filled and returns. The second block fills the FIFO and outputs
            // block 0. The third raises the limit to 3, fills it and outputs block 1, the second
            // block.
            if (this.fifo.BufferLength < this.fifo.BufferLimit)
            {
                 return;
            }

            // Extraction works on a clone, so settings can change under the lock while the block
            // is processed.
            ExtractLongSpikesSingleChannelSettings newSettings;
            lock (ssLock)
            {
                newSettings = (ExtractLongSpikesSingleChannelSettings)settings.Clone();
            }

            // This block supplies the BlockInfo and sample count for extraction. The spike samples
            // themselves are read from the whole FIFO.
            TypeMed64Data medData = null;
            if (numBlocksOutput == 0)
            {
                medData = fifo.GetBlock(0);
            }
            else
            {
                medData = fifo.GetBlock(1);
            }
            TypeSpikeData spikeData = DoSpikeExtraction(medData, newSettings);
            TypeSpikeData spikeData2 = new TypeSpikeData(spikeData);
            DataPacketEventArgs e = new DataPacketEventArgs(spikeData2);
            this.FirePacketReady(e);
            // Incremented only after extraction and firing, so DoSpikeExtraction and
            // ExtractMultipleFromOneChannel still see the count from before this block.
            numBlocksOutput++;

            return;
        }

        /// <summary>
        /// Runs the same steps as ReceiveDataPacket on the same FIFO and counters, and also returns
        /// the event args it fired. It returns null whenever no output was produced.
        /// </summary>
        public DataPacketEventArgs ReceiveDataPacketSpecial(object sender, DataPacketEventArgs dpea)
        {
            lock (ssLock)
            {
                if (settings.DisableExtraction) { return null; }
            }

            if (!(dpea.Data is TypeMed64Data))
            {
                throw PDebug.Ex(this, "Data type mismatch");
            }

            TypeMed64Data med64Data = (TypeMed64Data)dpea.Data;
            med64Data = (TypeMed64Data)med64Data.Clone();

            if (med64Data.BlockInfo.TypeOfBlock != DataBlockInfo.BlockType.Forward)
            {
                return null;
            }

            if (med64Data.BlockInfo.IsFirstBlockOfTrace)
            {
                this.numBlocksOutput = 0;
                this.fifo.Clear();
            }

            double maxPost_ms;
            double maxPre_ms;
            lock (this.ssLock)
            {
                maxPost_ms = this.settings.GetMaxPost_ms();
                maxPre_ms = this.settings.GetMaxPre_ms();
            }

            if (med64Data.BlockInfo.BlockDuration_ms == 0)
            {
                PDebug.Tag("med64data.BlockInfo.BlockDuration_ms == 0");
                return null;
            }

            this.numBlocksToBeAcquired_blocks = (int)Math.Ceiling(
                    med64Data.BlockInfo.TraceDuration_ms / med64Data.BlockInfo.BlockDuration_ms);

            this.spikeLength_blocks = (int)Math.Ceiling(
                ((maxPre_ms + maxPost_ms + 1) / med64Data.BlockInfo.BlockDuration_ms));
            if (this.numBlocksToBeAcquired_blocks == 1)
            {
                this.fifoLength_blocks = 1;
                if ((uint)this.fifoLength_blocks != this.fifo.BufferLimit)
                {
                    this.fifo.BufferLimit = (uint)this.fifoLength_blocks;
                }
            }
            else if (this.numBlocksOutput == 0)
            {
                this.fifoLength_blocks = this.spikeLength_blocks + 1;
                if ((uint)this.fifoLength_blocks != this.fifo.BufferLimit)
                {
                    this.fifo.BufferLimit = (uint)this.fifoLength_blocks;
                }
            }
            else
            {
                this.fifoLength_blocks = this.spikeLength_blocks + 2;
                if ((uint)this.fifoLength_blocks != this.fifo.BufferLimit)
                {
                    this.fifo.BufferLimit = (uint)this.fifoLength_blocks;
                }
            }

            if (!this.fifo.BufferContainsBlock(med64Data))
            {
                if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                {
                    this.fifo.InsertAtFront(med64Data);
                }
                else if ((med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward)
                    || (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld))
                {
                    this.fifo.InsertAtEnd(med64Data);
                }
                else
                {
                    throw PDebug.Ex(this, "Invalid block type");
                }

            }

            // Returns null until the FIFO holds BufferLimit blocks, just as ReceiveDataPacket
            // returns without firing.
            if (this.fifo.BufferLength < this.fifo.BufferLimit)
            {
                return null;
            }

            ExtractLongSpikesSingleChannelSettings newSettings;
            lock (ssLock)
            {
                newSettings = (ExtractLongSpikesSingleChannelSettings)settings.Clone();
            }

            TypeMed64Data medData = null;
            if (numBlocksOutput == 0)
            {
                medData = fifo.GetBlock(0);
            }
            else
            {
                medData = fifo.GetBlock(1);
            }
            TypeSpikeData spikeData = DoSpikeExtraction(medData, newSettings);
            TypeSpikeData spikeData2 = new TypeSpikeData(spikeData);
            DataPacketEventArgs e = new DataPacketEventArgs(spikeData2);
            this.FirePacketReady(e);
            numBlocksOutput++;

            return e;
        }

        /// <summary>
        /// Only the FIFO is emptied here. numBlocksOutput and lastSpikeIndex are reset when the
        /// next first-of-trace block arrives.
        /// </summary>
        public override string InitOnStartFromStop()
        {
            this.fifo.Clear();
            return null;
        }

        public override string InitOnRecordFromStop()
        {
            this.fifo.Clear();
            return null;
        }

        public override string InitOnStepFwdFromStop()
        {
            this.fifo.Clear();
            return null;
        }

        /// <summary>
        /// Builds a TypeSpikeData for the given block. It converts each window from ms to sample
        /// counts for the selected channel only, keeps lastSpikeIndex aligned with the FIFO, and
        /// adds every spike found in that channel's FIFO samples. A null block yields null.
        /// </summary>
        private TypeSpikeData DoSpikeExtraction(TypeMed64Data med64Data, ExtractLongSpikesSingleChannelSettings settingsSnapshot)
        {
            if (med64Data == null)
            {
                return null;
            }

            if (med64Data.BlockInfo.NumChannels != nChannels)
            {
                throw PDebug.Ex(this, "Number of channels mismatch");
            }

            if (med64Data.BlockInfo.BlockDuration_ms <= 0.0)
            {
                throw PDebug.Ex(this, "med64Data.SampleBlockDuration_ms" + med64Data.BlockInfo.BlockDuration_ms);
            }

            // The channel is read from the live settings under the lock, not from the snapshot.
            int channel;
            lock (this.ssLock)
            {
                channel = this.settings.SelectedChannel;
            }

            // Every channel gets cluster number 0.
            int[] clusterNumbers = new int[med64Data.BlockInfo.NumChannels];
            for (int ii = 0; ii < clusterNumbers.Length; ii++)
            {
                clusterNumbers[ii] = 0;
            }
            int[] preNumPoints = new int[nChannels];
            int[] postNumPoints = new int[nChannels];
            double[] spikesPreTime = new double[nChannels];
            double[] spikesPostTime = new double[nChannels];
            // Floor for the pre and post windows, equal to two sample periods in ms. At 20000 Hz
            // it is 2000 / 20000 = 0.1 ms.
            double minTime_ms = (2000.0 / med64Data.BlockInfo.SamplingFreq_Hz);
            // Rounded to whole kHz: 20000 Hz gives 20 and 22050 Hz gives 22. All ms-to-sample
            // conversions below use this rounded rate.
            double sampFreqKHz = Math.Round(med64Data.BlockInfo.SamplingFreq_Hz / 1000);

            for (int i = 0; i < nChannels; i++)
            {
                // Only the selected channel, and only if it is active, gets window sizes; every
                // other entry stays 0.
                if (med64Data.BlockInfo.IsActiveChannel(i) && (channel == i))
                {
                    double spikesPre_ms = settingsSnapshot.GetPre_ms(i);
                    if (spikesPre_ms < minTime_ms)
                    {
                        spikesPre_ms = minTime_ms;
                    }
                    double spikesPost_ms = settingsSnapshot.GetPost_ms(i);
                    if (spikesPost_ms < minTime_ms)
                    {
                        spikesPost_ms = minTime_ms;
                    }

                    // preNumPoints and postNumPoints are passed as preSize and
                    // postSize below. Example: 1.25 ms at 20 kHz gives 25 samples.
                    preNumPoints[i] = (int)Math.Round(sampFreqKHz * spikesPre_ms);

                    postNumPoints[i] = (int)Math.Round(sampFreqKHz * spikesPost_ms);

                    spikesPreTime[i] = spikesPre_ms;
                    spikesPostTime[i] = spikesPost_ms;
                }
            }

            TypeSpikeData sd = new TypeSpikeData(clusterNumbers, med64Data.BlockInfo,
                  false,
                  settingsSnapshot.PosThresholds_mV_ref,
                  settingsSnapshot.NegThresholds_mV_ref,
                  preNumPoints, spikesPreTime, spikesPostTime, med64Data.DaqVoltageRange_V);

            // At a trace start each channel's search resumes at 1. Once the FIFO holds at least
            // three blocks and two blocks have been output, each stored position moves back by one
            // block's sample count, so it stays in step with a buffer that has advanced by one
            // block.
            if (med64Data.BlockInfo.IsFirstBlockOfTrace)
            {
                for (int ii = 0; ii < lastSpikeIndex.Length; ii++)
                {
                    lastSpikeIndex[ii] = 1;
                }
            }
            else if ((fifoLength_blocks >= 3) && (numBlocksOutput >= 2))
            {
                int nSamples = med64Data.XValues.Length;

                for (int ii = 0; ii < lastSpikeIndex.Length; ii++)
                {
                    lastSpikeIndex[ii] = lastSpikeIndex[ii] - nSamples;
                }
            }

            for (int i = 0; i < nChannels; i++)
            {
                if (med64Data.BlockInfo.IsActiveChannel(i) && (channel == i))
                {
                    double[] yVals = fifo.GetFifoYVals((uint)i);
                    double[] xVals = fifo.GetFifoXVals();

                    // Block length in samples at the rounded rate; for example, 100 ms at 20 kHz
                    // gives 2000 points.
                    int blockSize_pts = (int)(med64Data.BlockInfo.BlockDuration_ms * sampFreqKHz);

                    // lastSpikeIndex is updated in place, so the next block resumes after the post
                    // window of the last spike found here.
                    List<Spike> traceSpikes = ExtractMultipleFromOneChannel(
                            yVals,
                            xVals,
                            med64Data.BlockInfo.SamplingFreq_Hz,
                            preNumPoints[i],
                            postNumPoints[i],
                            settingsSnapshot.GetPosThreshold_mV(i),
                            settingsSnapshot.GetNegThreshold_mV(i),
                            blockSize_pts,
                            ref lastSpikeIndex[i],
                            i);

                    if (traceSpikes != null)
                    {
                        foreach (Spike spk in traceSpikes)
                        {
                            sd.SpikesInAllChannels[i].Add(spk);
                        }
                    }
                }
            }
            return sd;
        }

        /// <summary>
        /// Scans yvals with a threshold state machine and returns the spikes found, each one cut
        /// out around its extreme sample. A threshold of 0 turns that polarity off. lastSpikeIndex
        /// is read to choose where to start and is rewritten after every spike.
        /// </summary>
        private List<Spike> ExtractMultipleFromOneChannel(double[] yvals, double[] xvals, double samplingFreqHz,
            int preSize, int postSize, double posThreshold_mV, double negThreshold_mV, int blockSize_pts,
            ref int lastSpikeIndex, int channel)
        {
            int spikeCount = 0;
            int peakPos = -1;
            int endPeakPos = -1;
            int spikeSign = 0;
            List<Spike> allSpikes = new List<Spike>();
            int startInx = 1;
            int startSearch = 0;

            int endSearch;
            // Single-block traces search only the first block. On the first output the search runs
            // from 1 up to the point where a full post window still fits in the buffer.
            if (numBlocksToBeAcquired_blocks == 1)
            {
                endSearch = blockSize_pts;
                startSearch = 1;
            }
            else if (numBlocksOutput == 0)
            {
                endSearch = yvals.Length - postSize;
                startSearch = 1;
            }
            else
            {
                // Later outputs search the block at FIFO position 1, the range [blockSize_pts, 2 *
                // blockSize_pts). The start is pushed past the end of the last spike. With
                // blockSize_pts = 10000: lastSpikeIndex 500 starts at 10001, 10040 starts at
                // 10040, and 20100 starts at endSearch, so nothing is searched.
                endSearch = yvals.Length - postSize;
                if (lastSpikeIndex < blockSize_pts)
                {
                    startSearch = blockSize_pts + 1;
                }
                else if ((lastSpikeIndex >= blockSize_pts) && (lastSpikeIndex < 2 * blockSize_pts))
                {
                    startSearch = lastSpikeIndex;
                }
                else if (lastSpikeIndex >= 2 * blockSize_pts)
                {
                    startSearch = endSearch;
                }
            }

            startInx = startSearch;

            int i = startInx;
            // Every start value is at least 1, so yvals[i - 1] stays in range.
            while (i < endSearch)
            {
                double currValue = yvals[i - 1];
                double nextValue = yvals[i];
                // A rise starts when a sample at or below the positive threshold is followed by
                // one above it. With threshold 100, going from 100 to 101 starts a spike at the
                // index of the 100.
                if ((posThreshold_mV != 0) && (peakPos == -1) && (endPeakPos == -1)
                    && (currValue <= posThreshold_mV) && (nextValue > posThreshold_mV))
                {
                    peakPos = i - 1;
                    spikeSign = 1;
                    i++;
                }
                else if ((negThreshold_mV != 0) && (peakPos == -1) && (endPeakPos == -1)
                    && (currValue >= negThreshold_mV) && (nextValue < negThreshold_mV))
                {
                    peakPos = i - 1;
                    spikeSign = -1;
                    i++;
                }
                else if ((posThreshold_mV != 0) && (peakPos != -1) && (endPeakPos == -1) && (spikeSign == 1)
                    && (currValue >= posThreshold_mV / 2) && (nextValue < posThreshold_mV / 2))
                {
                    endPeakPos = i;
                    i++;
                }
                else if ((negThreshold_mV != 0) && (peakPos != -1) && (endPeakPos == -1) && (spikeSign == -1)
                    && (currValue <= negThreshold_mV / 2) && (nextValue > negThreshold_mV / 2))
                {
                    endPeakPos = i;
                    i++;
                }
                else if ((peakPos != -1) && (endPeakPos != -1) && (spikeSign != 0))
                {
                    int maxPos = peakPos;
                    for (int ii = peakPos + 1; ii <= endPeakPos; ii++)
                    {
                        if (spikeSign == 1)
                        {
                            if (yvals[ii] > yvals[maxPos])
                            {
                                maxPos = ii;
                            }
                        }
                        else if (spikeSign == -1)
                        {
                            if (yvals[ii] < yvals[maxPos])
                            {
                                maxPos = ii;
                            }
                        }
                        else
                        {
                            throw PDebug.Ex(this, "Invalid spikeSign value");
                        }
                    }

                    Trace spikeTrace = this.GetSpikeTrace(yvals, xvals, maxPos, preSize, postSize, samplingFreqHz);
                    Spike spike = new Spike(spikeTrace, defaultClusterNumber, preSize, spikeSign, channel);
                    allSpikes.Add(spike);
                    spikeCount++;
                    // Skips the rest of the post window so one waveform cannot be detected twice.
                    // If the post window ends before i, scanning goes on from i.
                    if ((maxPos + postSize) > i)
                    {
                        i = maxPos + postSize;
                    }

                    // Records where scanning resumes, so the next block starts beyond this spike.
                    lastSpikeIndex = i;

                    peakPos = -1;
                    endPeakPos = -1;
                    spikeSign = 0;
                }
                else
                {
                    i++;
                }
            }

            return allSpikes;
        }


        /// <summary>
        /// Cuts preSize + postSize + 1 samples centred on startIndex. Positions that fall outside
        /// the buffer get 0 in x and NaN in y, so the trace length never changes. Either array being
        /// null yields null.
        /// </summary>
        private Trace GetSpikeTrace(double[] yvals, double[] xvals, int startIndex, int preSize, int postSize,
            double samplingFrequency_Hz)
        {
            if ((yvals == null) || (xvals == null))
            {
                return null;
            }

            int count = preSize + postSize + 1;

            double[] x = new double[count];
            double[] y = new double[count];

            for (int ii = 0; ii < count; ii++)
            {
                int index = (startIndex - preSize) + ii;
                if ((index < 0) || (index >= yvals.GetLength(0)))
                {
                    x[ii] = 0;
                    y[ii] = double.NaN;
                }
                else
                {
                    x[ii] = xvals[(startIndex - preSize) + ii];
                    y[ii] = yvals[(startIndex - preSize) + ii];
                }
            }

            return new Trace(x, y, samplingFrequency_Hz);
        }

        /// <summary>
        /// Settings are replaced under the lock, so extraction sees either the old or the new
        /// settings, never a mix.
        /// </summary>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }

            return;
        }

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
            return;
        }


        [TestFixture]
        public class ExtractSpikesNodeTests
        {
            /// <summary>
            /// Samples 9990 to 10009 are 250 with a 999 at 10005; threshold 100. The rise is found
            /// at 9989 and the fall below 50 at 10010. The extreme at 10005 gives one spike, and
            /// scanning jumps to 10005 + 50 = 10055.
            /// </summary>
            [Test]
            public void ExtractMultipleFromOneChannel_OneSpikeUpInFirstBlockDownInSecond()
            {
                ExtractLongSpikesSingleChannelNode node = new ExtractLongSpikesSingleChannelNode(null, null);

                int blockSize_pts = 10000;
                int bufferLength_pts = 3 * blockSize_pts;
                double[] yvals = new double[bufferLength_pts];
                double[] xvals = new double[bufferLength_pts];

                double samplingFreqHz = 20000;

                int preSize = 25;
                int postSize = 50;

                int startInx = blockSize_pts - 10;                   
               

                for (int ii = 0; ii < 20; ii++)
                {
                    yvals[startInx + ii] = 250;
                }

                yvals[startInx + 15] = 999;   

                int lastSpikeIndex = 1;
                double posThreshold_mV = 100;
                double negThreshold_mV = 0;
                List<Spike> allSpikes = node.ExtractMultipleFromOneChannel(yvals, xvals, samplingFreqHz, preSize, postSize, posThreshold_mV, 
                    negThreshold_mV, blockSize_pts,
                    ref lastSpikeIndex, nChannels);

                Console.WriteLine("last peak pos = " + lastSpikeIndex);

                Assert.AreEqual(1, allSpikes.Count);
                foreach (Spike spike in allSpikes)
                {
                    double[] resultSpikeVals = spike.Trace.YValues;
                    for (int ii = 0; ii < resultSpikeVals.Length; ii++)
                    {
                        Console.Write(ii + ":" + resultSpikeVals[ii] + " ");
                    }
                    Console.WriteLine();
                }
            }

            /// <summary>
            /// A single 250 at 9977 gives peakPos 9976 and endPeakPos 9978. The spike centre is
            /// 9977 and lastSpikeIndex becomes 9997.
            /// </summary>
            [Test]
            public void ExtractMultipleFromOneChannel_OneSpikeOnRightSideOfFirstBlock()
            {
                ExtractLongSpikesSingleChannelNode node = new ExtractLongSpikesSingleChannelNode(null, null);
                int blockSize_pts = 10000;
                int bufferLength_pts = 3 * blockSize_pts;
                double[] yvals = new double[bufferLength_pts];
                double[] xvals = new double[bufferLength_pts];

                double samplingFreqHz = 20000;

                int preSize = 10;
                int postSize = 20;

                int startInx = blockSize_pts - postSize - 3;
                yvals[startInx] = 250;

                int lastSpikeIndex = 1;
                double posThreshold_mV = 100;
                double negThreshold_mV = 0;
                List<Spike> allSpikes = node.ExtractMultipleFromOneChannel(yvals, xvals, samplingFreqHz, preSize, postSize, posThreshold_mV, 
                    negThreshold_mV, blockSize_pts,
                    ref lastSpikeIndex, nChannels);

                Console.WriteLine("last peak pos = " + lastSpikeIndex);

                Assert.AreEqual(1, allSpikes.Count);
                foreach (Spike spike in allSpikes)
                {
                    foreach (double spikeYval in spike.Trace.YValues)
                    {
                        Console.Write(spikeYval + " ");
                    }
                    Console.WriteLine();
                }
            }

            /// <summary>
            /// A spike at index 5 with preSize 10 starts its window at index -5, so the first five
            /// trace positions lie before the buffer.
            /// </summary>
            [Test]
            public void ExtractMultipleFromOneChannel_OneSpikeCutoffOnLeft()
            {
                ExtractLongSpikesSingleChannelNode node = new ExtractLongSpikesSingleChannelNode(null, null);

                int blockSize_pts = 10000;
                int bufferLength_pts = 3 * blockSize_pts;
                double[] yvals = new double[bufferLength_pts];
                double[] xvals = new double[bufferLength_pts];

                double samplingFreqHz = 20000;

                int preSize = 10;
                int postSize = 20;

                int startInx = preSize / 2;
                yvals[startInx] = 250;

                int lastSpikeIndex = 1;
                double posThreshold_mV = 100;
                double negThreshold_mV = 0;
                List<Spike> allSpikes = node.ExtractMultipleFromOneChannel(yvals, xvals, samplingFreqHz, preSize, postSize, posThreshold_mV,
                    negThreshold_mV, blockSize_pts,
                    ref lastSpikeIndex, nChannels);

                Console.WriteLine("last peak pos = " + lastSpikeIndex);

                Assert.AreEqual(1, allSpikes.Count);
                foreach (Spike spike in allSpikes)
                {
                    foreach (double spikeYval in spike.Trace.YValues)
                    {
                        Console.Write(spikeYval + " ");
                    }
                    Console.WriteLine();
                }
            }

            /// <summary>
            /// Spikes at 500 and 3001. The first one's post window ends at 2500, before the second
            /// spike begins. Each trace has its 250 at position 500 (preSize), and yvals[500] is
            /// also 250, so comparing against offset 0 holds for both spikes.
            /// </summary>
            [Test]
            public void ExtractMultipleFromOneChannel_TwoSpikesInFirstBlock()
            {
                ExtractLongSpikesSingleChannelNode node = new ExtractLongSpikesSingleChannelNode(null, null);
                int blockSize_pts = 10000;
                int bufferLength_pts = 3 * blockSize_pts;
                double[] yvals = new double[bufferLength_pts];
                double[] xvals = new double[bufferLength_pts];

                double samplingFreqHz = 20000;

                int preSize = 500;
                int postSize = 2000;

                int startInx = 500;

                yvals[startInx] = 250;
                int nextSpikeStart = startInx + postSize + 1 + preSize;
                yvals[nextSpikeStart] = 250;

                int compareStart = startInx - preSize;

                double posThreshold_mV = 200;
                double negThreshold_mV = 0;
                int lastSpikeIndex = 1;
                List<Spike> allSpikes = node.ExtractMultipleFromOneChannel(yvals, xvals, samplingFreqHz, preSize, postSize, posThreshold_mV,
                    negThreshold_mV, blockSize_pts,
                    ref lastSpikeIndex, nChannels);

                Assert.AreEqual(2, allSpikes.Count);
                foreach (Spike spike in allSpikes)
                {
                    double[] resultSpikeVals = spike.Trace.YValues;
                    for (int ii = 0; ii < preSize + postSize + 1; ii++)
                    {
                        if (resultSpikeVals[ii] == 250)
                        {
                            Console.Write(ii + " ");
                        }
                        Assert.AreEqual(resultSpikeVals[ii], yvals[ii + compareStart]);
                    }
                    Console.WriteLine();
                }
            }

            /// <summary>
            /// Peaks of 7 never exceed the threshold of 8, so no rise is ever detected.
            /// </summary>
            [Test]
            public void ExtractMultipleFromOneChannel_NoSpikesThresholdTooHigh()
            {
                ExtractLongSpikesSingleChannelNode node = new ExtractLongSpikesSingleChannelNode(null, null);

                int blockSize_pts = 10000;
                int bufferLength_pts = 3 * blockSize_pts;
                double[] yvals = new double[bufferLength_pts];
                double[] xvals = new double[bufferLength_pts];

                double samplingFreqHz = 20000;

                int preSize = 500;
                int postSize = 19500;

                int startInx = 2000;

                yvals[startInx] = 7;
                int nextSpikeStart = blockSize_pts + startInx;
                yvals[nextSpikeStart] = 7;

                double posThreshold_mV = 8;
                double negThreshold_mV = 0;
                int lastSpikeIndex = 1;
                List<Spike> allSpikes = node.ExtractMultipleFromOneChannel(yvals, xvals, samplingFreqHz, preSize, postSize, posThreshold_mV,
                    negThreshold_mV, blockSize_pts,
                    ref lastSpikeIndex, nChannels);

                Assert.AreEqual(0, allSpikes.Count);
            }

            [Test]
            public void GetSpikeInTrace()
            {
                // test with only the start index in the data buffer
                int startIndex = 2;
                // The window covers indices 1 to 5, all inside the buffer.
                int preSize = 1;
                int postSize = 3;

                ExtractLongSpikesSingleChannelNode node = new ExtractLongSpikesSingleChannelNode(null, null);

                double[] yvals = { 0, 0, 5, 3, 0, 0, 0 };
                double[] xvals = { 0, 1, 2, 3, 4, 5, 6 };

                Trace spikeTrace = node.GetSpikeTrace(yvals, xvals, startIndex, preSize, postSize, 20000);
                for (int ii = 0; ii < spikeTrace.YValues.Length; ii++)
                {
                    Console.Write(spikeTrace.YValues[ii] + " ");
                }
                Console.WriteLine();

                Assert.AreEqual(yvals[1], spikeTrace.YValues[0]);
                Assert.AreEqual(yvals[2], spikeTrace.YValues[1]);
                Assert.AreEqual(yvals[3], spikeTrace.YValues[2]);
                Assert.AreEqual(yvals[4], spikeTrace.YValues[3]);
                Assert.AreEqual(yvals[5], spikeTrace.YValues[4]);
            }

            [Test]
            public void GetSpikeInTracePreOverload()
            {
                // The window covers indices -3 to 5, so its first three positions lie before the
                // buffer.
                int startIndex = 2;
                int preSize = 5;
                int postSize = 3;

                ExtractLongSpikesSingleChannelNode node = new ExtractLongSpikesSingleChannelNode(null, null);

                double[] yvals = { 0, 0, 5, 3, 0, 0, 0 };
                double[] xvals = { 0, 1, 2, 3, 4, 5, 6 };

                Trace spikeTrace = node.GetSpikeTrace(yvals, xvals, startIndex, preSize, postSize, 20000);
                for (int ii = 0; ii < spikeTrace.YValues.Length; ii++)
                {
                    Console.Write(spikeTrace.YValues[ii] + " ");
                }
                Console.WriteLine();

                Assert.AreEqual(spikeTrace.YValues[0], double.NaN);
                Assert.AreEqual(spikeTrace.YValues[1], double.NaN);
                Assert.AreEqual(spikeTrace.YValues[2], double.NaN);
            }

            [Test]
            public void GetSpikeInTracePostOverload()
            {
                // The window covers indices 1 to 9 of a 7-sample buffer, so positions 6 to 8 lie
                // past its end.
                int startIndex = 2;
                int preSize = 1;
                int postSize = 7;

                ExtractLongSpikesSingleChannelNode node = new ExtractLongSpikesSingleChannelNode(null, null);

                double[] yvals = { 0, 0, 5, 3, 0, 0, 0 };
                double[] xvals = { 0, 1, 2, 3, 4, 5, 6 };

                Trace spikeTrace = node.GetSpikeTrace(yvals, xvals, startIndex, preSize, postSize, 20000);
                for (int ii = 0; ii < spikeTrace.YValues.Length; ii++)
                {
                    Console.Write(spikeTrace.YValues[ii] + " ");
                }
                Console.WriteLine();

                Assert.AreEqual(spikeTrace.YValues[6], double.NaN);
                Assert.AreEqual(spikeTrace.YValues[7], double.NaN);
                Assert.AreEqual(spikeTrace.YValues[8], double.NaN);


            }
        }
    }
}
