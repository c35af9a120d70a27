/*
 * Holds a filter type and a numeric filter parameter, and saves and restores them as a
 * node_settings XML block. SaveToStream writes the enum as its integer value. ReadFromXml reads
 * forward from the reader's current position, sets flags for whichever element is open so its text
 * goes to the matching field, and stops at the closing node_settings tag. Saving and reading must
 * use the same element names and integer encoding.
 */
using System;
using System.Xml;
using System.IO;
using NUnit.Framework;
using ZenbeLor.Mobius.NoStimAcquireMed64Data;
namespace ZenbeLor.Mobius.Logic
{
    public class FilterRawDataSettings : BaseNodeSettings
    {
        /// <summary>
        /// Saved files store these members by position, so reordering or inserting members changes
        /// how existing files are read back.
        /// </summary>
        public enum FilterTypeEnum
        {
            DC_Remove,
            BesselHighPass2,
            BesselHighPass9,
            BesselLowPass2,
            BesselLowPass9,
            Smoothing,
            DownSampling,
            DownSamplingNoLowPass,
            None
        };
        FilterTypeEnum filterType;
        double filterParam;

        public FilterTypeEnum FilterType { get { return filterType; } set { filterType = value; } }
        public double FilterParam { get { return filterParam; } set { filterParam = value; } }
        /// <summary>
        /// Both fields are value types, so the copy is fully independent of this instance.
        /// </summary>
        public override object Clone()
        {
            FilterRawDataSettings s = new FilterRawDataSettings();
            s.filterType = this.filterType;
            s.filterParam = this.filterParam;
            return s;
        }
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");
            // The cast stores the enum's number, for example BesselLowPass2 is written as 3.
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "filter_type", (int)(filterType)));
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "filter_param", filterParam));
            sw.WriteLine("            </node_settings>");
        }
        public override void ReadFromXml(XmlTextReader tr)
        {
            // Each flag is true only between its element's start and end tags, so text elsewhere
            // in the block is ignored.
            bool isFilterType = false;
            bool isFilterParam = false;
            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element ||
                    tr.NodeType == XmlNodeType.EndElement ||
                    tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "filter_type")
                        {
                            isFilterType = true;
                            continue;
                        }
                        else if (tr.Name == "filter_param")
                        {
                            isFilterParam = true;
                            continue;
                        }
                    }
                    else if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "filter_type")
                        {
                            isFilterType = false;
                            continue;
                        }
                        else if (tr.Name == "filter_param")
                        {
                            isFilterParam = false;
                            continue;
                        }
                        else if (tr.Name == "node_settings")
                        {
                            // Returning here leaves the reader just past this block; otherwise the
                            // loop would go on reading into the rest of the document.
                            return;
                        }
                    }
                    else if (tr.NodeType == XmlNodeType.Text)
                    {
                        // If the text is not a valid number, Convert throws and reading stops with
                        // the exception.
                        if (isFilterType)
                            filterType = (FilterTypeEnum)(Convert.ToInt32(tr.Value));
                        if (isFilterParam)
                            filterParam = Convert.ToDouble(tr.Value);
                    }
                }
            }
        }
    }
}
