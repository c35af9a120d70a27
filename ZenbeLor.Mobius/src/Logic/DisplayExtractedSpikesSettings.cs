/*
 * Holds the settings of a spike view: the selected channel, the trace length and two pairs of
 * Y-axis limits, plus a phase-marker list, a new-marker flag and a channel array that exist only
 * in memory. SaveToStream writes the channel, the trace length and the four limits as an XML
 * fragment wrapped in node_settings. ReadFromXml walks an XmlTextReader through that fragment and
 * fills the same fields until it reaches the closing node_settings tag. Clone copies these same
 * six values and the sampling rate into a new instance.
 */
using System;
using System.IO;
using System.Windows.Forms;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using ZenbeLor.Tools.Diagnostics;
using System.Xml;


namespace ZenbeLor.Mobius.Logic
{	/// <summary>
	/// Settings used by the DisplayExtractedSpikes node
	/// </summary>

	public class DisplayExtractedSpikesSettings : BaseNodeSettings
	{
		#region Private objects
		private int channel;
		/// <summary>
		/// SaveToStream does not write the phase markers or the new-marker flag, and Clone does not
		/// copy them.
		/// </summary>
		private PhaseMarkers phaseMarkers;
		private bool newMarker;
		private int traceDuration_ms = 500;             // length of traces to show in graph
		private double yAxisMax_mV = 1.0;               // maximum Y-axis extent
		private double yAxisMin_mV = -1.0;              // minimum Y-axis extent
        /// <summary>
        /// The second pair of limits is saved as yAxisMaxSpikes and yAxisMinSpikes, and it has the
        /// same ±1 mV defaults as the first pair.
        /// </summary>
        private double yAxisMaxSpikes_mV = 1.0;
        private double yAxisMinSpikes_mV = -1.0;
		/// <summary>
		/// This array is neither saved nor cloned, and ActiveChannels_cpy hands out this same array
		/// reference.
		/// </summary>
		private bool[] activeChannels_cpy;				// copy of activeChannels input
		/// <summary>
		/// Sampling rate of the spike data, copied from each spike block; not saved.
		/// </summary>
		private double samplingFreq_Hz;
		#endregion
		
		public override object Clone()
		{
			// Fields not assigned here keep their declared defaults in the copy, so the copy's
			// phase markers and channel array are null and its new-marker flag is false.
			DisplayExtractedSpikesSettings result = new DisplayExtractedSpikesSettings();
			result.channel = channel;
			result.traceDuration_ms = traceDuration_ms;
			result.yAxisMax_mV = yAxisMax_mV;
			result.yAxisMin_mV = yAxisMin_mV;
            result.yAxisMaxSpikes_mV = yAxisMaxSpikes_mV;
            result.yAxisMinSpikes_mV = yAxisMinSpikes_mV;
			result.samplingFreq_Hz = samplingFreq_Hz;
			return result;
		}
		
		#region Properites
		public bool[] ActiveChannels_cpy
		{
			get { return activeChannels_cpy; }
			set { activeChannels_cpy = value; }
		}
		
		public double YAxisMaximum_mv
		{
			get { return yAxisMax_mV; }
			set { yAxisMax_mV = value; }
		}
		
		public double YAxisMinimum_mv
		{
			get { return yAxisMin_mV; }
			set { yAxisMin_mV = value; }
		}

        public double YAxisMinimumSpikes_mv
        {
            get { return yAxisMinSpikes_mV; }
            set { yAxisMinSpikes_mV = value; }
        }

        public double YAxisMaximumSpikes_mv
        {
            get { return yAxisMaxSpikes_mV; }
            set { yAxisMaxSpikes_mV = value; }
        }

		public double SamplingFreq_Hz
		{
			get { return samplingFreq_Hz; }
			set { samplingFreq_Hz = value; }
		}

		public bool NewMarker
		{
			get {return newMarker;}
			set {newMarker = value;}
		}
		
		public PhaseMarkers PhaseMarkersList
		{	get {return phaseMarkers;}
			set {phaseMarkers = value;}
		}

		public int Channel
		{	get {return channel;}
			set {channel = value;}
		}

		public int TraceDuration_ms
		{
			get {return traceDuration_ms;}
			set {traceDuration_ms = value;}
		}
		#endregion
		
		public override void ReadFromXml(XmlTextReader tr)
		{
			// Each flag is true between the start tag and end tag of one element, so a text node
			// goes to the field whose element is open. Elements that are missing from the input
			// leave their fields unchanged.
			bool channelNodeLocated = false;
			bool traceDurationNodeLocated = false;
			bool yAxisMaxNodeLocated = false;
			bool yAxisMinNodeLocated = false;
            bool yAxisMaxNodeLocatedSpikes = false;
            bool yAxisMinNodeLocatedSpikes = false;
			
			while(tr.Read())
			{
				// Whitespace nodes, such as the indentation that SaveToStream writes, and all
				// other node types are skipped here.
				if (tr.NodeType == XmlNodeType.Element || tr.NodeType == XmlNodeType.EndElement || tr.NodeType == XmlNodeType.Text)
				{
					if (tr.NodeType == XmlNodeType.Element)
					{
						if (tr.Name == "channel")
						{
							channelNodeLocated = true;
							continue;
						}
						if (tr.Name == "trace_duration_ms")
						{
							traceDurationNodeLocated = true;
							continue;
						}
						if (tr.Name == "yAxisMax")
						{
							yAxisMaxNodeLocated = true;
							continue;
						}
						if (tr.Name == "yAxisMin")
						{
							yAxisMinNodeLocated = true;
							continue;
						}
                        if (tr.Name == "yAxisMaxSpikes")
                        {
                            yAxisMaxNodeLocatedSpikes = true;
                            continue;
                        }
                        if (tr.Name == "yAxisMinSpikes")
                        {
                            yAxisMinNodeLocatedSpikes = true;
                            continue;
                        }
					}

					if (tr.NodeType == XmlNodeType.EndElement)
					{
						if (tr.Name == "channel")
						{
							channelNodeLocated = false;
							continue;
						}
						if (tr.Name == "trace_duration_ms")
						{
							traceDurationNodeLocated = false;
							continue;
						}
						if (tr.Name == "yAxisMax")
						{
							yAxisMaxNodeLocated = false;
							continue;
						}
						if (tr.Name == "yAxisMin")
						{
							yAxisMinNodeLocated = false;
							continue;
						}
                        if (tr.Name == "yAxisMaxSpikes")
                        {
                            yAxisMaxNodeLocatedSpikes = false;
                            continue;
                        }
                        if (tr.Name == "yAxisMinSpikes")
                        {
                            yAxisMinNodeLocatedSpikes = false;
                            continue;
                        }
					    // Reading stops on the closing node_settings tag and leaves the caller's
					    // reader there; without that tag, the loop reads to the end of the input.
					    if (tr.Name == "node_settings")
						{
							return;
						}
					}

					if (tr.NodeType == XmlNodeType.Text)
					{
						if (channelNodeLocated == true)
						{
							// An empty element yields no text node and so keeps the old value,
							// while non-numeric text makes Convert throw.
							channel = Convert.ToInt32(tr.Value);
						}
						if (traceDurationNodeLocated == true)
						{
							traceDuration_ms = Convert.ToInt32(tr.Value);
						}
						if (yAxisMaxNodeLocated == true)
						{
							yAxisMax_mV = Convert.ToDouble(tr.Value);
						}
						if (yAxisMinNodeLocated == true)
						{
							yAxisMin_mV = Convert.ToDouble(tr.Value);
						}
                        if (yAxisMaxNodeLocatedSpikes == true)
                        {
                            yAxisMaxSpikes_mV = Convert.ToDouble(tr.Value);
                        }
                        if (yAxisMinNodeLocatedSpikes == true)
                        {
                            yAxisMinSpikes_mV = Convert.ToDouble(tr.Value);
                        }
					}
				}
			}
		}

		public override void SaveToStream(StreamWriter sw)
		{
			// These element names must match the ones that ReadFromXml tests for. The values are
			// plain numbers, so nothing needs escaping.
			sw.WriteLine("            <node_settings>");
			sw.WriteLine("                <channel>"+channel+"</channel>");
			sw.WriteLine("                <trace_duration_ms>"+traceDuration_ms+"</trace_duration_ms>");
			sw.WriteLine("                <yAxisMax>"+yAxisMax_mV+"</yAxisMax>");
			sw.WriteLine("                <yAxisMin>"+yAxisMin_mV+"</yAxisMin>");
            sw.WriteLine("                <yAxisMaxSpikes>" + yAxisMaxSpikes_mV + "</yAxisMaxSpikes>");
            sw.WriteLine("                <yAxisMinSpikes>" + yAxisMinSpikes_mV + "</yAxisMinSpikes>");
			sw.WriteLine("            </node_settings>");
		}
	}
}
