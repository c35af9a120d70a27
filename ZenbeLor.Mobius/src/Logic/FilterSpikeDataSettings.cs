/*
 * Stores the filter type and parameter for a node that filters spike data, with BesselLowPass9 and
 * 500 as the starting values. Clone copies both fields into a new instance. SaveToStream and
 * ReadFromXml form a matched pair: one writes a node_settings block holding filter_type as an
 * integer and filter_param as text, the other reads those elements back from a shared reader and
 * returns once it reaches the closing node_settings tag.
 */
using System;

using ZenbeLor.Mobius.PlugInServices;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// The class that stores and manipulates the settings for the
    /// filter options of spike data.
    ///</summary>
    public class FilterSpikeDataSettings : BaseNodeSettings
	{
        #region Public attributes and constants

        /// <summary>
        /// Filter types
        /// P2.0.0
        /// </summary>
        public enum FilterTypeEnum
        {
            /// <summary>
            /// Values run from 0 (BesselHighPass2) to 4 (None); this enum is separate from the
            /// raw-data filter enum, so the same saved integer names different filters in the two
            /// presets, for example 0 is DC_Remove there.
            /// </summary>
            BesselHighPass2,
            BesselHighPass9,
            BesselLowPass2,
            BesselLowPass9,
            None,
        }
        
        #endregion

        #region Non-public attributes: Settings

        /// <summary>
        /// Filter type setting.
        /// </summary>
        private FilterTypeEnum filterType = FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass9;

        /// <summary>
        /// Filter param setting.
        /// </summary>
        private double filterParam = 500;

        #endregion
        
        #region Public properties

         /// <summary>
        /// Gets and sets the filter type setting.
        /// </summary>
        public FilterTypeEnum FilterType
        {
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
            // The new instance starts with the default fields, which are then overwritten; any
            // field added later must also be copied here.
            FilterSpikeDataSettings settings = new FilterSpikeDataSettings();
            settings.filterType = this.filterType;
            settings.filterParam = this.filterParam;
            return settings;
        }

        /// <summary>
        /// Save settings to a stream.  This method plus the method ReadFromXml() is used to
        /// create and read spike detection presets.
        /// P1.12.0
        /// P2.86.3 removed parentnode param.
        /// </summary>
        /// <param name="sw">The destination stream.</param>
        public override void SaveToStream(System.IO.StreamWriter sw)
        {
            // The tag names written here must match the names ReadFromXml compares against,
            // character for character.
            sw.WriteLine("            <node_settings>");

            // The default BesselLowPass9 is written as 3, and the parameter 500 as "500" using the
            // current culture's number format.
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
            // Each flag stays true from the opening tag to the closing tag of its element, which
            // is how a Text node is matched to its field.
            bool reading_filter_type = false;
            bool reading_filter_param = false;

            // Read advances the caller's reader; when this method returns, the caller continues
            // from the node after this node's closing tag.
            while (tr.Read())
            {
                if (tr.NodeType == System.Xml.XmlNodeType.Element ||
                    tr.NodeType == System.Xml.XmlNodeType.EndElement ||
                    tr.NodeType == System.Xml.XmlNodeType.Text)
                {
                    // We're reading a node for the first time
                    if (tr.NodeType == System.Xml.XmlNodeType.Element)
                    {
                        // Element names other than these two are ignored.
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
                            // The parsed integer is cast straight to the enum, so the file must
                            // hold the ordinal position of the member, not its name.
                            this.filterType = (FilterTypeEnum) (System.Convert.ToInt32(tr.Value));
                        }
                        if (reading_filter_param)
                        {
                            this.filterParam = System.Convert.ToDouble(tr.Value);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
