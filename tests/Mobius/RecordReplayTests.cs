/*
 * Drives the running program through ProgramHarness to check the acquisition keys and the
 * replay_data key end to end: each test builds a one-node workflow with Chain, edits its settings
 * or GUI controls on the UI thread, presses toolbar handlers and compares the TypeMed64Data blocks
 * the node raises with what was written or recorded. Order matters: Chain replaces every node, so
 * Listen, RawDataFiles.Open and settings edits must come after it. Replay inputs come from
 * RawDataFiles.Write with t + c * 0.01 + i * 0.001, so one sample value identifies its trace,
 * channel and sample index. Recordings go into a fresh temporary directory and are read back with
 * NativeDataFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NUnit.Framework;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Tests.Mobius
{
	/// <summary>The replay_data and acquire_* keys in a running workflow, pressed from the toolbar.</summary>
	[TestFixture]
	public class RecordReplayTests
	{
		internal static string NewDir()
		{
			// A Guid in "N" format gives each call its own directory, so files from earlier tests
			// cannot change the file counts the tests assert.
			string dir = Path.Combine( Path.GetTempPath(), "mobius_" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( dir );
			return dir;
		}

		/// <summary>Presses a toolbar handler and waits, answering boxes, until the state is reached.</summary>
		internal static void Press( string handler, MainLogic.ExecutionState state, int timeoutSeconds )
		{
			// Click returns once the handler has run, but the state may change later; polling
			// every 50 ms with DismissDialogs answers any box that would otherwise hold the
			// workflow back. A state that is passed through between two polls is missed.
			ProgramHarness.Click( handler );
			DateTime deadline = DateTime.Now.AddSeconds( timeoutSeconds );
			while ( ProgramHarness.Logic.CurrentExecutionState != state )
			{
				if ( DateTime.Now > deadline )
					throw new TimeoutException( handler + " did not reach " + state );
				Thread.Sleep( 50 );
				ProgramHarness.DismissDialogs();
			}
		}

		/// <summary>Collects the data blocks node sends.</summary>
		internal static List<TypeMed64Data> Listen( int node )
		{
			List<TypeMed64Data> blocks = new List<TypeMed64Data>();
			// The handler stays on this node object for its life and can run on any thread, hence
			// the lock; a Chain after this call makes new nodes that this list never hears from.
			ProgramHarness.Node( node ).PacketReady += delegate( object s, EventArgs e )
			{
				// Events whose arguments are not DataPacketEventArgs are skipped; the cast below
				// assumes the node sends TypeMed64Data.
				DataPacketEventArgs p = e as DataPacketEventArgs;
				if ( p != null )
					lock ( blocks ) blocks.Add( (TypeMed64Data)p.Data );
			};
			return blocks;
		}

		static string Replay( int traces, int blocksPerTrace, out List<TypeMed64Data> blocks )
		{
			// 500 samples at 1000 Hz make 500-ms blocks, matching replay's block length. Values
			// stay inside RangeMv: with 3 traces the largest is 2 + 0.63 + 0.999 = 3.629.
			string path = RawDataFiles.Write( Path.Combine( NewDir(), "r.modat" ), traces, blocksPerTrace, 500, 1000, ( t, c, i ) => t + c * 0.01 + i * 0.001 );
			ProgramHarness.Chain( "replay_data" );
			ProgramHarness.OnUi( delegate { RawDataFiles.Open( 0, path ); } );
			// Listen follows Chain and Open so it attaches to the node that will actually send.
			blocks = Listen( 0 );
			return path;
		}

		internal static void Set( object target, string name, object value )
		{
			// Only public properties are found, and names a settings type lacks are skipped, so
			// one list of names serves every acquisition key; ChangeType converts the value to the
			// property's type, so an int literal can set a double property.
			System.Reflection.PropertyInfo p = target.GetType().GetProperty( name );
			if ( p != null )
				p.SetValue( target, Convert.ChangeType( value, p.PropertyType ), null );
		}

		/// <summary>Builds key alone and sets its traces as its GUI would; returns the electrode its stimulus reaches.</summary>
		static int Acquire( string key, int traces, double seconds, string dir )
		{
			ProgramHarness.Chain( key );
			BaseNodeLogic node = ProgramHarness.Node( 0 );
			// The public settings field is read by reflection because its type differs per key.
			object settings = node.GetType().GetField( "settings" ).GetValue( node );
			int stim = -1;
			ProgramHarness.OnUi( delegate
			{
				Set( settings, "DurationHours", 0 );
				Set( settings, "DurationMinutes", 0 );
				Set( settings, "DurationSeconds", seconds );
				Set( settings, "NumTraces", traces );
				Set( settings, "IntervalEveryHours", 0 );
				Set( settings, "IntervalEveryMinutes", 0 );
				// An interval half a second longer than the trace leaves a gap between traces,
				// e.g. 0.5-s traces start every 1 s.
				Set( settings, "IntervalEverySeconds", seconds + 0.5 );
				Set( settings, "EnableStorageAcquireNode", true );
				// stim is assigned inside the delegate; OnUi waits for it, so the value is set by
				// the time it is returned.
				stim = Stimulate( settings );
				( (ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui)node.NodeUiInterface ).SetSettings();
				// The recording tests look for their files in this base directory.
				ProgramHarness.Logic.Protocol.settings.BaseDirectory = dir;
			} );
			return stim;
		}

		/// <summary>Records key with Play and Record into a fresh base directory; returns the .modat.</summary>
		static string Record( string key, int traces, double seconds, out List<TypeMed64Data> blocks, out int steered )
		{
			string dir = NewDir();
			// Listen must follow Acquire, whose Chain creates the node to listen to.
			steered = Acquire( key, traces, seconds, dir );
			blocks = Listen( 0 );
			ProgramHarness.RunUntilStopped( "toolStripButtonStartWithOutput_Click", 60 );
			string[] files = Directory.GetFiles( dir, "*.modat" );
			// The failure message lists every file in the directory to show what was written
			// instead.
			Assert.AreEqual( 1, files.Length, string.Join( ",", Directory.GetFiles( dir ) ) );
			return files[0];
		}

		/// <summary>Sets a stimulus as the node's GUI would; returns the electrode it reaches (-1: none).</summary>
		static int Stimulate( object settings )
		{
			// For this settings type the first step and its first stimulator are enabled and given
			// a constant segment, and electrode 0 is reported.
			if ( settings is ZenbeLor.Mobius.AcquireMed64Data.AcquireMed64DataSettings )
			{
				ZenbeLor.Mobius.AcquireMed64Data.StimStep step = ( (ZenbeLor.Mobius.AcquireMed64Data.AcquireMed64DataSettings)settings ).stimulation.GetStimStep_ref( 0 );
				step.Enabled = true;
				step.GetStimulator_ref( 0 ).Enabled = true;
				step.GetStimulator_ref( 0 ).AddSegment( new ZenbeLor.Mobius.AcquireMed64Data.WaveSegment( ZenbeLor.Mobius.AcquireMed64Data.WaveSegment.SegmentType.Const, 5, 100 ) );
				return 0;
			}
			if ( settings is ZenbeLor.Mobius.AcquireMed64R3Data.AcquireMed64R3DataSettings )
			{
				( (ZenbeLor.Mobius.AcquireMed64R3Data.AcquireMed64R3DataSettings)settings ).stimulationSettings.GetStimStep_ref( 0 ).Stimulators_ref[0].SelectedTargetChannels[0] = 5;
				return 5;
			}
			// R2 and pacing settings are left unchanged but still report electrode 0; every other
			// type reports -1, so the caller expects no electrode to carry a signal.
			return settings is ZenbeLor.Mobius.AcquireMed64R2Data.AcquireMed64R2DataSettings || settings is ZenbeLor.Mobius.AcquireMed64R2PacingData.AcquireMed64R2PacingSettings ? 0 : -1;
		}

		[TestCase( "acquire_med64_data" )]
		[TestCase( "acquire_med64_data_w_stim" )]
		[TestCase( "acquire_med64r2_data" )]
		[TestCase( "acquire_med64r2_data_w_stim" )]
		[TestCase( "acquire_med64r2_w_pacing" )]
		[TestCase( "acquire_med64r3_data_w_stim" )]
		public void Acquire_RecordsWhatTheDeviceDelivered( string key )
		{
			List<TypeMed64Data> blocks;
			int steered;
			string path = Record( key, 2, 0.5, out blocks, out steered );
			// A recording leaves its hash file and two workflow files next to the .modat, each
			// named by appending a suffix to its path.
			foreach ( string f in new string[] { "+sha256_hash_code.txt", "+acquisition.moflo", "+analysis1.moflo" } )
				Assert.IsTrue( File.Exists( path + f ), f );
			Assert.IsTrue( FileHashing.VerifyHashCode( path ) );
			NativeDataFile file = new NativeDataFile();
			// OpenReadOnly returns null on success, an error text otherwise.
			Assert.IsNull( file.OpenReadOnly( path ) );
			Assert.AreEqual( 2, blocks.Count );
			for ( int k = 0; k < blocks.Count; k++ )
			{
				NativeDataFileBlock b = file.ReadBlock( k );
				Assert.AreEqual( k, b.TraceNumber );
				// Two 0.5-s traces give two blocks of 10000 samples each, that is 20 kHz on every
				// acquisition key listed here.
				Assert.AreEqual( 10000, b.NumSamples );
				double[] max = new double[64];
				for ( int i = 0; i < b.NumSamples; i++ )
					for ( int c = 0; c < 64; c++ )
					{
						// Data is indexed [sample, channel]; the tolerance of one ConversionFactor
						// allows for the quantisation of stored values.
						Assert.AreEqual( blocks[k].DataMatrix[i, c], b.Data[i, c], file.ConversionFactor );
						max[c] = Math.Max( max[c], Math.Abs( b.Data[i, c] ) );
					}
				for ( int c = 0; c < 64; c++ )
					Assert.AreEqual( c == steered, max[c] > 0, key + " electrode " + c + " max " + max[c] );
			}
			file.Close();
		}

		[TestCase( "acquire_med64_data" )]
		[TestCase( "acquire_med64_data_w_stim" )]
		public void Acquire_WithoutStorageSavesNoAnalysisWorkflowForAMissingFile( string key )
		{
			string dir = NewDir();
			// Acquire turns storage on, so it is switched off here and pushed to the GUI before
			// the run.
			Acquire( key, 1, 0.5, dir );
			BaseNodeLogic node = ProgramHarness.Node( 0 );
			ProgramHarness.OnUi( delegate
			{
				Set( node.GetType().GetField( "settings" ).GetValue( node ), "EnableStorageAcquireNode", false );
				( (ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui)node.NodeUiInterface ).SetSettings();
			} );
			ProgramHarness.RunUntilStopped( "toolStripButtonStartWithOutput_Click", 60 );
			// Without storage no data file and no analysis workflow appear, but the acquisition
			// workflow is still saved.
			Assert.AreEqual( 0, Directory.GetFiles( dir, "*.modat" ).Length );
			Assert.AreEqual( 1, Directory.GetFiles( dir, "*+acquisition.moflo" ).Length );
			Assert.AreEqual( 0, Directory.GetFiles( dir, "*+analysis1.moflo" ).Length );
		}

		[Test]
		public void Acquire_LowCutChoiceIsReadAlikeInACommaDecimalCulture()
		{
			ProgramHarness.Chain( "acquire_med64_data" );
			ProgramHarness.OnUi( delegate
			{
				System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
				// de-DE writes decimals with a comma; a parse that followed this culture would
				// read the dot in "0.1" as a group separator and give 1.
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo( "de-DE" );
				try
				{
					System.Windows.Forms.ComboBox box = (System.Windows.Forms.ComboBox)DisplayAids.Get( ProgramHarness.Node( 0 ).NodeUiInterface, "LowCutComboBox" );
					// Selecting "10" first makes selecting "0.1" a real change even if 0.1 was
					// already selected.
					box.SelectedItem = "10";
					box.SelectedItem = "0.1";
				}
				finally
				{
					// The culture is restored because the UI thread is shared by every later test.
					Thread.CurrentThread.CurrentCulture = culture;
				}
			} );
			Assert.AreEqual( 0.1, (double)DisplayAids.Setting( 0, "LowCutFilter_Hz" ), 1e-9 );
		}

		[Test]
		public void AcquireR3_WorkflowSavedInACommaDecimalCultureOpensAlike()
		{
			ProgramHarness.Chain( "acquire_med64r3_data_w_stim" );
			// DisplayAids.Get reads the node's settings object by name.
			ZenbeLor.Mobius.AcquireMed64R3Data.AcquireMed64R3DataSettings settings = (ZenbeLor.Mobius.AcquireMed64R3Data.AcquireMed64R3DataSettings)DisplayAids.Get( ProgramHarness.Node( 0 ), "settings" );
			string path = Path.Combine( NewDir(), "w.moflo" );
			ProgramHarness.OnUi( delegate
			{
				System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
				Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo( "de-DE" );
				try
				{
					// Both values carry fractions, so a comma written under de-DE would change
					// them on reading back.
					settings.DurationSeconds = 1.5;
					settings.stimulationSettings.GetStimStep_ref( 0 ).Stimulators_ref[0].ReplaceSegment( 1, new ZenbeLor.Mobius.AcquireMed64R3Data.WaveSegment( ZenbeLor.Mobius.AcquireMed64R3Data.WaveSegment.SegmentType.Pulse, 2.5, -1.5 ) );
					( (ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui)ProgramHarness.Node( 0 ).NodeUiInterface ).SetSettings();
					// With the file name already set, the save handler writes to path without
					// asking for one.
					DisplayAids.Set( ProgramHarness.Window, "currentProtocolFilename", path );
					DisplayAids.Call( ProgramHarness.Window, "saveToolStripMenuItem_Click", null, EventArgs.Empty );
				}
				finally { Thread.CurrentThread.CurrentCulture = culture; }
				// The workflow is reopened after the culture is restored, so values saved under
				// de-DE must read alike under the default culture.
				ProgramHarness.Window.closeToolStripMenuItem_Click( null, EventArgs.Empty );
				DisplayAids.Call( ProgramHarness.Window, "OpenProtocolFile", path );
			} );
			// Opening builds new node objects, so the settings are fetched again rather than
			// reusing the old reference.
			settings = (ZenbeLor.Mobius.AcquireMed64R3Data.AcquireMed64R3DataSettings)DisplayAids.Get( ProgramHarness.Node( 0 ), "settings" );
			Assert.AreEqual( 1.5, settings.DurationSeconds, 1e-9 );
			ZenbeLor.Mobius.AcquireMed64R3Data.WaveSegment pulse = settings.stimulationSettings.GetStimStep_ref( 0 ).Stimulators_ref[0].WaveParams_cpy.GetSegment_cpy( 1 );
			// The assertion shows WaveSegment's arguments as duration in ms, then amplitude in uA.
			Assert.AreEqual( new double[] { 2.5, -1.5 }, new double[] { pulse.Duration_ms, pulse.Amplitude_uA } );
		}

		[Test]
		public void ReplayData_DeliversTheFileBlocksInOrderWithTheirInfo()
		{
			List<TypeMed64Data> blocks;
			Replay( 2, 2, out blocks );
			// Replay pauses after its last block, so Paused marks the end; Stop then ends the run.
			Press( "runToolStripMenuItem_Click", MainLogic.ExecutionState.Paused, 20 );
			Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped, 20 );
			Assert.AreEqual( 4, blocks.Count );
			for ( int k = 0; k < 4; k++ )
			{
				DataBlockInfo info = blocks[k].BlockInfo;
				// Four blocks from 2 traces of 2 blocks: trace k / 2, first block when k is even,
				// last when odd.
				Assert.AreEqual( k / 2, info.TraceNumber );
				Assert.AreEqual( k % 2 == 0, info.IsFirstBlockOfTrace );
				Assert.AreEqual( k % 2 == 1, info.IsLastBlockOfTrace );
				Assert.AreEqual( "r.modat", info.StorageNamePrefix );
				Assert.AreEqual( 500, blocks[k].Length );
				// XValues are ms within the trace, so the second block of each trace starts at
				// 500.
				Assert.AreEqual( ( k % 2 ) * 500.0, blocks[k].XValues[0], 1e-6 );
				// Sample 3, channel 7 of block k; for k = 3: 1 + 0.07 + 0.503 = 1.573.
				Assert.AreEqual( k / 2 + 0.01 * 7 + ( k % 2 * 500 + 3 ) * 0.001, blocks[k].DataMatrix[3, 7], RawDataFiles.Quantum );
			}
		}

		static void WaitFor( List<TypeMed64Data> blocks, int count )
		{
			// Waits at most 100 x 50 ms = 5 s and returns silently; callers assert the count
			// themselves.
			for ( int i = 0; i < 100 && blocks.Count < count; i++ )
				Thread.Sleep( 50 );
		}

		[TestCase( "acquire_med64_data" )]
		[TestCase( "acquire_med64r2_data" )]
		public void Acquire_PausesResumesAndStopsFromTheToolbar( string key )
		{
			// Five 0.5-s traces, one per second, would take about 5 s, so a stop after one resumed
			// block ends before all five.
			Acquire( key, 5, 0.5, NewDir() );
			List<TypeMed64Data> blocks = Listen( 0 );
			Press( "runToolStripMenuItem_Click", MainLogic.ExecutionState.Started, 10 );
			WaitFor( blocks, 1 );
			Press( "toolStripButtonPause_Click", MainLogic.ExecutionState.Paused, 10 );
			int paused = blocks.Count;
			// While paused, 1.5 s would cover at least one trace interval, so no new block may
			// arrive.
			Thread.Sleep( 1500 );
			Assert.AreEqual( paused, blocks.Count );
			Press( "runToolStripMenuItem_Click", MainLogic.ExecutionState.Started, 10 );
			WaitFor( blocks, paused + 1 );
			Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped, 10 );
			Assert.Greater( blocks.Count, paused );
			// At least one block after resuming, and the stop cut the run short of five traces.
			Assert.Less( blocks.Count, 5 );
		}

		[Test]
		public void AcquirePacing_LastPulseEndsWithTheDcPulse()
		{
			Acquire( "acquire_med64r2_w_pacing", 1, 0.5, NewDir() );
			BaseNodeLogic node = ProgramHarness.Node( 0 );
			ProgramHarness.OnUi( delegate
			{
				ZenbeLor.Mobius.AcquireMed64R2PacingData.StimStep step = ( (ZenbeLor.Mobius.AcquireMed64R2PacingData.AcquireMed64R2PacingSettings)node.GetType().GetField( "settings" ).GetValue( node ) ).stimulation.GetStimStep_ref( 0 );
				ZenbeLor.Mobius.AcquireMed64R2PacingData.StimulatorPattern p = step.GetStimulator_ref( 0 );
				step.Enabled = true;
				p.Enabled = true;
				p.DeleteAllSegments();
				// stimulus 0-2 ms, no stimulus 2-5 ms, DC pulse 5-7 ms; last pulse: stimulus 7-11, no stimulus 11-14, DC pulse 14-16
				p.AddSegment( new ZenbeLor.Mobius.AcquireMed64R2PacingData.WaveSegment( ZenbeLor.Mobius.AcquireMed64R2PacingData.WaveSegment.SegmentType.Pulse, 2, 0.02 ) );
				p.AddSegment( new ZenbeLor.Mobius.AcquireMed64R2PacingData.WaveSegment( ZenbeLor.Mobius.AcquireMed64R2PacingData.WaveSegment.SegmentType.Const, 3, 0 ) );
				p.AddSegment( new ZenbeLor.Mobius.AcquireMed64R2PacingData.WaveSegment( ZenbeLor.Mobius.AcquireMed64R2PacingData.WaveSegment.SegmentType.Const, 2, 0.008 ) );
				p.LastPulseOn = true;
				p.LastPulseLeadIn_ms = 4;
				// The repetitions and the last pulse are recalculated from the edited segments
				// before they are pushed to the node.
				p.WaveParams_ref.UpdateStimulusRepsAndLastPulse( p.Appendings, p.LastPulseOn, p.LastPulseLeadIn_ms );   // as the screen does
				( (ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui)node.NodeUiInterface ).SetSettings();
			} );
			List<TypeMed64Data> blocks = Listen( 0 );
			ProgramHarness.RunUntilStopped( "toolStripButtonStartWithOutput_Click", 60 );
			double[,] d = blocks[0].DataMatrix;
			// At the 20 kHz shown by 10000 samples per 0.5 s, sample 120 is 6 ms, inside the first
			// DC pulse, and sample 400 is 20 ms, after every pulse.
			Assert.AreNotEqual( d[400, 0], d[120, 0] );          // the DC pulse shows on the steered electrode
			// Sample 300 is 15 ms, inside the last pulse's DC part at 14 to 16 ms, so it must
			// equal the first DC pulse.
			Assert.AreEqual( d[120, 0], d[300, 0], 1e-9 );       // the last pulse ends with the same DC pulse
		}

		[Test]
		public void Recording_AnalysisWorkflowReplaysTheRecordedFile()
		{
			List<TypeMed64Data> recorded, replayed;
			int steered;
			// One 1-s trace with stimulus on electrode 0 gives two recorded 0.5-s blocks.
			string path = Record( "acquire_med64_data_w_stim", 1, 1, out recorded, out steered );
			ProgramHarness.OnUi( delegate
			{
				ProgramHarness.Window.closeToolStripMenuItem_Click( null, EventArgs.Empty );
				typeof( ZenbeLor.Mobius.Application.MainWindow ).GetMethod( "OpenProtocolFile", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic )
					.Invoke( ProgramHarness.Window, new object[] { path + "+analysis1.moflo" } );
			} );
			// The analysis workflow saved beside the recording already points its replay node at
			// the .modat.
			Assert.AreEqual( path, ( (ReplayRawDataNode)ProgramHarness.Node( 0 ) ).settings.Filename );
			replayed = Listen( 0 );
			Press( "runToolStripMenuItem_Click", MainLogic.ExecutionState.Paused, 20 );
			Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped, 20 );
			// Replay's 500-ms blocks hold 10000 samples at 20 kHz, so replayed block k lines up
			// sample for sample with recorded block k.
			Assert.AreEqual( 2, replayed.Count );
			for ( int k = 0; k < 2; k++ )
				for ( int i = 0; i < 10000; i += 13 )
					Assert.AreEqual( recorded[k].DataMatrix[i, 0], replayed[k].DataMatrix[i, 0], 1e-9 );
		}

		static System.Windows.Forms.Control Control( int node, string name )
		{
			object gui = ProgramHarness.Node( node ).NodeUiInterface;
			// GUI controls are private fields of the node's GUI object, read by name.
			return (System.Windows.Forms.Control)gui.GetType().GetField( name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic ).GetValue( gui );
		}

		static void Type( int node, string box, string text )
		{
			// Setting Text raises TextChanged but not Leave; tests that need Leave call it
			// themselves.
			Control( node, box ).Text = text;
		}

		[Test]
		public void Replay_PausesAndResumesWhereItWas()
		{
			List<TypeMed64Data> blocks;
			Replay( 2, 2, out blocks );
			// A 200 delay slows replay enough that the pause lands before all four blocks are
			// sent.
			ProgramHarness.OnUi( delegate { ( (System.Windows.Forms.ComboBox)Control( 0, "DelayComboBox" ) ).SelectedItem = "200"; } );
			Press( "runToolStripMenuItem_Click", MainLogic.ExecutionState.Started, 10 );
			WaitFor( blocks, 1 );
			Press( "toolStripButtonPause_Click", MainLogic.ExecutionState.Paused, 10 );
			int paused = blocks.Count;
			Thread.Sleep( 600 );
			Assert.AreEqual( paused, blocks.Count );
			// Fewer than four blocks proves the pause stopped replay before its end.
			Assert.Less( paused, 4 );
			// Click rather than Press: replay may finish and pause again before a poll could see
			// Started.
			ProgramHarness.Click( "runToolStripMenuItem_Click" );
			WaitFor( blocks, 4 );
			// The extra wait lets any surplus block arrive before the count is checked.
			Thread.Sleep( 300 );
			Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped, 10 );
			Assert.AreEqual( 4, blocks.Count );
			for ( int k = 0; k < 4; k++ )
				Assert.AreEqual( k / 2 + ( k % 2 ) * 0.5, blocks[k].BlockInfo.TraceNumber + blocks[k].XValues[0] / 1000, 1e-9 );
		}

		[Test]
		public void Replay_TraceAndTimeRangesFromItsSettings()
		{
			List<TypeMed64Data> blocks;
			Replay( 3, 2, out blocks );
			ProgramHarness.OnUi( delegate
			{
				// Trace boxes count from 1 while TraceNumber counts from 0, so traces 2..3 arrive
				// as 1 and 2.
				Type( 0, "TraceFromTextBox", "2" );
				Type( 0, "TraceToTextBox", "3" );
				// 100..500 ms lies in the first block of each trace only, so each trace sends one
				// block of 400 samples.
				Type( 0, "TimeFromTextBox", "100" );
				Type( 0, "TimeToTextBox", "500" );
			} );
			Press( "runToolStripMenuItem_Click", MainLogic.ExecutionState.Paused, 20 );
			Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped, 20 );
			Assert.AreEqual( 2, blocks.Count );
			for ( int k = 0; k < 2; k++ )
			{
				Assert.AreEqual( k + 1, blocks[k].BlockInfo.TraceNumber );
				Assert.AreEqual( 400, blocks[k].Length );
				Assert.AreEqual( 100.0, blocks[k].XValues[0], 1e-6 );
				// First sample is at 100 ms on channel 5: e.g. trace 1 gives 1 + 0.05 + 0.1 =
				// 1.15.
				Assert.AreEqual( k + 1 + 0.01 * 5 + 0.1, blocks[k].DataMatrix[0, 5], RawDataFiles.Quantum );
			}
			// a selection of one block: that block is sent, then replay pauses
			ProgramHarness.OnUi( delegate { Type( 0, "TraceToTextBox", "2" ); } );
			Press( "runToolStripMenuItem_Click", MainLogic.ExecutionState.Paused, 20 );
			Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped, 20 );
			Assert.AreEqual( 3, blocks.Count );
			Assert.AreEqual( 1, blocks[2].BlockInfo.TraceNumber );
		}

		[Test]
		public void Replay_TimeRangeAcrossABlockBoundary()
		{
			// 400..600 ms touches both 500-ms blocks of each trace: the end of the first, the start of the second
			List<TypeMed64Data> blocks;
			Replay( 2, 2, out blocks );
			// 400..500 ms cut from the first block and 500..600 ms from the second, 100 samples
			// each.
			ProgramHarness.OnUi( delegate { Type( 0, "TimeFromTextBox", "400" ); Type( 0, "TimeToTextBox", "600" ); } );
			Press( "runToolStripMenuItem_Click", MainLogic.ExecutionState.Paused, 20 );
			Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped, 20 );
			Assert.AreEqual( 4, blocks.Count );
			for ( int k = 0; k < 4; k++ )
			{
				Assert.AreEqual( k / 2, blocks[k].BlockInfo.TraceNumber );
				Assert.AreEqual( 100, blocks[k].Length );
				Assert.AreEqual( 400.0 + ( k % 2 ) * 100, blocks[k].XValues[0], 1e-6 );
				// At 1 kHz a sample's index equals its time in ms, so XValues[0] doubles as the
				// index.
				Assert.AreEqual( k / 2 + 0.01 * 5 + blocks[k].XValues[0] * 0.001, blocks[k].DataMatrix[0, 5], RawDataFiles.Quantum );
			}
		}

		/// <summary>Presses a step button and waits until count blocks arrived (or a moment passed).</summary>
		static void Step( string handler, List<TypeMed64Data> blocks, int count )
		{
			ProgramHarness.Click( handler );
			// Waits at most 2 s for the count, then 300 ms more so a surplus block would show
			// before the exact assertion.
			for ( int i = 0; i < 40 && blocks.Count < count; i++ )
				Thread.Sleep( 50 );
			Thread.Sleep( 300 );
			Assert.AreEqual( count, blocks.Count );
		}

		[Test]
		public void Replay_StepsForwardAndBackButNotBeforeTheStart()
		{
			List<TypeMed64Data> blocks;
			Replay( 2, 2, out blocks );
			// Stepping back at the start sends nothing.
			Step( "toolStripButtonStepBack_Click", blocks, 0 );
			Step( "toolStripButtonStepFwd_Click", blocks, 1 );
			Step( "toolStripButtonStepFwd_Click", blocks, 2 );
			Step( "toolStripButtonStepFwd_Click", blocks, 3 );
			// The step back sends a block marked Backward, checked below to start at 500 ms.
			Step( "toolStripButtonStepBack_Click", blocks, 4 );
			Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped, 20 );
			// The three forward steps send trace 0's two blocks, then trace 1's first.
			Assert.AreEqual( new int[] { 0, 0, 1 }, new int[] { blocks[0].BlockInfo.TraceNumber, blocks[1].BlockInfo.TraceNumber, blocks[2].BlockInfo.TraceNumber } );
			Assert.AreEqual( DataBlockInfo.BlockType.Backward, blocks[3].BlockInfo.TypeOfBlock );
			Assert.AreEqual( 500.0, blocks[3].XValues[0], 1e-6 );
			// Trace 1 in the box is trace index 0, and 0..500 ms is its first block only.
			ProgramHarness.OnUi( delegate { Type( 0, "TraceToTextBox", "1" ); Type( 0, "TimeToTextBox", "500" ); } );
			Step( "toolStripButtonStepFwd_Click", blocks, 5 );	// a selection of one block steps to it
			Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped, 20 );
		}

		[Test]
		public void Replay_PausesAtTheEndOfAShortFileWithAWarning()
		{
			string path = RawDataFiles.Write( Path.Combine( NewDir(), "short.modat" ), 2, 2, 500, 1000, ( t, c, i ) => 1 );
			// Cutting 10 bytes damages only the last block, so three whole blocks remain.
			using ( FileStream f = File.OpenWrite( path ) )
				f.SetLength( f.Length - 10 );
			ProgramHarness.Chain( "replay_data" );
			ProgramHarness.OnUi( delegate { RawDataFiles.Open( 0, path ); } );
			List<TypeMed64Data> blocks = Listen( 0 );
			// Press runs inside Boxes so the end-of-file box is read while it is shown; Press's
			// DismissDialogs then answers it.
			StringAssert.Contains( "End of the file reached", Boxes( delegate { Press( "runToolStripMenuItem_Click", MainLogic.ExecutionState.Paused, 20 ); } ) );
			Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped, 20 );
			Assert.AreEqual( 3, blocks.Count );
		}

		/// <summary>Runs action, returning the messages of the boxes shown meanwhile (Mono draws them, so they are read from its form).</summary>
		internal static string Boxes( ThreadStart action )
		{
			List<string> seen = new List<string>();
			bool done = false;
			// Message boxes are found by their private msgbox_text field, polled every 10 ms; each
			// distinct text is kept once.
			Thread watch = new Thread( delegate()
			{
				while ( !done )
				{
					foreach ( System.Windows.Forms.Form f in new System.Collections.ArrayList( System.Windows.Forms.Application.OpenForms ) )
					{
						System.Reflection.FieldInfo text = f.GetType().GetField( "msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic );
						if ( text != null && !seen.Contains( (string)text.GetValue( f ) ) )
							seen.Add( (string)text.GetValue( f ) );
					}
					Thread.Sleep( 10 );
				}
			} );
			watch.Start();
			try { action(); }
			finally { done = true; watch.Join(); }
			return string.Join( "|", seen.ToArray() );
		}

		static string OpenChecked( string path )
		{
			ProgramHarness.Chain( "replay_data" );
			return Boxes( delegate
			{
				ProgramHarness.OnUi( delegate
				{
					// RawDataFiles.Open switches hash checks off; this turns them on for the open
					// below.
					ProgramHarness.Logic.Protocol.DoNotVerifyHash = false;
					( (ReplayRawDataNode)ProgramHarness.Node( 0 ) ).OpenDataFile( path, true );
				} );
			} );
		}

		[Test]
		public void Replay_HashCheckPassesForTheWrittenFileAndFailsOtherwise()
		{
			string path = RawDataFiles.Write( Path.Combine( NewDir(), "h.modat" ), 1, 2, 500, 1000, ( t, c, i ) => i * 0.001 );
			string changed = path.Replace( "h.modat", "c.modat" ), lone = path.Replace( "h.modat", "l.modat" );
			// changed keeps the original hash file but has its last byte overwritten; lone has no
			// hash file at all.
			File.Copy( path, changed );
			File.Copy( path + "+sha256_hash_code.txt", changed + "+sha256_hash_code.txt" );
			File.Copy( path, lone );
			using ( FileStream f = File.OpenWrite( changed ) )
			{
				f.Seek( -1, SeekOrigin.End );
				f.WriteByte( 7 );
			}
			// Each open's box texts are checked for the outcome of its hash check.
			StringAssert.Contains( "= PASSED", OpenChecked( path ) );
			StringAssert.Contains( "= FAILED", OpenChecked( changed ) );
			string boxes = OpenChecked( lone );
			StringAssert.Contains( "Cannot find hash code file", boxes );
			StringAssert.Contains( "= FAILED", boxes );
		}

		[Test]
		public void Replay_ConductorExportedFile()
		{
			// exported (Convert=TRUE), spontaneous: 2 traces (fragments) of 1000 samples at 1 kHz, 64 channels, sample-major
			string med = Path.Combine( NewDir(), "c.med" );
			// Sixty-four "1" entries, joined by commas, list the channels.
			string channels = string.Join( ",", Array.ConvertAll( new int[64], x => "1" ) );
			File.WriteAllText( med, "Date=2009/09/09\r\nTime=15:15:48\r\nGain=1\r\nAmplitude(mV/V)=1\r\nSample Rate(kHz)/CH=1\r\n" +
				"Total Sample Counts/CH=2000\r\nA/D Channels=" + channels + "\r\nFragment(s)=2\r\nOne Fragment Size/CH=1000\r\n" +
				"DAQ Channels/BD=64\r\nNotes=test\r\nType=Spontaneous\r\nConvert=TRUE\r\n" );
			// The .dat lies beside the .med; samples are written sample-major, 64 channels per
			// sample, each raw value t * 1000 + c * 10 + i % 10.
			using ( BinaryWriter w = new BinaryWriter( File.Create( Path.ChangeExtension( med, ".dat" ) ) ) )
				for ( int t = 0; t < 2; t++ )
					for ( int i = 0; i < 1000; i++ )
						for ( int c = 0; c < 64; c++ )
							w.Write( (short)( t * 1000 + c * 10 + i % 10 ) );
			ProgramHarness.Chain( "replay_data" );
			ProgramHarness.OnUi( delegate { RawDataFiles.Open( 0, med ); } );
			List<TypeMed64Data> blocks = Listen( 0 );
			Press( "runToolStripMenuItem_Click", MainLogic.ExecutionState.Paused, 20 );
			Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped, 20 );
			// Each 1000-sample fragment at 1 kHz becomes two 500-ms blocks, four in all.
			Assert.AreEqual( 4, blocks.Count );
			for ( int k = 0; k < 4; k++ )
			{
				Assert.AreEqual( k / 2, blocks[k].BlockInfo.TraceNumber );
				Assert.AreEqual( 500, blocks[k].Length );
				// Sample 7 of channel 3; sample 507 has the same i % 10, so both blocks of a trace
				// expect the same value, e.g. trace 1: (1000 + 37) * 5.0 / 2048.
				Assert.AreEqual( ( k / 2 * 1000 + 30 + 7 ) * 5.0 / 2048, blocks[k].DataMatrix[7, 3], 1e-9 );
			}
		}

		[Test]
		public void Replay_TraceBarSpansAnEditedTraceRange()
		{
			List<TypeMed64Data> blocks;
			Replay( 3, 1, out blocks );
			ProgramHarness.OnUi( delegate
			{
				Type( 0, "TraceToTextBox", "2" );
				// Leave is called by hand because setting Text does not raise it.
				DisplayAids.Call( DisplayAids.Gui( 0 ), "TraceToTextBox_Leave", null, EventArgs.Empty );
				// A failed assertion here is rethrown by OnUi as a TargetInvocationException.
				Assert.AreEqual( 2, ( (System.Windows.Forms.ProgressBar)Control( 0, "traceProgressBar" ) ).Maximum );	// traces 1..2 fill it
			} );
		}
	}
}
