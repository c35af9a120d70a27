/*
 * Holds the settings for replaying a raw recording: a file and its data directory, an inclusive
 * range of traces, a time window in milliseconds, on/off flags for 64 channels, and a delay. Trace
 * numbers are zero-based in memory. SaveToStream writes them one-based inside a node_settings
 * element, and ReadFromXml subtracts one again, so a save followed by a read restores the same
 * range. ReadFromXml stops at the closing node_settings tag. Clone copies every field and gives
 * the copy its own channel array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.String;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// Summary description for ReplayRawDataSettings.
    /// </summary>
    public class ReplayRawDataSettings : BaseNodeSettings
    {
        #region Constants
        /// <summary>
        /// This count sets the channel array's length in the constructor, bounds the loop in
        /// NumActiveChannels, and is the length passed to StringToArray when reading.
        /// </summary>
        private const int nChannels = 64;
        #endregion

        #region Fields
        private string filename = null;
        /// <summary>
        /// Both trace bounds are zero-based and inclusive, so the defaults of 0 and 0 request one
        /// trace.
        /// </summary>
        private int traceFrom = 0;
        private int traceTo = 0;
        private double timeFrom_ms = 0;
        /// <summary>
        /// The default time window runs from 0 ms to 1 ms.
        /// </summary>
        private double timeTo_ms = 1;
        /// <summary>
        /// Only the constructor, Clone and ReadFromXml put a new array here; the ActiveChannels_cpy
        /// setter copies into the existing one.
        /// </summary>
        private bool[] activeChannels;
        private int delay_ms;
        private string currentDataDirectory;
        #endregion

        #region Constructors
        /// <summary>
        /// Sole constructor
        /// </summary>
        public ReplayRawDataSettings()
        {
            // by default all channels are active
            activeChannels = new bool[nChannels];
            // Every flag starts true, so a new object replays all channels and NumActiveChannels
            // returns 64.
            for (int i = 0; i < nChannels; i++)
            {
                activeChannels[i] = true;
            }
        }
        #endregion

        #region Properties
        public string CurrentDataDirectory
        {
            get { return currentDataDirectory; }
            set { currentDataDirectory = value; }
        }

        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        public int TraceFrom
        {
            get { return traceFrom; }
            set { traceFrom = value; }
        }

        public int TraceTo
        {
            get { return traceTo; }
            set { traceTo = value; }
        }

        public double TimeFrom_ms
        {
            get { return timeFrom_ms; }
            set { timeFrom_ms = value; }
        }

        public double TimeTo_ms
        {
            get { return timeTo_ms; }
            set { timeTo_ms = value; }
        }

        public int NumActiveChannels
        {
            get
            {
                int count = 0;
                // The loop always runs nChannels times, so the array must hold at least 64
                // entries.
                for (int i = 0; i < nChannels; i++)
                {
                    if (activeChannels[i]) count++;
                }
                return count;
            }
        }

        public bool[] ActiveChannels_cpy
        {
            get
            {
                // Callers get a copy, so changing the returned array leaves these settings
                // unchanged.
                if (activeChannels != null) return (bool[])activeChannels.Clone();
                return null;
            }
            set
            {
                // Values are copied into the existing array. A shorter value changes only the
                // leading channels, a longer one makes CopyTo throw, and null is ignored.
                if (value != null) value.CopyTo(activeChannels, 0);
            }
        }

        public int Delay_ms
        {
            get { return delay_ms; }
            set { delay_ms = value; }
        }
        
        /// <summary>
        /// Read only num number of trace requested
        /// </summary>
        public int NumTracesRequested
        {
            // Both ends are counted. For example, traceFrom 2 and traceTo 5 give 5 - 2 + 1 = 4
            // traces, and traceTo below traceFrom gives zero or less.
            get { return (traceTo - traceFrom) + 1; }
        }
        #endregion

        #region Methods
        public override object Clone()
        {
            ReplayRawDataSettings newRRD = new ReplayRawDataSettings();
            newRRD.filename = filename;
            newRRD.traceFrom = traceFrom;
            newRRD.traceTo = traceTo;
            newRRD.timeFrom_ms = timeFrom_ms;
            newRRD.timeTo_ms = timeTo_ms;
            newRRD.currentDataDirectory = currentDataDirectory;
            newRRD.delay_ms = delay_ms;
            // Without this clone, both objects would share one channel array and a change to
            // either would show in the other.
            newRRD.activeChannels = (bool[])activeChannels.Clone();
            return newRRD;
        }

        #region SaveToFile/Read FromFile methods
        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <{0}>", nodeSettingsTag);
            sw.WriteLine("                <{0}>{1}</{0}>", filenameTag, StringAids.CleanXmlString(filename));
            // Converts to one-based numbering, so an internal traceFrom of 0 is written as 1.
            sw.WriteLine("                <{0}>{1}</{0}>", traceFromTag, traceFrom + 1);
            sw.WriteLine("                <{0}>{1}</{0}>", traceToTag, traceTo + 1);
            // Doubles are formatted with the writer's format provider, and ReadFromXml parses them
            // with the current culture. A culture that uses a decimal comma affects both sides the
            // same way.
            sw.WriteLine("                <{0}>{1}</{0}>", timeFromTag, timeFrom_ms);
            sw.WriteLine("                <{0}>{1}</{0}>", timeToTag, timeTo_ms);
            // The channel flags become one string here and are rebuilt by
            // StringDefinedBoolArray.StringToArray in ReadFromXml.
            sw.WriteLine("                <{0}>{1}</{0}>", activeChannelsTag, StringDefinedBoolArray.ArrayToString(this.activeChannels));
            sw.WriteLine("                <{0}>{1}</{0}>", delayTag, delay_ms);
            sw.WriteLine("                <{0}>{1}</{0}>", currentDataDirectoryTag, StringAids.CleanXmlString(currentDataDirectory));
            sw.WriteLine("            </{0}>", nodeSettingsTag);
        }

        #region Xml file markers
        private const string nodeSettingsTag = "node_settings";
        private const string filenameTag = "filename";
        private const string traceFromTag = "trace_from";
        private const string traceToTag = "trace_to";
        private const string timeFromTag = "trace_time_from";
        private const string timeToTag = "trace_time_to";
        private const string activeChannelsTag = "active_channels";
        private const string delayTag = "delay_ms";
        private const string currentDataDirectoryTag = "currentDataDirectory";
        #endregion

        /// <summary>
        /// Each known start tag raises a flag, its end tag lowers it, and text read while a flag is
        /// up is stored in the matching field.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            // flags to tell where we are in the file while reading
            bool readFilename = false;
            bool readTraceFrom = false;
            bool readTraceTo = false;
            bool readTimeFrom = false;
            bool readTimeTo = false;
            bool readActiveChannels = false;
            bool readDelay = false;
            bool readCurrentDataDirectory = false;

            // read the tags
            while (tr.Read())
            {
                // Whitespace, comments and other node types fall outside this test and are
                // skipped.
                if (tr.NodeType == XmlNodeType.Element ||
                    tr.NodeType == XmlNodeType.EndElement ||
                    tr.NodeType == XmlNodeType.Text)
                {
                    // node is beginning of tag
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        // An element with an unknown name changes no flag, so its text is ignored.
                        if (tr.Name == filenameTag) readFilename = true;
                        else if (tr.Name == traceFromTag) readTraceFrom = true;
                        else if (tr.Name == traceToTag) readTraceTo = true;
                        else if (tr.Name == timeFromTag) readTimeFrom = true;
                        else if (tr.Name == timeToTag) readTimeTo = true;
                        else if (tr.Name == activeChannelsTag) readActiveChannels = true;
                        else if (tr.Name == delayTag) readDelay = true;
                        else if (tr.Name == currentDataDirectoryTag) readCurrentDataDirectory = true;
                    }
                        // node is end of tag
                    else if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        // End tags lower the flags. The closing node_settings tag returns; if it
                        // never appears, reading continues to the end of the input.
                        if (tr.Name == filenameTag) readFilename = false;
                        else if (tr.Name == traceFromTag) readTraceFrom = false;
                        else if (tr.Name == traceToTag) readTraceTo = false;
                        else if (tr.Name == timeFromTag) readTimeFrom = false;
                        else if (tr.Name == timeToTag) readTimeTo = false;
                        else if (tr.Name == activeChannelsTag) readActiveChannels = false;
                        else if (tr.Name == delayTag) readDelay = false;
                        else if (tr.Name == currentDataDirectoryTag) readCurrentDataDirectory = false;
                        else if (tr.Name == nodeSettingsTag) return;
                    }
                        // node is text between the tags
                    else if (tr.NodeType == XmlNodeType.Text)
                    {
                        // Each raised flag is tested on its own. An empty element produces no text
                        // node, so its field keeps its earlier value.
                        if (readFilename) filename = tr.Value;
                        // Subtracting one undoes the one-based saving, so a saved 1 becomes 0.
                        // Text that is not a number makes Convert throw, which ends the read.
                        if (readTraceFrom) traceFrom = Convert.ToInt32(tr.Value) - 1;
                        if (readTraceTo) traceTo = Convert.ToInt32(tr.Value) - 1;
                        if (readTimeFrom) timeFrom_ms = Convert.ToDouble(tr.Value);
                        if (readTimeTo) timeTo_ms = Convert.ToDouble(tr.Value);
                        // The whole array is replaced by a new one built from the text, with
                        // nChannels as the requested length.
                        if (readActiveChannels) this.activeChannels = StringDefinedBoolArray.StringToArray(tr.Value, nChannels);
                        if (readDelay) delay_ms = Convert.ToInt32(tr.Value);
                        if (readCurrentDataDirectory) currentDataDirectory = tr.Value;
                    }
                } //end if (tr.NodeType || tr.EndNodeType || tr.Text)
            } //end while
        } //end ReadFromXml
        #endregion

        #endregion
    }
}
