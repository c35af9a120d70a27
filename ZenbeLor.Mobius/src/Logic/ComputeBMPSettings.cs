/*
 * Holds the settings for a binning node: the window length in milliseconds and whether bins follow
 * traces, along with a phase marker list and block and trace counters kept while running. Only the
 * window length and the trace flag are copied by Clone and written to or read from XML.
 * SaveToStream writes a node_settings block whose element names ReadFromXml matches, and
 * ReadFromXml reads until that block's closing tag.
 */
using System;
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
	public class ComputeBMPSettings : BaseNodeSettings {
        /// <summary>
        /// The window defaults to 1000 ms and binning is not tied to traces until ReadFromXml or
        /// the setters change them.
        /// </summary>
        double binningWindowSize_ms = 1000;
        PhaseMarkers phaseMarkers = new PhaseMarkers();
        bool binningByTrace = false;
        /// <summary>
        /// Running state set through the properties below; none of it is saved or cloned.
        /// </summary>
        bool firstMarker = true;
        double currentBlockTime_secs = 0;
        int currentBlockNumber = 0;
        int currentTraceNumber = 0;

        public PhaseMarkers PhaseMarkersList {
            get {
                return phaseMarkers;
            }
        }
        public int CurrentTraceNumber {
            get { return currentTraceNumber; }
            set {
                currentTraceNumber = value;
            }
        }
        public int CurrentBlockNumber {
            get { return currentBlockNumber; }
            set {
                currentBlockNumber = value;
            }
        }
        public double CurrentBlockTime_secs {
            get { return currentBlockTime_secs; }
            set {
                currentBlockTime_secs = value;
            }
        }
        public double BinningWindowSize_ms {
            get { return binningWindowSize_ms; }
            set {
                binningWindowSize_ms = value;
            }
        }
        public bool BinningByTrace {
            get { return binningByTrace; }
            set {
                binningByTrace = value;
            }
        }            

        /// <summary>
        /// Builds a new instance, so in the copy the counters and the marker list start at their
        /// defaults.
        /// </summary>
        public override object Clone() {
            ComputeBMPSettings newClone = new ComputeBMPSettings();

            newClone.binningWindowSize_ms = binningWindowSize_ms;
            newClone.binningByTrace = binningByTrace;
            
            return newClone;
        }

        /// <summary>
        /// Element names written here have to match the ones ReadFromXml looks for.
        /// </summary>
        public override void SaveToStream(StreamWriter sw) {
            sw.WriteLine("            <node_settings>");
            sw.WriteLine("                <windowSize_ms>" + binningWindowSize_ms + "</windowSize_ms>");
            sw.WriteLine("                <binning_by_trace>" + (binningByTrace ? "true" : "false") + "</binning_by_trace>");
            sw.WriteLine("            </node_settings>");
        }

        /// <summary>
        /// Works as a small state machine: an opening tag sets the flag for its element, the
        /// closing tag clears it, and text read while a flag is set goes to that setting. Example:
        /// &lt;windowSize_ms&gt;500&lt;/windowSize_ms&gt; sets the window to 500. The trace flag
        /// becomes true only for the exact text "true". Other elements are ignored, and reading
        /// stops at &lt;/node_settings&gt; or at the end of input.
        /// </summary>
        public override void ReadFromXml(XmlTextReader tr) {
            bool windowSize_ms = false;
            bool binning_by_trace = false;

            while (tr.Read()) {
                if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text) {
                    if (tr.NodeType == XmlNodeType.Element) {
                        if (tr.Name == "windowSize_ms") {
                            windowSize_ms = true;
                            continue;
                        }
                        if (tr.Name == "binning_by_trace") {
                            binning_by_trace = true;
                            continue;
                        }
                    }
                    if (tr.NodeType == XmlNodeType.EndElement) {
                        if (tr.Name == "windowSize_ms") {
                            windowSize_ms = false;
                            continue;
                        }
                        if (tr.Name == "binning_by_trace") {
                            binning_by_trace = false;
                            continue;
                        }
                        if (tr.Name == "node_settings") return;
                    }
                    if (tr.NodeType == XmlNodeType.Text) {
                        if (windowSize_ms) {
                            binningWindowSize_ms = Convert.ToDouble(tr.Value);
                        }
                        if (binning_by_trace) {
                            binningByTrace = tr.Value == "true";
                        }
                    }
                }
            }
        }
    }
}
