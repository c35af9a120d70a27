using System;
using System.IO;
using System.Reflection;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Tests.Mobius
{
	/// <summary>
	/// Writes a small raw data file (.modat) with the program's own writer (NativeDataFile) and its
	/// hash file (FileHashing), as a recording leaves them. Replay (ReplayState) cuts traces into
	/// 500-ms blocks, so give samplesPerBlock = samplingFreq_Hz / 2 (e.g. 1000 Hz, 500 samples);
	/// the trace lasts blocksPerTrace x 500 ms; ask for at least 2 blocks in all.
	/// valueOf(trace, channel 0..63, sample index in trace) is the value replay delivers (mV at the
	/// electrode), kept within +-RangeMv and read back to within Quantum.
	/// Use with ProgramHarness:
	///   string path = RawDataFiles.Write(Path.Combine(dir, "t.modat"), 2, 2, 500, 1000, (t, c, i) => t + c * 0.01);
	///   ProgramHarness.Chain("replay_data", ...);
	///   ProgramHarness.OnUi(delegate { RawDataFiles.Open(0, path); });   // as the GUI's file dialog does
	///   ProgramHarness.RunUntilStopped("runToolStripMenuItem_Click", 20);
	/// Replay pauses at the end of its range: stop it then with Click("stopToolStripMenuItem_Click").
	/// </summary>
	public static class RawDataFiles
	{
		public const double RangeMv = 5.0;
		public const double Quantum = RangeMv / 32767;

		public static string Write( string path, int traces, int blocksPerTrace, int samplesPerBlock, double samplingFreq_Hz, Func<int, int, int, double> valueOf )
		{
			bool[] active = new bool[64];
			for ( int c = 0; c < 64; c++ )
				active[c] = true;
			double blockMs = samplesPerBlock * 1000.0 / samplingFreq_Hz, traceMs = blocksPerTrace * blockMs;
			DateTime start = DateTime.Now;
			NativeDataFile file = new NativeDataFile();
			string error = file.OpenReadWrite( path, true, samplesPerBlock, traces, blocksPerTrace, samplingFreq_Hz, traceMs, RangeMv, 1000, Quantum, active, start );
			if ( error != null )
				throw new IOException( error );
			file.WriteSessionStartTime( start );
			int k = 0;
			for ( int t = 0; t < traces; t++ )
				for ( int b = 0; b < blocksPerTrace; b++, k++ )
				{
					double[,] d1 = new double[32, samplesPerBlock], d2 = new double[32, samplesPerBlock];
					for ( int c = 0; c < 32; c++ )
						for ( int i = 0; i < samplesPerBlock; i++ )
						{
							d1[c, i] = valueOf( t, c, b * samplesPerBlock + i );
							d2[c, i] = valueOf( t, c + 32, b * samplesPerBlock + i );
						}
					file.WriteBlock( k, d1, d2, samplesPerBlock, RangeMv, t, t * traceMs, b * blockMs, b == 0, b == blocksPerTrace - 1,
						traces, samplingFreq_Hz, RangeMv, active, start, -1, -1 );
				}
			file.Close();
			FileHashing.SaveHashCodeFile( path );
			return path;
		}

		/// <summary>Opens the file in the replay node at index node through its GUI's browse step (call on the UI thread).</summary>
		public static void Open( int node, string path )
		{
			ProgramHarness.Logic.Protocol.DoNotVerifyHash = true;
			object gui = ProgramHarness.Node( node ).NodeUiInterface;
			gui.GetType().GetMethod( "BrowseButtonProcess", BindingFlags.Instance | BindingFlags.NonPublic ).Invoke( gui, new object[] { path } );
			if ( ( (ReplayRawDataNode)ProgramHarness.Node( node ) ).settings.Filename != path )
				throw new IOException( "replay could not open " + path );
		}
	}
}
