using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class DisplayRawDataNode : BaseConsumerNode
    {
        //----- Hardware data structure
        TypeMed64Data med64Data;

        //----- Settings
        public object ssLock = new object();
        public DisplayRawDataSettings settings = new DisplayRawDataSettings(); // Settings shared with UI

        //----- Data structures
        public object dataLock = new object();
        Med64DataFifo med64DataFifo = new Med64DataFifo();

        public DisplayRawDataNode(Node node, Protocol protocol)
            : base(node, protocol)
        { }

        public ProtocolSettings ProtocolSettings
        {
            get { return protocol.settings; }
        }

        #region Process packet
        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            // If there is no packet, just exit
            if (dpea == null) return;

            // Snapshot the shared settings, since we'll be using them here for a while. If UI wants to change them,
            // it'll either (a) block until we release our lock, or (b) throw an event that will reconfigure us after
            // we've finished with the packet. Either way, we still have the same set settings throughout the packet.
            DisplayRawDataSettings mySettings;
            lock (ssLock)
            { mySettings = (DisplayRawDataSettings)settings.GetSnapshot(); }
            ProcessPacket(dpea, mySettings);
        }

        public Med64DataFifo Med64DataFifo
        {
            get { lock (dataLock) { return med64DataFifo; } }
        }

        public override string InitOnStartFromStop()
        {
            lock (dataLock)
            { med64DataFifo.Clear(); }

            iNodeUi.ResetDisplay();
            return null;
        }

        public override string InitOnRecordFromStop()
        {
            InitOnStartFromStop();
            return null;
        }

        private void ProcessPacket(DataPacketEventArgs dpea, DisplayRawDataSettings snapshotSettings)
        {
            if (dpea.Data is TypeMed64Data)
            {
                if (med64Data == null)
                    med64Data = (TypeMed64Data)dpea.Data;
                else
                    PDebug.Tag(this, "Already have packet of type: " + dpea.Data.GetType());
            }
            else
            {
                throw PDebug.Ex(this, "Data type mismatch");
            }

            // Don't touch if nothing active
            if (med64Data.BlockInfo.NumActiveChannels == 0)
            {
                PDebug.Tag(this, "No active channels.");
                lock (dataLock)
                { med64Data = null; }
                return;
            }

            lock (ssLock)
            { settings.ActiveChannels_cpy = med64Data.BlockInfo.ActiveChannels_cpy; }

            // Do the buffering and process logic
            lock (dataLock)
            {
                if (med64Data == null) return;

                int fifoBlocks;
                if (snapshotSettings.TraceDuration_ms == -1)
                { fifoBlocks = 1; }
                else
                { fifoBlocks = snapshotSettings.TraceDuration_ms / 500; }

                if (med64DataFifo.Size != fifoBlocks)
                {
                    med64DataFifo.Clear();
                    med64DataFifo.Size = fifoBlocks;
                }

                if (!med64DataFifo.BlockIsInFifo(med64Data))
                {
                    if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Backward)
                        med64DataFifo.AddToStart(med64Data);
                    else if (med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.Forward ||
                        med64Data.BlockInfo.TypeOfBlock == DataBlockInfo.BlockType.ForwardOld)
                        med64DataFifo.AddToEnd(med64Data);
                    else
                        throw PDebug.Ex(this, "Invalid block type");
                }
            } // lock

            iNodeUi.UpdateDisplay();

            // Tell HW it's safe to throw again
            lock (dataLock)
            { med64Data = null; }
        }
        #endregion

        #region I/O
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            lock (ssLock) { settings.ReadFromXml(tr); }
        }

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            lock (ssLock) { settings.SaveToStream(sw); }
        }
        #endregion
    }
}
