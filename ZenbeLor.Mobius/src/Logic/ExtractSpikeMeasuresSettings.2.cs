/*
 * Holds the settings of a spike-measure extraction node: channel selection, trace display values,
 * averaging and synchrony parameters, chart axis limits and a collection of measures. Clone and
 * ConvertToEPSettings copy these values into a fresh instance of this class or of
 * ExtractEPMeasuresSettings. SaveToStream writes them as one node_settings XML block. ReadFromXml
 * reads such a block back with one flag per tag, and passes measure-related text to ReadMeasure,
 * which builds Measure objects and their cursors piece by piece. Protocol and PhaseMarkersList
 * must be assigned before ReadFromXml reaches a phase marker element, because that branch
 * dereferences both.
 */
using System;
using System.IO;
using System.Xml;
using NationalInstruments.UI;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// ExtractSpikeMeasuresSettings -> Settings for the extract spike measures node.
	/// </summary>
	public class ExtractSpikeMeasuresSettings : BaseNodeSettings
	{
		/// <summary>
		/// Fixed size of the default channel arrays built in the constructor, and the bound checked
		/// by the Channel setter; the setter checks against this constant, not against the current
		/// array length.
		/// </summary>
		const int nChannels = 64;

		/// <summary>
		/// Zero-based channel index; it is stored one-based in the XML and shifted back by one when
		/// read.
		/// </summary>
		int channel;
		/// <summary>
		/// One flag per channel for plotting; shared by reference through ActiveChannels_ref, so
		/// writes made through that property change this array directly.
		/// </summary>
		bool[] activeChannels;

		int traceDuration_ms = 500;
		int whichToShow = 8;
		double yRange_uV = 500; //uVolts

		double shift_ms; //ms
		int numTracesAveraged = 2;

		int selectedMeasure=0;

		bool autoScaleMeasures = true; // by default
		bool cursorTableVisible;
		/// <summary>
		/// One flag per channel for export; this array, not activeChannels, is what SaveToStream
		/// writes under ActiveChannelsTag and what ReadFromXml fills back.
		/// </summary>
		bool[] activeChannelExports;
		bool xCursorLabelsVisible;

		double currentBlockTime_secs;
		int currentBlockNumber;
		int currentTraceNumber;

		bool updateDownstream;

		bool averagingOn;

		/// <summary>
		/// Created in the constructor and filled during ReadFromXml by ReadMeasure, which appends
		/// each measure once its show state has been read.
		/// </summary>
		MeasureCollection myMeasures;

		/// <summary>
		/// Instance fields rather than locals so that they survive between ReadMeasure calls while
		/// one measure's tags are read; both are cleared after each measure is added.
		/// </summary>
		bool haveYMaxFlag;
		bool haveYMinFlag;

		Protocol protocol;
		PhaseMarkers phaseMarkers;
		bool newMarker;

		int synchThreshold_perc = 50;
		int windowSize_ms = 100;
        
		/// <summary>
		/// Not set by the constructor and not copied by Clone, so it stays null until a caller
		/// assigns it.
		/// </summary>
		bool[] channelsWithSpikes;

        /// <summary>
        /// Defaults to 0; together with xMaxAxis 100 and the Y limits of -10 and 10 these are the
        /// axis limits used when the XML has no axis tags.
        /// </summary>
        double xMinAxis;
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

        double xMaxAxis = 100.0;
		double yMinAxis = -10.0;
        double yMaxAxis = 10.0;   

		/// <summary>
		/// Sizes both channel arrays to nChannels and sets every entry to true, so a new instance
		/// plots and exports all 64 channels until it is reconfigured.
		/// </summary>
		public ExtractSpikeMeasuresSettings() 
		{
			myMeasures = new MeasureCollection();

			//By now, CANADA has had time to reset the number of channels in inChannels using setting max_EP_channels_in.
			//CANADA currently has no interface for instructing the chart nodes to create an "axis copy" of the new size, etc.
			activeChannels = new bool[nChannels];	//Use these until chart reset by CANADA.
			activeChannelExports = new bool[nChannels];

			for(int i=0; i<activeChannels.Length; i++)
				activeChannels[i]=true; //By default, plot all channels.

			for(int i=0; i<activeChannelExports.Length; i++)
				activeChannelExports[i]=true; //By default, plot all channels.
		}

		/// <summary>
		/// Builds a fresh instance, then copies the value fields and clones both channel arrays and
		/// the measure collection, so changing the copy does not change them here. protocol,
		/// phaseMarkers, newMarker and channelsWithSpikes are not copied and keep the constructor's
		/// defaults.
		/// </summary>
		public override object Clone() 
		{
			ExtractSpikeMeasuresSettings cloned = new ExtractSpikeMeasuresSettings();
			cloned.channel = this.channel;
			cloned.activeChannels = (bool[])this.activeChannels.Clone();

			cloned.traceDuration_ms = this.traceDuration_ms;
			cloned.whichToShow = this.whichToShow;
			cloned.yRange_uV = this.yRange_uV;

			cloned.shift_ms = this.shift_ms;

			cloned.selectedMeasure = this.selectedMeasure;
			cloned.myMeasures = (MeasureCollection)this.myMeasures.Clone();


			cloned.cursorTableVisible = this.cursorTableVisible;
			cloned.activeChannelExports = (bool[])this.activeChannelExports.Clone();
			cloned.xCursorLabelsVisible = this.xCursorLabelsVisible;

			cloned.currentBlockTime_secs = this.currentBlockTime_secs;
			cloned.currentBlockNumber = this.currentBlockNumber;
			cloned.currentTraceNumber = this.currentTraceNumber;

			cloned.autoScaleMeasures = this.autoScaleMeasures;
			cloned.updateDownstream = this.updateDownstream;

			cloned.averagingOn = this.averagingOn;
			cloned.numTracesAveraged = this.numTracesAveraged;

			cloned.synchThreshold_perc = this.synchThreshold_perc;
			cloned.windowSize_ms = this.windowSize_ms;
			cloned.xMinAxis = this.xMinAxis;
			cloned.xMaxAxis = this.xMaxAxis;
			cloned.yMinAxis = this.yMinAxis;
			cloned.yMaxAxis = this.yMaxAxis;

			return cloned;
		}

		/// <summary>
		/// Copies the shared subset of fields into a new ExtractEPMeasuresSettings, cloning the
		/// arrays and the measure collection. The averaging, synchrony-threshold, window-size and
		/// axis-limit fields are not carried over and keep that class's own defaults.
		/// </summary>
		public ExtractEPMeasuresSettings ConvertToEPSettings()
		{
			ExtractEPMeasuresSettings cloned = new ExtractEPMeasuresSettings();
			// Goes through the target's Channel property, so any check that setter makes applies
			// here too.
			cloned.Channel = this.channel;
			cloned.ActiveChannels_ref = (bool[])this.activeChannels.Clone();

			cloned.TraceDuration_ms = this.traceDuration_ms;
			cloned.WhichToShow = this.whichToShow;
			cloned.YRange_uV = this.yRange_uV;

			cloned.Shift_ms = this.shift_ms;

			cloned.SelectedMeasure = this.selectedMeasure;
			cloned.MyMeasures = (MeasureCollection)this.myMeasures.Clone();

			cloned.CursorTableVisible = this.cursorTableVisible;
			cloned.ActiveChannelExports_ref = (bool[])this.activeChannelExports.Clone();
			cloned.XCursorLabelsVisible = this.xCursorLabelsVisible;

			cloned.CurrentBlockTime_secs = this.currentBlockTime_secs;
			cloned.CurrentBlockNumber = this.currentBlockNumber;
			cloned.CurrentTraceNumber = this.currentTraceNumber;

			cloned.AutoScaleMeasures = this.autoScaleMeasures;
			cloned.UpdateDownstream = this.updateDownstream;

			return cloned;
		}

		public bool AveragingOn
		{
			get { return averagingOn; }
			set { averagingOn = value; }
		}

		public int NumTracesAveraged
		{
			get { return numTracesAveraged; }
			set { numTracesAveraged = value; }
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

		public int SelectedMeasure
		{
			get { return selectedMeasure; }
			set 
			{
				// Negative values are clamped to zero, for example -3 becomes 0; there is no upper
				// bound against the number of measures.
				selectedMeasure = (value<0? 0:value);
			}
		}

		public MeasureCollection MyMeasures { get { return myMeasures; } }

		/// <summary>
		/// Gives out and takes the array itself, so caller and settings share one array; use
		/// ActiveChannels_cpy to get an independent copy.
		/// </summary>
		public bool[] ActiveChannels_ref
		{
			get { return activeChannels; }
			set { activeChannels = value; }
		}

		/// <summary>
		/// The getter returns a clone; the setter stores a clone of the given array, or null when
		/// null is given, after which NumActiveChannels and NumChannels would throw.
		/// </summary>
		public bool[] ActiveChannels_cpy
		{
			get { return (bool[])activeChannels.Clone(); }
			set { activeChannels = (value==null? null : (bool[])value.Clone()); }
		}

		/// <summary>
		/// Counts the true entries of activeChannels, for example 3 for {true, false, true, true}.
		/// </summary>
		public int NumActiveChannels
		{
			get 
			{
				int numActive = 0;
				for(int i=0; i<activeChannels.Length; i++)
					if (activeChannels[i]) 
						numActive++;

				return numActive;
			}
		}

		/// <summary>
		/// Finds the channel's position among active channels only, counting the active channels
		/// seen before it. With active flags {true, false, true, true} and channel 3: index 0
		/// raises the count to 1, index 2 raises it to 2, index 3 matches and gives row 2. An
		/// inactive or out-of-range channel never matches and also yields 0, the same as the first
		/// active row.
		/// </summary>
		public int GetRowNumberOfChannel(int channel)
		{
			int runningTotalActive = 0;
			int rowNum = 0;

			for (int i=0; i<this.activeChannels.Length; i++)
			{
				if(this.activeChannels[i])
				{
					if(channel == i) 
					{
						rowNum = runningTotalActive;
						break;
					}
					runningTotalActive++;
				}
			}

			return rowNum;
		}

		/// <summary>
		/// Read-only reference to the export flags; callers change them through the returned array.
		/// </summary>
		public bool[] ActiveChannelExports_ref
		{
			get { return activeChannelExports; }
		}


		/// <summary>
		/// Length of the plot-flag array (64 after construction), which can differ from nChannels
		/// once ActiveChannels_ref or ActiveChannels_cpy assigns an array of another size.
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

		/// <summary>
		/// Accepts only 0 to nChannels-1 (0 to 63), whatever the current array length; other values
		/// raise the exception built by PDebug.Ex and leave the field unchanged.
		/// </summary>
		public int Channel
		{
			get { return channel; }
			set
			{
				if (value<0 || value>=nChannels)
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

		public bool[] ChannelsWithSpikes
		{
			get { return channelsWithSpikes; }
			set { channelsWithSpikes = value; }
		}

		public int SynchThreshold_perc
		{
			get { return synchThreshold_perc; }
			set { synchThreshold_perc = value; }
		}

		public int WindowSize_ms
		{
			get { return windowSize_ms; }
			set { windowSize_ms = value; }
		}

		/// <summary>
		/// Writes every scalar setting as a single-line element inside node_settings, then the
		/// export flags, then each measure through its own SaveToStream. Numbers and booleans are
		/// written with default formatting (booleans as True or False), which ReadFromXml parses
		/// back with Convert.
		/// </summary>
		public override void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");

			// Written one-based; ReadFromXml subtracts one to restore the zero-based index.
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.ChannelTag, this.channel+1);
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.TraceDurationTag, this.traceDuration_ms);
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.WhichToShowTag, this.whichToShow);
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.YRangeTag, this.yRange_uV);
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.ShiftTag, this.shift_ms);
            
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.CursorTableVisibleTag, this.cursorTableVisible);
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.XCursorLabelsVisibleTag, this.xCursorLabelsVisible);
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.AutoScaleMeasuresTag, this.autoScaleMeasures);

			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.AveragingOnTag, this.averagingOn);
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.NumTracesAveragedTag, this.numTracesAveraged);

			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.SynchThresholdTag, this.synchThreshold_perc);
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.WindowSizeTag, this.windowSize_ms);
            
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.XMinAxisTag, this.xMinAxis);
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.XMaxAxisTag, this.xMaxAxis);
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.YMinAxisTag, this.yMinAxis);
			sw.WriteLine("                <{0}>{1}</{0}>", ExtractSpikeMeasuresNode.YMaxAxisTag, this.yMaxAxis);

			// The export flags are written space-separated in one element, for example "True False
			// True". The last entry is written after the loop so that no trailing space is left,
			// which means the array needs at least one element.
			sw.Write("                <{0}>", ExtractSpikeMeasuresNode.ActiveChannelsTag);
			for (int i = 0; i < this.activeChannelExports.Length-1; i++)
				sw.Write(this.activeChannelExports[i] + " ");
			sw.Write(this.activeChannelExports[this.activeChannelExports.Length-1]);
			sw.WriteLine("</{0}>", ExtractSpikeMeasuresNode.ActiveChannelsTag);

			//Save the individual EP measures in their own tags enclosures
			for (int i=0; i < this.myMeasures.NumMeasures; i++)
				this.myMeasures.GetMeasure_ref(i).SaveToStream(sw);
                            
			sw.WriteLine("            </node_settings>");
		}

		/// <summary>
		/// Reads the XML as a stream. Each known start element sets its flag and the matching end
		/// element clears it, and each text node is parsed into every field whose flag is set.
		/// Measure and phase marker text is gathered in the locals below across several text nodes
		/// until a whole item is known. The method returns when the end of the node settings
		/// element is reached, leaving the reader just past it. A badly formatted value in most
		/// tags throws from Convert and stops the read.
		/// </summary>
		public override void ReadFromXml(XmlTextReader tr)
		{
			//Now parse the xml line items.
			string measureName=null;
			EPMeasures.MeasureTypes measureType=EPMeasures.MeasureTypes.None;
			int numChannels=-1;
			bool showState=false;
			int cursorIndex=0;
			bool insideTagMeasure = false;

			// NaN until a measure's Y limit text is read; ReadMeasure only uses the parsed values
			// when both were read, and passes NaN otherwise.
			double yMax = double.NaN;
			double yMin = double.NaN;

			Boolean insideTagChannel =false;
			Boolean insideTagTraceDuration_ms =false;
			Boolean insideTagWhichToShow =false;
			Boolean insideTagYRange_uV =false;
			Boolean insideTagShift_ms =false;
			Boolean insideTagYMaxState = false;
			Boolean insideTagYMinState = false;

			Boolean insideTagMeasureName = false;
			Boolean insideTagMeasureType = false;
			Boolean insideTagNumChannels = false;
			Boolean insideTagShowState = false;
			Boolean insideTagCursorTableVisible =false;
			Boolean insideTagActiveChannelExports = false;
			Boolean insideTagXCursorLabelsVisible =false;
			Boolean insideTagCursor = false;
			Boolean insideTagAutoScaleMeasures = false;

			Boolean insideTagphaseMarker = false;
			Boolean insideTagtimeStamp_secs = false;
			Boolean insideTagblockNumber = false;
			Boolean inside_tagtraceNumber = false;
			Boolean inside_tagphaseName = false;
			Boolean insidetagmarkerState = false;

			Boolean insideTagAveragingOn = false;
			Boolean insideTagNumTracesAveraged = false; 

			Boolean insideTagSynchThreshold_perc = false;
			Boolean insideTagWindowSize_ms = false;

			Boolean insideTagXMinAxis = false;
			Boolean insideTagXMaxAxis = false;
			Boolean insideTagYMinAxis = false;
			Boolean insideTagYMaxAxis = false;

			// The -1 and null values mean not yet read; a phase marker is appended only after its
			// time stamp, block number, name and state have all been read.
			double timeStamp_secs_ = -1;
			int blockNumber_ = -1;
			int traceNumber_ = -1;
			string phaseName = null;
			PhaseMarkerState markerState = PhaseMarkerState.NotSet;

			// Makes sure the existing phase markers are deleted only once, at the first phase
			// marker text in this read, rather than once for every marker.
			bool AllCleared = true;

			while (tr.Read())
			{
				// Comments, whitespace and declarations are skipped; only start elements, end
				// elements and text change state or values.
				if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
				{
					if (tr.NodeType == XmlNodeType.Element)
					{
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.ChannelTag))
						{
							insideTagChannel = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.TraceDurationTag))
						{
							insideTagTraceDuration_ms = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.WhichToShowTag))
						{
							insideTagWhichToShow = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.YRangeTag))
						{
							insideTagYRange_uV = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.ShiftTag))
						{
							insideTagShift_ms = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.MeasureTag))
							insideTagMeasure = true;
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.MeasureNameTag))
						{
							insideTagMeasureName = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.MeasureTypeTag))
						{
							insideTagMeasureType = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.NumChannelsTag))
						{
							insideTagNumChannels = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.ShowStateTag))
						{
							insideTagShowState = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.YMaxStateTag))
						{
							insideTagYMaxState = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.YMinStateTag))
						{
							insideTagYMinState = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.CursorTableVisibleTag))
						{
							insideTagCursorTableVisible = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.ActiveChannelsTag))
						{
							insideTagActiveChannelExports = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.XCursorLabelsVisibleTag))
						{
							insideTagXCursorLabelsVisible = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.CursorTag))
						{
							insideTagCursor = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.AutoScaleMeasuresTag))
						{
							insideTagAutoScaleMeasures = true;
						}
						if (tr.Name.Equals(PhaseMarkers.PhaseMarker.phaseMarkerTag) )
						{
							insideTagphaseMarker = true;
						}
						if (tr.Name.Equals(PhaseMarkers.PhaseMarker.timeStamp_secsTag) )
						{
							insideTagtimeStamp_secs = true;
						}					
						if (tr.Name.Equals(PhaseMarkers.PhaseMarker.blockNumberTag) )
						{
							insideTagblockNumber = true;
						}
						if (tr.Name.Equals(PhaseMarkers.PhaseMarker.traceNumberTag) )
						{
							inside_tagtraceNumber = true;
						}
						if (tr.Name.Equals(PhaseMarkers.PhaseMarker.phaseNameTag) )
						{
							inside_tagphaseName = true;
						}
						if (tr.Name.Equals(PhaseMarkers.PhaseMarker.markerStateTag) )
						{
							insidetagmarkerState = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.AveragingOnTag))
						{
							insideTagAveragingOn = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.NumTracesAveragedTag))
						{
							insideTagNumTracesAveraged = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.SynchThresholdTag))
						{
							insideTagSynchThreshold_perc = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.WindowSizeTag))
						{
							insideTagWindowSize_ms = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.XMinAxisTag))
						{
							insideTagXMinAxis = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.XMaxAxisTag))
						{
							insideTagXMaxAxis = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.YMinAxisTag))
						{
							insideTagYMinAxis = true;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.YMaxAxisTag))
						{
							insideTagYMaxAxis = true;
						}
					}

					if (tr.NodeType == XmlNodeType.EndElement)
					{
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.ChannelTag))
						{
							insideTagChannel = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.TraceDurationTag))
						{
							insideTagTraceDuration_ms = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.WhichToShowTag))
						{
							insideTagWhichToShow = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.YRangeTag))
						{
							insideTagYRange_uV = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.ShiftTag))
						{
							insideTagShift_ms = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.MeasureTag))
							insideTagMeasure = false;
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.MeasureNameTag))
						{
							insideTagMeasureName = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.MeasureTypeTag))
						{
							insideTagMeasureType = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.NumChannelsTag))
						{
							insideTagNumChannels = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.ShowStateTag))
						{
							insideTagShowState = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.YMaxStateTag))
						{
							insideTagYMaxState = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.YMinStateTag))
						{
							insideTagYMinState = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.CursorTableVisibleTag))
						{
							insideTagCursorTableVisible = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.ActiveChannelsTag))
						{
							insideTagActiveChannelExports = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.XCursorLabelsVisibleTag))
						{
							insideTagXCursorLabelsVisible = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.CursorTag))
						{
							insideTagCursor = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.AutoScaleMeasuresTag))
						{
							insideTagAutoScaleMeasures = false;
						}
						if (tr.Name.Equals(PhaseMarkers.PhaseMarker.phaseMarkerTag) )
						{
							insideTagphaseMarker = false;
						}
						if (tr.Name.Equals(PhaseMarkers.PhaseMarker.timeStamp_secsTag) )
						{
							insideTagtimeStamp_secs = false;
						}
						if (tr.Name.Equals(PhaseMarkers.PhaseMarker.blockNumberTag) )
						{
							insideTagblockNumber = false;
						}
						if (tr.Name.Equals(PhaseMarkers.PhaseMarker.traceNumberTag) )
						{
							inside_tagtraceNumber = false;
						}
						if (tr.Name.Equals(PhaseMarkers.PhaseMarker.phaseNameTag) )
						{
							inside_tagphaseName = false;
						}
						if (tr.Name.Equals(PhaseMarkers.PhaseMarker.markerStateTag) )
						{
							insidetagmarkerState = false;
						}

						if (tr.Name.Equals(ExtractSpikeMeasuresNode.AveragingOnTag))
						{
							insideTagAveragingOn = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.NumTracesAveragedTag))
						{
							insideTagNumTracesAveraged = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.SynchThresholdTag))
						{
							insideTagSynchThreshold_perc = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.WindowSizeTag))
						{
							insideTagWindowSize_ms = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.XMinAxisTag))
						{
							insideTagXMinAxis = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.XMaxAxisTag))
						{
							insideTagXMaxAxis = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.YMinAxisTag))
						{
							insideTagYMinAxis = false;
						}
						if (tr.Name.Equals(ExtractSpikeMeasuresNode.YMaxAxisTag))
						{
							insideTagYMaxAxis = false;
						}
						// Ends the read at the end of the node settings element, so the reader is
						// not advanced into the following part of the document.
						if (tr.Name.Equals(NodeSettingsTag))
						{
							return;
						}
					}

					if (tr.NodeType == XmlNodeType.Text)
					{
						// The stored value is one-based (see SaveToStream), so one is subtracted;
						// the Channel setter's range check is bypassed by writing the field
						// directly.
						if(insideTagChannel)
							channel = Convert.ToInt32(tr.Value)-1;
						if(insideTagTraceDuration_ms)
							traceDuration_ms = Convert.ToInt32(tr.Value);
						if(insideTagWhichToShow)
							whichToShow = Convert.ToInt32(tr.Value);
						if(insideTagYRange_uV)
							yRange_uV = Convert.ToDouble(tr.Value);
						if(insideTagShift_ms)
							shift_ms = Convert.ToDouble(tr.Value);
						if(insideTagCursorTableVisible)
							cursorTableVisible = Convert.ToBoolean(tr.Value);
						if(insideTagXCursorLabelsVisible)
							xCursorLabelsVisible = Convert.ToBoolean(tr.Value);
						if(insideTagAutoScaleMeasures)
							autoScaleMeasures = Convert.ToBoolean(tr.Value);
					
						if(insideTagAveragingOn)
							averagingOn = Convert.ToBoolean(tr.Value);
						if(insideTagNumTracesAveraged)
							numTracesAveraged = Convert.ToInt32(tr.Value);

						if(insideTagSynchThreshold_perc)
							synchThreshold_perc = Convert.ToInt32(tr.Value);
						if(insideTagWindowSize_ms)
							windowSize_ms = Convert.ToInt32(tr.Value);
                        
						// Only the axis limits are guarded, so a bad axis value is logged and the
						// read continues with the default kept, while bad values in the tags above
						// throw out of the method.
						try
						{
							if(insideTagXMinAxis)
								xMinAxis = Convert.ToDouble(tr.Value);
							if(insideTagXMaxAxis)
								xMaxAxis = Convert.ToDouble(tr.Value);
							if(insideTagYMinAxis)
								yMinAxis = Convert.ToDouble(tr.Value);
							if(insideTagYMaxAxis)
								yMaxAxis = Convert.ToDouble(tr.Value);
						}
						catch(Exception ex)
						{
							PDebug.Tag("Failed to initialize axes of raw data chart: " + ex.Message);
						}

						// Splits on single spaces, so two spaces in a row give an empty token that
						// Convert.ToBoolean rejects with an exception. Extra tokens beyond the
						// array length are parsed and then ignored; if there are fewer tokens, the
						// remaining flags keep their current values.
						if(insideTagActiveChannelExports)
						{
							int activeChannelIndex = 0;
							string []activeChannelStates = tr.Value.Split(' ');
							foreach(string state in activeChannelStates)
							{
								bool activeState = Convert.ToBoolean(state);
								if(activeChannelIndex<this.activeChannelExports.Length)
									this.activeChannelExports[activeChannelIndex] = activeState;
								activeChannelIndex++;
							}
						}
						// All measure child tags sit inside MeasureTag, so their text is passed on
						// together with the current child-tag flags and the partly read measure
						// values.
						if (insideTagMeasure)
						{
							ReadMeasure(tr, ref measureName, ref measureType, ref numChannels, ref showState, ref cursorIndex, ref yMax, ref yMin,
								insideTagMeasureName, insideTagMeasureType, insideTagNumChannels, insideTagShowState, insideTagCursor, insideTagYMaxState, insideTagYMinState);
						}
						// The && stops protocol from being dereferenced unless a phase marker
						// element is open; markers are read only when the protocol's file format
						// string matches this value, and are otherwise skipped.
						if(insideTagphaseMarker && this.protocol.settings.WorkflowFileFormatInFile == "20071202")//PROTOCOL2007_12_02
						{
							if(AllCleared)
							{
								this.phaseMarkers.DeleteAllMarkers();
								AllCleared=false;
							}
							if(insideTagtimeStamp_secs)
							{
								timeStamp_secs_= Convert.ToDouble(tr.Value);
							}
							if(insideTagblockNumber)
							{
								blockNumber_= Convert.ToInt32(tr.Value);
							}
							if(inside_tagtraceNumber)
							{
								traceNumber_ = Convert.ToInt32(tr.Value);
							}
							if(inside_tagphaseName)
							{
								phaseName = tr.Value;
								PDebug.Tag(phaseName);
							}
							if(insidetagmarkerState)
							{
								// Values not in this list leave markerState unchanged, so the
								// marker cannot be completed until a recognised state is read.
								switch(tr.Value)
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

							// The state gates completion but is not passed to the PhaseMarker
							// constructor. The trace number is not required here and is not reset
							// below, so a marker without its own trace tag gets the previous
							// marker's trace number, or -1 for the first.
							if (timeStamp_secs_ >= 0 && blockNumber_ >= 0 && phaseName != null && markerState != PhaseMarkerState.NotSet)
							{
								this.phaseMarkers.Append(new PhaseMarkers.PhaseMarker(timeStamp_secs_, blockNumber_, traceNumber_, phaseName));
								timeStamp_secs_ = -1;
								blockNumber_ = -1;
								phaseName = null;
								markerState = PhaseMarkerState.NotSet;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills the ref values from the one child tag whose flag is set. It adds a Measure to
		/// myMeasures once name, type and channel count are known and the show-state text is being
		/// read. Cursor text always goes to the last measure added, so cursor elements must follow
		/// their measure's show-state element.
		/// </summary>
		private void ReadMeasure(XmlTextReader tr, 
			ref string measureName, 
			ref EPMeasures.MeasureTypes measureType, 
			ref int numChannels,
			ref bool showState,
			ref int cursorIndex,
			ref double yMax, 
			ref double yMin,
			Boolean insideTagMeasureName,
			Boolean insideTagMeasureType,
			Boolean insideTagNumChannels,
			Boolean insideTagShowState,
			Boolean insideTagCursor,
			Boolean insideTagYMaxState,
			Boolean insideTagYMinState)
		{
			if(insideTagMeasureName)
			{
				measureName = tr.Value;
			}
			if(insideTagMeasureType)
			{
				// The text is turned into a measure type by EPMeasures.ToEPMeasure; a result of
				// None keeps the measure from being completed below.
				measureType = EPMeasures.ToEPMeasure(tr.Value);
			}
			if(insideTagNumChannels)
			{
				numChannels = Convert.ToInt32(tr.Value);
			}
			if(insideTagShowState)
			{
				showState = Convert.ToBoolean(tr.Value);
			}
			// A Y limit that fails to parse is logged and marks that limit as missing, so the
			// measure falls back to NaN limits instead of stopping the read.
			if(insideTagYMaxState)
			{
				try
				{
					yMax = Convert.ToDouble(tr.Value);
					haveYMaxFlag = true;
				}
				catch(Exception ex)
				{
					PDebug.Tag(this, ex.Message);
					haveYMaxFlag = false;
				}
			}
			if(insideTagYMinState)
			{
				try
				{
					yMin = Convert.ToDouble(tr.Value);
					haveYMinFlag = true;
				}
				catch(Exception ex)
				{
					PDebug.Tag(this, ex.Message);
					haveYMinFlag = false;
				}
			}

			// measure_show_state is written after measure_num_channels: the measure is complete at its text
			if (measureName!=null && measureType!=EPMeasures.MeasureTypes.None && numChannels>=0 && insideTagShowState)
			{
				// Both limits must have been read before the show state for them to be used; if
				// either is missing, both are passed as NaN.
				if(haveYMaxFlag && haveYMinFlag)
					this.myMeasures.AddMeasure(new Measure(measureName, measureType, numChannels, showState, yMax, yMin));
				else
					this.myMeasures.AddMeasure(new Measure(measureName, measureType, numChannels, showState, double.NaN, double.NaN));

				// Resetting these lets the next measure's tags start fresh; cursorIndex goes back
				// to 0 so that the new measure's cursor lines are numbered from its first X
				// cursor.
				measureName = null;
				measureType = EPMeasures.MeasureTypes.None;
				numChannels = -1;
				showState = false;
				cursorIndex = 0;
				haveYMaxFlag = false;
				haveYMinFlag = false;
			}

			// Each cursor text node is one space-separated list of numbers, and each number goes
			// to the position in the list that it holds. With NumXCursors of 2, the first two
			// cursor nodes of a measure set X cursors 1 and 2, and every later node sets Y cursor
			// 1.
			if(insideTagCursor)
			{
				int measureNum = this.myMeasures.NumMeasures-1;
				int i=0;
				String[] pointsInString = tr.Value.Split(' ');
				int measureNumXCursors = this.myMeasures.GetMeasure_ref(measureNum).NumXCursors;
				foreach(String x in pointsInString)
				{
					// Each token is parsed separately, so a badly formatted number throws partway
					// through, after the earlier positions of this line have already been set.
					double point = Convert.ToDouble(x);
					if(cursorIndex<measureNumXCursors)
					{
						this.myMeasures.GetMeasure_ref(measureNum).SetXCursor(i, cursorIndex+1, point);
					}
					else
					{
						this.myMeasures.GetMeasure_ref(measureNum).SetYCursor(i, 1, point);
					}
					i++;
				}
				// Counts cursor lines within the current measure and decides whether the next line
				// is an X or a Y cursor.
				cursorIndex++;
			}
		}

	}
}
