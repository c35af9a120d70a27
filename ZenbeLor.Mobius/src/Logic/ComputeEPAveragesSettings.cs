/*
 * Holds the settings of an averaging node and writes and reads the on-screen choices as XML:
 * channel, splitter distance, the last-X-points option and count, and the hidden measure rows.
 * SaveToStream writes one element per value inside node_settings, and ReadFromXml reads until that
 * element closes. The layout fields (active channels, phase and measure names, counts) are neither
 * written nor read here. Clone gives the copy its own hidden-row list and its own top-level
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Settings of the EP-averages node. The screen choices (channel, splitter, last-X-points
	/// averaging, hidden measure rows) are saved with the workflow; the table layout (channels,
	/// phases, measure names) is copied from each incoming packet by the node.
	/// </summary>
	public class ComputeEPAveragesSettings : BaseNodeSettings
	{
		#region Fields
		private int channel;
		private int splitterDistance = 350;
		private bool useLastXPoints;
		private int lastXPoints = 10;
		/// <summary>
		/// One entry per measure row; the list grows only when SetHiddenMeasure is called with a
		/// larger index.
		/// </summary>
		private List<bool> hiddenMeasures = new List<bool>();

		private bool[] activeChannels;
		private bool[] activeChannels_cpy;
		private bool haveActiveChannelsChange;
		private bool resetTableLayout;
		private string[] phaseNames;
		private string[][] measureNames;
		private int numChannels;
		private int numPhases;
		#endregion

		#region Accessors
		public int Channel { get { return channel; } set { channel = value; } }
		public int SplitterDistance { get { return splitterDistance; } set { splitterDistance = value; } }
		public bool UseLastXPoints { get { return useLastXPoints; } set { useLastXPoints = value; } }
		public int LastXPoints { get { return lastXPoints; } set { lastXPoints = value; } }

		public bool[] ActiveChannels { get { return activeChannels; } set { activeChannels = value; } }
		public bool[] ActiveChannels_cpy { get { return activeChannels_cpy; } set { activeChannels_cpy = value; } }
		public bool HaveActiveChannelsChange { get { return haveActiveChannelsChange; } set { haveActiveChannelsChange = value; } }
		public bool ResetTableLayout { get { return resetTableLayout; } set { resetTableLayout = value; } }
		public string[] PhaseNames { get { return phaseNames; } set { phaseNames = value; } }
		public string[][] MeasureNames { get { return measureNames; } set { measureNames = value; } }
		public int NumChannels { get { return numChannels; } set { numChannels = value; } }
		public int NumPhases { get { return numPhases; } set { numPhases = value; } }

		/// <summary>
		/// True when the table row of this measure is hidden.
		/// </summary>
		public bool GetHiddenMeasure(int measure)
		{
			// An index past the end of the list reads as not hidden, so a row that was never set
			// shows by default.
			return measure < hiddenMeasures.Count && hiddenMeasures[measure];
		}

		public void SetHiddenMeasure(int measure, bool hidden)
		{
			// Pads with false up to the requested index. For example, measure 3 on an empty list
			// adds four entries and then sets entry 3.
			while (hiddenMeasures.Count <= measure)
				hiddenMeasures.Add(false);
			hiddenMeasures[measure] = hidden;
		}
		#endregion

		#region Methods
		/// <summary>
		/// MemberwiseClone copies the scalar fields; the lines after it replace the shared
		/// collections so that edits to the copy stay out of this instance.
		/// </summary>
		public override object Clone()
		{
			ComputeEPAveragesSettings x = (ComputeEPAveragesSettings)this.MemberwiseClone();
			x.hiddenMeasures = new List<bool>(this.hiddenMeasures);
			if (this.activeChannels != null)
				x.activeChannels = (bool[])this.activeChannels.Clone();
			if (this.activeChannels_cpy != null)
				x.activeChannels_cpy = (bool[])this.activeChannels_cpy.Clone();
			if (this.phaseNames != null)
				x.phaseNames = (string[])this.phaseNames.Clone();
			if (this.measureNames != null)
				x.measureNames = (string[][])this.measureNames.Clone();
			return x;
		}

		/// <summary>
		/// The active channels, phase and measure names, and channel and phase counts are not
		/// written, so a reload gets them only from later packets.
		/// </summary>
		public override void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");
			sw.WriteLine("                <channel>" + this.channel + "</channel>");
			sw.WriteLine("                <splitter_distance>" + this.splitterDistance + "</splitter_distance>");
			sw.WriteLine("                <use_last_x_points>" + (this.useLastXPoints ? "true" : "false") + "</use_last_x_points>");
			sw.WriteLine("                <last_x_points>" + this.lastXPoints + "</last_x_points>");
			// Writes the flags space-separated on one line with a trailing space, for example
			// "false true " for two rows.
			sw.Write("                <hidden_measures>");
			foreach (bool hidden in this.hiddenMeasures)
				sw.Write((hidden ? "true" : "false") + " ");
			sw.WriteLine("</hidden_measures>");
			sw.WriteLine("            </node_settings>");
		}

		public override void ReadFromXml(XmlTextReader tr)
		{
			string element = null;
			// Emptied first so the loaded flags replace the current ones instead of being appended
			// to them.
			this.hiddenMeasures.Clear();

			while (tr.Read())
			{
				if (tr.NodeType == XmlNodeType.Element)
					element = tr.Name;
				else if (tr.NodeType == XmlNodeType.EndElement)
				{
					// Stops at the closing node_settings tag so the caller's reader continues
					// right after this block; other end tags clear the current element so that
					// later text is not assigned to it.
					if (tr.Name == "node_settings")
						return;
					element = null;
				}
				else if (tr.NodeType == XmlNodeType.Text)
				{
					// Convert.ToInt32 throws on text that is not a whole number, which ends the
					// read partway through.
					if (element == "channel")
						this.channel = Convert.ToInt32(tr.Value);
					else if (element == "splitter_distance")
						this.splitterDistance = Convert.ToInt32(tr.Value);
					else if (element == "use_last_x_points")
						this.useLastXPoints = (tr.Value == "true");
					else if (element == "last_x_points")
						this.lastXPoints = Convert.ToInt32(tr.Value);
					else if (element == "hidden_measures")
					{
						// RemoveEmptyEntries drops the empty piece left by the trailing space that
						// SaveToStream writes.
						foreach (string s in tr.Value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
							this.hiddenMeasures.Add(s == "true");
					}
				}
			}
		}
		#endregion
	}
}
