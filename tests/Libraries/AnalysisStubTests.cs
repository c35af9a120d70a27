using System;
using NUnit.Framework;
using NationalInstruments.Analysis.Dsp.Filters;
using NationalInstruments.Analysis.Math;

namespace ZenbeLor.Tests.Libraries
{
	[TestFixture]
	public class AnalysisStubTests
	{
		const double Fs = 20000.0;

		static double[] Sine( double freq, int n )
		{
			double[] x = new double[n];
			for( int i = 0; i < n; i++ )
				x[i] = Math.Sin( 2 * Math.PI * freq * i / Fs );
			return x;
		}

		// Sine amplitude from the RMS of the second half, after the filter has settled.
		static double Amplitude( double[] y )
		{
			double sum = 0;
			for( int i = y.Length / 2; i < y.Length; i++ )
				sum += y[i] * y[i];
			return Math.Sqrt( 2 * sum / ( y.Length - y.Length / 2 ) );
		}

		[Test]
		public void BesselLowpass_KeepsPassBandAttenuatesStopBand()
		{
			foreach( int order in new int[] { 2, 9, 20 } )
			{
				Assert.AreEqual( 1.0, Amplitude( new BesselLowpassFilter( order, Fs, 1000 ).FilterData( Sine( 50, 8000 ) ) ), 0.01, "order " + order );
				Assert.AreEqual( Math.Sqrt( 0.5 ), Amplitude( new BesselLowpassFilter( order, Fs, 1000 ).FilterData( Sine( 1000, 8000 ) ) ), 0.01, "order " + order );
				Assert.Less( Amplitude( new BesselLowpassFilter( order, Fs, 1000 ).FilterData( Sine( 8000, 8000 ) ) ), 0.05, "order " + order );
			}
		}

		[Test]
		public void BesselHighpass_KeepsPassBandAttenuatesStopBand()
		{
			foreach( int order in new int[] { 2, 9 } )
			{
				Assert.AreEqual( 1.0, Amplitude( new BesselHighpassFilter( order, Fs, 300 ).FilterData( Sine( 5000, 8000 ) ) ), 0.01, "order " + order );
				Assert.Less( Amplitude( new BesselHighpassFilter( order, Fs, 300 ).FilterData( Sine( 10, 8000 ) ) ), 0.01, "order " + order );
			}
		}

		static double[] Part( double[] x, int start, int n )
		{
			double[] part = new double[n];
			Array.Copy( x, start, part, 0, n );
			return part;
		}

		[Test]
		public void BesselFilter_CarriesStateUntilReset()
		{
			double[] x = Sine( 700, 400 );
			double[] whole = new BesselLowpassFilter( 9, Fs, 2000 ).FilterData( x );
			double[] fresh = new BesselLowpassFilter( 9, Fs, 2000 ).FilterData( Part( x, 200, 200 ) );
			BesselLowpassFilter filter = new BesselLowpassFilter( 9, Fs, 2000 );
			double[] first = filter.FilterData( Part( x, 0, 200 ) );
			double[] second = filter.FilterData( Part( x, 200, 200 ) );
			filter.Reset();
			double[] afterReset = filter.FilterData( Part( x, 200, 200 ) );
			for( int i = 0; i < 200; i++ )
			{
				Assert.AreEqual( whole[i], first[i], 1e-12 );
				Assert.AreEqual( whole[200 + i], second[i], 1e-12 );
				Assert.AreEqual( fresh[i], afterReset[i], 1e-12 );
			}
			Assert.Greater( Math.Abs( second[0] - afterReset[0] ), 0.01 );
		}

		[Test]
		public void LinearFit_FindsKnownLine()
		{
			double[] x = { 0, 1, 2, 3, 4, 5 };
			double[] y = new double[x.Length];
			for( int i = 0; i < x.Length; i++ )
				y[i] = 2.5 * x[i] - 1.0;
			double slope, intercept, residue;
			CurveFit.LinearFit( x, y, FitMethod.LeastSquare, out slope, out intercept, out residue );
			Assert.AreEqual( 2.5, slope, 1e-12 );
			Assert.AreEqual( -1.0, intercept, 1e-12 );
			Assert.AreEqual( 0.0, residue, 1e-20 );
		}
	}
}
