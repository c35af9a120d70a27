/*
 * Holds the settings of the acquisition node and moves them to and from XML. These are a storage
 * switch, filename modifier, low-cut frequency, voltage range, a 64-entry channel mask, a duration
 * and an interval each split into hours, minutes and seconds, a trace count, and nested
 * stimulation settings. Derived properties turn the split duration and interval into milliseconds,
 * the range into volts and the duration into a count of 500 ms blocks. SaveToStream writes one
 * element per setting inside node_settings and then lets the stimulation settings write theirs.
 * ReadFromXml walks the reader up to the closing node_settings tag and routes each text value by
 * which tag is open, and Clone gives the copy its own mask and stimulation settings.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Common;
using ZenbeLor.Tools.String;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// This class encapsulates settings for the acquire MED64 data node.
	/// </summary>
	public class AcquireMed64DataSettings : BaseNodeSettings
	{
		/// <summary>
		/// The constructor builds the mask with this many entries, and ReadFromXml passes the same
		/// count to StringToArray.
		/// </summary>
		private const int nChannels = 64 ;

		private bool enableStorageAcquireNode;
		private string filenameModifier = string.Empty ;
		private double lowCutFilter_Hz = 0.1 ;
		private int electrodeVoltageRange_uV = 5000 ;
		private bool[] activeChannels ;

		/// <summary>
		/// The default 0.5 s is 500 ms, exactly one 500 ms block; the default interval below comes
		/// to 1000 ms.
		/// </summary>
		private double durationSeconds = 0.5 ;
		private int durationHours = 0 ;
		private int durationMinutes = 0 ;

		private int numTraces = 1 ;

		private double intervalEverySeconds = 1 ;
		private int intervalEveryHours = 0 ;
		private int intervalEveryMinutes = 0 ;

		/// <summary>
		/// Held only in memory: neither SaveToStream nor ReadFromXml handles it.
		/// </summary>
		private bool doingInterval = false;

		public bool DoingInterval
		{
			get {return doingInterval;}
			set {doingInterval = value;}
		}

		/// <summary>
		/// Clone gives the copy its own clone of this, and SaveToStream and ReadFromXml hand the
		/// writer or reader to it for the stimulation part.
		/// </summary>
		public StimulationSettings stimulation = new StimulationSettings() ;

		/// <summary>
		/// Property: Constructor. Create the class.
		/// </summary>
		public AcquireMed64DataSettings()
		{
			// Every channel starts active.
			activeChannels = new bool[nChannels] ;
			for (int i = 0 ; i < nChannels ; i++)
				activeChannels[i] = true ;
		}

		//----------------------------------------------------------------------------
		//				  P R O P E R T I E S
		//----------------------------------------------------------------------------
		#region Properties
		/// <summary>
		/// Property: Get the storage acquire node enabled or not enabled state.
		/// </summary>
		/// <value>True for enabled. False for not enabled.</value>
		public bool EnableStorageAcquireNode
		{
			get {return enableStorageAcquireNode ;}
			set {enableStorageAcquireNode = value ;}
		}

		/// <summary>
		/// Property: Get the prefix for the storage filename.
		/// </summary>
		/// <value>The filename.</value>
		public string FilenameModifier
		{
			get {return filenameModifier ;}
			set {filenameModifier = value ;}
		}

		/// <summary>
		/// Property: Set and get the amount of low cut filtering.
		/// </summary>
		/// <value>The low cut filter frequency in Hz.</value>
		public double LowCutFilter_Hz
		{
			get {return lowCutFilter_Hz ;}
			set {lowCutFilter_Hz = value ;}
		}

		/// <summary>
		/// Property: Set and get the voltage range of the acquired signals.
		/// </summary>
		/// <value>Voltage range in uV.</value>
		public int ElectrodeVoltageRange_uV
		{
			get {return electrodeVoltageRange_uV ;}
			set {electrodeVoltageRange_uV = value ;}
		}

		/// <summary>
		/// Property: Set and get the active channels
		/// </summary>
		/// <value>A cpy of the array.</value>
		public bool[] ActiveChannels_cpy
		{
			get
			{
				// Returns a fresh copy, so edits to the result do not reach these settings.
				if (activeChannels != null)
					return (bool[])activeChannels.Clone() ;
				return null ;
			}
			set
			{
				// Copies into the existing array rather than replacing it. The value may not be
				// longer than 64 entries, or CopyTo throws; a shorter one changes only the leading
				// entries, and null is ignored.
				if (value != null)
					value.CopyTo(activeChannels, 0) ;
			}
		}

		/// <summary>
		/// Property: Set and get the number of hours of storage for each dataset.
		/// </summary>
		/// <value>The number of hours.</value>
		public int DurationHours
		{
			get {return durationHours ;}
			set {durationHours = value ;}
		}

		/// <summary>
		/// Property: Set and get the number of minutes of storage for each dataset.
		/// </summary>
		/// <value>The number of minutes.</value>
		public int DurationMinutes
		{
			get {return durationMinutes ;}
			set {durationMinutes = value ;}
		}

		/// <summary>
		/// Property: Set and get the duration of the sample in seconds.
		/// </summary>
		/// <value>The duration in seconds.</value>
		public double DurationSeconds
		{
			get {return durationSeconds ;}
			set {durationSeconds = value ;}
		}

		/// <summary>
		/// Property: Set and get the number of traces to record when storing data.
		/// </summary>
		/// <value>The number of records.</value>
		public int NumTraces
		{
			get {return numTraces ;}
			set {numTraces = value ;}
		}

		/// <summary>
		/// Property: Set and get the number of hours interval between data storage.
		/// </summary>
		/// <value>The number of hours.</value>
		public int IntervalEveryHours
		{
			get {return intervalEveryHours ;}
			set {intervalEveryHours = value ;}
		}

		/// <summary>
		/// Property: Set and get the number of minutes interval between data storage.
		/// </summary>
		/// <value>The number of minutes.</value>
		public int IntervalEveryMinutes
		{
			get {return intervalEveryMinutes ;}
			set {intervalEveryMinutes = value ;}
		}

		/// <summary>
		/// Property: Set and get the interval between data storage in seconds.
		/// </summary>
		/// <value>THe interval in seconds.</value>
		public double IntervalEverySeconds
		{
			get {return intervalEverySeconds ;}
			set {intervalEverySeconds = value ;}
		}

		/// <summary>
		/// Get the DAQ voltage range in volts
		/// </summary>
		public double DaqVoltageRange_V
		{
			// 5000 uV gives 5000 * 1000 / 1000000 = 5.0.
			get {return ElectrodeVoltageRange_uV*1000.0/1000000.0 ;}
		}

		/// <summary>
		/// Get the duration in total milliseconds.
		/// </summary>
		public double DurationTotalMilliseconds
		{
			get
			{
				// Fractional seconds become whole milliseconds, truncated, so 2.75 s gives 2 s and
				// 750 ms; TimeSpan adds the parts, so 1 h 30 min 2.75 s gives 5,402,750 ms.
				int MilliSeconds = (int)(1000 * (durationSeconds - (int)durationSeconds)) ;
				TimeSpan dur = new TimeSpan(0, durationHours, durationMinutes, (int)durationSeconds, MilliSeconds);
				return dur.TotalMilliseconds;
			}
		}

		/// <summary>
		/// Get the interval in total milliseconds.
		/// </summary>
		public double IntervalTotalMilliseconds
		{
			get
			{
				// Built the same way as the duration; the default 1 s gives 1000 ms.
				int MilliSeconds = (int)(1000 * (intervalEverySeconds - (int)intervalEverySeconds)) ;
				TimeSpan interval = new TimeSpan(0, intervalEveryHours, intervalEveryMinutes, (int)intervalEverySeconds, MilliSeconds);
				return interval.TotalMilliseconds;
			}
		}

		/// <summary>
		/// This function calculates the number of blocks per trace given the trace length and
		/// the standard block duration of 500ms.
		/// </summary>
		public int NumBlocksPerTrace
		{
			get
			{
				// Rounded up so a partial block still counts: 1250 ms gives 2.5 and so 3 blocks,
				// the default 500 ms gives 1, and a zero duration gives 0.
				return (int)Math.Ceiling(DurationTotalMilliseconds/500.0) ;
			}
		}
		#endregion

		/// <summary>
		/// This function clones this class.
		/// </summary>
		/// <returns>The clone results.</returns>
		public override object Clone()
		{
			// The new instance starts with its own all-true mask, which the clone of this mask
			// then replaces.
			AcquireMed64DataSettings s = new AcquireMed64DataSettings() ;
			s.filenameModifier = filenameModifier ;
			s.lowCutFilter_Hz = lowCutFilter_Hz ;
			s.electrodeVoltageRange_uV = electrodeVoltageRange_uV ;
			s.activeChannels = (bool[])activeChannels.Clone() ;
			s.durationHours = durationHours ;
			s.durationMinutes = durationMinutes ;
			s.durationSeconds = durationSeconds ;
			s.numTraces = numTraces ;
			s.intervalEveryHours = intervalEveryHours ;
			s.intervalEveryMinutes = intervalEveryMinutes ;
			s.intervalEverySeconds = intervalEverySeconds ;
			s.stimulation = (StimulationSettings)stimulation.Clone() ;
			s.enableStorageAcquireNode = enableStorageAcquireNode ;

			return s ;
		}

		//----------------------------------------------------------------------------
		//				  S A V I N G
		//----------------------------------------------------------------------------
		/// <summary>
		/// Save the node settings to the next node in the stream.
		/// </summary>
		/// <param name="sw">Stream writer for settings.</param>
		public override void SaveToStream(StreamWriter sw)
		{
			string s ;

			// The element names written here must match the ones ReadFromXml looks for; numbers
			// are formatted in the current culture through string.Format, which is also the
			// culture Convert uses when reading them back.
			sw.WriteLine(@"            <node_settings>") ;

			s = "filename" ;
			// The modifier is written with XML special characters escaped, so an empty one produces an element with no text.
			sw.WriteLine(string.Format(@"                <{0}>{1}</{0}>", s, System.Security.SecurityElement.Escape(filenameModifier))) ;
			s = "low_cut_filter_Hz" ;
			sw.WriteLine(string.Format(@"                <{0}>{1}</{0}>", s, lowCutFilter_Hz)) ;
			s = "daq_voltage_range_uV" ;
			sw.WriteLine(string.Format(@"                <{0}>{1}</{0}>", s, electrodeVoltageRange_uV)) ;
			s = "active_channels" ;
			// StringDefinedBoolArray encodes the mask here, and its StringToArray decodes it on
			// reading with nChannels.
			sw.WriteLine(string.Format(@"                <{0}>{1}</{0}>", s, StringDefinedBoolArray.ArrayToString(activeChannels))) ;
			s = "duration_h" ;
			sw.WriteLine(string.Format(@"                <{0}>{1}</{0}>", s, durationHours)) ;
			s = "duration_m" ;
			sw.WriteLine(string.Format(@"                <{0}>{1}</{0}>", s, durationMinutes)) ;
			s = "duration_s" ;
			sw.WriteLine(string.Format(@"                <{0}>{1}</{0}>", s, durationSeconds)) ;
			s = "acq_repetitions" ;
			sw.WriteLine(string.Format(@"                <{0}>{1}</{0}>", s, numTraces)) ;
			s = "interval_every_h" ;
			sw.WriteLine(string.Format(@"                <{0}>{1}</{0}>", s, intervalEveryHours)) ;
			s = "interval_every_m" ;
			sw.WriteLine(string.Format(@"                <{0}>{1}</{0}>", s, intervalEveryMinutes)) ;
			s = "interval_every_s" ;
			sw.WriteLine(string.Format(@"                <{0}>{1}</{0}>", s, intervalEverySeconds)) ;
			s = "enable_acquire_storage" ;
			// A bool is written as True or False, which Convert.ToBoolean accepts when reading it
			// back.
			sw.WriteLine(string.Format(@"                <{0}>{1}</{0}>", s, enableStorageAcquireNode)) ;

			// Save stimulation settings.
			stimulation.SaveToStream(sw) ;

			// ReadFromXml stops when it reaches this end tag.
			sw.WriteLine(@"            </node_settings>") ;
		}

		//----------------------------------------------------------------------------
		//				  P A R S I N G
		//----------------------------------------------------------------------------
		/// <summary>
		/// Read settings out of the stream into the class.
		/// </summary>
		/// <param name="tr">The XML text reader for the settings.</param>
		public override void ReadFromXml(XmlTextReader tr)
		{
			// There is one flag per tag: it is raised at the start tag and lowered at the end tag,
			// and while it is raised the text inside goes to that field.
			bool bFilename = false ;
			bool bLowCutFilter = false ;
			bool bDaqVoltageRange = false ;
			bool bActiveChannels = false ;
			bool bDurationH = false ;
			bool bDurationM = false ;
			bool bDurationS = false ;
			bool bRepetitions = false ;
			bool bIntervalEveryH = false ;
			bool bIntervalEveryM = false ;
			bool bIntervalEveryS = false ;
			bool bEnableAcquireStorage = false ;


			// Reading starts at the reader's next node and runs until the end of node_settings or
			// of the input; fields whose tags are absent keep their current values.
			while (tr.Read())
			{
				if (tr.NodeType == XmlNodeType.Element ||
					tr.NodeType == XmlNodeType.EndElement ||
					tr.NodeType == XmlNodeType.Text)
				{
					if (tr.NodeType == XmlNodeType.Element)	 // Tag start
					{
						// Unknown element names are ignored; a stimulation element hands the
						// reader to the stimulation settings, and reading here continues from
						// wherever they leave it.
						if (tr.Name == "filename")
							bFilename = true ;
						else if (tr.Name == "low_cut_filter_Hz")
							bLowCutFilter = true ;
						else if (tr.Name == "daq_voltage_range_uV")
							bDaqVoltageRange = true ;
						else if (tr.Name == "active_channels")
							bActiveChannels = true ;
						else if (tr.Name == "duration_h")
							bDurationH = true ;
						else if (tr.Name == "duration_m")
							bDurationM = true ;
						else if (tr.Name == "duration_s")
							bDurationS = true ;
						else if (tr.Name == "acq_repetitions")
							bRepetitions = true ;
						else if (tr.Name == "interval_every_h")
							bIntervalEveryH = true ;
						else if (tr.Name == "interval_every_m")
							bIntervalEveryM = true ;
						else if (tr.Name == "interval_every_s")
							bIntervalEveryS = true ;
						else if (tr.Name == "enable_acquire_storage")
							bEnableAcquireStorage = true ;
						else if (tr.Name == "stimulation")
							stimulation.ReadFromXml(tr) ;
					}
					else if (tr.NodeType == XmlNodeType.EndElement)	 // Tag end
					{
						// Breaking here leaves the reader on the node_settings end tag, so the
						// caller can go on from there.
						if (tr.Name == "filename")
							bFilename = false ;
						else if (tr.Name == "low_cut_filter_Hz")
							bLowCutFilter = false ;
						else if (tr.Name == "daq_voltage_range_uV")
							bDaqVoltageRange = false ;
						else if (tr.Name == "active_channels")
							bActiveChannels = false ;
						else if (tr.Name == "duration_h")
							bDurationH = false ;
						else if (tr.Name == "duration_m")
							bDurationM = false ;
						else if (tr.Name == "duration_s")
							bDurationS = false ;
						else if (tr.Name == "acq_repetitions")
							bRepetitions = false ;
						else if (tr.Name == "interval_every_h")
							bIntervalEveryH = false ;
						else if (tr.Name == "interval_every_m")
							bIntervalEveryM = false ;
						else if (tr.Name == "interval_every_s")
							bIntervalEveryS = false ;
						else if (tr.Name == "enable_acquire_storage")
							bEnableAcquireStorage = false ;
						else if (tr.Name == "node_settings")
							break ;
					}
					else if (tr.NodeType == XmlNodeType.Text)	// Value
					{
						// An empty element yields no text node, so its field keeps its value; text
						// that Convert cannot parse throws, and fields read before it stay
						// changed.
						if (bFilename)
							filenameModifier = tr.Value ;
						else if (bLowCutFilter)
							lowCutFilter_Hz = Convert.ToDouble(tr.Value) ;
						else if (bDaqVoltageRange)
							electrodeVoltageRange_uV = Convert.ToInt32(tr.Value) ;
						else if (bActiveChannels)
							activeChannels = StringDefinedBoolArray.StringToArray(tr.Value, nChannels) ;
						else if (bDurationH)
							durationHours = Convert.ToInt32(tr.Value) ;
						else if (bDurationM)
							durationMinutes = Convert.ToInt32(tr.Value) ;
						else if (bDurationS)
							durationSeconds = Convert.ToDouble(tr.Value) ;
						else if (bRepetitions)
							numTraces = Convert.ToInt32(tr.Value) ;
						else if (bIntervalEveryH)
							intervalEveryHours = Convert.ToInt32(tr.Value) ;
						else if (bIntervalEveryM)
							intervalEveryMinutes = Convert.ToInt32(tr.Value) ;
						else if (bIntervalEveryS)
							intervalEverySeconds = Convert.ToDouble(tr.Value) ;
						else if( bEnableAcquireStorage)
							enableStorageAcquireNode = Convert.ToBoolean(tr.Value);
					}
				}
			}
		}
	}
}
