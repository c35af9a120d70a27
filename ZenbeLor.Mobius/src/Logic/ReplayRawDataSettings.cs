/*
 * Holds the settings for replaying a raw recording: the file and its directory, a range of traces
 * and a time window within each trace, which of 64 channels to use, and a delay. Trace numbers are
 * kept zero-based in memory and written one-based in XML, and ReadFromXml undoes the shift, so a
 * save followed by a read restores the same values. Clone gives an independent copy that has its
 * own channel array.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
    public class ReplayRawDataSettings : BaseNodeSettings
    {
        // Standard constants
        const int nChannels = 64;

        // ===== Member variables =====
        string filename;
        /// <summary>
        /// Zero-based index of the first trace to replay; traceTo is the last trace and is
        /// included.
        /// </summary>
        int traceFrom;
        int traceTo;
        double timeFrom_ms;
        /// <summary>
        /// The default window runs from 0 ms to 1 ms.
        /// </summary>
        double timeTo_ms = 1;
        bool[] activeChannels;

        int delay_ms;

        string currentDataDirectory;

        // ===== Methods =====

        public ReplayRawDataSettings()
        {
            // Always 64 entries, all true, so a new settings object replays every channel.
            activeChannels = new bool[nChannels];

            // default to all ON
            for (int ii = 0; ii < nChannels; ii++)
                activeChannels[ii] = true;
        }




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
                // Loops over nChannels, so activeChannels must have at least 64 entries, as the
                // constructor creates it.
                int count = 0;
                for (int ii = 0; ii < nChannels; ii++)
                    if (activeChannels[ii])
                        count++;

                return count;
            }
        }

        public bool[] ActiveChannels_cpy
        {
            get
            {
                // The getter hands out a copy, so callers cannot change the settings through it.
                // The setter copies into the existing array instead of keeping the caller's: a
                // shorter array changes only the leading channels, a longer one makes CopyTo
                // throw, and null is ignored.
                if (activeChannels != null)
                    return (bool[])activeChannels.Clone();
                return null;
            }
            set { if (value != null) value.CopyTo(activeChannels, 0); }
        }


        public int Delay_ms
        {
            get { return delay_ms; }
            set { delay_ms = value; }
        }

        public int NumTracesRequested
        {
            // Example: traceFrom 2 and traceTo 5 give 4 traces.
            get { return (traceTo - traceFrom) + 1; }   // Need +1, as both start and end traces included
        }


        public override object Clone()
        {
            ReplayRawDataSettings newSettings = new ReplayRawDataSettings();

            newSettings.filename = filename;
            newSettings.traceFrom = traceFrom;
            newSettings.traceTo = traceTo;
            newSettings.timeFrom_ms = timeFrom_ms;
            newSettings.timeTo_ms = timeTo_ms;
            newSettings.delay_ms = delay_ms;
            newSettings.currentDataDirectory = currentDataDirectory;
            // The channel array is cloned so that changes to one object's channels never reach the
            // other.
            newSettings.activeChannels = (bool[])activeChannels.Clone();

            return newSettings;
        }

        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <{0}>", nodeSettingsTag);
            sw.WriteLine("                <{0}>{1}</{0}>", filenameTag, System.Security.SecurityElement.Escape(filename));
            // Trace numbers are written one-based: an internal traceFrom of 0 is saved as 1.
            sw.WriteLine("                <{0}>{1}</{0}>", traceFromTag, traceFrom + 1);
            sw.WriteLine("                <{0}>{1}</{0}>", traceToTag, traceTo + 1);
            sw.WriteLine("                <{0}>{1}</{0}>", timeFromTag, timeFrom_ms);
            sw.WriteLine("                <{0}>{1}</{0}>", timeToTag, timeTo_ms);
            // The channels are saved as a string built by StringDefinedBoolArray and read back
            // with its StringToArray.
            sw.WriteLine("                <{0}>{1}</{0}>", activeChannelsTag,
                ZenbeLor.Tools.String.StringDefinedBoolArray.ArrayToString(activeChannels));
            sw.WriteLine("                <{0}>{1}</{0}>", delayTag, delay_ms);
            sw.WriteLine("                <{0}>{1}</{0}>", currentDataDirectoryTag, System.Security.SecurityElement.Escape(currentDataDirectory));
            sw.WriteLine("            </{0}>", nodeSettingsTag);
        }

        // XML Tags
        const string nodeSettingsTag = "node_settings";
        const string filenameTag = "filename";
        const string traceFromTag = "trace_from";
        const string traceToTag = "trace_to";
        const string timeFromTag = "trace_time_from";
        const string timeToTag = "trace_time_to";
        const string activeChannelsTag = "active_channels";
        const string delayTag = "delay_ms";
        const string currentDataDirectoryTag = "currentDataDirectory";

        /// <summary>
        /// Each known start tag sets a flag and its end tag clears it, and text seen while a flag
        /// is set goes into the matching field. The reader must already be inside the node_settings
        /// element that SaveToStream writes, and unknown elements are ignored.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            // small state machine
            bool isFilenameTag = false;
            bool isTraceFromTag = false;
            bool isTraceToTag = false;
            bool isTimeFromTag = false;
            bool isTimeToTag = false;
            bool isActiveChannelsTag = false;
            bool isDelayTag = false;
            bool isCurrDataDirTag = false;

            // Only element, end-element and text nodes are handled. With XmlTextReader's default
            // handling, whitespace between tags arrives as whitespace nodes and is skipped.
            while (tr.Read())
                if ((tr.NodeType == XmlNodeType.Element)
                    || (tr.NodeType == XmlNodeType.EndElement)
                    || (tr.NodeType == XmlNodeType.Text))
                {
                    // Look for tags
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == filenameTag)
                        {
                            isFilenameTag = true; continue;
                        }
                        if (tr.Name == traceFromTag)
                        {
                            isTraceFromTag = true; continue;
                        }
                        if (tr.Name == traceToTag)
                        {
                            isTraceToTag = true; continue;
                        }
                        if (tr.Name == timeFromTag)
                        {
                            isTimeFromTag = true; continue;
                        }
                        if (tr.Name == timeToTag)
                        {
                            isTimeToTag = true; continue;
                        }
                        if (tr.Name == activeChannelsTag)
                        {
                            isActiveChannelsTag = true; continue;
                        }
                        if (tr.Name == delayTag)
                        {
                            isDelayTag = true; continue;
                        }
                        if (tr.Name == currentDataDirectoryTag)
                        {
                            isCurrDataDirTag = true; continue;
                        }
                    }
                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == filenameTag)
                        {
                            isFilenameTag = false; continue;
                        }
                        if (tr.Name == traceFromTag)
                        {
                            isTraceFromTag = false; continue;
                        }
                        if (tr.Name == traceToTag)
                        {
                            isTraceToTag = false; continue;
                        }
                        if (tr.Name == timeFromTag)
                        {
                            isTimeFromTag = false; continue;
                        }
                        if (tr.Name == timeToTag)
                        {
                            isTimeToTag = false; continue;
                        }
                        if (tr.Name == activeChannelsTag)
                        {
                            isActiveChannelsTag = false; continue;
                        }
                        if (tr.Name == delayTag)
                        {
                            isDelayTag = false; continue;
                        }
                        if (tr.Name == currentDataDirectoryTag)
                        {
                            isCurrDataDirTag = false; continue;
                        }
                        // The closing node_settings tag ends reading; if it never comes, reading
                        // runs to the end of the input.
                        if (tr.Name == nodeSettingsTag)
                            return;	// End state
                    }
                    if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (isFilenameTag)
                            filename = tr.Value;
                        // Subtracting 1 reverses the one-based saving, so a saved 1 becomes 0.
                        // Convert throws on text that is not a number, which stops the read.
                        if (isTraceFromTag)
                            traceFrom = Convert.ToInt32(tr.Value) - 1;
                        if (isTraceToTag)
                            traceTo = Convert.ToInt32(tr.Value) - 1;
                        // Parsed with the current culture, which is also the culture the
                        // StreamWriter used by default when formatting the value on save.
                        if (isTimeFromTag)
                            timeFrom_ms = Convert.ToDouble(tr.Value);
                        if (isTimeToTag)
                            timeTo_ms = Convert.ToDouble(tr.Value);
                        if (isActiveChannelsTag)
                            activeChannels = ZenbeLor.Tools.String.StringDefinedBoolArray.StringToArray(tr.Value, nChannels);
                        if (isDelayTag)
                            delay_ms = Convert.ToInt32(tr.Value);
                        // An empty element produces no text node, so the field keeps its earlier
                        // value.
                        if (isCurrDataDirTag)
                            currentDataDirectory = tr.Value;
                    }

                }
        }

    }

}
