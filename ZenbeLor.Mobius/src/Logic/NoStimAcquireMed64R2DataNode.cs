/*
 * Runs timed multi-trace recordings from a 64-channel amplifier. The UI thread validates the
 * settings, opens the file-backed FIFO and starts a dedicated acquisition thread that works on a
 * cloned snapshot of the settings. That thread reinitializes the amplifier and starts acquisition
 * for each trace. Each time the amplifier callback raises blockCount, it writes the latest
 * matrices into the FIFO, then waits out an inter-trace interval scheduled from the run's start.
 * Meanwhile AsyncMainLoop drains the FIFO through ProcessOneBlock, which adds sample times, fires
 * data packets downstream and requests a stop after the last block of the final trace. DaqMode,
 * guarded by polling, is the stop signal shared by these threads, and the stop and exit cleanups
 * join the acquisition thread before they close the FIFO.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Xml;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// This subclass collects data from channels of a Med64 headstage and stores/outputs the
    /// data.
    /// </summary>
    public class NoStimAcquireMed64R2DataNode : BaseAsyncProducerNode
    {
        /// <summary>
        /// This enumeration defines the modes in which the data acquisition subsystem
        /// can exist at any given time.
        /// </summary>
        private enum DaqModeEnum
        {
            /// <summary>
            /// Any reference to this constant signifies that the current execution mode is to abort.
            /// (Although this constant is not really used).
            /// </summary>
            Abort,
            /// <summary>
            /// Any reference to this constant signifies that the current execution mode is to stop data collection
            /// and stimulation (if enabled).
            /// </summary>
            Stop,
            /// <summary>
            /// Any reference to this constant signifies that the current execution mode is to collect and
            /// store data continuously, and stimulation (if enabled) is to be performed according to the 
            /// Stimulation Step List.
            /// </summary>
            Continuous,
            /// <summary>
            /// Any reference to this constant signifies that the current execution mode is to collect and
            /// store data a single block, and stimulation (if enabled) is to be performed according to the 
            /// Stimulation Step List.
            /// </summary>
            SingleStep
        }

        /// <summary>
        /// Shortest accepted trace duration; InitFromStop rejects anything below it, and it is also
        /// the dt passed to the FIFO when PreAmpGain is set.
        /// </summary>
        private const double minDuration_ms = 10.0;
        /// <summary>
        /// Smallest inter-trace interval for multi-trace runs. It also equals the span of one full
        /// 10000-sample block at 0.05 ms per sample, which is why the acquisition thread divides
        /// the trace duration by it to count expected blocks; MarkPhase uses it as its short-trace
        /// threshold.
        /// </summary>
        private const double minDelay_ms = 500.0;
        /// <summary>
        /// Length of the ActiveChannels_cpy array that InitFromStop scans for at least one selected
        /// channel.
        /// </summary>
        private const int nChannels = 64;

        /// <summary>
        /// Local snapshot settings struct filled with a snapshot of node settings immediately
        /// before the asynchronous thread is spun off.  This is a convenience to the async
        /// thread which will thus always see one consistent set of settings for the entire
        /// time the thread is running.
        /// </summary>
        private NoStimAcquireMed64R2DataSettings snapshotSettings = null;
        /// <summary>
        /// Lock for object to protect access to ss
        /// </summary>
        public object ssLock = new object();
        /// <summary>
        /// All settings for this node.  To be accessed ONLY using Monitor.TryEnter(ssLock). However,
        /// synchronous actions like GUI can use Monitor.Enter without risk of deadlock.
        /// </summary>
        public NoStimAcquireMed64R2DataSettings settings = new NoStimAcquireMed64R2DataSettings();

        /// <summary>
        /// This object is used as a lock any time execution mode is to be modified.
        /// </summary>
        public object polling = new object();
        /// <summary>
        /// The thread that this class runs within in order to perform
        /// asynchronous data collection and storage.
        /// </summary>
        private Thread asyncDataAcqThread = null;
        /// <summary>
        /// Current execution mode.
        /// </summary>
        private DaqModeEnum daqMode = DaqModeEnum.Stop;

        /// <summary>
        /// File name without directory, built once per start from sessionStartTime; it travels
        /// downstream inside every DataBlockInfo.
        /// </summary>
        private string shortDataFilename = String.Empty;
        /// <summary>
        /// Same name under the protocol's BaseDirectory; used as the FIFO's output file and as the
        /// base for the workflow file names written on stop.
        /// </summary>
        private string longDataFilename = String.Empty;
        /// <summary>
        /// Created once in the constructor and reused: opened per start in InitFromStop, written by
        /// the acquisition thread, read by ProcessOneBlock, and closed on stop or exit but not on
        /// pause.
        /// </summary>
        private FileBasedFifo fbFifo = null;
        private DateTime sessionStartTime;

        /// <summary>
        /// Lock for acqNumRemainingPoints, acqNumTrace, outNumRemainingPoints,
        /// and outNumTrace.
        /// </summary>
        private object lockDisplay = new object();
        /// <summary>
        /// Number of remaining input points to acquire.
        /// </summary>
        private long acqNumRemainingPoints = 0;
        /// <summary>
        /// Current input trace number which has been acquired.
        /// </summary>
        private int acqNumTrace = 0;
        /// <summary>
        /// Number of remaining output points to retrieve.
        /// </summary>
        private long outNumRemainingPoints = 0;
        /// <summary>
        /// Current output trace number from which data has been retrieved for display.
        /// </summary>
        private int outNumTrace = 0;
        /// <summary>
        /// Samples per trace at 20 kHz, set when the acquisition thread starts; ProcessOneBlock
        /// reloads outNumRemainingPoints from it on each trace's first block.
        /// </summary>
        private long nTotalPoints = 0;

        /// <summary>
        /// First trace number of the current run: 0 after a start from stop, lastTraceNumber + 1
        /// after a resume from pause.
        /// </summary>
        private int initialTraceNumber = 0;
        /// <summary>
        /// Last trace whose inter-trace wait has begun; -1 until the first trace finishes.
        /// </summary>
        private int lastTraceNumber = -1;
        Daq daq = new Daq();
        /// <summary>
        /// True while DataAcqEntryPointR2 is running; AsyncMainLoop keeps looping while it is set
        /// or while the FIFO still holds blocks.
        /// </summary>
        bool daqActive = false;
        TimeSpan sleepCorrection = TimeSpan.Zero;

        //---------------------------------------------------------------------
        /// <summary>
        /// Event signalling a STOP request.
        /// </summary>
        public event System.EventHandler StopRequested
        {
            add { stopRequestedHandler += value; }
            remove { stopRequestedHandler -= value; }
        }
        /// <summary>
        /// Event signalling that a STOP has been executed.
        /// </summary>
        public event System.EventHandler StopExecuted
        {
            add { stopExecutedHandler += value; }
            remove { stopExecutedHandler -= value; }
        }
        //---------------------------------------------------------------------


        System.EventHandler stopRequestedHandler;
        System.EventHandler stopExecutedHandler;



        /// <summary>
        /// Constructor
        /// </summary>
        public NoStimAcquireMed64R2DataNode(Node node, Protocol protocol) : base(node, protocol)
        {
            // Stimulation indices start at loop 0 and step -1, so the first IncrementStimIndex
            // selects the first enabled step.
            ResetStimIndex();

            fbFifo = new FileBasedFifo();
            CreateAsyncThread();
            // Throws if the amplifier cannot be initialized or reports an unexpected type, so
            // construction fails when no matching amplifier is reachable.
            CheckAmplifierConnection();
            HaveRunTecellaAmpCalibration = false;
            // The callback delegate is kept in a field, so it stays referenced for the node's
            // lifetime after it is handed to the amplifier API.
            del = new TecellaAmplifier.FuncPass2Matrix(StoreAcquiredData);
            TecellaAmplifier.API.AssignCallback(del);
        }

        private void CheckAmplifierConnection()
        {
            TecellaAmplifier.API.TecellaFinalize(); // just in case it was started up elsewhere
            bool success = TecellaAmplifier.API.TecellaInitialize();
            if (!success)
                throw new Exception("PROBLEM INITIALIZING AMADEUS AMPLIFIER - IS IT TURNED ON AND CONNECTED TO THE PC?\n\n");

            // String.Compare must return 0 for the expected type; any other feature string,
            // including null, throws with the reported text appended.
            string result = TecellaAmplifier.API.TecellaAmpFeatures();
            if (String.Compare(result, "Amadeus") != 0)
                throw new Exception("Problem Initializing Amplifier - wrong amplifier type: Expecting Amadeus not " + result);

            // The check ends by finalizing again; the acquisition thread reopens the amplifier on
            // every start.
            TecellaAmplifier.API.TecellaFinalizeUsingFile();
        }

        /// <summary>
        /// Property to allow access to the protocol settings. This will
        /// typically be used by the UI.
        /// </summary>
        public ProtocolSettings ProtocolSettings
        {
            // Returns the protocol's own settings object; this class locks on that same object
            // when it reads OutputEnabled, BaseDirectory and WorkflowBaseName.
            get { return protocol.settings; }
        }

        /// <summary>
        /// Accessor for daqMode.
        /// </summary>
        private DaqModeEnum DaqMode
        {
            get
            {
                // Reads and writes go through the polling lock because the UI thread sets the mode
                // while the acquisition thread and AsyncMainLoop read or change it.
                lock (polling) { return daqMode; }
            }
            set
            {
                lock (polling) { daqMode = value; }
            }
        }

        /// <summary>
        /// This method is called to signal a STOP request to any receiver via
        /// an event.
        /// </summary>
        private void FireStopRequested()
        {
            // Both events are raised from the acquisition thread, so their handlers run on that
            // thread.
            if (stopRequestedHandler != null)
                stopRequestedHandler(this, EventArgs.Empty);
        }

        /// <summary>
        /// This method is called to signal a STOP execution point to any receiver via
        /// an event.
        /// </summary>
        private void FireStopExecuted()
        {
            if (stopExecutedHandler != null)
                stopExecutedHandler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns number of input data points which are yet to be acquired for the trace
        /// of which data is currently being acquired.
        /// </summary>
        public long AcqNumRemainingPoints
        {
            get
            {
                lock (lockDisplay) { return acqNumRemainingPoints; }
            }
        }
        /// <summary>
        /// Returns trace number of which input data is currently being acquired.
        /// </summary>
        public int AcqNumTrace
        {
            get
            {
                lock (lockDisplay) { return acqNumTrace; }
            }
        }
        /// <summary>
        /// Returns number of output data points which are yet to be retrieved for the output trace.
        /// </summary>
        public long OutNumRemainingPoints
        {
            get
            {
                lock (lockDisplay) { return outNumRemainingPoints; }
            }
        }
        /// <summary>
        /// Returns trace number of output data which is currently being retrieved from the
        /// input data.
        /// </summary>
        public int OutNumTrace
        {
            get
            {
                lock (lockDisplay) { return outNumTrace; }
            }
        }

        /// <summary>
        /// This method sets the execution mode to single step and delegates the actual
        /// initialization activities to a more general helper method.
        /// </summary>
        public override string InitOnStepFwdFromStop()
        {
            DaqMode = DaqModeEnum.SingleStep;
            return InitFromStop();
        }

        /// <summary>
        /// This method sets the execution mode to continuous acqusition and delegates the actual
        /// initialization activities to a more general helper method.
        /// </summary>
        public override string InitOnStartFromStop()
        {
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        /// <summary>
        /// This method sets the execution mode to continuous acqusition and delegates the actual
        /// initialization activities to a more general helper method.
        /// </summary>
        public override string InitOnRecordFromStop()
        {
            // Same path as a plain start; whether a file is written is decided in InitFromStop
            // from the protocol's OutputEnabled and the node's EnableStorageAcquireNode.
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        private string InitFromStop()
        {
            // Returns null when acquisition was started, otherwise a message for the caller; every
            // failed check returns before the FIFO is opened or a thread is started.
            ResetStimIndex();
            string result = "";
            lock (ssLock)
            {
                // check that something is selected to be acquired
                bool oneOrMoreChannels = false;
                // Only the first nChannels entries are checked; a run needs at least one true
                // entry.
                bool[] ach = settings.ActiveChannels_cpy;
                for (int i = 0; i < nChannels; i++) // check it
                    if (ach[i])
                    {
                        oneOrMoreChannels = true;
                        break;
                    }
                if (!oneOrMoreChannels)
                {
                    result = "No channels selected";
                    return result;
                }

                // Make sure the min duration is supported
                if (settings.DurationTotalMilliseconds < minDuration_ms)
                {
                    result = "Trace duration is less than " + minDuration_ms + " ms";
                    return result;
                }
                // Make sure the inter-trace interval is at least minDelay_ms, if doing multiple traces
                if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds < minDelay_ms)
                {
                    result = "Trace interval must be greater than or equal to " + minDelay_ms + " ms";
                    return result;
                }
                // Make sure the inter-trace interval is > trace duration, if doing multiple traces
                if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds <= settings.DurationTotalMilliseconds)
                {
                    // Example: 3 traces with a 1000 ms interval and a 1200 ms duration pass the
                    // 500 ms minimum but stop here. A single trace skips both interval checks.
                    result = "Trace interval must be greater than the trace duration";
                    return result;
                }

                bool isSpecifyOutputFile;
                lock (protocol.settings) { isSpecifyOutputFile = protocol.settings.OutputEnabled; }
                // Output needs both the protocol and this node to allow it; when it is off, the
                // FIFO is opened with a null file name.
                if (isSpecifyOutputFile && !settings.EnableStorageAcquireNode)
                    isSpecifyOutputFile = false;

                sessionStartTime = DateTime.Now;
                // De-duplicate, because we want every trace to have the same output filename
                lock (protocol.settings)
                {
                    // Both names come from the same sessionStartTime and modifier, so they differ
                    // only by directory.
                    shortDataFilename = StringAids.GenerateDataFileName(String.Empty, sessionStartTime,
                        settings.FilenameModifier, "modat");
                    longDataFilename = StringAids.GenerateDataFileName(protocol.settings.BaseDirectory, sessionStartTime,
                        settings.FilenameModifier, "modat");
                }
                double samplingRate_Hz = 20000.0;
                double dv = 0;
                double resolution_V = 0;
                lock (ssLock)
                {
                    resolution_V = settings.ElectrodeVoltageRange_uV / 1e6;
                }
                // Example: an ElectrodeVoltageRange_uV of 200000 gives resolution_V 0.2 and dv =
                // 0.2 * 1000 / 32767, about 0.0061. The range is the one stored by an earlier
                // run's amplifier initialization or by loaded settings, because that
                // initialization runs later, on the acquisition thread.
                dv = resolution_V * 1000.0 / 32767.0;
                double dt = 0;
                if (settings.PreAmpGain)
                    dt = minDuration_ms;
                else
                    dt = 1.0;
                // Open returns null on success or an error text; InitFromStop passes that text
                // back unchanged and does not start acquisition.
                result = fbFifo.Open(isSpecifyOutputFile ? longDataFilename : null,
                    isSpecifyOutputFile, MaxSamplesPerBlock, settings.NumTraces,
                    settings.NumBlocksPerTrace, samplingRate_Hz, settings.DurationTotalMilliseconds,
                    settings.DaqVoltageRange_V, dt, dv, settings.ActiveChannels_cpy, sessionStartTime);
                if (result != null)
                    return result;

                // A start from stop always numbers traces from 0.
                initialTraceNumber = 0;
                lastTraceNumber = -1;
            }

            // Called after ssLock is released; StartDataAcq takes ssLock itself to clone the
            // settings.
            StartDataAcq();

            return null;
        }

        /// <summary>
        /// Maximum number of DAQ samples per "block".
        /// </summary>
        private int MaxSamplesPerBlock
        {
            // 10000 samples at 20 kHz (0.05 ms each) span 500 ms.
            get { return 10000; }
        }

        private void InitFromPause()
        {
            // lastTraceNumber is set only when an inter-trace wait begins. A pause during the
            // first trace therefore gives -1 + 1 = 0 and repeats trace 0, while a pause during the
            // wait after trace 2 resumes at trace 3.
            initialTraceNumber = lastTraceNumber + 1;

            StartDataAcq();
        }

        /// <summary>
        /// This method sets the execution mode to continuous acquisition, and then
        /// InitFromPause() which starts the async thread.
        /// </summary>
        public override void InitOnStartFromPause()
        {
            DaqMode = DaqModeEnum.Continuous;
            InitFromPause();
        }

        /// <summary>
        /// This method sets the execution mode to single step, and then InitFromPause()
        /// which starts the async thread.
        /// </summary>
        public override void InitOnStepFwdFromPause()
        {
            DaqMode = DaqModeEnum.SingleStep;
            InitFromPause();
        }

        /// <summary>
        /// This method stops the asynchronous data acquisition that may be running.
        /// </summary>
        protected override void CleanupOnPause()
        {
            // Only the thread is joined; the FIFO stays open, so blocks written after a resume go
            // to the same open FIFO.
            StopDataAcq();
        }

        protected override void CleanupOnStop()
        {
            StopDataAcq(); // just in case async thread is still running
            // Closed only after StopDataAcq has joined the acquisition thread, so its WriteBlock
            // calls have ended.
            fbFifo.Close();

            // Sends a control packet flagged StopPacket downstream; exit sends ExitPacket instead.
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.StopPacket));
 
            lock (protocol.settings)
            {
                // With output enabled, two workflow files are named from the data file: the
                // protocol itself, tagged acquisition, and an analysis workflow tagged analysis
                // with sequence "1", built from the data file, channels, trace count and duration.
                if (protocol.settings.OutputEnabled)
                {
                    string protocolFilename = StringAids.GenerateFileName(longDataFilename,
                        protocol.settings.WorkflowBaseName, null, null, null, null,
                        "acquisition", null, "moflo");
                    protocol.SaveToFile(protocolFilename);

                    string analysisFilename = StringAids.GenerateFileName(longDataFilename,
                        protocol.settings.WorkflowBaseName, null, null, null, "1",
                        "analysis", null, "moflo");
                    protocol.SaveAnalysisWorkflow(longDataFilename, settings.ActiveChannels_cpy,
                        settings.NumTraces, settings.DurationTotalMilliseconds, analysisFilename);
                }
            }
        }

        /// <summary>
        /// This method is called when node is being deconstructed.
        /// </summary>
        protected override void CleanupOnExit()
        {
            // Same teardown as stop, but no workflow files are saved.
            StopDataAcq(); // just in case async thread is still running
            fbFifo.Close();

            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.ExitPacket));
        }

        /// <summary>
        /// Method to kick off the actual data acquisition process, which takes place in
        /// in a separate thread.  The basic idea here is to synchronize with the Async thread
        /// before allowing the Sync thread to change the execution mode to Continuous.  This 
        /// ensures that the current execution mode is always Stop before entering Continuous 
        /// mode (or any other mode for that matter).
        /// </summary>
        private void StartDataAcq()
        {

            // Obtain settings snapshot immediately before starting async thread.
            // This is guaranteed to be consistent within async thread and it
            // also avoids locking *ssLock* during the lifetime of the thread.
            lock (ssLock)
            {
                // The snapshot is taken on every start and resume, so settings edited while paused
                // apply to the resumed traces.
                snapshotSettings = (NoStimAcquireMed64R2DataSettings)settings.Clone();
            }

            // Start async thread
            asyncDataAcqThread = new Thread(new ThreadStart(DataAcqEntryPointR2));
            asyncDataAcqThread.Priority = ThreadPriority.AboveNormal;    // This thread must be sensitive to timing events

            asyncDataAcqThread.Start();
            // Polls in 100 ms steps until the new thread reports alive, then returns to the
            // caller.
            while (!asyncDataAcqThread.IsAlive)
                Thread.Sleep(100);
        }


        /// <summary>
        /// This method sets execution mode to stop and waits for the asynchronous thread to
        /// die before returning to the caller.
        /// </summary>
        private void StopDataAcq()
        {
            // The acquisition thread notices Stop at its next poll, every 50 ms during a trace and
            // at most every 200 ms during an interval, and then winds down.
            DaqMode = DaqModeEnum.Stop;

            // Blocks the caller until the thread has exited; the null test covers the case where
            // no run was ever started.
            while (asyncDataAcqThread != null && asyncDataAcqThread.IsAlive)
                Thread.Sleep(100);
        }


        /// <summary>
        /// Process one of the blocks which has been acquired and pass the data on
        /// to the downstream nodes.
        /// </summary>
        private void ProcessOneBlock()
        {
            NoStimAcquireMed64R2DataSettings ThisSettings;
            lock (ssLock)
            {
                // Clones the live settings for each block, not the snapshot, so the channel and
                // duration values sent downstream follow edits made during the run.
                ThisSettings = (NoStimAcquireMed64R2DataSettings)settings.Clone();
            }

            NativeDataFileBlock dataBlock = fbFifo.ReadBlock();
            // A null or empty read fires nothing and leaves the progress counters unchanged.
            if (dataBlock == null || dataBlock.NumSamples == 0)
                return;

            double dt = 0.05;   // 20K Hz
            // tracePeriod is the block length in ms: 10000 samples * 0.05 = 500 ms.
            double tracePeriod = dataBlock.NumSamples * dt;
            DateTime traceStartTime = sessionStartTime;
            DataBlockInfo blockInfo = new DataBlockInfo(dataBlock.BlockNumber, dataBlock.TraceNumber,
                shortDataFilename, traceStartTime,
                dataBlock.BlockStartOffset, dataBlock.TraceStartOffset,
                dataBlock.IsLastBlockOfTrace, dataBlock.IsFirstBlockOfTrace,
                DataBlockInfo.BlockType.ForwardNew,
                ThisSettings.ActiveChannels_cpy, 20000.0, tracePeriod,
                ThisSettings.DurationTotalMilliseconds, dataBlock.StimulationLoop, dataBlock.StimulationStep);

            // time for individual samples, starting at the block's start offset
            double blockOffset_ms = dataBlock.BlockStartOffset.TotalMilliseconds;
            double[] t = new double[dataBlock.NumSamples];
            // Example: a block starting 500 ms into its trace gets t[0] = 500 and t[9999] =
            // 999.95.
            for (int i = 0; i < dataBlock.NumSamples; i++)
                t[i] = i * dt + blockOffset_ms;

            TypeMed64Data my = new TypeMed64Data(t, dataBlock.Data, ThisSettings.DaqVoltageRange_V, blockInfo);

            // show diagnostics

            currentTraceStartTime_ms = dataBlock.BlockStartOffset.TotalMilliseconds + dataBlock.TraceStartOffset.TotalMilliseconds;
            // These fields feed MarkPhase. currentTraceStartTime_ms is this block's start relative
            // to the session, e.g. a 2000 ms trace offset plus a 500 ms block offset gives 2500.
            currentBlock = dataBlock.BlockNumber;
            currentTrace = dataBlock.TraceNumber;
            currentTraceDuration_ms = blockInfo.TraceDuration_ms;
            PDebug.Tag(this, string.Format("\nblockoffset = {0} traceoffset = {1} blocknum = {2} tracenum = {3} x[0]= {4}",
                dataBlock.BlockStartOffset.TotalMilliseconds, dataBlock.TraceStartOffset.TotalMilliseconds, currentBlock, currentTrace, t[0]));

            // Downstream receives the block before the progress counters are updated.
            FirePacketReady(new DataPacketEventArgs(my));

            lock (lockDisplay)
            {
                outNumTrace = dataBlock.TraceNumber;
                // The first block of each trace reloads the count, and each block then subtracts
                // its size: 20000 points leave 10000 after one full block and 0 after two.
                if (dataBlock.IsFirstBlockOfTrace)
                    outNumRemainingPoints = nTotalPoints;
                outNumRemainingPoints -= dataBlock.NumSamples;
            }

            // Trace numbers count from the session start, so the stop below is requested on the
            // final block of trace NumTraces - 1, even in a run resumed from pause.
            iNodeUi.UpdateDisplay();
            // When number of traces has been reached, set current execution mode to Stop.
            if (ThisSettings.NumTraces - 1 == dataBlock.TraceNumber  && dataBlock.IsLastBlockOfTrace)
                RequestStop();
        }

        /// <summary>
        /// Main 'async' data acquisition "loop".
        /// </summary>
        protected override void AsyncMainLoop()
        {
            // The loop outlives acquisition: after daqActive clears, it keeps running until every
            // queued block has been passed on.
            while (daqActive || fbFifo.HasBlockReady)
            {
                if (fbFifo.HasBlockReady)
                    ProcessOneBlock();
                // Sleeps only while acquisition is still running and nothing is queued; while
                // draining, it loops without pausing.
                if (daqActive && !fbFifo.HasBlockReady)
                    Thread.Sleep(100);
                AsyncExecFlagsEnum eFlags = AsyncExecFlags;
                // A pause, stop or exit request from the base class becomes DaqMode Stop, which
                // the acquisition thread polls.
                if (eFlags == AsyncExecFlagsEnum.Pause ||
                    eFlags == AsyncExecFlagsEnum.Stop  ||
                    eFlags == AsyncExecFlagsEnum.Exit     )
                    DaqMode = DaqModeEnum.Stop;
            }
        }

        /// <summary>
        /// Current stimulation repetition count and step (0-7); both are stamped into every FIFO
        /// block and used by SetupStimulator.
        /// </summary>
        private int stimLoopIndex;
        private int stimStepIndex;
        /// <summary>
        /// Written by ProcessOneBlock for the most recent block and read by MarkPhase.
        /// </summary>
        private double currentTraceStartTime_ms;
        private int currentBlock;
        private int currentTrace;
        private double currentTraceDuration_ms;

        //incremented once per repetition, ignoring all steps which don't have repetitions enabled
        private void ResetStimIndex()
        {
            // Step -1 means no step is chosen, and IsLastStepIndex treats it as the last step.
            stimLoopIndex = 0;
            stimStepIndex = -1;
   
        }

        private void IncrementStimIndex(NoStimAcquireMed64R2DataSettings snapshotSettings)
        {
            int loopcount = 0;
            int prevstimstepindex = stimStepIndex;            
            int index = stimStepIndex;

            // Scans at most all 8 steps, starting just after the current one and wrapping. Example
            // with steps 2 and 5 enabled, from -1: the scan 0,1,2 selects step 2 and the loop
            // becomes 1. The next call selects 5 with the loop still 1. The next call wraps
            // through 6,7,0,1,2, and since 2 <= 5 the loop becomes 2.
            for (; loopcount < 8; loopcount++)
            {
                
                index = ( index + 1 ) % 8;

                if (snapshotSettings.stimulation.GetStimStep_ref(index).Enabled)
                {
                    //ok ... we have found the index of the next valid stimstep
                    stimStepIndex = index;
                    // With a single enabled step, the new index equals the previous one, so every
                    // call counts as a new loop.
                    if( stimStepIndex <= prevstimstepindex || prevstimstepindex == -1 )
                        stimLoopIndex++;
                   
                    return;
                }
            }
            //can only get here if no stimsteps are valid.
            ResetStimIndex();
        }




        public bool IsLastStepIndex(NoStimAcquireMed64R2DataSettings snapshotSettings)
        {
            // Returns true when no step is selected, the selected step is disabled, or no later
            // index up to 7 is enabled. With steps 2 and 5 enabled, step 2 gives false and step 5
            // gives true.
            if (stimStepIndex == -1)
                return true;

            if (!snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).Enabled)
                return true;

            for(int i = stimStepIndex+1; i < 8; i++)
            {
                if (snapshotSettings.stimulation.GetStimStep_ref(i).Enabled)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Entry point of async data acquisition thread.
        /// </summary>
        private void DataAcqEntryPointR2()
        {
            Console.WriteLine("Entering DataAcqEntryPointR2");
            daqActive = true;

            int sampsPerBlock = MaxSamplesPerBlock; // max reads/writes per block
            // The DAQ voltage range, passed unchanged to every WriteBlock call.
            double resolution = snapshotSettings.DaqVoltageRange_V;   // just for output file size

            DateTime intervalStart = DateTime.Now;
            // A local copy of the mode, refreshed from DaqMode at each poll point; the trace loop
            // condition reads it.
            DaqModeEnum daqMode = DaqMode;
            bool isSignaledStop = false;

            lock (lockDisplay)
            {
                // Example: 1200 ms gives 1.2 * 20000 = 24000 points per trace.
                nTotalPoints = (long)(snapshotSettings.DurationTotalMilliseconds / 1000.0 * 20000.0);  // 20 kHz
            }

            // Reopens the amplifier on this thread; if initialization fails, the mode becomes
            // Abort and the trace loop below does not run.
            InitializeTecellaAmplifier();
            daqMode = DaqMode;

            bool isIncrementStimIndex = stimStepIndex == -1;

            // Loop to the specified number of traces
            for (int traceIndex = initialTraceNumber + snapshotSettings.NumTraces, currentTrace = initialTraceNumber;
                    currentTrace < traceIndex && daqMode != DaqModeEnum.Abort; currentTrace++)
            {
                // Inside this loop, currentTrace is the loop's own local and hides the field of
                // the same name; traceIndex is the exclusive end, initialTraceNumber + NumTraces.
                Console.WriteLine("Begin trace# " + currentTrace);

                // True only while no step is chosen, so the first trace selects a step; later
                // traces use the advance made before each inter-trace wait.
                if (isIncrementStimIndex)
                {
                    IncrementStimIndex(snapshotSettings);
                    isIncrementStimIndex = false;
                }

                bool isFirstBofT = true;
                bool isLastBofT = false;
 
                lock (lockDisplay)
                {
                    this.acqNumTrace = currentTrace;
                    this.acqNumRemainingPoints = nTotalPoints;
                }

                double currentBlockOffset_ms = 0;

                // Only trace 0 resets the session clock and records it in the FIFO; resumed runs
                // keep the earlier sessionStartTime, so their trace offsets continue from it.
                if (currentTrace == 0)
                {
                    sessionStartTime = DateTime.Now;
                    fbFifo.WriteSessionStartTime(sessionStartTime);
                }
                    
                // Example: a trace starting 4.2 s after the session start gets a 4200 ms offset;
                // trace 0 is pinned to 0.
                TimeSpan traceStartOffset = currentTrace == 0 ? TimeSpan.Zero : DateTime.Now - sessionStartTime;
                double currentTraceOffset_ms = traceStartOffset.TotalMilliseconds;

                // intervalStart anchors this run's schedule: the session start for trace 0,
                // otherwise the moment of resuming.
                if (currentTrace == initialTraceNumber)
                    intervalStart = currentTrace == 0 ? sessionStartTime : DateTime.Now;

                // Calculate the interval and duration for the inter-trace interval
                // Interval.
                int intervalEveryMilliseconds = (int)((double)1000 *
                    (snapshotSettings.IntervalEverySeconds -
                    (int)snapshotSettings.IntervalEverySeconds));
                // Fractional seconds become milliseconds: an IntervalEverySeconds of 2.75 gives 2
                // s plus (int)(1000 * 0.75) = 750 ms. The duration below is split the same way.
                TimeSpan tsInterval = new TimeSpan(0, snapshotSettings.IntervalEveryHours,
                    snapshotSettings.IntervalEveryMinutes, (int)snapshotSettings.IntervalEverySeconds,
                    intervalEveryMilliseconds);
                int durationMilliseconds = (int)((double)1000 *
                    (snapshotSettings.DurationSeconds -
                    (int)snapshotSettings.DurationSeconds));
                TimeSpan tsDuration = new TimeSpan(0, snapshotSettings.DurationHours,
                    snapshotSettings.DurationMinutes, (int)snapshotSettings.DurationSeconds,
                    durationMilliseconds);

                // calculate how many blocks are expected for this trace

                int MaximumDelay = (int)Math.Ceiling(tsDuration.TotalMilliseconds / minDelay_ms);
                // MaximumDelay above counts 500 ms blocks, e.g. 1200 ms gives ceil(2.4) = 3. If
                // the duration exceeds the interval, as can happen with one trace, the interval
                // grows by a full duration: a 1000 ms duration with a 0 interval gives 1000 ms.
                if (tsDuration > tsInterval)
                    tsInterval += tsDuration; // need at least one additional full max length delay between protocols


                // Each trace begins with stimulation source and holding set to 0 and a fresh
                // acquisition start; StopAcquisition is called after the block loop.
                TecellaAmplifier.API.SetStimulationSourceAndHolding(0);

                TecellaAmplifier.API.StartAcquisition();


                // The callback's counter is zeroed under aLock, so block counts are per trace.
                lock (aLock) { blockCount = 0; }

                // Loop until acquisition of the data for this trace is completed.
                int iBlock = 0;
                int iBlockLast = 0;
                // The loop exits once the callback count passes this number: with 3 expected
                // blocks, the 4th callback ends the trace.
                int numberOfExpectedBlocks = MaximumDelay;
                // AbortRequested comes from the base class; this loop calls RequestAbort when Stop
                // is seen outside a pause.
                while (!AbortRequested)
                {
                    lock (aLock) { iBlock = blockCount; }
                    if(iBlock > numberOfExpectedBlocks)
                    { 
                        break;
                    }
             
                    // When another block is available, write it to the FIFO.
                    if (iBlock > iBlockLast)
                    {
                        Console.WriteLine("Output block# " + iBlock);
                        sampsPerBlock = MaxSamplesPerBlock;
                        // Each new callback writes at most one block of min(10000, remaining)
                        // points. 24000 points give 10000, 10000 and then 4000, and the third
                        // block is marked last of its trace.
                        int cnt = (int)(acqNumRemainingPoints > sampsPerBlock ? sampsPerBlock :
                            acqNumRemainingPoints);
                        lock (lockDisplay) { acqNumRemainingPoints -= cnt; }
                        if (acqNumRemainingPoints <= 0)
                            isLastBofT = true;

                        PDebug.Tag(String.Format("Trace#: {0}, traceOffset_ms: {1}, blockOffset_ms: {2}, isFirstBofT: {3}, isLastBofT: {4}",
                            currentTrace, currentTraceOffset_ms, currentBlockOffset_ms, isFirstBofT, isLastBofT));

                        // matLock keeps the callback from replacing mat1 and mat2 while they are
                        // being written.
                        lock (matLock)
                        {
                            fbFifo.WriteBlock(mat1, mat2, cnt, resolution, currentTrace,
                                currentTraceOffset_ms, currentBlockOffset_ms,
                                isFirstBofT, isLastBofT, snapshotSettings.NumTraces, 20000.0,
                                snapshotSettings.DaqVoltageRange_V, snapshotSettings.ActiveChannels_cpy,
                                sessionStartTime, stimLoopIndex, stimStepIndex);
                        }

                        isFirstBofT = false;
                        // Block offsets advance by the samples written, at 0.05 ms each: 0, 500
                        // and 1000 ms in the example above.
                        currentBlockOffset_ms += (cnt * 0.05);

                        daqMode = DaqMode;
                        iBlockLast = iBlock;
                    }

                daqMode = DaqMode;
                // Handled once per thread run: during a pause it raises StopRequested and records
                // that it did, otherwise it calls RequestAbort.
                if (!isSignaledStop && daqMode == DaqModeEnum.Stop)
                {
                    if (asyncExecFlags == AsyncExecFlagsEnum.Pause)
                    {
                        FireStopRequested();
                        isSignaledStop = true;
                    }
                    else
                        RequestAbort();
                }

                // Polls the callback count every 50 ms.
                Thread.Sleep(50);
              }
                
            
                Console.WriteLine("End trace# " + currentTrace);
                // Acquisition is stopped before the break test, so every trace ends with
                // StopAcquisition.
                TecellaAmplifier.API.StopAcquisition();

                daqMode = DaqMode;
                // The run ends after the trace numbered NumTraces - 1, or on Stop when the
                // stimulation index is on its last enabled step; a Stop on an earlier step goes on
                // to the interval and the next trace.
                if ((daqMode == DaqModeEnum.Stop && IsLastStepIndex(snapshotSettings))
                    || currentTrace == snapshotSettings.NumTraces - 1)
                    break;
                
                // Inter-trace interval
                int i = currentTrace - initialTraceNumber;
                // Waits are scheduled from intervalStart rather than from the trace end. With a 2
                // s interval, the first trace of a run waits until 2 s and the second until 4 s,
                // so trace lengths do not accumulate.
                TimeSpan nextTraceOffset = TimeSpan.FromMilliseconds((i + 1) * tsInterval.TotalMilliseconds);
                // Recorded before the wait, so a pause during the interval resumes at the next
                // trace.
                lastTraceNumber = currentTrace;

                // Do an interval between traces
                Console.WriteLine("Start inter-trace interval.");
                IncrementStimIndex(snapshotSettings);
                while (!AbortRequested)
                {
                    lock (ssLock)
                    {
                        // DoingInterval is set under ssLock on every pass and cleared after the
                        // loop, so it stays true in the live settings for the whole wait.
                        settings.DoingInterval = true;
                    }
                
                    // daqMode is refreshed at the end of each pass, so Stop ends the wait within
                    // about 200 ms.
                    if (daqMode == DaqModeEnum.Stop)
                        break;

                    TimeSpan elapsed = DateTime.Now - intervalStart;
                    if (elapsed >= nextTraceOffset)
                        break;

                    TimeSpan diff = (nextTraceOffset - elapsed);
                    double diffms = diff.TotalMilliseconds;

                    // Sleeps the remaining time, capped at 200 ms: 650 ms left gives sleeps of
                    // 200, 200, 200 and 50.
                    Thread.Sleep((int)(diffms < 200.0 ? diffms : 200.0));
                
                    daqMode = DaqMode; 
                }
                Console.WriteLine("Stop intertrace interval.");

                lock (ssLock)
                {
                    settings.DoingInterval = false;
                }

                daqMode = DaqMode;
                // After the wait, Stop ends the run only on the last enabled step; otherwise the
                // next trace starts.
                if (daqMode == DaqModeEnum.Stop && IsLastStepIndex(snapshotSettings))
                    break;
            }

            // Clearing daqActive lets AsyncMainLoop finish once the FIFO is empty.
            daqActive = false;
            // StopExecuted is raised from this thread before the amplifier is released.
            FireStopExecuted();

            Console.WriteLine("Exiting DataAcqEntryPointR2");

            // Matches the initialize-using-file call made at the start of this thread, so the next
            // start can initialize the amplifier again.
            TecellaAmplifier.API.TecellaFinalizeUsingFile();

        }

        /// <summary>
        /// Initialize the amplifier, calibrate it once and apply the filter and gain settings.
        /// </summary>
        private void InitializeTecellaAmplifier()
        {
            TecellaAmplifier.API.TecellaDebug();

            // A failed initialize returns before calibration, filter and gain setup.
            bool success = TecellaAmplifier.API.TecellaInitializeUsingFile();
            if (!success)
            {
                PDebug.Tag(this, "Problem initializing amplifier from file; acquisition not started.");
                DaqMode = DaqModeEnum.Abort;
                FireStopRequested();
                return;
            }

            TecellaAmplifier.API.AcquireWithCallbackSetup();

            // Calibration runs only on the first start in the node's lifetime; later starts skip
            // the 3 s wait.
            if (!HaveRunTecellaAmpCalibration)
            {
                RunAmplifierCalibration();
                TecellaAmplifier.API.TurnStimulatorsOff(); // LiveStim/Calibrate uses stim inputs to generate calibration signal
                // The 3 s pause follows switching the stimulators off and comes before filters and
                // gain are set.
                Thread.Sleep(3000);
                HaveRunTecellaAmpCalibration = true;
            }

            lock (ssLock)
            {
                // Filters and gain are taken from the live settings under ssLock, not from the
                // snapshot.
                TecellaAmplifier.API.SetHighCutFilter(settings.HighCutFilter_Hz);
                TecellaAmplifier.API.SetLowCutFilter(settings.LowCutFilter_Hz);
                TecellaAmplifier.API.SetGain(settings.Gain);
                double ameplifierVoltageRange = TecellaAmplifier.API.GetMaxInputVoltageRange();  // Volts
                // Stores the amplifier's maximum input range back into the live settings,
                // converted from volts to microvolts (0.2 V becomes 200000 uV); InitFromStop reads
                // it on the next start.
                settings.ElectrodeVoltageRange_uV = ameplifierVoltageRange * 1.0e6; // uV
            }
        }

        private void RunAmplifierCalibration()
        {
            // The progress box stays up while the gain compensation call runs and is closed when
            // that call returns.
            this.iNodeUi.ShowProgressMessageBox("Please wait while the amplifier is calibrated ...\n");
            TecellaAmplifier.API.TecellaGainChangeCompensations();
            this.iNodeUi.CloseProgressMessageBox();
        }

        /// <summary>
        /// Fill in the stimulus waveforms for stimulators 0 and 1 from the current stimulation step.
        /// </summary>
        private void SetupStimulation()
        {
            WaveParams WP = null;
            double[] durationsMsec = null;
            double[] amplitudes = null;
            int nSegments = 0;

            // Both stimulators are filled in from the current stimStepIndex and stimLoopIndex; the
            // ref locals are reused between the two calls.
            SetupStimulator(ref WP, ref durationsMsec, ref amplitudes, ref nSegments, 0);
            SetupStimulator(ref WP, ref durationsMsec, ref amplitudes, ref nSegments, 1);
        }

        private void SetupStimulator(ref WaveParams waveParams, ref double[] durations_ms, ref double[] amplitudes, ref int nSegments, int stimulatorIndex)
        {
            // Wave parameters come from the snapshot for the current step and repetition.
            waveParams = snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).GetWaveParams(stimLoopIndex, stimulatorIndex);
            CovertToTecellaFormat(waveParams, out durations_ms, out amplitudes, out nSegments);

            // The target channel is read from the live settings, while the waveform above comes
            // from the snapshot.
            int destinationChannel = settings.stimulation.GetStimStep_ref(stimStepIndex).Stimulators_ref[stimulatorIndex].SelectedTargetChannel;
            // A missing waveform is sent with 1 repetition and the single placeholder segment
            // built by the conversion below.
            TecellaAmplifier.API.SetStimulus(stimulatorIndex, 1, waveParams == null ? 1: waveParams.Repetitions, nSegments, durations_ms, amplitudes, destinationChannel);
        }

        private void CovertToTecellaFormat(WaveParams waveParams, out double[] durations, out double[] amplitudes, out int nSegments)
        {
            // No waveform, or no segments, becomes one 1 ms segment at amplitude 0.
            if (waveParams == null || waveParams.Segments == null || waveParams.Segments.Length == 0)
            {
                durations = new double[1] { 1.0 }; // must be a time
                amplitudes = new double[1] { 0 };
                nSegments = 1;
                return;
            }

            nSegments = 0;

            // The first pass sizes the arrays; segment types other than DCStep and Pulse add
            // nothing here and are skipped again in the second pass.
            foreach (WaveSegment segment in waveParams.Segments)
            {
                switch (segment.Type)
                {
                    case WaveSegment.SegmentType.DCStep:     nSegments += 1; break;
                    case WaveSegment.SegmentType.Pulse:      nSegments += 2; break;
                }
            }

            durations = new double[nSegments];
            amplitudes = new double[nSegments];

            int i = 0;
            foreach (WaveSegment segment in waveParams.Segments)
            {
                switch (segment.Type)
                {
                    case WaveSegment.SegmentType.DCStep:
                        durations[i] = segment.Duration_ms;
                        amplitudes[i] = segment.Amplitude_uA;
                        i++;
                        break;
                    case WaveSegment.SegmentType.Pulse:
                        // A pulse becomes two halves of opposite sign. Example: DCStep 2 ms at 5
                        // uA then Pulse 1 ms at 10 uA gives durations [2, 0.5, 0.5] and amplitudes
                        // [5, 10, -10].
                        durations[i] = segment.Duration_ms / 2.0;
                        amplitudes[i] = segment.Amplitude_uA;
                        i++;
                        durations[i] = segment.Duration_ms / 2.0;
                        amplitudes[i] = -segment.Amplitude_uA;
                        i++;
                        break;
                }
            }
        }


        /// <summary>
        /// Set true after the first calibration and never cleared, so calibration runs once per
        /// node.
        /// </summary>
        private bool HaveRunTecellaAmpCalibration;
        TecellaAmplifier.FuncPass2Matrix del;
        /// <summary>
        /// The two matrices from the latest callback; the acquisition thread writes them to the
        /// FIFO under matLock.
        /// </summary>
        double[,] mat1;
        double[,] mat2;

        public object matLock = new object();

        /// <summary>
        /// Guards blockCount between the callback and the acquisition thread.
        /// </summary>
        public object aLock = new object();

        /// <summary>
        /// Callback that stores the acquired block array...
        /// (could also store the file pointer to where the data is stored....
        /// </summary>
        /// <param name="m1"></param>
        /// <param name="m2"></param>
        public void StoreAcquiredData(double[,] m1, double[,] m2)
        {
            lock (matLock)
            {
                // Only the references are stored, replacing those from the previous callback.
                mat1 = m1;
                mat2 = m2;
            }

            Console.WriteLine(String.Format("\tCallback: Block Count = {0}", blockCount));
            lock (aLock) 
            { 
                // Each callback counts one block; the acquisition thread compares this count with
                // its last seen value and with the expected block count.
                blockCount++; 
            }
        }

        //We use blockCount to determine when we have recorded the expected data rate....
        int blockCount = 0;


        /// <summary>
        /// This method writes the settings of this node to a stream.
        /// </summary>
        /// <param name="sw">Destination Stream</param>
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            // Saving and loading both lock ssLock, so they never overlap the settings clone taken
            // at start; a running acquisition keeps its snapshot.
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }

        /// <summary>
        /// This method reads settings information from an XML file.
        /// </summary>
        /// <param name="tr">XML text file to read from</param>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }

        /// <summary>
        /// Mark a phase during a trace.
        /// </summary>
        /// <param name="phaseName"></param>
        public override void MarkPhase(string phaseName)
        {
            double timeSeconds;
            lock (ssLock)
            {
                // By historical convention, the fix is always set to 50 ms after the
                // stimulation begins.  When the trace duration is shorter than some
                // arbitrary amount (currently trace duration < minDelay_ms), we need to then just set the fix to the time of
                // trace completion.
                timeSeconds = (currentTraceDuration_ms < minDelay_ms)
                    ? ((currentTraceStartTime_ms + currentTraceDuration_ms) / 1000.0)
                    : ((currentTraceStartTime_ms + 550.0) / 1000.0);

                // Example: a last block starting at 2000 ms in a 1000 ms trace gives 2.55 s, and
                // in a 300 ms trace gives 2.3 s. The marker carries the block and trace numbers of
                // the last processed block.
                PhaseMarkers.PhaseMarker pm = new PhaseMarkers.PhaseMarker(timeSeconds,
                    this.currentBlock, this.currentTrace, phaseName);
                protocol.PhaseMarkersList.Insert(pm);

            }
        }
    }
}
