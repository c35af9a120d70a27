/*
 * Queues data blocks in one file opened through NativeDataFile and hands them back in the order
 * they were written. Each block occupies a numbered slot. A write takes a slot freed by an earlier
 * read if there is one, and otherwise a new slot past the last one; a separate queue keeps the
 * order of writes. Open must come before any write or read, and Close drops all queued positions.
 * Writing, reading, clearing and HasBlockReady lock on the instance, so a writer thread and a
 * reader thread can share one FIFO.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// This is a thread-safe (assuming th underlying File I/O service is thread-safe).  It uses
    /// a single file, with pointers to specific locations.
    /// 
    /// FIFO allows to write a block (specific location if not removed, otherwise a "random" location) and then read a
    /// block from the oldest written locaiton.
    /// </summary>
    public class FileBasedFifo
    {
        NativeDataFile dataFile;

        /// <summary>
        /// When true, slots are never reused, so every written block keeps its own place in the
        /// file.
        /// </summary>
        bool permanent;

        /// <summary>
        /// Counts the slots handed out so far; the next new slot takes this number.
        /// </summary>
        int nWrittenBlocks;

        /// <summary>
        /// Slots that hold unread blocks, oldest first.
        /// </summary>
        Queue<int> writenLocations;
        /// <summary>
        /// Slots already read and free for reuse. This queue is filled only when permanent is
        /// false.
        /// </summary>
        Queue<int> vacatedLocations;

        public FileBasedFifo()
        {
            writenLocations = new Queue<int>();
            vacatedLocations = new Queue<int>();
        }

        public void WriteBlock(double[,] data1, double[,] data2, int samplesPerChannel, double expectedInputVoltageMax_V, int traceNumber, double traceOffset_ms, double blockOffset_ms, bool isFirstBlockOfTrace, bool isLastBlockOfTrace, int numTraces, double samplingFreq_Hz, double daqVoltageRange_V, bool[] activeChannels, DateTime sessionStartTime, int stimulationLoop, int stimulationStep)
        {
            lock (this)
            {
                // Example: writes fill slots 0, 1 and 2, and a read frees slot 0. The next write
                // reuses slot 0 but is queued behind 1 and 2, so read order still follows write
                // order.
                int locationIndex;
                if (vacatedLocations.Count > 0)
                    locationIndex = vacatedLocations.Dequeue();
                else
                    locationIndex = nWrittenBlocks++;

                dataFile.WriteBlock(locationIndex, data1, data2, samplesPerChannel, expectedInputVoltageMax_V, traceNumber, traceOffset_ms, blockOffset_ms, isFirstBlockOfTrace, isLastBlockOfTrace, numTraces, samplingFreq_Hz, daqVoltageRange_V, activeChannels, sessionStartTime, stimulationLoop, stimulationStep);

                writenLocations.Enqueue(locationIndex);
            }
        }

        public void Clear()
        {
            lock (this)
            {
                // Reads and discards every pending block, which also returns their slots for
                // reuse. ReadBlock can take the lock again because Monitor locks are re-entrant
                // for the same thread.
                while (writenLocations.Count > 0)
                    ReadBlock();
            }
        }

        public NativeDataFileBlock ReadBlock()
        {
            lock (this)
            {
                if (writenLocations.Count == 0)
                {
                    PDebug.Tag(this, "FIFO file is empty");
                    // An empty FIFO returns null rather than throwing, so callers check
                    // HasBlockReady or test the result for null.
                    return null;
                }

                // we know that something is in the queue
                int locationIndex = writenLocations.Dequeue();

                NativeDataFileBlock block = dataFile.ReadBlock(locationIndex);

                if (!permanent)
                    vacatedLocations.Enqueue(locationIndex);

                return block;
            }
        }

        public bool HasBlockReady
        {
        	get 
            {
                lock (this)
                    return writenLocations.Count > 0;
            }
        }

        /// <summary>
        /// opens for read and write
        /// </summary>
        /// <param name="filenameData"></param>
        /// <param name="permanent"></param>
        /// <param name="maxSamplesPerChannel"></param>
        /// <param name="numTraces"></param>
        /// <param name="numBlocksPerTrace"></param>
        /// <param name="samplingFreq_Hz"></param>
        /// <param name="traceDuration_ms"></param>
        /// <param name="daqVoltageRange_V"></param>
        /// <param name="preAmpGain"></param>
        /// <param name="conversionFactor"></param>
        /// <param name="activeChannels"></param>
        /// <param name="sessionStartTime"></param>
        /// <returns></returns>
        public string Open(string filenameData, bool permanent, int maxSamplesPerChannel, int numTraces, int numBlocksPerTrace, double samplingFreq_Hz, double traceDuration_ms, double daqVoltageRange_V, double preAmpGain, double conversionFactor, bool[] activeChannels, DateTime sessionStartTime)
        {
            // permanent is stored here so that ReadBlock knows whether to recycle slots. The
            // string returned by OpenReadWrite is passed on unchanged.
            this.permanent = permanent;

            dataFile = new NativeDataFile();
            return dataFile.OpenReadWrite(filenameData, permanent, maxSamplesPerChannel, numTraces,numBlocksPerTrace, samplingFreq_Hz, traceDuration_ms, daqVoltageRange_V, preAmpGain, conversionFactor, activeChannels, sessionStartTime);
        }

        public void Close()
        {
            // The file is closed outside the lock. The queues and the slot counter are then reset,
            // so a later Open starts again at slot 0.
            if (dataFile != null)
                dataFile.Close();

            dataFile = null;

            lock (this)
            {
                writenLocations.Clear();
                vacatedLocations.Clear();
                nWrittenBlocks = 0;
            }
        }

        public void WriteSessionStartTime(DateTime sessionStartTime)
        {
            if (dataFile == null)
                throw PDebug.Ex(this, "The data file reference is null");

            dataFile.WriteSessionStartTime(sessionStartTime);
        }
    }
}
