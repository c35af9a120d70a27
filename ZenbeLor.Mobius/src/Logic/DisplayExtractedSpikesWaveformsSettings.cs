/*
 * Holds the display settings for extracted spike waveforms: channel, trace duration, two y-axis
 * ranges in mV, a single cursor position and a sampling frequency. They are persisted as a
 * node_settings XML block. SaveToStream writes one element per persisted value. ReadFromXml walks
 * the reader, sets a flag on each known start tag, assigns the text inside it and clears the flag
 * on the end tag, stopping at the end of node_settings. Clone copies the persisted values plus the
 * sampling frequency, and the runtime fields (phase markers, marker flag, active-channel copy)
 * stay at their defaults.
 */
using System;
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Settings data that is saved to protocol.
    /// </summary>
    public class DisplayExtractedSpikesWaveformsSettings : BaseNodeSettings
    {
        /// <summary>
        /// Channel is persisted. The phase markers and new-marker flag are runtime state that is
        /// neither written to XML nor copied by Clone.
        /// </summary>
        private int channel;
        private PhaseMarkers phaseMarkers;
        private bool newMarker;

        /// <summary>
        /// Holds a copy of our active channels so we can detect a change.
        /// </summary>
        private bool[] activeChannels_cpy;

        /// <summary>
        /// Copies the persisted values and the sampling frequency into a new instance. The
        /// active-channel copy, phase markers and NewMarker are left at their defaults.
        /// </summary>
        public override object Clone()
        {
            DisplayExtractedSpikesWaveformsSettings o = new DisplayExtractedSpikesWaveformsSettings();
            o.channel = this.channel;
            o.traceDuration_ms = this.traceDuration_ms;
            o.yAxisMax_mV = this.yAxisMax_mV;
            o.yAxisMin_mV = this.yAxisMin_mV;
            o.yAxisMaxSpikes_mV = this.yAxisMaxSpikes_mV;
            o.yAxisMinSpikes_mV = this.yAxisMinSpikes_mV;
            o.cursorPosition_ms = this.cursorPosition_ms;
            o.samplingFreq_Hz = this.samplingFreq_Hz;
            return o;
        }

        /// <summary>
        /// Defaults to 20000 Hz. Clone carries it over, but it has no element in SaveToStream or
        /// ReadFromXml, so it always reloads as the default.
        /// </summary>
        public double SamplingFreq_Hz
        {
            get { return this.samplingFreq_Hz; }
            set { this.samplingFreq_Hz = value; }
        }

        /// <summary>
        /// Default trace length in ms, which is used when the file has no trace_duration_ms
        /// element.
        /// </summary>
        private int traceDuration_ms = 500;

        public double CursorPosition_ms
        {
            get { return this.cursorPosition_ms; }
            set { this.cursorPosition_ms = value; }
        }

        /// <summary>
        /// Both the trace and spike ranges default to ±1 mV. Nothing here checks that the minimum
        /// stays below the maximum, whether the value is set through a property or loaded from
        /// file.
        /// </summary>
        private double yAxisMax_mV = 1.0;
        private double yAxisMin_mV = -1.0;
        private double yAxisMaxSpikes_mV = 1.0;
        private double yAxisMinSpikes_mV = -1.0;
        /// <summary>
        /// A single cursor value with a default of 5.0 ms, saved under the element name
        /// cursorPosition without the _ms suffix.
        /// </summary>
        private double cursorPosition_ms = 5.0;
        private double samplingFreq_Hz = 20000.0;

        /// <summary>
        /// List of active channels so we can detect a change as opposed to just reloading
        /// from file.
        /// </summary>
        public bool[] ActiveChannels_cpy
        {
            get { return this.activeChannels_cpy; }
            set { this.activeChannels_cpy = value; }
        }


        /// <summary>
        /// Voltage range (in mV). This is the absolute value of the range. For example if
        /// range is +/-1mV then YMax = 1 while YMin = -1.
        /// </summary>
        public double YAxisMaximum_mv
        {
            get { return this.yAxisMax_mV; }
            set { this.yAxisMax_mV = value; }
        }

        /// <summary>
        /// See YMax.
        /// </summary>
        public double YAxisMinimum_mv
        {
            get { return this.yAxisMin_mV; }
            set { this.yAxisMin_mV = value; }
        }

        /// <summary>
        /// Min spike voltage range (in mV). For example if
        /// range is +/-1mV then YMax = 1 while YMin = -1.
        /// </summary>
        public double YAxisMinimumSpikes_mv
        {
            get { return this.yAxisMinSpikes_mV; }
            set { this.yAxisMinSpikes_mV = value; }
        }

        /// <summary>
        /// See YMax.
        /// </summary>
        public double YAxisMaximumSpikes_mv
        {
            get { return this.yAxisMaxSpikes_mV; }
            set { this.yAxisMaxSpikes_mV = value; }
        }

        public bool NewMarker
        {
            get { return this.newMarker; }
            set { this.newMarker = value; }
        }
        public PhaseMarkers PhaseMarkersList
        {
            get { return this.phaseMarkers; }
            set { this.phaseMarkers = value; }
        }

        public int Channel
        {
            get { return this.channel; }
            set { this.channel = value; }
        }

        public int TraceDuration_ms
        {
            get { return this.traceDuration_ms; }
            set { this.traceDuration_ms = value; }
        }

        /// <summary>
        /// Read from protocol file.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            // One flag per persisted element. A flag is true only while the reader is inside that
            // element, so the text node that follows is routed to the matching field.
            var gotStartingChannel = false;
            var gotTraceDuration = false;
            var gotYaxisMax = false;
            var gotYaxisMin = false;
            var gotYaxisMaxSpikes = false;
            var gotYaxisMinSpikes = false;
            var gotCursorPosition = false;

            // Continues until the node_settings end tag or the end of input. Any unknown element
            // is passed over because no flag is set for it.
            while (tr.Read())
            {
                // Only start tags, end tags and text matter here, and whitespace nodes are
                // ignored.
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "channel")
                            gotStartingChannel = true;
                        else if (tr.Name == "trace_duration_ms")
                                gotTraceDuration = true;
                        else if (tr.Name == "yAxisMax")
                                    gotYaxisMax = true;
                        else if (tr.Name == "yAxisMin")
                                        gotYaxisMin = true;
                        else if (tr.Name == "yAxisMaxSpikes")
                                            gotYaxisMaxSpikes = true;
                        else if (tr.Name == "yAxisMinSpikes")
                                                gotYaxisMinSpikes = true;
                        else if (tr.Name == "cursorPosition")
                                                    gotCursorPosition = true;
                    }

                   

                    // Clearing the flag on the end tag keeps later text from being assigned to a
                    // closed element. The node_settings end tag ends the loop and leaves the
                    // reader positioned after this block.
                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "channel")
                            gotStartingChannel = false;
                        else if (tr.Name == "trace_duration_ms")
                                gotTraceDuration = false;
                        else if (tr.Name == "yAxisMax")
                                gotYaxisMax = false;
                        else if (tr.Name == "yAxisMin")
                                gotYaxisMin = false;
                        else if (tr.Name == "yAxisMaxSpikes")
                                gotYaxisMaxSpikes = false;
                        else if (tr.Name == "yAxisMinSpikes")
                                gotYaxisMinSpikes = false;
                        else if (tr.Name == "cursorPosition")
                                gotCursorPosition = false;
                        else if (tr.Name == "node_settings")
                                    break;
                    }
                    // The y-axis and cursor fields are written directly instead of through their
                    // properties, which has the same effect because those properties do nothing
                    // else. A non-numeric value throws from Convert, and the fields read before it
                    // stay set.
                    if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (gotStartingChannel)
                            this.Channel = System.Convert.ToInt32(tr.Value);
                        if (gotTraceDuration)
                            this.TraceDuration_ms = System.Convert.ToInt32(tr.Value);
                        if (gotYaxisMax)
                            this.yAxisMax_mV = System.Convert.ToDouble(tr.Value);
                        if (gotYaxisMin)
                            this.yAxisMin_mV = System.Convert.ToDouble(tr.Value);
                        if (gotYaxisMaxSpikes)
                            this.yAxisMaxSpikes_mV = System.Convert.ToDouble(tr.Value);
                        if (gotYaxisMinSpikes)
                            this.yAxisMinSpikes_mV = System.Convert.ToDouble(tr.Value);
                        // Reads one double, unlike the space-separated array that the FPD measure
                        // settings use for their cursor positions.
                        if (gotCursorPosition)
                            this.cursorPosition_ms = System.Convert.ToDouble(tr.Value);
                    }
                }
            }
        }

        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");
            sw.WriteLine("                <channel>" + this.Channel + "</channel>");
            sw.WriteLine("                <trace_duration_ms>" + this.TraceDuration_ms + "</trace_duration_ms>");
            sw.WriteLine("                <yAxisMax>" + this.yAxisMax_mV + "</yAxisMax>");
            sw.WriteLine("                <yAxisMin>" + this.yAxisMin_mV + "</yAxisMin>");
            sw.WriteLine("                <yAxisMaxSpikes>" + this.yAxisMaxSpikes_mV + "</yAxisMaxSpikes>");
            sw.WriteLine("                <yAxisMinSpikes>" + this.yAxisMinSpikes_mV + "</yAxisMinSpikes>");
            sw.WriteLine("                <cursorPosition>" + this.CursorPosition_ms + "</cursorPosition>");
            sw.WriteLine("            </node_settings>");
        }

    }
}
