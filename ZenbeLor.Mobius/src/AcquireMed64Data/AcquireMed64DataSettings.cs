/*
 * Holds the settings of a 64-channel data-acquisition node: which channels are active, the low-cut
 * filter, the electrode voltage range, how long each trace lasts and how often acquisition
 * repeats, a storage flag and nested stimulation settings. Calculated properties turn the separate
 * hour, minute and second fields into milliseconds and a count of 500 ms blocks. Clone copies
 * every field into a new instance. SaveToStream and ReadFromXml round-trip the settings as a
 * node_settings element and must use the same child element names, while doingInterval is neither
 * written nor read.
 */
using System;
using System.IO;
using System.Xml;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.String;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.AcquireMed64Data
{

    /// <summary>
    /// Contains information about the data acquisition 
    /// </summary>
    /// 
    //++++++++++++++++++++++++++++++++++++++++++++++++++
    //
    //++++++++++++++++++++++++++++++++++++++++++++++++++
    public class AcquireMed64DataSettings : BaseNodeSettings
    {
        #region Properties
        /// <summary>
        /// Fixed channel count; it sizes activeChannels in the constructor and is the length passed
        /// to StringToArray when the mask is read back from XML.
        /// </summary>
        private const int nChannels = 64;
        /// <summary>
        /// Copied by Clone and saved under the element enable_acquire_storage.
        /// </summary>
        private bool enableStorageAcquireNode = false; // create and register the storage node
        private string filenameModifier = String.Empty;
        private double lowCutFilter_Hz = 0.1;
        /// <summary>
        /// Kept in microvolts; DaqVoltageRange_V derives the value in volts, so the default 5000
        /// gives 5.0.
        /// </summary>
        private int electrodeVoltageRange_uV = 5000; // increased to 5000 uV from 500 uV = 0.5 mV
        private bool[] activeChannels = null;


        //++++++++++++++++++++++++++++++++++++++++++++++++++
        //
        //++++++++++++++++++++++++++++++++++++++++++++++++++
        public AcquireMed64DataSettings()
        {
            // Every channel starts active, so a new instance has all 64 enabled until a setter,
            // Clone or ReadFromXml overwrites the mask.
            activeChannels = new bool[nChannels];
            for (int i = 0; i < nChannels; i++) activeChannels[i] = true;
        }

        /// <summary>
        /// 
        /// </summary>
        public bool EnableStorageAcquireNode
        {
            get { return enableStorageAcquireNode; }
            set { enableStorageAcquireNode = value; }
        }


        /// <summary>
        /// 
        /// </summary>
        public string FilenameModifier
        {
            get { return filenameModifier; }
            set { filenameModifier = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public double LowCutFilter_Hz
        {
            get { return lowCutFilter_Hz; }
            set { lowCutFilter_Hz = value; }
        }



        /// <summary>
        /// 
        /// </summary>
        public int ElectrodeVoltageRange_uV
        {
            get { return electrodeVoltageRange_uV; }
            set { electrodeVoltageRange_uV = value; }
        }


        /// <summary>
        /// 
        /// </summary>
        public bool[] ActiveChannels_cpy
        {
            get
            {
                // Returns a copy, so changing the returned array never alters this object's mask;
                // the result is null only if the field itself is null.
                if (activeChannels != null)
                    return (bool[])activeChannels.Clone();
                return null;
            }
            set
            {
                // Copies into the existing 64-entry array instead of replacing it: a shorter array
                // changes only the leading entries, a longer one makes Array.CopyTo throw, and
                // null is ignored.
                if (value != null)
                    value.CopyTo(activeChannels, 0);
            }
        }

        /// <summary>
        /// Hours, minutes and seconds are kept apart and only combined in
        /// DurationTotalMilliseconds.
        /// </summary>
        private int durationHours = 0;
        /// <summary>
        /// 
        /// </summary>
        public int DurationHours
        {
            get { return durationHours; }
            set { durationHours = value; }
        }


        private int durationMinutes = 0;
        /// <summary>
        /// 
        /// </summary>
        public int DurationMinutes
        {
            get { return durationMinutes; }
            set { durationMinutes = value; }
        }


        /// <summary>
        /// The default of 0.5 s gives DurationTotalMilliseconds = 500 and so NumBlocksPerTrace = 1.
        /// </summary>
        private double durationSeconds = 0.5; // reduced to speed phase I (sec)
        /// <summary>
        /// 
        /// </summary>
        public double DurationSeconds
        {
            get { return durationSeconds; }
            set { durationSeconds = value; }
        }


        /// <summary>
        /// Saved and read under the element name acq_repetitions.
        /// </summary>
        private int numTraces = 1;
        /// <summary>
        /// how many traces to collect within each acquire node
        /// </summary>
        public int NumTraces
        {
            get { return numTraces; }
            set { numTraces = value; }
        }


        private int intervalEveryHours = 0;
        /// <summary>
        /// 
        /// </summary>
        public int IntervalEveryHours
        {
            get { return intervalEveryHours; }
            set { intervalEveryHours = value; }
        }


        private int intervalEveryMinutes = 0;
        /// <summary>
        /// 
        /// </summary>
        public int IntervalEveryMinutes
        {
            get { return intervalEveryMinutes; }
            set { intervalEveryMinutes = value; }
        }

        /// <summary>
        /// Copied by Clone but not saved or read by the XML methods, so after ReadFromXml it keeps
        /// whatever value the object already had.
        /// </summary>
        private bool doingInterval = false;
        public bool DoingInterval
        {
            get { return doingInterval; }
            set { doingInterval = value; }
        }
        
        /// <summary>
        /// The default of 1.0 s with zero hours and minutes gives IntervalTotalMilliseconds = 1000.
        /// </summary>
        private double intervalEverySeconds = 1.0;
        /// <summary>
        /// 
        /// </summary>
        public double IntervalEverySeconds
        {
            get { return intervalEverySeconds; }
            set { intervalEverySeconds = value; }
        }
        
        /// <summary>
        /// Public field; Clone replaces it with a clone of its own, and SaveToStream writes its XML
        /// nested inside node_settings.
        /// </summary>
        public StimulationSettings stimulation = new StimulationSettings();
        
        #endregion 

        #region Calculated_Properties
        /// <summary>
        /// 
        /// </summary>
        //+++ this converts the voltage range to its value in the DAQ specifier
        public double DaqVoltageRange_V {  get { return ElectrodeVoltageRange_uV * 1000.0 / 1.0e6;  } } // multiply by 1000.0 to make uV to mV


        /// <summary>
        /// 
        /// </summary>
        public double DurationTotalMilliseconds
        {
            get
            {
                // Splits the fractional seconds into whole milliseconds, truncated rather than
                // rounded; 2.25 s gives 250 ms here and 2 whole seconds in the next line.
                int fracSec_ms = (int)(1000.0 * (durationSeconds - (int)durationSeconds));
                // TimeSpan accepts components beyond their usual range, so 90 minutes is valid;
                // for example, 0 h, 1 min and 2.25 s gives 62250 ms.
                TimeSpan t = new TimeSpan(0, durationHours, durationMinutes, (int)durationSeconds, fracSec_ms);
                return t.TotalMilliseconds;
            }
        }


        /// <summary>
        /// 
        /// </summary>
        public double IntervalTotalMilliseconds
        {
            get
            {
                // Same split as for the duration; 1.5 s gives 500 ms here and 1 whole second
                // below.
                int fracSec_ms =  (int)( 1000.0 * (intervalEverySeconds - (int)intervalEverySeconds ) );
                // Days are always 0; for example, 0 h, 2 min and 1.5 s gives 121500 ms.
                TimeSpan t = new TimeSpan(0, intervalEveryHours, intervalEveryMinutes, (int)intervalEverySeconds, fracSec_ms);
                return t.TotalMilliseconds;
            }
        }
        /// <summary>
        /// Number of 500 ms blocks needed to cover the trace duration
        /// </summary>
        public int NumBlocksPerTrace
        {
            // Rounds up so that a partial block still counts: 1200 ms / 500 = 2.4 gives 3 blocks,
            // 500 ms gives exactly 1, and a duration of 0 gives 0.
            get { return (int) Math.Ceiling( DurationTotalMilliseconds / 500 ); }
        }

        #endregion


        /// <summary>
        /// Create a deep copy of this object
        /// </summary>
        /// <returns></returns>
        #region CLONE

        public override object Clone()
        {
            // The new instance starts with all channels active, but every field is overwritten
            // below, so those constructor defaults don't survive.
            AcquireMed64DataSettings ads = new AcquireMed64DataSettings();
            ads.filenameModifier = filenameModifier;
            ads.lowCutFilter_Hz = lowCutFilter_Hz;
            ads.electrodeVoltageRange_uV = electrodeVoltageRange_uV;
            // Copies the array so that the clone and the original never share one channel mask.
            ads.activeChannels = (bool[])activeChannels.Clone();
            ads.durationHours = durationHours;
            ads.durationMinutes = durationMinutes;
            ads.durationSeconds = durationSeconds;
            ads.numTraces = numTraces;
            ads.intervalEveryHours = intervalEveryHours;
            ads.intervalEveryMinutes = intervalEveryMinutes;
            ads.intervalEverySeconds = intervalEverySeconds;
            ads.doingInterval = doingInterval;

            // The nested settings are cloned as well, so changing the clone's stimulation leaves
            // this object's stimulation unchanged.
            ads.stimulation = (StimulationSettings)stimulation.Clone();

            ads.enableStorageAcquireNode = enableStorageAcquireNode;
            
            return ads;
        }
        #endregion
        
        
        #region XML_RW
        //++++++++++++++++++++++++++++++++++++++++++++++++++
        // XML File Input/Output
        //++++++++++++++++++++++++++++++++++++++++++++++++++

        /// <summary>
        /// Save all of these settings to a stream. Presently uses XML to construct the data
        /// </summary>
        /// <param name="sw"></param>
        #region Save to Stream

        public override void SaveToStream(StreamWriter sw)
        {
            // Save out the filename
            sw.WriteLine("            <node_settings>");

            // NOTE: static strings can be used here because the name of each element
            // will be static in each version. However, it makes altering the code
            // much easier if I use dynamic labels here. Later if this is too slow,
            // do it the old way for speed.
            string s = "filename";
            // Only the free-text filename is escaped for XML; ReadFromXml gets the unescaped text
            // back from the reader's Value.
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>",s, System.Security.SecurityElement.Escape(this.filenameModifier)));// xml-encoded

            s = "low_cut_filter_Hz";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", s, this.lowCutFilter_Hz));

            s = "daq_voltage_range_uV";
            // The element name says DAQ, but the value stored is the electrode range in
            // microvolts, not the converted DAQ range.
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", s, this.electrodeVoltageRange_uV));

            s = "active_channels";
            // The mask is encoded by StringDefinedBoolArray and decoded on reading with
            // StringToArray and nChannels.
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", s, StringDefinedBoolArray.ArrayToString(this.activeChannels)));

            s = "duration_h";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", s, this.durationHours));

            s = "duration_m";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", s, this.durationMinutes));

            s = "duration_s";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", s, this.durationSeconds));

            s = "acq_repetitions";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", s, this.numTraces));

            s = "interval_every_h";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", s, this.intervalEveryHours));

            s = "interval_every_m";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", s, this.intervalEveryMinutes));

            s = "interval_every_s";
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", s, this.intervalEverySeconds));

            s = "enable_acquire_storage";
            // A bool prints as True or False, which Convert.ToBoolean accepts when reading.
            sw.WriteLine(string.Format("                <{0}>{1}</{0}>", s, this.enableStorageAcquireNode));
            
            // Stimulation writes its own element before node_settings is closed, which is where
            // ReadFromXml looks for it.
            stimulation.SaveToStream(sw);

            sw.WriteLine("            </node_settings>");

        }
        #endregion

        /// <summary>
        /// Read the settings relating to these objects from the stream passed in.
        /// </summary>
        /// <param name="tr"></param>
        #region ReadFromXml

        public override void ReadFromXml(XmlTextReader tr)
        {
            // Each flag is true only between its element's start and end tags, so the Text node in
            // between goes to the matching field.
            bool readFilename = false;
            bool readLowCut = false;
            bool readVoltageRange = false;
            bool readActiveChannels = false;
            bool readDur_h = false;
            bool readDur_m = false;
            bool readDur_s = false;
            bool rd_numTraces = false;
            bool readIntvl_h = false;
            bool readIntvl_m = false;
            bool readIntvl_s = false;
            bool readEnableAcquireStorageNode = false;
            
            // Reads until the closing node_settings tag returns; if the stream ends first, the
            // loop simply stops.
            while (tr.Read())
            {
                // Whitespace, comments and other node types are skipped.
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "filename")
                        {
                            readFilename = true;
                        }
                        else if (tr.Name == "low_cut_filter_Hz")
                        {
                            readLowCut = true;
                        }
                        else if (tr.Name == "daq_voltage_range_uV")
                        {
                            readVoltageRange = true;
                        }
                        else if (tr.Name == "active_channels")
                        {
                            readActiveChannels = true;
                        }
                        else if (tr.Name == "duration_h")
                        {
                            readDur_h = true;
                        }
                        else if (tr.Name == "duration_m")
                        {
                            readDur_m = true;
                        }
                        else if (tr.Name == "duration_s")
                        {
                            readDur_s = true;
                        }
                        else if (tr.Name == "acq_repetitions")
                        {
                            rd_numTraces = true;
                        }
                        else if (tr.Name == "interval_every_h")
                        {
                            readIntvl_h = true;
                        }
                        else if (tr.Name == "interval_every_m")
                        {
                            readIntvl_m = true;
                        }
                        else if (tr.Name == "interval_every_s")
                        {
                            readIntvl_s = true;
                        }
                        else if (tr.Name == "enable_acquire_storage")
                        {
                            readEnableAcquireStorageNode = true;
                        }
                        else if (tr.Name == "stimulation")
                        {
                            // The reader is handed over while it sits on the stimulation start
                            // tag, and this loop resumes with whatever node follows where that
                            // call leaves it.
                            stimulation.ReadFromXml(tr);
                        }
                    }
                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "filename")
                        {
                            readFilename = false;
                        }
                        else if (tr.Name == "low_cut_filter_Hz")
                        {
                            readLowCut = false;
                        }
                        else if (tr.Name == "daq_voltage_range_uV")
                        {
                            readVoltageRange = false;
                        }
                        else if (tr.Name == "active_channels")
                        {
                            readActiveChannels = false;
                        }
                        else if (tr.Name == "duration_h")
                        {
                            readDur_h = false;
                        }
                        else if (tr.Name == "duration_m")
                        {
                            readDur_m = false;
                        }
                        else if (tr.Name == "duration_s")
                        {
                            readDur_s = false;
                        }
                        else if (tr.Name == "acq_repetitions")
                        {
                            rd_numTraces = false;
                        }
                        else if (tr.Name == "interval_every_h")
                        {
                            readIntvl_h = false;
                        }
                        else if (tr.Name == "interval_every_m")
                        {
                            readIntvl_m = false;
                        }
						else if (tr.Name == "interval_every_s")
						{
							readIntvl_s = false;
						}
						else if (tr.Name == "enable_acquire_storage")
						{
							readEnableAcquireStorageNode = false;
						}
						else if (tr.Name == "node_settings")
                        {
                            // Ends reading on this object's own closing tag, with the reader left
                            // on that end element for the caller.
                            return;
                        }
                    }
                    // An element written with empty content, such as <filename></filename>,
                    // produces no Text node, so its field keeps its previous value.
                    if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (readFilename)
                        {
                            this.filenameModifier = tr.Value;
                        }
                        if (readLowCut)
                        {
                            // Convert throws FormatException on text that is not a number, which
                            // aborts the read with only the fields before it updated.
                            lowCutFilter_Hz = Convert.ToDouble(tr.Value);
                        }
                        if (readVoltageRange)
                        {
                            electrodeVoltageRange_uV = Convert.ToInt32(tr.Value);
                        }
                        if (readActiveChannels)
                        {
                            // Replaces the array with a newly decoded one instead of copying into
                            // it, unlike the ActiveChannels_cpy setter.
                            this.activeChannels = StringDefinedBoolArray.StringToArray(tr.Value, nChannels);
                        }
                        if (readDur_h)
                        {
                            this.durationHours = Convert.ToInt32(tr.Value);
                        }
                        if (readDur_m)
                        {
                            this.durationMinutes = Convert.ToInt32(tr.Value);
                        }
                        if (readDur_s)
                        {
                            this.durationSeconds = Convert.ToDouble(tr.Value);
                        }
                        if (rd_numTraces)
                        {
                            numTraces = Convert.ToInt32(tr.Value);
                        }
                        if (readIntvl_h)
                        {
                            this.intervalEveryHours = Convert.ToInt32(tr.Value);
                        }
                        if (readIntvl_m)
                        {
                            this.intervalEveryMinutes = Convert.ToInt32(tr.Value);
                        }
                        if (readIntvl_s)
                        {
                            this.intervalEverySeconds = Convert.ToDouble(tr.Value);
                        }
                        if (readEnableAcquireStorageNode)
                        {
                            // Convert.ToBoolean accepts True and False in any letter case and
                            // throws on anything else.
                            this.enableStorageAcquireNode = Convert.ToBoolean(tr.Value);
                        }
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
