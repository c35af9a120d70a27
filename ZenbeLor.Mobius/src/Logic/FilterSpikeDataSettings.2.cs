/*
 * Stores a filter choice and one numeric parameter for a node and moves them to and from a
 * node_settings XML block. ReadFromXml expects the reader inside the block that SaveToStream
 * writes, so both methods must use the same element names. Clone yields a separate copy.
 */
using System;
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
    public
        class FilterSpikeDataSettings
        : BaseNodeSettings
    {
        #region CONSTANT DEFINITIONS
        /// <summary>
        /// Members are saved as integers and read back by cast, so renumbering a member changes
        /// what an existing saved file means.
        /// </summary>
        public enum FilterTypeEnum
        {
            BesselHighPass2 = 0,
            BesselHighPass9 = 1,
            BesselLowPass2  = 2,
            BesselLowPass9  = 3,
            Smoothing       = 4,
            Smoothing100    = 5,
            None            = 6
        };
        #endregion

        public FilterTypeEnum FilterType
        {
            get { return this.filterType; }
            set { this.filterType = value; }
        }

        public double FilterParam
        {
            get { return this.filterParam; }
            set { this.filterParam = value; }
        }

        public override object Clone()
        {
            FilterSpikeDataSettings res = new FilterSpikeDataSettings();
            res.filterType = this.filterType;
            res.filterParam = this.filterParam;
            return res;
        }

        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "filter_type", (int)this.FilterType));
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", "filter_param", this.FilterParam));
            sw.WriteLine("            </node_settings>");
        }

        /// <summary>
        /// Start and end tags set and clear one flag per field, and text read while a flag is set
        /// is parsed into that field. Unknown elements are ignored, and an absent element leaves
        /// its field unchanged. The loop stops at the closing node_settings tag or at the end of
        /// input.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            bool filterTypeFlag = false;
            bool filterParamFlag = false;
            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement
                    || tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "filter_type")
                        {
                            filterTypeFlag = true;
                        }
                        else if (tr.Name == "filter_param")
                        {
                            filterParamFlag = true;
                        }
                    }

                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "filter_type") filterTypeFlag = false;
                        else if (tr.Name == "filter_param") filterParamFlag = false;
                        else if (tr.Name == "node_settings") break;
                    }

                    if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (filterTypeFlag)
                        {
                            // The cast accepts any integer, so 9 yields an unnamed FilterTypeEnum
                            // value. Non-numeric text makes Convert.ToInt32 throw.
                            filterType = (FilterTypeEnum)Convert.ToInt32(tr.Value);
                        }

                        if (filterParamFlag)
                        {
                            filterParam = Convert.ToDouble(tr.Value);
                        }
                    }
                }
            }
        }

        #region DATA MEMBERS
        /// <summary>
        /// A new instance, including the one Clone builds before copying, starts as BesselLowPass9
        /// with a parameter of 500.
        /// </summary>
        private FilterTypeEnum filterType = FilterTypeEnum.BesselLowPass9;
        private double filterParam = 500;
        #endregion
    }
}
