/*
 * Holds the settings of one 64-channel amplifier acquisition node: filter corner frequencies,
 * gain, electrode voltage range, a per-channel enable mask, trace duration, repetition count and
 * interval, several flags, and a nested StimulationSettings. Derived properties turn the separate
 * hours, minutes and seconds fields into total milliseconds and into a count of 500 ms blocks per
 * trace. SaveToStream writes the values as a node_settings XML element, and ReadFromXml reads the
 * same tag names back, so a tag renamed in one must be renamed in the other. Both methods hand the
 * nested stimulation element to StimulationSettings. Clone returns a copy that shares no channel
 * array or StimulationSettings object with the original.
 */
using System;
using System.IO;
using System.Xml;
using System.Security;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.String;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.NoStimAcquireMed64R2Data
{
	public class NoStimAcquireMed64R2DataSettings : BaseNodeSettings
	{
		// Number of amplifier channels.
		const int nChannels = 64;

		bool enableStorageAcquireNode;
		/// <summary>
		/// One flag per amplifier channel, sized to nChannels and set to all true by the
		/// constructor.
		/// </summary>
		bool[] activeChannels;
		int durationHours;
		int durationMinutes;
		/// <summary>
		/// Combined with intervalEveryMinutes and intervalEverySeconds by
		/// IntervalTotalMilliseconds.
		/// </summary>
		int intervalEveryHours;
		int intervalEveryMinutes;
		bool autoPause;
		/// <summary>
		/// Kept in memory only: SaveToStream doesn't write it and ReadFromXml doesn't read it.
		/// </summary>
		bool doingInterval;
		bool loopBack;
		bool mobiusHeartBeat;

		public bool AutoPause
		{
			get
			{
				return autoPause;
			}
			set
			{
				autoPause = value;
			}
		}
		public bool PreAmpGain
		{
			get { return preAmpGain; }
			set { preAmpGain = value; }
		}
		public bool LoopBack
		{
			get { return loopBack; }
			set { loopBack = value; }
		}

		public bool MobiusHeartBeat
        { 
			get 
			{
				return mobiusHeartBeat;
			}
			set 
			{
				mobiusHeartBeat = value;
			}
		} 
		public bool DoingInterval
		{
			get 
			{
				return doingInterval;
			}
			set 
			{
				doingInterval = value;
			}
		}

		// Name of the folder that contains the trace files
		string filenameModifier = string.Empty;

		// Amplifier's gain. 1, 2, 5, 10, 20, 50, 100, ..., 5000, 10000.
		int gain = 1;

		// Amplifier's low cut-off frequency. 1, 3, 10, 30, ..., 10000 [Hz].
		double lowCutFilter_Hz = 1;
		
		// Amplifier's high cut-off frequency. 3, 10, 30, ..., 10000, 30000 [Hz].
		double highCutFilter_Hz = 10000;

		// Either 750 or 5000 [uV] for positive or negative range combined.
		double electrodeVoltageRange_uV = 5000; 
		
		// Number of hours, minutes, and seconds of the duration of an acquisition (trace).
		double durationSeconds = 0.5;

		/// <summary>
		/// Number of acquisitions, stored in XML under the acq_repetitions tag.
		/// </summary>
		int numTraces = 1;

		// Number of hours, minutes, and seconds of the interval between the beginnings of successive acquisitions.
		double intervalEverySeconds = 1;

		/// <summary>
		/// Public and replaceable, but Clone deep-copies it, and ReadFromXml refills it when it
		/// meets a stimulation element.
		/// </summary>
		public StimulationSettings stimulation = new StimulationSettings();

		bool preAmpGain = true;

		#region Constructors
		/// <summary>
		/// Every channel starts active, so a freshly built settings object records on all 64
		/// channels until a mask is assigned or read.
		/// </summary>
		public NoStimAcquireMed64R2DataSettings()
		{
			activeChannels = new bool[nChannels];
			for (int i = 0; i < nChannels; ++i) {
				activeChannels[i] = true;
			}
		}
		#endregion


		#region Properties
		/// <summary>
		/// Determines if the Storage and Acquire nodes are enabled together when starting the method.
		/// </summary>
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
		/// The getter hands out a copy, so edits to the returned array don't reach these settings.
		/// The setter copies into the existing array instead of replacing it, so the value must be
		/// no longer than that array or CopyTo throws. A shorter array overwrites only the leading
		/// channels, and null is ignored.
		/// </summary>
		public bool[] ActiveChannels_cpy
		{
			get
			{
				if (activeChannels != null) return (bool[])activeChannels.Clone();
				return null;
			}
			set
			{
				if (value != null) value.CopyTo(activeChannels, 0);
			}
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

		/// <summary>
		/// Microvolts to volts scaled by 1000, e.g. 5000 uV gives 5000 * 1000 / 1e6 = 5 V and 750
		/// uV gives 0.75 V.
		/// </summary>
		public double DaqVoltageRange_V
		{
			get { return ElectrodeVoltageRange_uV * 1000.0 / 1e6; }
		}

		public double DurationTotalMilliseconds
		{
			get
			{
				// Only the fractional part of the seconds becomes milliseconds, truncated: 1 h, 2
				// min, 3.25 s gives 250 ms, and TimeSpan then totals 3600000 + 120000 + 3000 + 250
				// = 3723250 ms.
				int milliseconds = (int)(1000 * (durationSeconds - (int)durationSeconds));
				TimeSpan timeSpan = new TimeSpan(0, durationHours, durationMinutes, (int)durationSeconds, milliseconds);
				return timeSpan.TotalMilliseconds;
			}
		}
		public double IntervalTotalMilliseconds
		{
			get
			{
				// Same split as DurationTotalMilliseconds: an interval of 1 second gives 0 extra
				// milliseconds and a total of 1000 ms.
				int milliseconds = (int)(1000 * (intervalEverySeconds - (int)intervalEverySeconds));
				TimeSpan timeSpan = new TimeSpan(0, intervalEveryHours, intervalEveryMinutes, (int)intervalEverySeconds, milliseconds);
				return timeSpan.TotalMilliseconds;
			}
		}
		/// <summary>
		/// Rounded up so a partial block still counts: the default 0.5 s duration gives 1 block,
		/// 1200 ms gives 3, and a zero duration gives 0.
		/// </summary>
		public int NumBlocksPerTrace
		{
			get { return (int)Math.Ceiling(DurationTotalMilliseconds / 500.0); }
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Builds a fresh instance and copies the fields one by one. The channel array and the
		/// stimulation settings are cloned so the copy can be edited independently.
		/// </summary>
		public override object Clone()
		{
			NoStimAcquireMed64R2DataSettings result = new NoStimAcquireMed64R2DataSettings();
			result.filenameModifier = this.filenameModifier;
			result.lowCutFilter_Hz = this.lowCutFilter_Hz;
			result.highCutFilter_Hz = this.highCutFilter_Hz;
			result.electrodeVoltageRange_uV = this.electrodeVoltageRange_uV;
			result.gain = this.gain;
			result.activeChannels = (bool[])this.activeChannels.Clone();
			result.durationHours = this.durationHours;
			result.durationMinutes = this.durationMinutes;
			result.durationSeconds = this.durationSeconds;
			result.numTraces = this.numTraces;
			result.intervalEveryHours = this.intervalEveryHours;
			result.intervalEveryMinutes = this.intervalEveryMinutes;
			result.intervalEverySeconds = this.intervalEverySeconds;
			result.stimulation = (StimulationSettings)this.stimulation.Clone();
			result.enableStorageAcquireNode = this.enableStorageAcquireNode;
			result.preAmpGain = this.preAmpGain;
			result.loopBack = this.loopBack;
			result.autoPause = this.autoPause;
			result.mobiusHeartBeat = this.mobiusHeartBeat;
			
			return result;
		}

		/// <summary>
		/// Each value goes on its own indented line as &lt;tag&gt;value&lt;/tag&gt;. Numbers and
		/// booleans are formatted by string.Format with the current culture, and ReadFromXml parses
		/// them with Convert, also under the current culture.
		/// </summary>
		public override void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");
			string xmlTag;

			xmlTag = "filename";
			// Escaped so characters such as < or & in the name don't break the XML. The reader
			// hands back the unescaped text.
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, SecurityElement.Escape(filenameModifier)));

			xmlTag = "low_cut_filter_Hz";
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, lowCutFilter_Hz));

			xmlTag = "high_cut_filter_Hz";
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, highCutFilter_Hz));

			xmlTag = "daq_voltage_range_uV";
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, electrodeVoltageRange_uV));

            xmlTag = "gain";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, gain));

			xmlTag = "active_channels";
			// The mask is turned into text by StringDefinedBoolArray, and ReadFromXml turns it
			// back with StringToArray from the same class.
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, StringDefinedBoolArray.ArrayToString(activeChannels)));

			xmlTag = "duration_h";
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, durationHours));

			xmlTag = "duration_m";
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, durationMinutes));

			xmlTag = "duration_s";
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, durationSeconds));

			xmlTag = "acq_repetitions";
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, numTraces));

			xmlTag = "interval_every_h";
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, intervalEveryHours));

			xmlTag = "interval_every_m";
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, intervalEveryMinutes));

			xmlTag = "interval_every_s";
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, intervalEverySeconds));

			xmlTag = "enable_acquire_storage";
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, enableStorageAcquireNode));

			xmlTag = "preAmpGain";
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, preAmpGain));

			xmlTag = "loopBack";
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>", xmlTag, loopBack));

			xmlTag = "autoPause";			
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>",xmlTag,autoPause));

			xmlTag = "mobiusHeartBeat";	
			sw.WriteLine(string.Format("                <{0}>{1}</{0}>",xmlTag,mobiusHeartBeat));		

			// Written inside node_settings and before its closing tag, which is where ReadFromXml
			// looks for the stimulation element.
			stimulation.SaveToStream(sw);

			sw.WriteLine("            </node_settings>");
		}

		/// <summary>
		/// Reads forward from the current reader position. Each known start tag raises a flag, the
		/// text node that follows is parsed into the matching field, and the end tag lowers the
		/// flag again. Tags that are absent leave the current value in place, and unknown tags are
		/// ignored.
		/// </summary>
		public override void ReadFromXml(XmlTextReader tr)
		{
			bool isFilenameModifier = false;
			bool isLowCut = false;
			bool isHighCut = false;
			bool isDaqVoltageRange = false;
            bool isGain = false;
			bool isActiveChannels = false;
			bool isDurationHours = false;
			bool isDurationMinutes = false;
			bool isDurationSeconds = false;
			bool isNumTraces = false;
			bool isIntervalEveryHours = false;
			bool isIntervalEveryMinutes = false;
			bool isIntervalEverySeconds = false;
			bool isEnableStorageAcquire = false;
			bool isPreAmpGain = false;
			bool isLoopBack = false;
			bool isAutoPause = false;
			bool isMobiusHeartBeat = false;
			while (tr.Read()) {
				// Only start tags, end tags and text matter here. Whitespace, comments and other
				// node kinds are skipped.
				if (tr.NodeType == XmlNodeType.Element ||
					tr.NodeType == XmlNodeType.EndElement ||
					tr.NodeType == XmlNodeType.Text) {
					if (tr.NodeType == XmlNodeType.Element) {
						if (tr.Name == "filename") {
							isFilenameModifier = true;
						}
						else if (tr.Name == "low_cut_filter_Hz") {
							isLowCut = true;
						}
						else if (tr.Name == "high_cut_filter_Hz") {
							isHighCut = true;
						}
						else if (tr.Name == "daq_voltage_range_uV") {
							isDaqVoltageRange = true;
						}
						else if (tr.Name == "gain") {
							isGain = true;
						}
						else if (tr.Name == "active_channels") {
							isActiveChannels = true;
						}
						else if (tr.Name == "duration_h") {
							isDurationHours = true;
						}
						else if (tr.Name == "duration_m") {
							isDurationMinutes = true;
						}
						else if (tr.Name == "duration_s") {
							isDurationSeconds = true;
						}
						else if (tr.Name == "acq_repetitions") {
							isNumTraces = true;
						}
						else if (tr.Name == "interval_every_h") {
							isIntervalEveryHours = true;
						}
						else if (tr.Name == "interval_every_m") {
							isIntervalEveryMinutes = true;
						}
						else if (tr.Name == "interval_every_s") {
							isIntervalEverySeconds = true;
						}
						else if (tr.Name == "enable_acquire_storage") {
							isEnableStorageAcquire = true;
						}
						else if (tr.Name == "preAmpGain") {
							isPreAmpGain = true;
						}
						else if (tr.Name == "loopBack") {
							isLoopBack = true;
						}
						else if (tr.Name == "autoPause") {
							isAutoPause = true;
						}
						else if (tr.Name == "mobiusHeartBeat") {
							isMobiusHeartBeat = true;
						}
						else if (tr.Name == "stimulation") {
							// StimulationSettings.ReadFromXml consumes the reader up to
							// </stimulation>, so the stimulation's inner tags never reach the
							// flags in this method.
							stimulation.ReadFromXml(tr);
						}
					}
					if (tr.NodeType == XmlNodeType.EndElement) {
						if (tr.Name == "filename") {
							isFilenameModifier = false;
						}
						else if (tr.Name == "low_cut_filter_Hz") {
							isLowCut = false;
						}
						else if (tr.Name == "high_cut_filter_Hz") {
							isHighCut = false;
						}
						else if (tr.Name == "daq_voltage_range_uV") {
							isDaqVoltageRange = false;
						}
						else if (tr.Name == "gain") {
							isGain = false;
						}
						else if (tr.Name == "active_channels") {
							isActiveChannels = false;
						}
						else if (tr.Name == "duration_h") {
							isDurationHours = false;
						}
						else if (tr.Name == "duration_m") {
							isDurationMinutes = false;
						}
						else if (tr.Name == "duration_s") {
							isDurationSeconds = false;
						}
						else if (tr.Name == "acq_repetitions") {
							isNumTraces = false;
						}
						else if (tr.Name == "interval_every_h") {
							isIntervalEveryHours = false;
						}
						else if (tr.Name == "interval_every_m") {
							isIntervalEveryMinutes = false;
						}
						else if (tr.Name == "interval_every_s") {
							isIntervalEverySeconds = false;
						}
						else if (tr.Name == "enable_acquire_storage") {
							isEnableStorageAcquire = false;
						}
						else if (tr.Name == "preAmpGain") {
							isPreAmpGain = false;
						}
						else if (tr.Name == "loopBack") {
							isLoopBack = false;
						}
						else if (tr.Name == "autoPause") {
							isAutoPause = false;
						}
						else if (tr.Name == "mobiusHeartBeat") {
							isMobiusHeartBeat = false;
						}
						else if (tr.Name == "node_settings") {
							// Stops at the node's own closing tag and leaves the rest of the
							// document to the caller. If that tag never comes, the loop runs until
							// the reader is exhausted.
							return;
						}
					}
					// Text goes into every field whose flag is set. With the layout SaveToStream
					// writes, only one flag is set at a time.
					if (tr.NodeType == XmlNodeType.Text) {
						if (isFilenameModifier) {
							// An empty <filename></filename> produces no text node, so the
							// previous name is kept rather than cleared.
							filenameModifier = tr.Value;
						}
						if (isLowCut) {
							// A malformed number makes Convert throw a FormatException, and fields
							// already read before it stay changed.
							lowCutFilter_Hz = Convert.ToDouble(tr.Value);
						}
						if (isHighCut) {
							highCutFilter_Hz = Convert.ToDouble(tr.Value);
						}
						if (isDaqVoltageRange) {
							electrodeVoltageRange_uV = Convert.ToDouble(tr.Value);
						}
						if (isGain) {
							gain = Convert.ToInt32(tr.Value);
						}
						if (isActiveChannels) {
                            // Replaces the array reference rather than copying into it, unlike the
                            // ActiveChannels_cpy setter.
                            activeChannels = StringDefinedBoolArray.StringToArray(tr.Value, nChannels);
						}
						if (isDurationHours) {
							durationHours = Convert.ToInt32(tr.Value);
						}
						if (isDurationMinutes) {
							durationMinutes = Convert.ToInt32(tr.Value);
						}
						if (isDurationSeconds) {
							durationSeconds = Convert.ToDouble(tr.Value);
						}
						if (isNumTraces) {
							numTraces = Convert.ToInt32(tr.Value);
						}
						if (isIntervalEveryHours) {
							intervalEveryHours = Convert.ToInt32(tr.Value);
						}
						if (isIntervalEveryMinutes) {
							intervalEveryMinutes = Convert.ToInt32(tr.Value);
						}
						if (isIntervalEverySeconds) {
							intervalEverySeconds = Convert.ToDouble(tr.Value);
						}
						if (isEnableStorageAcquire) {
							// Convert.ToBoolean accepts the True/False text that bool formatting
							// produces in SaveToStream, ignoring case.
							enableStorageAcquireNode = Convert.ToBoolean(tr.Value);
						}
						if (isPreAmpGain) {
							preAmpGain = Convert.ToBoolean(tr.Value);
						}
						if (isLoopBack) {
							loopBack = Convert.ToBoolean(tr.Value);
						}
						if (isAutoPause) {
							autoPause = Convert.ToBoolean(tr.Value);
						}
						if (isMobiusHeartBeat) {
							mobiusHeartBeat = Convert.ToBoolean(tr.Value);
						}
					}
				}
			}
		}
		#endregion
	}
}
