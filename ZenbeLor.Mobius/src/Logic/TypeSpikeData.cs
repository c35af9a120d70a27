/*
 * Holds one block of detected spikes, with one ArrayList of Spike objects per channel, together
 * with per-channel cluster counts, thresholds, pre/post window sizes and the block's
 * DataBlockInfo. The constructors clone the incoming arrays and block info so the object owns its
 * state, and spike lists are filled afterward through SpikesInAllChannels. Query methods count,
 * fetch and flatten spikes, returning 0 or null for out-of-range channels or indices rather than
 * throwing. SaveAsciiToStream writes Spike-type blocks as comma-separated rows, truncating the
 * stream and rewriting the header when the block is first in the file or has new clusters. A
 * static generator builds synthetic blocks for the nested NUnit tests.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;
using ZenbeLor.Tools.Diagnostics;
using NUnit.Framework;


namespace ZenbeLor.Mobius.Logic
{
    public class TypeSpikeData : ITypeSaveSpikeData
    {
        /// <summary>
        /// Written into the ASCII header's first line so readers can tell which row layout follows.
        /// </summary>
        private const string fileFormatVersionNumber = "20071201";

        public string FileNamePrefix {
            get { return blockInfo.StorageNamePrefix; }
        }
        public DateTime SessionStartTime {
            get { return blockInfo.SessionStartTime; }
        }

        /// <summary>
        /// Cluster count per zero-based channel; SumNumClusters reads only the first NumChannels
        /// entries.
        /// </summary>
        private int[] numClusters;

        /// <summary>
        /// When true, the next SaveAsciiToStream truncates the stream and rewrites the header
        /// before writing rows.
        /// </summary>
        private bool hasNewClusters;

        /// <summary>
        /// One ArrayList per channel, each holding Spike objects in insertion order; its length
        /// equals BlockInfo.NumChannels once a constructor has run with non-null input.
        /// </summary>
        private ArrayList[] spikesInAllChannels;

        private DataBlockInfo blockInfo;

        private double[] posThresholds_mV;

        private double[] negThresholds_mV;        
        
        public TypeSpikeData()
        {
        }
        
        /// <summary>
        /// Clones numClusters and blockInfo and copies every per-channel array into a new array of
        /// NumChannels entries, so later changes to the caller's arrays do not reach this object.
        /// Array.CopyTo throws if a source array is longer than NumChannels, while a shorter one
        /// leaves trailing zeros. Spike lists start empty.
        /// </summary>
        public TypeSpikeData(int[] numClusters, DataBlockInfo blockInfo, bool hasNewClusters,
            double[] posThresholds_mV, double[] negThresholds_mV,int[] preSizes_pts, 
            double[] pre_ms, double[] post_ms, double daqVoltageRange_V)
        {
            if (numClusters == null)
                throw PDebug.Ex(this, "numClusters is null");
            this.numClusters = (int[])numClusters.Clone();
            
            this.blockInfo = (DataBlockInfo)blockInfo.Clone();

            int numChannels = BlockInfo.NumChannels;
            if (numChannels < 1)
                throw PDebug.Ex(this, "numChannels: " + numChannels);
            
            // Every channel gets its own empty list so later Add calls and Count reads need no
            // null checks.
            spikesInAllChannels = new ArrayList[numChannels];
            for (int i = 0; i < numChannels; i++)
                spikesInAllChannels[i] = new ArrayList();
            
            this.hasNewClusters = hasNewClusters;
            
            this.posThresholds_mV = new double[numChannels];
            posThresholds_mV.CopyTo(this.posThresholds_mV, 0);

            this.negThresholds_mV = new double[numChannels];
            negThresholds_mV.CopyTo(this.negThresholds_mV, 0);

            this.preSizes = new int[numChannels];
            preSizes_pts.CopyTo(this.preSizes, 0);

            this.pre_ms = new double[numChannels];
            pre_ms.CopyTo(this.pre_ms, 0);

            this.post_ms = new double[numChannels];
            post_ms.CopyTo(this.post_ms, 0);

            this.daqVoltageRange_V = daqVoltageRange_V;
        }
        
        // copy constructor
        public TypeSpikeData(TypeSpikeData data)
        {
            // A null source returns early, leaving every field unset.
            if (data == null)
                return;
                
            numClusters = (int[])data.numClusters.Clone();
            blockInfo = (DataBlockInfo)data.blockInfo.Clone();

            int chCount = BlockInfo.NumChannels;
            spikesInAllChannels = new ArrayList[chCount];
            for (int i = 0; i < chCount; i++)
            {
                // Lists are presized to the source counts and each Spike is cloned, so edits to
                // spikes in the copy do not touch the source.
                int spikeCount = data.spikesInAllChannels[i].Count;
                spikesInAllChannels[i] = new ArrayList(spikeCount);
                for (int j = 0; j < spikeCount; j++)
                {
                    spikesInAllChannels[i].Add(((Spike)data.spikesInAllChannels[i][j]).Clone());
                }
            }

            hasNewClusters = data.hasNewClusters;

            posThresholds_mV = new double[chCount];
            data.posThresholds_mV.CopyTo(posThresholds_mV, 0);

            negThresholds_mV = new double[chCount];
            data.negThresholds_mV.CopyTo(negThresholds_mV, 0);

            preSizes = new int[chCount];
            data.preSizes.CopyTo(preSizes, 0);

            pre_ms = new double[chCount];
            data.pre_ms.CopyTo(pre_ms, 0);

            post_ms = new double[chCount];
            data.post_ms.CopyTo(post_ms, 0);

            daqVoltageRange_V = data.daqVoltageRange_V;
        }

		public double DaqVoltageRange_V
		{
			get { return daqVoltageRange_V; }
		}

        public bool HasNewClusters
        {
            get { return hasNewClusters; }
            set { hasNewClusters = value; }
        }

		// returns the number of clusters = numThresholds = spikesPerRow - 1
        public int NumClusters(int channel)
        {
            // A channel outside 0..NumChannels-1 yields 0 instead of an exception.
            if (channel >= 0 && channel < BlockInfo.NumChannels)
                return numClusters[channel];
            else
                return 0;
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so writes by the caller change this
        /// object's cluster counts.
        /// </summary>
        public int[] NumClusters()
        {
            return numClusters;
        }

        /// <summary>
        /// Adds the counts of the first NumChannels channels; e.g. counts {2, 3} give 5.
        /// </summary>
        public int SumNumClusters()
        {
            int sum = 0;
            int num = BlockInfo.NumChannels;
            for (int i = 0; i < num; i++)
                sum += numClusters[i];
            return sum;
        }
        
        private int[] preSizes;
        private double[] pre_ms;
        private double[] post_ms;
        /// <summary>
        /// Fixed at construction and only read through DaqVoltageRange_V.
        /// </summary>
        private readonly double daqVoltageRange_V;

        public int GetPre(int channel)
        {
            ValidateChannel(channel);
            return preSizes[channel];
        }

        private void ValidateChannel(int channel)
        {
            if (channel < 0 || channel > BlockInfo.NumChannels)
                PDebug.Ex(this, "Channel is out of range.");
        }

        public double GetPosThreshold_mV(int channel)
        {
            ValidateChannel(channel);
            return posThresholds_mV[channel];
        }

        public void SetPosThresholds_mV(double[] newThresholds_mV)
        {
            if (newThresholds_mV.Length != posThresholds_mV.Length)
                throw PDebug.Ex(this, "length mismatch");
            newThresholds_mV.CopyTo(posThresholds_mV, 0);
        }
        public double GetNegThreshold_mV(int channel)
        {
            ValidateChannel(channel);
            return negThresholds_mV[channel];
        }
        public void SetNegThresholds_mV(double[] newThresholds_mV)
        {
            if (newThresholds_mV.Length != negThresholds_mV.Length)
                throw PDebug.Ex(this, "length mismatch");
            newThresholds_mV.CopyTo(negThresholds_mV, 0);
        }
        /// <summary>
        /// Out-of-range channels are ignored without an error.
        /// </summary>
        public void SetNumClusters(int channel, int count)
        {
            int num = BlockInfo.NumChannels;
            if (channel >= 0 && channel < num)
                numClusters[channel] = count;

        }

        public DataBlockInfo BlockInfo
        {
            get { return blockInfo; }
        }

        /// <summary>
        /// Returns 0 for an out-of-range channel instead of throwing.
        /// </summary>
        public int NumSpikesInChannel(int channel)
        {
            int countSpikes = 0;
            
            int numChannels = BlockInfo.NumChannels;            
            if (channel >= 0 && channel < numChannels)
                countSpikes = SpikesInAllChannels[channel].Count;

            return countSpikes;
        }
        
        /// <summary>
        /// Largest spike count held by any single channel, or 0 when every list is empty.
        /// </summary>
        public int MostNumSpikesInAnyChannel
        {
            get
            {
                int countMost = 0;

                int numChannels = BlockInfo.NumChannels;
                for (int i = 0; i < numChannels; i++)
                {
                    if (countMost < SpikesInAllChannels[i].Count)
                        countMost = SpikesInAllChannels[i].Count;
                }
                return countMost;
            }
        }

        /// <summary>
        /// Counts only channels that BlockInfo marks active; e.g. 4 active channels of which 3 hold
        /// spikes give 75.0. With no active channel the result is NaN rather than a division by
        /// zero.
        /// </summary>
        public double PercentageOfActiveChannelsWithSpikes
        {
            get
            {
                int chWithSpikes = 0;
                int chCount = BlockInfo.NumChannels;
                int chActive = 0;
                for (int i = 0; i < chCount; i++)
                {
                    if (BlockInfo.IsActiveChannel(i))
                    {
                        chActive++;
                        if (SpikesInAllChannels[i].Count > 0)
                            chWithSpikes++;
                    }
                }

                double pc = Double.NaN;
                if (chActive != 0)
                    pc = 100.0 * chWithSpikes / chActive;
                return pc;
            }
        }


        // channel may range from 0 to numChannels-1 (i.e. Number of Channels that are active)
        // spikeNum range from 0 to numSpikesPerChannel=numspikesIChannel[]-1 for this particular channel
        public double[] GetSpikeVector(int channel, int spikeNum)
        {
            // Returns null for a bad channel, a bad index or a non-Spike entry; otherwise it
            // returns the spike's Trace.YValues array itself.
            if (channel < 0 || channel >= BlockInfo.NumChannels)
                return null;

            if (spikeNum < 0 || spikeNum >= SpikesInAllChannels[channel].Count)
                return null;

            if (spikesInAllChannels == null)
                return null;

            if ((SpikesInAllChannels[channel]).Count == 0)
                return null;

            if (!((SpikesInAllChannels[channel][spikeNum]) is Spike))
                return null;

            return ((Spike)(SpikesInAllChannels[channel][spikeNum])).Trace.YValues;
        }

        // channel may range from 0 to numChannels-1 (i.e. Number of Channels that are active)
        // spikeNum range from 0 to numSpikesPerChannel=numspikesIChannel[]-1 for this particular channel
        public Spike GetSpike(int channel, int spikeNum)
        {
            // Same range rules as GetSpikeVector; the as cast also yields null if the entry is not
            // a Spike.
            if (channel < 0 || channel >= BlockInfo.NumChannels)
                return null;

            if (spikesInAllChannels[channel].Count <= 0)
                return null;

            if (spikeNum < 0 || spikeNum >= SpikesInAllChannels[channel].Count)
                return null;

            return (SpikesInAllChannels[channel][spikeNum]) as Spike;
        }

        /// <summary>
        /// Writes the version, the session start with its UTC offset, the trace duration, a blank
        /// line and the column names, then flushes so these bytes reach the stream before the row
        /// writer in SaveAsciiToStream writes.
        /// </summary>
        private void SaveAsciiHeaderToStream(FileStream stream)
        {
            if (stream == null || blockInfo == null)
                return;

            StreamWriter sw = new StreamWriter(stream);
            
            // A fixed "\n" line end keeps the output the same whatever the platform's default
            // newline is.
            sw.NewLine = "\n";
            
            sw.WriteLine("File Format Version, " + fileFormatVersionNumber);
            sw.WriteLine("Session Start Time," + blockInfo.SessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zzz"));
            sw.WriteLine("Trace Duration (ms)," + blockInfo.TraceDuration_ms.ToString(CultureInfo.InvariantCulture));
            sw.WriteLine();
            sw.WriteLine("channel, time_of_day, within_session_time, within_session_time_ms, within_trace_time_ms, cluster_id, trace_num, pre_ms, post_ms, y0_mV, y1_mV, etc");
            sw.Flush();
        }

        /// <summary>
        /// Writes one row per spike, channel by channel; blocks of any type other than Spike write
        /// nothing. downSampleRate keeps every nth sample starting at index 0 and must be positive,
        /// since i % 0 throws: with rate 3 and 10 samples, indices 0, 3, 6 and 9 are written.
        /// timeStampsOnly drops the samples and keeps the nine leading columns.
        /// </summary>
        public void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile, bool timeStampsOnly, int downSampleRate)
        {
            // Only Save Spike Data (type==0)
            if (stream == null || blockInfo == null ||
                 blockInfo.TypeOfBlock != DataBlockInfo.BlockType.Spike)
                    return;

			//Check if a new file is need
			if (firstBlockInTheFile || this.hasNewClusters)
			{
                // Truncating to length 0 discards rows from earlier blocks, so the file then holds
                // only the header and this block.
                stream.SetLength(0);
				SaveAsciiHeaderToStream(stream);
			}

            StreamWriter sw = new StreamWriter(stream);
            sw.NewLine = "\n";
            
            int numChannels = BlockInfo.NumChannels;
            for (int ch = 0; ch < numChannels; ch++)
            {
                for (int sp = 0; sp < spikesInAllChannels[ch].Count; sp++)
                {
                    Spike spike = (Spike)(spikesInAllChannels[ch][sp]);
                    string peakTOD = "";
                    string peakSessionTimeClock = "";
                    string peakSessionTimeDay = "";
                    string peakSessionTime_ms = "";
                    string peakTraceTime_ms = "";

                    // A NaN peak time leaves all five time columns empty.
                    if (!double.IsNaN(spike.PeakTime_ms))
                    {
                        // Peak time within trace
                        TimeSpan tsPeak = new TimeSpan((long)(spike.PeakTime_ms * TimeSpan.TicksPerMillisecond));
                        // Absolute peak time is the session start plus the trace start offset plus
                        // the peak position within the trace.
                        DateTime dtPeak = blockInfo.SessionStartTime + blockInfo.TraceStartOffset + tsPeak;
                        peakTOD = dtPeak.ToString("HH:mm:ss.FFFFF");
                        TimeSpan peakTime = dtPeak - blockInfo.SessionStartTime;
                        // Turning the elapsed span into a DateTime counted from year 1 lets the
                        // clock format and DayOfYear split it; e.g. 25 h elapsed gives DayOfYear 2
                        // and "1d:01:00:00". This split holds for spans under a year.
                        DateTime peakTimeWithinSessionDT = new DateTime(peakTime.Ticks);
                        int peakDayWithinSession = peakTimeWithinSessionDT.DayOfYear;
                        peakSessionTimeClock = peakTimeWithinSessionDT.ToString("HH:mm:ss.FFFFF");
                        peakSessionTimeDay = String.Format("{0}d:{1}", peakDayWithinSession - 1, peakSessionTimeClock);
                        // Ticks / 10000.0 converts the trace offset to milliseconds (10000 ticks
                        // per ms), giving the peak's time since session start in ms.
                        peakSessionTime_ms = Convert.ToString(spike.PeakTime_ms + blockInfo.TraceStartOffset.Ticks / 10000.0, CultureInfo.InvariantCulture);
                        peakTraceTime_ms = Convert.ToString(spike.PeakTime_ms, CultureInfo.InvariantCulture);
                    }

                    // Channel, cluster and trace numbers are written one-based, and a negative
                    // cluster is written as "none".
                    sw.Write("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}",
                        (ch + 1),
                        peakTOD,
                        (peakSessionTimeDay),
                        (peakSessionTime_ms),
                        (peakTraceTime_ms),
                        (spike.Cluster < 0 ? "none" : (spike.Cluster + 1).ToString()),
                        (blockInfo.TraceNumber + 1),
                        (pre_ms[ch].ToString(CultureInfo.InvariantCulture)),
                        (post_ms[ch].ToString(CultureInfo.InvariantCulture)));


                    double[] yValues = spike.Trace.YValues;
                    if (yValues != null && !timeStampsOnly)
                    {
                        for (int i = 0; i < yValues.Length; i++)
                        {
                            // Keeps index i only when it is a multiple of downSampleRate; NaN
                            // samples are written as empty fields so the columns stay aligned.
                            if ((i % downSampleRate) == 0)
                                sw.Write(", {0}", (Double.IsNaN(yValues[i]) ? "" : yValues[i].ToString(CultureInfo.InvariantCulture)));
                        }
                    }
                    sw.Write("\n");
                }
            }
            sw.Flush();
        }

		/// <summary>
		/// Exposes the live per-channel lists; GenerateUniformSpikeBlock fills a block by adding to
		/// them.
		/// </summary>
		public ArrayList[] SpikesInAllChannels
		{
			get { return spikesInAllChannels; }
		}


		// eg GetCounts(0,0)
		public int GetCounts(int channel, int cluster)
		{
			// Counts spikes whose Cluster equals cluster exactly; channel is not range-checked
			// here, so an index outside the array throws.
			int counts = 0;
			for(int i = 0; i < spikesInAllChannels[channel].Count ; i ++)
			{
				Spike spike = (Spike)(spikesInAllChannels[channel][i]);
				if(spike.Cluster == cluster)
				{
					counts ++;
				}
			}
			return counts;
		}
        
		/// <summary>
		/// NUnit tests that exercise GenerateUniformSpikeBlock and the spike counting and
		/// flattening methods on synthetic blocks.
		/// </summary>
		[TestFixture]
        public class UnitTests
        {
            [Test]
            public void GetSpikeArray_CorrectCopyTest()
            {
                // Two channels with two spikes each give 4 spikes, and preSize 10 ms puts the 999
                // peak at index 10 * 20 = 200 of every trace.
                TypeSpikeData dummyDataBlock = TypeSpikeData.GenerateUniformSpikeBlock(2, 2, 999, 10, 30);

                List<Spike> outList;
                bool retVal = dummyDataBlock.GetSpikeArray(dummyDataBlock,out outList);

                Assert.IsTrue(retVal);
                
                Assert.IsNotNull(outList);
                Assert.AreEqual (4, outList.Count);

                Assert.AreEqual(999, outList[0].Trace.YValues[200]);
                Assert.AreEqual(999, outList[1].Trace.YValues[200]);
                Assert.AreEqual(999, outList[2].Trace.YValues[200]);
                Assert.AreEqual(999, outList[3].Trace.YValues[200]);
                
            }

            [Test]
            public void NumSpikesInAllChannels_AccuracyTest()
            {
                TypeSpikeData dummyDataBlock = TypeSpikeData.GenerateUniformSpikeBlock(20, 2, 999, 10, 20);
                // 20 channels with 2 spikes each give 40.
                Assert.AreEqual(40, dummyDataBlock.NumSpikesInAllChannel());
            }

            [Test]
            public void GenerateUniformSpikeBlock_SpikeTimeStampingTest()
            {
                TypeSpikeData dummyDataBlock = TypeSpikeData.GenerateUniformSpikeBlock(1, 2, 999, 10, 20);
                Assert.AreEqual(0, dummyDataBlock.GetSpike(0, 0).Trace.XValues[0]);
                // Each trace has (10 + 20) * 20 = 600 points spaced 0.05 apart, so the second
                // spike starts at 600 * 0.05 = 30.0.
                Assert.AreEqual(30.0, dummyDataBlock.GetSpike(0, 1).Trace.XValues[0]);
            }

            [Test]
            public void GenerateUniformSpikeBlock_NumSpikesPerChannelTest()
            {
                TypeSpikeData dummyDataBlock = TypeSpikeData.GenerateUniformSpikeBlock(2, 2, 999, 10, 20);
                Assert.AreEqual(2, dummyDataBlock.NumSpikesInChannel(0));
                Assert.AreEqual(2, dummyDataBlock.NumSpikesInChannel(1));
            }

            /// <summary>
            /// This test and the next two pass zero channels, a negative spike count and a zero
            /// amplitude, and each must throw.
            /// </summary>
            [Test]
            [ExpectedException(typeof(Exception))]
            public void GenerateUniformSpikeBlock_Param1Test()
            {
                TypeSpikeData.GenerateUniformSpikeBlock(0, 1, 5, 10, 20);
            }

            [Test]
            [ExpectedException(typeof(Exception))]
            public void GenerateUniformSpikeBlock_Param2Test()
            {
                TypeSpikeData.GenerateUniformSpikeBlock(1, -1, 5, 10, 20);

            }

             [Test]
            [ExpectedException(typeof(Exception))]
            public void GenerateUniformSpikeBlock_Param3Test()
            {
                TypeSpikeData.GenerateUniformSpikeBlock(1, 1, 0, 10, 20);
            }

             [Test]
             public void GenerateUniformSpikeBlock_ReturnTest()
             {
                 TypeSpikeData returnData = TypeSpikeData.GenerateUniformSpikeBlock(1, 1, 5, 10, 20);
                 Assert.IsNotNull(returnData);
             }

            [Test]
            public void Constructor()
            {
                TypeSpikeData data = new TypeSpikeData();
                Assert.IsNotNull(data);
            }
        }

        /// <summary>
        /// Builds a block with the first numActiveChannels of 64 channels active, each holding
        /// numSpikesPerChannel traces that are zero except for a single peak of
        /// maxSpikeAmplitude_mV at sample preSize_ms * 20. Zero spikes per channel is accepted,
        /// while zero channels, more than 64 channels or a non-positive amplitude throw.
        /// </summary>
        public static TypeSpikeData GenerateUniformSpikeBlock(int numActiveChannels, int numSpikesPerChannel, int maxSpikeAmplitude_mV, int preSize_ms, int postSize_ms)
        {
            // check for errors
            if (numActiveChannels <= 0 || numActiveChannels > 64)
                throw new Exception("GenerateUniformSpikeBlock: No active channels!");

            // important not check for < 0, because 0 spikes is valid
            if (numSpikesPerChannel < 0)
                throw new Exception("GenerateUniformSpikeBlock: No spikes!");

            if (maxSpikeAmplitude_mV <= 0)
                throw new Exception("GenerateUniformSpikeBlock: No spike amplitude!");


            // make the TSD
            int[] numClusters = new int[64];
            bool[] actives = new bool[64];
            for (int i = 0; i < actives.Length; i++)
                if (i < numActiveChannels)
                    actives[i] = true;

            int numberOfFiles = 1;
            int numRecords = 1;
            double endTimeRelativeToAcqStart_ms = 1.0;


            // make the block info
            DataBlockInfo blockInfo = new DataBlockInfo(
                        0, 
						0,
                        numberOfFiles,
                        "yada",
                        DateTime.Now,
                        TimeSpan.Zero,
                        new TimeSpan(),
                        false,
                        true,
                        DataBlockInfo.BlockType.ForwardNew,
                        actives,
                        20e3,
                        500,
                        2000,
                        -1,
                        -1,
                        numberOfFiles,
                        numRecords,
                        endTimeRelativeToAcqStart_ms,
                        Magic.AmplifierTypes.amadeus,
                        1.0,
                        1.0
                        );

            double[] posThresholds = new double[64]; // this should actually be different
            double[] negThresholds = new double[64]; // just make appropriate ones
            int[] preSizes = new int[64];
            double[] pre_ms = new double[64];
            double[] post_ms = new double[64];
            for (int i = 0; i < 64; i++)
            {
                // Integer division: an amplitude of 999 gives thresholds of 499 and -499.
                posThresholds[i] = maxSpikeAmplitude_mV / 2;
                negThresholds[i] = -maxSpikeAmplitude_mV / 2;
                // 20 points per millisecond, matching the 20e3 rate passed to DataBlockInfo and to
                // each Trace; a preSize_ms of 10 gives 200 points.
                preSizes[i] = preSize_ms * 20;
                pre_ms[i] = preSize_ms;
                post_ms[i] = postSize_ms;
            }

            // The block type is ForwardNew, so SaveAsciiToStream writes nothing for blocks made
            // here.
            TypeSpikeData retData = new TypeSpikeData(numClusters, blockInfo, false,
                posThresholds, negThresholds, preSizes, pre_ms, post_ms, 5.0);

            // create the yValues array of doubles
            double[] yValues = new double[(preSize_ms + postSize_ms) * 20]; // 20 points per entity
            // The peak sits right after the pre-window; e.g. preSize 10 and postSize 20 give 600
            // samples with the peak at index 200.
            int midPt = preSize_ms * 20;
            for (int i = 0; i < yValues.Length; i++)
            {
                yValues[i] = 0.0; // first make zeros
                if (i == midPt)
                    yValues[i] = maxSpikeAmplitude_mV;
            }

            // fill in the data block
            for (int channel = 0; channel < numActiveChannels; channel++)
            {
                decimal xValue = 0.0m; // reset the start time each channel

                // Within a channel, x keeps running across spikes, so each spike's x values
                // continue where the previous spike's ended.
                for (int spike = 0; spike < numSpikesPerChannel; spike++)
                {
                    double[] xValues = new double[yValues.Length];
                    for (int j = 0; j < xValues.Length; j++)
                    {
                        // Decimal keeps the 0.05 steps exact, so after 600 points x is exactly
                        // 30.0 with no floating-point drift.
                        xValues[j] = (double)xValue;
                        xValue += 0.05m; // evenly space by 0.05
                    }

                    // The same yValues array is passed to every Trace.
                    Trace trace = new Trace(
                        xValues,
                        yValues,
                        20e3);

                    Spike spikeObj = new Spike(
                        trace,
                        -1,
                        preSize_ms * 20,
                        1,
                        channel);

                    retData.SpikesInAllChannels[channel].Add(spikeObj);

                }
            }

            return retData;
        }

		/// <summary>
		/// Sums the list counts over every channel in the array.
		/// </summary>
		public int NumSpikesInAllChannel()
		{
			int sum = 0;
			for (int i = 0; i < SpikesInAllChannels.Length; i++)
				sum += SpikesInAllChannels[i].Count;
			return sum;
		}

		/// <summary>
		/// Flattens spikeData's spikes, not this instance's, into a new list in channel order and
		/// then insertion order; the list holds the same Spike objects, not clones. A null argument
		/// yields false and a null list.
		/// </summary>
		public bool GetSpikeArray(TypeSpikeData spikeData, out List<Spike> spikeList)
		{
			if (spikeData == null)
			{
				spikeList = null;
				return false;
			}
			// create the list
			spikeList = new List<Spike>();
			int counter = 0;

			// caputure the spikes from all channels store it to spikeList
			for (int chan = 0; chan < spikeData.SpikesInAllChannels.Length; chan++)
			{
				foreach (Spike spike in spikeData.SpikesInAllChannels[chan])
				{
					spikeList.Add(spike);
					counter++;
				}
			}
			return true;
		}

		/// <summary>
		/// Adds spikeData's spikes to the end of the caller's list in the same order as
		/// GetSpikeArray; a null spikeData returns false and leaves the caller's list unchanged.
		/// </summary>
		public bool AppendSpikeArray(TypeSpikeData spikeData, List<Spike> spikeList)
		{
			if (spikeData == null)
			{
				spikeList = null;
				return false;
			}

			// caputure the spikes from all channels store it to spikeList
			int counter = 0;
			for (int chan = 0; chan < spikeData.SpikesInAllChannels.Length; chan++)
			{
				foreach (Spike spike in spikeData.SpikesInAllChannels[chan])
				{
					spikeList.Add(spike);
					counter++;
				}
			}
			return true;
		}

    }
    
}
