/*
 * Holds the settings for spike-frequency computation: a binning window in milliseconds, a flag for
 * binning by trace, a phase-marker list, and block and trace position counters. SaveToStream
 * writes the window size and the flag as a node_settings XML fragment, and ReadFromXml reads the
 * same element names back, so the tag names in both methods must stay matched. The counters and
 * markers are not part of that fragment.
 */
using System;
using System.Xml;
using System.IO;
namespace ZenbeLor.Mobius.Logic
{
	public class ComputeSpikeFreqSettings : BaseNodeSettings
	{
		#region Fields
		private bool binningByTrace = false;
		private bool firstMarker = true;
		private double currentBlockTime_secs;
		private int currentBlockNumber;
		private int currentTraceNumber;

		private double binningWindowSize_ms = 1000;
		private PhaseMarkers phaseMarkers = new PhaseMarkers();
		#endregion

		#region Accessors
		public PhaseMarkers PhaseMarkersList
		{
			get { return phaseMarkers; }
		}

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
		#endregion
		#region Methods
		/// <summary>
		/// The copy carries only the window size and the binning flag; its counters and
		/// phase-marker list start from a fresh instance's defaults.
		/// </summary>
		public override object Clone()
		{
			ComputeSpikeFreqSettings x = new ComputeSpikeFreqSettings();
			x.binningWindowSize_ms = this.binningWindowSize_ms;
			x.binningByTrace = this.binningByTrace;
			return x;
		}

		public override void SaveToStream(StreamWriter sw)
		{
			sw.WriteLine("            <node_settings>");
			sw.WriteLine("                <windowSize_ms>" + this.binningWindowSize_ms + "</windowSize_ms>");
			sw.WriteLine("                <binning_by_trace>" + (this.binningByTrace ? "true" : "false") + "</binning_by_trace>");
			sw.WriteLine("            </node_settings>");
		}

		public override void ReadFromXml(XmlTextReader tr)
		{
			Boolean inWindowSize_ms = false;
			Boolean inBinningByTrace = false;

			// Reads forward from the reader's current position; the two flags track which
			// element's text is current, so text outside these elements is ignored.
			while (tr.Read())
			{
				if ((tr.NodeType == XmlNodeType.Element)
					 || (tr.NodeType == XmlNodeType.EndElement)
					 || (tr.NodeType == XmlNodeType.Text))
				{
					if (tr.NodeType == XmlNodeType.Element)
					{
						if (tr.Name == "windowSize_ms")
						{
							inWindowSize_ms = true;
							continue;
						}
						else if (tr.Name == "binning_by_trace")
						{
							inBinningByTrace = true;
							continue;
						}
					}

					if (tr.NodeType == XmlNodeType.EndElement)
					{
						if (tr.Name == "windowSize_ms")
						{
							inWindowSize_ms = false;
							continue;
						}
						else if (tr.Name == "binning_by_trace")
						{
							inBinningByTrace = false;
							continue;
						}
						else if (tr.Name=="node_settings")
						{
							// Stops at the closing node_settings tag so the reader is left
							// positioned for the caller; if that tag never appears, the loop ends
							// when Read returns false.
							return;
						}
					}

					if (tr.NodeType == XmlNodeType.Text)
					{
						if (inWindowSize_ms)
						{
							this.binningWindowSize_ms = Convert.ToDouble(tr.Value);
						}

						if (inBinningByTrace)
						{
							// Only the exact text "true" sets the flag; any other text, including
							// "True", clears it.
							this.binningByTrace = (tr.Value == "true" ? true : false);
						}
					}
				}
			}
		}
		#endregion
	}
}
