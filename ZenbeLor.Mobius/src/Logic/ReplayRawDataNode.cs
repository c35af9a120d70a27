using System;
using System.IO;
using System.Threading;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.MetaData;
using ZenbeLor.Mobius.Logic.Tools;
using System.Xml;
using NUnit.Framework;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Replays a MED file across the network.
    /// </summary>
    public class ReplayRawDataNode : BaseAsyncProducerNode
    {
        private const int startingBlockNumber = -1; // we pre-increment the block number when writing it out

        // We only support files with 16 electrodes, each with 4 channels
        private const int nChannels = 64;

        /// <summary>
        /// Supported data file formats.
        /// </summary>
        private enum DataFileFormat { Conductor, Native, Invalid, ConductorExport }

        public const int invalidTrace = -1;

        public object ssLock = new object();

        /// <summary>
        /// The file extension from Conductor that contains parameters used to make an export file.
        /// </summary>
        public const string conductorExtension = ".med";

        /// <summary>
        /// The file extension of native data files.
        /// </summary>
        public const string nativeExtension = ".modat";

        /// <summary>
        /// Error message given if no valid data file is open for replay.
        /// </summary>
        private readonly string noDataError = "Problem: No valid data file was specified for replay.";

        /// <summary>
        /// Contains user setting that affect replay.
        /// </summary>
        public ReplayRawDataSettings settings = new ReplayRawDataSettings();

        private ReplayState replayState;

        private int blockNumber = startingBlockNumber;
        private int maxBlockNumber = startingBlockNumber;

        private DataFileFormat dataFileFormat = DataFileFormat.Invalid;

        private ConductorDataFile conductorDataFile;

        private ConductorParameterFile conductorParameterFile;

        private string medDataFilePrefix = string.Empty;

        private NativeDataFile nativeDataFile;

        private string nativeDataFilePrefix = string.Empty;

        private object propertiesLock = new object();

        private int numTracesCompleted = 0;

        private int numBlocksInTraceCompleted = 0;

        private bool isStopping = false;

        /// <summary>
        /// For running analysis on live data, indicates the full path filename and
        /// extension to save with.
        /// </summary>
        private string fullFilename = string.Empty;

#if UNIT_TESTS
        [TestFixture]
        public class UnitTests
        {
            private int blockNum;

            [Test]
            public void ReplayRawDataNode_CreationTest()
            {
                ReplayRawDataNode rrd = new ReplayRawDataNode(null, null);
                Assert.NotNull(rrd);
            }

            [Test]
            public void ReplayRawDataNode_OpenFileTest()
            {
                ReplayRawDataNode rrd = new ReplayRawDataNode(null, null);
                Assert.NotNull(rrd);
                bool b = rrd.OpenDataFile(@"C:\data\LogicTestData\20090909_15h15m48s_4chn4trc5blk.modat", true);
                Assert.IsTrue(b);
                Assert.IsNotNull(rrd.nativeDataFile);
                Assert.IsTrue(rrd.dataFileFormat == DataFileFormat.Native);
                rrd.CloseDataFile();
                Assert.IsNull(rrd.nativeDataFile);
            }

            [Test]
            public void ReplayRawDataNode_StepForwardTest()
            {
                ReplayRawDataNode rrd = new ReplayRawDataNode(null, null);
                Assert.NotNull(rrd);
                rrd.PacketReady += Verify0To500MsBlock;
                bool b = rrd.OpenDataFile(@"C:\data\LogicTestData\20090909_15h15m48s_4chn4trc5blk.modat", true);
                Assert.IsTrue(b);
                Assert.IsNotNull(rrd.nativeDataFile);
                Assert.IsTrue(rrd.dataFileFormat == DataFileFormat.Native);
                rrd.SafeAsyncExecFlags = AsyncExecFlagsEnum.StepForward;
                blockNum = 0;
                for (int i = 0; i < 20; i++)
                {
                    rrd.AsyncMainLoop();
                }

                rrd.CloseDataFile();
                Assert.IsNull(rrd.nativeDataFile);
            }

            private void Verify0To500MsBlock(object sender, EventArgs e)
            {
                Assert.NotNull(e);
                DataPacketEventArgs dpea = e as DataPacketEventArgs;
                Assert.NotNull(dpea);
                TypeMed64Data med64 = dpea.Data as TypeMed64Data;
                Assert.NotNull(med64);
                Assert.AreEqual(med64.BlockInfo.BlockNumber, blockNum);
                Assert.AreEqual(med64.BlockInfo.TraceNumber, blockNum / 5); // blocksperfragment
                #region Verify number of rows, columns, active channels, similar buffer length
                Assert.AreEqual(10000, med64.DataMatrix.GetLength(0)); // rows is the actual data buffer
                Assert.AreEqual(nChannels, med64.DataMatrix.GetLength(1)); // cols ergo is nChannels
                // assert that the data is in the correct columns
                int x = 5012;
                for (int i = 0; i < nChannels; i++)
                {
                    if (med64.BlockInfo.ActiveChannels_ref[i])
                    {
                        Assert.AreEqual(-5, med64.DataMatrix[x, i]);
                    }
                }
                Assert.AreEqual(med64.XValues.Length, 10000); // buffersize
                #endregion Verify number of rows, columns, active channels, similar buffer length
                #region Verify time range
                // Verify that the first sample in the block occurs at t0_ms, and that
                // the last sample in the block occurs at tf_ms
                decimal t0_ms = blockNum * 500 + med64.BlockInfo.TraceNumber * 500;
                decimal tf_ms = t0_ms + (decimal)500 - 0.05m;
                int iFirstSample = 0;
                int iLastSample = med64.DataMatrix.GetLength(0) - 1; // also == med64.XValues.Length - 1;
                string s = "VerifyBlock: blockType = " + med64.BlockInfo.TypeOfBlock.ToString()
                    + "  t0_ms = " + t0_ms + "  tf_ms = " + tf_ms
                    + " actual t0_ms = " + med64.XValues[iFirstSample] + " actual tf_ms = " + med64.XValues[iLastSample];
                Console.WriteLine(s);
                Assert.GreaterOrEqual(med64.XValues[iFirstSample], t0_ms);
                Assert.Less(med64.XValues[iFirstSample], t0_ms + 50);
                Assert.GreaterOrEqual(med64.XValues[iLastSample], tf_ms);
                Assert.Less(med64.XValues[iLastSample], tf_ms + 20);
                #endregion Verify time range

                if (med64.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                {
                    blockNum--;
                }
                else
                {
                    blockNum++;
                }
            }

            [Test]
            public void ReplayRawDataNode_StepForwardTimeRangeTest()
            {
                // This test opens a test file and emits blocks from 100 - 500, 0 - 500, then 0 - 400 ms,
                // then the next trace similarly.
                ReplayRawDataNode rrd = new ReplayRawDataNode(null, null);
                Assert.NotNull(rrd);

                // load file: "C:\data\LogicTestData\20090909_15h15m48s_4chn4trc5blk.modat"
                bool b = rrd.OpenDataFile(@"C:\data\LogicTestData\20090909_15h15m48s_4chn4trc5blk.modat", true);
                Assert.IsTrue(b);
                Assert.IsNotNull(rrd.nativeDataFile);
                Assert.IsTrue(rrd.dataFileFormat == DataFileFormat.Native);

                // Step forward through a few traces, checking time ranges at each block
                rrd.SafeAsyncExecFlags = AsyncExecFlagsEnum.StepForward;
                rrd.replayState = new ReplayState(rrd.settings.TraceFrom, rrd.settings.TraceTo, 
                    600, 1900, 500, 2500, 20000);
                blockNum = 1; // these will be: 1, 2, 3, 5, 6, 7, 9, 10, 11 , 13, 14, 15
                for (int i = 0; i < 4; i++)
                {
                    rrd.PacketReady += Verify100To500MsBlock;
                    rrd.AsyncMainLoop();
                    rrd.PacketReady -= Verify100To500MsBlock;

                    rrd.PacketReady += Verify0To500MsBlock;
                    rrd.AsyncMainLoop();
                    rrd.PacketReady -= Verify0To500MsBlock;

                    rrd.PacketReady += Verify0To400MsBlock;
                    rrd.AsyncMainLoop();
                    rrd.PacketReady -= Verify0To400MsBlock;

                    blockNum += 2;
                }

                rrd.CloseDataFile();
                Assert.IsNull(rrd.nativeDataFile);
            }

            private void Verify0To400MsBlock(object sender, EventArgs e)
            {
                Assert.NotNull(e);
                DataPacketEventArgs dpea = e as DataPacketEventArgs;
                Assert.NotNull(dpea);
                TypeMed64Data med64 = dpea.Data as TypeMed64Data;
                Assert.NotNull(med64);
                Assert.AreEqual(blockNum, med64.BlockInfo.BlockNumber);
                Assert.AreEqual(med64.BlockInfo.TraceNumber, blockNum / 5); // blocksperfragment
                #region Verify number of rows, columns, active channels, similar buffer length
                Assert.AreEqual(8000, med64.DataMatrix.GetLength(0)); // rows is the actual data buffer
                Assert.AreEqual(nChannels, med64.DataMatrix.GetLength(1)); // cols ergo is nChannels
                // assert that the data is in the correct columns
                int x = 5012;
                for (int i = 0; i < nChannels; i++)
                {
                    if (med64.BlockInfo.ActiveChannels_ref[i])
                    {
                        Assert.AreEqual(-5, med64.DataMatrix[x, i]);
                    }
                }
                Assert.AreEqual(med64.XValues.Length, 8000); // buffersize
                #endregion Verify number of rows, columns, active channels, similar buffer length
                #region Verify time range
                // Verify that the first sample in the block occurs at t0_ms, and that
                // the last sample in the block occurs at tf_ms
                decimal t0_ms = blockNum * 500 + med64.BlockInfo.TraceNumber * 500;
                decimal tf_ms = t0_ms + (decimal)400 - 0.05m;
                int iFirstSample = 0;
                int iLastSample = med64.DataMatrix.GetLength(0) - 1; // also == med64.XValues.Length - 1;
                string s = "VerifyBlockTimeRange:\nblockType = " + med64.BlockInfo.TypeOfBlock.ToString()
                    + "  t0_ms = " + t0_ms + "  tf_ms = " + tf_ms
                    + " actual t0_ms = " + med64.XValues[iFirstSample] + " actual tf_ms = " + med64.XValues[iLastSample];
                Console.WriteLine(s);
                Assert.GreaterOrEqual(med64.XValues[iFirstSample], t0_ms);
                Assert.Less(med64.XValues[iFirstSample], t0_ms + 20);
                Assert.GreaterOrEqual(med64.XValues[iLastSample], tf_ms);
                Assert.Less(med64.XValues[iLastSample], tf_ms + 20);
                #endregion Verify time range

                if (med64.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                {
                    blockNum--;
                }
                else
                {
                    blockNum++;
                }
            }

            private void Verify100To500MsBlock(object sender, EventArgs e)
            {
                Assert.NotNull(e);
                DataPacketEventArgs dpea = e as DataPacketEventArgs;
                Assert.NotNull(dpea);
                TypeMed64Data med64 = dpea.Data as TypeMed64Data;
                Assert.NotNull(med64);
                Assert.AreEqual(blockNum, med64.BlockInfo.BlockNumber);
                Assert.AreEqual(med64.BlockInfo.TraceNumber, blockNum / 5); // blocksperfragment
                #region Verify number of rows, columns, active channels, similar buffer length
                Assert.AreEqual(8000, med64.DataMatrix.GetLength(0)); // rows is the actual data buffer
                Assert.AreEqual(nChannels, med64.DataMatrix.GetLength(1)); // cols ergo is nChannels
                // assert that the data is in the correct columns
                int x = 3012;
                for (int i = 0; i < nChannels; i++)
                {
                    if (med64.BlockInfo.ActiveChannels_ref[i])
                    {
                        Assert.AreEqual(-5, med64.DataMatrix[x, i]);
                    }
                }
                Assert.AreEqual(med64.XValues.Length, 8000); // buffersize
                #endregion Verify number of rows, columns, active channels, similar buffer length
                #region Verify time range
                // Verify that the first sample in the block occurs at t0_ms, and that
                // the last sample in the block occurs at tf_ms
                decimal t0_ms = blockNum * 500 + med64.BlockInfo.TraceNumber * 500 + 100;
                int iFirstSample = 0;
                decimal tf_ms = t0_ms + (decimal)400 - 0.05m;
                int iLastSample = med64.DataMatrix.GetLength(0) - 1; // also == med64.XValues.Length - 1;
                string s = "VerifyBlockTimeRange:\nblockType = " + med64.BlockInfo.TypeOfBlock.ToString()
                    + "  t0_ms = " + t0_ms + "  tf_ms = " + tf_ms
                    + " actual t0_ms = " + med64.XValues[iFirstSample] + " actual tf_ms = " + med64.XValues[iLastSample];
                Console.WriteLine(s);
                Assert.GreaterOrEqual(med64.XValues[iFirstSample], t0_ms);
                Assert.Less(med64.XValues[iFirstSample], t0_ms + 20);
                Assert.GreaterOrEqual(med64.XValues[iLastSample], tf_ms);
                Assert.Less(med64.XValues[iLastSample], tf_ms + 20);
                #endregion Verify time range

                if (med64.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                {
                    blockNum--;
                }
                else
                {
                    blockNum++;
                }
            }

            [Test]
            public void ReplayRawDataNode_StepBackwardTest()
            {
                ReplayRawDataNode rrd = new ReplayRawDataNode(null, null);
                Assert.NotNull(rrd);
                rrd.PacketReady += Verify0To500MsBlock;
                bool b = rrd.OpenDataFile(@"C:\data\LogicTestData\20090909_15h15m48s_4chn4trc5blk.modat", true);
                Assert.IsTrue(b);
                Assert.IsNotNull(rrd.nativeDataFile);
                Assert.IsTrue(rrd.dataFileFormat == DataFileFormat.Native);
                rrd.SafeAsyncExecFlags = AsyncExecFlagsEnum.StepForward;
                blockNum = 0;
                for (int i = 0; i < 20; i++)
                {
                    rrd.AsyncMainLoop();
                }
                Console.WriteLine();
                rrd.SafeAsyncExecFlags = AsyncExecFlagsEnum.StepBack;
                blockNum = 18;
                for (int i = 0; i < 20; i++)
                {
                    rrd.AsyncMainLoop();
                }

                rrd.CloseDataFile();
                Assert.IsNull(rrd.nativeDataFile);
            }
        }
#endif // UNIT_TESTS

        double timeStampOfCurrentTrace_ms = 0;
        double timeStampOfPreviousTrace_ms = 0;
        double traceDuration_ms = 0;
        double currentTraceDuration_ms = 0;

        /// <summary>
        /// Used to construct this ReplayRawDataNode.
        /// </summary>
        /// <param name="node">Xml node, if recreating a previously saved node; otherwise.</param>
        /// <param name="protocol">Address of the enclosing Protocol object.</param>
        public ReplayRawDataNode(Node node, Protocol protocol) : base(node, protocol)
        {
            CreateAsyncThread();
        }

        /// <summary>
        /// Read settings from the Xml settings file.
        /// </summary>
        /// <param name="tr">Reader positioned on our settings.</param>
        public override void ReadSettingsFromXml(System.Xml.XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }

        /// <summary>
        /// Save settings to the Xml settings file.
        /// </summary>
        /// <param name="sw">Output stream for the file into which we are saving our settings.</param>
        public override void SaveSettingsToStream(System.IO.StreamWriter sw)
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }

        /// <summary>
        /// Protocol settings for conversion gain.
        /// </summary>
        public ProtocolSettings ProtocolSettings { get { return protocol.settings; } }

        /// <summary>
        /// Returns the current trace number, or invalidTrace if trace is not defined.
        /// </summary>
        public int CurrentTrace
        {
            get
            {
                if (replayState == null)
                {
                    return invalidTrace;
                }
                else
                {
                    return replayState.CurrentTrace;
                }
            }
        }

        public double CurrentStartTime { get { if (replayState == null) return double.NaN; else return replayState.CurrentTraceStartTime_ms; } }

        public double CurrentEndTime { get { if (replayState == null) return double.NaN; else return replayState.CurrentTraceEndTime_ms; } }

        public int CurrentBlock
        {
            get
            {
                return replayState == null ? invalidTrace : replayState.CurrentBlock;
            }
        }

        /// <summary>
        /// The total number of traces requested for replay.
        /// </summary>
        public int NumTracesRequested
        {
            get { if (replayState == null) return 0; else return replayState.TotalTraces; }
        }

        /// <summary>
        /// The number of traces processed in the current session.
        /// </summary>
        public int NumTracesCompleted
        {
            get { lock (propertiesLock) { return numTracesCompleted; } }
        }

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
                    return invalidTrace;
                }
                else if (dataFileFormat == DataFileFormat.Native)
                {
                    if (nativeDataFile != null)
                    {
                        return nativeDataFile.NumTraces;
                    }
                    return invalidTrace;
                }
                else
                {
                    return 0;
                }
            }
        }

        public double TraceDurationFromFile_ms
        {
            get
            {
                if (dataFileFormat == DataFileFormat.Conductor)
                {
                    if (conductorParameterFile != null)
                    {
                        double num = ((double)conductorParameterFile.OneRecordSize / conductorParameterFile.SamplingFreq_Hz * 1000);
                        return Math.Floor(num);
                    }
                    return double.NaN;
                }
                else if (dataFileFormat == DataFileFormat.Native)
                {
                    if (nativeDataFile != null)
                    {
                        return (double)nativeDataFile.TraceDuration_ms;
                    }
                    return double.NaN;
                }
                else
                {
                    return 0;
                }
            }
        }

        public bool[] ActiveChannels_cpy
        {
            get
            {
                bool[] bRet = new bool[nChannels];
                for (int i = 0; i < nChannels; i++) bRet[i] = true;
                if (dataFileFormat == DataFileFormat.Conductor)
                {
                    if (conductorParameterFile != null)
                    {
                        return conductorParameterFile.ActiveChannels_cpy;
                    }
                    return bRet;
                }
                else if (dataFileFormat == DataFileFormat.Native)
                {
                    if (nativeDataFile != null)
                    {
                        return nativeDataFile.ActiveChannels_cpy;
                    }
                    return bRet;
                }
                else
                {
                    PDebug.Tag(this, "Invalid data file format");
                    return bRet;
                }
            }
        }
        
        /// <summary>
        /// The number of blocks processed in the current trace.
        /// </summary>
        public int NumBlocksInTraceCompleted
        {
            get { lock (propertiesLock) { return numBlocksInTraceCompleted; } }
        }

        /// <summary>
        /// Sampling frequency from the file.
        /// Returns double.NaN if the open data file is null.
        /// </summary>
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
                else
                {
                    PDebug.Tag(this, "Invalid data file format");
                    return 0;
                }
            }
        }

        /// <summary>
        /// The total number of blocks requested for replay.
        /// </summary>
        public int TotalBlocksRequested { get { if (replayState == null) return 0; else return replayState.TotalBlocks; } }

        /// <summary>
        /// The number of blocks in each trace.
        /// </summary>
        public int BlocksPerTrace { get { if (replayState == null) return 0; else return replayState.BlocksPerTrace; } }

        /// <summary>
        /// Duration of one sample in milliseconds, rounded to two decimals.
        /// </summary>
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
                    return Math.Round(1000 / conductorParameterFile.SamplingFreq_Hz, 2);
                }
                else if (dataFileFormat == DataFileFormat.Native)
                {
                    if (nativeDataFile == null)
                    {
                        return double.NaN;
                    }
                    return Math.Round(1000 / nativeDataFile.SamplingFreq_Hz, 2);
                }
                else
                {
                    throw PDebug.Ex(this, "Invalid data file format");
                }
            }
        }

        /// <summary>
        /// True if the replay is at its start (or has not begun).
        /// </summary>
        public bool StartOfReplay { get { if (replayState == null) return true; else return replayState.StartOfReplay; } }

        /// <summary>
        /// True if the replay has reached its end.
        /// </summary>
        public bool EndOfReplay { get { if (replayState == null) return false; else return replayState.EndOfReplay; } }

        /// <summary>
        /// True if the node is stopping and not in a step mode.
        /// </summary>
        public bool IsStopping
        {
            get
            {
                lock (propertiesLock)
                {
                    return isStopping &&
                        (this.SafeAsyncExecFlags != AsyncExecFlagsEnum.StepForward &&
                         this.SafeAsyncExecFlags != AsyncExecFlagsEnum.StepBack);
                }
            }
        }

        /// <summary>
        /// Open a data file for replay; the format is chosen by the file extension.
        /// </summary>
        /// <param name="filename">Full path of the data file.</param>
        /// <param name="forceSettings">If true, reset the replay settings to cover the whole file.</param>
        /// <returns>True if the file was opened.</returns>
        public bool OpenDataFile(string filename, bool forceSettings)
        {
            if (string.IsNullOrEmpty(filename))
            {
                lock (ssLock)
                {
                    settings.Filename = "";
                }
                return false;
            }
            FileInfo fileInfo = new FileInfo(filename);
            if (!fileInfo.Exists)
            {
                lock (ssLock)
                {
                    settings.Filename = "";
                }
                return false;
            }
            if (fileInfo.Extension == conductorExtension)
            {
                return OpenConductorFile(filename, forceSettings);
            }
            else if (fileInfo.Extension == nativeExtension)
            {
                return OpenNativeFile(filename, forceSettings);
            }
            else
            {
                PDebug.Tag(this, "Invalid data file extension");
                return false;
            }
        }

        private bool OpenNativeFile(string filename, bool forceSettings)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }
            dataFileFormat = DataFileFormat.Native;
            if (nativeDataFile != null)
            {
                nativeDataFile.Close();
            }
            if (conductorDataFile != null)
            {
                conductorDataFile.Dispose();
                conductorDataFile = null;
            }
            nativeDataFile = new NativeDataFile();
            string sErr = nativeDataFile.OpenReadOnly(filename);
            if (sErr != null)
            {
                dataFileFormat = DataFileFormat.Invalid;
                lock (ssLock)
                {
                    settings.Filename = "";
                }
                return false;
            }

            int extensionIndex = filename.LastIndexOf(nativeExtension);
            if (extensionIndex > 0)
            {
                string[] pathParts = filename.Split(new char[] { '\\' });
                nativeDataFilePrefix = pathParts[pathParts.Length - 1];
            }

            lock (ssLock)
            {
                settings.Filename = filename;
                if (forceSettings)
                {
                    settings.TraceFrom = 0;
                    settings.TraceTo = NumTraces - 1;
                    settings.TimeFrom_ms = 0;
                    settings.TimeTo_ms = TraceDurationFromFile_ms;
                    settings.ActiveChannels_cpy = ActiveChannels_cpy;
                }
            }
            replayState = null;
            return true;
        }

        private bool OpenConductorFile(string medParameterFilename, bool forceSettings)
        {
            if (string.IsNullOrEmpty(medParameterFilename))
            {
                return false;
            }
            dataFileFormat = DataFileFormat.Conductor;
            if (nativeDataFile != null)
            {
                nativeDataFile.Close();
                nativeDataFile = null;
            }

            bool parametersAreValid;
            lock (propertiesLock)
            {
                conductorParameterFile = new ConductorParameterFile(medParameterFilename);
                if (conductorParameterFile.ParametersAreValid)
                {
                    string medDataFilename = null;
                    int extensionIndex = medParameterFilename.LastIndexOf(conductorExtension);
                    if (extensionIndex > 0)
                    {
                        medDataFilename = medParameterFilename.Remove(extensionIndex) + ".dat";
                        string[] pathParts = medDataFilename.Split(new char[] { '\\' });
                        medDataFilePrefix = pathParts[pathParts.Length - 1];
                        nativeDataFilePrefix = medDataFilePrefix;
                    }
                    if (conductorDataFile != null)
                    {
                        conductorDataFile.Dispose();
                    }
                    conductorDataFile = new ConductorDataFile(medDataFilename, conductorParameterFile);
                }
                parametersAreValid = conductorParameterFile.ParametersAreValid;
            }

            if (parametersAreValid)
            {
                lock (ssLock)
                {
                    settings.Filename = medParameterFilename;
                    if (forceSettings)
                    {
                        settings.TraceFrom = 0;
                        settings.TraceTo = NumTraces - 1;
                        settings.TimeFrom_ms = 0;
                        settings.TimeTo_ms = TraceDurationFromFile_ms;
                        settings.ActiveChannels_cpy = ActiveChannels_cpy;
                    }
                }
                replayState = null;
                return true;
            }

            conductorParameterFile = null;
            lock (ssLock)
            {
                settings.Filename = null;
                settings.TraceFrom = 0;
                settings.TraceTo = 0;
                settings.TimeFrom_ms = 0;
                settings.TimeTo_ms = 0;
            }
            dataFileFormat = DataFileFormat.Invalid;
            return false;
        }

        /// <summary>
        /// Setup global variables to handle a fresh playback from stop.
        /// </summary>
        public override string InitOnStartFromStop()
        {
            replayState = null;
            blockNumber = startingBlockNumber;
            maxBlockNumber = startingBlockNumber;
            lock (propertiesLock)
            {
                numTracesCompleted = 0;
                numBlocksInTraceCompleted = 0;
                isStopping = false;
            }
            return null;
        }

        /// <summary>
        /// Setup for a fresh recording from stop, choosing the analysis workflow file name.
        /// </summary>
        /// <returns>An error message, or null on success.</returns>
        public override string InitOnRecordFromStop()
        {
            string sErrRet = null;
            try
            {
                replayState = null;
                blockNumber = startingBlockNumber;
                maxBlockNumber = startingBlockNumber;
                lock (propertiesLock)
                {
                    numTracesCompleted = 0;
                    numBlocksInTraceCompleted = 0;
                    isStopping = false;
                }

                // If we're doing an analysis on raw data, open a workflow file to save the analysis in
                string sPath = string.Empty;
                string s2 = string.Empty;

                if (!string.IsNullOrEmpty(nativeDataFilePrefix))
                {
                    s2 = nativeDataFilePrefix;
                }
                else if (!string.IsNullOrEmpty(medDataFilePrefix))
                {
                    s2 = medDataFilePrefix;
                }

                bool bExists = false; 
                int iTryNum = 0;
                do
                {
                    iTryNum++;
                    sPath = StringAids.GenerateFileName(protocol.settings.BaseDirectory + @"\" + s2, protocol.settings.WorkflowBaseName, null, null, null, iTryNum.ToString(), "analysis", null, "moflo");
                    bExists = File.Exists(sPath);
                } while (bExists && iTryNum < 1000);
                fullFilename = sPath;
                protocol.settings.OutputVersion = iTryNum;
            }
            catch (Exception caught)
            {
                sErrRet = "Problem opening analysis workflow file." + caught.Message;
            }
            return sErrRet;
        }

        /// <summary>
        /// Post any needed cleanup actions when stopping.
        /// </summary>
        unsafe protected override void CleanupOnStop()
        {
            lock (propertiesLock) { isStopping = true; }
            replayState = null;
            blockNumber = startingBlockNumber;
            maxBlockNumber = startingBlockNumber;
            iNodeUi.UpdateDisplay();
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.StopPacket));
            lock (protocol.settings)
            {
                if (protocol.settings.OutputEnabled)
                {
                    protocol.SaveToFile(fullFilename);
                }
            }
        }

        public override void InitOnStartFromPause()
        {
            lock (propertiesLock) { isStopping = false; }
        }

        /// <summary>
        /// Post any needed cleanup actions when pausing.
        /// </summary>
        unsafe protected override void CleanupOnPause()
        {
            lock (propertiesLock) { isStopping = false; }
            iNodeUi.UpdateDisplay();
        }

        /// <summary>
        /// Post any needed cleanup actions when exiting the protocol.
        /// </summary>
        unsafe protected override void CleanupOnExit()
        {
            FirePacketReady(new ControlPacketEventArgs(ControlPacketEventArgs.ControlFlags.ExitPacket));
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
        }

        /// <summary>
        /// Main async execution loop.
        /// </summary>
        protected override void AsyncMainLoop()
        {
            if ((dataFileFormat == DataFileFormat.Native && nativeDataFile == null) ||
                (dataFileFormat == DataFileFormat.Conductor && conductorDataFile == null))
            {
                FireError(noDataError);
                return;
            }
            int iDelay = 0;
            lock (ssLock)
            {
                if (settings.NumActiveChannels == 0)
                {
                    FireError("No active channels selected");
                    return;
                }
                iDelay = settings.Delay_ms;
            }
            PumpOutDataBlock();
            Thread.Sleep(iDelay);
        }

        /// <summary>
        /// Emit the next data block according to the current execution mode.
        /// </summary>
        private void PumpOutDataBlock()
        {
            if (dataFileFormat == DataFileFormat.Invalid ||
                (dataFileFormat == DataFileFormat.Native && nativeDataFile == null) ||
                (dataFileFormat == DataFileFormat.Conductor && conductorDataFile == null))
            {
                FireError(noDataError);
                return;
            }

            if (replayState == null)
            {
                lock (ssLock)
                {
                    replayState = new ReplayState(settings.TraceFrom, settings.TraceTo, settings.TimeFrom_ms, settings.TimeTo_ms,
                        500, TraceDurationFromFile_ms, SamplingFreq_Hz);
                }
            }

            if (this.SafeAsyncExecFlags == AsyncExecFlagsEnum.StepBack)
            {
                PumpOutDataBlockStepBackwardMode();
            }
            else if (this.SafeAsyncExecFlags == AsyncExecFlagsEnum.StepForward ||
                     this.SafeAsyncExecFlags == AsyncExecFlagsEnum.Start)
            {
                if ((this.SafeAsyncExecFlags == AsyncExecFlagsEnum.StepForward) && replayState.EndOfReplay)
                {
                    PDebug.Tag(this, "Step forward is not possible; already at the end.");
                    return;
                }

                PumpOutDataBlockContinuousMode();
            }
            else
            {
                throw PDebug.Ex(this, "Invalid AsyncExecFlags");
            }
            if (iNodeUi != null)
            {
                iNodeUi.UpdateDisplay();
            }
        }

        /// <summary>
        /// Advance to the next block and emit it.
        /// </summary>
        private void PumpOutDataBlockContinuousMode()
        {
            if ((dataFileFormat == DataFileFormat.Native && nativeDataFile == null) ||
                (dataFileFormat == DataFileFormat.Conductor && conductorDataFile == null))
            {
                RequestStop();
                return;
            }

            if (replayState.EndOfReplay)
            {
                RequestPause();
                return;
            }
            blockNumber++; // Global variable, simply to track the total number (e.g., so that we can track block number across traces)
            if (blockNumber > 0)
            {
                replayState.Next();
            }
            int blockIndexIntoFile = replayState.CurrentTrace * replayState.BlocksPerTrace + replayState.CurrentBlockAsOffsetFromTraceStart;
            TypeMed64Data med64 = GetDataBlock(blockIndexIntoFile, replayState);

            if (med64 == null)
            {
                iNodeUi.WarningMessageBox("End of the file reached");
                RequestPause();
                return;
            }

            timeStampOfCurrentTrace_ms = med64.BlockInfo.TraceStartOffset.TotalMilliseconds + med64.BlockInfo.BlockStartOffset.TotalMilliseconds;
            currentTraceDuration_ms = med64.BlockInfo.TraceDuration_ms;

            FirePacketReady(new DataPacketEventArgs(med64));

            lock (propertiesLock)
            {
                numBlocksInTraceCompleted++;
                if (replayState.LastBlockOfTrace)
                {
                    numTracesCompleted++;
                }
            }

            // If we're at the end of the replay, the user will want to keep the same count of block #'s
            // -- not zero them out.  This count will be zeroed out again when the device is set to Stop
            // (restarting the replay).
            if (!replayState.EndOfReplay)
            {
                // In the case that we overshot some blocks, zero out the working variables
                if (replayState.LastBlockOfTrace)
                {
                    lock (propertiesLock)
                    {
                        numBlocksInTraceCompleted = 0;
                    }
                }
            }
        }

        private void PumpOutDataBlockStepBackwardMode()
        {
            if ((dataFileFormat == DataFileFormat.Native && nativeDataFile == null) ||
                (dataFileFormat == DataFileFormat.Conductor && conductorDataFile == null))
            {
                PDebug.Tag(this, "Step is not possible. Data file is null.");
                return;
            }

            if (replayState.StartOfReplay && (this.SafeAsyncExecFlags == AsyncExecFlagsEnum.StepBack))
            {
                PDebug.Tag(this, "Step backward is not possible; already at the start.");
                return;
            }

            if (this.SafeAsyncExecFlags == AsyncExecFlagsEnum.StepBack)
            {
                blockNumber--;
                if (blockNumber < 0) { blockNumber = 0; }

                replayState.Previous();
            }
            else
            {
                throw PDebug.Ex(this, "Step direction other than backward is not valid");
            }

            int blockIndexIntoTrace = replayState.CurrentBlockAsOffsetFromTraceStart;
            int blockIndexIntoFile = blockIndexIntoTrace + replayState.CurrentTrace * replayState.BlocksPerTrace;

            TypeMed64Data med64 = GetDataBlock(blockIndexIntoFile, replayState);

            if (med64 == null)
            {
                return;
            }

            if (med64.BlockInfo.IsFirstBlockOfTrace)
            {
                timeStampOfCurrentTrace_ms = med64.BlockInfo.TraceStartOffset.TotalMilliseconds + med64.BlockInfo.BlockStartOffset.TotalMilliseconds;
                if (med64.BlockInfo.TraceNumber >= 1)
                {
                    traceDuration_ms = timeStampOfCurrentTrace_ms - timeStampOfPreviousTrace_ms;
                }
                timeStampOfPreviousTrace_ms = timeStampOfCurrentTrace_ms;
            }

            FirePacketReady(new DataPacketEventArgs(med64));
        }

        /// <summary>
        /// Load the next data block from disk.
        /// </summary>
        private TypeMed64Data GetDataBlock(int blockIndexIntoFile, ReplayState replayState)
        {
            if (dataFileFormat == DataFileFormat.Conductor)
            {
                return GetConductorDataBlock(replayState.CurrentTrace, replayState.CurrentTraceStartTime_ms,
                    replayState.CurrentTraceEndTime_ms, blockIndexIntoFile);
            }
            else if (dataFileFormat == DataFileFormat.Native)
            {
                return GetNativeDataBlock(blockIndexIntoFile, replayState.CurrentBlockStartTime_ms,
                    replayState.CurrentBlockEndTime_ms, replayState.CurrentTrace);
            }
            else
            {
                throw PDebug.Ex(this, "Invalid data file format");
            }
        }

        /// <summary>
        /// Reads a block from the native data file and extracts the requested time range.
        /// </summary>
        /// <param name="blockIndexIntoFile"></param>
        /// <param name="startOffsetIntoBlock_ms"></param>
        /// <param name="endOffsetIntoBlock_ms"></param>
        /// <param name="currentTrace"></param>
        /// <returns>The data block, or null if there is no such block.</returns>
        private TypeMed64Data GetNativeDataBlock(int blockIndexIntoFile, double startOffsetIntoBlock_ms, double endOffsetIntoBlock_ms, int currentTrace)
        {
            if (dataFileFormat != DataFileFormat.Native)
            {
                throw PDebug.Ex(this, "This method is only valid on native data files");
            }
            if (nativeDataFile == null)
            {
                throw PDebug.Ex(this, "nativeDataFile is null");
            }
            NativeDataFileBlock block = nativeDataFile.ReadBlock(blockIndexIntoFile);
            if (block == null)
            {
                return null;
            }

            int numOriginalSamples = block.NumSamples;
            bool[] activeChannels = null;
            lock (ssLock)
            {
                activeChannels = settings.ActiveChannels_cpy; // Fast & slow
            }
            decimal samplesPerMs = (decimal)(SamplingFreq_Hz / 1000);
            decimal startSample = (decimal)startOffsetIntoBlock_ms * samplesPerMs;
            decimal endSample = (decimal)endOffsetIntoBlock_ms * samplesPerMs;
            int numSamples = (int)endSample - (int)startSample + 1;
            Console.WriteLine(string.Format("GetNativeDataBlock:\nnumOriginalSamples = {0} numSamples = {1} startSample = {2} endSample = {3}", numOriginalSamples, numSamples, startSample, endSample));
            double[] xValues = null;
            double[,] dataMatrix = null;
            try
            {
                xValues = new double[numSamples];
                dataMatrix = new double[numSamples, nChannels];
            }
            catch (Exception caught) { throw caught; }
            double[,] data = block.Data;
            double timeStepPerSample_ms = 1000.0 / SamplingFreq_Hz;
            for (int j = (int)startSample, i = 0; j <= (int)endSample && i < numOriginalSamples && j < data.GetLength(0); j++, i++)
            {
                xValues[i] = block.BlockStartOffset.TotalMilliseconds + startOffsetIntoBlock_ms + i * timeStepPerSample_ms;
                xValues[i] = Math.Round(xValues[i], 2);
                for (int k = 0; k < nChannels; k++)
                {
                    if (activeChannels[k])
                    {
                        dataMatrix[i, k] = data[j, k]; // Fast
                    }
                }
            }

            double blockDuration_ms = numSamples * timeStepPerSample_ms;
            DataBlockInfo bi = new DataBlockInfo(blockIndexIntoFile, currentTrace, nativeDataFilePrefix,
                nativeDataFile.SessionStartTime, block.BlockStartOffset, block.TraceStartOffset, block.IsLastBlockOfTrace,
                block.IsFirstBlockOfTrace, BlockType, activeChannels, SamplingFreq_Hz, blockDuration_ms, TraceDurationFromFile_ms, 
                block.StimulationLoop, block.StimulationStep);
            
            return new TypeMed64Data(xValues, dataMatrix, DaqVoltageRange_V, bi);
        }

        /// <summary>
        /// Reads the requested time range of a trace from the Conductor data file.
        /// </summary>
        /// <param name="currentTrace"></param>
        /// <param name="startTime_ms"></param>
        /// <param name="endTime_ms"></param>
        /// <param name="blockNumber"></param>
        /// <returns></returns>
        private TypeMed64Data GetConductorDataBlock(int currentTrace, double startTime_ms, double endTime_ms, int blockNumber)
        {
            if (dataFileFormat != DataFileFormat.Conductor)
            {
                throw PDebug.Ex(this, "This method is only valid on Conductor data files");
            }

            double[] xValues = null;
            double[,] dataMatrix = null;
            bool[] activeChannels;
            double timeFrom_ms;
            double timeTo_ms;

            lock (ssLock)
            {
                activeChannels = settings.ActiveChannels_cpy;// Fast & slow
                timeFrom_ms = settings.TimeFrom_ms;
                timeTo_ms = settings.TimeTo_ms;
            }

            lock (propertiesLock)
            {
                double[,] bufForDataFile = null;
                conductorDataFile.GetTrace(currentTrace, startTime_ms, endTime_ms, out bufForDataFile);
                if (bufForDataFile == null)
                {
                    throw PDebug.Ex(this, "dataMatrix is null");
                }

                int numOriginalSamples = bufForDataFile.GetLength(0);
                xValues = new double[numOriginalSamples];

                dataMatrix = new double[numOriginalSamples, nChannels];
                for (int i = 0; i < numOriginalSamples; i++)
                {
                    xValues[i] = bufForDataFile[i, 0];
                    for (int k = 0; k < nChannels; k++)
                    {
                        if (activeChannels[k])
                        {
                            dataMatrix[i, k] = bufForDataFile[i, k + 1]; // Fast
                        }
                    }
                }
            }

            double timeStep = 1000 / (SamplingFreq_Hz);
            double blockDuration_ms = Math.Round(endTime_ms - startTime_ms + timeStep, 2);

            TimeSpan blockStartOffset = new TimeSpan(Convert.ToInt64(startTime_ms * TimeSpan.TicksPerMillisecond));
            TimeSpan traceStartOffset =
                new TimeSpan(Convert.ToInt64(currentTrace *
                    (TraceDurationFromFile_ms + conductorParameterFile.InterTraceDuration_ms) * TimeSpan.TicksPerMillisecond));

            bool isLastBlockOfTrace = startTime_ms + blockDuration_ms >= timeTo_ms;
            bool isFirstBlockOfTrace = startTime_ms == timeFrom_ms;
            DateTime startTimeOfSession = conductorParameterFile.StartDateTime;
            int loop = -1;
            int step = -1;
            DataBlockInfo bi = new DataBlockInfo(blockNumber, currentTrace, medDataFilePrefix, startTimeOfSession,
                blockStartOffset, traceStartOffset, isLastBlockOfTrace, isFirstBlockOfTrace, BlockType, activeChannels,
                SamplingFreq_Hz, blockDuration_ms, TraceDurationFromFile_ms, loop, step);
            return new TypeMed64Data(xValues, dataMatrix, DaqVoltageRange_V, bi);
        }

        private DataBlockInfo.BlockType BlockType
        {
            get
            {
                if (this.SafeAsyncExecFlags == AsyncExecFlagsEnum.StepForward ||
                    this.SafeAsyncExecFlags == AsyncExecFlagsEnum.Start)
                {
                    if (blockNumber > maxBlockNumber)
                    {
                        maxBlockNumber = blockNumber;
                        return DataBlockInfo.BlockType.ForwardNew;
                    }
                    else
                    {
                        return DataBlockInfo.BlockType.ForwardOld;
                    }
                }
                else if (this.SafeAsyncExecFlags == AsyncExecFlagsEnum.StepBack)
                {
                    return DataBlockInfo.BlockType.Backward;
                }
                else
                {
                    throw PDebug.Ex(this, "Invalid AsyncExecFlags");
                }
            }
        }

        /// <summary>
        /// DAQ voltage range: derived from the gain for Conductor files, read from the file for native data.
        /// </summary>
        private double DaqVoltageRange_V
        {
            get
            {
                if ((dataFileFormat == DataFileFormat.Conductor) && (conductorParameterFile != null))
                {
                    if (conductorParameterFile.Gain == 0.5) return 10d;
                    if (conductorParameterFile.Gain == 1) return 5d;
                    if (conductorParameterFile.Gain == 2) return 2.5;
                    if (conductorParameterFile.Gain == 5) return 1d;
                    if (conductorParameterFile.Gain == 10) return 0.5;
                    if (conductorParameterFile.Gain == 20) return 0.25;
                    if (conductorParameterFile.Gain == 50) return 0.1;
                    if (conductorParameterFile.Gain == 100) return 0.05;
                    throw PDebug.Ex(this, "Invalid DAQ gain");
                }
                else if ((dataFileFormat == DataFileFormat.Native) && (nativeDataFile != null))
                {
                    return nativeDataFile.DaqVoltageRange_V;
                }
                else
                {
                    throw PDebug.Ex(this, "Invalid data file format");
                }
            }
        }

        /// <summary>
        /// Mark the current phase of the experiment.
        /// </summary>
        public override void MarkPhase(string phaseName)
        {
            lock (ssLock)
            {
                if (replayState != null)
                {
                    double timeOfPhase_s;
                    if (currentTraceDuration_ms < 500)
                    {
                        timeOfPhase_s = (timeStampOfCurrentTrace_ms + currentTraceDuration_ms) / 1000;
                    }
                    else
                    {
                        timeOfPhase_s = (timeStampOfCurrentTrace_ms + (500 + 50)) / 1000;
                    }

                    PhaseMarkers.PhaseMarker pm = new PhaseMarkers.PhaseMarker(timeOfPhase_s,
                            replayState.CurrentBlock, replayState.CurrentTrace + 1, phaseName);
                    protocol.PhaseMarkersList.Insert(pm);
                }
            }
        }
    }
}
