/*
 * Holds one node's recording settings for a 64-channel array and turns them into XML and back.
 * SaveToStream writes each field as an indented element inside node_settings. ReadFromXml walks an
 * XmlTextReader: each known start element raises a flag, the following text is assigned to the
 * matching field, and the end element lowers the flag, until node_settings closes. Derived
 * properties turn the separate hour, minute and second fields into milliseconds and a block count.
 * Clone and ActiveChannels_cpy hand out copies of the channel array, so callers do not share the
 * stored one.
 */
namespace ZenbeLor.Mobius.Logic
{
    using System;
    using System.IO;
    using System.Xml;

    using ZenbeLor.Tools.Diagnostics;
    using ZenbeLor.Tools.String;

    public class NoStimAcquireMed64R2DataSettings : BaseNodeSettings
    {
		/// <summary>
		/// Fixed channel count. It sizes the array in the constructor and tells
		/// StringDefinedBoolArray.StringToArray how many entries to build when reading.
		/// </summary>
		private const int nChannels = 64;

        // Settings
        private string filenameModifier = string.Empty; // e.g. "slice_3_"
        private int gain = 1; // Default 1, values 1,2,4,5,10,20,25,40,50,100,200,250,400,500,1000,2000
        private double lowCutFilter_Hz = 1; // default 1, values 0.2,1,20,80,160,250
        private double highCutFilter_Hz = 10000; // default 10000, values 5000,10000
        private double electrodeVoltageRange_uV = 5000; // default 5000, values 2500,5000
        /// <summary>
        /// The constructor creates it with 64 true entries, and ReadFromXml replaces it with
        /// whatever StringToArray returns for 64 channels.
        /// </summary>
        private bool[] activeChannels; // default all true
        /// <summary>
        /// May hold a fraction. The derived properties split it into whole seconds plus
        /// milliseconds, with the milliseconds truncated.
        /// </summary>
        private double durationSeconds = 0.5; // of each trace
        /// <summary>
        /// Saved and read under the tag acq_repetitions.
        /// </summary>
        private int numTraces = 1; // how many traces to collect
        private double intervalEverySeconds = 1;
        /// <summary>
        /// Its own SaveToStream output is nested inside node_settings, and its ReadFromXml is
        /// called when a stimulation element is met.
        /// </summary>
        public StimulationSettings stimulation = new StimulationSettings();
        /// <summary>
        /// Saved and read under the tag enable_acquire_storage.
        /// </summary>
        private bool enableStorageAcquireNode;

        private bool preAmpGain = true; // default true

        /// <summary>
        /// Setting for new gain multiplier on preamp and Data Acq Card
        /// </summary>
        public bool PreAmpGain
        {
            get { return preAmpGain; }
            set { preAmpGain = value; }
        }

        /// <summary>
        /// Saved and read as the loopBack element; nothing else in this class uses it.
        /// </summary>
        private bool loopBack;

        public bool LoopBack
        {
            get { return loopBack; }
            set { loopBack = value; }
        }

        /// <summary>
        /// Combined with durationSeconds by DurationTotalMilliseconds. There is no range check, and
        /// values past 59 still add up correctly because TimeSpan sums the parts.
        /// </summary>
        private int durationHours; // duration of each trace
        private int durationMinutes; // ditto
        /// <summary>
        /// Combined with intervalEverySeconds by IntervalTotalMilliseconds, with the same lack of
        /// range checks as the duration fields.
        /// </summary>
        private int intervalEveryHours;
        private int intervalEveryMinutes;

        /// <summary>
        /// SaveToStream does not write this and ReadFromXml does not read it, so it lives only in
        /// memory.
        /// </summary>
        private bool doingInterval;

        public bool DoingInterval
        {
            get { return doingInterval; }
            set { doingInterval = value; }
        }
        

        /// <summary>
        /// Turns every channel on, so a fresh instance, or XML with no active_channels element,
        /// means all 64 channels are active.
        /// </summary>
        public NoStimAcquireMed64R2DataSettings()
        {
            activeChannels = new bool[nChannels];
            for (int i = 0; i < nChannels; ++i)
                activeChannels[i] = true;
        }

        #region Properties

        public bool EnableStorageAcquireNode
        {
            get { return enableStorageAcquireNode; }
            set { enableStorageAcquireNode = value; }
        }

		public string FilenameModifier
		{
			get { return filenameModifier; }
			set { filenameModifier = value; }
		}

        public double HighCutFilter_Hz
		{
            get { return highCutFilter_Hz; }
            set { highCutFilter_Hz = value; }
        }

        public double LowCutFilter_Hz
        {
            get { return lowCutFilter_Hz; }
            set { lowCutFilter_Hz = value; }
        }

        public double ElectrodeVoltageRange_uV
        {
            get { return electrodeVoltageRange_uV; }
            set { electrodeVoltageRange_uV = value; }
        }

        public int Gain
        {
            get { return gain; }
            set { gain = value; }
        }

        /// <summary>
        /// The getter returns a new copy, so editing it does not change the settings. The setter
        /// copies into the existing array: a shorter array overwrites only the leading entries, a
        /// longer one makes CopyTo throw ArgumentException, and null is ignored.
        /// </summary>
        public bool[] ActiveChannels_cpy
        {
            get
            {
                if (activeChannels != null)
                    return (bool[])(activeChannels.Clone()); // Clone does shallow copy, fine for bool's
                else
                    return null;
            }
            set { if (value != null) value.CopyTo(activeChannels, 0); }
        }

        public int DurationHours
        {
            get { return durationHours; }
            set { durationHours = value; }
        }

        public int DurationMinutes
        {
            get { return durationMinutes; }
            set { durationMinutes = value; }
        }

        public double DurationSeconds
        {
            get { return durationSeconds; }
            set { durationSeconds = value; }
        }

        public int NumTraces
        {
            get { return numTraces; }
            set { numTraces = value; }
        }

        public int IntervalEveryHours
        {
            get { return intervalEveryHours; }
            set { intervalEveryHours = value; }
        }

        public int IntervalEveryMinutes
        {
            get { return intervalEveryMinutes; }
            set { intervalEveryMinutes = value; }
        }

        public double IntervalEverySeconds
        {
            get { return intervalEverySeconds; }
            set { intervalEverySeconds = value; }
        }

        public double DaqVoltageRange_V
        {
            get
            {
                // Multiplies by 1e3 and then divides by 1e6, a net division by 1000. The default
                // 5000 gives 5, and 2500 gives 2.5.
                return (ElectrodeVoltageRange_uV * 1e3) / (1e6);
            }
        }

        public double DurationTotalMilliseconds
        {
            get
            {
                // Takes the fractional part of the seconds as milliseconds, truncated toward zero.
                // For example, 2.5 s gives 500 and 0.0004 s gives 0.
                int milli = (int)(1000 * (durationSeconds - (int)durationSeconds));
                TimeSpan ts = new TimeSpan(
                    0, // days
                    durationHours,
                    durationMinutes,
                    (int)durationSeconds, // Int casting truncates
                    milli);
                // Example: 0 h, 1 min, 2.5 s gives TimeSpan(0, 0, 1, 2, 500), which is 62500 ms.
                // The default 0.5 s alone gives 500 ms.
                return ts.TotalMilliseconds;
            }
        }

        public double IntervalTotalMilliseconds
        {
            get
            {
                // Same split as DurationTotalMilliseconds, applied to the interval fields. The
                // default 1 s with zero hours and minutes gives 1000 ms.
                int milli =
                    (int)(1000 * (intervalEverySeconds - (int)intervalEverySeconds));
                TimeSpan ts = new TimeSpan(
                    0, // days
                    intervalEveryHours,
                    intervalEveryMinutes,
                    (int)intervalEverySeconds, // Int casting truncates
                    milli);

                return ts.TotalMilliseconds;
            }
        }

        public int NumBlocksPerTrace // only applicable to Med64Data
        {
            get
            {
                // Rounds up to whole 500 ms blocks. The default 500 ms gives 1, 1200 ms gives 2.4
                // and so 3, and a zero duration gives 0.
                return (int)Math.Ceiling(DurationTotalMilliseconds / 500.0);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a new instance and copies every field that SaveToStream writes. The channel array
        /// gets its own copy and stimulation goes through its own Clone, so the new object does not
        /// hold this object's array.
        /// </summary>
        public override object Clone()
        {
            NoStimAcquireMed64R2DataSettings bns = new NoStimAcquireMed64R2DataSettings();
            bns.filenameModifier = filenameModifier;
            bns.gain = gain;
            bns.lowCutFilter_Hz = lowCutFilter_Hz;
            bns.highCutFilter_Hz = highCutFilter_Hz;
            bns.electrodeVoltageRange_uV = electrodeVoltageRange_uV;
            bns.activeChannels = (bool[])activeChannels.Clone();
            bns.durationHours = durationHours;
            bns.durationMinutes = durationMinutes;
            bns.durationSeconds = durationSeconds;
            bns.numTraces = numTraces;
            bns.intervalEveryHours = intervalEveryHours;
            bns.intervalEveryMinutes = intervalEveryMinutes;
            bns.intervalEverySeconds = intervalEverySeconds;
            bns.stimulation = (StimulationSettings)stimulation.Clone();
            bns.enableStorageAcquireNode = enableStorageAcquireNode;
            bns.preAmpGain = preAmpGain;
            bns.loopBack = loopBack;
            return bns;
        }

        /// <summary>
        /// Writes one line per setting with fixed leading spaces. The element names must match
        /// exactly those ReadFromXml looks for; renaming a tag here alone loses that setting on
        /// load. Values use their default ToString, so doubles follow the current culture and bools
        /// come out as True or False.
        /// </summary>
        public override void SaveToStream(StreamWriter sw)
        {
            // XML PARSER DEPENDENT CODE

            // White space is important

            sw.WriteLine("            <node_settings>"); // Tab 4

            string tag = "filename";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, System.Security.SecurityElement.Escape(filenameModifier));
            tag = "low_cut_filter_Hz";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, lowCutFilter_Hz);
            tag = "high_cut_filter_Hz";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, highCutFilter_Hz);
            // The tag name says daq, but the value is electrodeVoltageRange_uV in microvolts, not
            // DaqVoltageRange_V.
            tag = "daq_voltage_range_uV";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, electrodeVoltageRange_uV);
            tag = "gain";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, gain);
            tag = "active_channels";
            // The whole channel array becomes one string here, and
            // StringDefinedBoolArray.StringToArray turns it back into an array on load.
            sw.WriteLine("                <{0}>{1}</{0}>", tag, StringDefinedBoolArray.ArrayToString (activeChannels));
            tag = "duration_h";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, durationHours);
            tag = "duration_m";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, durationMinutes);
            tag = "duration_s";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, durationSeconds);
            tag = "acq_repetitions";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, numTraces);
            tag = "interval_every_h";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, intervalEveryHours);
            tag = "interval_every_m";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, intervalEveryMinutes);
            tag = "interval_every_s";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, intervalEverySeconds);
            tag = "enable_acquire_storage";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, enableStorageAcquireNode);
            tag = "preAmpGain";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, preAmpGain);
            tag = "loopBack";
            sw.WriteLine("                <{0}>{1}</{0}>", tag, loopBack);

            // Stimulation writes its own block before node_settings is closed, so the reader meets
            // the stimulation element inside this node's settings.
            stimulation.SaveToStream(sw);

            sw.WriteLine("            </node_settings>");
        }

        /// <summary>
        /// Reads forward from the reader's current position and returns at the node_settings end
        /// element; if the stream ends first, the loop just stops. Settings whose elements are
        /// absent keep their current values. An element with no text, such as an empty filename,
        /// also leaves its field unchanged, because no Text node arrives between its start and end.
        /// </summary>
        public override void ReadFromXml(System.Xml.XmlTextReader tr)
        {
            bool isFile = false;
            bool isLowCut = false;
            bool isHighCut = false;
            bool isDaqVRange = false;
            bool isGain = false;
            bool isA = false;
            bool isDurH = false;
            bool isDurM = false;
            bool isDurS = false;
            bool isNumTraces = false;
            bool isIntEvH = false;
            bool isIntEvM = false;
            bool isIntEvS = false;
            bool isStorageNode = false;
            bool isPreAmpGain = false;
            bool isLoopBack = false;

            // Each Read advances one node. The flags persist across passes, and that is how a Text
            // node is tied to the element opened just before it.
            while (tr.Read()) 
            {
                // Other node kinds, including the whitespace between the indented lines, are not
                // Text and are skipped, so layout never reaches the fields.
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text) 
                {
                    if (tr.NodeType == XmlNodeType.Element) 
                    {
                        if (tr.Name == "filename") 
                        {
                            isFile = true; continue;
                        } 
                        else if (tr.Name == "low_cut_filter_Hz") 
                        {
                            isLowCut = true; continue;
                        } 
                        else if (tr.Name == "high_cut_filter_Hz") 
                        {
                            isHighCut = true; continue;
                        } 
                        else if (tr.Name == "daq_voltage_range_uV") 
                        {
                            isDaqVRange = true; continue;
                        } 
                        else if (tr.Name == "gain") 
                        {
                            isGain = true; continue;
                        } 
                        else if (tr.Name == "active_channels") 
                        {
                            isA = true; continue;
                        }
                        else if (tr.Name == "duration_h") 
                        {
                            isDurH = true; continue;
                        }
                        else if (tr.Name == "duration_m") 
                        {
                            isDurM = true; continue;
                        }
                        else if (tr.Name == "duration_s") 
                        {
                            isDurS = true; continue;
                        }
                        else if (tr.Name == "acq_repetitions") 
                        {
                            isNumTraces = true; continue;
                        }
                        else if (tr.Name == "interval_every_h")
                        {
                            isIntEvH = true; continue;
						}
						else if (tr.Name == "interval_every_m")
						{
							isIntEvM = true; continue;
						}
                        else if (tr.Name == "interval_every_s")
                        {
                            isIntEvS = true; continue;
                        }
                        else if (tr.Name == "enable_acquire_storage")
                        {
                            isStorageNode = true; continue;
                        }
                        // for new gain setting
                        else if (tr.Name == "preAmpGain")
                        {
                            isPreAmpGain = true; continue;
                        }
                        else if (tr.Name == "loopBack")
                        {
                            isLoopBack = true; continue;
                        }
                        else if (tr.Name == "stimulation") 
                        {
                            // Hands the reader to the stimulation settings; reading here continues
                            // from wherever that call leaves the reader.
                            stimulation.ReadFromXml(tr);
                        }
                    } 
                    else if (tr.NodeType == XmlNodeType.EndElement) 
                    {
                        // disable processing where needed
                        if (tr.Name == "filename") 
                        {
                            isFile = false; continue;
                        } 
                        else if (tr.Name == "low_cut_filter_Hz") 
                        {
                            isLowCut = false; continue;
                        } 
                        else if (tr.Name == "high_cut_filter_Hz") 
                        {
                            isHighCut = false; continue;
                        } 
                        else if (tr.Name == "daq_voltage_range_uV") 
                        {
                            isDaqVRange = false; continue;
                        } 
                        else if (tr.Name == "gain") 
                        {
                            isGain = false; continue;
                        } else if (tr.Name == "active_channels") 
                        {
                            isA = false; continue;
                        }
                        else if (tr.Name == "duration_h") 
                        {
                            isDurH = false; continue;
                        }
                        else if (tr.Name == "duration_m") 
                        {
                            isDurM = false; continue;
                        }
                        else if (tr.Name == "duration_s") 
                        {
                            isDurS = false; continue;
                        }
                        else if (tr.Name == "acq_repetitions") 
                        {
                            isNumTraces = false; continue;
                        }
                        else if (tr.Name == "interval_every_h")
                        {
                            isIntEvH = false; continue;
						}
						else if (tr.Name == "interval_every_m")
						{
                            isIntEvM = false; continue;
						}
                        else if (tr.Name == "interval_every_s")
                        {
                            isIntEvS = false; continue;
                        }
                        else if (tr.Name == "enable_acquire_storage")
                        {
                            isStorageNode = false; continue;
                        }
                        else if (tr.Name == "preAmpGain")
                        {
                            isPreAmpGain = false; continue;
                        }
                        else if (tr.Name == "loopBack")
                        {
                            isLoopBack = false; continue;
                        }
                        else if (tr.Name == "node_settings") 
                        {
                            // The normal exit: the closing node_settings ends this node's
                            // settings.
                            return;
                        }
                    } 
                    else if (tr.NodeType == XmlNodeType.Text) 
                    {
                        // Each flag is tested separately. SaveToStream writes no nested setting
                        // elements, so in files it writes only one flag is set when a Text node
                        // arrives.
                        if (isFile) 
                        {
                            filenameModifier = tr.Value;
                        } 
                        if (isLowCut) 
                        {
                            lowCutFilter_Hz = Convert.ToDouble(tr.Value);
                        } 
                        if (isHighCut) 
                        {
                            highCutFilter_Hz = Convert.ToDouble(tr.Value);
                        } 
                        if (isDaqVRange) 
                        {
                            electrodeVoltageRange_uV = Convert.ToDouble(tr.Value);
                        } 
                        if (isGain) 
                        {
                            gain = Convert.ToInt32(tr.Value);
                        } 
                        if (isA) 
                        {
                            // Replaces the array reference with the one StringToArray builds for
                            // 64 channels, instead of copying into the old array.
                            activeChannels = StringDefinedBoolArray.StringToArray(tr.Value, nChannels);
                        } 
                        if (isDurH) 
                        {
                            durationHours = Convert.ToInt32(tr.Value);
                        }
                        if (isDurM) 
                        {
                            durationMinutes = Convert.ToInt32(tr.Value);
                        }
                        if (isDurS) 
                        {
                            durationSeconds = Convert.ToDouble(tr.Value);
                        }
                        if (isNumTraces) 
                        {
                            numTraces = Convert.ToInt32(tr.Value);
                        }
                        if (isIntEvH) 
                        {
                            intervalEveryHours = Convert.ToInt32(tr.Value);
                        }
                        if (isIntEvM)
                        {
                            intervalEveryMinutes = Convert.ToInt32(tr.Value);
                        }
                        if (isIntEvS) 
                        {
                            intervalEverySeconds = Convert.ToDouble(tr.Value);
                        }
                        if (isStorageNode)
                        {
                            // Convert.ToBoolean accepts True or False in any letter case, which is
                            // the form SaveToStream writes bools in.
                            enableStorageAcquireNode = Convert.ToBoolean(tr.Value);
                        }
                        if (isPreAmpGain)
                        {
                            preAmpGain = Convert.ToBoolean(tr.Value);
                        }
                        if (isLoopBack)
                        {
                            loopBack = Convert.ToBoolean(tr.Value);
                        }
                    } 
                }
            }
        }
        #endregion
    }
}
