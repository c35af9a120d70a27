/*
 * Holds one node's display settings: a channel number, a trace duration, and two pairs of y-axis
 * limits, plus a marker list, a flag and a channel-flag array that are only stored and returned.
 * The settings are copied by Clone, filled from XML by ReadFromXml, and written back by
 * SaveToStream. SaveToStream writes the same six element names that ReadFromXml recognises, so a
 * saved block can be read back in.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
    public class DisplaySpikeMeasuresSettings : BaseNodeSettings
    {
        private int channel;
        /// <summary>
        /// Defaults used when the XML omits an element: 500 ms of trace, and limits of -1.0 to 1.0
        /// for both axis pairs.
        /// </summary>
        private int traceDuration_ms = 500;
        private double yAxisMax_mV = 1.0;
        private double yAxisMin_mV = -1.0;
        private double yAxisMaxSpikes_mV = 1.0;
        private double yAxisMinSpikes_mV = -1.0;

        private PhaseMarkers phaseMarkers;
        private bool newMarker;
        /// <summary>
        /// The marker list, the NewMarker flag and this array are not copied by Clone and are not
        /// saved or read as XML. A cloned instance holds null, false and null for them.
        /// </summary>
        private bool[] activeChannels_cpy;
        //**************************
        // property Get/Set accessors
        public bool[] ActiveChannels_cpy
        {
            get { return activeChannels_cpy; }
            set { activeChannels_cpy = value; }
        }
        public bool NewMarker { get { return newMarker; } set { newMarker = value; } }
        public PhaseMarkers PhaseMarkersList { get { return phaseMarkers; } set { phaseMarkers = value; } }
        //**********************************
        // ICloneable
        public override object Clone()
        {
            // Only the six numeric settings are copied. Value types are copied field by field, so
            // a change to the clone leaves this instance unchanged.
            DisplaySpikeMeasuresSettings clone = new DisplaySpikeMeasuresSettings();

            clone.channel = this.channel;
            clone.traceDuration_ms = this.traceDuration_ms;
            clone.yAxisMax_mV = this.yAxisMax_mV;
            clone.yAxisMin_mV = this.yAxisMin_mV;
            clone.yAxisMaxSpikes_mV = this.yAxisMaxSpikes_mV;
            clone.yAxisMinSpikes_mV = this.yAxisMinSpikes_mV;

            return clone;
        }
        public int Channel
        {
            get { return channel; }
            set { channel = value; }
        }
        public int TraceDuration_ms
        {
            get { return traceDuration_ms; }
            set { traceDuration_ms = value; }
        }
        public double YAxisMinimum_mv
        {
            get { return yAxisMin_mV; }
            set { yAxisMin_mV = value; }
        }
        public double YAxisMaximum_mv
        {
            get { return yAxisMax_mV; }
            set { yAxisMax_mV = value; }
        }
        public double YAxisMinimumSpikes_mv
        {
            get { return yAxisMinSpikes_mV; }
            set { yAxisMinSpikes_mV = value; }
        }
        public double YAxisMaximumSpikes_mv
        {
            get { return yAxisMaxSpikes_mV; }
            set { yAxisMaxSpikes_mV = value; }
        }
        
        //***********************************
        // Functional methods

        public override void ReadFromXml(XmlTextReader tr)
        {
            // read within node_settings tags
            bool tagf_channel = false;
            bool tagf_trace_duration_ms = false;
            bool tagf_yAxisMax = false;
            bool tagf_yAxisMin = false;
            bool tagf_yAxisMaxSpikes = false;
            bool tagf_yAxisMinSpikes = false;
            //***********************************

            while (tr.Read())
            {
                // Comments, whitespace and other node types are skipped. Only element boundaries
                // and text content affect the parse.
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        // Each recognised start tag raises its flag, so the next text node is
                        // routed to that field. Unknown elements raise no flag and their text is
                        // ignored.
                        if (tr.Name == "channel")
                        {
                            tagf_channel = true;
                        }
                        else if (tr.Name == "trace_duration_ms")
                        {
                            tagf_trace_duration_ms = true;
                        }
                        else if (tr.Name == "yAxisMax")
                        {
                            tagf_yAxisMax = true;
                        }
                        else if (tr.Name == "yAxisMin")
                        {
                            tagf_yAxisMin = true;
                        }
                        else if (tr.Name == "yAxisMaxSpikes")
                        {
                            tagf_yAxisMaxSpikes = true;
                        }
                        else if (tr.Name == "yAxisMinSpikes")
                        {
                            tagf_yAxisMinSpikes = true;
                        }
                    }
                    else if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        // Clearing the flag on the end tag keeps later text from being written
                        // into the field that was just read.
                        if (tr.Name == "channel")
                        {
                            tagf_channel = false;
                        }
                        else if (tr.Name == "trace_duration_ms")
                        {
                            tagf_trace_duration_ms = false;
                        }
                        else if (tr.Name == "yAxisMax")
                        {
                            tagf_yAxisMax = false;
                        }
                        else if (tr.Name == "yAxisMin")
                        {
                            tagf_yAxisMin = false;
                        }
                        else if (tr.Name == "yAxisMaxSpikes")
                        {
                            tagf_yAxisMaxSpikes = false;
                        }
                        else if (tr.Name == "yAxisMinSpikes")
                        {
                            tagf_yAxisMinSpikes = false;
                        }
                        else if (tr.Name == "node_settings")
                        {
                            // Reaching the end of node_settings ends the read without consuming
                            // anything beyond it, so the caller can continue from that point.
                            break;
                        }
                    }
                    else if (tr.NodeType == XmlNodeType.Text)
                    {

                        // An empty element such as <channel></channel> produces no text node, so
                        // the field keeps its earlier value. Text that is not a number makes
                        // Convert throw a FormatException, which leaves the fields read so far
                        // already set. Doubles are parsed using the current culture.
                        if (tagf_channel)
                        {
                            channel = Convert.ToInt32(tr.Value);
                        }
                        if (tagf_trace_duration_ms)
                        {
                            traceDuration_ms = Convert.ToInt32(tr.Value);
                        }
                        if (tagf_yAxisMax)
                        {
                            yAxisMax_mV = Convert.ToDouble(tr.Value);
                        }
                        if (tagf_yAxisMin)
                        {
                            yAxisMin_mV = Convert.ToDouble(tr.Value);
                        }
                        if (tagf_yAxisMaxSpikes)
                        {
                            yAxisMaxSpikes_mV = Convert.ToDouble(tr.Value);
                        }
                        if (tagf_yAxisMinSpikes)
                        {
                            yAxisMinSpikes_mV = Convert.ToDouble(tr.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the settings as one node_settings block with fixed indentation.
        /// </summary>
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");
            sw.WriteLine("                <channel>" + channel + "</channel>");
            sw.WriteLine("                <trace_duration_ms>" + traceDuration_ms + "</trace_duration_ms>");
            // String concatenation formats doubles using the current culture. For example, 0.5
            // becomes "0,5" under a culture that uses a comma as its decimal separator.
            // ReadFromXml parses with the current culture as well, so a file round-trips when it
            // is saved and loaded under the same culture.
            sw.WriteLine("                <yAxisMax>" + yAxisMax_mV + "</yAxisMax>");
            sw.WriteLine("                <yAxisMin>" + yAxisMin_mV + "</yAxisMin>");
            sw.WriteLine("                <yAxisMaxSpikes>" + yAxisMaxSpikes_mV + "</yAxisMaxSpikes>");
            sw.WriteLine("                <yAxisMinSpikes>" + yAxisMinSpikes_mV + "</yAxisMinSpikes>");
            sw.WriteLine("            </node_settings>");
        }
    }
}
