/*
 * Holds the settings for a 64-channel acquisition node with no stimulation, and writes them to and
 * reads them from a settings XML stream. Plain properties expose the stored fields.
 * DaqVoltageRange_V, DurationTotalMilliseconds, IntervalTotalMilliseconds and NumBlocksPerTrace
 * work their values out from those fields each time they are read. SaveToStream writes a
 * <node_settings> block with one element per saved value. ReadFromXml consumes the same element
 * names from a reader positioned inside that block and stops at its end tag. Clone copies every
 * field declared here, including the channel mask array, into a new instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Forms;

using ZenbeLor.Tools.String;

using ZenbeLor.Mobius.Logic;

using ZenbeLor.Tools.Diagnostics;
using System.Security;

namespace ZenbeLor.Mobius.NoStimAcquireMed64Data
{
    public class NoStimAcquireMed64DataSettings : BaseNodeSettings
    {
        /// <summary>
        /// Channel count; it sizes the activeChannels mask in the constructor and is the length
        /// passed to StringDefinedBoolArray.StringToArray when the mask is read back.
        /// </summary>
        private const int nChannels = 64;
        private const int nStimulators = 4;
        private const int numStimSteps = 8;

        bool enableStorageAcquireNode = false;

        /// <summary>
        /// A new instance keeps these defaults until they are set or loaded: one trace of 0.5 s,
        /// with a 1.0 s interval and interval mode off.
        /// </summary>
        string filename = "";
        double lowCutFilter_Hz = 0.1;
        int electrodeVoltageRange_uV = 5000;
        /// <summary>
        /// One flag per channel, index 0 to 63; the ActiveChannels_cpy setter writes into this
        /// array in place, while ReadFromXml and Clone replace it with a new array.
        /// </summary>
        bool[] activeChannels;
        /// <summary>
        /// Duration and interval are each stored as separate hour, minute and second parts, and
        /// only the seconds part may be fractional; the *TotalMilliseconds properties combine the
        /// parts.
        /// </summary>
        int durationHours = 0;
        int durationMinutes = 0;
        double durationSeconds = 0.5;
        int numTraces = 1;
        int intervalEveryHours = 0;
        int intervalEveryMinutes = 0;
        double intervalEverySeconds = 1.0;
        bool doingInterval = false;
        bool autoPause = false;

        /// <summary>
        /// Every channel flag starts true.
        /// </summary>
        public NoStimAcquireMed64DataSettings()
        {
            activeChannels = new bool[nChannels];
            for (int i = 0; i < nChannels; i++)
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

        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        public bool EnableStorageAcquireNode
        {
            get { return enableStorageAcquireNode; }
            set { enableStorageAcquireNode = value; }
        }

        public double LowCutFilter_Hz
        {
            get { return lowCutFilter_Hz; }
            set { lowCutFilter_Hz = value; }
        }

        public int ElectrodeVoltageRange_uV
        {
            get { return electrodeVoltageRange_uV; }
            set { electrodeVoltageRange_uV = value; }
        }

        /// <summary>
        /// The getter returns a copy, so changing the returned array leaves these settings
        /// untouched. The setter copies element by element into the existing array: a shorter array
        /// overwrites only the leading channels and keeps the rest, a longer one makes CopyTo
        /// throw, and null is ignored.
        /// </summary>
        public bool[] ActiveChannels_cpy
        {
            get
            {
                return activeChannels != null ? (bool[])activeChannels.Clone() : null;
            }
            set
            {
                if (value != null)
                {
                    value.CopyTo(activeChannels, 0);
                }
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

        public double DaqVoltageRange_V
        {
            // Equals the microvolt setting divided by 1000: the default 5000 gives 5.0, and 2000
            // gives 2.0.
            get { return ElectrodeVoltageRange_uV * 1000.0 / 1000000.0; }
        }
        public double DurationTotalMilliseconds // rough
        {
            get
            {
                // Splits off the fractional seconds as whole milliseconds, truncating anything
                // below one millisecond: 1.25 s gives 1 s plus 250 ms.
                int ms = (int)(1000 * (durationSeconds - (int)durationSeconds));
                // TimeSpan folds out-of-range parts into larger units, so 90 minutes counts as 1 h
                // 30 min; 0 h, 1 min and 1.25 s give 61250 ms.
                TimeSpan ts = new TimeSpan(0, durationHours, durationMinutes, (int)durationSeconds, ms);
                return ts.TotalMilliseconds;
            }
        }

        public double IntervalTotalMilliseconds // rough
        {
            get
            {
                // Same split as the duration: the default 1.0 s interval gives 1 s and 0 ms, so
                // the property returns 1000.
                int ms = (int)(1000 * (intervalEverySeconds - (int)intervalEverySeconds));
                TimeSpan ts = new TimeSpan(0, intervalEveryHours, intervalEveryMinutes, (int)intervalEverySeconds, ms);
                return ts.TotalMilliseconds;
            }
        }

        public int NumBlocksPerTrace
        {
            // Counts 500 ms blocks and rounds a partial block up: the default 0.5 s gives 1, 1.25
            // s gives 3, and a zero duration gives 0.
            get { return (int)Math.Ceiling(DurationTotalMilliseconds / 500.0); }
        }

        /// <summary>
        /// Builds a fresh instance and overwrites each field, cloning the channel array so the copy
        /// and the original do not share one mask. DoingInterval is copied here but has no element
        /// in SaveToStream or ReadFromXml, so it survives cloning but not a save and reload.
        /// </summary>
        public override object Clone()
        {
            NoStimAcquireMed64DataSettings clone = new NoStimAcquireMed64DataSettings();
            clone.filename = this.filename;
            clone.lowCutFilter_Hz = this.lowCutFilter_Hz;
            clone.electrodeVoltageRange_uV = this.electrodeVoltageRange_uV;
            clone.activeChannels = (bool[])this.activeChannels.Clone();
            clone.durationHours = this.durationHours;
            clone.durationMinutes = this.durationMinutes;
            clone.durationSeconds = this.durationSeconds;
            clone.numTraces = this.numTraces;
            clone.intervalEveryHours = this.intervalEveryHours;
            clone.intervalEveryMinutes = this.intervalEveryMinutes;
            clone.intervalEverySeconds = this.intervalEverySeconds;
            clone.enableStorageAcquireNode = this.enableStorageAcquireNode;
            clone.autoPause = this.autoPause;
            clone.doingInterval = this.doingInterval;
            return clone;
        }

        /// <summary>
        /// Writes one line per element, indented to sit inside an enclosing document. These tag
        /// names must match the names ReadFromXml checks; an element it does not recognise is
        /// skipped, and the loading instance keeps its current value.
        /// </summary>
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine(@"            <node_settings>");

            string tag = "filename";
            // Only the filename is escaped, because it is the one free-text value; the XML reader
            // unescapes it again when ReadFromXml reads tr.Value.
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, SecurityElement.Escape(filename)));

            tag = "low_cut_filter_Hz";
            // Numbers and booleans use default String.Format output under the current culture,
            // which the culture-sensitive Convert calls in ReadFromXml parse back; booleans appear
            // as True or False.
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, lowCutFilter_Hz));

            tag = "daq_voltage_range_uV";
            // The element daq_voltage_range_uV carries electrodeVoltageRange_uV, and ReadFromXml
            // maps it back to the same field.
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, electrodeVoltageRange_uV));

            tag = "active_channels";
            // The 64-flag mask is turned into text by StringDefinedBoolArray.ArrayToString and
            // read back with StringToArray.
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, StringDefinedBoolArray.ArrayToString(activeChannels)));

            tag = "duration_h";
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, durationHours));

            tag = "duration_m";
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, durationMinutes));

            tag = "duration_s";
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, durationSeconds));

            tag = "acq_repetitions";
            // The repetition count is stored under acq_repetitions and maps to numTraces.
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, numTraces));

            tag = "interval_every_h";
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, intervalEveryHours));

            tag = "interval_every_m";
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, intervalEveryMinutes));

            tag = "interval_every_s";
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, intervalEverySeconds));

            tag = "enable_acquire_storage";
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, enableStorageAcquireNode));

            tag = "autoPause";
            sw.WriteLine(String.Format(@"                <{0}>{1}</{0}>", tag, autoPause));

            sw.WriteLine(@"            </node_settings>");
        }

        /// <summary>
        /// Reads forward from the reader's current position, keeping one flag per known element. A
        /// start tag sets its flag, the matching end tag clears it, and a text node is parsed into
        /// every field whose flag is set. Unknown elements are ignored, and missing or empty
        /// elements leave the current value unchanged. Reading stops at &lt;/node_settings&gt; or
        /// at the end of the stream.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            bool filenameTag = false;
            bool lowCutTag = false;
            bool daqTag = false;
            bool activeTag = false;
            bool durationHTag = false;
            bool durationMTag = false;
            bool durationSTag = false;
            bool acqRepTag = false;
            bool intervalHTag = false;
            bool intervalMTag = false;
            bool intervalSTag = false;
            bool acqStorageTag = false;
            bool autoPauseTag = false;

            // A malformed number or boolean makes Convert throw, and fields read before it stay
            // updated.
            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        // Each match ends with continue, which skips the remaining name checks for
                        // this node.
                        if (tr.Name == "filename")
                        {
                            filenameTag = true;
                            continue;
                        }

                        if (tr.Name == "low_cut_filter_Hz")
                        {
                            lowCutTag = true;
                            continue;
                        }

                        if (tr.Name == "daq_voltage_range_uV")
                        {
                            daqTag = true;
                            continue;
                        }

                        if (tr.Name == "active_channels")
                        {
                            activeTag = true;
                            continue;
                        }

                        if (tr.Name == "duration_h")
                        {
                            durationHTag = true;
                            continue;
                        }

                        if (tr.Name == "duration_m")
                        {
                            durationMTag = true;
                            continue;
                        }

                        if (tr.Name == "duration_s")
                        {
                            durationSTag = true;
                            continue;
                        }

                        if (tr.Name == "acq_repetitions")
                        {
                            acqRepTag = true;
                            continue;
                        }

                        if (tr.Name == "interval_every_h")
                        {
                            intervalHTag = true;
                            continue;
                        }

                        if (tr.Name == "interval_every_m")
                        {
                            intervalMTag = true;
                            continue;
                        }

                        if (tr.Name == "interval_every_s")
                        {
                            intervalSTag = true;
                            continue;
                        }

                        if (tr.Name == "enable_acquire_storage")
                        {
                            acqStorageTag = true;
                            continue;
                        }

                        if (tr.Name == "autoPause")
                        {
                            autoPauseTag = true;
                            continue;
                        }
                    }
                    else if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "filename")
                        {
                            filenameTag = false;
                            continue;
                        }

                        if (tr.Name == "low_cut_filter_Hz")
                        {
                            lowCutTag = false;
                            continue;
                        }

                        if (tr.Name == "daq_voltage_range_uV")
                        {
                            daqTag = false;
                            continue;
                        }

                        if (tr.Name == "active_channels")
                        {
                            activeTag = false;
                            continue;
                        }

                        if (tr.Name == "duration_h")
                        {
                            durationHTag = false;
                            continue;
                        }

                        if (tr.Name == "duration_m")
                        {
                            durationMTag = false;
                            continue;
                        }

                        if (tr.Name == "duration_s")
                        {
                            durationSTag = false;
                            continue;
                        }

                        if (tr.Name == "acq_repetitions")
                        {
                            acqRepTag = false;
                            continue;
                        }

                        if (tr.Name == "interval_every_h")
                        {
                            intervalHTag = false;
                            continue;
                        }

                        if (tr.Name == "interval_every_m")
                        {
                            intervalMTag = false;
                            continue;
                        }

                        if (tr.Name == "interval_every_s")
                        {
                            intervalSTag = false;
                            continue;
                        }

                        if (tr.Name == "enable_acquire_storage")
                        {
                            acqStorageTag = false;
                            continue;
                        }

                        if (tr.Name == "autoPause")
                        {
                            autoPauseTag = false;
                            continue;
                        }

                        // Closing the settings block ends the read and leaves the reader on that
                        // end tag for the caller.
                        if (tr.Name == "node_settings")
                        {
                            return;
                        }
                    }
                    else if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (filenameTag)
                        {
                            // Value comes back unescaped, which undoes SecurityElement.Escape in
                            // SaveToStream.
                            filename = tr.Value;
                        }

                        if (lowCutTag)
                        {
                            lowCutFilter_Hz = Convert.ToDouble(tr.Value);
                        }

                        if (daqTag)
                        {
                            electrodeVoltageRange_uV = Convert.ToInt32(tr.Value);
                        }

                        if (activeTag)
                        {
                            // Replaces the mask array with the parsed one instead of copying into
                            // the existing array.
                            activeChannels = StringDefinedBoolArray.StringToArray(tr.Value, nChannels);
                        }
                        if (durationHTag)
                        {
                            durationHours = Convert.ToInt32(tr.Value);
                        }

                        if (durationMTag)
                        {
                            durationMinutes = Convert.ToInt32(tr.Value);
                        }

                        if (durationSTag)
                        {
                            durationSeconds = Convert.ToDouble(tr.Value);
                        }

                        if (acqRepTag)
                        {
                            numTraces = Convert.ToInt32(tr.Value);
                        }

                        if (intervalHTag)
                        {
                            intervalEveryHours = Convert.ToInt32(tr.Value);
                        }

                        if (intervalMTag)
                        {
                            intervalEveryMinutes = Convert.ToInt32(tr.Value);
                        }

                        if (intervalSTag)
                        {
                            intervalEverySeconds = Convert.ToDouble(tr.Value);
                        }

                        if (acqStorageTag)
                        {
                            // Convert.ToBoolean accepts True or False in any letter case, which
                            // covers what SaveToStream writes.
                            enableStorageAcquireNode = Convert.ToBoolean(tr.Value);
                        }

                        if (autoPauseTag)
                        {
                            autoPause = Convert.ToBoolean(tr.Value);
                        }
                    }
                }
            }
        }
    }
}
