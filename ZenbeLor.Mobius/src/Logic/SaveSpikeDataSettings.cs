/*
 * Holds the four settings of the spike-saving node and copies them field by field for the node's
 * per-packet snapshots. SaveToStream writes them as a node_settings XML block, and ReadFromXml
 * reads the same element names back.
 */
namespace ZenbeLor.Mobius.Logic
{
	using System.IO;
	using System;
	using System.Xml;
	using System.Security;

	/// <summary>
	/// Settings of the save_spike_data node: file name modifier, storage switch, whether only the
	/// time stamps are written, and the 1/N down-sampling of the written spike samples.
	/// </summary>
	public class SaveSpikeDataSettings : BaseNodeSettings
	{
		#region public properties

		public string Filename
		{
			get {return filename;}
			set {filename = value;}
		}

		public bool StorageEnabled
		{
			get {return storageEnabled;}
			set {storageEnabled = value;}
		}

		public bool TimeStampsOnly
		{
			get {return timeStampsOnly;}
			set {timeStampsOnly = value;}
		}

		public int DownSampleRate
		{
			get {return downSampleRate;}
			set {downSampleRate = value;}
		}
		#endregion

		#region protected members

		private string filename = string.Empty;
		private bool storageEnabled;
		private bool timeStampsOnly;
		/// <summary>
		/// Starts at 1; ReadFromXml stores any integer exactly as it reads it.
		/// </summary>
		private int downSampleRate = 1;

		#endregion

		#region ICloneable Members

		/// <summary>
		/// All four fields are strings or value types, so nothing in the clone is shared with the
		/// original once later edits are made.
		/// </summary>
		public override object Clone()
		{
			SaveSpikeDataSettings clone = new SaveSpikeDataSettings();
			clone.filename = this.filename;
			clone.storageEnabled = this.storageEnabled;
			clone.timeStampsOnly = this.timeStampsOnly;
			clone.downSampleRate = this.downSampleRate;
			return clone;
		}

		#endregion

		public override void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");
			// SecurityElement.Escape escapes the XML special characters in the filename. The bool
			// and int values are written with ToString, which is the form Convert reads back.
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "filename", SecurityElement.Escape(filename)));
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "storageEnabled", storageEnabled));
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "timeStampsOnly", timeStampsOnly));
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "downSampleRate", downSampleRate));
			sw.WriteLine("            </node_settings>");
		}

		/// <summary>
		/// Reads until the node_settings end tag and returns there. open names the element whose
		/// text comes next, and text under unknown elements is ignored. An empty element produces
		/// no text node, so its field keeps its current value.
		/// </summary>
		public override void ReadFromXml(XmlTextReader tr)
		{
			string open = null;
			while (tr.Read())
			{
				if (tr.NodeType == XmlNodeType.Element)
				{
					open = tr.Name;
				}
				else if (tr.NodeType == XmlNodeType.EndElement)
				{
					if (tr.Name == "node_settings")
						return;
					open = null;
				}
				else if (tr.NodeType == XmlNodeType.Text)
				{
					if (open == "filename")
						filename = tr.Value;
					else if (open == "storageEnabled")
						storageEnabled = Convert.ToBoolean(tr.Value);
					else if (open == "timeStampsOnly")
						timeStampsOnly = Convert.ToBoolean(tr.Value);
					else if (open == "downSampleRate")
						downSampleRate = Convert.ToInt32(tr.Value);
				}
			}
		}
	}
}
