using System;
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic.Tools;

// WARNING: The methods in this file are FIRST called on the UI thread, so
// there is no need to post (Control.Invoke) to the UI thread explicitly within a method
// because they will already have been dispatched to it.
//
// WARNING: Additionaly, the methods within are ALSO called from BaseConsumerNode.ProcessingLoop()
// and hence also must honor the same threading rules as node action methods as discussed in
// ReceiveDataPacket().
//
namespace ZenbeLor.Mobius.Logic
{
    public class SaveDataNode : BaseConsumerNode
    {
        private FileStream stream;
        private string openFileName;
        private object openFileLock = new object();
        public object ssLock = new object();
        public SaveDataSettings settings = new SaveDataSettings();

        public SaveDataNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
        }

        // Called from base implementation (on background thread) when node is commanded to stop.
        // Used to clean up node-specific items.
        //
        protected override void CleanupOnStop()
        {
            ReleaseFileResources();
        }

        // Called from base implementation (on background thread) when exiting (e.g. protocol unloaded
        // or app shutting down).  Used to clean up any/all engine-specific resources.
        //
        protected override void CleanupOnExit()
        {
            ReleaseFileResources();
        }

        // Called from base implementation (on background thread) when node is commanded to begin
        // processing from completely stopped state.  Used to initialize any engine-specific resources.
        // Returns null on success, an error message otherwise.
        //
        public override string InitOnStartFromStop()
        {
            ReleaseFileResources();
            return null; // Success
        }

        public override string InitOnRecordFromStop()
        {
            InitOnStartFromStop();
            return null;
        }

        // NOTE: Intended to be thread-safe via lock() { }
        //
        private void ReleaseFileResources()
        {
            lock (openFileLock)
            {
                if (stream != null)
                    stream.Close();
                stream = null;
            }
        }

        private void OpenOutputFile(SaveDataSettings snapshotSettings, DateTime sessionStartTime,
                                    string fileNamePrefix, object data)
        {
            string tag = String.Empty;
            if (data is TypeEPAverages)
                tag = "ep averages data";
            else if (data is TypeCumulativeSpikeFrequencyData)
                tag = "spike freqs data";
            else if (data is TypeCumulativeEPMeasuresData)
                tag = "ep measures data";

            string streamPath;
            lock (openFileLock)
            {
                try
                {
                    streamPath = StringAids.GenerateFileName(
                        protocol.settings.BaseDirectory + Path.DirectorySeparatorChar + fileNamePrefix,
                        protocol.settings.WorkflowBaseName,
                        node.Name,
                        StringAids.GetIDNumber(node.Id),
                        node.CustomName,
                        protocol.settings.OutputVersion.ToString(),
                        tag,
                        snapshotSettings.Filename,
                        "csv");

                    stream = File.Open(streamPath, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (System.Exception)
                {
                    string errmsg = "Failed to open file: " + snapshotSettings.Filename;
                    PDebug.Tag(this, errmsg);
                    stream = null;
                    FireError(errmsg); // to listeners
                }
            }
        }

        // THREADING WARNING: This method is called from the UI thread when link events are processed,
        // so any changes it makes must take this into account.
        //
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            if (dpea == null)
            {
                return;
            }

            SaveDataSettings snapshotSettings;

            lock (ssLock)
            {
                snapshotSettings = (SaveDataSettings)settings.Clone();
            }

            lock (protocol.settings)
            {
                if (!protocol.settings.OutputEnabled)
                {
                    return;
                }
            }

            if (snapshotSettings.Filename != openFileName)
            {
                ReleaseFileResources();
                openFileName = snapshotSettings.Filename;
            }

            lock (openFileLock)
            {
                bool firstBlockInTheFile = false;

                if (stream == null && snapshotSettings.StorageEnabled)
                {
                    OpenOutputFile(snapshotSettings, ((ITypeSaveAsciiData)dpea.Data).SessionStartTime,
                                   ((ITypeSaveAsciiData)dpea.Data).FileNamePrefix, dpea.Data);

                    firstBlockInTheFile = true;
                }

                if (stream != null && snapshotSettings.StorageEnabled)
                {
                    ((ITypeSaveAsciiData)dpea.Data).SaveAsciiToStream(stream, firstBlockInTheFile);
                }
            }
        }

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
    }
}
