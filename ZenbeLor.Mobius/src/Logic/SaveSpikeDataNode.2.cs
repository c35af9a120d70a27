/*
 * Writes each spike-data packet that reaches this consumer node into a CSV file and keeps one
 * FileStream open between packets. ReceiveDataPacket takes a copy of the settings and drops the
 * packet while protocol output is off. It closes the stream when the configured filename changes,
 * opens the file when it is needed, and then hands the stream to the packet's own
 * SaveAsciiToStream. The stop, exit, start and record hooks all drop the stream, so the next
 * stored packet creates a new file.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;

// ReSharper disable once CheckNamespace
namespace ZenbeLor.Mobius.Logic {
    public class SaveSpikeDataNode : BaseConsumerNode {
    
        private FileStream stream = null;
        /// <summary>
        /// Null until the first packet arrives; it is compared and set outside openFileLock.
        /// </summary>
        private string openFileName;
        private object openFileLock = new object();       // protects stream io objects

        public object ssLock = new object();              // protects settings
        public SaveSpikeDataSettings settings = new SaveSpikeDataSettings();

        public SaveSpikeDataNode(Node node, Protocol protocol) : base(node, protocol) { }


        protected override void CleanupOnStop() {
            ReleaseFileResources();
        }

        protected override void CleanupOnExit() {
            ReleaseFileResources();
        }

        // release and null out any io objects.
        public override string InitOnStartFromStop() {
            ReleaseFileResources();
            return null; // no error
        }

        // release and null out any io objects
        public override string InitOnRecordFromStop() {
            ReleaseFileResources();
            return null; // no error
        }

        /// <summary>
        /// Can run any number of times: a null stream is skipped, and setting it to null makes the
        /// next stored packet open a file again.
        /// </summary>
        private void ReleaseFileResources() {
            lock (openFileLock) {
                if (stream != null) {
                    stream.Close();
                }
                stream = null;
            }
        }

  
        private void OpenOutputFile(SaveSpikeDataSettings snapshotSettings, DateTime sessionStartTime, string fileNamePrefix) {
            lock (openFileLock) {
                try {
                    string path = StringAids.GenerateFileName(protocol.settings.BaseDirectory +  "\\" +fileNamePrefix,
                        protocol.settings.WorkflowBaseName, node.Name, StringAids.GetIDNumber(node.Id),
                        node.CustomName, protocol.settings.OutputVersion.ToString(), "spike data",
                        snapshotSettings.Filename, "csv");

                    // FileMode.Create truncates any existing file at this path, and FileShare.None
                    // refuses other opens for as long as the stream stays open.
                    stream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (Exception) {
                    string error = "Failed to open file: " + snapshotSettings.Filename;
                    PDebug.Tag(this, error);
                    stream = null;
                    FireError(error);
                }
            }
        }

    
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea) {
           
            bool firstWriteToNewFile;

            // Copy underlying data that needs a lock
            if (dpea == null) {
                return;
            }

            SaveSpikeDataSettings snapshotSettings;
            lock (ssLock) {
                snapshotSettings = (SaveSpikeDataSettings)settings.Clone();
            }

        
            // Returning here leaves an already open stream open.
            lock (protocol.settings) {
                if (!protocol.settings.OutputEnabled) {
                    return;
                }
            }

            // A changed name closes the current stream, and the block below then opens a file
            // under the new name.
            if (snapshotSettings.Filename != openFileName) {
                ReleaseFileResources();
                openFileName = snapshotSettings.Filename;
            }

            // CPU intensive work, but we lock anyway: in case somebody messaged us with a new setting mid write ....
            lock (openFileLock) {
                
                firstWriteToNewFile = false;
                if ((stream == null) && (snapshotSettings.StorageEnabled)) {
                    // Data must implement ITypeSaveSpikeData or the cast throws; the flag is set
                    // even when the open failed, and the write below is then skipped.
                    OpenOutputFile(snapshotSettings, ((ITypeSaveSpikeData)dpea.Data).SessionStartTime, ((ITypeSaveSpikeData)dpea.Data).FileNamePrefix);
                    firstWriteToNewFile = true;
                }

                if ((stream != null) && (snapshotSettings.StorageEnabled)) {

                    bool timeStampsOnly;
                    int downsampleRate;

                    // ssLock is taken while openFileLock is held, so other code that takes both
                    // locks must use the same order. These two values come from the live settings,
                    // so edits made after the snapshot apply to this write.
                    lock (ssLock) {
                        timeStampsOnly = settings.TimeStampsOnly;
                        downsampleRate = settings.DownSampleRate;
                    }

                    ((ITypeSaveSpikeData)dpea.Data).SaveAsciiToStream(stream, firstWriteToNewFile, timeStampsOnly, downsampleRate);

                }
            }
        }

        public override void ReadSettingsFromXml(XmlTextReader tr) {
            lock (ssLock) {
                settings.ReadFromXml(tr);
            }
        }

        public override void SaveSettingsToStream(StreamWriter sw) {
            lock (ssLock) {
                settings.SaveToStream(sw);
            }
        }


    }
}
