/*
 * Settings of the spike traces view: the selected channel, the trace length, two pairs of Y-axis
 * limits and the RMS percentage used for RMS-based thresholds, plus a phase-marker list, a
 * new-marker flag and a channel array kept only in memory. The saved values are written as a
 * node_settings fragment in the same form as DisplayExtractedSpikesSettings, with rms_percentage
 * added, and read back from it.
 */
using System;
using System.IO;
using System.Xml;

namespace ZenbeLor.Mobius.Logic
{
	public class DisplayExtractedSpikesTracesSettings : BaseNodeSettings
	{
		private int channel;
		private PhaseMarkers phaseMarkers;
		private bool newMarker;
		/// <summary>
		/// ReadFromXml changes this only when a trace_duration_ms element is present, so a fragment
		/// without it keeps the 500 set here.
		/// </summary>
		private int traceDuration_ms = 500;             // -1 shows one block
		private double yAxisMax_mV = 1.0;
		private double yAxisMin_mV = -1.0;
		private double yAxisMaxSpikes_mV = 1.0;
		private double yAxisMinSpikes_mV = -1.0;
		/// <summary>
		/// With the default of 300, an RMS of 10 gives a threshold of 10 * 300 / 100 = 30, which is
		/// three times the RMS.
		/// </summary>
		private int rmsPercentage = 300;                // threshold = RMS * rmsPercentage / 100
		private bool[] activeChannels_cpy;

		/// <summary>
		/// Copies only the seven values that SaveToStream writes. The clone's phaseMarkers and
		/// activeChannels_cpy stay null, and its newMarker stays false.
		/// </summary>
		public override object Clone()
		{
			DisplayExtractedSpikesTracesSettings result = new DisplayExtractedSpikesTracesSettings();
			result.channel = channel;
			result.traceDuration_ms = traceDuration_ms;
			result.yAxisMax_mV = yAxisMax_mV;
			result.yAxisMin_mV = yAxisMin_mV;
			result.yAxisMaxSpikes_mV = yAxisMaxSpikes_mV;
			result.yAxisMinSpikes_mV = yAxisMinSpikes_mV;
			result.rmsPercentage = rmsPercentage;
			return result;
		}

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

		public int RMSPercentage
		{
			get { return rmsPercentage; }
			set { rmsPercentage = value; }
		}

		public bool NewMarker
		{
			get { return newMarker; }
			set { newMarker = value; }
		}

		public PhaseMarkers PhaseMarkersList
		{
			get { return phaseMarkers; }
			set { phaseMarkers = value; }
		}

		public int Channel
		{
			get { return channel; }
			set { channel = value; }
		}

		public int TraceDuration_ms
		{
			get { return traceDuration_ms; }
			set { traceDuration_ms = value; }
		}

		/// <summary>
		/// Reads until the closing node_settings tag. Each field changes only if its element is
		/// found, so a missing element leaves the current value as it was. Elements with other
		/// names are passed over.
		/// </summary>
		public override void ReadFromXml(XmlTextReader tr)
		{
			string element = null;     // name of the element whose text comes next

			while (tr.Read())
			{
				if (tr.NodeType == XmlNodeType.Element)
				{
					// Text is assigned to the most recent start tag, so the text of a nested
					// element goes to the innermost one.
					element = tr.Name;
				}
				else if (tr.NodeType == XmlNodeType.EndElement)
				{
					// Returning here leaves the reader on the node_settings end tag, which is
					// where the caller's walk picks up again.
					if (tr.Name == "node_settings")
						return;
					// Resetting on every end tag keeps text that follows a closing tag from being
					// assigned to the element that just closed.
					element = null;
				}
				else if (tr.NodeType == XmlNodeType.Text)
				{
					if (element == "channel") channel = Convert.ToInt32(tr.Value);
					else if (element == "trace_duration_ms") traceDuration_ms = Convert.ToInt32(tr.Value);
					else if (element == "yAxisMax") yAxisMax_mV = Convert.ToDouble(tr.Value);
					else if (element == "yAxisMin") yAxisMin_mV = Convert.ToDouble(tr.Value);
					else if (element == "yAxisMaxSpikes") yAxisMaxSpikes_mV = Convert.ToDouble(tr.Value);
					else if (element == "yAxisMinSpikes") yAxisMinSpikes_mV = Convert.ToDouble(tr.Value);
					else if (element == "rms_percentage") rmsPercentage = Convert.ToInt32(tr.Value);
				}
			}
		}

		public override void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");
			sw.WriteLine("                <channel>" + channel + "</channel>");
			sw.WriteLine("                <trace_duration_ms>" + traceDuration_ms + "</trace_duration_ms>");
			sw.WriteLine("                <yAxisMax>" + yAxisMax_mV + "</yAxisMax>");
			sw.WriteLine("                <yAxisMin>" + yAxisMin_mV + "</yAxisMin>");
			sw.WriteLine("                <yAxisMaxSpikes>" + yAxisMaxSpikes_mV + "</yAxisMaxSpikes>");
			sw.WriteLine("                <yAxisMinSpikes>" + yAxisMinSpikes_mV + "</yAxisMinSpikes>");
			sw.WriteLine("                <rms_percentage>" + rmsPercentage + "</rms_percentage>");
			sw.WriteLine("            </node_settings>");
		}
	}
}
