using System.Threading;
using NUnit.Framework;
using AmadeusAmplifier;

namespace ZenbeLor.Tests.Libraries
{
	[TestFixture]
	public class AmplifierTests
	{
		[Test]
		public void Acquisition_LoopsBackTheStimulusAsTheR2NodeDrivesIt()
		{
			double[,] m1 = null, m2 = null;
			AutoResetEvent blockArrived = new AutoResetEvent( false );
			API.AssignCallback( delegate( double[,] a, double[,] b ) { m1 = a; m2 = b; blockArrived.Set(); } );

			API.TecellaFinalize();
			Assert.IsTrue( API.TecellaInitialize() );
			Assert.AreEqual( "Amadeus", API.TecellaAmpFeatures() );
			Assert.IsTrue( API.TecellaFinalizeUsingFile( "amp_config" ) );

			Assert.IsTrue( API.TecellaInitializeUsingFile( "amp_config" ) );
			API.AcquireWithCallbackSetup();
			API.TecellaGainChangeCompensations();
			API.SetHighCutFilter( 5000 );
			API.SetLowCutFilter( 1 );
			API.SetGain( 20 );
			Assert.AreEqual( 0.25, API.GetMaxInputVoltageRange(), 1e-12 );
			API.SetStimulationSourceAndHolding( 1 );
			// a 1 ms +0.1 / 1 ms -0.1 pulse, played twice, on electrode 5; stimulator 1 off
			API.SetStimulus( 0, 1, 2, 2, new double[] { 1, 1 }, new double[] { 0.1, -0.1 }, 5 );
			API.SetStimulus( 1, 1, 1, 1, new double[] { 1 }, new double[] { 0 }, 40 );
			API.TurnStimulatorOff( 1 );

			API.StartAcquisition();
			bool received = blockArrived.WaitOne( 5000 );
			API.StopAcquisition();
			API.TurnStimulatorsOff();
			Assert.IsTrue( API.TecellaFinalizeUsingFile( "amp_config" ) );

			Assert.IsTrue( received );
			Assert.AreEqual( new int[] { 32, 10000 }, new int[] { m1.GetLength( 0 ), m1.GetLength( 1 ) } );
			Assert.AreEqual( new int[] { 32, 10000 }, new int[] { m2.GetLength( 0 ), m2.GetLength( 1 ) } );
			Assert.AreEqual( 0.1, m1[5, 0] );     // 20 samples per ms at 20 kHz
			Assert.AreEqual( -0.1, m1[5, 20] );
			Assert.AreEqual( 0.1, m1[5, 59] );    // second play
			Assert.AreEqual( 0.0, m1[5, 80] );    // after the plays: hold level 0
			Assert.AreEqual( 0.0, m1[4, 0] );
			Assert.AreEqual( 0.0, m2[8, 0] );     // electrode 40: its stimulator is off
		}
	}
}
