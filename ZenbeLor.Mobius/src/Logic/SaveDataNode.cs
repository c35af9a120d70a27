/*
 * Writes the analysis results carried by incoming data packets as CSV text to a file that is
 * opened on the first packet needing it and then kept open across packets. ReceiveDataPacket works
 * on a clone of the settings taken under ssLock, drops the packet when protocol output is off, and
 * closes the file when the configured filename changes, so that the next write opens a new one.
 * The stream is opened, written and closed only under openFileLock, so the release done by the
 * stop, exit and start hooks cannot close it in the middle of a write.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Consumer node which receives data packets and writes them as text to an output file,
    /// which it opens when needed and closes on stop or exit.
    /// </summary>
    public class SaveDataNode : BaseConsumerNode
    {
        #region Fields
        /// <summary>
        /// Current output stream; null until the first packet with storage enabled, after a failed
        /// open, and after every release.
        /// </summary>
        FileStream stream = null;
        /// <summary>
        /// Filename setting that the current stream belongs to, compared against each packet's
        /// settings snapshot.
        /// </summary>
        string openFileName = null;

        // Used to make sure the stream doesn't get closed while this thread is accessing it
        private object openFileLock = new object();

        // Lock used only when threads other than the main one access the settings
        public object ssLock = new object();
        #endregion Fields


        #region Properties
		/// <summary>
		/// Public, so code on other threads must hold ssLock while using it; this class reads and
		/// writes it only under that lock.
		/// </summary>
		public SaveDataSettings settings = new SaveDataSettings();
		#endregion Properties

		//#########################################################################
		#region Constructors
        public SaveDataNode(Node node, Protocol protocol) : base(node, protocol) { }
		#endregion Constructors
		//#########################################################################

		//#########################################################################
		#region Methods

        /// <summary>
        /// Just in case the user has forgotten to close the file and release resources, do it here.
        /// </summary>
        protected override void CleanupOnStop()
        {
            // Each hook closes the stream so the next session opens a fresh file; repeating the
            // close does nothing because the field is set to null.
            ReleaseFileResources();
        }

        protected override void CleanupOnExit()
        {
            ReleaseFileResources();
        }

        public override string InitOnStartFromStop()
        {
            ReleaseFileResources();        // in case this wasn't closed...
            return null;   // for error message
        }

        public override string InitOnRecordFromStop()
        {
            // Recording starts with the same release as a plain start; both return null to signal
            // no error.
            InitOnStartFromStop();
            return null;   // for error message
        }

        /// <summary>
        /// Close the output file, harmless if file is already closed.
        /// </summary>
        private void ReleaseFileResources()
        {
            // Call this method when you won't need the stream anymore
            lock (openFileLock)
            {
                if (stream != null)
                    stream.Close();
                // A null stream is what makes ReceiveDataPacket open a new file on its next
                // packet.
                stream = null;              // for next thread to create another one
            }
        }

        #region OpenOutputFile
        // open a new output file
        private void OpenOutputFile(SaveDataSettings snapshotSettings, DateTime sessionStartTime, string fileNamePrefix, object data)
        {
            // The suffix puts the result type into the file name; any other data type gets an
            // empty suffix.
            string suffix = string.Empty;
            if (data is TypeEPAverages)
                suffix = "ep averages data";
            else if (data is TypeCumulativeSpikeFrequencyData)
                suffix = "spike freqs data";
            else if (data is TypeCumulativeEPMeasuresData)
                suffix = "ep measures data";
                    
            lock (openFileLock)
            {
                try
                {
                    // The name combines the protocol's base directory with the prefix, the
                    // workflow name, the node's identity, the output version, the suffix and the
                    // configured filename, with a csv extension.
                    string filename = Tools.StringAids.GenerateFileName(
                        protocol.settings.BaseDirectory + "\\" + fileNamePrefix,
                        protocol.settings.WorkflowBaseName, node.Name, Tools.StringAids.GetIDNumber(node.Id), 
                        node.CustomName, protocol.settings.OutputVersion.ToString(), 
                        suffix, 
                        snapshotSettings.Filename, "csv");

                    // FileMode.Create overwrites an existing file with the same generated name,
                    // and FileShare.None blocks other handles while it is open. The caller already
                    // holds openFileLock; C# locks are reentrant, so taking it again here does not
                    // block.
                    stream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (Exception)
                {
                    // critical error, file name is invalid or directory doesn't exist
                    string errMessage = "Failed to open file: " + snapshotSettings.Filename;
                    PDebug.Tag(this, errMessage);
                    // With the stream null the current packet is not written, and the next packet
                    // with storage enabled tries to open the file again.
                    stream = null;
                    FireError(errMessage);
                }
            }
        }
        #endregion OpenOutputFile


        //=====================================================================
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)    // ITypeSaveAsciiData data
        {
            // Get a snapshot of the settings
            SaveDataSettings ss_copy;
            // The clone lets the rest of the method run without ssLock, so settings edits made
            // during a write do not change which file is used.
            lock (ssLock)
                ss_copy = (SaveDataSettings)settings.Clone();

            // Check if output is enabled
            lock (protocol.settings)
                if (!protocol.settings.OutputEnabled)
                    return;

            if (ss_copy.Filename != openFileName)
            {
                // A changed name closes the current file, and the new one is opened below only if
                // storage is enabled. ReleaseFileResources takes openFileLock itself, so this runs
                // outside that lock.
                ReleaseFileResources();
                openFileName = ss_copy.Filename;
            }

            // file resources can only change when openFile lock is on, so we check inside the lock
            // to avoid writing to a file being changed...

            lock (openFileLock)
            {
                bool newFile = false;

                // Packet data must implement ITypeSaveAsciiData, or these casts throw
                // InvalidCastException.
                if (stream == null && ss_copy.StorageEnabled)
                {
                    OpenOutputFile(ss_copy, ((ITypeSaveAsciiData)dpea.Data).SessionStartTime, 
                        ((ITypeSaveAsciiData)dpea.Data).FileNamePrefix, dpea.Data);
                    // True only for the packet that opened the stream, and passed on to
                    // SaveAsciiToStream along with the stream.
                    newFile = true;
                }

                // Just to be extra safe...
                if (stream != null && ss_copy.StorageEnabled)
                {
                    // save data...
                    ((ITypeSaveAsciiData)dpea.Data).SaveAsciiToStream(stream, newFile);
                }
            }      
        }


        #region ReadSettingsFromXml
        /// <summary>
        /// Reads settings from an Xml file. Should be overwritten in subclasses which have settings.
        /// </summary>
        /// <param name="tr">Reference to a validating XmlTextReader</param>
        /// <returns></returns>
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            // Loaded under ssLock, so ReceiveDataPacket never clones a half-read settings object.
            lock (ssLock)
                settings.ReadFromXml(tr);
        }
        #endregion ReadSettingsFromXml


        #region SaveSettingsToStream
        /// <summary>
        /// Saves settings to a stream. Should be overwritten in subclasses which have settings.
        /// </summary>
        /// <param name="sw">Stream writer to save the settings to</param>
        public override void SaveSettingsToStream(StreamWriter sw)
        {
            // Saved under the same lock, so the written settings come from one consistent state.
            lock (ssLock)
                settings.SaveToStream(sw);
        }
        #endregion SaveSettingsToStream
		#endregion Methods
    }
}
