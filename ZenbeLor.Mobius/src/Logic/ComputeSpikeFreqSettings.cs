/*
 * Settings for the spike-frequency computation. Two values are persisted: a binning window in
 * milliseconds (1000 by default) and a flag for binning by trace. The phase markers and the
 * current block time, block number and trace number are runtime values that are read and set
 * through properties.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ZenbeLor.Mobius.Logic.Properties;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;


namespace ZenbeLor.Mobius.Logic
{
    public class ComputeSpikeFreqSettings : BaseNodeSettings
    {
        PhaseMarkers phaseMarkers = new PhaseMarkers();
        double binningWindowSize_ms = 1000;
        bool binningByTrace = false;
        bool firstMarker = true;

        /// <summary>
        /// The block time, block number and trace number are never read from or written to XML, and
        /// they start at zero.
        /// </summary>
        double currentBlockTime_secs;
        int currentBlockNumber;
        int currentTraceNumber;

        public PhaseMarkers PhaseMarkersList        { get { return phaseMarkers; } }
        public int CurrentTraceNumber               { get { return currentTraceNumber; } set { currentTraceNumber = value; } }
        public int CurrentBlockNumber               { get { return currentBlockNumber; } set { currentBlockNumber = value; } }
        public double CurrentBlockTime_secs         { get { return currentBlockTime_secs; } set { currentBlockTime_secs = value; } }
        public double BinningWindowSize_ms          { get { return binningWindowSize_ms; } set { binningWindowSize_ms = value; } }
        public bool BinningByTrace                  { get { return binningByTrace; } set { binningByTrace = value; } }

        /// <summary>
        /// Only the two persisted values are copied; the clone gets its own new, empty PhaseMarkers
        /// list and zeroed counters.
        /// </summary>
        public override Object Clone()
        {
            ComputeSpikeFreqSettings cs = new ComputeSpikeFreqSettings();
            cs.binningWindowSize_ms = this.binningWindowSize_ms;
            cs.binningByTrace = this.binningByTrace;
            return cs;
        }

        public override void SaveToStream(StreamWriter sw)
        {
            sw.WriteLine("            <node_settings>");
            sw.WriteLine("                <windowSize_ms>" + binningWindowSize_ms + "</windowSize_ms>");
            // Written as the literal true or false, and ReadFromXml treats only the exact text
            // "true" as true.
            sw.WriteLine("                <binning_by_trace>" + ((binningByTrace == true) ? "true" : "false") + "</binning_by_trace>");
            sw.WriteLine("            </node_settings>");
        }
        /// <summary>
        /// Uses the same flag scheme as the other settings readers:
        /// &lt;windowSize_ms&gt;250&lt;/windowSize_ms&gt; sets the window to 250.0, and
        /// binning_by_trace becomes true only for the exact text "true". It returns at
        /// &lt;/node_settings&gt;; without that tag, reading continues to the end of the document.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr)
        {
            bool windowSizeFlag = false;
            bool binningByTraceFlag = false;
            while (tr.Read())
            {
                if (tr.NodeType == XmlNodeType.Element ||
                    tr.NodeType == XmlNodeType.EndElement ||
                    tr.NodeType == XmlNodeType.Text)
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        if (tr.Name == "windowSize_ms") { windowSizeFlag = true; continue; }
                        if (tr.Name == "binning_by_trace") { binningByTraceFlag = true; continue; }
                    }
                    if (tr.NodeType == XmlNodeType.EndElement)
                    {
                        if (tr.Name == "windowSize_ms") { windowSizeFlag = false; continue; }
                        if (tr.Name == "binning_by_trace") { binningByTraceFlag = false; continue; }
                        if (tr.Name == "node_settings") return;
                    }
                    if (tr.NodeType == XmlNodeType.Text)
                    {
                        if (windowSizeFlag) binningWindowSize_ms = Convert.ToDouble(tr.Value);
                        if (binningByTraceFlag) binningByTrace = (tr.Value == "true");
                    }
                }
            }
        }
    }
}
