/*
 * Tests the math helpers: range and infinity checks, segment validation, building a repeated
 * step-and-ramp waveform sampled at a given rate, conversion between ms and sample index, and
 * trapezoidal integration. Most helpers report failure by returning a non-null value and succeed
 * by returning null with the result in an out parameter.
 */
using System;
using NUnit.Framework;
using ZenbeLor.Tools.Math;

namespace ZenbeLor.Tests.Libraries
{
	[TestFixture]
	public class MathTests
	{
		[Test]
		public void Comparisons_AsWaveSegmentUsesThem()
		{
			// Zero counts as positive here, so the lower bound is inclusive.
			Assert.IsTrue( Comparisons.IsPositiveNonInf( 0 ) );
			Assert.IsFalse( Comparisons.IsPositiveNonInf( double.PositiveInfinity ) );
			Assert.IsTrue( Comparisons.IsInfOrNaN( double.NaN ) );
			// Both bounds are inclusive: 3.0 lies at the upper bound and passes, while 2.5 fails
			// only because it is not a whole number.
			Assert.IsTrue( Comparisons.IsIntegerInRange( 3.0, 1, 3 ) );
			Assert.IsFalse( Comparisons.IsIntegerInRange( 2.5, 1, 3 ) );
			Assert.IsTrue( Comparisons.IsInRange( 2.5, 1, 3 ) );
		}

		[Test]
		public void WaveSegment_RejectsInvalidDuration()
		{
			WaveSegment ws;
			// Assert.Throws matches the exact type, so a negative duration must raise a plain
			// Exception and not a subclass.
			Assert.Throws<Exception>( delegate { WaveSegment.Create( WaveSegment.SegmentType.Step, -1, 1, 0, out ws ); } );
		}

		[Test]
		public void CreateWave_BuildsStepsAndRampsBetweenMargins()
		{
			WaveSegment step, ramp;
			WaveSegment.Create( WaveSegment.SegmentType.Step, 2, 5, 1, out step );
			WaveSegment.Create( WaveSegment.SegmentType.Ramp, 4, 1, 0, out ramp );
			WaveParams wp;
			// 1 kHz: 1 sample per ms; two repetitions, each 2 ms at 5 (then 6) and a 4 ms ramp to 1.
			WaveParams.Create( 2, -1, 10, 1, new WaveSegment[] { step, ramp }, 1000, out wp );
			// One 1 ms margin, then two repetitions of 2 + 4 ms, then a closing 1 ms margin: 1 +
			// 12 + 1 = 14 ms, which at 1 kHz is also 14 samples.
			Assert.AreEqual( 14, wp.Duration_ms );

			double[] wave;
			Assert.IsNull( wp.GetContinuousWaveform( out wave ) );
			Assert.AreEqual( 14, wave.Length );
			Assert.AreEqual( 10, wave[0] );                 // margin at the baseline
			Assert.AreEqual( 15, wave[1] );                 // first step: baseline + 5
			Assert.AreEqual( 11, wave[6] );                 // ramp end: baseline + 1
			Assert.AreEqual( 16, wave[7] );                 // second repetition adds the step size
			Assert.AreEqual( 10, wave[13] );                // closing margin
		}

		[Test]
		public void CreateWave_FirstRampStartsAtTheBaseline()
		{
			WaveSegment ramp;
			WaveSegment.Create( WaveSegment.SegmentType.Ramp, 4, 4, 0, out ramp );
			WaveParams wp;
			WaveParams.Create( 1, -1, 10, 0, new WaveSegment[] { ramp }, 1000, out wp );
			double[] wave;
			Assert.IsNull( wp.GetContinuousWaveform( out wave ) );
			Assert.AreEqual( 10, wave[0] );                 // ramp from the baseline, not from twice it
		}

		[Test]
		public void Sampling_ConvertsBetweenTimeAndIndex()
		{
			// Times are in ms: 77.12 ms at 3333.33 Hz is 77.12 × 3.33333 ≈ 257.07 samples, giving
			// index 257.
			Assert.AreEqual( 257u, Sampling.TimeToIndex( 77.12, 3333.33 ) );
			Assert.AreEqual( 33.0, Sampling.IndexToTime( 33, 1000 ) );
			// A zero sampling rate has no index to give, so the call throws.
			Assert.Throws<Exception>( delegate { Sampling.TimeToIndex( 1, 0 ); } );
		}

		[Test]
		public void TrapezoidalRule_IntegratesBetweenIndices()
		{
			double integral;
			// With a spacing of 1 over indices 0 to 2: (0+2)/2 + (2+4)/2 = 1 + 3 = 4, and the null
			// return marks success.
			Assert.IsNull( Integration.TrapezoidalRule( new double[] { 0, 2, 4 }, 0, 2, 1, out integral ) );
			Assert.AreEqual( 4.0, integral );
			// Equal start and end indices return an error message and set the integral to NaN.
			Assert.IsNotNull( Integration.TrapezoidalRule( new double[] { 0, 2, 4 }, 2, 2, 1, out integral ) );
			Assert.IsNaN( integral );
		}
	}
}
