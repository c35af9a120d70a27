/*
 * Writes a raw-data file with known values and replays it through export_raw_data with Play and
 * Record. Each export format is then read back and compared with the values sent. Value gives
 * every sample a number that encodes its trace, channel and index, so AssertTraces can recompute
 * the expected value from a row's position alone. Export sets the node's settings on the UI
 * thread, runs until paused and then stops; ReadBin and ReadModat turn the exported files into one
 * row per sample of 64 channels. The last test exports from an acquisition with two stimulation
 * steps and keeps only the traces of one step.
 */
using System;
using System.Globalization;
using System.IO;
using NUnit.Framework;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Nodes.Gui;

namespace ZenbeLor.Tests.Mobius
{
	/// <summary>export_raw_data behind a replay (or an acquisition), run with Play and Record.</summary>
	[TestFixture]
	public class ExportTests
	{
		/// <summary>
		/// Trace 1, channel 9, sample 5 gives 1 + 0.09 + 0.005 = 1.095.
		/// </summary>
		static double Value( int t, int c, int i ) { return t + c * 0.01 + i * 0.001; }

		/// <summary>Replays a 2-trace x 2-block file into export_raw_data; returns the base directory.</summary>
		static string Export( int format, bool perTrace, bool stepFilter )
		{
			// Each of the two traces is read back as 1000 samples in two blocks of 500.
			string path = RawDataFiles.Write( Path.Combine( RecordReplayTests.NewDir(), "r.modat" ), 2, 2, 500, 1000, Value );
			string dir = Path.GetDirectoryName( path );
			Directory.CreateDirectory( Path.Combine( dir, "export" ) );
			ProgramHarness.Chain( "replay_data", "export_raw_data" );
			SaveRawDataNode export = (SaveRawDataNode)ProgramHarness.Node( 1 );
			ProgramHarness.OnUi( delegate
			{
				RawDataFiles.Open( 0, path );
				export.settings.Format = format;
				export.settings.StorageEnabled = true;
				export.settings.ExportDirectory = Path.Combine( dir, "export" );
				export.settings.OneFilePerTrace = perTrace;
				export.settings.StepFilter = stepFilter;
				( (BaseNodeGui)export.NodeUiInterface ).SetSettings();
				// The base directory is the replay file's folder; the CSV test reads its file
				// there, while the other formats are read from the export folder.
				ProgramHarness.Logic.Protocol.settings.BaseDirectory = dir;
			} );
			// Start with output must bring the program to Paused within the limit given, and Stop
			// must then reach Stopped.
			RecordReplayTests.Press( "toolStripButtonStartWithOutput_Click", MainLogic.ExecutionState.Paused, 20 );
			RecordReplayTests.Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped, 20 );
			return dir;
		}

		/// <summary>Reads n samples x 64 channels of doubles (8 bytes) or shorts (2 bytes, x scale).</summary>
		static double[,] ReadBin( string path, int n, bool shorts, double scale )
		{
			double[,] v = new double[n, 64];
			using ( BinaryReader br = new BinaryReader( File.OpenRead( path ) ) )
			{
				// The length must be exact, with nothing else in the file: 2000 samples of doubles
				// are 2000 × 64 × 8 = 1,024,000 bytes.
				Assert.AreEqual( n * 64 * ( shorts ? 2 : 8 ), br.BaseStream.Length );
				// Samples follow one another, with all 64 channels of a sample stored together.
				for ( int i = 0; i < n; i++ )
					for ( int c = 0; c < 64; c++ )
						v[i, c] = shorts ? br.ReadInt16() * scale : br.ReadDouble();
			}
			return v;
		}

		static double[,] ReadModat( string path )
		{
			NativeDataFile file = new NativeDataFile();
			// OpenReadOnly returns null when the file opened.
			Assert.IsNull( file.OpenReadOnly( path ) );
			int n = file.NumTraces * 1000;
			double[,] v = new double[n, 64];
			// Blocks hold 500 samples, so two traces give 2000 rows from four blocks, copied in
			// order.
			for ( int k = 0, row = 0; k < n / 500; k++ )
			{
				NativeDataFileBlock b = file.ReadBlock( k );
				for ( int i = 0; i < b.NumSamples; i++, row++ )
					for ( int c = 0; c < 64; c++ )
						v[row, c] = b.Data[i, c];
			}
			file.Close();
			return v;
		}

		static void AssertTraces( double[,] v, int firstTrace )
		{
			// Row 1005 belongs to trace firstTrace + 1 at sample 5. Only channels 0, 9, … 63 are
			// checked, eight of the 64, within RawDataFiles.Quantum.
			for ( int row = 0; row < v.GetLength( 0 ); row++ )
				for ( int c = 0; c < 64; c += 9 )
					Assert.AreEqual( Value( firstTrace + row / 1000, c, row % 1000 ), v[row, c], RawDataFiles.Quantum, "row " + row + " ch " + c );
		}

		[Test]
		public void ExportCsv_HoldsTheValuesSent()
		{
			string dir = Export( 0, false, false );
			string[] lines = File.ReadAllLines( Path.Combine( dir, "r.modat.csv" ) );
			// Three lines come before the column header at index 3, then one line per sample: 2000
			// for two traces.
			StringAssert.StartsWith( "time_ms, ch1_mV, ch2_mV", lines[3] );
			Assert.AreEqual( 4 + 2000, lines.Length );
			double[,] v = new double[2000, 64];
			for ( int row = 0; row < 2000; row++ )
			{
				string[] cells = lines[4 + row].Split( ',' );
				// The first cell is the time in ms; it restarts at 0 for each trace, one ms per
				// sample.
				Assert.AreEqual( row % 1000, double.Parse( cells[0], CultureInfo.InvariantCulture ), 1e-6 );
				for ( int c = 0; c < 64; c++ )
					v[row, c] = double.Parse( cells[c + 1], CultureInfo.InvariantCulture );
			}
			AssertTraces( v, 0 );
		}

		[Test]
		public void ExportDoubles_HoldsTheValuesSentAndMovesToTheExportFolder()
		{
			string export = Path.Combine( Export( 1, false, false ), "export" );
			StringAssert.Contains( "Active channels, 1, 2, 3", File.ReadAllText( Path.Combine( export, "r.modat.hdr" ) ) );
			// Format 1 writes doubles with a text header file beside them in the export folder.
			AssertTraces( ReadBin( Path.Combine( export, "r.modat.bin" ), 2000, false, 0 ), 0 );
		}

		[Test]
		public void ExportShorts_HoldsTheValuesSentInRangeCounts()
		{
			string export = Path.Combine( Export( 2, false, false ), "export" );
			StringAssert.Contains( "Conversion factor: short to mV", File.ReadAllText( Path.Combine( export, "r.modat.hdr" ) ) );
			// Format 2 writes shorts; RangeMv / 32767 turns each count back into mV.
			AssertTraces( ReadBin( Path.Combine( export, "r.modat.bin" ), 2000, true, RawDataFiles.RangeMv / 32767 ), 0 );
		}

		[Test]
		public void ExportModat_ReadsBackToTheValuesSent()
		{
			// Format 3 writes the native format, adding its extension to the source file's name.
			AssertTraces( ReadModat( Path.Combine( Export( 3, false, false ), "export", "r.modat.modat" ) ), 0 );
		}

		[Test]
		public void ExportPerTrace_WritesOneFileForEachTrace()
		{
			string export = Path.Combine( Export( 3, true, false ), "export" );
			// Each trace gets its own numbered file; the second holds trace 1 and is checked
			// against it.
			AssertTraces( ReadModat( Path.Combine( export, "r.modat-trace00001.modat" ) ), 0 );
			AssertTraces( ReadModat( Path.Combine( export, "r.modat-trace00002.modat" ) ), 1 );
		}

		[Test]
		public void ExportPerStep_KeepsOnlyTheTracesOfTheSelectedStep()
		{
			string dir = RecordReplayTests.NewDir();
			ProgramHarness.Chain( "acquire_med64_data_w_stim", "export_raw_data" );
			ZenbeLor.Mobius.AcquireMed64Data.AcquireMed64DataNode acquire = (ZenbeLor.Mobius.AcquireMed64Data.AcquireMed64DataNode)ProgramHarness.Node( 0 );
			SaveRawDataNode export = (SaveRawDataNode)ProgramHarness.Node( 1 );
			ProgramHarness.OnUi( delegate
			{
				// Two traces of 0.5 s, one second apart; both stimulation steps are enabled, each
				// with one constant segment on stimulator 0 whose second argument differs by step.
				acquire.settings.DurationSeconds = 0.5;
				acquire.settings.NumTraces = 2;
				acquire.settings.IntervalEverySeconds = 1;
				for ( int s = 0; s < 2; s++ )
				{
					acquire.settings.stimulation.GetStimStep_ref( s ).Enabled = true;
					acquire.settings.stimulation.GetStimStep_ref( s ).GetStimulator_ref( 0 ).Enabled = true;
					acquire.settings.stimulation.GetStimStep_ref( s ).GetStimulator_ref( 0 ).AddSegment(
						new ZenbeLor.Mobius.AcquireMed64Data.WaveSegment( ZenbeLor.Mobius.AcquireMed64Data.WaveSegment.SegmentType.Const, 5, 100 * ( s + 1 ) ) );
				}
				export.settings.Format = 1;
				export.settings.StorageEnabled = true;
				export.settings.Filename = "steps";
				export.settings.ExportDirectory = Path.Combine( dir, "export" );
				export.settings.StepFilter = true;
				// Only traces of step 1 are to be exported, to files whose names start with steps.
				export.settings.SelectedStep = 1;
				( (BaseNodeGui)acquire.NodeUiInterface ).SetSettings();
				( (BaseNodeGui)export.NodeUiInterface ).SetSettings();
				ProgramHarness.Logic.Protocol.settings.BaseDirectory = dir;
			} );
			Directory.CreateDirectory( Path.Combine( dir, "export" ) );
			// Collects the blocks node 0 sends, so the export can be compared with what was
			// acquired.
			System.Collections.Generic.List<TypeMed64Data> blocks = RecordReplayTests.Listen( 0 );
			ProgramHarness.RunUntilStopped( "toolStripButtonStartWithOutput_Click", 30 );
			// The step 1 file is named steps-2.bin and must hold 10000 samples; they must equal
			// the second block sent, which must be of step 1, at every 7th sample of channel 0.
			double[,] v = ReadBin( Path.Combine( dir, "export", "steps-2.bin" ), 10000, false, 0 );
			Assert.AreEqual( 1, blocks[1].BlockInfo.StimulationStep );
			for ( int i = 0; i < 10000; i += 7 )
				Assert.AreEqual( blocks[1].DataMatrix[i, 0], v[i, 0] );
		}
	}
}
