using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// TypeFreqTime data block
	/// </summary>
	public class TypeCumulativeSpikeFrequencyData : ITypeSaveAsciiData, ITypeCumulativeMeasures
	{
		private const string fileFormatVersionNumber = "20071201";
		private CumulativeSpikeFrequencyData data;
		private bool[] activeChannels;
		private readonly string fileNamePrefix;	
		private bool settingsDirty;
		private PhaseMarkers phaseMarkers;
		private readonly DateTime sessionStartTime = DateTime.MinValue;
		
		public TypeCumulativeSpikeFrequencyData(CumulativeSpikeFrequencyData csfd, bool[] activeChannels, PhaseMarkers phaseMarkers, DateTime sessionStartTime, string fileNamePrefix, bool settingsDirty)
		{
			if (csfd == null)
				this.data = null;
			else
				this.data = (CumulativeSpikeFrequencyData)csfd.Clone();

			this.activeChannels = (bool[])activeChannels.Clone();
			this.phaseMarkers = (PhaseMarkers)phaseMarkers.Clone();
			this.sessionStartTime = sessionStartTime;
			this.fileNamePrefix = fileNamePrefix;
			this.settingsDirty = settingsDirty;
		}

		public TypeCumulativeSpikeFrequencyData(TypeCumulativeSpikeFrequencyData tcsfd)
		{
			this.data = (tcsfd.Data == null) ? null : (CumulativeSpikeFrequencyData)tcsfd.Data.Clone();
			this.activeChannels = (bool[])tcsfd.activeChannels.Clone();
			this.phaseMarkers = (PhaseMarkers)tcsfd.phaseMarkers.Clone();
			this.sessionStartTime = tcsfd.sessionStartTime;
			this.fileNamePrefix = tcsfd.fileNamePrefix;
			this.settingsDirty = tcsfd.settingsDirty;
		}

		private void SaveAsciiHeaderToStream(FileStream stream) 
		{
			if (stream == null)
				return;
			StreamWriter sw = new StreamWriter(stream);
			sw.NewLine = "\n";
			sw.WriteLine("File Format Version, " + fileFormatVersionNumber);
			sw.WriteLine("Session Start Time," + this.sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
			sw.Write("\n");
			// Write time_secs, then a series of data channel ids followed by a 
			// comma where applicable.
			
			sw.Write("time_secs,");
			sw.Write("phase");
			for (int a = 0; a < data.NumChannels; a++)
			{
				if (activeChannels[a])
					for (int b = -1; b < data.NumClusters(a); b++)
						sw.Write(", ch{0}", a+1);
			}
			sw.Write("\n, ");
			
			for (int a = 0; a < data.NumChannels; a++)
			{
				if (activeChannels[a])
				{
					for (int b = -1; b < data.NumClusters(a); b++)
					{
						int c = b + 1;
						if (c > 0)
							sw.Write(", C{0}", c);
						else
							sw.Write(", NC");
					}
				}
			}
			sw.Write("\n");
			sw.Flush();			
		}

		/// <summary>
		/// Save the current data to a file in ASCII chr8 format.
		/// </summary>
		public void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile) 
		{
			if ((stream == null) || (data == null))
				return;
			stream.SetLength(0);
			SaveAsciiHeaderToStream(stream);
			StreamWriter sw = new StreamWriter(stream);
			sw.NewLine = "\n";
			// - Retrieve the max number of points from all active channels
			// - This is equal to the number of x axis values from chan with max pts
			// - while there are x values remaining, write out the x value convert to seconds
			int timeDataChan = data.MaxNumPointsChannel();
			int numPtsTimeData = data.NumPoints(timeDataChan);
			int currentPhaseMarker = 0;

			for (int t=0; t < numPtsTimeData; t++)
			{
				// Write Time
				double time = data.SpikeFreqsTime[timeDataChan][0][t] / 1000; // convert from ms to secs
				sw.Write("{0},", time);
				// Check if the current phase should change, if so, write out the
				// new phase name
				if (currentPhaseMarker < phaseMarkers.List.Count)
				{
					if (time >= phaseMarkers.List[currentPhaseMarker].TimeStamp_secs)
					{
						sw.Write("{0}", phaseMarkers.List[currentPhaseMarker].PhaseName);
						currentPhaseMarker++;
					}
				}
					
				// Write data reading out each channel,cluster point
				for (int c = 0; c < data.NumChannels; c++)
				{
					if (activeChannels[c])
					{
						for (int k = -1; k < data.NumClusters(c); k++)
						{
							int kk = (k+1);
							int temp = t - numPtsTimeData + data.NumPoints(c);
							if ( temp >= 0)
								sw.Write(", {0}", data.SpikeFreqs[c][kk][temp]); 		
							else
								sw.Write(",");		// Pad with a comma for empty data
						}
					}
				}
				sw.Write("\n");
			}	
			sw.Flush();		
		}

		/// <summary>
		/// Gets CumulativeSpikeFrequencyData
		/// </summary>
		public CumulativeSpikeFrequencyData Data
		{
			get
			{
				return this.data;
			}
		}

		/// <summary>
		/// Return the Number of Clusters active on a given channel.
		/// </summary>
		public int NumClusters(int channel)
		{
			int numClusters = 0;
			if (this.data != null)
				numClusters = this.data.NumClusters(channel);
			return numClusters;
		}

		/// <summary>
		/// Return the diry state of any settings which will need to be saved with protocol
		/// </summary>
		public bool SettingsDirty
		{
			get
			{
				return this.settingsDirty;
			}
		}

		public CumulativeMeasuresData MeasuresData
		{
			get
			{
				return new CumulativeMeasuresData(this);
			}
		}

		public PhaseMarkers PhaseMarkerList
		{
			get
			{
				return this.phaseMarkers;
			}
		}

		public DateTime SessionStartTime
		{
			get
			{
				return this.sessionStartTime;
			}
		}


		public string FileNamePrefix
		{
			get
			{
				return this.fileNamePrefix;
			}
		}

		public string[][] MeasureNames
		{
			get
			{
				// XX This is generated here when necessary, although it could be stored
				// in a member during construction.  This makes no impact on resources
				// because it's a small array and can be garbage collected, and measures
				// data are requested rarely.
				string[][] measureNames = null;
				if (this.data != null) 
				{
					measureNames = new string[this.data.NumChannels][];
					for (int ch = 0; ch < this.data.NumChannels; ch++)
					{
						int numClusters = this.data.NumClusters(ch);
						measureNames[ch] = new string[numClusters+1];
						for (int clust = -1; clust < numClusters; clust++)
						{
							int ss = clust + 1;
							if (ss > 0)
								measureNames[ch][ss] = string.Format("C{0}", ss);
							else
								measureNames[ch][ss] = string.Format("NC");
						}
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
				else
					return (bool[])activeChannels.Clone();
			}
		}

		public string GetDataAsString(bool firstBlockInTheFile)
		{
			return null;
		}
	}
}
