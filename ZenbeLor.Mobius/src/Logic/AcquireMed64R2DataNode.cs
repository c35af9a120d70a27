/*
 * Runs acquisition for a 64-channel amplifier: it checks the amplifier, opens a file-backed FIFO,
 * then starts a dedicated thread that programs stimulation, starts each timed trace and turns
 * amplifier callbacks into blocks written to the FIFO. The node's async loop reads those blocks
 * back, wraps them with timing and stimulation metadata and sends them downstream as packets. The
 * UI thread, the acquisition thread, the async loop and the amplifier callback share state through
 * DaqMode (guarded by polling), the ssLock settings, the lockDisplay counters, and the aLock and
 * matLock callback data. On stop, the FIFO is closed, a stop packet is sent and the acquisition
 * and analysis workflows are saved.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Xml;

using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using ZenbeLor.Mobius.Logic;
using TecellaAmplifier;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Lifecycle: an Init* override validates the settings and starts the acquisition thread,
    /// AsyncMainLoop drains the FIFO, and a CleanupOn* override sets DaqMode to Stop and waits for
    /// the thread to end. Only Stop and Exit close the FIFO, so a pause keeps the same file and
    /// trace numbering.
    /// </summary>
    public class AcquireMed64R2DataNode : BaseAsyncProducerNode
    {
        /// <summary>
        /// Set by the UI thread and polled by the acquisition thread. Stop in SingleStep style
        /// finishes the current trace, while Abort ends the trace loop.
        /// </summary>
        private enum DaqModeEnum
        {
            Abort,
            Stop,
            Continuous,
            SingleStep
        }

        // minimum duration of the signal in milliseconds
        private const double minDuration_ms = 10.0;
        /// <summary>
        /// Used as the minimum trace interval, as the length of one acquisition block when counting
        /// blocks per trace, and as the threshold that MarkPhase uses to pick the mark time.
        /// </summary>
        private const double minDelay_ms = 500.0;
        // this is the number of channels for the Med64 system
        private const int nChannels = 64;

        /// <summary>
        /// Guards settings, which the UI edits while the acquisition thread reads the filters,
        /// gain, loopback flag and DoingInterval.
        /// </summary>
        public object ssLock = new object();                      // This object is used to lock snapshot settings from access by multiple threads.
        public AcquireMed64R2DataSettings settings = new AcquireMed64R2DataSettings();

        /// <summary>
        /// Snapshot of the settings used to configure the async execution of the node. 
        /// </summary>
        private AcquireMed64R2DataSettings snapshotSettings;
        /// <summary>
        /// Lock for daqMode only; the DaqMode property takes it on every read and write.
        /// </summary>
        public object polling = new object();
        private System.Threading.Thread asyncDataAcqThread;
        private DaqModeEnum daqMode;
        private FileBasedFifo fbFifo;
        private string shortDataFilename = string.Empty;
        private string longDataFilename = string.Empty;
        private DateTime sessionStartTime;
        private object lockDisplay = new object();
        /// <summary>
        /// Zero on a fresh start; after a pause it is lastTraceNumber + 1, so numbering continues
        /// across the pause.
        /// </summary>
        int initialTraceNumber;     // The trace number of the first trace in the set.
        /// <summary>
        /// True while DataAcqEntryPointR2 runs; AsyncMainLoop keeps draining the FIFO until this is
        /// false and no block is waiting.
        /// </summary>
        private bool daqActive;     // Signals that the DaqActive thread is running.
        private long acqNumRemainingPoints;
        private int acqNumTrace;
        private long outNumRemainingPoints;
        private int outNumTrace;
        private TimeSpan sleepCorrection = TimeSpan.Zero;
        private long nTotalPoints;
        /// <summary>
        /// Index of the last trace that completed and entered its inter-trace wait; -1 means none
        /// yet.
        /// </summary>
        private int lastTraceNumber = -1;
        /// <summary>
        /// Stimulation loop counter; it grows each time IncrementStimIndex wraps back to an earlier
        /// enabled step.
        /// </summary>
        private int stimLoopIndex;
        /// <summary>
        /// Index (0 to 7) of the current stimulation step, or -1 when no step is selected.
        /// </summary>
        private int stimStepIndex;
        /// <summary>
        /// Set by ProcessOneBlock from the block being sent downstream, not by the acquisition
        /// thread, and read by MarkPhase.
        /// </summary>
        private double currentTraceStartTime_ms;
        private int currentBlock;
        private int currentTrace;
        private double currentTraceDuration_ms;
        /// <summary>
        /// Count of amplifier callbacks since the current trace started; guarded by aLock and
        /// zeroed at each trace start.
        /// </summary>
        private int blockCount;
        /// <summary>
        /// Calibration runs once per node instance, on the first acquisition run.
        /// </summary>
        private bool HaveRunTecellaAmpCalibration;
        private Daq daq = new Daq();

        public event EventHandler StopRequested;
        public event EventHandler StopExecuted;

        #region Constructor and destructor

        /// <summary>
        /// The stimulation index is reset before anything else so a run that starts without an
        /// explicit reset begins from the first enabled step. The amplifier check throws if the
        /// hardware is missing, so construction fails instead of failing later during acquisition.
        /// Keeping the callback delegate in a field keeps it reachable for the node's lifetime
        /// while the amplifier API holds it.
        /// </summary>
        public AcquireMed64R2DataNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            ResetStimIndex();
            fbFifo = new FileBasedFifo();
            CreateAsyncThread();
            CheckAmplifierConnection();
            HaveRunTecellaAmpCalibration = false;
            del = new FuncPass2Matrix(StoreAcquiredData);
            API.AssignCallback(del);
        }

        /// <summary>
        /// Finalizing first releases any earlier session so the initialize call starts fresh. It
        /// throws when initialization fails or when the reported feature string does not equal the
        /// expected amplifier type, and finalizes again on success so the acquisition thread can
        /// reinitialize later.
        /// </summary>
        private void CheckAmplifierConnection()
        {
            API.TecellaFinalize();
            bool initialized = API.TecellaInitialize();
            if (!initialized)
                throw new Exception("PROBLEM INITIALIZING AMADEUS AMPLIFIER - IS IT TURNED ON AND CONNECTED TO THE PC?\n\n");

            string amplifierType = API.TecellaAmpFeatures();
            if (string.Compare(amplifierType, "Amadeus") != 0)
                throw new Exception("Problem Initializing Amplifier - wrong amplifier type: Expecting Amadeus not " + amplifierType);

            API.TecellaFinalizeUsingFile();  
        }

        /// <summary>
        /// We keep a local reference to it for convenience.
        /// </summary>
        public ProtocolSettings ProtocolSettings
        {
            get { return protocol.settings; }
        }

        #endregion Constructor and destructor

        #region Private methods

        /// <summary>
        /// Read and written from the UI thread, AsyncMainLoop and the acquisition thread, so every
        /// access goes through the polling lock.
        /// </summary>
        private DaqModeEnum DaqMode
        {
            get { lock (polling) return daqMode; }
            set { lock (polling) daqMode = value; }
        }

        /// <summary>
        /// Copying the delegate to a local avoids a race with a subscriber removing itself between
        /// the null check and the call.
        /// </summary>
        private void FireStopRequested()
        {
            EventHandler handler = StopRequested;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void FireStopExecuted()
        {
            EventHandler handler = StopExecuted;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion Private methods


        #region Public properties

        public long AcqNumRemainingPoints
        {
            get { lock (lockDisplay) return acqNumRemainingPoints; }
        }

        public int AcqNumTrace
        {
            get { lock (lockDisplay) return acqNumTrace; }
        }

        public long OutNumRemainingPoints
        {
            get { lock (lockDisplay) return outNumRemainingPoints; }
        }

        public int OutNumTrace
        {
            get { lock (lockDisplay) return outNumTrace; }
        }

        #endregion Public properties


        #region BaseAsyncProducerNode implementation

        /// <summary>
        /// Each Init override sets DaqMode before InitFromStop because InitFromStop starts the
        /// acquisition thread, which reads DaqMode at once.
        /// </summary>
        public override string InitOnStepFwdFromStop()
        {
            // Set daq mode prior to initializing.
            DaqMode = DaqModeEnum.SingleStep;
            return InitFromStop();
        }

        public override string InitOnStartFromStop()
        {
            // Set daq mode prior to initializing.
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        public override string InitOnRecordFromStop()
        {
            // Set daq mode prior to initializing.
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }



        /// <summary>
        /// This method first checks the configuration parameters of the node to verify that they provide
        /// for a viable DAQ operation.  If so, it then creates a file in which the data collected during
        /// the DAQ trial will be stored.
        /// </summary>
        private string InitFromStop()
        {
            // Returns an error message when a check fails and null on success; the acquisition
            // thread starts only on success.
            string error;

            // A fresh run always begins from the first enabled stimulation step, since the
            // acquisition thread advances from -1 on its first trace.
            ResetStimIndex();
            // check settings
            lock (ssLock)
            {
                bool settingsWork = false;
                // At least one of the 64 channels must be active; the loop stops at the first true
                // entry.
                bool[] activeChannels = settings.ActiveChannels_cpy;
                for (int i = 0; i < nChannels; ++i)
                {
                    if (activeChannels[i])
                    {
                        settingsWork = true;
                        break;
                    }
                }
                if (!settingsWork)
                {
                    error = "No channels selected";
                    return error;
                }

                if (settings.DurationTotalMilliseconds < minDuration_ms)
                {
                    error = "Trace duration is less than " + minDuration_ms + " ms";
                    return error;
                }

                // The interval rules apply only with more than one trace. Example: 1000 ms traces
                // with an 800 ms interval pass the 500 ms minimum but fail the next check, because
                // the next trace would start before this one ends.
                if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds < minDelay_ms)
                {
                    error = "Trace interval must be greater than or equal to " + minDelay_ms + " ms";
                    return error;
                }

                if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds <= settings.DurationTotalMilliseconds)
                {
                    error = "Trace interval must be greater than the trace duration";
                    return error;
                }

                
                // Data is written to disk only if the protocol enables output and this node's
                // storage flag is also set; otherwise the FIFO opens with a null file name.
                bool outputEnabled;
                lock (protocol.settings)
                    outputEnabled = protocol.settings.OutputEnabled;

                // Turning off the StorageAcquireNode should cause it to not save any data, even if the protocol is in the Acquire mode.
                if (outputEnabled && !settings.EnableStorageAcquireNode)
                    outputEnabled = false;

                sessionStartTime = DateTime.Now;

                lock (protocol.settings)
                {
                    // The short name has no directory and goes into each block's metadata; the
                    // long name, rooted at the protocol base directory, is the file actually
                    // written.
                    shortDataFilename = StringAids.GenerateDataFileName(string.Empty, sessionStartTime, settings.FilenameModifier, "modat");
                    longDataFilename = StringAids.GenerateDataFileName(protocol.settings.BaseDirectory, sessionStartTime, settings.FilenameModifier, "modat");
                }
              
                double LsbMicroVolts = 0;
                double fullScaleMicroVolts = 0;
                lock (ssLock)
                {
                    // ElectrodeVoltageRange_uV is refreshed from the amplifier in
                    // InitializeTecellaAmplifier, which runs later on the acquisition thread, so
                    // this read sees the value left by the previous run or by loaded settings.
                    fullScaleMicroVolts = settings.ElectrodeVoltageRange_uV / 1e6;
                }
                // One least-significant bit is the full scale divided by Int16.MaxValue (32767).
                LsbMicroVolts = (fullScaleMicroVolts * 1000) / (double)Int16.MaxValue;

                double consecSamplesPeriodMS = 0;
                if (settings.PreAmpGain)
                    consecSamplesPeriodMS = minDuration_ms;
                else
                    consecSamplesPeriodMS = 1;

                // The FIFO is told the block size (10000 samples), trace and block counts, a rate
                // of 20000 samples per second, the trace duration and the channel mask. Any error
                // string it returns is passed straight back to the caller.
                error = fbFifo.Open
                (
                    outputEnabled ? longDataFilename : null,
                    outputEnabled,
                    MaxSamplesPerBlock,
                    settings.NumTraces,
                    settings.NumBlocksPerTrace,
                    20000.0,
                    settings.DurationTotalMilliseconds,
                    settings.DaqVoltageRange_V,
                    consecSamplesPeriodMS,
                    LsbMicroVolts,
                    settings.ActiveChannels_cpy,
                    sessionStartTime
                );
                if (error != null)
                    return error;

                // Numbering restarts at trace 0, and lastTraceNumber -1 marks that no trace has
                // completed yet.
                initialTraceNumber = 0;
                this.lastTraceNumber = -1;
            }

            // Started outside ssLock, because StartDataAcq takes ssLock itself to take the
            // snapshot.
            StartDataAcq();
            return null;
        }

        /// <summary>
        /// At 20000 samples per second, 10000 samples is 500 ms of data, which matches minDelay_ms
        /// as the block length.
        /// </summary>
        private int MaxSamplesPerBlock { get { return 10000; } }

        /// <summary>
        /// Unlike InitFromStop, this does not reset the stimulation index or reopen the FIFO, so a
        /// resumed run appends to the same file with the next trace number.
        /// </summary>
        private void InitFromPause()
        {
            initialTraceNumber = lastTraceNumber + 1;
            StartDataAcq();
        }

        public override void InitOnStartFromPause()
        {
            // Set daq mode prior to initializing.
            DaqMode = DaqModeEnum.Continuous;
            InitFromPause();
        }

        public override void InitOnStepFwdFromPause()
        {
            // Set daq mode prior to initializing.
            DaqMode = DaqModeEnum.SingleStep;
            InitFromPause();
        }

        protected override void CleanupOnPause()
        {
            StopDataAcq();
        }

        /// <summary>
        /// Order matters: the thread is stopped before the FIFO closes so no block is written to a
        /// closed FIFO, and the stop packet follows the last data packet.
        /// </summary>
        protected override void CleanupOnStop()
        {
            StopDataAcq();

            fbFifo.Close();

            // Signal stop (has an effect only on Display and SpikeAnalysis nodes)
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.StopPacket));

            // Save the new workflow
            string filename;
            lock (protocol.settings)
            {
                if (protocol.settings.OutputEnabled)
                {
                    // Both workflow file names are derived from the data file name, so the saved
                    // workflows sit beside the data they describe.
                    filename = StringAids.GenerateFileName(longDataFilename, protocol.settings.WorkflowBaseName,
                                                           null, null, null, null, "acquisition", null, "moflo");
                    protocol.SaveToFile(filename);

                    // Now we need to save an appropriate analysis workflow
                    string analysisWorkflow = StringAids.GenerateFileName(longDataFilename, 
                                                                          protocol.settings.WorkflowBaseName,
                                                                          null, null, null, "1", "analysis", null, "moflo");
                    // The analysis workflow is given the data file, channel mask, trace count and
                    // duration so it can read back this recording.
                    protocol.SaveAnalysisWorkflow(longDataFilename,
                                                  settings.ActiveChannels_cpy, settings.NumTraces,
                                                  settings.DurationTotalMilliseconds, analysisWorkflow);
                }
            }
        }

        /// <summary>
        /// Same shutdown order as CleanupOnStop, but no workflow is saved and downstream nodes
        /// receive an exit packet instead.
        /// </summary>
        protected override void CleanupOnExit()
        {
            StopDataAcq();
            fbFifo.Close();
            // Signal exit (has an effect only on Display and SpikeAnalysis nodes)
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.ExitPacket));
        }

        /// <summary>
        /// The caller blocks, polling every 100 ms, until the new thread reports alive, so
        /// daqActive-based checks made after this call see a running thread.
        /// </summary>
        private void StartDataAcq()
        {
            // Make a snapshot of current settings for next acquisition run.
            lock (ssLock) snapshotSettings = (AcquireMed64R2DataSettings)settings.Clone();

            // The thread gets above-normal priority so that its 50 ms block polling keeps up with
            // the amplifier callbacks while the UI thread is busy.
            asyncDataAcqThread = new Thread(new System.Threading.ThreadStart(DataAcqEntryPointR2));
            asyncDataAcqThread.Priority = ThreadPriority.AboveNormal;
            daqActive = true;
            asyncDataAcqThread.Start();
            while (!asyncDataAcqThread.IsAlive)
                Thread.Sleep(100);
        }

        /// <summary>
        /// Setting Stop makes the acquisition loops leave at their next poll; this call then blocks
        /// until the thread has exited. It returns at once if no thread was ever started.
        /// </summary>
        private void StopDataAcq()
        {
            DaqMode = DaqModeEnum.Stop;
            while (asyncDataAcqThread != null && asyncDataAcqThread.IsAlive)
                Thread.Sleep(100);
        }

        /// <summary>
        /// Pulls one block from the FIFO and sends it downstream; an empty or missing block is
        /// skipped without updating counters. When it sends the last block of the final trace it
        /// calls RequestStop, which ends a continuous run once all data has been sent.
        /// </summary>
        private void ProcessOneBlock()
        {
            AcquireMed64R2DataSettings settingsCopy;
            // A fresh clone of the live settings is used for metadata, so the channel mask and
            // duration attached to packets reflect the settings when the block is read.
            lock (ssLock) settingsCopy = (AcquireMed64R2DataSettings)settings.Clone();

            NativeDataFileBlock ndfb = fbFifo.ReadBlock();
            if (ndfb == null || ndfb.NumSamples == 0)
                return;

            // Despite the name, this is the length of this block: 0.05 ms per sample, so 10000
            // samples give 500 ms.
            double traceDurationMilliseconds = ndfb.NumSamples * 0.050;
            DateTime tstart = sessionStartTime;
            DataBlockInfo dbInfo = new DataBlockInfo(ndfb.BlockNumber, ndfb.TraceNumber, shortDataFilename, tstart,
                                                     ndfb.BlockStartOffset, ndfb.TraceStartOffset,
                                                     ndfb.IsLastBlockOfTrace, ndfb.IsFirstBlockOfTrace, DataBlockInfo.BlockType.ForwardNew,
                                                     settingsCopy.ActiveChannels_cpy, 20000.0,
                                                     traceDurationMilliseconds, settingsCopy.DurationTotalMilliseconds,
                                                     ndfb.StimulationLoop, ndfb.StimulationStep);

            double sampleRate = 20000;
            double samplePeriodMS = 1000.0 / sampleRate;
            double[] xaxis = new double[ndfb.NumSamples];
            // Times are relative to the trace start. Example: with a block offset of 500 ms,
            // sample 2 lands at 500 + 2 × 0.05 = 500.1 ms.
            for (int i = 0; i < ndfb.NumSamples; i++)
            {
                xaxis[i] = (i * samplePeriodMS + ndfb.BlockStartOffset.TotalMilliseconds);
            }

            // generate results
            TypeMed64Data resultData = new TypeMed64Data(xaxis, ndfb.Data, settingsCopy.DaqVoltageRange_V, dbInfo);

            // Signal tick: reports data acquisition pace and progress
            this.currentTraceStartTime_ms = ndfb.BlockStartOffset.TotalMilliseconds + ndfb.TraceStartOffset.TotalMilliseconds;
            this.currentBlock = ndfb.BlockNumber;
            this.currentTrace = ndfb.TraceNumber;
            this.currentTraceDuration_ms = dbInfo.TraceDuration_ms;

            PDebug.Tag(this, String.Format("\nblockoffset = {0} traceoffset = {1} blocknum = {2} tracenum = {3} x[0]= {4}", 
                                            ndfb.BlockStartOffset.TotalMilliseconds, ndfb.TraceStartOffset.TotalMilliseconds, currentBlock, currentTrace, xaxis[0]));

            FirePacketReady(new DataPacketEventArgs(resultData));



            // The output counters restart at the full trace length on the first block of each
            // trace and drop by each block's sample count. Example: 30000 points become 20000,
            // then 10000, then 0.
            lock (lockDisplay)
            {
                outNumTrace = ndfb.TraceNumber;
                if (ndfb.IsFirstBlockOfTrace)
                    outNumRemainingPoints = nTotalPoints;
                outNumRemainingPoints -= ndfb.NumSamples;
            }

            iNodeUi.UpdateDisplay();

            if (settingsCopy.NumTraces - 1 == ndfb.TraceNumber && ndfb.IsLastBlockOfTrace)
                RequestStop();
        }

        /// <summary>
        /// Keeps running after acquisition ends until the FIFO is empty, so blocks buffered on disk
        /// are still sent. It sleeps 100 ms only when acquisition is active and nothing is waiting.
        /// A Pause, Stop or Exit request is forwarded to the acquisition thread through DaqMode.
        /// </summary>
        protected override void AsyncMainLoop()
        {
            while (daqActive || fbFifo.HasBlockReady)
            {
                if (fbFifo.HasBlockReady)
                    ProcessOneBlock();

                if (daqActive && !fbFifo.HasBlockReady)
                    Thread.Sleep(100);

                // Processing of commands from parent thread requests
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

        private void ResetStimIndex()
        {
            stimLoopIndex = 0;
            stimStepIndex = -1;
        }

        /// <summary>
        /// Moves to the next enabled step among the 8, wrapping around, and increments the loop
        /// counter when the new index is not after the old one. Example with steps 2 and 5 enabled:
        /// from -1 it picks 2 and the loop becomes 1; next 5 with loop 1; then it wraps to 2 and
        /// the loop becomes 2. With no step enabled, both are reset.
        /// </summary>
        private void IncrementStimIndex(AcquireMed64R2DataSettings snapshotSettings)
        {
            int oldStimIndex = stimStepIndex;
            int candidateIndex = stimStepIndex;
            for (int i = 0; i < 8; ++i)
            {
                candidateIndex = (candidateIndex + 1) % 8;
                if (snapshotSettings.stimulation.GetStimStep_ref(candidateIndex).Enabled == true)
                {
                    stimStepIndex = candidateIndex;
                    if ((stimStepIndex <= oldStimIndex) || (oldStimIndex == -1))
                        ++stimLoopIndex;
                    return;
                }
            }
            ResetStimIndex();  // loop counter set to 0, step index to -1
        }

        /// <summary>
        /// True when no step is selected, the current step is disabled, or no enabled step follows
        /// it. Example with steps 2 and 5 enabled: false at 2, true at 5. Used to let a stop take
        /// effect only at the end of a stimulation sequence.
        /// </summary>
        public bool IsLastStepIndex(AcquireMed64R2DataSettings snapshotSettings)
        {
            if (stimStepIndex == -1)
                return true;
            if (snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).Enabled == false)
                return true;

            for (int i = stimStepIndex + 1; i < 8; ++i)
                if (snapshotSettings.stimulation.GetStimStep_ref(i).Enabled == true)
                    return false;

            return true;
        }

        private void DataAcqEntryPointR2()
        {
            Console.WriteLine("Entering DataAcqEntryPointR2");

            // Set first so AsyncMainLoop, which exits when this is false and the FIFO is empty,
            // does not end before the first block is written.
            daqActive = true;

            int maxSamplesPerBlock = MaxSamplesPerBlock;
            lock (lockDisplay)
                nTotalPoints = (long)((snapshotSettings.DurationTotalMilliseconds / 1000) * 20000);
            double voltScaleFactor = snapshotSettings.DaqVoltageRange_V;

            DateTime tstart = DateTime.Now;
            DaqModeEnum newDaqMode = DaqMode;

            bool doingSingleStep = false;
            // Reinitializes the amplifier on this thread and applies filter and gain; calibration
            // happens only on the first run of this node.
            InitializeTecellaAmplifier();

            // set stimulation source
            lock (ssLock)
            {
                if (settings.LoopBack)
                    API.SetStimulationSourceAndHolding(1);
                else
                    API.SetStimulationSourceAndHolding(0);
            }

            bool firstTrace = true;
            // Exclusive end, relative to initialTraceNumber, so a run resumed at trace 3 with 5
            // traces runs traces 3 to 7 unless a break occurs first.
            int lastTrace = initialTraceNumber + snapshotSettings.NumTraces;

            for (int traceIndex = initialTraceNumber; traceIndex < lastTrace && newDaqMode != DaqModeEnum.Abort; ++traceIndex)
            {
                Console.WriteLine("Begin trace# " + traceIndex);
                    
                // Only on the first trace of each run: the index is advanced here because the
                // per-trace advance is at the end of each trace, before the interval.
                if (firstTrace)
                    IncrementStimIndex(snapshotSettings);

                bool isFirstBlockOfTrace = true;
                bool isLastBlockOfTrace = false;

                double[,] durations = new double[2, 10];
                double[,] amplitudes = new double[2, 10];

                int duration_ms = -1;
                // Any waveforms computed here stay local; the stimulators are programmed from the
                // snapshot in SetupStimulation.
                StimStep currentStep = snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex);
                if (currentStep != null)
                {
                    duration_ms = currentStep.GetMaxLength();
                    snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).GetDaqWaveforms(out durations, out amplitudes, duration_ms, stimLoopIndex);

                    if (firstTrace)
                    {
                        SetupStimulation();
                        // the gain needs the time to settle
                        Thread.Sleep(3000);
                        firstTrace = false;
                    }
                }

                double currentTraceStartTime_ms = 0;
                
                lock (lockDisplay)
                {
                    acqNumTrace = traceIndex;
                    acqNumRemainingPoints = nTotalPoints;
                }

                // Trace 0 resets the session clock and records it in the FIFO, so all later trace
                // offsets are measured from the real start of acquisition.
                if (traceIndex == 0)
                {
                    this.sessionStartTime = DateTime.Now;
                    fbFifo.WriteSessionStartTime(this.sessionStartTime);
                }
                TimeSpan currentTraceStartTime = traceIndex == 0 ? TimeSpan.Zero : DateTime.Now - this.sessionStartTime;
                currentTraceStartTime_ms = currentTraceStartTime.TotalMilliseconds;

                // tstart anchors the inter-trace schedule at the first trace of this run, so each
                // trace start is timed from there rather than from the end of the previous wait.
                if (traceIndex == initialTraceNumber)
                {
                    tstart = traceIndex == 0 ? this.sessionStartTime : DateTime.Now;
                }
                // The fractional seconds become milliseconds. Example: 2.25 s gives 2 whole
                // seconds and (int)(1000 × 0.25) = 250 ms.
                int intervalEveryMs = (int)(1000 * (snapshotSettings.IntervalEverySeconds - (int)snapshotSettings.IntervalEverySeconds));
                TimeSpan interval = new TimeSpan(0, snapshotSettings.IntervalEveryHours, snapshotSettings.IntervalEveryMinutes, 
                    (int)snapshotSettings.IntervalEverySeconds, intervalEveryMs);    
                
                int traceDurationInt_ms = (int)(1000 * (snapshotSettings.DurationSeconds - (int)snapshotSettings.DurationSeconds));
                TimeSpan traceDuration = new TimeSpan(0, snapshotSettings.DurationHours, snapshotSettings.DurationMinutes, 
                    (int)snapshotSettings.DurationSeconds, traceDurationInt_ms);      

                // set minimum step size
                int numOfSteps = (int)Math.Ceiling(traceDuration.TotalMilliseconds / minDelay_ms);

                // InitFromStop enforces an interval longer than the trace when there are several
                // traces, so this only changes a single-trace run.
                if (traceDuration > interval)
                    interval = interval + traceDuration;      


                double currentBlockOffset_ms = 0;

                API.StartAcquisition();

                // The counter is zeroed under aLock because the amplifier callback increments it
                // from another thread.
                lock (aLock) blockCount = 0;
                int currentBlock = 0;
                int previousBlock = 0;

                int maxBlockCount = numOfSteps;

                // Polls every 50 ms and writes one FIFO block each time the callback count has
                // grown. It leaves when an abort is requested or the count passes the number of
                // blocks for the trace. Example: with 3 blocks, counts 1 to 3 are written and a
                // count of 4 ends the trace.
                while (!AbortRequested)
                {
                    lock (aLock) currentBlock = blockCount;

                    if (currentBlock > maxBlockCount)
                        break;

                    if (currentBlock > previousBlock)
                    {
                        Console.WriteLine("Output block# " + currentBlock);

                        maxSamplesPerBlock = MaxSamplesPerBlock;
                        // Takes the smaller of the remaining points and 10000. Example: 30000
                        // remaining gives 10000, 10000 and 10000, and the third block is flagged
                        // as last.
                        int samplesToRetrieve = (int)(acqNumRemainingPoints > maxSamplesPerBlock ? maxSamplesPerBlock : acqNumRemainingPoints);
                        lock (lockDisplay) acqNumRemainingPoints -= samplesToRetrieve;

                        if (acqNumRemainingPoints <= 0)
                            isLastBlockOfTrace = true;

                        PDebug.Tag(string.Format("Trace#: {0}, traceOffset_ms: {1}, blockOffset_ms: {2}, isFirstBofT: {3}, isLastBofT: {4}",
                            traceIndex, currentTraceStartTime_ms, currentBlockOffset_ms, isFirstBlockOfTrace, isLastBlockOfTrace));

                        // matLock keeps the callback from replacing mat1 and mat2 while this block
                        // is copied into the FIFO.
                        lock (matLock)
                            fbFifo.WriteBlock(mat1, mat2, samplesToRetrieve, voltScaleFactor, traceIndex, currentTraceStartTime_ms, currentBlockOffset_ms, 
                            isFirstBlockOfTrace, isLastBlockOfTrace, snapshotSettings.NumTraces, 
                            20000, snapshotSettings.DaqVoltageRange_V, snapshotSettings.ActiveChannels_cpy, 
                            sessionStartTime, stimLoopIndex, stimStepIndex);


                        isFirstBlockOfTrace = false;
                        // Offsets advance by 0.05 ms per sample, so each full block adds 500 ms.
                        currentBlockOffset_ms = currentBlockOffset_ms + samplesToRetrieve * 0.050;

                        newDaqMode = DaqMode;
                        previousBlock = currentBlock;
                    }

                    // Checking for causes for leaving acquisition loops.
                    
                    newDaqMode = DaqMode;
                    // In Continuous mode a Stop issued while the node is pausing turns into
                    // single-step mode, so the trace finishes and StopRequested is raised. Any
                    // other Stop aborts the trace. Once single-stepping, further Stop values are
                    // ignored until the trace ends.
                    if (doingSingleStep == false)
                    {
                        if (newDaqMode == DaqModeEnum.Stop)
                        {
                            if (asyncExecFlags == AsyncExecFlagsEnum.Pause)
                            {
                                FireStopRequested();  // stop requested because single step until end of trace
                                doingSingleStep = true;
                            }
                            else
                            {
                                RequestAbort();  // abort requested because of user
                            }
                        }
                    }  // else  continue single stepping until end of trace
                    
                    System.Threading.Thread.Sleep(50);
                }   // end of interblock loop
                Console.WriteLine("End trace# " + traceIndex);

                API.StopAcquisition();

                newDaqMode = DaqMode;
                
                // The run ends after a trace when a stop is pending and the stimulation sequence
                // is on its last step, or when the trace index reaches NumTraces - 1.
                if ((newDaqMode == DaqModeEnum.Stop && IsLastStepIndex(snapshotSettings)) || traceIndex == snapshotSettings.NumTraces - 1) // final trace, break out of outer loop
                {
                    break;
                }

                // Recorded only for traces that reach the inter-trace wait; InitFromPause resumes
                // from the next index.
                lastTraceNumber = traceIndex;

                //  Intertrace is the 'down' time between a trace stop, and the next trace start
                IncrementStimIndex(snapshotSettings);
                if (currentStep != null)
                {
                    SetupStimulation();
                }
              
                int intertraceIndex = traceIndex - initialTraceNumber;
                // Deadline for the next trace relative to tstart. Example: with a 5 s interval,
                // the wait after the run's first trace ends 5 s after tstart, after the second 10
                // s.
                TimeSpan tmax = TimeSpan.FromMilliseconds((intertraceIndex + 1) * interval.TotalMilliseconds);
                Console.WriteLine("Start inter-trace interval.");
                while (!AbortRequested)
                {
                    // DoingInterval is set in the live settings, not the snapshot, so other
                    // threads reading settings under ssLock can see that the node is waiting
                    // between traces.
                    lock (ssLock) settings.DoingInterval = true;

                    if (newDaqMode == DaqModeEnum.Stop)
                        break;

                    TimeSpan tnow = DateTime.Now - tstart;
                    if (tnow >= tmax)
                        break;

                    TimeSpan tdif = tmax - tnow;
                    double intervalDelay_ms = tdif.TotalMilliseconds;
                    // Sleeps at most 200 ms at a time so a stop request is noticed within about
                    // 200 ms, and sleeps only the remaining time when less than 200 ms is left.
                    Thread.Sleep((int)(intervalDelay_ms < 200 ? intervalDelay_ms : 200));

                    newDaqMode = DaqMode;
                }
                Console.WriteLine("Stop intertrace interval.");

                lock (ssLock) settings.DoingInterval = false;

                newDaqMode = DaqMode;
                // A stop during the wait ends the run only at the end of a stimulation sequence;
                // otherwise the next trace still runs.
                if (newDaqMode == DaqModeEnum.Stop && IsLastStepIndex(snapshotSettings))
                {
                    break;
                }
            }

            // Reprograms the stimulators with the first enabled step, so the next run starts from
            // a known stimulation state.
            SetupNextStimulation();

            // Cleared before StopExecuted is raised, so AsyncMainLoop can finish once it has
            // drained the FIFO.
            daqActive = false;
            FireStopExecuted();
            Console.WriteLine("Exiting DataAcqEntryPointR2");

            API.TecellaFinalizeUsingFile();
        }


        private void SetupNextStimulation()
        {
            ResetStimIndex();
            IncrementStimIndex(snapshotSettings);

            double[,] durations = new double[2, 10];
            double[,] amplitudes = new double[2, 10];

            int duration_ms = -1;
            StimStep step = snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex);
            if (step != null)
            {
                duration_ms = step.GetMaxLength();
                snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).GetDaqWaveforms(out durations, out amplitudes, duration_ms, stimLoopIndex);
                SetupStimulation();
            }
        }

        /// <summary>
        /// Returns without applying filters or gain if initialization fails; the acquisition thread
        /// goes on regardless.
        /// </summary>
        private void InitializeTecellaAmplifier()
        {
            API.TecellaDebug();
            bool initialized = API.TecellaInitializeUsingFile();

            if (!initialized)
            {
                return;
            }

            API.AcquireWithCallbackSetup();

            if (!HaveRunTecellaAmpCalibration)
            {
                RunAmplifierCalibration();
                HaveRunTecellaAmpCalibration = true;
            }

            lock (ssLock)
            {
                API.SetHighCutFilter(settings.HighCutFilter_Hz);
                API.SetLowCutFilter(settings.LowCutFilter_Hz);
                API.SetGain(settings.Gain);
                double inputSensitivity_V = API.GetMaxInputVoltageRange();
                // The amplifier reports its maximum input range in volts, stored in microvolts (×
                // 1e6) for the next InitFromStop to use.
                settings.ElectrodeVoltageRange_uV = inputSensitivity_V * 1e6;
            }
        }

        /// <summary>
        /// The progress box stays up while the gain compensation call runs on the acquisition
        /// thread.
        /// </summary>
        private void RunAmplifierCalibration()
        {
            iNodeUi.ShowProgressMessageBox("Please wait while the amplifier is calibrated ...\n");
            API.TecellaGainChangeCompensations();

            iNodeUi.CloseProgressMessageBox();
        }

        /// <summary>
        /// Programs both stimulators (index 0 and 1) from the current step and loop index; the ref
        /// variables are scratch space reused by the two calls.
        /// </summary>
        private void SetupStimulation()
        {
            WaveParams waveParams = null;
            double[] waveDurations_ms = null;
            double[] waveAmplitudes = null;
            int nSegments = 0;
            SetupStimulator(ref waveParams, ref waveDurations_ms, ref waveAmplitudes, ref nSegments, 0);
            SetupStimulator(ref waveParams, ref waveDurations_ms, ref waveAmplitudes, ref nSegments, 1);
        }

        private void SetupStimulator(ref WaveParams waveParams, ref double[] durations_ms, ref double[] amplitudes, ref int nSegments, int stimulatorIndex)
        {
            // The waveform comes from the snapshot and depends on the loop index, so the same step
            // can produce different pulses on different loops.
            waveParams = snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).GetWaveParams(stimLoopIndex, stimulatorIndex);
            CovertToTecellaFormat(waveParams, out durations_ms, out amplitudes, out nSegments);
            int stimChannel = snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).Stimulators_ref[stimulatorIndex].SelectedTargetChannel;
            // A missing waveform is sent as one repetition of the default segment produced by
            // CovertToTecellaFormat.
            API.SetStimulus(stimulatorIndex, 1, waveParams == null ? 1 : waveParams.Repetitions, nSegments, durations_ms, amplitudes, stimChannel);
        }

        /// <summary>
        /// Flattens segments into parallel duration and amplitude arrays. A pulse becomes two equal
        /// halves of opposite sign, a post-phase stays one segment, and other types are dropped.
        /// Example: a 2 ms, 10 µA pulse then a post-phase gives three segments: 1 ms at +10, 1 ms
        /// at -10, then the post-phase. Missing or empty input gives one 1 ms segment at zero
        /// amplitude.
        /// </summary>
        private void CovertToTecellaFormat(WaveParams waveParams, out double[] durations, out double[] amplitudes, out int nSegments)
        {
            if (waveParams == null || waveParams.Segments == null || waveParams.Segments.Length == 0)
            {
                durations = new double[1];
                amplitudes = new double[1];
                durations[0] = 1;
                amplitudes[0] = 0;

                nSegments = 1;
                return;
            }

            // First pass only counts segments so that the arrays can be sized exactly before the
            // second pass fills them.
            nSegments = 0;
            foreach (WaveSegment segment in waveParams.Segments)
            {
                if (segment.Type == WaveSegment.SegmentType.PostPhase)
                {
                    nSegments++;
                    continue;
                }

                if (segment.Type == WaveSegment.SegmentType.Pulse)
                {
                    nSegments += 2;
                }
            }

            durations = new double[nSegments];
            amplitudes = new double[nSegments];

            int index = 0;
            foreach (WaveSegment segment in waveParams.Segments)
            {
                if (segment.Type == WaveSegment.SegmentType.PostPhase)
                {
                    durations[index] = segment.Duration_ms;
                    amplitudes[index] = segment.Amplitude_uA;
                    index++;
                    continue;
                }
                if (segment.Type == WaveSegment.SegmentType.Pulse)
                {
                    durations[index] = segment.Duration_ms / 2;
                    amplitudes[index] = segment.Amplitude_uA;
                    index++;
                    durations[index] = segment.Duration_ms / 2;
                    amplitudes[index] = -segment.Amplitude_uA;
                    index++;
                }
            }

        }

        /// <summary>
        /// Kept in a field so the callback delegate stays reachable for the node's lifetime while
        /// the amplifier API holds it.
        /// </summary>
        FuncPass2Matrix del;
        /// <summary>
        /// Latest data matrices from the callback; only the references are stored, guarded by
        /// matLock, and a newer callback replaces them.
        /// </summary>
        private double[,] mat1;
        private double[,] mat2;

        public object aLock = new object();
        public object matLock = new object();

        // This function is called from the amplifier callback context.
        public void StoreAcquiredData(double[,] m1, double[,] m2)
        {
            lock (matLock)
            {
                mat1 = m1;
                mat2 = m2;

            }
            Console.WriteLine(string.Format("\tCallback: Block Count = {0}", blockCount));
            lock (aLock) blockCount += 1;
        }


        #endregion BaseAsyncProducerNode implementation


        #region Node persistence interface

        /// <summary>
        /// Both persistence calls take ssLock because the acquisition thread may be reading
        /// settings at the same time.
        /// </summary>
        public override void SaveSettingsToStream(System.IO.StreamWriter sw)
        {
            lock (ssLock) settings.SaveToStream(sw);
        }

        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock) settings.ReadFromXml(tr);
        }

        #endregion Node persistence interface

        /// <summary>
        /// The mark time is taken from the block most recently sent downstream, in seconds from
        /// session start. Example: for a 200 ms trace starting at 1000 ms, the mark is (1000 + 200)
        /// / 1000 = 1.2 s. For traces of 500 ms or more, 550 ms is added instead of the duration.
        /// </summary>
        public override void MarkPhase(string phaseName)
        {
            // Record a user-defined event associated with this MED64 File
            lock (ssLock)
            {
                double timeMarkSeconds = currentTraceDuration_ms < minDelay_ms ? (currentTraceStartTime_ms + currentTraceDuration_ms) / 1000
                                                                              : (currentTraceStartTime_ms + 550.0) / 1000;
                PhaseMarkers.PhaseMarker phaseMarkd = new PhaseMarkers.PhaseMarker(timeMarkSeconds, 
                                                                                   this.currentBlock, this.currentTrace, 
                                                                                   phaseName);
                protocol.PhaseMarkersList.Insert(phaseMarkd);
            }
        }

    }
}
