/*
 * Node state that holds the clusters for all channels. It is saved inside a node_state element in
 * XML or passed to a binary writer, with ClustersAllChannels doing the serialization in both
 * cases.
 */
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
    public class ClusterSpikesOnlineState : BaseNodeState
    {
        private ClustersAllChannels clustersAllChannels = new ClustersAllChannels();

        public ClustersAllChannels ClustersAllChannels
        {
            get { return clustersAllChannels; }
        }

        /// <summary>
        /// Only moves the reader past the closing node_state tag, so the caller resumes after this
        /// block; the clusters keep their current contents.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element ||
                    tr.NodeType == XmlNodeType.EndElement ||
                    tr.NodeType == XmlNodeType.Text)
                {
                    switch (tr.NodeType)
                    {
                        case XmlNodeType.EndElement:
                            if (tr.Name == "node_state") return;
                            break;
                    }
                }
            }
        }

        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_state>");
            clustersAllChannels.SaveToStream(sw);
            sw.WriteLine("            </node_state>");
        }

        public void SaveToBinary(BinaryWriter bw)
        {
            clustersAllChannels.SaveToBinary(bw);
        }
    }
}
