/*
 * Receives table data from a producer node and shows it as text. Each packet's data is turned into
 * a string, stored in the node's settings and then pushed to the node's UI. ssLock guards the
 * settings so that a packet arriving during an XML read or save cannot interleave with it.
 * openFileLock guards the output file stream, and every start, record, stop and exit transition
 * closes any open output file.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using ZenbeLor.Tools.Diagnostics;

using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// This node Accepts DataTable/DataTableWithHeader and playback in Results-Onlyl mode
    /// Writes to screen and files.
    /// </summary>
    public class DisplayResultsTableNode : BaseConsumerNode
    {
        private FileStream stream;
        private string openFileName;
        private object openFileLock = new object();

        /// <summary>
        /// Held whenever settings is changed, read from XML or saved to XML.
        /// </summary>
        public object ssLock = new object();	// snapshot settings lock
        public DisplayResultsTableSettings settings = new DisplayResultsTableSettings();

        public DisplayResultsTableNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
        }

        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            try
            {
                lock (ssLock) 
                { 
                    // The packet data must implement ITypeSaveAsciiData, or the cast throws.
                    settings.TableText = ((ITypeSaveAsciiData)dpea.Data).GetDataAsString(false); 
                }

                // The UI is updated after ssLock is released, so the lock is not held while the UI
                // runs.
                iNodeUi.SetSettings();
            }
            catch (Exception e)
            {
                // The rethrown exception carries only the original stack trace, as its message.
                throw new Exception(e.StackTrace);
            }

        }

        protected override void CleanupOnStop()
        {
            // Clean up if necessary.
            ReleaseFileResources();
        }

        protected override void CleanupOnExit()
        {
            // Clean up if necessary.
            ReleaseFileResources();
        }

        public override string InitOnStartFromStop()
        {
            // Clean up if necessary.
            ReleaseFileResources();

            return null;	// success
        }

        public override string InitOnRecordFromStop()
        {
            // Clean up if necessary.
            InitOnStartFromStop();

            return null;	// success
        }


        private void ReleaseFileResources()
        {
            // Closing and nulling the stream under openFileLock means OpenOutputFile and this
            // method never act on the stream at the same time. With no file open, this does
            // nothing.
            lock (openFileLock)
            {
                // Close existing stream if present
                if (stream != null)
                    stream.Close();
                stream = null;
            }
        }
    	
        private void OpenOutputFile(DisplayResultsTableSettings snapshotSettings, DateTime sessionStartTime, string fileNamePrefix, object data)
        {
            // Labels the file by the data's runtime type; any other type leaves the label empty.
            string outputdataType = string.Empty;

            // Get the data type
            if (data is TypeEPAverages)
                outputdataType = "ep averages data";
            else if (data is TypeCumulativeSpikeFrequencyData)
                outputdataType = "spike freqs data";
            else if (data is TypeCumulativeEPMeasuresData)
                outputdataType = "ep measures data";

            // Now open the file(s)
            string filenameData;
            lock(openFileLock)
            {
                try
                {
                    filenameData = StringAids.GenerateFileName(protocol.settings.BaseDirectory + @"\" + fileNamePrefix,
                            protocol.settings.WorkflowBaseName,
                            node.Name,
                            StringAids.GetIDNumber(node.Id),
                            node.CustomName,
                            protocol.settings.OutputVersion.ToString(),
                            outputdataType,
                            snapshotSettings.Filename,
                            "csv");

                    // FileMode.Create overwrites an existing file of that name, and FileShare.None
                    // keeps other handles out while the file is open.
                    stream = File.Open(filenameData, FileMode.Create, FileAccess.Write, FileShare.None);
                }
                catch (Exception)	// FileStream() catch-all
                {
                    // On any failure the stream stays null and the error is reported through
                    // FireError rather than thrown.
                    string reason = "Failed to open file: " + snapshotSettings.Filename;
                    PDebug.Tag(this, reason);
                    stream = null;

                    FireError(reason);
                }
            }
        }
        
        //-----InOut-----
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            // Reading under ssLock keeps a packet that arrives mid-read from writing TableText
            // into half-loaded settings.
            lock (ssLock) { settings.ReadFromXml(tr); }
        }

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock) { settings.SaveToStream(sw); }
        }
    }
}
