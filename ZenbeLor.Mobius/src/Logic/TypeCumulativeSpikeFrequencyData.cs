/*
 * Holds a cloned snapshot of cumulative spike-frequency data, together with a channel mask, phase
 * markers, a session start time and a file name prefix, and writes it out as a comma-separated
 * text table. SaveAsciiToStream truncates the stream and calls SaveAsciiHeaderToStream, which
 * writes a version line, the start time and two label rows (channel, then cluster). It then writes
 * one row per time point. The row count and the time column come from the channel chosen by
 * MaxNumPointsChannel, and shorter channels are aligned to the last row. Each phase name is
 * written on the first row whose time reaches that marker.
 */
using System;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Represents a set of cumulative spike frequency measures for a given episode.
	/// </summary>
	public class TypeCumulativeSpikeFrequencyData : ITypeSaveAsciiData, ITypeCumulativeMeasures
	{
		private const string fileFormatVersionNumber = "20071201";

		private CumulativeSpikeFrequencyData data;
		private bool[] activeChannels;
		private readonly string fileNamePrefix;
		private bool settingsDirty;
		private PhaseMarkers phaseMarkers;
		readonly DateTime sessionStartTime = DateTime.MinValue;

		public TypeCumulativeSpikeFrequencyData( CumulativeSpikeFrequencyData csfd, bool[] activeChannels,
			PhaseMarkers phaseMarkers, DateTime sessionStartTime, string fileNamePrefix, bool settingsDirty )
		{
			// Only csfd may be null here; a null activeChannels or phaseMarkers throws a
			// NullReferenceException on Clone.
			data = (csfd == null ) ? null : (CumulativeSpikeFrequencyData) csfd.Clone();
			this.activeChannels = (bool[]) activeChannels.Clone();
			this.phaseMarkers = (PhaseMarkers) phaseMarkers.Clone();
			this.sessionStartTime = sessionStartTime;
			this.fileNamePrefix = fileNamePrefix;
			this.settingsDirty = settingsDirty;
		}

		public TypeCumulativeSpikeFrequencyData( TypeCumulativeSpikeFrequencyData tcsfd )
		{
			// Builds the copy from clones of the source's fields, following the same null rule for
			// the data as the main constructor.
			data = ( tcsfd.Data == null ) ? null : (CumulativeSpikeFrequencyData) tcsfd.Data.Clone();
			activeChannels = (bool[]) tcsfd.activeChannels.Clone();
			phaseMarkers = (PhaseMarkers) tcsfd.phaseMarkers.Clone();
			sessionStartTime = tcsfd.sessionStartTime;
			fileNamePrefix = tcsfd.fileNamePrefix;
			settingsDirty = tcsfd.settingsDirty;
		}

		#region ITypeSaveAsciiData implementation

		private void SaveAsciiHeaderToStream( FileStream stream )
		{
			if ( stream == null ) { return; }

			StreamWriter sw = new StreamWriter( stream );
			sw.NewLine = "\n"; // Linux standard end-of-line

			sw.WriteLine("File Format Version, " + fileFormatVersionNumber);
			// The "zz" specifier writes the UTC offset in hours, taken from the time's Kind.
			sw.WriteLine("Session Start Time," + sessionStartTime.ToString("yyyy/MMM/dd HH:mm:ss zz"));
			sw.Write("\n");
			
			sw.Write("time_secs,");
			sw.Write("phase");

			// Cluster runs from -1, so every active channel gets NumClusters(ch)+1 columns, the
			// first for unclustered spikes. For example, index 2 with two clusters writes ", ch3"
			// three times.
			for ( int ch = 0; ch < data.NumChannels; ch++ )
			{
				if ( !activeChannels[ch] ) { continue; }
				for ( int cluster = -1; cluster < data.NumClusters( ch ); cluster++ )
				{
					sw.Write(", ch{0}",ch+1);
				}
			}            
			// The leading ", " leaves blank cells under the time_secs and phase columns, so the
			// cluster labels line up with the channel labels above them.
			sw.Write("\n, "); 

			for ( int ch = 0; ch < data.NumChannels; ch++ )
			{
				if ( !activeChannels[ch] ) { continue; }
				for ( int cluster = -1; cluster < data.NumClusters( ch ); cluster++ )
				{
					int clusterNumber = cluster+1;
					// Cluster -1 becomes column 0, labelled NC; clusters 0, 1 and so on become C1,
					// C2 and so on.
					if ( clusterNumber > 0 ) { sw.Write(", C{0}",clusterNumber); }
					else { sw.Write(", NC"); }
				}                
			}    

			sw.Write("\n");
			sw.Flush();
		}

		public void SaveAsciiToStream( FileStream stream, bool firstBlockInTheFile )
		{
			if ( stream == null || data == null ) { return; }
			// Truncating first means every call rewrites the whole file, header included.
			stream.SetLength( 0 );
			SaveAsciiHeaderToStream( stream );
			StreamWriter sw = new StreamWriter( stream );
			sw.NewLine = "\n"; // Linux standard end-of-line

			int channel = data.MaxNumPointsChannel();
			int numPoints = data.NumPoints( channel );

			int phase = 0;
			for ( int point = 0; point < numPoints; point++ )
			{
				// Times are read from cluster 0 of the reference channel and divided by 1000 for
				// the seconds column.
				double timeSecs = data.SpikeFreqsTime[channel][0][point]/1000.0;
				sw.Write("{0},",timeSecs);
				// Markers are consumed in list order, at most one per row. If two markers fall
				// before the same row, the second one is written on the next row.
				if ( phase < phaseMarkers.List.Count &&
					timeSecs >= phaseMarkers.List[phase].TimeStamp_secs )
				{
					sw.Write("{0}",phaseMarkers.List[phase].PhaseName);
					phase++;
				}
				for ( int ch = 0; ch < data.NumChannels; ch++ )
				{
					if ( !activeChannels[ch] ) { continue; }
					for ( int cluster = -1; cluster < data.NumClusters( ch ); cluster++ )
					{
						int clusterNumber = cluster+1;
						// Shorter channels are right-aligned. For example, with numPoints 10 and a
						// channel of 7 points, rows 0 to 2 give negative indices and empty cells,
						// and row 3 reads index 0.
						int pointNumber = point - numPoints + data.NumPoints( ch );
						if ( pointNumber >= 0 )
						{ sw.Write(", {0}",data.SpikeFreqs[ch][clusterNumber][pointNumber]); }
						else { sw.Write(","); }
					}
				}
				sw.Write("\n");
			}
			sw.Flush();
		}

		#endregion

		#region ITypeCumulativeMeasures implementation

		/// <summary>
		/// Data stored in the class.
		/// </summary>
		public CumulativeSpikeFrequencyData Data
		{
			get { return data; }
		}
		
		/// <summary>
		/// Return the number of clusters for a given channel _not_ including the
		/// "non-cluster".
		/// </summary>
		/// <param name="channel">Channel number.</param>
		/// <returns>Number of defined clusters.</returns>
		public int NumClusters(int channel)
		{
			// Gives 0 when no data is held, rather than throwing.
			int numClusters = 0;
			if ( data != null )
			{
				numClusters = data.NumClusters( channel );
			}
			return numClusters;
		}

		#endregion

		public bool SettingsDirty
		{
			get { return settingsDirty; }
		}

		/// <summary>
		/// Instances of TypeCumulativeSpikeFrequencyData (including this class)
		/// implement ITypeCumulativeMeasures, so they can be directly wrapped and
		/// will behave exactly like instances of CumulativeMeasuresData.  It's just
		/// that the ones here are read from disk, while those from CumulativeMeasuresData
		/// are dynamically generated.
		/// </summary>
		public CumulativeMeasuresData MeasuresData
		{
			get
			{
				// Each read builds a new wrapper around this instance.
				return new CumulativeMeasuresData( this );
			}
		}

		public PhaseMarkers PhaseMarkerList
		{
			get { return phaseMarkers; }
		}

		public DateTime SessionStartTime
		{
			get { return sessionStartTime; }
		}

		public string FileNamePrefix
		{
			get	{ return fileNamePrefix; }
		}

		public string[][] MeasureNames
		{
			get 
			{
				if ( data == null ) { return null; }
				// Unlike the saved file, this covers every channel, active or not. Index 0 of each
				// row is "NC" and index k is "Ck".
				string[][] names = new string[data.NumChannels][];
				for ( int ch = 0; ch < data.NumChannels; ch++ )
				{
					int numClusters = data.NumClusters( ch );
					names[ch] = new string[numClusters+1];
					for ( int cluster = -1; cluster < numClusters; cluster++ )
					{
						int clusterNumber = cluster+1;
						if ( clusterNumber > 0 ) { names[ch][clusterNumber] = string.Format("C{0}",clusterNumber); }
						else { names[ch][clusterNumber] = string.Format("NC"); }
					}
				}
				return names;
			}
		}

		public bool[] ActiveChannels
		{
			get
			{
				// Returns a copy, so callers cannot change the mask used when saving.
				if ( activeChannels == null ) { return null; }
				else { return (bool[]) activeChannels.Clone(); }
			}
		}

		public string GetDataAsString( bool firstBlockInTheFile )
		{
			return null;
		}
	}
}
