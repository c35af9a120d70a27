/*
 * Runs a 64-channel acquisition on an Amadeus amplifier. A dedicated thread steps through traces,
 * programs the stimulators and copies each block delivered by the amplifier callback into a
 * file-backed FIFO; the base class's async loop drains that FIFO into timestamped data packets.
 * The threads share state under separate locks: DaqMode under polling, the callback count under
 * aLock, the latest matrices under matLock, display counts under lockDisplay and settings under
 * ssLock. Pause, stop or exit sets DaqMode to Stop, which the acquisition thread polls; on stop
 * the FIFO is closed and workflow and hash files may be saved.
 */
#region Using directives

using System;
using System.IO;
using System.Threading;
using System.Xml;

using ZenbeLor.Mobius.Logic;

using NationalInstruments;
using NationalInstruments.DAQmx;
using ZenbeLor.Tools.Diagnostics;
using static ZenbeLor.Mobius.Logic.Magic;
using ZenbeLor.Mobius.Logic.Tools;
using static ZenbeLor.Mobius.Logic.PhaseMarkers;
#endregion

namespace ZenbeLor.Mobius.AcquireMed64R2Data
{
    public class AcquireMed64R2DataNode : BaseAsyncProducerNode
    {
        public object ssLock = new object(); // lock for all settings that can change dynamically through UI
        public AcquireMed64R2DataSettings settings = new AcquireMed64R2DataSettings();

        /// <summary>
        /// Guards daqMode only; the DaqMode property takes it for every read and write.
        /// </summary>
        public object polling = new object();

        /// <summary>
        /// Limits checked in InitFromStop: the minimum trace duration, and the minimum interval
        /// between traces, which is also the 500 ms block length used to count blocks per trace.
        /// </summary>
        const double minDuration_ms = 10.0;
        const double minDelay_ms = 500.0;
        const int nChannels = 64;

        private System.Threading.Thread asyncDataAcqThread;

        /// <summary>
        /// Starts at Abort; the trace loop in DataAcqEntryPointR2 runs only while the mode it last
        /// read is not Abort.
        /// </summary>
        private DaqModeEnum daqMode = DaqModeEnum.Abort;

        private string shortDataFilename = String.Empty;
        private string longDataFilename = String.Empty;

        /// <summary>
        /// Buffer between the acquisition thread, which writes blocks, and AsyncMainLoop, which
        /// reads them; opened in InitFromStop and closed on stop or exit.
        /// </summary>
        private FileBasedFifo fbFifo;

        private TimeSpan sleepCorrection = TimeSpan.Zero;

        object lockDisplay = new object();

        DateTime sessionStartTime;
        /// <summary>
        /// Display counters: the acq fields track the trace and points left on the writing side,
        /// the out fields on the reading side; all are guarded by lockDisplay.
        /// </summary>
        long acqNumRemainingPoints;
        int acqNumTrace = 0;
        long outNumRemainingPoints;
        int outNumTrace = 0;

        /// <summary>
        /// Samples per trace at 20 kHz, set when the acquisition thread starts; a 1000 ms trace
        /// gives 20000.
        /// </summary>
        long nTotalPoints;

        /// <summary>
        /// lastTraceNumber is the last trace the acquisition thread finished; InitFromPause resumes
        /// at lastTraceNumber + 1 through initialTraceNumber.
        /// </summary>
        private int lastTraceNumber = -1;
        private int initialTraceNumber = 0;

        /// <summary>
        /// Tracks the state of the Nidaq-Only DAQ.
        /// </summary>
        private bool daqActive = false;

        /// <summary>
        /// Encapsulates NI-DAQ routines, location of DAQmx .dlls, and thread management.
        /// </summary>
        private Daq daq = new Daq();

        int stimLoopIndex = -1;
        int stimStepIndex = -1;

        /// <summary>
        /// Position of the newest processed block, written by ProcessOneBlock under ssLock and read
        /// by MarkPhase.
        /// </summary>
        double currentTraceStartTime_ms = 0.0;
        int currentBlock = -1;
        int currentTrace = -1;
        double currentTraceDuration_ms = 0.0;

        public object aLock = new object();
        /// <summary>
        /// Counts amplifier callbacks in the current trace under aLock; the acquisition thread
        /// resets it at trace start and compares it to tell when new data arrived and when the
        /// trace is done.
        /// </summary>
        int blockCount = 0;

        /// <summary>
        /// Holding the callback delegate in a field keeps it reachable while the node exists; mat1
        /// and mat2 hold the matrices from the latest callback under matLock.
        /// </summary>
        AmadeusAmplifier.FuncPass2Matrix del;
        double[,] mat1;
        double[,] mat2;
        public object matLock = new object();

        enum DaqModeEnum { Abort, Stop, Continuous, SingleStep };

        /// <summary>
        /// Set only after calibration runs, so calibration happens once per node instance rather
        /// than on every start.
        /// </summary>
        private bool HaveRunTecellaAmpCalibration = false;

        string ampConfigFilePath;

        /// <summary>
        /// Millivolts per raw count, computed in InitFromStop and passed to the FIFO and to each
        /// DataBlockInfo.
        /// </summary>
        private double conversionFactor;
        private bool recordingOn;

        public event EventHandler StopRequested;
        public event EventHandler StopExecuted;

        public AcquireMed64R2DataNode(Node node, Protocol protocol) : base(node, protocol)
        {
            this.ResetStimIndex();
            
            fbFifo = new FileBasedFifo(); 

            CreateAsyncThread(); 

			// Throws if the amplifier cannot be initialized or is not an Amadeus, which aborts
			// construction of the node.
			CheckAmplifierConnection();

            this.HaveRunTecellaAmpCalibration = false;

            // Registering StoreAcquiredData lets the amplifier hand over each acquired block; see
            // the blockCount handshake in DataAcqEntryPointR2.
            this.del = new AmadeusAmplifier.FuncPass2Matrix(this.StoreAcquiredData);
            AmadeusAmplifier.API.AssignCallback(del);
        }

        private void CheckAmplifierConnection()
        {
            try
            {
                // Finalizing before TecellaInitialize means initialization starts from a closed
                // session even if one was left open.
                AmadeusAmplifier.API.TecellaDebug();
                AmadeusAmplifier.API.TecellaFinalize();
                bool rc = AmadeusAmplifier.API.TecellaInitialize();
                
                if (!rc)
                {
                    throw new System.Exception("PROBLEM INITIALIZING AMADEUS AMPLIFIER - IS IT TURNED ON AND CONNECTED TO THE PC?\n\n");
                }

                // String.Compare returns 0 only on an exact, case-sensitive match, so any other
                // reported type throws.
                string type = AmadeusAmplifier.API.TecellaAmpFeatures();

                // Check to see if we got an "Amadeus" amplifier
                if (String.Compare(type, "Amadeus") != 0)
                {
                    throw new System.Exception("Problem Initializing Amplifier - wrong amplifier type: Expecting Amadeus not " + type);
                }
                
                // Configure amplifier and check the configuration file
                this.ampConfigFilePath = AcquireMed64R2DataNode.GetAmpConfigFilePath();

                // Closes the session using the config file; InitializeTecellaAmplifier reopens it
                // from the same file before each run.
                AmadeusAmplifier.API.TecellaFinalizeUsingFile(this.ampConfigFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The result is the CommonApplicationData folder followed by a backslash and amp_config;
        /// an empty folder path throws instead.
        /// </summary>
        private static string GetAmpConfigFilePath()
        {
            string MachineAppDataPath = null;
            MachineAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (String.IsNullOrEmpty(MachineAppDataPath))
            {
                throw new System.Exception("Cannot find local app data folder!");
            }
            
            MachineAppDataPath += "\\amp_config";
            return MachineAppDataPath;
        }

        public ProtocolSettings ProtocolSettings
        {
            get
            { return this.protocol.settings; }
        }

        /// <summary>
        /// Every read and write locks polling because the UI calls, the async loop and the
        /// acquisition thread all touch the mode.
        /// </summary>
        private DaqModeEnum DaqMode
        {
            get
            {
                lock (polling) 
                { return daqMode; }
            }

            set
            {
                lock (polling) 
                { daqMode = value; }
            }
        }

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

        /// <summary>
        /// The display getters lock lockDisplay so a 64-bit count is never read while half-written
        /// by another thread.
        /// </summary>
        public long AcqNumRemainingPoints
        {
            get
            { lock (lockDisplay) { return acqNumRemainingPoints; } }
        }

        public int AcqNumTrace
        {
            get
            { lock (lockDisplay) { return acqNumTrace; } }
        }

        public long OutNumRemainingPoints
        {
            get
            { lock (lockDisplay) { return outNumRemainingPoints; } }
        }

        public int OutNumTrace
        {
            get
            { lock (lockDisplay) { return outNumTrace; } }
        }

        /// <summary>
        /// Each start path sets the mode before InitFromStop, because the acquisition thread reads
        /// DaqMode as soon as it starts.
        /// </summary>
        public override string InitOnStepFwdFromStop()
        {
            DaqMode = DaqModeEnum.SingleStep;
            return this.InitFromStop();
        }

        public override string InitOnStartFromStop()
        {
            // Start and record differ only in recordingOn, which gates the heartbeat beep in
            // StoreAcquiredData.
            this.recordingOn = false;
            DaqMode = DaqModeEnum.Continuous;
            return this.InitFromStop();
        }

        public override string InitOnRecordFromStop()
        {
            this.recordingOn = true;
            DaqMode = DaqModeEnum.Continuous;
            return this.InitFromStop();
        }

        /// <summary>
        /// Returns an error message and starts nothing when validation fails, or null after opening
        /// the FIFO and starting the acquisition thread.
        /// </summary>
        private string InitFromStop()
        {
            this.ResetStimIndex();

            lock (ssLock) 
            {  
                // checks here
                bool atLeastOneChannelSelected = false;
                // A snapshot copy of the channel flags; at least one of the 64 must be set.
                bool[] snapActiveChannels = settings.ActiveChannels_cpy;
                for (int i = 0; i < AcquireMed64R2DataNode.nChannels; i++)
                {
                    if (snapActiveChannels[i])
                    {
                        atLeastOneChannelSelected = true; break;
                    }
                }

                if (!atLeastOneChannelSelected)
                {
                    string error = "No channels selected"; return error;
                }
                
                if (settings.DurationTotalMilliseconds < AcquireMed64R2DataNode.minDuration_ms)
                {
                    return "Trace duration is less than " + AcquireMed64R2DataNode.minDuration_ms + " ms";
                }

                // Interval rules apply only with more than one trace: three traces of 600 ms need
                // an interval of at least 500 ms and above 600 ms.
                if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds < AcquireMed64R2DataNode.minDelay_ms)
                {
                    return "Trace interval must be greater than or equal to " + AcquireMed64R2DataNode.minDelay_ms + " ms";
                }

                if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds <= settings.DurationTotalMilliseconds)
                {
                    return "Trace interval must be greater than the trace duration";
                }

                // Runs before the conversion factor below because it overwrites
                // settings.ElectrodeVoltageRange_uV with the amplifier's maximum input range.
                this.InitializeTecellaAmplifier(this.settings, this.ampConfigFilePath);

                bool enabled = false;

                lock (protocol.settings) 
                { enabled = protocol.settings.OutputEnabled; }

                // Data goes to a file only when both the protocol output and this node's storage
                // flag are on; otherwise the FIFO is opened with no filename.
                if (enabled && !this.settings.EnableStorageAcquireNode)
                {
                    enabled = false;
                }

                sessionStartTime = DateTime.Now;

                lock (protocol.settings) 
                {
                    // The short name has no base directory and is what each DataBlockInfo carries;
                    // the long name is the file the FIFO writes.
                    shortDataFilename = StringAids.GenerateDataFileName(String.Empty, sessionStartTime, settings.FilenameModifier, "modat");
                    longDataFilename = StringAids.GenerateDataFileName(protocol.settings.BaseDirectory, sessionStartTime, settings.FilenameModifier, "modat");                    
                }

                double divider = 0;
                if (settings.PreAmpGain)
                {
                    divider = Magic.AmadeusAmp.PreAmpGain;    // 10;
                }
                else
                {
                    divider = 1;
                }
                this.conversionFactor = 0;  
                double electrodeRange_V = 0.0;
                lock (ssLock) 
                { 
                    // Converts the microvolt range to volts at the electrode: 200000 uV with
                    // divider 1 gives 0.2 V, so the factor is 200 mV divided by Magic.MaxShort.
                    electrodeRange_V = settings.ElectrodeVoltageRange_uV / (1000000 * divider);
                }
                this.conversionFactor = electrodeRange_V * 1000 / Magic.MaxShort;   // +/-32767 conversion factor is in mV since voltage range is in V

                // 20000.0 is the sample rate in hertz used throughout; a non-null return is an
                // error message passed back to the caller.
                string fail = fbFifo.Open((enabled) ? longDataFilename : null, enabled, this.MaxSamplesPerBlock,
                    settings.NumTraces, settings.NumBlocksPerTrace, 20000.0, 
                    settings.DurationTotalMilliseconds, settings.DaqVoltageRange_V, divider, this.conversionFactor,
                    settings.ActiveChannels_cpy, sessionStartTime);
                if (fail != null)
                    return fail;

                initialTraceNumber = 0;
                lastTraceNumber = -1;
            }        
            StartDataAcq();
            return null;
        }

        private void InitializeTecellaAmplifier(AcquireMed64R2DataSettings settings, string ampConfigFilePath)
        {
            AmadeusAmplifier.API.TecellaDebug();

            // Reopens the session from the config file that CheckAmplifierConnection and the end
            // of each acquisition close it with.
            bool initResult = AmadeusAmplifier.API.TecellaInitializeUsingFile(ampConfigFilePath);
            if (!initResult)
            {
                throw PDebug.Ex(this, "TecellaInitializeUsingFile error");
            }

            AmadeusAmplifier.API.AcquireWithCallbackSetup();

            if (!HaveRunTecellaAmpCalibration) // make sure to just run it once per session
            {
                this.RunAmplifierCalibration();
                HaveRunTecellaAmpCalibration = true;
            }

            // Applies filter and gain settings, then stores the amplifier's maximum input range,
            // in microvolts, into the settings.
            lock (ssLock)
            {
                AmadeusAmplifier.API.SetHighCutFilter(settings.HighCutFilter_Hz);
                AmadeusAmplifier.API.SetLowCutFilter(settings.LowCutFilter_Hz);
                AmadeusAmplifier.API.SetGain(settings.Gain);

                double range_V = AmadeusAmplifier.API.GetMaxInputVoltageRange();
                settings.ElectrodeVoltageRange_uV = range_V * 1000000;
            }        

            return;
        }

        /// <summary>
        /// Fixed 10000 samples, which is 500 ms at 20 kHz and matches minDelay_ms used to count
        /// blocks per trace.
        /// </summary>
        private int MaxSamplesPerBlock
        {
            get
            {
                return 10000;
            }
        }

        /// <summary>
        /// Resumes at the trace after the last completed one; the FIFO from the stopped run is
        /// still open because pause does not close it.
        /// </summary>
        private void InitFromPause()
        {
            initialTraceNumber = lastTraceNumber + 1;

            this.InitializeTecellaAmplifier(this.settings, this.ampConfigFilePath);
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
        /// Pause only stops the thread; the FIFO stays open so InitFromPause can keep writing to
        /// it.
        /// </summary>
        protected override void CleanupOnPause() { StopDataAcq(); }

        /// <summary>
        /// The acquisition thread is stopped before the FIFO closes, so no block is written to a
        /// closed FIFO.
        /// </summary>
        protected override void CleanupOnStop()
        {
            StopDataAcq();
            fbFifo.Close();

            // send the stop message
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.StopPacket));

            lock (protocol.settings)
            {
                if (protocol.settings.OutputEnabled) // generate a new workflow name
                {
                    // Names derive from the data file's name; the acquisition workflow is saved
                    // for any output-enabled run, the analysis workflow and hash only when storage
                    // is also enabled.
                    string acquisitionFilename = StringAids.GenerateFileName(this.longDataFilename,
                        this.protocol.settings.WorkflowBaseName, null, null, null, null,
                        "acquisition", 
                        null, "moflo");
                        
                    this.protocol.SaveToFile(acquisitionFilename);
                    
                    string analysisFilename = StringAids.GenerateFileName(this.longDataFilename,
                        protocol.settings.WorkflowBaseName, null, null, null, "1",
                        "analysis",
                        null, "moflo");

                    if (this.settings.EnableStorageAcquireNode)
                        this.protocol.SaveAnalysisWorkflow(this.longDataFilename,
                            this.settings.ActiveChannels_cpy, this.settings.NumTraces,
                            this.settings.DurationTotalMilliseconds, analysisFilename);

                    if (this.settings.EnableStorageAcquireNode && !this.protocol.DoNotSaveHash)
                    {
                        FileHashing.SaveHashCodeFile(this.longDataFilename);
                    }
                }
            }
        }

        protected override void CleanupOnExit()
        {
            StopDataAcq();
            fbFifo.Close();

            // send the stop message
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.ExitPacket));
        }

        /// <summary>
        /// daqActive is set before Start so AsyncMainLoop does not exit early; the wait returns
        /// once the thread is running or has already ended.
        /// </summary>
        private void StartDataAcq()
        {
            asyncDataAcqThread = new System.Threading.Thread(
                new ThreadStart(this.DataAcqEntryPointR2));
            asyncDataAcqThread.Name = "AcquisitionThread";
            asyncDataAcqThread.Priority = ThreadPriority.AboveNormal;
            daqActive = true;
            asyncDataAcqThread.Start();

            while (!asyncDataAcqThread.IsAlive && (asyncDataAcqThread.ThreadState & System.Threading.ThreadState.Stopped) == 0) Thread.Sleep(100); // wait for the thread to finish initializing.
        }

        /// <summary>
        /// Blocks the caller, polling every 100 ms, until the acquisition thread has left
        /// DataAcqEntryPointR2.
        /// </summary>
        private void StopDataAcq()
        {
            DaqMode = DaqModeEnum.Stop;
            while (asyncDataAcqThread != null && (asyncDataAcqThread.IsAlive)) // wait for thread to stop.
                System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Reads one block from the FIFO, wraps it with its trace position and timing in a
        /// TypeMed64Data packet, sends it downstream, updates display counts, and requests a stop
        /// after the last block of the last trace.
        /// </summary>
        private void ProcessOneBlock()
        {
            NativeDataFileBlock fileBlock;

            fileBlock = fbFifo.ReadBlock();

            // Null or empty blocks are dropped without a packet.
            if (fileBlock == null) return;
            if (fileBlock.NumSamples == 0) return;

            // Each sample is 0.05 ms at 20 kHz, so a full 10000-sample block lasts 500 ms.
            double blockDuration_ms = fileBlock.NumSamples * 0.05;

            DateTime aDateTime = this.sessionStartTime;

            int numTraces, numBlocksPerTrace;

            lock (ssLock) 
            { 
                numTraces = settings.NumTraces;
                numBlocksPerTrace = settings.NumBlocksPerTrace;
            }


            // Nominal trace length from whole blocks: 4 blocks of 500 ms give 2000 ms.
            double totalTrueDuration_ms = numBlocksPerTrace * blockDuration_ms;

            double gain = 0;
            if (this.settings.PreAmpGain)
            {
                gain = Magic.AmadeusAmp.PreAmpGain;  // 10.0;
            }
            else
            {
                gain = 1.0;
            }

            DataBlockInfo dataBlockInfo = new DataBlockInfo(
                fileBlock.BlockNumber,
                fileBlock.TraceNumber,
                numTraces - 1, // last trace number
                this.shortDataFilename,
                aDateTime,
                fileBlock.BlockStartOffset,         // blockStartOffset,
                fileBlock.TraceStartOffset,         // traceStartOffset,
                fileBlock.IsLastBlockOfTrace,       // isLastBlockOfTrace,
                fileBlock.IsFirstBlockOfTrace,      // isFirstBlockOfTrace,
                DataBlockInfo.BlockType.ForwardNew,
                settings.ActiveChannels_cpy,
                20000.0,
                blockDuration_ms,
                settings.DurationTotalMilliseconds,
                fileBlock.StimulationLoop,
                fileBlock.StimulationStep,
                numTraces,
                numBlocksPerTrace,
                totalTrueDuration_ms,
                AmplifierTypes.amadeus,
                gain,
                this.conversionFactor
                );

            // dt is 1/20 ms; a block starting at 1500 ms gets timestamps 1500, 1500.05, 1500.1 and
            // so on.
            double dt = 1.0 / 20.0;
            double[] ts_ms = new double[fileBlock.NumSamples];
            double acqOffset_ms = fileBlock.BlockStartOffset.TotalMilliseconds;
            for (int i = 0; i < fileBlock.NumSamples; ++i)
            {
                ts_ms[i] = i * dt + acqOffset_ms;
            }

  TypeMed64Data dataPacket = new TypeMed64Data(ts_ms, fileBlock.Data, this.settings.DaqVoltageRange_V, dataBlockInfo);

  // These fields feed MarkPhase, so they are updated under the same ssLock it uses.
  lock (ssLock)
  {
  currentTraceStartTime_ms = fileBlock.BlockStartOffset.TotalMilliseconds + fileBlock.TraceStartOffset.TotalMilliseconds;
  currentBlock = fileBlock.BlockNumber;
  currentTrace = fileBlock.TraceNumber;
  currentTraceDuration_ms = dataBlockInfo.TraceDuration_ms;
  }

            this.FirePacketReady(new DataPacketEventArgs(dataPacket));

            // The points counter is reset to the full trace length on a trace's first block, then
            // reduced by each block's sample count.
            lock (lockDisplay)
            { 
                this.outNumTrace = fileBlock.TraceNumber;
                if (fileBlock.IsFirstBlockOfTrace)
                {
                    this.outNumRemainingPoints = this.nTotalPoints;
                }
                this.outNumRemainingPoints -= fileBlock.NumSamples; 
            }

            this.iNodeUi.UpdateDisplay();

            // Only the final block of trace NumTraces - 1 triggers the stop.
            if (settings.NumTraces - 1 == fileBlock.TraceNumber && fileBlock.IsLastBlockOfTrace)
            {
                RequestStop(); // async thread will detect this after it exits DataAcqEntryPoint
            }
        }
        
        /// <summary>
        /// Keeps running while the acquisition thread is active or the FIFO still holds blocks, so
        /// blocks written just before the thread ends are still processed.
        /// </summary>
        protected override void AsyncMainLoop()
        {
            while (daqActive || fbFifo.HasBlockReady)
            {
                if (fbFifo.HasBlockReady)
                {
                    this.ProcessOneBlock();
                }

                if (daqActive && !fbFifo.HasBlockReady)
                {
                    System.Threading.Thread.Sleep(100);
                }

                // Turning a pause, stop or exit request into DaqMode.Stop is how the acquisition
                // thread learns to finish.
                AsyncExecFlagsEnum actExecFlags = AsyncExecFlags;
                if (actExecFlags == AsyncExecFlagsEnum.Pause ||
                    actExecFlags == AsyncExecFlagsEnum.Stop ||
                    actExecFlags == AsyncExecFlagsEnum.Exit)
                {
                    this.DaqMode = DaqModeEnum.Stop;
                }
            }
        }


        private void ResetStimIndex() 
        {
            stimLoopIndex = -1;
            stimStepIndex = -1;
        }


        /// <summary>
        /// Maps a trace number onto the enabled steps among slots 0 to 7: with steps 1, 3 and 6
        /// enabled, trace 7 gives loop 7/3 = 2 and position 7%3 = 1, the second enabled step, so
        /// step 3. Returns false with both indices -1 when no step is enabled.
        /// </summary>
        private bool AdvanceIndices(AcquireMed64R2DataSettings snapshotSettings, int traceNumber, out int stimStepIndex, out int stimLoopIndex)
        {
            // get Ns
            int numStimSteps = 0;

            for (int i = 0; i < 8; ++i)
            {
                if (snapshotSettings.stimulation.GetStimStep_ref(i).Enabled)
                {
                    ++numStimSteps;
                }
            }

            if (numStimSteps == 0)
            {
                stimStepIndex = -1;
                stimLoopIndex = -1;
                return false;
            }

            stimLoopIndex = traceNumber / numStimSteps;
            int val = traceNumber % numStimSteps;
            for (int i = 0; i < 8; ++i)
            {
                if (snapshotSettings.stimulation.GetStimStep_ref(i).Enabled)
                {
                    val--;
                    if (val < 0)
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
        /// Acquisition thread body: for each trace from initialTraceNumber it programs stimulation,
        /// starts the amplifier, writes each callback's block to the FIFO until the block count
        /// passes numBlocksPerTrace, stops the amplifier, advances the stimulation step and waits
        /// out the rest of the interval.
        /// </summary>
        private void DataAcqEntryPointR2()
        {
            System.Console.WriteLine("Entering DataAcqEntryPointR2");

            this.daqActive = true;

            lock (lockDisplay)
            {
                // 20000 samples per second: a 1500 ms trace gives 30000 points.
                this.nTotalPoints = (long)(settings.DurationTotalMilliseconds / 1000 * 20000);
            }
            int blockSize = MaxSamplesPerBlock;
            DateTime lastTraceTime = DateTime.Now;
            DaqModeEnum mode = DaqMode;
            bool doingFinalInterval = false;

            lock (ssLock)
            {
                if (settings.LoopBack)
                {
                    AmadeusAmplifier.API.SetStimulationSourceAndHolding(1);
                }
                else
                {
                    AmadeusAmplifier.API.SetStimulationSourceAndHolding(0);
                }
            }
            bool firstTime = true;

            // Keeps the result of the first AdvanceIndices call and decides whether
            // SetupStimulation runs after every later trace.
            bool currStepEnabled = false;

            for (int i = settings.NumTraces, iTrace = initialTraceNumber; iTrace < i && mode != DaqModeEnum.Abort; ++iTrace)
            {
                System.Console.WriteLine("Begin trace# " + iTrace);

                // Only the first trace of this run computes indices here; later traces get them at
                // the end of the previous trace.
                if (firstTime)
                {
                    currStepEnabled = this.AdvanceIndices(this.settings, iTrace, out this.stimStepIndex, out this.stimLoopIndex);
                }

                bool beginAcq = true;
                bool eof = false;

                StimStep currStimStep = settings.stimulation.GetStimStep_ref(stimStepIndex);
                if (currStimStep != null)
                {
                    if (firstTime)
                    {
                        if (currStepEnabled)
                        {
                            this.SetupStimulation(settings, stimStepIndex, stimLoopIndex);
                        }
                        // Three-second pause after the first stimulation setup and before
                        // acquisition starts; it runs only when the step lookup returned a step.
                        Thread.Sleep(3000);
                        firstTime = false;
                    }
                }

                lock (lockDisplay)
                {
                    acqNumTrace = iTrace;
                    acqNumRemainingPoints = nTotalPoints;
                }

                double blockStartTime_ms = 0.0;

                // Trace 0 resets the session clock and writes it into the FIFO; later and resumed
                // traces are offset from that time.
                if (iTrace == 0)
                {
                    this.sessionStartTime = DateTime.Now;
                    this.fbFifo.WriteSessionStartTime(this.sessionStartTime);
                }

                TimeSpan traceStartTime = (iTrace == 0) ? TimeSpan.Zero : DateTime.Now - this.sessionStartTime;
                double traceStartTime_ms = traceStartTime.TotalMilliseconds;

                // lastTraceTime anchors every interval wait of this run; a resumed run anchors at
                // the current time.
                if (iTrace == initialTraceNumber)
                {
                    lastTraceTime = (iTrace == 0) ? this.sessionStartTime : DateTime.Now; // set to last trace start time
                }
                
                // compute interval time
                int milliSecIntervalEvery = (int)(1000 * (settings.IntervalEverySeconds - (int)settings.IntervalEverySeconds));
                // Fractional seconds are split out as milliseconds: 2.75 s becomes 2 s and 750 ms.
                TimeSpan intervalEvery = new TimeSpan(0, settings.IntervalEveryHours, settings.IntervalEveryMinutes, (int)(settings.IntervalEverySeconds), milliSecIntervalEvery);

                int milliSecDurationMin = (int)(1000 * (settings.DurationSeconds - (int)(settings.DurationSeconds)));
                TimeSpan durationMin = new TimeSpan(0, settings.DurationHours, settings.DurationMinutes, (int)(settings.DurationSeconds), milliSecDurationMin);

                // Blocks per trace at 500 ms each, rounded up: 2300 ms gives ceil(4.6) = 5.
                int numBlocksPerTrace = (int)System.Math.Ceiling(durationMin.TotalMilliseconds / AcquireMed64R2DataNode.minDelay_ms);

                // If the duration exceeds the interval, the duration is added: a 2 s duration with
                // a 1 s interval gives 3 s between trace starts; a 5 s interval with a 2 s
                // duration stays 5 s.
                if (durationMin > intervalEvery) intervalEvery += durationMin; // total interval time includes trace duration*

                // The callback count is reset after StartAcquisition, under aLock because
                // StoreAcquiredData increments it from the amplifier's side.
                AmadeusAmplifier.API.StartAcquisition();
                lock (aLock)
                { this.blockCount = 0; }

                int blockCountLoc = 0;
                int lastBlockCount = 0;
                int totalBlockCount = numBlocksPerTrace;

                while (!AbortRequested)
                {
                    lock (aLock)
                    {
                        blockCountLoc = this.blockCount;
                    }

                    // The trace ends once the callback count passes numBlocksPerTrace, for example
                    // on the sixth callback when five blocks are expected.
                    if (blockCountLoc > totalBlockCount) break;

                    // New data is detected by the count rising; the block written is whatever
                    // matrices the latest callback stored.
                    if (blockCountLoc > lastBlockCount) // process the storeAcquiredData callback
                    {
                        PDebug.Tag(this, "ACQUIRE - OUTPUT BLOCK: " + blockCountLoc);
                        blockSize = MaxSamplesPerBlock;
                       // Caps the block at the points left: a 1500 ms trace of 30000 points gives
                       // three 10000-sample blocks, with eof set on the third.
                       int blockEnd = (int)((this.acqNumRemainingPoints > blockSize) ? blockSize : this.acqNumRemainingPoints);

                        lock (lockDisplay)
                        { this.acqNumRemainingPoints -= blockEnd; }
                        if (this.acqNumRemainingPoints <= 0)
                        {
                            eof = true;
                        }

                        PDebug.Tag(this, string.Format("Trace: {0}, stimLoopIndex: {1}, stimStepIndex: {2}",
                            iTrace, this.stimLoopIndex, this.stimStepIndex));

                        // if the -10 gain setting is active, we don't need to divide by 10 here, because we scaled the range ins settings.PopulateElectrodeVoltageRangesCombo, one of the AmadeusAcquisitionSetup methods
                        double vRange_V = settings.DaqVoltageRange_V;

                        // matLock keeps StoreAcquiredData from replacing mat1 and mat2 while they
                        // are being written.
                        lock (matLock)
                            fbFifo.WriteBlock(this.mat1, this.mat2, blockEnd, vRange_V, iTrace, traceStartTime_ms, blockStartTime_ms,
                                beginAcq, eof, settings.NumTraces, 20000.0, settings.DaqVoltageRange_V, settings.ActiveChannels_cpy, this.sessionStartTime, 
                                this.stimLoopIndex, this.stimStepIndex);

                        // Only a trace's first block is flagged beginAcq; the block start advances
                        // 0.05 ms per sample, so 500 ms per full block.
                        beginAcq = false;
                        blockStartTime_ms += blockEnd * 0.05;

                        mode = DaqMode;
                        lastBlockCount = blockCountLoc;
                    }

                    mode = DaqMode;
                    // A stop that comes with a pause request lets the current trace finish and
                    // raises StopRequested once; any other stop aborts the trace loop at once
                    // through RequestAbort.
                    if (!doingFinalInterval && mode == DaqModeEnum.Stop)
                    {
                        if (asyncExecFlags == AsyncExecFlagsEnum.Pause)
                        {
                            FireStopRequested();
                            doingFinalInterval = true;
                        }
                        else
                        {
                            RequestAbort();
                        }
                    }

                    System.Threading.Thread.Sleep(50);
                } // end while acquiring DAQ blocks

                PDebug.Tag(this, "End trace# " + iTrace);

                AmadeusAmplifier.API.StopAcquisition();

                lastTraceNumber = iTrace; // record for later restart

                mode = DaqMode;
                if (mode == DaqModeEnum.Stop || iTrace == settings.NumTraces - 1 || AbortRequested) break; // CAUTION: relies on immediate break after acquisition loop

                // Here, we may not know the next trace's step (if we're in the middle of a loop, we will, but
                // if we're starting a new loop, it depends on the values of "init" step and step/step).
                if (iTrace + 1 < i)
                {
                    // The next trace's step and loop are set now so its stimulation can be
                    // programmed during the interval.
                    this.AdvanceIndices(this.settings, iTrace + 1, out this.stimStepIndex, out this.stimLoopIndex);
                }

                if (currStepEnabled)
                {
                    this.SetupStimulation(settings, stimStepIndex, stimLoopIndex);
                }

                // compute this trace's required ending time (clock time)
                int tracesDone = iTrace - initialTraceNumber;
                // The interval end is measured from the run's anchor, not the previous trace: with
                // a 5 s interval, the wait after the third trace of a run ends 15 s after
                // lastTraceTime, so per-trace delays do not accumulate.
                TimeSpan traceEndTime = TimeSpan.FromMilliseconds((tracesDone + 1) * intervalEvery.TotalMilliseconds);


                // do interval wait
                PDebug.Tag(this, "Begin inter-trace interval.");
                // Sleeps in steps of at most 200 ms so a stop is noticed quickly; DoingInterval
                // stays true for the whole wait.
                while (!AbortRequested)
                {
                    lock (ssLock) { settings.DoingInterval = true; }

                    if (mode == DaqModeEnum.Stop) break;

                    TimeSpan elapsedTime = DateTime.Now - lastTraceTime;
                    if (elapsedTime >= traceEndTime) break;

                    TimeSpan sleepTS = traceEndTime - elapsedTime;
                    double sleepms = sleepTS.TotalMilliseconds;
                    System.Threading.Thread.Sleep((int)((sleepms < 200.0) ? sleepms : 200.0));

                    mode = DaqMode;
                }

                lock (ssLock) { settings.DoingInterval = false; }

                PDebug.Tag(this, "End inter-trace interval.");

                mode = DaqMode;
                if (mode == DaqModeEnum.Stop) break;

            } // end while traces

            // Clearing daqActive lets AsyncMainLoop exit once the FIFO is empty.
            this.daqActive = false;
            this.FireStopExecuted();

            PDebug.Tag(this, "Exiting DataAcqEntryPointR2");

            // Resets the multiplexer output, turns the stimulators off and closes the amplifier
            // session from the config file.
            if (settings.Multiplex)
            {
                AmadeusAmplifier.API.SetDigitalOut(0);
            }
            AmadeusAmplifier.API.TurnStimulatorsOff();
            AmadeusAmplifier.API.TecellaFinalizeUsingFile(this.ampConfigFilePath);
        }

        private void RunAmplifierCalibration() 
        {
            if (iNodeUi != null)
            {
                String message = "Please wait while the amplifier is calibrated ...\n";
                iNodeUi.ShowProgressMessageBox(message);
            }

            AmadeusAmplifier.API.TecellaGainChangeCompensations();

            if (iNodeUi != null)
            {
                iNodeUi.CloseProgressMessageBox();
            }
        }

        /// <summary>
        /// With Multiplex on, the step index is written to the digital output before stimulators 0
        /// and 1 are programmed.
        /// </summary>
        private void SetupStimulation(AcquireMed64R2DataSettings snapshotSettings, int stimStepIndex, int stimLoopIndex)
        {
            if (settings.Multiplex)
            {
                AmadeusAmplifier.API.SetDigitalOut(stimStepIndex);
            }

            SetupStimulator(snapshotSettings, 0, stimStepIndex, stimLoopIndex);
            SetupStimulator(snapshotSettings, 1, stimStepIndex, stimLoopIndex);
        }


        /// <summary>
        /// Programs one stimulator from the wave for the given step and loop.
        /// </summary>
        private void SetupStimulator(AcquireMed64R2DataSettings snapshotSettings, int stimulatorIndex, int stimStepIndex, int stimLoopIndex)
        {
            // Defaults describe one 1 ms segment of amplitude 0 with one delta and one rep, sent
            // as they are when the wave is null.
            WaveParams wave = null;
            double[] durations = new double[1] { 1.0 };
            double[] amplitudes = new double[1];
            int nWaveSegments = 1;

            int nDeltas = 1;
            int nReps = 1;

            int targetChannel =
                snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).Stimulators_ref[stimulatorIndex].SelectedTargetChannel;

            wave = snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).GetWaveParams(stimLoopIndex, stimulatorIndex);
            if (wave == null) // null here indicates early termination of a stimulators enabled wave
            {
                PDebug.Tag("SetupStimulator: turn off stimulator #" + stimulatorIndex);
                AmadeusAmplifier.API.SetStimulus(stimulatorIndex, nDeltas, nReps, nWaveSegments, durations, amplitudes, targetChannel);
                AmadeusAmplifier.API.TurnStimulatorOff(stimulatorIndex);
                return;
            }

            this.CovertToTecellaFormat(wave, out durations, out amplitudes, out nWaveSegments);

            if (snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).ContinuousOutput)
            {
                double singleStimDuration_ms = snapshotSettings.stimulation.GetStimStep_ref(stimStepIndex).SelectedStimulator_ref.WaveParams_cpy.Duration_ms;
                double totalDuration_ms = snapshotSettings.DurationTotalMilliseconds;
                // Continuous output repeats the selected stimulator's wave to fill the trace: 1000
                // ms with 5 ms waves gives 200 reps.
                nReps = (int)(totalDuration_ms / singleStimDuration_ms);

                // A multiple of 128 would leave the low 7 bits zero in ComputeDeltasAndReps, so it
                // drops by one: 256 becomes 255.
                if (nReps % 128 == 0)
                {
                    --nReps;  // rep count cannot be a % 128
                }
            }
            else
            {
                nReps = wave.Repetitions;
            }

            // Compute the arguments for AmadeusAmplifier::API::SetStimulus() 
            this.ComputeDeltasAndReps(nReps, out nDeltas, out nReps);

            AmadeusAmplifier.API.SetStimulus(stimulatorIndex, nDeltas, nReps, nWaveSegments, durations, amplitudes, targetChannel);
        }


        /// <summary>
        /// Splits a count into its high part (target &gt;&gt; 7) plus one and its low 7 bits: 300
        /// gives deltas 2 + 1 = 3 and reps 300 &amp; 127 = 44.
        /// </summary>
        private void ComputeDeltasAndReps(int target, out int deltas, out int reps)
        {
            deltas = target >> 7;
            int mask = 0x7F; // bits 6:0
            reps = target & mask;

            if (deltas >= 0)
                deltas += 1;
        }


        /// <summary>
        /// Flattens wave segments into parallel duration and amplitude arrays. An absent or empty
        /// wave becomes one 1 ms zero segment; Const adds one entry, Pulse two half-length entries
        /// of opposite sign (4 ms at 20 uA gives 2 ms at 20 and 2 ms at -20), and Ramp none.
        /// </summary>
        private void CovertToTecellaFormat(WaveParams waveParams, out double[] durations, out double[] amplitudes, out int nSegments)
        {
            if (waveParams == null || waveParams.Segments == null || waveParams.Segments.Length == 0)
            {
                durations = new double[1];
                amplitudes = new double[1];
                durations[0] = 1.0;
                amplitudes[0] = 0.0;
                nSegments = 1;
                return;
            }

            nSegments = 0;
            foreach (WaveSegment seg in waveParams.Segments)
            {
                if (seg.Type == WaveSegment.SegmentType.Const)
                    ++nSegments;
                else if (seg.Type == WaveSegment.SegmentType.Pulse)
                    nSegments += 2;
            }

            durations = new double[nSegments];
            amplitudes = new double[nSegments];
            int whichSeg = 0;
            foreach (WaveSegment seg in waveParams.Segments)
            {
                if (seg.Type == WaveSegment.SegmentType.Const)
                {
                    durations[whichSeg] = seg.Duration_ms;
                    amplitudes[whichSeg] = seg.Amplitude_uA;
                    ++whichSeg;
                }
                else if (seg.Type == WaveSegment.SegmentType.Pulse)
                {
                    durations[whichSeg] = seg.Duration_ms / 2;
                    amplitudes[whichSeg] = seg.Amplitude_uA;
                    ++whichSeg;

                    durations[whichSeg] = seg.Duration_ms / 2;
                    amplitudes[whichSeg] = -seg.Amplitude_uA;
                    ++whichSeg;
                }
            }
        }

        //------------------------------------------------------------------
        //  Callback invoked by the amplifier with newly acquired data.

        public void StoreAcquiredData(double[,] m1, double[,] m2)
        {
            // Runs in the amplifier's callback; both matrices are replaced under matLock so the
            // acquisition thread never writes a half-replaced pair.
            lock (matLock)
            {
                this.mat1 = m1;
                this.mat2 = m2;
            }

            System.Console.WriteLine(String.Format("\tCallback: Block Count = {0}", this.blockCount));
            // Beeps once per block only when the heartbeat setting is on and this run is
            // recording.
            if (this.settings.MobiusHeartBeat && this.recordingOn)
            {
                System.Console.Beep();
            }

            // Incrementing under aLock is the signal the acquisition thread polls for new data, so
            // it comes after the matrices are stored.
            lock (aLock)
            {
                ++this.blockCount;
            }
        }


        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock) { settings.SaveToStream(sw); }
        }

        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock) { settings.ReadFromXml(tr); }
        }

        /// <summary>
        /// Places a phase marker relative to the newest block's trace: at the trace end for traces
        /// under 500 ms, otherwise 550 ms after its start, divided by 1000. A start of 2000 ms with
        /// a 300 ms duration gives 2.3.
        /// </summary>
        public override void MarkPhase(string phaseName)
        {
            double phaseTime_ms;

            lock (this.ssLock)
            {
                phaseTime_ms = currentTraceDuration_ms < AcquireMed64R2DataNode.minDelay_ms ?
                    (this.currentTraceStartTime_ms + this.currentTraceDuration_ms) / 1000.0 :
                    (currentTraceStartTime_ms + 550.0) / 1000.0;

                PhaseMarker phaseMarker = new PhaseMarker(phaseTime_ms, currentBlock, currentTrace, phaseName);
                this.protocol.PhaseMarkersList.Insert(phaseMarker);
            }
        }
    }
}
