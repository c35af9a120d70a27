/*
 * Holds a results-table display's settings: an output filename, a flag that enables storage, and
 * the formatted table text. Clone, SaveToStream and ReadFromXml cover only the filename and the
 * flag, using the same node_settings XML pattern as DisplaySpikeMeasuresSettings.
 */
using System;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
	#region SpikeMeasuresSetting
	/// <summary>
	/// setting for user display
	/// </summary>
	public class DisplayResultsTableSettings : BaseNodeSettings
	{
		private bool storageEnabled;

		private string filename = string.Empty;	//filename to store
		public string TableText {
			get { return tableText; }
			set { tableText = value; }
		}
		/// <summary>
		/// Not cloned, saved or read, so it holds display text for this instance only.
		/// </summary>
		private string tableText = string.Empty;	//results formatted in a string, for display reasons
		public string Filename {
			get { return filename; }
			set { filename = value; }
		}
		public bool StorageEnabled {
			get { return storageEnabled; }
			set { storageEnabled = value; }
		}
		public override object Clone() {
			DisplayResultsTableSettings s = new DisplayResultsTableSettings();
			s.filename = filename;
			s.storageEnabled = storageEnabled;
			return s;
		}

		public override void SaveToStream(System.IO.StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>",	//start
					"filename", System.Security.SecurityElement.Escape(filename)));
			// A bool is formatted as True or False, which Convert.ToBoolean in ReadFromXml parses
			// back.
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>",	//start
					"storageEnabled", storageEnabled));
			sw.WriteLine("            </node_settings>");
		}
		/// <summary>
		/// Same flag-per-element walk as the other settings reader: text inside filename or
		/// storageEnabled is stored, and the closing node_settings tag ends the read.
		/// </summary>
		public override void ReadFromXml(XmlTextReader tr) {
			bool isFilename = false;	//flags to indicate the current element
			bool isEnabled = false;
			while (tr.Read())                                                   // Parse each node
			{
				if ((tr.NodeType == XmlNodeType.Element) ||
					(tr.NodeType == XmlNodeType.EndElement) ||
					(tr.NodeType == XmlNodeType.Text)) {
					if (tr.NodeType == XmlNodeType.Element) {
						if (tr.Name == "filename") {
							isFilename = true;
							continue;
						}
						else if (tr.Name == "storageEnabled") {
							isEnabled = true;
							continue;
						}
					}
					if (tr.NodeType == XmlNodeType.EndElement) {                
						if (tr.Name == "filename") {
							isFilename = false;
							continue;
						}
						else if (tr.Name == "storageEnabled") {
							isEnabled = false;
							continue;
						}
						else if (tr.Name == "node_settings")
							return;	//file was parsed
					}
					if (tr.NodeType == XmlNodeType.Text) {
						if (isFilename) {
							// The text is taken as is; an empty filename element yields no text
							// node, so filename keeps its earlier value.
							filename = tr.Value;
						}
						if (isEnabled) {
							storageEnabled = Convert.ToBoolean(tr.Value);
						}
					}
				}
			}
		}

	}
	#endregion
}
