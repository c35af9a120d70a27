/*
 * Holds the raw-data saving options for one node: output filename, format code, storage switch and
 * export choices. It can copy itself field by field and round-trip through XML. The node that uses
 * it takes a Clone under its own ssLock for every received packet. It then compares the copy's
 * Filename and Format with the file it last opened. SaveToStream writes one child element per
 * field inside node_settings, and ReadFromXml reads them back until that element closes.
 */
using System;
using System.IO;




using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class SaveRawDataSettings : BaseNodeSettings
    {
        /// <summary>
        /// Starts empty rather than null. The node's last-opened name starts as null, so the first
        /// packet always counts as a filename change and resets the node's files.
        /// </summary>
        private string filename = string.Empty;
        /// <summary>
        /// The node treats 0 as binary doubles, 1 as binary 16-bit integers and 2 as
        /// comma-separated text. Any other value makes the node throw when a packet arrives.
        /// </summary>
        private int format;
        private bool storageEnabled = false;
        private bool allInOneFile = true;
        /// <summary>
        /// Shared by reference: Clone hands the same Protocol object to the copy rather than a new
        /// one.
        /// </summary>
        private Protocol protocol_ref = null;
        private string exportDirectory = string.Empty;
        private bool stepFilter = false;
        private bool oneFilePerTrace = false;
        private int selectedStep = 0;

        /// <summary>
        /// Copies all nine fields one by one. A field added to this class must also be added here,
        /// or every snapshot the node takes will carry that field's default instead of the current
        /// value.
        /// </summary>
        public override object Clone()
        {
            SaveRawDataSettings retVal = new SaveRawDataSettings();
            retVal.filename = filename;
            retVal.storageEnabled = storageEnabled;
            retVal.format = this.format;
            retVal.allInOneFile = this.allInOneFile;
            retVal.protocol_ref = this.protocol_ref;
            retVal.exportDirectory = this.exportDirectory;
            retVal.stepFilter = this.stepFilter;
            retVal.oneFilePerTrace = this.oneFilePerTrace;
            retVal.selectedStep = this.selectedStep;

            return retVal;
        }

        public int SelectedStep
        {
            get { return selectedStep; }
            set { selectedStep = value; }
        }

        public bool OneFilePerTrace
        {
            get { return oneFilePerTrace; }
            set { oneFilePerTrace = value; }
        }

        public bool StepFilter
        {
            get { return stepFilter; }
            set { stepFilter = value; }
        }

        public string ExportDirectory 
        {
            get { return exportDirectory; }
            set { exportDirectory = value; }
        }

        public Protocol Protocol_ref
        {
            get { return protocol_ref; }
            set { protocol_ref = value; }
        }

        public string Filename
        {
            get { return this.filename; }
            set { this.filename = value; }
        }
        public bool StorageEnabled
        {
            get { return this.storageEnabled; }
            set { this.storageEnabled = value; }
        }
        public int Format
        {
            get { return this.format; }
            set { this.format = value; }
        }
        public bool AllInOneFile
        {
            get { return this.allInOneFile; }
            set { this.allInOneFile = value; }
        }

        /// <summary>
        /// The two free-text fields go through SecurityElement.Escape, so characters such as &lt;
        /// and &amp; are written as entities; XmlTextReader decodes them again in ReadFromXml. The
        /// bool fields other than all_in_one_file are formatted with bool.ToString, which gives
        /// "True" or "False".
        /// </summary>
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");
            string tag = "filename";
            sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, System.Security.SecurityElement.Escape(this.filename)));
            tag = "storageEnabled";
            sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.storageEnabled));
            tag = "format";
            sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.format));
            tag = "all_in_one_file";
            // Written in lowercase because ReadFromXml accepts only the exact text "true" for this
            // tag.
            sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.allInOneFile ? "true" : "false"));
            tag = "exportDirectory";
            sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, System.Security.SecurityElement.Escape(this.exportDirectory)));
           
            tag = "stepFilter";
            sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.stepFilter));
            tag = "oneFilePerTrace";
            sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.oneFilePerTrace));
            tag = "selectedStep";
            sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.selectedStep));

            sw.WriteLine("            </node_settings>");
        }

        /// <summary>
        /// Keeps one flag per known tag: a start element sets it, the matching end element clears
        /// it, and any text node in between is assigned to every field whose flag is set. Unknown
        /// elements are passed over. Tags missing from the input leave their fields at their
        /// current values. An empty element such as &lt;filename&gt;&lt;/filename&gt; yields no
        /// text node, so an empty saved filename does not clear a non-empty one. If no closing
        /// node_settings arrives, the loop reads until the reader is exhausted.
        /// </summary>
        public override void ReadFromXml(System.Xml.XmlTextReader tr)
        {
            bool readFilename = false;
            bool readStorageEnabled = false;
            bool readFormat = false;
            bool readAIOF = false;
            bool readExDir = false;
            bool readStepFilter = false;
            bool readOneFilePerTrace = false;
            bool readSelectedStep = false;

            while (tr.Read())
            {
                if (tr.NodeType == System.Xml.XmlNodeType.Element ||
                    tr.NodeType == System.Xml.XmlNodeType.EndElement ||
                    tr.NodeType == System.Xml.XmlNodeType.Text)
                {
                    if (tr.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        if (tr.Name == "filename")
                        {
                            readFilename = true;
                            continue;
                        }
                        else if (tr.Name == "storageEnabled")
                        {
                            readStorageEnabled = true;
                            continue;
                        }
                        else if (tr.Name == "format")
                        {
                            readFormat = true;
                            continue;
                        }
                        else if (tr.Name == "all_in_one_file")
                        {
                            readAIOF = true;
                            continue;
                        }
                        else if (tr.Name == "exportDirectory")
                        {
                            readExDir = true;
                            continue;
                        }
                        else if (tr.Name == "stepFilter")
                        {
                            readStepFilter = true;
                            continue;
                        }
                        else if (tr.Name == "oneFilePerTrace")
                        {
                            readOneFilePerTrace = true;
                            continue;
                        }
                        else if (tr.Name == "selectedStep")
                        {
                            readSelectedStep = true;
                            continue;
                        }
                    }
                    else if (tr.NodeType == System.Xml.XmlNodeType.EndElement)
                    {
                        if (tr.Name == "filename")
                        {
                            readFilename = false;
                            continue;
                        }
                        else if (tr.Name == "storageEnabled")
                        {
                            readStorageEnabled = false;
                            continue;
                        }
                        else if (tr.Name == "format")
                        {
                            readFormat = false;
                            continue;
                        }
                        else if (tr.Name == "all_in_one_file")
                        {
                            readAIOF = false;
                            continue;
                        }
                        else if (tr.Name == "exportDirectory")
                        {
                            readExDir = false;
                            continue;
                        }
                        else if (tr.Name == "stepFilter")
                        {
                            readStepFilter = false;
                            continue;
                        }
                        else if (tr.Name == "oneFilePerTrace")
                        {
                            readOneFilePerTrace = false;
                            continue;
                        }
                        else if (tr.Name == "selectedStep")
                        {
                            readSelectedStep = false;
                            continue;
                        }
                        else if (tr.Name == "node_settings")
                        {
                            // Stops with the reader positioned on the closing node_settings
                            // element, so the caller continues reading from there.
                            return;
                        }
                    }
                    else if (tr.NodeType == System.Xml.XmlNodeType.Text)
                    {
                        if (readFilename)
                        {
                            this.filename = tr.Value;
                        }

                        if (readStorageEnabled)
                        {
                            // Convert.ToBoolean accepts "True" or "false" in any letter case; any
                            // other text throws FormatException, which is not caught here and
                            // leaves earlier fields already updated.
                            this.storageEnabled = Convert.ToBoolean(tr.Value);
                        }

                        if (readFormat)
                        {
                            // Parsed with Convert.ToInt32; non-numeric text throws here, just as
                            // for the bool fields.
                            this.format = Convert.ToInt32(tr.Value);
                        }

                        if (readAIOF)
                        {
                            // An exact, case-sensitive match: "true" gives true, while "True" or
                            // "TRUE" gives false. This differs from the other bool tags, which use
                            // Convert.ToBoolean.
                            this.allInOneFile = tr.Value == "true" ? true : false;
                        }

                        if (readExDir)
                        {
                            this.exportDirectory = tr.Value;
                        }

                        if (readStepFilter)
                        {
                            this.stepFilter = Convert.ToBoolean(tr.Value);
                        }

                        if (readOneFilePerTrace)
                        {
                            this.oneFilePerTrace = Convert.ToBoolean(tr.Value);
                        }

                        if (readSelectedStep)
                        {
                            // Same integer parsing as format; a missing selectedStep tag leaves
                            // the value at 0 for a new instance.
                            this.selectedStep = Convert.ToInt32(tr.Value);
                        }
                    }
                }
            }
        }
    }
}
