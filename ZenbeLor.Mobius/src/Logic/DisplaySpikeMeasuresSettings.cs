/*
 * Holds the display settings of a spike-measures view: the channel shown, the trace length for the
 * x axis and two pairs of y-axis limits, plus phase markers, a new-marker flag and a channel
 * array. Clone copies the display values, SaveToStream writes them as a node_settings XML
 * fragment, and ReadFromXml reads that fragment back element by element.
 */
using System;
using NationalInstruments.UI;
using System.Xml;

using NationalInstruments.UI.WindowsForms;
using NationalInstruments.Analysis.Math;
using NationalInstruments.Analysis.Conversion;


using ZenbeLor.Mobius.Nodes.Gui;

namespace ZenbeLor.Mobius.Logic
{
	#region SpikeMeasuresSetting
	public class DisplaySpikeMeasuresSettings : BaseNodeSettings
	{
		private int channel;	//channel to display (0 based number)
		private int traceDuration_ms = 500; //for the x axis
		private double yAxisMin_mV = -1.0;	//for the y axis
		private double yAxisMax_mV = 1.0;	//for the y axis
		private double yAxisMinSpikes_mV = -1.0;	//for the y axis in the lower panel
		private double yAxisMaxSpikes_mV = 1.0;		//for the y axis in the lower panel
		/// <summary>
		/// phaseMarkers, newMarker and activeChannels_cpy are not touched by Clone, SaveToStream or
		/// ReadFromXml, so clones get defaults and loading leaves their current values as they are.
		/// </summary>
		private PhaseMarkers phaseMarkers;	//phase markers are stored here
		private bool newMarker;	//user wants to create a new marker
		private bool[] activeChannels_cpy;	//stimulated channels - may be not all measured
		#region Property handling
		public bool[] ActiveChannels_cpy {
			get { return activeChannels_cpy; }
			set { activeChannels_cpy = value; }
		}
		public bool NewMarker {
			get { return newMarker; }
			set { newMarker = value; }
		}
		public PhaseMarkers PhaseMarkersList {
			get { return phaseMarkers; }
			set { phaseMarkers = value; }
		}
		/// <summary>
		/// Copies the channel, the trace duration and the four axis limits.
		/// </summary>
		public override object Clone() {
			DisplaySpikeMeasuresSettings s = new DisplaySpikeMeasuresSettings();
			s.channel = channel;
			s.traceDuration_ms = traceDuration_ms;
			s.yAxisMax_mV = yAxisMax_mV;
			s.yAxisMin_mV = yAxisMin_mV;
			s.yAxisMaxSpikes_mV = yAxisMaxSpikes_mV;
			s.yAxisMinSpikes_mV = yAxisMinSpikes_mV;
			return s;
		}
		public int Channel {
			get { return channel; }
			set { channel = value; }
		}
		public int TraceDuration_ms {
			get { return traceDuration_ms; }
			set { traceDuration_ms = value; }
		}
		public double YAxisMinimum_mv {
			get { return yAxisMin_mV; }
			set { yAxisMin_mV = value; }
		}
		public double YAxisMaximum_mv {
			get { return yAxisMax_mV; }
			set { yAxisMax_mV = value; }
		}
		public double YAxisMinimumSpikes_mv {
			get { return yAxisMinSpikes_mV; }
			set { yAxisMinSpikes_mV = value; }
		}
		public double YAxisMaximumSpikes_mv {
			get { return yAxisMaxSpikes_mV; }
			set { yAxisMaxSpikes_mV = value; }
		}
		#endregion

		/// <summary>
		/// Walks the reader forward. An element start sets its field's flag, the matching end
		/// clears it, and text seen while a flag is set is converted into that field. Unknown
		/// elements are skipped, and reading stops at the closing node_settings tag or at the end
		/// of the input.
		/// </summary>
		public override void ReadFromXml(XmlTextReader tr) {
			bool isChannel = false;
			bool isTraceDuration = false;
			bool isYAxisMax = false;
			bool isYAxisMin = false;
			bool isYAxisMaxSpikes = false;
			bool isYAxisMinSpikes = false;
			while (tr.Read()) {
				if ((tr.NodeType == XmlNodeType.Element) ||
					(tr.NodeType == XmlNodeType.EndElement) ||
					(tr.NodeType == XmlNodeType.Text)) {
					if (tr.NodeType == XmlNodeType.Element) {
						if (tr.Name == "channel") {
							isChannel = true;
							continue;
						}
						else if (tr.Name == "trace_duration_ms") {
							isTraceDuration = true;
							continue;
						}
						else if (tr.Name == "yAxisMax") {
							isYAxisMax = true;
							continue;
						}
						else if (tr.Name == "yAxisMin") {
							isYAxisMin = true;
							continue;
						}
						else if (tr.Name == "yAxisMaxSpikes") {
							isYAxisMaxSpikes = true;
							continue;
						}
						else if (tr.Name == "yAxisMinSpikes") {
							isYAxisMinSpikes = true;
							continue;
						}
					}
					if (tr.NodeType == XmlNodeType.EndElement) {
						if (tr.Name == "channel") {
							isChannel = false;
							continue;
						}
						else if (tr.Name == "trace_duration_ms") {
							isTraceDuration = false;
							continue;
						}
						else if (tr.Name == "yAxisMax") {
							isYAxisMax = false;
							continue;
						}
						else if (tr.Name == "yAxisMin") {
							isYAxisMin = false;
							continue;
						}
						else if (tr.Name == "yAxisMaxSpikes") {
							isYAxisMaxSpikes = false;
							continue;
						}
						else if (tr.Name == "yAxisMinSpikes") {
							isYAxisMinSpikes = false;
							continue;
						}
						else if (tr.Name == "node_settings")
							return;	//file was parsed
					}
					if (tr.NodeType == XmlNodeType.Text) {
						if (isChannel) {
							// Convert uses the current culture, as the string concatenation in
							// SaveToStream does, so values saved and read under the same culture
							// read back as written.
							channel = Convert.ToInt32(tr.Value);
						}
						if (isTraceDuration) {
							traceDuration_ms = Convert.ToInt32(tr.Value);
						}
						if (isYAxisMax) {
							yAxisMax_mV = Convert.ToDouble(tr.Value);
						}
						if (isYAxisMin) {
							yAxisMin_mV = Convert.ToDouble(tr.Value);
						}
						if (isYAxisMaxSpikes) {
							yAxisMaxSpikes_mV = Convert.ToDouble(tr.Value);
						}
						if (isYAxisMinSpikes) {
							yAxisMinSpikes_mV = Convert.ToDouble(tr.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes one element per field inside node_settings, with the same names ReadFromXml
		/// matches; the closing node_settings tag is what ends that read.
		/// </summary>
		public override void SaveToStream(System.IO.StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");
			sw.WriteLine("                <channel>" + this.channel + "</channel>");
			sw.WriteLine("                <trace_duration_ms>" + this.traceDuration_ms + "</trace_duration_ms>");
			sw.WriteLine("                <yAxisMax>" + this.yAxisMax_mV + "</yAxisMax>");
			sw.WriteLine("                <yAxisMin>" + this.yAxisMin_mV + "</yAxisMin>");
			sw.WriteLine("                <yAxisMaxSpikes>" + this.yAxisMaxSpikes_mV + "</yAxisMaxSpikes>");
			sw.WriteLine("                <yAxisMinSpikes>" + this.yAxisMinSpikes_mV + "</yAxisMinSpikes>");
			sw.WriteLine("            </node_settings>");
		}
	}
	#endregion
}
