/*
 * Carries a snapshot of cumulative interspike measures between nodes and writes it as a CSV table.
 * The constructors store Clone results of the measures, the active-channel flags and the phase
 * markers. SaveAsciiToStream rewrites the whole table on every call. The table is a two-line
 * header of channel and cluster labels, then one row per time point, each with an optional phase
 * name and one value per cluster column of every active channel. The ITypeCumulativeMeasures
 * members expose the same snapshot for display.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// This data type is sent from ComputeSpikeFreqNode to a DisplaySpikeFreqNode and/or SaveSpikeDataNode
    /// </summary>
    public class TypeCumulativeInterspikeData : ITypeSaveAsciiData, ITypeCumulativeMeasures
    {
        /// <summary>
        /// Written as the first header line of every saved file.
        /// </summary>
        private const string fileFormatVersionNumber = "20071201";

        private CumulativeInterspikeData data;
        private bool[] activeChannels;
        private readonly DateTime sessionStartTime = DateTime.MinValue;
        private readonly string fileNamePrefix;
        private bool settingsDirty;

        // replaces settings file with massive amount of phase markers
        private PhaseMarkers phaseMarkers;

        // takes everything we need for the saved / displayed data and duplicates it for thread safety
        public TypeCumulativeInterspikeData(CumulativeInterspikeData csfd, bool[] activeChannels, PhaseMarkers phaseMarkers, 
            DateTime sessionStartTime, string fileNamePrefix, bool settingsDirty)
        {
            // A null measures object is allowed: SaveAsciiToStream then writes nothing,
            // MeasureNames returns null and NumClusters returns 0. Null active channels or null
            // phase markers throw here.
            this.data = (csfd == null) ? null : (CumulativeInterspikeData)csfd.Clone();
            this.activeChannels = (bool[])activeChannels.Clone();
            this.phaseMarkers = (PhaseMarkers)phaseMarkers.Clone();
            this.sessionStartTime = sessionStartTime;
            this.fileNamePrefix = fileNamePrefix;
            this.settingsDirty = settingsDirty;
        }
        /// <summary>
        /// Copy constructor with the same null handling for the measures; it reads the source's
        /// private fields directly.
        /// </summary>
        public TypeCumulativeInterspikeData(TypeCumulativeInterspikeData tcsfd)
        {
            this.data = (tcsfd.Data == null) ? null : (CumulativeInterspikeData)tcsfd.Data.Clone();
            activeChannels = (bool[])tcsfd.activeChannels.Clone();
            phaseMarkers = (PhaseMarkers)tcsfd.phaseMarkers.Clone();
            sessionStartTime = tcsfd.sessionStartTime;
            fileNamePrefix = tcsfd.fileNamePrefix;
            settingsDirty = tcsfd.settingsDirty;
        }

        /// <summary>
        /// Writes the format version and the session start, a blank line, then two label rows that
        /// line up with the data columns. These are time_secs and phase, then one NC column plus
        /// one column per cluster for every active channel. With channel 1 active with two clusters
        /// and channel 2 active with none, the rows are "time_secs,phase, ch1, ch1, ch1, ch2" and
        /// ", , NC, C1, C2, NC". The leading ", " of the second row leaves the time and phase cells
        /// empty.
        /// </summary>
        private void SaveAsciiHeaderToStream(FileStream stream)
        {
            if (stream == null) return;

            StreamWriter sw = new StreamWriter(stream);
            sw.NewLine = "\n";
            sw.WriteLine("File Format Version, " + fileFormatVersionNumber);
            sw.WriteLine("Session Start Time," + sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
            sw.Write("\n");

            // print channel numbers
            sw.Write("time_secs,");
            sw.Write("phase");
            for (int ch = 0; ch < data.NumChannels; ch++)
            {
                if (activeChannels[ch])
                {
                    // print NC + per-channel clusters
                    for (int cl = -1; cl < data.NumClusters(ch); cl++)
                    {
                        sw.Write(", ch{0}", ch + 1);
                    }
                }
            }
            sw.Write("\n, ");

            // print cluster numbers
            for (int ch = 0; ch < data.NumChannels; ch++)
            {
                if (activeChannels[ch])
                {
                    // NC + per-channel clusters
                    for (int cl = -1; cl < data.NumClusters(ch); cl++)
                    {
                        int cl_displayed_number = cl + 1;
                        if (cl_displayed_number > 0)
                        {
                            sw.Write(", C{0}", cl_displayed_number);
                        }
                        else
                            sw.Write(", NC");
                    }
                }
            }
            sw.Write("\n");
            // Flushed so the header bytes reach the stream before SaveAsciiToStream wraps it in a
            // second writer; neither writer is disposed, because disposing a StreamWriter closes
            // the FileStream the node keeps open.
            sw.Flush();
        }
        public void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile)
        {
            if (stream == null || data == null)
                return;
            // Each call truncates the file and writes the full cumulative table again, header
            // included.
            stream.SetLength(0);
            SaveAsciiHeaderToStream(stream);
            StreamWriter sw = new StreamWriter(stream);
            sw.NewLine = "\n";

            // time is taken from the first channel with any clusters detected, else from first channel
            int firstNonzeroChannel = data.MaxNumPointsChannel();

            // the number of points recorded @ firstNonzeroChannel is how many lines of time/cluster counts to write
            int pointsToRecord = data.NumPoints(firstNonzeroChannel);
            // Index of the next phase marker to place. Markers are used in list order, at most one
            // per row, each on the first row whose time reaches its timestamp, so two markers that
            // fall before the same row land on consecutive rows.
            int currentMarker = 0;

            // iterate tabularly
            for (int ii = 0; ii < pointsToRecord; ii++)
            {
                // time in seconds
                double time_secs = data.SpikeFreqsTime[firstNonzeroChannel][0][ii] / 1000.0;
                sw.Write("{0},", time_secs);

                // phase maarkers
                if (currentMarker < phaseMarkers.List.Count && time_secs >= phaseMarkers.List[currentMarker].TimeStamp_secs)
                {
                    sw.Write("{0}", phaseMarkers.List[currentMarker].PhaseName);
                    currentMarker++;
                }

                for (int ch = 0; ch < data.NumChannels; ch++)
                {
                    if (activeChannels[ch])
                    {
                        // NC + per-channel clusters
                        for (int cl = -1; cl < data.NumClusters(ch); cl++)
                        {
                            // Column 0 of SpikeFreqs holds NC, so cluster cl sits at index cl + 1.
                            int cl_index = cl + 1;
                            // Channels with fewer points line up with the bottom of the table.
                            // With pointsToRecord 5 and 3 points on this channel, rows 0 and 1
                            // give cii values of -2 and -1 and stay empty, and row 2 writes the
                            // channel's first value.
                            int cii = ii - pointsToRecord + data.NumPoints(ch); // right-shift for channels with fewer timeindexed counts
                            if (cii >= 0)
                                sw.Write(", {0}", data.SpikeFreqs[ch][cl_index][cii]);
                            else
                                sw.Write(",");                                  // channels with fewer time epochs have empty left-hand side entries
                        }
                    }
                }
                sw.Write("\n");
            }
            sw.Flush();
        }

        public CumulativeInterspikeData Data           { get { return data; } }
        public int NumClusters(int channel)
        {
            int numClusters = 0;
            if (data != null)
                numClusters = data.NumClusters(channel);    // 0 if channel not defined in "active channels"
            return numClusters;
        }
        public bool SettingsDirty       { get { return settingsDirty; } }

        #region ITypeCumulativeMeasures Members

        public CumulativeMeasuresData MeasuresData
        {
            // Each read builds a new CumulativeMeasuresData from this object.
            get { return new CumulativeMeasuresData(this); }
        }
        public PhaseMarkers PhaseMarkerList             { get { return phaseMarkers; } }
        public DateTime SessionStartTime                { get { return sessionStartTime; } }
        public string FileNamePrefix                    { get { return fileNamePrefix; } }
        /// <summary>
        /// Built for every channel, not only the active ones: entry 0 is "NC" and entry k is "Ck",
        /// so a channel with two clusters gives {"NC", "C1", "C2"}.
        /// </summary>
        public string[][] MeasureNames
        {
            get 
            {
                if (data == null)
                    return null;

                string[][] measureNames = new string[data.NumChannels][];
                for (int ch = 0; ch < data.NumChannels; ch++)
                {
                    int numClusters = data.NumClusters(ch);
                    measureNames[ch] = new string[numClusters + 1]; // +1 for NC

                    for (int cl = -1; cl < numClusters; cl++)
                    {
                        int cl_index = cl + 1;
                        if (cl_index > 0)
                            measureNames[ch][cl_index] = string.Format("C{0}", cl_index);
                        else
                            measureNames[ch][cl_index] = string.Format("NC");
                    }
                }
                return measureNames;
            }
        }
        public bool[] ActiveChannels
        {
            get
            {
                if (activeChannels == null)
                    return null;
                // Returns a fresh array, so callers cannot change the flags this packet uses when
                // saving.
                return (bool[])activeChannels.Clone();
            }
        }

        #endregion ITypeCumulativeMeasures Members

        #region ITypeSaveAsciiData Members

        public string GetDataAsString(bool firstBlockInTheFile)
        {
            return null;
        }

        #endregion ITypeSaveAsciiData Members
    }
}
