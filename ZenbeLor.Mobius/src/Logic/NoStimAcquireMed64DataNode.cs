/*
 * Runs a two-thread recording pipeline for 64 channels on two DAQmx devices. A start or step call
 * checks the settings, opens a file-backed FIFO and launches an acquisition thread. That thread
 * reads each trace in blocks, writes them to the FIFO and waits out the interval between traces.
 * Meanwhile the producer loop takes blocks from the FIFO, adds time axes and fires them as
 * packets. The threads share the FIFO, the volatile daqActive flag and DaqMode, which the
 * controlling side sets to Stop to end acquisition; a resume after pause continues from the trace
 * after lastTraceNumber.
 */
using System;
using System.IO;
using System.Threading;
using System.Media;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using NationalInstruments.DAQmx;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Mobius;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>Produces Med64 data packets (stimulation disabled)</summary>
    public class NoStimAcquireMed64DataNode : BaseAsyncProducerNode
	{
        #region Fields

        /// <summary>
        /// Every access to settings and snapshotSettings in this class happens under this lock;
        /// Monitor is re-entrant, so InitFromStop can call SetLowCutFilter while already holding
        /// it.
        /// </summary>
        public object ssLock = new object(); // protects snapshotSettings

        /// <summary>
        /// Live settings, edited outside the run and always read under ssLock; the acquisition
        /// thread works from a clone taken in StartDataAcq, so edits during a run do not change its
        /// trace count, duration, interval or range.
        /// </summary>
        public NoStimAcquireMed64DataSettings settings = new NoStimAcquireMed64DataSettings();

        /// <summary>
        /// Guards daqMode only; all access goes through the DaqMode property so the acquisition
        /// thread and the controlling thread see one consistent value.
        /// </summary>
        public object polling = new object(); // protects daqMode

        // Stores a snapshot of the Node settings since the last Node execution
        // was triggered so that any display changes that occur while executing
        // will not affect the analysis.  Declare as a NoStimAcquireMed64DataSettings type to keep it housekeeping simple.
        private NoStimAcquireMed64DataSettings snapshotSettings;

        /// <summary>
        /// Replaced by each StartDataAcq; StopDataAcq polls it until it has ended, and returns at
        /// once while it is still null.
        /// </summary>
        private Thread asyncDataAcqThread;

        // Protect with 'polling' lock.
        // Used to control the DAQ threads
        private enum DaqModeEnum
        {
            Abort,  // = Forced (immediate) stop (hit abort in the middle of an interval)
            /// <summary>
            /// Stop ends the acquisition loop after the current block or interval step, Continuous
            /// runs every trace with intervals, and SingleStep ends after one trace.
            /// </summary>
            Stop,
            Continuous,
            SingleStep,
        }

        private DaqModeEnum daqMode;

        private EventHandler stopRequestedHandler;
        private EventHandler stopExecutedHandler;

        /// <summary>
        /// Raised from the acquisition thread when DaqMode becomes Stop during a trace while the
        /// base flags ask for a pause, at most once per acquisition run; the Synchronized accessors
        /// lock on this instance while adding or removing.
        /// </summary>
        public event EventHandler StopRequested
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                stopRequestedHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                stopRequestedHandler -= value;
            }
        }

        /// <summary>
        /// Raised at the very end of DataAcqEntryPoint, after the tasks are disposed and daqActive
        /// is cleared; a non-DAQ exception escaping the thread skips it.
        /// </summary>
        public event EventHandler StopExecuted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                stopExecutedHandler += value; 
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                stopExecutedHandler -= value;
            }
        }
        
        /// <summary>
        /// Hand-off buffer between the threads: the acquisition thread calls WriteBlock and
        /// WriteSessionStartTime, the producer loop calls HasBlockReady, ReadBlock and Clear.
        /// Opened in InitFromStop, closed on stop and exit, and left open across a pause.
        /// </summary>
        private FileBasedFifo fbFifo;
        /// <summary>
        /// The short name, without base directory, goes into every DataBlockInfo; the long name,
        /// under the protocol's BaseDirectory, opens the FIFO and names the saved workflows. Both
        /// come from the same session start time and settings.Filename.
        /// </summary>
        private string shortDataFilename = String.Empty;
        private string longDataFilename = String.Empty;

        private object lockDisplay = new object(); // protects display items below

        private DateTime sessionStartTime;

        /// <summary>
        /// The acq counters are written by the acquisition thread and the out counters by the
        /// producer loop, all under lockDisplay, and the UI reads each through its matching
        /// property.
        /// </summary>
        private long acqNumRemainingPoints;
        private int acqNumTrace;

        private long outNumRemainingPoints;
        private int outNumTrace;

        /// <summary>
        /// Samples per channel in one trace, computed at the start of every acquisition run from
        /// the snapshot duration; it seeds both remaining-point counters at each trace start.
        /// </summary>
        private long nTotalPoints;
        /// <summary>
        /// First trace index of the current run: 0 after a start from stop, lastTraceNumber + 1
        /// after a resume from pause.
        /// </summary>
        private int initialTraceNumber;


        private TimeSpan sleepCorrection = TimeSpan.Zero;

        /// <summary>
        /// Set true when the acquisition thread begins and false when it finishes; volatile so the
        /// producer loop, which drains the FIFO while this is true or blocks remain, sees the
        /// change without a lock.
        /// </summary>
        private volatile bool daqActive = false;

        /// <summary>0-based number of the last trace completely acquired.  
        /// Remains -1 if not even one trace acquired.</summary>
        private int lastTraceNumber = -1;

        // position of the block most recently sent, used to place phase markers
        private double currentTraceStartTime_ms;
        /// <summary>
        /// Written by ProcessOneBlock for every block sent and read by MarkPhase to place a marker.
        /// </summary>
        private int currentBlock;
        private int currentTrace;
        private double currentTraceDuration_ms;

        /// <summary>
        /// Limits checked in InitFromStop; minDelay_ms is also the trace-duration threshold in
        /// MarkPhase.
        /// </summary>
        private const double    minDuration_ms  = 10;
        private const double    minDelay_ms     = 500;
        /// <summary>
        /// Size of the channel selection checked in InitFromStop; the input tasks create 32
        /// differential channels on each of the two devices.
        /// </summary>
        private const int       nChannels       = 64;
        private Daq daq = new Daq();
        
        #endregion

        #region Constructors

        public NoStimAcquireMed64DataNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            // The FIFO object lives as long as the node; each recording session opens it anew in
            // InitFromStop.
            fbFifo = new FileBasedFifo();
            CreateAsyncThread();
        }

        #endregion


        /// <summary>
        /// Pushes settings.LowCutFilter_Hz to the Daq object under ssLock; InitFromStop calls this
        /// on every start so the latest value is applied.
        /// </summary>
        public void SetLowCutFilter()
        {
            Monitor.Enter(ssLock);
            try
            {
                daq.SetLowCutFilter(settings.LowCutFilter_Hz);
            }
            finally
            {
                Monitor.Exit(ssLock);
            }
        }
        #region local properties

        /// <summary>
        /// Every read and write of daqMode passes through this lock; the acquisition thread copies
        /// it into a local at fixed points and acts on that copy.
        /// </summary>
        private DaqModeEnum DaqMode
        {
            // critical for this to be threadsafe.
            get
            {
                DaqModeEnum temp;
                Monitor.Enter(polling);
                try
                {
                    temp = daqMode;
                }
                finally
                {
                    Monitor.Exit(polling);
                }
                return temp;
            }

            set
            {
                Monitor.Enter(polling);
                try
                {
                    daqMode = value;
                }
                finally
                {
                    Monitor.Exit(polling);
                }
            }
        }
    

        /// <summary>
        /// Handlers run on the calling thread, which for both events is the acquisition thread.
        /// </summary>
        private void FireStopRequested()
        {
            if (stopRequestedHandler != null)
                stopRequestedHandler(this, EventArgs.Empty);
        }

        private void FireStopExecuted()
        {
            if (stopExecutedHandler != null)
                stopExecutedHandler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Remaining samples of the trace being acquired; runs from nTotalPoints down to 0 or below
        /// within each trace.
        /// </summary>
        public long AcqNumRemainingPoints
        {
            get
            {
                long temp;
                Monitor.Enter(lockDisplay);
                try
                {
                    temp = acqNumRemainingPoints;
                }
                finally
                {
                    Monitor.Exit(lockDisplay);
                }
                return temp;
            }
        }

        public int AcqNumTrace
        {
            get
            {
                int temp;
                Monitor.Enter(lockDisplay);
                try
                {
                    temp = acqNumTrace;
                }
                finally
                {
                    Monitor.Exit(lockDisplay);
                }
                return temp;
            }
        }

        /// <summary>
        /// Remaining samples of the trace being sent on; lags AcqNumRemainingPoints by whatever
        /// blocks are still buffered in the FIFO.
        /// </summary>
        public long OutNumRemainingPoints
        {
            get
            {
                long temp;
                Monitor.Enter(lockDisplay);
                try
                {
                    temp = outNumRemainingPoints;
                }
                finally
                {
                    Monitor.Exit(lockDisplay);
                }
                return temp;
            }
        }

        public int OutNumTrace
        {
            get
            {
                int temp;
                Monitor.Enter(lockDisplay);
                try
                {
                    temp = outNumTrace;
                }
                finally
                {
                    Monitor.Exit(lockDisplay);
                }
                return temp;
            }
        }


        /// <summary>Size of working array.  Larger sizes may result in DAQ buffer overflow on slower computers.
        /// Smaller sizes lead to more block-to-block disk writes.</summary>
        private int MaxSamplesPerChannel
        {
            // At 20000 samples per second, 10000 samples per channel is 500 ms per block, so a
            // 2500 ms trace arrives as 5 blocks.
            get { return 10000; }
        }
        
        #endregion

        #region Methods overriding the BaseAsyncProducerNode interface

        /// <summary>Starts acquisition in single step mode from the stopped state.</summary>
        public override string InitOnStepFwdFromStop()
        {
            // The mode is set before InitFromStop starts the thread, because the thread reads
            // DaqMode as soon as it begins.
            DaqMode = DaqModeEnum.SingleStep;
            return this.InitFromStop();
        }

        public override string InitOnRecordFromStop()
        {
            // Record and Start both run continuously; whether data is written to disk is decided
            // inside InitFromStop from the protocol's OutputEnabled.
            DaqMode = DaqModeEnum.Continuous;
            return this.InitFromStop();
        }

        public override string InitOnStartFromStop()
        {
            DaqMode = DaqModeEnum.Continuous;
            return this.InitFromStop();
        }


        /// <summary>Initializes state common to all modes of 'start'.</summary>
        /// <returns>Error message, or null on success</returns>
        private string InitFromStop()
        {
            string msg;
            // Cards are probed only while not yet known to be present; any non-null message from
            // CheckForDaqCards ends the start there.
            if (!daq.DaqCardsPresent)
            {
                msg = daq.CheckForDaqCards();
                if (msg != null)
                    return msg;
            }

            //enter the critical section
            Monitor.Enter(ssLock);
            // A return inside this try still releases ssLock in the finally; on any check failure
            // no FIFO is opened and no thread is started.
            try
            {
                // check that something is acquired
                bool aChannelIsOn = false;
                // At least one of the 64 entries must be true; all false returns "No channels
                // selected".
                bool[] activeChannels = settings.ActiveChannels_cpy;
                for (int i = 0; i < NoStimAcquireMed64DataNode.nChannels; i++)
                {
                    if (activeChannels[i])
                    {
                        aChannelIsOn = true;
                        break;
                    }
                }
                if (!aChannelIsOn)
                    return "No channels selected";

                // check other settings
                if (settings.DurationTotalMilliseconds < minDuration_ms)
                    return "Trace duration is less than " + minDuration_ms + " ms";
                // Interval rules apply only to multi-trace runs. With NumTraces 3, a 400 ms
                // interval fails the 500 ms minimum, and a 1000 ms interval with a 1000 ms
                // duration fails because the interval must strictly exceed the duration.
                if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds < minDelay_ms)
                    return "Trace interval must be greater than or equal to " + minDelay_ms + " ms";
                if (settings.NumTraces > 1 && settings.IntervalTotalMilliseconds <= settings.DurationTotalMilliseconds)
                    return "Trace interval must be greater than the trace duration";

                //get the latest low cutoff filter setting                
                SetLowCutFilter();

                // Data goes to disk only when the protocol's OutputEnabled and this node's
                // EnableStorageAcquireNode are both true; otherwise the FIFO is opened with a null
                // file name.
                bool doOutput;
                Monitor.Enter(protocol.settings);
                try
                {
                    doOutput = protocol.settings.OutputEnabled;
                }
                finally
                {
                    Monitor.Exit(protocol.settings);
                }


                if (doOutput && !settings.EnableStorageAcquireNode)
                    doOutput = false;

                // Provisional start time for the file names and the FIFO header; the acquisition
                // thread replaces it when trace 0 actually begins.
                sessionStartTime = DateTime.Now;
                // protocol.settings stays locked while both names are built, since the long name
                // reads BaseDirectory.
                Monitor.Enter(protocol.settings);
                try
                {
                    shortDataFilename = StringAids.GenerateDataFileName(String.Empty,
                                        this.sessionStartTime, settings.Filename, "modat");
                    longDataFilename = StringAids.GenerateDataFileName(protocol.settings.BaseDirectory,
                                        this.sessionStartTime, settings.Filename, "modat");
                }
                finally
                {
                    Monitor.Exit(protocol.settings);
                }


                //start DAQ
                double conversionFactor = 1000;    // v -> mV
                // The scale is the voltage range divided by 32767, so a 4 V range gives about
                // 0.000122; conversionFactor turns volts into millivolts.
                double scalingFactor = settings.DaqVoltageRange_V / 32767;
                // The fixed rate 20000.0 matches the sample clock in DataAcqEntryPoint and the
                // 1000/20000 ms-per-sample step used for offsets and x values elsewhere in this
                // class.
                msg = fbFifo.Open(doOutput ? longDataFilename : null, doOutput,
                                    MaxSamplesPerChannel, 
                                    settings.NumTraces, settings.NumBlocksPerTrace,
                                    20000.0,
                                    settings.DurationTotalMilliseconds,
                                    settings.DaqVoltageRange_V, conversionFactor, scalingFactor,
                                    settings.ActiveChannels_cpy,
                                    this.sessionStartTime);

                if (msg != null) return msg;

                // A fresh session starts at trace 0 with no completed trace.
                initialTraceNumber = 0;
                lastTraceNumber = -1;
            }
            finally
            {
                Monitor.Exit(ssLock);
            }
            // Reached only after every check passed and the FIFO opened; StartDataAcq then clones
            // the settings again for the thread.
            StartDataAcq();

            return null;
        }

        private void InitFromPause()
        {
            // Resumes after the last trace that finished before the pause: with traces 0 and 1
            // complete, lastTraceNumber is 1 and acquisition restarts at trace 2, reusing the FIFO
            // and file names from the original start.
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
            // A pause only ends the acquisition thread; the FIFO stays open, so later traces go
            // into the same session.
            StopDataAcq();
        }
        
        /// <summary>Stops acquisition, closes the fifo and, if output is enabled,
        /// saves the acquisition and analysis workflows</summary>
        protected override void CleanupOnStop()
        {
            // StopDataAcq must return before the FIFO closes, because the acquisition thread
            // writes to it until it ends; the StopPacket is fired only after the close.
            StopDataAcq();
            fbFifo.Close();
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.StopPacket));

            string saveName;
            Monitor.Enter(protocol.settings);
            try
            {
                // Two workflow files are saved with names derived from longDataFilename: the
                // acquisition workflow, and an analysis workflow built from the live channel
                // selection, trace count and duration.
                if (protocol.settings.OutputEnabled)
                {
                    saveName = StringAids.GenerateFileName(longDataFilename, protocol.settings.WorkflowBaseName,
                        null, null, null, null, "acquisition", null, "moflo");
                    protocol.SaveToFile(saveName);

                    saveName = StringAids.GenerateFileName(longDataFilename, 
                        protocol.settings.WorkflowBaseName, null, null, null, "1", "analysis", null, "moflo");
                    protocol.SaveAnalysisWorkflow(longDataFilename, 
                                                settings.ActiveChannels_cpy, settings.NumTraces, 
                                                settings.DurationTotalMilliseconds, saveName);
                }
            }
            finally
            {
                Monitor.Exit(protocol.settings);
            }
        }

        protected override void CleanupOnExit()
        {
            // Same order as CleanupOnStop, but fires an ExitPacket and saves no workflows.
            StopDataAcq();
            fbFifo.Close();
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.ExitPacket));
        }

        #endregion

        /// <summary>Takes a snapshot of the settings and starts the data acquisition thread.</summary>
        private void StartDataAcq()
        {
            Monitor.Enter(ssLock);
            try
            {
                // The thread reads trace count, duration, interval, range and channels from this
                // clone, so later edits to settings do not reach the running acquisition.
                snapshotSettings = (NoStimAcquireMed64DataSettings)settings.Clone();
            }
            finally
            {
                Monitor.Exit(ssLock);
            }

            asyncDataAcqThread = new Thread(this.DataAcqEntryPoint);
            // The acquisition thread runs AboveNormal while AsyncMainLoop drops itself to
            // BelowNormal, so reading the DAQ buffers takes precedence over sending packets.
            asyncDataAcqThread.Priority= ThreadPriority.AboveNormal;
            asyncDataAcqThread.Start();
            // Polls every 100 ms until the new thread is alive before returning to the caller.
            while (!asyncDataAcqThread.IsAlive)
                Thread.Sleep(TimeSpan.FromMilliseconds(100));
        }

        /// <summary>Stops the data acquisition and waits for its thread to end</summary>
        private void StopDataAcq()
        {
            // Setting Stop lets the acquisition thread leave after its current block or 200 ms
            // interval step; this call then blocks, polling every 100 ms, until the thread has
            // ended.
            DaqMode = DaqModeEnum.Stop;
            while (asyncDataAcqThread != null && asyncDataAcqThread.IsAlive)
                Thread.Sleep(TimeSpan.FromMilliseconds(100));
        }

        /// <summary>
        /// Takes one block from the FIFO, builds its block info and time axis, fires it as a data
        /// packet, updates the out counters, and requests a stop after the final block of the final
        /// trace. It clones the live settings rather than snapshotSettings, so the packet carries
        /// the channels and duration current at send time.
        /// </summary>
        private void ProcessOneBlock()
        {
            NoStimAcquireMed64DataSettings localSnapshotSettings;
            Monitor.Enter(ssLock);
            try
            {
                localSnapshotSettings = (NoStimAcquireMed64DataSettings)settings.Clone();
            }
            finally
            {
                Monitor.Exit(ssLock);
            }

            // Called only after HasBlockReady was true in AsyncMainLoop.
            NativeDataFileBlock block = fbFifo.ReadBlock();
            // Length of this block at 0.05 ms per sample, e.g. 10000 samples gives 500 ms; it
            // becomes the block info's TraceDuration_ms, which MarkPhase later reads.
            double traceDuration_ms = block.NumSamples * (1000.0 / 20000.0);
            DateTime startAt = sessionStartTime;
            DataBlockInfo blockInfo = new DataBlockInfo(
                                        block.BlockNumber,
                                        block.TraceNumber,
                                        shortDataFilename,
                                        startAt,

                                        block.BlockStartOffset,
                                        block.TraceStartOffset,
                                        block.IsLastBlockOfTrace,
                                        block.IsFirstBlockOfTrace,
                                        DataBlockInfo.BlockType.ForwardNew,
                                        localSnapshotSettings.ActiveChannels_cpy,
                                        20000.0,
                                        traceDuration_ms,
                                        localSnapshotSettings.DurationTotalMilliseconds,
                                        block.StimulationLoop,
                                        block.StimulationStep);


            // find x-axis values
            double dValueTransformed = (1000.0 / 20000.0);
            // Each x value is the block start offset plus 0.05 ms per sample index; with a 500 ms
            // offset the values run 500, 500.05, 500.1 and so on.
            double[] xValues = new double[block.NumSamples];
            double offsetTransformed = block.BlockStartOffset.TotalMilliseconds;
            for (int i = 0; i < block.NumSamples; i++)
            {
                xValues[i] = (double)i * dValueTransformed + offsetTransformed;
            }

            // create the packet
            TypeMed64Data data = new TypeMed64Data(
                                                   xValues,                           
                                                   block.Data ,
                                                   localSnapshotSettings.DaqVoltageRange_V,
                                                   blockInfo);

            // used to position phase markers
            currentTraceStartTime_ms = block.BlockStartOffset.TotalMilliseconds
                                        + block.TraceStartOffset.TotalMilliseconds;
            // Block and trace numbers of the last block sent, kept for MarkPhase.
            currentBlock = block.BlockNumber;
            currentTrace = block.TraceNumber;
            currentTraceDuration_ms = blockInfo.TraceDuration_ms;



            FirePacketReady(new DataPacketEventArgs(data));

            // The out count restarts at nTotalPoints on a trace's first block and drops by each
            // block's size: for 25000 points in blocks of 10000, 10000 and 5000 it reads 15000,
            // 5000, then 0.
            Monitor.Enter(lockDisplay);
            try
            {
                outNumTrace = block.TraceNumber;
                if (block.IsFirstBlockOfTrace)
                    outNumRemainingPoints = this.nTotalPoints;
                outNumRemainingPoints -= block.NumSamples;
            }
            finally
            {
                Monitor.Exit(lockDisplay);
            }
            iNodeUi.UpdateDisplay();


            // Once the last block of trace NumTraces - 1 has been sent, the node requests a stop.
            if ((localSnapshotSettings.NumTraces - 1 == block.TraceNumber) && block.IsLastBlockOfTrace)
            {
                RequestStop();
            }
        }

        /// <summary>
        /// Keeps draining while acquisition is active or blocks remain, so buffered data is still
        /// sent after the acquisition thread has ended.
        /// </summary>
        protected override void AsyncMainLoop()
        {
            // Lower than the AboveNormal acquisition thread, so packet sending yields to DAQ
            // reads.
            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;
            bool abortAsked = false;

            while (daqActive || fbFifo.HasBlockReady) // No worry about racing 
            // since pause happens on messagepump, pushed onto it by user or by controlling function
            // after it ends the DAQ)
            {
                if (fbFifo.HasBlockReady)
                {
                    ProcessOneBlock();
                }
                
                // Sleeps 100 ms only while waiting on an active acquisition; once acquisition is
                // over and blocks remain, the loop runs without sleeping.
                if (daqActive && !fbFifo.HasBlockReady)
                    Thread.Sleep(TimeSpan.FromMilliseconds(100));


                // A pause, stop or exit flag sets DaqMode to Stop, which the acquisition thread
                // notices at its next block or interval step.
                switch (AsyncExecFlags)
                {
                    case AsyncExecFlagsEnum.Pause:
                    case AsyncExecFlagsEnum.Stop:
                    case AsyncExecFlagsEnum.Exit:
                        DaqMode = DaqModeEnum.Stop;
                        break;
                }


                // Asked at most once per call: if acquisition has ended with blocks still
                // buffered, the user may discard them; answering no lets the loop send them all.
                if (!daqActive && fbFifo.HasBlockReady && !abortAsked)
                {
                    if (iNodeUi.YesNoMessageBox("Abort analysis of buffered data?"))
                        fbFifo.Clear();
                    abortAsked = true; // a shade faster than setting to same thing in each pass through loop
                }
            }
        }

        /// <summary>
        /// Acquisition thread body. It configures four DAQmx tasks, then for each trace starts
        /// them, reads blocks until the trace's sample count is reached, writes each block to the
        /// FIFO, stops the tasks and waits for the next interval. DaqMode is polled after each
        /// block and during waits, so a Stop takes effect within one block or 200 ms.
        /// </summary>
        private void DataAcqEntryPoint()
        {
            daqActive = true;

            Monitor.Enter(lockDisplay);
            try
            {
                // For example 2500 ms gives 2.5 × 20000 = 50000 samples per channel per trace; the
                // cast drops any fractional sample.
                this.nTotalPoints = (long)(snapshotSettings.DurationTotalMilliseconds / 1000.0 * 20000.0);
            }
            finally
            {
                Monitor.Exit(lockDisplay);
            }

            int blockLength = this.MaxSamplesPerChannel;

            // The input range is symmetric: a 5 V setting means -5 V to +5 V.
            double daqRange = snapshotSettings.DaqVoltageRange_V;
            double daqAnalogMinimum = -1 * daqRange;
            double daqAnalogMaximum = daqRange;

            daq.SetAnalogOutputGain();

            // Declared outside the try so the finally can dispose them.
            Task aiTask1 = null;
            Task aiTask2 = null;
            Task aoTask1 = null;
            Task aoTask2 = null;

            
            try
            {                
                aiTask1 = new Task("aiTask1");
                aiTask2 = new Task("aiTask2");
                aoTask1 = new Task("aoTask1");
                aoTask2 = new Task("aoTask2");

                // Each device supplies 32 differential inputs in four groups of eight, so the two
                // tasks together cover 64 channels.
                aiTask1.AIChannels.CreateVoltageChannel(
                    "Dev1/ai0:7, Dev1/ai16:23, Dev1/ai32:39, Dev1/ai48:55",
                    "", AITerminalConfiguration.Differential, daqAnalogMinimum, daqAnalogMaximum, AIVoltageUnits.Volts);

                aiTask2.AIChannels.CreateVoltageChannel(
                    "Dev2/ai0:7, Dev2/ai16:23, Dev2/ai32:39, Dev2/ai48:55",
                    "", AITerminalConfiguration.Differential, daqAnalogMinimum, daqAnalogMaximum, AIVoltageUnits.Volts);

                // The outputs only ever receive 10 zero samples per trace.
                aoTask1.AOChannels.CreateVoltageChannel(
                    "Dev1/ao0:1",
                    "", -10, 10, AOVoltageUnits.Volts);

                aoTask2.AOChannels.CreateVoltageChannel(
                    "Dev2/ao0:1",
                    "", -10, 10, AOVoltageUnits.Volts);

                // configure clocks
                aiTask1.Timing.ConfigureSampleClock("",
                    20000.0, 
                    SampleClockActiveEdge.Falling, SampleQuantityMode.ContinuousSamples);

                // The second input task and both output tasks take Dev1's AI sample clock, so
                // every device samples in step with aiTask1, which alone uses its own clock.
                aiTask2.Timing.ConfigureSampleClock(@"/Dev1/ai/SampleClock",
                    20000.0, 
                    SampleClockActiveEdge.Falling, SampleQuantityMode.ContinuousSamples);

                // Finite 10-sample outputs change on the rising edge while inputs sample on the
                // falling edge.
                aoTask1.Timing.ConfigureSampleClock(@"/Dev1/ai/SampleClock",
                    20000.0,
                    SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, 10);

                aoTask2.Timing.ConfigureSampleClock(@"/Dev1/ai/SampleClock",
                    20000.0,
                    SampleClockActiveEdge.Rising, SampleQuantityMode.FiniteSamples, 10);

                // commit in preparation for start
                aiTask1.Control(TaskAction.Verify);
                aiTask2.Control(TaskAction.Verify);
                aoTask1.Control(TaskAction.Verify);
                aoTask2.Control(TaskAction.Verify);



                // These three tasks wait for Dev1's AI start trigger, so they begin when aiTask1
                // starts.
                aiTask2.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger(@"/Dev1/ai/StartTrigger",
                    DigitalEdgeStartTriggerEdge.Rising);

                aoTask1.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger(@"/Dev1/ai/StartTrigger",
                    DigitalEdgeStartTriggerEdge.Rising);

                aoTask2.Triggers.StartTrigger.ConfigureDigitalEdgeTrigger(@"/Dev1/ai/StartTrigger",
                    DigitalEdgeStartTriggerEdge.Rising);


                // Readers return arrays indexed [channel, sample].
                AnalogMultiChannelReader analogInReader1 = new AnalogMultiChannelReader(aiTask1.Stream);
                AnalogMultiChannelReader analogInReader2 = new AnalogMultiChannelReader(aiTask2.Stream);

                AnalogMultiChannelWriter analogOutWriter1 = new AnalogMultiChannelWriter(aoTask1.Stream);
                AnalogMultiChannelWriter analogOutWriter2 = new AnalogMultiChannelWriter(aoTask2.Stream);

                // Reference time from which every interval wait of this run is measured.
                DateTime dtHandshakeSignalledAtLatestAllTraces = DateTime.Now; // here in case the loop doesn't execute
                DaqModeEnum localDaqMode;
                localDaqMode = DaqMode;

                // Keeps StopRequested from firing more than once per run.
                bool signalledStopRequestIllegallyDirectlyToWorkingThread = false;
                // The bound counts NumTraces from initialTraceNumber; the checks after each trace
                // decide where the loop actually ends.
                for (int iTrace = initialTraceNumber; iTrace < initialTraceNumber + snapshotSettings.NumTraces; iTrace++)
                {
                    if (localDaqMode == DaqModeEnum.Abort)
                        break;

                    bool firstBlockOfTrace = true;
                    bool lastBlockOfTrace = false;

                    //initialize analog out to zero
                    double[,] analogOutZero1 = new double[2, 10] ;
                    double[,] analogOutZero2 = new double[2, 10] ;

                    // Zero arrays of 2 channels by 10 samples are loaded before start, so each
                    // finite output task has its samples ready.
                    analogOutWriter1.WriteMultiSample(false, analogOutZero1);
                    analogOutWriter2.WriteMultiSample(false, analogOutZero2);

                    //start DAQ
                    aoTask1.Start();
                    // The triggered tasks start first and wait on Dev1's start trigger; aiTask1
                    // starts last and fires it, so all four begin together.
                    aoTask2.Start();
                    aiTask2.Start();
                    aiTask1.Start();

                    // Both acquisition counters reset at each trace start.
                    Monitor.Enter(lockDisplay);
                    try
                    {
                        acqNumTrace = iTrace;
                        acqNumRemainingPoints = this.nTotalPoints;
                    }
                    finally
                    {
                        Monitor.Exit(lockDisplay);
                    }


                    // offset into trace, by block acquired within that trace, in ms
                    double runningBlockOffset_ms = 0;

                    // Only trace 0 resets the session start time, so a resumed run keeps the
                    // original one.
                    if (iTrace == 0)
                    {
                        // The session start time is taken when the first trace starts and written to the file.
                        this.sessionStartTime = DateTime.Now;
                        fbFifo.WriteSessionStartTime(this.sessionStartTime);
                    }

                    // For later traces the correction is the time since session start: a trace
                    // beginning 10.2 s after trace 0 passes 10200 ms to every WriteBlock of that
                    // trace, while trace 0 passes zero.
                    TimeSpan sleepCorrectionSpan = (iTrace == 0) ?
                                                        TimeSpan.Zero :
                                                        (DateTime.Now - this.sessionStartTime);

                    double sleepCorrection_ms = sleepCorrectionSpan.TotalMilliseconds;

                    // Set once, at the first trace of this run: the session start for a fresh run,
                    // the current time for a resumed one.
                    if (iTrace == initialTraceNumber)
                        dtHandshakeSignalledAtLatestAllTraces = iTrace == 0 ? 
                                                                this.sessionStartTime : DateTime.Now;

                    localDaqMode = DaqMode;
                    // Reads until the trace is complete or the base class reports an abort.
                    while (!lastBlockOfTrace && !AbortRequested)
                    {   
                        // gather and copy to output in one pass
                        int numSamplesActual = (int)((acqNumRemainingPoints > blockLength) ? blockLength : acqNumRemainingPoints);

                        // Each read is the smaller of 10000 and the remaining count, so 50100
                        // points become five reads of 10000 and one of 100; both devices read the
                        // same count and ReadMultiSample waits until that many samples are
                        // available.
                        double[,] analogIn1 = analogInReader1.ReadMultiSample(numSamplesActual);
                        double[,] analogIn2 = analogInReader2.ReadMultiSample(numSamplesActual);

                        Monitor.Enter(lockDisplay);
                        try
                        {
                            acqNumRemainingPoints -= numSamplesActual;
                        }
                        finally
                        {
                            Monitor.Exit(lockDisplay);
                        }
                        // The flag is set before WriteBlock so the final block is written marked
                        // as last of its trace.
                        if (acqNumRemainingPoints <= 0)
                        {
                            lastBlockOfTrace = true;
                        }

                        // Fixed -1 values mark every block as unstimulated.
                        int stimulationLoop = -1; // no stimulation allowed
                        int stimulationStep = -1;

                        fbFifo.WriteBlock(analogIn1, analogIn2, numSamplesActual,
                                            daqRange, iTrace,
                                            sleepCorrection_ms, runningBlockOffset_ms,
                                            firstBlockOfTrace, lastBlockOfTrace,
                                            snapshotSettings.NumTraces,
                                            20000.0,
                                            snapshotSettings.DaqVoltageRange_V,
                                            snapshotSettings.ActiveChannels_cpy,
                                            this.sessionStartTime,
                                            stimulationLoop, stimulationStep);


                        firstBlockOfTrace = false;
                        // Offset in ms within the trace for the next block: 10000 samples add 500
                        // ms.
                        runningBlockOffset_ms += numSamplesActual * (1000.0 / 20000.0);

                        localDaqMode = DaqMode;

                        // In the midst of the interval, the user may ask to break off the data acquisition
                        // so that we can cleanup the task without worrying about sudden termination at 
                        // the next interval.
                        if (!signalledStopRequestIllegallyDirectlyToWorkingThread && 
                            localDaqMode == DaqModeEnum.Stop)
                        {
                            // A Stop while the base class is pausing raises StopRequested once;
                            // any other Stop requests an abort, which ends the block loop.
                            if (asyncExecFlags == AsyncExecFlagsEnum.Pause)
                            {
                                this.FireStopRequested();
                                signalledStopRequestIllegallyDirectlyToWorkingThread = true; 
                            }
                            else
                                RequestAbort();
                        }
                    }

                    // Tasks stop after every trace and restart for the next, so the time between
                    // traces is not recorded.
                    aiTask1.Stop();
                    aiTask2.Stop();
                    aoTask1.Stop();
                    aoTask2.Stop();

                    // several break points built into LOOP as break statement
                    if (iTrace == snapshotSettings.NumTraces - 1 || localDaqMode == DaqModeEnum.Stop)
                        break;

                    // Advances only for a trace that another will follow, so a pause during the
                    // interval resumes at the next trace.
                    this.lastTraceNumber = iTrace;

                    // the delay permitted is from the last time the handshake was signalled.
                    int milli = (int)(1000 * (snapshotSettings.IntervalEverySeconds - (int)snapshotSettings.IntervalEverySeconds));
                    // Fractional seconds become milliseconds, e.g. 2.75 s becomes 2 s and 750 ms.
                    TimeSpan delay = new TimeSpan(0, 
                                                        snapshotSettings.IntervalEveryHours, 
                                                        snapshotSettings.IntervalEveryMinutes,
                                                        (int)snapshotSettings.IntervalEverySeconds, 
                                                        milli);

                    milli = (int)(1000 * (snapshotSettings.DurationSeconds - (int)snapshotSettings.DurationSeconds));
                    TimeSpan duration = new TimeSpan(0, 
                                                        snapshotSettings.DurationHours,
                                                        snapshotSettings.DurationMinutes,
                                                        (int)snapshotSettings.DurationSeconds,
                                                        milli);

                    // When the duration exceeds the interval, the delay becomes their sum: a 1 s
                    // interval and a 2 s duration give 3 s.
                    if (duration > delay)
                        delay += duration;

                    int zeroBasedTrace = iTrace - initialTraceNumber;
                    // Each trace is timed against a multiple of delay from the run's reference,
                    // not from the end of the previous trace, so waits do not add up drift: with a
                    // 5 s delay, the waits after the run's first and second traces end 5 s and 10
                    // s after the reference.
                    TimeSpan totalTimeRequired = TimeSpan.FromMilliseconds((zeroBasedTrace + 1) * delay.TotalMilliseconds);

                    TimeSpan totalTimeRequiredCorrected = totalTimeRequired - sleepCorrection;

                    localDaqMode = DaqMode;

                    // Single step ends after one trace with no interval wait; the thread then
                    // finishes normally and raises StopExecuted.
                    if (localDaqMode == DaqModeEnum.SingleStep)
                        break; // when this is done, the task will call FireStopExecuted which is exactly what we want
                    bool doAutoPause = false;
                    Monitor.Enter(ssLock);
                    try { doAutoPause = settings.AutoPause; }
                    finally { Monitor.Exit(ssLock); }

                    // With AutoPause the thread beeps and waits for the phase dialog instead of a
                    // timed interval, so the next trace starts when the dialog closes.
                    if (doAutoPause)
                    {
                        MarkPhaseForAutomation();
                    }
                    else
                    {
                        // sleep in 200 ms increments until the interval has elapsed
                        while (!this.AbortRequested) // means any of pause, stop, exit
                        {
                            Monitor.Enter(ssLock);
                            // DoingInterval stays true for the whole timed wait and is cleared
                            // after it, both under ssLock.
                            try { settings.DoingInterval = true; }
                            finally { Monitor.Exit(ssLock); }

                            if (localDaqMode == DaqModeEnum.Stop)
                                break;
                            TimeSpan elapsed = DateTime.Now - dtHandshakeSignalledAtLatestAllTraces;
                            if (elapsed >= totalTimeRequiredCorrected)
                                break;
                            // Sleeps the smaller of 200 ms and the time left, e.g. 130 ms left
                            // sleeps 130 ms, so DaqMode is rechecked at least every 200 ms.
                            double diffMilisec = (totalTimeRequiredCorrected - elapsed).TotalMilliseconds;
                            Thread.Sleep((int)(diffMilisec < 200 ? diffMilisec : 200));
                            localDaqMode = DaqMode;
                        }

                        Monitor.Enter(ssLock);
                        try { settings.DoingInterval = false; }
                        finally { Monitor.Exit(ssLock); }
                    }

                    localDaqMode = DaqMode;
                    if (localDaqMode == DaqModeEnum.Stop)
                        break;
                }
            }
            catch (DaqException dEx)
            {
                // DAQmx errors are shown and turned into a stop request; the tasks are still
                // disposed, and the thread then clears daqActive and raises StopExecuted.
                string extraString = String.Format("Error: {0}, Message: {1}, Data: {2}",
                                                    dEx.Error, dEx.Message, dEx.Data);
                iNodeUi.WarningMessageBox("DAQ operation failed\n" + extraString);
                this.RequestStop();
            }
            catch (Exception ex)
            {
                // Other exceptions are shown and rethrown through PDebug.Ex, so the code after the
                // finally is not reached.
                iNodeUi.WarningMessageBox("DAQ operation failed");
                throw PDebug.Ex(this,
                                    (string.Format("DAQ failed: {0}, Message {1}", ex.ToString(), ex.Message)));
            }
            finally
            {
                // Disposal runs after success and after either exception.
                if (aiTask1 != null) aiTask1.Dispose();
                if (aiTask2 != null) aiTask2.Dispose();
                if (aoTask1 != null) aoTask1.Dispose();
                if (aoTask2 != null) aoTask2.Dispose();
            }

            // From here the producer loop can finish as soon as the FIFO is empty.
            daqActive = false;

            // get control back to the producer loop
            FireStopExecuted();
        }

        /// <summary>Beeps five times, then shows an AnnotateDialog and marks a phase with the entered name
        /// if the user confirms.  Does not return until the dialog is closed.</summary>
        private void MarkPhaseForAutomation()
        {
            // Five beeps 500 ms apart, about 2.5 s, alert the user before the dialog.
            for (int i = 0; i < 5; i++)
            {
                SystemSounds.Beep.Play();
                Thread.Sleep(500);
            }
            AnnotateDialog adlg= new AnnotateDialog();
            // ShowDialog blocks the acquisition thread until closed; only OK marks a phase, any
            // other result continues without a marker.
            DialogResult dr = adlg.ShowDialog();
            if (dr == DialogResult.OK)
            {
                protocol.MarkPhase(adlg.PhaseName);
            }
        }

        #region methods to read and write settings

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            Monitor.Enter(ssLock);
            try
            {
                this.settings.SaveToStream(sw);
            }
            finally
            {
                Monitor.Exit(ssLock);
            }

        }

        /// <summary>
        /// Both settings methods hold ssLock, so a clone taken by StartDataAcq or ProcessOneBlock
        /// never sees a half-read settings object.
        /// </summary>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            Monitor.Enter(ssLock);
            try
            {
                this.settings.ReadFromXml(tr);
            }
            finally
            {
                Monitor.Exit(ssLock);
            }
        }

        public override void MarkPhase(string phaseName)
        {   
            Monitor.Enter(ssLock);
            try
            {

                // Position in seconds: for a trace shorter than 500 ms, the end of the last block
                // sent, otherwise 550 ms past its start. A start of 1000 ms with a 200 ms duration
                // gives 1.2; with a 1000 ms duration it gives 1.55.
                double currentTime_ms = (this.currentTraceDuration_ms < NoStimAcquireMed64DataNode.minDelay_ms)
                                    ? (this.currentTraceStartTime_ms + this.currentTraceDuration_ms) / 1000.0
                                    : (this.currentTraceStartTime_ms + 550) / 1000.0;
                PhaseMarkers.PhaseMarker marker = new PhaseMarkers.PhaseMarker(currentTime_ms,
                    this.currentBlock, this.currentTrace, phaseName);
                protocol.PhaseMarkersList.Insert(marker);
            }
            finally
            {
                Monitor.Exit(ssLock);
            }

            
        }   
        #endregion
    }
}
