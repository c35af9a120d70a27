/*
 * Keeps a node's output filename and four on/off flags for FPD result files, copies them for
 * settings snapshots, and stores them as a node_settings XML fragment. SaveToStream writes one
 * element per value. ReadFromXml reads those elements back by giving each text node to the field
 * named by the last opened element.
 */
namespace ZenbeLor.Mobius.Logic
{
	using System.IO;
	using System;
	using System.Xml;
	using System.Security;

	/// <summary>
	/// Settings of the save_fpd_data node: file name modifier and which of the four FPD result
	/// files (beat rate, first peak, FPD, corrected FPD) are written.
	/// </summary>
	public class SaveFPDDataSettings : BaseNodeSettings
	{
		#region public properties

		public string Filename
		{
			get {return filename;}
			set {filename = value;}
		}

		public FPDStorageFileTypes EnabledFileTypes
		{
			get {return enabledFileTypes;}
			set {enabledFileTypes = value;}
		}
		#endregion

		#region protected members

		private string filename = string.Empty;
		private FPDStorageFileTypes enabledFileTypes;

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Builds a new settings object with the same filename and file-type value, so callers can
		/// work from a stable copy.
		/// </summary>
		public override object Clone()
		{
			SaveFPDDataSettings clone = new SaveFPDDataSettings();
			clone.filename = this.filename;
			clone.enabledFileTypes = this.enabledFileTypes;
			return clone;
		}

		#endregion

		public override void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");
			// Only the filename is escaped, because it is free text; the flags are written as text
			// that ReadFromXml parses with Convert.ToBoolean.
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "filename", SecurityElement.Escape(filename)));
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "beatAve", enabledFileTypes.BeatAve));
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "firstPeakAve", enabledFileTypes.FirstPeakAve));
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "fpdAve", enabledFileTypes.FPDAve));
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "cfpdAve", enabledFileTypes.CFPDAve));
			sw.WriteLine("            </node_settings>");
		}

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
					// Stops at the closing node_settings tag, so the reader is left just past this
					// node's settings; without that tag it reads to the end.
					if (tr.Name == "node_settings")
						return;
					open = null;
				}
				else if (tr.NodeType == XmlNodeType.Text)
				{
					// For example, "<fpdAve>True</fpdAve>" sets FPDAve to true; unknown element
					// names are ignored.
					if (open == "filename")
						filename = tr.Value;
					else if (open == "beatAve")
						enabledFileTypes.BeatAve = Convert.ToBoolean(tr.Value);
					else if (open == "firstPeakAve")
						enabledFileTypes.FirstPeakAve = Convert.ToBoolean(tr.Value);
					else if (open == "fpdAve")
						enabledFileTypes.FPDAve = Convert.ToBoolean(tr.Value);
					else if (open == "cfpdAve")
						enabledFileTypes.CFPDAve = Convert.ToBoolean(tr.Value);
				}
			}
		}
	}
}
