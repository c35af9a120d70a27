/*
 * Takes spike-data packets, measures each beat per channel and turns the collected values into
 * summary statistics at the end of each computation cycle, then sends them out as an FPD packet.
 * ReceiveDataPacket calls ProcessPacket, which checks the type, passes the packet to eight display
 * nodes, copies the active-channel flags and resets counters at the start of a trace.
 * ComputeValues then adds interspike intervals and, for each spike, its first-peak value and its
 * duration between peaks. At a cycle boundary it runs the four Compute methods and empties the raw
 * lists. settings.FPD holds both the raw per-channel lists and the result arrays, and
 * lastSpikeOfPreviousBlock_ms links interval measurement across block borders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class ComputeFPDMeasuresNode : BaseConsumerNode
    {
        /// <summary>
        /// Rounded value used as a divisor in every STV result. For example, FPD values 300, 310,
        /// 305 have differences 10 + 5 = 15, and 15 / (3 * 1.414) ≈ 3.54.
        /// </summary>
        const double SQRT_OF_2 = 1.414;
        /// <summary>
        /// The display grid is 2 rows by 4 columns, so eight display nodes each receive every spike
        /// packet.
        /// </summary>
        const int numRows = 2;
        const int numCols = 4;
       
       
        public ComputeFPDMeasuresSettings settings = new ComputeFPDMeasuresSettings();
        /// <summary>
        /// Last accepted packet; after processing, ReceiveDataPacket reads its block info to build
        /// the outgoing packet.
        /// </summary>
        TypeSpikeData spikeData;
        public DisplayExtractedSpikesWaveformsNode[,] DisplaySpikesNode;

        /// <summary>
        /// ssLock covers reading, saving and phase marking of settings; dataLock below covers the
        /// FIFO and the reset done in InitOnStartFromStop.
        /// </summary>
        public object ssLock = new object();
        
        public object dataLock = new object();
        private SpikeDataFifo spikeDataFifo = new SpikeDataFifo();

        /// <summary>
        /// Passed by ref into ProcessPacket and ComputeValues; it is true only after the packet
        /// that closes a computation cycle.
        /// </summary>
        bool exportNow; 
        /// <summary>
        /// Counts finished cycles and is set back to zero at the first block of each trace.
        /// </summary>
        int exportCount;

        // last spike time, in ms
        // -1 means none found
        private double[] lastSpikeOfPreviousBlock_ms;

        /// <summary>
        /// Builds the eight display nodes with a null node argument; ProcessPacket and the settings
        /// methods go through the grid in row-major order.
        /// </summary>
        public ComputeFPDMeasuresNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            DisplaySpikesNode = new DisplayExtractedSpikesWaveformsNode[numRows, numCols];
            for (int row = 0; row < numRows; row++)
            {
                for (int col = 0; col < numCols; col++)
                {
                    DisplaySpikesNode[row, col] = new DisplayExtractedSpikesWaveformsNode(null, protocol);
                }
            }
        }

        /// <summary>
        /// Null arguments are ignored. After a cycle closes, the UI is refreshed and a TypeFPDData
        /// is sent that wraps settings.FPD itself, whose raw lists ComputeValues has already
        /// emptied and whose result arrays hold the cycle's values.
        /// </summary>
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            if (dpea == null) return;

            ProcessPacket(dpea, ref exportNow);
                       
            if (exportNow)
            {
                iNodeUi.UpdateDisplay();    

                TypeFPDData dataObject = new TypeFPDData(settings.FPD, spikeData.BlockInfo.ActiveChannels_cpy, spikeData.BlockInfo.SessionStartTime, spikeData.BlockInfo.StorageNamePrefix, false);
                FirePacketReady(new DataPacketEventArgs(dataObject));
            }
        }

        /// <summary>
        /// Any payload other than TypeSpikeData throws before any state changes. The display nodes
        /// see each spike packet before this node's own calculations run.
        /// </summary>
        private void ProcessPacket(DataPacketEventArgs dpea, ref bool exportNow)
        {

            if (dpea.Data is TypeSpikeData)
            {
                for (int row = 0; row < numRows; row++)
                {
                    for (int col = 0; col < numCols; col++)
                    {
                        DisplaySpikesNode[row, col].ReceiveDataPacket(null, dpea);
                    }
                }
                
                spikeData = (TypeSpikeData)dpea.Data;

                // also copy the ActiveChannels_ref array to settings.ActiveChannels_ref, instead of maintaining two of them.
                for (int i = 0; i < spikeData.BlockInfo.ActiveChannels_ref.Length; i++)
                {
                    // The loop length comes from the packet's array, so
                    // settings.ActiveChannels_ref must be at least that long. Only differing
                    // entries are copied, and the flag is raised if any one of them changed.
                    if (settings.ActiveChannels_ref[i] != spikeData.BlockInfo.ActiveChannels_ref[i])
                    {
                        settings.ActiveChannels_ref[i] = spikeData.BlockInfo.ActiveChannels_ref[i];
                        settings.ActiveChannelsChanged = true;
                    }
                }
            }
            else
            {
                throw PDebug.Ex(this, "Data type mismatch");
            }


            // The first block of a trace restarts elapsed time and the cycle counter.
            if (spikeData.BlockInfo.IsFirstBlockOfTrace)
            {
                settings.FPD.ElapsedTime_mins = 0;
                exportCount = 0;
            }

            // Allocated on the first packet and again at each trace start, with every channel at
            // -1, so the first interval of a trace is never measured from a spike of an earlier
            // trace.
            if (lastSpikeOfPreviousBlock_ms == null || spikeData.BlockInfo.IsFirstBlockOfTrace)
            {
                lastSpikeOfPreviousBlock_ms = new double[spikeData.BlockInfo.NumChannels];

                for (int i = 0; i < lastSpikeOfPreviousBlock_ms.Length; i++)   
                {
                    lastSpikeOfPreviousBlock_ms[i] = -1;
                }
            }

            ComputeValues(spikeData, ref exportNow);
        }

        /// <summary>
        /// First adds intervals for every active channel, then per-spike peak values, then checks
        /// whether this block closes a cycle. If it does, it computes the results and empties the
        /// lists for the next cycle.
        /// </summary>
        private void ComputeValues(TypeSpikeData spikeData, ref bool exportNow)
        {
            List<Spike> spikes;
            spikeData.GetSpikeArray(spikeData, out spikes);

            // Absolute position in minutes. For example, a trace offset of 10 min and a block
            // offset of 2.5 min give 12.5.
            settings.FPD.TimeStamp_mins = spikeData.BlockInfo.TraceStartOffset.TotalMinutes + spikeData.BlockInfo.BlockStartOffset.TotalMinutes;
            settings.FPD.ElapsedTime_mins = spikeData.BlockInfo.BlockStartOffset.TotalMinutes;

            // For example, a 1-minute cycle with 500 ms blocks gives 60000 / 500 = 120 blocks;
            // with 700 ms blocks, 85.7 is rounded up to 86. A result of 0 would make the modulo
            // test below throw.
            int blocksPerComputation = (int)Math.Ceiling((settings.ComputeForValue_mins * 60000) / spikeData.BlockInfo.BlockDuration_ms);

            // Cleared on every packet so that only the block that closes a cycle leaves it true.
            exportNow = false;

            // accumulate inter spike intervals across blocks
            for (int i = 0; i < spikeData.BlockInfo.ActiveChannels_ref.Length; i++)
            {
                if (spikeData.BlockInfo.ActiveChannels_ref[i])
                {
                    // Intervals are collected before the per-spike values, so
                    // lastSpikeOfPreviousBlock_ms already points at this block's last spike once
                    // this loop ends.
                    AddInterspikeIntervals(i, spikeData);
                }
            }

            // for now, compute FPD values here, since we already have the pos/neg spike info.
            // and because it's a continuous list.  If we want averages per block, then we
            // would need to do things a little differently. 
            foreach (Spike s in spikes)
            {
                // Uses the settings flags that ProcessPacket has just copied from this packet.
                if (settings.ActiveChannels_ref[s.Channel])
                {
                    // get the x and y values of the two peaks, 
                    // as well as the y value of the negative peak.
                    double leftPeakTime_ms, leftSideMax_uV, leftSideMin_uV, rightPeakTime_ms;

                    // Peak times are relative to the first sample of the spike trace, and
                    // amplitudes are scaled by 1000.
                    GetPeakTimesAndAmplitudes(s, out leftPeakTime_ms, out leftSideMax_uV, out leftSideMin_uV, out rightPeakTime_ms);

                    UpdateFirstPeakValues(s, leftPeakTime_ms, leftSideMax_uV, leftSideMin_uV);
                    // Each spike on an active channel adds one FPD value; a first-peak value is
                    // added only if the method name is recognised.
                    UpdateFPDValues(s, leftPeakTime_ms, leftSideMax_uV, leftSideMin_uV, rightPeakTime_ms);
                }
            }

            // if we reached the end of a computation cycle
            if (((!spikeData.BlockInfo.IsFirstBlockOfTrace) && (((spikeData.BlockInfo.BlockNumber + 1) % blocksPerComputation) == 0)) || 
                spikeData.BlockInfo.IsLastBlockOfTrace)
            {
                // With 120 blocks per cycle, blocks 119, 239 and so on close a cycle, unless that
                // block is the first of a trace. The last block of a trace always closes whatever
                // partial cycle is left.
                for (int ch = 0; ch < settings.FPD.NumChannels; ch++)
                {
                    if (settings.ActiveChannels_ref[ch])
                    {
                        try
                        {
                            // All four run before the lists are emptied below. The CFPD step needs
                            // both the FPD list and the interval list of the same cycle.
                            ComputeInterspikeMeasures(ch);
                            ComputeFirstPeakMeasures(ch);
                            ComputeFPDMeasures(ch);
                            ComputeCFPDMeasures(ch);

                        }
                        catch (Exception ex)
                        {
                            // Rethrown as a plain Exception that carries only the message, so the
                            // original exception type does not reach the caller.
                            throw new Exception(ex.Message);

                        }
                    }
                }

                // Overwritten by the next block at the start of ComputeValues anyway.
                settings.FPD.ElapsedTime_mins = 0;

                // Empties all NumChannels lists, active or not. Interval continuity across the
                // cycle border still holds, because lastSpikeOfPreviousBlock_ms is kept.
                for (int ch = 0; ch < settings.FPD.NumChannels; ch++)
                {
                    settings.FPD.InterspikeIntervals_ms[ch].Clear();
                    settings.FPD.FirstPeakValues_uV[ch].Clear();
                    settings.FPD.FpdValues_ms[ch].Clear();
                }

                exportNow = true;

                exportCount++;
            }
        }

        /// <summary>
        /// Pairs each FPD value except the first with an interval and corrects it by Bazett or
        /// Fridericia, then stores the average, SD, CV and STV of the corrected values.
        /// </summary>
        private void ComputeCFPDMeasures(int channel)
        {
            // Fridericia correction: fpd / isi_s^(1/3)
        
            // Bazett correction: fpd / isi_s^(1/2)

            int fpdLast = settings.FPD.FpdValues_ms[channel].Count - 1;
            int isiLast = settings.FPD.InterspikeIntervals_ms[channel].Count;
            // Example: 10 FPD values give fpdLast 9. With 9 intervals the offset is 0 and fpd[i+1]
            // pairs with isi[i]; with 10 intervals the offset is 1 and it pairs with isi[i+1].
            int isiOffset = isiLast - fpdLast;

            // On return, the previous cycle's CFPD results stay in the arrays unchanged.
            if (fpdLast == 0 || isiLast == 0 || (isiOffset != 0 && isiOffset != 1))
            {
                PDebug.Tag(this, "Problem.");
                return;
            }

            if (isiLast < 2)
            {
                PDebug.Tag(this, "Not enough isi values for computation of cfpd.");
                return;
            }

            // Length is fpdLast - 1, so 10 FPD values give 8 corrected values. With exactly two
            // FPD values the length is 0, and the average below becomes 0/0 = NaN.
            double[] cfpds = new double[fpdLast - 1];

            // for every beat except the first one in the series
            for (int i = 0; i < cfpds.Length; i++)
            {
                double fpd = settings.FPD.FpdValues_ms[channel][i+1];               
                // Converts milliseconds to seconds. For example, fpd 300 ms with an interval of
                // 1000 ms gives 300 / 1 = 300 under either method.
                double isi_s = settings.FPD.InterspikeIntervals_ms[channel][i + isiOffset] / 1000.0;

                // A method name other than these two leaves that entry at 0.
                if (settings.BrcFpdComputeMethod == "Bazett")
                {
                    cfpds[i] = fpd / Math.Sqrt(isi_s);
                }
                else if (settings.BrcFpdComputeMethod == "Fridericia")
                {
                    cfpds[i] = fpd / Math.Pow(isi_s, 1.0 / 3.0);
                }
            }

            double sum = 0;
            for (int i = 0; i < cfpds.Length; i++)
            {
                sum += cfpds[i];
            }

            double avg = sum / cfpds.Length;
            settings.FPD.CfpdAverage_ms[channel] = avg;

            // compute standard deviation. 

            // get the sum of the squares of the differences between each interval and the mean.
            double sumOfDerivationSquared = 0;
            for (int i = 0; i < cfpds.Length; i++)
            {
                double tempNumber = cfpds[i] - avg;
                sumOfDerivationSquared += tempNumber * tempNumber;
            }

            // return the sqrt of the above.  This is the SD
            double sd = Math.Sqrt(sumOfDerivationSquared / cfpds.Length);
            // Population SD: it divides by the number of values, not by that number minus one.
            settings.FPD.CfpdSD_ms[channel] = sd;

            if (avg != 0)
            {
                // CV is a percentage, for example SD 15 over an average of 300 gives 5.
                settings.FPD.CfpdCV_ms[channel] = 100 * (sd / avg);
            }
            else
            {
                settings.FPD.CfpdCV_ms[channel] = double.NaN;
            }

            double sumOfDifferences = 0;
            for (int i = 0; i < cfpds.Length - 1; i++)
            {
                sumOfDifferences += Math.Abs(cfpds[i + 1] - cfpds[i]);
            }

            // Divides by the number of values rather than by the number of differences.
            settings.FPD.CfpdSTV_ms[channel] = (sumOfDifferences / (cfpds.Length * SQRT_OF_2));
        }

        private void ComputeFPDMeasures(int channel)
        {
            // compute the average           
            
            double sum = 0;            
            // Held as a double so the divisions below are floating point.
            double count = settings.FPD.FpdValues_ms[channel].Count;

            if (count == 0) // to avoid div by zero
            {
                PDebug.Tag("About to div by zero.");
                return;
            }
            
            // iterate through and total the values.
            foreach (double fpdValue in settings.FPD.FpdValues_ms[channel])
            {
                sum = sum + fpdValue;                
            }

            // divide by the number of elements to get the average.
            double avg = sum / count;
            // Average of the raw durations of all spikes in this cycle on this channel.
            settings.FPD.FpdAverage_ms[channel] = avg;

            // compute standard deviation. 

            // get the sum of the squares of the differences between each interval and the mean.
            double sumOfDerivationSquared = 0;
            foreach (double fpdValue in settings.FPD.FpdValues_ms[channel])
            {
                double derivation = fpdValue - avg;

                sumOfDerivationSquared = sumOfDerivationSquared + (derivation * derivation);
            }

            // return the sqrt of the above.  This is the SD
            double sd = Math.Sqrt(sumOfDerivationSquared / count);
            // Population SD, as in the other measures.
            settings.FPD.FpdSD_ms[channel] = sd;

            if (avg != 0)
            {
                settings.FPD.FpdCV_ms[channel] = 100 * (sd / avg);
            }
            else
            {
                settings.FPD.FpdCV_ms[channel] = double.NaN;    
            }

            // Compute STV

            // sum the absolute differences between successive values
            double sumOfDifferences = 0;
            double[] x = new double[(int)count];
            settings.FPD.FpdValues_ms[channel].CopyTo(x);
            
            for (int i = 0; i < x.Length - 1; i++)
            {
                sumOfDifferences += Math.Abs(x[i + 1] - x[i]);
            }

            // Divides by count, unlike the first-peak STV, which uses count - 1.
            settings.FPD.FpdSTV_ms[channel] = sumOfDifferences / (count * SQRT_OF_2);
        }

        /// <summary>
        /// Both times are measured from the first trace sample, so the difference is the duration.
        /// For example, 320 - 12 = 308 ms.
        /// </summary>
        private void UpdateFPDValues(Spike s, double LeftPeakTime_ms, double LeftSideMax_uV, double LeftSideMin_uV,
                                    double RightPeakTime_ms)
        {
            // Compute the FPD.  It's the interval between the last positive peak (LeftPeakTime) and positive
            // peak on the Right side.

            double fpdRaw = RightPeakTime_ms - LeftPeakTime_ms;
            
            settings.FPD.FpdValues_ms[s.Channel].Add(fpdRaw);
        }

        /// <summary>
        /// Same statistics as ComputeFPDMeasures, but over the first-peak amplitudes.
        /// </summary>
        private void ComputeFirstPeakMeasures(int channel)
        {
            // compute the average           
            
            double sum = 0;            
            double count = settings.FPD.FirstPeakValues_uV[channel].Count;

            if (count == 0) // to avoid div by zero
            {
                PDebug.Tag("About to div by zero.");
                return;
            }
            
            // iterate through and total the values.
            foreach (double tempDouble in settings.FPD.FirstPeakValues_uV[channel])
            {
                sum = sum + tempDouble;                
            }

            // divide by the number of elements to get the average.
            double avg = sum / count;
            settings.FPD.FirstPeakAverage_uV[channel] = avg;

            // compute standard deviation. 

            // get the sum of the squares of the differences between each interval and the mean.
            double sumOfDerivationSquared = 0;
            foreach (double peakValue in settings.FPD.FirstPeakValues_uV[channel])
            {
                double derivation = peakValue - avg;

                sumOfDerivationSquared = sumOfDerivationSquared + (derivation * derivation);
            }

            // return the sqrt of the above.  This is the SD
            double sd = Math.Sqrt(sumOfDerivationSquared / count);
            settings.FPD.FirstPeakSD_uV[channel] = sd;

            // Compute CV
            if (avg != 0)
            {
                // Percentage CV; a zero average gives NaN.
                settings.FPD.FirstPeakCV[channel] = 100 * (sd / avg);
            }
            else
            {
                settings.FPD.FirstPeakCV[channel] = double.NaN;
            }


            // Compute STV

            // sum the absolute differences between successive values
            double sumOfDifferences = 0;
            double[] x = new double[(int)count];
            settings.FPD.FirstPeakValues_uV[channel].CopyTo(x);            
            
            for (int i = 0; i < x.Length - 1; i++)
            {
                sumOfDifferences += Math.Abs(x[i + 1] - x[i]);
            }

            // Divides by count - 1. With a single value this is 0 / 0, which gives NaN.
            settings.FPD.FirstPeakSTV_uV[channel] = sumOfDifferences / ((count - 1) * SQRT_OF_2);
        }

        /// <summary>
        /// Computes the average interval and its STV, then converts each interval to beats per
        /// minute for the average, SD and CV. beatsPerMinSTV is not set here.
        /// </summary>
        private void ComputeInterspikeMeasures(int channel)
        {
            // Compute average inter spike interval. 

            int count = settings.FPD.InterspikeIntervals_ms[channel].Count;

            // On return, the previous cycle's results for this channel stay unchanged.
            if (settings.ComputeForValue_mins <= 0 || count <= 0) // to avoid divide by 0
            {
                PDebug.Tag(this, "Problem.");
                return;
            }

            double sum = 0;            
            foreach (double intervalValue in settings.FPD.InterspikeIntervals_ms[channel])
            {
                sum = sum + intervalValue;
            }

            settings.FPD.InterspikeAverages_ms[channel] = sum / count;

            // compute the standard time variability of the intervals. 

            // create a copy of the array. 
            double[] arrayOfIntervalsInMs = new double[count];
            settings.FPD.InterspikeIntervals_ms[channel].CopyTo(arrayOfIntervalsInMs, 0);            

            // sum the absolute differences between successive intervals
            double sumOfDifferences = 0;
            int numDiffsCounted = 0;

            // With a single interval the loop does not run, numDiffsCounted stays 0, and the STV
            // becomes 0 / 0.0 = NaN.
            for (int i = 0; i < arrayOfIntervalsInMs.Length - 1; i++)
            {
                sumOfDifferences += Math.Abs(arrayOfIntervalsInMs[i + 1] - arrayOfIntervalsInMs[i]);
                numDiffsCounted++;
            }                                

            // divide that sum by the number of differences
            // Multiple by 1/sqrt(2) to convert from plus/minus.
            settings.FPD.InterspikeSTV_ms[channel] = (sumOfDifferences / (numDiffsCounted * SQRT_OF_2));

            /***  Compute the beats per minute.  The spike values we have are in ms.  
             * There are 60,000 ms per minute, so we use that to convert the interval from ms to BPM. */

            double[] bpmArray = new double[count];
            
            // Converted in place: 500 ms becomes 60000 / 500 = 120 bpm. Zero intervals stay 0.
            settings.FPD.InterspikeIntervals_ms[channel].CopyTo(bpmArray);

            for (int i = 0; i < bpmArray.Length; i++)
            {
                if (bpmArray[i] != 0)
                {
                    bpmArray[i] = 60000 / bpmArray[i];
                }
            }

            // now do the math for the standard deviation of the BPMS.

            // compute the average
            sum = 0;
            foreach (double value in bpmArray)
            {
                sum += value;
            }

            // Divides by the full count, so any zero intervals left at 0 lower the average.
            double average = sum / count;
            settings.FPD.BeatsPerMinAverages[channel] = average;

            // get the sum of the squares of the differences between each interval and the mean.
            double sumOfDerivationSquared = 0;
            foreach (double value in bpmArray)
            {
                double derivation = value - average;

                sumOfDerivationSquared += derivation * derivation;
            }

            // return the sqrt of the above.  This is the standard deviation
            double BPMsd = Math.Sqrt(sumOfDerivationSquared / count);
            // Population SD of the beat rates.
            settings.FPD.BeatsPerMinSD[channel] = BPMsd;
            
            // compute the coefficient of variation.

            if (average != 0)
            {
                settings.FPD.BeatsPerMinCV[channel] = 100 * (BPMsd / average);
            }
            else
            {
                // Unlike the FPD and peak CVs, a zero average gives 0 here, not NaN.
                settings.FPD.BeatsPerMinCV[channel] = 0;
            }      
        }

        /// <summary>
        /// Adds one value chosen by the method name; for peak-to-peak, 80 - (-40) = 120. Any other
        /// name adds nothing, so this list can be shorter than the FPD list.
        /// </summary>
        private void UpdateFirstPeakValues(Spike s, double LeftPeakTime_ms, 
                                           double LeftSideMax_uV, double LeftSideMin_uV)
        {
            if (settings.FirstPeakComputeMethod == "Maximum")
            {
                settings.FPD.FirstPeakValues_uV[s.Channel].Add(LeftSideMax_uV);
            }
            else if (settings.FirstPeakComputeMethod == "Minimum")
            {
                settings.FPD.FirstPeakValues_uV[s.Channel].Add(LeftSideMin_uV);
            }
            else if (settings.FirstPeakComputeMethod == "Peak-to-peak")
            {
                settings.FPD.FirstPeakValues_uV[s.Channel].Add(LeftSideMax_uV - LeftSideMin_uV);
            }            
        }
        
        /// <summary>
        /// Splits the trace at the cursor sample for the channel's group. Left of it, it finds the
        /// highest and lowest samples; right of it, the highest sample.
        /// </summary>
        private void GetPeakTimesAndAmplitudes(Spike s, out double LeftPeakTime_ms, 
                 out double LeftSideMax_uV, out double LeftSideMin_uV, out double RightPeakTime_ms)
        {
            // find the index of the greatest left side peak
            int leftSidePosPeakIndex = 0;
            int leftSideNegPeakIndex = 0;
            int cursorIndex = GetCursorIndex(s.Channel);
                            
            // Clamped to two below the last index so that the sample after the cursor, which the
            // right-side scan reads, exists.
            if (cursorIndex >= s.Trace.YValues.Length - 1)
            {
                cursorIndex = s.Trace.YValues.Length - 2;
            }
                    
            // Both left-side searches start at sample 0, so when cursorIndex is 0 both indexes
            // stay 0.
            double leftSidePosPeakValue = s.Trace.YValues[0] * 1000;  
            double leftSideNegPeakValue = s.Trace.YValues[0] * 1000;

            // The scan stops before the cursor sample, and strict comparisons keep the earliest of
            // equal extremes.
            for (int i = 0; i < cursorIndex; i++)
            {                
                double tempPeak = s.Trace.YValues[i]*1000;
                if (tempPeak > leftSidePosPeakValue)
                {
                    leftSidePosPeakValue = tempPeak;
                    leftSidePosPeakIndex = i;
                }
                if (tempPeak < leftSideNegPeakValue)
                {
                    leftSideNegPeakValue = tempPeak;
                    leftSideNegPeakIndex = i;
                }
            }

            // get the x value of those peaks
            LeftPeakTime_ms = s.Trace.XValues[leftSidePosPeakIndex] - s.Trace.XValues[0];

            // get the amplitudes
            LeftSideMax_uV = s.Trace.YValues[leftSidePosPeakIndex] * 1000;
            // Amplitudes are read again from their indexes, with the same 1000 scaling as in the
            // scan.
            LeftSideMin_uV = s.Trace.YValues[leftSideNegPeakIndex] * 1000;

            // find the index of the greatest right side peak
            int rightSidePeakIndex = cursorIndex + 1;
            
            // Reuses this variable as the running maximum of the right side, starting at the
            // sample after the cursor.
            leftSidePosPeakValue = s.Trace.YValues[cursorIndex + 1] * 1000;
            
            for (int i = cursorIndex + 1; i < s.Trace.YValues.Length; i++)
            {
                double tempPeak = s.Trace.YValues[i] * 1000;
                if (tempPeak > leftSidePosPeakValue)
                {
                    leftSidePosPeakValue = tempPeak;
                    rightSidePeakIndex = i;
                }
            }

            // get the x value of those peaks
            RightPeakTime_ms = s.Trace.XValues[rightSidePeakIndex] - s.Trace.XValues[0];
        }

        /// <summary>
        /// Channels share a cursor in groups of eight: channel 13 is in group 1, and a 12.5 ms
        /// cursor gives index 250. The caller clamps indexes past the trace end.
        /// </summary>
        private int GetCursorIndex(int channel)
        {
            // each group of 8 channels has its own cursor position
            int group = channel / 8;
            
            // note: we assume 20 samples/ms.
            int samplesPerMs = 20;

            return (int)(settings.CursorPosition_ms[group] * samplesPerMs);
        }

        public ProtocolSettings ProtocolSettings { get { return protocol.settings; } }

        /// <summary>
        /// Only the read of the reference is locked; any use of the returned FIFO by the caller
        /// happens outside dataLock.
        /// </summary>
        public SpikeDataFifo SpikeDataFifo
        {
            get
            {
                SpikeDataFifo tempSpikesDataFifo;
                lock (dataLock)
                {
                    tempSpikesDataFifo = spikeDataFifo;
                }

                return tempSpikesDataFifo;
            }
        }

        /// <summary>
        /// The time of each spike is its XValues at index pre. Intervals join the previous block's
        /// last spike to this block's first spike, then join neighbouring spikes within the block.
        /// </summary>
        public void AddInterspikeIntervals(int channel, TypeSpikeData spikeData)
        {
            double isi = 0;   // in ms

            // get the number of spikes in this block in this channel
            int numSpikesInChannel = spikeData.SpikesInAllChannels[channel].Count;

            // Leaves the stored last-spike time alone, so the next interval measured on this
            // channel spans the empty block.
            if (numSpikesInChannel == 0)
            {
                return;
            }

            // Get the number of pts per trace.  Due to overlapping, the peak is probably not at the index, pre.
            int pre = spikeData.GetPre(channel);
           
            // if the previous block had spikes in this channel, calc the interval from the 
            // last spike of that block.
            if (lastSpikeOfPreviousBlock_ms[channel] >= 0)
            {
                // calculate the interval from the first spike of this block to the last spike
                // of the previous block.
                Spike spike;
                // Example: a last spike at 980 ms and a first spike here at 1430 ms give 450 ms.
                spike = (Spike)spikeData.SpikesInAllChannels[channel][0];
                isi = spike.Trace.XValues[pre] - lastSpikeOfPreviousBlock_ms[channel];

                AddNewISI(channel, isi);
            }

            // compute interspike interval 
            if (numSpikesInChannel >= 2)
            {
                // now compute interspikes for all spikes in this block.
                for (int i = 0; i + 1 < numSpikesInChannel; i++)
                {
                    // get time between them in ms
                    Spike s1 = (Spike)spikeData.SpikesInAllChannels[channel][i];
                    Spike s2 = (Spike)spikeData.SpikesInAllChannels[channel][i + 1];

                    isi = s2.Trace.XValues[pre] - s1.Trace.XValues[pre];
                    AddNewISI(channel, isi);                                    
                }                
            }

            // mark the last spike of this block.
            Spike lastSpike = (Spike)spikeData.SpikesInAllChannels[channel][numSpikesInChannel - 1];
            // Stored for the next block on this channel, and also for the next cycle, because the
            // cycle-end code does not reset it.
            lastSpikeOfPreviousBlock_ms[channel] = lastSpike.Trace.XValues[pre];
        }

        /// <summary>
        /// NaN intervals are dropped; any other value, including 0 or a negative one, is kept.
        /// </summary>
        void AddNewISI(int channel, double isi_ms)
        {
            // Make sure the data is valid
            if (!double.IsNaN(isi_ms))
            {               
                settings.FPD.InterspikeIntervals_ms[channel].Add(isi_ms);

                return;
            }            
        }

        /// <summary>
        /// The FIFO holds TraceDuration_ms / 500 blocks, for example 2000 → 4, or 1 when the
        /// duration is -1. A size change or new clusters empties it first.
        /// </summary>
        void UpdateSpikeBlockFIFO(ComputeFPDMeasuresSettings snapshotSettings, TypeSpikeData spikeData)
        {
            int newFifoSize;

            lock (dataLock)
            {
                if (snapshotSettings.TraceDuration_ms == -1)
                {
                    newFifoSize = 1;
                }
                else
                {
                    newFifoSize = snapshotSettings.TraceDuration_ms / 500;
                }

                if (spikeDataFifo.Size != newFifoSize || spikeData.HasNewClusters)
                {
                    spikeDataFifo.Clear();
                    spikeDataFifo.Size = newFifoSize;
                }

                // A block already in the FIFO is not added a second time.
                if (!spikeDataFifo.BlockIsInFifo(spikeData))
                {
                    // Backward blocks go to the front and forward blocks to the back, so the FIFO
                    // stays in time order; any other block type throws.
                    if (spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                    {
                        spikeDataFifo.AddToStart(spikeData);
                    }
                    else if (spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward ||
                             spikeData.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld)
                    {
                        spikeDataFifo.AddToEnd(spikeData);
                    }
                    else
                    {
                        throw PDebug.Ex(this, "Invalid block type");
                    }
                }
            }
        }

        /// <summary>
        /// Resets under dataLock and starts a new 64-channel FPDData. lastSpikeOfPreviousBlock_ms
        /// is left as it is and is rebuilt on the next first block of a trace.
        /// </summary>
        public override string InitOnStartFromStop()
        {
            lock (dataLock)
            {
                spikeData = null;
                spikeDataFifo.Clear();
                settings.FPD = new FPDData(64);                
                
                exportNow = false;                
            }

            UpdateDisplay();

            return null;
        }
            
        /// <summary>
        /// Same reset as starting; the returned null is ignored.
        /// </summary>
        public override string InitOnRecordFromStop()
        {
            InitOnStartFromStop();

            return null;
        }

        /// <summary>
        /// Same reset as starting.
        /// </summary>
        public override string InitOnStepFwdFromStop()
        {
            InitOnStartFromStop();

            return null;
        }

        /// <summary>
        /// Reads in the order SaveSettingsToStream writes: this node's block first, then the eight
        /// display nodes in row-major order. Each one reads until its own closing tag.
        /// </summary>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
                for (int row = 0; row < numRows; row++)
                {
                    for (int col = 0; col < numCols; col++)
                    {
                        DisplaySpikesNode[row, col].settings.ReadFromXml(tr);
                    }
                }                
            }
        }

        /// <summary>
        /// This order must match ReadSettingsFromXml.
        /// </summary>
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
                for (int row = 0; row < numRows; row++)
                {
                    for (int col = 0; col < numCols; col++)
                    {
                        DisplaySpikesNode[row, col].settings.SaveToStream(sw);
                    }
                }                
            }
        }

        /// <summary>
        /// Only raises the NewMarker flag; the phase name is not stored.
        /// </summary>
        public override void MarkPhase(string phaseName)
        {
            lock (ssLock)
            {
                settings.NewMarker = true;
            }
        }

        public override void UpdateDisplay()
        {
            iNodeUi.UpdateDisplay();
        }
    }

    // for computing the Field Potential Duration

    public class FPDData : ICloneable
    {
        /// <summary>
        /// Set by the constructor, and used as the length of every per-channel list and array.
        /// </summary>
        public int NumChannels { get; set;}
       
        // UNIVERSAL VALUES

        double timeStamp_mins;
        public double TimeStamp_mins
        {
            get { return timeStamp_mins; }
            set { timeStamp_mins = value; }
        }        

        double elapsedTime_mins;
        public double ElapsedTime_mins
        {
            get { return elapsedTime_mins; }
            set { elapsedTime_mins = value; }
        }        

        // set in ComputeInterspikeMeasures
        List<double>[] interspikeIntervals_ms;

        /// <summary>
        /// Result arrays are indexed by channel and start at 0 until a cycle writes them.
        /// </summary>
        double[] interspikeSTV_ms;
        double[] interspikeAverages_ms;

        double[] beatsPerMinAverages;
        double[] beatsPerMinSD;
        double[] beatsPerMinCV;
        double[] beatsPerMinSTV;

        // sets in ComputeFirstPeakMeasures
        List<double>[] firstPeakValues_uV;

        double[] firstPeakAverage_uV;
        double[] firstPeakSD_uV;
        double[] firstPeakCV;
        double[] firstPeakSTV_uV;

        // sets in ComputeFPDMeasures
        List<double>[] fpdValues_ms;
        double[] fpdAverage_ms;
        double[] fpdSD_ms;
        double[] fpdCV_ms;
        double[] fpdSTV_ms;

        // sets in ComputeCFPDMeasures
        List<double>[] cfpdValues_ms;
        double[] cfpdAverage_ms;
        double[] cfpdSD_ms;
        double[] cfpdCV_ms;
        double[] cfpdSTV_ms;

        /// <summary>
        /// Allocates an empty list and a zeroed result slot for each channel in every group.
        /// </summary>
        public FPDData(int numChannels)
        {
            NumChannels = numChannels;

            interspikeIntervals_ms = new List<double>[numChannels];
            for (int i = 0; i < numChannels; i++)
            {
                interspikeIntervals_ms[i] = new List<double>();
            }                       
                      
            interspikeSTV_ms = new double[numChannels];
            interspikeAverages_ms = new double[numChannels];

            beatsPerMinAverages = new double[numChannels];
            beatsPerMinSD = new double[numChannels];
            beatsPerMinCV = new double[numChannels];
            beatsPerMinSTV = new double[numChannels];

            firstPeakValues_uV = new List<double>[numChannels];
            for (int i = 0; i < numChannels; i++)
            {
                firstPeakValues_uV[i] = new List<double>();
            }                        

            firstPeakAverage_uV = new double[numChannels];
            firstPeakSD_uV = new double[numChannels];
            firstPeakCV = new double[numChannels];
            firstPeakSTV_uV = new double[numChannels];

            fpdValues_ms = new List<double>[numChannels];
            for (int i = 0; i < numChannels; i++)
            {
                fpdValues_ms[i] = new List<double>();
            }            

            fpdAverage_ms = new double[numChannels];
            fpdSD_ms = new double[numChannels];
            fpdCV_ms = new double[numChannels];
            fpdSTV_ms = new double[numChannels];

            cfpdValues_ms = new List<double>[numChannels];
            for (int i = 0; i < numChannels; i++)
            {
                cfpdValues_ms[i] = new List<double>();
            }  
            cfpdAverage_ms = new double[numChannels];
            cfpdSD_ms = new double[numChannels];
            cfpdCV_ms = new double[numChannels];
            cfpdSTV_ms = new double[numChannels];
        }

        /// <summary>
        /// Starts from a fresh instance of the same size, copies the two times, and then replaces
        /// its lists and arrays.
        /// </summary>
        public object Clone()
        {
            FPDData data = new FPDData(NumChannels);
            
            data.elapsedTime_mins = this.elapsedTime_mins;
            data.timeStamp_mins = this.timeStamp_mins;

            data.interspikeIntervals_ms = new List<double>[NumChannels];
            for (int i = 0; i < NumChannels; i++)
            {
                // The per-channel lists are the same objects as in this instance, so adding to or
                // clearing one shows in both.
                data.interspikeIntervals_ms[i] = this.interspikeIntervals_ms[i];
            }

            // Result arrays are copied, so later cycles do not change the clone's results.
            data.interspikeSTV_ms = (double[])this.interspikeSTV_ms.Clone();
            data.interspikeAverages_ms = (double[])this.interspikeAverages_ms.Clone();

            data.beatsPerMinAverages = (double[])this.beatsPerMinAverages.Clone();
            data.beatsPerMinSD = (double[])this.beatsPerMinSD.Clone();
            data.beatsPerMinCV = (double[])this.beatsPerMinCV.Clone();
            data.beatsPerMinSTV = (double[])this.beatsPerMinSTV.Clone();

            data.firstPeakValues_uV = new List<double>[NumChannels];
            for (int i = 0; i < NumChannels; i++)
            {
                data.firstPeakValues_uV[i] = this.firstPeakValues_uV[i];
            }

            data.firstPeakAverage_uV = (double[])this.firstPeakAverage_uV.Clone();
            data.firstPeakSD_uV = (double[])this.firstPeakSD_uV.Clone();
            data.firstPeakCV = (double[])this.firstPeakCV.Clone();
            data.firstPeakSTV_uV = (double[])this.firstPeakSTV_uV.Clone();

            data.fpdValues_ms = new List<double>[NumChannels];
            for (int i = 0; i < NumChannels; i++)
            {
                data.fpdValues_ms[i] = this.fpdValues_ms[i];
            }

            data.fpdAverage_ms = (double[])this.fpdAverage_ms.Clone();
            data.fpdSD_ms = (double[])this.fpdSD_ms.Clone();
            data.fpdCV_ms = (double[])this.fpdCV_ms.Clone();
            data.fpdSTV_ms = (double[])this.fpdSTV_ms.Clone();

            data.cfpdValues_ms = new List<double>[NumChannels];
            for (int i = 0; i < NumChannels; i++)
            {
                data.cfpdValues_ms[i] = this.cfpdValues_ms[i];
            }

            data.cfpdAverage_ms = (double[])this.cfpdAverage_ms.Clone();
            data.cfpdSD_ms = (double[])this.cfpdSD_ms.Clone();
            data.cfpdCV_ms = (double[])this.cfpdCV_ms.Clone();
            data.cfpdSTV_ms = (double[])this.cfpdSTV_ms.Clone();

            return data;
        }

        public void ClearAll()
        {
        }

        // brcfpd
        public double[] CfpdAverage_ms
        {
            get {return cfpdAverage_ms;}
        }
        public double[] CfpdSD_ms
        {
            get { return cfpdSD_ms; }
        }
        public double[] CfpdCV_ms
        {
            get { return cfpdCV_ms; }
        }
        public double[] CfpdSTV_ms
        {
            get { return cfpdSTV_ms; }
        }
        // fpd
        public List<double>[] FpdValues_ms
        {
            // Returns the live array, so the node adds to and clears these lists directly through
            // this getter.
            get { return fpdValues_ms; }
        }
        public double[] FpdAverage_ms
        {
            get { return fpdAverage_ms; }
        }
        public double[] FpdSD_ms
        {
            get { return fpdSD_ms; }
        }
        public double[] FpdCV_ms
        {
            get { return fpdCV_ms; }
        }
        public double[] FpdSTV_ms
        {
            get { return fpdSTV_ms; }
        }
        // first peak
        public List<double>[] FirstPeakValues_uV
        {
            get { return firstPeakValues_uV; }
        }
        public double[] FirstPeakAverage_uV
        {
            get { return firstPeakAverage_uV; }
        }
        public double[] FirstPeakSD_uV
        {
            get { return firstPeakSD_uV; }
        }
        public double[] FirstPeakCV
        {
            get { return firstPeakCV; }
        }
        public double[] FirstPeakSTV_uV
        {
            get { return firstPeakSTV_uV; }
        }
        // interspike
        public double[] InterspikeAverages_ms
        {
            get { return interspikeAverages_ms; }
        }
        public double[] InterspikeSTV_ms
        {
            get { return interspikeSTV_ms; }
        }        
        public List<double>[] InterspikeIntervals_ms
        {
            get { return interspikeIntervals_ms; }
        }
        // bpm
        public double[] BeatsPerMinAverages
        {
            get { return beatsPerMinAverages; }
        }
        public double[] BeatsPerMinSD
        {
            get { return beatsPerMinSD; }
        }
        public double[] BeatsPerMinCV
        {
            get { return beatsPerMinCV; }
        }
        public double[] BeatsPerMinSTV
        {
            get { return beatsPerMinSTV; }
        }
    }
}
