using System.Collections.Generic;
using System.IO;
using System.Xml;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Composite spike extractor: a long-spike extractor, a spike-traces display and a channel
    /// grid in one node. Raw blocks go to both displays and the extractor; each spike packet the
    /// extractor returns goes to the traces display and downstream.
    /// </summary>
    public class ExtractSpikesAdvancedNode : BaseConsumerNode
    {
        private readonly ExtractLongSpikesNode elsNode;
        private readonly DisplayExtractedSpikesTracesNode desNode;
        private readonly GridDisplayNode gridNode;

        public ExtractSpikesAdvancedNode(Node node, Protocol protocol)
            : base(node, protocol)
        {
            // The sub-nodes share the protocol, because their screens read its settings.
            elsNode = new ExtractLongSpikesNode(null, protocol);
            desNode = new DisplayExtractedSpikesTracesNode(null, protocol);
            gridNode = new GridDisplayNode(null, protocol);
        }

        public ExtractLongSpikesNode ElsNode { get { return elsNode; } }

        public DisplayExtractedSpikesTracesNode DesNode { get { return desNode; } }

        public GridDisplayNode GridNode { get { return gridNode; } }

        public override void ReceiveDataPacket(object sender, DataPacketEventArgs dpea)
        {
            if (dpea == null) { return; }
            if (!(dpea.Data is TypeMed64Data)) { throw PDebug.Ex(this, "Data type mismatch"); }

            desNode.ReceiveDataPacket(this, dpea);
            gridNode.ReceiveDataPacket(this, dpea);
            PassOnSpikes(elsNode.ReceiveDataPacketSpecial(this, dpea));
        }

        private void PassOnSpikes(List<DataPacketEventArgs> spikePackets)
        {
            if (spikePackets == null) { return; }
            foreach (DataPacketEventArgs e in spikePackets)
            {
                desNode.ReceiveDataPacket(this, e);
                FirePacketReady(e);
            }
        }

        // Flushes the spikes still waiting in the extractor's fifo.
        protected override void CleanupBeforeStop()
        {
            PassOnSpikes(elsNode.CleanupOnStopSpecial());
        }

        public override string InitOnStartFromStop()
        {
            return elsNode.InitOnStartFromStop() ?? desNode.InitOnStartFromStop() ?? gridNode.InitOnStartFromStop();
        }

        public override string InitOnRecordFromStop()
        {
            return elsNode.InitOnRecordFromStop() ?? desNode.InitOnRecordFromStop() ?? gridNode.InitOnRecordFromStop();
        }

        public override string InitOnStepFwdFromStop()
        {
            return elsNode.InitOnStepFwdFromStop() ?? desNode.InitOnStepFwdFromStop() ?? gridNode.InitOnStepFwdFromStop();
        }

        public override void MarkPhase(string phaseName)
        {
            desNode.MarkPhase(phaseName);
        }

        // The three sub-nodes' settings are written one after the other and read back in that order.
        public override void ReadSettingsFromXml(XmlTextReader tr)
        {
            elsNode.ReadSettingsFromXml(tr);
            desNode.ReadSettingsFromXml(tr);
            gridNode.ReadSettingsFromXml(tr);
        }

        public override void SaveSettingsToStream(StreamWriter sw)
        {
            elsNode.SaveSettingsToStream(sw);
            desNode.SaveSettingsToStream(sw);
            gridNode.SaveSettingsToStream(sw);
        }
    }
}
