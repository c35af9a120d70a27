/*
 * Holds a results-table display's output filename, a storage flag and the table text. Clone,
 * SaveToStream and ReadFromXml handle only the filename and the flag, so tableText exists only in
 * the current instance. The element names come from the Tags members, and writing and reading both
 * use them, so the two stay in step.
 */
using System;
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
    public class DisplayResultsTableSettings : BaseNodeSettings
    {
        #region Members
        string filename = string.Empty;
        string tableText = string.Empty;
        bool storageEnabled = false;
        #endregion

        #region Properties
        public string TableText
        {
            get { return tableText; }
            set { tableText = value; }
        }

        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        public bool StorageEnabled
        {
            get { return storageEnabled; }
            set { storageEnabled = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// tableText is not copied, so the clone starts with an empty string.
        /// </summary>
        public override object Clone()
        {
            DisplayResultsTableSettings s = new DisplayResultsTableSettings();
            s.filename = this.filename;
            s.storageEnabled = this.storageEnabled;
            return s;
        }

        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");
            // Escape turns characters such as & and < in the filename into XML entities, and
            // XmlTextReader returns the unescaped text when it reads the file back.
            sw.WriteLine(String.Format("                <{0}>{1}</{0}>", Tags.filename, System.Security.SecurityElement.Escape(filename)));
            // A bool is written as True or False, and Convert.ToBoolean in ReadFromXml parses
            // either one.
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", Tags.storageEnabled, storageEnabled));
            sw.WriteLine("            </node_settings>");
        }
        
        public override void ReadFromXml(XmlTextReader tr)
        {
            bool insideTagFilename = false;
            bool insideTagStorageEnabled = false;
            
            while (tr.Read())
            {
                // Other node types, such as whitespace or comments, cannot change the flags.
                if (tr.NodeType != XmlNodeType.Text && tr.NodeType != XmlNodeType.EndElement && tr.NodeType != XmlNodeType.Element)
                    continue;

                if (tr.NodeType == XmlNodeType.Element)
                {
                    if (tr.Name == Tags.filename)
                    {
                        insideTagFilename = true;
                        continue;
                    }
                    if (tr.Name == Tags.storageEnabled)
                    {
                        insideTagStorageEnabled = true;
                        continue;
                    }
                }
                else if (tr.NodeType == XmlNodeType.EndElement)
                {
                    if (tr.Name == Tags.filename)
                    {
                        insideTagFilename = false;
                        continue;
                    }
                    if (tr.Name == Tags.storageEnabled)
                    {
                        insideTagStorageEnabled = false;
                        continue;
                    }
                    // The read ends at the closing node_settings tag. End tags with any other name
                    // change nothing.
                    if (tr.Name == Tags.nodesettings)
                    {
                        return;
                    }
                }
                else if (tr.NodeType == XmlNodeType.Text)
                {
                    // The text is stored as it is. An empty filename element has no Text node, so
                    // the earlier filename stays.
                    if (insideTagFilename) filename = tr.Value;
                    // Convert.ToBoolean accepts only true or false, in any case, and throws
                    // FormatException on other text.
                    if (insideTagStorageEnabled) storageEnabled = Convert.ToBoolean(tr.Value);
                }
            }
        }
        #endregion
    }
}
