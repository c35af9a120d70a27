using System;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Windows.Forms;
using System.Diagnostics;
using NationalInstruments.UI;
using ZenbeLor.Mobius;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Stores incoming data to a compact binary file that is accessible by the mobius.
	/// </summary>
	public class SaveRawDataNode : BaseConsumerNode
	{
		#region Constants

		private const string fileFormatVersionNumber = "20071201";
		#endregion Constants

		#region Fields and Properties and Event Wrappers

		/// <summary>
		/// The MED64 FR data file that is currently in use. This is set to null
		/// when the stream is closed.
		/// </summary>
		private FileStream stream;

		/// <summary>
		/// The header MED64 FR data file that is currently in use. This is set to null
		/// when the stream is closed.
		/// </summary>
		private FileStream streamHeader;


		// setDataStorageEnabled
		private String openFileName;
		// setDataFormat:
		private int openFileFormat = -1;

		// Uses the new fileBasedFifo class to save the attached analog data
		private FileBasedFifo fbFifo;

		private int prevTraceNumber = -1;

		// set when the native-format fifo could not be opened; cleared when file resources are released
		private bool nativeOpenFailed;
		
		/// <summary>
		/// Locking structure for the file system objects.
		/// </summary>
		private object openFileLock = new object();

		/// <summary>
		/// Locking structure for the settings snap shot.
		/// </summary>
		public object ssLock = new object();

		/// <summary>
		/// The node's notion of the data storage file being enabled or not.
		/// </summary>
		private bool fileIsOpen;


		/// <summary>
		/// keeps track of whether the associated header file is open.
		/// </summary>
		private bool binaryHeaderFileIsWritten;

		string destFileName = string.Empty;
		string srcFileName = string.Empty;
		string destHeaderFileName = string.Empty;
		string srcHeaderFileName = string.Empty;
		public SaveRawDataSettings settings = new SaveRawDataSettings();

        /// <summary>
        /// Found inside the xml packet from the HWcontrol node.
        /// </summary>
        private string uniqueDataFilePrefix = String.Empty;
        #endregion Fields and Properties and Event Wrappers


        #region Methods

        /// <summary>
        /// Constructs a new raw data storage node within a session
        /// </summary>
        public SaveRawDataNode(Node node, Protocol protocol) : base(node, protocol)
		{
            this.fbFifo = new FileBasedFifo();

            // make sure the protocol is set on our local copy
            lock (ssLock)
            {
                settings.Protocol_ref = protocol;
            }
		}

		/// <summary>
		/// Process incoming data packets. Depending on the selected format, the data
		/// is written as text, as 16-bit signed integers or doubles, or in the native format
		/// to the destination file.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="dpea"></param>
		public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
		{  
            Debug.Assert(dpea != null);
            if (dpea == null) return;

			// make a sync'ed copy
			SaveRawDataSettings settingsSnapshot;
			bool firstBlockInTheFile;
			lock (ssLock)
			{
				settingsSnapshot = (SaveRawDataSettings)this.settings.Clone();
			}

            // bail if output is disabled or storage is disabled
			Monitor.Enter(protocol.settings);
			try
			{
				if (!protocol.settings.OutputEnabled || !settingsSnapshot.StorageEnabled)
				{
					return;
				}
			}
			finally { Monitor.Exit(protocol.settings); }

			// if filename or format have changed, close down the old file and use the new setting
			if (settingsSnapshot.Filename != openFileName ||
				settingsSnapshot.Format != openFileFormat)
			{
				ReleaseFileResources();
				openFileName = settingsSnapshot.Filename;
				openFileFormat = settingsSnapshot.Format;
			}


            //lock the section that uses the file
            lock(openFileLock)
			{
				// are we facing the first block in the file?
				firstBlockInTheFile = false;
				if (!fileIsOpen && settingsSnapshot.StorageEnabled)
					firstBlockInTheFile = true;
				
				// since we are committed to storing this packet, make a sync'ed copy of it.
				TypeMed64Data medData = (TypeMed64Data) dpea.Data;

                uniqueDataFilePrefix = medData.BlockInfo.StorageNamePrefix;
				
				// dispatch output based upon format, iff the storage enable bit is on
				switch (settingsSnapshot.Format)
				{
					case 0: // ascii
						SaveAsciiToStream(medData, firstBlockInTheFile, settingsSnapshot);
						break;
					case 1: // binary short format
                        lock (ssLock)
                        {
                            if (this.settings.OneFilePerTrace)
                                SaveBinaryToStreamPerTrace(medData, firstBlockInTheFile, true, settingsSnapshot);
                            else if (this.settings.StepFilter)
                                SaveBinaryToStreamStepFilter(medData, firstBlockInTheFile, true, settingsSnapshot);
                            else
                                SaveBinaryToStream(medData, firstBlockInTheFile, true, settingsSnapshot);
                        }
						break;
					case 2: // binary doubles format
                        lock (ssLock)
                        {
                            if (this.settings.OneFilePerTrace)
                                SaveBinaryToStreamPerTrace(medData, firstBlockInTheFile, false, settingsSnapshot);
                            else if (this.settings.StepFilter)
                                SaveBinaryToStreamStepFilter(medData, firstBlockInTheFile, false, settingsSnapshot);
                            else
                                SaveBinaryToStream(medData, firstBlockInTheFile, false, settingsSnapshot);
                        }
						break;
					case 3: // NATIVE -formatted file
                        lock (ssLock)
                        {
                            if (this.settings.OneFilePerTrace)
                                SaveNativeToStreamPerTrace(medData, firstBlockInTheFile, settingsSnapshot);
                            else if (this.settings.StepFilter)
                                SaveNativeToStreamStepFilter(medData, firstBlockInTheFile, settingsSnapshot);
                            else
                                SaveNativeToStream(medData, firstBlockInTheFile, settingsSnapshot);
                        }
						break;
					default:
						throw PDebug.Ex(this, "Invalid output file format type");
				}
			}
		}

        private void SaveNativeToStream(TypeMed64Data medData, bool firstBlockInTheFile, SaveRawDataSettings snapshotSettings)
        {
            String s = null;

            if (nativeOpenFailed)
                return;

            if (firstBlockInTheFile)
            {
                string exportDirectory = String.Empty;

                // default behavior
                String name = (uniqueDataFilePrefix == null || uniqueDataFilePrefix == String.Empty) ? "no-name" : uniqueDataFilePrefix;

                // allow filename overrides
                if (snapshotSettings.Filename != String.Empty && snapshotSettings.Filename != null)
                    name = snapshotSettings.Filename;

                lock (ssLock)
                {
                    exportDirectory = settings.ExportDirectory;
                }

                // Form full path names (export directory or native data directory)
                if (exportDirectory != null && exportDirectory != String.Empty)
                    this.destFileName = exportDirectory + Path.DirectorySeparatorChar + name + ".modat";
                else
                    this.destFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + ".modat";

                // we save to the native directory, then transfer to the destination directory
                this.srcFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + ".modat";

                double preAmpGain = medData.BlockInfo.PreAmpGain;           // get this from block -ref- ... RigConfig may have updated this....

                // pick up the conversion factor from the block info
                double conversionFactor = medData.BlockInfo.ConversionFactor;

                // derive tolerance from sampling frequency, which comes from the hardware control node
                // tolerance is in discrete samples (assuming the data has shown up properly)
                // if tolerance is in samples, then pre-align buffer must == one sample
                // >= 20000Hz => 500 us data blocksize is typical
                System.Console.WriteLine("Opening file from inside SaveRawData ...");
                int maxSamplesPerChannel = (int) ((medData.BlockInfo.SamplingFreq_Hz * 500.0) / 1000.0);
                if (!fileIsOpen)      // Use flag - only do this the first time through for every file.
                    s = fbFifo.Open(this.srcFileName, snapshotSettings.StorageEnabled,
                        maxSamplesPerChannel,
                        medData.BlockInfo.NumTraces,
                        medData.BlockInfo.NumBlocksPerTrace,
                        medData.BlockInfo.SamplingFreq_Hz,
                        medData.BlockInfo.TraceDuration_ms,
                        medData.DaqVoltageRange_V,
                        preAmpGain,
                        conversionFactor,
                        medData.BlockInfo.ActiveChannels_cpy,
                        medData.BlockInfo.SessionStartTime);
                
                if (s != null)
				{
					fileIsOpen = false;
                    nativeOpenFailed = true;
                    FireError("Export raw data: Problem opening file for mobius format data streaming.");
                    return;
				}
				else
					fileIsOpen = true;				
            }

            WriteDataToFile(medData);

            // close out the file when finished with the last data block
            if (medData.BlockInfo.IsLastTrace && medData.BlockInfo.IsLastBlockOfTrace)
            {
                this.ReleaseFileResources();

                // if we need to move the file (we should have), do it now
                if (this.srcFileName != this.destFileName)
                    MoveFile(this.srcFileName, this.destFileName);
            }
        }

        public void SaveBinaryToStream(TypeMed64Data medData, bool firstBlockInTheFile, bool outputTypeIsDoubles, SaveRawDataSettings snapshotSettings)
        {
            // create a new datafile if this is the first block.
            if (firstBlockInTheFile)
            {
                string exportDirectory = String.Empty;

                // default behavior
                String name = (uniqueDataFilePrefix == null || uniqueDataFilePrefix == String.Empty) ? "no-name" : uniqueDataFilePrefix;

                // allow filename overrides
                if (snapshotSettings.Filename != String.Empty && snapshotSettings.Filename != null)
                    name = snapshotSettings.Filename;

                lock (ssLock)
                {
                    exportDirectory = settings.ExportDirectory;
                }

                // Form full path names (export directory or native data directory)
                if (exportDirectory != null && exportDirectory != String.Empty)
                {
                    this.destHeaderFileName = exportDirectory + Path.DirectorySeparatorChar + name + ".hdr";
                    this.destFileName = exportDirectory + Path.DirectorySeparatorChar + name + ".bin";
                }
                else
                {
                    this.destHeaderFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + ".hdr";
                    this.destFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + ".bin";
                }


                // we save to the native directory, then transfer to the destination directory
                this.srcHeaderFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + ".hdr";
                this.srcFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + ".bin";

                OpenHeaderOutputFile(this.srcHeaderFileName);
                this.SaveHeaderToStream(medData, !outputTypeIsDoubles, snapshotSettings);

                OpenBinaryOutputFile(this.srcFileName);
            }

            // dress the parms
            double[] xValues = medData.XValues;
            double[,] dataMatrix = medData.DataMatrix;

            // we ought to have a file open.
            if (stream == null || xValues == null || dataMatrix == null)
                return;

            BinaryWriter bw = new BinaryWriter(stream);

            bool[] activeChannelsArray = medData.BlockInfo.ActiveChannels_ref;
            // for each row, store numActiveChannels floats
            for (int t = 0; t < medData.Length; t++)
            {
                for (int c = 0; c < medData.BlockInfo.NumChannels; c++)
                {
                    if (activeChannelsArray[c] == true)
                    {
                        if (outputTypeIsDoubles == true)
                        {
                            bw.Write(dataMatrix[t, c]);
                        }
                        else
                        { // short-valued integers
                            double val = dataMatrix[t, c];
                            bw.Write((Int16)((val / medData.DaqVoltageRange_V * Magic.MaxShort) + (val < 0.0 ? -0.5 : 0.5)));
                        }
                    }
                }
            }
            bw.Flush();
            if (medData.BlockInfo.IsLastTrace && medData.BlockInfo.IsLastBlockOfTrace)
            {
                // close the data file, and move it from the source dir to the destination dir
                if (fileIsOpen)
                {
                    Monitor.Enter(openFileLock);
                    try
                    {
                        if (stream != null)
                            stream.Close();
                        stream = null;
                    }
                    finally { Monitor.Exit(openFileLock); }
                }
                if (this.srcHeaderFileName != this.destHeaderFileName && this.srcFileName != this.destFileName)
                {
                    MoveFile(this.srcHeaderFileName, this.destHeaderFileName);
                    MoveFile(this.srcFileName, this.destFileName);
                }
            }
        }

        private void SaveNativeToStreamStepFilter(TypeMed64Data medData, bool firstBlockInTheFile, SaveRawDataSettings snapshotSettings)
        {
            String s = null;

            int loopNumber = medData.BlockInfo.StimulationLoop;
            int traceNumber = medData.BlockInfo.TraceNumber;
            int stepNumber = medData.BlockInfo.StimulationStep;
            if (stepNumber < 0)
                throw new Exception("SaveNativeToStreamStepFilter: StepNumber is negative.");

            int selectedStep;
            lock (ssLock)
            {
                selectedStep = this.settings.SelectedStep;
            }
            if (firstBlockInTheFile)
            {
                string exportDirectory = String.Empty;

                // default behavior
                String name = (uniqueDataFilePrefix == null || uniqueDataFilePrefix == String.Empty) ? "no-name" : uniqueDataFilePrefix;

                // allow filename overrides
                if (snapshotSettings.Filename != String.Empty && snapshotSettings.Filename != null)
                    name = snapshotSettings.Filename;

                // constructing the format string "--step1.modat" depends upon settings step order
                // but, since we will first store the overtly array ordered 'filter data', we
                // need to move the placeholder logic to GetCurStep so that we always have the 
                // arbitrary array index, and we will compensate by scaling to the "step#" order
                // as stepNumber move inside the 'if c == selectedStep' below
                string stepStr = String.Format("{0:0#}",(selectedStep + 1));

                lock (ssLock)
                {
                    exportDirectory = settings.ExportDirectory;
                }

                // Form full path names (export directory or native data directory)
                if (exportDirectory != null && exportDirectory != String.Empty)
                    // Form full path names (export directory or native data directory)
                    this.destFileName = exportDirectory + Path.DirectorySeparatorChar + name + "--step" + stepStr + ".modat";
                else
                    this.destFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + "-step" + stepStr + ".modat";

                // for some silly reason...we save to the native directory, then transfer to the destination directory
                this.srcFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + "-step" + stepStr + ".modat";

                double preAmpGain = medData.BlockInfo.PreAmpGain;           // get this from block -ref- ... RigConfig may have updated this....

                // pick up the conversion factor from the block info
                double conversionFactor = medData.BlockInfo.ConversionFactor;

                // derive tolerance from sampling frequency, which comes from the hardware control node
                // tolerance is in discrete samples (assuming the data has shown up properly)
                // if tolerance is in samples, then pre-align buffer must == one sample
                // >= 20000Hz => 500 us data blocksize is typical
                int maxSamplesPerChannel = (int)((medData.BlockInfo.SamplingFreq_Hz * 500.0) / 1000.0);

                s = fbFifo.Open(this.srcFileName, snapshotSettings.StorageEnabled,
                                maxSamplesPerChannel, medData.BlockInfo.NumTraces, medData.BlockInfo.NumBlocksPerTrace, medData.BlockInfo.SamplingFreq_Hz, medData.BlockInfo.TraceDuration_ms,
                                medData.DaqVoltageRange_V, preAmpGain, conversionFactor, medData.BlockInfo.ActiveChannels_cpy, medData.BlockInfo.SessionStartTime);
                if (s != null)
                {
                    fileIsOpen = false;
                    throw new Exception("Export raw data: Problem opening file for native data streaming.");
                }
                else
                    fileIsOpen = true;
            }

            // there can only be one file open to write.
            if (stepNumber == selectedStep)
            { 
                PDebug.Tag("Writing data to step storage file: " + medData.BlockInfo.TraceNumber + "-" + stepNumber);

                // Yes, its super minimal real-estate in the header, and not full self describing...chances are we will need to modify the 
                // header writing to show what step settings we collected and attach them to the step data set, or as a new data set itself.

                this.WriteDataToFile(medData);

            }
            // close out the file when finished with the last data block
            if (medData.BlockInfo.IsLastTrace && medData.BlockInfo.IsLastBlockOfTrace)
            {
                ReleaseFileResources();
                // if we need to move the file (we should have), do it now
                if (this.srcFileName != this.destFileName)
                    MoveFile(this.srcFileName, this.destFileName);
            }
        }

        public void SaveBinaryToStreamStepFilter(TypeMed64Data medData, bool firstBlockInTheFile, bool outputTypeIsDoubles, SaveRawDataSettings snapshotSettings)
        {
            int stepNumber = medData.BlockInfo.StimulationStep;
            if (stepNumber < 0)
                stepNumber = 0;

            int selectedStep;
            lock (ssLock)
            {
                selectedStep = this.settings.SelectedStep;
            }
            
            // create a new datafile if this is the first block.
            if (firstBlockInTheFile)
            {
                string exportDirectory = String.Empty;

                // default behavior
                String name = (uniqueDataFilePrefix == null || uniqueDataFilePrefix == String.Empty) ? "no-name" : uniqueDataFilePrefix;

                // allow filename overrides
                if (snapshotSettings.Filename != String.Empty && snapshotSettings.Filename != null)
                    name = snapshotSettings.Filename;

                lock (ssLock)
                {
                    exportDirectory = settings.ExportDirectory;
                }

                // Form full path names (export directory or native data directory)
                if (exportDirectory != null && exportDirectory != String.Empty)
                {
                    this.destHeaderFileName = exportDirectory + Path.DirectorySeparatorChar + name + "-" + (selectedStep + 1) + ".hdr";
                    this.destFileName = exportDirectory + Path.DirectorySeparatorChar + name + "-" + (selectedStep + 1) + ".bin";
                }
                else
                {
                    this.destHeaderFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + "-" + (selectedStep + 1) + ".hdr";
                    this.destFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + "-" + (selectedStep + 1) + ".bin";
                }

                // we save to the native directory, then transfer to the destination directory
                this.srcHeaderFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + "-" + (selectedStep + 1) + ".hdr";
                this.srcFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + "-" + (selectedStep + 1) + ".bin";

                OpenHeaderOutputFile(this.srcHeaderFileName);
                this.SaveHeaderToStream(medData, !outputTypeIsDoubles, snapshotSettings);

                OpenBinaryOutputFile(this.srcFileName);
            }

            // dress the parms
            double[] xValues = medData.XValues;
            double[,] dataMatrix = medData.DataMatrix;

            // we ought to have a file open.
            if (stream == null || xValues == null || dataMatrix == null)
                return;

            BinaryWriter bw = new BinaryWriter(stream);

            bool[] activeChannelsArray = medData.BlockInfo.ActiveChannels_ref;
            // there can only be one file open to write.
            if (stepNumber == selectedStep)
            {
                // for each row, store numActiveChannels floats
                for (int t = 0; t < medData.Length; t++)
                {
                    for (int c = 0; c < medData.BlockInfo.NumChannels; c++)
                    {
                        if (activeChannelsArray[c] == true)
                        {
                            if (outputTypeIsDoubles == true)
                            {
                                bw.Write(dataMatrix[t, c]);
                            }
                            else
                            { // short-valued integers
                                double val = dataMatrix[t, c];
                                bw.Write((Int16)((val / medData.DaqVoltageRange_V * Magic.MaxShort) + (val < 0.0 ? -0.5 : 0.5)));
                            }
                        }
                    }
                }
                bw.Flush();
            }
            if (medData.BlockInfo.IsLastTrace && medData.BlockInfo.IsLastBlockOfTrace)
            {
                // close the data file, and move it from the source dir to the destination dir
                if (fileIsOpen)
                {
                    Monitor.Enter(openFileLock);
                    try
                    {
                        if (stream != null)
                            stream.Close();
                        stream = null;
                    }
                    finally { Monitor.Exit(openFileLock); }
                }
                if (this.srcHeaderFileName != this.destHeaderFileName && this.srcFileName != this.destFileName)
                {
                    MoveFile(this.srcHeaderFileName, this.destHeaderFileName);
                    MoveFile(this.srcFileName, this.destFileName);
                }
            }
        }

        private void SaveNativeToStreamPerTrace(TypeMed64Data medData, bool firstBlockInTheFile, SaveRawDataSettings snapshotSettings)
        {
            String s = null;

            int loopNumber = medData.BlockInfo.StimulationLoop;
            int traceNumber = medData.BlockInfo.TraceNumber;
            int stepNumber = medData.BlockInfo.StimulationStep;
            if (stepNumber < 0)
                stepNumber = 0;


            if (firstBlockInTheFile || traceNumber != this.prevTraceNumber)
            {
                string exportDirectory = String.Empty;

                // default behavior
                String name = (uniqueDataFilePrefix == null || uniqueDataFilePrefix == String.Empty) ? "no-name" : uniqueDataFilePrefix;

                // allow filename overrides
                if (snapshotSettings.Filename != String.Empty && snapshotSettings.Filename != null)
                    name = snapshotSettings.Filename;

                // constructing the format string "--trace1.modat" depends upon whether the traces are stepped
                // are not -- if not stepped, then we jam the original trace into the step number slot and don't
                // even consider repackaging here...
                // but, this may need to be readdressed when we integrate the average over step functionality,
                // and may need to create a placholder/design handle for the multi-step files.
                string tracePlaceholderStr = String.Format("{0:0000#}",(traceNumber + 1));

                lock (ssLock)
                {
                    exportDirectory = settings.ExportDirectory;
                }

                // Form full path names (export directory or native data directory)
                if (exportDirectory != null && exportDirectory != String.Empty)
                    this.destFileName = exportDirectory + Path.DirectorySeparatorChar + name + "-trace" + tracePlaceholderStr + ".modat";
                else
                    this.destFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + "-trace" + tracePlaceholderStr + ".modat";
                PDebug.Tag(this, "Target Directory = " + this.destFileName);

                // we save to the native directory, then transfer to the destination directory
                this.srcFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + "-trace" + tracePlaceholderStr + ".modat";

                double preAmpGain = medData.BlockInfo.PreAmpGain;           // get this from block -ref- ... RigConfig may have updated this....

                // pick up the conversion factor from the block info
                double conversionFactor = medData.BlockInfo.ConversionFactor;

                // derive tolerance from sampling frequency, which comes from the hardware control node
                // tolerance is in discrete samples (assuming the data has shown up properly)
                // if tolerance is in samples, then pre-align buffer must == one sample
                // >= 20000Hz => 500 us data blocksize is typical
                System.Console.WriteLine("Opening file from inside SaveRawData ...");
                int maxSamplesPerChannel = (int)((medData.BlockInfo.SamplingFreq_Hz * 500.0) / 1000.0);

                s = fbFifo.Open(this.srcFileName, snapshotSettings.StorageEnabled,
                                maxSamplesPerChannel, 1, medData.BlockInfo.NumBlocksPerTrace, medData.BlockInfo.SamplingFreq_Hz, medData.BlockInfo.TraceDuration_ms,
                                medData.DaqVoltageRange_V, preAmpGain, conversionFactor, 
                                medData.BlockInfo.ActiveChannels_cpy, medData.BlockInfo.SessionStartTime);
                if (s != null)
                {
                    fileIsOpen = false;
                    throw new Exception("Export raw data: Problem opening file for native data streaming.");
                }
                else
                    fileIsOpen = true;

                this.prevTraceNumber = traceNumber;
            }

            WriteDataToFile(medData);

            // close out this file when finished with the last data block
            if (medData.BlockInfo.IsLastBlockOfTrace && this.fileIsOpen)
            {
                this.fbFifo.Close();
            
                // if we need to move the file (we should have), do it now
                if (this.srcFileName != this.destFileName)
                    MoveFile(this.srcFileName, this.destFileName);
            }
            // make sure the last one closes
            if (medData.BlockInfo.IsLastTrace && medData.BlockInfo.IsLastBlockOfTrace)
            {
                ReleaseFileResources();
            }
        }

        public void SaveBinaryToStreamPerTrace(TypeMed64Data medData, bool firstBlockInTheFile, bool outputTypeIsDoubles, SaveRawDataSettings snapshotSettings)
        {
            int loopNumber = medData.BlockInfo.StimulationLoop;
            int stepNumber = medData.BlockInfo.StimulationStep;
            int traceNumber = medData.BlockInfo.TraceNumber;
            if (stepNumber < 0)
                stepNumber = 0;

            // create a new datafile if this is the first block.
            if (firstBlockInTheFile || traceNumber != this.prevTraceNumber)
            {
                string exportDirectory = String.Empty;

                // default behavior
                String name = (uniqueDataFilePrefix == null || uniqueDataFilePrefix == String.Empty) ? "no-name" : uniqueDataFilePrefix;
                string tracePlaceholderStr = String.Format("{0:0000#}", (loopNumber + 1));

                // allow filename overrides
                if (snapshotSettings.Filename != String.Empty && snapshotSettings.Filename != null)
                    name = snapshotSettings.Filename;

                lock (ssLock)
                {
                    exportDirectory = settings.ExportDirectory;
                }

                // Form full path names (export directory or native data directory)
                if (exportDirectory != null && exportDirectory != String.Empty)
                {
                    this.destHeaderFileName = exportDirectory + Path.DirectorySeparatorChar + name + "-" + (stepNumber + 1) + "-" + tracePlaceholderStr + ".hdr";
                    this.destFileName = exportDirectory + Path.DirectorySeparatorChar + name + "-" + (stepNumber + 1) + "-" + tracePlaceholderStr + ".bin";
                }
                else
                {
                    this.destHeaderFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + "-" + (stepNumber + 1) + "-" + tracePlaceholderStr + ".hdr";
                    this.destFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + "-" + (stepNumber + 1) + "-" + tracePlaceholderStr + ".bin";
                }

                // we save to the native directory, then transfer to the destination directory
                this.srcHeaderFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + "-" + (stepNumber + 1) + "-" + tracePlaceholderStr + ".hdr";
                this.srcFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + "-" + (stepNumber + 1) + "-" + tracePlaceholderStr + ".bin";

                if (this.binaryHeaderFileIsWritten == false)
                {
                    OpenHeaderOutputFile(this.srcHeaderFileName);
                    this.SaveHeaderToStream(medData, !outputTypeIsDoubles, snapshotSettings);
                    this.binaryHeaderFileIsWritten = true;

                    // once the headerFS is closed, we move her adios
                    if (this.streamHeader != null)
                    	this.streamHeader.Close();
                    if (this.srcHeaderFileName != this.destHeaderFileName)
                	    MoveFile(this.srcHeaderFileName, this.destHeaderFileName);
                }

                // and, the file
                OpenBinaryOutputFile(this.srcFileName);
                this.prevTraceNumber = traceNumber;
            }

            // dress the parms
            double[] xValues = medData.XValues;
            double[,] dataMatrix = medData.DataMatrix;

            // we ought to have a file open.
            if (stream == null || xValues == null || dataMatrix == null)
                return;

            BinaryWriter bw = new BinaryWriter(stream);

            bool[] activeChannelsArray = medData.BlockInfo.ActiveChannels_ref;
            // for each row, store numActiveChannels floats
            for (int t = 0; t < medData.Length; t++)
            {
                for (int c = 0; c < medData.BlockInfo.NumChannels; c++)
                {
                    if (activeChannelsArray[c] == true)
                    {
                        if (outputTypeIsDoubles == true)
                        {
                            bw.Write(dataMatrix[t, c]);
                        }
                        else
                        { // short-valued integers
                            double val = dataMatrix[t, c];
                            bw.Write((Int16)((val / medData.DaqVoltageRange_V * Magic.MaxShort) + (val < 0.0 ? -0.5 : 0.5)));
                        }
                    }
                }
            }
            bw.Flush();
            if (medData.BlockInfo.IsLastBlockOfTrace)
            {
                // close the data file, and move it from the source dir to the destination dir if needed
                if (fileIsOpen)
                {
                    Monitor.Enter(openFileLock);
                    try
                    {
                        if (stream != null)
                            stream.Close();
                        stream = null;
                    }
                    finally { Monitor.Exit(openFileLock); }
                }
                if (this.srcFileName != this.destFileName)
                {
                    MoveFile(this.srcFileName, this.destFileName);
                }
            }
        }

        private void WriteDataToFile(TypeMed64Data medData)
        {
            int medDataLength = medData.DataMatrix.GetLength(0);
            System.Console.WriteLine("Calling WriteBlock from SaveRawData");

            this.fbFifo.WriteBlock(
                        medData.DataMatrix, medDataLength, medData.DaqVoltageRange_V,
                        medData.BlockInfo.TraceNumber, medData.BlockInfo.TraceStartOffset.TotalMilliseconds, medData.BlockInfo.BlockStartOffset.TotalMilliseconds,
                        medData.BlockInfo.IsFirstBlockOfTrace, medData.BlockInfo.IsLastBlockOfTrace,
                        medData.BlockInfo.NumTraces, medData.BlockInfo.SamplingFreq_Hz, medData.DaqVoltageRange_V,
                        medData.BlockInfo.ActiveChannels_cpy, medData.BlockInfo.SessionStartTime,
                        medData.BlockInfo.StimulationLoop, medData.BlockInfo.StimulationStep, medData.BlockInfo.PreAmpGain
                );
        }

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
            this.binaryHeaderFileIsWritten = false;
			return null;
		}


        public override string InitOnRecordFromStop()
        {
            InitOnStartFromStop();      // chain to a common delegate
            this.binaryHeaderFileIsWritten = false;

            return null;
        }

        private void ReleaseFileResources()
		{
            this.nativeOpenFailed = false;
			lock (this.openFileLock)
			{
				if (stream != null) stream.Close();
				stream = null;
				if (streamHeader != null) streamHeader.Close();
				streamHeader = null;
			}
            this.fbFifo.Close();
            this.fileIsOpen = false;
        }

        private void ReleaseFileResources(string sourceFileName, string destFileName)
        {
            lock (this.openFileLock)
            {
                if (stream != null) stream.Close();
                stream = null;
                if (streamHeader != null) streamHeader.Close();
                streamHeader = null;
            }
            this.fbFifo.Close();
            this.fileIsOpen = false;
        }

        private static void MoveFile(string sourceFileName, string destinationFileName)
        {
        	try
			{
                if (!File.Exists(sourceFileName))
                {
                    throw new Exception("Can't find file " + sourceFileName + " to move to destination directory.");
                }                
				if (File.Exists(destinationFileName))
					File.Delete(destinationFileName);
				File.Move(sourceFileName, destinationFileName);
			}
			catch (Exception ex) { MessageBox.Show("SaveRawDataNode: " + ex.Message); }
        }

        /// <summary>
		/// Open a new file for writing the binary values.
		/// </summary>
		private void OpenBinaryOutputFile(string fullFilename)
        {
            lock (this.openFileLock)
            {
                try
                {
                    stream = System.IO.File.Open(fullFilename,
                                           FileMode.Create, FileAccess.Write, FileShare.None);
                    fileIsOpen = true;
                }
                catch (Exception)
                {
                    string msg = "Failed to open file: " + fullFilename;
                    PDebug.Tag(this, msg);
                    stream = null;
                    fileIsOpen = false;
                    FireError(msg);
                }
            }
        }


        private void OpenHeaderOutputFile(string fullFilename)
        {
            lock (this.openFileLock)
            {
                try
                {
                    streamHeader = System.IO.File.Open(fullFilename,
                                                 FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (Exception)
                {
                    string msg = "Failed to open file: " + fullFilename;
                    PDebug.Tag(this, msg);
                    streamHeader = null;
                    FireError(msg);
                }
            }
        }


        private void OpenAsciiOutputFile(SaveRawDataSettings snapshotSettings, DateTime sessionStartTime)
        {
            lock (this.openFileLock)
            {
                try
                {
                    string fullFilename = string.Empty;

                    // default behavior
                    String name = (uniqueDataFilePrefix == null || uniqueDataFilePrefix == String.Empty) ? "no-name" : uniqueDataFilePrefix;

                    // allow filename overrides
                    if (snapshotSettings.Filename != String.Empty && snapshotSettings.Filename != null)
                        name = snapshotSettings.Filename;

                    destFileName = protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + name + ".csv";

                    stream = System.IO.File.Open(destFileName, FileMode.Create, FileAccess.Write, FileShare.None);
                    fileIsOpen = true;
                }
                catch (Exception)
                {
                    string msg = "Failed to open file: " + snapshotSettings.Filename;
                    PDebug.Tag(this, msg);
                    stream = null;
                    fileIsOpen = false;
                    FireError(msg);
                }
            }
        }

        private void SaveAsciiToStream(TypeMed64Data medData, bool firstBlockInTheFile, SaveRawDataSettings snapshotSettings)
        {
            // create a new datafile if this is the first block.
            if (firstBlockInTheFile)
            {
                OpenAsciiOutputFile(snapshotSettings, medData.BlockInfo.SessionStartTime);
            }

            // dress the parms
            double[] xValues = medData.XValues;
            double[,] dataMatrix = medData.DataMatrix;
            bool[] activeChannelsArray = medData.BlockInfo.ActiveChannels_ref;
            // we ought to have a file open.
            // only write data blocks -- no garbage data nor headers
            if (stream == null || xValues == null || dataMatrix == null || activeChannelsArray == null ||
                medData.BlockInfo.TypeOfBlock != DataBlockInfo.BlockType.ForwardNew)
                return;

            StreamWriter sw = new StreamWriter(stream);
            sw.NewLine = "\n";

            if (stream.Position == 0)
            {
                stream.SetLength(0);
                sw.WriteLine("File Format Version, " + fileFormatVersionNumber);
                sw.WriteLine("Session Start Time," + medData.BlockInfo.SessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
                sw.WriteLine();
                sw.Write("time_ms");
                for (int c = 0; c < medData.BlockInfo.NumChannels; c++)
                    if (activeChannelsArray[c] == true)
                        sw.Write(", ch{0}_mV", c + 1);
                sw.WriteLine();
            }

            for (int t = 0; t < medData.Length; t++)
            {
                if (double.IsNaN(xValues[t]))
                    continue;
                sw.Write(xValues[t].ToString(CultureInfo.InvariantCulture));
                for (int c = 0; c < medData.BlockInfo.NumChannels; c++)
                    if (activeChannelsArray[c] == true)
                        sw.Write(", " + (double.IsNaN(dataMatrix[t, c]) ? "" : dataMatrix[t, c].ToString(CultureInfo.InvariantCulture)));
                sw.WriteLine();
            }
            sw.Flush();

        }


        private void SaveHeaderToStream(TypeMed64Data medData, bool showConversionFactor, SaveRawDataSettings snapshotSettings)
        {
            // we ought to have a file open.
            // only write data blocks -- no garbage data nor headers
            if (streamHeader == null ||
			medData.BlockInfo.TypeOfBlock != DataBlockInfo.BlockType.ForwardNew)
                return;

            StreamWriter sw = new StreamWriter(streamHeader);
            sw.NewLine = "\n";
            streamHeader.SetLength(0);
            sw.WriteLine("File Format Version, " + fileFormatVersionNumber);
            sw.WriteLine("Session Start Time, {0}", medData.BlockInfo.SessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
            sw.WriteLine("Sampling freq (Hz), {0}", medData.BlockInfo.SamplingFreq_Hz);
            double conversionFactor_mV_from_sh;
            if (showConversionFactor)
            {
                conversionFactor_mV_from_sh = medData.DaqVoltageRange_V / Magic.MaxShort * 1000 / 1000; // mV/short
                sw.WriteLine("Conversion factor: short to mV, {0}", conversionFactor_mV_from_sh);
            }
            bool[] activeChannelsArray = medData.BlockInfo.ActiveChannels_ref;
            sw.Write("Active channels");
            for (int c = 0; c < medData.BlockInfo.NumChannels; c++)
                if (activeChannelsArray[c] == true)
                    sw.Write(", {0}", c + 1);
            sw.WriteLine();
            sw.Close();
            streamHeader = null;
        }

        #region Settings

        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock)
            {
                this.settings.ReadFromXml(tr);
            }
        }
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock)
            {
                this.settings.SaveToStream(sw);
            }
        }

        #endregion Settings

        #endregion Methods

    }
}
