/*
 * Holds a display node's channel index and trace duration in milliseconds (500 by default). It
 * also holds phase markers, a new-marker flag and a copy of the active-channel array, which other
 * code sets through properties. Only the channel and the trace duration are persisted:
 * SaveToStream writes them as a node_settings block, and ReadFromXml reads the same block back.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    public class DisplaySpikeTrainMeasuresSettings : BaseNodeSettings
    {
        int channel;
        int traceDuration_ms = 500;
        PhaseMarkers phaseMarkers;
        bool newMarker;
        bool[] activeChannels_cpy;
        bool autoScale = true;
        double maxYValue = 1.0;
        public bool[] ActiveChannels_cpy    { get { return activeChannels_cpy; } set { activeChannels_cpy = value; } }
        public bool NewMarker               { get { return newMarker; } set { newMarker = value; } }
        public PhaseMarkers PhaseMarkersList    { get { return phaseMarkers; } set { phaseMarkers = value; } }

        /// <summary>
        /// The copy carries only the channel and the trace duration; its phase markers, new-marker
        /// flag and active-channel copy stay at their defaults of null or false.
        /// </summary>
        public override object Clone()
        {
            DisplaySpikeTrainMeasuresSettings ds = new DisplaySpikeTrainMeasuresSettings();
            ds.channel = this.channel;
            ds.traceDuration_ms = this.traceDuration_ms;
            return ds;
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
        /// <summary>
        /// When false, the Y axis is fixed from 0 to MaxYValue.
        /// </summary>
        public bool AutoScale
        {
            get { return autoScale; }
            set { autoScale = value; }
        }
        public double MaxYValue
        {
            get { return maxYValue; }
            set { maxYValue = value; }
        }

        /// <summary>
        /// Walks the reader node by node: an opening channel or trace_duration_ms element raises
        /// its flag, the next text node is parsed as an int, and the matching end element lowers
        /// the flag again, so &lt;channel&gt;3&lt;/channel&gt; sets channel to 3. It returns at the
        /// closing node_settings tag, skips unknown elements, and Convert.ToInt32 throws on text
        /// that is not an integer.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            bool channelFlag = false;
            bool traceDurationFlag = false;
            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element ||
                    tr.NodeType == XmlNodeType.EndElement ||
                    tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "channel") { channelFlag = true; continue; }
                        if (tr.Name == "trace_duration_ms") { traceDurationFlag = true; continue; }
                    }
                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "channel") { channelFlag = false; continue; }
                        if (tr.Name == "trace_duration_ms") { traceDurationFlag = false; continue; }
                        if (tr.Name == "node_settings") return;
                    }
                    if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (channelFlag) channel = Convert.ToInt32(tr.Value);
                        if (traceDurationFlag) traceDuration_ms = Convert.ToInt32(tr.Value);
                    }
                }
            }
        }
        /// <summary>
        /// Writes the block that ReadFromXml expects, with element names that match its tests
        /// exactly.
        /// </summary>
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");
            sw.WriteLine("                <channel>" + channel + "</channel>");
            sw.WriteLine("                <trace_duration_ms>" + traceDuration_ms + "</trace_duration_ms>");
            sw.WriteLine("            </node_settings>");
        }
    }
}
