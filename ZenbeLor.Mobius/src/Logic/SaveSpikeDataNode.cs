/*
 * Consumer node that writes each incoming spike-data packet to a CSV file. The GUI edits settings
 * under ssLock, and ReceiveDataPacket works from a clone of them for each packet. The file is
 * opened lazily on the first packet that arrives with storage enabled and stays open across
 * packets. It is closed on stop, on exit, on a new start or record, or when the filename changes,
 * and every access to the stream goes through openFileLock.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Logic for SaveSpikeData - takes in TypeCumulativeInterspike data and saves to disk
    /// </summary>
    public class SaveSpikeDataNode : BaseConsumerNode
    {
        // file handle
        private FileStream stream;
        private String openFileName;
        private object openFileLock = new object();

        // lock for settings
        public object ssLock = new object();

        // settings
        public SaveSpikeDataSettings settings = new SaveSpikeDataSettings();

        public SaveSpikeDataNode(Node node, Protocol protocol)
            : base(node, protocol)
        { }

        protected override void CleanupOnStop() { ReleaseFileResources(); }

        protected override void CleanupOnExit() { ReleaseFileResources(); }

        public override String InitOnStartFromStop()
        {
            ReleaseFileResources();
            return null;
        }

        public override String InitOnRecordFromStop()
        {
            InitOnStartFromStop();
            return null;
        }

        private void ReleaseFileResources()
        {
            // Called from the stop, exit and restart paths, so it handles a stream that is already
            // closed or was never opened.
            lock (openFileLock)
            {
                if (stream != null)
                    stream.Close();
                stream = null;
            }
        }

        /// <summary>
        /// Called while ReceiveDataPacket already holds openFileLock; C# locks are re-entrant, so
        /// taking the lock again here does not block.
        /// </summary>
        private void OpenOutputFile(SaveSpikeDataSettings snapshotSettings, DateTime sessionStartTime, string fileNamePrefix)
        {
            // file open happens with this call
            lock (openFileLock)
            {
                string filename = null;

                // open output file for writing if it isn't already open
                // note: file is not closed until next meas session.
                try
                {
                    filename = StringAids.GenerateFileName(protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + fileNamePrefix,
                        protocol.settings.WorkflowBaseName,
                        node.Name,
                        StringAids.GetIDNumber(node.Id),
                        node.CustomName,
                        protocol.settings.OutputVersion.ToString(),
                        @"spike data",
                        snapshotSettings.Filename,
                        "csv");
                    // FileMode.Create replaces any existing file of the same name, and
                    // FileShare.None keeps others from opening it while the node writes.
                    stream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (Exception)
                {
                    string errstring = @"Failed to open file: " + snapshotSettings.Filename;
                    PDebug.Tag(this, errstring);
                    stream = null;
                    FireError(errstring);
                }
            }
        }

        // accepts input from spike count device
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            // get snapshot of settings
            SaveSpikeDataSettings ss;
            // Working from a clone leaves the GUI thread free to edit the settings while this
            // packet is handled.
            lock (ssLock) ss = (SaveSpikeDataSettings)settings.Clone();

            // skip if output disabled
            lock (protocol.settings)
            {
                if (protocol.settings.OutputEnabled == false)
                    return;
            }

            // close file if we've changed file names while open
            if (ss.Filename != openFileName)
            {
                ReleaseFileResources();
                openFileName = ss.Filename;
            }

            // file open happens with this call
            lock (openFileLock)
            {
                bool firstBlockInTheFile = false;

                // lazy file open if storage on and we haven't already
                if (stream == null && ss.StorageEnabled)
                {
                    ITypeSaveSpikeData spikeData = (ITypeSaveSpikeData)dpea.Data;
                    OpenOutputFile(ss, spikeData.SessionStartTime, spikeData.FileNamePrefix);
                    // Tells SaveAsciiToStream that this write starts a newly created file.
                    firstBlockInTheFile = true;
                }

                // write out data
                if (stream != null && ss.StorageEnabled)
                {
                    bool timeStampsOnly;
                    int downSampleRate;
                    // These two values are read from the live settings under ssLock, not from the
                    // snapshot.
                    lock (ssLock)
                    {
                        timeStampsOnly = settings.TimeStampsOnly;
                        downSampleRate = settings.DownSampleRate;
                    }

                    ((ITypeSaveSpikeData)dpea.Data).SaveAsciiToStream(stream, firstBlockInTheFile, timeStampsOnly, downSampleRate);
                }
            }
        }

        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock) { settings.ReadFromXml(tr); }
        }

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock) { settings.SaveToStream(sw); }
        }
    }
}
