/*
 * Holds the binning settings of a node and writes or reads them as a node_settings XML block. Only
 * the binning window size and the by-trace flag are saved, read back and cloned. The phase marker
 * list and the current trace, block and block-time values are exposed through properties but are
 * not saved or cloned.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{
	//=========================================================================================//
	public class ComputeBMPSettings : BaseNodeSettings
	{
		/// <summary>
		/// There is only a getter, so callers work on the list created with this settings object
		/// instead of replacing it.
		/// </summary>
		public PhaseMarkers PhaseMarkersList
		{
			get
			{
				return phaseMarkers;
			}
		}

		/// <summary>
		/// The default window of 1000 ms is kept when windowSize_ms is missing from the XML.
		/// </summary>
		private double binningWindowSize_ms = 1000;
		private bool binningByTrace;

		private PhaseMarkers phaseMarkers = new PhaseMarkers();
		private bool firstMarker = true;

		private int currentTraceNumber;
		public int CurrentTraceNumber
		{
			get
			{
				return currentTraceNumber;
			}
			set
			{
				currentTraceNumber = value;
			}
		}

		private int currentBlockNumber;
		public int CurrentBlockNumber
		{
			get
			{
				return currentBlockNumber;
			}
			set
			{
				currentBlockNumber = value;
			}
		}

		private double currentBlockTime_secs;
		public double CurrentBlockTime_secs
		{
			get
			{
				return currentBlockTime_secs;
			}
			set
			{
				currentBlockTime_secs = value;
			}
		}

		public double BinningWindowSize_ms
		{
			get
			{
				return binningWindowSize_ms;
			}
			set
			{
				binningWindowSize_ms = value;
			}
		}

		public bool BinningByTrace
		{
			get
			{
				return binningByTrace;
			}
			set
			{
				binningByTrace = value;
			}
		}

		/// <summary>
		/// The clone gets a fresh PhaseMarkers and zero trace, block and time values; only the two
		/// saved binning values are copied across.
		/// </summary>
		public override object Clone()
		{
			ComputeBMPSettings newSettings = new ComputeBMPSettings();
			newSettings.binningWindowSize_ms = this.binningWindowSize_ms;
			newSettings.binningByTrace = this.binningByTrace;
			return newSettings;
		}

		/// <summary>
		/// These element names must match the ones tested in ReadFromXml, or the value keeps its
		/// default on reload.
		/// </summary>
		public override void SaveToStream(System.IO.StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");
			sw.WriteLine("                <windowSize_ms>{0}</windowSize_ms>", binningWindowSize_ms);
			sw.WriteLine("                <binning_by_trace>{0}</binning_by_trace>", binningByTrace ? "true" : "false");
			sw.WriteLine("            </node_settings>");
		}

		/// <summary>
		/// A flag marks which element is open, Text nodes fill the matching field, and the closing
		/// node_settings tag ends the read. Unknown elements are skipped, and missing ones leave
		/// their fields unchanged.
		/// </summary>
		public override void ReadFromXml(XmlTextReader tr)
		{
			bool reading_windowSizeStart = false;
			bool reading_binningByTrace = false;
			while (tr.Read())
			{
				switch (tr.NodeType)
				{
					case XmlNodeType.Element:
						if (tr.Name == "windowSize_ms")
						{
							reading_windowSizeStart = true;
						}
						else if (tr.Name == "binning_by_trace")
						{
							reading_binningByTrace = true;
						}
						break;
					case XmlNodeType.EndElement:
						if (tr.Name == "windowSize_ms")
						{
							reading_windowSizeStart = false;
						}
						else if (tr.Name == "binning_by_trace")
						{
							reading_binningByTrace = false;
						}
						else if (tr.Name == "node_settings")
						{
							return;
						}
						break;
					case XmlNodeType.Text:
						if (reading_windowSizeStart)
						{
							binningWindowSize_ms = System.Convert.ToDouble(tr.Value);
						}
						if (reading_binningByTrace)
						{
							// Only the exact lowercase "true" that SaveToStream writes sets the
							// flag.
							binningByTrace = tr.Value == "true";
						}
						break;
				}
			}
		}
	}
}
