using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Xml;
using System.IO;

using NUnit.Framework;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;

using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Logic
{
    /*********************************************************************************
	 * ReplayRawDataNode
	 *********************************************************************************/
    public class ReplayRawDataNode : BaseAsyncProducerNode
    {
        #region private constants

        const int startingBlockNumber = -1;
        const int nChannels = 64;

        #endregion

        #region constants

        public const int invalidTrace = -1;

        public const String conductorExtension = ".med";
        public const String nativeExtension = ".modat";
        
        const String noDataError = "Problem: No valid data file was specified for replay.";

        /*******************
         * Nested Classes
         */

        enum DataFileFormat
        {
            Conductor,
            Native,
            Invalid,
            ConductorExport
        }

        #endregion

        #region fields

        /***************************
         * Private Fields
         */

        ReplayState replayState = null;  // instantiated when data file is opened

        /**************************
         * Polymorphic Raw Data File Fields
         */
        ConductorDataFile conductorDataFile = null;
        ConductorParameterFile conductorParameterFile = null;
        NativeDataFile nativeDataFile = null;

        /***************************
         * Private Live Fields
         */

        int numTracesCompleted = 0;
        int numBlocksInTraceCompleted = 0;
        int blockNumber = startingBlockNumber;
        int maxBlockNumber = startingBlockNumber;

        bool isStopping = false;

        double timeStampOfCurrentTrace_ms = 0.0;
        double timeStampOfPreviousTrace_ms = 0.0;
        double traceDuration_ms = 0.0;

        double currentTraceDuration_ms = 0.0;

        double conversionFactor = 0.0;

        DataFileFormat dataFileFormat = DataFileFormat.Invalid;
        String medDataFilePrefix = String.Empty;
        String nativeDataFilePrefix = String.Empty;

        // one lock is used for access to all live properties
        private Object propertiesLock = new Object();

        /***************************
         * Public Fields
         */

        // one lock is used for access to settings and directly accessed properties
        public Object ssLock = new Object();
        public ReplayRawDataSettings settings = new ReplayRawDataSettings();

        // protocol output urls
        private String fullFilename = String.Empty;

        private double preAmpGain = 1.0;

        #endregion

        #region constructors

        /*********************************************************************************
         * Constructor
         *********************************************************************************/
        public ReplayRawDataNode(Node node, Protocol protocol) : base(node, protocol)
        {
            CreateAsyncThread();
        }

        #endregion

        #region properties

        public ProtocolSettings ProtocolSettings
        {
            get
            {
                return this.protocol.settings;
            }
        }

        // current trace number in the global context of the file
        public int CurrentTrace
        {
            get
            {
                if (replayState == null)
                {
                    return ReplayRawDataNode.invalidTrace;
                }

                return replayState.CurrentTrace;
            }
        }

        public double CurrentStartTime
        {
            get
            {
                if (replayState == null)
                {
                    return double.NaN;
                }

                return replayState.CurrentTraceStartTime_ms;
            }
        }

        public double CurrentEndTime
        {
            get
            {
                if (replayState == null)
                {
                    return double.NaN;
                }

                return replayState.CurrentTraceEndTime_ms;
            }
        }

        // current block in the context of the trace
        public int CurrentBlock
        {
            get
            {
                if (replayState == null)
                {
                    return ReplayRawDataNode.invalidTrace;
                }

                return replayState.CurrentBlock;
            }
        }

        // number of traces set by the user, version used by GUI
        public int NumTracesRequested
        {
            get
            {
                if (replayState == null)
                {
                    return 0;
                }

                return replayState.TotalTraces;
            }
        }

        // number of traces completed, version used by GUI
        public int NumTracesCompleted
        {
            get
            {
                int numTraces;

                lock (propertiesLock)
                {
                    numTraces = this.numTracesCompleted;
                }

                return numTraces;

            }//end-get
        }

        // total traces in this file, number of traces version used by replay engine
        public int NumTraces
        {
            get
            {
                if (dataFileFormat == DataFileFormat.Conductor)
                {
                    if (conductorParameterFile != null)
                    {
                        return conductorParameterFile.Fragments;
                    }
                
                    return ReplayRawDataNode.invalidTrace;
                }
                else if (dataFileFormat == DataFileFormat.Native)
                {
                    if (nativeDataFile != null)
                    {
                        return nativeDataFile.NumTraces;
                    }

                    return ReplayRawDataNode.invalidTrace;
                }

                return 0;

            }//end-get
        }

        public double TraceDurationFromFile_ms
        {
            get
            {
                if (dataFileFormat == DataFileFormat.Conductor)
                {
                    if (conductorParameterFile != null)
                    {
                        double rawDuration_ms = (conductorParameterFile.OneRecordSize / (conductorParameterFile.SamplingFreq_Hz)) * 1000.0;
                        return Math.Floor(rawDuration_ms);
                    }
                    
                    return double.NaN;
                }
                else if (dataFileFormat == DataFileFormat.Native)
                {
                    if (nativeDataFile != null)
                    {
                        return nativeDataFile.TraceDuration_ms;
                    }

                    return double.NaN;
                }
                
                return 0.0;

            }//end-get
        }

        public bool[] ActiveChannels_cpy
        { 
            get
            {            
                bool[] activeChannels_cpy = new bool[ReplayRawDataNode.nChannels];
                for (int ch = 0; ch < ReplayRawDataNode.nChannels; ch++)
                {
                    activeChannels_cpy[ch] = true; 
                }

                if (dataFileFormat == DataFileFormat.Conductor)
                {
                    if (conductorParameterFile != null)
                    {
                        return conductorParameterFile.ActiveChannels_cpy;
                    }
                
                    return activeChannels_cpy;
                }
                else if (dataFileFormat == DataFileFormat.Native)
                {
                    if (nativeDataFile != null)
                    {
                        return nativeDataFile.ActiveChannels_cpy;
                    }

                    return activeChannels_cpy;
                }

                PDebug.Tag(this, "Invalid data file format");

                return activeChannels_cpy;
            
            }//end-get

        }//end-property

        public int NumBlocksInTraceCompleted
        {
            get
            {
                int numBlocksInTraceCompleted;

                lock (propertiesLock)
                {
                    numBlocksInTraceCompleted = this.numBlocksInTraceCompleted;
                }

                return numBlocksInTraceCompleted;
            
            }//end-get
        }

        public double SamplingFreq_Hz
        {
            get
            {
                if (dataFileFormat == DataFileFormat.Conductor)
                {
                    if (conductorParameterFile == null)
                    {
                        return double.NaN;
                    }

                    return conductorParameterFile.SamplingFreq_Hz;
                }
                else if (dataFileFormat == DataFileFormat.Native)
                {
                    if (nativeDataFile == null)
                    {
                        return double.NaN;
                    }

                    return nativeDataFile.SamplingFreq_Hz;
                }

                PDebug.Tag(this, "Invalid data file format");
                return 0.0;
            
            }//end-get
        }

        public int TotalBlocksRequested
        {
            get
            {
                if (replayState == null)
                {
                    return 0;
                }

                return replayState.TotalBlocks;
            
            }//end-get
        }

        public int BlocksPerTrace
        {
            get
            {
                if (replayState == null)
                {
                    return 0;
                }

                return replayState.BlocksPerTrace;
            
            }//end-get
        }

        public double OneTimeTick_ms
        {
            get
            {
                if (dataFileFormat == DataFileFormat.Conductor)
                {
                    if (conductorParameterFile == null)
                    {
                        return double.NaN;
                    }

                    return Math.Round((1000.0/conductorParameterFile.SamplingFreq_Hz), 2);
                }
                else if (dataFileFormat == DataFileFormat.Native)
                {
                    if (nativeDataFile == null)
                    {
                        return double.NaN;
                    }

                    return Math.Round((1000.0/nativeDataFile.SamplingFreq_Hz), 2);
                }

                throw PDebug.Ex(this, "Invalid data file format");
            }//end-get

        }//end-property

        public bool StartOfReplay
        {
            get
            {            
                if (replayState == null)
                {
                    return true;
                }
            
                return replayState.StartOfReplay;

            }//end-get
        }//end-property

        public bool EndOfReplay
        {
            get
            {
                if (replayState == null)
                {
                    return false;
                }

                return replayState.EndOfReplay;

            }//end-get
        }//end-property

        public bool IsStopping
        {
            get
            {
                bool isStopping;

                lock (this.propertiesLock)
                {
                    isStopping = this.isStopping && 
                        (SafeAsyncExecFlags != AsyncExecFlagsEnum.StepForward && SafeAsyncExecFlags != AsyncExecFlagsEnum.StepBack);
                }

                return isStopping;

            }//end-get

        }//end-property

        #endregion

        #region methods

        /****************
         * File Operations
         */
        
        public bool OpenDataFile(String filename, bool forceSettings)
        {
            if (String.IsNullOrEmpty(filename))
            {
                lock (ssLock)
                {
                    settings.Filename = "";
                }

                return false;
            }

            FileInfo finfo = new FileInfo(filename);
            if (!finfo.Exists)
            {
                lock (ssLock)
                {
                    settings.Filename = "";
                }

                return false;
            }

            // for verification of manifest
            if (!protocol.DoNotVerifyHash)
            {
                if (!FileHashing.VerifyHashCode(filename))
                {
                    MessageBox.Show("Hash check (SHA256) of data file = FAILED.");
                }
                else
                {
                    MessageBox.Show("Hash check (SHA256) of data file = PASSED.");
                }
            }

            if (finfo.Extension == ReplayRawDataNode.conductorExtension)
            {
                return OpenConductorFile(filename, forceSettings);
            }

            if (finfo.Extension == ReplayRawDataNode.nativeExtension)
            {
                return OpenNativeFile(filename, forceSettings);
            }

            PDebug.Tag(this, "Invalid data file extension");
            return false;

        }//end-method

        bool OpenNativeFile(String filename, bool forceSettings)
        {
            if (String.IsNullOrEmpty(filename))
            {
                return false;
            }

            dataFileFormat = DataFileFormat.Native;

            if (conductorDataFile != null)
            {
                conductorDataFile.Dispose();
                conductorDataFile = null;
            }

            if (nativeDataFile != null)
            {
                nativeDataFile.Close();
            }

            nativeDataFile = new NativeDataFile();
            string message = nativeDataFile.OpenReadOnly(filename);
            if (message != null)
            {
                dataFileFormat = DataFileFormat.Invalid;

                lock (ssLock)
                {
                    settings.Filename = "";
                }

                return false;
            }

            // save the real filename, not including the directories, for PE to make it into a legit label
            int extensionindex = filename.LastIndexOf(ReplayRawDataNode.nativeExtension);
            if (extensionindex > 0)
            {
                string[] words = filename.Split('\\', Path.DirectorySeparatorChar);
                this.nativeDataFilePrefix = words[words.Length - 1]; // take the file name
            }

            /*******************
             * Initialize the UI from the file
             */
            lock (ssLock)
            {
                settings.Filename = filename;
                if (forceSettings)
                {
                    settings.TraceFrom = 0;
                    settings.TraceTo = this.NumTraces - 1;
                    settings.TimeFrom_ms = 0.0;
                    settings.TimeTo_ms = this.TraceDurationFromFile_ms;
                    settings.ActiveChannels_cpy = this.ActiveChannels_cpy;
                }
            } //end-lock

            replayState = null;

            return true;

        }//end-method

        bool OpenConductorFile(String medParameterFilename, bool forceSettings)
        {
            if (String.IsNullOrEmpty(medParameterFilename))
            {
                return false;
            }

            dataFileFormat = DataFileFormat.Conductor;

            if (nativeDataFile != null)
            {
                nativeDataFile.Close();
                nativeDataFile = null;
            }

            /************
             * Create parameter file object
             */
            bool fileOpened;
            lock (propertiesLock)
            {
                conductorParameterFile = new ConductorParameterFile(medParameterFilename);
                
                /************
                 * Create data file object
                 */
                if (conductorParameterFile.ParametersAreValid)
                {
                    String medDataFilename = null;

                    int extensionindex = medParameterFilename.LastIndexOf(ReplayRawDataNode.conductorExtension);
                    if (extensionindex > 0)
                    {
                        medDataFilename = medParameterFilename.Remove(extensionindex) + ".dat";
                        
                        String[] words = medDataFilename.Split('\\', Path.DirectorySeparatorChar);
                        this.medDataFilePrefix = words[words.Length - 1]; // take the file name
                        this.nativeDataFilePrefix = this.medDataFilePrefix; // use med version, but fill natie version too.
                    }

                    if (conductorDataFile != null)
                    {
                        conductorDataFile.Dispose();
                    }

                    conductorDataFile = new ConductorDataFile(medDataFilename, conductorParameterFile);     
                }

                fileOpened = conductorParameterFile.ParametersAreValid;

            } //end-lock

            if (fileOpened)
            {
            
                /*******************
                 * Initialize the UI from the file
                 */
                lock (ssLock)
                {
                    settings.Filename = medParameterFilename;
                    if (forceSettings)
                    {
                        settings.TraceFrom = 0;
                        settings.TraceTo = this.NumTraces - 1;
                        settings.TimeFrom_ms = 0.0;
                        settings.TimeTo_ms = this.TraceDurationFromFile_ms;
                        settings.ActiveChannels_cpy = this.ActiveChannels_cpy;
                    }
                } //end-lock

                replayState = null;

                /************
	             * Create Data Conversion Factor
	             */
                preAmpGain = 1; // no pre amplifier
                double daqVoltageRange_V = 0.0;
                lock (ssLock)
                {
                    daqVoltageRange_V = DaqVoltageRange_V/preAmpGain;
                }
                this.conversionFactor = daqVoltageRange_V*1000.0 / Int16.MaxValue;

                return true;

            } //end-if

            /****************
             * File open failed
             */
            conductorParameterFile = null;

            lock (ssLock)
            {
                settings.Filename = null;
                settings.TraceFrom = 0;
                settings.TraceTo = 0;
                settings.TimeFrom_ms = 0.0;
                settings.TimeTo_ms = 0.0;
            } //end-lock

            medParameterFilename = null;

            dataFileFormat = DataFileFormat.Invalid;
            return false;

		}//end-method

        #region Node abstract methods

        /***********************
         * Node methods - (start, pause, stop sequences)
         */
        
        public override string InitOnStartFromStop()
        {
            replayState = null; //global and starts from 0 each time so test monkey can use it
            blockNumber = startingBlockNumber; // unsafe, but not an issue
            maxBlockNumber = startingBlockNumber; // unsafe, but not an issue

            lock (propertiesLock)
            {
                this.numTracesCompleted = 0;
                this.numBlocksInTraceCompleted = 0;
                this.isStopping = false;
            }

            return null;
        }

        public override string InitOnRecordFromStop()
        {
            String results = null;

            try
            {
                replayState = null; //global and starts from 0 each time so test monkey can use it
                blockNumber = startingBlockNumber; // unsafe, but not an issue
                maxBlockNumber = startingBlockNumber; // unsafe, but not an issue

                lock (propertiesLock)
                {
                    this.numTracesCompleted = 0;
                    this.numBlocksInTraceCompleted = 0;
                    this.isStopping = false;
                }

                String workflowFile = String.Empty;
                String filePrefix = String.Empty;
                if (!String.IsNullOrEmpty(this.nativeDataFilePrefix))
                {
                    filePrefix = this.nativeDataFilePrefix;
                }
                else if (!String.IsNullOrEmpty(this.medDataFilePrefix))
                {
                    filePrefix = this.medDataFilePrefix;
                }


                bool fileExists = false;
                int count = 0;
                do
                {
                    count++;

                    workflowFile = StringAids.GenerateFileName(
                        protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + filePrefix,
                        protocol.settings.WorkflowBaseName,
                        null,
                        null,
                        null,
                        count.ToString(),
                        "analysis",
                        null,
                        "moflo");

                    fileExists = File.Exists(workflowFile);

                } while (fileExists && count < 1000); // paranoid; avoid runaway while loop

                this.fullFilename = workflowFile;
                protocol.settings.OutputVersion = count; // manage state of tracked version
            }
            catch (Exception e)
            {
                results = "Problem opening analysis workflow file." + e.Message;
            }

            return results;
        }//end-method

        protected override void CleanupOnStop()
        {
            lock (propertiesLock)
            {
                this.isStopping = true;
            }

            replayState = null; // data source is switched; drop the engine
            blockNumber = startingBlockNumber; // global and starts from 0 each time so test monkey can use it
            maxBlockNumber = startingBlockNumber; // unsafe, but not an issue

            iNodeUi.UpdateDisplay();
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.StopPacket));

            // save the file at the end of the recording session
            lock (protocol.settings)
            {
                if (protocol.settings.OutputEnabled)
                {
                    // Save the file only
                    protocol.SaveToFile(this.fullFilename);
                }
            } //end-lock

        }//end-method

        protected override void CleanupBeforeStop()
        {
            // notify phase end
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.BeforeStopPacket));
            Thread.Sleep(500);
        }

        public override void InitOnStartFromPause()
        {
            lock (propertiesLock)
            {
                this.isStopping = false;
            }
        }

        protected override void CleanupOnPause()
        {
            lock (propertiesLock)
            {
                this.isStopping = false;
            }

            iNodeUi.UpdateDisplay();
        }

        protected override void CleanupOnExit()
        {
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.ExitPacket)); // always last message to consumers

            CloseDataFile();
        }

        private void CloseDataFile()
        {
            if (dataFileFormat == DataFileFormat.Conductor)
            {
                if (conductorDataFile != null)
                {
                    conductorDataFile.Dispose();
                    conductorDataFile = null;
                }
            }
            else if (dataFileFormat == DataFileFormat.Native)
            {
                //Close the streams reading the native file
                if (nativeDataFile != null)
                {
                    nativeDataFile.Close();
                    nativeDataFile = null;
                }
            }
            else
            {
                PDebug.Tag(this, "Invalid data file format");
            }
        }//end-method
        #endregion

        #region InternalNode state machine methods

        protected override void AsyncMainLoop()
        {
            if (dataFileFormat == DataFileFormat.Native && nativeDataFile == null ||
                dataFileFormat == DataFileFormat.Conductor && conductorDataFile == null)
            {
                FireError(ReplayRawDataNode.noDataError);
                return;
            }

            int delay_ms;

            lock (ssLock) // Protect the UI thread from writing while we are reading here
            {
                if (settings.NumActiveChannels == 0)
                {
                    FireError("No active channels selected");
                    return;
                }

                delay_ms = settings.Delay_ms;
            }

            PumpOutDataBlock();

            /********************
             * Sleep for Specified Delay Time
             * since we are testing without the DAQ we don't have SI to do this pacing for us
             */
            Thread.Sleep(delay_ms);

        }//end-method

        private void PumpOutDataBlock()
        {
            // safety guard
            // try-finally not needed, because lock is being used
            if (dataFileFormat == DataFileFormat.Invalid ||
                dataFileFormat == DataFileFormat.Native && nativeDataFile == null ||
                dataFileFormat == DataFileFormat.Conductor && conductorDataFile == null)
            {
                FireError(ReplayRawDataNode.noDataError);                
                return;
            }

            // replay state to start, NEED HERE TO ACCOUNT FOR STOP AND START
            if (this.replayState == null)
            {
                lock (ssLock)
                {
                    this.replayState = new ReplayState(this.settings.TraceFrom, this.settings.TraceTo,
                        this.settings.TimeFrom_ms, this.settings.TimeTo_ms, Magic.DefaultBlockDuration_ms,
                        this.TraceDurationFromFile_ms, this.SamplingFreq_Hz);
                }
            }

            if (SafeAsyncExecFlags == AsyncExecFlagsEnum.StepBack)
            {
                PumpOutDataBlockStepBackwardMode();
            }
            else if (SafeAsyncExecFlags == AsyncExecFlagsEnum.StepForward ||
                    SafeAsyncExecFlags == AsyncExecFlagsEnum.Start)
            {

                if (SafeAsyncExecFlags == AsyncExecFlagsEnum.StepForward && replayState.EndOfReplay && this.blockNumber != startingBlockNumber)
                {
                    PDebug.Tag(this, "Step forward is not possible; already at the end.");
                }
                else // continue to air the data, we are still had room to play
                {
                    PumpOutDataBlockContinuousMode();
                }

            }
            else
            {
                throw PDebug.Ex(this, "Invalid AsyncExecFlags");
            }

            if (this.iNodeUi != null)
            {
                this.iNodeUi.UpdateDisplay();
            }

        }//end-method

        private void PumpOutDataBlockContinuousMode()
        {
            // safety guard
            // try-finally not needed, because lock is being used
            if ((dataFileFormat == DataFileFormat.Native && nativeDataFile == null) ||
                (dataFileFormat == DataFileFormat.Conductor && conductorDataFile == null))
            {
                this.RequestStop();
                return;
            }

            if (replayState.EndOfReplay && this.blockNumber != startingBlockNumber)
            {
                this.RequestPause();
                return;
            }

            // get the new block number from engine
            this.blockNumber++;

            // advance engine to current block's position, except for first block
            if (this.blockNumber > 0)
            {
                replayState.Next(); // advance replay state to next block
            }

            // Cursor over the replay time range
            int blockIndexIntoFile = replayState.CurrentTrace * replayState.BlocksPerTrace + replayState.CurrentBlockAsOffsetFromTraceStart;
            TypeMed64Data dataBlock = GetDataBlock(blockIndexIntoFile, this.replayState);

            if (dataBlock == null)
            {
                CleanupBeforeStop();
                iNodeUi.WarningMessageBox("End of the file reached");
                // play to end of file even if signal is shorter than desired replay length
                this.RequestPause();
                return;
            }

            // update the live properties
            this.timeStampOfCurrentTrace_ms = dataBlock.BlockInfo.TraceStartOffset.TotalMilliseconds +
                dataBlock.BlockInfo.BlockStartOffset.TotalMilliseconds;
            this.currentTraceDuration_ms = dataBlock.BlockInfo.TraceDuration_ms; // trace duration can be variable
            
            FirePacketReady(new DataPacketEventArgs(dataBlock)); // recieving threads blocked until everyone returns!

            /***********************
             * Live Property Synchronized Data Exchange
             * at this point the recieving threads are not going to be modifying this data, 
             * so if we protect the data here says that read will have valid data
             */
            // note: protect the properties that are read directly by the UI thread
            lock (propertiesLock)
            {
                this.numBlocksInTraceCompleted++;
                if (replayState.LastBlockOfTrace)
                {
                    numTracesCompleted++;
                }
            } //end-lock

            if (replayState.EndOfReplay == false && replayState.LastBlockOfTrace)
            {
                /***********************
                 * Live Property Synchronized Data Exchange
                 * at this point the recieving threads have been notified that a new
                 * trace is starting and that the numBlocks counter is reset, so we want
                 * any other read to see this value reset
                 */

                lock (propertiesLock)
                {
                    this.numBlocksInTraceCompleted = 0;
                }
            }

        }//end-method

        void PumpOutDataBlockStepBackwardMode()
        {
            if (dataFileFormat == DataFileFormat.Native && nativeDataFile == null ||
                dataFileFormat == DataFileFormat.Conductor && conductorDataFile == null)
            {
                PDebug.Tag(this, "Step is not possible. Data file is null.");
                return;
            }

            if (replayState.StartOfReplay && SafeAsyncExecFlags == AsyncExecFlagsEnum.StepBack)
            {
                PDebug.Tag(this, "Step backward is not possible; already at the start.");
                return;
            }

            if (SafeAsyncExecFlags == AsyncExecFlagsEnum.StepBack)
            {
                this.blockNumber--; // use the safe flag
                if (this.blockNumber < 0)
                {
                    blockNumber = 0; // Replay step, back stops at the first block
                }

                replayState.Previous();

            }
            else
            {
                throw PDebug.Ex(this, "Step direction other than backward is not valid");
            }

            // Cursor over the replay time range
            int offsetWithinTrace = replayState.CurrentBlockAsOffsetFromTraceStart;
            int blockIndexIntoFile = offsetWithinTrace +
                replayState.CurrentTrace * replayState.BlocksPerTrace;

            TypeMed64Data dataBlock = GetDataBlock(blockIndexIntoFile, this.replayState);
            if (dataBlock == null)
            {
                return;
            }

            // calculate for replay everclear
            if (dataBlock.BlockInfo.IsFirstBlockOfTrace)
            {
                this.timeStampOfCurrentTrace_ms = dataBlock.BlockInfo.TraceStartOffset.TotalMilliseconds +
                    dataBlock.BlockInfo.BlockStartOffset.TotalMilliseconds;

                // don't trust the file trace duration
                if (dataBlock.BlockInfo.TraceNumber >= 1)
                {
                    this.traceDuration_ms = timeStampOfCurrentTrace_ms - this.timeStampOfPreviousTrace_ms;
                }

                this.timeStampOfPreviousTrace_ms = this.timeStampOfCurrentTrace_ms;
            } //end-if

            /***********************
             * Fire the data block onto the pipeline
             */
            FirePacketReady(new DataPacketEventArgs(dataBlock));



        }//end-method

        TypeMed64Data GetDataBlock(int blockIndexIntoFile, ReplayState replayState)
        {
            if (dataFileFormat == DataFileFormat.Conductor)
            {
                return GetConductorDataBlock(replayState.CurrentTrace, replayState.CurrentTraceStartTime_ms,
                      replayState.CurrentTraceEndTime_ms, blockIndexIntoFile);
            }
            else if (dataFileFormat == DataFileFormat.Native)
            {
                return GetNativeDataBlock(blockIndexIntoFile, replayState.CurrentBlockStartTime_ms,
                        replayState.CurrentBlockEndTime_ms, replayState.CurrentTrace, replayState.LastBlockOfTrace);

            }//end-if

            throw PDebug.Ex(this, "Invalid data file format");
        }

        TypeMed64Data GetNativeDataBlock(int blockIndexIntoFile, double startOffsetIntoBlock_ms, double endOffsetIntoBlock_ms, int currentTrace, bool isLastBlockOfTrace)
        {
            if (dataFileFormat != DataFileFormat.Native)
            {
                throw PDebug.Ex(this, "This method is only valid on native data files");
            }

            if (nativeDataFile == null)
            {
                throw PDebug.Ex(this, "nativeDataFile is null");
            }

            // get routnine specific data from file

            // will be null past the end of the file
            NativeDataFileBlock nativeBlock_ = nativeDataFile.ReadBlock(blockIndexIntoFile);

            if (nativeBlock_ == null)
            {
                return null;
            }

            int numOriginalSamples = nativeBlock_.NumSamples; // number of original samples in this block

            bool[] activeChannels_cpy; // channels used in the file
            lock (ssLock)
            {
                activeChannels_cpy = settings.ActiveChannels_cpy;
            }

            // finesse data to probe extents
            decimal nPointsPerMillisecond = (decimal)(this.SamplingFreq_Hz / 1000.0);
            decimal startSample = (decimal)startOffsetIntoBlock_ms * nPointsPerMillisecond;
            decimal endSample = (decimal)endOffsetIntoBlock_ms * nPointsPerMillisecond;
            int numSamples = (int)endSample - (int)startSample + 1;
            System.Console.WriteLine("GetNativeDataBlock:\n" + 
                String.Format("numOriginalSamples = {0} numSamples = {1} startSample = {2} endSample = {3}",
                    numOriginalSamples, numSamples, startSample, endSample));

            // to save space and memory in the disk buffer not padded with null valus for fragmentary points
            double[] xValues = null;
            double[,] dataMatrix = null;
            try
            {
                xValues = new double[numSamples];
                dataMatrix = new double[numSamples, nChannels]; // estimated, not exact
            }
            catch (Exception e)
            {
                throw e; // fail utterly, data will be incomplete
            }

            /**************************************************
             * copy selected channels from the file data and map to new data object
             */

            // use the safe reference, use the buffered bad data we skipped above
            double[,] data = nativeBlock_.Data;

            //we have to convert sample offsets into absolute time
            double oneTimeTick_ms = 1000.0/this.SamplingFreq_Hz;
            
            // map the selected channels
            for (int ptidx_src = (int)startSample, ptidx_dst = 0;
                ptidx_src <= (int)endSample && ptidx_dst < numOriginalSamples && ptidx_src < data.GetLength(0);
                ptidx_src++, ptidx_dst++)
            {
                xValues[ptidx_dst] = nativeBlock_.BlockStartOffset.TotalMilliseconds + startOffsetIntoBlock_ms + ptidx_dst*oneTimeTick_ms;
                xValues[ptidx_dst] = Math.Round(xValues[ptidx_dst], 2); // synchronize padding nulls in data table, small rounding errors are costly to tables

                for (int ch = 0; ch < nChannels; ch++)
                {
                    if (activeChannels_cpy[ch])
                    {
                        dataMatrix[ptidx_dst, ch] = data[ptidx_src, ch];
                    }
                    else
                    {
                        dataMatrix[ptidx_dst, ch] = 0.0; // no data
                    }
                }//endfor-dataMatrix
            }//endfor-xValues

            /**********************************************
             * Replay metadata for the time range of this block (this block exists in multiple traces)
             */
            double durationOfBlockInTrace_ms = numSamples * oneTimeTick_ms;

            // temporarily create a good replay duration
            int nBlocksInTrace = settings.TraceTo - settings.TraceFrom + 1; // user request
            int approximateBlocksPerTrace = (int)Math.Ceiling(this.TraceDurationFromFile_ms/Magic.DefaultBlockDuration_ms);
            double totalDurationOfAllTraces_ms = this.TraceDurationFromFile_ms*nBlocksInTrace;

            /*
             * DataBlock
             */
            Magic.AmplifierTypes amplifierType = Magic.AmplifierTypes.amadeus;
            double preAmpGain_ = 1.0;
            double conversionFactor_ = this.nativeDataFile.ConversionFactor;

            /***
             * DataBlock
             */
            DataBlockInfo blockInfo = 
                new DataBlockInfo(blockIndexIntoFile, currentTrace,
                    settings.TraceTo, // what our minimum user request and curve versioning depends on
                    this.nativeDataFilePrefix,
                    this.nativeDataFile.SessionStartTime, nativeBlock_.BlockStartOffset,
                    nativeBlock_.TraceStartOffset,
                    isLastBlockOfTrace, nativeBlock_.IsFirstBlockOfTrace, 
                    this.BlockType, activeChannels_cpy,
                    this.SamplingFreq_Hz, durationOfBlockInTrace_ms,
                    this.TraceDurationFromFile_ms,
                    nativeBlock_.StimulationLoop, nativeBlock_.StimulationStep,
                    nBlocksInTrace,
                    approximateBlocksPerTrace, // not accurate
                    totalDurationOfAllTraces_ms, // not accurate
                    amplifierType, preAmpGain_, conversionFactor_);

            return new TypeMed64Data(xValues, dataMatrix,
                        this.DaqVoltageRange_V, blockInfo);

        }//end-method

        TypeMed64Data GetConductorDataBlock(int currentTrace, double startTime_ms, double endTime_ms, int blockNumber)
        {
            if (dataFileFormat != DataFileFormat.Conductor)
            {
                throw PDebug.Ex(this, "This method is only valid on Conductor data files");
            }

            double[] xValues;
            double[,] dataMatrix;

            // get routnine specific data from file
            // testing - causing Java exception if start == end, check also arg swap
            bool[] activeChannels_cpy;
            double timeFrom_ms;
            double timeTo_ms;

            lock (ssLock)
            {
                activeChannels_cpy = settings.ActiveChannels_cpy;
                timeFrom_ms = settings.TimeFrom_ms;
                timeTo_ms = settings.TimeTo_ms;
            }//end-lock

            /*
             * Protect the conductor data interface from overlapping access, 
             * neither NetReader or NetData was engineered for multi-threaded environments
             * access is protected by VerifyDataBlock which threads two calls to the conductor file objects                 
             */
            lock (propertiesLock)
            {                
                double[,] rawDataMatrix = null;
                conductorDataFile.GetTrace(currentTrace, startTime_ms, 
                    endTime_ms, out rawDataMatrix);

                if (rawDataMatrix == null)
                {
                    throw PDebug.Ex(this, "dataMatrix is null");
                }

                // to save space and memory in the disk buffer not padded with null valus for fragmentary points
                int numSamples = rawDataMatrix.GetLength(0);
                xValues = new double[numSamples];
                dataMatrix = new double[numSamples, nChannels];
                for (int ptIdx = 0; ptIdx < numSamples; ptIdx++)
                {
                    xValues[ptIdx] = rawDataMatrix[ptIdx, 0];
                    for (int ch = 0; ch < nChannels; ch++)
                    {
                        if (activeChannels_cpy[ch])
                        {
                            dataMatrix[ptIdx, ch] = rawDataMatrix[ptIdx, ch + 1]; // advance one chn to account for time
                        }
                    }//endfor-dataMatrix
                }//endfor-xValues

            } //end-lock-datecconductor data file

            /**********************************************
             * Replay metadata for the time range of this block (this block exists in multiple traces)
             */
            double oneTimeTick_ms = 1000.0/this.SamplingFreq_Hz;
            double durationOfBlockInTrace_ms = Math.Round((endTime_ms - startTime_ms + oneTimeTick_ms), 2); // adjust because our sample is discrete, one time step duration is duration of measure
            
            var blockStartOffset = new TimeSpan(Convert.ToInt64(startTime_ms*10000.0));
            TimeSpan traceStartOffset = new TimeSpan(Convert.ToInt64(
                currentTrace*(TraceDurationFromFile_ms + conductorParameterFile.InterTraceDuration_ms)*10000.0)); // millisec -> secs -> ticks
            
            // Block Start Time = trace pos + block pos in trace 
            bool isLastBlockOfTrace = (startTime_ms + durationOfBlockInTrace_ms) >= timeTo_ms;
            bool isFirstBlockOfTrace = (startTime_ms == timeFrom_ms);

            DateTime sessionStartTime = conductorParameterFile.StartDateTime;
			
            int stimulationLoop = -1; // does not exist
			int stimulationStep = -1;
			int nBlocksInTrace = conductorParameterFile.Fragments;
            double traceDuration_ms = TraceDurationFromFile_ms;
            int approximateBlocksPerTrace = (int)(traceDuration_ms/Magic.DefaultBlockDuration_ms);
            Magic.AmplifierTypes amplifierType = Magic.AmplifierTypes.original;
            double preAmpGain_ = this.preAmpGain;
            double conversionFactor_ = this.conversionFactor;

            /***
             * DataBlock
             */
            DataBlockInfo blockInfo = 
                new DataBlockInfo(blockNumber, currentTrace, 
                    nBlocksInTrace, // what our minimum user request and curve versioning depends on
                    this.medDataFilePrefix,
                    sessionStartTime, blockStartOffset,
                    traceStartOffset,
                    isLastBlockOfTrace, isFirstBlockOfTrace,
                    this.BlockType, activeChannels_cpy,
                    this.SamplingFreq_Hz, durationOfBlockInTrace_ms,
                    this.TraceDurationFromFile_ms,
                    stimulationLoop, stimulationStep, // mocked up for conductor, not defined
                    nBlocksInTrace,
                    approximateBlocksPerTrace,
                    traceDuration_ms,
                    amplifierType, preAmpGain_, conversionFactor_);

            return new TypeMed64Data(xValues, dataMatrix,
                        this.DaqVoltageRange_V, blockInfo);

        }//end-method


        #endregion

        #region internal properties

        DataBlockInfo.BlockType BlockType
        {
            get
            {
                if (SafeAsyncExecFlags == AsyncExecFlagsEnum.StepForward ||
                    SafeAsyncExecFlags == AsyncExecFlagsEnum.Start)
                {
                    if (blockNumber > maxBlockNumber)
                    {
                        maxBlockNumber = blockNumber; // unsafe, but not an issue
                        return DataBlockInfo.BlockType.ForwardNew;
                    }

                    return DataBlockInfo.BlockType.ForwardOld;
                }
                else if (SafeAsyncExecFlags == AsyncExecFlagsEnum.StepBack)
                {
                    /*
                     * Note: we don't determine INesest/NEW by mapping the file to disk because the source 
                     * is a file with a trace of a protcol as long as we choose.  We could, if we want modat
                     * playback to show the effects of INESEST in one block by tracking the increases in a 
                     * hash keyed by block number like the thumb drive does.
                     */
                    return DataBlockInfo.BlockType.Backward;
                }

                throw PDebug.Ex(this, "Invalid AsyncExecFlags");
            }//end-get

        }//end-property

        double DaqVoltageRange_V
        {
            get
            {
                if (dataFileFormat == DataFileFormat.Conductor && conductorParameterFile != null)
                {
                    /***********************
                     * DAQ type is 4AO-4US, so range is +/-10V so multiply by 2
                     * The DAQboard2000 does not multiply the Daqboard2000 gain by 2.  It expects
                     * the user to use the gain values provided by the documentation, so we'll use the same gains.
                     */
                    if (conductorParameterFile.Gain == 0.5)
                    {
                        return 10.0; // this is the full range, which we want, it will be divided by the preamp in calc
                    }
                    else if (conductorParameterFile.Gain == 1.0)
                    {
                        return 5.0; // don't damage our test data (native files need different line now)
                    }
                    else if (conductorParameterFile.Gain == 2.0)
                    {
                        return 2.5;
                    }
                    else if (conductorParameterFile.Gain == 5.0)
                    {
                        return 1.0;
                    }
                    else if (conductorParameterFile.Gain == 10.0)
                    {
                        return 0.5;
                    }
                    else if (conductorParameterFile.Gain == 20.0)
                    {
                        return 0.25;
                    }
                    else if (conductorParameterFile.Gain == 50.0)
                    {
                        return 0.1;
                    }
                    else if (conductorParameterFile.Gain == 100.0)
                    {
                        return 0.05;
                    }

                    throw PDebug.Ex(this, "Invalid DAQ gain");
                }//end-if

                /***********************
                 * DAQ type is 4AO-2USEXT, so range is +/-5V
                 * We need to use this only after regenerated and verified data in native format.
                 * NOTE!! The native binary shortcuts the metadata in the parameter file and presets it to this value!
                 */

                else if (dataFileFormat == DataFileFormat.Native && nativeDataFile != null)
                {
                    return nativeDataFile.DaqVoltageRange_V;
                }

                // should never get here
                throw PDebug.Ex(this, "Invalid data file format");
            }//end-get
        }

        #endregion

        #region Auxiliary, Input/Output and Marking Node Methods 

        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }//end-method

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }//end-method

        // note: the marking depends on the data state since we have to
        // embed time offsets and block occurrence counts with the phase marker request
        public override void MarkPhase(String phaseName)
        {
            lock (ssLock)
            {
                if (replayState != null) // PE live file and other prefills can request a phase in stop state before record state is active
                {
                    /***
                     * Get this time marker with the fewest dependencies on the calculation state of the trace we are replaying
                     */
                    double absTime_s; // compromised approximation
                    if (currentTraceDuration_ms < 500.0)
                    {
                        absTime_s = (timeStampOfCurrentTrace_ms + currentTraceDuration_ms) / 1000.0;
                    }
                    else
                    {
                        absTime_s = (timeStampOfCurrentTrace_ms + 500.0 + 50.0) / 1000.0;
                    }

                    PhaseMarkers.PhaseMarker phase =
                        new PhaseMarkers.PhaseMarker(absTime_s,
                            replayState.CurrentBlock,
                            replayState.CurrentTrace + 1,
                            phaseName);

                    // must synchronize with thread that moves through PM
                    protocol.PhaseMarkersList.Insert(phase);
                }//end-if
            }//end-lock

        }//end-method

        #endregion

        #region unit testing
		
        /*********************************************************
	     * UnitTester
	     *********************************************************/
        [TestFixture]
        public class UnitTests
        {
            int blockNum;

            /*****************************
		     * Constructor Unit Tests
		     *****************************/

            [Test]
            public void ReplayRawDataNode_StepForwardTimeRangeTest() // not the thumb drive, blockNum step 2 each block
            {
                ReplayRawDataNode replayNode = new ReplayRawDataNode(null, null);
                Assert.NotNull(replayNode);

                /***
                 * Open file
                 */
                bool valid = replayNode.OpenDataFile(@"C:\data\LogicTestData\" + "20090909_15h15m48s_4chn4trc5blk.modat", true);
                Assert.IsTrue(valid);

                Assert.IsNotNull(replayNode.nativeDataFile);
                Assert.IsTrue(replayNode.dataFileFormat == DataFileFormat.Native);

                replayNode.SafeAsyncExecFlags = AsyncExecFlagsEnum.StepForward;

                /*
                 * Initialize the engine parameters
                 */
                replayNode.replayState = new ReplayState(replayNode.settings.TraceFrom, replayNode.settings.TraceTo,
                    600.0, 1900.0, 500.0,
                    2500.0 /* assumed perfect value */,
                    20e3);

                blockNum = 1;

            
                // note: three successive main loop calls per iteration
                for (int i = 0; i < 4; i++)
                {

                    // first block
                    replayNode.PacketReady += new EventHandler(Verify100To500MsBlock);
                    replayNode.AsyncMainLoop();
                    replayNode.PacketReady -= new EventHandler(Verify100To500MsBlock);
                
                    // second block
                    replayNode.PacketReady += new EventHandler(Verify0To500MsBlock);
                    replayNode.AsyncMainLoop();
                    replayNode.PacketReady -= new EventHandler(Verify0To500MsBlock);

                    // third block
                    replayNode.PacketReady += new EventHandler(Verify0To400MsBlock);
                    replayNode.AsyncMainLoop();
                    replayNode.PacketReady -= new EventHandler(Verify0To400MsBlock);

                    blockNum += 2;
                }

                replayNode.CloseDataFile();
                Assert.IsNull(replayNode.nativeDataFile);
            }

            /*********
             * Verify DataMatrix of Native File
             */
            void Verify0To400MsBlock(object sender, EventArgs e)
            {
                Assert.NotNull(e);

                DataPacketEventArgs dpe = (e as DataPacketEventArgs);
                Assert.NotNull(dpe);

                TypeMed64Data block = (dpe.Data as TypeMed64Data);
                Assert.NotNull(block);

                Assert.AreEqual(blockNum, block.BlockInfo.BlockNumber);
                Assert.AreEqual(block.BlockInfo.TraceNumber, blockNum/5);

                Assert.AreEqual(8000, block.DataMatrix.GetLength(0));
                Assert.AreEqual(ReplayRawDataNode.nChannels, block.DataMatrix.GetLength(1));

                int offset = 5012;
                for (int ch = 0; ch < ReplayRawDataNode.nChannels; ch++)
                {
                    if (block.BlockInfo.ActiveChannels_ref[ch])
                    {
                        Assert.AreEqual((double)-5, block.DataMatrix[offset, ch]);
                    }
                }

                Assert.AreEqual(block.XValues.Length, 8000);

                // test block times
                decimal blkt0 =
                    new decimal(blockNum)*new decimal(500.0)
                    + new decimal(block.BlockInfo.TraceNumber)*new decimal(500.0); // mimic test vficiture

                decimal blkt1 = blkt0 + new decimal(400) - new decimal(0.05);
                int start = 0;
                int end = 7999;
                Console.WriteLine("VerifyBlockTimeRange:\n" + 
                    "blockType = " + block.BlockInfo.TypeOfBlock.ToString() + 
                    "  t0_ms = " + blkt0 + "  tf_ms = " + blkt1 + 
                    " actual t0_ms = " + block.XValues[start] + " actual tf_ms = " + block.XValues[end]);

                Assert.GreaterOrEqual((decimal)block.XValues[start], blkt0);
                Assert.Less((decimal)block.XValues[start], blkt0 + new decimal(20));

                Assert.GreaterOrEqual((decimal)block.XValues[end], blkt1);
                Assert.Less((decimal)block.XValues[end], blkt1 + new decimal(20));

                // necessary to support back and forth range testing as algoritms that manually merge paths can exhaustively analyze something
                if (block.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                {
                    blockNum--;
                }
                else
                {
                    blockNum++;
                }

            }//end-method

            void Verify100To500MsBlock(object sender, EventArgs e)
            {
                Assert.NotNull(e);

                DataPacketEventArgs dpe = (e as DataPacketEventArgs);
                Assert.NotNull(dpe);

                TypeMed64Data block = (dpe.Data as TypeMed64Data);
                Assert.NotNull(block);

                Assert.AreEqual(blockNum, block.BlockInfo.BlockNumber);
                Assert.AreEqual(block.BlockInfo.TraceNumber, blockNum / 5);

                Assert.AreEqual(8000, block.DataMatrix.GetLength(0));
                Assert.AreEqual(ReplayRawDataNode.nChannels, block.DataMatrix.GetLength(1));

                int offset = 3012;
                for (int ch = 0; ch < ReplayRawDataNode.nChannels; ch++)
                {
                    if (block.BlockInfo.ActiveChannels_ref[ch])
                    {
                        Assert.AreEqual((double)-5, block.DataMatrix[offset, ch]);
                    }
                }

                Assert.AreEqual(block.XValues.Length, 8000);

                // test block times
                decimal blkt0 =
                    new decimal(blockNum) * new decimal(500.0)
                    + new decimal(block.BlockInfo.TraceNumber) * new decimal(500.0) + new decimal(100.0); // mimic test vficiture

                int start = 0;

                decimal blkt1 = blkt0 + new decimal(400) - new decimal(0.05);
                int end = 7999;
                Console.WriteLine("VerifyBlockTimeRange:\n" +
                    "blockType = " + block.BlockInfo.TypeOfBlock.ToString() +
                    "  t0_ms = " + blkt0 + "  tf_ms = " + blkt1 +
                    " actual t0_ms = " + block.XValues[start] + " actual tf_ms = " + block.XValues[end]);

                Assert.GreaterOrEqual((decimal)block.XValues[start], blkt0);
                Assert.Less((decimal)block.XValues[start], blkt0 + new decimal(20));

                Assert.GreaterOrEqual((decimal)block.XValues[end], blkt1);
                Assert.Less((decimal)block.XValues[end], blkt1 + new decimal(20));

                // necessary to support back and forth range testing as algoritms that manually merge paths can exhaustively analyze something
                if (block.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                {
                    blockNum--;
                }
                else
                {
                    blockNum++;
                }

            }//end-method

            [Test]
            public void ReplayRawDataNode_StepBackwardTest()
            {
                ReplayRawDataNode replayNode = new ReplayRawDataNode(null, null);
                Assert.NotNull(replayNode);

                /***
                 * Open file
                 */
                bool valid = replayNode.OpenDataFile(@"C:\data\LogicTestData\" + "20090909_15h15m48s_4chn4trc5blk.modat", true);
                Assert.IsTrue(valid);

                Assert.IsNotNull(replayNode.nativeDataFile);
                Assert.IsTrue(replayNode.dataFileFormat == DataFileFormat.Native);

                // verify blocks when loading src forward
                replayNode.PacketReady += new EventHandler(Verify0To500MsBlock);

                replayNode.SafeAsyncExecFlags = AsyncExecFlagsEnum.StepForward;

                blockNum = 0;

                // note: one statement executes one bulk of data (block)
                for (int i = 0; i < 20; i++)
                {
                    replayNode.AsyncMainLoop();
                }

                // buffer during test
                Console.WriteLine();

                replayNode.SafeAsyncExecFlags = AsyncExecFlagsEnum.StepBack;

                blockNum = 18;

                for (int i = 0; i < 20; i++)
                {

                    replayNode.AsyncMainLoop();
                }

                replayNode.CloseDataFile();
                Assert.IsNull(replayNode.nativeDataFile);
            }

            [Test]
            public void ReplayRawDataNode_StepForwardTest()
            {
                ReplayRawDataNode replayNode = new ReplayRawDataNode(null, null);
                Assert.NotNull(replayNode);

                //verify blocks when loading src forward
                replayNode.PacketReady += new EventHandler(Verify0To500MsBlock);            

                /***
                 * Open file
                 */
                bool valid = replayNode.OpenDataFile(@"C:\data\LogicTestData\" + "20090909_15h15m48s_4chn4trc5blk.modat", true);
                Assert.IsTrue(valid);

                Assert.IsNotNull(replayNode.nativeDataFile);
                Assert.IsTrue(replayNode.dataFileFormat == DataFileFormat.Native);

                replayNode.SafeAsyncExecFlags = AsyncExecFlagsEnum.StepForward;

                blockNum = 0;

                // note: one statement executes one bulk of data (block)
                for (int i = 0; i < 20; i++)
                {
                    replayNode.AsyncMainLoop();
                }

                replayNode.CloseDataFile();
                Assert.IsNull(replayNode.nativeDataFile);
            }

            /*********
             * Verify DataMatrix of Native File
             */
            void Verify0To500MsBlock(object sender, EventArgs e)
            {
                Assert.NotNull(e);

                DataPacketEventArgs dpe = (e as DataPacketEventArgs);
                Assert.NotNull(dpe);

                TypeMed64Data block = (dpe.Data as TypeMed64Data);
                Assert.NotNull(block);

                Assert.AreEqual(block.BlockInfo.BlockNumber, blockNum);
                Assert.AreEqual(block.BlockInfo.TraceNumber, blockNum/5);

                Assert.AreEqual(10000, block.DataMatrix.GetLength(0));
                Assert.AreEqual(ReplayRawDataNode.nChannels, block.DataMatrix.GetLength(1));

                int offset = 5012;
                for (int ch = 0; ch < ReplayRawDataNode.nChannels; ch++)
                {
                    if (block.BlockInfo.ActiveChannels_ref[ch])
                    {
                        Assert.AreEqual((double)-5, block.DataMatrix[offset, ch]);
                    }
                }

                Assert.AreEqual(block.XValues.Length, 10000);

                // test block times
                decimal blkt0 =
                    new decimal(blockNum)*new decimal(500.0)
                    + new decimal(block.BlockInfo.TraceNumber)*new decimal(500.0); // mimic test vficiture

                int start = 0;
                decimal blkt1 = blkt0 + new decimal(500.0) - new decimal(0.05);
                int end = 9999;
                Console.WriteLine("VerifyBlock: blockType = " + block.BlockInfo.TypeOfBlock.ToString() + 
                    "  t0_ms = " + blkt0 + "  tf_ms = " + blkt1 + 
                    " actual t0_ms = " + block.XValues[start] + " actual tf_ms = " + block.XValues[end]);

                Assert.GreaterOrEqual((decimal)block.XValues[start], blkt0);
                Assert.Less((decimal)block.XValues[start], blkt0 + new decimal(50));

                Assert.GreaterOrEqual((decimal)block.XValues[end], blkt1);
                Assert.Less((decimal)block.XValues[end], blkt1 + new decimal(20));

                // necessary to support back and forth range testing as algoritms that manually merge paths can exhaustively analyze something
                if (block.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                {
                    blockNum--;
                }
                else
                {
                    blockNum++;
                }

            }//end-method

            [Test]
            public void ReplayRawDataNode_OpenFileTest()
            {
                ReplayRawDataNode replayNode = new ReplayRawDataNode(null, null);
                Assert.NotNull(replayNode);

                bool valid = replayNode.OpenDataFile(@"C:\data\LogicTestData\" + "20090909_15h15m48s_4chn4trc5blk.modat", true);
                Assert.IsTrue(valid);

                Assert.IsNotNull(replayNode.nativeDataFile);
                Assert.IsTrue(replayNode.dataFileFormat == DataFileFormat.Native);

                replayNode.CloseDataFile();
                Assert.IsNull(replayNode.nativeDataFile);
            }

            /****************
		     * Basic Unit Tests
		     ****************/
            [Test]
            public void ReplayRawDataNode_CreationTest()
            {
                ReplayRawDataNode replayNode = new ReplayRawDataNode(null, null);
                Assert.NotNull(replayNode);
            }

        }//end-class - test


        #endregion

        #endregion
    }//end-class

} //end-namespace
