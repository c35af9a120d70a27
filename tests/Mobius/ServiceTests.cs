/*
 * A single test opens a WCF channel over NetTcpBinding to localhost, using the port held in
 * MainWindow's private static portNum. It then calls each IMobiusService operation and checks the
 * effect on the running program. The test runs in three sections: acquisition settings on a
 * med64r2 acquire node, transport on a replay chain, and workflow saving and window focus. The
 * finally block aborts both the channel and the factory, whatever the outcome.
 */
using System;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using NUnit.Framework;
using ZenbeLor.Mobius.Application;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.NoStimAcquireMed64R2Data;
using ZenbeLor.Mobius.Services;

namespace ZenbeLor.Tests.Mobius
{
	/// <summary>
	/// A remote-control client on this machine: it reaches the running program through IMobiusService
	/// on the net.tcp port the program opened at start.
	/// </summary>
	[TestFixture]
	public class ServiceTests
	{
		[Test]
		public void Service_EachOperationReachesTheRunningProgram()
		{
			Assert.IsTrue( ProgramHarness.Window.Visible );
			// The private static field is read by reflection. GetPortNumber must return the same
			// value.
			int port = (int)typeof( MainWindow ).GetField( "portNum", BindingFlags.NonPublic | BindingFlags.Static ).GetValue( null );
			ChannelFactory<IMobiusService> factory = new ChannelFactory<IMobiusService>( new NetTcpBinding(), "net.tcp://localhost:" + port + "/MainWindow" );
			IMobiusService service = factory.CreateChannel();
			try
			{
				Assert.AreEqual( port, service.GetPortNumber() );
				Assert.AreEqual( -1, service.GetHead() );	// no head given on the command line

				// Acquisition settings reach the amplifier node.
				ProgramHarness.Chain( "acquire_med64r2_data" );
				NoStimAcquireMed64R2DataNode acquire = (NoStimAcquireMed64R2DataNode)ProgramHarness.Node( 0 );
				service.SetNumTraces( 3 );
				// Only the minutes and seconds reach the assertions. The first argument, 0, is not
				// checked.
				service.SetTraceDuration( 0, 1, 2.5 );
				service.SetTraceInterval( 1, 2, 3.5 );
				service.SetEnableStorage( false );
				service.SetHeadSwitchDelay( 150 );
				service.AcquireNextTrace( 1 );
				Assert.AreEqual( 3, acquire.settings.NumTraces );
				// NUnit compares the two arrays element by element, so one assertion covers both
				// fields.
				Assert.AreEqual( new object[] { 1, 2.5 }, new object[] { acquire.settings.DurationMinutes, acquire.settings.DurationSeconds } );
				Assert.AreEqual( new object[] { 1, 2, 3.5 }, new object[] { acquire.settings.IntervalEveryHours, acquire.settings.IntervalEveryMinutes, acquire.settings.IntervalEverySeconds } );
				Assert.IsFalse( acquire.settings.EnableStorageAcquireNode );
				Assert.AreEqual( 150, DisplayAids.Get( acquire, "headSwitchDelay" ) );
				Assert.AreEqual( 1, DisplayAids.Get( acquire, "head" ) );
				// AcquireNextTrace(1) set head to 1. Calibrate(0) must then move it to 0.
				service.Calibrate( 0 );
				Assert.AreEqual( 0, DisplayAids.Get( acquire, "head" ) );

				// Transport: Play steps replay forward one block, Pause and Stop follow; Record sets the record flag.
				string path = RawDataFiles.Write( Path.Combine( DisplayAids.NewDir(), "t.modat" ), 1, 4, 500, 1000, ( t, c, i ) => 0 );
				ProgramHarness.Chain( "replay_data" );
				ProgramHarness.OnUi( delegate { RawDataFiles.Open( 0, path ); } );
				int blocks = 0;
				ProgramHarness.Node( 0 ).PacketReady += delegate { blocks++; };
				service.Play();
				DisplayAids.WaitFor( MainLogic.ExecutionState.Paused );
				// Play advances exactly one block, and so exactly one PacketReady, before the
				// state reaches Paused.
				Assert.AreEqual( 1, blocks );
				// Play leaves output off. Record below must turn it on.
				Assert.IsFalse( ProgramHarness.Logic.Protocol.settings.OutputEnabled );
				service.Stop();
				DisplayAids.WaitFor( MainLogic.ExecutionState.Stopped );
				service.Record();
				DisplayAids.WaitFor( MainLogic.ExecutionState.Paused );
				Assert.IsTrue( ProgramHarness.Logic.Protocol.settings.OutputEnabled );
				service.Stop();
				DisplayAids.WaitFor( MainLogic.ExecutionState.Stopped );
				// Record left output enabled, so the check box is cleared on the UI thread.
				ProgramHarness.OnUi( delegate { ( (System.Windows.Forms.CheckBox)DisplayAids.Get( ProgramHarness.Window, "enableOutputCheckBox" ) ).Checked = false; } );

				// SaveChanges saves the workflow in place; SwitchToThisWindow brings the window forward.
				string workflow = Path.Combine( DisplayAids.NewDir(), "w.moflo" );
				// Points the window at a path in a new directory, so the later File.Exists check
				// can only pass if SaveChanges wrote the file.
				ProgramHarness.OnUi( delegate { DisplayAids.Set( ProgramHarness.Window, "currentProtocolFilename", workflow ); } );
				service.SaveChanges();
				Assert.IsTrue( File.Exists( workflow ) );
				// Only checks that the call returns without a fault.
				service.SwitchToThisWindow();
			}
			finally
			{
				( (IClientChannel)service ).Abort();
				factory.Abort();
			}
		}
	}
}
