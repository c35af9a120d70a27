/*
 * Runs timed, repeated recording sessions on two acquisition boards whose 64 analog inputs share
 * one sample clock and one start trigger, and writes a stimulus waveform to each board's two
 * analog outputs at the start of every trace. The UI side checks the settings and opens the
 * file-based FIFO in InitFromStop, then StartDataAcq launches DataAcqEntryPoint on its own thread,
 * which reads blocks of up to 10000 samples per channel and writes them into the FIFO.
 * AsyncMainLoop drains the FIFO through ProcessOneBlock, which sends each block downstream as a
 * data packet and updates the progress counters. Stopping goes through the shared DaqMode value,
 * which the UI side and the consumer loop set and the acquisition thread polls between blocks and
 * during the waits between traces.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using NationalInstruments;
using NationalInstruments.DAQmx;
using System.Xml;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Three threads touch this node: the UI thread (Init*, Cleanup*, MarkPhase, settings I/O), the
    /// consumer thread running AsyncMainLoop, and the acquisition thread running DataAcqEntryPoint;
    /// ssLock, polling and lockDisplay each guard a separate group of shared fields.
    /// </summary>
    public class AcquireMed64DataNode : BaseAsyncProducerNode
    {
        # region constants
        /// <summary>
        /// InitFromStop rejects any trace shorter than this, so a 5 ms duration returns an error
        /// string and nothing starts.
        /// </summary>
        private const double minDuration_ms = 10;
        private const double minDelay_ms = 500; // max pulse duration is 400 ms, min req. for Enabled storage is 500
        /// <summary>
        /// Each board reads four ranges of 8 differential inputs, 32 per board and 64 in all, and
        /// InitFromStop scans this many entries of ActiveChannels_cpy.
        /// </summary>
        private const int    nChannels = 64;
        # endregion // constants

        # region variables
        /// <summary>
        /// Abort is only checked at the top of each trace; Stop ends the block loop and the
        /// inter-trace wait; SingleStep ends the run after the last enabled stimulus step of the
        /// current pass; Continuous keeps going until NumTraces is reached.
        /// </summary>
        private enum DaqModeEnum { Abort, Stop, Continuous, SingleStep };

        // settings are accessed by the main thread, and in the DataAcqEntryPoint, which
        // runs in an independent thread, so they must be locked
        public object ssLock = new object();

        /// <summary>
        /// Live settings edited from the UI; the acquisition thread works from a clone, and only
        /// DoingInterval is written back here during acquisition.
        /// </summary>
        public AcquireMed64DataSettings settings = new AcquireMed64DataSettings();
        /// <summary>
        /// Taken once per run in StartDataAcq, so trace count, duration, interval and stimulus
        /// steps cannot change under the running acquisition thread.
        /// </summary>
        private AcquireMed64DataSettings snapshotSettings;

        /// <summary>
        /// A fresh thread is created on each start or resume; it stays null until the first start,
        /// which StopDataAcq allows for.
        /// </summary>
        private Thread asyncDataAcqThread;

        public object polling = new object();  // this regulates access to daqMode member
        /// <summary>
        /// Written from the UI side and from AsyncMainLoop, read by the acquisition thread; always
        /// go through the DaqMode property so the polling lock is held.
        /// </summary>
        private DaqModeEnum daqMode;

        /// <summary>
        /// Has no directory part and is the name placed in each DataBlockInfo sent downstream.
        /// </summary>
        private string shortDataFilename = string.Empty;
        /// <summary>
        /// Lives under the protocol BaseDirectory; it names the FIFO file when storing, and both
        /// workflow files saved on stop are derived from it.
        /// </summary>
        private string longDataFilename = string.Empty;

        /// <summary>
        /// Connects the two worker threads: the acquisition thread calls WriteBlock, and the
        /// consumer calls HasBlockReady and ReadBlock.
        /// </summary>
        private FileBasedFifo fbFifo;
        /// <summary>
        /// Set in InitFromStop to build the file names, then set again when trace 0 actually starts
        /// so trace offsets count from the first real sample.
        /// </summary>
        private DateTime sessionStartTime;

        /// <summary>
        /// Guards the four progress counters and nTotalPoints, which the UI reads while the worker
        /// threads write them.
        /// </summary>
        private object lockDisplay = new object();
        /// <summary>
        /// Samples per channel still to be read in the current trace; written by the acquisition
        /// thread.
        /// </summary>
        private long acqNumRemainingPoints;
        private int acqNumTrace;
        /// <summary>
        /// Samples per channel of the current trace still to be forwarded downstream; written by
        /// the consumer in ProcessOneBlock.
        /// </summary>
        private long outNumRemainingPoints;
        private int outNumTrace;
        private Daq daq = new Daq();
        /// <summary>
        /// Samples per channel in one trace; for example a 1500 ms trace gives 1500 / 1000 * 20000
        /// = 30000.
        /// </summary>
        private long nTotalPoints;
        /// <summary>
        /// First trace number of the current run: 0 when started from stop, lastTraceNumber + 1
        /// when resumed from pause.
        /// </summary>
        private int initialTraceNumber;
        /// <summary>
        /// True while DataAcqEntryPoint runs; AsyncMainLoop keeps polling while it is true or while
        /// blocks remain queued.
        /// </summary>
        private bool daqActive;

        private TimeSpan sleepCorrection = TimeSpan.Zero;

        #region Events
        public event EventHandler StopRequested;
        /// <summary>
        /// Raised on the acquisition thread, so handlers run there and not on the UI thread.
        /// </summary>
        private void FireStopRequested()
        {
            if (StopRequested != null)
                StopRequested(this, EventArgs.Empty);
        }

        public event EventHandler StopExecuted;
        /// <summary>
        /// Raised as the last step of DataAcqEntryPoint, after all four DAQ tasks have been
        /// disposed.
        /// </summary>
        private void FireStopExecuted()
        {
            if (StopExecuted != null)
                StopExecuted(this, EventArgs.Empty);
        }
        # endregion // thread event handlers

        # endregion // variables

        #region stimLoop

        /// <summary>
        /// Counts passes through the enabled stimulus steps; it goes up each time the step index
        /// wraps back to an earlier step.
        /// </summary>
        int stimLoopIndex;
        /// <summary>
        /// Index 0 to 7 of the current stimulus step, or -1 before the first step or when no step
        /// is enabled.
        /// </summary>
        int stimStepIndex;
        /// <summary>
        /// These four fields are copied from the most recent block in ProcessOneBlock and read by
        /// MarkPhase to place a phase marker.
        /// </summary>
        double currentTraceStartTime_ms;
        int currentBlock;
        int currentTrace;
        double currentTraceDuration_ms;
        # endregion // stimLoop

        # region ctor, dtor
        public AcquireMed64DataNode( Node node, Protocol protocol )
            : base( node, protocol )
        {
            // Sets the step index to -1 so that the first IncrementStimIndex picks the first
            // enabled step and starts loop 1.
            ResetStimIndex();

            fbFifo = new FileBasedFifo();

            CreateAsyncThread();
        }

        public ProtocolSettings ProtocolSettings { get { return protocol.settings; } }

        /// <summary>
        /// Applies the live filter value to the hardware at once, under ssLock because the UI may
        /// be editing settings.
        /// </summary>
        public void SetLowCutFilter()
        {
            lock(ssLock)
            {
                daq.SetLowCutFilter(settings.LowCutFilter_Hz);
            }
        }

        /// <summary>
        /// Last trace that finished and went on to wait for the next interval; -1 means none has,
        /// so a resume starts at trace 0.
        /// </summary>
        private int lastTraceNumber = -1;

        # endregion // ctor, dtor

        # region async entry points

        # region properties
        /// <summary>
        /// Every read and write takes the polling lock, so the three threads each see the latest
        /// mode.
        /// </summary>
        private DaqModeEnum DaqMode { get 
        { 
            lock( polling ) { return daqMode; } 
        } 
            set 
            { 
                lock( polling ) { daqMode = value; } 
            } 
        }
        #endregion // properties

        # region primary entry points, called from MainWindow

        /// <summary>
        /// These getters let the UI read progress counters that the worker threads update under the
        /// same lock.
        /// </summary>
        public long AcqNumRemainingPoints
        {
            get { lock(lockDisplay) { return acqNumRemainingPoints; } }
        }

        public int AcqNumTrace
        {
            get { lock(lockDisplay) { return acqNumTrace; } }
        }

        public long OutNumRemainingPoints
        {
            get { lock(lockDisplay) { return outNumRemainingPoints; } }
        }

        public int OutNumTrace
        {
            get { lock(lockDisplay) { return outNumTrace; } }
        }

        /// <summary>
        /// The mode is set before InitFromStop starts the thread, so the first DaqMode read in
        /// DataAcqEntryPoint already sees it.
        /// </summary>
        public override string InitOnStepFwdFromStop()
        {
            DaqMode = DaqModeEnum.SingleStep;
            return InitFromStop();
        }

        public override string InitOnStartFromStop()
        {
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        /// <summary>
        /// Recording starts the same way as a plain start; whether data is stored is decided inside
        /// InitFromStop.
        /// </summary>
        public override string InitOnRecordFromStop()
        {
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        /// <summary>
        /// Called by the initialization routine, which is called only when the system is in the 
        /// stopped state and the module is about to be enabled, i.e. its button has been pressed.
        /// </summary>

        string InitFromStop()
        {
            // Each start from stop restarts the stimulus sequence, while a resume from pause keeps
            // the current loop and step.
            ResetStimIndex();

            string rc;

            // Card detection runs only until the cards are found; a non-null string is an error
            // message and aborts the start.
            if (!daq.DaqCardsPresent)
            {
                rc = daq.CheckForDaqCards();
                if (rc != null)
                    return rc;
            }

            lock (ssLock)
            {
                bool bActiveChannel = false;
                // At least one of the 64 channel flags must be set, or the start is refused.
                bool[] activeChannels = settings.ActiveChannels_cpy;
                for (int i = 0; i < nChannels; i++)
                {
                    if (activeChannels[i])
                    {
                        bActiveChannel = true;
                        break;
                    }
                }
                if (!bActiveChannel)
                    return "No channels selected";

                // check if return with error, minDuration_ms is in ms.
                if (settings.DurationTotalMilliseconds < minDuration_ms)
                    return "Trace duration is less than " + minDuration_ms + " ms";

                // Both interval rules apply only when more than one trace is configured; for
                // example with 5 traces and a 700 ms duration, a 450 ms interval fails the first
                // rule and a 600 ms interval fails the second.
                if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds < minDelay_ms)
                    return "Trace interval must be greater than or equal to " + minDelay_ms + " ms";

                if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds <= settings.DurationTotalMilliseconds)
                    return "Trace interval must be greater than the trace duration";

                // The filter is set before the FIFO is opened and the acquisition thread starts,
                // so every trace uses it.
                daq.SetLowCutFilter(settings.LowCutFilter_Hz);

                bool usingOutputMode;

                // The protocol settings object serves as its own lock wherever this node reads it.
                lock(protocol.settings)
                {
                    usingOutputMode = protocol.settings.OutputEnabled;
                }

                // Data is stored only when the protocol output switch and this node's storage flag
                // are both on.
                if (usingOutputMode && !settings.EnableStorageAcquireNode)
                    usingOutputMode = false;

                sessionStartTime = DateTime.Now;
                lock (protocol.settings)
                {
                    // Both names come from the same sessionStartTime and modifier, so they differ
                    // only in the directory part.
                    shortDataFilename = StringAids.GenerateDataFileName(string.Empty, sessionStartTime, settings.FilenameModifier, "modat");
                    longDataFilename = StringAids.GenerateDataFileName(protocol.settings.BaseDirectory, sessionStartTime, settings.FilenameModifier, "modat");
                }

                // These two values, together with the rate and channel flags, are passed to
                // fbFifo.Open below.
                double adTimebase_msPerPixel = 1000.0;
                double adResolution_VPerBit = settings.DaqVoltageRange_V / 32767.0;

                // When not storing, Open is given a null file name and a false storing flag, and
                // the same block flow still runs.
                rc = fbFifo.Open(usingOutputMode ? longDataFilename : null,
                    usingOutputMode,
                    MaxSamplesPerChannel,
                    settings.NumTraces,
                    settings.NumBlocksPerTrace,
                    20000.0,
                    settings.DurationTotalMilliseconds,
                    settings.DaqVoltageRange_V,
                    adTimebase_msPerPixel,
                    adResolution_VPerBit,
                    settings.ActiveChannels_cpy,
                    sessionStartTime
                    );

                if (rc != null)
                    return rc;

                // A run from stop numbers traces from 0 and clears the completed-trace marker used
                // by pauses.
                initialTraceNumber = 0;
                lastTraceNumber = -1;
            }

            // StartDataAcq clones the settings again under ssLock, so the acquisition thread sees
            // the same values just checked.
            StartDataAcq();

            return null;
        }

        /// <summary>
        /// Sets both the maximum samples per channel for one DAQmx read and the block capacity
        /// given to the FIFO.
        /// </summary>
        private int MaxSamplesPerChannel
        {
            get { return 10000; }
        }

        private void InitFromPause()
        {
            // Numbering continues after the last completed trace; for example a pause after trace
            // 3 resumes at trace 4.
            initialTraceNumber = lastTraceNumber + 1;
            StartDataAcq();
        }

        public override void InitOnStartFromPause()
        {
            DaqMode = DaqModeEnum.Continuous;
            InitFromPause();
        }

        /// <summary>
        /// Initializes DAQ scan, called by pause-step button.
        ///  
        /// Must set dynamic mode.
        ///  
        /// Will not depend on protocol nodes downstream from this one, since they all are
        /// told to pause immediately, and DEVS protocol only switches control flow when socket
        /// clears.
        /// </summary>

        public override void InitOnStepFwdFromPause()
        {
            DaqMode = DaqModeEnum.SingleStep;
            InitFromPause();
        }

        /// <summary>
        /// Shut off DAQ scan, called by pause.
        /// </summary>

        protected override void CleanupOnPause()
        {
            // Only the acquisition thread is stopped here; the FIFO stays open so a resume keeps
            // writing to the same session.
            StopDataAcq();
        }

        protected override void CleanupOnStop()
        {
            // The acquisition thread must end before the FIFO is closed, since that thread writes
            // into it.
            StopDataAcq();

            fbFifo.Close();

            // send synchronous stop packet downstream, flushing event queues
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.StopPacket));

            string saveFilename;
            string analysisFilename;

            lock (protocol.settings)
            {
                // Workflow files are written only when protocol output is on, and both names are
                // built from the long data file name.
                if (protocol.settings.OutputEnabled)
                {
                    saveFilename = StringAids.GenerateFileName(longDataFilename, protocol.settings.WorkflowBaseName, null, null, null, null, "acquisition", null, "moflo");

                    protocol.SaveToFile(saveFilename);

                    analysisFilename = StringAids.GenerateFileName(longDataFilename, protocol.settings.WorkflowBaseName, null, null, null, "1", "analysis", null, "moflo");
                    // The analysis workflow gets the data file name, channel list, trace count and
                    // trace duration of this session.
                    protocol.SaveAnalysisWorkflow(longDataFilename, settings.ActiveChannels_cpy, settings.NumTraces, settings.DurationTotalMilliseconds, analysisFilename);
                }
            }
        }

        protected override void CleanupOnExit()
        {
            // Same shutdown order as on stop, but an exit packet goes downstream and no workflow
            // files are saved.
            StopDataAcq();

            fbFifo.Close();

            FirePacketReady( new ControlPacketEventArgs( ControlPacketEventArgs.ControlFlags.ExitPacket ) );
        }

        private void StartDataAcq()
        {
            // This snapshot is what DataAcqEntryPoint reads for the whole run.
            lock( ssLock ) { snapshotSettings = (AcquireMed64DataSettings)settings.Clone(); }

            asyncDataAcqThread = new Thread( new ThreadStart( DataAcqEntryPoint ) );
            // Raised priority so the acquisition thread can keep up with the boards while the UI
            // and consumer threads run.
            asyncDataAcqThread.Priority = ThreadPriority.AboveNormal;
            // this is for triple-thread parallelism
            asyncDataAcqThread.Start();

            // Polls every 100 ms until the thread is running, so a StopDataAcq right after this
            // sees it alive and waits for it.
            while( !asyncDataAcqThread.IsAlive )
                Thread.Sleep( 100 );
        }

        /// <summary>
        /// Called when system pauses, must be able to restart in a new thread safely.
        /// </summary>

        private void StopDataAcq()
        {
            // The acquisition thread checks this after each block and during the inter-trace wait.
            DaqMode = DaqModeEnum.Stop;

            // Blocks the caller, polling every 100 ms, until the acquisition thread has left
            // DataAcqEntryPoint.
            while( asyncDataAcqThread != null && asyncDataAcqThread.IsAlive )
                Thread.Sleep( 100 );
        }

        /// <summary>
        /// called in the main entry point for AsyncMainLoop, in object thread
        /// 
        /// Differs slightly from the original class here: removed ControlPacketEventArgs.ControlFlags.Stop check since
        /// Stop was called synchronously in CleanupOnPause, return channel is ignored.
        /// </summary>

        private void ProcessOneBlock()
        {
            // Reads one block from the FIFO, builds its time axis and block info, sends it
            // downstream, updates the output counters and asks for a stop after the last block of
            // the final trace; this local reference reads the run snapshot field.
            AcquireMed64DataSettings snapshotSettings = this.snapshotSettings;

            // Only called after HasBlockReady is true, so a block is waiting.
            NativeDataFileBlock block = fbFifo.ReadBlock();

            // At 20000 samples per second each sample is 0.05 ms, so a full block of 10000 samples
            // lasts 500 ms.
            double duration_ms = block.NumSamples * (1000.0 / 20000.0);
            DateTime startTime = sessionStartTime;

            DataBlockInfo dataBlockInfo = new DataBlockInfo( block.BlockNumber, block.TraceNumber, shortDataFilename,
                startTime, block.BlockStartOffset, block.TraceStartOffset, 
                block.IsLastBlockOfTrace, block.IsFirstBlockOfTrace, DataBlockInfo.BlockType.ForwardNew, 
                snapshotSettings.ActiveChannels_cpy, 20000.0, 
                duration_ms, snapshotSettings.DurationTotalMilliseconds, block.StimulationLoop, block.StimulationStep);

            double samplingInterval_ms = (1000.0 / 20000.0);
            double[] time_ms = new double[ block.NumSamples ];

            double offset_ms = block.BlockStartOffset.TotalMilliseconds;

            // Times count from the block start within the trace; for a block at 500 ms they run
            // 500.0, 500.05, 500.10 ms and so on.
            for( int i = 0; i < block.NumSamples; i++ )
                time_ms[ i ] = i * samplingInterval_ms + offset_ms;

            TypeMed64Data typeMed64Data = new TypeMed64Data( time_ms, block.Data, snapshotSettings.DaqVoltageRange_V, dataBlockInfo );

            // Trace offset from session start plus block offset within the trace, which MarkPhase
            // later uses to place markers.
            currentTraceStartTime_ms = block.BlockStartOffset.TotalMilliseconds + block.TraceStartOffset.TotalMilliseconds;
            currentBlock = block.BlockNumber;
            currentTrace = block.TraceNumber;
            currentTraceDuration_ms = dataBlockInfo.TraceDuration_ms;
            
        
            // Downstream receives the block before the progress counters change.
            FirePacketReady( new DataPacketEventArgs( typeMed64Data ) );

            lock(lockDisplay)
            {
                outNumTrace = block.TraceNumber;
                // Each trace starts counting from the full point count, then every block subtracts
                // its samples; for a 30000-point trace in three full blocks it goes 20000, 10000,
                // 0.
                if (block.IsFirstBlockOfTrace)
                    outNumRemainingPoints = nTotalPoints;
                outNumRemainingPoints -= block.NumSamples;
            }

            // update the data display as long as the data is visible
            iNodeUi.UpdateDisplay();

            // acquisition has stopped if we have acquired the last configured trace
            if( ( snapshotSettings.NumTraces - 1 == block.TraceNumber ) && ( block.IsLastBlockOfTrace ) )
                RequestStop();
        }

        /// <summary>
        /// Doesn't implement abort logic!!!
        /// </summary>

        protected override void AsyncMainLoop()
        {
            // Keeps running after acquisition ends until every queued block has been sent, so no
            // block is left in the FIFO.
            while( daqActive || fbFifo.HasBlockReady )
            {
                if( fbFifo.HasBlockReady )
                    ProcessOneBlock();

                // Sleeps only when acquisition is running and nothing is queued; once acquisition
                // is over and blocks remain, the loop spins without waiting.
                if( daqActive && !fbFifo.HasBlockReady )
                    System.Threading.Thread.Sleep( 100 );

                // A pause, stop or exit request from the base node becomes DaqMode Stop, which the
                // acquisition thread picks up after its current block.
                AsyncExecFlagsEnum asyncExecFlags = AsyncExecFlags;

                if( AsyncExecFlagsEnum.Pause == asyncExecFlags || 
                    AsyncExecFlagsEnum.Stop == asyncExecFlags ||
                    AsyncExecFlagsEnum.Exit == asyncExecFlags )  
                    DaqMode = DaqModeEnum.Stop;
            }
        }

        /// <summary>
        /// Loop 0 with step -1 marks the start of a sequence before any step is taken.
        /// </summary>
        private void ResetStimIndex()
        {
            stimLoopIndex = 0;
            stimStepIndex = -1;
        }

        /// <summary>
        /// Moves to the next enabled of the 8 steps, wrapping around; with steps 1 and 4 enabled
        /// and starting from -1, it goes to step 1 with loop 1, then step 4 still in loop 1, then
        /// wraps to step 1 with loop 2.
        /// </summary>
        private void IncrementStimIndex(AcquireMed64DataSettings snapshotSettings)
        {
            int i = 0;
            int oldStimStepIndex = stimStepIndex;
            int newStimStepIndex = oldStimStepIndex;
            while (i < 8)
            {
                // Step 7 wraps to step 0.
                newStimStepIndex = (newStimStepIndex + 1) % 8;
                if (snapshotSettings.stimulation.GetStimStep_ref(newStimStepIndex).Enabled)
                {
                    stimStepIndex = newStimStepIndex;
                    // Landing on a step at or below the previous one means the sequence wrapped,
                    // so a new loop starts; the very first step taken also counts as loop 1.
                    if ((stimStepIndex <= oldStimStepIndex) || (oldStimStepIndex == -1))
                        stimLoopIndex++;
                    return;
                }
                i++;
            }
            // If none of the 8 steps is enabled, the indices return to loop 0 and step -1.
            ResetStimIndex(); // if none are enabled
        }

        /// <summary>
        /// Returns true when no later enabled step follows the current one in this pass; with steps
        /// 1 and 4 enabled, step 4 is last and step 1 is not.
        /// </summary>
        public bool IsLastStepIndex(AcquireMed64DataSettings snapshotSettings)
        {
            if (stimStepIndex == -1)
                return true; // if ResetStimIndex() has been called

            // A disabled current step also counts as the last, so a stop or single step request
            // ends the run.
            if (!snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).Enabled)
                return true;

            for (int i = stimStepIndex + 1; i < 8; i++)
            {
                if (snapshotSettings.stimulation.GetStimStep_ref(i).Enabled)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// called in a separate, independent thread
        /// </summary>

        private void DataAcqEntryPoint()
        {
            // Set first, so the consumer loop keeps running while the boards are being set up.
            daqActive = true;

            // since we are performing separate operations on two separate cards,
            // status changes on either card will result in exactly two events, one for each card.
            int npts = MaxSamplesPerChannel; // samples per channel from one DAQmx read call

            // desired range of analog inputs
            double maxVoltage = snapshotSettings.DaqVoltageRange_V;
            // Inputs use a symmetric range, so a 5 V setting reads from -5 V to 5 V.
            double minVoltage = -maxVoltage;

            // establish total number of points to acquire
            lock (lockDisplay)
            {
                // Integer samples per channel in each trace at 20000 samples per second; a 250 ms
                // trace gives 5000.
                nTotalPoints = (long)(snapshotSettings.DurationTotalMilliseconds / 1000.0 * 20000.0);
            }

            // double check adjusting these depending upon model and previous selections
            daq.SetAnalogOutputGain();

            // Kept null before the try so the finally block can refer to them.
            Task inputTask1       = null;
            Task inputTask2       = null;
            Task outputTask1      = null;
            Task outputTask2      = null;

            // initialize boards
            try
            {
                // one set of tasks and sample clocks for both channels!!!
                inputTask1 = new Task("aiTask1");
                inputTask2 = new Task("aiTask2");
                outputTask1 = new Task("aoTask1");
                outputTask2 = new Task("aoTask2");

                // DAQ1: start1 = Dev1/ai0, end1 = Dev1/ai7; start2 = Dev1/ai16, end = Dev1/ai23
                // DAQ2: start1 = Dev2/ai0, end1 = Dev2/ai7; start2 = Dev2/ai16, end: Dev2/ai23
                inputTask1.AIChannels.CreateVoltageChannel("Dev1/ai0:7, Dev1/ai16:23, Dev1/ai32:39, Dev1/ai48:55", 
                                                        "",
                                                        AITerminalConfiguration.Differential, minVoltage, maxVoltage,
                                                        AIVoltageUnits.Volts);
                // Each channel string names four ranges of 8 inputs, 32 differential channels per
                // board, 64 across both.
                inputTask2.AIChannels.CreateVoltageChannel("Dev2/ai0:7, Dev2/ai16:23, Dev2/ai32:39, Dev2/ai48:55",
                                                        "",
                                                        AITerminalConfiguration.Differential, minVoltage, maxVoltage,
                                                        AIVoltageUnits.Volts);

                // Both outputs of each board span -10 V to 10 V, independent of the input range.
                outputTask1.AOChannels.CreateVoltageChannel("Dev1/ao0:1",
                                                        "", -10, 10.0, AOVoltageUnits.Volts);
                outputTask2.AOChannels.CreateVoltageChannel("Dev2/ao0:1",
                                                        "", -10, 10.0, AOVoltageUnits.Volts);

                // *** CONFIGURE AIO SAMPLE CLOCK FIRST - must configure labview first to set up sample clock terms
                inputTask1.Timing.ConfigureSampleClock( "", // external sample clock input
                                                        20000.0, // "internal clock rate"
                                                        SampleClockActiveEdge.Falling, SampleQuantityMode.ContinuousSamples
                                                        );

                // need /Dev1/ai/SampleClock to provide the more generic term /ai/SampleClock
                inputTask2.Timing.ConfigureSampleClock( "/Dev1/ai/SampleClock", // External sample clock source
                                                        20000.0, SampleClockActiveEdge.Falling, SampleQuantityMode.ContinuousSamples
                                                        );

                // The second board's input and both output tasks all take Dev1's input sample
                // clock, so all four tasks run on one clock; this first finite length of 10 is
                // replaced at the start of every trace.
                outputTask1.Timing.ConfigureSampleClock( "/Dev1/ai/SampleClock", // External sample clock source
                                                        20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples,
                                                        10);

                outputTask2.Timing.ConfigureSampleClock( "/Dev1/ai/SampleClock", // External sample clock source
                                                        20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples,
                                                        10);

                // !!! control task to flush parameters set above
                inputTask1.Control( TaskAction.Verify );
                // Verifying commits the timing set so far, before the start triggers are added.
                inputTask2.Control( TaskAction.Verify );
                outputTask1.Control( TaskAction.Verify );
                outputTask2.Control( TaskAction.Verify );

                // must add START TRIGGER to "/Dev1/ai/StartTrigger" AFTER AIO SAMPLE CLOCK CONFIG
                // modify inputTask2, and outputTasks to use all external clock inputs 
                inputTask2.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger( "/Dev1/ai/StartTrigger", // External start trigger source
                                                                              DigitalEdgeStartTriggerEdge.Rising );

                // write each buffer individually and then start
                outputTask1.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger( "/Dev1/ai/StartTrigger", // External start trigger source
                                                                               DigitalEdgeStartTriggerEdge.Rising );

                // write each buffer individually and then start
                outputTask2.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger( "/Dev1/ai/StartTrigger", // External start trigger source
                                                                               DigitalEdgeStartTriggerEdge.Rising );

                // One reader and one writer per board; each read returns a channel by sample array
                // for that board.
                AnalogMultiChannelReader reader1 = new AnalogMultiChannelReader( inputTask1.Stream );
                AnalogMultiChannelReader reader2 = new AnalogMultiChannelReader( inputTask2.Stream );

                AnalogMultiChannelWriter writer1 = new AnalogMultiChannelWriter( outputTask1.Stream );
                AnalogMultiChannelWriter writer2 = new AnalogMultiChannelWriter( outputTask2.Stream );

                // Reference time for the interval schedule; it is set again only for the first
                // trace of this run.
                DateTime lastTraceStart = DateTime.Now;
                // Local copy of the mode; the loop refreshes it after each block and during waits.
                DaqModeEnum daqMode = DaqMode;
                bool stopRequested = false;
                // Numbers continue from initialTraceNumber after a pause; the run ends early
                // through the break that checks traceNum against NumTraces - 1.
                for(int traceNum = initialTraceNumber; traceNum < initialTraceNumber + snapshotSettings.NumTraces; traceNum++)
                {
                    // i.e. iterate through valid stimulus steps
                    IncrementStimIndex(snapshotSettings);
                    // but remember that step by step mode may exit in mid-stimulus as well, or stimulus may not be enabled
                    if (daqMode == DaqModeEnum.Abort)
                        break;
                    bool firstBlockOfTrace = true;
                    bool lastBlockOfTrace = false;
                    // The step chosen by IncrementStimIndex for this trace; its loop and step
                    // indices are stored with every block of the trace.
                    StimStep curStimStep = snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex);
                    int maxOutputLength = -1;
                    if (curStimStep != null)
                    {
                        // The longest waveform of the step sets the finite output length below.
                        maxOutputLength = curStimStep.GetMaxLength();
                        // Continuous output regenerates the written waveform for the whole trace,
                        // so zeros must be written after the trace to bring the outputs down.
                        if (curStimStep.ContinuousOutput)
                        {
                            outputTask1.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", // External sample clock source 
                                                                    20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.ContinuousSamples);

                            outputTask2.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", // External sample clock source
                                                                    20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.ContinuousSamples);
                        }
                        else
                        {
                            // the following two lines are the same as above, with: SampleQuantityMode.FiniteSamples and (maxOutputLength + 1)
                            outputTask1.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", // External sample clock source
                                                                    20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, maxOutputLength+1);

                            // One sample more than the longest waveform is clocked out, so for a
                            // 4000-sample waveform the task generates 4001 samples.
                            outputTask2.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", // External sample clock source
                                                                    20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, maxOutputLength+1);
                        }
                    }
                    else
                    {
                        // this won't happen because if the enabled selections, above, are not set the stimulus index will
                        // increment to position -1, then set to 0 when IncrementStimIndex is called the first time.
                        // the StimStep will then be null and the other branch of the conditional will be executed above (this).
                        outputTask1.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", // External sample clock source
                                                                20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, 10);

                        outputTask2.Timing.ConfigureSampleClock("/Dev1/ai/SampleClock", // External sample clock source
                                                                20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, 10);
                    }

                    // Commits the per-trace output timing before the waveforms are written.
                    outputTask1.Control(TaskAction.Verify);
                    outputTask2.Control(TaskAction.Verify);

                    double[,] waveformData;
                    double[,] waveformData2;

                    // Default 2 by 10 buffers of zeros are written when there is no current step.
                    waveformData = new double[2,10];
                    waveformData2 = new double[2,10];

                    // The step fills both boards' two-channel buffers to maxOutputLength and may
                    // use stimLoopIndex to vary them from loop to loop.
                    if (curStimStep != null)
                        snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).GetDaqWaveforms(out waveformData, out waveformData2, maxOutputLength, stimLoopIndex);

                    // Auto start is off, so the samples sit in the buffer until the task is
                    // started and triggered below.
                    writer1.WriteMultiSample(false, waveformData); // , open loop mode
                    writer2.WriteMultiSample(false, waveformData2); // , open loop mode

                    // The outputs and the second input task wait for Dev1's input start trigger,
                    // so inputTask1 starts last and releases all four tasks together.
                    outputTask1.Start();
                    outputTask2.Start();
                    inputTask2.Start();
                    inputTask1.Start();

                    lock(lockDisplay)
                    {
                        // Progress for the UI: the current trace and its full point count.
                        acqNumTrace = traceNum;
                        acqNumRemainingPoints = nTotalPoints;
                    }

                    // Offset of the next block from the start of this trace, in ms.
                    double blockStartOffset_ms = 0.0;

                    // Session time runs from the start of trace 0, and the FIFO records that time.
                    if(traceNum == 0)
                    {
                        sessionStartTime = DateTime.Now;
                        fbFifo.WriteSessionStartTime(sessionStartTime);
                    }

                    // Later traces carry their wall-clock offset from the session start; trace 0
                    // is always 0.
                    TimeSpan traceStartOffset = (traceNum == 0) ? TimeSpan.Zero : DateTime.Now - sessionStartTime;
                    double traceStartOffset_ms = traceStartOffset.TotalMilliseconds;

                    // On a resume, the schedule is measured from the first trace of the new run,
                    // not from the original session start.
                    if(traceNum == initialTraceNumber)
                        lastTraceStart = (traceNum == 0) ? sessionStartTime : DateTime.Now;

                    daqMode = DaqMode;
                    // Reads blocks until the trace is complete or an abort is requested.
                    while(!lastBlockOfTrace && !AbortRequested)
                    {
                        // Reads full blocks, then the rest; for a 25000-point trace that is 10000,
                        // 10000 and 5000 samples.
                        int numToRead = (int)((acqNumRemainingPoints > npts) ? npts : acqNumRemainingPoints);
                        // Both boards are read with the same count, so their blocks stay aligned
                        // sample for sample.
                        double[,] data = reader1.ReadMultiSample(numToRead);
                        double[,] data2 = reader2.ReadMultiSample(numToRead);

                        lock(lockDisplay)
                        {
                            acqNumRemainingPoints -= numToRead;
                        }

                        // The block that brings the count to zero is marked as the last of the
                        // trace.
                        if(acqNumRemainingPoints <= 0)
                            lastBlockOfTrace = true;

                        // Each block carries its trace number, trace and block offsets, first and
                        // last flags and stimulus indices, which ProcessOneBlock turns into
                        // DataBlockInfo.
                        fbFifo.WriteBlock(data, data2, numToRead, maxVoltage, traceNum, traceStartOffset_ms, 
                                            blockStartOffset_ms, firstBlockOfTrace, 
                                            lastBlockOfTrace, snapshotSettings.NumTraces, 20000.0, 
                                            snapshotSettings.DaqVoltageRange_V, snapshotSettings.ActiveChannels_cpy, sessionStartTime,
                                            stimLoopIndex, stimStepIndex);
                        PDebug.Tag( this, String.Format( "stimLoopIndex: {0}, stimStepIndex: {1}", stimLoopIndex, stimStepIndex ) );

                        firstBlockOfTrace = false;

                        // Adds 0.05 ms per sample, so a full 10000-sample block moves the offset
                        // by 500 ms.
                        blockStartOffset_ms += numToRead * (1.0 / 20000.0 * 1000.0);

                        daqMode = DaqMode;
                        // A stop is handled once per run; stopRequested keeps a pause from raising
                        // the event again on the following blocks.
                        if(!stopRequested && daqMode == DaqModeEnum.Stop)
                        {
                            // in single step, Stop should only get called in the last step
                            // in continuous mode, stopping should not activate FireStopRequested - should only be done
                            // by pressing Pause button.
                            if (asyncExecFlags == AsyncExecFlagsEnum.Pause)
                            {
                                // During a pause the stop request goes to listeners and the
                                // current trace is read to its end.
                                FireStopRequested();
                                stopRequested = true;
                            }
                            else
                            {
                                // Otherwise the current trace is cut off by the abort request,
                                // which ends this block loop.
                                RequestAbort();
                            }
                        }
                        // since you can abort from the graph, don't overwrite daqMode
                    }

                    // Inputs stop before outputs because the outputs run on the clock of the first
                    // input task.
                    inputTask1.Stop();
                    inputTask2.Stop();
                    // must stop second, since clocking and timing is argued from this context!
                    outputTask1.Stop();
                    outputTask2.Stop();

                    // write zeros on the stop
                    if (curStimStep != null && curStimStep.ContinuousOutput)
                    {
                        // to get to zero voltage out, must reconfigure to one sample clocked output
                        outputTask1.Timing.ConfigureSampleClock(null, // External sample clock source
                                                        20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, 4);

                        // Zeroing runs on the output task's own clock, since the shared input
                        // clock has stopped; four zero samples per channel are written.
                        outputTask2.Timing.ConfigureSampleClock(null, // External sample clock source
                                                        20000.0, SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, 4);

                        // the zero output must not wait for the stopped input start trigger
                        outputTask1.Triggers.StartTrigger.ConfigureNone();
                        outputTask2.Triggers.StartTrigger.ConfigureNone();

                        // now write the zeros
                        writer1.WriteMultiSample(false, new double[2, 4]);
                        writer2.WriteMultiSample(false, new double[2, 4]);

                        // verify and start
                        outputTask1.Control(TaskAction.Verify);
                        // The zero output is verified, started, allowed to finish and then stopped,
                        // leaving the tasks stopped for the next trace.
                        outputTask2.Control(TaskAction.Verify);
                        outputTask1.Start();
                        outputTask2.Start();
                        outputTask1.WaitUntilDone();
                        outputTask2.WaitUntilDone();

                        // stop to achieve clean restart
                        outputTask1.Stop();
                        outputTask2.Stop();

                        // restore the shared start trigger for the next trace
                        outputTask1.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger( "/Dev1/ai/StartTrigger", // External start trigger source
                                                                                       DigitalEdgeStartTriggerEdge.Rising );
                        outputTask2.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger( "/Dev1/ai/StartTrigger", // External start trigger source
                                                                                       DigitalEdgeStartTriggerEdge.Rising );
                    }

                    // Records the finished trace so a later pause can resume after it.
                    lastTraceNumber = traceNum;

                    // if we have reached the specified number of traces we are done (there are NumTraces in all)
                    if ((traceNum == snapshotSettings.NumTraces - 1) || 
                        ((daqMode == DaqModeEnum.Stop) && IsLastStepIndex(snapshotSettings))) 
                        break;

                    // wait until the next interval to start a new trace
                    int absoluteIntervalFractionMs = (int)(1000 * (snapshotSettings.IntervalEverySeconds - (int)snapshotSettings.IntervalEverySeconds));
                    // Fractional seconds become ms; for example 2.5 seconds gives 2 seconds and
                    // 500 ms.
                    TimeSpan absoluteInterval = new TimeSpan(0, (int)snapshotSettings.IntervalEveryHours, (int)snapshotSettings.IntervalEveryMinutes, (int)snapshotSettings.IntervalEverySeconds, absoluteIntervalFractionMs);

                    int absoluteDurationFractionMs = (int)(1000 * (snapshotSettings.DurationSeconds - (int)snapshotSettings.DurationSeconds));
                    // Trace duration built the same way as the interval.
                    TimeSpan absoluteDuration = new TimeSpan(0, (int)snapshotSettings.DurationHours, (int)snapshotSettings.DurationMinutes, (int)snapshotSettings.DurationSeconds, absoluteDurationFractionMs);

                    if (absoluteDuration > absoluteInterval)
                    {
                        // When a trace is longer than the interval, the period becomes their sum;
                        // a 3 s trace with a 2.5 s interval starts a trace every 5.5 s.
                        absoluteInterval = absoluteInterval + absoluteDuration;
                    }

                    int currentTraceNum = traceNum - initialTraceNumber;
                    // Start times are fixed multiples of the period from lastTraceStart, so delays
                    // do not build up; with a 2 s period the third trace of a run waits until 6 s.
                    TimeSpan nextTraceStart = TimeSpan.FromMilliseconds((currentTraceNum + 1) * absoluteInterval.TotalMilliseconds);

                    daqMode = DaqMode;
                    // Single step ends after the last enabled step of the pass, without waiting
                    // for the next interval.
                    if (((daqMode == DaqModeEnum.SingleStep) && IsLastStepIndex(snapshotSettings)))
                        break;
                    // Waits for the next scheduled start, checking for abort, stop and the
                    // schedule on every pass.
                    while(!AbortRequested)
                    {
                        lock( ssLock ) 
                        {
                            // Tells the UI that the node is waiting between traces.
                            settings.DoingInterval = true;
                        }

                        if( daqMode == DaqModeEnum.Stop)
                            break;

                        TimeSpan timeNow = DateTime.Now - lastTraceStart;
                        // Leaves as soon as the scheduled start time has been reached or passed.
                        if(!(timeNow < nextTraceStart))
                            break;

                        // TimeSpan responds when comparing with > or < operators
                        TimeSpan sleepTime = nextTraceStart - timeNow;
                        double msSleep = sleepTime.TotalMilliseconds;
                        // Sleeps at most 200 ms at a time, so a mode change is seen within about
                        // 200 ms even during a long interval.
                        Thread.Sleep((int)(msSleep < 200 ? msSleep : 200));

                        daqMode = DaqMode;
                    }

                    lock( ssLock ) 
                    {
                        // Cleared on every exit from the wait, including on stop or abort.
                        settings.DoingInterval = false;
                    }

                    daqMode = DaqMode; 
                    // A stop during the wait ends the run once the stimulus sequence is at its
                    // last enabled step; otherwise the next trace starts.
                    if (daqMode == DaqModeEnum.Stop && IsLastStepIndex(snapshotSettings))
                        break;

                }  // repeat for settings.NumTraces
            }
            catch( DaqException ex )
            {
                // DAQmx failures are reported to the user and end the run with a stop request
                // instead of an exception.
                var errorString = string.Format("Error: {0}, Message: {1}, Data: {2}", ex.Error, ex.Message, ex.Data);

                iNodeUi.WarningMessageBox( "DAQ operation failed\n" + errorString );
                RequestStop();
            }
            catch( Exception ex )
            {
                iNodeUi.WarningMessageBox( "DAQ operation failed" );
                // Any other failure is shown, logged and ends the run with a stop request.
                PDebug.Ex( this, String.Format( "DAQ failed: {0}, Message {1}", 
                    ex.ToString(), ex.Message ) );
                RequestStop();
            }
            finally
            {
                // The tasks are disposed on every exit path, releasing both boards before the next
                // run creates new tasks.
                inputTask1.Dispose();
                inputTask2.Dispose();
                outputTask1.Dispose();
                outputTask2.Dispose();
            }

            // Cleared only after the boards are released; AsyncMainLoop then drains whatever
            // remains in the FIFO and returns.
            daqActive = false;

            FireStopExecuted();
        }
        # endregion // primary entry points, called from MainWindow

        # region save, load settings
        /// <summary>
        /// Caller must catch exceptions
        /// </summary>

        public override void SaveSettingsToStream( StreamWriter sw )
        {
            // Held under ssLock so the acquisition thread never sees a half-updated settings
            // object.
            lock( ssLock ) { settings.SaveToStream( sw ); }
        }

        /// <summary>
        /// Caller must catch exceptions
        /// </summary>

        public override void ReadSettingsFromXml( XmlTextReader tr )
        {
            // Loading replaces live settings only; a running acquisition keeps its snapshot until
            // the next start.
            lock( ssLock ) { settings.ReadFromXml( tr ); }
        }
        # endregion // save, load settings

        # region markers
        public override void MarkPhase( string phaseName )
        {
            double displayTime;

            lock( ssLock )
            {
                // Short traces put the marker at the end of the trace, longer ones at 550 ms after
                // trace start; for a trace at 1000 ms, a 300 ms duration gives 1.3 s and a 2000 ms
                // duration gives 1.55 s.
                if( currentTraceDuration_ms < minDelay_ms )
                    displayTime = (currentTraceStartTime_ms + currentTraceDuration_ms) / 1000.0;
                else
                    displayTime = (currentTraceStartTime_ms + 550) / 1000.0;

                PhaseMarkers.PhaseMarker marker = new PhaseMarkers.PhaseMarker(displayTime, currentBlock, currentTrace, phaseName);

                // The marker holds the time in seconds together with the block and trace numbers
                // from the last processed block.
                protocol.PhaseMarkersList.Insert(marker);
            }
        }
        #endregion // markers
        #endregion
    }
}
