/*
 * Runs a 64-channel, 20 kHz two-device analog acquisition as a producer node in a protocol
 * workflow, with no stimulation output beyond zero-filled analog-out buffers. Start, record or
 * step-forward validates settings, opens a file-based FIFO and starts a high-priority acquisition
 * thread. That thread reads trace after trace in blocks of up to 10000 samples per channel, writes
 * each block into the FIFO, and waits out the inter-trace interval. AsyncMainLoop drains the FIFO
 * block by block, turns each block into a data packet and keeps the display counters current. The
 * two threads coordinate through DaqMode (guarded by polling), the daqActive flag and the base
 * class abort/stop requests; settings are guarded by ssLock and counters by lockDisplay.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;
using NationalInstruments.Analysis.Dsp.Filters;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;
using System.Diagnostics;
using System.Windows.Forms;
using static ZenbeLor.Mobius.Logic.PhaseMarkers;
using static ZenbeLor.Mobius.Logic.Magic;

namespace ZenbeLor.Mobius.NoStimAcquireMed64Data
{
    /// <summary>
    /// Producer node: the acquisition thread fills fbFifo, and AsyncMainLoop empties it into
    /// packets; pause keeps the FIFO open, while stop or exit closes it and sends a control packet.
    /// </summary>
    public class NoStimAcquireMed64DataNode : BaseAsyncProducerNode
    {
        #region Constants

        // Need to set the minimum duration to 10ms, so that the worker thread can
        // do its thing and react to stop requests:
        const double minDuration_ms = 10.0;
        /// <summary>
        /// Lower bound for the inter-trace interval when more than one trace is requested;
        /// MarkPhase also uses it as the cutoff between short and long traces.
        /// </summary>
        const double minDelay_ms = 500.0;
        /// <summary>
        /// Matches the input channel lists below: 32 channels on each of the two devices.
        /// </summary>
        const int nChannels = 64;

        #endregion
        #region Constructor

        /// <summary>
        /// The FIFO is created before the async thread is set up, because both threads use fbFifo
        /// and neither checks it for null.
        /// </summary>
        public NoStimAcquireMed64DataNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            fbFifo = new FileBasedFifo();
            CreateAsyncThread();
        }

        #endregion
        #region Synchronization

        /// <summary>
        /// Guards settings, which the UI thread writes and the acquisition and drain threads read
        /// or clone.
        /// </summary>
        public object ssLock = new object(); // Guarantee atomic operations on shared memory objects
        /// <summary>
        /// Clone taken in StartDataAcq; the acquisition thread reads it without locking, so edits
        /// made during a run do not change its trace count, duration, range or interval.
        /// </summary>
        NoStimAcquireMed64DataSettings snapshotSettings;

        #endregion
        #region Member variables

        private Thread asyncDataAcqThread;
        private DaqModeEnum daqMode;

        /// <summary>
        /// Live settings; read them under ssLock, since the UI can change them while a run is in
        /// progress.
        /// </summary>
        public NoStimAcquireMed64DataSettings settings = new NoStimAcquireMed64DataSettings();
        /// <summary>
        /// Lock for daqMode alone, so the mode can be set or polled without contending for ssLock.
        /// </summary>
        public object polling = new object();

        /// <summary>
        /// The short name is built with an empty base directory and goes into each DataBlockInfo;
        /// the long name includes the protocol base directory and is where the FIFO, protocol file
        /// and hash are saved.
        /// </summary>
        private string shortDataFilename = string.Empty;
        private string longDataFilename = string.Empty;

        private FileBasedFifo fbFifo;

        private DateTime sessionStartTime;

        private object lockDisplay = new object();
        /// <summary>
        /// Samples still to read in the current trace, counted down by the acquisition thread; the
        /// "out" pair below counts down as blocks are drained.
        /// </summary>
        private long acqNumRemainingPoints;
        private int acqNumTrace;
        private long outNumRemainingPoints;
        private int outNumTrace;
        /// <summary>
        /// Samples per channel in one trace, computed when the acquisition thread starts.
        /// </summary>
        private long nTotalPoints;

        /// <summary>
        /// Subtracted from each computed interval wait; it keeps its zero value in this code.
        /// </summary>
        private TimeSpan sleepCorrection = TimeSpan.Zero;
        /// <summary>
        /// First trace number of the current acquire: 0 after a stop, or the trace after
        /// lastTraceNumber after a pause.
        /// </summary>
        private int initialTraceNumber;
        /// <summary>
        /// -1 means no trace has finished yet, so resuming from pause starts at trace 0.
        /// </summary>
        private int lastTraceNumber = -1;

        private Daq daq = new Daq();
        /// <summary>
        /// Volts per raw count (range divided by Magic.MaxShort); set in InitFromStop and passed to
        /// both the FIFO and each DataBlockInfo.
        /// </summary>
        private double conversionFactor = 1.0;
        public event EventHandler StopRequested;
        public event EventHandler StopExecuted;

        // Data acq thread sets this member to notify the async manager thread that
        // the data acq has stopped on its own:
        private bool daqActive;

        /// <summary>
        /// Takes ssLock itself; InitFromStop calls it while already holding ssLock, which is fine
        /// because Monitor locks are re-entrant.
        /// </summary>
        public void SetLowCutFilter()
        {
            lock (ssLock)
            {
                daq.SetLowCutFilter(settings.LowCutFilter_Hz);
            }
        }

        public Protocol Protocol
        {
            get { return protocol; }
        }

        /// <summary>
        /// The acquisition thread polls this value while other threads set it to Stop, so both
        /// sides go through the polling lock.
        /// </summary>
        private DaqModeEnum DaqMode
        {
            get { lock (polling) { return daqMode; } }
            set { lock (polling) { daqMode = value; } }
        }

        /// <summary>
        /// Invoked directly, so handlers run on the acquisition thread, not the UI thread.
        /// </summary>
        private void FireStopRequested()
        {
            if (StopRequested != null)
            {
                StopRequested(this, EventArgs.Empty);
            }
        }

        private void FireStopExecuted()
        {
            if (StopExecuted != null)
            {
                StopExecuted(this, EventArgs.Empty);
            }
        }

        #endregion
        #region Export parameters

        public long AcqNumRemainingPoints
        {
            get { lock (lockDisplay) { return acqNumRemainingPoints; } }
        }

        public int AcqNumTrace
        {
            get { lock (lockDisplay) { return acqNumTrace; } }
        }

        public long OutNumRemainingPoints
        {
            get { lock (lockDisplay) { return outNumRemainingPoints; } }
        }

        public int OutNumTrace
        {
            get { lock (lockDisplay) { return outNumTrace; } }
        }

        #endregion
        #region Initialize & cleanup

        /// <summary>
        /// Step-forward selects SingleStep; the acquisition loop only compares the mode against
        /// Stop and Abort.
        /// </summary>
        public override string InitOnStepFwdFromStop()
        {
            DaqMode = DaqModeEnum.SingleStep;
            return InitFromStop();
        }

        public override string InitOnRecordFromStop()
        {
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        public override string InitOnStartFromStop()
        {
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        /// <summary>
        /// Returns null on success or a message giving why the start was refused; the card check,
        /// filter update, filename generation and FIFO open all happen before the worker thread
        /// starts.
        /// </summary>
        private string InitFromStop()
        {
            if (!daq.DaqCardsPresent)
            {
                // Card detection is retried only while cards are not yet known to be present; a
                // non-null result aborts the start.
                string reasonFail = daq.CheckForDaqCards();
                if (reasonFail != null)
                {
                    return reasonFail;
                }
            }

            lock (ssLock)
            {
                // Make sure at least one channel is selected:
                bool foundOne = false;
                // Uses the ActiveChannels_cpy array, which must hold at least nChannels entries;
                // scanning stops at the first enabled channel.
                bool[] channelEnables = settings.ActiveChannels_cpy;

                for (int c = 0; c < nChannels; c++)
                {
                    if (channelEnables[c])
                    {
                        foundOne = true;
                        break;
                    }
                }

                if (!foundOne)
                {
                    return "No channels selected";
                }

                // If no intertrace interval, enforce duration not too short:
                if (settings.DurationTotalMilliseconds < minDuration_ms)
                {
                    // For example, a 5 ms duration is refused, because the worker must get a
                    // chance to see stop requests between blocks.
                    return "Trace duration is less than " + minDuration_ms + " ms";
                }

                // If more than one trace, enforce interval not too short:
                if ((settings.NumTraces > 1) && (settings.IntervalTotalMilliseconds < minDelay_ms))
                {
                    // Interval rules apply only when NumTraces > 1; a single trace may have any
                    // interval.
                    return "Trace interval must be greater than or equal to " + minDelay_ms + " ms";
                }

                // If more than one trace, enforce interval not too short:
                if ((settings.NumTraces > 1) && (settings.IntervalTotalMilliseconds <= settings.DurationTotalMilliseconds))
                {
                    // For example, 3 traces with a 1000 ms duration and an 800 ms interval pass
                    // the 500 ms check but are refused here.
                    return "Trace interval must be greater than the trace duration";
                }

                // Update the HP filter:
                SetLowCutFilter();

                bool mustSaveToFile;
                lock (protocol.settings)
                {
                    // protocol.settings is locked on its own, while ssLock is already held, so
                    // anything that takes these two locks in the other order can deadlock.
                    mustSaveToFile = protocol.settings.OutputEnabled;
                }

                // If the node is disabled, don't bother saving anything:
                if (mustSaveToFile && !settings.EnableStorageAcquireNode)
                {
                    // Output is written only when both the protocol output switch and the node's
                    // storage switch are on.
                    mustSaveToFile = false;
                }

                // Provisional start time used for the file names; the acquisition thread resets
                // sessionStartTime when trace 0 actually starts.
                sessionStartTime = DateTime.Now;

                lock (protocol.settings)
                {
                    shortDataFilename = StringAids.GenerateDataFileName(string.Empty,
                        sessionStartTime, settings.Filename, "modat");
                    longDataFilename = StringAids.GenerateDataFileName(protocol.settings.BaseDirectory,
                        sessionStartTime, settings.Filename, "modat");
                }

                // Open the file-based FIFO:
                double voltageScaleFactor = 1000;

                // For example, a 10 V range gives 10 / MaxShort volts per count.
                conversionFactor = settings.DaqVoltageRange_V / Magic.MaxShort;
                // When not saving, a null filename is passed; the sample rate is fixed at 20000
                // Hz, and a non-null return string is a failure reason.
                string reason = fbFifo.Open(
                    mustSaveToFile ? longDataFilename : null,
                    mustSaveToFile,
                    MaxSamplesPerChannel,
                    settings.NumTraces,
                    settings.NumBlocksPerTrace,
                    20000,
                    settings.DurationTotalMilliseconds,
                    settings.DaqVoltageRange_V,
                    voltageScaleFactor,
                    conversionFactor,
                    settings.ActiveChannels_cpy,
                    sessionStartTime);

                if (reason != null)
                {
                    return reason;
                }

                // A fresh start always numbers traces from 0.
                initialTraceNumber = 0;
                lastTraceNumber = -1;
            }

            StartDataAcq();

            return null;
        }

        /// <summary>
        /// Caps each hardware read at 10000 samples per channel, which is 500 ms at 20 kHz.
        /// </summary>
        private int MaxSamplesPerChannel
        {
            get { return 10000; }
        }

        /// <summary>
        /// Continues trace numbering from the last finished trace, so the FIFO and packets do not
        /// restart at trace 0.
        /// </summary>
        private void InitFromPause()
        {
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

        /// <summary>
        /// Pause only stops the acquisition thread; the FIFO stays open so that recording can
        /// resume into the same file.
        /// </summary>
        protected override void CleanupOnPause()
        {
            StopDataAcq();
        }

        protected override void CleanupOnStop()
        {
            // The thread is stopped before the FIFO closes, so no WriteBlock can reach a closed
            // FIFO.
            StopDataAcq();
            fbFifo.Close();
            FirePacketReady(new ControlPacketEventArgs(
                ControlPacketEventArgs.ControlFlags.StopPacket));

            // Dump the current settings, workflow and hash code to a file:
            lock (protocol.settings)
            {
                if (protocol.settings.OutputEnabled)
                {
                    // Protocol and analysis workflow files take their names from the long data
                    // filename, so they are saved next to the data.
                    string protocolFilename = StringAids.GenerateFileName(longDataFilename,
                        protocol.settings.WorkflowBaseName, null, null, null, null,
                        "acquisition", null, "moflo");
                    protocol.SaveToFile(protocolFilename);

                    string analysisWorkflowFN = StringAids.GenerateFileName(longDataFilename,
                        protocol.settings.WorkflowBaseName, null, null, null, "1",
                        "analysis", null, "moflo");

                    if (settings.EnableStorageAcquireNode)
                        protocol.SaveAnalysisWorkflow(longDataFilename, settings.ActiveChannels_cpy, settings.NumTraces,
                            settings.DurationTotalMilliseconds, analysisWorkflowFN);

                    // The hash is made only when the node actually stored data and the protocol
                    // does not turn hashing off.
                    if (settings.EnableStorageAcquireNode && !protocol.DoNotSaveHash)
                    {
                        FileHashing.SaveHashCodeFile(longDataFilename);
                    }
                }
            }
        }

        /// <summary>
        /// Same shutdown as stop, but it sends an exit packet and writes no protocol or hash files.
        /// </summary>
        protected override void CleanupOnExit()
        {
            StopDataAcq();
            fbFifo.Close();
            FirePacketReady(new ControlPacketEventArgs(
                 ControlPacketEventArgs.ControlFlags.ExitPacket));
        }

        private void StartDataAcq()
        {
            lock (ssLock)
            {
                // Cloned under ssLock so the worker gets one consistent copy of the settings.
                snapshotSettings = (NoStimAcquireMed64DataSettings)settings.Clone();
            }
            asyncDataAcqThread = new Thread(DataAcqEntryPoint);
            // Need to boost data acq thread priority or else the drawing thread will over-work the server app thread:
            asyncDataAcqThread.Priority = ThreadPriority.AboveNormal;

            // Set before Start, so AsyncMainLoop does not see an idle acquisition and exit before
            // the worker has run.
            daqActive = true;
            asyncDataAcqThread.Start();

            // Don't want to return until we're sure the worker thread is good:
            while (!asyncDataAcqThread.IsAlive && (asyncDataAcqThread.ThreadState & System.Threading.ThreadState.Stopped) == 0)
            {
                Thread.Sleep(100);
            }
        }

        private void StopDataAcq()
        {
            // Only sets the mode; the worker sees Stop between blocks or during the interval wait,
            // so this loop can wait up to a full block read plus one 200 ms interval sleep.
            DaqMode = DaqModeEnum.Stop;
            while (asyncDataAcqThread != null && asyncDataAcqThread.IsAlive)
            {
                Thread.Sleep(100);
            }
        }
        #endregion

        /// <summary>
        /// Abort is checked at the top of each trace; Stop is checked after each block and during
        /// the interval wait.
        /// </summary>
        private enum DaqModeEnum { Abort, Stop, Continuous, SingleStep };

        /// <summary>
        /// Set by ProcessOneBlock from the latest drained block and read by MarkPhase to place
        /// phase markers.
        /// </summary>
        private double currentTraceStartTime_ms;
        private int currentBlock;
        private int currentTrace;
        private double currentTraceDuration_ms;

        /// <summary>
        /// Drains the FIFO on the node's async thread until the worker has finished and every
        /// buffered block has been handled.
        /// </summary>
        protected override void AsyncMainLoop()
        {
            // Below normal, while the acquisition thread runs above normal, so hardware reads take
            // priority over packet processing.
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;


            // Ensures the discard prompt appears only once per drain, even if many blocks remain.
            bool alreadyAskedIfUserWantsToAbort = false;

            while (daqActive || fbFifo.HasBlockReady)
            {
                // This code uses FileBasedFifo.HasBlockReady to be sure that the data acq
                // thread can never get more than one block ahead of the drawing thread.

                // Process one block of data:
                if (fbFifo.HasBlockReady)
                {
                    // At most one block per pass, so the control flags are checked between blocks.
                    ProcessOneBlock();
                }

                // Suspend briefly until next block of data is available.
                // This allows the thread to periodically wake up and loop
                // back to check state and see if Stop has been requested.
                if (daqActive && !fbFifo.HasBlockReady)
                {
                    // Sleeps only while acquisition is running and the FIFO is empty; buffered
                    // data left after the worker ends is drained without delay.
                    Thread.Sleep(100);
                }

                // Check for pause or stop:
                switch (AsyncExecFlags)
                {
                    case AsyncExecFlagsEnum.Pause:
                    case AsyncExecFlagsEnum.Stop:
                    case AsyncExecFlagsEnum.Exit:
                        // Turns the base class pause, stop or exit request into a mode the
                        // acquisition thread polls.
                        DaqMode = DaqModeEnum.Stop;
                        break;
                }

                if (!daqActive && fbFifo.HasBlockReady && !alreadyAskedIfUserWantsToAbort)
                {
                    // Answering yes clears the FIFO so the loop ends at once; answering no keeps
                    // draining every remaining block.
                    if (iNodeUi.YesNoMessageBox("Abort analysis of buffered data?"))
                    {
                        fbFifo.Clear();
                    }
                    alreadyAskedIfUserWantsToAbort = true;
                }
            }
        }

        /// <summary>
        /// Turns one FIFO block into a TypeMed64Data packet with its block metadata and updates the
        /// output counters; when it sees the final block of the last trace it requests a stop.
        /// </summary>
        private void ProcessOneBlock()
        {
            NoStimAcquireMed64DataSettings settingssnapshot;
            lock (ssLock)
            {
                // Cloned per block so channel enables, duration and range cannot change while one
                // packet is being built.
                settingssnapshot = (NoStimAcquireMed64DataSettings)settings.Clone();
            }
            NativeDataFileBlock block = fbFifo.ReadBlock();
            // 0.05 ms is one sample period at 20 kHz; for example, 10000 samples give a 500 ms
            // block.
            double blockDuration = block.NumSamples * 0.05;
            DateTime startTime = sessionStartTime;
            int numTraces;
            int numBlocksPerTrace;
            // Trace and block counts are read from the live settings, not from the clone taken
            // just above.
            lock (ssLock)
            {
                numTraces = settings.NumTraces;
                numBlocksPerTrace = settings.NumBlocksPerTrace;
            }
            // For example, 4 blocks of 500 ms give an estimated 2000 ms trace.
            double traceDurationEstimate = numBlocksPerTrace * blockDuration;
            DataBlockInfo mi = new DataBlockInfo(
                    block.BlockNumber,
                    block.TraceNumber,
                    numTraces - 1, // last trace number
                    shortDataFilename,
                    startTime,
                    block.BlockStartOffset,
                    block.TraceStartOffset,
                    block.IsLastBlockOfTrace,
                    block.IsFirstBlockOfTrace,
                    DataBlockInfo.BlockType.ForwardNew,
                    settingssnapshot.ActiveChannels_cpy,
                    20000.0,
                    blockDuration,
                    settingssnapshot.DurationTotalMilliseconds,
                    block.StimulationLoop,
                    block.StimulationStep,
                    numTraces,
                    numBlocksPerTrace,
                    traceDurationEstimate,
                    AmplifierTypes.original,
                    1000,
                    conversionFactor);

            // Create a time vector
            double timeStepAcq = (double)0.05;
            double[] t = new double[block.NumSamples];
            TimeSpan offset = block.BlockStartOffset;
            double ms = offset.TotalMilliseconds;
            for (int i = 0; i < block.NumSamples; i++)
            {
                // Absolute times in milliseconds from the block's start offset; for an offset of
                // 500 ms, t[0] is 500 and t[1] is 500.05.
                t[i] = i * timeStepAcq + ms;
            }

            TypeMed64Data tm = new TypeMed64Data(t, block.Data, settingssnapshot.DaqVoltageRange_V, mi);

            // Sum of the block and trace start offsets, used by MarkPhase as the time base for
            // markers.
            currentTraceStartTime_ms = block.BlockStartOffset.TotalMilliseconds +
                block.TraceStartOffset.TotalMilliseconds;
            currentBlock = block.BlockNumber;
            currentTrace = block.TraceNumber;
            currentTraceDuration_ms = mi.TraceDuration_ms;
            // The packet goes out before the output counters change, so the display can briefly
            // lag by one block.
            FirePacketReady(new DataPacketEventArgs(tm));

            lock (lockDisplay)
            {
                outNumTrace = block.TraceNumber;
                if (block.IsFirstBlockOfTrace)
                {
                    // The counter is reset to a full trace on the first block, then reduced by
                    // each block's sample count.
                    outNumRemainingPoints = nTotalPoints;
                }
                outNumRemainingPoints -= block.NumSamples;
            }
            iNodeUi.UpdateDisplay();

            // Check to see if we just finished the last trace, so that we can stop:
            if ((settingssnapshot.NumTraces - 1 == block.TraceNumber)
                && block.IsLastBlockOfTrace)
            {
                // Triggers on the trace numbered NumTraces-1 in the snapshot; stop is requested
                // only after its last block has been packaged and sent.
                RequestStop();
            }
        }

        /// <summary>
        /// Worker thread body: it configures the four DAQmx tasks, runs each trace as a loop of
        /// block reads, waits between traces, and always disposes the tasks and clears daqActive
        /// when it ends.
        /// </summary>
        private void DataAcqEntryPoint()
        {
            daqActive = true;

            lock (lockDisplay)
            {
                // Samples per trace at 20 kHz; for example, 1500 ms gives 1.5 × 20000 = 30000
                // points.
                nTotalPoints = (long)((snapshotSettings.DurationTotalMilliseconds/1000.0) * 20000);
            } 

            int maxSamples = MaxSamplesPerChannel;
            double range = snapshotSettings.DaqVoltageRange_V;
            double negrange = -range;

            // Set the output gains
            daq.SetAnalogOutputGain();

            NationalInstruments.DAQmx.Task analogInTask1 = null;
            NationalInstruments.DAQmx.Task analogInTask2 = null;
            NationalInstruments.DAQmx.Task analogOutTask1 = null;
            NationalInstruments.DAQmx.Task analogOutTask2 = null;

            try
            {
                // Create a Task... which is basically a collection of one or more channels with timing
                // and triggering properties.
                // For DAQ boards (and therefore DAQmx tasks) to be in synch, we MUST use the Sample clock AND specify the ai timing engine as the clock source
                analogInTask1 = new NationalInstruments.DAQmx.Task("aiTask1");
                analogInTask2 = new NationalInstruments.DAQmx.Task("aiTask2");
                analogOutTask1 = new NationalInstruments.DAQmx.Task("aoTask1");
                analogOutTask2 = new NationalInstruments.DAQmx.Task("aoTask2");
                // Four ranges of 8 inputs on each device, 32 per device, read with a referenced
                // single-ended configuration at ±range volts.
                analogInTask1.AIChannels.CreateVoltageChannel("Dev1/ai0:7, Dev1/ai16:23, Dev1/ai32:39, Dev1/ai48:55", "",
                    NationalInstruments.DAQmx.AITerminalConfiguration.Rse,
                    negrange, range, NationalInstruments.DAQmx.AIVoltageUnits.Volts);
                analogInTask2.AIChannels.CreateVoltageChannel("Dev2/ai0:7, Dev2/ai16:23, Dev2/ai32:39, Dev2/ai48:55", "",
                    NationalInstruments.DAQmx.AITerminalConfiguration.Rse,
                    negrange, range, NationalInstruments.DAQmx.AIVoltageUnits.Volts);
                // Output voltage should match gain
                analogOutTask1.AOChannels.CreateVoltageChannel("Dev1/ao0:1", "", -10.0,
                   10.0, NationalInstruments.DAQmx.AOVoltageUnits.Volts);
                // Output voltage should match gain
                analogOutTask2.AOChannels.CreateVoltageChannel("Dev2/ao0:1", "", -10.0,
                    10.0, NationalInstruments.DAQmx.AOVoltageUnits.Volts);

                // Configure the task's timing properties
                analogInTask1.Timing.ConfigureSampleClock("",
                    20000,
                    NationalInstruments.DAQmx.SampleClockActiveEdge.Rising,
                    NationalInstruments.DAQmx.SampleQuantityMode.ContinuousSamples);

                // Dev2 samples on Dev1's analog-input sample clock, so both boards take each
                // sample together.
                analogInTask2.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock",
                    20000,
                    NationalInstruments.DAQmx.SampleClockActiveEdge.Rising,
                    NationalInstruments.DAQmx.SampleQuantityMode.ContinuousSamples);

                // Outputs are clocked by Dev1's input clock on the falling edge and send a finite
                // 10 samples per start.
                analogOutTask1.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock",
                    20000,
                    NationalInstruments.DAQmx.SampleClockActiveEdge.Falling,
                    NationalInstruments.DAQmx.SampleQuantityMode.FiniteSamples, 10);

                analogOutTask2.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock",
                    20000,
                    NationalInstruments.DAQmx.SampleClockActiveEdge.Falling,
                    NationalInstruments.DAQmx.SampleQuantityMode.FiniteSamples, 10);
                // Verify the task
                analogInTask1.Control(NationalInstruments.DAQmx.TaskAction.Verify);
                analogInTask2.Control(NationalInstruments.DAQmx.TaskAction.Verify);
                analogOutTask1.Control(NationalInstruments.DAQmx.TaskAction.Verify);
                analogOutTask2.Control(NationalInstruments.DAQmx.TaskAction.Verify);

                // Configure it to start when 1 rises...
                analogInTask2.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger(
                    "/Dev1/ai/StartTrigger",
                    NationalInstruments.DAQmx.DigitalEdgeStartTriggerEdge.Rising);

                // Dev2's inputs and both output tasks wait on Dev1's analog-input start trigger,
                // so starting Dev1's input task launches them all.
                analogOutTask1.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger(
                    "/Dev1/ai/StartTrigger",
                    NationalInstruments.DAQmx.DigitalEdgeStartTriggerEdge.Rising);

                analogOutTask2.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger(
                    "/Dev1/ai/StartTrigger",
                    NationalInstruments.DAQmx.DigitalEdgeStartTriggerEdge.Rising);

                // Each reader returns a channels-by-samples array for its own device, and both
                // arrays are passed to the FIFO together.
                NationalInstruments.DAQmx.AnalogMultiChannelReader reader = new NationalInstruments.DAQmx.AnalogMultiChannelReader(analogInTask1.Stream);
                NationalInstruments.DAQmx.AnalogMultiChannelReader reader2 = new NationalInstruments.DAQmx.AnalogMultiChannelReader(analogInTask2.Stream);
                NationalInstruments.DAQmx.AnalogMultiChannelWriter writer = new NationalInstruments.DAQmx.AnalogMultiChannelWriter(analogOutTask1.Stream);
                NationalInstruments.DAQmx.AnalogMultiChannelWriter writer2 = new NationalInstruments.DAQmx.AnalogMultiChannelWriter(analogOutTask2.Stream);

                DateTime firstAcquireStart = DateTime.Now; // Figure this out below
                // Local copy of the mode, refreshed at fixed points so each decision works on one
                // value.
                DaqModeEnum daqModePreviousLoop = DaqMode;
                bool presentedMessageBoxAboutReachingStop = false;

                for (int traceNumber = initialTraceNumber;
                    traceNumber < initialTraceNumber + snapshotSettings.NumTraces;
                    traceNumber++)
                {
                    // Ends the run before a new trace is armed when Abort was the last mode seen.
                    if (DaqModeEnum.Abort == daqModePreviousLoop)
                    {
                        break; // Stop requested
                    }

                    bool firstBlockOfTrace = true;
                    bool lastBlockOfTrace = false;

                    // Clear the output buffer (last trigger should not have reached here)
                    double[,] outputFlush = new double[2, 10];
                    double[,] outputFlush2 = new double[2, 10];
                    // Zero arrays of 2 channels by 10 samples are written each trace so the output
                    // tasks hold a defined, all-zero buffer before they start.
                    writer.WriteMultiSample(false, outputFlush);
                    writer2.WriteMultiSample(false, outputFlush2);
                    // Start the writer, it should then wait for the trigger
                    analogOutTask1.Start();
                    // The triggered tasks are started before Dev1's input task; started
                    // afterwards, they would miss its start trigger.
                    analogOutTask2.Start();
                    analogInTask2.Start();
                    // Start reader
                    analogInTask1.Start();

                    // Notify the middleman that we are in action:
                    lock (lockDisplay)
                    {
                        // The display sees the current trace number and a full remaining count as
                        // each trace begins.
                        acqNumTrace = traceNumber;
                        acqNumRemainingPoints = nTotalPoints;
                    }

                    double cumulDeltaMs_thisTrace_ =  0;

                    if (traceNumber == 0)
                    {
                        // Start things off:
                        sessionStartTime = DateTime.Now;
                        // Only trace 0 resets the session clock and records it in the FIFO; later
                        // traces, including resumed ones, are timed against it.
                        fbFifo.WriteSessionStartTime(sessionStartTime);
                    }

                    // Prematurely set the current trace and sweep start times
                    TimeSpan starttimeSpan = traceNumber == 0 ? TimeSpan.Zero : DateTime.Now - sessionStartTime;
                    // Trace 0 starts at 0 ms; later traces use wall-clock time since
                    // sessionStartTime.
                    double startTimeMs = starttimeSpan.TotalMilliseconds;

                    // firstAcquireStart is the reference for interval waits in this acquire: the
                    // session start for a fresh run, or now after a resume.
                    if (traceNumber == initialTraceNumber)
                    {
                        if (traceNumber == 0)
                        {
                            firstAcquireStart = sessionStartTime;
                        }
                        else
                        {
                            firstAcquireStart = DateTime.Now;
                        }
                    }

                    daqModePreviousLoop = DaqMode;

                    // One pass reads one block; the loop ends after the block that uses up the
                    // trace's points, or when an abort is requested.
                    while (!lastBlockOfTrace && !AbortRequested)
                    {
                        // The amount of data to be collected does not need to be a multiple of the hardware buffer so long as we
                        // transfer all the data before we are done.
                        // But, -10602 Warning: Gather had to split the requested transfer

                        // For same reasons, we do not want to acquire all at once here.  Honor the "MaxSamples".
                        int nPoints = (int)((acqNumRemainingPoints > maxSamples)
                            ? maxSamples : acqNumRemainingPoints);

                        // Both devices read the same count, so their blocks stay aligned sample
                        // for sample.
                        double[,] data = reader.ReadMultiSample(nPoints);
                        double[,] data2 = reader2.ReadMultiSample(nPoints);

                        // Write the points that we expect to acquire
                        lock (lockDisplay)
                        {
                            // Decremented under lockDisplay because the UI reads it through
                            // AcqNumRemainingPoints.
                            acqNumRemainingPoints -= nPoints;
                        }

                        // For example, 25000 points are read as 10000, 10000 and 5000, and the
                        // third read marks the block as last.
                        if (acqNumRemainingPoints <= 0)
                        {
                            lastBlockOfTrace = true;
                        }

                        // Until we get new data packaging, we will send stimulationLoop and stimulationStep
                        // the real way as XML meta-data.  But that will require parsing, which takes time.
                        // The code below allows us to have a shortcut to stimLoop until packaging is changed.

                        int stimLoop = -1;
                        int stimStep = -1;

                        // Stimulation loop and step are always written as -1 here, and the block's
                        // time within the trace comes from cumulDeltaMs_thisTrace_.
                        fbFifo.WriteBlock(data, data2, nPoints, range, traceNumber, startTimeMs, cumulDeltaMs_thisTrace_,
                            firstBlockOfTrace, lastBlockOfTrace, snapshotSettings.NumTraces, 20000, snapshotSettings.DaqVoltageRange_V,
                            snapshotSettings.ActiveChannels_cpy, sessionStartTime, stimLoop, stimStep);

                        if (firstBlockOfTrace)
                        {
                            firstBlockOfTrace = false;
                        }

                        // Take stock of time through this trace:
                        // Note that these are estimates up to 50 ms to the worst-case.
                        // We tried various crude test to do a better job, but ran into
                        // a wall that necessitated a fairly accurate clock.
                        cumulDeltaMs_thisTrace_ += nPoints * 0.05;

                        daqModePreviousLoop = DaqMode;
                        // Under Pause, StopRequested is raised only once per run; any other flag
                        // requests an abort, which ends the block loop.
                        if (!presentedMessageBoxAboutReachingStop
                            && DaqModeEnum.Stop == daqModePreviousLoop)
                        {
                            switch (asyncExecFlags)
                            {
                                case AsyncExecFlagsEnum.Pause:
                                    FireStopRequested();
                                    presentedMessageBoxAboutReachingStop = true;
                                    break;
                                default:
                                    RequestAbort();
                                    break;
                            }
                        }
                    }

                    // Stop the tasks
                    analogInTask1.Stop();
                    // All four tasks are stopped after each trace and started again at the top of
                    // the next one.
                    analogInTask2.Stop();
                    analogOutTask1.Stop();
                    analogOutTask2.Stop();

                    // Recorded before any break, so a resume continues from the trace after this
                    // one.
                    lastTraceNumber = traceNumber;

                    // We want to be quick about stopping, or else the middleman might
                    // think we died unexpectedly:
                    daqModePreviousLoop = DaqMode;
                    // Compares the absolute trace number with NumTraces-1, so after a resume the
                    // run can end before NumTraces further traces have been taken.
                    if (DaqModeEnum.Stop == daqModePreviousLoop || traceNumber == snapshotSettings.NumTraces - 1 || AbortRequested)
                    {
                        break; // Multiple traces are done
                    }

                    // Splits fractional seconds into whole seconds and milliseconds; for example,
                    // 2.75 s becomes 2 s plus 750 ms.
                    int intervalMsPart = (int)(1000 * (snapshotSettings.IntervalEverySeconds - (int)snapshotSettings.IntervalEverySeconds));
                    TimeSpan intervalEveryTimeSpan = new TimeSpan(0, snapshotSettings.IntervalEveryHours, snapshotSettings.IntervalEveryMinutes, (int)snapshotSettings.IntervalEverySeconds, intervalMsPart);
                    int durationMsPart = (int)(1000 * (snapshotSettings.DurationSeconds - (int)snapshotSettings.DurationSeconds));
                    // If the duration is longer than the interval, the interval is lengthened by
                    // the whole duration; for example, a 3 s duration and a 2 s interval give 5 s.
                    TimeSpan durationTimespan = new TimeSpan(0, snapshotSettings.DurationHours, snapshotSettings.DurationMinutes, (int)snapshotSettings.DurationSeconds, durationMsPart);

                    // Sanity check, as previously done in code
                    if (durationTimespan > intervalEveryTimeSpan)
                    {
                        intervalEveryTimeSpan += durationTimespan;
                    }

                    // Since we are interval-delaying after every trace, and we might be running a second-order simulation,
                    // we cannot assume that this was the last trace and therefore skip the interval delay:

                    // Figure out where we are

                    int traceWithinAcquire = traceNumber - initialTraceNumber;
                    // Targets are measured from firstAcquireStart, not from the previous trace;
                    // for example, with a 2 s interval, the trace at index 2 within this acquire
                    // waits until 6 s after the start.
                    TimeSpan timeSinceIntervalBeganThisAcquire = TimeSpan.FromMilliseconds((traceWithinAcquire + 1)
                        * intervalEveryTimeSpan.TotalMilliseconds);

                    // A deadline, not a delay: if a trace overran its slot, the wait loop below
                    // breaks at once.
                    TimeSpan desiredSleepWait = timeSinceIntervalBeganThisAcquire - sleepCorrection;

                    // Do the interval delay:
                    bool autoPause;
                    lock (ssLock)
                    {
                        autoPause = settings.AutoPause;
                    }
                    // With auto-pause on, the dialog replaces the timed wait, and the next trace
                    // follows as soon as the dialog call returns.
                    if (autoPause)
                    {
                        iNodeUi.OpenAutoPauseDialog();
                    }
                    else
                    {
                        // Waits in slices so that a stop or abort is noticed within about 200 ms.
                        while (!AbortRequested)
                        {
                            lock (ssLock)
                            {
                                // Flag for diagnostics only; it stays true only while this wait
                                // loop is running.
                                settings.DoingInterval = true; // Diagnostics
                            }

                            if (DaqModeEnum.Stop == daqModePreviousLoop)
                            {
                                break;
                            }

                            TimeSpan timeSinceIntervalBeganThisTime = System.DateTime.Now - firstAcquireStart;

                            if (timeSinceIntervalBeganThisTime >= desiredSleepWait)
                            {
                                break;
                            }

                            TimeSpan timeUntilNextExpectedFinish = desiredSleepWait - timeSinceIntervalBeganThisTime;
                            // Each sleep is the time left, capped at 200 ms; for example, 650 ms
                            // left gives sleeps of 200, 200, 200 and 50.
                            double timeUntilNextMS = timeUntilNextExpectedFinish.TotalMilliseconds;
                            // If too small a wait interval, may spin, or may not be microsecond-accurate anyway:

                            Thread.Sleep((int)(timeUntilNextMS < 200 ? timeUntilNextMS : 200));

                            // Refreshed after each sleep so the Stop check at the top of the loop
                            // sees new requests.
                            daqModePreviousLoop = DaqMode;
                        }

                        lock (ssLock)
                        {
                            settings.DoingInterval = false;
                        }
                        PDebug.Tag(this, "End inter-trace interval.");
                    }

                    // A stop that arrives during the wait prevents the next trace from being
                    // armed.
                    daqModePreviousLoop = DaqMode;
                    if (DaqModeEnum.Stop == daqModePreviousLoop)
                    {
                        break;
                    }
                }
            }
            catch (NationalInstruments.DAQmx.DaqException ex)
            {
                // Display Errors
                string message = String.Format(
                      "Error: {0}, Message: {1}, Data: {2}",
                      ex.Error,
                      ex.Message, ex.Data);
                // DAQmx errors show their error code and message; the run then stops through the
                // normal stop path.
                iNodeUi.WarningMessageBox("DAQ operation failed\n" + message);
                RequestStop();
            }
            catch (Exception ex)
            {
                // Other exceptions show a generic warning, and the full exception is written to
                // the debug log.
                iNodeUi.WarningMessageBox("DAQ operation failed");
                PDebug.Ex(this, "DAQ failed: "
                    + ex.ToString() + ", Message " + ex.Message);
                RequestStop();
            }
            finally
            {
                // Each task that was created is disposed on every exit path, so the devices are
                // released even after an error.
                if (analogInTask1 != null) analogInTask1.Dispose();
                if (analogInTask2 != null) analogInTask2.Dispose();
                if (analogOutTask1 != null) analogOutTask1.Dispose();
                if (analogOutTask2 != null) analogOutTask2.Dispose();
            }

            // Cleared only after the tasks are released; AsyncMainLoop then drains what is left in
            // the FIFO and ends.
            daqActive = false;

            // Raised on the acquisition thread whether the run finished, was stopped or failed.
            FireStopExecuted();
        }

        public override void MarkPhase(string phaseName)
        {
            /* Calculate the middle of the trace and put phases there. Phase markers do not work now for 
             * trace Durations less than 1sec. Hence, absorbing this problem here */

            double phaseTime;
            lock (ssLock)
            {
                // Short traces get the marker at trace end; longer ones at 550 ms in. For example,
                // a start of 1000 ms and a duration of 200 ms give 1.2 s, and a 2000 ms duration
                // gives 1.55 s.
                if (currentTraceDuration_ms < minDelay_ms)
                {
                    phaseTime = (currentTraceStartTime_ms + currentTraceDuration_ms) / 1000.0;
                }
                else
                {
                    phaseTime = (currentTraceStartTime_ms + 550.0) / 1000.0;
                }

                PhaseMarker phaseMarker = new PhaseMarker(phaseTime, currentBlock, currentTrace, phaseName);
                // Inserted while ssLock is held, so this call holds ssLock while it updates the
                // protocol's marker list.
                protocol.PhaseMarkersList.Insert(phaseMarker);
            }
        }

        /// <summary>
        /// Written under ssLock so the saved settings are not half-updated by a concurrent edit.
        /// </summary>
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }

        /// <summary>
        /// Loaded under ssLock; a running acquisition keeps using its snapshot until the next start
        /// or resume.
        /// </summary>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }
    }
}
