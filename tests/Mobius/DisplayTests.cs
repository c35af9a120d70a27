using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using ZenbeLor.Mobius;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Nodes.GridDisplay;

namespace ZenbeLor.Tests.Mobius
{
	/// <summary>
	/// Each display key placed by the editor behind replay (and the processing nodes that feed it), shown
	/// one trace of two 500-ms blocks at 10 kHz: channel c flat at c*0.01 mV with a -2 mV spike 0.5 ms
	/// wide every 100 ms (DisplayAids.Spiky). The screens hold the last block: 5000 samples, 5 spikes.
	/// </summary>
	[TestFixture]
	public class DisplayTests
	{
		const double Q = 1e-3;	// mV, above the file's quantum

		static string[] Keys( params string[] keys ) { return keys; }
		static double[] Y( int node, string graph, int plot ) { return DisplayAids.Plot( node, graph, plot ).GetYData(); }
		static int Plots( int node, string graph ) { return ( (NationalInstruments.UI.WindowsForms.ScatterGraph)DisplayAids.Get( DisplayAids.Gui( node ), graph ) ).Plots.Count; }

		/// <summary>Picks channel number ch in the screen's channel box, as the user does.</summary>
		static void PickChannel( int node, int ch )
		{
			ProgramHarness.OnUi( delegate
			{
				ComboBox box = (ComboBox)DisplayAids.Get( DisplayAids.Gui( node ), "ChannelSelectionComboBox" );
				box.SelectedIndex = box.Items.IndexOf( ch );
				DisplayAids.Call( DisplayAids.Gui( node ), "ChannelSelectionComboBox_Leave", box, EventArgs.Empty );
			} );
		}

		/// <summary>The raw trace holds the last block (5000 points + 1) with its spikes; channel 3's trace sits at 0.02 mV.</summary>
		static void AssertRawAndChannel( int node, double scale )
		{
			double[] raw = Y( node, "Plot1ScatterGraph", 0 );
			Assert.AreEqual( 5001, raw.Length );
			Assert.AreEqual( -2.0 * scale, raw.Min(), Q * scale );
			Assert.AreEqual( 0.0, raw.Max(), Q * scale );
			PickChannel( node, 3 );
			Assert.AreEqual( 0.02 * scale, Y( node, "Plot1ScatterGraph", 0 ).Max(), Q * scale );
			object channel = DisplayAids.Setting( node, "Channel" );
			DisplayAids.Reload();
			Assert.AreEqual( channel, DisplayAids.Setting( node, "Channel" ) );
		}

		/// <summary>Plot2 holds the 5 spike waveforms of the block, 1 ms before to 2.5 ms after, down to -2 mV.</summary>
		static void AssertSpikes( int node )
		{
			Assert.GreaterOrEqual( Plots( node, "Plot2ScatterGraph" ), 5 );
			for ( int i = 0; i < 5; i++ )
			{
				Assert.AreEqual( 36, Y( node, "Plot2ScatterGraph", i ).Length );
				Assert.AreEqual( -2.0, Y( node, "Plot2ScatterGraph", i ).Min(), Q );
			}
		}

		[Test]
		public void ExtractedSpikes_ShowsTheRawTraceWithSpikesAndTheSpikeWaveforms()
		{
			DisplayAids.Replay( Keys( "replay_data", "extract_spikes", "display_extracted_spikes" ), new[] { -1, 0, 1 }, 2, 0 );
			Assert.AreEqual( 6, Plots( 2, "Plot1ScatterGraph" ) );	// the trace and the 5 spikes laid on it
			AssertSpikes( 2 );
			AssertRawAndChannel( 2, 1 );
		}

		[Test]
		public void SpikeMeasures_ShowsRawTraceSpikesAndSpikeFrequency()
		{
			DisplayAids.Replay( Keys( "replay_data", "extract_spikes", "compute_spike_freqs", "display_spike_measures" ), new[] { -1, 0, 1, 1 }, 3, 0, 3, 2 );
			AssertSpikes( 3 );
			Assert.AreEqual( 10.0, Y( 3, "Plot3ScatterGraph", 0 ).Single(), 1e-9 );	// 10 spikes in 1 s
			AssertRawAndChannel( 3, 1 );
		}

		[Test]
		public void ExtractedSpikesTraces_LaysTheSpikesOnTheRawTrace()
		{
			DisplayAids.Replay( Keys( "replay_data", "extract_spikes", "display_extracted_spikes_traces" ), new[] { -1, 0, 1 }, 2, 0 );
			Assert.AreEqual( 6, Plots( 2, "Plot1ScatterGraph" ) );
			for ( int i = 1; i < 6; i++ )
				Assert.AreEqual( -2.0, Y( 2, "Plot1ScatterGraph", i ).Min(), Q );
			AssertRawAndChannel( 2, 1 );
		}

		[Test]
		public void SpikeWaveform_ShowsTheSpikeWaveformsOfTheChosenChannel()
		{
			DisplayAids.Replay( "replay_data", "extract_spikes", "display_spike_waveform" );
			AssertSpikes( 2 );
			PickChannel( 2, 3 );
			Assert.AreEqual( 3, (int)DisplayAids.Setting( 2, "Channel" ) + 1 );
			Assert.AreEqual( 0.02, Y( 2, "Plot2ScatterGraph", 0 ).Max(), Q );
			NationalInstruments.UI.WindowsForms.ScatterGraph graph = (NationalInstruments.UI.WindowsForms.ScatterGraph)DisplayAids.Get( DisplayAids.Gui( 2 ), "Plot2ScatterGraph" );
			ProgramHarness.OnUi( delegate { DisplayAids.Call( DisplayAids.Gui( 2 ), "centerCursorToolStripMenuItem1_Click", null, EventArgs.Empty ); } );
			double cursor = (double)DisplayAids.Setting( 2, "CursorPosition_ms" );
			Assert.AreEqual( graph.XAxes[0].Range.Maximum / 2, cursor, 1e-9 );
			Assert.Greater( cursor, 0 );
			DisplayAids.Reload();
			Assert.AreEqual( 2, DisplayAids.Setting( 2, "Channel" ) );
			Assert.AreEqual( cursor, (double)DisplayAids.Setting( 2, "CursorPosition_ms" ), 1e-9 );
			graph = (NationalInstruments.UI.WindowsForms.ScatterGraph)DisplayAids.Get( DisplayAids.Gui( 2 ), "Plot2ScatterGraph" );
			Assert.AreEqual( cursor, graph.Cursors[0].XPosition, 1e-9 );
		}

		/// <summary>Given frequency points at 1, 2 and 3 s on channel 1, a phase marker moved to 2.5 s lands on the point before, 2 s (trace 1).</summary>
		[TestCase( "display_extracted_spikes" )]
		[TestCase( "display_extracted_spikes_traces" )]
		[TestCase( "display_spike_waveform" )]
		public void ExtractedSpikesScreens_MovePhaseMarkerOntoTheFrequencyPoints( string key )
		{
			ProgramHarness.Chain( key );
			BaseConsumerNode node = (BaseConsumerNode)ProgramHarness.Node( 0 );
			PhaseMarkers marks = ProgramHarness.Logic.Protocol.PhaseMarkersList;
			CumulativeSpikeFrequencyData f = new CumulativeSpikeFrequencyData( 64, new int[64], 1000 );
			for ( int t = 1; t <= 3; t++ )
				f.Add( 0, new[] { t * 1000.0 }, new[] { 10.0 } );
			ProgramHarness.OnUi( delegate
			{
				marks.Append( new PhaseMarkers.PhaseMarker( 0.5, 1, 0, "Drug" ) );
				node.ReceiveDataPacket( null, new DataPacketEventArgs( new TypeCumulativeSpikeFrequencyData( f, new bool[64], marks, DateTime.Now, "", false ) ) );
				DisplayAids.Call( node, "MovePhaseMarker", 0.5, 2.5, 0, marks.List.Count - 1 );
			} );
			PhaseMarkers.PhaseMarker moved = marks.List[marks.List.Count - 1];
			Assert.AreEqual( "Drug", moved.PhaseName );
			Assert.AreEqual( 2.0, moved.TimeStamp_secs, 1e-9 );
			Assert.AreEqual( 1, moved.TraceNumber );
		}

		[Test]
		public void SingleChannel_ShowsTheChosenChannelInMicrovolts()
		{
			DisplayAids.Replay( "replay_data", "display_single_channel" );
			NationalInstruments.UI.Range x = ( (NationalInstruments.UI.WindowsForms.ScatterGraph)DisplayAids.Get( DisplayAids.Gui( 1 ), "Plot1ScatterGraph" ) ).XAxes[0].Range;
			Assert.AreEqual( 0.5, x.Maximum - x.Minimum, 1e-9 );	// the default trace duration, 0.5 s
			AssertRawAndChannel( 1, 1000 );
		}

		/// <summary>One point per trace: spike frequency (Hz), interspike intervals (ms) or beats per minute; autoscale off reaches the node.</summary>
		static void AssertTrainMeasure( string compute, string display, double[] expected )
		{
			DisplayAids.Replay( "replay_data", "extract_spikes", compute, display );
			CollectionAssert.AreEqual( expected, Y( 3, "Plot3ScatterGraph", 0 ) );
			ProgramHarness.OnUi( delegate { ( (CheckBox)DisplayAids.Get( DisplayAids.Gui( 3 ), "AutoScaleCheckBox" ) ).Checked = false; } );
			Assert.IsFalse( (bool)DisplayAids.Setting( 3, "AutoScale" ) );
		}

		[Test]
		public void SpikeFrequencies_ShowsTheSpikeRate() { AssertTrainMeasure( "compute_spike_freqs", "display_spike_frequencies", new[] { 10.0 } ); }

		[Test]
		public void InterspikeIntervals_ShowsEachInterval() { AssertTrainMeasure( "compute_interspike", "display_interspike_intervals", Enumerable.Repeat( 100.0, 9 ).ToArray() ); }

		[Test]
		public void Bpm_ShowsTheBeatRate() { AssertTrainMeasure( "compute_bpm", "display_bpm", new[] { 600.0 } ); }

		/// <summary>The screen built from the node alone (no title or units) still plots the spike rate.</summary>
		[Test]
		public void SpikeTrainScreen_BuiltFromTheNodeAlonePlotsTheRate()
		{
			DisplayAids.Replay( "replay_data", "extract_spikes", "compute_spike_freqs", "display_spike_frequencies" );
			double[] y = null;
			ProgramHarness.OnUi( delegate
			{
				using ( ZenbeLor.Mobius.Nodes.Gui.DisplaySpikeTrainMeasuresGui gui = new ZenbeLor.Mobius.Nodes.Gui.DisplaySpikeTrainMeasuresGui( ProgramHarness.Node( 3 ) ) )
				{
					DisplayAids.Call( gui, "UpdateDisplay_OnGuiThread" );
					y = ( (NationalInstruments.UI.WindowsForms.ScatterGraph)DisplayAids.Get( gui, "Plot3ScatterGraph" ) ).Plots[0].GetYData();
				}
			} );
			CollectionAssert.AreEqual( new[] { 10.0 }, y );
		}

		[Test]
		public void SpikeFrequencies_WheelOverTheGraphBeforeAnyDataKeepsTheChannel()
		{
			ProgramHarness.Chain( "display_spike_frequencies" );
			ProgramHarness.OnUi( delegate { DisplayAids.Call( DisplayAids.Gui( 0 ), "Plot3ScatterGraph_PlotAreaMouseWheel", null, new MouseEventArgs( MouseButtons.None, 0, 10, 10, 120 ) ); } );
			DisplayAids.Reload();
			Assert.AreEqual( 0, DisplayAids.Setting( 0, "Channel" ) );
		}

		/// <summary>The grid holds every channel of the block in microvolts; a new range is drawn and saved.</summary>
		static void AssertGrid( string key )
		{
			GridControl grid = null;
			DisplayAids.Replay( new[] { "replay_data", key }, new[] { -1, 0 }, delegate
			{
				grid = (GridControl)DisplayAids.Get( DisplayAids.Gui( 1 ), "GridControl1" );
				double[][] y = (double[][])DisplayAids.Get( grid, "yVals" );
				Assert.AreEqual( 64, y.Length );
				Assert.AreEqual( 5000, y[0].Length );
				Assert.AreEqual( -2000, y[0].Min(), 1 );
				Assert.AreEqual( 30, y[3].Max(), 1 );
				ProgramHarness.OnUi( delegate
				{
					ComboBox x = (ComboBox)DisplayAids.Get( grid, "XRangeComboBox" ), yr = (ComboBox)DisplayAids.Get( grid, "YRangeComboBox" );
					x.Text = "200";
					DisplayAids.Call( grid, "XRangeComboBox_Leave", x, EventArgs.Empty );
					yr.Text = "400";
					DisplayAids.Call( grid, "YRangeComboBox_Leave", yr, EventArgs.Empty );
				} );
				Assert.AreEqual( 10000, DisplayAids.Get( grid, "nDisplayedPoints" ) );	// 1000 ms at 10 kHz
				Assert.AreEqual( -2000, ( (double[][])DisplayAids.Get( grid, "yVals" ) )[0].Min(), 1 );
			} );
			DisplayAids.Reload();
			Assert.AreEqual( 800.0, DisplayAids.Setting( 1, "YMaxRange_uV" ) );
			Assert.AreEqual( 1000.0, DisplayAids.Setting( 1, "XMaxRange_ms" ) );
			Assert.AreEqual( 800.0, ( (GridControl)DisplayAids.Get( DisplayAids.Gui( 1 ), "GridControl1" ) ).YMaxRange_uV );
		}

		[Test]
		public void AllChannels_DrawsEveryChannel() { AssertGrid( "display_all_channels" ); }

		[Test]
		public void Grid4x4_DrawsEveryChannel() { AssertGrid( "display_4x4_channels" ); }

		[Test]
		public void Grid2x4_DrawsEveryChannel() { AssertGrid( "display_2x4_channels" ); }

		[Test]
		public void Grid2x8_DrawsEveryChannel() { AssertGrid( "display_2x8_channels" ); }

		[Test]
		public void Fpm_DrawsEveryChannel() { AssertGrid( "display_fpm" ); }

		/// <summary>A trace's first block that arrives while the screen reads the grid's FIFO (settings, then the FIFO under its lock) leaves the FIFO whole until the screen is done.</summary>
		[Test]
		public void Grids_FirstBlockWaitsForTheScreenReadingTheFifo()
		{
			foreach ( string key in Keys( "display_all_channels", "display_4x4_channels", "display_2x8_channels", "display_fpm" ) )
				DisplayAids.Replay( new[] { "replay_data", key }, new[] { -1, 0 }, delegate
				{
					BaseConsumerNode node = (BaseConsumerNode)ProgramHarness.Node( 1 );
					DataBlockFifo fifo = (DataBlockFifo)DisplayAids.Get( node, "Fifo" );
					TypeMed64Data block = fifo.GetFirstBlock();
					int held = fifo.BufferLength;
					DisplayAids.Set( block.BlockInfo, "isFirstBlockOfTrace", true );
					System.Threading.Thread t = new System.Threading.Thread( delegate() { node.ReceiveDataPacket( null, new DataPacketEventArgs( block ) ); } );
					object settingsLock = DisplayAids.Get( node, "ssLock" );
					int length;
					System.Threading.Monitor.Enter( settingsLock );
					t.Start();
					System.Threading.Thread.Sleep( 300 );	// the node holds the block and waits for the settings
					lock ( DisplayAids.Get( node, "incomingDataLock" ) )
					{
						System.Threading.Monitor.Exit( settingsLock );
						System.Threading.Thread.Sleep( 300 );
						length = fifo.BufferLength;
					}
					t.Join();
					Assert.AreEqual( held, length, key );
				} );
		}

		[Test]
		public void RemainingTime_ShowsTraceAndTimeLeft()
		{
			DisplayAids.Replay( "replay_data", "display_remaining_time" );
			Assert.AreEqual( "Trace: 1", ( (Label)DisplayAids.Get( DisplayAids.Gui( 1 ), "TraceLabel" ) ).Text );
			Assert.AreEqual( "Remaining: 0.5 s", ( (Label)DisplayAids.Get( DisplayAids.Gui( 1 ), "RemainingTimeLabel" ) ).Text );
		}

		[Test]
		public void ResultsTable_ShowsTheTableItsProducerComputed()
		{
			DisplayAids.Replay( "replay_data", "extract_ep_measures", "display_results_table" );
			string text = ( (RichTextBox)DisplayAids.Get( DisplayAids.Gui( 2 ), "ResultsTextBox" ) ).Text;
			StringAssert.Contains( "AreaAbsolute(uV*ms)", text );
			Assert.AreEqual( DisplayAids.Setting( 2, "TableText" ), text );
		}

		[Test]
		public void Micrograph_ShowsTheImageRotatedAndKeepsItInTheWorkflow()
		{
			string path = Path.Combine( DisplayAids.NewDir(), "m.png" );
			using ( Bitmap b = new Bitmap( 4, 2 ) )
				b.Save( path, System.Drawing.Imaging.ImageFormat.Png );
			ProgramHarness.Chain( "display_micrograph" );
			DisplayMicrographNode node = (DisplayMicrographNode)ProgramHarness.Node( 0 );
			ProgramHarness.OnUi( delegate
			{
				DisplayAids.Call( DisplayAids.Gui( 0 ), "UpdateMicrographFile", path );	// the file the Open dialog returned
				node.settings.MicrographFile = path;
				DisplayAids.Call( DisplayAids.Gui( 0 ), "RotateButton_Click", null, EventArgs.Empty );
			} );
			PictureBox box = (PictureBox)DisplayAids.Get( DisplayAids.Gui( 0 ), "MicrographPictureBox" );
			Assert.AreEqual( new Size( 2, 4 ), box.Image.Size );
			DisplayAids.Reload();
			box = (PictureBox)DisplayAids.Get( DisplayAids.Gui( 0 ), "MicrographPictureBox" );
			Assert.AreEqual( new Size( 2, 4 ), box.Image.Size );
			Assert.AreEqual( "m.png", ( (TextBox)DisplayAids.Get( DisplayAids.Gui( 0 ), "MicrographTextBox" ) ).Text );
		}

		/// <summary>An image in a folder named "R&amp;D" is still shown after the workflow is saved and opened again.</summary>
		[Test]
		public void Micrograph_KeepsAnImageFromAFolderWithAnAmpersand()
		{
			string path = Path.Combine( Directory.CreateDirectory( Path.Combine( DisplayAids.NewDir(), "R&D" ) ).FullName, "m.png" );
			using ( Bitmap b = new Bitmap( 4, 2 ) )
				b.Save( path, System.Drawing.Imaging.ImageFormat.Png );
			ProgramHarness.Chain( "display_micrograph" );
			ProgramHarness.OnUi( delegate
			{
				DisplayAids.Call( DisplayAids.Gui( 0 ), "UpdateMicrographFile", path );
				( (DisplayMicrographNode)ProgramHarness.Node( 0 ) ).settings.MicrographFile = path;
			} );
			DisplayAids.Reload();
			Assert.AreEqual( path, ( (DisplayMicrographNode)ProgramHarness.Node( 0 ) ).settings.MicrographFile );
			Assert.AreEqual( new Size( 4, 2 ), ( (PictureBox)DisplayAids.Get( DisplayAids.Gui( 0 ), "MicrographPictureBox" ) ).Image.Size );
		}

		/// <summary>A lone extract_ep_measures screen with measures of the given types added as Add does; the last one is selected.</summary>
		static ExtractEPMeasuresSettings EPScreen( params EPMeasures.MeasureTypes[] types )
		{
			ProgramHarness.Chain( "extract_ep_measures" );
			ProgramHarness.OnUi( delegate { foreach ( EPMeasures.MeasureTypes t in types ) DisplayAids.Call( DisplayAids.Gui( 0 ), "AddMeasure", t ); } );
			return ( (ExtractEPMeasuresNode)ProgramHarness.Node( 0 ) ).settings;
		}

		/// <summary>Dragging the third cursor (8 -> 1) below the first (2) stores the three cursors sorted: 1, 2, 5.</summary>
		[Test]
		public void EPMeasures_ThirdCursorDraggedBelowTheFirstIsStoredInOrder()
		{
			ExtractEPMeasuresSettings st = EPScreen( EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum );
			Measure m = st.MyMeasures.GetMeasure_ref( st.SelectedMeasure );
			ProgramHarness.OnUi( delegate
			{
				NationalInstruments.UI.WindowsForms.ScatterGraph g = (NationalInstruments.UI.WindowsForms.ScatterGraph)DisplayAids.Get( DisplayAids.Gui( 0 ), "AcquiredScatterGraph" );
				double[] x = { 2, 5, 1, 2, 5, 8 };
				for ( int i = 0; i < 6; i++ ) g.Cursors[i].XPosition = x[i];
				for ( int i = 1; i <= 3; i++ ) m.SetXCursor( 0, i, x[i + 2] );
				DisplayAids.Call( DisplayAids.Gui( 0 ), "AcquiredScatterGraph_CursorChanged", null, EventArgs.Empty );
			} );
			Assert.AreEqual( new double[] { 1, 2, 5 }, new[] { m.GetXCursor( 0, 1 ), m.GetXCursor( 0, 2 ), m.GetXCursor( 0, 3 ) } );
		}

		/// <summary>Right-clicking cursor 2 of channel 2 (51) and Apply to all sets cursor 2 of every channel to 51, whichever cell was selected.</summary>
		[Test]
		public void EPMeasures_ApplyToAllTakesTheRightClickedCursor()
		{
			ExtractEPMeasuresSettings st = EPScreen( EPMeasures.MeasureTypes.AmplitudeMinimum );
			Measure m = st.MyMeasures.GetMeasure_ref( st.SelectedMeasure );
			ProgramHarness.OnUi( delegate
			{
				for ( int c = 0; c < 64; c++ ) { m.SetXCursor( c, 1, 10 + c ); m.SetXCursor( c, 2, 50 + c ); }
				DisplayAids.Call( DisplayAids.Gui( 0 ), "UpdateMeasureTables" );
				DataGridView grid = (DataGridView)DisplayAids.Get( DisplayAids.Gui( 0 ), "EPCursorGridView" );
				grid[1, 0].Selected = true;
				DisplayAids.Call( DisplayAids.Gui( 0 ), "EPCursorGridView_CellMouseDown", grid, new DataGridViewCellMouseEventArgs( 2, 1, 5, 5, new MouseEventArgs( MouseButtons.Right, 1, 5, 5, 0 ) ) );
				DisplayAids.Call( DisplayAids.Gui( 0 ), "ApplyToAllToolStripMenuItem_Click", null, EventArgs.Empty );
			} );
			Assert.AreEqual( 51.0, m.GetXCursor( 7, 2 ) );
		}

		/// <summary>The cursor table shows the third cursor of a PPRAreaPopSpike measure (300), not the 450 of the measure shown before.</summary>
		[Test]
		public void EPMeasures_CursorTableShowsThePopSpikeRatioThirdCursor()
		{
			ExtractEPMeasuresSettings st = EPScreen();
			object shown = null;
			ProgramHarness.OnUi( delegate
			{
				( (ComboBox)DisplayAids.Get( DisplayAids.Gui( 0 ), "ShiftComboBox" ) ).Text = "10";	// a paired-pulse measure needs a shift
				DisplayAids.Call( DisplayAids.Gui( 0 ), "UpdateShiftComboBox" );
				DisplayAids.Call( DisplayAids.Gui( 0 ), "AddMeasure", EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum );
				DisplayAids.Call( DisplayAids.Gui( 0 ), "AddMeasure", EPMeasures.MeasureTypes.PPRAreaPopSpike );
				int n = st.MyMeasures.NumMeasures;
				st.MyMeasures.GetMeasure_ref( n - 2 ).SetXCursor( 0, 3, 450 );
				st.MyMeasures.GetMeasure_ref( n - 1 ).SetXCursor( 0, 3, 300 );
				for ( int i = n - 2; i < n; i++ )
				{
					st.SelectedMeasure = i;
					DisplayAids.Call( DisplayAids.Gui( 0 ), "UpdateMeasureTables" );
				}
				shown = ( (DataGridView)DisplayAids.Get( DisplayAids.Gui( 0 ), "EPCursorGridView" ) )[3, 0].Value;
			} );
			Assert.AreEqual( 300.0, shown );
		}

		/// <summary>A new phase marker widens the time axis of a measure's chart and of its shifted twin alike.</summary>
		[Test]
		public void EPMeasures_NewMarkerWidensTheShiftedChartAsTheMainChart()
		{
			ExtractEPMeasuresSettings st = EPScreen();
			SplitContainer charts = (SplitContainer)DisplayAids.Get( DisplayAids.Gui( 0 ), "MeasuresSplitContainer" );
			ProgramHarness.OnUi( delegate
			{
				st.PhaseMarkersList = new PhaseMarkers( new PhaseMarkers.PhaseMarker( 0, 0, 0, "Baseline" ) );
				st.NewMarker = true;
				DisplayAids.Call( DisplayAids.Gui( 0 ), "UpdatePhaseCursors" );
			} );
			Assert.AreEqual( ( (NationalInstruments.UI.WindowsForms.ScatterGraph)charts.Panel1.Controls[0] ).XAxes[0].Range.Maximum,
				( (NationalInstruments.UI.WindowsForms.ScatterGraph)charts.Panel2.Controls[0] ).XAxes[0].Range.Maximum, 1e-9 );
		}

		/// <summary>While the "set Shift first" box for a paired-pulse type is open, the node's settings stay free for its other threads.</summary>
		[Test]
		public void EPMeasures_PairedPulseTypeBoxLeavesTheSettingsUnlocked()
		{
			EPScreen();
			object gui = DisplayAids.Gui( 0 ), ssLock = ( (ExtractEPMeasuresNode)ProgramHarness.Node( 0 ) ).ssLock;
			bool free = false, asked = false;
			DisplayAids.Answer( delegate
			{
				( (DataGridView)DisplayAids.Get( gui, "EPMeasureGridView" ) )[2, 0].Value = EPMeasures.MeasureTypes.PPRAmplitudeMinimum.ToString();
				DisplayAids.Call( gui, "EPMeasureGridView_CellEndEdit", null, new DataGridViewCellEventArgs( 2, 0 ) );
			}, delegate( Form box )
			{
				asked = true;
				System.Threading.Thread t = new System.Threading.Thread( delegate() { free = System.Threading.Monitor.TryEnter( ssLock ); if ( free ) System.Threading.Monitor.Exit( ssLock ); } );
				t.Start();
				t.Join();
			} );
			Assert.IsTrue( asked );
			Assert.IsTrue( free );
		}

		/// <summary>Right-clicking a threshold cell shown blank (zero) and Apply to all clears that threshold on every channel.</summary>
		[TestCase( "extract_spikes" )]
		[TestCase( "extract_long_spikes" )]
		public void SpikeThresholds_ApplyToAllFromABlankCellClearsEveryChannel( string key )
		{
			ProgramHarness.Chain( key );
			object gui = DisplayAids.Gui( 0 ), st = DisplayAids.Get( ProgramHarness.Node( 0 ), "settings" );
			ProgramHarness.OnUi( delegate
			{
				DisplayAids.Call( st, "SetPosThreshold_mV", 0, 0.0 );
				DisplayAids.Call( st, "SetPosThreshold_mV", 7, 0.3 );
				( (ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui)gui ).SetSettings();
				DisplayAids.Call( gui, "SpikeDataGridView_CellMouseDown", null, new DataGridViewCellMouseEventArgs( 1, 0, 5, 5, new MouseEventArgs( MouseButtons.Right, 1, 5, 5, 0 ) ) );
				DisplayAids.Call( gui, "ApplyToAllToolStripMenuItem_Click", null, EventArgs.Empty );
			} );
			Assert.AreEqual( 0.0, DisplayAids.Call( st, "GetPosThreshold_mV", 7 ) );
		}

		/// <summary>Settings reloaded with another filter type and parameter (smoothing, 50 ms) keep that parameter when the screen shows them.</summary>
		[Test]
		public void FilterSpikeData_ScreenKeepsTheReloadedParameter()
		{
			ProgramHarness.Chain( "filter_spike_data" );
			FilterSpikeDataSettings st = ( (FilterSpikeDataNode)ProgramHarness.Node( 0 ) ).settings;
			ProgramHarness.OnUi( delegate
			{
				st.FilterType = FilterSpikeDataSettings.FilterTypeEnum.Smoothing;
				st.FilterParam = 50;
				( (ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui)DisplayAids.Gui( 0 ) ).SetSettings();
			} );
			Assert.AreEqual( 50.0, st.FilterParam );
		}
	}
}
