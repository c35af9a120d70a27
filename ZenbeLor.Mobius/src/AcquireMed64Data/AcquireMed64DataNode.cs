/*
 * Acquires 64 channels at a fixed 20 kHz from two DAQmx devices, drives stimulation outputs per
 * trace, and sends the samples downstream as data packets. DataAcqEntryPoint runs on its own
 * thread: it sets up paired read and write tasks, loops over traces and inter-trace waits, and
 * writes blocks of up to 10000 samples per channel into a FileBasedFifo, which may also save them
 * to disk. AsyncMainLoop drains that FIFO through ProcessOneBlock, which adds timing and
 * stimulation metadata. The two sides share DaqMode, daqActive and the display counters.
 * InitFromStop validates settings and opens the FIFO before starting the thread; a pause stops the
 * thread but keeps the FIFO open.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;
using NationalInstruments.Analysis;
using NationalInstruments.Analysis.Dsp;
using NationalInstruments.Analysis.Dsp.Filters;
using NationalInstruments.Analysis.Math;
using NationalInstruments.DAQmx;

namespace ZenbeLor.Mobius.AcquireMed64Data
{
    public class AcquireMed64DataNode : BaseAsyncProducerNode
    {
        #region definitions

        /// <summary>
        /// Durations below this make InitFromStop fail; at 20 kHz, 10 ms is 200 samples per
        /// channel.
        /// </summary>
        private const double minDuration_ms = 10; // Minimum non-zero trace duration.
        /// <summary>
        /// Lower bound on the trace interval when more than one trace is requested; MarkPhase also
        /// uses it to choose where a marker goes.
        /// </summary>
        private const double minDelay_ms = 500; // Minimum delay between block starts.
        /// <summary>
        /// Two devices with 32 inputs each; InitFromStop scans this many entries of
        /// ActiveChannels_cpy for a selected channel.
        /// </summary>
        private const int nChannels = 64;

        // Used by worker to let it know what to do.
        private enum DaqModeEnum
        {
            Abort,
            /// <summary>
            /// Checked after every block, after every trace and during the inter-trace wait. During
            /// a pause the current trace is still read to its end; otherwise RequestAbort cuts it
            /// short, and no further trace starts.
            /// </summary>
            Stop,
            Continuous,
            SingleStep
        }

        #endregion definitions

        #region Member Variables

        /// <summary>
        /// Guards settings, snapshotSettings and DoingInterval. Being public, it lets other code
        /// hold the same lock while editing settings.
        /// </summary>
        public object ssLock = new object();
        /// <summary>
        /// Live settings that may change while running. The acquisition thread reads
        /// snapshotSettings instead, and ProcessOneBlock clones these once per block.
        /// </summary>
        public AcquireMed64DataSettings settings = new AcquireMed64DataSettings(); // Protected via ssLock.
        /// <summary>
        /// Cloned from settings at each StartDataAcq, so the acquisition thread sees one consistent
        /// set for a whole run, including after a resume from pause.
        /// </summary>
        private AcquireMed64DataSettings snapshotSettings; // Protected via ssLock.

        /// <summary>
        /// The short name has no base directory and is carried in each block's DataBlockInfo; the
        /// long name is the full path used to open the FIFO and to name the saved workflows and
        /// hash.
        /// </summary>
        private string shortDataFilename = String.Empty;
        private string longDataFilename = String.Empty;
        private Thread asyncDataAcqThread;
        /// <summary>
        /// Written by the Init and stop paths and by AsyncMainLoop, and polled by the acquisition
        /// thread; access it only through DaqMode.
        /// </summary>
        private DaqModeEnum daqMode; // Protected via <polling>.
        /// <summary>
        /// Created once in the constructor, opened per run in InitFromStop and closed on stop or
        /// exit. It hands blocks from the acquisition thread to AsyncMainLoop.
        /// </summary>
        private FileBasedFifo fbFifo;
        /// <summary>
        /// Set when the files are named, then reset to the moment trace 0 starts; block times are
        /// measured from it.
        /// </summary>
        private DateTime sessionStartTime;

        /// <summary>
        /// Guards nTotalPoints and the four counters returned by the public display properties.
        /// </summary>
        private object lockDisplay = new object();
        /// <summary>
        /// The acq counters track the trace being read from hardware, the out counters the block
        /// last sent downstream; they differ while the FIFO holds a backlog.
        /// </summary>
        private long acqNumRemainingPoints;
        private int acqNumTrace;
        private long outNumRemainingPoints;
        private int outNumTrace;
        /// <summary>
        /// Samples per channel in one trace, e.g. 250 ms gives 5000.
        /// </summary>
        private long nTotalPoints;
        /// <summary>
        /// First trace of the acquisition loop: 0 when starting from stop, lastTraceNumber + 1 when
        /// resuming from pause.
        /// </summary>
        private int initialTraceNumber;
        public object polling = new object();
        /// <summary>
        /// True from StartDataAcq until the acquisition thread finishes; AsyncMainLoop keeps
        /// draining the FIFO while this is set or blocks remain.
        /// </summary>
        private bool daqActive;
        private TimeSpan sleepCorrection = TimeSpan.Zero;
        /// <summary>
        /// -1 until a trace completes; a resume from pause starts at the trace after it.
        /// </summary>
        private int lastTraceNumber = -1;
        private Daq daq = new Daq();
        /// <summary>
        /// Set in InitFromStop and passed unchanged to the FIFO header and to every DataBlockInfo.
        /// </summary>
        private double conversionFactor = 1.0;
        /// <summary>
        /// Position and length of the block last sent, kept for MarkPhase.
        /// </summary>
        private double currentTraceStartTime_ms;
        private int currentBlock;
        private int currentTrace;
        private double currentTraceDuration_ms;

        /// <summary>
        /// -1 means no stimulation step. AdvanceIndices sets both values per trace, and they are
        /// written into every block.
        /// </summary>
        private int stimLoopIndex = -1;
        private int stimStepIndex = -1;

        #endregion Member Variables

        #region Constructor

        public AcquireMed64DataNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            // The FIFO lives as long as the node; each run from stop reopens it.
            fbFifo = new FileBasedFifo();
            CreateAsyncThread();
        }

        #endregion Constructor

        #region Properties

        public ProtocolSettings ProtocolSettings
        {
            get {
                return protocol.settings;
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Pushes the current low-cut value to the DAQ under ssLock; InitFromStop applies it again
        /// on every start from stop.
        /// </summary>
        public void SetLowCutFilter()
        {
            lock (ssLock)
            {
                daq.SetLowCutFilter(settings.LowCutFilter_Hz);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The polling lock serialises access between the control side and the acquisition thread.
        /// The thread reads the mode only at block and trace boundaries and during the inter-trace
        /// wait, so a change takes effect there.
        /// </summary>
        private DaqModeEnum DaqMode
        {
            get
            {
                lock (polling)
                    return daqMode;
            }

            set
            {
                lock (polling)
                    daqMode = value;
            }
        }

        #endregion Private Methods

        #region Public Events

        /// <summary>
        /// Both events are raised on the acquisition thread. StopRequested fires at most once per
        /// run, when Stop is seen during a pause; StopExecuted fires after the tasks are disposed.
        /// </summary>
        public event EventHandler StopRequested;
        public event EventHandler StopExecuted;

        private void FireStopRequested()
        {
            if (StopRequested != null)
                StopRequested(this, EventArgs.Empty);
        }

        private void FireStopExecuted()
        {
            if (StopExecuted != null)
                StopExecuted(this, EventArgs.Empty);
        }

        #endregion Public Events

        #region Public Properties/Methods

        /// <summary>
        /// Each getter takes lockDisplay, so a 64-bit count written by the acquisition thread is
        /// never read half-written.
        /// </summary>
        public long AcqNumRemainingPoints
        {
            get
            {
                lock (lockDisplay)
                    return acqNumRemainingPoints;
            }
        }

        public int AcqNumTrace
        {
            get
            {
                lock (lockDisplay)
                    return acqNumTrace;
            }
        }

        public long OutNumRemainingPoints
        {
            get
            {
                lock (lockDisplay)
                    return outNumRemainingPoints;
            }
        }

        public int OutNumTrace
        {
            get
            {
                lock (lockDisplay)
                    return outNumTrace;
            }
        }

        /// <summary>
        /// Initialization that occurs when step forward button triggered.
        /// </summary>
        /// <returns>null if OK otherwise error message string.</returns>
        public override string InitOnStepFwdFromStop()
        {
            // The mode must be set before InitFromStop, since StartDataAcq launches the thread
            // that polls it.
            DaqMode = DaqModeEnum.SingleStep;
            return InitFromStop();
        }

        /// <summary>
        /// Initialization that occurs when Run or Record is clicked by the user.
        /// This method can be overriden.
        /// </summary>
        /// <returns>null if OK otherwise error message string.</returns>
        public override string InitOnStartFromStop()
        {
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        public override string InitOnRecordFromStop()
        {
            // Record also runs Continuous; whether data reach disk is decided inside InitFromStop
            // from protocol.settings.OutputEnabled.
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        /// <summary>
        /// Called when run or record has been clicked, or a datafile is loaded from the stop state.
        /// </summary>
        /// <returns>null if OK otherwise error message string.</returns>
        private string InitFromStop()
        {
            // Reset so a fresh run carries no stimulation step until AdvanceIndices assigns one.
            stimLoopIndex = -1;
            stimStepIndex = -1;

            // Card detection is repeated only while cards are missing; a non-null message ends the
            // start before any settings are read.
            if (!daq.DaqCardsPresent)
            {
                String daqCheck;
                daqCheck = daq.CheckForDaqCards();
                if (daqCheck != null)
                {
                    return daqCheck;
                }
            }

            lock (ssLock)
            {
                // the process of data collection, queueing, and reading is contingent on at least one DAQ channel being selected
                bool selectedChannelExists = false;
                bool[] tempSelectedChannels = settings.ActiveChannels_cpy;
                for (int i = 0; i < nChannels; i++)
                {
                    if (tempSelectedChannels[i])
                    {
                        selectedChannelExists = true;
                        break;
                    }
                }

                if (!selectedChannelExists)
                {
                    return "No channels selected";
                }

                // The checks run in this order and the first failure is returned. The interval
                // rules apply only to more than one trace, e.g. 3 traces of 400 ms need an
                // interval of at least 500 ms and above 400 ms.
                if(settings.DurationTotalMilliseconds < minDuration_ms) {
                    return "Trace duration is less than " + minDuration_ms + " ms";
                }

                if(settings.NumTraces>1 && settings.IntervalTotalMilliseconds < minDelay_ms)
                {
                    return "Trace interval must be greater than or equal to " + minDelay_ms + " ms";
                }

                if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds <= settings.DurationTotalMilliseconds)
                {
                    return "Trace interval must be greater than the trace duration";
                }

                daq.SetLowCutFilter(settings.LowCutFilter_Hz);

                bool outputEnabled;
                // Output needs both the protocol switch and this node's EnableStorageAcquireNode;
                // with either off, the FIFO is opened without a file.
                lock (protocol.settings) { outputEnabled = protocol.settings.OutputEnabled; }
                // Honor the pathway filter that enables the storage node only when the
                // experiment configuration includes it.
                if (outputEnabled && !settings.EnableStorageAcquireNode) outputEnabled = false;

                sessionStartTime = DateTime.Now;
                lock (protocol.settings)
                {
                    // Both names use the same start time, modifier and modat extension; only the
                    // long one includes the base directory.
                    shortDataFilename = StringAids.GenerateDataFileName(string.Empty, sessionStartTime, settings.FilenameModifier, "modat");
                    longDataFilename = StringAids.GenerateDataFileName(protocol.settings.BaseDirectory, sessionStartTime, settings.FilenameModifier, "modat");
                }

                // Sampling rate hard-coded in several places.
                double voltageScaleFactor;
                voltageScaleFactor = 1000.0; // MED64: the units for voltage data are in microvolts
                // Scales the voltage range by Magic.MaxShort; the same factor goes to the FIFO
                // header and to every block's DataBlockInfo.
                conversionFactor = settings.DaqVoltageRange_V / Magic.MaxShort;
                string errmsg;
                errmsg = fbFifo.Open(outputEnabled ? longDataFilename : null  // fully-qualified paths
                    , outputEnabled                       // Save to disk?
                    , MaxSamplesPerChannel           // maxSamplesPerChannel
                    , settings.NumTraces             // nMaximumTraces
                    , settings.NumBlocksPerTrace     // nMaximumBlocksPerTrace
                    , 20000                          // all MED64 DAQ polling rates are fixed at 20 kHz (50 usec inter-sample interval)
                    , settings.DurationTotalMilliseconds                      // trace duration in ms
                    , settings.DaqVoltageRange_V     // daq voltage in volts
                    , voltageScaleFactor             // voltage scale factor in microvolts
                    , conversionFactor
                    , settings.ActiveChannels_cpy    // Data channels
                    , sessionStartTime               // the assigned value becomes the DataFileHeader's SessionStartDate
                );
                // On an error the message is returned before the trace counters are reset and
                // before any thread starts.
                if (errmsg != null)
                {
                    return errmsg;
                }
                // A start from stop always begins at trace 0 with no completed trace.
                initialTraceNumber = 0;
                lastTraceNumber = -1;
            }

            // Reached only when every check passed and the FIFO opened.
            StartDataAcq();

            return null;
        }

        /// <summary>
        /// Largest number of samples per channel in one read and one FIFO block: 10000 samples is
        /// 500 ms at 20 kHz.
        /// </summary>
        int MaxSamplesPerChannel
        {
            get
            {
                return 10000;
            }
        }

        private void InitFromPause()
        {
            // Resumes without reopening the FIFO or repeating the checks, e.g. a pause after trace
            // 4 continues at trace 5.
            initialTraceNumber = lastTraceNumber + 1;
            StartDataAcq();

        }

        public override void InitOnStartFromPause()
        {
            DaqMode = DaqModeEnum.Continuous;
            InitFromPause();
        }

        public override void InitOnStepFwdFromPause()
        {
            DaqMode = DaqModeEnum.SingleStep;
            InitFromPause();
        }

        protected override void CleanupOnPause()
        {
            // Pause only stops the thread; the FIFO stays open so the resumed run keeps writing
            // into it.
            StopDataAcq();
        }

        protected override void CleanupOnStop()
        {
            // The thread must finish before the FIFO closes, since it writes into it. A StopPacket
            // then tells downstream nodes the run has ended.
            StopDataAcq();
            fbFifo.Close();

            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.StopPacket));

            lock (protocol.settings)
            {
                // The acquisition workflow is saved whenever output is on. The analysis workflow
                // and hash are saved only when the storage node is enabled, and the hash is also
                // skipped when DoNotSaveHash is set. All names derive from longDataFilename.
                if (protocol.settings.OutputEnabled)
                {
                    string dataFilename = StringAids.GenerateFileName(longDataFilename, protocol.settings.WorkflowBaseName, null, null, null, null, "acquisition", null, "moflo");
                    protocol.SaveToFile(dataFilename);
                        
                    string analysisDataFilename = StringAids.GenerateFileName(longDataFilename, protocol.settings.WorkflowBaseName, null, null, null, "1", "analysis", null, "moflo");
                    if (settings.EnableStorageAcquireNode)
                        protocol.SaveAnalysisWorkflow(longDataFilename, settings.ActiveChannels_cpy, settings.NumTraces, settings.DurationTotalMilliseconds, analysisDataFilename);
                    if (settings.EnableStorageAcquireNode && !protocol.DoNotSaveHash)
                    {
                        FileHashing.SaveHashCodeFile(longDataFilename);
                    }
                }
            }
        }

        protected override void CleanupOnExit()
        {
            // Same teardown as stop, but it sends an ExitPacket and saves no files.
            StopDataAcq();
            fbFifo.Close();
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.ExitPacket));
        }

        void StartDataAcq()
        {
            lock (ssLock)
            {
                // The snapshot is taken before the thread starts, so the thread never sees a
                // partial clone.
                snapshotSettings = (AcquireMed64DataSettings)settings.Clone();
            }

            asyncDataAcqThread = new System.Threading.Thread(new ThreadStart(DataAcqEntryPoint));
            asyncDataAcqThread.Priority = ThreadPriority.AboveNormal;
            // Set before Start so a consumer loop checking it does not exit before the first block
            // arrives.
            daqActive = true;
            asyncDataAcqThread.Start();

            // Waits in 100 ms steps until the thread runs or has already ended, so the caller
            // returns only after acquisition has begun.
            while (!asyncDataAcqThread.IsAlive && (asyncDataAcqThread.ThreadState & System.Threading.ThreadState.Stopped) == 0)
                Thread.Sleep(100);
        }

        void StopDataAcq()
        {
            DaqMode = DaqModeEnum.Stop;

            // Blocks the caller until the acquisition thread exits; when no thread was ever
            // created, only the mode changes.
            while (asyncDataAcqThread != null && asyncDataAcqThread.IsAlive)
                Thread.Sleep(100);

        }

        /// <summary>
        /// Takes one block from the FIFO, attaches metadata, sends it downstream, and updates the
        /// outgoing counters. AsyncMainLoop calls it only when a block is ready.
        /// </summary>
        void ProcessOneBlock()
        {
            AcquireMed64DataSettings mySettings;
            lock (ssLock)
            {
                mySettings = (AcquireMed64DataSettings)settings.Clone();
            }

            NativeDataFileBlock ndfb = fbFifo.ReadBlock();

            // Here we define the time durations and intervals.
            double blockDuration_ms = ndfb.NumSamples * (0.05); // 20kHz sampling

            DateTime startTime = sessionStartTime;

            int numTraces;
            int numBlocksPerTrace;
            // Trace and block counts come from the live settings rather than from mySettings.
            lock (ssLock)
            {
                numTraces = settings.NumTraces;
                numBlocksPerTrace = settings.NumBlocksPerTrace;
            }
            // Trace length is the block count times this block's length, e.g. 3 blocks of 10000
            // samples at 0.05 ms give 1500 ms.
            double traceDuration_ms = numBlocksPerTrace * blockDuration_ms;
            // Marked ForwardNew. The last trace number is NumTraces - 1, and the file name is the
            // short one without directory.
            DataBlockInfo dti = new DataBlockInfo(
                ndfb.BlockNumber,
                ndfb.TraceNumber,
                numTraces - 1, // last trace number
                shortDataFilename, 
                startTime,
                ndfb.BlockStartOffset,
                ndfb.TraceStartOffset,
                ndfb.IsLastBlockOfTrace,
                ndfb.IsFirstBlockOfTrace,
                DataBlockInfo.BlockType.ForwardNew,
                mySettings.ActiveChannels_cpy,
                20000,                         // MED64 DAQ polling is fixed at 20kHz
                blockDuration_ms,              // block duration in ms is calculated
                mySettings.DurationTotalMilliseconds,                     // in ms
                ndfb.StimulationLoop,
                ndfb.StimulationStep,
                numTraces,
                numBlocksPerTrace,
                traceDuration_ms,
                Magic.AmplifierTypes.original,
                1000.0,       // scale factor: voltage units in microvolts
                conversionFactor
            );

            // Insert time scale here.
            const double timestep = 0.05;
            // X positions in ms: sample i sits at i * 0.05 plus the block's start offset, e.g.
            // sample 3 of a block at 500 ms is 500.15.
            double[] xar = new double[ndfb.NumSamples];
            double blockOffsetms = ndfb.BlockStartOffset.TotalMilliseconds;
            for (int i = 0; i < ndfb.NumSamples; i++)
                xar[i] = i * timestep + blockOffsetms;

            TypeMed64Data med64Data = new TypeMed64Data(
                xar, // PrimaryData.XPositions
                ndfb.Data,
                mySettings.DaqVoltageRange_V,
                dti
            );

            // Remembered for MarkPhase; the start is BlockStartOffset plus TraceStartOffset of
            // this block.
            currentTraceStartTime_ms = ndfb.BlockStartOffset.TotalMilliseconds + ndfb.TraceStartOffset.TotalMilliseconds;
            currentBlock = ndfb.BlockNumber;
            currentTrace = ndfb.TraceNumber;
            currentTraceDuration_ms = dti.TraceDuration_ms;

            // Send it on its way.
            FirePacketReady(new DataPacketEventArgs(med64Data));

            // outNumRemainingPoints restarts at nTotalPoints on a trace's first block and then
            // drops by each block's size, e.g. 24000 samples in blocks of 10000, 10000 and 4000
            // give 14000, 4000, 0.
            lock (lockDisplay)
            {
                outNumTrace = ndfb.TraceNumber;

                if (ndfb.IsFirstBlockOfTrace)
                    outNumRemainingPoints = nTotalPoints;
                outNumRemainingPoints -= ndfb.NumSamples;
            }

            iNodeUi.UpdateDisplay();

            // Stop if last trace gone.
            if (mySettings.NumTraces - 1 == ndfb.TraceNumber && ndfb.IsLastBlockOfTrace)
            {
                // Once the final block of trace NumTraces - 1 has been sent, the node asks to stop
                // itself.
                RequestStop();
            }
        }

        /// <summary>
        /// The main function that gets data out of the fifo/file and passes it down the pipe
        /// </summary>
        protected override void AsyncMainLoop()
        {
            // Continues after acquisition ends until the FIFO is empty, so blocks still queued
            // when the thread finishes are still sent.
            while (daqActive || fbFifo.HasBlockReady)
            {
                if (fbFifo.HasBlockReady)
                    ProcessOneBlock();

                // Sleeps only while the producer may still add blocks; once it has finished, the
                // loop exits as soon as the FIFO is empty.
                if (daqActive && !fbFifo.HasBlockReady)
                    Thread.Sleep(100);

                // Pause, Stop and Exit all become DaqModeEnum.Stop; the acquisition thread then
                // decides whether to finish the current trace or abort it.
                switch (AsyncExecFlags)
                {
                    case AsyncExecFlagsEnum.Pause:
                    case AsyncExecFlagsEnum.Stop:
                    case AsyncExecFlagsEnum.Exit:
                        DaqMode = DaqModeEnum.Stop;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the fields for which step is running.
        /// These fields will be reset to -1 if no step is enabled.
        /// </summary>
        /// <param name="snapshotSettings"></param>
        private void IncrementStimIndex(AcquireMed64DataSettings snapshotSettings)
        {
            // Walks the eight step slots circularly from the current index. The loop count rises
            // when the search wraps to an equal or lower slot, or starts from -1. E.g. with
            // enabled steps 1, 4 and 6 and current 6, the next step is 1, and since 1 <= 6 the
            // loop index increases. With no enabled step, both indices become -1.
            int initialStepIndex = stimStepIndex;
            // iterate until a new index is found that is enabled
            for (int i = 0, srcStepIndex = stimStepIndex; i < 8; i++)
            {
                srcStepIndex = (srcStepIndex + 1) % 8;
                if (snapshotSettings.stimulation.GetStimStep_ref(srcStepIndex).Enabled)
                {
                    stimStepIndex = srcStepIndex;
                    // to increment the loop index, the new step must have wrapped around to or below its initial value, or there was no initial step
                    if (stimStepIndex <= initialStepIndex || initialStepIndex == -1)
                    {
                        stimLoopIndex++;
                    }
                    return;
                }
            }
            // we've examined all indices and none are enabled
            stimLoopIndex = -1;
            stimStepIndex = -1;
        }

        /// <summary>
        /// Determines if stimStepIndex is the last index of the enabled steps.
        /// </summary>
        /// <param name="snapshotSettings"></param>
        /// <returns>true if no later step is enabled.</returns>
        public bool IsLastStepIndex(AcquireMed64DataSettings snapshotSettings)
        {
            // no steps are being used, so the index is not and has not been changed
            if (stimStepIndex == -1)
            {
                return true;
            }

            // A current step that is no longer enabled counts as last. Otherwise the result is
            // true only when no higher slot is enabled, e.g. enabled 1, 4 and 6 with current 4
            // gives false, and with current 6 gives true.
            if (!snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).Enabled)
            {
                return true;
            }

            // see if any steps higher in the sequence are enabled
            for (int srcStepIndex = stimStepIndex + 1; srcStepIndex < 8; srcStepIndex++)
            {
                if (snapshotSettings.stimulation.GetStimStep_ref(srcStepIndex).Enabled)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Initialize both indices.
        /// </summary>
        /// <param name="snapshotSettings"></param>
        /// <param name="traceNumber"></param>
        /// <param name="stimStepIndex"></param>
        /// <param name="stimLoopIndex"></param>
        /// <returns>true if an enabled step was found.</returns>
        private bool AdvanceIndices(AcquireMed64DataSettings snapshotSettings, int traceNumber, out int stimStepIndex, out int stimLoopIndex)
        {
            // Maps a trace number straight to a step and loop without state from earlier traces,
            // so a resumed run lands on the same step as an uninterrupted one. With enabled steps
            // 1, 4 and 6, trace 7 gives loop 7 / 3 = 2 and remainder 1, the second enabled step,
            // 4.
            int stepsEnabled = 0;
            for (int i = 0; i < 8; i++)
            {
                if (snapshotSettings.stimulation.GetStimStep_ref(i).Enabled) stepsEnabled++;
            }

            // exit if no steps are enabled (this should not occur)
            if (stepsEnabled == 0)
            {
                // With no enabled slot, both outputs are -1 and the caller gets false.
                stimStepIndex = -1;
                stimLoopIndex = -1;
                return false;
            }

            stimLoopIndex = traceNumber / stepsEnabled;

            int count = traceNumber % stepsEnabled;
            // find the count-th enabled step index
            for (int i = 0; i < 8; i++)
            {
                if (snapshotSettings.stimulation.GetStimStep_ref(i).Enabled)
                {
                    // The remainder counts down once per enabled slot, so remainder 0 picks the
                    // first enabled slot.
                    count--;
                    if (count < 0)
                    {
                        stimStepIndex = i;
                        return true;
                    }
                }
            }
            stimStepIndex = -1;
            return false;
        }

        /// <summary>
        /// After this fires, daqActive is set false and we fire a StopExecuted.
        /// </summary>
        private void DataAcqEntryPoint()
        {
            daqActive = true;

            // Trace length in samples per channel, e.g. 1200 ms becomes 24000; every read loop and
            // both remaining-points counters start from it.
            lock (lockDisplay)
                nTotalPoints = (long)(snapshotSettings.DurationTotalMilliseconds / 1000.0 * 20000.0);

            int maxPtsPerChannel = MaxSamplesPerChannel;
            double rangeVolts = snapshotSettings.DaqVoltageRange_V;
            // Inputs use a symmetric range of plus and minus DaqVoltageRange_V.
            double rangeMinVolts = -rangeVolts;

            daq.SetAnalogOutputGain();

            // Declared outside the try so finally can dispose whichever tasks were created before
            // a failure.
            Task readTask1 = null, readTask2 = null;
            Task writeTask1 = null, writeTask2 = null;
            try
            {
                readTask1 = new Task("aiTask1");
                readTask2 = new Task("aiTask2");
                writeTask1 = new Task("aoTask1");
                writeTask2 = new Task("aoTask2");

                // Configure inputs.
                readTask1.AIChannels.CreateVoltageChannel("Dev1/ai0:7, Dev1/ai16:23, Dev1/ai32:39, Dev1/ai48:55", "", AITerminalConfiguration.Differential, rangeMinVolts, rangeVolts, AIVoltageUnits.Volts);
                // Each device contributes 32 differential inputs in four groups of eight, 64 in
                // total to match nChannels. Both arrays are handed to the FIFO together per block.
                readTask2.AIChannels.CreateVoltageChannel("Dev2/ai0:7, Dev2/ai16:23, Dev2/ai32:39, Dev2/ai48:55", "", AITerminalConfiguration.Differential, rangeMinVolts, rangeVolts, AIVoltageUnits.Volts);

                // Two output channels per device at plus or minus 10 V carry the stimulation
                // waveform and its mirror.
                writeTask1.AOChannels.CreateVoltageChannel("Dev1/ao0:1", "", -10.0, 10.0, AOVoltageUnits.Volts);
                writeTask2.AOChannels.CreateVoltageChannel("Dev2/ao0:1", "", -10.0, 10.0, AOVoltageUnits.Volts);

                readTask1.Timing.ConfigureSampleClock("", 20000.0, SampleClockActiveEdge.Falling, SampleQuantityMode.ContinuousSamples);
                // Dev2's input and both output tasks use Dev1's input sample clock, so all samples
                // share the same 20 kHz tick.
                readTask2.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", 20000.0, SampleClockActiveEdge.Falling, SampleQuantityMode.ContinuousSamples);

                // Default finite buffer of 10 samples (0.5 ms); each trace sets its own length
                // later.
                writeTask1.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", 20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, 10);
                writeTask2.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", 20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, 10);

                readTask1.Control(TaskAction.Verify);
                readTask2.Control(TaskAction.Verify);
                writeTask1.Control(TaskAction.Verify);
                writeTask2.Control(TaskAction.Verify);

                // Set these after verification.
                readTask2.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger("/Dev1/ai/StartTrigger", DigitalEdgeStartTriggerEdge.Rising);
                // Dev2's input and both outputs wait for Dev1's input start trigger, which is why
                // readTask1 starts last in each trace.
                writeTask1.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger("/Dev1/ai/StartTrigger", DigitalEdgeStartTriggerEdge.Rising);
                writeTask2.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger("/Dev1/ai/StartTrigger", DigitalEdgeStartTriggerEdge.Rising);

                // Set up readers / writers.
                AnalogMultiChannelReader reader1 = new AnalogMultiChannelReader(readTask1.Stream);
                AnalogMultiChannelReader reader2 = new AnalogMultiChannelReader(readTask2.Stream);

                AnalogMultiChannelWriter writer1 = new AnalogMultiChannelWriter(writeTask1.Stream);
                AnalogMultiChannelWriter writer2 = new AnalogMultiChannelWriter(writeTask2.Stream);

                // Anchor for the inter-trace schedule; it is overwritten when the first trace of
                // this run starts.
                DateTime startRecordingTime = DateTime.Now;

                // Local copy of the mode, refreshed at block and trace boundaries.
                DaqModeEnum tempDaqMode = DaqMode;
                // Makes StopRequested fire at most once per run, although Stop is seen after every
                // later block.
                bool onePhaseNotice = false;

                // Counts up from initialTraceNumber; the last-trace test after each trace ends it
                // at trace NumTraces - 1.
                for (int traceIndex = initialTraceNumber; traceIndex < initialTraceNumber + snapshotSettings.NumTraces; traceIndex++)
                {
                    // Stimulation indices depend only on the trace number, so they are recomputed
                    // at every trace start.
                    AdvanceIndices(snapshotSettings, traceIndex, out stimStepIndex, out stimLoopIndex);
                    if (tempDaqMode == DaqModeEnum.Abort)
                        break;

                    bool isFirstBlockOfTrace = true;
                    bool isLastBlockOfTrace = false;

                    // Determine the longest output across all channels and write data to DAQ.
                    StimStep myStimStep = snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex);
                    // maxLength stays -1 when no step is returned, and the outputs then use the
                    // fixed 10-sample buffer.
                    int maxLength = -1;
                    if (myStimStep != null)
                    {
                        maxLength = myStimStep.GetMaxLength();
                        // Continuous output repeats the buffer until the task is stopped;
                        // otherwise exactly maxLength + 1 samples are generated.
                        if (myStimStep.ContinuousOutput)
                        {
                            writeTask1.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", 20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.ContinuousSamples);
                            writeTask2.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", 20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.ContinuousSamples);
                        }
                        else
                        {
                            writeTask1.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", 20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, maxLength + 1);
                            writeTask2.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", 20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, maxLength + 1);
                        }
                    }
                    else
                    {
                        // empty stim utilizes a fixed number of points, so no stim write will occur for 0.5 ms
                        writeTask1.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", 20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, 10);
                        writeTask2.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", 20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, 10);
                    }
                    // Verify sample clocks are configured properly for later versions.
                    writeTask1.Control(TaskAction.Verify);
                    writeTask2.Control(TaskAction.Verify);

                    // Zero 2 x 10 arrays serve when there is no step; with a step, GetDaqWaveforms
                    // replaces both, built from maxLength and the loop index.
                    double[,] myWaveForms = new double[2, 10];                    
                    double[,] myWaveFormsMirror = new double[2,10];
                    if (myStimStep != null)
                    {
                        snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).GetDaqWaveforms(out myWaveForms, out myWaveFormsMirror, maxLength, stimLoopIndex);
                    }

                    // Dev1 gets the waveform and Dev2 its mirror; the data are written before the
                    // tasks start, with auto-start off.
                    writer1.WriteMultiSample(false, myWaveForms);
                    writer2.WriteMultiSample(false, myWaveFormsMirror);

                    // The triggered tasks start first so they are armed; readTask1 starts last,
                    // and its start trigger and sample clock set all four running together.
                    writeTask1.Start();
                    writeTask2.Start();
                    readTask2.Start();
                    readTask1.Start();

                    lock (lockDisplay)
                    {
                        acqNumTrace = traceIndex;
                        acqNumRemainingPoints = nTotalPoints;
                    }

                    // time between the start of the first step each iteration - regardless of whether duration is 0 
                    double traceStartOffset_ms = 0.0;

                    // Trace 0 re-anchors the session clock at the real acquisition start and
                    // records it in the FIFO. Later traces measure their start from it, e.g. 3.2 s
                    // after trace 0 gives 3200 ms.
                    if (traceIndex == 0)
                    {
                        sessionStartTime = DateTime.Now;
                        fbFifo.WriteSessionStartTime(sessionStartTime);
                    }

                    TimeSpan sessionStartTimeSpan = (traceIndex == 0) ? TimeSpan.Zero : DateTime.Now - sessionStartTime;
                    double sessionStartTime_ms = sessionStartTimeSpan.TotalMilliseconds;

                    // Set only at this run's first trace. Trace 0 reuses the session time and a
                    // resumed run uses the current time, so the schedule restarts after a pause.
                    if (traceIndex == initialTraceNumber)
                        startRecordingTime = (traceIndex == 0) ? sessionStartTime : DateTime.Now;

                    tempDaqMode = DaqMode;

                    // Reads one block per pass until the trace's samples are used up or an abort
                    // is requested.
                    while (!isLastBlockOfTrace && !AbortRequested)
                    {
                        // Reads at most MaxSamplesPerChannel per pass, e.g. 24000 samples become
                        // 10000, 10000 and 4000. Each read waits until that many samples per
                        // channel have arrived.
                        int postReadTrim = (int)(acqNumRemainingPoints > maxPtsPerChannel ? maxPtsPerChannel : acqNumRemainingPoints);

                        double[,] data1 = reader1.ReadMultiSample(postReadTrim);
                        double[,] data2 = reader2.ReadMultiSample(postReadTrim);
                        lock (lockDisplay)
                            acqNumRemainingPoints -= postReadTrim;

                        // The block that brings the count to zero is flagged last, so the FIFO and
                        // ProcessOneBlock see the trace end.
                        if (acqNumRemainingPoints <= 0)
                            isLastBlockOfTrace = true;

                        fbFifo.WriteBlock(data1, data2, postReadTrim, snapshotSettings.DaqVoltageRange_V, traceIndex, 
                            sessionStartTime_ms, traceStartOffset_ms, isFirstBlockOfTrace, isLastBlockOfTrace,
                            snapshotSettings.NumTraces, 20000, snapshotSettings.DaqVoltageRange_V, snapshotSettings.ActiveChannels_cpy, sessionStartTime
                            , stimLoopIndex, stimStepIndex);
                        PDebug.Tag(this, string.Format("stimLoopIndex: {0}, stimStepIndex: {1}", stimLoopIndex, stimStepIndex));

                        isFirstBlockOfTrace = false;
                        // Offset of the next block within the trace at 0.05 ms per sample, e.g.
                        // 500 ms more after 10000 samples.
                        traceStartOffset_ms += postReadTrim * 0.05;
                        tempDaqMode = DaqMode;

                        // A Stop during a pause lets the trace finish and fires StopRequested
                        // once. Any other Stop calls RequestAbort, which ends this loop through
                        // AbortRequested.
                        if (!onePhaseNotice && tempDaqMode == DaqModeEnum.Stop)
                        {
                            if (asyncExecFlags == AsyncExecFlagsEnum.Pause)
                            {
                                FireStopRequested();
                                onePhaseNotice = true;
                            }
                            else
                            {
                                RequestAbort();
                            }
                        }
                    }

                    // Stop reading.
                    readTask1.Stop();
                    readTask2.Stop();

                    // Stop writing.
                    writeTask1.Stop();
                    writeTask2.Stop();

                    // Send zero if continuous.
                    if (myStimStep != null && myStimStep.ContinuousOutput)
                    {
                        // A stopped output holds its last value, so after a continuous step four
                        // zero samples are sent on the task's own clock with no start trigger and
                        // waited out. The shared start trigger is then restored for the next
                        // trace.
                        writeTask1.Timing.ConfigureSampleClock(null, 20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, 4);
                        writeTask2.Timing.ConfigureSampleClock(null, 20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, 4);

                        writeTask1.Triggers.StartTrigger.ConfigureNone();
                        writeTask2.Triggers.StartTrigger.ConfigureNone();

                        writer1.WriteMultiSample(false, new double[2, 4]);
                        writer2.WriteMultiSample(false, new double[2, 4]);

                        writeTask1.Control(TaskAction.Verify);
                        writeTask2.Control(TaskAction.Verify);

                        writeTask1.Start();
                        writeTask2.Start();

                        writeTask1.WaitUntilDone();
                        writeTask2.WaitUntilDone();

                        writeTask1.Stop();
                        writeTask2.Stop();

                        writeTask1.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger("/Dev1/ai/StartTrigger", DigitalEdgeStartTriggerEdge.Rising);
                        writeTask2.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger("/Dev1/ai/StartTrigger", DigitalEdgeStartTriggerEdge.Rising);
                    }

                    // Recorded before any early exit, so a resume starts at the following trace.
                    lastTraceNumber = traceIndex;
                    tempDaqMode = DaqMode;

                    // Stop early if requested, aborted, or on the last trace.
                    if (tempDaqMode == DaqModeEnum.Stop || traceIndex == settings.NumTraces - 1 || AbortRequested)
                        break;

                    // Wait in very short intervals until we're into the inter-trace interval we require.
                    // We need the outer loop however to account for possible threadstate/mode change.

                    // A snapshot of these is taken for consistency over entire inter-trace interval, and to permit delayed reads of values.
                    int intervalMilliseconds = (int)(1000 * (snapshotSettings.IntervalEverySeconds - ((int)snapshotSettings.IntervalEverySeconds)));
                    // Fractional seconds become milliseconds, e.g. 2.75 s gives 2 s and 750 ms;
                    // hours, minutes and seconds form one TimeSpan. The duration is built the same
                    // way.
                    TimeSpan intervalTimeSpan = new TimeSpan(0, snapshotSettings.IntervalEveryHours, snapshotSettings.IntervalEveryMinutes, (int)snapshotSettings.IntervalEverySeconds, intervalMilliseconds);

                    int durationMilliseconds = (int)(1000 * (snapshotSettings.DurationSeconds - ((int)snapshotSettings.DurationSeconds)));
                    TimeSpan durationTimeSpan = new TimeSpan(0, snapshotSettings.DurationHours, snapshotSettings.DurationMinutes, (int)snapshotSettings.DurationSeconds, durationMilliseconds);

                    // If the duration is longer than the interval, the interval is padded by the duration.
                    if (durationTimeSpan > intervalTimeSpan)
                        intervalTimeSpan += durationTimeSpan;

                    // When the duration exceeds the interval, their sum is used, e.g. 3 s and 2 s
                    // give 5 s. Deadlines count from startRecordingTime, e.g. a 1 s interval after
                    // relative trace 3 waits until 4 s after the run began, so a late trace does
                    // not push later ones back.
                    int traceRelativeIndex = traceIndex - initialTraceNumber;
                    TimeSpan goalTimeSpan = TimeSpan.FromMilliseconds((traceRelativeIndex + 1) * intervalTimeSpan.TotalMilliseconds);

                    while (!AbortRequested)
                    {
                        // DoingInterval stays raised under ssLock for the whole wait and is
                        // cleared after it.
                        lock (ssLock)
                            settings.DoingInterval = true;

                        if (tempDaqMode == DaqModeEnum.Stop)
                            break;

                        TimeSpan elapsedTime = DateTime.Now - startRecordingTime;
                        if (elapsedTime >= goalTimeSpan)
                            break;

                        TimeSpan shortTimeSpan = goalTimeSpan - elapsedTime;
                        double shortMilliSeconds = shortTimeSpan.TotalMilliseconds;

                        // Sleeps at most 200 ms so a Stop is noticed within that time; the last
                        // sleep is only the remaining time.
                        Thread.Sleep((int)((shortMilliSeconds < 200) ? shortMilliSeconds : 200));

                        tempDaqMode = DaqMode;
                    }

                    lock (ssLock)
                        settings.DoingInterval = false;

                    PDebug.Tag(this, "End inter-trace interval.");

                    tempDaqMode = DaqMode;
                    if (tempDaqMode == DaqModeEnum.Stop)
                        break;
                }
            }
            catch (DaqException deDaq)
            {
                // DAQmx errors show their code and message. Both handlers request a stop instead
                // of rethrowing, so control continues to the lines after finally.
                string description = string.Format("Error: {0}, Message: {1}, Data: {2}", deDaq.Error, deDaq.Message, deDaq.Data);
                iNodeUi.WarningMessageBox("DAQ operation failed\n" + description);
                RequestStop();
            }
            catch (Exception e)
            {
                iNodeUi.WarningMessageBox("DAQ operation failed");
                PDebug.Ex(this, string.Format("DAQ failed: {0}, Message {1}", e.ToString(), e.Message));
                RequestStop();
            }
            finally
            {
                // Disposes only the tasks that were created; this runs on normal end, on a break
                // and on an exception.
                if (readTask1 != null) readTask1.Dispose();
                if (readTask2 != null) readTask2.Dispose();
                if (writeTask1 != null) writeTask1.Dispose();
                if (writeTask2 != null) writeTask2.Dispose();
            }

            // Cleared only after the tasks are disposed; AsyncMainLoop then drains any remaining
            // blocks, and StopExecuted fires on this thread.
            daqActive = false;
            FireStopExecuted();
        }

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                // Serialising under ssLock keeps the written settings consistent with concurrent
                // edits that hold the same lock.
                settings.SaveToStream(sw);
            }
        }

        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }

        /// <summary>
        /// Called from the UI thread when a "record seal" button has been depressed or a " record penalty test" key has been hit.
        /// Inserts a phase marker at the end of the current trace if it is shorter than the minimum delay,
        /// otherwise 550 ms after the start of the current trace.
        /// </summary>
        /// <param name="phaseName"></param>
        public override void MarkPhase(string phaseName)
        {
            double phaseMarkerTime_s;
            PhaseMarkers.PhaseMarker pmk;

            lock (ssLock)
            {
                // For a trace under 500 ms the marker goes at its end, otherwise 550 ms after its
                // start, in seconds. E.g. with a start of 2000 ms, a 300 ms trace gives 2.3 s and
                // a 1000 ms trace gives 2.55 s.
                phaseMarkerTime_s = (currentTraceDuration_ms < minDelay_ms) ? (currentTraceStartTime_ms + currentTraceDuration_ms) / 1000 : (currentTraceStartTime_ms + 550) / 1000;


                pmk = new PhaseMarkers.PhaseMarker(phaseMarkerTime_s, currentBlock, currentTrace, phaseName);

                // The marker is inserted into the protocol's list while ssLock is still held.
                protocol.PhaseMarkersList.Insert(pmk);
            }
        }

        #endregion Private Methods
    }
}
