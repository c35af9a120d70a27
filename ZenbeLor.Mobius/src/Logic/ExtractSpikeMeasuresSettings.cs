/*
 * Keeps step settings in fields with plain accessors and round-trips them through a node_settings
 * XML block. The constructor sizes both channel masks to a fixed count and sets every entry true.
 * Clone and ConvertToEPSettings give their targets copies of the arrays and measures rather than
 * shared references. SaveToStream writes one tag per value, then the export mask, then each
 * measure. ReadFromXml walks a streaming reader, tracks which tags are open and routes each text
 * node to the matching field, measure builder or phase-marker builder. Protocol and
 * PhaseMarkersList must be set before reading a file that holds phase markers.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
    /// Encapsulate all the settings for a given trace.
    /// </summary>
	
	public class ExtractSpikeMeasuresSettings: BaseNodeSettings
	{
        /// <summary>
        /// Fixed size of both channel masks, so NumChannels is 64 unless a caller replaces the
        /// array through ActiveChannels_ref or ActiveChannels_cpy.
        /// </summary>
        private const int nChannels = 64;
        /// <summary>
        /// Zero-based channel index; the saved file holds it as a one-based number.
        /// </summary>
        private int channel;
        /// <summary>
        /// One flag per channel; GetRowNumberOfChannel and NumActiveChannels read it in order, so
        /// index c always means channel c.
        /// </summary>
        private bool[] activeChannels;
        private int traceDuration_ms = 500;
        private int whichToShow = 8;
        private double yRange_uV = 500;
        private double shift_ms;
        private int selectedMeasure;
        private MeasureCollection myMeasures;
        private bool cursorTableVisible;
        /// <summary>
        /// Per-channel export flags, saved as one space-separated line and read back in the same
        /// order.
        /// </summary>
        private bool[] activeChannelExports;
        private bool xCursorLabelsVisible;
        private double currentBlockTime_secs;
        private int currentBlockNumber = 0;
        private int currentTraceNumber = 0;
		private bool autoScaleMeasures = true;
		private bool updateDownstream;
		private bool averagingOn = false;
		private int numTracesAveraged = 2;
		/// <summary>
		/// These two flags are fields rather than locals because ReadMeasure runs once per text
		/// node, and their values must carry across those calls until a measure is added.
		/// </summary>
		private bool haveYMaxFlag = false;
		private bool haveYMinFlag = false;
		/// <summary>
		/// Null until set; ReadFromXml reads its settings when it meets phase-marker text.
		/// </summary>
		private Protocol protocol = null;
		/// <summary>
		/// Null until set; ReadFromXml clears it and appends to it while parsing phase markers.
		/// </summary>
		private PhaseMarkers phaseMarkers = null;
		private bool newMarker = false;
		/// <summary>
		/// The constructor does not allocate this array, so it stays null until a caller assigns
		/// one.
		/// </summary>
		private bool[] channelsWithSpikes;
		public bool[] ChannelsWithSpikes
		{
			get{
				return this.channelsWithSpikes;
			}
			set{
				channelsWithSpikes = value;
			}
		}
		
       private int synchThreshold_perc = 50;
       public int SynchThreshold_perc
       {
           get{return synchThreshold_perc;}
           set{synchThreshold_perc = value;}
       }
        
       private int windowSize_ms = 100;
       public int WindowSize_ms
       {
           get{return windowSize_ms;}
           set{windowSize_ms = value;}
       }
    
	   /// <summary>
	   /// Starts with an empty measure collection and with every one of the 64 channels both active
	   /// and exported, so a new step shows and exports all channels.
	   /// </summary>
	   public ExtractSpikeMeasuresSettings()
		{
			myMeasures = new MeasureCollection();
			activeChannels = new bool[nChannels];
			activeChannelExports = new bool[nChannels];
			for (int c = 0; c < activeChannels.Length; c++)
			{
				activeChannels[c] = true;
				activeChannelExports[c] = true;
			}
		}

		/// <summary>
		/// Builds a fresh object and copies each field listed below. The bool arrays are copied
		/// element by element through Array.Clone, and the measure collection through its own
		/// Clone, so later edits to the copy's masks don't reach this object.
		/// </summary>
		public override System.Object Clone()
		{
			ExtractSpikeMeasuresSettings cloneSettings = new ExtractSpikeMeasuresSettings();
			cloneSettings.channel = this.channel;
			cloneSettings.activeChannels = (bool[]) this.activeChannels.Clone();
			cloneSettings.traceDuration_ms = this.traceDuration_ms;
			cloneSettings.whichToShow = this.whichToShow;
			cloneSettings.yRange_uV = this.yRange_uV;
			cloneSettings.shift_ms = this.shift_ms;
			cloneSettings.selectedMeasure = this.selectedMeasure;
			cloneSettings.myMeasures = (MeasureCollection) this.myMeasures.Clone();
			cloneSettings.cursorTableVisible = this.cursorTableVisible;
			cloneSettings.activeChannelExports = (bool[]) this.activeChannelExports.Clone();
			cloneSettings.xCursorLabelsVisible = this.xCursorLabelsVisible;
			cloneSettings.currentBlockTime_secs = this.currentBlockTime_secs;
			cloneSettings.currentBlockNumber = this.currentBlockNumber;
			cloneSettings.currentTraceNumber = this.currentTraceNumber;
			cloneSettings.autoScaleMeasures = this.autoScaleMeasures;
			cloneSettings.updateDownstream = this.updateDownstream;
			cloneSettings.averagingOn = this.averagingOn;
			cloneSettings.numTracesAveraged = this.numTracesAveraged;
			cloneSettings.synchThreshold_perc = this.synchThreshold_perc;
			cloneSettings.windowSize_ms = this.windowSize_ms;
			return cloneSettings;
		}
		
		/// <summary>
		/// Fills an ExtractEPMeasuresSettings through its public setters with the display, channel,
		/// cursor and block fields that both setting types share, cloning the two masks and the
		/// measure collection the same way Clone does.
		/// </summary>
		public ExtractEPMeasuresSettings ConvertToEPSettings()
		{
			ExtractEPMeasuresSettings cloneSettings = new ExtractEPMeasuresSettings();
			cloneSettings.Channel = this.channel;
			cloneSettings.ActiveChannels_ref = (bool[]) this.activeChannels.Clone();
			cloneSettings.TraceDuration_ms = this.traceDuration_ms;
			cloneSettings.WhichToShow = this.whichToShow;
			cloneSettings.YRange_uV = this.yRange_uV;
			cloneSettings.Shift_ms = this.shift_ms;
			cloneSettings.SelectedMeasure = this.selectedMeasure;
			cloneSettings.MyMeasures = (MeasureCollection) this.myMeasures.Clone();
			cloneSettings.CursorTableVisible = this.cursorTableVisible;
			cloneSettings.ActiveChannelExports_ref = (bool[]) this.activeChannelExports.Clone();
			cloneSettings.XCursorLabelsVisible = this.xCursorLabelsVisible;
			cloneSettings.CurrentBlockTime_secs = this.currentBlockTime_secs;
			cloneSettings.CurrentBlockNumber = this.currentBlockNumber;
			cloneSettings.CurrentTraceNumber = this.currentTraceNumber;
			cloneSettings.AutoScaleMeasures = this.autoScaleMeasures;
			cloneSettings.UpdateDownstream = this.updateDownstream;
			return cloneSettings;
		}
		
		public bool AveragingOn
		{
			get
			{
				return this.averagingOn;
			}
			set
			{
				this.averagingOn = value;
			}
		}
		
		/// <summary>
		/// Count of traces to average when AveragingOn is set; it defaults to 2 and the setter
		/// takes any value unchecked.
		/// </summary>
		public int NumTracesAveraged
		{
			get
			{
				return this.numTracesAveraged;
			}
			set
			{
				this.numTracesAveraged = value;
			}
		}
		
		public bool UpdateDownstream
		{
			get
			{
				return this.updateDownstream;
			}
			set
			{
				this.updateDownstream = value;
			}
		}
        
		public bool AutoScaleMeasures
		{
			get
			{
				return this.autoScaleMeasures;
			}
			set
			{
				this.autoScaleMeasures = value;
			}
		}
		
        public Protocol Protocol
        {
        	get
        	{
        		return protocol;
        	}
        	set
        	{
        		this.protocol = value;
        	}
        }
		
        public PhaseMarkers PhaseMarkersList
        {
        	get
        	{
        		return this.phaseMarkers;
        	}
        	set
        	{
        		this.phaseMarkers = value;
        	}
        }
        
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
        	get{
	        	return this.currentTraceNumber;
        	}
	        set{
	        	this.currentTraceNumber = value;
	        }
        }
        
        public int CurrentBlockNumber
        {
        	get{
	        	return this.currentBlockNumber;
        	}
	        set{
	        	this.currentBlockNumber = value;
	        }
        }
        
        public double CurrentBlockTime_secs
        {
        	get{
        		return this.currentBlockTime_secs;
        	}
        	set{
        		this.currentBlockTime_secs = value;
        	}
        }
        
        public bool CursorTableVisible
        {
        	get{
        		return cursorTableVisible;
        	}
        	set{
        		cursorTableVisible = value;
        	}
        }
        
        public bool XCursorLabelsVisible
        {
        	get{
        		return xCursorLabelsVisible;
        	}
        	set{
        		xCursorLabelsVisible = value;
        	}
        }
        
        /// <summary>
        /// Negative input is clamped, so setting -3 stores 0; there is no upper bound against the
        /// number of measures.
        /// </summary>
        public int SelectedMeasure
        {
        	get{
        		return selectedMeasure;
        	}
	        set{
	        	selectedMeasure = value < 0 ? 0 : value;
	        }
        }
        
        /// <summary>
        /// Read-only reference: callers change the collection itself but can't replace it.
        /// </summary>
        public MeasureCollection MyMeasures
        {
        	get{
        		return myMeasures;
        	}
        }
        
        /// <summary>
        /// Hands out and takes the live array, so writes through it change this object's mask
        /// directly.
        /// </summary>
        public bool[] ActiveChannels_ref
        {
        	get{
        		return activeChannels;
        	}
	        set{
	        	activeChannels = value;
	        }
        }
        
        /// <summary>
        /// Returns and stores copies, so neither side's later edits reach the other; a null value
        /// clears the mask, after which the count properties would fail on the missing array.
        /// </summary>
        public bool[] ActiveChannels_cpy
        {
        	get{
        		return (bool[]) activeChannels.Clone();
        	}
	        set{
	        	if (value == null)
	        		activeChannels = null;
	        	else
		        	activeChannels = (bool[]) value.Clone();
	        }
        }
        
		/// <summary>
		/// Counts true entries; with channels 0, 2 and 3 active out of 64 it returns 3.
		/// </summary>
		public int NumActiveChannels
		{
			get
			{
				int numChannels = 0;
				for (int c = 0; c < activeChannels.Length; c++)
				{
					if (activeChannels[c])
						numChannels++;
				}
				return numChannels;
			}
		}
		
		/// <summary>
		/// Gives the position of a channel among the active channels only, as a display row. rowNum
		/// counts active channels seen before the match. Example with channels 0, 2 and 3 active
		/// and channel 3 asked: c0 misses so rowNum becomes 1, c1 is skipped, c2 misses so rowNum
		/// becomes 2, c3 matches and 2 is returned. An inactive or out-of-range channel never
		/// matches, so the result is 0, the same as for the first active row.
		/// </summary>
		public int GetRowNumberOfChannel(int channel)
		{
			int rowNum = 0;
			int actualChannelNum = 0;
			for (int c = 0; c < activeChannels.Length; c++)
			{
				if (activeChannels[c])
				{
					if (c == channel)
					{
						actualChannelNum = rowNum;
						break;
					}
					rowNum++;
				}
			}
			return actualChannelNum;
		}
		
        /// <summary>
        /// Live export mask with no setter; ReadFromXml fills this same array in place.
        /// </summary>
        public bool[] ActiveChannelExports_ref
        {
        	get{
        		return activeChannelExports;
        	}
        }
        
        public int NumChannels
        {
        	get{
        		return activeChannels.Length;
        	}
        }
        
        public double Shift_ms
        {
        	get{
        		return shift_ms;
        	}
	        set{
	        	shift_ms = value;
	        }
        }
        
        /// <summary>
        /// SaveToStream writes this value plus one and ReadFromXml subtracts one, so the in-memory
        /// value stays zero-based.
        /// </summary>
        public int Channel
        {
        	get{
	        	return channel;
        	}
        	set{
				if (value < 0 || value >= nChannels)
					throw PDebug.Ex(this, "Invalid channel number");
				channel = value;
			}
        }
		
        public int TraceDuration_ms
        {
        	get{
	        	return traceDuration_ms;
        	}
	        set{
	        	traceDuration_ms = value;
	        }
        }
        
        public int WhichToShow
        {
        	get{
	        	return whichToShow;
        	}
	        set{
	        	whichToShow = value;
	        }
        }
        
        public double YRange_uV
        {
        	get{
	        	return yRange_uV;
        	}
	        set{
	        	yRange_uV = value;
	        }
        }
        
        // Serialization
		
        public override void SaveToStream(StreamWriter sw)
		{
			// The tag names written here must match the ones ReadFromXml checks, or the values are
			// silently skipped on load. Booleans are written through ToString, as "True" or
			// "False", which Convert.ToBoolean reads back.
			sw.WriteLine("            <node_settings>");
			sw.WriteLine("                <{0}>{1}</{0}>", "channel", this.channel+1);
			sw.WriteLine("                <{0}>{1}</{0}>", "trace_duration_ms", this.traceDuration_ms);
			sw.WriteLine("                <{0}>{1}</{0}>", "which_to_show", this.whichToShow);
			sw.WriteLine("                <{0}>{1}</{0}>", "y_range_uV", this.yRange_uV);
			sw.WriteLine("                <{0}>{1}</{0}>", "shift_ms", this.shift_ms);
			sw.WriteLine("                <{0}>{1}</{0}>", "cursor_table_visible", this.cursorTableVisible);
			sw.WriteLine("                <{0}>{1}</{0}>", "x_cursor_labels_visible", this.xCursorLabelsVisible);
			sw.WriteLine("                <{0}>{1}</{0}>", "autoscale_measures", this.autoScaleMeasures);
			sw.WriteLine("                <{0}>{1}</{0}>", "averagingOn", this.averagingOn);
			sw.WriteLine("                <{0}>{1}</{0}>", "numTracesAveraged", this.numTracesAveraged);
			sw.WriteLine("                <{0}>{1}</{0}>", "synchThreshold_perc", this.synchThreshold_perc);
			sw.WriteLine("                <{0}>{1}</{0}>", "windowSize_ms", this.windowSize_ms);
			// Writes the mask as values separated by single spaces, with no space after the last,
			// because the reader splits on a single space.
			sw.Write("                <{0}>", "activeChannelExports");
			for (int c = 0; c < this.activeChannelExports.Length-1; c++)
				sw.Write("{0} ",this.activeChannelExports[c]);
			sw.Write("{0}",this.activeChannelExports[this.activeChannelExports.Length-1]);
			sw.WriteLine("</{0}>", "activeChannelExports");
			// Each measure writes its own block, which ReadFromXml picks up through the measure
			// tags and ReadMeasure.
			for (int c = 0; c < myMeasures.NumMeasures; c++)
				myMeasures.GetMeasure_ref(c).SaveToStream(sw);
			sw.WriteLine("            </node_settings>");
		}

		/// <summary>
		/// Reads until the closing node_settings tag and returns there, so the reader is left just
		/// after this block. If that tag never comes, it reads to the end of the input. Text that
		/// fails to convert throws, except for measure y limits.
		/// </summary>
		public override void ReadFromXml(XmlTextReader tr)
		{
			// Parts of the measure and phase marker being assembled; the sentinel values mean not
			// yet read, and each object is built once its required parts are in.
			string name = null;
			EPMeasures.MeasureTypes type = EPMeasures.MeasureTypes.None;
			int numChannels = -1;
			bool showState = false;
			double yMax = Double.NaN;
			double yMin = Double.NaN;
			int cursorIndex = 0;
			double actualTime_secs = -1.0;
			int blockNumber = -1;
			int traceNumber = -1;
			string phaseName = null;
			PhaseMarkerState markerState = PhaseMarkerState.NotSet;
			
			// One flag per tag, set on its start element and cleared on its end element, so a text
			// node is routed by whichever flags are open at that moment.
			bool insideTagChannel = false;
			bool insideTagTraceDuration = false;
			bool insideTagWhichToShow = false;
			bool insideTagYRange = false;
			bool insideTagShift = false;
			bool insideTagMeasure = false;
			bool insideTagMeasureName = false;
			bool insideTagMeasureType = false;
			bool insideTagNumChannels = false;
			bool insideTagShowState = false;
			bool insideTagCursorTableVisible = false;
			bool insideTagActiveChannelExports = false;
			bool insideTagXLabelsVisible = false;
			bool insideTagCursor = false;
			bool insideTagYmax = false;
			bool insideTagYmin = false;
			bool insideTagAutoScaleMeasures = false;
			bool insideTagPhaseMarker = false;
			bool insideTagTimeStamp_secs = false;
			bool insideTagBlockNumber = false;
			bool insideTagTraceNumber = false;
			bool insideTagPhaseName = false;
			bool insideTagMarkerState = false;
			bool insideTagAveragingOn = false;
			bool insideTagNumTracesAveraged = false;
			bool insideTagSynchThreshold_perc = false;
			bool insideTagWindowSize_ms = false;
			bool firstMarker = true;

			while (tr.Read())
			{
				// Other node kinds, such as whitespace, comments and declarations, are ignored.
				if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
				{
					// Each match sets its flag and continues, so an element never falls into the
					// text handling below. Unknown elements fall through without effect.
					if (tr.NodeType == XmlNodeType.Element)
					{
						if (tr.Name == "channel")
							{insideTagChannel = true; continue;}
						if (tr.Name == "trace_duration_ms")
							{insideTagTraceDuration = true; continue;}
						if (tr.Name == "which_to_show")
							{insideTagWhichToShow = true; continue;}
						if (tr.Name == "y_range_uV")
							{insideTagYRange = true; continue;}
						if (tr.Name == "shift_ms")
							{insideTagShift = true; continue;}
						if (tr.Name == "measure")
							{insideTagMeasure = true; continue;}
						if (tr.Name == "measure_name")
							{insideTagMeasureName = true; continue;}
						if (tr.Name == "measure_type")
							{insideTagMeasureType = true; continue;}
						if (tr.Name == "measure_num_channels")
							{insideTagNumChannels = true; continue;}
						if (tr.Name == "measure_show_state")
							{insideTagShowState = true; continue;}
						if (tr.Name == "measure_ymax")
							{insideTagYmax = true; continue;}
						if (tr.Name == "measure_ymin")
							{insideTagYmin = true; continue;}
						if (tr.Name == "cursor_table_visible")
							{insideTagCursorTableVisible = true; continue;}
						if (tr.Name == "activeChannelExports")
							{insideTagActiveChannelExports = true; continue;}
						if (tr.Name == "x_cursor_labels_visible")
							{insideTagXLabelsVisible = true; continue;}
						if (tr.Name == "cursor")
							{insideTagCursor = true; continue;}
						if (tr.Name == "autoscale_measures")
							{insideTagAutoScaleMeasures = true; continue;}
						if (tr.Name == "phase_marker")
							{insideTagPhaseMarker = true; continue;}
						if (tr.Name == "timeStamp_secs")
							{insideTagTimeStamp_secs = true; continue;}
						if (tr.Name == "blockNumber")
							{insideTagBlockNumber = true; continue;}
						if (tr.Name == "traceNumber")
							{insideTagTraceNumber = true; continue;}
						if (tr.Name == "phaseName")
							{insideTagPhaseName = true; continue;}
						if (tr.Name == "markerState")
							{insideTagMarkerState = true; continue;}
						if (tr.Name == "averagingOn")
							{ insideTagAveragingOn = true; continue;}
						if (tr.Name == "numTracesAveraged")
							{ insideTagNumTracesAveraged = true; continue;}
						if (tr.Name == "synchThreshold_perc")
							{ insideTagSynchThreshold_perc = true; continue;}
						if (tr.Name == "windowSize_ms")
							{ insideTagWindowSize_ms = true; continue;}
					}

					if (tr.NodeType == XmlNodeType.EndElement)
					{
						if (tr.Name == "channel")
							{insideTagChannel = false; continue;}
						if (tr.Name == "trace_duration_ms")
							{insideTagTraceDuration = false; continue;}
						if (tr.Name == "which_to_show")
							{insideTagWhichToShow = false; continue;}
						if (tr.Name == "y_range_uV")
							{insideTagYRange = false; continue;}
						if (tr.Name == "shift_ms")
							{insideTagShift = false; continue;}
						if (tr.Name == "measure")
							{insideTagMeasure = false; continue;}
						if (tr.Name == "measure_name")
							{insideTagMeasureName = false; continue;}
						if (tr.Name == "measure_type")
							{insideTagMeasureType = false; continue;}
						if (tr.Name == "measure_num_channels")
							{insideTagNumChannels = false; continue;}
						if (tr.Name == "measure_show_state")
							{insideTagShowState = false; continue;}
						if (tr.Name == "measure_ymax")
							{insideTagYmax = false; continue;}
						if (tr.Name == "measure_ymin")
							{insideTagYmin = false; continue;}
						if (tr.Name == "cursor_table_visible")
							{insideTagCursorTableVisible = false; continue;}
						if (tr.Name == "activeChannelExports")
							{insideTagActiveChannelExports = false; continue;}
						if (tr.Name == "x_cursor_labels_visible")
							{insideTagXLabelsVisible = false; continue;}
						if (tr.Name == "cursor")
							{insideTagCursor = false; continue;}
						if (tr.Name == "autoscale_measures")
							{insideTagAutoScaleMeasures = false; continue;}
						if (tr.Name == "phase_marker")
							{insideTagPhaseMarker = false; continue;}
						if (tr.Name == "timeStamp_secs")
							{insideTagTimeStamp_secs = false; continue;}
						if (tr.Name == "blockNumber")
							{insideTagBlockNumber = false; continue;}
						if (tr.Name == "traceNumber")
							{insideTagTraceNumber = false; continue;}
						if (tr.Name == "phaseName")
							{insideTagPhaseName = false; continue;}
						if (tr.Name == "markerState")
							{insideTagMarkerState = false; continue;}
						if (tr.Name == "averagingOn")
							{ insideTagAveragingOn = false; continue;}
						if (tr.Name == "numTracesAveraged")
							{ insideTagNumTracesAveraged = false; continue;}
						if (tr.Name == "synchThreshold_perc")
							{ insideTagSynchThreshold_perc = false; continue;}
						if (tr.Name == "windowSize_ms")
							{ insideTagWindowSize_ms = false; continue;}
						// The end of this settings block ends the read; every other end tag only
						// closes its flag.
						if (tr.Name == "node_settings")
							return;
					}

					if (tr.NodeType == XmlNodeType.Text)
					{
						// File values are one-based, so a stored 1 becomes channel 0.
						if (insideTagChannel)
							channel = Convert.ToInt32(tr.Value)-1;
						if (insideTagTraceDuration)
							traceDuration_ms = Convert.ToInt32(tr.Value);
						if (insideTagWhichToShow)
							whichToShow = Convert.ToInt32(tr.Value);
						if (insideTagYRange)
							yRange_uV = Convert.ToDouble(tr.Value);
						if (insideTagShift)
							shift_ms = Convert.ToDouble(tr.Value);
						if (insideTagCursorTableVisible)
							cursorTableVisible = Convert.ToBoolean(tr.Value);
						if (insideTagXLabelsVisible)
							xCursorLabelsVisible = Convert.ToBoolean(tr.Value);
						if (insideTagAutoScaleMeasures)
							autoScaleMeasures = Convert.ToBoolean(tr.Value);
						if (insideTagAveragingOn)
							averagingOn = Convert.ToBoolean(tr.Value);
						if (insideTagNumTracesAveraged)
							numTracesAveraged = Convert.ToInt32(tr.Value);
						if (insideTagSynchThreshold_perc)
							synchThreshold_perc = Convert.ToInt32(tr.Value);
						if (insideTagWindowSize_ms)
							windowSize_ms = Convert.ToInt32(tr.Value);
						// Fills the mask in order from space-separated booleans. Entries past the
						// 64th are read but dropped, and if there are fewer entries the remaining
						// channels keep their old values.
						if (insideTagActiveChannelExports)
						{
							int num = 0;
							foreach (String chanAsBoolean in tr.Value.Split((' ')))
							{
								bool oneChanAsBoolean = Convert.ToBoolean(chanAsBoolean);
								if (num < this.activeChannelExports.Length)
									this.activeChannelExports[num] = oneChanAsBoolean;
								num++;
							}
						}
						// Measure fields and cursors are handed to ReadMeasure along with the
						// in-progress values, which persist here between text nodes.
						if (insideTagMeasure)
							ReadMeasure(tr, ref name, ref type, ref numChannels, ref showState, ref cursorIndex, ref yMax, ref yMin,
							            insideTagMeasureName, insideTagMeasureType, insideTagNumChannels, 
							            insideTagShowState, insideTagCursor, insideTagYmax, insideTagYmin);
						// Markers are read only when the protocol's workflow file format string
						// equals this exact value; otherwise phase-marker text is ignored.
						if (insideTagPhaseMarker && protocol.settings.WorkflowFileFormatInFile == "20071202")
						{
							// The first marker text in the file clears the existing list, so
							// loaded markers replace the current ones instead of being added to
							// them.
							if (firstMarker)
							{
								phaseMarkers.DeleteAllMarkers();
								firstMarker = false;
							}
							if (insideTagTimeStamp_secs)
								actualTime_secs = Convert.ToDouble(tr.Value);
							if (insideTagBlockNumber)
								blockNumber = Convert.ToInt32(tr.Value);
							if (insideTagTraceNumber)
								traceNumber = Convert.ToInt32(tr.Value);
							if (insideTagPhaseName)
							{
								phaseName = tr.Value;
								PDebug.Tag(phaseName);
							}
							if (insideTagMarkerState)
							{
								switch (tr.Value)
								{
									case "InProgress":
										markerState = PhaseMarkerState.InProgress;
										break;
									case "Final":
										markerState = PhaseMarkerState.Final;
										break;
									case "NotFinal":
										markerState = PhaseMarkerState.NotFinal;
										break;
									case "NotSet":
										markerState = PhaseMarkerState.NotSet;
										break;
								}
							}
							// A marker is appended only once time, block number, name and a set
							// state have all been read, whatever their order in the file. The
							// time, block, name and state are then reset so the next marker must
							// supply them again.
							if (actualTime_secs >= 0 && blockNumber >= 0 && phaseName != null && markerState != PhaseMarkerState.NotSet)
							{
								phaseMarkers.Append(new PhaseMarkers.PhaseMarker(actualTime_secs, blockNumber, traceNumber, phaseName));
								actualTime_secs = -1.0;
								blockNumber = -1; 
								phaseName = null;
								markerState = PhaseMarkerState.NotSet;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Runs once for each text node inside a measure element. It stores whichever single field
		/// is open, adds a measure as soon as the required fields are present, and applies cursor
		/// text to the most recent measure. Because a measure is added the moment name, type and
		/// channel count are in, anything read after that point belongs to the next measure or is a
		/// cursor.
		/// </summary>
		private void ReadMeasure(XmlTextReader tr, ref string measureName, ref EPMeasures.MeasureTypes measureType, ref int numChannels,
							           ref bool showState, ref int cursorIndex, ref double yMax, ref double yMin, bool insideTagMeasureName,
							         	bool insideTagMeasureType, bool insideTagNumChannels, bool insideTagShowState, bool insideTagCursor,
							         	bool insideTagYMaxState, bool insideTagYMinState)
		{
			if (insideTagMeasureName)
				measureName = tr.Value;
			if (insideTagMeasureType)
				measureType = EPMeasures.ToEPMeasure(tr.Value);
			if (insideTagNumChannels)
				numChannels = Convert.ToInt32(tr.Value);
			if (insideTagShowState)
				showState = Convert.ToBoolean(tr.Value);
			if (insideTagYMaxState)
			{
				// A y limit that can't be converted is logged instead of thrown, so one bad limit
				// doesn't abort the load.
				try
				{
					yMax = Convert.ToDouble(tr.Value);
					haveYMaxFlag = true;
				}
				catch(Exception e)
				{
					PDebug.Tag(this, e.Message);
				}
			}
			if (insideTagYMinState)
			{
				try
				{
					yMin = Convert.ToDouble(tr.Value);
					haveYMinFlag = true;
				}
				catch(Exception e)
				{
					PDebug.Tag(this, e.Message);
				}
			}
			
			// The name, a type other than None and a channel count of zero or more must all be
			// set. The measure is then added, and every in-progress value, including the cursor
			// counter, is reset for the next measure.
			if (measureName != null && measureType != EPMeasures.MeasureTypes.None && numChannels >= 0)
			{
				if (haveYMaxFlag && haveYMinFlag)
					myMeasures.AddMeasure(new Measure(measureName, measureType, numChannels, showState, yMax, yMin));
				else
					myMeasures.AddMeasure(new Measure(measureName, measureType, numChannels, showState, Double.NaN, Double.NaN));
				measureName = null;
				measureType = EPMeasures.MeasureTypes.None;
				numChannels = -1;
				showState = false;
				cursorIndex = 0;
				haveYMaxFlag = false;
				haveYMinFlag = false;
			}
				
			// Cursor text applies to the measure added last, so cursors must come after the fields
			// that complete their measure. Each space-separated x value is set at index cIndex for
			// cursor number cursorIndex plus one. For example, with cursorIndex 0, the text "1.5
			// 2.0" sets positions 0 and 1 of cursor 1, and the next cursor element targets cursor
			// 2.
			if (insideTagCursor)
			{
				int mIndex = myMeasures.NumMeasures - 1;
				int cIndex = 0;
				foreach (String cursorX in tr.Value.Split((' ')))
				{
					double x = Convert.ToDouble(cursorX);
					myMeasures.GetMeasure_ref(mIndex).SetCursor(cIndex, (cursorIndex + 1), x);
					cIndex++;
				}
				cursorIndex++;
			}
		}
	}
}
