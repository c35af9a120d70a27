/*
 * Holds the settings of a data-saving node, a target filename and a storage switch, and supplies
 * the BaseNodeSettings overrides that copy them and store them as a node_settings XML fragment.
 * ReadFromXml reads back exactly the element names that SaveToStream writes.
 */
namespace ZenbeLor.Mobius.Logic
{
	using System.IO;
	using System;
	using System.Xml;
    using System.Security;

	public class SaveDataSettings : BaseNodeSettings
	{
		public SaveDataSettings()
		{
		}

		#region public properties

		public string Filename {
			get {return filename;}
			set {filename = value;}

		}

		public bool StorageEnabled
		{
			get {return storageEnabled;}
			set {storageEnabled = value;}
		}
		#endregion

		#region protected members

		private string filename = string.Empty;

		/// <summary>
		/// Defaults to false until it is set or read from XML.
		/// </summary>
		private bool storageEnabled;

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Both fields are copied into a new instance; a string can't be changed in place, so
		/// sharing the filename between the two does no harm.
		/// </summary>
		public override object Clone()
		{
			SaveDataSettings clone = new SaveDataSettings();
            clone.filename = this.filename;
			clone.storageEnabled = this.storageEnabled;
			return clone;
		}

		#endregion

		public override void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "filename", SecurityElement.Escape(filename)));
			// The bool is written as "True" or "False", which Convert.ToBoolean accepts when it is
			// read back.
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "storageEnabled", storageEnabled)); 
			sw.WriteLine("            </node_settings>");
		}

		
		/// <summary>
		/// Returns at the closing node_settings tag, or simply when the reader runs out of nodes;
		/// parse errors are not caught here.
		/// </summary>
		public override void ReadFromXml(XmlTextReader tr)
		{
            bool filename_open = false;
			bool storageEnabled_open = false;
			while (tr.Read())
			{
				if (tr.NodeType == XmlNodeType.Element ||
					tr.NodeType == XmlNodeType.EndElement ||
					tr.NodeType == XmlNodeType.Text)
				{
					if (tr.NodeType == XmlNodeType.Element)
					{
                        if (tr.Name == "filename")
                        {
                            filename_open = true;
                            continue;
                        }
						if (tr.Name == "storageEnabled")
						{
							storageEnabled_open = true;
							continue;
						}
					}
					if (tr.NodeType == XmlNodeType.EndElement)
					{
                        if (tr.Name == "filename")
                        {
                            filename_open = false;
                            continue;
                        }
                        if (tr.Name == "storageEnabled")
						{
							storageEnabled_open = false;
							continue;
						}
						if (tr.Name == "node_settings")
						{
							return;
						}
					}
					if (tr.NodeType == XmlNodeType.Text)
					{
                        if (filename_open)
                        {
                            filename = tr.Value;
                        }
						if (storageEnabled_open)
						{
							// Any text other than a true or false value throws a FormatException,
							// which goes to the caller.
							storageEnabled = Convert.ToBoolean(tr.Value);
						}
					}
				}
			}
		}
	}
}
