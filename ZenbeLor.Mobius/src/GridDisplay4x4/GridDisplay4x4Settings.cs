/*
 * Holds the grid display node's settings, copies them with Clone, writes a subset of them as XML
 * lines and reads that subset back. SaveToStream and ReadFromXml cover the same four values: X
 * range, Y range, minor divisions and initial channel (the "channelRange" element). The GUI reads
 * and writes these properties under the node's ssLock, while this class locks on itself only while
 * saving and while applying parsed values.
 */
namespace ZenbeLor.Mobius.GridDisplay4x4
{
    using System;
    using System.IO;
    using System.Xml;
    using ZenbeLor.Mobius.Logic;
    using ZenbeLor.Mobius.Logic.Gui.Common;
    using ZenbeLor.Tools.Diagnostics;

    public class GridDisplay4x4Settings : BaseNodeSettings
    {
        /// <summary>
        /// Combined with XMaxRange_ms to get the number of points plotted: 500 ms at 20000 Hz gives
        /// 0.5 * 20000 = 10000 points.
        /// </summary>
        private double samplingFreq_Hz;
        private double yMaxRange_uV = 1000;
        private double xMaxRange_ms = 500;
        private double blockDuration_ms = 500;
        private bool autoScale;
        private bool minorDivisions = true;
        private bool autoScaleOnce;
        /// <summary>
        /// Per-channel flags indexed by channel number; the display skips scaling and copying any
        /// channel whose flag is false. They are not saved or read by this class.
        /// </summary>
        private bool[] activeChannels;
        private int initialChannel;

        public int InitialChannel
        {
            get { return initialChannel; }
            set { initialChannel = value; }
        }

        /// <summary>
        /// Returns the stored array itself, so a caller that changes an element changes these
        /// settings; only Clone makes a separate copy.
        /// </summary>
        public bool[] ActiveChannels_ref
        {
            get { return activeChannels; }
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

        public bool MinorDivisions
        {
            get { return minorDivisions; }
            set { minorDivisions = value; }
        }

        public bool AutoScaleOnce
        {
            get { return autoScaleOnce; }
            set { autoScaleOnce = value; }
        }
		
		/// <summary>
		/// Copies every field, including the flag array via Array.Clone, so the copy and the
		/// original do not share one array.
		/// </summary>
		public override object Clone()
        {
            GridDisplay4x4Settings n = new GridDisplay4x4Settings();
            n.yMaxRange_uV = yMaxRange_uV;
            n.xMaxRange_ms = xMaxRange_ms;
            n.samplingFreq_Hz = samplingFreq_Hz;
            n.blockDuration_ms = blockDuration_ms;
            n.autoScale = autoScale;
            n.minorDivisions = minorDivisions;
            n.autoScaleOnce = autoScaleOnce;
            n.activeChannels = activeChannels == null ? null : (bool[])activeChannels.Clone();
            n.initialChannel = initialChannel;
            return n;
        }

        /// <summary>
        /// Only four values are written; sampling frequency, block duration, both autoscale flags
        /// and the active channels are not. Numbers are written with the current culture's
        /// formatting, and booleans as "True" or "False", which Convert.ToBoolean reads back.
        /// </summary>
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");

            lock (this)
            {
                sw.WriteLine("                <max_x_ms>" + XMaxRange_ms + "</max_x_ms>");
                sw.WriteLine("                <max_y_uv>" + YMaxRange_uV + "</max_y_uv>");
                sw.WriteLine("                <minor_divs>" + MinorDivisions + "</minor_divs>");
                sw.WriteLine("                <channelRange>" + InitialChannel + "</channelRange>");
            }

            sw.WriteLine("            </node_settings>");
        }

        /// <summary>
        /// Reads from the reader's current position until the closing node_settings tag or the end
        /// of input. Each flag marks which element is open, so that a text node is parsed into the
        /// value of that element.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            bool getYMax_uV = false;
            bool getXMax_ms = false;

            bool getMinorDivs = false; 
            bool getChannelRange = false;

            // If an element is absent, its -1 is still applied at the end, so a missing max_x_ms
            // leaves XMaxRange_ms at -1.
            double yMax_uV = -1;
            double xMax_ms = -1;

            // A missing minor_divs element leaves minor divisions switched on.
            bool minorDivs = true;

            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "max_x_ms")
                        {
                            getXMax_ms = true;
                        }
                        else if(tr.Name == "max_y_uv")
                        {
                            getYMax_uV = true;
                        }
                        else if (tr.Name == "minor_divs")
                        {
                            getMinorDivs = true;
                        }

                        else if (tr.Name == "channelRange")
                        {
                            getChannelRange = true;
                        }
                    }
                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "max_x_ms")
                        {
                            getXMax_ms = false;
                        }
                        else if (tr.Name == "max_y_uv")
                        {
                            getYMax_uV = false;
                        }
                        else if (tr.Name == "minor_divs")
                        {
                            getMinorDivs = false;
                        }
                        else if (tr.Name == "channelRange")
                        {
                            getChannelRange = false;
                        }
                        else if (tr.Name == "node_settings")
                            break;
                    }
                    if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (getXMax_ms)
                        {
                            // Parsing uses the current culture, matching the formatting used by
                            // SaveToStream; text that does not parse throws and stops the read.
                            xMax_ms = Convert.ToDouble(tr.Value);
                        }
                        if (getYMax_uV)
                        {
                            yMax_uV = Convert.ToDouble(tr.Value);
                        }
                        if (getMinorDivs)
                        {
                            minorDivs = Convert.ToBoolean(tr.Value);
                        }
                        if (getChannelRange)
                        {
                            // Stored straight into the field as soon as it is parsed, outside the
                            // lock, unlike the three values applied after the loop.
                            initialChannel = Convert.ToInt32(tr.Value);
                        }
                    }
                }
            }

            // The X range, Y range and minor divisions are assigned together under the same lock
            // SaveToStream uses, so a save cannot write a mix of old and new values.
            lock (this)
            {
                XMaxRange_ms = xMax_ms;
                YMaxRange_uV = yMax_uV;
                MinorDivisions = minorDivs;
            }
        }
    }
}
