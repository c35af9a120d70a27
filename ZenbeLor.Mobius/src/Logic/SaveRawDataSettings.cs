/*
 * Holds the options for saving raw recorded data and copies them or writes them to and reads them
 * from an XML node_settings block. SaveToStream writes four child elements, and ReadFromXml reads
 * them back with a flag per element: the flag is raised at the start tag, the text in between sets
 * the field, and the flag is cleared at the end tag. Reading stops at the closing node_settings
 * tag.
 */
using System;
using System.IO;
using System.Security;
using System.Xml;
namespace ZenbeLor.Mobius.Logic
{
	/// <remarks>
	/// <img src='../../../Diagrams/NodeClasses/SettingsClasses/SaveRawDataSettings.cd.png' alt='UML Class Diagram' />
	/// </remarks>
	public class SaveRawDataSettings : BaseNodeSettings
	{
		/// <summary>
		/// Starts null; writing it then produces an empty filename element.
		/// </summary>
		private string	filename=null;
		private int format = 0;
		private bool storageEnabled=false;
		private bool allInOneFile = true;
		/// <summary>
		/// Copies all four fields into a fresh instance, so the copy can be changed without
		/// touching this one.
		/// </summary>
		public override object Clone()
		{
			SaveRawDataSettings newSettings = new SaveRawDataSettings();

			newSettings.filename = this.filename;
			newSettings.storageEnabled = this.storageEnabled;
			newSettings.format = this.format;
			newSettings.allInOneFile = this.allInOneFile;
			return newSettings;
		}
		public SaveRawDataSettings()
		{
			
		}
		#region Properties
		public string Filename	{
			get	{return filename;}
			set	{filename=value;}
		}
		public bool StorageEnabled	{
			get	{return storageEnabled;}
			set	{storageEnabled=value;}
		}
		public int Format {
			get {return format;}
			set {format=value;}
		}
		public bool AllInOneFile {
			get {return allInOneFile;}
			set {allInOneFile=value;}
		}
		#endregion Properties
		#region Methods
		/// <summary>
		/// Writes the block at a fixed indent. The filename is escaped for XML, and
		/// storageEnabled is written through bool.ToString as "True" or "False".
		/// </summary>
		public override void SaveToStream (StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");
			{
				string nodeName = "filename";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, SecurityElement.Escape(filename)));
			}
			{
				string nodeName = "storageEnabled";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.storageEnabled));
			}
			{
				string nodeName = "format";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.format));
			}
			{
				string nodeName = "all_in_one_file";
				// Written as lowercase "true" or "false" because ReadFromXml compares this value
				// exactly against "true".
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.allInOneFile ? "true":"false"));
			}
			sw.WriteLine("            </node_settings>");
		}
		// This function reads node setting from a file. This function leaves the XmlTextReader in
		// the same state in which it found it. (It reads until the </nodesettings> closing
		// element.
		public override void ReadFromXml( XmlTextReader tr )
		{
			// Each flag is true only between its element's start and end tags, so a text node is
			// applied only to the field whose element encloses it.
			bool	readFlag_filename=false;
			bool	readFlag_storageEnabled=false;
			bool	readFlag_format=false;
			bool	readAllInOneFile=false;

			// Elements with names not listed here raise no flag, so their text is skipped. If the
			// stream ends before the closing tag, the loop exits when Read returns false.
			while(tr.Read()) 
			{
				if(tr.NodeType == XmlNodeType.Element ||
					tr.NodeType == XmlNodeType.EndElement ||
					tr.NodeType == XmlNodeType.Text)
				{
					if(tr.NodeType == XmlNodeType.Element)
					{
						if(tr.Name == "filename")
						{
							readFlag_filename = true;
							continue;
						}
						if(tr.Name == "storageEnabled")
						{
							readFlag_storageEnabled = true;
							continue;
						}
						if(tr.Name == "format")
						{
							readFlag_format = true;
							continue;
						}
						if(tr.Name == "all_in_one_file")
						{
							readAllInOneFile = true;
							continue;
						}
					}
					if(tr.NodeType == XmlNodeType.EndElement)
					{
						if(tr.Name == "filename")
						{
							readFlag_filename = false;
							continue;
						}
						if(tr.Name == "storageEnabled")
						{
							readFlag_storageEnabled = false;
							continue;
						}
						if(tr.Name == "format")
						{
							readFlag_format = false;
							continue;
						}
						if(tr.Name == "all_in_one_file")
						{
							readAllInOneFile = false;
							continue;
						}
						if(tr.Name == "node_settings")
						{
							// we have reached the end of the node_settings XmlElement - we should return to whence we came...
							return;
						}
					}
					// An empty element produces no text node, so the field keeps its value from
					// before the read. Non-numeric format text makes Convert.ToInt32 throw
					// FormatException.
					if(tr.NodeType == XmlNodeType.Text)
					{
						if(readFlag_filename)
						{
							this.filename = tr.Value;
						}
						if(readFlag_storageEnabled)
						{
							this.storageEnabled = Convert.ToBoolean(tr.Value);
						}
						if(readFlag_format)
						{
							this.format = Convert.ToInt32(tr.Value);
						}
						if(readAllInOneFile)
						{
							// Any text other than exactly "true" reads as false, including "True".
							this.allInOneFile = tr.Value == "true";
						}
					}
				}
			}
		}
		
		#endregion
	}
}
