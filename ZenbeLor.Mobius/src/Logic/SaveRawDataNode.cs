using System;
using System.IO;
using System.Xml;
using System.Globalization;

using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class SaveRawDataNode : BaseConsumerNode
    {
        public SaveRawDataNode(Node node, Protocol protocol)
            : base(node, protocol)
        { }

        protected override void CleanupOnStop()
        {
            ReleaseFileResources();
        }

        protected override void CleanupOnExit()
        {
            ReleaseFileResources();
        }

        public override string InitOnStartFromStop()
        {
            ReleaseFileResources();
            return null;
        }

        public override string InitOnRecordFromStop()
        {
            InitOnStartFromStop();
            return null;
        }

        public SaveRawDataSettings settings = new SaveRawDataSettings();
        public Object ssLock = new Object();

        private object openFileLock = new Object();
        private FileStream stream;
        private FileStream streamHeader;
        private string openFileName = null;
        private int openFileFormat = -1;

        private const string fileFormatVersionNumber = "20071201";

        private void ReleaseFileResources()
        {
            lock (openFileLock)
            {
                if (stream != null)
                    stream.Close();
                stream = null;

                if (streamHeader != null)
                    streamHeader.Close();
                streamHeader = null;
            }
        }

        private void OpenBinaryOutputFile(SaveRawDataSettings snapshotSettings,
            DateTime sessionStartTime,  string fileNamePrefix)
        {
            lock (openFileLock)
            {
                try
                {
                    // Format:
                    // baseDir + "\\" + fileNamePrefix + "_" + nodeCustomName + "_" + "raw data" + "_" + filename + ".bin"
                    string actualFileName = StringAids.GenerateFileName(protocol.settings.BaseDirectory + "\\" + fileNamePrefix, protocol.settings.WorkflowBaseName, node.Name, StringAids.GetIDNumber(node.Id), node.CustomName, protocol.settings.OutputVersion.ToString(), "raw data", snapshotSettings.Filename, "bin");
                   
                    stream = File.Open(actualFileName, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (Exception)
                {
                    string msg = "Failed to open file: " + snapshotSettings.Filename;
                    PDebug.Tag(this, msg);
                    stream = null;
                    FireError(msg);
                }
            }
        }

        private void OpenHeaderOutputFile(SaveRawDataSettings snapshotSettings,
            DateTime sessionStartTime, string fileNamePrefix)
        {
            lock (openFileLock)
            {
                try
                {
                    // Format:
                    // baseDir + "\\" + fileNamePrefix + "_" + nodeCustomName + "_" + "raw data header" + "_" + filename + ".csv"
                    string actualFileName = StringAids.GenerateFileName(protocol.settings.BaseDirectory + "\\" + fileNamePrefix, protocol.settings.WorkflowBaseName, node.Name, StringAids.GetIDNumber(node.Id), node.CustomName, protocol.settings.OutputVersion.ToString(), "raw data header", snapshotSettings.Filename, "csv");

                    streamHeader = File.Open(actualFileName, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (Exception)
                {
                    string msg = "Failed to open file: " + snapshotSettings.Filename;
                    PDebug.Tag(this, msg);
                    streamHeader = null;
                    FireError(msg);
                }
            }
        }

        private void OpenAsciiOutputFile(SaveRawDataSettings snapshotSettings,
            DateTime sessionStartTime, string fileNamePrefix)
        {
            lock (openFileLock)
            {
                try
                {
                    // Format:
                    // baseDir + "\\" + fileNamePrefix + "_" + nodeCustomName + "_" + "raw data" + "_" + filename + ".csv"
                    string actualFileName = StringAids.GenerateFileName(protocol.settings.BaseDirectory + "\\" + fileNamePrefix, protocol.settings.WorkflowBaseName, node.Name, StringAids.GetIDNumber(node.Id), node.CustomName, protocol.settings.OutputVersion.ToString(), "raw data", snapshotSettings.Filename, "csv");

                    stream = File.Open(actualFileName, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (Exception)
                {
                    string msg = "Failed to open file: " + snapshotSettings.Filename;
                    PDebug.Tag(this, msg);
                    stream = null;
                    FireError(msg);
                }
            }
        }

        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            SaveRawDataSettings snapshotSettings;
            lock (ssLock)
            {
                snapshotSettings = (SaveRawDataSettings)settings.Clone();
            }

            lock (protocol.settings)
            {
                if (!protocol.settings.OutputEnabled)
                    return;
            }

            // If we are the first to notice that the filename has changed, close the file and
            // zero out the start index... the next time someone tries to save a data packet,
            // we will notice the new filename and create a new file based on the new settings.
            if (snapshotSettings.Filename != openFileName || snapshotSettings.Format != openFileFormat)
            {
                ReleaseFileResources();
                openFileName = snapshotSettings.Filename;
                openFileFormat = snapshotSettings.Format;
            }

            // Being the thing that saves a packet into the actual output file.
            lock (openFileLock)
            {
                if (snapshotSettings.StorageEnabled != true)
                    return;

                // Use this to remember that the output file hasn't been created yet.
                bool firstBlockInTheFile = false;

                // Open a new output file if the filename has changed.  We'll know this by
                // seeing that we have a NULL stream object pointer.
                if (stream == null && snapshotSettings.StorageEnabled == true)
                {
                    // Mark that this is the first time we are trying to write to
                    // the output file.  Need some state information if we are appending.
                    firstBlockInTheFile = true;
                }

                TypeMed64Data med64Data = (TypeMed64Data)dpea.Data;

                // Decide which save function to use... for the ASCII our header is fixed (by us) and
                // must be printed at the top of each file.  
                switch (snapshotSettings.Format)
                {
                    case 0:
                        SaveBinaryToStream(med64Data, firstBlockInTheFile, true /* double output type */, snapshotSettings);
                        break;
                    case 1:
                        SaveBinaryToStream(med64Data, firstBlockInTheFile, false /* int16 output type */, snapshotSettings);
                        break;
                    case 2:
                        SaveAsciiToStream(med64Data, firstBlockInTheFile, snapshotSettings);
                        break;
                    default:
                        throw PDebug.Ex(this, "Invalid output file format type");
                }
            }
        }

        private void SaveAsciiToStream(TypeMed64Data medData, bool firstBlockInTheFile, SaveRawDataSettings snapshotSettings)
        {
            if (firstBlockInTheFile == true && medData.BlockInfo.TypeOfBlock == ROBlockTypes.RawData)
                OpenAsciiOutputFile(snapshotSettings, medData.BlockInfo.SessionStartTime,
                    medData.BlockInfo.StorageNamePrefix);

            double[] xValues = medData.XValues;
            double[,] dataMatrix = medData.DataMatrix;

            // Sanity checks... make sure there is data to print, that our stream was
            // successfully opened, and that we actually got a type = 0 raw data block
            // (we don't want to send spikes/freqs/etc to the file, since they are dependent
            // on settings that might have been changed while raw data was being recorded.
            bool[] activeChannels = medData.BlockInfo.ActiveChannels_ref;
            if (stream == null || xValues == null || dataMatrix == null || activeChannels == null
                || medData.BlockInfo.TypeOfBlock != ROBlockTypes.RawData)
                return;

            StreamWriter sw = new StreamWriter(stream);
            sw.NewLine = "\n";

            // If this is the first time we are saving to this file, add the header info.
            // This has to be done here because we need to do it in a locked state so
            // the previous line has the openFileLock acquired.
            if (firstBlockInTheFile == true)
            {
                stream.SetLength(0);
                sw.WriteLine("File Format Version, " + fileFormatVersionNumber);
                sw.WriteLine("Session Start Time," + medData.BlockInfo.SessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
                sw.WriteLine();

                // This is the header row.
                sw.Write("time_ms");
                for (int c = 0; c < medData.BlockInfo.NumChannels; c++)
                    if (activeChannels[c])
                        sw.Write(", ch{0}_mV", c + 1);
                sw.WriteLine();
            }

            for (int c = 0; c < medData.Length; c++)
            {
                if (double.IsNaN(xValues[c]))
                    continue;

                // Print one row of the table per time stamp.
                sw.Write(xValues[c].ToString(CultureInfo.InvariantCulture));

                for (int col = 0; col < medData.BlockInfo.NumChannels; col++)
                    if (activeChannels[col])
                        sw.Write(", " + (double.IsNaN(dataMatrix[c, col]) ? "" : dataMatrix[c, col].ToString(CultureInfo.InvariantCulture)));

                // Finish the line and push to disk.
                sw.WriteLine();
            }

            sw.Flush();
        }

        public void SaveBinaryToStream(TypeMed64Data medData, bool firstBlockInTheFile, bool outputTypeIsDoubles, SaveRawDataSettings snapshotSettings)
        {
            if (firstBlockInTheFile == true)
            {
                OpenHeaderOutputFile(snapshotSettings, medData.BlockInfo.SessionStartTime,
                    medData.BlockInfo.StorageNamePrefix);

                SaveHeaderToStream(medData, !outputTypeIsDoubles, snapshotSettings);
                OpenBinaryOutputFile(snapshotSettings, medData.BlockInfo.SessionStartTime,
                    medData.BlockInfo.StorageNamePrefix);
            }

            double[] xValues = medData.XValues;
            double[,] dataMatrix = medData.DataMatrix;
            if (stream == null || xValues == null || dataMatrix == null
                || medData.BlockInfo.TypeOfBlock != ROBlockTypes.RawData)
                return;

            BinaryWriter bw = new BinaryWriter(stream);
            bool[] activeChannels = medData.BlockInfo.ActiveChannels_ref;

            for (int newDataIndex = 0; newDataIndex < medData.Length; newDataIndex++)
                for (int c = 0; c < medData.BlockInfo.NumChannels; c++)
                    if (activeChannels[c])
                    {
                        if (outputTypeIsDoubles == true)
                        {
                            // Body contains array of doubles (one row per point in time, one column for each channel).
                            bw.Write(dataMatrix[newDataIndex, c]);
                        }
                        else
                        {
                            double voltage = dataMatrix[newDataIndex, c];
                            // Convert from voltage to scaled short.  Make sure that it is scaled to fit within 65536 bits.
                            // We also add/subtract 0.5 so that we round properly (e.g. 1.5 --> 2, -1.5 --> -2)
                            // Rounding correctly makes this scheme accurate to within one bit.
                            double scaled = voltage / medData.DaqVoltageRange_V * 32767.0;
                            if (double.IsNaN(scaled))
                                scaled = 0;
                            scaled = Math.Max(-32767.0, Math.Min(32767.0, scaled));
                            short ranged_val = (short)(scaled + (scaled < 0 ? -0.5 : 0.5));
                            bw.Write(ranged_val);
                        }
                    }

            bw.Flush();
        }

        private void SaveHeaderToStream(TypeMed64Data medData, bool showConversionFactor, SaveRawDataSettings snapshotSettings)
        {
            // Sanity checks... make sure there is data to print, that our stream is open,
            // and that we just captured a RawData block type (not a derived quantity).
            if (streamHeader == null || medData.BlockInfo.TypeOfBlock != ROBlockTypes.RawData)
                return;

            StreamWriter sw = new StreamWriter(streamHeader);
            sw.NewLine = "\n";
            streamHeader.SetLength(0);

            sw.WriteLine("File Format Version, " + fileFormatVersionNumber);
            sw.WriteLine("Session Start Time, {0}", medData.BlockInfo.SessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
            sw.WriteLine("Sampling freq (Hz), {0}", medData.BlockInfo.SamplingFreq_Hz);
            if (showConversionFactor == true)
            {
                double conversion_factor = medData.DaqVoltageRange_V / 32767 * 1000 / 1000;
                sw.WriteLine("Conversion factor: short to mV, {0}", conversion_factor);
            }

            bool[] activeChannels = medData.BlockInfo.ActiveChannels_ref;
            sw.Write("Active channels");
            for (int c = 0; c < medData.BlockInfo.NumChannels; c++)
                if (activeChannels[c])
                    sw.Write(", {0}", c + 1);
            sw.WriteLine();

            sw.Close();
            streamHeader = null;
        }

        #region --== LOAD and SAVE ==--
        
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                settings.ReadFromXml(tr);
            }
        }

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                settings.SaveToStream(sw);
            }
        }
        #endregion
    }
}
