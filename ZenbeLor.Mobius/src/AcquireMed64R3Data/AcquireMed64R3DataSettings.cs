/*
 * Holds the configuration of a 64-channel acquisition node and its stimulation sequence, and saves
 * it to and loads it from XML. The constructor builds default values: every channel active and a
 * two-stimulator pulse pattern in step 0. Clone copies each field into a fresh instance.
 * SaveToStream writes one child element per setting inside a node_settings element. ReadFromXml
 * walks the reader with a flag per tag, assigns the text found while a flag is set, and hands the
 * stimulation element to stimulationSettings. Derived properties turn the hour/minute/second
 * fields into milliseconds and a block count.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Xml;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.String;

namespace ZenbeLor.Mobius.AcquireMed64R3Data
{
	/// <summary>
	/// Stores the settings.
	/// </summary>
	public class AcquireMed64R3DataSettings : BaseNodeSettings
	{
		/// <summary>
		/// Sizes activeChannels when the constructor runs and is the length passed when
		/// active_channels is parsed in ReadFromXml; changing it later does not resize the existing
		/// array.
		/// </summary>
		private int numChannels = 64;

		// file settings
		private string filenameModifier = string.Empty;
		private bool enableStorageAcquireNode = false;

		// daq settings
		private int gain = 1;
		private double lowCutFilter_Hz = 1.0;
		private double highCutFilter_Hz = 10000.0;
		/// <summary>
		/// Stored in microvolts and saved under daq_voltage_range_uV; DaqVoltageRange_V derives its
		/// value from this field.
		/// </summary>
		private double electrodeVoltageRange_uV = 23041.47;

        // active channels settings
		private bool[] activeChannels;

		// acquisition settings
		private double durationSeconds = 0.5;
		/// <summary>
		/// Hours, minutes and fractional seconds together give DurationTotalMilliseconds; the
		/// defaults 0 h, 0 m, 0.5 s give 500 ms.
		/// </summary>
		private int durationHours = 0;
		private int durationMinutes = 0;
		private int numTraces = 1;

		// the parameters to decide if every trace is to be followed by an interval
		private double intervalEverySeconds = 1.0;
		private int intervalEveryHours = 0;
		private int intervalEveryMinutes = 0;
		/// <summary>
		/// Clone copies this flag, but SaveToStream does not write it and ReadFromXml does not read
		/// it, so a loaded instance keeps the constructor's false.
		/// </summary>
		private bool doingInterval = false;

        // test platform hardware capabilities -- loop back DA_0 to AD_0
        private bool loopBack = false;
		// MED64
		private bool preAmpGain = true;

		private bool mobiusHeartBeat = false;


		// pacing data
		public StimulationSettings stimulationSettings;

		// A constructor
		public AcquireMed64R3DataSettings()
		    : base()
		{
			// InitializeDefaultValues runs right after and indexes step 0 and stimulators 0 and 1,
			// so those must exist in the settings built here.
			stimulationSettings = new StimulationSettings(64, 8, 4, 2);
			InitializeDefaultValues(stimulationSettings);
		}


        /// <summary>
        /// Fills the defaults on the stimulation object it is given and on this instance's channel
        /// mask, which it allocates with numChannels entries.
        /// </summary>
        private void InitializeDefaultValues(StimulationSettings stimulation)
        {
            // sets default parameters for stimulator
            // by default set all channels to acquisition only

            activeChannels = new bool[numChannels];

            for (int i = 0; i < numChannels; i++)
            {
                activeChannels[i] = true;
            }

            // create a stim sequence that is clearly visible
            // dummy stim step parameters

            // stimulator 0
            stimulation.GetStimStep_ref(0).GetStimulator_ref(0).AddSegment(
                new WaveSegment(WaveSegment.SegmentType.Const, 49, 0));
            // Each stimulator gets a Const segment of 49, a Pulse segment of 2 at -1.0, then
            // another Const segment of 49, in that order.
            stimulation.GetStimStep_ref(0).GetStimulator_ref(0).AddSegment(
                new WaveSegment(WaveSegment.SegmentType.Pulse, 2, -1.0));
            stimulation.GetStimStep_ref(0).GetStimulator_ref(0).AddSegment(
                new WaveSegment(WaveSegment.SegmentType.Const, 49, 0));

            // stimulator 1
            stimulation.GetStimStep_ref(0).GetStimulator_ref(1).AddSegment(
                new WaveSegment(WaveSegment.SegmentType.Const, 49, 0));
            stimulation.GetStimStep_ref(0).GetStimulator_ref(1).AddSegment(
                new WaveSegment(WaveSegment.SegmentType.Pulse, 2, -1.0));
            stimulation.GetStimStep_ref(0).GetStimulator_ref(1).AddSegment(
                new WaveSegment(WaveSegment.SegmentType.Const, 49, 0));

            // Turn on this stimulation sequence
            stimulation.GetStimStep_ref(0).GetStimulator_ref(0).Enabled = true;
            // Only stimulator 0 is enabled; stimulator 1 gets the same segments but keeps whatever
            // Enabled value StimulationSettings gave it.
            stimulation.GetStimStep_ref(0).Enabled = true; // only one StimStep available in acquisition node
        }


		/// <summary>
		/// The new instance first runs the constructor, which builds defaults; every field below
		/// then overwrites them, so a field added to the class must also be copied here or the copy
		/// will hold its default.
		/// </summary>
		public override object Clone()
		{
			AcquireMed64R3DataSettings s = new AcquireMed64R3DataSettings();		
			s.numChannels = numChannels;
            // Cloned rather than shared, so editing the copy's stimulation does not change the
            // original.
            s.stimulationSettings = (StimulationSettings)stimulationSettings.Clone();
            s.filenameModifier = filenameModifier;
            s.enableStorageAcquireNode = enableStorageAcquireNode;

			s.gain = gain;
			s.lowCutFilter_Hz = lowCutFilter_Hz;
			s.highCutFilter_Hz = highCutFilter_Hz;
			s.electrodeVoltageRange_uV = electrodeVoltageRange_uV;
			// Copying the bool array gives the clone its own mask; sharing the reference would let
			// one instance's channel changes show up in the other.
			s.activeChannels = (bool[])activeChannels.Clone();
			
			s.durationHours = durationHours;
			s.durationMinutes = durationMinutes;
			s.durationSeconds = durationSeconds;
			s.numTraces = numTraces;

			s.intervalEveryHours = intervalEveryHours;
			s.intervalEveryMinutes = intervalEveryMinutes;
			s.intervalEverySeconds = intervalEverySeconds;
			s.doingInterval = doingInterval;

            s.loopBack = loopBack;
			s.preAmpGain = preAmpGain;
			s.mobiusHeartBeat = mobiusHeartBeat;
			return s;
		}

		// read/write settings
		#region Properties
		public int NumChannels
		{
			get
			{
				return this.numChannels;
			}
			// Only stores the number; the activeChannels array keeps its length until ReadFromXml
			// replaces it.
			set
			{
				this.numChannels = value;
			}
		}

		public bool PreAmpGain
		{
			get
			{
				return this.preAmpGain;
			}
			set
			{
				this.preAmpGain = value;
			}
		}
	
        public bool LoopBack
        {
            get
            {
                return this.loopBack;
            }
            set
            {
                this.loopBack = value;
            }
        } // test platform

		public bool MobiusHeartBeat
		{
			get
			{
				return this.mobiusHeartBeat;
			}
			set
			{
				this.mobiusHeartBeat = value;
			}
		}

		public bool DoingInterval
		{
			get
			{
				return this.doingInterval;
			}
			set
			{
				this.doingInterval = value;
			}
		}

		public bool EnableStorageAcquireNode
		{
			get
			{
				return this.enableStorageAcquireNode;
			}
			set
			{
				this.enableStorageAcquireNode = value;
			}
		}

		public string FilenameModifier
		{
			get
			{
				return this.filenameModifier;
			}
			set
			{
				this.filenameModifier = value;
			}
		}

		public double HighCutFilter_Hz
		{
			get
			{
				return this.highCutFilter_Hz;
			}
			set
			{
				this.highCutFilter_Hz = value;
			}
		}

		public double LowCutFilter_Hz
		{
			get
			{
				return this.lowCutFilter_Hz;
			}
			set
			{
				this.lowCutFilter_Hz = value;
			}
		}

		// settings
		public double ElectrodeVoltageRange_uV
		{
			get
			{
				return this.electrodeVoltageRange_uV;
			}
			set
			{
				this.electrodeVoltageRange_uV = value;
			}
		}

		public int Gain
		{
			get
			{
				return this.gain;
			}
			set
			{
				this.gain = value;
			}
		}

		/// <summary>
		/// The getter returns a copy, so changing the returned array does not alter this instance.
		/// The setter copies the values into the existing array and ignores null; a shorter array
		/// leaves the remaining entries unchanged, and a longer one makes CopyTo throw
		/// ArgumentException.
		/// </summary>
		public bool[] ActiveChannels_cpy
		{
			get
			{
				if (activeChannels != null)
				{
					return (bool[])activeChannels.Clone();
				}
				return null;
			}
			set
			{
				if (value != null)
				{
					value.CopyTo(activeChannels, 0);
				}
			}
		}

		// acquisition settings
		public int DurationHours
		{
			get
			{
				return this.durationHours;
			}
			set
			{
				this.durationHours = value;
			}
		}

		public int DurationMinutes
		{
			get
			{
				return this.durationMinutes;
			}
			set
			{
				this.durationMinutes = value;
			}
		}

		public double DurationSeconds
		{
			get
			{
				return durationSeconds;
			}
			set
			{
				this.durationSeconds = value;
			}
		}
		
		public int NumTraces
		{
			get
			{
				return this.numTraces;
			}
			set
			{
				this.numTraces = value;
			}
		}


		// interval between traces acquisition settings
		public int IntervalEveryHours
		{
			get
			{
				return this.intervalEveryHours;
			}
			set
			{
				this.intervalEveryHours = value;
			}
		}

		public int IntervalEveryMinutes
		{
			get
			{
				return this.intervalEveryMinutes;
			}
			set
			{
				this.intervalEveryMinutes = value;
			}
		}

		public double IntervalEverySeconds
		{
			get
			{
				return this.intervalEverySeconds;
			}
			set
			{
				this.intervalEverySeconds = value;
			}
		}


		public double DaqVoltageRange_V
		{
			get
			{
				// Multiplies by 1000 and divides by one million, so the default 23041.47 gives
				// 23.04147.
				return electrodeVoltageRange_uV*1000/(1000*1000);
			}
		}

		// Durations
		public double DurationTotalMilliseconds
		{
			get
			{
				TimeSpan ts;
				// Keeps only whole milliseconds of the fractional part: 1.25 s gives 1 whole
				// second and ms = 250; any fraction below a millisecond is dropped.
				int ms = (int)(1000*(this.durationSeconds-(int)this.durationSeconds));
				// The TimeSpan constructor carries oversized parts over, so 90 minutes counts as 1
				// h 30 m; with 0 h, 1 m, 1.25 s the result is 61250 ms.
				ts = new TimeSpan
				(0,
				this.durationHours,
				this.durationMinutes,
				(int)this.durationSeconds,
				ms);

				return ts.TotalMilliseconds;
			}
		}

		public double IntervalTotalMilliseconds
		{
			get
			{
				TimeSpan ts;
				// Same split as DurationTotalMilliseconds; the default 1.0 s gives 0 ms and 1
				// whole second, so 1000 ms in total.
				int ms = (int)(1000*(this.intervalEverySeconds-(int)this.intervalEverySeconds));
				ts = new TimeSpan
				(0,
				this.intervalEveryHours,
				this.intervalEveryMinutes,
				(int)this.intervalEverySeconds,
				ms);

				return ts.TotalMilliseconds;
			}
		}

		public int NumBlocksPerTrace
		{
			get
			{
				// Rounds up to whole 500 ms blocks: 500 ms gives 1, 1200 ms gives 3 (2.4 rounded
				// up), and 0 ms gives 0.
				return (int)Math.Ceiling(DurationTotalMilliseconds/500.0);
			}
		}
		#endregion

		// Read/Write
		public override void	SaveToStream(StreamWriter sw)
		{
			// Tag names written here must match the strings ReadFromXml compares against, or the
			// value is silently skipped on load. Doubles use the invariant culture so the
			// invariant parsing in ReadFromXml reads them back. Ints and bools use the current
			// culture.
			sw.WriteLine("            <node_settings>");
				const string filenameTag = "filename";
				// The filename modifier is free text, so characters such as < and & are escaped to
				// keep the element well-formed.
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", filenameTag, SecurityElement.Escape(filenameModifier)));

				const string lowCutFilterTag = "low_cut_filter_Hz";	
				sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "                <{0}>{1}</{0}>", lowCutFilterTag, lowCutFilter_Hz));

				const string highCutFilterTag = "high_cut_filter_Hz";	
				sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "                <{0}>{1}</{0}>", highCutFilterTag, this.highCutFilter_Hz));

				const string daqvoltageRangeTag = "daq_voltage_range_uV";
				sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "                <{0}>{1}</{0}>", daqvoltageRangeTag, electrodeVoltageRange_uV));
				
				const string gainTag = "gain";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", gainTag, gain));

				const string activeChannelsTag = "active_channels";
				// The mask is written through StringDefinedBoolArray and read back with its
				// StringToArray, so both ends must use that helper.
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", activeChannelsTag, StringDefinedBoolArray.ArrayToString(activeChannels)));

				const string durationHoursTag = "duration_h";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", durationHoursTag, durationHours));
			
				const string durationMinutesTag = "duration_m";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", durationMinutesTag, durationMinutes));

				const string durationSecondsTag = "duration_s";
				sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "                <{0}>{1}</{0}>", durationSecondsTag, durationSeconds));

				const string traceCountTag = "acq_repetitions";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", traceCountTag, numTraces));

				const string intervalEveryHoursTag = "interval_every_h";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", intervalEveryHoursTag, intervalEveryHours));
			
				const string intervalEveryMinutesTag = "interval_every_m";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", intervalEveryMinutesTag, intervalEveryMinutes));

				const string intervalEverySecondsTag = "interval_every_s";
				sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "                <{0}>{1}</{0}>", intervalEverySecondsTag, intervalEverySeconds));

				const string enableStorageAcquireNodeTag = "enable_acquire_storage";
				// bool formats as True or False, which Convert.ToBoolean in ReadFromXml accepts.
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", enableStorageAcquireNodeTag, enableStorageAcquireNode));

				const string preAmpGainTag = "preAmpGain";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", preAmpGainTag, preAmpGain));
                
                // test platform: loop back to assess hw capabilities
                const string loopBackTag = "loopBack";
                sw.WriteLine(String.Format("                <{0}>{1}</{0}>", loopBackTag, loopBack));

				const string mobiusHeartBeatTag = "mobiusHeartBeat";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", mobiusHeartBeatTag, mobiusHeartBeat));
            
				// The stimulation block is nested inside node_settings, after the flat settings;
				// ReadFromXml finds it by the stimulation element name.
				this.stimulationSettings.SaveToStream(sw);
			sw.WriteLine("            </node_settings>");
		}
		

		/// <summary>
		/// Expects the reader to be inside node_settings and returns once its end tag is read, or
		/// when the stream ends. A setting whose element is absent, or has no text, keeps its
		/// current value. Unknown elements are ignored. When a value fails to parse, the exception
		/// leaves ReadFromXml, and fields assigned before that point stay changed.
		/// </summary>
		public override void ReadFromXml(XmlTextReader tr)
		{
			bool retr_filename = false;
			bool retr_lowCutFilter = false;
			bool retr_highCutFilter = false;
			bool retr_voltageRange = false;
			bool retr_gain = false;
			bool retr_activeChannels = false;
			bool retr_durationHours = default(bool);
			bool retr_durationMinutes = default(bool);
			bool retr_durationSeconds = default(bool);
			bool retr_traceCount = default(bool);

			bool retr_intervalEveryHours = default(bool);
			bool retr_intervalEveryMinutes = default(bool);
			bool retr_intervalEverySeconds = default(bool);
			bool retr_enableStorageTag = false;	

			bool retr_preAmpGain = false;
            
            // test platform
            bool retr_loopBack = false;
			bool retr_mobiusHeartBeatTag = false;		

			while (tr.Read())
			{
				// Only start tags, end tags and text matter; whitespace, comments and other node
				// types fall through.
				if ( tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text )
				{
					// element tag
					if (tr.NodeType == XmlNodeType.Element)
					{
						if (tr.Name == "filename")
						{
							retr_filename = true;
						}
						else if (tr.Name == "low_cut_filter_Hz")
						{
							retr_lowCutFilter = true;
						}
						else if (tr.Name == "high_cut_filter_Hz")
						{
							retr_highCutFilter = true;
						}
						else if (tr.Name == "daq_voltage_range_uV")
						{
							retr_voltageRange = true;
						}
						else if (tr.Name == "gain")
						{
							retr_gain = true;
						}
						else if (tr.Name == "active_channels")
						{
							retr_activeChannels = true;
						}
						else if (tr.Name == "duration_h")
						{
							retr_durationHours = true;
						}
						else if (tr.Name == "duration_m")
						{
							retr_durationMinutes = true;
						}
						else if (tr.Name == "duration_s")
						{
							retr_durationSeconds = true;
						}
						else if (tr.Name == "acq_repetitions")
						{
							retr_traceCount = true;
						}
						else if (tr.Name == "interval_every_h")
						{
							retr_intervalEveryHours = true;
						}
						else if (tr.Name == "interval_every_m")
						{
							retr_intervalEveryMinutes = true;
						}
						else if (tr.Name == "interval_every_s")
						{
							retr_intervalEverySeconds = true;
						}
						else if (tr.Name == "enable_acquire_storage")
						{
							retr_enableStorageTag = true;
						}
						else if (tr.Name == "preAmpGain")
						{
							retr_preAmpGain = true;
						}
                        else if (tr.Name == "loopBack")
                        {
                            retr_loopBack = true;
                        }
						else if (tr.Name == "mobiusHeartBeat")
						{
							retr_mobiusHeartBeatTag = true;
						}
						else if (tr.Name == "stimulation")
						{
							// Passes the same reader, so the stimulation reader reads from the
							// current position; this loop then continues from whatever node it
							// leaves the reader on.
							this.stimulationSettings.ReadFromXml(tr);
						}
					}
					else if (tr.NodeType == XmlNodeType.EndElement)
					{
						if (tr.Name == "filename")
						{
							retr_filename = false;
						}
						else if (tr.Name == "low_cut_filter_Hz")
						{
							retr_lowCutFilter = false;
						}
						else if (tr.Name == "high_cut_filter_Hz")
						{
							retr_highCutFilter = false;
						}
						else if (tr.Name == "daq_voltage_range_uV")
						{
							retr_voltageRange = false;
						}
						else if (tr.Name == "gain")
						{
							retr_gain = false;
						}
						else if (tr.Name == "active_channels")
						{
							retr_activeChannels = false;
						}
						else if (tr.Name == "duration_h")
						{
							retr_durationHours = false;
						}
						else if (tr.Name == "duration_m")
						{
							retr_durationMinutes = false;
						}
						else if (tr.Name == "duration_s")
						{
							retr_durationSeconds = false;
						}
						else if (tr.Name == "acq_repetitions")
						{
							retr_traceCount = false;
						}
						else if (tr.Name == "interval_every_h")
						{
							retr_intervalEveryHours = false;
						}
						else if (tr.Name == "interval_every_m")
						{
							retr_intervalEveryMinutes = false;
						}
						else if (tr.Name == "interval_every_s")
						{
							retr_intervalEverySeconds = false;
						}
						else if (tr.Name == "enable_acquire_storage")
						{
							retr_enableStorageTag = false;
						}
						else if (tr.Name == "preAmpGain")
						{
							retr_preAmpGain = false;
						}
                        else if (tr.Name == "loopBack")
                        {
                            retr_loopBack = false;
                        }
						else if (tr.Name == "mobiusHeartBeat")
						{
							retr_mobiusHeartBeatTag = false;
						}
						else if (tr.Name == "node_settings")
						{
							// Stops at the closing tag so that any nodes after node_settings stay
							// unread for the caller.
							break;
						}
					}
					// Text
					else if (tr.NodeType == XmlNodeType.Text)
					{
						// Every flag is tested rather than else-if, but only one tag is open at a
						// time in the layout SaveToStream writes, so each text node sets a single
						// field.
						if (retr_filename)
						{
							filenameModifier = tr.Value;
						}

						if (retr_lowCutFilter)
						{
							// Doubles parse with the invariant culture, matching how SaveToStream
							// formats them; text that is not a number throws FormatException.
							lowCutFilter_Hz = Convert.ToDouble(tr.Value, CultureInfo.InvariantCulture);
						}

						if (retr_highCutFilter)
						{
							highCutFilter_Hz = Convert.ToDouble(tr.Value, CultureInfo.InvariantCulture);
						}

						if (retr_voltageRange)
						{
							electrodeVoltageRange_uV = Convert.ToDouble(tr.Value, CultureInfo.InvariantCulture);
						}

						if (retr_gain)
						{
							// Integers parse with the current culture, as SaveToStream formats
							// them.
							gain = Convert.ToInt32(tr.Value);
						}

						if (retr_activeChannels)
						{
							// Replaces the array with one parsed using the current numChannels, so
							// NumChannels must be set before loading.
							activeChannels = StringDefinedBoolArray.StringToArray(tr.Value, this.numChannels);
						}

						if (retr_durationHours)
						{
							durationHours = Convert.ToInt32(tr.Value);
						}
						if (retr_durationMinutes)
						{
							durationMinutes = Convert.ToInt32(tr.Value);
						}
						if (retr_durationSeconds)
						{
							durationSeconds = Convert.ToDouble(tr.Value, CultureInfo.InvariantCulture);
						}
						if (retr_traceCount)
						{
							numTraces = Convert.ToInt32(tr.Value);
						}

						if (retr_intervalEveryHours)
						{
							intervalEveryHours = Convert.ToInt32(tr.Value);
						}
						if (retr_intervalEveryMinutes)
						{
							intervalEveryMinutes = Convert.ToInt32(tr.Value);
						}
						if (retr_intervalEverySeconds)
						{
							intervalEverySeconds = Convert.ToDouble(tr.Value, CultureInfo.InvariantCulture);
						}
						if (retr_enableStorageTag)
						{
							// Convert.ToBoolean takes True or False in any letter case and throws
							// FormatException on other text.
							enableStorageAcquireNode = Convert.ToBoolean(tr.Value);
						}
						if (retr_preAmpGain)
						{
							preAmpGain = Convert.ToBoolean(tr.Value);
						}
                        if (retr_loopBack)
                        {
                            loopBack = Convert.ToBoolean(tr.Value);
                        }
						if (retr_mobiusHeartBeatTag)
						{
							mobiusHeartBeat = Convert.ToBoolean(tr.Value);
						}
					}
				}
			}
		}
	} // end class AcquireMed64R3DataSettings
}
