/*
 * Holds the display settings for the 2x4 grid node: the y and x ranges, sampling frequency, block
 * duration, scaling flags, an initial channel and an active-channel array. Clone gives the
 * settings dialog an independent copy. SaveToStream writes four of these values inside a
 * node_settings element, and ReadFromXml reads the same four tags back. Both methods take a lock
 * on this instance around the shared fields.
 */
using System;
using ZenbeLor.Mobius.Logic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using NUnit.Framework;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.GridDisplay2x4
{
    public class GridDisplay2x4Settings : BaseNodeSettings
    {
        /// <summary>
        /// Defaults used until ReadFromXml or a setter replaces them: 1000 for the y range, and 500
        /// for the x range and the block duration. The sampling frequency starts at 0.
        /// </summary>
        private double yMaxRange_uV = 1000;
        private double xMaxRange_ms = 500;
        private double samplingFreq_Hz;
        private double blockDuration_ms = 500;
        private bool autoScale;
        /// <summary>
        /// Minor divisions start on, while autoScale and autoScaleOnce start off.
        /// </summary>
        private bool minorDivisions = true;
        private bool autoScaleOnce;
        /// <summary>
        /// Stays null until assigned through ActiveChannels_ref; Clone keeps a null as null.
        /// </summary>
        private Boolean[] activeChannels;
        
        /// <summary>
        /// Initial channel is either the textbox setting or the checkbox setting.
        /// But whatever was active last is the source of truth.
        /// </summary>
        private int initialChannel;

        #region public Properties

        public int InitialChannel
        {
            get { return initialChannel; }
            set { initialChannel = value; }
        }

        /// <summary>
        /// Hands out and stores the array itself, so element changes made by a caller show up in
        /// these settings and in any other holder of the same array.
        /// </summary>
        public bool[] ActiveChannels_ref
        {
            get { return activeChannels; }
            set { activeChannels = value; }
        }

        /// <summary>
        /// For autoscale.
        /// </summary>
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

        /// <summary>
        /// Go to in GridDisplay2x4 constructor.
        /// </summary>
        public bool MinorDivisions
        {
            get { return minorDivisions; }
            set { minorDivisions = value; }
        }

        /// <summary>
        /// Known tweak.  Defaulted to false, but when it was set to true and expt executed
        /// and user reset, it reset all of the sweeps to client.  Unknown why this
        /// behavior went away. 
        /// Anyway reset to false;
        /// </summary>
        public bool AutoScaleOnce
        {
            get { return autoScaleOnce; }
            set { autoScaleOnce = value; }
        }


        /// <summary>
        /// Clone - used in settings dialog.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Copies every field, so the settings dialog can edit the copy without touching this
            // instance.
            GridDisplay2x4Settings v = new GridDisplay2x4Settings();

            v.yMaxRange_uV = this.yMaxRange_uV;
            v.xMaxRange_ms = this.xMaxRange_ms;
            v.samplingFreq_Hz = this.samplingFreq_Hz;
            v.blockDuration_ms = this.blockDuration_ms;
            v.autoScale = this.autoScale;
            v.minorDivisions = this.minorDivisions;
            v.autoScaleOnce = this.autoScaleOnce;
            v.initialChannel = this.initialChannel;
            // The array gets its own copy. Because its elements are bools, Array.Clone gives the
            // copy fully separate storage.
            v.activeChannels = this.activeChannels == null ? null : (Boolean[])this.activeChannels.Clone();
            return v;
        }

        #endregion


        #region Write/Read
        /// <summary>
        /// Writes only the x range, y range, minor-division flag and initial channel, using the
        /// tags ReadFromXml looks for. The other settings are not persisted here.
        /// </summary>
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");

            // Reads the fields under the same lock ReadFromXml takes when storing them, so a save
            // never sees the x range, y range and minor-division flag half-updated by a read.
            lock (this)
            {
                sw.WriteLine("                <max_x_ms>" + this.xMaxRange_ms + "</max_x_ms>");
                sw.WriteLine("                <max_y_uv>" + this.yMaxRange_uV + "</max_y_uv>");
                sw.WriteLine("                <minor_divs>" + this.minorDivisions + "</minor_divs>");
                sw.WriteLine("                <channelRange>" + this.initialChannel + "</channelRange>");
            }

            sw.WriteLine("            </node_settings>");
        }


        /// <summary>
        /// Scans nodes until the end tag of node_settings, or until the input ends. A flag is set
        /// when the reader is inside the matching element, so the next text node is parsed into
        /// that value; the element's end tag clears the flag.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            bool fMax_y_uv = false;
            bool fMax_x_ms = false;
            bool fMinorDivs = false;
            bool fChannelRange = false;

            // If a tag never appears, these starting values are what get stored: -1 for both
            // ranges and true for minor divisions.
            double readMax_x_ms = -1;
            double readYAmplitude = -1;
            bool readMinorDivsBool = true;

            while(tr.Read())
            {
                // Comments, whitespace and other node kinds fall through and are skipped.
                const XmlNodeType element = XmlNodeType.Element;
                const XmlNodeType endelement = XmlNodeType.EndElement;
                const XmlNodeType text = XmlNodeType.Text;

                if(tr.NodeType == element || tr.NodeType == endelement || tr.NodeType == text)
                {
                    if(tr.NodeType == element)
                    {
                        if(tr.Name == "max_x_ms")
                        {
                            fMax_x_ms = true;
                            continue;
                        }
                        else if(tr.Name == "max_y_uv")
                        {
                            fMax_y_uv = true;
                            continue;
                        }
                        else if(tr.Name == "minor_divs")
                        {
                            fMinorDivs = true;
                            continue;
                        }
                        else if (tr.Name == "channelRange")
                        {
                            fChannelRange = true;
                            continue;
                        }
                    }
                    else if(tr.NodeType == endelement)
                    {
                        if(tr.Name == "max_x_ms")
                        {
                            fMax_x_ms = false;
                            continue;
                        }
                        else if(tr.Name == "max_y_uv")
                        {
                            fMax_y_uv = false;
                            continue;
                        }
                        else if(tr.Name == "minor_divs")
                        {
                            fMinorDivs = false;
                            continue;
                        }
                        else if (tr.Name == "channelRange")
                        {
                            fChannelRange = false;
                            continue;
                        }
                        else if(tr.Name == "node_settings")
                        {
                            // Stops with the reader on this end tag, so the caller can continue
                            // reading after the settings block.
                            break;
                        }
                    }
                    else if(tr.NodeType == text)
                    {
                        if(fMax_x_ms)
                        {
                            readMax_x_ms = Convert.ToDouble(tr.Value);
                        }
                        if(fMax_y_uv)
                        {
                            readYAmplitude = Convert.ToDouble(tr.Value);
                        }
                        if(fMinorDivs)
                        {
                            readMinorDivsBool = Convert.ToBoolean(tr.Value);
                        }
                        if(fChannelRange)
                        {
                            // The initial channel is stored as soon as it is parsed, outside the
                            // lock. The other three values are staged and stored together below.
                            initialChannel = Convert.ToInt32(tr.Value);
                        }
                    }
                }
            }

            // Stores the staged values under the same lock SaveToStream uses.
            lock (this)
            {
                xMaxRange_ms = readMax_x_ms;
                yMaxRange_uV = readYAmplitude;
                minorDivisions = readMinorDivsBool;
            }
        }
        #endregion
    }

}
