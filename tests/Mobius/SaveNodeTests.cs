/*
 * Each test replays a synthetic two-channel spike file through a chain that starts with
 * replay_data and ends in a save node, with output enabled, then checks the node's one CSV file.
 * The expected text comes from a mirror: Run hooks PacketReady on the node just before the save
 * node and passes every packet to the data type's own ASCII writer. Run writes the data file,
 * builds and configures the chain on the UI thread, subscribes, then presses start-with-output and
 * stop. It returns the directory and the mirrored bytes. AssertFile then matches the file's name
 * and content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Tests.Mobius
{
	/// <summary>
	/// The save_* keys at the end of replay_data -> processing chains, run with Play and Record: each
	/// file, named &lt;data file&gt;+analysisN+&lt;node name&gt;&lt;id&gt;.csv, holds what the data type writes (SaveAsciiToStream) for the packets the save node got.
	/// </summary>
	[TestFixture]
	public class SaveNodeTests
	{
		/// <summary>Spikes (-0.5 mV, then +0.25 mV, 0.5 ms each) every 100 ms over a small ripple.</summary>
		static double Spiky( int t, int c, int i )
		{
			// Channel c is shifted by 40 samples in a 2000-sample cycle. For c = 0, i = 5 gives
			// -0.5 and i = 15 gives 0.25. For c = 1, the spike starts at i = 1960, where phase is
			// 0.
			int phase = ( i + c * 40 ) % 2000;
			return phase < 10 ? -0.5 : phase < 20 ? 0.25 : 0.005 * Math.Sin( i * 0.7 + c );
		}

		/// <summary>Replays a spiky file through keys (the last one a save node) with Play and Record.</summary>
		static string Run( string[] keys, Action<object> configure, Action<FileStream, object, bool> write, out byte[] expected )
		{
			string path = RawDataFiles.Write( Path.Combine( RecordReplayTests.NewDir(), "s.modat" ), 2, 2, 10000, 20000, Spiky );
			string dir = Path.GetDirectoryName( path );
			string[] all = new string[keys.Length + 1];
			all[0] = "replay_data";
			keys.CopyTo( all, 1 );
			ProgramHarness.Chain( all );
			BaseNodeLogic save = ProgramHarness.Node( keys.Length );
			// Reads the save node's public instance field named settings through reflection, so
			// the same object can be changed inside the UI delegate.
			object settings = save.GetType().GetField( "settings" ).GetValue( save );
			ProgramHarness.OnUi( delegate
			{
				RawDataFiles.Open( 0, path );
				RecordReplayTests.Set( settings, "StorageEnabled", true );
				configure( settings );
				( (ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui)save.NodeUiInterface ).SetSettings();
				// Output goes to the data file's directory, which is where AssertFile looks for
				// the single CSV.
				ProgramHarness.Logic.Protocol.settings.BaseDirectory = dir;
			} );
			// the packets the save node gets, written by their type into a file of our own, as the node does
			string mirror = Path.Combine( dir, "expected.txt" );
			FileStream sent = File.Open( mirror, FileMode.Create );
			int packets = 0;
			// Node 0 is replay_data, so index keys.Length - 1 is the node feeding the save node,
			// and its packets are exactly what the save node receives.
			ProgramHarness.Node( keys.Length - 1 ).PacketReady += delegate( object s, EventArgs e )
			{
				DataPacketEventArgs p = e as DataPacketEventArgs;
				if ( p != null )
					write( sent, p.Data, packets++ == 0 );
			};
			RecordReplayTests.Press( "toolStripButtonStartWithOutput_Click", MainLogic.ExecutionState.Paused, 30 );
			RecordReplayTests.Press( "stopToolStripMenuItem_Click", MainLogic.ExecutionState.Stopped, 30 );
			// Requires at least one packet, so an empty mirror and an empty node file cannot match
			// by accident.
			Assert.Greater( packets, 0 );
			// The stream must be closed before ReadAllBytes, or the mirrored bytes may still be
			// buffered and the file stays locked.
			sent.Close();
			expected = File.ReadAllBytes( mirror );
			File.Delete( mirror );
			return dir;
		}

		static void Ascii( FileStream f, object data, bool first )
		{
			( (ITypeSaveAsciiData)data ).SaveAsciiToStream( f, first );
		}

		static void AssertFile( string dir, string name, byte[] expected )
		{
			string[] files = Directory.GetFiles( dir, "*.csv" );
			Assert.AreEqual( 1, files.Length, string.Join( ",", files ) );
			// For example, compute_bpm with title Save beats per minute expects
			// s.modat+analysis1+Save beats per minute1.csv.
			Assert.AreEqual( Path.Combine( dir, "s.modat+analysis1+" + name ), files[0] );
			Assert.Greater( expected.Length, 0 );
			// Both sides are decoded as UTF-8 so that a mismatch is reported as readable text.
			Assert.AreEqual( System.Text.Encoding.UTF8.GetString( expected ), System.Text.Encoding.UTF8.GetString( File.ReadAllBytes( files[0] ) ) );
		}

		[TestCase( "save_freq_data", "compute_spike_freqs", "Save spike frequencies" )]
		[TestCase( "save_interspike_data", "compute_interspike", "Save interspike intervals" )]
		[TestCase( "save_bpm_data", "compute_bpm", "Save beats per minute" )]
		public void SaveSpikeRates_FileHoldsTheRowsItGot( string key, string compute, string title )
		{
			byte[] expected;
			string dir = Run( new string[] { "extract_spikes", compute, key }, delegate { }, Ascii, out expected );
			AssertFile( dir, title + "1.csv", expected );
		}

		[Test]
		public void SaveEpData_FileHoldsTheRowsItGot()
		{
			byte[] expected;
			string dir = Run( new string[] { "extract_ep_measures", "save_ep_data" }, delegate { }, Ascii, out expected );
			AssertFile( dir, "Save EP measures1.csv", expected );
		}

		[Test]
		public void SaveEpAveData_FileHoldsTheRowsItGot()
		{
			byte[] expected;
			string dir = Run( new string[] { "extract_ep_measures", "compute_ep_averages", "save_ep_ave_data" }, delegate { }, Ascii, out expected );
			AssertFile( dir, "Save averages1.csv", expected );
		}

		[Test]
		public void SaveSpikeData_FileHoldsTheSpikesItGot()
		{
			byte[] expected;
			// This writer overload takes two extra flags and a rate. The test passes false and 1,
			// the same values it sets as TimeStampsOnly and DownSampleRate.
			string dir = Run( new string[] { "extract_spikes", "save_spike_data" },
				delegate( object s )
				{
					( (SaveSpikeDataSettings)s ).TimeStampsOnly = false;
					( (SaveSpikeDataSettings)s ).DownSampleRate = 1;
				},
				( f, data, first ) => data.GetType().GetMethod( "SaveAsciiToStream", new Type[] { typeof( FileStream ), typeof( bool ), typeof( bool ), typeof( int ) } )
					.Invoke( data, new object[] { f, first, false, 1 } ), out expected );
			AssertFile( dir, "Save spike data1.csv", expected );
		}

		[Test]
		public void SaveFpdData_FileHoldsTheDurationsItGot()
		{
			byte[] expected;
			string dir = Run( new string[] { "extract_spikes", "compute_fpd_measures", "save_fpd_data" },
				delegate( object s )
				{
					// Two FPD file types are enabled, so the node writes an FPD file and a
					// FirstPeak file. The FirstPeak file is only checked for its heading and then
					// deleted.
					FPDStorageFileTypes types = new FPDStorageFileTypes();
					types.FPDAve = true;
					types.FirstPeakAve = true;
					( (SaveFPDDataSettings)s ).EnabledFileTypes = types;
				},
				delegate( FileStream f, object data, bool first )
				{
					TypeFPDData fpd = (TypeFPDData)data;
					fpd.SaveAsciiToStream( f, first, "Field Potential Duration (ms)", fpd.Data.FpdAverage_ms, fpd.Data.FpdSD_ms, fpd.Data.FpdCV_ms, fpd.Data.FpdSTV_ms );
				}, out expected );
			string peaks = Path.Combine( dir, "s.modat+analysis1+Save FPD measures1+FirstPeak.csv" );
			StringAssert.Contains( "First Peak Amplitude (uV)", File.ReadAllText( peaks ) );	// it holds FirstPeakAverage_uV
			// Removing it leaves one CSV, as AssertFile requires.
			File.Delete( peaks );
			AssertFile( dir, "Save FPD measures1+FPD.csv", expected );
		}
	}
}
