/*
 * Drives the whole program through a test harness, one workflow at a time. Synthetic multichannel
 * signals are written to raw data files and replayed into chains of processing nodes. Run builds
 * the chain, lets each test adjust nodes on the UI thread, presses Play, then Stop, and collects
 * the packets of the last processing node, which the tests compare with values worked out from the
 * signal formulas. Other tests edit node screens by reflection and check that the settings reach
 * the node, fire SettingsChanged and survive saving and reopening the workflow. All tests share
 * the static harness: each Chain call replaces the workflow, and nodes stay readable after a run
 * until the next Chain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using ZenbeLor.Mobius;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Tests.Mobius
{
	/// <summary>
	/// Each processing key placed in a workflow behind a replay source, fed a known signal: 10 kHz,
	/// 500 ms blocks, 64 channels, the signal on channels 0-3. Channel 0: +1 mV spikes 0.5 ms wide every 100 ms from
	/// 50 ms; channel 1: -1 mV spikes every 250 ms from 125 ms; channel 2: an evoked trough after
	/// each stimulus (trace start), -(1 + trace) mV at 20 ms; channel 3: beats every 500 ms, a
	/// +1 mV depolarisation 1 ms long at 100 ms and a +0.3 mV repolarisation wave peaking 300 ms
	/// later.
	/// </summary>
	[TestFixture]
	public class ProcessingTests
	{
		/// <summary>
		/// Samples per block. At 10 kHz, 5000 samples make each block 500 ms, and every time in
		/// these tests is built from that span.
		/// </summary>
		const int BlockN = 5000;
		/// <summary>
		/// A signal in millivolts, given the trace index, the channel and the sample index counted
		/// from the trace start. Run writes it only for channels 0–3 and writes zero elsewhere.
		/// </summary>
		delegate double Signal( int trace, int ch, int s );

		static double Known( int trace, int ch, int s )
		{
			// Time in ms, at ten samples per ms, so sample 2000 is 200 ms.
			double t = s / 10.0;
			switch ( ch )
			{
				// A 1000-sample period is 100 ms. Samples 500–504 give a 0.5 ms pulse at 50, 150,
				// 250 ms and so on.
				case 0: return s % 1000 >= 500 && s % 1000 < 505 ? 1.0 : 0.0;
				// A 2500-sample period is 250 ms, with the pulse starting at sample 1250, so
				// pulses fall at 125, 375, 625 and 875 ms.
				case 1: return s % 2500 >= 1250 && s % 2500 < 1255 ? -1.0 : 0.0;
				// A triangle from 10 to 30 ms that reaches -(1 + trace) at 20 ms: trace 0 dips to
				// -1 mV and trace 2 to -3 mV. It occurs once per trace, at its start.
				case 2: return t >= 10 && t <= 30 ? -( 1 + trace ) * ( 1 - Math.Abs( t - 20 ) / 10 ) : 0.0;
				default:
					// b is the time in ms within the current 500 ms beat, so sample 6000 gives b =
					// 100, the second beat's depolarisation.
					double b = ( s % 5000 ) / 10.0;
					// Ten samples (1 ms) at 1 mV, starting at 100 ms of each beat.
					if ( b >= 100 && b < 101 ) return 1.0;
					// A triangle from 350 to 450 ms peaking at 0.3 mV at 400 ms, 300 ms after the
					// depolarisation.
					return b >= 350 && b <= 450 ? 0.3 * ( 1 - Math.Abs( b - 400 ) / 50 ) : 0.0;
			}
		}

		/// <summary>
		/// Writes sig to a raw data file, builds replay -> keys... -> a display, lets setup adjust the nodes
		/// (index 0 = keys[0]) on the UI thread, presses Play, stops at the replay's end and returns
		/// the data packets the last node sent.
		/// </summary>
		static List<object> Run( Signal sig, int traces, int bpt, Action<BaseNodeLogic[]> setup, params string[] keys )
		{
			// A fresh directory for each call keeps the files of repeated runs within one test
			// apart.
			string dir = Path.Combine( Path.GetTempPath(), "proc_" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( dir );
			// Writes traces traces of bpt blocks each at 10000 Hz. Channels 4 and up are written
			// as zeros whatever sig returns.
			string path = RawDataFiles.Write( Path.Combine( dir, "known.modat" ), traces, bpt, BlockN, 10000, ( t, c, i ) => c < 4 ? sig( t, c, i ) : 0 );
			// The chain is the replay source, then the keys in order, then one display chosen from
			// the last key.
			string[] chain = new string[keys.Length + 2];
			chain[0] = "replay_data";
			keys.CopyTo( chain, 1 );
			string last = keys[keys.Length - 1];
			// filter_raw_data ends in a single-channel display. Keys starting with extract_spike_,
			// extract_ep or compute end in the results table. Everything else, such as
			// extract_spikes, extract_spikes_advanced, filter_spike_data or cluster_spikes, ends
			// in the spike waveform display.
			chain[keys.Length + 1] = last == "filter_raw_data" ? "display_single_channel"
				: last.StartsWith( "extract_spike_" ) || last.StartsWith( "extract_ep" ) || last.StartsWith( "compute" ) ? "display_results_table" : "display_spike_waveform";
			ProgramHarness.Chain( chain );
			// Node(0) is the replay source, so processing node i sits at harness index i + 1. The
			// display at keys.Length + 1 is not kept here.
			BaseNodeLogic[] nodes = new BaseNodeLogic[keys.Length];
			for ( int i = 0; i < keys.Length; i++ )
				nodes[i] = ProgramHarness.Node( i + 1 );
			// Opening the file, setup and SetSettings run on the UI thread in that order, so
			// setup's changes are in place before SetSettings is called on each node.
			ProgramHarness.OnUi( delegate
			{
				// Points the replay source at the file just written.
				RawDataFiles.Open( 0, path );
				if ( setup != null ) setup( nodes );
				foreach ( BaseNodeLogic n in nodes ) n.NodeUiInterface.SetSettings();
			} );
			List<object> got = new List<object>();
			// Subscribed after setup and before Play, so every packet of the run is caught. A
			// handler that setup adds to this same node runs before this one.
			nodes[keys.Length - 1].PacketReady += delegate( object s, EventArgs e )
			{
				// Other EventArgs raised on PacketReady are ignored. The lock guards the list
				// because packets may be raised off the test thread.
				DataPacketEventArgs d = e as DataPacketEventArgs;
				if ( d != null ) lock ( got ) got.Add( d.Data );
			};
			// Play is expected to end in Paused once the replay is exhausted or a pause is
			// requested. Stop, in finally, leaves the program stopped for the next test even if
			// Play times out.
			try { Press( "runToolStripMenuItem_Click", MainLogic.ExecutionState.Paused ); }
			finally { Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped ); }
			return got;
		}

		/// <summary>
		/// Clicks a main-window handler by name, then polls every 50 ms until the execution state
		/// matches. It dismisses any dialog on each pass so a modal box cannot stall the wait, and
		/// after 30 s it throws, listing the boxes that were answered.
		/// </summary>
		static void Press( string handler, MainLogic.ExecutionState state )
		{
			ProgramHarness.Click( handler );
			DateTime deadline = DateTime.Now.AddSeconds( 30 );
			while ( ProgramHarness.Logic.CurrentExecutionState != state )
			{
				if ( DateTime.Now > deadline )
					throw new TimeoutException( handler + " did not reach " + state + "; boxes: " + string.Join( " | ", ProgramHarness.AnsweredBoxes.ToArray() ) );
				System.Threading.Thread.Sleep( 50 );
				ProgramHarness.DismissDialogs();
			}
		}

		/// <summary>
		/// Asserts that the node sent something, then casts its final packet. An
		/// InvalidCastException means the last packet was of another type.
		/// </summary>
		static T Last<T>( List<object> got )
		{
			Assert.IsNotEmpty( got, "the node sent nothing" );
			return (T)got[got.Count - 1];
		}

		/// <summary>
		/// Times of channel ch's spikes, read from XValues at index PreSize_pts, the first sample
		/// after the pre window. The tests treat that point as the spike's time.
		/// </summary>
		static double[] Peaks( TypeSpikeData d, int ch )
		{
			double[] t = new double[d.NumSpikesInChannel( ch )];
			for ( int i = 0; i < t.Length; i++ )
			{
				Spike s = d.GetSpike( ch, i );
				t[i] = s.Trace.XValues[s.PreSize_pts];
			}
			return t;
		}

		[Test]
		public void ExtractSpikes_FindsEachSpikeAtItsTime()
		{
			// One trace of two blocks gives packets for 0–500 ms and 500–1000 ms. The checks use
			// the second.
			List<object> got = Run( Known, 1, 2, null, "extract_spikes" );
			Assert.AreEqual( 2, got.Count );
			TypeSpikeData second = (TypeSpikeData)got[1];
			// In the second block, channel 0 pulses every 100 ms from 550 to 950 ms, and channel 1
			// pulses at 625 and 875 ms.
			Assert.AreEqual( new double[] { 550, 650, 750, 850, 950 }, Peaks( second, 0 ) );
			Assert.AreEqual( new double[] { 625, 875 }, Peaks( second, 1 ) );
			// Channel 1's pulses are -1 mV, so its spikes carry Sign -1.
			Assert.AreEqual( -1, second.GetSpike( 1, 0 ).Sign );
			// The value at the alignment point equals the 1 mV pulse height.
			Assert.AreEqual( 1.0, second.GetSpike( 0, 0 ).Trace.YValues[second.GetSpike( 0, 0 ).PreSize_pts], 0.001 );
		}

		/// <summary>
		/// The largest absolute value of channel ch over the second half of the block's rows, which
		/// leaves out a filter's start-up transient. DataMatrix is indexed [sample, channel].
		/// </summary>
		static double Amplitude( TypeMed64Data d, int ch )
		{
			double max = 0;
			int n = d.DataMatrix.GetLength( 0 );
			for ( int i = n / 2; i < n; i++ )
				max = Math.Max( max, Math.Abs( d.DataMatrix[i, ch] ) );
			return max;
		}

		/// <summary>Channel 0: 10 Hz, channel 1: 2 kHz, both 1 mV sines; channel 2: 1 mV DC.</summary>
		static double Sines( int t, int c, int s )
		{
			// The 2 kHz sine has a 0.5 rad phase. At 10 kHz it has only five samples per cycle.
			return c == 0 ? Math.Sin( 2 * Math.PI * 10 * s / 10000.0 ) : c == 1 ? Math.Sin( 2 * Math.PI * 2000 * s / 10000.0 + 0.5 ) : c == 2 ? 1 : 0;
		}

		/// <summary>Picks the filter and its parameter on the node's screen, as a user does.</summary>
		static void SetFilter( BaseNodeLogic node, object type, double param )
		{
			// The type's integer value is used as SelectedIndex, so this relies on the combo
			// listing filter types in enum order. FlushModifications is then called on the screen
			// so the chosen values are taken.
			object gui = node.NodeUiInterface;
			( (System.Windows.Forms.ComboBox)Field( gui, "FilterTypeComboBox" ) ).SelectedIndex = (int)type;
			( (System.Windows.Forms.ComboBox)Field( gui, "FilterParamComboBox" ) ).Text = param.ToString();
			( (ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui)gui ).FlushModifications();
		}

		/// <summary>
		/// Reads an instance field, public or not. For a missing name, GetField returns null and
		/// the GetValue call throws NullReferenceException.
		/// </summary>
		static object Field( object o, string name )
		{
			return o.GetType().GetField( name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public ).GetValue( o );
		}

		/// <summary>
		/// Columns are the filter, its parameter, then the expected amplitude of the 10 Hz sine,
		/// the 2 kHz sine and the DC, where 1 means passed and 0 means removed. For example,
		/// BesselHighPass2 at 200 keeps only 2 kHz, and DownSampling to 1000 removes 2 kHz, which
		/// lies above 500 Hz.
		/// </summary>
		[TestCase( FilterRawDataSettings.FilterTypeEnum.DC_Remove, 100, 1, 1, 0 )]
		[TestCase( FilterRawDataSettings.FilterTypeEnum.BesselHighPass2, 200, 0, 1, 0 )]
		[TestCase( FilterRawDataSettings.FilterTypeEnum.BesselHighPass9, 200, 0, 1, 0 )]
		[TestCase( FilterRawDataSettings.FilterTypeEnum.BesselLowPass2, 100, 1, 0, 1 )]
		[TestCase( FilterRawDataSettings.FilterTypeEnum.BesselLowPass9, 100, 1, 0, 1 )]
		[TestCase( FilterRawDataSettings.FilterTypeEnum.Smoothing, 1, 1, 0, 1 )]
		[TestCase( FilterRawDataSettings.FilterTypeEnum.DownSampling, 1000, 1, 0, 1 )]
		[TestCase( FilterRawDataSettings.FilterTypeEnum.None, 0, 1, 1, 1 )]
		public void FilterRawData_PassesOrAttenuatesEachBand( FilterRawDataSettings.FilterTypeEnum type, double param, int slow, int fast, int dc )
		{
			// Two blocks, so the checked second block follows the filter's state from the first.
			List<object> got = Run( Sines, 1, 2, delegate( BaseNodeLogic[] n ) { SetFilter( n[0], type, param ); }, "filter_raw_data" );
			Assert.AreEqual( 2, got.Count );
			TypeMed64Data last = (TypeMed64Data)got[1];
			// Each amplitude must lie within 0.1 mV of 0 or 1.
			Assert.AreEqual( slow, Amplitude( last, 0 ), 0.1, "10 Hz" );
			Assert.AreEqual( fast, Amplitude( last, 1 ), 0.1, "2 kHz" );
			Assert.AreEqual( dc, Amplitude( last, 2 ), 0.1, "DC" );
		}

		[Test]
		public void FilterRawData_DownSamplingWithoutLowPassKeepsEveryTenthSample()
		{
			List<object> got = Run( Sines, 1, 2, delegate( BaseNodeLogic[] n ) { SetFilter( n[0], FilterRawDataSettings.FilterTypeEnum.DownSamplingNoLowPass, 1000 ); }, "filter_raw_data" );
			TypeMed64Data last = (TypeMed64Data)got[1];
			// 5000 samples with one in ten kept give 500 rows at 1000 Hz.
			Assert.AreEqual( 500, last.DataMatrix.GetLength( 0 ) );
			Assert.AreEqual( 1000, last.BlockInfo.SamplingFreq_Hz );
			// Row 10 of the second block is at 500 ms plus 10 × 1 ms = 510 ms, which is input
			// sample 5100, taken without low-pass filtering.
			Assert.AreEqual( 510, last.XValues[10], 1e-6 );
			Assert.AreEqual( Sines( 0, 0, 5100 ), last.DataMatrix[10, 0], 0.001 );
		}

		[Test]
		public void FilterSpikeData_SmoothsEachSpikeTrace()
		{
			// n[1] is filter_spike_data, and the smoothing parameter 1 is set on its screen.
			List<object> got = Run( Known, 1, 2, delegate( BaseNodeLogic[] n ) { SetFilter( n[1], FilterSpikeDataSettings.FilterTypeEnum.Smoothing, 1 ); },
				"extract_spikes", "filter_spike_data" );
			Spike s = ( (TypeSpikeData)got[1] ).GetSpike( 0, 0 );
			double peak = 0;
			foreach ( double y in s.Trace.YValues ) peak = Math.Max( peak, y );
			// 5/11 is the mean of eleven samples of which five are the 1 mV pulse, so the peak
			// must drop to about 0.45 mV.
			Assert.AreEqual( 5.0 / 11, peak, 0.01 );
		}

		[Test]
		public void FilterSpikeData_BesselFiltersEachSpikeAlike()
		{
			// With bpt 1 there is one 500 ms block, holding channel 0 pulses from 50 to 450 ms.
			List<object> got = Run( Known, 1, 1, delegate( BaseNodeLogic[] n ) { SetFilter( n[1], FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass2, 100 ); },
				"extract_spikes", "filter_spike_data" );
			TypeSpikeData d = Last<TypeSpikeData>( got );
			// channel 0's spikes are identical, so their filtered traces must be too
			Assert.That( d.GetSpike( 0, 1 ).Trace.YValues, Is.EqualTo( d.GetSpike( 0, 0 ).Trace.YValues ).Within( 1e-9 ) );
		}

		/// <summary>
		/// Sets ±0.5 mV thresholds and a window of 50 ms before and 450 ms after on all 64
		/// channels. That is wide enough to hold a beat's 1 mV depolarisation and its
		/// repolarisation 300 ms later.
		/// </summary>
		static void LongSpikeWindow( ExtractLongSpikesSettings st )
		{
			for ( int c = 0; c < 64; c++ )
			{
				st.SetPosThreshold_mV( c, 0.5 );
				st.SetNegThreshold_mV( c, -0.5 );
				st.SetPre_ms( c, 50 );
				st.SetPost_ms( c, 450 );
			}
		}

		/// <summary>
		/// Concatenates channel ch's spike times over all packets in arrival order.
		/// </summary>
		static List<double> AllPeaks( List<object> got, int ch )
		{
			List<double> all = new List<double>();
			foreach ( object o in got ) all.AddRange( Peaks( (TypeSpikeData)o, ch ) );
			return all;
		}

		[Test]
		public void ExtractLongSpikes_CutsEachBeatWithItsRepolarisation()
		{
			// One trace of four blocks spans 0–2000 ms, with channel 3 beats at 100, 600, 1100 and
			// 1600 ms.
			List<object> got = Run( Known, 1, 4, delegate( BaseNodeLogic[] n ) { LongSpikeWindow( ( (ExtractLongSpikesNode)n[0] ).settings ); }, "extract_long_spikes" );
			// the last beat's window would run past the end of the trace: it is left out
			Assert.AreEqual( new double[] { 100, 600, 1100 }, AllPeaks( got, 3 ).ToArray() );
			Spike beat = ( (TypeSpikeData)got[0] ).GetSpike( 3, 0 );
			// 3000 samples after the alignment point is 300 ms later, at 400 ms of the beat, where
			// the wave peaks at 0.3 mV.
			Assert.AreEqual( 0.3, beat.Trace.YValues[beat.PreSize_pts + 3000], 0.001 );
		}

		[Test]
		public void ExtractLongSpikesSingleChannel_ExtractsOnlyTheSelectedChannel()
		{
			List<object> got = Run( Known, 1, 4, delegate( BaseNodeLogic[] n )
			{
				ExtractLongSpikesSingleChannelSettings st = ( (ExtractLongSpikesSingleChannelNode)n[0] ).settings;
				// Only channel 3 is extracted. Thresholds are set on all channels, but the windows
				// keep the node's defaults, which still admit the beat at 1600 ms.
				st.SelectedChannel = 3;
				for ( int c = 0; c < 64; c++ ) { st.SetPosThreshold_mV( c, 0.5 ); st.SetNegThreshold_mV( c, -0.5 ); }
			}, "extract_long_spikes_single_channel" );
			Assert.AreEqual( new double[] { 100, 600, 1100, 1600 }, AllPeaks( got, 3 ).ToArray() );
			Assert.IsEmpty( AllPeaks( got, 0 ) );
		}

		[Test]
		public void ExtractSpikesAdvanced_PassesOnTheSpikesOfItsExtractor()
		{
			// ElsNode is the extractor inside the advanced node. Giving it the same window must
			// give the same three beats as extract_long_spikes.
			List<object> got = Run( Known, 1, 4, delegate( BaseNodeLogic[] n ) { LongSpikeWindow( ( (ExtractSpikesAdvancedNode)n[0] ).ElsNode.settings ); }, "extract_spikes_advanced" );
			Assert.AreEqual( new double[] { 100, 600, 1100 }, AllPeaks( got, 3 ).ToArray() );
		}

		/// <summary>Pause after three of the four blocks, then Stop: the stop flush sends each block once.</summary>
		[TestCase( "extract_long_spikes" )]
		[TestCase( "extract_spikes_advanced" )]
		public void ExtractLongSpikes_StopMidTraceSendsEachBlockOnce( string key )
		{
			// One trace of four blocks, with a pause requested once the replay source has sent its
			// third block.
			List<object> got = Run( Known, 1, 4, delegate( BaseNodeLogic[] n )
			{
				LongSpikeWindow( n[0] is ExtractSpikesAdvancedNode ? ( (ExtractSpikesAdvancedNode)n[0] ).ElsNode.settings : ( (ExtractLongSpikesNode)n[0] ).settings );
				int blocks = 0;
				// Node(0) is the replay source. Its third packet, block 2 at 1000–1500 ms,
				// triggers RequestPause, which Press in Run then waits for.
				ProgramHarness.Node( 0 ).PacketReady += delegate( object s, EventArgs e ) { if ( e is DataPacketEventArgs && ++blocks == 3 ) ProgramHarness.Logic.RequestPause(); };
			}, key );
			List<int> sent = new List<int>();
			foreach ( object o in got ) sent.Add( ( (TypeSpikeData)o ).BlockInfo.BlockNumber );
			// Each replayed block appears exactly once, and the stop repeats none of them.
			Assert.AreEqual( new int[] { 0, 1, 2 }, sent.ToArray() );
			// The beat at 1100 ms needs samples up to 1550 ms from block 3, which was never
			// replayed, so only 100 and 600 remain.
			Assert.AreEqual( new double[] { 100, 600 }, AllPeaks( got, 3 ).ToArray() );
		}

		static Measure AddMeasure( MeasureCollection measures, EPMeasures.MeasureTypes type, double c1, double c2 )
		{
			// Places cursors 1 and 2 at c1 and c2 ms on every channel. The measure is returned so
			// a caller can set further cursors.
			Measure m = new Measure( type.ToString(), type, 64, true, double.NaN, double.NaN );
			for ( int c = 0; c < 64; c++ )
			{
				m.SetXCursor( c, 1, c1 );
				m.SetXCursor( c, 2, c2 );
			}
			measures.AddMeasure( m );
			return m;
		}

		[Test]
		public void ExtractEPMeasures_MeasuresTheResponseBetweenCursors()
		{
			int first = 0;
			// Three traces of one block, so channel 2's trough is -1, -2 and -3 mV.
			List<object> got = Run( Known, 3, 1, delegate( BaseNodeLogic[] n )
			{
				ExtractEPMeasuresSettings st = ( (ExtractEPMeasuresNode)n[0] ).settings;
				first = st.MyMeasures.NumMeasures;
				// A minimum between 5 and 50 ms covers the whole 10–30 ms trough.
				AddMeasure( st.MyMeasures, EPMeasures.MeasureTypes.AmplitudeMinimum, 5, 50 );
				AddMeasure( st.MyMeasures, EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum, 0, 5 );
			}, "extract_ep_measures" );
			// Measures is indexed [channel][measure][trace]. first holds the number of measures
			// present before these two, so it indexes the first one added.
			CumulativeEPMeasuresData d = Last<TypeCumulativeEPMeasuresData>( got ).PrimaryMeasures;
			// Values are in µV: -1 mV reads -1000.
			Assert.That( d.Measures[2][first], Is.EqualTo( new double[] { -1000, -2000, -3000 } ).Within( 0.5 ) );
			// One time per trace, stepping by 0.5 for traces of one 500 ms block.
			Assert.AreEqual( new double[] { 0, 0.5, 1 }, d.MeasureTimes[2][first] );
			// 20 ms is where channel 2's trough lies in every trace.
			Assert.That( d.Measures[2][first + 1], Is.EqualTo( new double[] { 20, 20, 20 } ).Within( 1e-9 ) );
		}

		[Test]
		public void ExtractEPMeasures_TimeOfMaximumIgnoresAStimulusUnderCursor1()
		{
			int first = 0;
			// Two traces of one block. Channel 3 has one beat per trace, with its depolarisation
			// at 100 ms and its wave peak at 400 ms.
			List<object> got = Run( Known, 2, 1, delegate( BaseNodeLogic[] n )
			{
				ExtractEPMeasuresSettings st = ( (ExtractEPMeasuresNode)n[0] ).settings;
				first = st.MyMeasures.NumMeasures;
				Measure m = AddMeasure( st.MyMeasures, EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum, 100, 300 );
				// Cursor 3 at 450 ms on every channel; AddMeasure sets only cursors 1 and 2.
				for ( int c = 0; c < 64; c++ ) m.SetXCursor( c, 3, 450 );
			}, "extract_ep_measures" );
			// channel 3: the 1 mV depolarisation at cursor 1 is larger than the 0.3 mV wave peaking at 400 ms
			double[] t = Last<TypeCumulativeEPMeasuresData>( got ).PrimaryMeasures.Measures[3][first];
			// 300 in both traces, not 100, so the depolarisation sitting on cursor 1 is not taken
			// as the maximum.
			Assert.That( t, Is.EqualTo( new double[] { 300, 300 } ).Within( 1e-6 ) );
		}

		[Test]
		public void ComputeEPAverages_AveragesEachMeasurePerPhase()
		{
			int first = 0;
			// Four traces of one block, whose trough minima are -1000, -2000, -3000 and -4000 µV.
			List<object> got = Run( Known, 4, 1, delegate( BaseNodeLogic[] n )
			{
				first = ( (ExtractEPMeasuresNode)n[0] ).settings.MyMeasures.NumMeasures;
				AddMeasure( ( (ExtractEPMeasuresNode)n[0] ).settings.MyMeasures, EPMeasures.MeasureTypes.AmplitudeMinimum, 5, 50 );
				// Runs after each packet of extract_ep_measures. The NumMarkers == 1 test adds the
				// Drug marker only once, when CurrentTraceNumber is 1.
				n[0].PacketReady += delegate
				{
					PhaseMarkers pm = ProgramHarness.Logic.Protocol.PhaseMarkersList;
					if ( pm.NumMarkers == 1 && ( (ExtractEPMeasuresNode)n[0] ).settings.CurrentTraceNumber == 1 )
						pm.Append( new PhaseMarkers.PhaseMarker( 1.0, 2, 2, "Drug" ) );
				};
			}, "extract_ep_measures", "compute_ep_averages" );
			TypeEPAverages a = Last<TypeEPAverages>( got );
			// The first phase is named Baseline without the test adding it.
			Assert.AreEqual( new string[] { "Baseline", "Drug" }, a.SettingsSnapshot.PhaseNames );
			// Baseline mean is (-1000 + -2000) / 2 = -1500, and Drug mean is (-3000 + -4000) / 2 =
			// -3500.
			Assert.That( a.Data.EPAveragesData[2][first], Is.EqualTo( new double[] { -1500, -3500 } ).Within( 0.5 ) );
			// Each phase's values lie ±500 from its mean: 2 × 250000 divided by n − 1 = 1 gives
			// 500000, so the standard deviation uses n − 1.
			Assert.That( a.Data.EPStdDevsData[2][first], Is.EqualTo( new double[] { Math.Sqrt( 500000 ), Math.Sqrt( 500000 ) } ).Within( 0.5 ) );
		}

		[Test]
		public void ComputeSpikeFreqs_GivesTheRatePerBin()
		{
			// Two traces of 1000 ms, binned every 500 ms.
			List<object> got = Run( Known, 2, 2, delegate( BaseNodeLogic[] n ) { ( (ComputeSpikeFreqNode)n[1] ).settings.BinningWindowSize_ms = 500; },
				"extract_spikes", "compute_spike_freqs" );
			CumulativeSpikeFrequencyData f = Last<TypeCumulativeSpikeFrequencyData>( got ).Data;
			// Five channel-0 spikes per 500 ms bin give 10 Hz, and two channel-1 spikes give 4 Hz,
			// in each of the four bins.
			Assert.AreEqual( new double[] { 10, 10, 10, 10 }, f.GetFreqs( 0 ) );
			Assert.AreEqual( new double[] { 4, 4, 4, 4 }, f.GetFreqs( 1 ) );
			// Bin end times run on across traces, from 500 to 2000 ms.
			Assert.AreEqual( new double[] { 500, 1000, 1500, 2000 }, f.GetFreqsTime( 0, -1 ) );
		}

		[Test]
		public void ComputeInterspike_GivesTheIntervalsBetweenSpikes()
		{
			List<object> got = Run( Known, 2, 2, null, "extract_spikes", "compute_interspike" );
			CumulativeSpikeFrequencyData f = Last<TypeCumulativeSpikeFrequencyData>( got ).Data;
			double[] isi = f.GetFreqs( 0 );
			// Ten spikes per trace give nine intervals, and no interval spans the two traces, so 2
			// × 9 = 18.
			Assert.AreEqual( 18, isi.Length );
			foreach ( double v in isi ) Assert.AreEqual( 100, v, 1e-6 );
			// Four channel-1 spikes per trace give three 250 ms intervals each, six in all.
			Assert.AreEqual( new double[] { 250, 250, 250, 250, 250, 250 }, f.GetFreqs( 1 ) );
		}

		[Test]
		public void ComputeBpm_GivesTheBeatsPerMinute()
		{
			List<object> got = Run( Known, 2, 2, null, "extract_spikes", "compute_bpm" );
			CumulativeSpikeFrequencyData f = Last<TypeCumulativeSpikeFrequencyData>( got ).Data;
			// Beats every 500 ms give 60000 / 500 = 120 per minute, and channel 0's 100 ms spacing
			// gives 600.
			Assert.AreEqual( new double[] { 120, 120 }, f.GetFreqs( 3 ) );
			Assert.AreEqual( new double[] { 600, 600 }, f.GetFreqs( 0 ) );
		}

		[Test]
		public void ComputeFpdMeasures_GivesTheFieldPotentialDuration()
		{
			List<object> got = Run( Known, 1, 4, delegate( BaseNodeLogic[] n )
			{
				LongSpikeWindow( ( (ExtractLongSpikesNode)n[0] ).settings );
				// Each of the 8 cursor positions is set to 100 ms, the depolarisation time.
				for ( int g = 0; g < 8; g++ ) ( (ComputeFPDMeasuresNode)n[1] ).settings.CursorPosition_ms[g] = 100;
			}, "extract_long_spikes", "compute_fpd_measures" );
			// The results are read from the node's settings after the run, not from its packets.
			FPDData fpd = ( (ComputeFPDMeasuresNode)ProgramHarness.Node( 2 ) ).settings.FPD;
			Assert.IsNotEmpty( got );
			// FPD runs 300 ms from the 100 ms depolarisation to the 400 ms wave peak. The first
			// peak is 1 mV = 1000 µV, and a 500 ms interval gives 120 bpm.
			Assert.AreEqual( 300, fpd.FpdAverage_ms[3], 0.2 );
			Assert.AreEqual( 1000, fpd.FirstPeakAverage_uV[3], 1 );
			Assert.AreEqual( 500, fpd.InterspikeAverages_ms[3], 0.2 );
			Assert.AreEqual( 120, fpd.BeatsPerMinAverages[3], 0.1 );
		}

		[Test]
		public void ComputeFpdMeasures_CorrectsTheDurationInEveryCycle()
		{
			// beats from 1 s on: the first cycle holds one beat, the second three
			Run( ( t, c, s ) => s >= 10000 ? Known( t, c, s ) : 0, 1, 8, delegate( BaseNodeLogic[] n )
			{
				LongSpikeWindow( ( (ExtractLongSpikesNode)n[0] ).settings );
				ComputeFPDMeasuresSettings st = ( (ComputeFPDMeasuresNode)n[1] ).settings;
				for ( int g = 0; g < 8; g++ ) st.CursorPosition_ms[g] = 100;
				st.ComputeForValue_mins = 1.5 / 60; // a cycle of three 500 ms blocks
			}, "extract_long_spikes", "compute_fpd_measures" );
			FPDData fpd = ( (ComputeFPDMeasuresNode)ProgramHarness.Node( 2 ) ).settings.FPD;
			// Bazett: 300 ms / sqrt( 0.5 s )
			Assert.AreEqual( 300 / Math.Sqrt( 0.5 ), fpd.CfpdAverage_ms[3], 0.5 );
		}

		/// <summary>Channel 0 alternates spikes of 1 mV and 3 mV every 100 ms.</summary>
		static double TwoUnits( int t, int c, int s )
		{
			// Same 0.5 ms pulse timing as Known's channel 0, and silent on every other channel.
			if ( c != 0 || s % 1000 < 500 || s % 1000 >= 505 ) return 0;
			// s / 1000 counts 100 ms periods, so the pulse at 50 ms is 1 mV, at 150 ms 3 mV, at
			// 250 ms 1 mV, and so on alternating.
			return ( s / 1000 ) % 2 == 0 ? 1 : 3;
		}

		[Test]
		public void ClusterSpikes_SortsTwoUnitsIntoTwoClusters()
		{
			TypeSpikeData sent = null;
			List<object> got = Run( TwoUnits, 1, 4, delegate( BaseNodeLogic[] n )
			{
				// Keeps the last packet extract_spikes raised, to check afterwards that clustering
				// left its labels untouched.
				n[0].PacketReady += delegate( object s, EventArgs e ) { if ( e is DataPacketEventArgs ) sent = (TypeSpikeData)( (DataPacketEventArgs)e ).Data; };
			}, "extract_spikes", "cluster_spikes" );
			TypeSpikeData d = Last<TypeSortedSpikeData>( got ).SpikeData;
			// Channel 0 holds two spike heights, so two clusters. Spikes 0 and 2 share one height,
			// and spike 1 has the other.
			Assert.AreEqual( 2, d.NumClusters( 0 ) );
			Assert.AreNotEqual( d.GetSpike( 0, 0 ).Cluster, d.GetSpike( 0, 1 ).Cluster );
			Assert.AreEqual( d.GetSpike( 0, 0 ).Cluster, d.GetSpike( 0, 2 ).Cluster );
			// the packet extract_spikes sent, which its other receivers get too, keeps its own labels
			Assert.AreEqual( new[] { -1, -1 }, new[] { sent.GetSpike( 0, 0 ).Cluster, sent.GetSpike( 0, 1 ).Cluster } );
		}

		[Test]
		public void ClusterSpikes_ScreenMapsAClusterOntoTheLastOne()
		{
			Run( TwoUnits, 1, 4, null, "extract_spikes", "cluster_spikes" );
			// Node(2) is cluster_spikes. Its state can still be read because the chain is not
			// rebuilt after Run.
			ClusterSpikesOnlineNode node = (ClusterSpikesOnlineNode)ProgramHarness.Node( 2 );
			Clusters clusters = node.state.ClustersAllChannels.GetClusters_ref( 0 );
			// The number of clusters holding at least MinNumSpikes spikes. Relevant indices count
			// only these clusters.
			int last = clusters.GetRelevantClusters_cpy( node.settings.MinNumSpikes ).NumClusters;
			Assert.AreEqual( 2, last );
			ProgramHarness.Click( "toolStrip1_MouseEnter" );	// the pointer reaches the toolbar: the screen learns it is shown
			ProgramHarness.OnUi( delegate
			{
				ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui gui = (ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui)node.NodeUiInterface;
				// Refreshes the grid from the node's clusters before it is edited.
				gui.UpdateDisplay();
				System.Windows.Forms.DataGridView grid = (System.Windows.Forms.DataGridView)Walk( gui, "ClusterDataGridView", null );
				grid.Rows[0].Cells[2].Value = last.ToString();	// the user types the last cluster's number in the first row
				// Calls the end-edit handler directly to commit the typed cell.
				DisplayAids.Call( gui, "ClusterDataGridView_CellEndEdit", grid, new System.Windows.Forms.DataGridViewCellEventArgs( 2, 0 ) );
			} );
			// The typed number is 1-based, so "last" names relevant index last − 1. The raw
			// cluster behind relevant row 0 must now map to the raw cluster behind that index.
			Assert.AreEqual( clusters.Relevant2Raw( last - 1, node.settings.MinNumSpikes ), clusters.GetCluster_ref( clusters.Relevant2Raw( 0, node.settings.MinNumSpikes ) ).MappedTo );
		}

		[Test]
		public void ExtractSpikeMeasures_MeasuresEachSpikeBetweenCursors()
		{
			int first = 0;
			List<object> got = Run( TwoUnits, 1, 2, delegate( BaseNodeLogic[] n )
			{
				ExtractSpikeMeasuresSettings st = ( (ExtractSpikeMeasuresNode)n[1] ).settings;
				// 1% of 64 channels is under one channel, so a spike on channel 0 alone counts as
				// an event.
				st.SynchThreshold_perc = 1;
				st.WindowSize_ms = 10;
				first = st.MyMeasures.NumMeasures;
				AddMeasure( st.MyMeasures, EPMeasures.MeasureTypes.AmplitudeMaximum, 0, 3 );
			}, "extract_spikes", "extract_spike_measures" );
			double[] peaks = Last<TypeCumulativeEPMeasuresData>( got ).PrimaryMeasures.Measures[0][first];
			// Ten pulses in one 1000 ms trace, alternating 1 and 3 mV, read in µV.
			Assert.That( peaks, Is.EqualTo( new double[] { 1000, 3000, 1000, 3000, 1000, 3000, 1000, 3000, 1000, 3000 } ).Within( 0.5 ) );
		}

		static double Staggered( int t, int c, int s )
		{
			// channels 0, 1 and 2 fire 1 mV spikes 0.5 ms wide at 50, 52 and 54 ms
			return c < 3 && s >= 500 + 20 * c && s < 505 + 20 * c ? 1 : 0;
		}

		[TestCase( 1, 1, 1 )]
		[TestCase( 3, 2, 2 )]	// averaging two traces of one block each: measured from the second trace on
		public void ExtractSpikeMeasures_FindsAnEventOfSpikesOnBothSidesOfItsCentre( int traces, int averaged, int measured )
		{
			int first = 0;
			List<object> got = Run( Staggered, traces, 1, delegate( BaseNodeLogic[] n )
			{
				ExtractSpikeMeasuresSettings st = ( (ExtractSpikeMeasuresNode)n[1] ).settings;
				st.SynchThreshold_perc = 4; // 3 of the 64 channels
				// The three pulses span 50 to 54.5 ms, which fits inside a 5 ms window.
				st.WindowSize_ms = 5;
				// Averaging is switched on only when more than one trace is to be averaged.
				st.AveragingOn = averaged > 1;
				st.NumTracesAveraged = averaged;
				first = st.MyMeasures.NumMeasures;
				AddMeasure( st.MyMeasures, EPMeasures.MeasureTypes.AmplitudeMaximum, 0, 3 );
			}, "extract_spikes", "extract_spike_measures" );
			// The number of values recorded for the first added measure on channel 0 must equal
			// the case's measured count.
			Assert.AreEqual( measured, Last<TypeCumulativeEPMeasuresData>( got ).PrimaryMeasures.Measures[0][first].Length );
		}

		[Test]
		public void ClusterSpikes_SavesItsCentroidsAndReadsThemBack()
		{
			// One directory serves both runs, so the second run can find the centroid file the
			// first one wrote.
			string dir = Path.Combine( Path.GetTempPath(), "proc_" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( dir );
			List<object> got = null;
			foreach ( bool frozen in new bool[] { false, true } )
				got = Run( frozen ? Known : TwoUnits, 1, 4, delegate( BaseNodeLogic[] n )
				{
					// Output is enabled and sent to dir, and FilenameEnabled turns on the cluster
					// node's file.
					ProgramHarness.Logic.Protocol.settings.BaseDirectory = dir;
					ProgramHarness.Logic.Protocol.settings.OutputEnabled = true;
					( (ClusterSpikesOnlineNode)n[1] ).settings.FilenameEnabled = true;
					( (ClusterSpikesOnlineNode)n[1] ).settings.FreezeCentroids = frozen;
				}, "extract_spikes", "cluster_spikes" );
			// Exactly one CSV file exists after both runs.
			Assert.AreEqual( 1, Directory.GetFiles( dir, "*.csv" ).Length );
			// frozen, the second run (one unit only) learns nothing: its two clusters are the ones read from the file
			Assert.AreEqual( 2, Last<TypeSortedSpikeData>( got ).SpikeData.NumClusters( 0 ) );
		}

		[Test]
		public void ClusterSpikes_SavedCentroidsFileHoldsOnlyTheLastRun()
		{
			string dir = Path.Combine( Path.GetTempPath(), "proc_" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( dir );
			ClusterSpikesOnlineNode node = null;
			// two units, then one unit: the second file is shorter than the first
			foreach ( Signal sig in new Signal[] { TwoUnits, ( t, c, s ) => c == 0 ? Known( t, c, s ) : 0 } )
				Run( sig, 1, 4, delegate( BaseNodeLogic[] n )
				{
					ProgramHarness.Logic.Protocol.settings.BaseDirectory = dir;
					ProgramHarness.Logic.Protocol.settings.OutputEnabled = true;
					// After the loop, node points at the second run's cluster node.
					node = (ClusterSpikesOnlineNode)n[1];
					node.settings.FilenameEnabled = true;
				}, "extract_spikes", "cluster_spikes" );
			// The expected text is what the node's current state writes through SaveToCSV. The
			// file must equal it exactly, so any text left over from the longer first file would
			// fail the comparison.
			MemoryStream expected = new MemoryStream();
			StreamWriter sw = new StreamWriter( expected );
			node.state.ClustersAllChannels.SaveToCSV( sw );
			sw.Flush();
			Assert.AreEqual( new StreamReader( new MemoryStream( expected.ToArray() ) ).ReadToEnd(), File.ReadAllText( Directory.GetFiles( dir, "*.csv" )[0] ) );
		}

		// ---- the rules the jobs rest on ----

		/// <summary>Channel 0: spikes of 0.49 and 0.51 mV, a 0.51 mV one in the last 1 ms of the first block
		/// and a -0.51 mV one 0.1 ms into the second block.</summary>
		static double Edges( int t, int c, int s )
		{
			if ( c != 0 ) return 0;
			// A 0.49 mV pulse at 100 ms, just under the threshold.
			if ( s >= 1000 && s < 1005 ) return 0.49;
			// A 0.51 mV pulse at 200 ms, just over it.
			if ( s >= 2000 && s < 2005 ) return 0.51;
			// Samples 4990–4999 are 499.0–499.9 ms, the last 1 ms of block 0.
			if ( s >= 4990 && s < 5000 ) return 0.51;
			// Samples 5001–5005 start 0.1 ms into block 1, at 500.1 ms.
			return s >= 5001 && s < 5006 ? -0.51 : 0;
		}

		[Test]
		public void Rules_ThresholdsAndWindowsAtTheBlockEdges()
		{
			// One trace of two blocks, with the default extraction settings.
			List<object> got = Run( Edges, 1, 2, null, "extract_spikes" );
			TypeSpikeData a = (TypeSpikeData)got[0], b = (TypeSpikeData)got[1];
			// 0.49 mV stays below the 0.5 mV threshold; a crossing whose post window would leave the block is not taken
			Assert.AreEqual( new double[] { 200 }, Peaks( a, 0 ) );
			// the pre window of a spike at the start of a block runs off the block: those samples are NaN
			Assert.AreEqual( new double[] { 500.1 }, Peaks( b, 0 ) );
			Spike early = b.GetSpike( 0, 0 );
			Assert.AreEqual( -1, early.Sign );
			// Index PreSize_pts − 1 is sample 5000, the first of block 1, where the signal is 0.
			Assert.AreEqual( 0, early.Trace.YValues[early.PreSize_pts - 1] );
			// Index PreSize_pts − 2 would be sample 4999, from the previous block.
			Assert.IsTrue( double.IsNaN( early.Trace.YValues[early.PreSize_pts - 2] ) );
			// a long-spike window spans the block edge: the beat at 600 ms keeps its 450 ms tail from the next block
			List<object> longs = Run( Known, 1, 4, delegate( BaseNodeLogic[] n ) { LongSpikeWindow( ( (ExtractLongSpikesNode)n[0] ).settings ); }, "extract_long_spikes" );
			Spike beat = ( (TypeSpikeData)longs[1] ).GetSpike( 3, 0 );
			// The second packet holds the beat at 600 ms. Its last x value, 600 + 450 = 1050 ms,
			// lies in block 2.
			Assert.AreEqual( 1050, beat.Trace.XValues[beat.Trace.XValues.Length - 1], 1e-6 );
		}

		[Test]
		public void Rules_BinningByTraceAndBinsThatWouldStraddleTraces()
		{
			// BinningByTrace gives one bin per 1000 ms trace.
			List<object> byTrace = Run( Known, 2, 2, delegate( BaseNodeLogic[] n ) { ( (ComputeSpikeFreqNode)n[1] ).settings.BinningByTrace = true; },
				"extract_spikes", "compute_spike_freqs" );
			CumulativeSpikeFrequencyData f = Last<TypeCumulativeSpikeFrequencyData>( byTrace ).Data;
			// Ten channel-0 spikes per 1000 ms trace give 10 Hz, with one bin per trace ending at
			// 1000 and 2000 ms.
			Assert.AreEqual( new double[] { 10, 10 }, f.GetFreqs( 0 ) );
			Assert.AreEqual( new double[] { 1000, 2000 }, f.GetFreqsTime( 0, -1 ) );
			// a 1500 ms bin never fills within a 1000 ms trace: counts restart at each trace
			List<object> wide = Run( Known, 2, 2, delegate( BaseNodeLogic[] n ) { ( (ComputeSpikeFreqNode)n[1] ).settings.BinningWindowSize_ms = 1500; },
				"extract_spikes", "compute_spike_freqs" );
			// No bin completes, so no frequencies are given.
			Assert.IsEmpty( Last<TypeCumulativeSpikeFrequencyData>( wide ).Data.GetFreqs( 0 ) );
		}

		[Test]
		public void Rules_PhaseMarkersStartWithBaselineAndSplitTheAverages()
		{
			// Spike frequencies feed compute_ep_averages, with no phase marker added.
			List<object> got = Run( Known, 2, 2, null, "extract_spikes", "compute_spike_freqs", "compute_ep_averages" );
			TypeEPAverages a = Last<TypeEPAverages>( got );
			Assert.AreEqual( new string[] { "Baseline" }, a.SettingsSnapshot.PhaseNames );
			// Indexed [channel][measure][phase]: the 10 Hz and 4 Hz rates of channels 0 and 1
			// average to themselves.
			Assert.AreEqual( 10, a.Data.EPAveragesData[0][0][0], 1e-9 );
			Assert.AreEqual( 4, a.Data.EPAveragesData[1][0][0], 1e-9 );
		}

		[Test]
		public void Rules_AveragesOfClustersKeepEachChannelsClustersAndColumns()
		{
			// channel 0 sorts into two clusters, the silent channels into none; one bin a trace leaves no sd
			List<object> got = Run( TwoUnits, 1, 4, delegate( BaseNodeLogic[] n ) { ( (ComputeSpikeFreqNode)n[2] ).settings.BinningByTrace = true; },
				"extract_spikes", "cluster_spikes", "compute_spike_freqs", "compute_ep_averages" );
			TypeEPAverages a = Last<TypeEPAverages>( got );
			// Node(5) is the display after the four keys, and its table text must name cluster C2.
			StringAssert.Contains( "C2", ( (DisplayResultsTableNode)ProgramHarness.Node( 5 ) ).settings.TableText );
			string path = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString( "N" ) + ".csv" );
			using ( FileStream f = File.Open( path, FileMode.Create ) )
				a.SaveAsciiToStream( f, true );
			foreach ( string row in File.ReadAllLines( path ) )
				if ( System.Text.RegularExpressions.Regex.IsMatch( row, "^(NC|C[0-9])" ) )
					Assert.AreEqual( 2 * a.SettingsSnapshot.NumPhases, row.Split( ',' ).Length - 1, row );
		}

		/// <summary>
		/// Follows a dot-separated path of instance properties or fields, public or not, preferring
		/// a property of each name. A non-null value is written to the final member and returned;
		/// otherwise the final member's value is returned. Null therefore cannot be written, and a
		/// missing name throws NullReferenceException.
		/// </summary>
		static object Walk( object o, string path, object value )
		{
			string[] parts = path.Split( '.' );
			for ( int i = 0; i < parts.Length; i++ )
			{
				System.Reflection.BindingFlags f = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
				System.Reflection.PropertyInfo p = o.GetType().GetProperty( parts[i], f );
				System.Reflection.FieldInfo fi = p == null ? o.GetType().GetField( parts[i], f ) : null;
				if ( i == parts.Length - 1 && value != null )
				{
					if ( p != null ) p.SetValue( o, value, null ); else fi.SetValue( o, value );
					return value;
				}
				o = p != null ? p.GetValue( o, null ) : fi.GetValue( o );
			}
			return o;
		}

		/// <summary>
		/// The node's screen opens in the workflow's tab; a change made on it (the control set, then
		/// committed as a user leaves it or presses Enter) reaches the node and fires SettingsChanged;
		/// the workflow saved and opened again reads the value back into the node and its screen.
		/// </summary>
		[TestCase( "filter_raw_data", "FilterParamComboBox", "Text", "7", "settings.FilterParam", 7.0 )]
		[TestCase( "filter_spike_data", "FilterParamComboBox", "Text", "2500", "settings.FilterParam", 2500.0 )]
		[TestCase( "extract_spikes", "MaxSpikesComboBox", "Text", "40", "settings.MaxSpikes", 40 )]
		[TestCase( "extract_long_spikes", "ChannelLimitComboBox", "Text", "50", "settings.ChannelSpikeLimit_Hz", 50 )]
		[TestCase( "extract_long_spikes_single_channel", "DisableCheckBox", "Checked", true, "settings.DisableExtraction", true )]
		[TestCase( "extract_spikes_advanced", "es_gui.ChannelLimitComboBox", "Text", "40", "ElsNode.settings.ChannelSpikeLimit_Hz", 40 )]
		[TestCase( "extract_spike_measures", "WinSizeComboBox", "Text", "20", "settings.WindowSize_ms", 20 )]
		[TestCase( "extract_ep_measures", "ShiftComboBox", "Text", "50", "settings.Shift_ms", 50.0 )]
		[TestCase( "compute_ep_averages", "LastXPointsCheckBox", "Text", "5", "settings.LastXPoints", 5 )]
		[TestCase( "compute_spike_freqs", "comboBoxBinningWindowSize", "Text", "2", "settings.BinningWindowSize_ms", 2000.0 )]
		[TestCase( "compute_interspike", null, null, null, "settings.BinningWindowSize_ms", 250.0 )]
		[TestCase( "compute_bpm", "comboBoxBinningWindowSize", "Text", "5", "settings.BinningWindowSize_ms", 5000.0 )]
		[TestCase( "compute_fpd_measures", "ComputeForComboBox", "Text", "2", "settings.ComputeForValue_mins", 2.0 )]
		[TestCase( "cluster_spikes", "maxDistanceTextBox", "Text", "12", "settings.MaxDistance", 12.0 )]
		public void Rules_ScreenChangeReachesTheNodeAndIsSavedWithTheWorkflow( string key, string control, string property, object value, string setting, object expected )
		{
			// Each case gives the key, the control's path on the screen, its property, the value
			// entered, the setting's path on the node and its expected value. For example,
			// compute_spike_freqs turns a typed 2 into 2000.0, and compute_interspike has no
			// control, so its setting is written directly.
			string file = Path.Combine( Path.Combine( Path.GetTempPath(), "proc_" + Guid.NewGuid().ToString( "N" ) ), "w.moflo" );
			Directory.CreateDirectory( Path.GetDirectoryName( file ) );
			// The chain holds only this key, so Node(0) is the node under test, not a replay
			// source.
			ProgramHarness.Chain( key );
			int changes = 0;
			ProgramHarness.OnUi( delegate
			{
				ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui gui = (ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui)ProgramHarness.Node( 0 ).NodeUiInterface;
				Assert.IsNotNull( gui.Parent, "the screen is not in the workflow's tab" );
				// The expected value must differ from the current one, so the checks below can
				// only pass if the change took effect.
				Assert.AreNotEqual( expected, Walk( ProgramHarness.Node( 0 ), setting, null ) );
				if ( control == null )
					Walk( ProgramHarness.Node( 0 ), setting, expected );
				else
				{
					gui.SettingsChanged += delegate { changes++; };
					System.Windows.Forms.Control c = (System.Windows.Forms.Control)Walk( gui, control, null );
					Walk( c, property, value );
					// Invokes the control's protected commit handlers where its type has them, as
					// a selection from the list or leaving the control would.
					foreach ( string on in new string[] { "OnSelectionChangeCommitted", "OnLeave" } )
					{
						System.Reflection.MethodInfo m = c.GetType().GetMethod( on, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new Type[] { typeof( EventArgs ) }, null );
						if ( m != null ) m.Invoke( c, new object[] { EventArgs.Empty } );
					}
					Assert.Greater( changes, 0, "no SettingsChanged" );
				}
				Assert.AreEqual( expected, Walk( ProgramHarness.Node( 0 ), setting, null ) );
				ProgramHarness.Logic.Protocol.SaveToFile( file );
			} );
			// Rebuilding the chain gives a fresh node, so the checks below read what the saved
			// file restored.
			ProgramHarness.Chain( key );
			ProgramHarness.OnUi( delegate { ProgramHarness.Window.OpenProtocolFileFromCommandLine( file ); } );
			Assert.AreEqual( key, ProgramHarness.Logic.Protocol.NodeList.Nodes[0].Key );
			Assert.AreEqual( expected, Walk( ProgramHarness.Node( 0 ), setting, null ) );
			if ( control != null )
				ProgramHarness.OnUi( delegate
				{
					// The reopened screen's control must show the entered value as text.
					object shown = Walk( Walk( ProgramHarness.Node( 0 ).NodeUiInterface, control, null ), property, null );
					Assert.AreEqual( value.ToString(), shown.ToString(), "the reopened screen shows" );
				} );
		}

		/// <summary>The user deletes every measure, then picks channel 5: the workflow learns it has changed.</summary>
		[Test]
		public void ExtractSpikeMeasures_ChannelChangeWithoutMeasuresFiresSettingsChanged()
		{
			ProgramHarness.Chain( "extract_spike_measures" );
			ProgramHarness.OnUi( delegate
			{
				ExtractSpikeMeasuresNode node = (ExtractSpikeMeasuresNode)ProgramHarness.Node( 0 );
				ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui gui = (ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui)node.NodeUiInterface;
				// Calls the delete-row handler once per measure, leaving none.
				for ( int i = node.settings.MyMeasures.NumMeasures; i > 0; i-- )
					DisplayAids.Call( gui, "DeleteRowToolStripMenuItem_Click", null, EventArgs.Empty );
				Assert.AreEqual( 0, node.settings.MyMeasures.NumMeasures );
				int changes = 0;
				gui.SettingsChanged += delegate { changes++; };
				( (System.Windows.Forms.ComboBox)Walk( gui, "ChannelSelectionComboBox", null ) ).Text = "5";
				// The channel typed as 5 is committed by the Leave handler and stored as 4,
				// counting from zero.
				DisplayAids.Call( gui, "ChannelSelectionComboBox_Leave", null, EventArgs.Empty );
				Assert.AreEqual( 4, node.settings.Channel );
				Assert.Greater( changes, 0, "no SettingsChanged" );
			} );
		}

		/// <summary>Shift is 0 and the user picks a paired-pulse type: while the warning is open, the node's settings stay free.</summary>
		[Test]
		public void ExtractSpikeMeasures_ShiftWarningLeavesTheSettingsFree()
		{
			ProgramHarness.Chain( "extract_spike_measures" );
			ExtractSpikeMeasuresNode node = (ExtractSpikeMeasuresNode)ProgramHarness.Node( 0 );
			object gui = node.NodeUiInterface;
			// The first measure's type before the edit.
			EPMeasures.MeasureTypes before = node.settings.MyMeasures.GetMeasure_cpy( 0 ).Type;
			bool free = false;
			// The first delegate makes the edit that opens the warning. The second runs while the
			// warning is open.
			DisplayAids.Answer( delegate
			{
				System.Windows.Forms.DataGridView grid = (System.Windows.Forms.DataGridView)Walk( gui, "EPMeasureGridView", null );
				grid.Rows[0].Cells[2].Value = EPMeasures.MeasureTypes.PPRAmplitudeMaximum.ToString();
				DisplayAids.Call( gui, "EPMeasureGridView_CellEndEdit", grid, new System.Windows.Forms.DataGridViewCellEventArgs( 2, 0 ) );
			}, delegate
			{
				// TryEnter runs on another thread because Monitor is re-entrant, so the UI thread,
				// if it held ssLock, would still succeed. The lock is released at once if taken.
				System.Threading.Thread t = new System.Threading.Thread( delegate() { if ( free = System.Threading.Monitor.TryEnter( node.ssLock ) ) System.Threading.Monitor.Exit( node.ssLock ); } );
				t.Start();
				t.Join();
			} );
			Assert.IsTrue( free, "the settings stay locked while the warning is open" );
			// After the warning, the first measure keeps its original type.
			Assert.AreEqual( before, node.settings.MyMeasures.GetMeasure_cpy( 0 ).Type );
		}
	}
}
