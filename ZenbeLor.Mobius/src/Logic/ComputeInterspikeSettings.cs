/*
 * Holds the interspike-interval node's settings. Only the binning window is saved: SaveToStream
 * writes it inside a node_settings element and ReadFromXml reads it back. The block time, block
 * and trace numbers and the cross-channel mean ISI are runtime values the node sets for each
 * block. Clone gives the node a separate snapshot to use outside its lock.
 */
using System;
using System.Xml;
using System.IO;
namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Settings of the interspike-interval node: the binning window is saved with the workflow;
	/// the block position and the cross-channel mean ISI are written by the node for its screen.
	/// </summary>
	public class ComputeInterspikeSettings : BaseNodeSettings
	{
		#region Fields
		private double binningWindowSize_ms = 1000;
		/// <summary>
		/// NaN means no interval has been averaged yet.
		/// </summary>
		private double crossChannelAveISI_ms = double.NaN;
		private double currentBlockTime_secs;
		private int currentBlockNumber;
		private int currentTraceNumber;
		#endregion

		#region Accessors
		public double BinningWindowSize_ms { get { return binningWindowSize_ms; } set { binningWindowSize_ms = value; } }

		public double CrossChannelAveISI_ms { get { return crossChannelAveISI_ms; } set { crossChannelAveISI_ms = value; } }

		public double CurrentBlockTime_secs { get { return currentBlockTime_secs; } set { currentBlockTime_secs = value; } }

		public int CurrentBlockNumber { get { return currentBlockNumber; } set { currentBlockNumber = value; } }

		public int CurrentTraceNumber { get { return currentTraceNumber; } set { currentTraceNumber = value; } }
		#endregion

		#region Methods
		/// <summary>
		/// Copies all five fields by hand, so any field added later must also be copied here or
		/// snapshots will lose it.
		/// </summary>
		public override object Clone()
		{
			ComputeInterspikeSettings x = new ComputeInterspikeSettings();
			x.binningWindowSize_ms = this.binningWindowSize_ms;
			x.crossChannelAveISI_ms = this.crossChannelAveISI_ms;
			x.currentBlockTime_secs = this.currentBlockTime_secs;
			x.currentBlockNumber = this.currentBlockNumber;
			x.currentTraceNumber = this.currentTraceNumber;
			return x;
		}

		public override void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");
			sw.WriteLine("                <windowSize_ms>" + this.binningWindowSize_ms + "</windowSize_ms>");
			sw.WriteLine("            </node_settings>");
		}

		public override void ReadFromXml(XmlTextReader tr)
		{
			Boolean inWindowSize_ms = false;

			// Stops at the closing node_settings tag and takes text only while inside
			// windowSize_ms. If the stream ends first, the current window size is kept.
			while (tr.Read())
			{
				if (tr.NodeType == XmlNodeType.Element && tr.Name == "windowSize_ms")
					inWindowSize_ms = true;
				else if (tr.NodeType == XmlNodeType.EndElement && tr.Name == "windowSize_ms")
					inWindowSize_ms = false;
				else if (tr.NodeType == XmlNodeType.EndElement && tr.Name == "node_settings")
					return;
				else if (tr.NodeType == XmlNodeType.Text && inWindowSize_ms)
					this.binningWindowSize_ms = Convert.ToDouble(tr.Value);
			}
		}
		#endregion
	}
}
