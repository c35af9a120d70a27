/*
 * Keeps a first-in, first-out queue of data blocks on disk, backed by a NativeDataFile whose
 * blocks are addressed by integer slot numbers. Open must run first because it creates the file
 * object that the writes and reads use, and Close releases that file and resets all slot
 * bookkeeping. Each write takes a recycled slot if one is free, otherwise a new slot, and records
 * the slot in write order. Reads return blocks in that same order. In non-permanent mode, each
 * slot that is read becomes free for the next write. Every queue access is serialised with
 * lock(this).
 */
using System;
using System.Collections.Generic;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class FileBasedFifo
    {
        /// <summary>
        /// Slots that hold written but not yet read blocks, in write order. ReadBlock always takes
        /// from the head, so output order follows write order, not slot number.
        /// </summary>
        Queue<int> writenLocations;
        /// <summary>
        /// Slots freed by ReadBlock when not permanent. Writers take from here before allocating a
        /// new slot.
        /// </summary>
        Queue<int> vacatedLocations;

        NativeDataFile dataFile;
        /// <summary>
        /// Next slot that has never been used. It only grows until Close resets it to 0.
        /// </summary>
        int nWrittenBlocks;

        /// <summary>
        /// Set by Open. When true, ReadBlock never recycles a slot, so each block keeps its own
        /// place in the file and new writes always extend it.
        /// </summary>
        bool permanent;



        public FileBasedFifo()
        {
            writenLocations = new Queue<int>();
            vacatedLocations = new Queue<int>();
        }

        public void WriteBlock(double[,] data1, double[,] data2, int samplesPerChannel, double expectedInputVoltageMax_V, int traceNumber, double traceOffset_ms, double blockOffset_ms, bool isFirstBlockOfTrace, bool isLastBlockOfTrace, int numTraces, double samplingFreq_Hz, double daqVoltageRange_V, bool[] activeChannels, DateTime sessionStartTime, int stimulationLoop, int stimulationStep)
        {
            lock (this)
            {
                int blockLocation;
                // Recycled slots win over new ones. For example, writing A, B and C uses slots 0,
                // 1 and 2; after one read frees slot 0, the next write D goes into slot 0 but is
                // queued after C.
                if (vacatedLocations.Count > 0)
                {
                    blockLocation = vacatedLocations.Dequeue();
                }
                else
                {
                    blockLocation = nWrittenBlocks++;
                }
                dataFile.WriteBlock(blockLocation,
                    data1, data2, samplesPerChannel, expectedInputVoltageMax_V, traceNumber, traceOffset_ms, blockOffset_ms, 
                    isFirstBlockOfTrace, isLastBlockOfTrace, numTraces, samplingFreq_Hz, daqVoltageRange_V, activeChannels, sessionStartTime, stimulationLoop, stimulationStep);
                writenLocations.Enqueue(blockLocation);
            }
        }


        /// <summary>
        /// Converts a [sample, channel] matrix into the two [channel, sample] halves that the first
        /// overload takes, scaling by the pre-amp gain, and then stores it the same way.
        /// </summary>
        public void WriteBlock(double[,] dataMatrix, int samplesPerChannel, double expectedInputVoltageMax_V, int traceNumber, double traceOffset_ms, double blockOffset_ms, bool isFirstBlockOfTrace, bool isLastBlockOfTrace, int numTraces, double samplingFreq_Hz, double daqVoltageRange_V, bool[] activeChannels, DateTime sessionStartTime, int stimulationLoop, int stimulationStep, double preAmpGain)
        {
            lock (this)
            {
                int blockLocation;
                if (vacatedLocations.Count > 0)
                {
                    blockLocation = vacatedLocations.Dequeue();
                }
                else
                {
                    blockLocation = nWrittenBlocks++;
                }

                // The divisor is 1000 / preAmpGain, so each value is multiplied by preAmpGain /
                // 1000. With a gain of 10 the divisor is 100, and 0.5 becomes 0.005. A gain of
                // zero or less leaves the divisor at 1000.
                double conversionFactor_1_By_uV = 1000.0;
                if (preAmpGain > 0.0)
                {
                    conversionFactor_1_By_uV /= preAmpGain;
                }

                // The first half of the columns goes to data1 and the second half to data2. With
                // an odd column count, integer division drops the last column (65 columns give 32
                // per half).
                int channelGroupSize = dataMatrix.GetLength(1) / 2;
                int nRows = dataMatrix.GetLength(0);

                double[,] data1 = new double[channelGroupSize, nRows];
                double[,] data2 = new double[channelGroupSize, nRows];

                for (int i = 0; i < channelGroupSize; i++)
                {
                    // Only the first samplesPerChannel rows are copied, and the rest of each row
                    // stays zero. samplesPerChannel larger than the matrix row count indexes past
                    // the array.
                    for (int r = 0; r < samplesPerChannel; r++)
                    {
                        data1[i, r] = dataMatrix[r, i] / conversionFactor_1_By_uV;
                    }
                }
                for (int i = 0; i < channelGroupSize; i++)
                {
                    for (int r = 0; r < samplesPerChannel; r++)
                    {
                        data2[i, r] = dataMatrix[r, i + channelGroupSize] / conversionFactor_1_By_uV;
                    }
                }



                dataFile.WriteBlock(blockLocation,
                    data1, data2, samplesPerChannel, expectedInputVoltageMax_V, traceNumber, traceOffset_ms, blockOffset_ms,
                    isFirstBlockOfTrace, isLastBlockOfTrace, numTraces, samplingFreq_Hz, daqVoltageRange_V, activeChannels, sessionStartTime, stimulationLoop, stimulationStep);
                writenLocations.Enqueue(blockLocation);
            }
        }

        public void Clear()
        {
            lock (this)
            {
                // Draining through ReadBlock discards every pending block. In non-permanent mode
                // it also returns their slots to vacatedLocations for reuse.
                while (writenLocations.Count > 0)
                {
                    ReadBlock();
                }
            }
        }

        public NativeDataFileBlock ReadBlock()
        {
            lock (this)
            {
                if (writenLocations.Count == 0)
                {
                    // An empty queue is reported as null rather than by throwing, so callers can
                    // poll with HasBlockReady or test the result.
                    PDebug.Tag(this, "FIFO file is empty");
                    return null;
                }

                int blockLocation = writenLocations.Dequeue();
                NativeDataFileBlock block = dataFile.ReadBlock(blockLocation);
                // Only in non-permanent mode does the slot become reusable. The block has already
                // been read, so overwriting it later cannot affect the returned object.
                if (!permanent)
                {
                    vacatedLocations.Enqueue(blockLocation);
                }
                return block;
            }
        }

        public bool HasBlockReady
        {
            get
            {
                lock (this)
                {
                    return writenLocations.Count > 0;
                }
            }
        }

        /// <summary>
        /// Must be called before any WriteBlock, ReadBlock or WriteSessionStartTime, because it
        /// creates dataFile. It returns whatever string OpenReadWrite returns. It does not reset
        /// the slot queues, which only Close does.
        /// </summary>
        public string Open(string filenameData, bool permanent, int maxSamplesPerChannel, int numTraces, int numBlocksPerTrace, double samplingFreq_Hz, double traceDuration_ms, double daqVoltageRange_V, double preAmpGain, double conversionFactor, bool[] activeChannels, DateTime sessionStartTime)
        {
            this.permanent = permanent;
            dataFile = new NativeDataFile();
            return dataFile.OpenReadWrite(filenameData, permanent, maxSamplesPerChannel, numTraces, numBlocksPerTrace, samplingFreq_Hz, traceDuration_ms, daqVoltageRange_V, preAmpGain, conversionFactor, activeChannels, sessionStartTime);
        }

        public void Close()
        {
            if (dataFile != null)
            {
                dataFile.Close();
            }
            // After Close, dataFile is null, so the writers and readers fail until Open is called
            // again. The slot numbering restarts at 0.
            dataFile = null;
            lock (this)
            {
                this.writenLocations.Clear();
                this.vacatedLocations.Clear();
                nWrittenBlocks = 0;
            }
        }

        public void WriteSessionStartTime(DateTime sessionStartTime)
        {
            // Unlike the other members, this one checks explicitly for a missing file and raises a
            // PDebug exception.
            if (dataFile == null)
            {
                throw PDebug.Ex(this, "The data file reference is null");
            }

            dataFile.WriteSessionStartTime(sessionStartTime);
        }
    }
}
