/*
 * Runs 64-channel acquisition from an Amadeus amplifier, with optional pacing through two
 * stimulators, on two cooperating threads. A dedicated acquisition thread (DataAcqEntryPointR2)
 * starts the amplifier once per trace and counts the callbacks that deliver data matrices through
 * StoreAcquiredData. For each new callback it writes a block into a FileBasedFifo, then waits out
 * the inter-trace interval while the next stimulation step is programmed. AsyncMainLoop drains
 * that FIFO, turns each block into a timestamped data packet, updates display counters and
 * requests a workflow stop after the last block of the last trace. Start, step and record handlers
 * set DaqMode and launch the thread through InitFromStop or InitFromPause, while pause, stop and
 * exit set DaqMode to Stop and wait for the thread to end. Settings are guarded by ssLock, the
 * mode by polling, display counters by lockDisplay, and callback state by aLock and matLock.
 */
using System;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.IO.Ports;

using NationalInstruments.DAQmx;

using AmadeusAmplifier;

using ZenbeLor.Tools.Diagnostics;

using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;
using static ZenbeLor.Mobius.Logic.PhaseMarkers;

namespace ZenbeLor.Mobius.AcquireMed64R2PacingData
{
    /// <summary>
    /// Builds on the base producer node, whose members used here include FirePacketReady,
    /// AbortRequested, RequestAbort, the async execution flags, iNodeUi and protocol.
    /// </summary>
    public class AcquireMed64R2PacingNode : BaseAsyncProducerNode
    {
        #region Private Constants
        /// <summary>
        /// InitFromStop rejects any trace shorter than this.
        /// </summary>
        const double minDuration_ms = 10;
        /// <summary>
        /// With more than one trace, this is the minimum inter-trace interval. It is also the
        /// nominal length of one amplifier callback when counting the readings expected per trace,
        /// and the threshold MarkPhase uses to pick where a marker goes.
        /// </summary>
        const double minDelay_ms = 500;
        /// <summary>
        /// Number of entries of ActiveChannels_cpy scanned to check that at least one channel is
        /// selected.
        /// </summary>
        const int nChannels = 64;
        #endregion

        #region Public Events
        /// <summary>
        /// Raised by the acquisition thread when a stop is seen while the node is pausing;
        /// acquisition keeps running after it.
        /// </summary>
        public event EventHandler StopRequested;
        /// <summary>
        /// Raised by the acquisition thread after its trace loop ends, before the stimulators are
        /// turned off and the amplifier is finalized.
        /// </summary>
        public event EventHandler StopExecuted;
        #endregion

        #region Private Fields

        /// <summary>
        /// Guards settings. It is taken around validation, amplifier filter setup, settings IO and
        /// phase-marker computation, and it is re-entered inside InitFromStop on the same thread,
        /// which Monitor permits.
        /// </summary>
        public object ssLock = new object();
        public AcquireMed64R2PacingSettings settings = new AcquireMed64R2PacingSettings();

        /// <summary>
        /// Replaced with a new thread on every start or resume by StartDataAcq; StopDataAcq polls
        /// it until it has finished.
        /// </summary>
        Thread asyncDataAcqThread = null;
        /// <summary>
        /// Accessed only through the DaqMode property, under the polling lock.
        /// </summary>
        DaqModeEnum daqMode = DaqModeEnum.Abort;
        public object polling = new Object();

        /// <summary>
        /// The short name has no base directory and goes into every DataBlockInfo. The long name
        /// includes BaseDirectory, is the FIFO output file, and is the base for the workflow and
        /// hash files saved on stop.
        /// </summary>
        string shortDataFilename = String.Empty;
        string longDataFilename = String.Empty;
        /// <summary>
        /// Hands blocks from the acquisition thread (WriteBlock) to AsyncMainLoop (ReadBlock), and
        /// is given the output file only when output is enabled.
        /// </summary>
        FileBasedFifo fbFifo = null;
        /// <summary>
        /// First set in InitFromStop for file naming, then reset when trace 0 starts and written to
        /// the FIFO, so session times are measured from the real first trace.
        /// </summary>
        DateTime sessionStartTime;

        // "display" data.
        object lockDisplay = new Object();
        Daq daq = new Daq();
        TimeSpan sleepCorrection = TimeSpan.Zero;
        /// <summary>
        /// Counts down the samples still to be written in the trace being acquired; the out
        /// counters further down do the same for the trace being emitted downstream. Both restart
        /// at nTotalPoints at the start of a trace.
        /// </summary>
        long acqNumRemainingPoints = 0;
        int acqNumTrace = 0;
        long outNumRemainingPoints = 0;
        int outNumTrace = 0;
        /// <summary>
        /// Samples per trace, computed when the acquisition thread starts.
        /// </summary>
        long nTotalPoints = 0;
        /// <summary>
        /// Last trace the acquisition thread completed, or -1 before any. InitFromPause resumes at
        /// the trace after it by setting initialTraceNumber.
        /// </summary>
        int lastTraceNumber = -1;
        int initialTraceNumber = 0;
        /// <summary>
        /// Cleared by the acquisition thread when it finishes. AsyncMainLoop keeps running while
        /// this is set or the FIFO still holds blocks.
        /// </summary>
        bool daqActive = true;

        // propper intertrace timing.
        public object aLock = new Object();
        /// <summary>
        /// matLock guards mat1 and mat2 between the amplifier callback and the FIFO write, and
        /// aLock guards blockCount.
        /// </summary>
        public object matLock = new Object(); 
        
        bool firstTrace = true;

        // phase marker data.
        double currentTraceStartTime_ms;
        /// <summary>
        /// Written by ProcessOneBlock from the block most recently emitted and read by MarkPhase,
        /// so markers follow the trace last sent downstream rather than the one being acquired.
        /// </summary>
        int currentBlock;
        int currentTrace;
        double currentTraceDuration_ms;

        /// <summary>
        /// Scale from raw amplifier counts, computed in InitFromStop and passed to the FIFO and to
        /// every DataBlockInfo.
        /// </summary>
        double conversionFactor;
        #endregion

        #region Constructor
        /// <summary>
        /// The callback delegate is kept in the field del, so it stays referenced for as long as
        /// the node does while the amplifier API calls StoreAcquiredData through it.
        /// </summary>
        public AcquireMed64R2PacingNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            ResetStimIndex();
            fbFifo = new FileBasedFifo();
            CreateAsyncThread();

            // Throws if the amplifier cannot be initialized or reports another type, so
            // construction fails without a connected Amadeus.
            CheckAmplifierConnection();
          
            // Makes the first InitializeTecellaAmplifier run the calibration.
            HaveRunTecellaAmpCalibration = false;

            del = new FuncPass2Matrix(StoreAcquiredData);
            AmadeusAmplifier.API.AssignCallback(del);
        }
        #endregion

        #region Amplifier

        /// <summary>
        /// Finalizes any earlier session and initializes the amplifier. It then requires the
        /// features string to equal "Amadeus", stores the config path and finalizes using that
        /// file, leaving the amplifier closed until InitializeTecellaAmplifier reopens it from the
        /// same file.
        /// </summary>
        private void CheckAmplifierConnection()
        {
            try
            {
                // close the amplifier if it's already open from previous run
                API.TecellaFinalize();

                bool success = API.TecellaInitialize();

                if (!success)
                {
                    throw new Exception("PROBLEM INITIALIZING AMADEUS AMPLIFIER - IS IT TURNED ON AND CONNECTED TO THE PC?\n\n");
                }

                string features = API.TecellaAmpFeatures();

                if (string.Compare(features, "Amadeus") != 0)
                {
                    throw new Exception("Problem Initializing Amplifier - wrong amplifier type: Expecting Amadeus not " + features);
                }

                ampConfigFilePath = GetAmpConfigFilePath();
                API.TecellaFinalizeUsingFile(ampConfigFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Appends "\amp_config" to the common application data folder. The same path is used for
        /// every initialize and finalize, and the method throws if the folder path comes back
        /// empty.
        /// </summary>
        private static string GetAmpConfigFilePath()
        {
            string ampConfigFilePath = null;

                ampConfigFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                if (string.IsNullOrEmpty(ampConfigFilePath))
                {
                    throw new Exception("Cannot find local app data folder!");
                }

                ampConfigFilePath += @"\amp_config";
            
            return ampConfigFilePath;
        }
        #endregion

        #region public property

        public ProtocolSettings ProtocolSettings
        {
            get { return protocol.settings; }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Written by the start/stop handlers and by AsyncMainLoop and polled repeatedly by the
        /// acquisition thread, so every access goes through the polling lock.
        /// </summary>
        DaqModeEnum DaqMode
        {
            get
            {
                lock (polling)
                {
                    return daqMode;
                }
            }
            set
            {
                lock (polling)
                {
                    daqMode = value;
                }
            }
        }
        #endregion

        #region private Methods and Event Accessors

        void FireStopRequested()
        {
            if (StopRequested != null)
            {
                StopRequested(this, EventArgs.Empty);
            }
        }

        void FireStopExecuted()
        {
            if (StopExecuted != null)
            {
                StopExecuted(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Read for display from another thread, so each counter is copied under lockDisplay.
        /// </summary>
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

        #region NodeBase Methods

        /// <summary>
        /// Step forward selects SingleStep. Start and record both select Continuous and differ only
        /// in the optional warning beep.
        /// </summary>
        public override string InitOnStepFwdFromStop()
        {
            DaqMode = DaqModeEnum.SingleStep;
            return InitFromStop();
        }
        public override string InitOnStartFromStop()
        {
            if (settings.AcqWarningBeep)
                Console.Beep(300, 1000);
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }
        public override string InitOnRecordFromStop()
        {
            if (settings.AcqWarningBeep)
                Console.Beep(1000, 500);
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        /// <summary>
        /// Returns null and starts the acquisition thread on success, otherwise an error message.
        /// The first failing check wins, in order: channels, duration, interval minimum, interval
        /// against duration. With 3 traces and a 400 ms interval the minimum-interval message is
        /// returned; with an 800 ms interval and a 1000 ms trace, the interval-versus-duration
        /// message. A single trace skips both interval checks.
        /// </summary>
        private string InitFromStop()
        {
            ResetStimIndex();

            string rts = null;

            lock (ssLock)
            {
                bool somethingSelected = false;

                bool[] _Active_cpy = settings.ActiveChannels_cpy;
                for (int iChan = 0; iChan < nChannels; iChan++)
                    if (_Active_cpy[iChan])
                    {
                        somethingSelected = true;
                        break;
                    }
                if (!somethingSelected)
                {
                    rts = "No channels selected";
                }
                else if (settings.DurationTotalMilliseconds < minDuration_ms)
                {
                    rts = "Trace duration is less than " + minDuration_ms + " ms";
                }
                else if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds < minDelay_ms)
                {
                    rts = "Trace interval must be greater than or equal to " + minDelay_ms + " ms";
                }
                else if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds <= settings.DurationTotalMilliseconds)
                {
                    rts = "Trace interval must be greater than the trace duration";
                }
                else
                {
                    // Must come before the conversion factor below, because it overwrites
                    // ElectrodeVoltageRange_uV with the amplifier's maximum input range.
                    InitializeTecellaAmplifier(settings);

                    // prepare for autosave output
                    bool outputEnabled;
                    lock (protocol.settings)
                    {
                        outputEnabled = protocol.settings.OutputEnabled;
                    }
                    // Writing to disk needs both the protocol-wide OutputEnabled flag and this
                    // node's storage flag.
                    if (outputEnabled && !settings.EnableStorageAcquireNode)
                        outputEnabled = false;

                    sessionStartTime = DateTime.Now;

                    lock (protocol.settings)
                    {
                        // Both names share the session start time, modifier and extension; only
                        // the long one carries the base directory.
                        shortDataFilename = StringAids.GenerateDataFileName(String.Empty, sessionStartTime,
                            settings.FilenameModifier, "modat");

                        longDataFilename = StringAids.GenerateDataFileName(protocol.settings.BaseDirectory, sessionStartTime,
                            settings.FilenameModifier, "modat");
                    }

                    double preampGain = 0;
                    if (settings.PreAmpGain)
                        preampGain = Magic.AmadeusAmp.PreAmpGain;
                    else
                        preampGain = 1;

                    conversionFactor = 0;
                    double voltage = 0;

                    lock (ssLock)
                    {
                        // Input range in volts before the preamp: 2,000,000 uV gives 2 V with gain
                        // 1, or 0.2 V with gain 10.
                        voltage = settings.ElectrodeVoltageRange_uV / (1000000 * preampGain);
                    }

                    // Millivolts per raw step. For example, 2 V becomes 2000 divided by
                    // Magic.MaxShort.
                    conversionFactor = voltage * 1000 / Magic.MaxShort;

                    // The file name is passed only when output is enabled; 20000 is the sample
                    // rate, which matches the 0.05 ms per sample used elsewhere. A null return
                    // means the FIFO opened.
                    rts = fbFifo.Open(outputEnabled ? longDataFilename : null, outputEnabled, MaxSamplesPerBlock,
                        settings.NumTraces, settings.NumBlocksPerTrace,
                        20000, settings.DurationTotalMilliseconds,
                        settings.DaqVoltageRange_V, preampGain, conversionFactor, settings.ActiveChannels_cpy, sessionStartTime);

                    if (rts == null)
                    {
                        // A fresh run numbers traces from 0 and has no completed trace yet.
                        initialTraceNumber = 0;
                        lastTraceNumber = -1;
                    }
                }
            }

            // end of small partition of lock (ssLock) - something selected, nonzero duration, smooth interval, daq opened....

            if (rts == null)
            {
                // The thread starts only after the ssLock section has been left.
                StartDataAcq();
                return null;
            }
            else
            {
                return rts;
            }
        }

        /// <summary>
        /// Reopens the amplifier from the config file and sets up callback acquisition. It
        /// calibrates once per node lifetime, then applies the filters and gain under ssLock, and
        /// throws if the reopen fails.
        /// </summary>
        private void InitializeTecellaAmplifier(AcquireMed64R2PacingSettings settings)
        {
            //Debugging code
            API.TecellaDebug();

            if (!API.TecellaInitializeUsingFile(ampConfigFilePath))
            {
                throw PDebug.Ex(this, "TecellaInitializeUsingFile error");
            }

            //Used to set the bucket size for acquired data. Intended to be in millisec. The more frequent the callbacks, the lower the DAQ delay will be.
            API.AcquireWithCallbackSetup();

            if (!HaveRunTecellaAmpCalibration)
            {
                RunAmplifierCalibration();
                HaveRunTecellaAmpCalibration = true;
            }

            // Real time amplifier changes
            lock (ssLock)
            {
                API.SetHighCutFilter(settings.HighCutFilter_Hz);

                API.SetLowCutFilter(settings.LowCutFilter_Hz);

                API.SetGain(settings.Gain);

                double maxElectrodeVoltageRange_V = API.GetMaxInputVoltageRange();
                settings.ElectrodeVoltageRange_uV = maxElectrodeVoltageRange_V * 1000000;
            }
        }

        /// <summary>
        /// Caps the samples written per FIFO block and sizes the FIFO when it is opened.
        /// </summary>
        int MaxSamplesPerBlock
        {
            get
            {
                // NI specifcation: the block size can be no larger than 10,000 samples.
                return 10000;
            }
        }

        /// <summary>
        /// Keeps the FIFO and session state and continues numbering after the last completed trace.
        /// The amplifier is reinitialized because the acquisition thread finalized it when it
        /// exited.
        /// </summary>
        private void InitFromPause()
        {
            initialTraceNumber = lastTraceNumber + 1;

            InitializeTecellaAmplifier(settings);
            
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
        /// Pause only ends the acquisition thread; the FIFO stays open so a resume continues the
        /// same file.
        /// </summary>
        protected override void CleanupOnPause()
        {
            StopDataAcq();
        }
        /// <summary>
        /// Waits for the acquisition thread, closes the FIFO and sends a stop packet downstream. If
        /// protocol output is enabled, it saves the acquisition workflow next to the data, and with
        /// node storage enabled also the analysis workflow and, unless disabled, a hash file of the
        /// data.
        /// </summary>
        protected override void CleanupOnStop()
        {
            StopDataAcq();
            fbFifo.Close();
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.StopPacket));
            lock (protocol.settings) if (protocol.settings.OutputEnabled)
                {

                    string analysisFileName = StringAids.GenerateFileName(longDataFilename,
                        protocol.settings.WorkflowBaseName, null, null, null, null, "acquisition",
                        null, "moflo");

                    protocol.SaveToFile(analysisFileName);

                    string savedAnalysis = StringAids.GenerateFileName(longDataFilename,
                        protocol.settings.WorkflowBaseName, null, null, null, "1", "analysis",
                        null, "moflo");

                    if (settings.EnableStorageAcquireNode)
                        protocol.SaveAnalysisWorkflow(longDataFilename, settings.ActiveChannels_cpy, settings.NumTraces,
                            settings.DurationTotalMilliseconds, savedAnalysis);

                    if (settings.EnableStorageAcquireNode && (!protocol.DoNotSaveHash))
                        FileHashing.SaveHashCodeFile(longDataFilename);
                }
        }
        /// <summary>
        /// Same shutdown as stop, but sends an exit packet and saves nothing.
        /// </summary>
        protected override void CleanupOnExit()
        {
            StopDataAcq();
            fbFifo.Close();
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.ExitPacket));
        }

        /// <summary>
        /// Polls every 100 ms until the new thread is running or has already stopped, so the caller
        /// does not return before the thread has started.
        /// </summary>
        private void StartDataAcq()
        {
            asyncDataAcqThread = new Thread(DataAcqEntryPointR2);
            asyncDataAcqThread.Priority = ThreadPriority.AboveNormal;
            daqActive = true;
            asyncDataAcqThread.Start();

            while (!asyncDataAcqThread.IsAlive && (asyncDataAcqThread.ThreadState & System.Threading.ThreadState.Stopped) == 0)
            {
                Thread.Sleep(100);
            }
        }
        private void StopDataAcq()
        {
            // The acquisition thread leaves its loops when it sees Stop. This waits in 100 ms
            // steps until it has exited, which can include finishing its current sleep or API
            // call.
            DaqMode = DaqModeEnum.Stop;

            while ((asyncDataAcqThread != null) && (asyncDataAcqThread.IsAlive))
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Called by AsyncMainLoop for each ready block; a missing or empty block is ignored.
        /// </summary>
        private void ProcessOneBlock()
        {
            NativeDataFileBlock fileBlock = fbFifo.ReadBlock();

            if (fileBlock == null || fileBlock.NumSamples == 0)
                return;

            // At 0.05 ms per sample, a 10000-sample block lasts 500 ms.
            double durationThisBlock_ms = fileBlock.NumSamples * 0.05;

            DateTime timeStamp = sessionStartTime;

            int nTraces;
            int nBlocksPerTrace;

            lock (ssLock)
            {
                nTraces = settings.NumTraces;
                nBlocksPerTrace = settings.NumBlocksPerTrace;
            }

            // Estimated from this block's length, so 4 blocks per trace of 500 ms each give 2000
            // ms.
            double durationOneTrace_ms = nBlocksPerTrace * durationThisBlock_ms;

            //Needed for the conversion factor
            double preampGain = 0;
            if (settings.PreAmpGain)
                preampGain = Magic.AmadeusAmp.PreAmpGain;
            else
                preampGain = 1;

            // nTraces - 1 is passed as the last trace index, next to the short file name and the
            // 20000 sample rate.
            DataBlockInfo dbi = new DataBlockInfo(fileBlock.BlockNumber, fileBlock.TraceNumber, nTraces - 1, shortDataFilename, timeStamp,
                fileBlock.BlockStartOffset, fileBlock.TraceStartOffset,
                fileBlock.IsLastBlockOfTrace, fileBlock.IsFirstBlockOfTrace,
                DataBlockInfo.BlockType.ForwardNew, settings.ActiveChannels_cpy,
                20000, durationThisBlock_ms, settings.DurationTotalMilliseconds,
                fileBlock.StimulationLoop, fileBlock.StimulationStep,
                nTraces, nBlocksPerTrace, durationOneTrace_ms, Magic.AmplifierTypes.amadeus, preampGain, conversionFactor);

            // Calculate Time Stamps
            double samplingInterval_ms = 0.05;

            double[] TimeStamps = new double[fileBlock.NumSamples];


            // calculate a conversion between the block start offset and samples
            // unfortunately the block start offset is TimeSpan, hence the loop
            double blockStartOffset_ms = fileBlock.BlockStartOffset.TotalMilliseconds;

            for (int iSample = 0; iSample < fileBlock.NumSamples; iSample++)
            {
                // With a 500 ms block start offset, sample 0 is stamped 500.0 ms and sample 3 is
                // stamped 500.15 ms.
                TimeStamps[iSample] = (iSample * samplingInterval_ms) + blockStartOffset_ms;
            }

            TypeMed64Data med64Data = new TypeMed64Data(TimeStamps, fileBlock.Data, settings.DaqVoltageRange_V, dbi);

            // Kept for MarkPhase: the trace start time is the sum of both offsets.
            currentTraceStartTime_ms = fileBlock.BlockStartOffset.TotalMilliseconds + fileBlock.TraceStartOffset.TotalMilliseconds;
            currentBlock = fileBlock.BlockNumber;
            currentTrace = fileBlock.TraceNumber;
            currentTraceDuration_ms = dbi.TraceDuration_ms;

            // store the data
            FirePacketReady(new DataPacketEventArgs(med64Data));

            lock (lockDisplay)
            {
                outNumTrace = fileBlock.TraceNumber;
                // The counter restarts at nTotalPoints on the first block of each trace; a
                // 40000-point trace drops to 30000 after a 10000-sample block.
                if (fileBlock.IsFirstBlockOfTrace)
                {
                    outNumRemainingPoints = nTotalPoints;
                }
                outNumRemainingPoints -= fileBlock.NumSamples;
            }

            iNodeUi.UpdateDisplay();

            // Once the final block of the final trace has been emitted, the node asks for a stop,
            // which leads to CleanupOnStop.
            if ((settings.NumTraces - 1 == fileBlock.TraceNumber) && fileBlock.IsLastBlockOfTrace)
            {
                RequestStop();
            }
        }

        /// <summary>
        /// Keeps looping while acquiring or while blocks remain, so blocks written just before the
        /// acquisition thread ended are still emitted. Pause, Stop and Exit flags are turned into
        /// DaqMode.Stop for the acquisition thread to see.
        /// </summary>
        protected override void AsyncMainLoop()
        {
            while (daqActive || fbFifo.HasBlockReady)
            {
                if (fbFifo.HasBlockReady)
                {
                    ProcessOneBlock();
                }

                if (daqActive && !fbFifo.HasBlockReady)
                {
                    Thread.Sleep(100);
                }

                AsyncExecFlagsEnum flags = AsyncExecFlags;

                if ((flags == AsyncExecFlagsEnum.Pause) ||
                    (flags == AsyncExecFlagsEnum.Stop) ||
                    (flags == AsyncExecFlagsEnum.Exit))
                {
                    DaqMode = DaqModeEnum.Stop;
                }
            }
        }

        /// <summary>
        /// Stimulation loop and step currently programmed; -1 means none. AdvanceIndices writes
        /// them through out parameters.
        /// </summary>
        int stimLoopIndex = -1;
        int stimStepIndex = -1;

        private void ResetStimIndex()
        {
            stimLoopIndex = -1;
            stimStepIndex = -1;
        }


        /// <summary>
        /// Function to move to the next step in the stim elements list (for selectingthe next StimStep to output) 
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="traceNumber"></param>
        /// <param name="stimStepIndex"></param>
        /// <param name="stimLoopIndex"></param>
        /// <returns></returns>
        private bool AdvanceIndices(AcquireMed64R2PacingSettings settings, int traceNumber, out int stimStepIndex, out int stimLoopIndex)
        {
            // Counts the enabled steps among the 8 step slots. If none is enabled, both indices
            // become -1 and false is returned.
            int stepCount = 0;

            //Loops through the StimSteps. checks if the number of enabled stim steps is greater than 0, if not set stimsteps & stimloops equal to -1
            for (int stepNumber = 0; stepNumber < 8; stepNumber++)
            {
                if (settings.stimulation.GetStimStep_ref(stepNumber).Enabled)
                {
                    stepCount++;
                }
            }

            if (stepCount == 0)
            {
                stimStepIndex = -1;
                stimLoopIndex = -1;

                return false;
            }

            // Traces cycle through the enabled steps. With steps 1, 4 and 6 enabled, trace 7 gives
            // loop 7/3 = 2 and remainder 1, so the second enabled step, index 4, is chosen.
            stimLoopIndex = traceNumber / stepCount;
            int stepssFinished = traceNumber % stepCount;

            for (int stepIndex = 0; stepIndex < 8; stepIndex++)
            {
                if (settings.stimulation.GetStimStep_ref(stepIndex).Enabled)
                {
                    stepssFinished--;

                    if (stepssFinished < 0)
                    {
                        stimStepIndex = stepIndex;
                        return true;
                    }
                }
            }

            stimStepIndex = -1;

            return false;
        }

        /// <summary>
        /// mat1 and mat2 hold only the most recent matrices from the callback; each callback
        /// replaces them.
        /// </summary>
        FuncPass2Matrix del;
        double[,] mat1;
        double[,] mat2;

        bool HaveRunTecellaAmpCalibration = false;

        /// <summary>
        /// Set by CheckAmplifierConnection and used for every later initialize and finalize.
        /// </summary>
        string ampConfigFilePath; 

        /// <summary>
        /// Body of the acquisition thread: one pass per trace, with an amplifier run followed by a
        /// timed wait before the next trace.
        /// </summary>
        private void DataAcqEntryPointR2()
        {
            Console.WriteLine("Entering DataAcqEntryPointR2");

            daqActive = true;

            lock (lockDisplay)
            {
                // A 2000 ms trace gives 2000 / 1000 × 20000 = 40000 samples.
                nTotalPoints = (long)(settings.DurationTotalMilliseconds / 1000.0 * 20000);
            }

            int samplesPerBlock = MaxSamplesPerBlock;

            DateTime startTime = DateTime.Now;

            DaqModeEnum mode = DaqMode;

            bool hasAborted = false;

            lock (ssLock)
            {
                // The stimulation source is chosen from the LoopBack setting before the first
                // trace.
                if (settings.LoopBack)
                {
                    API.SetStimulationSourceAndHolding(1);
                }
                else
                {
                    API.SetStimulationSourceAndHolding(0);
                }
            }

            bool hasLoopAndStepIndex = false;

            bool firstIteration = true;

            // Starts at initialTraceNumber, so a resume continues the numbering. mode is read once
            // before the loop and refreshed inside it; Abort ends the loop.
            for (int iTrace = settings.NumTraces, traceNumber = initialTraceNumber; traceNumber < iTrace && mode != DaqModeEnum.Abort; traceNumber++)
            {
                Console.WriteLine("Begin trace# " + traceNumber);
                // Part I
                // start the next trace

                if (firstIteration)
                {
                    // Only the first trace of this run computes its indices here. Later traces get
                    // theirs at the end of the previous trace, so their stimulus is programmed
                    // during the interval.
                    hasLoopAndStepIndex = AdvanceIndices(settings, traceNumber, out stimStepIndex, out stimLoopIndex);
                }

                bool isFirstBlockOfTrace = true;
                bool isLastBlockOfTrace = false;

                StimStep stimStep = settings.stimulation.GetStimStep_ref(stimStepIndex);
                bool isStimulating = stimStep != null;

                if (isStimulating)
                {
                    // Before the first stimulated trace of a run, the stimulators are programmed
                    // and the thread waits 3 seconds.
                    if (firstIteration)
                    {
                        if (hasLoopAndStepIndex)
                        {
                            SetupStimulation(settings, stimStepIndex, stimLoopIndex);
                        }

                        Thread.Sleep(3000);

                        firstIteration = false;
                    }
                }


                lock (lockDisplay)
                {
                    acqNumTrace = traceNumber;
                    acqNumRemainingPoints = nTotalPoints;
                }

                double timeTrace_ms = 0.0;

                // Trace 0 restarts the session clock and records it in the FIFO; its session time
                // is zero, and later traces measure from that clock.
                if (traceNumber == 0)
                {
                    sessionStartTime = DateTime.Now;
                    fbFifo.WriteSessionStartTime(sessionStartTime);
                }

                TimeSpan currentTime = (traceNumber == 0) ? TimeSpan.Zero : DateTime.Now - sessionStartTime;
                double timeSession_ms = currentTime.TotalMilliseconds;

                // startTime anchors the inter-trace schedule: the session start for trace 0, or
                // the moment the first trace of a resumed run begins.
                if (traceNumber == initialTraceNumber)
                {
                    startTime = (traceNumber == 0) ? sessionStartTime : DateTime.Now;
                }


                // Fractional seconds become milliseconds: 2.5 s gives 2 s plus 500 ms.
                int everyMilliseconds = (int)(1000 * (settings.IntervalEverySeconds - (int)settings.IntervalEverySeconds));
                TimeSpan everyTime = new TimeSpan(0, settings.IntervalEveryHours, settings.IntervalEveryMinutes, (int)settings.IntervalEverySeconds, everyMilliseconds);

                int durationMilliseconds = (int)(1000 * (settings.DurationSeconds - (int)settings.DurationSeconds));
                TimeSpan traceTime = new TimeSpan(0, settings.DurationHours, settings.DurationMinutes, (int)settings.DurationSeconds, durationMilliseconds);

                // This number indicates the total number of blocks which should be returned by the callback.
                int numExpectedDAQReadings = (int)Math.Ceiling(traceTime.TotalMilliseconds / minDelay_ms);

                // If a trace is longer than the interval, the period becomes interval plus trace,
                // so a 2000 ms trace with a 1000 ms interval repeats every 3000 ms.
                if (traceTime > everyTime)
                {
                    everyTime += traceTime;
                }

                // Call to Amadeus API function so that acuisition can start from the recording side
                API.StartAcquisition();

                //Used to determine when callback is finished
                lock (aLock)
                {
                    // Reset after the amplifier starts, so each trace counts only its own
                    // callbacks.
                    blockCount = 0;
                }

                int outputBlockNumber = 0;
                int n1 = 0;

                // Expected callbacks are ceil(trace ms / 500): 2000 ms gives 4 and 1200 ms gives
                // 3. The trace ends once the count exceeds this.
                int n1Buffer = numExpectedDAQReadings;

                // Polls the callback count every 50 ms until the trace is complete or an abort is
                // requested.
                while (!AbortRequested)
                {
                    // Part II
                    // Increments the blocks based on how many times StoreAcquiredData is called
                    lock (aLock)
                    {
                        outputBlockNumber = blockCount;
                    }
                    if (outputBlockNumber > n1Buffer)
                        break;

                    // Writes one block per poll in which the count has advanced. If several
                    // callbacks arrived since the last poll, only the latest matrices are written
                    // and n1 jumps to the new count.
                    if (outputBlockNumber > n1)
                    {
                        PDebug.Tag(this, "OUTPUT BLOCK: " + outputBlockNumber);

                        samplesPerBlock = MaxSamplesPerBlock;

                        // Takes at most 10000 samples from what remains: 25000 remaining gives
                        // 10000, 10000 and 5000. The block that brings the count to zero is
                        // flagged as last.
                        int actualSamplesGot = (int)((acqNumRemainingPoints > samplesPerBlock) ? samplesPerBlock : acqNumRemainingPoints);

                        lock (lockDisplay)
                        {
                            acqNumRemainingPoints -= actualSamplesGot;
                        }

                        if (acqNumRemainingPoints <= 0)
                        {
                            isLastBlockOfTrace = true;
                        }

                        //Sends out the data that is being recorded, Trace & the Blocks. timeTrace_ms will be used to calculate timestamps.
                        PDebug.Tag(this, string.Format("Trace: {0}, stimLoopIndex: {1}, stimStepIndex: {2}", traceNumber, stimLoopIndex, stimStepIndex));

                        double daqVoltageRangeTemp = settings.DaqVoltageRange_V;

                        // Holding matLock stops the callback from swapping the matrices while they
                        // are written.
                        lock (matLock)
                        {
                            fbFifo.WriteBlock(mat1, mat2, actualSamplesGot, daqVoltageRangeTemp,
                                traceNumber, timeSession_ms, timeTrace_ms, isFirstBlockOfTrace, isLastBlockOfTrace,
                                settings.NumTraces, 20000, settings.DaqVoltageRange_V, settings.ActiveChannels_cpy, sessionStartTime,
                                stimLoopIndex, stimStepIndex);
                        }

                        if (settings.MobiusHeartBeat)
                        {
                            Console.Beep();
                        }

                        //Reset for the next trace
                        isFirstBlockOfTrace = false;
                        // The trace clock advances 0.05 ms per sample, so 10000 samples add 500
                        // ms.
                        timeTrace_ms += actualSamplesGot * 0.05;

                        mode = DaqMode;

                        n1 = outputBlockNumber;
                    }

                    mode = DaqMode;

                    // A stop seen while pausing fires StopRequested once and keeps acquiring. Any
                    // other stop calls RequestAbort, which ends this loop and the trace loop
                    // through AbortRequested.
                    if (!hasAborted && (mode == DaqModeEnum.Stop))
                    {
                        if (asyncExecFlags == AsyncExecFlagsEnum.Pause)
                        {
                            // request a workflow stop, but don't stop acquiring
                            FireStopRequested();
                            hasAborted = true;
                        }
                        else
                        {
                            RequestAbort();
                        }
                    }
                    Thread.Sleep(50);
                }

                Console.WriteLine("End trace# " + traceNumber);
                //Stops Amadeus and ensures that if stopped, it takes all remaining data and writes to the .mtd file
                //if not stopped, it waits for remaining data to be written to the .mtd and starts the next trace.
                API.StopAcquisition();

                // Recorded so that InitFromPause resumes after it.
                lastTraceNumber = traceNumber;

                mode = DaqMode;

                //If stopped, aborted or on the last trace, it stops the recording
                if ((mode == DaqModeEnum.Stop) || (traceNumber == settings.NumTraces - 1) || AbortRequested)
                {
                    break;
                }

                // Part IV
                // prepare for and wait for the inter-trace interval
                if (traceNumber + 1 < iTrace)
                {
                    // The next trace's indices and stimulators are set now, during the interval,
                    // not at the start of that trace.
                    hasLoopAndStepIndex = AdvanceIndices(settings, traceNumber + 1, out stimStepIndex, out stimLoopIndex);
                }

                if (hasLoopAndStepIndex)
                {
                    SetupStimulation(settings, stimStepIndex, stimLoopIndex);
                }
                //loop through are the traces
                int traceIndex = traceNumber - initialTraceNumber;
                // Trace start times are absolute from startTime, so acquisition time does not add
                // drift. Relative trace index 2 with a 3000 ms period waits until 9000 ms after
                // startTime.
                TimeSpan timeForTrace = TimeSpan.FromMilliseconds((traceIndex + 1) * everyTime.TotalMilliseconds);

                Console.WriteLine("Begin inter-trace interval.");
                while (!AbortRequested)
                {
                    lock (ssLock)
                    {
                        // DoingInterval stays true while this wait runs and is cleared after it.
                        settings.DoingInterval = true;
                    }

                    //If not to be EVER repeated, break out of the long acquision
                    if (mode == DaqModeEnum.Stop)
                    {
                        break;
                    }

                    TimeSpan currentTimeCalc = DateTime.Now - startTime;
                    if (currentTimeCalc >= timeForTrace)
                    {
                        break;
                    }

                    TimeSpan sleepTime = timeForTrace - currentTimeCalc;
                    double sleepMilliseconds = sleepTime.TotalMilliseconds;
                    // Sleeps at most 200 ms at a time, so a stop request is seen promptly.
                    Thread.Sleep((int)((sleepMilliseconds < 200) ? sleepMilliseconds : 200));

                    mode = DaqMode;
                }
                lock (ssLock)
                {
                    settings.DoingInterval = false;
                }

                mode = DaqMode;
                Console.WriteLine("End intertrace interval.");
                if (mode == DaqModeEnum.Stop)
                {
                    break;
                }
            }

            // Clearing daqActive lets AsyncMainLoop exit once the FIFO is drained.
            daqActive = false;
            FireStopExecuted();
            Console.WriteLine("Exiting DataAcqEntryPointR2");

            if (settings.Multiplex)
                API.SetDigitalOut(0);

            API.TurnStimulatorsOff();

            // The amplifier is closed here, which is why a resume initializes it again.
            API.TecellaFinalizeUsingFile(ampConfigFilePath);
        }

        /// <summary>
        /// The progress box is shown and closed only when a node UI is attached.
        /// </summary>
        private void RunAmplifierCalibration()
        {
            // Only write a progress message if we've been asked to.
            if (iNodeUi != null)
            {
                iNodeUi.ShowProgressMessageBox("Please wait while the amplifier is calibrated ...\n");
            }

            API.TecellaGainChangeCompensations();

            if (iNodeUi != null)
            {
                iNodeUi.CloseProgressMessageBox();
            }
        }

        /// <summary>
        /// Stimulators 0 and 1 are both programmed from the same stim step.
        /// </summary>
        private void SetupStimulation(AcquireMed64R2PacingSettings settings, int stimStepIndex, int stimLoopIndex)
        {
            SetupStimulator(settings, 0, stimStepIndex, stimLoopIndex);
            SetupStimulator(settings, 1, stimStepIndex, stimLoopIndex);
        }

        /// <summary>
        /// Without wave parameters the stimulator gets a single 1 ms zero-amplitude segment and is
        /// switched off. Otherwise the wave is converted, a repetition count is chosen and then
        /// split into the deltas and reps form the API takes.
        /// </summary>
        private void SetupStimulator(AcquireMed64R2PacingSettings settings, int stimulatorIndex, int stimStepIndex, int stimLoopIndex)
        {
            WaveParams waveParams = null;

            double[] durationSegments = { 1 };
            double[] amplitudeSegments = { 0 };
            int nSegments = 1;

            int repetitions = 1;
            int deltas = 1;
            int targetChannel = settings.stimulation.GetStimStep_ref(stimStepIndex).Stimulators_ref[stimulatorIndex].SelectedTargetChannel;

            waveParams = settings.stimulation.GetStimStep_ref(stimStepIndex).GetWaveParams(stimulatorIndex);


            if (waveParams == null)
            {
                PDebug.Tag("SetupStimulator: turn off stimulator #" + stimulatorIndex);
                // api -> segments representation of a whole lotta nothing
                API.SetStimulus(stimulatorIndex, deltas, repetitions, nSegments, durationSegments, amplitudeSegments, targetChannel);

                // hardware representation of a whole lotta nothing
                API.TurnStimulatorOff(stimulatorIndex);
            }
            else
            {
                CovertToTecellaFormat(waveParams, out durationSegments, out amplitudeSegments, out nSegments);

                if (settings.stimulation.GetStimStep_ref(stimStepIndex).ContinuousOutput)
                {
                    double totalTime_ms = settings.stimulation.GetStimStep_ref(stimStepIndex).Stimulators_ref[stimulatorIndex].WaveParams_cpy.Duration_ms;
                    double measurementTime_ms = settings.DurationTotalMilliseconds;

                    // In continuous mode the wave repeats to fill the trace: 10000 ms / 20 ms =
                    // 500 repetitions.
                    repetitions = (int)(measurementTime_ms / totalTime_ms);

                    // avoid exact multiples of 128 due to apparent bug in API
                    if (repetitions > 0 && repetitions % 128 == 0) repetitions--;
                }
                else
                {
                    repetitions = waveParams.Repetitions;
                }

                ComputeDeltasAndReps(repetitions, out deltas, out repetitions);
                API.SetStimulus
                (
                    stimulatorIndex, deltas, repetitions,
                    nSegments, durationSegments, amplitudeSegments,
                    targetChannel
                );
            }
        }

        /// <summary>
        /// For a non-negative target, deltas is target/128 + 1 and reps is target mod 128. So 500
        /// gives 4 and 116, 255 gives 2 and 127, and 100 gives 1 and 100.
        /// </summary>
        private void ComputeDeltasAndReps(int target, out int deltas, out int reps)
        {
            // because the starting point is one rather than zero
            deltas = (target >> 7);

            int mask = 127;    // 0x0000007f;
            reps = (target & mask);

            if (deltas >= 0)
            {
                deltas = deltas + 1;
            }
        }

        /// <summary>
        /// A Const segment maps to one segment. A Pulse maps to two halves, first positive and then
        /// negated, so a 0.2 ms 50 uA pulse gives durations 0.1, 0.1 and amplitudes 50, -50. Other
        /// segment types are skipped by both passes, so the count matches the fill.
        /// </summary>
        private void CovertToTecellaFormat(WaveParams waveParams, out double[] durations, out double[] amplitudes, out int nSegments)
        {
            // No segments give a single 1 ms zero-amplitude segment.
            if (waveParams == null || waveParams.Segments == null || waveParams.Segments.Length == 0)
            {
                durations = new double[] { 1 };     // 1 millisecond of nothing
                amplitudes = new double[] { 0 };    // 0 amplitude
                nSegments = 1;                      // just a single segment

                return;                             // all done
            }

            nSegments = 0;
            foreach (WaveSegment segment in waveParams.Segments)
            {
                if (segment.Type == WaveSegment.SegmentType.Const)
                {
                    nSegments = nSegments + 1;
                }
                else if (segment.Type == WaveSegment.SegmentType.Pulse)
                {
                    nSegments = nSegments + 2;
                }
            }
            durations = new double[nSegments];
            amplitudes = new double[nSegments];

            int s = 0;
            foreach (WaveSegment segment in waveParams.Segments)
            {
                if (segment.Type == WaveSegment.SegmentType.Const)
                {
                    durations[s] = segment.Duration_ms;
                    amplitudes[s] = segment.Amplitude_uA;
                    s++;
                }
                else if (segment.Type == WaveSegment.SegmentType.Pulse)
                {
                    durations[s] = segment.Duration_ms / 2;
                    amplitudes[s] = segment.Amplitude_uA;
                    s++;
                    durations[s] = segment.Duration_ms / 2;
                    amplitudes[s] = -segment.Amplitude_uA;
                    s++;
                }
            }
        }

        /// <summary>
        /// Incremented by each callback and reset by the acquisition thread for every trace; always
        /// accessed under aLock.
        /// </summary>
        int blockCount = 0;
        /// <summary>
        /// Callback registered in the constructor. It replaces the shared matrices under matLock,
        /// then counts the delivery so the acquisition thread writes a block.
        /// </summary>
        public void StoreAcquiredData(double[,] m1, double[,] m2)
        {
            lock (matLock)
            {
                mat1 = m1;
                mat2 = m2;
            }
            Console.WriteLine(string.Format("\tCallback: Block Count = {0}", blockCount));
            lock (aLock)
            {
                blockCount++;
            }
        }

        #endregion

        #region NodeBase Methods Settings IO
        /// <summary>
        /// Settings are read and written under ssLock so they do not change while the acquisition
        /// thread uses them.
        /// </summary>
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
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
        #endregion

        #region Phase Markers
        /// <summary>
        /// This method is called by the Amadeus workflow.  
        /// It generates a phase marker at 550 ms after the
        /// beginning of the current trace (or at the end of
        /// the trace, if it is less than 500 ms long)
        /// </summary>
        /// <param name="phaseName"></param>
        public override void MarkPhase(string phaseName)
        {
            // A trace starting at 1000 ms and lasting 2000 ms gives 1.55 s; if it lasts 300 ms,
            // 1.3 s. Any trace of 500 ms or more gets the 550 ms offset.
            double phaseMarkerTimeStamp_s;

            lock (ssLock)
            {
                // if trace length is less than 500ms (essentially, this is pulse protocol), put the marker at the end of the trace...
                phaseMarkerTimeStamp_s = (currentTraceDuration_ms < minDelay_ms ? (currentTraceStartTime_ms + currentTraceDuration_ms) : (currentTraceStartTime_ms + 550)) / 1000.0;

                PhaseMarker pm = new PhaseMarker(phaseMarkerTimeStamp_s, currentBlock, currentTrace, phaseName);
                protocol.PhaseMarkersList.Insert(pm);
            }
        }
        #endregion

        #region Private Types
        /// <summary>
        /// Abort is the initial value and ends the trace loop. Stop is set by StopDataAcq and
        /// AsyncMainLoop and ends acquisition after the current step.
        /// </summary>
        private enum DaqModeEnum
        {
            Abort = 0,
            Stop = 1,
            Continuous = 2,
            SingleStep = 3,
        }
        #endregion
        
    }
}
