/*
 * Holds one filter choice and one numeric parameter for a raw-data filter node, and copies, writes
 * and reads them as a pair. SaveToStream writes a node_settings block with the filter type as its
 * integer value and the parameter as text. ReadFromXml moves a shared XmlTextReader forward, picks
 * those two values back up, and stops at the closing node_settings tag. The two methods must agree
 * on element names and on the integer encoding of the enum, or saved presets will not load back to
 * the same settings.
 */
using System;

using ZenbeLor.Mobius.PlugInServices;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// The class that stores and manipulates the settings for the 
    /// filter options.
    /// </summary>
    public class FilterRawDataSettings : BaseNodeSettings
	{
        #region Public attributes and constants

        /// <summary>
        /// Filter types
        /// </summary>
        public enum FilterTypeEnum
        {
            /// <summary>
            /// Members take implicit values from 0 (DC_Remove) to 7 (None), and these integers are
            /// what SaveToStream writes, so inserting or reordering members changes how existing
            /// presets are read back.
            /// </summary>
            DC_Remove,
            BesselHighPass2,
            BesselHighPass9,
            BesselLowPass2,
            BesselLowPass9,
            Smoothing,
            DownSampling,
            None,
        }
                  
        #endregion

        #region Non-public attributes: Settings

        /// <summary>
        /// Filter type setting.
        /// </summary>
        private FilterTypeEnum filterType;

        /// <summary>
        /// Filter param setting.
        /// </summary>
        private double filterParam = 4.0;

        #endregion
        
        #region Public properties

        /// <summary>
        /// Gets and sets the filter type setting.
        /// </summary>
        public FilterTypeEnum FilterType
        {
            // The backing field has no initializer, so a new instance starts at the enum's zero
            // value, DC_Remove.
            get { return this.filterType; }
            set { this.filterType = value; }
        }

        /// <summary>
        /// Gets and sets the filter param setting.
        /// </summary>
        public double FilterParam
        {
            get { return this.filterParam; }
            set { this.filterParam = value; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Implements a deep copy
        /// </summary>
        /// <returns>a deep copy</returns>
        public override object Clone()
        {
            // Both fields are value types, so plain assignment copies everything; a field added to
            // this class must be copied here too, or clones will hold its default instead.
            FilterRawDataSettings settings = new FilterRawDataSettings();
            settings.filterType = this.filterType;
            settings.filterParam = this.filterParam;
            return settings;
        }

        /// <summary>
        /// Save settings to a stream.  This method plus the method ReadFromXml() is used to
        /// create and read spike detection presets.
        /// P1.12.0
        /// </summary>
        /// <param name="sw">The destination stream.</param>
        public override void SaveToStream(System.IO.StreamWriter sw)
        {
            // The indentation only lines up with the surrounding protocol file; ReadFromXml
            // ignores it because it acts only on Element, EndElement and Text nodes.
            sw.WriteLine("            <node_settings>");

            sw.WriteLine("                <" + "filter_type" + ">" + (int)this.filterType + "</" + "filter_type" + ">");
            sw.WriteLine("                <" + "filter_param" + ">" + this.filterParam + "</" + "filter_param" + ">");
            
            sw.WriteLine("            </node_settings>");
        }

        /// <summary>
        /// Read settings from an xml node in the protocol.xml file.  This method plus the method SaveToStream()
        /// is used to create and read spike detection presets.
        /// P1.12.0
        /// </summary>
        /// <param name="tr">The full protocol.xml doc.</param>
        public override void ReadFromXml(System.Xml.XmlTextReader tr)
        {
            // These flags record which element the reader is inside, so the Text node that follows
            // is assigned to the right field.
            bool reading_filter_type = false;
            bool reading_filter_param = false;

            // The reader belongs to the caller and is left just past this node's closing tag; if
            // that tag never appears, the loop consumes the rest of the document.
            while (tr.Read())
            {
                if (tr.NodeType == System.Xml.XmlNodeType.Element ||
                    tr.NodeType == System.Xml.XmlNodeType.EndElement ||
                    tr.NodeType == System.Xml.XmlNodeType.Text)
                {
                    // We're reading a node for the first time
                    if (tr.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        // Any other element name, including node_settings itself on entry, falls
                        // through and is ignored.
                        if (tr.Name == "filter_type")
                        {
                            reading_filter_type = true;
                            continue;
                        }
                        if (tr.Name == "filter_param")
                        {
                            reading_filter_param = true;
                            continue;
                        }
                    }

                    // Prepare for next node
                    if (tr.NodeType == System.Xml.XmlNodeType.EndElement)
                    {
                        if (tr.Name == "filter_type")
                        {
                            reading_filter_type = false;
                            continue;
                        }
                        if (tr.Name == "filter_param")
                        {
                            reading_filter_param = false;
                            continue;
                        }
                        if (tr.Name == "node_settings")
                        {
                            // We can return now if this was the last element for this node.
                            // This prevents the need to try and read the end tag at the xml reader's
                            // current position.  This is more efficient than reading till the end
                            // tag because that will cause the xml to read to the end of the parent tag,
                            // causing a read from the Protocol manager, which causes it to concatenate
                            // any settings together.
                            return;
                        }
                    }

                    // We're reading the text inside the tags
                    if (tr.NodeType == System.Xml.XmlNodeType.Text)
                    {
                        if (reading_filter_type)
                        {
                            // Convert.ToInt32 throws FormatException on text that is not an
                            // integer, and that exception goes to the caller with any field read
                            // before it already changed.
                            this.filterType = (FilterTypeEnum)(System.Convert.ToInt32(tr.Value));
                        }
                        if (reading_filter_param)
                        {
                            // Fields are updated in place, so a preset without filter_param keeps
                            // whatever value this object already held, 4.0 for a fresh instance.
                            this.filterParam = System.Convert.ToDouble(tr.Value);
                        }
                    }
                }
            }
        }
        
        #endregion
    }
}
