/*
 * Holds the settings of a node that measures multi-channel traces: which channel is shown and
 * which are active or exported, the trace window, the axis ranges, averaging, a collection of
 * measures with their cursors, and the phase markers. SaveToStream writes these settings as
 * indented XML lines. ReadFromXml parses them back from an XmlTextReader positioned inside the
 * node_settings element, and it stops at that element's closing tag. ReadFromXml passes its
 * running measure values to ReadMeasure on every text node, and ReadMeasure adds a Measure once
 * enough fields have arrived. Clone produces an independent copy of the display and measure state.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// The per-node settings object. Its fields start at the defaults below, and the constructor
    /// then fills the channel arrays and the measure collection.
    /// </summary>
    public class ExtractEPMeasuresSettings : BaseNodeSettings
    {
        /// <summary>
        /// The channel index is zero-based in memory and one-based in the saved file, so the value
        /// 0 is written as 1 and read back as 0.
        /// </summary>
        private int channel;
        /// <summary>
        /// Sets the length of both channel arrays in the constructor and the upper bound checked by
        /// the Channel setter. Valid indices are 0 to 63.
        /// </summary>
        private const int nChannels = 64;
        private int traceDuration_ms = 500;
        /// <summary>
        /// Selects which stimulus step types are shown. It starts at the All value of
        /// EPhysStimSettings.StimStepTypes and round-trips through the file as a plain integer.
        /// </summary>
        private int whichToShow = EPhysStimSettings.StimStepTypes.All;
        private double yRange_uV = 500;
        private int selectedMeasure = 0;
        /// <summary>
        /// One flag per channel, marking the channels that are active. GetRowNumberOfChannel and
        /// NumActiveChannels count its true entries.
        /// </summary>
        private bool[] activeChannels;
        /// <summary>
        /// One flag per channel, marking the channels selected for export. This is the only channel
        /// array that SaveToStream writes.
        /// </summary>
        private bool[] activeChannelExports;
        private double shift_ms = 0.0;
        private bool cursorTableVisible = false;
        private bool xCursorLabelsVisible = false;
        private bool hidePhaseCursors = false;
        private bool autoScaleMeasures = true;
        /// <summary>
        /// The current block time, block number and trace number are held and copied by Clone, but
        /// they are not part of the saved XML.
        /// </summary>
        private double currentBlockTime_secs = 0;        
        private int currentBlockNumber = 0;
        private int currentTraceNumber = 0;
        private bool updateDownstream = false;
        private bool averagingOn = false;
        private int numTracesAveraged = 2;
        /// <summary>
        /// The collection of measures, created in the constructor. ReadMeasure appends to it and
        /// SaveToStream asks each measure to write itself.
        /// </summary>
        private MeasureCollection myMeasures = null;
        /// <summary>
        /// The chart axis limits. They are saved as plain numbers, and ReadFromXml logs a
        /// conversion failure for them instead of throwing.
        /// </summary>
        private double xMinAxis = 0.0;
        private double xMaxAxis = 100.0;
        private double yMinAxis = -10.0;
        private double yMaxAxis = 10.0;
        /// <summary>
        /// These flags are kept as fields, not locals, because ReadMeasure is called once per text
        /// node and must remember across calls whether the current measure's ymax and ymin parsed.
        /// Both are reset when a measure is added.
        /// </summary>
        private bool haveYMaxFlag = false;
        private bool haveYMinFlag = false;

        /// <summary>
        /// The Protocol object that is used in the workflow
        /// </summary>
        private Protocol protocol = null;

        /// <summary>
        /// Filled by ReadFromXml from phase_marker elements. It must be assigned before reading a
        /// file that contains markers in the matching format.
        /// </summary>
        private PhaseMarkers phaseMarkers = null;

        private bool newMarker = false;

        /// <summary>
        /// Starts with all 64 channels both active and exported, and with an empty measure
        /// collection.
        /// </summary>
        public ExtractEPMeasuresSettings()
        {
            myMeasures = new MeasureCollection();
            activeChannels = new bool[nChannels];
            activeChannelExports = new bool[nChannels];
            for (int i = 0; i < activeChannels.Length; i++)
            {
                activeChannels[i] = true;
                activeChannelExports[i] = true;
            }
        }

        /// <summary>
        /// Builds a fresh instance and overwrites the listed fields. The protocol, phaseMarkers,
        /// newMarker and the ymax/ymin flags keep the constructor defaults in the copy. A clone
        /// that will read marker data therefore needs its protocol and phase markers assigned
        /// first.
        /// </summary>
        public override object Clone()
        {
            ExtractEPMeasuresSettings s = new ExtractEPMeasuresSettings();
            s.channel = this.channel;
            // The channel arrays are cloned, so toggling a channel in the copy does not change the
            // original's array.
            s.activeChannels = (bool[])this.activeChannels.Clone();
            s.traceDuration_ms = this.traceDuration_ms;
            s.whichToShow = this.whichToShow;
            s.yRange_uV = this.yRange_uV;
            s.shift_ms = this.shift_ms;
            s.selectedMeasure = this.selectedMeasure;
            // The measures are copied through MeasureCollection's own Clone rather than by sharing
            // the reference.
            s.myMeasures = (MeasureCollection)myMeasures.Clone();
            s.cursorTableVisible = this.cursorTableVisible;
            s.activeChannelExports = (bool[])this.activeChannelExports.Clone();
            s.xCursorLabelsVisible = this.xCursorLabelsVisible;
            s.hidePhaseCursors = this.hidePhaseCursors;
            s.currentBlockTime_secs = currentBlockTime_secs;
            s.currentBlockNumber = currentBlockNumber;
            s.currentTraceNumber = currentTraceNumber;
            s.autoScaleMeasures = autoScaleMeasures;
            s.updateDownstream = this.updateDownstream;
            s.averagingOn = this.averagingOn;
            s.numTracesAveraged = this.numTracesAveraged;
            s.xMinAxis = this.xMinAxis;
            s.xMaxAxis = this.xMaxAxis;
            s.yMinAxis = this.yMinAxis;
            s.yMaxAxis = this.yMaxAxis;

            return s;
        }

        public double XMinAxis
        {
            get { return xMinAxis; }
            set { xMinAxis = value; }
        }
        public double XMaxAxis
        {
            get { return xMaxAxis; }
            set { xMaxAxis = value; }
        }
        public double YMinAxis
        {
            get { return yMinAxis; }
            set { yMinAxis = value; }
        }
        public double YMaxAxis
        {
            get { return yMaxAxis; }
            set { yMaxAxis = value; }
        }
        public int NumTracesAveraged
        {
            get { return numTracesAveraged; }
            set { numTracesAveraged = value; }
        }
        public bool AveragingOn
        {
            get { return averagingOn; }
            set { averagingOn = value; }
        }
        public bool UpdateDownstream
        {
            get { return updateDownstream; }
            set { updateDownstream = value; }
        }

        public bool AutoScaleMeasures
        {
            get { return autoScaleMeasures; }
            set { autoScaleMeasures = value; }
        }

        public Protocol Protocol
        {
            get { return protocol; }
            set { protocol = value; }
        }
        public PhaseMarkers PhaseMarkersList
        {
            get { return phaseMarkers; }
            set { phaseMarkers = value; }
        }

        public bool NewMarker
        {
            get { return newMarker; }
            set { newMarker = value; }
        }

        public int CurrentTraceNumber
        {
            get { return currentTraceNumber; }
            set { currentTraceNumber = value; }
        }

        public int CurrentBlockNumber
        {
            get { return currentBlockNumber; }
            set { currentBlockNumber = value; }
        }

        public double CurrentBlockTime_secs
        {
            get { return currentBlockTime_secs; }
            set { currentBlockTime_secs = value; }
        }

        public bool CursorTableVisible
        {
            get { return cursorTableVisible; }
            set { cursorTableVisible = value; }
        }

        public bool XCursorLabelsVisible
        {
            get { return xCursorLabelsVisible; }
            set { xCursorLabelsVisible = value; }
        }

        public bool HidePhaseCursors
        {
            get { return hidePhaseCursors; }
            set { hidePhaseCursors = value; }
        }

        public int SelectedMeasure
        {
            get { return selectedMeasure; }
            set
            {
                // Negative indices are clamped, so setting -3 stores 0. There is no upper bound
                // check against the number of measures.
                selectedMeasure = value < 0 ? 0 : value;
            }
        }

        public MeasureCollection MyMeasures
        {
            get { return myMeasures; }
            set { myMeasures = value; }
        }

        /// <summary>
        /// Returns the stored array itself, so writes by the caller change these settings directly.
        /// </summary>
        public bool[] ActiveChannels_ref
        {
            get { return activeChannels; }
            set { activeChannels = value; }
        }

        /// <summary>
        /// Reads and writes go through Clone, so the caller and the settings never share the array.
        /// Assigning null stores null.
        /// </summary>
        public bool[] ActiveChannels_cpy
        {
            get { return (bool[])activeChannels.Clone(); }
            set { activeChannels = (value == null) ? null : (bool[])value.Clone(); }
        }

        /// <summary>
        /// Counts the true entries. For example, 64 channels with 3 switched off gives 61.
        /// </summary>
        public int NumActiveChannels
        {
            get
            {
                int activeSum = 0;
                for (int i=0; i<activeChannels.Length; i++)
                {
                    if (activeChannels[i]) activeSum++;
                }
                return activeSum;
            }
        }

        /// <summary>
        /// Maps a channel index to its row among the active channels only. With activeChannels =
        /// [T, F, T, T], channel 3 gives row 2, because channel 0 is row 0, channel 1 is skipped
        /// and channel 2 is row 1. A channel that is inactive or out of range also returns 0, the
        /// same value as the first active row.
        /// </summary>
        public int GetRowNumberOfChannel(int channel)
        {
            int activeRow = 0;
            int storedRow = 0;
            for (int i=0; i<activeChannels.Length; i++)
            {
                if (activeChannels[i])
                {
                    if (i == channel)
                    {
                        storedRow = activeRow;
                        break;
                    }
                    activeRow++;
                }
            }
            return storedRow;
        }

        /// <summary>
        /// This and ActiveChannelExports both expose the same stored array by reference, and
        /// ActiveChannelExports_cpy returns a clone of it.
        /// </summary>
        public bool[] ActiveChannelExports_ref
        {
            get { return activeChannelExports; }
            set { activeChannelExports = value; }
        }

        public bool[] ActiveChannelExports_cpy
        {
            get { return (bool[])activeChannelExports.Clone(); }
        }

        public bool[] ActiveChannelExports
        {
            get { return activeChannelExports; }
            set { activeChannelExports = value; }
        }

        /// <summary>
        /// Follows the length of the active-channel array, which can differ from nChannels if a
        /// different array is assigned through ActiveChannels_ref or ActiveChannels_cpy.
        /// </summary>
        public int NumChannels
        {
            get { return activeChannels.Length; }
        }

        public double Shift_ms
        {
            get { return shift_ms; }
            set { shift_ms = value; }
        }

        public int Channel
        {
            get { return channel; }
            set
            {
                // Accepts 0 to 63 and throws the exception built by PDebug.Ex for any other value.
                // ReadFromXml assigns the field directly and so skips this check.
                if (value < 0 || value >= nChannels)
                    throw PDebug.Ex(this, "Invalid channel number");

                channel = value;
            }
        }

        public int TraceDuration_ms
        {
            get { return traceDuration_ms; }
            set { traceDuration_ms = value; }
        }

        public int WhichToShow
        {
            get { return whichToShow; }
            set { whichToShow = value; }
        }

        public double YRange_uV
        {
            get { return yRange_uV; }
            set { yRange_uV = value; }
        }

        /// <summary>
        /// Writes one element per scalar setting, then the export flags, then each measure, all
        /// wrapped in node_settings. ReadFromXml expects this layout and returns when it reaches
        /// the closing node_settings tag.
        /// </summary>
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");

            // Writes the channel one-based. ReadFromXml subtracts 1 when it reads the value back.
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.channel, channel+1);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.trace_duration_ms, traceDuration_ms);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.which_to_show, whichToShow);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.y_range_uV, yRange_uV);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.shift_ms, shift_ms);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.cursor_table_visible, cursorTableVisible);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.x_cursor_labels_visible, xCursorLabelsVisible);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.hidePhaseCursors_visible, hidePhaseCursors);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.autoscale_measures, autoScaleMeasures);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.averagingOn, averagingOn);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.numTracesAveraged, numTracesAveraged);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.xMinAxis, xMinAxis);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.xMaxAxis, xMaxAxis);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.yMinAxis, yMinAxis);
            sw.WriteLine("                <{0}>{1}</{0}>", Tags.yMaxAxis, yMaxAxis);


            // Writes the export flags as one space-separated list such as "True False True". The
            // last element is written outside the loop so that no trailing space follows it, which
            // requires the array to be non-empty.
            sw.Write("                <{0}>", Tags.activechannelexports);
            for (int i = 0; i < activeChannelExports.Length - 1; i++)
            {
                sw.Write(activeChannelExports[i] + " ");
            }
            sw.Write(activeChannelExports[activeChannelExports.Length - 1]);
            sw.WriteLine("</{0}>", Tags.activechannelexports);

            // Each measure writes its own elements. ReadMeasure rebuilds measures from those
            // elements in the same order.
            for (int i = 0; i < myMeasures.NumMeasures; i++)
            {
                myMeasures.GetMeasure_ref(i).SaveToStream(sw);
            }

            sw.WriteLine("            </node_settings>");
        }

        /// <summary>
        /// A flat state machine over the reader. Each opening tag sets its insideTag flag, each
        /// closing tag clears it, and each text node is converted into every field whose flag is
        /// set. Unrecognised elements leave all flags unchanged. The method returns at the
        /// node_settings end tag, or when the reader runs out of input. A malformed number or
        /// boolean outside the axis values throws out of the method. Measures and markers are
        /// appended to what the collections already hold, except that markers are cleared once, as
        /// noted below.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            // Running values for the measure being read. They are passed by ref to ReadMeasure, so
            // they survive from one text node to the next.
            string measureName = null;
            EPMeasures.MeasureTypes measureType=EPMeasures.MeasureTypes.None;
            int numChannels = -1;
            bool showState = false;
            int cursorIndex = 0;
            double yMax = Double.NaN;
            double yMin = Double.NaN;

            // The -1 and null values mark "not yet read". A marker is appended only once the
            // stamp, block number, name and state have all replaced these values.
            double stampFromProtocol = -1;
            int blockNoFromProtocol = -1;
            int traceNoFromProtocol = -1;
            String nameFromProtocol = null;
            PhaseMarkerState markerstateFromProtocol = PhaseMarkerState.NotSet;

            // One flag per recognised tag. A text node is assigned to a field only while that
            // field's flag is true.
            bool insideTagChannel = false;
            bool insideTagTraceDurationMs = false;
            bool insideTagWhichToShow = false;
            bool insideTagYRangeUV = false;
            bool insideTagShift = false;
            bool insideTagMeasureBegin = false;
            bool insideTagMeasureName = false;
            bool insideTagMeasureType = false;
            bool insideTagMeasureNumChannels = false;
            bool insideTagMeasureShowState = false;
            bool insideTagMeasureYMax = false;
            bool insideTagMeasureYMin = false;
            bool insideTagCursorTableVisible = false;
            bool insideTagActiveChannelExports = false;
            bool insideTagXCursorLabelsVisible = false;
            bool insideTagHidePhaseCursorsVisible = false;
            bool insideTagMeasureCursorXValues = false;
            bool insideTagAutoScaleMeasures = false;
            bool insideTagAveragingOn = false;
            bool insideTagNumberAveraged = false;
            bool insideTagMarkerBegin = false;
            bool insideTagTimeStampBegin = false;
            bool insideTagBlockNoBegin = false;
            bool insideTagTraceNoBegin = false;
            bool insideTagNameBegin = false;
            bool insideTagMakerState = false;
            bool insideTagXMinAxis = false;
            bool insideTagXMaxAxis = false;
            bool insideTagYMinAxis = false;
            bool insideTagYMaxAxis = false;

            //deletes all the phase markers if there are phase markers present
            bool deleteallonce=true;

            // Each Read advances by one node. Nested elements are handled by the flags, not by
            // recursion.
            while (tr.Read())
            {                
                // Whitespace, comments and other node types between elements are skipped, so only
                // opening tags, closing tags and text drive the state.
                if (tr.NodeType != XmlNodeType.Text && tr.NodeType != XmlNodeType.EndElement && tr.NodeType != XmlNodeType.Element)
                    continue;

                if (tr.NodeType == XmlNodeType.Element)
                {                                        
                    if (tr.Name == Tags.channel)
                    {
                        insideTagChannel = true;
                        continue;
                    }
                    if (tr.Name == Tags.trace_duration_ms)
                    {
                        insideTagTraceDurationMs = true;
                        continue;
                    }
                    if (tr.Name == Tags.which_to_show)
                    {
                        insideTagWhichToShow = true;
                        continue;
                    }
                    if (tr.Name == Tags.y_range_uV)
                    {
                        insideTagYRangeUV = true;
                        continue;
                    }
                    if (tr.Name == Tags.shift_ms)
                    {
                        insideTagShift = true;
                        continue;
                    }
                    if (tr.Name == Tags.measure)
                    {
                        insideTagMeasureBegin = true;
                        continue;
                    }
                    if (tr.Name == Tags.measure_name)
                    {
                        insideTagMeasureName = true;
                        continue;
                    }
                    if (tr.Name == Tags.measure_type)
                    {
                        insideTagMeasureType = true;
                        continue;
                    }
                    if (tr.Name == Tags.measure_num_channels)
                    {
                        insideTagMeasureNumChannels = true;
                        continue;
                    }
                    if (tr.Name == Tags.measure_show_state)
                    {
                        insideTagMeasureShowState = true;
                        continue;
                    }
                    if (tr.Name == Tags.measure_ymax)
                    {
                        insideTagMeasureYMax = true;
                        continue;
                    }
                    if (tr.Name == Tags.measure_ymin)
                    {
                        insideTagMeasureYMin = true;
                        continue;
                    }
                    if (tr.Name == Tags.cursor_table_visible)
                    {
                        insideTagCursorTableVisible = true;
                        continue;
                    }
                    if (tr.Name == Tags.activechannelexports)
                    {
                        insideTagActiveChannelExports = true;
                        continue;
                    }
                    if (tr.Name == Tags.x_cursor_labels_visible)
                    {
                        insideTagXCursorLabelsVisible = true;
                        continue;
                    }
                    if (tr.Name == Tags.hidePhaseCursors_visible)
                    {
                        insideTagHidePhaseCursorsVisible = true;
                        continue;
                    }
                    if (tr.Name == Tags.measure_cursor)
                    {
                        insideTagMeasureCursorXValues = true;
                        continue;
                    }
                    if (tr.Name == Tags.autoscale_measures)
                    {
                        insideTagAutoScaleMeasures = true;
                        continue;
                    }
                    if (tr.Name == Tags.averagingOn)
                    {
                        insideTagAveragingOn = true;
                        continue;
                    }
                    if (tr.Name == Tags.numTracesAveraged)
                    {
                        insideTagNumberAveraged = true;
                        continue;
                    }
                    if (tr.Name == Tags.phase_marker)
                    {
                        insideTagMarkerBegin = true;
                        continue;
                    }
                    if (tr.Name == Tags.stampFromProtocol)
                    {
                        insideTagTimeStampBegin = true;
                        continue;
                    }
                    if (tr.Name == Tags.blockNoFromProtocol)
                    {
                        insideTagBlockNoBegin = true;
                        continue;
                    }
                    if (tr.Name == Tags.traceNoFromProtocol)
                    {
                        insideTagTraceNoBegin = true;
                        continue;
                    }
                    if (tr.Name == Tags.nameFromProtocol)
                    {
                        insideTagNameBegin = true;
                        continue;
                    }
                    if (tr.Name == Tags.markerstateFromProtocol)
                    {
                        insideTagMakerState = true;
                        continue;
                    }
                    if (tr.Name == Tags.xMinAxis)
                    {
                        insideTagXMinAxis = true;
                        continue;
                    }
                    if (tr.Name == Tags.xMaxAxis)
                    {
                        insideTagXMaxAxis = true;
                        continue;
                    }
                    if (tr.Name == Tags.yMinAxis)
                    {
                        insideTagYMinAxis = true;
                        continue;
                    }
                    if (tr.Name == Tags.yMaxAxis)
                    {
                        insideTagYMaxAxis = true;
                        continue;
                    }


                }
                else if (tr.NodeType == XmlNodeType.EndElement)
                {
                    if (tr.Name == Tags.channel)
                    {
                        insideTagChannel = false;
                        continue;
                    }
                    if (tr.Name == Tags.trace_duration_ms)
                    {
                        insideTagTraceDurationMs = false;
                        continue;
                    }
                    if (tr.Name == Tags.which_to_show)
                    {
                        insideTagWhichToShow = false;
                        continue;
                    }
                    if (tr.Name == Tags.y_range_uV)
                    {
                        insideTagYRangeUV = false;
                        continue;
                    }
                    if (tr.Name == Tags.shift_ms)
                    {
                        insideTagShift = false;
                        continue;
                    }
                    if (tr.Name == Tags.measure)
                    {
                        insideTagMeasureBegin = false;
                        continue;
                    }
                    if (tr.Name == Tags.measure_name)
                    {
                        insideTagMeasureName = false;
                        continue;
                    }
                    if (tr.Name == Tags.measure_type)
                    {
                        insideTagMeasureType = false;
                        continue;
                    }
                    if (tr.Name == Tags.measure_num_channels)
                    {
                        insideTagMeasureNumChannels = false;
                        continue;
                    }
                    if (tr.Name == Tags.measure_show_state)
                    {
                        insideTagMeasureShowState = false;
                        continue;
                    }
                    if (tr.Name == Tags.measure_ymax)
                    {
                        insideTagMeasureYMax = false;
                        continue;
                    }
                    if (tr.Name == Tags.measure_ymin)
                    {
                        insideTagMeasureYMin = false;
                        continue;
                    }
                    if (tr.Name == Tags.cursor_table_visible)
                    {
                        insideTagCursorTableVisible = false;
                        continue;
                    }
                    if (tr.Name == Tags.activechannelexports)
                    {
                        insideTagActiveChannelExports = false;
                        continue;
                    }
                    if (tr.Name == Tags.x_cursor_labels_visible)
                    {
                        insideTagXCursorLabelsVisible = false;
                        continue;
                    }
                    if (tr.Name == Tags.hidePhaseCursors_visible)
                    {
                        insideTagHidePhaseCursorsVisible = false;
                        continue;
                    }
                    if (tr.Name == Tags.measure_cursor)
                    {
                        insideTagMeasureCursorXValues = false;
                        continue;
                    }
                    if (tr.Name == Tags.autoscale_measures)
                    {
                        insideTagAutoScaleMeasures = false;
                        continue;
                    }
                    if (tr.Name == Tags.averagingOn)
                    {
                        insideTagAveragingOn = false;
                        continue;
                    }
                    if (tr.Name == Tags.numTracesAveraged)
                    {
                        insideTagNumberAveraged = false;
                        continue;
                    }
                    if (tr.Name == Tags.phase_marker)
                    {
                        insideTagMarkerBegin = false;
                        continue;
                    }
                    if (tr.Name == Tags.stampFromProtocol)
                    {
                        insideTagTimeStampBegin = false;
                        continue;
                    }
                    if (tr.Name == Tags.blockNoFromProtocol)
                    {
                        insideTagBlockNoBegin = false;
                        continue;
                    }
                    if (tr.Name == Tags.traceNoFromProtocol)
                    {
                        insideTagTraceNoBegin = false;
                        continue;
                    }
                    if (tr.Name == Tags.nameFromProtocol)
                    {
                        insideTagNameBegin = false;
                        continue;
                    }
                    if (tr.Name == Tags.markerstateFromProtocol)
                    {
                        insideTagMakerState = false;
                        continue;
                    }                    
                    // The closing node_settings tag ends this node's settings. The reader is left
                    // just after it for the caller.
                    if (tr.Name == Tags.nodesettings)
                    {
                        return;
                    }
                    if (tr.Name == Tags.xMinAxis)
                    {
                        insideTagXMinAxis = false;
                        continue;
                    }
                    if (tr.Name == Tags.xMaxAxis)
                    {
                        insideTagXMaxAxis = false;
                        continue;
                    }
                    if (tr.Name == Tags.yMinAxis)
                    {
                        insideTagYMinAxis = false;
                        continue;
                    }
                    if (tr.Name == Tags.yMaxAxis)
                    {
                        insideTagYMaxAxis = false;
                        continue;
                    }                    
                }
                else if (tr.NodeType == XmlNodeType.Text)
                {
                    // Converts the one-based file value back to zero-based.
                    if (insideTagChannel) channel = Convert.ToInt32(tr.Value) - 1;
                    if (insideTagTraceDurationMs) traceDuration_ms = Convert.ToInt32(tr.Value);
                    if (insideTagWhichToShow) whichToShow = Convert.ToInt32(tr.Value);
                    if (insideTagYRangeUV) yRange_uV = Convert.ToDouble(tr.Value);
                    if (insideTagShift) shift_ms = Convert.ToDouble(tr.Value);
                    if (insideTagCursorTableVisible) cursorTableVisible = Convert.ToBoolean(tr.Value);
                    if (insideTagXCursorLabelsVisible) xCursorLabelsVisible = Convert.ToBoolean(tr.Value);
                    if (insideTagHidePhaseCursorsVisible) hidePhaseCursors = Convert.ToBoolean(tr.Value);
                    if (insideTagAutoScaleMeasures) autoScaleMeasures = Convert.ToBoolean(tr.Value);
                    if (insideTagAveragingOn) averagingOn = Convert.ToBoolean(tr.Value);
                    if (insideTagNumberAveraged) numTracesAveraged = Convert.ToInt32(tr.Value);
                    // Only the axis conversions are guarded. A bad axis value is logged and the
                    // previous axis value is kept.
                    try
                    {
                        if (insideTagXMinAxis) xMinAxis = Convert.ToDouble(tr.Value);
                        if (insideTagXMaxAxis) xMaxAxis = Convert.ToDouble(tr.Value);
                        if (insideTagYMinAxis) yMinAxis = Convert.ToDouble(tr.Value);
                        if (insideTagYMaxAxis) yMaxAxis = Convert.ToDouble(tr.Value);
                    }
                    catch(Exception e)
                    {
                        PDebug.Tag("Failed to initialize axes of raw data chart: "+e.Message);
                    }

                    // Parses the space-separated flags by position. Extra tokens beyond the array
                    // length are ignored, and missing ones leave later flags unchanged. An empty
                    // token, as from two adjacent spaces, makes Convert.ToBoolean throw.
                    if (insideTagActiveChannelExports)
                    {
                        int index = 0;
                        string[] tokens = tr.Value.Split(' ');
                        foreach (string token in tokens)
                        {
                            bool isActive = Convert.ToBoolean(token);
                            if (index < activeChannelExports.Length)
                                activeChannelExports[index] = isActive;
                            index++;
                        }
                    }

                    // Every text node inside a measure element is handed to ReadMeasure, along
                    // with the inner-tag flags that say which of its fields the text belongs to.
                    if (insideTagMeasureBegin)
                    {
                        ReadMeasure(tr, ref measureName, ref measureType, ref numChannels, ref showState, ref cursorIndex,
                            ref yMax, ref yMin, insideTagMeasureName, insideTagMeasureType,
                            insideTagMeasureNumChannels, insideTagMeasureShowState, insideTagMeasureCursorXValues,
                            insideTagMeasureYMax, insideTagMeasureYMin);
                    }

                    // Markers are read only when the protocol's workflow file format equals this
                    // one literal value. The protocol is dereferenced only once a phase_marker
                    // element is open.
                    if (insideTagMarkerBegin && protocol.settings.WorkflowFileFormatInFile == "20071202")
                    {
                        // On the first marker text of this call, the existing markers are removed,
                        // so the file's markers replace rather than add to them.
                        if (deleteallonce)
                        {
                            phaseMarkers.DeleteAllMarkers();
                            deleteallonce = false;
                        }

                            if (insideTagTimeStampBegin)
                            {
                                stampFromProtocol = Convert.ToDouble(tr.Value);
                            }

                            if (insideTagBlockNoBegin)
                            {
                                blockNoFromProtocol = Convert.ToInt32(tr.Value);
                            }
                            if (insideTagTraceNoBegin)
                            {
                                traceNoFromProtocol = Convert.ToInt32(tr.Value);
                            }
                            if (insideTagNameBegin)
                            {
                                nameFromProtocol = tr.Value;
                                PDebug.Tag(nameFromProtocol);
                            }
                            if (insideTagMakerState)
                            {
                                // Any state string other than these four leaves the current state
                                // unchanged.
                                switch (tr.Value)
                                {
                                    case "InProgress":
                                        markerstateFromProtocol = PhaseMarkerState.InProgress;
                                        break;
                                    case "Final":
                                        markerstateFromProtocol = PhaseMarkerState.Final;
                                        break;
                                    case "NotFinal":
                                        markerstateFromProtocol = PhaseMarkerState.NotFinal;
                                        break;
                                    case "NotSet":
                                        markerstateFromProtocol = PhaseMarkerState.NotSet;
                                        break;
                                }
                            }

                            // The trace number is neither required here nor reset afterwards, so a
                            // marker without one keeps the last value read, or -1 if none was
                            // read. The state gates the append but is not passed to the marker.
                            if (stampFromProtocol >= 0 && blockNoFromProtocol >= 0 && nameFromProtocol != null && markerstateFromProtocol!=PhaseMarkerState.NotSet)
                            {
                                phaseMarkers.Append(new PhaseMarkers.PhaseMarker(stampFromProtocol, blockNoFromProtocol, traceNoFromProtocol, nameFromProtocol));
                                // These resets let the next marker's fields accumulate from
                                // scratch.
                                stampFromProtocol = -1;
                                blockNoFromProtocol = -1;
                                nameFromProtocol = null;
                                markerstateFromProtocol = PhaseMarkerState.NotSet;
                            }
                    }
                    

                }
            }

        }

        /// <summary>
        /// Applies one text node to the measure being assembled. Once a measure is complete it is
        /// added to the collection, and any cursor text is attached to the most recently added
        /// measure.
        /// </summary>
        private void ReadMeasure(XmlTextReader tr, ref string measureName, ref EPMeasures.MeasureTypes measureType,
            ref int numChannels, ref bool showState, ref int cursorIndex, ref double yMax, ref double yMin,
            bool insideTagMeasureName, bool insideTagMeasureType,
            bool insideTagNumChannels, bool insideTagShowState,
            bool insideTagCursor,
            bool insideTagYMaxState, bool insideTagYMinState
            )
        {
            if (insideTagMeasureName)
                measureName = tr.Value;
            // EPMeasures.ToEPMeasure turns the stored name back into a measure type. None marks
            // the type as still missing.
            if (insideTagMeasureType)
                measureType = EPMeasures.ToEPMeasure(tr.Value);
            if (insideTagNumChannels)
                numChannels = Convert.ToInt32(tr.Value);
            if (insideTagShowState)
                showState = Convert.ToBoolean(tr.Value);
            // A ymax that fails to parse is logged and marked as absent, so the measure is still
            // added, but with NaN limits.
            if (insideTagYMaxState)
            {
                try
                {
                    yMax = Convert.ToDouble(tr.Value);
                    haveYMaxFlag = true;
                }
                catch (Exception e)
                {
                    PDebug.Tag(this, e.Message);
                    haveYMaxFlag = false;
                }
            }
            if (insideTagYMinState)
            {
                try
                {
                    yMin = Convert.ToDouble(tr.Value);
                    haveYMinFlag = true;
                }
                catch (Exception e)
                {
                    PDebug.Tag(this, e.Message);
                    haveYMinFlag = false;
                }
            }

            // measure_show_state is written after measure_num_channels: the measure is complete at its text
            if (measureName != null && measureType != EPMeasures.MeasureTypes.None && numChannels >= 0 && insideTagShowState)
            {
                // Explicit limits are used only when both ymax and ymin parsed. If either is
                // missing, both are set to NaN.
                if (haveYMaxFlag && haveYMinFlag)
                {
                    MyMeasures.AddMeasure(
                        new Measure(measureName, measureType, numChannels, showState, yMax, yMin)
                        );
                }
                else
                {
                    MyMeasures.AddMeasure(
                        new Measure(measureName, measureType, numChannels, showState, Double.NaN, Double.NaN)
                        );
                }
                // Clearing the accumulators and the cursor counter readies them for the next
                // measure element.
                measureName = null;
                measureType = EPMeasures.MeasureTypes.None;
                numChannels = -1;
                showState = false;
                cursorIndex = 0;
                haveYMaxFlag = false;
                haveYMinFlag = false;
            }

            // Each measure_cursor element is one cursor, and its text holds one x value per
            // channel. Cursor numbers start at 1, and cursorIndex is reset when a measure is
            // added, so cursor lines must follow the show_state that completed their measure.
            if (insideTagCursor)
            {
                int measureIndex = myMeasures.NumMeasures - 1;
                int channel = 0;
                string[] tokens = tr.Value.Split(' ');
                foreach (string token in tokens)
                {
                    double cursor = Convert.ToDouble(token);
                    // For example, the text "3.5 7.25" on the second cursor line calls
                    // SetXCursor(0, 2, 3.5) and then SetXCursor(1, 2, 7.25).
                    myMeasures.GetMeasure_ref(measureIndex).SetXCursor(channel, cursorIndex + 1, cursor);
                    channel++;
                }
                cursorIndex++;
            }

            return;
        }
    }
}
