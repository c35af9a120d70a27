/*
 * Detects threshold-crossing spikes on 64 channels and cuts a fixed window around each peak, using
 * a fifo of consecutive blocks so that a spike near a block's end can be completed from later
 * blocks. ReceiveDataPacket clones each block, sizes the fifo from the longest pre plus post
 * window, and once the fifo is full snapshots the settings under ssLock and passes one block's
 * info to DoSpikeExtraction. That method converts ms to samples, runs
 * ExtractMultipleFromOneChannel on each active channel over the fifo samples, and GetSpikeTrace
 * copies each window. Counters and the per-channel lastSpikeIndex persist between calls, so a
 * trace's blocks must arrive in order, starting with its first.
 */
namespace ZenbeLor.Mobius.Logic
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;
    using ZenbeLor.Tools.Diagnostics;
    using System.Collections.Generic;
    using NUnit.Framework;


    /// <summary>
    /// Spike extraction node.
    /// </summary>
    public class ExtractLongSpikesNode : BaseConsumerNode
    {
        private const int nChannels = 64;
        /// <summary>
        /// Cluster number given to every Spike created here.
        /// </summary>
        private const int defaultClusterNumber = -1;
        private const int maxSpikeCountPerChannel = 200;
        
        /// <summary>
        /// Guards every access to settings, which is public and can be changed from other threads.
        /// The node reads it only inside this lock and extracts from a snapshot.
        /// </summary>
        public object ssLock = new object();
        public ExtractLongSpikesSettings settings = new ExtractLongSpikesSettings();

        /// <summary>
        /// Blocks handed on since the current trace's first block. Zero means the next output is
        /// the trace's first, which selects the fifo size, the fifo block analysed and the scan
        /// window.
        /// </summary>
        private int numBlocksOutput;

        private DataBlockFifo fifo;
        private int fifoLength_blocks = 1;

        /// <summary>
        /// Per channel, the fifo sample index just past the post-region of the last spike cut. It
        /// carries over between calls so that a spike already cut is not found again.
        /// </summary>
        private int[] lastSpikeIndex;
        /// <summary>
        /// Number of blocks the widest pre plus post window can span; recomputed on every block.
        /// </summary>
        private int spikeLength_blocks;
        /// <summary>
        /// Blocks in the whole trace; a value of 1 selects the single-block path in fifo sizing and
        /// in the scan window.
        /// </summary>
        private int numBlocksToBeAcquired_blocks;

        public ExtractLongSpikesNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            // The fifo starts at one block and is resized on each block in ReceiveDataPacket.
            fifo = new DataBlockFifo((uint)fifoLength_blocks);
            lastSpikeIndex = new int[nChannels];
        }

        /// <summary>
        /// Throws for any payload other than TypeMed64Data. Returns early when extraction is
        /// disabled, when the block duration is 0, or while the fifo is still filling; otherwise
        /// fires one packet per call.
        /// </summary>
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            // Read under the lock because the flag can be changed from another thread; the lock is
            // released before the block is processed.
            lock (this.ssLock)
            {
                if (this.settings.DisableExtraction)
                {
                    return;
                }
            }

            if (!(dpea.Data is TypeMed64Data))
            {
                throw PDebug.Ex(this, "Data type mismatch");
            }

            TypeMed64Data med64Data = (TypeMed64Data)dpea.Data;
            // Works on a clone rather than the sender's object, because the block stays in the
            // fifo across later calls.
            med64Data = (TypeMed64Data)med64Data.Clone();

            // We don't do anything with aux data on this node.
            if (med64Data.BlockInfo.TypeOfBlock == BlockType.AuxData)
            {
                return;
            }


            //
            // Is this the first data block in this trace?
            //
            if (med64Data.BlockInfo.IsFirstBlockOfTrace)
            {
                // A new trace restarts the output count and empties the fifo, so samples from the
                // previous trace never enter a window.
                numBlocksOutput = 0;

                fifo.Clear();
            }

            double maxPostSize, maxPreSize;
            lock (this.ssLock)
            {
                // These two lengths set how many blocks the fifo must span.
                maxPostSize = this.settings.GetMaxPost_ms();
                maxPreSize = this.settings.GetMaxPre_ms();
            }

            // Sanity check.
            if (med64Data.BlockInfo.BlockDuration_ms == 0)
            {
                // Returning here keeps the two block counts below from dividing by a zero block
                // duration.
                return;
            }

            // For example, a 1000 ms trace in 100 ms blocks gives 10, and a 150 ms trace gives
            // ceil(1.5) = 2.
            numBlocksToBeAcquired_blocks = (int)Math.Ceiling(med64Data.BlockInfo.TraceDuration_ms / med64Data.BlockInfo.BlockDuration_ms);

            //
            // We need to calculate how many blocks the longest spike will span (based on user settings).
            //
            spikeLength_blocks = (int)Math.Ceiling((maxPreSize + maxPostSize + 1d) / med64Data.BlockInfo.BlockDuration_ms);

            //
            // Decide on the size of the fifo:
            // 
            // Note this setting will preserve data and not force the fifo to get cleared unnecessary.
            //
            if (numBlocksToBeAcquired_blocks == 1)
            {
                // This is a special case with short traces.

                fifoLength_blocks = 1;
                // A single-block trace is extracted as soon as its one block arrives, with no
                // later block to wait for.
                if (fifo.BufferLimit != fifoLength_blocks)
                {
                    fifo.BufferLimit = (uint)fifoLength_blocks;
                }
            }
            else if (numBlocksOutput == 0)
            {
                // With a 1 ms pre-region and a 2.5 ms post-region in 100 ms blocks,
                // spikeLength_blocks is ceil(4.5 / 100) = 1, so the first output waits for 2
                // blocks. In 2 ms blocks it is ceil(2.25) = 3, and the first output waits for 4
                // blocks.
                fifoLength_blocks = spikeLength_blocks + 1;
                if (fifo.BufferLimit != fifoLength_blocks)
                {
                    fifo.BufferLimit = (uint)fifoLength_blocks;
                }
            }
            else
            {
                // After the first output the fifo keeps one more block, the one before the
                // analysed block, so the analysed block sits at index 1 with earlier samples in
                // front of it. With spikeLength_blocks 1 the limit grows from 2 to 3 just as the
                // next block is inserted, so the second output needs no extra block.
                fifoLength_blocks = spikeLength_blocks + 2;
                if (fifo.BufferLimit != fifoLength_blocks)
                {
                    fifo.BufferLimit = (uint)fifoLength_blocks;
                }
            }

            //
            // Load this block into the fifo:
            // 
            fifo.InsertAtEnd(med64Data);

            // Nothing is output until the fifo holds BufferLimit blocks, so a trace's first output
            // comes after spikeLength_blocks + 1 blocks have arrived.
            if (fifo.BufferLength < fifo.BufferLimit)
            {
                // Need to concatenate more data.
                return;
            }


            ExtractLongSpikesSettings settingsSnapshot;
            lock (this.ssLock)
            {
                // Taken under the lock; extraction then reads only this snapshot, not the shared
                // settings.
                settingsSnapshot = (ExtractLongSpikesSettings)this.settings.Clone();
            }

            TypeMed64Data med64DataToExtractFrom = null;
            if (numBlocksOutput == 0)
            {
                // On the first output the analysed block is the oldest, at index 0. Afterwards
                // index 0 holds the block before it. Only this block's info drives
                // DoSpikeExtraction; the samples scanned come from the whole fifo.
                med64DataToExtractFrom = fifo.GetBlock(0);
            }
            else
            {
                med64DataToExtractFrom = fifo.GetBlock(1);
            }

            TypeSpikeData spikeData = DoSpikeExtraction(med64DataToExtractFrom, settingsSnapshot);
            TypeSpikeData sdCloned = new TypeSpikeData(spikeData);
            DataPacketEventArgs data_to_return = new DataPacketEventArgs(sdCloned);
            this.FirePacketReady(data_to_return);


            //
            // Count output.
            //
            numBlocksOutput++;
        }

        /// <summary>
        /// Returns null for a null block. Otherwise it checks the channel count and block duration,
        /// converts each active channel's pre and post lengths to samples, shifts lastSpikeIndex to
        /// follow the fifo, and gathers each active channel's spikes into one TypeSpikeData.
        /// </summary>
        private TypeSpikeData DoSpikeExtraction(TypeMed64Data med64Data, ExtractLongSpikesSettings settingsSnapshot)
        {
            if (med64Data == null)
            {
                return null;
            }


            //
            // Sanity checks.
            //
            if (med64Data.BlockInfo.NumChannels != nChannels)
            {
                throw PDebug.Ex(this, "Number of channels mismatch");
            }

            if (med64Data.BlockInfo.BlockDuration_ms <= 0)
            {
                throw PDebug.Ex(this, "med64Data.SampleBlockDuration_ms" + med64Data.BlockInfo.BlockDuration_ms);
            }


            //
            // Prepare null clusters array.
            //
            int[] clusters = new int[med64Data.BlockInfo.NumChannels];
            for (int i = 0; i < clusters.Length; i++)
            {
                clusters[i] = 0;
            }


            //
            // Convert settings to samples.
            //
            int[] preSizeSamples = new int[nChannels];
            int[] postSizeSamples = new int[nChannels];
            double[] preSize_ms = new double[nChannels];
            double[] postSize_ms = new double[nChannels];

            // 2000 / fs ms is the length of two samples, so no window side is shorter than two
            // samples; at 20000 Hz this is 0.1 ms.
            double minTolerance_sample = 2000d / med64Data.BlockInfo.SamplingFreq_Hz;
            // Rounded to whole kHz: 20000 Hz gives 20 samples per ms, so a 1 ms pre-region becomes
            // 20 samples and a 2.5 ms post-region becomes 50. A rate of 24414 Hz would be treated
            // as 24.
            double samplingFreqKHz = Math.Round(med64Data.BlockInfo.SamplingFreq_Hz / 1000d);

            for (int i = 0; i < nChannels; i++)
            {
                // Inactive channels keep sample lengths of 0 and are skipped again in the
                // extraction loop.
                if (med64Data.BlockInfo.IsActiveChannel(i))
                {
                    double spikePreSize_ms = settingsSnapshot.GetPre_ms(i);
                    if (spikePreSize_ms < minTolerance_sample)
                    {
                        spikePreSize_ms = minTolerance_sample;
                    }

                    double spikePostSize_ms = settingsSnapshot.GetPost_ms(i);
                    if (spikePostSize_ms < minTolerance_sample)
                    {
                        spikePostSize_ms = minTolerance_sample;
                    }

                    preSizeSamples[i] = (int)Math.Round(samplingFreqKHz * spikePreSize_ms);
                    postSizeSamples[i] = (int)Math.Round(samplingFreqKHz * spikePostSize_ms);

                    preSize_ms[i] = spikePreSize_ms;
                    postSize_ms[i] = spikePostSize_ms;
                }
            }


            //
            // Calculate spikes.
            //
            TypeSpikeData spikeData = new TypeSpikeData(clusters, med64Data.BlockInfo, false, settingsSnapshot.PosThresholds_mV_ref,
                settingsSnapshot.NegThresholds_mV_ref, preSizeSamples, preSize_ms, postSize_ms, med64Data.DaqVoltageRange_V);

            // At a trace's first block each channel's index is reset to 1, below one block, so it
            // never holds back a later scan.
            if (med64Data.BlockInfo.IsFirstBlockOfTrace)
            {
                for (int ch = 0; ch < lastSpikeIndex.Length; ch++)
                {
                    lastSpikeIndex[ch] = 1;
                }
            }
            else
            {
                // Once at least two outputs are done and the fifo spans three or more blocks, the
                // fifo is taken to have moved on by one block. The stored index is moved back by
                // that block's point count so it still marks the same sample: with 2000-point
                // blocks, 3500 becomes 1500. It is not shifted before the second output, when the
                // fifo grew by a block.
                if (fifoLength_blocks >= 3 && numBlocksOutput >= 2)
                {
                    // Update.
                    int numMorePoints = med64Data.XValues.Length;
                    for (int ch = 0; ch < lastSpikeIndex.Length; ch++)
                    {
                        lastSpikeIndex[ch] = lastSpikeIndex[ch] - numMorePoints;
                    }
                }
            }


            //
            // Extract.
            //
            for (int ch = 0; ch < nChannels; ch++)
            {
                if (med64Data.BlockInfo.IsActiveChannel(ch))
                {
                    // This channel's samples for all fifo blocks; the scan treats them as one
                    // array in which block k starts at k times fifoBlockSize_pts.
                    double[] yvals = fifo.GetFifoYVals((uint)ch);
                    double[] xvals = fifo.GetFifoXVals();

                    // Block length in points from the duration and the rounded kHz rate,
                    // truncated. For example, 100 ms at 20 kHz gives 2000. The scan uses it to
                    // locate the analysed block.
                    int fifoBlockSize_pts = (int)(med64Data.BlockInfo.BlockDuration_ms * samplingFreqKHz);

                    // lastSpikeIndex is passed by ref, so this channel's entry is updated in place
                    // to where its last spike's post-region ended.
                    List<Spike> outputDataTemp = ExtractMultipleFromOneChannel(yvals, xvals, med64Data.BlockInfo.SamplingFreq_Hz,
                        preSizeSamples[ch], postSizeSamples[ch],
                        settingsSnapshot.GetPosThreshold_mV(ch),
                        settingsSnapshot.GetNegThreshold_mV(ch), fifoBlockSize_pts, ref lastSpikeIndex[ch], ch);

                    //
                    // Add the spikes into the spike container:
                    //
                    if (outputDataTemp != null)
                    {
                        //
                        // Add results to Outbound Container: // We have our own copy of outbound data.
                        //
                        foreach (Spike sp in outputDataTemp)
                        {
                            spikeData.SpikesInAllChannels[ch].Add(sp);
                        }
                    }
                }
            }

            return spikeData;
        }
    


        
        /// <summary>
        /// Scans one channel with a small state machine. A threshold crossing marks a start, a
        /// return past half that threshold marks an end, and on the next iteration the extreme
        /// sample between them becomes the peak and a window is cut around it. A zero threshold
        /// turns that polarity off, and the negative threshold is used as a signed level that the
        /// signal must fall through. The scan range comes from numBlocksToBeAcquired_blocks,
        /// numBlocksOutput and lastSpikeIndex.
        /// </summary>
        private List<Spike> ExtractMultipleFromOneChannel(double[] yvals, 
                                                                double[] xvals, 
                                                                double samplingFreqHz, 
                                                                int preSize, 
                                                                int postSize, 
                                                                double posThreshold_mV, 
                                                                double negThreshold_mV, 
                                                                int blockSize_pts,  
                                                                ref int lastSpikeIndex,
                                                                int channel)
        {
            int spikeCount = 0;
            int searchStart = -1;
            int peakPos = -1;
            int spikeSign = 0;

            List<Spike> spikeList = new List<Spike>();

            int i = 1;        

            //
            // We need check peaks only in Block #2 ignoring the side 
            // effects caused by Block #1 and dropping Block #3.
            //
            int starti = 0;
            int endi = 0;
            if (numBlocksToBeAcquired_blocks == 1)
            {
                // Single-block trace: scan only the first block, starting at 1 because each step
                // reads yvals[i - 1].
                endi = blockSize_pts;
                starti = 1;
            }
            else if (numBlocksOutput == 0)
            {
                // First output: scan from the start to postSize samples before the fifo's end. Any
                // part of a window beyond the arrays is zero-filled by GetSpikeTrace.
                endi = yvals.Length - postSize;
                starti = 1;
            }
            else
            {
                endi = yvals.Length - postSize;
        
                // Later outputs start in block 1, the points from blockSize_pts to 2 *
                // blockSize_pts - 1, and run to endi. If the last spike ended before block 1, the
                // scan starts at block 1's second point. If it ended inside block 1, the scan
                // resumes there so the same spike is not cut twice. If it ended beyond block 1,
                // nothing is scanned. With 2000-point blocks, 1500 starts at 2001, 2600 starts at
                // 2600, and 4100 skips the channel.
                if (lastSpikeIndex < blockSize_pts)
                {
                    starti = blockSize_pts + 1;
                }
                else if (lastSpikeIndex >= blockSize_pts && lastSpikeIndex < 2 * blockSize_pts)
                {
                    starti = lastSpikeIndex;
                }
                else if (lastSpikeIndex >= 2 * blockSize_pts)
                {
                    starti = endi;
                }
            }

            i = starti;

            while (i < endi)
            {
                double prevPoint = yvals[i - 1];
                double curPoint = yvals[i];

                // Example with a threshold of 100 and samples 0, 250, 250, 0 at indices 0 to 3: at
                // i = 1 the signal rises through 100, so searchStart becomes 0. At i = 3 it falls
                // from 250 to 0, below half the threshold (50), which sets the end at 3. A
                // negative spike is found the same way, mirrored.
                if (posThreshold_mV != 0 
                    && searchStart == -1 
                    && peakPos == -1
                    && prevPoint <= posThreshold_mV
                    && curPoint > posThreshold_mV)
                {
                    // Spike start found.
                    searchStart = i - 1;
                    spikeSign = +1;
                    ++i;
                }
                else if (negThreshold_mV != 0 
                    && searchStart == -1 
                    && peakPos == -1 
                    && prevPoint >= negThreshold_mV
                    && curPoint < negThreshold_mV)
                {
                    // Spike start found.
                    searchStart = i - 1;
                    spikeSign = -1;
                    ++i;
                }
                else if (posThreshold_mV != 0 
                    && searchStart != -1 
                    && peakPos == -1              
                    && spikeSign == +1 
                    && prevPoint >= posThreshold_mV / 2
                    && curPoint < posThreshold_mV / 2)
                {
                    // Spike end found.
                    peakPos = i;

                    // Keep scanning for spikes.
                    i = i + 1;
                }
                else if (negThreshold_mV != 0 
                    && searchStart != -1 
                    && peakPos == -1 
                    && spikeSign == -1 
                    && prevPoint <= negThreshold_mV / 2
                    && curPoint > negThreshold_mV / 2)            
                {
                    // Spike end found.
                    peakPos = i;

                    // Keep scanning for spikes.
                    i = i + 1;
                }
                else if (searchStart != -1 && peakPos != -1 && spikeSign != 0)
                {
                    // Reached on the iteration after an end was found. The extreme is sought from
                    // searchStart to the end index and ties keep the earliest sample, so in the
                    // example the peak is index 1. For a negative spike the lowest sample wins.
                    int maxPeakPos = searchStart;
                    for (int j = searchStart + 1; j <= peakPos; j++)
                    {
                        if (spikeSign == +1)
                        {
                            if (yvals[j] > yvals[maxPeakPos])
                            {
                                maxPeakPos = j;
                            }
                        }
                        else if (spikeSign == -1)
                        {
                            if (yvals[j] < yvals[maxPeakPos])
                            {
                                maxPeakPos = j;
                            }
                        }
                        else
                        {
                            throw PDebug.Ex(this, "Invalid spikeSign value");
                        }
                    }

                    // Spike detected.
                    Trace trace = GetSpikeTrace(yvals, xvals, maxPeakPos, preSize, postSize, samplingFreqHz);
                    Spike spike = new Spike(trace, defaultClusterNumber, preSize, spikeSign, channel);
                    spikeList.Add(spike);

                    spikeCount++;

                    //
                    //  Move the spike extraction algorithm to the next, consecutive segment.
                    //  Here we need determine lastSpikeIndex => it helps us keeping operationality consistency while
                    //  extracting spike shapes that span three blocks in a row.
                    //
                    i = ((maxPeakPos + postSize) > i) ? (maxPeakPos + postSize) : i;
                    // i jumps to the end of the spike's post-region when that lies ahead, so the
                    // next search never starts inside a window already cut. In the example with
                    // postSize 20 the scan resumes at 21, and that position is kept for the next
                    // block.
                    lastSpikeIndex = i;

                    //
                    // Re-establish the detection parameters such that another
                    // spike is ready to be discovered.
                    //
                    searchStart = -1;
                    // Back to idle. If i did not move, the current sample is tested again as a
                    // possible new start.
                    peakPos = -1;
                    spikeSign = 0;
                }
                else
                {
                    i++;
                }
            }

            return spikeList;
        }

        /// <summary>
        /// Copies preSize + postSize + 1 samples so that startIndex lands at position preSize, and
        /// gives 0 for x and NaN for y where an index falls outside the arrays. With startIndex 5,
        /// preSize 2 and postSize 3 in a 7-sample array it reads indices 3 to 8, so positions 4 and
        /// 5 of the result, indices 7 and 8, are NaN.
        /// </summary>
        private Trace GetSpikeTrace(double[] yvals, double[] xvals, int startIndex, int preSize, int postSize, double samplingFrequency_Hz)
        {
            if (yvals == null || xvals == null)
            {
                return null;
            }

            int vectLength = preSize + postSize + 1;
            double[] spikeXVals = new double[vectLength];
            double[] spikeYVals = new double[vectLength];

            for (int indx = 0; indx < vectLength; indx++)
            {
                int ptIndex = startIndex - preSize + indx;

                if (ptIndex < 0 || ptIndex >= yvals.GetLength(0))
                {
                    spikeXVals[indx] = 0;
                    spikeYVals[indx] = double.NaN;
                }
                else
                {
                    spikeXVals[indx] = xvals[ptIndex];
                    spikeYVals[indx] = yvals[ptIndex];
                }
            }

            Trace trace = new Trace(spikeXVals, spikeYVals, samplingFrequency_Hz);

            return trace;
        }

        /// <summary>
        /// Holds ssLock while parsing, so ReceiveDataPacket, which reads settings only under that
        /// lock, never sees a half-read state.
        /// </summary>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (this.ssLock)
            {
                this.settings.ReadFromXml(tr);
            }
        }

        /// <summary>
        /// Locked, so a save does not interleave with a settings change made under the same lock.
        /// </summary>
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (this.ssLock)
            {
                this.settings.SaveToStream(sw);
            }
        }

        /// <summary>
        /// The tests call the private scan and trace methods directly, which a nested class may do.
        /// A new node has numBlocksOutput and numBlocksToBeAcquired_blocks at 0, so every scan here
        /// takes the first-output path, from index 1 to yvals.Length - postSize.
        /// </summary>
        [TestFixture]
        public class ExtractSpikesNodeTests
        {
            [Test]
            public void ExtractMultipleFromOneChannel_OneSpikeUpInFirstBlockDownInSecond()
            {
                ExtractLongSpikesNode extractSpikesNode = new ExtractLongSpikesNode(null, null);

                int blockSize_pts = 10000;
                int n_pts = 3 * blockSize_pts;
                double[] yvals = new double[n_pts];
                double[] xvals = new double[n_pts];

                double samplingFreqHz = 20000;
                int preSize = 25;
                int postSize = 50;

                //
                // Spike.
                //
                int spikeStartIndex = blockSize_pts - 10;
                {
                    for (int i = 0; i < 20; i++)
                    {
                        yvals[spikeStartIndex + i] = 250;
                    }

                    yvals[spikeStartIndex + 15] = 999;
                }

                // Loop data detection parameters.
                int lastSpikeIndex = 1;

                // Setup spike pickup parameters.
                double posThreshold_uV = 100;
                double negThreshold_uV = 0;

                // Samples 9990 to 10009 are 250, with 999 at 10005. The start is found at 9990 and
                // the end at 10010, where the signal drops below 50, so the peak is 10005. The one
                // trace covers 9980 to 10055, and lastSpikeIndex becomes 10055.
                List<Spike> spikeList = extractSpikesNode.ExtractMultipleFromOneChannel(yvals, xvals, samplingFreqHz,
                    preSize, postSize, posThreshold_uV, negThreshold_uV, blockSize_pts, ref lastSpikeIndex, nChannels);

                Console.WriteLine("last peak pos = " + lastSpikeIndex);
                Assert.AreEqual(1, spikeList.Count);

                foreach (Spike sp in spikeList)
                {
                    double[] values = sp.Trace.YValues;
                    for (int i = 0; i < values.Length; i++)
                    {
                        Console.Write(i + ":" + values[i] + " ");
                    }
                    Console.WriteLine();
                }
            }


            [Test]
            public void ExtractMultipleFromOneChannel_OneSpikeOnRightSideOfFirstBlock()  
            {
                ExtractLongSpikesNode extractSpikesNode = new ExtractLongSpikesNode(null, null);

                int blockSize_pts = 10000;
                int n_pts = 3 * blockSize_pts;
                double[] yvals = new double[n_pts];
                double[] xvals = new double[n_pts];

                double samplingFreqHz = 20000;
                int preSize = 10;
                int postSize = 20;

                //
                // Spike on the right side of block 1
                //
                int spikeStartIndex = blockSize_pts - postSize - 3;
                yvals[spikeStartIndex] = 250;


                // Loop data detection parameters.
                int lastSpikeIndex = 1;

                // Setup spike pickup parameters.
                double posThreshold_uV = 100;
                double negThreshold_uV = 0;

                // The single sample at 9977 starts a spike at i = 9977 that ends at 9978, so the
                // peak is 9977 and lastSpikeIndex becomes 9997, still inside block 0.
                List<Spike> spikeList = extractSpikesNode.ExtractMultipleFromOneChannel(yvals, xvals, samplingFreqHz,
                    preSize, postSize, posThreshold_uV, negThreshold_uV, blockSize_pts, ref lastSpikeIndex, nChannels);

                Console.WriteLine("last peak pos = " + lastSpikeIndex);
                Assert.AreEqual(1, spikeList.Count);

                foreach (Spike sp in spikeList)
                {
                    double[] values = sp.Trace.YValues;
                    foreach (double val in values)
                    {
                        Console.Write(val + " ");
                    }
                    Console.WriteLine();
                }
            }


            [Test]
            public void ExtractMultipleFromOneChannel_OneSpikeCutoffOnLeft()
            {
                ExtractLongSpikesNode extractSpikesNode = new ExtractLongSpikesNode(null, null);


                int blockSize_pts = 10000;
                int n_pts = 3 * blockSize_pts;
                double[] yvals = new double[n_pts];
                double[] xvals = new double[n_pts];

                double samplingFreqHz = 20000;
                int preSize = 10;
                int postSize = 20;

                //
                // Spike on the left side of block 1
                //
                int spikeStartIndex = 0 + preSize/2;
                yvals[spikeStartIndex] = 250;


                // Loop data detection parameters.
                int lastSpikeIndex = 1;

                // Setup spike pickup parameters.
                double posThreshold_uV = 100;
                double negThreshold_uV = 0;

                // The peak at 5 lies only 5 samples from the start, so the first 5 of the 31 trace
                // values come from the zero fill in GetSpikeTrace.
                List<Spike> spikeList = extractSpikesNode.ExtractMultipleFromOneChannel(yvals, xvals, samplingFreqHz,
                    preSize, postSize, posThreshold_uV, negThreshold_uV, blockSize_pts, ref lastSpikeIndex, nChannels);

                Console.WriteLine("last peak pos = " + lastSpikeIndex);
                Assert.AreEqual(1, spikeList.Count);

                foreach (Spike sp in spikeList)
                {
                    double[] values = sp.Trace.YValues;
                    foreach (double val in values)
                    {
                        Console.Write(val + " ");
                    }
                    Console.WriteLine();
                }
            }

            [Test]
            public void ExtractMultipleFromOneChannel_TwoSpikesInFirstBlock()   
            {
                ExtractLongSpikesNode extractSpikesNode = new ExtractLongSpikesNode(null, null);

                int blockSize_pts = 10000;
                int n_pts = 3 * blockSize_pts;
                double[] yvals = new double[n_pts];
                double[] xvals = new double[n_pts];

                double samplingFreqHz = 20000;
                int preSize = 500;
                int postSize = 2000;


                //
                // Spikes.
                //
                int spike1StartIndex = preSize;
                yvals[spike1StartIndex] = 250;

                // The second peak, at 3001, lies one full window of 2501 samples after the first
                // and past the first spike's resume point of 2500, so both are found.
                int spike2StartIndex = spike1StartIndex + postSize + 1 + preSize;
                yvals[spike2StartIndex] = 250;


                //
                // Output.
                // 
                int output_start = spike1StartIndex - preSize;


                //
                //  Spike extraction: 
                //

                // Loop data detection parameters.
                int lastSpikeIndex = 1;

                // Setup spike pickup parameters.
                double posThreshold_uV = 200;
                double negThreshold_uV = 0;

                List<Spike> spikeList = extractSpikesNode.ExtractMultipleFromOneChannel(yvals, xvals, samplingFreqHz,
                    preSize, postSize, posThreshold_uV, negThreshold_uV, blockSize_pts, ref lastSpikeIndex, nChannels);


                Assert.AreEqual(2, spikeList.Count);

                foreach (Spike sp in spikeList)
                {
                    double[] values = sp.Trace.YValues;
                    for (int i = 0; i < preSize + postSize + 1; i++)
                    {
                        if (values[i] == 250)
                        {
                            Console.Write(i + " ");
                        }
                        // output_start is 0, yet the check also holds for the second spike: its
                        // trace covers 2501 to 5001 with the peak again at position 500, and every
                        // other sample is 0 in both.
                        Assert.AreEqual(values[i], yvals[i + output_start]);
                    }
                    Console.WriteLine();
                }
            }


            [Test]
            public void ExtractMultipleFromOneChannel_NoSpikesThresholdTooHigh()
            {
                ExtractLongSpikesNode extractSpikesNode = new ExtractLongSpikesNode(null, null);

                int blockSize_pts = 10000;
                int n_pts = 3 * blockSize_pts;
                double[] yvals = new double[n_pts];
                double[] xvals = new double[n_pts];

                double samplingFreqHz = 20000;
                int preSize = 500;
                int postSize = 19500;

                //
                // Spikes.
                //
                int spike1StartIndex = 2000;
                yvals[spike1StartIndex] = 7;

                int spike2StartIndex = blockSize_pts + spike1StartIndex;
                yvals[spike2StartIndex] = 7;

                // Loop data detection parameters.
                int lastSpikeIndex = 1;

                // Setup spike pickup parameters.
                double posThreshold_uV = 8;
                double negThreshold_uV = 0;

                // The peaks of 7 never exceed the threshold of 8, and the one at 12000 also lies
                // past the scan end of 30000 - 19500 = 10500.
                List<Spike> spikeList = extractSpikesNode.ExtractMultipleFromOneChannel(yvals, xvals, samplingFreqHz,
                    preSize, postSize, posThreshold_uV, negThreshold_uV, blockSize_pts, ref lastSpikeIndex, nChannels);


                Assert.AreEqual(0, spikeList.Count);
            }


            [Test]
            public void GetSpikeInTrace()
            {
                int preSize = 2;
                int peakPos = 1;
                int postSize = 3;

                ExtractLongSpikesNode extractSpikesNode = new ExtractLongSpikesNode(null, null);

                double[] yvals = { 0, 0, 5, 3, 0, 0, 0 };
                double[] xvals = new double[yvals.Length];
                for (int i = 0; i < xvals.Length; i++)
                {
                    xvals[i] = i;
                }

                // Arguments bind by position, so startIndex is 2, preSize 1 and postSize 3. The
                // trace reads indices 1 to 5, the ones the checks below compare.
                Trace spikeTrace = extractSpikesNode.GetSpikeTrace(yvals, xvals, preSize, peakPos, postSize, 20000);

                for (int i = 0; i < spikeTrace.YValues.Length; i++)
                {
                    Console.Write(spikeTrace.YValues[i] + " ");
                }
                Console.WriteLine();

                // Check data.
                Assert.AreEqual(yvals[1], spikeTrace.YValues[0]);
                Assert.AreEqual(yvals[2], spikeTrace.YValues[1]);
                Assert.AreEqual(yvals[3], spikeTrace.YValues[2]);
                Assert.AreEqual(yvals[4], spikeTrace.YValues[3]);
                Assert.AreEqual(yvals[5], spikeTrace.YValues[4]);
            }

            [Test]
            public void GetSpikeInTracePreOverload()
            {
                int preSize = 2;
                int peakPos = 5;
                int postSize = 3;

                ExtractLongSpikesNode extractSpikesNode = new ExtractLongSpikesNode(null, null);

                double[] yvals = { 0, 0, 5, 3, 0, 0, 0 };
                double[] xvals = new double[yvals.Length];
                for (int i = 0; i < xvals.Length; i++)
                {
                    xvals[i] = i;
                }

                // By position this is startIndex 2, preSize 5 and postSize 3, so the trace reads
                // indices -3 to 5, and its first three positions fall before the array.
                Trace spikeTrace = extractSpikesNode.GetSpikeTrace(yvals, xvals, preSize, peakPos, postSize, 20000);

                for (int i = 0; i < spikeTrace.YValues.Length; i++)
                {
                    Console.Write(spikeTrace.YValues[i] + " ");
                }
                Console.WriteLine();

                // Check data.
                Assert.AreEqual(spikeTrace.YValues[0], Double.NaN);
                Assert.AreEqual(spikeTrace.YValues[1], Double.NaN);
                Assert.AreEqual(spikeTrace.YValues[2], Double.NaN);
            }

            [Test]
            public void GetSpikeInTracePostOverload()
            {
                int preSize = 2;
                int peakPos = 1;
                int postSize = 7;

                ExtractLongSpikesNode extractSpikesNode = new ExtractLongSpikesNode(null, null);

                double[] yvals = { 0, 0, 5, 3, 0, 0, 0 };
                double[] xvals = new double[yvals.Length];
                for (int i = 0; i < xvals.Length; i++)
                {
                    xvals[i] = i;
                }

                // By position this is startIndex 2, preSize 1 and postSize 7, giving nine values
                // from indices 1 to 9, the last three beyond the 7-sample array.
                Trace spikeTrace = extractSpikesNode.GetSpikeTrace(yvals, xvals, preSize, peakPos, postSize, 20000);

                for (int i = 0; i < spikeTrace.YValues.Length; i++)
                {
                    Console.Write(spikeTrace.YValues[i] + " ");
                }
                Console.WriteLine();

                // Check data.
                Assert.AreEqual(spikeTrace.YValues[6], Double.NaN);
                Assert.AreEqual(spikeTrace.YValues[7], Double.NaN);
                Assert.AreEqual(spikeTrace.YValues[8], Double.NaN);
            }
        }
    }
}
