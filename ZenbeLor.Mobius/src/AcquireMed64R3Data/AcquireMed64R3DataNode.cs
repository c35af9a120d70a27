/*
 * Runs a 64-channel acquisition with an Amadeus amplifier as an asynchronous producer node. A
 * start, record or step command validates the settings, configures the amplifier and output file,
 * then starts a dedicated acquisition thread. That thread runs the traces: it counts blocks
 * delivered by the amplifier callback StoreAcquiredData, writes each new block into a
 * FileBasedFifo, programs the stimulators per trace and waits out the inter-trace interval. The
 * node's async loop drains the FIFO, turns each block into a timed data packet for downstream
 * nodes and requests a stop after the last block of the last trace. Pause, stop and exit reach the
 * acquisition thread only through the DaqMode flag, which it polls, and the cleanup methods wait
 * for that thread to end before closing the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AmadeusAmplifier;
using NationalInstruments.UI;
using ZenbeLor.Mobius.Logic;
using static ZenbeLor.Mobius.Logic.Magic;
using ZenbeLor.Tools.Diagnostics;
using System.Diagnostics;

namespace ZenbeLor.Mobius.AcquireMed64R3Data
{
    public class AcquireMed64R3DataNode : BaseAsyncProducerNode
    {
        #region Constants

        /// <summary>
        /// Shortest trace duration InitFromStop accepts; a shorter setting returns an error string
        /// instead of starting.
        /// </summary>
        private const double minDuration_ms = 10;
        /// <summary>
        /// Used three ways: as the minimum inter-trace interval when more than one trace is set, as
        /// the block length for counting blocks per trace (500 ms is 10000 samples at 20000 per
        /// second), and as the trace-duration threshold in MarkPhase.
        /// </summary>
        private const double minDelay_ms = 500;

        /// <summary>
        /// Number of leading entries of ActiveChannels_cpy checked for at least one selection, so
        /// that array must hold at least this many entries.
        /// </summary>
        private const int nChannels = 64;

        #endregion // Constants

        #region Fields & AutoProperties

        /// <summary>
        /// Node settings, mostly accessed under ssLock; InitializeTecellaAmplifier also writes the
        /// amplifier's electrode range back into it.
        /// </summary>
        public AcquireMed64R3DataSettings settings = null;

        /// <summary>
        /// Replaced by a new thread on every StartDataAcq; StopDataAcq waits on whichever thread is
        /// current.
        /// </summary>
        private Thread asyncDataAcqThread;

        /// <summary>
        /// Backing field of DaqMode. It starts at Abort, and each Init method sets another mode
        /// before the acquisition thread copies it.
        /// </summary>
        private DaqModeEnum daqMode = DaqModeEnum.Abort;

        /// <summary>
        /// Raised by the acquisition thread when it sees a stop request while the base flags say
        /// Pause.
        /// </summary>
        public event EventHandler StopRequested;

        /// <summary>
        /// Raised by the acquisition thread once its trace loop has ended, just before the
        /// stimulators are turned off and the amplifier is finalized.
        /// </summary>
        public event EventHandler StopExecuted;

        /// <summary>
        /// Hand-off between the acquisition thread, which calls WriteBlock, and the async loop,
        /// which calls ReadBlock; it also holds the output data file opened in InitFromStop.
        /// </summary>
        private FileBasedFifo fbFifo;

        /// <summary>
        /// Reference time carried in blocks and packets. It is set when the files are named and set
        /// again when trace 0 actually starts.
        /// </summary>
        private DateTime sessionStartTime;

        /// <summary>
        /// Acquisition-side progress counters, written under lockDisplay and read by the UI through
        /// the properties below.
        /// </summary>
        private long acqNumRemainingPoints;

        private int acqNumTrace;

        /// <summary>
        /// Packet-side progress counters, updated in ProcessOneBlock.
        /// </summary>
        private long outNumRemainingPoints;

        private int outNumTrace;

        /// <summary>
        /// Guards settings, including the DoingInterval flag set during the inter-trace wait.
        /// </summary>
        public object ssLock = new object();

        /// <summary>
        /// Guards daqMode only.
        /// </summary>
        public object polling = new object();

        private Daq daq = new Daq();

        /// <summary>
        /// Samples per trace at 20000 samples per second; for example, a 1500 ms trace gives 30000.
        /// </summary>
        private long nTotalPoints;

        /// <summary>
        /// Trace the acquisition thread starts from: 0 after a stop, or lastTraceNumber + 1 after a
        /// pause.
        /// </summary>
        private int initialTraceNumber;

        /// <summary>
        /// True while the acquisition thread runs; AsyncMainLoop keeps going while this is true or
        /// while blocks remain queued.
        /// </summary>
        private bool daqActive;

        /// <summary>
        /// Name without the base directory, carried in each DataBlockInfo. The long form includes
        /// BaseDirectory and is the file actually opened and used for the workflow files.
        /// </summary>
        private string shortDataFilename = string.Empty;

        private string longDataFilename = string.Empty;

        /// <summary>
        /// Guards the four progress counters and nTotalPoints.
        /// </summary>
        private object lockDisplay = new object();

        private TimeSpan sleepCorrection = TimeSpan.Zero;

        /// <summary>
        /// Last completed trace, or -1 before any trace completes; InitFromPause resumes at the
        /// trace after it.
        /// </summary>
        private int lastTraceNumber = -1;

        /// <summary>
        /// Stimulation loop and step of the current trace as computed by AdvanceIndices; -1 means
        /// no enabled step.
        /// </summary>
        private int stimLoopIndex;

        private int stimStepIndex;

        /// <summary>
        /// Taken from the latest processed block and used by MarkPhase to place a marker.
        /// </summary>
        private double currentTraceStartTime_ms;

        private int currentBlock;

        private int currentTrace;

        private double currentTraceDuration_ms;

        /// <summary>
        /// Set after the first calibration and cleared only in the constructor, so gain
        /// compensation runs once per node instance.
        /// </summary>
        private bool HaveRunTecellaAmpCalibration;

        private string ampConfigFilePath;

        /// <summary>
        /// Millivolts per raw count. It is computed in InitFromStop and passed to the FIFO header
        /// and to each DataBlockInfo.
        /// </summary>
        private double conversionFactor;

        #endregion // Fields

        /// <summary>
        /// Prepares the settings, FIFO and async thread, then verifies that the amplifier is
        /// present (throwing if not) and registers StoreAcquiredData as the amplifier's data
        /// callback.
        /// </summary>
        public AcquireMed64R3DataNode(ZenbeLor.Mobius.Logic.Node node, ZenbeLor.Mobius.Logic.Protocol protocol)
            : base(node, protocol)
        {
            settings = new AcquireMed64R3DataSettings();
            ResetStimIndex();

            fbFifo = new FileBasedFifo();
            CreateAsyncThread();

            //Tecella
            CheckAmplifierConnection();

            HaveRunTecellaAmpCalibration = false;

            // The delegate is kept in a field, so the node holds its own reference to the callback
            // it registered.
            del = new AmadeusAmplifier.FuncPass2Matrix(StoreAcquiredData);
            AmadeusAmplifier.API.AssignCallback(del);
        }

        /// <summary>
        /// Resets the amplifier driver, initializes it and checks that it reports itself as an
        /// Amadeus; any failure surfaces as an exception from the constructor. It then finalizes
        /// the amplifier through the config file path, and InitializeTecellaAmplifier reopens it
        /// from that file at each start.
        /// </summary>
        private void CheckAmplifierConnection()
        {
            try
            {
                API.TecellaDebug();
                // Finalizing first ends any earlier driver session before initializing.
                API.TecellaFinalize();
                bool bRetVal;
                bRetVal = API.TecellaInitialize();
                if (!bRetVal)
                {
                    throw new Exception(
                        "PROBLEM INITIALIZING AMADEUS AMPLIFIER - IS IT TURNED ON AND CONNECTED TO THE PC?\n\n");
                }

                string strRetVal;
                strRetVal = API.TecellaAmpFeatures();
                if (string.Compare(strRetVal, "Amadeus") != 0)
                {
                    throw new Exception("Problem Initializing Amplifier - wrong amplifier type: Expecting Amadeus not " +
                                        strRetVal);
                }

                ampConfigFilePath = GetAmpConfigFilePath();
                API.TecellaFinalizeUsingFile(ampConfigFilePath);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds the config path by appending \amp_config to the machine-wide application data
        /// folder, and throws if that folder cannot be resolved.
        /// </summary>
        static string GetAmpConfigFilePath()
        {
            string s = null;

            string commonAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (string.IsNullOrEmpty(commonAppDataFolder))
            {
                throw new Exception("Cannot find local app data folder!");
            }

            s = commonAppDataFolder + @"\amp_config";
            return s;
        }

        public ProtocolSettings ProtocolSettings
        {
            get { return protocol.settings; }
        }

        /// <summary>
        /// Shared between the command handlers, which write it, and the acquisition thread, which
        /// polls it. The lock on polling keeps each read and write whole with respect to the other.
        /// </summary>
        private DaqModeEnum DaqMode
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

        #region AdoPtable

        /// <summary>
        /// Read-only views for the UI; each takes lockDisplay, the same lock the writers use.
        /// </summary>
        public long AcqNumRemainingPoints
        {
            get
            {
                lock (lockDisplay)
                {
                    return acqNumRemainingPoints;
                }
            }
        }

        public int AcqNumTrace
        {
            get
            {
                lock (lockDisplay)
                {
                    return acqNumTrace;
                }
            }
        }

        public long OutNumRemainingPoints
        {
            get
            {
                lock (lockDisplay)
                {
                    return outNumRemainingPoints;
                }
            }
        }

        public int OutNumTrace
        {
            get
            {
                lock (lockDisplay)
                {
                    return outNumTrace;
                }
            }
        }

        /// <summary>
        /// Step forward runs in SingleStep mode; recordingOn keeps whatever value it had.
        /// </summary>
        public override string InitOnStepFwdFromStop()
        {
            DaqMode = DaqModeEnum.SingleStep;
            return InitFromStop();
        }

        /// <summary>
        /// Start without recording; recordingOn false suppresses the heartbeat beep in
        /// StoreAcquiredData.
        /// </summary>
        public override string InitOnStartFromStop()
        {
            recordingOn = false;
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        bool recordingOn = false;

        /// <summary>
        /// Takes the same path as start, with recordingOn set; in this class that flag only affects
        /// the heartbeat beep.
        /// </summary>
        public override string InitOnRecordFromStop()
        {
            recordingOn = true;
            DaqMode = DaqModeEnum.Continuous;
            return InitFromStop();
        }

        /// <summary>
        /// Validates the settings, configures the amplifier, opens the FIFO and output file, then
        /// starts the acquisition thread. It returns the text of the first failed check, or null on
        /// success, and validation failures return before the amplifier or file are touched.
        /// </summary>
        private string InitFromStop()
        {
            ResetStimIndex();

            // The inner lock on ssLock further down is re-entered by the same thread, which
            // Monitor locks allow.
            lock (ssLock)
            {
                // Make sure at least one channel is selected
                bool atLeastOneChannelSelected = false;
                bool[] channels = settings.ActiveChannels_cpy;
                for (int iChannel = 0; iChannel < nChannels; iChannel++)
                {
                    if (channels[iChannel])
                    {
                        atLeastOneChannelSelected = true;
                        break;
                    }
                }

                if (!atLeastOneChannelSelected)
                {
                    return "No channels selected";
                }

                // Make sure trace duration >= minDuration_ms
                if (settings.DurationTotalMilliseconds < minDuration_ms)
                {
                    return "Trace duration is less than " + minDuration_ms + " ms";
                }

                // Make sure trace interval > traceDuration
                if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds < minDelay_ms)
                {
                    return "Trace interval must be greater than or equal to " + minDelay_ms + " ms";
                }

                // Both interval checks apply only to runs of more than one trace. For example, 5
                // traces of 600 ms with a 550 ms interval pass the minimum-interval check but fail
                // this one.
                if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds <= settings.DurationTotalMilliseconds)
                {
                    return "Trace interval must be greater than the trace duration";
                }

                //  tecella
                InitializeTecellaAmplifier(settings, ampConfigFilePath);

                // get some parameters
                bool outputEnabled;
                lock (protocol.settings)
                {
                    outputEnabled = protocol.settings.OutputEnabled;
                }

                // Data is stored only when both the protocol and this node enable it; otherwise
                // the FIFO is opened with a null file name.
                if (outputEnabled && !settings.EnableStorageAcquireNode)
                    outputEnabled = false;

                // The time taken here names the files; the acquisition thread replaces it when
                // trace 0 actually begins.
                sessionStartTime = DateTime.Now;
                lock (protocol.settings)
                {
                    shortDataFilename = ZenbeLor.Mobius.Logic.Tools.StringAids.GenerateDataFileName(string.Empty, sessionStartTime,
                        settings.FilenameModifier, "modat");
                    longDataFilename = ZenbeLor.Mobius.Logic.Tools.StringAids.GenerateDataFileName(protocol.settings.BaseDirectory,
                        sessionStartTime, settings.FilenameModifier, "modat");
                }

                double preAmpGain = 0.0;
                if (settings.PreAmpGain == true)
                    preAmpGain = Magic.AmadeusAmp.PreAmpGain;
                else
                    preAmpGain = 1;

                // Computed after InitializeTecellaAmplifier, which has just written the
                // amplifier's range into settings.ElectrodeVoltageRange_uV.
                conversionFactor = 0;
                double electrodeVoltageRange_V = 0;
                lock (ssLock)
                {
                    // Electrode-side range in volts: the amplifier range in microvolts divided by
                    // 1e6 and by the pre-amplifier gain.
                    electrodeVoltageRange_V = settings.ElectrodeVoltageRange_uV / (1000000 * preAmpGain);
                }

                // Full-scale millivolts per count; for example, a 2 V electrode range with gain 1
                // gives 2000 / Magic.MaxShort mV per count. The 20000.0 passed to Open below is
                // the sample rate, matching the 0.05 ms sample interval used elsewhere.
                conversionFactor = electrodeVoltageRange_V * 1000 / Magic.MaxShort; // short int

                // Open output data file and stream
                string errMsg = fbFifo.Open(
                    outputEnabled ? longDataFilename : null,
                    outputEnabled,
                    MaxSamplesPerBlock,
                    settings.NumTraces,
                    settings.NumBlocksPerTrace,
                    20000.0,
                    settings.DurationTotalMilliseconds,
                    settings.DaqVoltageRange_V,
                    preAmpGain,
                    conversionFactor,
                    settings.ActiveChannels_cpy,
                    sessionStartTime);

                // A non-null message from the FIFO aborts the start before any thread is created.
                if (errMsg != null)
                {
                    return errMsg;
                }

                // A start after a stop always begins at trace 0, and -1 marks that no trace has
                // been completed yet.
                initialTraceNumber = 0;
                lastTraceNumber = -1;
            }

            // Runs after ssLock is released, so the acquisition thread's own ssLock sections do
            // not wait on this method.
            StartDataAcq();

            return null; // success
        }

        /// <summary>
        /// Reopens the amplifier from the config file, arms callback acquisition and calibrates
        /// once per node. It then applies the filter and gain settings and reads back the input
        /// range the amplifier reports, throwing if the amplifier cannot be initialized from the
        /// file.
        /// </summary>
        private void InitializeTecellaAmplifier(AcquireMed64R3DataSettings settings, string ampConfigFilePath)
        {
            AmadeusAmplifier.API.TecellaDebug();
            bool bRetVal = AmadeusAmplifier.API.TecellaInitializeUsingFile(ampConfigFilePath);
            if (!bRetVal)
            {
                throw ZenbeLor.Tools.Diagnostics.PDebug.Ex(this, "TecellaInitializeUsingFile error");
            }

            API.AcquireWithCallbackSetup();

            if (!HaveRunTecellaAmpCalibration)
            {
                RunAmplifierCalibration();
                HaveRunTecellaAmpCalibration = true;
            }

            // retrieve the amp's electrode voltage range 
            double maxInputVoltageRange_V = 0;

            lock (ssLock)
            {
                API.SetHighCutFilter(settings.HighCutFilter_Hz);
                API.SetLowCutFilter(settings.LowCutFilter_Hz);
                API.SetGain(settings.Gain);
                maxInputVoltageRange_V = API.GetMaxInputVoltageRange();
                // Stored in microvolts; for example, 0.004 V becomes 4000 µV, and InitFromStop
                // turns it back into volts.
                settings.ElectrodeVoltageRange_uV = maxInputVoltageRange_V * 1000000.0;
            }
        }

        /// <summary>
        /// At 20000 samples per second, 10000 samples is 500 ms, the same length as minDelay_ms,
        /// which is used to count blocks per trace.
        /// </summary>
        private int MaxSamplesPerBlock
        {
            get
            {
                return 10000;
            }
        }

        /// <summary>
        /// Resumes at the trace after the last completed one and reuses the FIFO and file that are
        /// still open. The amplifier must be reinitialized because the acquisition thread finalized
        /// it on exit.
        /// </summary>
        private void InitFromPause()
        {
            initialTraceNumber = lastTraceNumber + 1;

            InitializeTecellaAmplifier(settings, ampConfigFilePath);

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

        /// <summary>
        /// Order matters: the acquisition thread must end before the FIFO closes, and downstream
        /// nodes receive the stop packet before the workflow files are written.
        /// </summary>
        protected override void CleanupOnStop()
        {
            // Stop the conversion to unlock the data file.
            StopDataAcq();

            // Close data file
            fbFifo.Close();

            // Pass the stop packet to other modules
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.StopPacket));

            // If the output was enabled, write the .moflo file.
            lock (protocol.settings)
            {
                // The acquisition workflow is written whenever the protocol has output enabled.
                // The analysis workflow and hash file also need storage enabled on this node, and
                // the hash is skipped when the protocol's DoNotSaveHash is set.
                if (protocol.settings.OutputEnabled)
                {
                    string path = ZenbeLor.Mobius.Logic.Tools.StringAids.GenerateFileName(longDataFilename, protocol.settings.WorkflowBaseName,
                        null, null, null, null, "acquisition", null, "moflo");

                    protocol.SaveToFile(path);

                    // Write the analysis workflow file
                    string analysisPath = ZenbeLor.Mobius.Logic.Tools.StringAids.GenerateFileName(longDataFilename,
                        protocol.settings.WorkflowBaseName, null, null, null, "1", "analysis", null,
                        "moflo");

                    if (settings.EnableStorageAcquireNode)
                        protocol.SaveAnalysisWorkflow(longDataFilename, settings.ActiveChannels_cpy, settings.NumTraces,
                            settings.DurationTotalMilliseconds, analysisPath);

                    if (settings.EnableStorageAcquireNode && !protocol.DoNotSaveHash)
                    {
                        FileHashing.SaveHashCodeFile(longDataFilename);
                    }
                }
            }
        }

        /// <summary>
        /// Same shutdown as a stop, but it sends an exit packet and writes no workflow files.
        /// </summary>
        protected override void CleanupOnExit()
        {
            // Stop the conversion to unlock the data file.
            StopDataAcq();

            // Close data file
            fbFifo.Close();

            // Pass the stop packet to other modules
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.ExitPacket));
        }

        /// <summary>
        /// Creates a new acquisition thread for each start or resume. daqActive is set before Start
        /// so that AsyncMainLoop does not find it false and exit before the thread has run.
        /// </summary>
        private void StartDataAcq()
        {
            asyncDataAcqThread = new Thread(new ThreadStart(DataAcqEntryPointR2));
            asyncDataAcqThread.Priority = ThreadPriority.AboveNormal;
            daqActive = true;
            asyncDataAcqThread.Start();

            // Make sure the thread is up
            while (!asyncDataAcqThread.IsAlive && (asyncDataAcqThread.ThreadState & System.Threading.ThreadState.Stopped) == 0)
            {
                // Polls every 100 ms until the thread is running or has already finished.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Requests a stop through DaqMode and blocks until the acquisition thread exits, returning
        /// at once if no thread was ever created. When the base flags say Pause, the thread first
        /// finishes its current trace.
        /// </summary>
        private void StopDataAcq()
        {
            // Signal that the acquisition is to be stopped.
            DaqMode = DaqModeEnum.Stop;

            while (asyncDataAcqThread != null && asyncDataAcqThread.IsAlive)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Takes one block from the FIFO, wraps it with timing and trace metadata into a packet for
        /// downstream nodes and records its position for MarkPhase. It then updates the packet-side
        /// counters and requests a stop after the last block of the last trace; missing or empty
        /// blocks are ignored.
        /// </summary>
        private void ProcessOneBlock()
        {
            NativeDataFileBlock block = fbFifo.ReadBlock();
            if (block == null || block.NumSamples == 0)
            {
                return;
            }

            // 0.05 ms per sample at 20000 samples per second; for example, 10000 samples give 500
            // ms.
            double blockDurationMs = block.NumSamples * 0.05;

            DateTime startTime = sessionStartTime;
            int nTraces;
            int nBlocksPerTrace;
            lock (ssLock)
            {
                nTraces = settings.NumTraces;
                nBlocksPerTrace = settings.NumBlocksPerTrace;
            }

            // Nominal trace length, which takes every block to be as long as this one; for
            // example, 3 blocks of 500 ms give 1500 ms.
            double traceDurationMs = nBlocksPerTrace * blockDurationMs;

            double preAmpGain = 0.0;
            if (settings.PreAmpGain == true)
                preAmpGain = Magic.AmadeusAmp.PreAmpGain;
            else
                preAmpGain = 1;

            DataBlockInfo dbi = new DataBlockInfo(
                block.BlockNumber,
                block.TraceNumber,
                nTraces - 1, // last trace number
                shortDataFilename,
                startTime,
                block.BlockStartOffset,
                block.TraceStartOffset,
                block.IsLastBlockOfTrace,
                block.IsFirstBlockOfTrace,
                DataBlockInfo.BlockType.ForwardNew,
                settings.ActiveChannels_cpy,
                20000.0,
                blockDurationMs,
                settings.DurationTotalMilliseconds,
                block.StimulationLoop,
                block.StimulationStep,
                nTraces,
                nBlocksPerTrace,
                traceDurationMs,
                AmplifierTypes.amadeus,
                preAmpGain,
                conversionFactor
                );

            // Compute the sample times
            double sampleIntervalMs = 0.05;
            // Times within the trace are the block offset plus 0.05 ms per sample; for example, an
            // offset of 500 ms gives 500, 500.05, 500.1 and so on.
            double[] sampleTimes_ms = new double[block.NumSamples];
            double t0 = block.BlockStartOffset.TotalMilliseconds;
            for (int i = 0; i < block.NumSamples; ++i)
            {
                sampleTimes_ms[i] = (i * sampleIntervalMs) + t0;
            }

            // Create the packet
            TypeMed64Data packet = new TypeMed64Data(sampleTimes_ms, block.Data, settings.DaqVoltageRange_V, dbi);

            //save current trace info for use in MarkPhase
            this.currentTraceStartTime_ms = block.BlockStartOffset.TotalMilliseconds +
                                            block.TraceStartOffset.TotalMilliseconds;
            this.currentBlock = block.BlockNumber;
            this.currentTrace = block.TraceNumber;
            this.currentTraceDuration_ms = dbi.TraceDuration_ms;

            // Pass it on to the next module ...
            FirePacketReady(new DataPacketEventArgs(packet));

            lock (lockDisplay)
            {
                outNumTrace = block.TraceNumber;
                // On each trace's first block the counter restarts at the full per-trace sample
                // count, then this block's samples are subtracted.
                if (block.IsFirstBlockOfTrace)
                {
                    outNumRemainingPoints = nTotalPoints;
                }

                outNumRemainingPoints -= block.NumSamples;
            }

            iNodeUi.UpdateDisplay();

            // The last block of the final trace ends the run through the base class's stop
            // request.
            if ((settings.NumTraces - 1 == block.TraceNumber) && (block.IsLastBlockOfTrace))
            {
                RequestStop();
            }
        }

        /// <summary>
        /// Drains the FIFO one block per pass and sleeps 100 ms when the acquisition thread is
        /// active but nothing is queued. It also turns Pause, Stop or Exit into DaqMode Stop for
        /// the acquisition thread, and it ends only once daqActive is false and every queued block
        /// has been processed.
        /// </summary>
        protected override void AsyncMainLoop()
        {
            while (daqActive || fbFifo.HasBlockReady) // keep going until display is through too
            {
                // Process a block, if possible
                if (fbFifo.HasBlockReady)
                {
                    ProcessOneBlock();
                }

                // Sleep for a while if DAQ is active but the FIFO is empty.
                if ((daqActive && !fbFifo.HasBlockReady))
                {
                    Thread.Sleep(100);
                }

                // Watch for Pause, Stop, or Exit from main thread
                switch (AsyncExecFlags)
                {
                    case AsyncExecFlagsEnum.Pause:
                    case AsyncExecFlagsEnum.Stop:
                    case AsyncExecFlagsEnum.Exit:
                        // Set again on every pass while the flag persists; the acquisition thread
                        // decides whether this means finishing the trace (Pause) or aborting.
                        DaqMode = DaqModeEnum.Stop; // signal that we want to stop...
                        break;
                }

            } // end while
        }

        #endregion // AdoPtable

        /// <summary>
        /// -1 for both means no enabled stimulation step.
        /// </summary>
        private void ResetStimIndex()
        {
            stimLoopIndex = -1;
            stimStepIndex = -1;
        }

        /// <summary>
        /// Maps a trace number to a stimulation loop and step by cycling through the enabled slots
        /// among the eight step slots, in slot order, and returns false with both indices -1 when
        /// no slot is enabled. For example, with slots 1, 4 and 6 enabled, trace 4 gives loop 4/3 =
        /// 1 and countdown 4%3 = 1; slot 1 takes the countdown to 0 and slot 4 to -1, so step 4 is
        /// chosen.
        /// </summary>
        private bool AdvanceIndices(AcquireMed64R3DataSettings snapshotSettings, int traceNumber, out int stimStepIndex,
            out int stimLoopIndex)
        {
            // call once per trace
            // no need to lock since on the aync thread and read only

            // first, determine number of stim steps
            int nStimSteps = 0; // number of enabled stim steps
            for (int i = 0; i < 8; i++)
            {
                if (snapshotSettings.stimulationSettings.GetStimStep_ref(i).Enabled)
                    nStimSteps++;
            }

            if (nStimSteps == 0)
            {
                stimStepIndex = -1;
                stimLoopIndex = -1;
                return false;
            }

            stimLoopIndex = traceNumber / nStimSteps; // all stim steps are done nStimSteps times
            // for each trace, stim loops are repeated nStimSteps times.
            // for example: 3 stim steps
            // trace 0 - loop 0, step 0  
            // trace 1 - loop 0, step 1
            // trace 2 - loop 0, step 2
            // trace 3 - loop 1, step 0
            // trace 4 - loop 1, step 1
            // trace 5 - loop 1, step 2

            int countDown = traceNumber % nStimSteps;
            for (int i = 0; i < 8; i++)
            {
                if (snapshotSettings.stimulationSettings.GetStimStep_ref(i).Enabled)
                {
                    countDown--; // range -1 to nStimSteps -1
                    if (countDown < 0)
                    {
                        stimStepIndex = i;
                        return true;
                    }
                }
            }

            // Reached only if the two passes over the slots see different enabled counts.
            System.Diagnostics.Debug.Assert(false,
                "Logic Error - this method should have returned before the for loop ended");
            stimStepIndex = -1;
            return false;
        }

        /// <summary>
        /// For each trace from initialTraceNumber, sets up stimulation, starts the amplifier and
        /// writes one FIFO block per newly seen callback until the trace's block count is exceeded.
        /// It then stops the amplifier and waits until the next scheduled trace start. On leaving,
        /// it clears daqActive, raises StopExecuted, turns the stimulators off and finalizes the
        /// amplifier.
        /// </summary>
        private void DataAcqEntryPointR2()
        {
            Console.WriteLine("Entering DataAcqEntryPointR2");
            daqActive = true;

            lock (lockDisplay)
            {
                // Samples per trace; for example, 1500 ms / 1000 * 20000 = 30000.
                nTotalPoints = (long) ((settings.DurationTotalMilliseconds) / 1000 * 20000);
            }

            int nSamples = MaxSamplesPerBlock;

            DateTime firstTraceStartTime = DateTime.Now;
            // Local copy of the mode, refreshed from DaqMode at fixed points; the trace loop runs
            // only while it is not Abort.
            DaqModeEnum daqMode = DaqMode;
            bool believeStopPressed = false;

            lock (ssLock)
            {
                // Loopback selects stimulation source 1; otherwise source 0 is used.
                if (settings.LoopBack == true)
                {
                    AmadeusAmplifier.API.SetStimulationSourceAndHolding(1);
                }
                else
                {
                    AmadeusAmplifier.API.SetStimulationSourceAndHolding(0);
                }
            }

            bool firstTrace = true;
            bool stimulationConfigurationChanged = false;

            int numTraces = settings.NumTraces;
            for (int traceNumber = (initialTraceNumber); traceNumber < numTraces && (daqMode != DaqModeEnum.Abort); traceNumber++)
            {
                Console.WriteLine("Begin trace# " + traceNumber);
                // Indices are computed here only while firstTrace is set; later traces get them at
                // the end of the previous iteration. The result also records whether any
                // stimulation step is enabled, and it decides stimulation setup for the whole run.
                if (firstTrace)
                {
                    stimulationConfigurationChanged = AdvanceIndices(settings, traceNumber, out stimStepIndex,
                        out stimLoopIndex);
                }

                bool first = true; // is this the first block?
                bool last = false; // is this the last block?

                StimStep theStep = settings.stimulationSettings.GetStimStep_ref(stimStepIndex);
                // Stimulation is programmed and the 3 s pause taken only once per thread run;
                // firstTrace stays set while no step is returned.
                if (theStep != null)
                {
                    // Only do setup on the first trace or after the post trace interval
                    if (firstTrace)
                    {
                        // Do something only if the post trace interval changed
                        if (stimulationConfigurationChanged)
                        {
                            SetupStimulation(settings, stimStepIndex, stimLoopIndex);
                        }

                        Thread.Sleep(3000);

                        firstTrace = false;
                    }
                }

                lock (lockDisplay)
                {
                    acqNumTrace = traceNumber;
                    acqNumRemainingPoints = nTotalPoints;
                }

                double traceStartTimeMs = 0.0;
                // Trace 0 fixes the real session start and records it in the FIFO; a resumed run
                // keeps the earlier start.
                if (traceNumber == 0) // very first trace
                {
                    sessionStartTime = DateTime.Now;
                    fbFifo.WriteSessionStartTime(sessionStartTime);
                }

                // for the ttl
                TimeSpan elapsed = traceNumber == 0 ? TimeSpan.Zero : DateTime.Now - sessionStartTime;
                // Time since session start, handed to WriteBlock; it is zero for trace 0.
                double elapsedMs = elapsed.TotalMilliseconds;

                // Scheduling origin for this run: the session start for trace 0, otherwise the
                // moment the resumed run's first trace begins.
                if (traceNumber == initialTraceNumber)
                {
                    firstTraceStartTime = traceNumber == 0 ? sessionStartTime : DateTime.Now;
                }

                // Fractional seconds become milliseconds; for example, IntervalEverySeconds 2.25
                // gives 2 s and 250 ms in the TimeSpan.
                int traceIntervalMilliSecondsInt =
                    (int) (1000 * (settings.IntervalEverySeconds - (int) settings.IntervalEverySeconds));
                TimeSpan traceInterval = new TimeSpan(0, settings.IntervalEveryHours, settings.IntervalEveryMinutes,
                    (int) settings.IntervalEverySeconds, traceIntervalMilliSecondsInt);

                int traceDurationMilliSecondsInt = (int) (1000 * ((double) settings.DurationSeconds - (int)settings.DurationSeconds));
                TimeSpan traceDuration = new TimeSpan(0, settings.DurationHours, settings.DurationMinutes,
                    (int) settings.DurationSeconds, traceDurationMilliSecondsInt);

                //computed from above
                int nBlocksPerTrace = (int) Math.Ceiling(traceDuration.TotalMilliseconds / minDelay_ms);

                // Blocks per trace, computed just above, are the duration over 500 ms rounded up;
                // for example, 1200 ms gives 3. If the trace is longer than the interval, the
                // interval is lengthened by the duration so that the next start falls after this
                // trace.
                if (traceDuration > traceInterval)
                {
                    traceInterval += traceDuration; // compute next trace time
                }

                AmadeusAmplifier.API.StartAcquisition();

                // The callback increments blockCount under aLock; it is zeroed for each trace.
                lock (aLock)
                {
                    blockCount = 0;
                }

                int lastReportedBlockCount = 0;
                int currentBlockCount = 0;
                int maxBlockCount = nBlocksPerTrace;
                // Polls every 50 ms, and each time the callback count has grown it writes the
                // matrices currently held as one block. If several callbacks arrive between polls,
                // only the latest matrices are written, once. The trace ends when the count
                // exceeds the expected block count; for example, 3 blocks end after the 4th
                // callback.
                while (AbortRequested == false)
                {
                    {
                        lock (aLock)
                        {
                            currentBlockCount = blockCount;
                        }

                        if (currentBlockCount > maxBlockCount)
                        {
                            // trace is complete
                            break;
                        }

                        if (currentBlockCount > lastReportedBlockCount)
                        {
                            PDebug.Tag(this, "OUTPUT BLOCK: " + currentBlockCount);

                            nSamples = MaxSamplesPerBlock;

                            // Caps the block at the samples left in the trace; for example, 24000
                            // samples give blocks of 10000, 10000 and 4000, with the third flagged
                            // last.
                            int nPoints = (int) ((acqNumRemainingPoints > nSamples)
                                ? nSamples
                                : acqNumRemainingPoints);

                            lock (lockDisplay)
                            {
                                acqNumRemainingPoints -= nPoints;
                            }

                            // is this the last block with data?
                            if (acqNumRemainingPoints <= 0)
                            {
                                last = true;
                            }

                            PDebug.Tag(this, string.Format("Trace: {0}, stimLoopIndex: {1}, stimStepIndex: {2}",
                                traceNumber, stimLoopIndex, stimStepIndex));
                            double daqVoltageRange_V = settings.DaqVoltageRange_V;

                            {
                                lock (matLock)
                                {
                                    // matLock keeps the callback from replacing mat1 and mat2
                                    // while WriteBlock uses them.
                                    fbFifo.WriteBlock(mat1, mat2, nPoints, daqVoltageRange_V,
                                        traceNumber, elapsedMs, traceStartTimeMs, first, last,
                                        settings.NumTraces,
                                        20000.0,
                                        settings.DaqVoltageRange_V,
                                        settings.ActiveChannels_cpy, sessionStartTime, stimLoopIndex, stimStepIndex);
                                }
                                // Only the first written block of a trace is flagged first. The
                                // offset below then advances by nPoints × 0.05 ms, for example 500
                                // ms for 10000 samples.
                                first = false;
                            }

                            // Use next time
                            traceStartTimeMs += nPoints*0.05;
                             
                            daqMode = DaqMode;
                            lastReportedBlockCount = currentBlockCount;
                        }
                        // A stop request is handled once per thread run. Under Pause it raises
                        // StopRequested and lets the trace run to its block count, and the run
                        // ends after that trace; otherwise it latches an abort that ends this loop
                        // at its next check.
                        daqMode = DaqMode;
                        // Check whether acquisition has been stopped
                        if ((believeStopPressed == false) && (daqMode == DaqModeEnum.Stop))
                        {
                            // pauses the acquisition on when the buffer is full and the current block hasn't been read out.
                            if (asyncExecFlags == AsyncExecFlagsEnum.Pause)
                            {
                                FireStopRequested();
                                believeStopPressed = true;
                            }
                            else
                            {
                                // Latch AbortRequested
                                RequestAbort();
                            }
                        }
                        
                    }
                    Thread.Sleep(50);
                }// end while

                PDebug.Tag(this, "End trace# " + traceNumber);
                // Stopped after every trace, whether the trace completed or was aborted.
                AmadeusAmplifier.API.StopAcquisition();

                // Remember the last trace we completed.
                lastTraceNumber = traceNumber;

                daqMode = DaqMode;

                // A stop, the last trace or an abort each end the run without the inter-trace
                // wait.
                if (daqMode == DaqModeEnum.Stop)
                {
                    break;
                }

                if (traceNumber == (settings.NumTraces - 1)) // last trace?
                {
                    break;
                }

                if (AbortRequested == true)
                {
                    break;
                }


                {
                    // Indices for the next trace are computed before the wait so that stimulation
                    // can be reprogrammed during it; the return value is ignored here.
                    int tempTraceNumber = traceNumber + 1; // if traceNumber=2, want index=3, 4, 5 etc.
                    if (tempTraceNumber < numTraces)
                    {
                        AdvanceIndices(settings, tempTraceNumber, out stimStepIndex, out stimLoopIndex);
                    }
                }

                if (stimulationConfigurationChanged)
                {
                    SetupStimulation(settings, stimStepIndex, stimLoopIndex);
                }

                // Wait until it's time to start the next trace...
                int traceInCurrentRun = traceNumber - initialTraceNumber;
                // The next start is measured from the run's first trace, so delays do not add up.
                // For example, with a 2 s interval and a run started at trace 5, the wait after
                // trace 6 ends 4 s after that run began.
                TimeSpan delay = TimeSpan.FromMilliseconds(((double) traceInCurrentRun + 1) * traceInterval.TotalMilliseconds);
                PDebug.Tag(this, "Begin inter-trace interval.");
                // Waits in slices of at most 200 ms so that a stop is seen quickly; DoingInterval
                // stays true for the whole wait.
                while (AbortRequested == false)
                {
                    lock (ssLock)
                    {
                        settings.DoingInterval = true;
                    }

                    if (daqMode == AcquireMed64R3DataNode.DaqModeEnum.Stop)
                    {
                        break;
                    }

                    TimeSpan elapsedTimeSpan = DateTime.Now - firstTraceStartTime;
                    if (elapsedTimeSpan >= delay)
                        break;
                    TimeSpan remainingTimeSpan = delay - elapsedTimeSpan;
                    double remainingMS = remainingTimeSpan.TotalMilliseconds;
                    Thread.Sleep((int) (remainingMS < 200 ? remainingMS : 200));

                    daqMode = DaqMode;
                }

                lock (ssLock)
                {
                    settings.DoingInterval = false;
                }
                PDebug.Tag(this, "End inter-trace interval.");

                 daqMode = DaqMode;
                 if (daqMode == DaqModeEnum.Stop)
                 {
                    break;
                 }
            } // trace number goes here

            // Clearing daqActive lets AsyncMainLoop finish once the FIFO is drained.
            daqActive = false;
            FireStopExecuted();
            PDebug.Tag(this, "Exiting DataAcqEntryPointR2"); 
            
            AmadeusAmplifier.API.TurnStimulatorsOff();
			
            // The amplifier is closed here, so every start or resume reinitializes it from the
            // config file.
            AmadeusAmplifier.API.TecellaFinalizeUsingFile(ampConfigFilePath);

        }

        /// <summary>
        /// Shows a progress box only when a UI is attached, runs the amplifier's gain-change
        /// compensation, then closes the box.
        /// </summary>
        private void RunAmplifierCalibration()
        {
            if (iNodeUi != null)
                iNodeUi.ShowProgressMessageBox("Please wait while the amplifier is calibrated ...\n");
            AmadeusAmplifier.API.TecellaGainChangeCompensations();
            if (iNodeUi != null)
                iNodeUi.CloseProgressMessageBox();
        }

        /// <summary>
        /// Clears the stimuli for all channels and stimulators, then programs stimulators 0 and 1
        /// from the given step and loop.
        /// </summary>
        private void SetupStimulation(AcquireMed64R3DataSettings snapshotSettings, int stimStepIndex, int stimLoopIndex)
        {
            AmadeusAmplifier.API.ClearStimuli(settings.NumChannels,
                settings.stimulationSettings.NumStimulators);

            SetupStimulator(snapshotSettings, 0, stimStepIndex, stimLoopIndex);
            SetupStimulator(snapshotSettings, 1, stimStepIndex, stimLoopIndex);
        }

        /// <summary>
        /// With no wave parameters, the stimulator gets a single zero-amplitude segment of duration
        /// 1.0 and is switched off. Otherwise the waveform is converted to segments and a
        /// repetition count is chosen and split into deltas and reps for SetStimulus.
        /// </summary>
        private void SetupStimulator(AcquireMed64R3DataSettings snapshotSettings, int stimulatorIndex, int stimStepIndex,
            int stimLoopIndex)
        {
            // 1. convert from moflo's internal representation of waveform to an array even of units and an array of amplitudes in volts
            // need to take into account segment type.
            WaveParams theParams = null;
            double[] durations = new double[] {1.0}; // default dummy single segment
            double[] amplitudes_V = new double[] {0.0}; // default dummy single segment
            int nSegments = 1;
            int numReps = 1;
            int numDeltas = 1;
            int[] selectedChannelIndexes =
                snapshotSettings.stimulationSettings.GetStimStep_ref(stimStepIndex).Stimulators_ref[stimulatorIndex]
                    .SelectedTargetChannels;
            theParams =
                snapshotSettings.stimulationSettings.GetStimStep_ref(stimStepIndex)
                    .GetWaveParams(stimLoopIndex, stimulatorIndex);

            if (theParams == null)
            {
                AmadeusAmplifier.API.SetStimulus(stimulatorIndex, numDeltas, numReps, nSegments, durations, amplitudes_V,
                    selectedChannelIndexes);
                // durations, amplitudes = 0
                PDebug.Tag("SetupStimulator: turn off stimulator #" + stimulatorIndex);
                AmadeusAmplifier.API.TurnStimulatorOff(stimulatorIndex);
                return;
            }

            ConvertToTecellaFormat(theParams, out durations, out amplitudes_V, out nSegments);

            // 2. compute deltas and reps
            // 2a. compute continuous reps

            if (snapshotSettings.stimulationSettings.GetStimStep_ref(stimStepIndex).ContinuousOutput == true)
            {
                // Continuous output repeats the pulse for the whole trace; for example, a 1000 ms
                // trace and a 10 ms pulse give 100 repetitions. An exact multiple of 128, such as
                // 256, is reduced by one to 255.
                double pulseDurationMs = snapshotSettings.stimulationSettings.GetStimStep_ref(stimStepIndex)
                    .Stimulators_ref[stimulatorIndex]
                    .WaveParams_cpy.Duration_ms;
                double traceDurationMs = snapshotSettings.DurationTotalMilliseconds;
                numReps = (int) (traceDurationMs/pulseDurationMs); // floor

                if (numReps > 0 && numReps%128 == 0)
                {
                    numReps--;
                }
            }
            else
            {
                numReps = theParams.Repetitions;
            }

            // 2b compute deltas
            ComputeDeltasAndReps(numReps, out numDeltas, out numReps);

            // 3. implement
            AmadeusAmplifier.API.SetStimulus(stimulatorIndex, numDeltas, numReps, nSegments, durations, amplitudes_V,
                selectedChannelIndexes);
        }

        /// <summary>
        /// Splits a repetition target into two factors for the amplifier. Below 127 it returns
        /// deltas 1 and reps equal to the target; otherwise both become ceil(sqrt(target)) capped
        /// at 127, so 300 gives 18 × 18 = 324. Up to 127 × 127 the product is at least the target
        /// and may exceed it.
        /// </summary>
        private void ComputeDeltasAndReps(int target, out int deltas, out int reps)
        {
            deltas = target/127;
            if (deltas == 0)
            {
                deltas = 1;
                reps = target;
                return;
            }
            double r = Math.Sqrt(target);
            r = Math.Ceiling(r);
            reps = (int) r > 127 ? 127 : (int) r;
            deltas = reps;
        }

        /// <summary>
        /// Turns wave segments into parallel duration and amplitude arrays: a constant segment
        /// gives one entry, a pulse gives two halves of its duration at +A then -A, and other
        /// segment types are skipped. Amplitudes are taken from Amplitude_uA as they stand. For
        /// example, const 2 ms at 5 and pulse 1 ms at 10 give durations [2, 0.5, 0.5] and
        /// amplitudes [5, 10, -10].
        /// </summary>
        private void ConvertToTecellaFormat(WaveParams waveParams, out double[] durations, out double[] amplitudes_V,
            out int nSegments)
        {
            // Missing or empty segments give the same single dummy segment as the defaults in
            // SetupStimulator.
            if (waveParams == null || waveParams.Segments == null || waveParams.Segments.Length == 0)
            {
                durations = new double[1];
                amplitudes_V = new double[1];
                durations[0] = 1.0;
                amplitudes_V[0] = 0.0;
                nSegments = 1;
                return;
            }

            nSegments = 0;
            foreach (WaveSegment segment in waveParams.Segments)
            {
                if (segment.Type == WaveSegment.SegmentType.Const)
                    nSegments += 1;
                else if (segment.Type == WaveSegment.SegmentType.Pulse)
                    nSegments += 2;
            }

            durations = new double[nSegments];
            amplitudes_V = new double[nSegments];
            int i = 0;

            foreach (WaveSegment segment in waveParams.Segments)
            {
                if (segment.Type == WaveSegment.SegmentType.Const)
                {
                    durations[i] = segment.Duration_ms;
                    amplitudes_V[i] = segment.Amplitude_uA;
                    i++;
                }
                else if (segment.Type == WaveSegment.SegmentType.Pulse)
                {
                    durations[i] = segment.Duration_ms/2.0;
                    amplitudes_V[i] = segment.Amplitude_uA;
                    i++;
                    durations[i] = segment.Duration_ms/2.0;
                    amplitudes_V[i] = -segment.Amplitude_uA;
                    i++;
                }
            }
        }

        /// <summary>
        /// Stores the latest two matrices under matLock, beeps when the heartbeat is on during a
        /// recording, and increments blockCount under aLock; the acquisition thread polls that
        /// count to detect each new block.
        /// </summary>
        public void StoreAcquiredData(double[,] m1, double[,] m2)
        {
            lock (matLock)
            {
                mat1 = m1;
                mat2 = m2;
            }

            Console.WriteLine($"\tCallback: Block Count = {blockCount}");
            if (settings.MobiusHeartBeat && recordingOn)
            {
                Console.Beep();
            }

            lock (aLock)
            {
                blockCount++;
            }
        }

        #region Serialize To/From Streams/XmlNodes

        /// <summary>
        /// Reads and writes of settings here take ssLock, like the other settings accesses.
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

        #endregion // Serialize

        /// <summary>
        /// Records a phase marker, in seconds, for the latest processed block. The marker falls at
        /// the trace end if the trace is shorter than 500 ms, otherwise 550 ms after the block's
        /// start time. For example, a start of 1000 ms gives 1.2 s with a 200 ms trace and 1.55 s
        /// with a 2000 ms trace.
        /// </summary>
        public override void MarkPhase(string phaseName)
        {
            lock (ssLock)
            {
                var markTime_s = this.currentTraceDuration_ms < minDelay_ms
                    ? (0.0 + this.currentTraceStartTime_ms + this.currentTraceDuration_ms)/1000.00
                    : (0.0 + this.currentTraceStartTime_ms + 550)/1000.00;

                ZenbeLor.Mobius.Logic.PhaseMarkers.PhaseMarker phaseMarker =
                    new ZenbeLor.Mobius.Logic.PhaseMarkers.PhaseMarker(markTime_s, this.currentBlock, this.currentTrace,
                        phaseName);
                protocol.PhaseMarkersList.Insert(phaseMarker);
            }
        }

        #region Private

        /// <summary>
        /// Guards blockCount, which the callback writes and the acquisition thread reads.
        /// </summary>
        public object aLock = new object();

        /// <summary>
        /// Guards mat1 and mat2, the latest matrices from the callback.
        /// </summary>
        public object matLock = new object();
        private AmadeusAmplifier.FuncPass2Matrix del = null;

        private int blockCount;

        private double[,] mat1;

        private double[,] mat2;

        #endregion

        /// <summary>
        /// Abort is the default value; Stop is the request the acquisition thread polls for.
        /// </summary>
        private enum DaqModeEnum
        {
            Abort = 0,
            Stop = 1,
            Continuous = 2,
            SingleStep = 3,
        }
	}
}
