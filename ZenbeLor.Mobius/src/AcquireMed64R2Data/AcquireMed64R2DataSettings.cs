/*
 * Holds the configuration of a 64-channel acquisition node: filter corners, voltage range, gain,
 * per-channel enable flags, trace duration, repetition count and repeat interval, plus a
 * StimulationSettings object. The constructor marks every channel active and gives stimulators 0
 * and 1 of stimulation step 0 the same three wave segments. Derived properties turn the
 * hour/minute/second fields into milliseconds and into a count of 500 ms blocks per trace.
 * SaveToStream writes one tagged line per field and then the stimulation block, and ReadFromXml
 * reads the same tags back, so a tag added to one method must also be added to the other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Security;
using NationalInstruments.DAQmx;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.String;

using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.AcquireMed64R2Data
{
	public class AcquireMed64R2DataSettings : BaseNodeSettings
	{

		/// <summary>
		/// Saved under the "filename" tag, and the only value SaveToStream passes through
		/// SecurityElement.Escape.
		/// </summary>
		string filenameModifier = String.Empty;
		int gain = 1;
		bool enableStorageAcquireNode;
		double lowCutFilter_Hz = 1.0;
		double highCutFilter_Hz = 10000.0;
		/// <summary>
		/// Saved under the "daq_voltage_range_uV" tag; DaqVoltageRange_V is derived from it.
		/// </summary>
		double electrodeVoltageRange_uV = 23041.47;

		/// <summary>
		/// Sets the length of activeChannels in the constructor and the length passed to
		/// StringToArray when the mask is read back.
		/// </summary>
		const int nChannels = 64;
		bool[] activeChannels;

		/// <summary>
		/// Trace length is split across hours, minutes and fractional seconds; with the defaults,
		/// DurationTotalMilliseconds recombines 0 h 0 m 0.5 s into 500 ms.
		/// </summary>
		int durationHours = 0;
		int durationMinutes = 0;
		double durationSeconds = 0.5;

		/// <summary>
		/// Saved under the "acq_repetitions" tag.
		/// </summary>
		int numTraces = 1;

		int intervalEveryHours = 0;
		int intervalEveryMinutes = 0;
		double intervalEverySeconds = 1.0;

		/// <summary>
		/// Copied by Clone, but neither SaveToStream nor ReadFromXml handles it, so a reloaded
		/// object keeps its own value, which is false for a new instance.
		/// </summary>
		bool doingInterval;

		public AcquireMed64R2DataSettings()
		{
            activeChannels = new bool[nChannels];
            for (int c = 0; c < nChannels; c++) activeChannels[c] = true;

            // Stimulators 0 and 1 of step 0 each receive the same Const, Pulse, Const sequence in
            // this order.
            stimulation.GetStimStep_ref(0).GetStimulator_ref(0).AddSegment(new WaveSegment(WaveSegment.SegmentType.Const, 49.0, 0.0));
            stimulation.GetStimStep_ref(0).GetStimulator_ref(0).AddSegment(new WaveSegment(WaveSegment.SegmentType.Pulse, 2.0, -20.0));
            stimulation.GetStimStep_ref(0).GetStimulator_ref(0).AddSegment(new WaveSegment(WaveSegment.SegmentType.Const, 49.0, 0.0));

            stimulation.GetStimStep_ref(0).GetStimulator_ref(1).AddSegment(new WaveSegment(WaveSegment.SegmentType.Const, 49.0, 0.0));
            stimulation.GetStimStep_ref(0).GetStimulator_ref(1).AddSegment(new WaveSegment(WaveSegment.SegmentType.Pulse, 2.0, -20.0));
            stimulation.GetStimStep_ref(0).GetStimulator_ref(1).AddSegment(new WaveSegment(WaveSegment.SegmentType.Const, 49.0, 0.0));

            // Only stimulator 0 and the step are enabled here; stimulator 1 has segments but keeps
            // whatever Enabled state StimulationSettings gives it.
            stimulation.GetStimStep_ref(0).GetStimulator_ref(0).Enabled = true;
            stimulation.GetStimStep_ref(0).Enabled = true;
		}

		public override Object Clone()
		{
			// The new instance runs the constructor and so starts with the default stimulation
			// segments; these are discarded when stimulation is replaced with a clone below.
			AcquireMed64R2DataSettings c = new AcquireMed64R2DataSettings();

			c.filenameModifier			= this.filenameModifier;
			c.enableStorageAcquireNode	= this.enableStorageAcquireNode;
			c.gain						= this.gain;
			c.lowCutFilter_Hz			= this.lowCutFilter_Hz;
			c.highCutFilter_Hz			= this.highCutFilter_Hz;
			c.electrodeVoltageRange_uV	= this.electrodeVoltageRange_uV;
			// The mask is cloned so that toggling a channel on the copy leaves the original
			// unchanged.
			c.activeChannels			= (bool[])this.activeChannels.Clone();
			c.durationHours				= this.durationHours;
			c.durationMinutes			= this.durationMinutes;
			c.durationSeconds			= this.durationSeconds;
			c.numTraces					= this.numTraces;
			c.intervalEveryHours		= this.intervalEveryHours;
			c.intervalEveryMinutes		= this.intervalEveryMinutes;
			c.intervalEverySeconds		= this.intervalEverySeconds;
			c.doingInterval				= this.doingInterval;
			c.stimulation               = (StimulationSettings)(this.stimulation.Clone());
			// Fields declared further down must also be listed here; any field left out keeps its
			// constructor default in the copy.
			c.LoopBack					= this.LoopBack;
			c.PreAmpGain				= this.PreAmpGain;
			c.MobiusHeartBeat			= this.MobiusHeartBeat;
            c.multiplex                 = this.multiplex;

			return c;
		}

        public bool Multiplex
        {
            get { return multiplex; }
            set { multiplex = value; }
        }
        private bool multiplex;

		public bool PreAmpGain
		{
			get { return preAmpGain; }
			set { this.preAmpGain = value; }
		}
		private bool preAmpGain = true;

		public bool LoopBack
		{
			get { return loopBack; }
			set { this.loopBack = value; }
		}
		private bool loopBack = false;

		public bool MobiusHeartBeat
		{
			get { return mobiusHeartBeat; }
			set { this.mobiusHeartBeat = value; }
		}
		private bool mobiusHeartBeat = false;

        public bool DoingInterval
        {
            get { return this.doingInterval; }
            set { this.doingInterval = value; }
        }
		
        public bool EnableStorageAcquireNode
		{
			get { return this.enableStorageAcquireNode; }
			set { this.enableStorageAcquireNode = value; }
		}

		public string FilenameModifier
		{
			get { return this.filenameModifier; }
			set { this.filenameModifier = value; }
		}

		public double HighCutFilter_Hz
		{
			get { return this.highCutFilter_Hz; }
			set { this.highCutFilter_Hz = value; }
		}

		public double LowCutFilter_Hz
		{
			get { return this.lowCutFilter_Hz; }
			set { this.lowCutFilter_Hz = value; }
		}

		public double ElectrodeVoltageRange_uV
		{
			get { return this.electrodeVoltageRange_uV; }
			set { this.electrodeVoltageRange_uV = value; }
		}

		public int Gain
		{
			get { return this.gain; }
			set { this.gain = value; }
		}

		/// <summary>
		/// The getter returns a copy, so a caller cannot change the mask through it. The setter
		/// ignores null and copies element by element into the existing array. If the given array
		/// is shorter, the trailing entries stay as they were; if it is longer, CopyTo throws
		/// ArgumentException.
		/// </summary>
		public bool[] ActiveChannels_cpy
		{
			get
			{
				if (this.activeChannels == null) return null;
				else return (bool[]) (this.activeChannels.Clone());
			}
			set 
			{ 
				if(value != null) value.CopyTo(this.activeChannels, 0);	
			}
		}

		public int DurationHours
		{
			get { return this.durationHours; }
			set { this.durationHours = value; }
		}

		public int DurationMinutes
		{
			get { return this.durationMinutes; }
			set { this.durationMinutes = value; }
		}

		public double DurationSeconds
		{
			get { return this.durationSeconds; }
			set { this.durationSeconds = value; }
		}

		public int NumTraces
		{
			get { return this.numTraces; }
			set { this.numTraces = value; }
		}

		public int IntervalEveryHours
		{
			get { return this.intervalEveryHours; }
			set { this.intervalEveryHours = value; }
		}

		public int IntervalEveryMinutes
		{
			get { return this.intervalEveryMinutes; }
			set { this.intervalEveryMinutes = value; }
		}

		public double IntervalEverySeconds
		{
			get { return this.intervalEverySeconds; }
			set { this.intervalEverySeconds = value; }
		}
        /// <summary>
        /// Clone replaces this public field with a cloned instance, and ReadFromXml hands the
        /// shared reader to it when a "stimulation" element starts.
        /// </summary>
        public StimulationSettings stimulation = new StimulationSettings();

		/// <summary>
		/// Evaluates to ElectrodeVoltageRange_uV / 1000; with the default 23041.47 it returns
		/// 23.04147.
		/// </summary>
		public double DaqVoltageRange_V
		{
			get{ return (ElectrodeVoltageRange_uV * 1000.0) / (1000.0 * 1000.0);}
		}

		public double DurationTotalMilliseconds
		{
			get
			{
				// Fractional seconds are truncated to whole milliseconds. For example, 2.75 s
				// gives 750 here and a TimeSpan of 2 s 750 ms, so the result is 2750; anything
				// below a millisecond is dropped.
				int tMilliseconds =  (int)(1000*(durationSeconds - (int)durationSeconds));
				TimeSpan totalT = new TimeSpan(0, durationHours, durationMinutes, (int)durationSeconds, tMilliseconds);
				return totalT.TotalMilliseconds;
			}
		}

		public double IntervalTotalMilliseconds
		{
			get
			{
				// Uses the same recombination as DurationTotalMilliseconds; the default interval
				// of 1.0 s gives 1000.
				int tMilliseconds =  (int)(1000*(intervalEverySeconds - (int)intervalEverySeconds));
				TimeSpan totalT = new TimeSpan(0, intervalEveryHours, intervalEveryMinutes, (int)intervalEverySeconds, tMilliseconds);
				return totalT.TotalMilliseconds;
			}
		}

		public int NumBlocksPerTrace
		{
			// Counts 500 ms blocks and rounds up: 2750 ms gives ceil(5.5) = 6, the default 500 ms
			// gives 1, and a zero duration gives 0.
			get{ return (int)Math.Ceiling(this.DurationTotalMilliseconds / 500.0);}
		}


		//
		// Save / Read stuff
		//
		public override void SaveToStream(StreamWriter sw)
		{
			// Numbers and bools are formatted by String.Format under the current culture, the same
			// culture the Convert calls in ReadFromXml use. A file therefore reads back correctly
			// only under cultures that share the decimal separator.
			sw.WriteLine("            <node_settings>");

			String tag = "filename";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, SecurityElement.Escape(this.filenameModifier)));

			tag = "low_cut_filter_Hz";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.lowCutFilter_Hz));

			tag = "high_cut_filter_Hz";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.highCutFilter_Hz));

			tag = "daq_voltage_range_uV";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.electrodeVoltageRange_uV));

			tag = "gain";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.gain));

			tag = "active_channels";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, StringDefinedBoolArray.ArrayToString(activeChannels)));

			tag = "duration_h";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.durationHours));

			tag = "duration_m";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.durationMinutes));

			tag = "duration_s";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.durationSeconds));

			tag = "acq_repetitions";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.numTraces));

			tag = "interval_every_h";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.intervalEveryHours));

			tag = "interval_every_m";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.intervalEveryMinutes));

			tag = "interval_every_s";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.intervalEverySeconds));

			tag = "enable_acquire_storage";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.enableStorageAcquireNode));

			tag = "preAmpGain";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.preAmpGain));

			tag = "loopBack";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.loopBack));

			tag = "mobiusHeartBeat";
			sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.mobiusHeartBeat));

            tag = "multiplex";
            sw.WriteLine(String.Format("                <{0}>{1}</{0}>", tag, this.multiplex));

			// The stimulation block comes last inside node_settings, so ReadFromXml meets it as a
			// child element before the closing tag that ends its loop.
			this.stimulation.SaveToStream(sw);
			sw.WriteLine("            </node_settings>");
		}
		public override void ReadFromXml(XmlTextReader tr)
		{
			// Each tag has one flag. A start tag sets the flag, the matching end tag clears it,
			// and a text node in between is parsed into the field whose flag is set.
			bool inFileName = false;
			bool inLowCutFilter_Hz = false;
			bool inHighCutFilter_Hz = false;
			bool inDaqVoltageRange_uV = false;
			bool inGain = false;
			bool inActiveChannels = false;
			bool inDurationH = false;
			bool inDurationM = false;
			bool inDurationS = false;
			bool inAcqRepetitions = false;
			bool inIntervalEveryH = false;
			bool inIntervalEveryM = false;
			bool inIntervalEveryS = false;
			bool inEnableAcquireStorage = false;
			bool inPreAmpGain = false;
			bool inLoopBack = false;
			bool inMobiusHeartBeat = false;
            bool inMultiplex = false;

			// The loop ends at the closing node_settings tag or when the reader runs out. Absent
			// tags leave their fields at their current values, and unknown elements are passed
			// over.
			while (tr.Read())
			{
				if((tr.NodeType == XmlNodeType.Element) || (tr.NodeType == XmlNodeType.EndElement) || (tr.NodeType == XmlNodeType.Text))
				{
					if(tr.NodeType == XmlNodeType.Element)
					{
						if(tr.Name == "filename") {inFileName = true; continue;}
						if(tr.Name == "low_cut_filter_Hz") {inLowCutFilter_Hz = true; continue;}
						if(tr.Name == "high_cut_filter_Hz") {inHighCutFilter_Hz = true; continue;}
						if(tr.Name == "daq_voltage_range_uV") {inDaqVoltageRange_uV = true; continue;}
						if(tr.Name == "gain") {inGain = true; continue;}
						if(tr.Name == "active_channels") {inActiveChannels = true; continue;}
						if(tr.Name == "duration_h") {inDurationH = true; continue;}
						if(tr.Name == "duration_m") {inDurationM = true; continue;}
						if(tr.Name == "duration_s") {inDurationS = true; continue;}
						if(tr.Name == "acq_repetitions") {inAcqRepetitions = true; continue;}
						if(tr.Name == "interval_every_h") {inIntervalEveryH = true; continue;}
						if(tr.Name == "interval_every_m") {inIntervalEveryM = true; continue;}
						if(tr.Name == "interval_every_s") {inIntervalEveryS = true; continue;}
						if(tr.Name == "enable_acquire_storage") {inEnableAcquireStorage = true; continue;}
						if(tr.Name == "preAmpGain") {inPreAmpGain = true; continue;}
						if(tr.Name == "loopBack") {inLoopBack = true; continue;}
						if(tr.Name == "mobiusHeartBeat") {inMobiusHeartBeat = true; continue;}
                        if(tr.Name == "multiplex") { inMultiplex = true; continue; }
						// There is no continue here, but the EndElement and Text checks below
						// cannot match an Element node. Because the reader is shared, this loop
						// resumes at whatever node StimulationSettings.ReadFromXml stops on.
						if(tr.Name == "stimulation") { this.stimulation.ReadFromXml(tr); }
					}

					if(tr.NodeType == XmlNodeType.EndElement)
					{
						if(tr.Name == "filename") {inFileName = false; continue;}
						if(tr.Name == "low_cut_filter_Hz") {inLowCutFilter_Hz = false; continue;}
						if(tr.Name == "high_cut_filter_Hz") {inHighCutFilter_Hz = false; continue;}
						if(tr.Name == "daq_voltage_range_uV") {inDaqVoltageRange_uV = false; continue;}
						if(tr.Name == "gain") {inGain = false; continue;}
						if(tr.Name == "active_channels") {inActiveChannels = false; continue;}
						if(tr.Name == "duration_h") {inDurationH = false; continue;}
						if(tr.Name == "duration_m") {inDurationM = false; continue;}
						if(tr.Name == "duration_s") {inDurationS = false; continue;}
						if(tr.Name == "acq_repetitions") {inAcqRepetitions = false; continue;}
						if(tr.Name == "interval_every_h") {inIntervalEveryH = false; continue;}
						if(tr.Name == "interval_every_m") {inIntervalEveryM = false; continue;}
						if(tr.Name == "interval_every_s") {inIntervalEveryS = false; continue;}
						if(tr.Name == "enable_acquire_storage") {inEnableAcquireStorage = false; continue;}
						if(tr.Name == "preAmpGain") {inPreAmpGain = false; continue;}
						if(tr.Name == "loopBack") {inLoopBack = false; continue;}
						if(tr.Name == "mobiusHeartBeat") {inMobiusHeartBeat = false; continue;}
						if(tr.Name == "multiplex") { inMultiplex = false; continue; }

						if(tr.Name == "node_settings") {return;}
					}

					if(tr.NodeType == XmlNodeType.Text)
					{
						// An empty element produces no text node, so its field keeps its prior
						// value. A value Convert cannot parse throws, and any fields already
						// assigned earlier in the loop stay changed.
						if(inFileName) {this.filenameModifier = tr.Value;}
						if(inLowCutFilter_Hz) {this.lowCutFilter_Hz = Convert.ToDouble(tr.Value);}
						if(inHighCutFilter_Hz) {this.highCutFilter_Hz = Convert.ToDouble(tr.Value);}
						if(inDaqVoltageRange_uV) {this.electrodeVoltageRange_uV = Convert.ToDouble(tr.Value);}
						if(inGain) {this.gain = Convert.ToInt32(tr.Value);}
						// Replaces the mask array outright, whereas the ActiveChannels_cpy setter
						// copies into the existing array.
						if(inActiveChannels) {this.activeChannels = StringDefinedBoolArray.StringToArray(tr.Value, nChannels);}
						if(inDurationH) {this.durationHours = Convert.ToInt32(tr.Value);}
						if(inDurationM) {this.durationMinutes = Convert.ToInt32(tr.Value);}
						if(inDurationS) {this.durationSeconds = Convert.ToDouble(tr.Value);}
						if(inAcqRepetitions) {this.numTraces = Convert.ToInt32(tr.Value);}
						if(inIntervalEveryH) {this.intervalEveryHours = Convert.ToInt32(tr.Value);}
						if(inIntervalEveryM) {this.intervalEveryMinutes =Convert.ToInt32(tr.Value);}
						if(inIntervalEveryS) {this.intervalEverySeconds = Convert.ToDouble(tr.Value);}
						if(inEnableAcquireStorage) {this.enableStorageAcquireNode = Convert.ToBoolean(tr.Value);}
						if(inPreAmpGain) {this.preAmpGain = Convert.ToBoolean(tr.Value);}
						if(inLoopBack) {this.loopBack = Convert.ToBoolean(tr.Value);}
						if(inMobiusHeartBeat) {this.mobiusHeartBeat = Convert.ToBoolean(tr.Value);}
                        if(inMultiplex) { this.multiplex = Convert.ToBoolean(tr.Value); }
					}
				}
			}
		}
	}
}
