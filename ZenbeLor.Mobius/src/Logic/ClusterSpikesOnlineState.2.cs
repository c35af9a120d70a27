/*
 * Holds the clusters of all channels as a node's saved state, writing them as XML inside a
 * node_state element or as binary with no wrapper. Reading XML restores no clusters from the
 * stream.
 */
using System.IO;
using ZenbeLor.Tools.Diagnostics;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Summary description for ClusterSpikesOnlineState.
	/// </summary>
	public class ClusterSpikesOnlineState : BaseNodeState
	{
		private ClustersAllChannels clustersAllChannels = new ClustersAllChannels();
		public ClustersAllChannels ClustersAllChannels { get { return clustersAllChannels; } }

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
						case XmlNodeType.Element:
							break;
						case XmlNodeType.EndElement:
							// Stopping at the closing node_state tag hands the reader back to the
							// caller just past this state; every element and text inside it is
							// passed over.
							if (tr.Name == "node_state")
								return;
							break;
						default:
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

		#region Binary save

		public void SaveToBinary(BinaryWriter bw)
		{
			clustersAllChannels.SaveToBinary(bw);
		}

		#endregion
	}
}
