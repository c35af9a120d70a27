/*
 * Holds the settings of the evoked-potential measure extraction node: 64-channel display and
 * export masks, display ranges, averaging and cursor state, and a collection of measures. Clone
 * gives a copy with its own mask arrays, so a snapshot can be used while the live settings change.
 * SaveToStream writes a node_settings block of simple elements followed by each measure's own
 * elements. ReadFromXml walks an XmlTextReader through that block with one flag per element and
 * applies each text node to whichever flags are set. ReadMeasure builds measures and their cursor
 * gains from that stream, and phase markers from old-format files are rebuilt into the shared
 * marker list.
 */
using System;
using System.IO;
using System.Xml;

using NationalInstruments.UI;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// This class implements the inspectable settings for the ExtractEPMeasures node
    /// </summary>
    public class ExtractEPMeasuresSettings : BaseNodeSettings
    {
        /// <summary>
        /// Sets the length of both channel masks at construction; NumChannels reports the length of
        /// activeChannels instead, and the two differ only if a setter replaces the array.
        /// </summary>
        private const int nChannels = 64;

		// settings defaults
        private int channel;
        /// <summary>
        /// Defaults are 500 ms traces and a 500 µV range; each value is saved and read back under
        /// its own element name.
        /// </summary>
        private int traceDuration_ms = 500;
        private int whichToShow = 8;
        private double yRange_uV = 500;
        /// <summary>
        /// One flag per channel, all true at construction; GetRowNumberOfChannel and
        /// NumActiveChannels both derive their results from it.
        /// </summary>
        private bool[] activeChannels;
		private double shift_ms = 0;
		private int selectedMeasure;                                    // internal state only - GUI is not affected
		private bool cursorTableVisible;                                // visible internal state only - GUI is not affected
		private bool[] activeChannelExports;							// for node ui managment
		private bool xCursorLabelsVisible;                              // visible internal state only - GUI is not affected
		private double currentBlockTime_secs;                           // internal state only - GUI is not affected
        private int currentBlockNumber;									// internal state only - GUI is not affected
        private int currentTraceNumber;									// internal state only - GUI is not affected
        private bool updateDownstream = false;							// internal state only - GUI is not affected
        private int numTracesAveraged = 2;                              // defaut GUI state
		private bool averagingOn = false;                               // default GUI state
        private bool autoScaleMeasures = true;                          // default GUI state
        /// <summary>
        /// Measures read from XML are appended to this collection, and each one keeps its own
        /// per-channel cursor gains.
        /// </summary>
        private MeasureCollection myMeasures;

		/// <summary>
		/// Allocates both 64-entry masks with every channel on, so a new settings object shows and
		/// exports all channels until a file or a caller changes them.
		/// </summary>
		public ExtractEPMeasuresSettings()
		{
			myMeasures = new MeasureCollection();

            activeChannels = new bool[nChannels];
			activeChannelExports = new bool[nChannels];
			
			for( int i=0; i< activeChannels.Length; i++ )
            { 
                activeChannels[i] = true; 
				activeChannelExports[i] = true;
			}
		}

        /// <summary>
        /// Copies each value field and gives the copy its own mask arrays and cloned measure
        /// collection, so edits to the clone's masks do not reach the live settings. Protocol,
        /// PhaseMarkersList and NewMarker are not copied, so the clone keeps the constructor's
        /// null, null and false.
        /// </summary>
        public override object Clone()
        {
            ExtractEPMeasuresSettings ss = new ExtractEPMeasuresSettings();
            ss.channel = this.channel;
			ss.activeChannels = (bool[])this.activeChannels.Clone();
            ss.traceDuration_ms = this.traceDuration_ms;
            ss.whichToShow = this.whichToShow;
            ss.yRange_uV = this.yRange_uV;
			ss.shift_ms = this.shift_ms;
			ss.selectedMeasure = this.selectedMeasure;
            ss.myMeasures = (MeasureCollection)myMeasures.Clone();
			ss.cursorTableVisible = this.cursorTableVisible;
			ss.activeChannelExports = (bool[])this.activeChannelExports.Clone();
            ss.xCursorLabelsVisible = this.xCursorLabelsVisible;
			ss.currentBlockTime_secs = this.currentBlockTime_secs;
            ss.currentBlockNumber = this.currentBlockNumber;
            ss.currentTraceNumber = this.currentTraceNumber;
            ss.autoScaleMeasures = this.autoScaleMeasures;
			ss.updateDownstream = this.updateDownstream;
            ss.averagingOn = this.averagingOn;
            ss.numTracesAveraged = this.numTracesAveraged;
            return ss;
        }

        public int NumTracesAveraged
        {
            get
            {
                return numTracesAveraged;
            }
            set
            {
                numTracesAveraged = value;
            }
        }

        public bool AveragingOn
        {
            get
            {
                return averagingOn; 
            }
            set
            {
                averagingOn = value;
            }
        }

		/// <summary>
		/// Copied by Clone but not written by SaveToStream, so it always starts false after a load
		/// into a new object.
		/// </summary>
		public bool UpdateDownstream
		{
			get
			{
				return updateDownstream;
			}
			set
			{
				updateDownstream = value;
			}	
		}

        public bool AutoScaleMeasures
        {
            get
            {
                return autoScaleMeasures;
            }
            set
            {
                autoScaleMeasures = value;
            }
        }

		/// <summary>
		/// Must be set before ReadFromXml meets text inside a phase_marker element, because the
		/// compatibility check reads protocol.settings.
		/// </summary>
		Protocol protocol;
		public Protocol Protocol
		{
			get 
			{
				return protocol;
			}

			set
			{
				protocol = value;
			}
		}	

        /// <summary>
        /// Holds the marker list by reference rather than owning it; old-format files clear it and
        /// refill it during ReadFromXml, so it must be set before such a file is read.
        /// </summary>
        PhaseMarkers phaseMarkers;
        public PhaseMarkers PhaseMarkersList 
        { 
            get 
            { 
                return phaseMarkers; 
            } 
            
            set 
            { 
                phaseMarkers = value;
            } 
        }
		/// <summary>
		/// Not saved, loaded or cloned; it lives only in this instance.
		/// </summary>
		bool newMarker = false;
		public bool NewMarker
		{
			get
			{
				return newMarker;
			}

			set
			{
				newMarker = value;
			}
		}	
        
		public int CurrentTraceNumber
		{
			get
			{
				return currentTraceNumber; 
			}

			set
			{
                currentTraceNumber = value;
			}
		}
		public int CurrentBlockNumber
		{
			get
			{
				return currentBlockNumber; 
			}

			set
			{
                currentBlockNumber = value;
			}
		}		

		public double CurrentBlockTime_secs
		{
			get
			{
				return currentBlockTime_secs; 
			}

			set
			{
                currentBlockTime_secs = value;
			}
		}		
	
		public bool CursorTableVisible
		{
			get
			{
				return cursorTableVisible;
			}

			set
			{
				cursorTableVisible = value;
			}
		}

        public bool XCursorLabelsVisible
        {
            get
            {
                return xCursorLabelsVisible;
            }

            set
            {
                xCursorLabelsVisible = value;
            }
        }
        
        public int SelectedMeasure
		{
			get
			{ 
				return selectedMeasure;
			}

			set
			{
				// Negative values are clamped, so setting -3 stores 0; values of zero or above are
				// stored unchanged.
				selectedMeasure = (value < 0 ? 0 : value);
			}
		}

		public MeasureCollection MyMeasures
        {
			get 
			{ 
				return myMeasures; 
			}
			
			set 
			{ 
				myMeasures = value;
			}
		}

        /// <summary>
        /// Hands out the live array, so writes through it change these settings directly, and the
        /// setter keeps the caller's array itself.
        /// </summary>
        public bool[] ActiveChannels_ref
        {
            get
            {
                return activeChannels;
            }

            set
            {
                activeChannels = value;
            }
        }

        /// <summary>
        /// Copies in both directions, so neither side can change the other's array afterwards;
        /// assigning null stores null.
        /// </summary>
        public bool[] ActiveChannels_cpy
        {
            get
            {
                return (bool[])activeChannels.Clone();
            }

            set
            {
                activeChannels = (value == null ? null : (bool[])value.Clone());
            }
        }

        /// <summary>
        /// Counts the set flags; with the constructor defaults it returns 64.
        /// </summary>
        public int NumActiveChannels
        {
            get
            {
                int sum = 0;

                for (int i = 0; i < activeChannels.Length; i++)
                {
                    if (activeChannels[i]) sum++;
                }

                return sum;
            }
        }

		/// <summary>
		/// Maps a channel index to its row among the active channels by counting the active
		/// channels before it. Example: with flags true, false, true, true, channel 3 passes row 0
		/// (channel 0) and row 1 (channel 2) and returns 2. An inactive or out-of-range channel
		/// never matches, so the result falls back to 0, the same as the first active row.
		/// </summary>
		public int GetRowNumberOfChannel( int channel )
		{
			int rowNumber = 0;
			int rownumOfItem = 0;
			for (int i=0; i<activeChannels.Length; i++)
			{
				if (activeChannels[i])
				{
					if(i == channel)
					{
						rownumOfItem = rowNumber;
						break;
					}
					rowNumber++;
				}
			}
			return rownumOfItem;
		}

		/// <summary>
		/// Shares one array with ActiveChannelExports; both properties hand out and store the live
		/// reference.
		/// </summary>
		public bool[] ActiveChannelExports_ref
		{
			get
			{
				return activeChannelExports;
			}

			set
			{
				activeChannelExports = value;
			}
		}

		/// <summary>
		/// Copy only and no setter, so changing the mask goes through the _ref or the plain
		/// property.
		/// </summary>
		public bool[] ActiveChannelExports_cpy
		{
			get
			{
				return (bool[])activeChannelExports.Clone();
			}
		}

		public bool[] ActiveChannelExports
		{
			get
			{
				return activeChannelExports;
			}

			set
			{
				activeChannelExports = value;
			}
		}

		public int NumChannels
		{
			get
			{
				return activeChannels.Length;
			}
		}

		public double Shift_ms
		{
			get
			{
				return shift_ms;
			}

			set
			{
				shift_ms = value;
			}
		}

		/// <summary>
		/// Channel numbers are 0-based against the 64 channels; the setter throws through PDebug.Ex
		/// when its range check fails.
		/// </summary>
		public int Channel
        {
            get
            {
                return channel;
            }

            set
            {
                if ((channel < 0) || (channel >= nChannels))
                {
                    throw PDebug.Ex(this, "Invalid channel number");
                }

                channel = value;
            }
        }

        public int TraceDuration_ms
        {
            get
            {
                return traceDuration_ms;
            }

            set
            {
                traceDuration_ms = value;
            }
        }

        public int WhichToShow
        {
            get
            {
                return whichToShow;
            }

            set
            {
                whichToShow = value;
            }
        }

        public double YRange_uV
        {
            get
            {
                return yRange_uV;
            }

            set
            {
                yRange_uV = value;
            }
        }

        /// <summary>
        /// Writes the element names that ReadFromXml looks for, inside a node_settings block whose
        /// end tag is what ends the read. Booleans go out through ToString as True or False, which
        /// Convert.ToBoolean accepts on the way back.
        /// </summary>
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");
            
            sw.WriteLine("                <{0}>{1}</{0}>", "channel", channel + 1);
            sw.WriteLine("                <{0}>{1}</{0}>", "trace_duration_ms", traceDuration_ms);
            sw.WriteLine("                <{0}>{1}</{0}>", "which_to_show", whichToShow);
            sw.WriteLine("                <{0}>{1}</{0}>", "y_range_uV", yRange_uV);
            sw.WriteLine("                <{0}>{1}</{0}>", "shift_ms", shift_ms);

			sw.WriteLine("                <{0}>{1}</{0}>", "cursor_table_visible", cursorTableVisible);
			// The export mask goes out as one space-separated element. The loop stops one short so
			// the last value has no trailing space, because a trailing space would give an empty
			// last word after the split in ReadFromXml, and Convert.ToBoolean rejects that. For 64
			// channels the element holds 64 words.
			sw.Write("                <activeChannelExports>" );
            for (int i = 0; i < activeChannelExports.Length - 1; i++ )
				sw.Write( activeChannelExports[i] + " ");
			sw.Write(activeChannelExports[activeChannelExports.Length-1]);
			sw.WriteLine("</activeChannelExports>");
            
            sw.WriteLine("                <{0}>{1}</{0}>", "x_cursor_labels_visible", xCursorLabelsVisible);
            sw.WriteLine("                <{0}>{1}</{0}>", "autoscale_measures", autoScaleMeasures);
			sw.WriteLine("                <{0}>{1}</{0}>", "averagingOn", averagingOn);
            sw.WriteLine("                <{0}>{1}</{0}>", "numTracesAveraged", numTracesAveraged);
			
			// Each measure writes its own elements after the scalar settings, in collection order,
			// so they load back in that order.
			for (int i = 0; i < myMeasures.NumMeasures; i++)
			{
				Measure currentMeasure = myMeasures.GetMeasure_ref(i);
				currentMeasure.SaveToStream(sw);

			}
            
            sw.WriteLine("            </node_settings>");
        }

		
		/// <summary>
		/// Called for every text node inside a measure element, with the reader on that text and
		/// flags saying which child element holds it. Parsed values build up in the caller's ref
		/// locals across calls. Once a name, a type other than None and a channel count of at least
		/// zero are all known, the measure is added at the show state, which is written last, and the
		/// locals are reset. Limits must therefore come before the show state, or they go to the next
		/// one.
		/// </summary>
		private void ReadMeasure(XmlTextReader tr, ref string measureName,
            ref EPMeasures.MeasureTypes measureType, ref int numChannels,
            ref bool showState, ref int cursorIndex, ref double yMax, ref double yMin,
            bool insideTagMeasureName, bool insideTagMeasureType,
            bool insideTagNumChannels, bool insideTagShowState,
            bool insideTagCursor, bool insideTagYMaxState,
            bool insideTagYMinState)
		{
			if (insideTagMeasureName == true)
			{
				measureName = tr.Value;
			}
            if (insideTagMeasureType == true)
            {
				measureType = EPMeasures.ToEPMeasure(tr.Value);
            }
            if (insideTagNumChannels == true)
            {
				numChannels = Convert.ToInt32(tr.Value);
            }
            if (insideTagShowState == true)
            {
                showState = Convert.ToBoolean(tr.Value);
            }
            if (insideTagYMaxState == true)
            {
                try
                {
                    yMax = Convert.ToDouble(tr.Value);
                    haveYMaxFlag = true;
                }
                catch (Exception exc)
                {
                    PDebug.Tag(this, exc.Message);
                }
            }
            if (insideTagYMinState == true)
            {
                try
                {
                    yMin = Convert.ToDouble(tr.Value);
                    haveYMinFlag = true;
                }
                catch (Exception exc)
                {
                    PDebug.Tag(this, exc.Message);
                }
            }
			if( (measureName != null) &&
				(measureType != EPMeasures.MeasureTypes.None) &&
				(numChannels >= 0) &&
				insideTagShowState // measure_show_state is written after measure_num_channels
			  )
			{
                // Both flag fields must be set for the parsed limits to be used; otherwise the
                // measure gets NaN for both.
                if (haveYMaxFlag && haveYMinFlag)
                {
                    myMeasures.AddMeasure(new Measure(measureName,
                        measureType, numChannels, showState, yMax, yMin));
                }
                else
                {
                    myMeasures.AddMeasure(new Measure(measureName,
                        measureType, numChannels, showState, Double.NaN,
                        Double.NaN));
                }				
				// Resetting here lets the next measure start from the same empty state as the
				// first: null name, type None, -1 channels, NaN limits and cursor index 0.
				measureName = null;
				measureType = EPMeasures.MeasureTypes.None;
				numChannels = -1;
				showState = false;
				cursorIndex = 0;

                yMax = Double.NaN;
                yMin = Double.NaN;
                haveYMaxFlag = false;
                haveYMinFlag = false;
			}

			if (insideTagCursor == true)
			{
				// Cursor text goes to the most recently added measure, so a measure's cursor
				// elements must come after the element that completes it.
				int measureIndex = myMeasures.NumMeasures - 1;
				int channelRow = 0;
				// Each cursor element is one column of gains, one value per channel row, split on
				// single spaces. Example: a measure's second cursor element with text 1 0.5 sets
				// rows 0 and 1 of column 2 to 1 and 0.5.
				string [] cursorList = tr.Value.Split(' ');
				foreach( string s in cursorList )
				{
					double cursorGain = Convert.ToDouble(s);
                    myMeasures.GetMeasure_ref(measureIndex).SetCursor(
                        channelRow, cursorIndex+1, cursorGain);
					channelRow++; 
					
				}
				// Moves to the next column for the following cursor element; it goes back to 0
				// only when a new measure is added.
				cursorIndex++;
			}
		}
 
        /// <summary>
        /// Fields rather than locals, so their values carry across ReadMeasure calls, and across
        /// separate ReadFromXml calls, until a measure is added and they are reset.
        /// </summary>
        bool haveYMaxFlag = false;
        bool haveYMinFlag = false;

        /// <summary>
        /// Reads settings from Xml
        /// </summary>
        /// <param name="tr">Xml Reader</param>
        public override void ReadFromXml(XmlTextReader tr)
        {
            // Flags mark which elements the reader is inside. Start tags set them, end tags clear
            // them, and each text node is applied to every flag that is set, so nested flags such
            // as measure together with measure_name work as a pair.
            bool inside_channel_tag = false;
            bool inside_trace_duration_ms_tag = false;
            bool inside_which_to_show_tag = false;
            bool inside_y_range_uV_tag = false;
            bool inside_shift_ms_tag = false;
            bool inside_measure_tag = false;
            bool insideTagMeasureName = false;
            bool insideTagMeasureType = false;
            bool insideTagNumChannels = false;
            bool insideTagShowState = false;
            bool insideTagYMaxState = false;
            bool insideTagYMinState = false;
			bool inside_cursor_table_visible_tag = false;
			bool inside_x_cursor_labels_visible_tag = false;
            bool inside_activeChannelExport_tag = false;
            bool insideTagCursor = false;
            bool insideTagAutoScale = false;
            bool insideTagAveragingOn = false;
            bool insideTagNumTracesAveraged = false;
            bool inside_phase_marker_tag = false;
            bool inside_timeStamp_secs_tag = false;
            bool inside_blockNumber_tag = false;
            bool inside_tracenumber_tag = false;
            bool inside_phaseName_tag = false;
            bool inside_markerState_tag = false;

			// Locals that collect one measure's parts between text nodes; ReadMeasure updates and
			// resets them through ref.
			string measureName = null;
            EPMeasures.MeasureTypes measureType = EPMeasures.MeasureTypes.None;
			int numChannels = -1;
            bool showState = false;
            int cursorIndex = 0;
            double yMax = Double.NaN;
            double yMin = Double.NaN;

            // for backwards compatability
            double phaseMarker_timeStamp_sec = -1.0;
            // The -1 and null starting values mean not yet read; a marker is appended only after
            // the timestamp, block number, name and state have all been read.
            int phaseMarker_blockNumber = -1;
            int phaseMarker_tracenumber = -1;
            string phaseMarker_phaseName = null;
            PhaseMarkerState phaseMarker_markerState = PhaseMarkerState.NotSet;
            // Makes the old-format branch clear the shared marker list once per read, on its first
            // text node, before any marker is appended.
            bool deleteOldMarkers = true;

            // Reads until the node_settings end tag returns or the stream ends. Elements with
            // other names are skipped, but their text still goes to any flag that is set.
            while (tr.Read())
            {
                if ((tr.NodeType == XmlNodeType.Element) ||
                    (tr.NodeType == XmlNodeType.EndElement) ||
                    (tr.NodeType == XmlNodeType.Text)
                    )
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "channel")
                        {
                            inside_channel_tag = true;
                            continue;
                        }
                        if (tr.Name == "trace_duration_ms")
                        {
                            inside_trace_duration_ms_tag = true;
                            continue;
                        }
                        if (tr.Name == "which_to_show")
                        {
                            inside_which_to_show_tag = true;
                            continue;
                        }
                        if (tr.Name == "y_range_uV")
                        {
                            inside_y_range_uV_tag = true;
                            continue;
                        }
                        if (tr.Name == "shift_ms")
                        {
                            inside_shift_ms_tag = true;
                            continue;
                        }
                        if (tr.Name == "measure")
                        {
                            inside_measure_tag = true;
                            continue;
                        }
                        if (tr.Name == "measure_name")
                        {
                            insideTagMeasureName = true;
                            continue;
                        }
                        if (tr.Name == "measure_type")
                        {
                            insideTagMeasureType = true;
                            continue;
                        }
                        if (tr.Name == "measure_num_channels")
                        {
                            insideTagNumChannels = true;
                            continue;
                        }
                        if (tr.Name == "measure_show_state")
                        {
                            insideTagShowState = true;
                            continue;
                        }
                        if (tr.Name == "measure_ymax")
                        {
                            insideTagYMaxState = true;
                            continue;
                        }
                        if (tr.Name == "measure_ymin")
                        {
                            insideTagYMinState = true;
                            continue;
                        }
                        if (tr.Name == "cursor_table_visible")
                        {
                            inside_cursor_table_visible_tag = true;
                            continue;
                        }
                        if (tr.Name == "activeChannelExports")
                        {
                            inside_activeChannelExport_tag = true;
                            continue;
                        }
                        if (tr.Name == "x_cursor_labels_visible")
                        {
                            inside_x_cursor_labels_visible_tag = true;
                            continue;
                        }
                        if (tr.Name == "cursor")
                        {
                            insideTagCursor = true;
                            continue;
                        }
                        if (tr.Name == "autoscale_measures")
                        {
                            insideTagAutoScale = true;
                            continue;
                        }
                        if (tr.Name == "averagingOn")
                        {
                            insideTagAveragingOn = true;
                            continue;
                        }
                        if (tr.Name == "numTracesAveraged")
                        {
                            insideTagNumTracesAveraged = true;
                            continue; 
                        }
                        // For backwards compatability
                        if (tr.Name == "phase_marker")
                        {
                            inside_phase_marker_tag = true;
                            continue;
                        }
                        if (tr.Name == "timeStamp_secs")
                        {
                            inside_timeStamp_secs_tag = true;
                            continue;
                        }
                        if (tr.Name == "blockNumber")
                        {
                            inside_blockNumber_tag = true;
                            continue;
                        }
                        if (tr.Name == "traceNumber")
                        {
                            inside_tracenumber_tag = true;
                            continue;
                        }
                        if (tr.Name == "phaseName")
                        {
                            inside_phaseName_tag = true;
                            continue;
                        }
                        if (tr.Name == "markerState")
                        {
                            inside_markerState_tag = true;
                            continue;
                        }
                    }

                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "channel")
                        {
                            inside_channel_tag = false;
                            continue;
                        }
                        if (tr.Name == "trace_duration_ms")
                        {
                            inside_trace_duration_ms_tag = false;
                            continue;
                        }
                        if (tr.Name == "which_to_show")
                        {
                            inside_which_to_show_tag = false;
                            continue;
                        }
                        if (tr.Name == "y_range_uV")
                        {
                            inside_y_range_uV_tag = false;
                            continue;
                        }
                        if (tr.Name == "shift_ms")
                        {
                            inside_shift_ms_tag = false;
                            continue;
                        }
                        if (tr.Name == "measure")
                        {
                            inside_measure_tag = false;
                            continue;
                        }
                        if (tr.Name == "measure_name")
                        {
                            insideTagMeasureName = false;
                            continue;
                        }
                        if (tr.Name == "measure_type")
                        {
                            insideTagMeasureType = false;
                            continue;
                        }
                        if (tr.Name == "measure_num_channels")
                        {
                            insideTagNumChannels = false;
                            continue;
                        }
                        if (tr.Name == "measure_show_state")
                        {
                            insideTagShowState = false;
                            continue;
                        }
                        if (tr.Name == "measure_ymax")
                        {
                            insideTagYMaxState = false;
                            continue;
                        }
                        if (tr.Name == "measure_ymin")
                        {
                            insideTagYMinState = false;
                            continue;
                        }
                        if (tr.Name == "cursor_table_visible")
                        {
                            inside_cursor_table_visible_tag = false;
                            continue;
                        }
                        if (tr.Name == "activeChannelExports")
                        {
                            inside_activeChannelExport_tag = false;
                            continue;
                        }
                        if (tr.Name == "x_cursor_labels_visible")
                        {
                            inside_x_cursor_labels_visible_tag = false;
                            continue;
                        }
                        if (tr.Name == "cursor")
                        {
                            insideTagCursor = false;
                            continue;
                        }
                        if (tr.Name == "autoscale_measures")
                        {
                            insideTagAutoScale = false;
                            continue;
                        }
                        if (tr.Name == "averagingOn")
                        {
                            insideTagAveragingOn = false;
                            continue;
                        }
                        if (tr.Name == "numTracesAveraged")
                        {
                            insideTagNumTracesAveraged = false;
                            continue; 
                        }
                        // For backwards compatability
                        if (tr.Name == "phase_marker")
                        {
                            inside_phase_marker_tag = false;
                            continue;
                        }
                        if (tr.Name == "timeStamp_secs")
                        {
                            inside_timeStamp_secs_tag = false;
                            continue;
                        }
                        if (tr.Name == "blockNumber")
                        {
                            inside_blockNumber_tag = false;
                            continue;
                        }
                        if (tr.Name == "traceNumber")
                        {
                            inside_tracenumber_tag = false;
                            continue;
                        }
                        if (tr.Name == "phaseName")
                        {
                            inside_phaseName_tag = false;
                            continue;
                        }
                        if (tr.Name == "markerState")
                        {
                            inside_markerState_tag = false;
                            continue;
                        }
                        // Closing node_settings is the only return from inside the loop, and it
                        // leaves the reader just past this node's block for the caller.
                        if (tr.Name == "node_settings")
                        {
                            return;
                        }
                    }
                    if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (inside_channel_tag == true)
                        {
                            // The file value is 1-based, so 1 becomes channel 0; the field is
                            // written directly, without the Channel setter's check.
                            channel = Convert.ToInt32(tr.Value) - 1;
                        }

                        if (inside_trace_duration_ms_tag == true)
                        {
                            traceDuration_ms = Convert.ToInt32(tr.Value);
                        }

                        if (inside_which_to_show_tag == true)
                        {
                            whichToShow = Convert.ToInt32(tr.Value);
                        }

                        if (inside_y_range_uV_tag == true)
                        {
                            yRange_uV = Convert.ToDouble(tr.Value);
                        }

                        if (inside_shift_ms_tag == true)
                        {
                            shift_ms = Convert.ToDouble(tr.Value);
                        }

                        if (inside_cursor_table_visible_tag == true)
                        {
                            cursorTableVisible = Convert.ToBoolean(tr.Value);
                        }

                        if (inside_x_cursor_labels_visible_tag == true)
                        {
                            xCursorLabelsVisible = Convert.ToBoolean(tr.Value);
                        }

                        if (insideTagAutoScale == true)
                        {
                            autoScaleMeasures = Convert.ToBoolean(tr.Value);
                        }

                        if (insideTagAveragingOn == true)
                        {
                            averagingOn = Convert.ToBoolean(tr.Value);
                        }

                        if (insideTagNumTracesAveraged == true)
                        {
                            numTracesAveraged = Convert.ToInt32(tr.Value);
                        }

                        // Every word is parsed, but words past the mask length are dropped, and a
                        // shorter list leaves the remaining channels as they were. Example: 70
                        // words set flags 0 to 63 and ignore the last six.
                        if (inside_activeChannelExport_tag == true)
                        {
                            int i = 0;
                            foreach (string s in tr.Value.Split(' '))
                            {
                                bool bool_s = Convert.ToBoolean(s);
                                if (i < activeChannelExports.Length)
                                    this.activeChannelExports[i] = bool_s;
                                i++;
                            }
                        }

                        if (inside_measure_tag == true)
                        {
                            // Every text node inside measure goes to ReadMeasure together with all
                            // the child flags, including the cursor flag.
                            ReadMeasure(tr, ref measureName, ref measureType,
                                ref numChannels, ref showState, ref cursorIndex,
                                ref yMax, ref yMin, insideTagMeasureName, insideTagMeasureType,
                                insideTagNumChannels, insideTagShowState,
                                insideTagCursor, insideTagYMaxState, insideTagYMinState); 
                        }

                        // For backwards compatability only
                        if (inside_phase_marker_tag == true &&
                            protocol.settings.WorkflowFileFormatInFile ==
                                "20071202" )
                        {
                            // Reached only when the protocol's recorded file format equals the
                            // single value tested above. Markers from such files replace the
                            // shared list rather than adding to it.
                            if (deleteOldMarkers == true)
                            {
                                phaseMarkers.DeleteAllMarkers();
                                deleteOldMarkers = false;
                            }
                            if (inside_timeStamp_secs_tag == true)
                            {
                                phaseMarker_timeStamp_sec =
                                    Convert.ToDouble(tr.Value);
                            }
                            if (inside_blockNumber_tag == true)
                            {
                                phaseMarker_blockNumber =
                                    Convert.ToInt32(tr.Value);
                            }
                            if (inside_tracenumber_tag == true)
                            {
                                phaseMarker_tracenumber =
                                    Convert.ToInt32(tr.Value);
                            }
                            if (inside_phaseName_tag == true)
                            {
                                phaseMarker_phaseName = tr.Value;
                                PDebug.Tag(phaseMarker_phaseName);
                            }
                            if (inside_markerState_tag == true)
                            {
                                // A name other than the four listed leaves the state unchanged, so
                                // a marker is not appended until a known state is read.
                                switch (tr.Value)
                                {
                                    case "InProgress":
                                        phaseMarker_markerState =
                                            PhaseMarkerState.InProgress;
                                        break;
                                    case "Final":
                                        phaseMarker_markerState =
                                            PhaseMarkerState.Final;
                                        break;
                                    case "NotFinal":
                                        phaseMarker_markerState =
                                            PhaseMarkerState.NotFinal;
                                        break;
                                    case "NotSet":
                                        phaseMarker_markerState =
                                            PhaseMarkerState.NotSet;
                                        break;
                                }
                            }
                            // Runs on every text node, so the marker is appended on whichever one
                            // completes the four required parts and the order of the child
                            // elements doesn't matter. Example: if the state is read before the
                            // timestamp, the marker is appended on the timestamp's text. The trace
                            // number is passed as last read and may still be -1.
                            if (
                                (phaseMarker_timeStamp_sec >= 0.0) &&
                                (phaseMarker_blockNumber >= 0) &&
                                (phaseMarker_phaseName != null) &&
                                (phaseMarker_markerState !=
                                    PhaseMarkerState.NotSet)
                                )
                            {
                                phaseMarkers.Append(
                                    new PhaseMarkers.PhaseMarker(
                                        phaseMarker_timeStamp_sec,
                                        phaseMarker_blockNumber,
                                        phaseMarker_tracenumber,
                                        phaseMarker_phaseName
                                    )
                                );
                                // Resetting these prepares the locals for the next phase_marker
                                // element in the same read.
                                phaseMarker_timeStamp_sec = -1.0;
                                phaseMarker_blockNumber = -1;
                                phaseMarker_phaseName = null;
                                phaseMarker_markerState = PhaseMarkerState.NotSet;
                            }
                        }
                    }
                }
            }
        }
	}
}
