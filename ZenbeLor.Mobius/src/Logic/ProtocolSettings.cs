/*
 * Holds workflow-wide settings (data directory, output switch and version, workflow base name,
 * chart background colour, program version text) and writes them to, and reads them back from, a
 * protocol_settings XML fragment. SaveToStream writes one child element per setting, and
 * ReadFromXml walks a reader through the same elements. While reading, each element name sets an
 * open flag, so a text node goes to whichever setting is open, and reading ends at the closing
 * protocol_settings tag. None of the setters raise SettingsChanged; callers raise it themselves
 * through FireSettingsChanged.
 */
namespace ZenbeLor.Mobius.Logic
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml;

	/// <summary>
	/// This class encapsulates all settings that pertain to the workflow.
	/// </summary>
	public class ProtocolSettings
	{
		#region Event stuff

		public event System.EventHandler SettingsChanged;

		public void FireSettingsChanged()
		{
			// The event field is null when nothing has subscribed, so it must be checked before it
			// is invoked.
			if (SettingsChanged != null)
				SettingsChanged (this, System.EventArgs.Empty);
		}

		#endregion

		public const string WorkflowFileFormat1 = "20071202";
		public const string WorkflowFileFormat2 = "20080422";

		#region private fields

		/// <summary>
		/// Backslashes are swapped for the platform separator so the path also resolves off
		/// Windows; the value keeps a trailing separator, so file names can be appended directly.
		/// </summary>
		private string baseDirectory = (Application.StartupPath + "\\mobius_files\\data\\").Replace('\\', Path.DirectorySeparatorChar);
		private int outputVersion = 1;
		private string workflowBaseName = string.Empty;
		private bool outputEnabled = false;
		private Color chartBackColor = Color.Black;
		/// <summary>
		/// Files are always written with WorkflowFileFormat2; the format read from a file goes to
		/// workflowFileFormatInFile instead, so both values stay available for comparison.
		/// </summary>
		private string workflowFileFormat = WorkflowFileFormat2;
		private string workflowFileFormatInFile = string.Empty;
		private string mobiusVersion = string.Empty;
		#endregion

		#region public methods

		/// <summary>
		/// Takes the last path segment and strips its last extension: "C:\runs/exp.v2.xml" splits
		/// on both separators to "exp.v2.xml", then loses ".xml" to give "exp.v2". A name without a
		/// dot is kept whole.
		/// </summary>
		public void SetWorkflowBaseName(string currentProtocolFilename)
		{
			// A null or empty filename clears the base name instead of keeping the previous one.
			if (string.IsNullOrEmpty(currentProtocolFilename))
			{
				workflowBaseName = string.Empty;
				return;
			}

			string[] names = currentProtocolFilename.Split('\\', '/');

			workflowBaseName = names[names.Length-1];
			int extensionIndex = workflowBaseName.LastIndexOf('.');
			if (extensionIndex >= 0)
				workflowBaseName = workflowBaseName.Remove(extensionIndex);		// remove the extension
		}

		#endregion

		#region public properties

		public string MobiusVersion
		{
			get { return mobiusVersion; }
			set { mobiusVersion = value; }
		}
		
		public string WorkflowFileFormatInFile {
			get { return workflowFileFormatInFile; }
		}

		public Color ChartBackColor
		{
			get {return chartBackColor;}
			set {chartBackColor = value;}
		}

		public string WorkflowBaseName
		{
			get {return workflowBaseName;}
		}


		public int OutputVersion
		{
			get { return outputVersion; }
			set { outputVersion = value; }
		}


		public string BaseDirectory
		{
			get { return baseDirectory; }
			set {baseDirectory = value;}
		}


		public bool OutputEnabled
		{
			get { return outputEnabled; }
			set { outputEnabled = value; }
		}

		#endregion

		public void SaveToStream(System.IO.StreamWriter sw)
		{
			sw.WriteLine("    <protocol_settings>");
			// Free-text values are escaped so characters like '<' or '&' don't break the XML; the
			// format string is a fixed constant and is written as is.
			sw.WriteLine("        <{0}>{1}</{0}>", "mobius_version", System.Security.SecurityElement.Escape(mobiusVersion));
			sw.WriteLine("        <{0}>{1}</{0}>", "workflow_format", workflowFileFormat);
			// A bool is written as "True" or "False".
			sw.WriteLine("        <{0}>{1}</{0}>", "output_enabled", outputEnabled);
			sw.WriteLine("        <{0}>{1}</{0}>", "output_version", outputVersion);
			sw.WriteLine("        <{0}>{1}</{0}>", "workflow_basename", System.Security.SecurityElement.Escape(workflowBaseName));
			// The colour is stored as its signed ARGB integer, so Color.Black is written as
			// -16777216 and is read back with Color.FromArgb.
			sw.WriteLine("        <{0}>{1}</{0}>", "chart_backcolor", chartBackColor.ToArgb().ToString());
			sw.WriteLine("    </protocol_settings>\n");
		}

		/// <summary>
		/// Expects a reader positioned inside the protocol_settings fragment; unknown elements are
		/// skipped, and settings missing from the file keep their current values.
		/// </summary>
		public void ReadFromXml(XmlTextReader tr)
		{
			bool outputEnabled_open = false;
			bool outputVersion_open = false;
			bool workflowBaseName_open = false;
			bool chartBackColor_open = false;
			


			bool mobiusVersion_open = false;
			bool workflowFileFormat_open = false;

			try
			{
				while (tr.Read())
				{
					if (tr.NodeType == XmlNodeType.Element ||
						tr.NodeType == XmlNodeType.EndElement ||
						tr.NodeType == XmlNodeType.Text)
					{
						if (tr.NodeType == XmlNodeType.Element)
						{
							if (tr.Name == "mobius_version")
							{
								mobiusVersion_open = true;
								continue;
							}
							if (tr.Name == "workflow_format")
							{
								workflowFileFormat_open = true;
								continue;
							}

							if (tr.Name == "output_enabled")
							{
								outputEnabled_open = true;
								continue;
							}
							if (tr.Name == "output_version")
							{
								outputVersion_open = true;
								continue;
							}
							if (tr.Name == "workflow_basename")
							{
								workflowBaseName_open = true;
								continue;
							}
							if (tr.Name == "chart_backcolor")
							{
								chartBackColor_open = true;
								continue;
							}
							
						}
						if (tr.NodeType == XmlNodeType.EndElement)
						{
							if (tr.Name == "mobius_version")
							{
								mobiusVersion_open = false;
								continue;
							}
							if (tr.Name == "workflow_format")
							{
								workflowFileFormat_open = false;
								continue;
							}

							if (tr.Name == "output_enabled")
							{
								outputEnabled_open = false;
								continue;
							}
							if (tr.Name == "output_version")
							{
								outputVersion_open = false;
								continue;
							}
							if (tr.Name == "workflow_basename")
							{
								workflowBaseName_open = false; 
								continue;
							}
							if (tr.Name == "chart_backcolor")
							{
								chartBackColor_open = false;

								continue;
							}

							if (tr.Name == "protocol_settings")
							{
								// Stopping at the fragment's closing tag leaves the reader just
								// past it, so the caller can go on reading the rest of the
								// document.
								break;
							}

						}
						if (tr.NodeType == XmlNodeType.Text)
						{
							if (mobiusVersion_open)
							{
								mobiusVersion = tr.Value;
							}
							if (workflowFileFormat_open)
							{
								workflowFileFormatInFile = tr.Value;
							}

							if (outputEnabled_open)
							{
								outputEnabled = false;
							}
							if (outputVersion_open)
							{
								// Non-numeric text throws here and is rewrapped by the outer
								// catch.
								outputVersion = Convert.ToInt32(tr.Value);
							}
							if (workflowBaseName_open)
							{
								workflowBaseName = tr.Value;
							}
							if (chartBackColor_open)
							{
								try
								{
									chartBackColor = Color.FromArgb(Convert.ToInt32(tr.Value));
								}

								catch (Exception e)
								{
									// The outer catch wraps this again, so the final message reads
									// "Failed to read workflow settings: chart_backcolor: ..."
									// after a leading newline.
									throw new Exception("chart_backcolor: " +  e.Message);
								}
							}

						}
					}
				}
			}
			catch (Exception e)
			{
				// Only the message text is carried over into the new exception.
				throw new Exception("\nFailed to read workflow settings: " + e.Message);
			}
		}

	}
}
