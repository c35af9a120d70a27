/*
 * Holds the acquisition options for a 64-channel array: file name, low-cut filter, voltage range,
 * which channels are active, trace duration, repeat count, repeat interval, storage and
 * auto-pause. Derived properties turn the split hour/minute/second fields into milliseconds and
 * into a count of 500 ms blocks. Clone makes an independent copy, with its own channel array.
 * SaveToStream and ReadFromXml write and read one node_settings XML block, pairing each field with
 * a fixed element name. The reader uses per-element flags that are set at the start tag, applied
 * to text nodes and cleared at the end tag.
 */
using System;
using System.IO;
using System.Xml;
using NationalInstruments;
using NationalInstruments.UI;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Settings object for the NoStimAcquire node. Serializable.
	/// </summary>
	public class NoStimAcquireMed64DataSettings : BaseNodeSettings
	{
		/// <summary>
		/// Read from and written to the enable_acquire_storage element.
		/// </summary>
		private bool	    enableStorageAcquireNode;

		private string		filename="";
		private double		lowCutFilter_Hz=0.1;
		/// <summary>
		/// Microvolts; the default of 5000 gives a DaqVoltageRange_V of 5.0.
		/// </summary>
		private int			electrodeVoltageRange_uV=5000;  // in uV
		/// <summary>
		/// One entry per channel, always created with nChannels (64) entries by the constructor.
		/// ReadFromXml may replace it with a new array.
		/// </summary>
		private bool[]		activeChannels;
		const  int			nChannels = 64;
		const  int			nStimulators = 4;
		private int			durationHours=0;
		private int			durationMinutes=0;
		/// <summary>
		/// Seconds may be fractional; the default of 0.5 gives a 500 ms trace.
		/// </summary>
		private double		durationSeconds=0.5;
		private int			numTraces=1;
		private int			intervalEveryHours=0;
		private int			intervalEveryMinutes=0;
		private double		intervalEverySeconds=1.0;

		const  int			numStimSteps = 8;
		/// <summary>
		/// Held only in memory; Clone, SaveToStream and ReadFromXml never touch it.
		/// </summary>
		private bool        doingInterval;
        private bool        autoPause;
        /// <summary>
		/// This constructor sets default settings, used for a new node when it is initially instantiated.
		/// </summary>
		public NoStimAcquireMed64DataSettings()
		{
			// init active channels array
			activeChannels = new bool[nChannels];
			// Every channel starts active.
			for(int i=0; i<nChannels; i++)
			{
				activeChannels[i] = true;
			}
		}

        public bool AutoPause
        {
            get { return autoPause; }
            set { autoPause = value; }
        }
        public bool DoingInterval
        {
            get { return doingInterval; }
            set { doingInterval = value; }
        }
		/// <summary>
		/// The name of the file in which to save the data. Settable.
		/// </summary>
		public string Filename
		{
			get {return filename;}
			set {filename=value;}
		}
		/// <summary>
		/// Whether this node's settings page should be shown in the node panel. Settable.
		/// </summary>
		public bool EnableStorageAcquireNode
		{
			get {return enableStorageAcquireNode;}
			set {enableStorageAcquireNode=value;}
		}
		/// <summary>
		/// The low cut filter cutoff value in Hz. Settable.
		/// </summary>
		public double LowCutFilter_Hz
		{
			get {return lowCutFilter_Hz;}
			set {lowCutFilter_Hz=value;}
		}
		/// <summary>
		/// The DAQ voltage range in muV. Settable.
		/// </summary>
		public int ElectrodeVoltageRange_uV
		{
			get {return electrodeVoltageRange_uV;}
			set {electrodeVoltageRange_uV=value;}
		}
		/// <summary>
		/// An array of booleans indicating which channels are to be displayed by the DaView display. Settable and gettable.
		/// </summary>
		public bool[] ActiveChannels_cpy
		{
			get 
			{
				// Returns a copy, so changing the returned array does not change the settings.
				if(activeChannels != null)
					return (bool[])activeChannels.Clone();
				return null;
			}
			set 
			{
				// Copies into the existing array rather than taking the caller's array. A longer
				// array makes CopyTo throw, and a shorter one leaves the later channels unchanged.
				// Null is ignored.
				if(value != null)
					value.CopyTo(activeChannels,0);
			}
		}
		/// <summary>
		/// The hours part of the settings duration. Settable.
		/// </summary>
		public int DurationHours	
		{
			get {return durationHours;}
			set {durationHours=value;}
		}
		/// <summary>
		/// The minutes part of the settings duration. Settable.
		/// </summary>
		public int DurationMinutes	
		{
			get {return durationMinutes;}
			set {durationMinutes=value;}
		}
		/// <summary>
		/// The seconds part of the settings duration. Settable.
		/// </summary>
		public double DurationSeconds	
		{
			get {return durationSeconds;}
			set {durationSeconds=value;}
		}
		/// <summary>
		/// Number of repetitions for stimulated trace acquisition. settabale.
		/// </summary>
		public int NumTraces	
		{
			get {return numTraces;}
			set {numTraces=value;}
		}
		/// <summary>
		/// Number of hours to acquire once every...?
		/// </summary>
		public int IntervalEveryHours	
		{
			get {return intervalEveryHours;}
			set {intervalEveryHours=value;}
		}
		/// <summary>
		/// Number of minutes to acquire once every...t
		/// </summary>
		public int IntervalEveryMinutes	
		{
			get {return intervalEveryMinutes;}
			set {intervalEveryMinutes=value;}
		}
		/// <summary>
		/// Number of seconds to acquire once every...
		/// </summary>
		public double IntervalEverySeconds	
		{
			get {return intervalEverySeconds;}
			set {intervalEverySeconds=value;}
		}

		/// <summary>
		/// The DAQ maximum voltage range in Volts. Gettable.
		/// </summary>
		public double DaqVoltageRange_V
		{
			// Multiplies by 1000 and divides by 1,000,000, which is dividing by 1000: 5000 uV
			// gives 5.0.
			get{ return ((double)this.electrodeVoltageRange_uV*1000.0)/1000000.0;}
		}
		/// <summary>
		/// The stimulated acquisition duration in milliseconds. Gettable. 
		/// </summary>
		public double DurationTotalMilliseconds	
		{
			get
			{
				// Takes the fractional seconds and truncates them to whole milliseconds. For
				// example, 1.2345 s gives 234 ms and 1 whole second, so the total is 1234 ms and
				// any finer fraction is lost.
				int milliseconds = (int)(1000m * ((decimal)this.durationSeconds - ((int)this.durationSeconds)));
				// TimeSpan carries overflow into the next unit, so 90 minutes is accepted and
				// counts as 1 h 30 min.
				TimeSpan ts = new TimeSpan(0,this.durationHours,this.durationMinutes,(int)this.durationSeconds,milliseconds);
				return (double)ts.TotalMilliseconds;
			}
		}
		/// <summary>
		/// The acquisition interval duration in milliseconds. Gettable. 
		/// </summary>
		public double IntervalTotalMilliseconds
		{
			get
			{
				// Uses the same truncation as DurationTotalMilliseconds; the default of 1.0 s
				// gives 0 ms plus 1 whole second, or 1000 ms.
				int milliseconds = (int)(1000.0 * (this.intervalEverySeconds - ((int)this.intervalEverySeconds)));
				TimeSpan ts = new TimeSpan(0,this.intervalEveryHours,this.intervalEveryMinutes,(int)this.intervalEverySeconds,milliseconds);
				return (double)ts.TotalMilliseconds;
			}
		}
		/// <summary>
		/// The number of data blocks making up a trace. Gettable. 
		/// </summary>
		public int NumBlocksPerTrace
		{
			// The default 500 ms gives exactly 1 block, 1234 ms gives ceiling(2.468) = 3, and a
			// zero duration gives 0 blocks.
			get	
			{
				// calculate how many 500 milliseconds  will be needed to make up 
				// settings.DurationTotalMilliseconds, and take the ceiling of that
				return (int)Math.Ceiling((double)this.DurationTotalMilliseconds/500.0);
			}
		}
		/// <summary>
		/// Returns a deep copy of this object. Overriden from abstract base class.
		/// </summary>
		/// <remarks>
		/// This function is intrinsically recursive, and works its way down into all of the pertinent
		/// node settings containers and makes deep copies of them too.
		/// </remarks>
		/// <returns>A new node settings object.</returns>
		public override object Clone()
		{
			NoStimAcquireMed64DataSettings newSettings = new NoStimAcquireMed64DataSettings();

			newSettings.filename = this.filename;
			newSettings.lowCutFilter_Hz  = this.lowCutFilter_Hz;
			newSettings.electrodeVoltageRange_uV        = this.electrodeVoltageRange_uV;

			// Clones the array so the two settings objects never share channel flags.
			// doingInterval is not copied and stays false in the new object.
			newSettings.activeChannels = (bool[])this.activeChannels.Clone();

			newSettings.durationHours = this.durationHours;
			newSettings.durationMinutes = this.durationMinutes;
			newSettings.durationSeconds = this.durationSeconds;
			newSettings.numTraces       = this.numTraces;
			newSettings.intervalEveryHours   = this.intervalEveryHours;
			newSettings.intervalEveryMinutes = this.intervalEveryMinutes;
			newSettings.intervalEverySeconds = this.intervalEverySeconds;

			newSettings.enableStorageAcquireNode = this.enableStorageAcquireNode;
			newSettings.autoPause = this.autoPause;

			return newSettings;
		}
		
		#region save/read functions
		/// <summary>
		/// This function saves the settings to an XML file. It is only called by the parent node settings object
		/// </summary>
		/// <param name="sw">The StreamWriter object within which we want the output.</param>
		public override void SaveToStream (StreamWriter sw)
		{
			// Writes values unescaped with default ToString formatting, so doubles follow the
			// current culture and bools appear as "True" or "False". ReadFromXml parses them with
			// Convert, also in the current culture.
			sw.WriteLine("            <node_settings>");
			{
				string nodeName = "filename";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, System.Security.SecurityElement.Escape(filename)));
			}
			{
				string nodeName = "low_cut_filter_Hz";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.lowCutFilter_Hz));
			}
			{
				string nodeName = "daq_voltage_range_uV";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.electrodeVoltageRange_uV));
			}
			{
				string nodeName = "active_channels";
				// The bool array is turned into text by StringDefinedBoolArray. ReadFromXml turns
				// it back with StringToArray, asking for nChannels entries.
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, ZenbeLor.Tools.String.StringDefinedBoolArray.ArrayToString(activeChannels)));
			}
			{
				string nodeName = "duration_h";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.durationHours));
			}
			{
				string nodeName = "duration_m";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.durationMinutes));
			}
			{
				string nodeName = "duration_s";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.durationSeconds));
			}
			{
				string nodeName = "acq_repetitions";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.numTraces));
			}
			{
				string nodeName = "interval_every_h";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.intervalEveryHours));
			}
			{
				string nodeName = "interval_every_m";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.intervalEveryMinutes));
			}
			{
				string nodeName = "interval_every_s";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.intervalEverySeconds));
			}
			{
				string nodeName = "enable_acquire_storage";
				// The element name differs from the property name; ReadFromXml looks for this same
				// name.
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.enableStorageAcquireNode));
			}
			{
				string nodeName = "autoPause";
				sw.WriteLine(String.Format("                <{0}>{1}</{0}>", nodeName, this.autoPause));
			}
			sw.WriteLine("            </node_settings>");
		}

		/// <summary>
		/// This function leaves the XmlTextReader in
		/// the same state in which it found it. (It reads until the </nodesettings> closing
		/// element.
		/// </summary>
		/// <param name="tr">The XmlTextReader object within which we retrieve our settings.</param>
		public override void ReadFromXml( XmlTextReader tr )
		{
			// One flag per element. A flag is true only while the reader is inside that element.
			bool	readFlag_filename=		false;
			bool	readFlag_lowCutFilter_Hz=false;
			bool	readFlag_electrodeVoltageRange_uV=	false;
			bool	readFlag_activeChannels=false;
			bool	readFlag_durationH=false;
			bool	readFlag_durationM=false;
			bool	readFlag_durationS=false;
			bool	readFlag_acqRepetitions=false;
			bool	readFlag_intervalEveryH=false;
			bool	readFlag_intervalEveryM=false;
			bool	readFlag_intervalEveryS=false;
			bool	readFlag_enableStorageAcquireNode=false;
            bool    readFlag_autoPause=false;
			// Reads forward from the reader's current position. It stops either at the closing
			// node_settings tag or when Read returns false at the end of the stream.
			while(tr.Read())
			{
				// Comments, whitespace and other node types are skipped.
				if(tr.NodeType == XmlNodeType.Element ||
					tr.NodeType == XmlNodeType.EndElement ||
					tr.NodeType == XmlNodeType.Text)
				{
					// Unlisted start tags raise no flag, so the text inside them is ignored.
					if(tr.NodeType == XmlNodeType.Element)
					{
						if(tr.Name == "filename")
						{
							readFlag_filename = true;
							continue;
						}
						if(tr.Name == "low_cut_filter_Hz")
						{
							readFlag_lowCutFilter_Hz = true;
							continue;
						}
						if(tr.Name == "daq_voltage_range_uV")
						{
							readFlag_electrodeVoltageRange_uV = true;
							continue;
						}
						if(tr.Name == "active_channels")
						{
							readFlag_activeChannels = true;
							continue;
						}
						if(tr.Name == "duration_h")
						{
							readFlag_durationH = true;
							continue;
						}
						if(tr.Name == "duration_m")
						{
							readFlag_durationM = true;
							continue;
						}
						if(tr.Name == "duration_s")
						{
							readFlag_durationS = true;
							continue;
						}
						if(tr.Name == "acq_repetitions")
						{
							readFlag_acqRepetitions = true;
							continue;
						}
						if(tr.Name == "interval_every_h")
						{
							readFlag_intervalEveryH = true;
							continue;
						}
						if(tr.Name == "interval_every_m")
						{
							readFlag_intervalEveryM = true;
							continue;
						}
						if(tr.Name == "interval_every_s")
						{
							readFlag_intervalEveryS = true;
							continue;
						}
						if(tr.Name == "enable_acquire_storage")
						{
							readFlag_enableStorageAcquireNode = true;
							continue;
						}
                        if(tr.Name == "autoPause")
                        {
                            readFlag_autoPause = true;
                            continue;
                        }
					}
					// Clearing the flag at the end tag stops later text from being applied to this
					// field.
					if(tr.NodeType == XmlNodeType.EndElement)
					{
						if(tr.Name == "filename")
						{
							readFlag_filename = false;
							continue;
						}
						if(tr.Name == "low_cut_filter_Hz")
						{
							readFlag_lowCutFilter_Hz = false;
							continue;
						}
						if(tr.Name == "daq_voltage_range_uV")
						{
							readFlag_electrodeVoltageRange_uV = false;
							continue;
						}
						if(tr.Name == "active_channels")
						{
							readFlag_activeChannels = false;
							continue;
						}
						if(tr.Name == "duration_h")
						{
							readFlag_durationH = false;
							continue;
						}
						if(tr.Name == "duration_m")
						{
							readFlag_durationM = false;
							continue;
						}
						if(tr.Name == "duration_s")
						{
							readFlag_durationS = false;
							continue;
						}
						if(tr.Name == "acq_repetitions")
						{
							readFlag_acqRepetitions = false;
							continue;
						}
						if(tr.Name == "interval_every_h")
						{
							readFlag_intervalEveryH = false;
							continue;
						}
						if(tr.Name == "interval_every_m")
						{
							readFlag_intervalEveryM = false;
							continue;
						}
						if(tr.Name == "interval_every_s")
						{
							readFlag_intervalEveryS = false;
							continue;
						}
						if(tr.Name == "enable_acquire_storage")
						{
							readFlag_enableStorageAcquireNode = false;
							continue;
						}
                        if(tr.Name == "autoPause")
                        {
                            readFlag_autoPause = false;
                            continue;
                        }
						// Returns with the reader on the closing tag, so the caller continues from
						// there.
						if(tr.Name == "node_settings")
						{
							// we have reached the end of the node_settings XmlElement - we should return to whence we came...
							return;
						}
					}
					// An empty element produces no text node and the field keeps its earlier
					// value. Text that cannot be parsed makes the Convert call throw, which leaves
					// the fields read so far already changed.
					if(tr.NodeType == XmlNodeType.Text)
					{
						if(readFlag_filename)
						{
							this.filename = tr.Value;
						}
						if(readFlag_lowCutFilter_Hz)
						{
							this.lowCutFilter_Hz = Convert.ToDouble(tr.Value);
						}
						if(readFlag_electrodeVoltageRange_uV)
						{
							this.electrodeVoltageRange_uV = Convert.ToInt32(tr.Value);
						}
						if(readFlag_activeChannels)
						{
							// Replaces the array itself rather than copying into it, so copies
							// taken earlier through ActiveChannels_cpy are unaffected.
							this.activeChannels = ZenbeLor.Tools.String.StringDefinedBoolArray.StringToArray(tr.Value, NoStimAcquireMed64DataSettings.nChannels);
						}
						if(readFlag_durationH)
						{
							this.durationHours = Convert.ToInt32(tr.Value);
						}
						if(readFlag_durationM)
						{
							this.durationMinutes = Convert.ToInt32(tr.Value);
						}
						if(readFlag_durationS)
						{
							this.durationSeconds = Convert.ToDouble(tr.Value);
						}
						if(readFlag_acqRepetitions)
						{
							this.numTraces = Convert.ToInt32(tr.Value);
						}
						if(readFlag_intervalEveryH)
						{
							this.intervalEveryHours = Convert.ToInt32(tr.Value);
						}
						if(readFlag_intervalEveryM)
						{
							this.intervalEveryMinutes = Convert.ToInt32(tr.Value);
						}
						if(readFlag_intervalEveryS)
						{
							this.intervalEverySeconds = Convert.ToDouble(tr.Value);
						}
						if(readFlag_enableStorageAcquireNode)
						{
							// Convert.ToBoolean accepts "True" and "False" in any letter case,
							// which matches what SaveToStream writes.
							this.enableStorageAcquireNode = Convert.ToBoolean(tr.Value);
						}
                        if(readFlag_autoPause)
                        {
                            this.autoPause = Convert.ToBoolean(tr.Value);
                        }
					}
				}
			}
		}
		#endregion
	}
}
