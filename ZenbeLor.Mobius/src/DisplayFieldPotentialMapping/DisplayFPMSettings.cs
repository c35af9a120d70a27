/*
 * Display settings of the field potential map: view ranges, scaling flags, minor divisions and the
 * block timing and active channels copied from the incoming data. The two ranges and the
 * minor-division flag are saved in a node_settings block and read back from it.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.DisplayFieldPotentialMapping
{
    /// <summary>
    /// The node reads and writes these through its ssLock, while SaveToStream and ReadFromXml below
    /// also lock this instance.
    /// </summary>
    public class DisplayFPMSettings : BaseNodeSettings
    {
        /// <summary>
        /// Defaults until loaded or replaced: 1000 uV high, 500 ms wide.
        /// </summary>
        private double yMaxRange_uV = 1000;
        private double xMaxRange_ms = 500;
        /// <summary>
        /// Stays 0 until the node copies it from the first received block.
        /// </summary>
        private double samplingFreq_Hz;
        private double blockDuration_ms = 500;
        private bool autoScale;
        private bool autoScaleOnce;
        private bool minorDivisions = true;
        /// <summary>
        /// Null until data arrives; the display treats null as all channels on.
        /// </summary>
        private bool[] activeChannels;

        public bool[] ActiveChannels_ref
        {
            get { return activeChannels; }
            // Stores the caller's array itself, not a copy.
            set { activeChannels = value; }
        }

        public double YMaxRange_uV
        {
            get { return yMaxRange_uV; }
            set { yMaxRange_uV = value; }
        }

        public double XMaxRange_ms
        {
            get { return xMaxRange_ms; }
            set { xMaxRange_ms = value; }
        }

        public double SamplingFreq_Hz
        {
            get { return samplingFreq_Hz; }
            set { samplingFreq_Hz = value; }
        }

        public double BlockDuration_ms
        {
            get { return blockDuration_ms; }
            set { blockDuration_ms = value; }
        }

        public bool AutoScale
        {
            get { return autoScale; }
            set { autoScale = value; }
        }

        public bool AutoScaleOnce
        {
            get { return autoScaleOnce; }
            set { autoScaleOnce = value; }
        }

        public bool MinorDivisions
        {
            get { return minorDivisions; }
            set { minorDivisions = value; }
        }

        public override object Clone()
        {
            DisplayFPMSettings n = new DisplayFPMSettings();
            n.yMaxRange_uV = yMaxRange_uV;
            n.xMaxRange_ms = xMaxRange_ms;
            n.minorDivisions = minorDivisions;
            n.samplingFreq_Hz = samplingFreq_Hz;
            n.blockDuration_ms = blockDuration_ms;
            n.autoScale = autoScale;
            n.autoScaleOnce = autoScaleOnce;
            // The clone gets its own array, so later edits to either one do not reach the other;
            // all other fields are values.
            n.activeChannels = activeChannels == null ? null : (bool[])activeChannels.Clone();
            return n;
        }

        public override void SaveToStream(StreamWriter sw)
        {
            // Only the x range, y range and minor-division flag are written. Timing, scaling flags
            // and channels are not kept across a save and load.
            sw.WriteLine("            <node_settings>");
            lock (this)
            {
                sw.WriteLine("                <max_x_ms>" + xMaxRange_ms + "</max_x_ms>");
                sw.WriteLine("                <max_y_uv>" + yMaxRange_uV + "</max_y_uv>");
                sw.WriteLine("                <minor_divs>" + minorDivisions + "</minor_divs>");
            }
            sw.WriteLine("            </node_settings>");
        }

        public override void ReadFromXml(XmlTextReader tr)
        {
            // Each flag is set between a tag's start and end, so a Text node is applied to the
            // element it sits in.
            bool readMaxDur = false;
            bool readMaxAmp = false;
            bool readMinorDivs = false;

            // Starting from the current values leaves a field as it was when its element is
            // absent.
            double maxDur = xMaxRange_ms;
            double maxAmp = yMaxRange_uV;
            bool minorDivs = minorDivisions;

            // Stops at the closing node_settings tag, or at the end of input if that tag never
            // comes.
            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element)
                {
                    if (tr.Name == "max_x_ms") readMaxDur = true;
                    else if (tr.Name == "max_y_uv") readMaxAmp = true;
                    else if (tr.Name == "minor_divs") readMinorDivs = true;
                }
                else if (tr.NodeType == XmlNodeType.EndElement)
                {
                    if (tr.Name == "max_x_ms") readMaxDur = false;
                    else if (tr.Name == "max_y_uv") readMaxAmp = false;
                    else if (tr.Name == "minor_divs") readMinorDivs = false;
                    else if (tr.Name == "node_settings") break;
                }
                else if (tr.NodeType == XmlNodeType.Text)
                {
                    // A value that fails to parse throws here, before any field is assigned, so
                    // the settings stay unchanged.
                    if (readMaxDur) maxDur = Convert.ToDouble(tr.Value);
                    if (readMaxAmp) maxAmp = Convert.ToDouble(tr.Value);
                    if (readMinorDivs) minorDivs = Convert.ToBoolean(tr.Value);
                }
            }

            lock (this)
            {
                // All three are committed together once parsing has finished.
                xMaxRange_ms = maxDur;
                yMaxRange_uV = maxAmp;
                minorDivisions = minorDivs;
            }
        }
    }
}
