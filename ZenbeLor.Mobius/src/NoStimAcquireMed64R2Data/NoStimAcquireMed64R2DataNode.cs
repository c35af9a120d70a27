#define CAL32  // uncomment for calibration
#define SIM32  // uncomment for simulated amplifier
#define USE_EVENT_HANDLER
#define NOFOREVER
#define BIPHASIC_PULSES // to support a biphasic pulse Tecella waveform
#define FIX_TRACE_OFFSETS

using System;
using System.Threading;
using System.Xml;
using System.IO;

using AmadeusAmplifier;

using NationalInstruments.Analysis.Dsp;
using NationalInstruments.DAQmx;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.NoStimAcquireMed64R2Data
{
    using ZenbeLor.Mobius.Logic;

    public class NoStimAcquireMed64R2DataNode : BaseAsyncProducerNode
    {
        //####################
        const double minDuration_ms = 10;
        const double minDelay_ms = 500;
        const int nChannels = 64;
        //###########################

        //#################################################
        public object ssLock = new object();          
        public NoStimAcquireMed64R2DataSettings settings = new NoStimAcquireMed64R2DataSettings();
        //#################################################

        Thread asyncDataAcqThread = null;
        DaqModeEnum daqMode;

        string shortDataFilename = string.Empty;
        string longDataFilename = string.Empty;

        public object polling = new object();

        object lockDisplay = new object();

        public object aLock = new object();
        public object matLock = new object();

        DateTime sessionStartTime;

        private Daq daq = new Daq();
        long acqNumRemainingPoints = 0;
        int acqNumTrace = 0;
        long outNumRemainingPoints = 0;
        int outNumTrace = 0;
        long nTotalPoints = 0;

        private TimeSpan sleepCorrection = TimeSpan.Zero; 

        private FileBasedFifo fbFifo;

        private int initialTraceNumber = 0;
        private int lastTraceNumber = -1;

        private bool daqActive = false;

        // offsets computed at end of each trace (or end of each step/epoch)
        int stimLoopIndex;
        int stimStepIndex;

        double currentTraceStartTime_ms = 0;
        int currentBlock = 0;
        int currentTrace = 0;
        double currentTraceDuration_ms = 0;

        int blockCount = 0;

        //#####################
        FuncPass2Matrix del;
        double[,] mat1; //internal storage for amplifier voltages
        double[,] mat2; //internal storage for amplifier voltages
        //#####################

        //#####################
        bool HaveRunTecellaAmpCalibration = false;
        string ampConfigFilePath;
        //#####################

        // Head select external (PC-BNC) control expansion
        // 1-7 for 7 headstages.
        int head = 1;
        static int headSwitchDelay = 0; // mS wait after selecting head, e.g. 200
        static bool triggerHeadSelectionAndAcquisition = false;

        //#######################
        FileStream fs = null;
        StreamWriter debugFile = null;
        //#######################

        //#####################
        double conversionFactor = 0;  // <= computed in InitFromStop
        //#####################
        
        ///#####################
        bool recordingOn = false;
        ///#####################

        public NoStimAcquireMed64R2DataNode(Node node, Protocol protocol) 
            : base(node, protocol)
        {
            fbFifo = new FileBasedFifo();
            CreateAsyncThread();

            // Adding for refresh on change of amp type after calibration
            // or after loading wrong amp from a saved file.
            CheckAmplifierConnection();

            HaveRunTecellaAmpCalibration = false;

            // Tecella Amplifier
            del = this.StoreAcquiredData;
            API.AssignCallback(del);
        }

        private void CheckAmplifierConnection()
        {
            API.TecellaFinalize();

            bool ok = API.TecellaInitialize();
            if (ok != true)
                throw new Exception("PROBLEM INITIALIZING AMADEUS AMPLIFIER - " +
                    "IS IT TURNED ON AND CONNECTED TO THE PC?\n\n");

            string featureString = API.TecellaAmpFeatures();
            if (String.Compare(featureString, "Amadeus") != 0)
                throw new Exception("Problem Initializing Amplifier - " +
                    "wrong amplifier type: Expecting Amadeus not " + featureString);

            ampConfigFilePath = GetAmpConfigFilePath();

            FinalizeTecellaAmplifierToFile();
        }

        private static string GetAmpConfigFilePath()
        {
            string ampConfigFilePath = null;

            ampConfigFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (string.IsNullOrEmpty(ampConfigFilePath))
                throw new Exception("Cannot find Common Application Data folder!");

            ampConfigFilePath += "\\amp_config";

            return ampConfigFilePath;
        }

        public Protocol Protocol
        {
            get { return protocol; }
        }

        public ProtocolSettings ProtocolSettings
        {
            get { return protocol.settings; }
        }
        #region DAQ Mode / polling / public event stuff
        private DaqModeEnum DaqMode
        {
            get
            {
                DaqModeEnum dmode;
                lock (polling)
                {
                    dmode = daqMode;
                    return dmode;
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

        public event EventHandler StopRequested;  // signaled by data acq thread on user request (or error)

        private void FireStopRequested()
        {
            if (StopRequested != null)
                StopRequested.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler StopExecuted;  // signaled by data acq thread on completion

        private void FireStopExecuted()
        {
            if (StopExecuted != null)
                StopExecuted.Invoke(this, EventArgs.Empty);
        }
        #endregion
        #region Public Properties
        public long AcqNumRemainingPoints
        {
            get
            {
                long result;
                lock (lockDisplay)
                {
                    result = acqNumRemainingPoints;
                }

                return result;
            }
        }

        public int AcqNumTrace
        {
            get
            {
                int result;
                lock (lockDisplay)
                {
                    result = acqNumTrace;
                }

                return result;
            }
        }

        public long OutNumRemainingPoints
        {
            get
            {
                long result;
                lock (lockDisplay)
                {
                    result = outNumRemainingPoints;
                }

                return result;
            }
        }

        public int OutNumTrace
        {
            get
            {
                int result;
                lock (lockDisplay)
                {
                    result = outNumTrace;
                }

                return result;
            }
        }
        #endregion
        #region cleanup
        public override string InitOnStepFwdFromStop()
        {
            DaqMode = DaqModeEnum.SingleStep;
            return InitFromStop();
        }

        public override string InitOnStartFromStop()
        {
            recordingOn = false;
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        public override string InitOnRecordFromStop()
        {
            recordingOn = true;
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        private string InitFromStop()
        {
            string errorStr;
            lock (ssLock)
            {
                // check channels
                bool anyChannelIsEnabled = false;
                bool[] localActiveChannels = settings.ActiveChannels_cpy;
                for (int i = 0; i < nChannels; i++)
                {
                    if (localActiveChannels[i])
                    {
                        anyChannelIsEnabled = true;
                        break;
                    }
                }
                if (!anyChannelIsEnabled)
                {
                    errorStr = "No channels selected";
                    return errorStr;
                }

                // check duration
                if( settings.DurationTotalMilliseconds < minDuration_ms )
                {
                    errorStr = "Trace duration is less than " + minDuration_ms + " ms";
                    return errorStr;
                }

                // check interval - repeating traces only
                if( settings.NumTraces > 1 && 
                    settings.IntervalTotalMilliseconds < minDelay_ms )
                {
                    errorStr = "Trace interval must be greater than or equal to " + minDelay_ms + " ms";
                    return errorStr;
                }

                // repeating traces only
                if( settings.NumTraces > 1 && 
                    settings.IntervalTotalMilliseconds <= settings.DurationTotalMilliseconds)
                {
                    errorStr = "Trace interval must be greater than the trace duration";
                    return errorStr;
                }

                // Adding for refresh on change of amp type after calibration
                // or after loading wrong amp from a saved file.
                if (headSwitchDelay > 0)
                {
                    InitializeTecellaAmplifierFromFile(settings, ampConfigFilePath, head, headSwitchDelay);
                }
                else
                {
                    InitializeTecellaAmplifierFromFile(settings, ampConfigFilePath);
                }

                // determine if we're doing protocol output too
                bool doOutput; 

                lock(protocol.settings)
                {
                    doOutput = protocol.settings.OutputEnabled;
                }

                if (doOutput && 
                    !settings.EnableStorageAcquireNode)
                {
                    doOutput = false;
                }

                // generate filenames for all traces
                sessionStartTime = DateTime.Now;
                lock(protocol.settings)
                {
                    shortDataFilename = StringAids.GenerateDataFileName(
                        String.Empty, sessionStartTime, settings.FilenameModifier, "modat");
                    longDataFilename = StringAids.GenerateDataFileName(
                        protocol.settings.BaseDirectory, sessionStartTime, settings.FilenameModifier, "modat");
                }

                
                /// ---- AMADEUS STUFF
                // this is to undo scaling done by Amadeus.
                // DAQ range is in V, convert to uV
                double preAmpGainValue = 1;
                if (settings.PreAmpGain)
                {
                    preAmpGainValue = 10;
                }
                else
                {
                    preAmpGainValue = 1;
                }

                conversionFactor = 0;
                // v --(multiply by 1e6)--> uV --(divide by PreAmpGainValue)--> uV
                // uV converted to DIG by ADC inside amplifier
                double electrodeRange_V = 0;

                lock (ssLock)
                {
                    electrodeRange_V = settings.ElectrodeVoltageRange_uV / (1e6 * preAmpGainValue);
                }

                conversionFactor = electrodeRange_V * 1000.0 / Magic.MaxShort;

                errorStr = fbFifo.Open(
                    (doOutput) ? longDataFilename : null,
                    doOutput,
                    MaxSamplesPerBlock,
                    settings.NumTraces,
                    settings.NumBlocksPerTrace,
                    20000.0,
                    settings.DurationTotalMilliseconds,
                    settings.DaqVoltageRange_V,
                    preAmpGainValue,
                    this.conversionFactor,
                    settings.ActiveChannels_cpy,
                    sessionStartTime);

                if (errorStr != null)
                    return errorStr;

                initialTraceNumber = 0;
                lastTraceNumber = -1;
            }

            StartDataAcq();
            return null; // no errors
        }

        // NEW AMADEUS AMPLIFIER API CODE -------------------------------------
        private void InitializeTecellaAmplifierFromFile(NoStimAcquireMed64R2DataSettings settings,
            string ampConfigFilePath)
        {
        #if SIM32
	        API.TecellaDebug();
        #endif
	        bool result = API.TecellaInitializeUsingFile(ampConfigFilePath); 
            if (result != true)
            {
                throw PDebug.Ex(this, "TecellaInitializeUsingFile error");
            }

            API.AcquireWithCallbackSetup();

            // Calibrated Once for each initialization
            if (!HaveRunTecellaAmpCalibration)
            {
                RunAmplifierCalibration();
                HaveRunTecellaAmpCalibration = true; 
            }

            lock (ssLock)
            {
                API.SetHighCutFilter(settings.HighCutFilter_Hz); // data acq: must happen before SetGain in order for settings to take
                API.SetLowCutFilter(settings.LowCutFilter_Hz); // data acq: must happen before SetGain in order for settings to take
                API.SetGain(settings.Gain);

                double maxInputVoltageRange;

                maxInputVoltageRange = API.GetMaxInputVoltageRange();   // V
                settings.ElectrodeVoltageRange_uV = maxInputVoltageRange * 1e6;  // uV
            }
        }

        private void InitializeTecellaAmplifierFromFile(NoStimAcquireMed64R2DataSettings settings,
            string ampConfigFilePath, int head, int headSwitchDelay)
        {
#if SIM32
            API.TecellaDebug();
#endif
            bool result = API.TecellaInitializeUsingFile(ampConfigFilePath);
            if (result != true)
            {
                Console.Beep(250, 1000);
                throw PDebug.Ex(this, "TecellaInitializeUsingFile error");
            }
            
            API.AcquireWithCallbackSetup();

            API.SetDigitalOut(head);
            System.Threading.Thread.Sleep(headSwitchDelay);

            lock (ssLock)
            {
                API.SetHighCutFilter(settings.HighCutFilter_Hz); // data acq: must happen before SetGain in order for settings to take
                API.SetLowCutFilter(settings.LowCutFilter_Hz); // data acq: must happen before SetGain in order for settings to take
                API.SetGain(settings.Gain);

                double maxInputVoltageRange;

                maxInputVoltageRange = API.GetMaxInputVoltageRange();   // V
                settings.ElectrodeVoltageRange_uV = maxInputVoltageRange * 1e6;  // uV
            }
        }
        //-----------------------------------------------------------------

        // holds 500ms of samples at 20 kHz
        private int MaxSamplesPerBlock
        {
            get { return 10000; }
        }

        private void InitFromPause()
        {
            initialTraceNumber = lastTraceNumber + 1;

            // Adding Initialize in RePause mode
            InitializeTecellaAmplifierFromFile(settings, ampConfigFilePath);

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
            StopDataAcq();
        }

        protected override void CleanupOnStop()
        {
            StopDataAcq();
            
            fbFifo.Close();
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.StopPacket));

            lock( protocol.settings )
            {
                if( protocol.settings.OutputEnabled )
                {
                    string acquisitionFileName = StringAids.GenerateFileName(
                        longDataFilename, 
                        protocol.settings.WorkflowBaseName,
                        null, null, null, null,
                        "acquisition",
                        null, 
                        "moflo");

                    protocol.SaveToFile(acquisitionFileName);

                    string analysisFileName = StringAids.GenerateFileName(
                        longDataFilename, 
                        protocol.settings.WorkflowBaseName, 
                        null, null, null, "1", // instance # "1" for now
                        "analysis",
                        null,
                        "moflo");

                    if (settings.EnableStorageAcquireNode)
                        protocol.SaveAnalysisWorkflow(
                            longDataFilename, 
                            this.settings.ActiveChannels_cpy, 
                            this.settings.NumTraces,
                            this.settings.DurationTotalMilliseconds,
                            analysisFileName);

                    // Added for hash-code generation
                    
                    if( settings.EnableStorageAcquireNode && !Protocol.DoNotSaveHash )
                        FileHashing.SaveHashCodeFile(longDataFilename);
                }
            }
        }

        protected override void CleanupOnExit()
        {
            StopDataAcq();
            fbFifo.Close();
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.ExitPacket));
        }
        #endregion
        #region thread mainloops
        private void StartDataAcq()
        {
            asyncDataAcqThread = new Thread(new ThreadStart(DataAcqEntryPointR2));
            asyncDataAcqThread.Priority = ThreadPriority.AboveNormal;
            daqActive = true;
            asyncDataAcqThread.Start();

            while (!asyncDataAcqThread.IsAlive &&
                (asyncDataAcqThread.ThreadState & System.Threading.ThreadState.Stopped) == 0)
                System.Threading.Thread.Sleep(100); // wait for it to start
        }

        private void StopDataAcq()
        {
            DaqMode = DaqModeEnum.Stop;

            // wait for data acq thread to stop

            int sleepQuanta = 100;
            int totalSlept = 0;
            while (asyncDataAcqThread != null && asyncDataAcqThread.IsAlive)
            {
                System.Threading.Thread.Sleep(sleepQuanta);
                totalSlept += sleepQuanta;

                if (totalSlept > 10000) // give up after 10 seconds
                    return;
            }
        }

        private void ProcessOneBlock()
        {
            NativeDataFileBlock nativeBlock = fbFifo.ReadBlock();
            if (nativeBlock == null || nativeBlock.NumSamples == 0)
                return; // eh?

            // compute one-time stuff...
            double currentPacketDuration_ms = nativeBlock.NumSamples * 0.05;

            DateTime traceStartTime_dt = sessionStartTime;

            int numTraces;      // total number of traces acquired in one round, i.e. not repeat
            int numBlocksPerTrace;

            lock (ssLock)
            {
                numTraces = settings.NumTraces;
                numBlocksPerTrace = settings.NumBlocksPerTrace;
            }

            double traceDuration_ms = settings.DurationTotalMilliseconds;   // duration of one trace

            // ###########################################################################
            double preAmpGainValue = 0;
            if (settings.PreAmpGain)
            {
                preAmpGainValue = 10;
            }
            else
            {
                preAmpGainValue = 1;
            }
            // ###########################################################################

            DataBlockInfo blockInfo = new DataBlockInfo(
                nativeBlock.BlockNumber,
                nativeBlock.TraceNumber,
                numTraces - 1, // last trace number
                shortDataFilename,
                traceStartTime_dt,
                nativeBlock.BlockStartOffset,
                nativeBlock.TraceStartOffset,
                nativeBlock.IsLastBlockOfTrace,
                nativeBlock.IsFirstBlockOfTrace,
                DataBlockInfo.BlockType.ForwardNew,
                settings.ActiveChannels_cpy,
                20000.0,
                currentPacketDuration_ms,
                settings.DurationTotalMilliseconds,
                nativeBlock.StimulationLoop,
                nativeBlock.StimulationStep,
                numTraces,
                numBlocksPerTrace,
                traceDuration_ms,
                Magic.AmplifierTypes.amadeus, // Change if multiple amplifier types supported
                preAmpGainValue,
                this.conversionFactor); // Use what is saved in binary file now

            // data needed for current trace global time offset computation
            double xinc_ms = 0.05;
            double[] xdata = new double[nativeBlock.NumSamples];
            int numSamps = nativeBlock.NumSamples;
            double ofs = nativeBlock.BlockStartOffset.TotalMilliseconds;

            for (int i = 0; i < numSamps; ++i)
                xdata[i] = i * xinc_ms + ofs;

            TypeMed64Data med64Data = new TypeMed64Data(
                xdata,
                nativeBlock.Data,
                settings.DaqVoltageRange_V,
                blockInfo);

            this.currentTraceStartTime_ms = nativeBlock.BlockStartOffset.TotalMilliseconds + nativeBlock.TraceStartOffset.TotalMilliseconds;
            this.currentBlock             = nativeBlock.BlockNumber;
            this.currentTrace             = nativeBlock.TraceNumber;
            this.currentTraceDuration_ms  = blockInfo.TraceDuration_ms;

            FirePacketReady(new DataPacketEventArgs(med64Data));

            // update user display
            
            bool lockTaken = false; // USER
            try
            {
                Monitor.Enter(lockDisplay, ref lockTaken);
                {
                    this.outNumTrace = nativeBlock.TraceNumber;

                    if (nativeBlock.IsFirstBlockOfTrace)
                    {
                        outNumRemainingPoints = nTotalPoints; // reset
                    }

                    outNumRemainingPoints -= nativeBlock.NumSamples;
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(lockDisplay);
            }

            this.iNodeUi.UpdateDisplay();

            if (settings.NumTraces - 1 == nativeBlock.TraceNumber && nativeBlock.IsLastBlockOfTrace)
            {
                RequestStop();
            }
        }

        override protected void AsyncMainLoop()
        {
            while (daqActive || fbFifo.HasBlockReady)
            {
                if (fbFifo.HasBlockReady)
                {
                    ProcessOneBlock();
                }

                if (daqActive && !fbFifo.HasBlockReady)
                {
                    System.Threading.Thread.Sleep(100);
                }

                AsyncExecFlagsEnum flags = this.AsyncExecFlags;
                if (flags == AsyncExecFlagsEnum.Pause ||
                    flags == AsyncExecFlagsEnum.Stop ||
                    flags == AsyncExecFlagsEnum.Exit)
                {
                    DaqMode = DaqModeEnum.Stop;
                }
            }
        }

        // CREATE DEBUG FILE
        private void InitDebugFile(string fileName)
        {
            try
            {
                fs = new FileStream(fileName, FileMode.Append);
                debugFile = new StreamWriter(fs);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // DEBUG WRITE
        private void DebugWriteLine(string line)
        {
            try
            {
                PDebug.Tag(line);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // CLOSE DEBUG FILE
        private void CloseDebugFile()
        {
            debugFile.Close();
            fs.Close();
        }

        private void DataAcqEntryPointR2()
        {
            DebugWriteLine("Entering DataAcqEntryPointR2");

            daqActive = true;

            lock (lockDisplay)
            {
                nTotalPoints = (long)(
                    (settings.DurationTotalMilliseconds / 1000.0) * 20000.0);
            }

            int maxSamplesPerBLock = MaxSamplesPerBlock;

            DateTime traceStartTime = DateTime.Now;

            DaqModeEnum daqMode_local = DaqMode;

            bool wasPausedFromDaq = false;

            // #################################################################################
            lock (ssLock)
            {
                // (A) LoopBack Case
                if (settings.LoopBack)
                {
                    // self-stimulation: loop-back from DAC
                    API.SetStimulationSourceAndHolding((int)HeadSttings.StimulationSource.local);
                }
                else
                {
                    // external (PC-BNC) stimulation
                    API.SetStimulationSourceAndHolding((int)HeadSttings.StimulationSource.external);
                }
            }
            //###################################################################################

            #region trace loop
            int numTraces = settings.NumTraces;
            for (int traceNumber = initialTraceNumber;
                traceNumber < numTraces && daqMode_local != DaqModeEnum.Abort;
                traceNumber++)
            {
                DebugWriteLine("Begin trace# " + traceNumber + " and Total traces to acquire = " + numTraces);

                // trace-by-trace settings 
                bool traceIsFirstBlock = true;
                bool traceIsLastBlock = false;

                lock (lockDisplay)
                {
                    acqNumTrace = traceNumber;
                    acqNumRemainingPoints = nTotalPoints;
                }

                //---------------------
                //'determine parameters for this trace
                double blockOffset_ms = 0;
                if (traceNumber == 0)
                {
                    sessionStartTime = DateTime.Now;
                    fbFifo.WriteSessionStartTime(sessionStartTime);
                }
                TimeSpan traceOffset = (traceNumber == 0) ? (TimeSpan.Zero) : (DateTime.Now - sessionStartTime);

                double traceOffset_ms = traceOffset.TotalMilliseconds;  // Actual trace offset
                if (traceNumber == initialTraceNumber)
                    traceStartTime = (traceNumber == 0) ? (sessionStartTime) : (DateTime.Now);

                // my grown-up version
                int v = (int)(1000.0 * (settings.IntervalEverySeconds - (int)settings.IntervalEverySeconds));
                TimeSpan intervalEverySpan = new TimeSpan(0,
                    settings.IntervalEveryHours,
                    settings.IntervalEveryMinutes,
                    (int)settings.IntervalEverySeconds,
                    v);

                int x = (int)(1000.0 * (settings.DurationSeconds - (int)settings.DurationSeconds));

                TimeSpan durationSpan = new TimeSpan(0,
                    settings.DurationHours,
                    settings.DurationMinutes,
                    (int)settings.DurationSeconds,
                    x);

                // Tecella amp DAQ likes to have 500ms of headroom between repeated traces, 
                // so make sure that intervalEvery is at least 500ms regardless of trace duration

                const int minRepeatInterval_ms = 500;
                int minRepeatInterval_quanta = (int)Math.Ceiling(durationSpan.TotalMilliseconds / minRepeatInterval_ms);

                if (durationSpan > intervalEverySpan)
                    intervalEverySpan += durationSpan;
                                
                #region Data retrieval thread loop
                //'Data retrieval loop
                AmadeusAmplifier.API.StartAcquisition();

                lock (aLock)
                {
                    blockCount = 0;
                }
                int clockCount = 0;
                int doneCounter = 0;
                int lastBlockCount = minRepeatInterval_quanta;

                while (!AbortRequested)
                {
                    lock (aLock)
                    {
                        clockCount = blockCount;
                    }

                    if (clockCount > lastBlockCount)
                        break;

                    if (clockCount > doneCounter)
                    {
                        DebugWriteLine("Output block# " + clockCount);

                        maxSamplesPerBLock = MaxSamplesPerBlock; // data copy limit
                        int numPointsThisPacket = (int)((acqNumRemainingPoints > maxSamplesPerBLock) ? maxSamplesPerBLock : acqNumRemainingPoints);

                        lock (lockDisplay)
                        {
                            acqNumRemainingPoints -= numPointsThisPacket;
                        }

                        if (acqNumRemainingPoints <= 0)
                        {
                            traceIsLastBlock = true;
                        }

                        DebugWriteLine(String.Format(
                            "Trace#: {0}, traceOffset_ms: {1}, blockOffset_ms: {2}, isFirstBofT: {3}, isLastBofT: {4}",
                            traceNumber, traceOffset_ms, blockOffset_ms, traceIsFirstBlock, traceIsLastBlock));

                        // write data to file backing this FIFO

                        double daqRange_V = settings.DaqVoltageRange_V;

                        lock(matLock)
                        {
                            fbFifo.WriteBlock(
                                mat1,
                                mat2,
                                numPointsThisPacket,
                                daqRange_V,
                                traceNumber, traceOffset_ms, blockOffset_ms,
                                traceIsFirstBlock,
                                traceIsLastBlock,
                                settings.NumTraces,
                                20000.0,
                                settings.DaqVoltageRange_V,
                                settings.ActiveChannels_cpy,
                                sessionStartTime,
                                stimLoopIndex,
                                stimStepIndex);
                        }

                        traceIsFirstBlock = false;
                        blockOffset_ms += numPointsThisPacket * 0.05;

                        daqMode_local = DaqMode;

                        //update done counter
                        doneCounter = clockCount;
                    }

                    daqMode_local = DaqMode;
                    if (!wasPausedFromDaq)
                    {
                        if (daqMode_local == DaqModeEnum.Stop)
                        {
                            if (this.asyncExecFlags == AsyncExecFlagsEnum.Pause)
                            {
                                FireStopRequested();
                                wasPausedFromDaq = true;
                            }
                            else
                            {
                                // another reason to stop ...
                                this.AbortRequested = true;
                            }
                        }
                    }

                    Thread.Sleep(50);
                }
                #endregion

                DebugWriteLine("End acquisition: Trace # " + traceNumber);
                AmadeusAmplifier.API.StopAcquisition();

                lastTraceNumber = traceNumber;

                daqMode_local = DaqMode;

                if (daqMode_local == DaqModeEnum.Stop || traceNumber == settings.NumTraces - 1 || AbortRequested)
                    break;

                // Added for multiplexing 
                // Interval timing now set with AutoPause

                int currentTrialIndex = traceNumber - initialTraceNumber;
                TimeSpan targetStartTime = TimeSpan.FromMilliseconds((currentTrialIndex + 1) * intervalEverySpan.TotalMilliseconds);

                DebugWriteLine("Start inter-trace interval");

                if (settings.AutoPause)
                {
                    iNodeUi.OpenAutoPauseDialog();
                }
                else if (asyncExecFlags == BaseAsyncProducerNode.AsyncExecFlagsEnum.StepForward)
                {
                    DebugWriteLine("Begin multiplexing");

                    FinalizeTecellaAmplifierToFile(); 

                    System.Threading.Thread.Sleep(1000); // Hold long enough after recording
                                                         // for user to resume the acquisition
                                                         // manually
                    RequestPause(); 

                    while (!AbortRequested)
                    {
                        System.Threading.Thread.Sleep(10);
                        
                        if (asyncExecFlags != BaseAsyncProducerNode.AsyncExecFlagsEnum.Pause)
                        {
                            DebugWriteLine("No longer paused"); 
                            
                            // Re-Initialize for continued acquisition 
                            InitializeTecellaAmplifierFromFile(settings, ampConfigFilePath);
                            
                            break;
                        }
                        else if (triggerHeadSelectionAndAcquisition == true)
                        {
                            DebugWriteLine("triggerHeadSelectionAndAcquisition");

                            InitializeTecellaAmplifierFromFile(settings, ampConfigFilePath, head, headSwitchDelay);
                            triggerHeadSelectionAndAcquisition = false;

                            break;
                        }
                    }

                    DebugWriteLine("Out of multiplex waiting loop"); 
                    
                    // Onto the next step in the action map
                    if (!AbortRequested)
                    {
                        DebugWriteLine("Step forward");
                        DaqMode = DaqModeEnum.SingleStep;
                        RequestStepFwd();
                    }
                }
                else
                {
                    while (!AbortRequested)
                    {
                        // user says enable next trace
                        lock (ssLock)
                        {
                            settings.DoingInterval = true;
                        }

                        // get out of loop?
                        if (daqMode_local == DaqModeEnum.Stop)
                            break;

                        // wait for targetStartTime before issuing a user callback to Go away
                        TimeSpan deltaTime = DateTime.Now - traceStartTime;

                        if (deltaTime >= targetStartTime)
                            break;

                        TimeSpan timeBeforeStart = targetStartTime - deltaTime;

                        // wait because we might hear from the UI

                        double remainder_ms = timeBeforeStart.TotalMilliseconds;

                        System.Threading.Thread.Sleep((int)((remainder_ms < 200) ? remainder_ms : 200));

                        // get out of loop?
                        daqMode_local = DaqMode;
                    } // end of while
                }

                //'clear trace delay wait
                lock (ssLock)
                {
                    settings.DoingInterval = false;
                }

                DebugWriteLine("Stop intertrace interval");

                // get out of loop?
                daqMode_local = DaqMode;

                DebugWriteLine("daqMode_local = " + daqMode_local);
                if (daqMode_local == DaqModeEnum.Stop)
                {
                    break;
                }

            } // end of external for(settings.NumTraces)
            #endregion END TRACE LOOP

            daqActive = false;
            FireStopExecuted();

            DebugWriteLine("Exiting DataAcqEntryPointR2");

            FinalizeTecellaAmplifierToFile();
        }

        private void FinalizeTecellaAmplifierToFile()
        {
            bool result = API.TecellaFinalizeUsingFile(ampConfigFilePath);
            if (result != true)
                throw PDebug.Ex(this, "TecellaFinalizeUsingFile error");
        }
        //---------------------------------------------------------
        #endregion
        #region optimize output and DAQ configuration - medusa utility functions

        private void RunAmplifierCalibration()
        {
            //'start calibration
            //--------------
            // initial work
            this.iNodeUi.ShowProgressMessageBox("Please wait while the amplifier is calibrated ...\n");
            API.TecellaGainChangeCompensations();
            this.iNodeUi.CloseProgressMessageBox();
        }


        //-----------------------------------------------

        private void CovertToTecellaFormat(
            WaveParams waveParams,
            out double[] durations,
            out double[] amplitudes,
            out int nSegments)
        {
            if (waveParams == null ||
                waveParams.Segments == null ||
                waveParams.Segments.Length == 0)
            {
                durations = new double[1];
                amplitudes = new double[1];

                durations[0] = 1;
                amplitudes[0] = 0;

                nSegments = 1;
                return;
            }

            nSegments = 0;

            foreach (WaveSegment s in waveParams.Segments)
            {
                if (s.Type == WaveSegment.SegmentType.Const)
                    nSegments++;
                else if (s.Type == WaveSegment.SegmentType.Pulse)
                    nSegments += 2;
            }

            durations = new double[nSegments];
            amplitudes = new double[nSegments];

            {
                int stepCount = 0;
                foreach (WaveSegment s in waveParams.Segments)
                {
                    if (s.Type == WaveSegment.SegmentType.Const)
                    {
                        durations[stepCount] = s.Duration_ms;
                        amplitudes[stepCount] = s.Amplitude_uA;
                        stepCount++;
                    }
                    else if (s.Type == WaveSegment.SegmentType.Pulse)
                    {
#if BIPHASIC_PULSES
                        // Data for two segments: positive and negative pulses
                        // are in PulseParameters structure

                        // Positive Part of Phase
                        durations[stepCount] = s.Duration_ms / 2;
                        amplitudes[stepCount] = s.Amplitude_uA;
                        stepCount++;

                        // Negative Part of Phase
                        durations[stepCount] = s.Duration_ms / 2;
                        amplitudes[stepCount] = -s.Amplitude_uA;
                        stepCount++;
#else
						// Positive Part of Phase
                        durations[stepCount] = s.Duration_ms;
                        amplitudes[stepCount] = s.Amplitude_uA;
                        stepCount++;
#endif
                    }
                }
            }
        }
        #endregion
        #region AmadeusControlExamples

        // thread safer
        public void StoreAcquiredData(double[,] m1, double[,] m2)
        {
            lock (matLock)
            {
                mat1 = m1;
                mat2 = m2;
            }

            Console.WriteLine(String.Format("\tCallback: Block Count = {0}", blockCount));

            ////////////////////////////////
            // Beep if desired (mobius heartbeat - audible monitor of acquisition
            //  during recording periods). 
            if (settings.MobiusHeartBeat && recordingOn)
            {
                Console.Beep();
            }
            /////////////////////////////////

            lock (aLock)
            {
                blockCount++;
            }
        }

        #endregion

        #region save stuff
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }
        #endregion

        #region restore stuff
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }
        #endregion
        #region Autoscope

        public override void MarkPhase(string phaseName)
        {
            lock (ssLock)
            {
                double leftOffset_ms;
                if (currentTraceDuration_ms < minDelay_ms)
                {
                    leftOffset_ms = currentTraceStartTime_ms + currentTraceDuration_ms;
                }
                else
                {
                    leftOffset_ms = currentTraceStartTime_ms + 550;
                }

                double leftOffset_s = leftOffset_ms / 1000;

                PhaseMarkers.PhaseMarker marker =
                    new PhaseMarkers.PhaseMarker(
                        leftOffset_s,
                        currentBlock,
                        currentTrace,
                        phaseName);

                protocol.PhaseMarkersList.Insert(marker);
            }
        }
        #endregion
        #region InitOnActionMap
        public override void SetNumTraces(int nTraces)
        {
            settings.NumTraces = nTraces;

            iNodeUi.SetSettings();
        }

        public override void SetTraceDuration(int traceDuration_hours, int traceDuration_mins, double traceDuration_secs)
        {
            settings.DurationHours = traceDuration_hours;
            settings.DurationMinutes = traceDuration_mins;
            settings.DurationSeconds = traceDuration_secs;

            iNodeUi.SetSettings();
        }

        public override void SetTraceInterval(int traceInterval_hours, int traceInterval_mins, double traceInterval_secs)
        {
            settings.IntervalEveryHours = traceInterval_hours;
            settings.IntervalEveryMinutes = traceInterval_mins;
            settings.IntervalEverySeconds = traceInterval_secs;

            iNodeUi.SetSettings();
        }

        public override void SetEnableStorage(bool storageOn)
        {
            settings.EnableStorageAcquireNode = storageOn;

            iNodeUi.SetSettings();
        }
        #endregion

        // Additional Methods for Head Selection expansion
        // Set the head for the first trace, instead of always head 1.
        // Initialization must be reinitialized after selecting head in case it does
        // not return head 1.
        public override void Calibrate(int head)
        {
            this.head = head;
            CheckAmplifierConnection();
            InitializeTecellaAmplifierFromFile(settings, ampConfigFilePath, head, headSwitchDelay);
            RunAmplifierCalibration();
            HaveRunTecellaAmpCalibration = true;
            FinalizeTecellaAmplifierToFile();
        }

        public override void InitAmplifier()
        {
            CheckAmplifierConnection();
            InitializeTecellaAmplifierFromFile(settings, ampConfigFilePath);
        }

        public override void FinalizeAmplifier()
        {
            FinalizeTecellaAmplifierToFile();
        }

        // Hardware constraint to output settings to allow time for head to settle
        // 200mS seems like a good value (may need to be changed in future if equip. changed)
        public override void SetHeadSwitchDelay(int delay)
        {
            NoStimAcquireMed64R2DataNode.headSwitchDelay = delay;
        }

        // Selecting other place holders are not allowed except the the place holder named head
        public override void SelectHead(int head)
        {
            this.head = head;

            // Safe: this is triggered when the processing for one trace should be ended
            //        including any extra time because AutoPause is turned off. It leaves
            //        the DAQ card in pause mode waiting for StepF or Stop.  During that wait
            //        period we take this as a trigger to reinitialize the amplifier in order
            //        to reset the head.
            triggerHeadSelectionAndAcquisition = true;
        }

        private enum DaqModeEnum
        {
            Abort = 0,
            Stop = 1,
            Continuous = 2,
            SingleStep = 3,
        }
    }
}
