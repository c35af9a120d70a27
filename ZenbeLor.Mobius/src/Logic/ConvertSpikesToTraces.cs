/*
 * Turns a block of recorded spikes into synchronized multi-channel traces. Convert merges the
 * block's spikes into a running spike list, then repeatedly asks GetSyncEvent for the largest
 * group of spikes whose peaks lie within half a bin of some center spike. Each group that covers
 * enough of the active channels is removed from the list and becomes a TypeMed64Data trace, with
 * its x values, y matrix and block info built by the helper methods. Spikes that form no
 * qualifying event stay in the caller's list for the next call. Traces are returned in event-time
 * order, and traceNumber carries the numbering across calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NUnit.Framework;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Has only static methods; the instance constructor does nothing.
    /// </summary>
    class ConvertSpikesToTraces
    {

        public ConvertSpikesToTraces()
        {
        }

        /// <summary>
        /// Converts SpikeTrain_ref into equivalent traces.
        /// </summary>
        /// <param name="spikeData"></param>
        /// <param name="binSize_ms"></param>
        /// <param name="syncThresh_perc"></param>
        /// <param name="traceNumber"></param>
        /// <param name="medBlocks"></param>
        /// <param name="noSpikeChannels"></param>
        /// <param name="spikeList">The leftover spikes from the last set of blocks. Will be null the first time this is called.</param>
        /// <returns></returns>
        public static bool Convert(TypeSpikeData spikeData, double binSize_ms, int syncThresh_perc, ref int traceNumber, out List<TypeMed64Data> medBlocks, out List<NoSpikeChannelsType> noSpikeChannels, List<Spike> spikeList)
        {
            // Every failure path sets both out lists to null and returns false, so callers check
            // the return value before using them.
            if (spikeData == null)
            {
                medBlocks = null;
                noSpikeChannels = null;
                return false;
            }

            int numActiveChannels = spikeData.BlockInfo.NumActiveChannels;
            // Debug builds assert on zero active channels; release builds rely on the check below.
            Debug.Assert(numActiveChannels > 0);
            if (numActiveChannels == 0)
            {
                medBlocks = null;
                noSpikeChannels = null;
                return false;
            }

            int mostSpikesInAnyChan = spikeData.MostNumSpikesInAnyChannel;

            // Returns early only when the new block has no spikes and no leftover spikes remain;
            // leftovers alone can still yield events.
            if( mostSpikesInAnyChan == 0 && (spikeList == null || spikeList.Count == 0))
            {
                medBlocks = null;
                noSpikeChannels = null;
                return false;
            }

            // A null list is replaced by a local one, so spikes left over from this call are
            // reachable afterwards only when the caller passed in a list.
            if (spikeList == null)
            {
                spikeList = new List<Spike>();
            }

            // Merges the block's spikes into spikeList through AppendSpikeArray; a false return
            // ends the call with no output.
            if(!spikeData.AppendSpikeArray(spikeData, spikeList))
            {
                medBlocks = null;
                noSpikeChannels = null;
                return false;
            }

            // The syncthreshold effectively becomes a block end-time threshold -- the lower the threshold, the earlier in the block events will be found
            double eventSearchLimit_ms = (double)spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds + (double)spikeData.BlockInfo.BlockStartOffset.TotalMilliseconds + (double)spikeData.BlockInfo.BlockDuration_ms - (double)(binSize_ms / 2.0);

            List<Spike> eventSpikes;
            medBlocks = new System.Collections.Generic.List<TypeMed64Data>();

            noSpikeChannels = new List<NoSpikeChannelsType>();
            // Only spikes peaking by eventSearchLimit_ms can center an event. For example, a trace
            // offset of 0, a block offset of 1000 ms, a 500 ms duration and a 3 ms bin give 1498.5
            // ms, so a spike at 1499 ms waits for the next block. The loop ends once no event
            // meets the threshold; each pass removes at least one spike.
            while (GetSyncEvent(spikeList, binSize_ms, out eventSpikes, syncThresh_perc, numActiveChannels, eventSearchLimit_ms))
            {
                // Removing the event's spikes first keeps them from being counted again in the
                // next search.
                RemoveEventSpikes(spikeList, eventSpikes);

                // The event time is the mean peak time of its spikes, then shifted by the trace
                // start offset. For example, peaks at 9, 10 and 11 ms with a 2000 ms offset give
                // 2010 ms.
                double eventStartTime_ms = GetEventStartTime(eventSpikes);

                eventStartTime_ms += spikeData.BlockInfo.TraceStartOffset.TotalMilliseconds;

                double[] xVals = GenerateXVals(eventSpikes);
                Debug.Assert(xVals != null);

                double[,] yVals = CreateYValsMatrix(spikeData, eventSpikes);
                Debug.Assert(yVals != null);

                // The new trace gets the current traceNumber and the event time as its trace start
                // offset; all other block info is copied from the source block.
                DataBlockInfo dataInfo = CreateDataBlockInfo(spikeData, traceNumber, eventStartTime_ms);

                TypeMed64Data med64 = new TypeMed64Data(xVals, yVals, spikeData.DaqVoltageRange_V, dataInfo);
                // medBlocks stays empty inside the loop. Each trace travels inside its no-spike
                // struct so it can be sorted together with its event time.
                NoSpikeChannelsType noSpikeChansStruct = CreateNoSpikeChannelsStruct(eventSpikes, eventStartTime_ms, spikeData.BlockInfo.NumChannels, med64);

                noSpikeChannels.Add(noSpikeChansStruct);

                // Numbers are handed out in the order events are found, which is largest group
                // first, not earliest first.
                traceNumber++;
            }

            // Convert the traces represented by the event time index into MED format traces.
            if (noSpikeChannels.Count == 0)
            {
                medBlocks = null;
                noSpikeChannels = null;
                return false;
            }

            // Events were found by size, so this sort by event time is what puts the returned
            // traces in time order.
            noSpikeChannels.Sort(CompareNoSpikeStructsByTraceStartOffset);

            foreach (NoSpikeChannelsType noSpikeStruct in noSpikeChannels)
            {
                medBlocks.Add(noSpikeStruct.medBlock);
            }

            return true;
        }

        /// <summary>
        /// Sorts spikeList in place by peak time, then tries each spike that peaks by the limit as
        /// a center and keeps the largest neighbor group. On ties the earliest center wins, because
        /// only a strictly larger group replaces the current one. Returns true only if that group
        /// passes EventIsLargeEnough; when it fails, eventSpikes still holds the group but false is
        /// returned.
        /// </summary>
        private static bool GetSyncEvent(List<Spike> spikeList, double binSize_ms, out List<Spike> eventSpikes, double syncThresh_perc, Int32 numActiveChans, double eventSearchLimit_ms)
        {
            // An empty list or a non-positive bin width yields no event.
            if (spikeList == null || spikeList.Count == 0 || binSize_ms <= 0)
            {
                eventSpikes = null;
                return false;
            }
            spikeList.Sort(CompareSpikesByPeakTime);

            eventSpikes = new List<Spike>();

            List<Spike> longestNeighborList = new List<Spike>();
            // Because the list is sorted, the time limit is a stopping point: once one center lies
            // past it, all later centers do too.
            for( Int32 centerSpike = 0; centerSpike < spikeList.Count && spikeList[centerSpike].PeakTime_ms <= eventSearchLimit_ms; centerSpike++ )
            {
                longestNeighborList = GetNeighbors(spikeList, centerSpike, binSize_ms);

                if( longestNeighborList.Count > eventSpikes.Count )
                {
                    eventSpikes = longestNeighborList;
                }
            }

            // This happens when even the earliest spike peaks after the limit.
            if (eventSpikes.Count == 0)
            {
                eventSpikes = null;
                return false;
            }

            // [BaSynchronyDetector sync_occurred(void)
            if (EventIsLargeEnough(numActiveChans, eventSpikes, syncThresh_perc) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns all spikes that occurred within a neighborhood around the spikeList[center] spike.
        /// The neighborhood is of fixed width time given by binSize_ms and is increased by this amount
        /// in both directions (early and later than the spikeList[center] spike).
        /// </summary>
        /// <param name="spikeList"></param>
        /// <param name="centerSpike"></param>
        /// <param name="binSize_ms"></param>
        /// <returns></returns>
        private static List<Spike> GetNeighbors(List<Spike> spikeList, int centerSpike, double binSize_ms)
        {
            double binHalf = ((double)binSize_ms)/2;
            List<Spike> neighborList = new List<Spike>();
            // The window is [peak - bin/2, peak + bin/2], with the lower edge clamped at 0. For
            // example, a 3 ms bin around a 10 ms peak spans 8.5 to 11.5 ms.
            double start = (spikeList[centerSpike].PeakTime_ms-binHalf) < 0 ? 0 : (spikeList[centerSpike].PeakTime_ms-binHalf);
            int pos;

            // Walks back from the spike just before the center and stops at the first one earlier
            // than start. This relies on the list being sorted by peak time, and it adds the
            // earlier spikes nearest first.
            for (pos = centerSpike - 1; pos >= 0; pos--)
            {
                if( (pos != centerSpike && spikeList[pos].PeakTime_ms >= start) )
                {
                    neighborList.Add(spikeList[pos]);
                }
                else
                {
                    break;
                }
            }

            double end = spikeList[centerSpike].PeakTime_ms + binHalf;

            // Grab all spikes from centerSpike to latest one in binSize_ms range
            for (pos = centerSpike; pos < spikeList.Count; pos++)
            {
                // A peak exactly at end counts as inside, matching the inclusive lower edge.
                if (spikeList[pos].PeakTime_ms <= end)
                {
                    neighborList.Add(spikeList[pos]);
                }
                else
                {
                    break;
                }
            }

            return neighborList;
        }

        /// <summary>
        /// Each removal uses List.Remove, which drops the first element in spikeList that equals
        /// the event spike.
        /// </summary>
        private static void RemoveEventSpikes(List<Spike> spikeList, List<Spike> eventSpikes)
        {
            foreach (Spike es in eventSpikes)
            {
                spikeList.Remove(es);
            }
        }

        /// <summary>
        /// Compares the share of active channels covered by the event with the threshold
        /// percentage. The share uses integer division before it becomes a double, so 2 spikes over
        /// 3 channels give 66, not 66.67. A threshold of 0 accepts any non-empty event. Spikes are
        /// counted rather than channels, so two spikes on one channel count twice.
        /// </summary>
        private static bool EventIsLargeEnough(int numActiveChans, List<Spike> eventSpikes, double syncThresh_perc)
        {
            // Zero active channels never qualify, which also avoids a division by zero.
            if (numActiveChans == 0)
            {
                return false;
            }
            double eventSpikes_perc = ((100 * eventSpikes.Count) / numActiveChans);

            // Original code compares (syncCounter >= #channels).  Updated to compare against percentage synchronized,
            if (eventSpikes_perc >= syncThresh_perc)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the center time of the spikes given in the list of eventSpikes.
        /// </summary>
        /// <param name="eventSpikes"></param>
        /// <returns></returns>
        private static double GetEventStartTime(List<Spike> eventSpikes)
        {
            // An empty list gives NaN instead of dividing by zero.
            if( eventSpikes.Count == 0 )
            {
                return double.NaN;
            }

            double theSum = 0;
            int index = 0;
            for (; index < eventSpikes.Count; index++)
            {
                theSum += eventSpikes[index].PeakTime_ms;
            }

            return (theSum) / eventSpikes.Count;
        }

        #region Sorting Functions
        /// <summary>
        /// Used to sort NoSpikeChannelsType structs by their traceStartOffset member.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private static int CompareNoSpikeStructsByTraceStartOffset(NoSpikeChannelsType x, NoSpikeChannelsType y)
        {
            // Orders ascending by time_ms. A NaN time matches no branch and falls through to 0.
            if (x.time_ms > y.time_ms)
            {
                return 1;
            }
            if (x.time_ms == y.time_ms)
            {
                return 0;
            }
            if (x.time_ms < y.time_ms)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Used to sort TypeMed64Data objects by their BlockInfo.TraceStartOffset members.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private static int CompareMedBlockByTraceStartOffset(TypeMed64Data x, TypeMed64Data y)
        {
            // The same ascending ordering, keyed on the TraceStartOffset TimeSpan.
            if (x.BlockInfo.TraceStartOffset > y.BlockInfo.TraceStartOffset)
            {
                return 1;
            }
            if (x.BlockInfo.TraceStartOffset == y.BlockInfo.TraceStartOffset)
            {
                return 0;
            }
            if (x.BlockInfo.TraceStartOffset < y.BlockInfo.TraceStartOffset)
            {
                return -1;
            }

            return 0;
        }

        private static int CompareSpikesByPeakTime(Spike x, Spike y)
        {
            // Orders ascending by peak time, the order GetSyncEvent and GetNeighbors depend on.
            if (x.PeakTime_ms > y.PeakTime_ms)
            {
                return 1;
            }
            if (x.PeakTime_ms == y.PeakTime_ms)
            {
                return 0;
            }
            if (x.PeakTime_ms < y.PeakTime_ms)
            {
                return -1;
            }

            return 0;
        }
        #endregion
        #region Helper Functions
        /// <summary>
        /// Debug aid used by the unit tests; it writes all peak times on one console line.
        /// </summary>
        private static void DisplaySpikePeakTimes(List<Spike> spikeList)
        {
            Console.WriteLine("Spike List Peak Times");
            foreach (Spike s in spikeList)
            {
                Console.Write(s.PeakTime_ms + " ");
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Generates an array of trace time values given a list of spikes.  Trace times are relative to the start of the spikes.
        /// </summary>
        /// <param name="eventSpikes"></param>
        /// <returns></returns>
        private static Double[] GenerateXVals(List<Spike>eventSpikes)
        {
            // Returns null for no spikes. Convert asserts on a non-null result, which holds
            // because the events it passes are never empty.
            if (eventSpikes == null || eventSpikes.Count == 0)
            {
                return null;
            }

            // Uses the shortest XValues length among the event spikes, so every spike has data for
            // each returned point.
            int xLen = eventSpikes[0].Trace.XValues.Length;
            foreach (Spike s in eventSpikes)
            {
                if (s.Trace.XValues.Length < xLen)
                {
                    xLen = s.Trace.XValues.Length;
                }
            }

            Double[] xVals = new Double[xLen];
            for (int j = 0; j < xLen; j++)
            {
                // The time axis comes from the first spike only, shifted so it starts at 0 and
                // rounded to 2 decimals. For example, x values 5.00, 5.05 and 5.10 become 0, 0.05
                // and 0.1.
                xVals[j] = Math.Round(eventSpikes[0].Trace.XValues[j] - eventSpikes[0].Trace.XValues[0], 2);
            }

            return xVals;
        }

        private static Double[,] CreateYValsMatrix(TypeSpikeData spikeData, List<Spike>eventSpikes)
        {
            if (spikeData == null || eventSpikes == null || eventSpikes.Count == 0)
            {
                return null;
            }

            // The row count starts from the first spike's XValues length and shrinks to the
            // shortest YValues length, so every copied row exists for every spike.
            int xLen = eventSpikes[0].Trace.XValues.Length;
            foreach (Spike s in eventSpikes)
            {
                if (s.Trace.YValues.Length < xLen)
                {
                    xLen = s.Trace.YValues.Length;
                }
            }

            // Has one column per channel, not per active channel. Columns of channels without a
            // spike in the event stay 0, and each spike's Channel must be below NumChannels.
            Double[,] yVals = new Double[xLen, spikeData.BlockInfo.NumChannels];
            foreach (Spike s in eventSpikes)
            {
                for (int j = 0; j < yVals.GetLength(0); j++)
                {
                    // If two event spikes share a channel, the later one in the list overwrites
                    // the earlier one.
                    yVals[j, s.Channel] = s.Trace.YValues[j];
                }
            }

            return yVals;
        }

        private static DataBlockInfo CreateDataBlockInfo(TypeSpikeData spikeData, int traceNumber, double startTime)
        {
            // Only the trace number and the trace start offset differ from the source block's
            // info.
            DataBlockInfo dataInfo = new DataBlockInfo(
                spikeData.BlockInfo.BlockNumber,
                traceNumber,
                spikeData.BlockInfo.LastTraceNumber,
                spikeData.BlockInfo.StorageNamePrefix,
                spikeData.BlockInfo.SessionStartTime,
                spikeData.BlockInfo.BlockStartOffset,
                TimeSpan.FromMilliseconds(startTime),
                spikeData.BlockInfo.IsLastBlockOfTrace,
                spikeData.BlockInfo.IsFirstBlockOfTrace,
                spikeData.BlockInfo.TypeOfBlock,
                spikeData.BlockInfo.ActiveChannels_ref,
                spikeData.BlockInfo.SamplingFreq_Hz,
                spikeData.BlockInfo.BlockDuration_ms,
                spikeData.BlockInfo.TraceDuration_ms,
                spikeData.BlockInfo.StimulationLoop,
                spikeData.BlockInfo.StimulationStep,
                spikeData.BlockInfo.NumTraces,
                spikeData.BlockInfo.NumBlocksPerTrace,
                spikeData.BlockInfo.DurationTotalMilliseconds,
                spikeData.BlockInfo.AmpType,
                spikeData.BlockInfo.PreAmpGain,
                spikeData.BlockInfo.ConversionFactor);

            return dataInfo;
        }

        private static NoSpikeChannelsType CreateNoSpikeChannelsStruct(List<Spike>eventSpikes, double timeStamp_ms, int ncols, TypeMed64Data medBlock)
        {
            // Builds one flag per channel, true for each channel holding at least one event spike
            // and false elsewhere. The flags are paired with the event time and the trace so
            // Convert can sort them.
            Double[] times = eventSpikes[0].Trace.XValues;
            Debug.Assert(ncols > 0);
            bool[] noSpikeChans = new bool[ncols];

            for (int i = 0; i < ncols; i++)
            {
                noSpikeChans[i] = false;
            }

            foreach (Spike s in eventSpikes)
            {
                noSpikeChans[s.Channel] = true;
            }

            return new NoSpikeChannelsType(){noSpikeChannels=noSpikeChans, time_ms=timeStamp_ms, medBlock=medBlock};
        }
        #endregion

        #region Unit Tests
        /// <summary>
        /// Each test builds a block with TypeSpikeData.GenerateUniformSpikeBlock. Going by their
        /// asserts, it holds ten spikes that form two five-spike events averaging 10 ms and 50 ms.
        /// </summary>
        [TestFixture]
        public class UnitTests
        {

            [Test]
            public void CreateDataBlock_CreationTest()
            {
                TypeSpikeData spikeData = TypeSpikeData.GenerateUniformSpikeBlock(5, 2, 999, 10, 30);

                DataBlockInfo di = CreateDataBlockInfo(spikeData, 5, 0);

                Assert.IsNotNull(di);
                Assert.AreEqual(5, di.TraceNumber);
            }

            [Test]
            public void CreateYValsMatrix_TwoEventRetrievalTest()
            {
                TypeSpikeData spikeData = TypeSpikeData.GenerateUniformSpikeBlock(5, 2, 999, 10, 30);

                List<Spike> spikeList;
                spikeData.GetSpikeArray(spikeData, out spikeList);

                DisplaySpikePeakTimes(spikeList);

                List<Spike> eventSpikes;
                // A threshold of 0 lets any non-empty group qualify, with 5 active channels and a
                // 500 ms limit.
                GetSyncEvent(spikeList, 3.0, out eventSpikes, 0, 5, 500);

                DisplaySpikePeakTimes(eventSpikes);

                Double[,] yVals = CreateYValsMatrix(spikeData, eventSpikes);
                Console.WriteLine();
                for (int i = 0; i < yVals.GetLength(0); i++)
                {
                    for (int j = 0; j < yVals.GetLength(1); j++)
                    {
                        if (yVals[i, j] > 0)
                        {
                            Console.Write(j + ":" + i + ":" + yVals[i, j] + " ");
                            // Every nonzero sample is expected at row 200.
                            Assert.AreEqual(200, i);
                        }
                    }
                }
                Console.WriteLine();

                RemoveEventSpikes(spikeList, eventSpikes);

                GetSyncEvent(spikeList, 3.0, out eventSpikes, 0, 5, 500);
                DisplaySpikePeakTimes(eventSpikes);
                yVals = CreateYValsMatrix(spikeData, eventSpikes);
                for (int i = 0; i < yVals.GetLength(0); i++)
                {
                    for (int j = 0; j < yVals.GetLength(1); j++)
                    {
                        if (yVals[i, j] > 0)
                        {
                            Console.Write(j + ":" + i + ":" + yVals[i, j] + " ");
                            Assert.AreEqual(200, i);
                        }
                    }
                }
            }

            [Test]
            public void GetEventSpikes_GenerateXValsTest()
            {
                TypeSpikeData spikeData = TypeSpikeData.GenerateUniformSpikeBlock(5, 2, 999, 10, 30);

                List<Spike> spikeList;
                spikeData.GetSpikeArray(spikeData, out spikeList);

                List<Spike> eventSpikes;
                GetSyncEvent(spikeList, 3.0, out eventSpikes, 0, 5, 500);

                RemoveEventSpikes(spikeList, eventSpikes);

                double[] retVal = GenerateXVals(eventSpikes);
                // Checks the relative x value at point 200 of the second event.
                Assert.AreEqual(10.0, retVal[200]);
            }

            [Test]
            public void GetEventStartTime_DetermineTimeTest()
            {
                TypeSpikeData spikeData = TypeSpikeData.GenerateUniformSpikeBlock(5, 2, 999, 10, 30);
                List<Spike> spikeList;
                spikeData.GetSpikeArray(spikeData, out spikeList);
                DisplaySpikePeakTimes(spikeList);

                Assert.AreEqual(10, spikeList.Count);
                
                List<Spike> eventSpikes;
                GetSyncEvent(spikeList, 3.0, out eventSpikes, 0, 5, 500);
                double retVal = GetEventStartTime(eventSpikes);
                Assert.AreEqual(10, retVal);

                RemoveEventSpikes(spikeList, eventSpikes);

                GetSyncEvent(spikeList, 3.0, out eventSpikes, 0, 5, 500);
                retVal = GetEventStartTime(eventSpikes);
                // After the first event's spikes are removed, the next search finds the later
                // group.
                Assert.AreEqual(50, retVal);
            }

            /// <summary>
            /// Tests ConvertSpikesToTraces.EventIsLargeEnough function.
            /// </summary>
            [Test]
            public void GetEventSpikes_ThresholdTest()
            {
                TypeSpikeData spikeData = TypeSpikeData.GenerateUniformSpikeBlock(5, 2, 999, 10, 30);
                List<Spike> spikeList;
                spikeData.GetSpikeArray(spikeData, out spikeList);
                DisplaySpikePeakTimes(spikeList);

                Assert.AreEqual(10, spikeList.Count);

                List<Spike> eventSpikes;
                GetSyncEvent(spikeList, 3.0, out eventSpikes, 0, 5, 500);

                DisplaySpikePeakTimes(eventSpikes);

                Assert.AreEqual(5, eventSpikes.Count);

                // The five event spikes must reach a 50 percent share of the block's active
                // channels.
                bool retVal = EventIsLargeEnough(spikeData.BlockInfo.NumActiveChannels, eventSpikes, 50);
                Assert.IsTrue(retVal);
            }

            [Test]
            public void GetEventSpikes_TwoEventRetrievalTest()
            {
                TypeSpikeData spikeData = TypeSpikeData.GenerateUniformSpikeBlock(5, 2, 999, 10, 30);
                List<Spike> spikeList;
                spikeData.GetSpikeArray(spikeData, out spikeList);
                DisplaySpikePeakTimes(spikeList);

                Assert.AreEqual(10, spikeList.Count);

                List<Spike> eventSpikes;
                GetSyncEvent(spikeList, 3.0, out eventSpikes, 0, 5, 500);
                DisplaySpikePeakTimes(eventSpikes);
                Assert.AreEqual(5, eventSpikes.Count);

                RemoveEventSpikes(spikeList, eventSpikes);

                Assert.AreEqual(5, spikeList.Count);

                GetSyncEvent(spikeList, 3.0, out eventSpikes, 0, 5, 500);
                DisplaySpikePeakTimes(eventSpikes);
                Assert.AreEqual(5, eventSpikes.Count);
                
                RemoveEventSpikes(spikeList, eventSpikes);

                Assert.AreEqual(0, spikeList.Count);
            }

            /// <summary>
            /// Tests ConvertSpikesToTraces.GetSyncEvent function.
            /// </summary>
            [Test]
            public void GetEventSpikes_OneEventRetrievalTest()
            {
                TypeSpikeData spikeData = TypeSpikeData.GenerateUniformSpikeBlock(5, 2, 999, 10, 30);

                List<Spike> spikeList;
                spikeData.GetSpikeArray(spikeData, out spikeList);
                DisplaySpikePeakTimes(spikeList);

                List<Spike> eventSpikes;
                GetSyncEvent(spikeList, 3.0, out eventSpikes, 0, 5, 500);

                DisplaySpikePeakTimes(eventSpikes);

                Assert.AreEqual(5, eventSpikes.Count);
            }

            [Test]
            public void Convert_SpikeListSortingTest()
            {
                TypeSpikeData spikeData = TypeSpikeData.GenerateUniformSpikeBlock(2, 2, 999, 10, 30);

                List<Spike> spikeList;
                spikeData.GetSpikeArray(spikeData, out spikeList);
                DisplaySpikePeakTimes(spikeList);

                // Only prints the list before and after sorting; nothing is asserted.
                spikeList.Sort(ConvertSpikesToTraces.CompareSpikesByPeakTime);

                DisplaySpikePeakTimes(spikeList);
            }
            [Test]
            public void ConstructorTest()
            {
                ConvertSpikesToTraces cst = new ConvertSpikesToTraces();
                Assert.IsNotNull(cst);
            }
        }
        #endregion
    }
}
