/*
 * Holds the grid display's settings: the y and x ranges, sampling rate, block duration, autoscale
 * flags, minor-divisions flag and active-channel flags. Clone copies every field and gives the
 * channel array its own copy. SaveToStream and ReadFromXml persist only the x range, the y range
 * and the minor-divisions flag, as a node_settings element. The other fields hold whatever the
 * display node sets at run time.
 */
using System;
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Summary description for GridDisplaySettings.
    /// </summary>
    public class GridDisplaySettings :  BaseNodeSettings
    {
        #region fields
        /// <summary>
        /// The defaults are a 50 uV y range, a 1000 ms x range, 500 ms blocks, minor divisions on
        /// and both autoscale flags off.
        /// </summary>
        private double yMaxRange_uV = 50;
        private double xMaxRange_ms = 1000;
        private double samplingFreq_Hz;
        private double blockDuration_ms = 500;
        private bool autoScale;
        private bool minorDivisions = true;
        /// <summary>
        /// Asks for a single rescale; the display node clears it after one packet has used it.
        /// </summary>
        private bool autoScaleOnce;
        private bool[] activeChannels;
        #endregion

        #region properties
        /// <summary>
        /// Returns and stores the array itself, without a copy, so the caller and these settings
        /// share it.
        /// </summary>
        public bool[] ActiveChannels_ref
        {
            get { return activeChannels; }
            set { this.activeChannels = value; }
        }

        public double YMaxRange_uV
        {
            get { return yMaxRange_uV; }
            set { this.yMaxRange_uV = value; }
        }

        public double XMaxRange_ms
        {
            get { return xMaxRange_ms; }
            set { this.xMaxRange_ms = value; }
        }

        public double SamplingFreq_Hz
        {
            get { return this.samplingFreq_Hz; }
            set { this.samplingFreq_Hz = value; }
        }

        public double BlockDuration_ms
        {
            get { return this.blockDuration_ms; }
            set { this.blockDuration_ms = value; }
        }

        public bool AutoScale
        {
            get { return this.autoScale; }
            set { this.autoScale = value; }
        }

        public bool MinorDivisions
        {
            get { return this.minorDivisions; }
            set { this.minorDivisions = value; }
        }

        public bool AutoScaleOnce
        {
            get { return this.autoScaleOnce; }
            set { this.autoScaleOnce = value; }
        }
        #endregion

        #region methods
        public override object Clone()
        {
            GridDisplaySettings newGDS = new GridDisplaySettings();
            newGDS.yMaxRange_uV = yMaxRange_uV;
            newGDS.xMaxRange_ms = xMaxRange_ms;
            newGDS.samplingFreq_Hz = samplingFreq_Hz;
            newGDS.blockDuration_ms = blockDuration_ms;
            newGDS.autoScale = autoScale;
            newGDS.minorDivisions = minorDivisions;
            newGDS.autoScaleOnce = autoScaleOnce;
            // The flag array is cloned so the copy and the original can change flags
            // independently, and a null array stays null.
            newGDS.activeChannels = activeChannels == null ? null : (bool[])activeChannels.Clone();
            return newGDS;
        }

        #region SaveToFile/Read FromFile methods
        /// <summary>
        /// Writes three tags inside node_settings, each value in its default string form. A bool is
        /// written as True or False, which Convert.ToBoolean reads back.
        /// </summary>
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");
            // Uses the same instance lock as the assignments at the end of ReadFromXml, so a save
            // never sees the three values partway through an update.
            lock (this)
            {
                sw.WriteLine("                <max_x_ms>" + xMaxRange_ms + "</max_x_ms>");
                sw.WriteLine("                <max_y_uv>" + yMaxRange_uV + "</max_y_uv>");
                sw.WriteLine ("                <minor_divs>" + minorDivisions + "</minor_divs>");
            }
            sw.WriteLine("            </node_settings>");
        }

        /// <summary>
        /// Reads forward from the reader's current position until a closing node_settings tag or
        /// the end of input.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            // flags to tell where we are in the file while reading
            bool readMaxAmp = false;
            bool readMaxDur = false;
            bool readMinorDivs = false;

            //data to hold
            double maxAmp = -1;
            // A tag missing from the input leaves its starting value, so an absent max_x_ms or
            // max_y_uv is stored as -1 and an absent minor_divs as true.
            double maxDur = -1;
            bool minorDivs = true;

            // read the tags
            while (tr.Read())
            {
                // Only element starts, element ends and text nodes matter; whitespace, comments
                // and other node kinds are skipped.
                if (tr.NodeType == XmlNodeType.Element ||
                    tr.NodeType == XmlNodeType.EndElement ||
                    tr.NodeType == XmlNodeType.Text)
                {
                    // node is beginning of tag
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        // An opening tag sets one flag and its closing tag clears it, so the text
                        // in between goes to the matching value.
                        if (tr.Name == "max_x_ms") readMaxDur = true;
                        else if (tr.Name == "max_y_uv") readMaxAmp = true;
                        else if (tr.Name == "minor_divs") readMinorDivs = true;
                    }
                        // node is end of tag
                    else if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "max_x_ms") readMaxDur = false;
                        if (tr.Name == "max_y_uv") readMaxAmp = false;
                        if (tr.Name == "minor_divs") readMinorDivs = false;
                        else if (tr.Name == "node_settings") break;
                    }
                        // node is text between the tags
                    else if (tr.NodeType == XmlNodeType.Text)
                    {
                        // A value that is not a valid number or bool makes Convert throw. The
                        // settings then keep their old values, because nothing is assigned until
                        // the loop ends.
                        if (readMaxDur) maxDur = Convert.ToDouble(tr.Value);
                        if (readMaxAmp) maxAmp = Convert.ToDouble(tr.Value);
                        if (readMinorDivs) minorDivs = Convert.ToBoolean(tr.Value);
                    }
                } //end if (tr.NodeType || tr.EndNodeType || tr.Text)
            } //end while
            lock (this)
            {
                xMaxRange_ms = maxDur;
                yMaxRange_uV = maxAmp;
                minorDivisions = minorDivs;
            }
        }
        #endregion

        #endregion
    }
}
