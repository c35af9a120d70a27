using System;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Tools.Math
{
	/// <summary>
	/// A collection of utilities for creating waveforms
	/// </summary>
	public class WaveGeneration
	{
		#region Public Members

		/// <summary>
		/// Method to create a double array of zeros.  This should be the initial stage
		/// at which the wave is created.
		/// </summary>
		/// <param name="duration_ms">
		/// Duration of wave in milliseconds
		/// </param>
		/// <param name="samplingFreq_Hz">
		/// Sampling frequency in Hz
		/// </param>
		/// <param name="wave">
		/// The resultant array of doubles.  On exit, contains the waveform.  This is
		/// filled with zeros.
		/// </param>
		/// <returns>
		/// Null if successful, else an error message
		/// </returns>
		public static string CreateZeroArray( double duration_ms, double samplingFreq_Hz,
						out double[] wave )
		{
			wave = null;

			// validate the input parameters
			if( duration_ms <= 0.0 )
			{
				return "duration_ms = " + duration_ms + " out of range";
			}
			if( samplingFreq_Hz <= 0.0 )
			{
				return "samplingFreq_Hz = " + samplingFreq_Hz + " out of range";
			}

			// Create a double array of zeros.
			double samplesPerMs = samplingFreq_Hz / 1000.0;
			uint waveDuration_pts = (uint) System.Math.Ceiling( samplesPerMs * duration_ms );
			if( waveDuration_pts == 0 )
				return "waveDuration_pts is zero";
			wave = new double[ waveDuration_pts ];
			return null;
		}

		/// <summary>
		/// Method to create a bool array of falses.  This should be the initial stage
		/// at which the wave is created.
		/// </summary>
		/// <param name="duration_ms">
		/// Duration of wave in milliseconds
		/// </param>
		/// <param name="samplingFreq_Hz">
		/// Sampling frequency in Hz
		/// </param>
		/// <param name="wave">
		/// The resultant array of bools.  On exit, contains the waveform.  This is
		/// filled with false's.
		/// </param>
		/// <returns>
		/// Null if successful, else an error message
		/// </returns>
		public static string CreateFalseArray( double duration_ms, double samplingFreq_Hz,
						out bool[] wave )
		{
			wave = null;

			// validate the input parameters
			if( duration_ms <= 0.0 )
			{
				return "duration_ms = " + duration_ms + " out of range";
			}
			if( samplingFreq_Hz <= 0.0 )
			{
				return "samplingFreq_Hz = " + samplingFreq_Hz + " out of range";
			}

			// Create a bool array of falses.
			double samplesPerMs = samplingFreq_Hz / 1000.0;
			uint waveDuration_pts = (uint) System.Math.Ceiling( samplesPerMs * duration_ms );
			if( waveDuration_pts == 0 )
				return "waveDuration_pts is zero";
			wave = new bool[ waveDuration_pts ];
			if( wave == null ) return "wave is null";
			return null;
		}
		
		/// <summary>
		/// Method to place a segment into a double array.  
		/// </summary>
		/// <param name="wave">
		/// The array of doubles in which to insert the segment.  The segment is
		/// inserted in the position determined by the segmentStart and
		/// sampling frequency.
		/// </param>
		/// <param name="segType">
		/// The type of segment to insert (step, ramp, etc.)
		/// </param>
		/// <param name="startValue">
		/// The initial level of the segment.  The start level is typically determined
		/// by the previously inserted element.
		/// </param>
		/// <param name="endValue">
		/// The ending level of the segment
		/// </param>
		/// <param name="segmentStart_ms">
		/// The position in the sample array to insert the first element of the
		/// segment.  This is in milliseconds, referenced to zero.
		/// <para>
		/// Upon exit, this is set to the start of the next segment.  If the requested
		/// segment range extends beyond the end of the waveform, 
		/// this value is not updated.
		/// </para>
		/// </param>
		/// <param name="segmentDuration_ms">
		/// The duration of the segment in milliseconds
		/// </param>
		/// <param name="samplingFreq_Hz">
		/// The sampling frequency in Hertz
		/// </param>
		/// <returns>
		/// Null if successful, else an error message
		/// </returns>
		public static string InsertSegment( ref double[] wave,
					WaveSegment.SegmentType segType,
					double startValue, double endValue,
					ref double segmentStart_ms, double segmentDuration_ms,
					double samplingFreq_Hz )
		{
			if( wave == null ) return "wave is null";
			if( segmentStart_ms < 0.0 ) return "segmentStart_ms < 0";
			if( segmentDuration_ms <= 0.0 ) return "segmentDuration_ms <= 0";
			if( samplingFreq_Hz <= 0.0 ) return "samplingFreq_Hz <= 0";

			long waveDuration_pts = wave.Length;

			// I arbitrarily chose to compute some conversion constants.
			double samplesPerMs = samplingFreq_Hz / 1000.0;
			long segStart_Idx = (long) System.Math.Floor( segmentStart_ms * samplesPerMs );
			long segStop_Idx = (long) System.Math.Floor( ( segmentStart_ms +
						segmentDuration_ms ) * samplesPerMs ) - 1;
			if( segStop_Idx < 0 ) segStop_Idx = 0;
			long segment_length = segStop_Idx - segStart_Idx;

			// Check for end of segment beyond end of waveform
			if( segStop_Idx > waveDuration_pts )
				return "inserted segment exceeds length of wave";
			
			// Compute the sample number of the next segment element.  Compute its actual
			// time in milliseconds from zero.  Compute the sample value.
			long nextSegmentStart_Idx = segStop_Idx + 1;
			double timeStep_ms = 1 / samplesPerMs;
			double nextSegmentStart_ms = nextSegmentStart_Idx * timeStep_ms;
			long nextSegStart_Idx = (long) System.Math.Floor( nextSegmentStart_ms * samplesPerMs);

			// Finally set the output parameters.
			segmentStart_ms = nextSegmentStart_ms;

			// insert the segment
			long i, k;
			double v, yf, yi;
			v = startValue;
			yf = endValue;
			i = 0;
			for( k = segStart_Idx; k < segStop_Idx; k++ )
			{
				i = k - segStart_Idx;
				switch( segType )
				{
				case WaveSegment.SegmentType.Ramp:
					wave[ k ] = YValueFromSlope( (int) i, yf, v, segStop_Idx, segStart_Idx );
					break;
				default:
					wave[ k ] = endValue;
					break;
				}
			}
			for( k = segStop_Idx; k < wave.Length; k++ )
				wave[ k ] = endValue;

			if( wave == null ) return "wave is null";
			return null;
		}
		
		/// <summary>
		/// Method to insert high (true) regions into a region into a bool array.  
		/// </summary>
		/// <param name="wave">
		/// The array of bools in which to insert the segment.  The segment is
		/// inserted in the position determined by the segmentStart and
		/// sampling frequency.
		/// </param>
		/// <param name="segmentStart_ms">
		/// The position in the sample array to insert the first element of the
		/// segment.  This is in milliseconds, referenced to zero.
		/// <para>
		/// Upon exit, this is set to the start of the next segment.  If the requested
		/// segment range extends beyond the end of the waveform, 
		/// this value is not updated.
		/// </para>
		/// </param>
		/// <param name="segmentDuration_ms">
		/// The duration of the segment in milliseconds
		/// </param>
		/// <param name="samplingFreq_Hz">
		/// The sampling frequency in Hertz
		/// </param>
		/// <param name="safeMargin_ms">
		/// The region in ms at the start and end of the segment which is to be false.
		/// </param>
		/// <returns>
		/// Null if successful, else an error message
		/// </returns>
		public static string InsertSafeZoneSegment( ref bool[] wave,
					ref double segmentStart_ms, double segmentDuration_ms,
					double samplingFreq_Hz, double safeMargin_ms )
		{
			if( wave == null ) return "wave is null";
			if( segmentStart_ms < 0.0 ) return "segmentStart_ms < 0";
			if( segmentDuration_ms <= 0.0 ) return "segmentDuration_ms <= 0";
			if( samplingFreq_Hz <= 0.0 ) return "samplingFreq_Hz <= 0";

			long waveDuration_pts = wave.Length;

			// I arbitrarily chose to compute some conversion constants.
			double samplesPerMs = samplingFreq_Hz / 1000.0;
			long safeMargin_Idx = (long) System.Math.Floor( safeMargin_ms * samplesPerMs );
			long segStart_Idx = (long) System.Math.Floor( segmentStart_ms * samplesPerMs );
			long segStop_Idx = (long) System.Math.Floor( ( segmentStart_ms +
						segmentDuration_ms ) * samplesPerMs ) - 1;
			if( segStop_Idx < 0 ) segStop_Idx = 0;
			long segment_length = segStop_Idx - segStart_Idx;

			// Check for end of segment beyond end of waveform
			if( segStop_Idx > waveDuration_pts )
				return "inserted segment exceeds length of wave";
			
			// Compute the sample number of the next segment element.  Compute its actual
			// time in milliseconds from zero.  Compute the sample value.
			long nextSegmentStart_Idx = segStop_Idx + 1;
			double timeStep_ms = 1 / samplesPerMs;
			double nextSegmentStart_ms = nextSegmentStart_Idx * timeStep_ms;
			long nextSegStart_Idx = (long) System.Math.Floor( nextSegmentStart_ms * samplesPerMs);

			// Finally set the output parameters.
			segmentStart_ms = nextSegmentStart_ms;

			// insert the segment
			long k;
			for( k = segStart_Idx; k < segStop_Idx; k++ )
			{
				if( k - segStart_Idx > safeMargin_Idx && ( ( segStop_Idx - k ) > safeMargin_Idx ) )
					wave[ k ] = true;
				else
					wave[ k ] = false;
			}
			for( k = segStop_Idx; k < wave.Length; k++ )
				wave[ k ] = false;

			if( wave == null ) return "wave is null";
			return null;
		}
		
		/// <summary>
		/// Method to create a waveform object based on the parameters of a WaveParams structure
		/// </summary>
		/// <param name="waveParams">The waveform parameters</param>
		/// <param name="wave">
		/// The resultant array of doubles.  On exit, contains the waveform.
		/// </param>
		/// <returns>
		/// Null if successful, else an error message
		/// </returns>
		public static string CreateWave( WaveParams waveParams, out double[] wave )
		{
			wave = null;

			if( waveParams == null ) return "waveParams is null";

			// create a wave array and zero it
			string error = CreateZeroArray( waveParams.Duration_ms, waveParams.SamplingFreq_Hz,
									out wave );
			if( error != null ) return error;
			if( wave == null ) return "wave is null";

			// insert the initial margin if necessary at the baseline
			double segStart_ms = 0.0;
			if( waveParams.Margin_ms > 0.0 )
			{
				error = InsertSegment( ref wave, WaveSegment.SegmentType.Step,
											waveParams.Baseline, waveParams.Baseline,
											ref segStart_ms, waveParams.Margin_ms,
											waveParams.SamplingFreq_Hz );
				if( error != null ) return error;
			}
			
			// insert the waveform segments starting at the init baseline
			if( waveParams.NRepetitions == 0 ) return null;
			uint startIndex = 0, stopIndex = waveParams.NRepetitions - 1;
			if( waveParams.SelectedRepetition != -1 )
			{
				startIndex = (uint) waveParams.SelectedRepetition;
				stopIndex = (uint) startIndex;
			}

			double endValue;
			
			for( uint r = startIndex; r <= stopIndex; r++ )
			{
				endValue = 0.0;
				for( uint s = 0; s < waveParams.NSegments; s++ )
				{
					double offset = waveParams.Segments[ s ].StepSize * r;
					double end_value = waveParams.Segments[ s ].EndValue + offset;
					double dur = waveParams.Segments[ s ].Duration_ms;
					WaveSegment.SegmentType type = waveParams.Segments[ s ].Type;
					if( dur > 0 )
					{
						double start_value = 0;
						switch( type )
						{
						case WaveSegment.SegmentType.Step:
							start_value = end_value;
							break;
						case WaveSegment.SegmentType.Ramp:
						{
							start_value = endValue;
						}
						break;
						default:
							return "Invalid waveform segment type";
						}
						error = InsertSegment( ref wave, type,
								start_value + waveParams.Baseline, end_value + waveParams.Baseline,
										ref segStart_ms, dur, waveParams.SamplingFreq_Hz );
						if( error != null ) return error;
					}
					endValue = end_value;
				}
			}
			
			// insert the last margin if necessary
			if( waveParams.Margin_ms > 0.0 )
			{
				error = InsertSegment( ref wave, WaveSegment.SegmentType.Step,
											waveParams.Baseline, waveParams.Baseline,
											ref segStart_ms, waveParams.Margin_ms,
											waveParams.SamplingFreq_Hz );
				if( error != null ) return error;
			}
			return null;
		}
		
		/// <summary>
		/// Method to create a safe zone (region when not to stimulate) boolean array
		/// based on the parameters of a WaveParams structure
		/// </summary>
		/// <param name="waveParams">The waveform parameters</param>
		/// <param name="safeMargin_ms">The safe margin in ms</param>
		/// <param name="wave">
		/// The resultant array of bools.  On exit, contains the safe zone waveform.
		/// </param>
		/// <returns>
		/// Null if successful, else an error message
		/// </returns>
		public static string CreateSafeZoneWave( WaveParams waveParams, double safeMargin_ms, out bool[] wave )
		{
			wave = null;

			if( waveParams == null ) return "waveParams is null";

			// create a wave array and zero it
			string error = CreateFalseArray( waveParams.Duration_ms, waveParams.SamplingFreq_Hz,
									out wave );
			if( error != null ) return error;
			if( wave == null ) return "wave is null";

			// insert the initial margin as false
			double segStart_ms = 0.0;
			if( waveParams.Margin_ms > 0.0 )
			{
				error = InsertSafeZoneSegment( ref wave,
											ref segStart_ms, waveParams.Margin_ms,
											waveParams.SamplingFreq_Hz, safeMargin_ms );
				if( error != null ) return error;
			}
			
			// insert the waveform segments
			if( waveParams.NRepetitions == 0 ) return null;
			uint startIndex = 0, stopIndex = waveParams.NRepetitions - 1;
			if( waveParams.SelectedRepetition != -1 )
			{
				startIndex = (uint) waveParams.SelectedRepetition;
				stopIndex = (uint) startIndex;
			}
			
			for( uint r = startIndex; r <= stopIndex; r++ )
			{
				for( uint s = 0; s < waveParams.NSegments; s++ )
				{
					double dur = waveParams.Segments[ s ].Duration_ms;
					if( dur > 0 )
					{
						error = InsertSafeZoneSegment( ref wave,
											ref segStart_ms, dur, waveParams.SamplingFreq_Hz,
											safeMargin_ms );
						if( error != null ) return error;
					}
				}
			}
			
			// insert the last margin if necessary
			if( waveParams.Margin_ms > 0.0 )
			{
				error = InsertSafeZoneSegment( ref wave, ref segStart_ms, waveParams.Margin_ms,
											waveParams.SamplingFreq_Hz, safeMargin_ms );
				if( error != null ) return error;
			}

			if( wave == null ) return "wave is null";
			return null;
		}

		#endregion  // Public Members

		#region Private Members

		/// <summary>
		/// Method to compute the value at x of a line running from (xi, yi) to (xf, yf).
		/// x is counted from xi.
		/// </summary>
		private static double YValueFromSlope( int x, double yf, double yi, double xf, double xi )
		{
			double slope = ( xf - xi != 0.0 ) ? ( yf - yi ) / ( xf - xi ) : 0.0;
			return yi + x * slope;
		}

		#endregion  // Private Members

		#region NUnit Test Fixture
		[NUnit.Framework.TestFixture]
		/// <summary>
		/// Unit test suite.
		/// </summary>
		public class TestFixture
		{
			[NUnit.Framework.Test]
			public void Test_CreateWave()
			{
				WaveSegment[] segs = new WaveSegment[ 2 ];
				WaveSegment.Create( WaveSegment.SegmentType.Step, 50, 100, 0, out segs[ 0 ] );
				WaveSegment.Create( WaveSegment.SegmentType.Step, 50, -100, 0, out segs[ 1 ] );

				WaveParams wp;
				WaveParams.Create( 1, -1, -15, 20, segs, 1000, out wp );

				double[] wave;
				string error = CreateWave( wp, out wave );
				for( uint i = 0; i < wave.Length; i++ )
					Console.WriteLine( "[{0}] {1}", i, wave[i] );
			}
				
			[NUnit.Framework.Test]
			public void Test_InsertSegment_InsertTwoSuccessiveRamps()
			{
				double Fs = 1000;
				double durMs = 100;
				double[] wave;

				string error = CreateZeroArray( durMs, Fs, out wave );
				NUnit.Framework.Assert.IsNull( error );
				Console.WriteLine("Wave Length = " + wave.Length );
				double start_ms = 15;
				InsertSegment( ref wave, WaveSegment.SegmentType.Ramp,
								0, 10, ref start_ms, 20, Fs );
				InsertSegment( ref wave, WaveSegment.SegmentType.Ramp,
								5, 15, ref start_ms, 20, Fs );
				for( int i = 0; i < wave.Length; i++ )
					Console.WriteLine(i.ToString( "0###" ) + ": " + wave[i].ToString( "0#.##" ) + " " );
			}

			[NUnit.Framework.Test]
			public void Test_InsertSegment_InsertTwoSuccessiveSteps()
			{
				double Fs = 1000;
				double durMs = 100;
				double[] wave;
				string error = CreateZeroArray( durMs, Fs, out wave );
				NUnit.Framework.Assert.IsNull( error );
				double start_ms = 15;
				Console.WriteLine( "Wave Length = " + wave.Length );
				InsertSegment( ref wave, WaveSegment.SegmentType.Step, 0, 16,
									ref start_ms, 20, Fs );
				InsertSegment( ref wave, WaveSegment.SegmentType.Step, 0, 10,
									ref start_ms, 20, Fs );
				for( int i = 0; i < wave.Length; i++ )
					Console.WriteLine(i.ToString( "0###" ) + ": " + wave[i].ToString( "0#.##" ) + " " );
			}

			[NUnit.Framework.Test]
			public void Test_InsertSegment_InsertACWaveform()
			{
				double Fs = 1000;
				double durMs = 100;
				double[] wave;
				string error = CreateZeroArray( durMs, Fs, out wave );
				NUnit.Framework.Assert.IsNull( error );
				double start_ms = 0;
				Console.WriteLine( "Wave Length = " + wave.Length );
				for( int i = 0; i < 5; i++ )
				{
					InsertSegment( ref wave, WaveSegment.SegmentType.Step, 0, 7, ref start_ms, 5, Fs );
					InsertSegment( ref wave, WaveSegment.SegmentType.Step, 0, -7, ref start_ms, 5, Fs );
				}
				for( int i = 0; i < wave.Length; i++ )
					Console.WriteLine(i.ToString( "0###" ) + ": " + wave[i].ToString( "0#.##" ) + " " );
			}
		
		}
		#endregion  // NUnit Test Fixture
	}
	
	#region WaveSegment Class

	public class WaveSegment
	{
		/// <summary>
		/// Method to create a waveform element or segment with specified parameters
		/// </summary>
		/// <param name="type">The type of segment</param>
		/// <param name="duration_ms">
		/// The duration of the segment in milliseconds
		/// </param>
		/// <param name="endValue">
		/// The ending value of the segment
		/// </param>
		/// <param name="stepSize">
		/// The amount added to the end value for each successive repetition
		/// </param>
		/// <param name="ws">
		/// On exit, holds a populated waveform element.
		/// </param>
		public static void Create( SegmentType type, double duration_ms,
				double endValue, double stepSize, out WaveSegment ws )
		{
			if( !Comparisons.IsPositiveNonInf( duration_ms ) )
				throw PDebug.Ex( "WaveSegment", "Invalid duration value" );
			if( Comparisons.IsInfOrNaN( endValue ) )
				throw PDebug.Ex( "WaveSegment", "Invalid endValue value" );
			if( Comparisons.IsInfOrNaN( stepSize ) )
				throw PDebug.Ex( "WaveSegment", "Invalid stepSize value" );

			ws = new WaveSegment( type, duration_ms, endValue, stepSize );
		}

		public SegmentType Type { get { return type; } }
		public double Duration_ms { get { return this.duration_ms; } }
		public double EndValue { get { return this.endValue; } }
		public double StepSize { get { return this.stepSize; } }

		#region Private Members
		public enum SegmentType { Step, Ramp };
		
		private readonly SegmentType type;
		private readonly double duration_ms;
		private readonly double endValue;
		private readonly double stepSize;

		private WaveSegment( SegmentType type, double duration_ms,
			double endValue, double stepSize )
		{
			this.type = type;
			this.duration_ms = duration_ms;
			this.endValue = endValue;
			this.stepSize = stepSize;
		}
		#endregion Private Members
		#region NUnit Tests
		[NUnit.Framework.TestFixture]
		/// <summary>
		/// Unit test suite.
		/// </summary>
		public class TestFixture
		{
			[NUnit.Framework.TestAttribute]
			public void Create_AreEqual()
			{
				SegmentType type_in = SegmentType.Step;
				double duration_ms_in = 10;
				double endValue_in = 10;
				double stepSize_in = 1;

				WaveSegment ws;
				WaveSegment.Create( type_in, duration_ms_in, endValue_in, stepSize_in, out ws );

				NUnit.Framework.Assert.AreEqual( SegmentType.Step, ws.Type );
				NUnit.Framework.Assert.AreEqual( duration_ms_in, ws.duration_ms );
				NUnit.Framework.Assert.AreEqual( endValue_in, ws.endValue );
				NUnit.Framework.Assert.AreEqual( stepSize_in, ws.stepSize );
			}

			[NUnit.Framework.Test]
			[NUnit.Framework.ExpectedException( typeof( System.Exception ) )]
			public void Create_DurationNan()
			{
				SegmentType type_in = SegmentType.Step;
				double duration_ms_in = Double.NaN;
				double endValue_in = 10;
				double stepSize_in = 1;

				WaveSegment ws;
				WaveSegment.Create( type_in, duration_ms_in, endValue_in, stepSize_in, out ws );
			}

			[NUnit.Framework.Test]
			[NUnit.Framework.ExpectedException( typeof( System.Exception ) )]
			public void Create_EndValueNan()
			{
				SegmentType type_in = SegmentType.Step;
				double duration_ms_in = 10;
				double endValue_in = Double.NaN;
				double stepSize_in = 1;

				WaveSegment ws;
				WaveSegment.Create( type_in, duration_ms_in, endValue_in, stepSize_in, out ws );
			}

			[NUnit.Framework.Test]
			[NUnit.Framework.ExpectedException( typeof( System.Exception ) )]
			public void Create_StepSizeNan()
			{
				SegmentType type_in = SegmentType.Step;
				double duration_ms_in = 10;
				double endValue_in = 10;
				double stepSize_in = Double.NaN;

				WaveSegment ws;
				WaveSegment.Create( type_in, duration_ms_in, endValue_in, stepSize_in, out ws );
			}
		}
		#endregion NUnit Tests
	}	// end class WaveSegment
	#endregion  // WaveSegment Class

#region WaveParams Class
	/// <summary>
	/// A class which encapsulates parameters for a waveform
	/// </summary>
	public class WaveParams: System.ICloneable
	{
		/// <summary>
		/// A method to create an arbitrary waveform from a set of segments
		/// </summary>
		/// <param name="numRepetitions">The number of waveform repetitions</param>
		/// <param name="selectedRepetition">The single repetition to use, or -1 for all</param>
		/// <param name="baseline">The output baseline in ADU</param>
		/// <param name="margin_ms">The leading and trailing margins in ms</param>
		/// <param name="segments">The waveform segments</param>
		/// <param name="samplingFreq_Hz">The waveform sampling frequency</param>
		/// <param name="wp">The resultant waveform</param>
		public static void Create( uint numRepetitions, int selectedRepetition,
							double baseline, double margin_ms, WaveSegment[] segments, 
										double samplingFreq_Hz, out WaveParams wp)
		{
			wp = new WaveParams();
			wp.numRepetitions = ( numRepetitions < 1 ) ? 1 : numRepetitions;
			wp.baseline = baseline;
			wp.margin_ms = margin_ms;
			wp.segments = segments;
			wp.samplingFreq_Hz = samplingFreq_Hz;

			if( selectedRepetition < 0 )
				wp.selectedRepetition = -1;
			else
			if( selectedRepetition > ( wp.numRepetitions - 1 ) )
				wp.selectedRepetition = (int) wp.numRepetitions - 1;
			else
				wp.selectedRepetition = selectedRepetition;

			if( wp.segments == null )
				PDebug.Ex( "WaveParams", "segments is null" );
			double duration_ms = 0;
			for( uint i = 0; i < wp.segments.Length; i++ )
			{
				if( wp.segments[ i ] == null )
					PDebug.Ex( "WaveParams", string.Format( "segments[{0}] is null", i ) );
				duration_ms += wp.segments[ i ].Duration_ms;
			}
			if( wp.selectedRepetition == -1 )
				duration_ms *= wp.numRepetitions;
			duration_ms += 2.0 * wp.margin_ms;
			wp.duration_ms = duration_ms;
			wp.type = WaveType.Arbitrary;
		}
		
		/// <summary>
		/// A property which holds the waveform segments
		/// </summary>
		public WaveSegment[] Segments { get { return ( this.segments == null ) ? new WaveSegment[0] : (WaveSegment[]) this.segments.Clone(); } }
		
		/// <summary>
		/// The duration of the waveform in milliseconds
		/// </summary>
		public double Duration_ms { get { return this.duration_ms; } }
		
		/// <summary>
		/// The measured baseline in ADUs
		/// </summary>
		public double Baseline
			{ get { return this.baseline; } set { this.baseline = value; } }

		/// <summary>
		/// The leading and trailing margin in milliseconds
		/// </summary>
		public double Margin_ms { get { return this.margin_ms; } }

		/// <summary>
		/// The number of times to loop the waveform
		/// </summary>
		public uint NRepetitions { get { return this.numRepetitions; } }

		/// <summary>
		/// The number of segments of the waveform
		/// </summary>
		public uint NSegments { get { return ( this.segments == null ) ? 0u : (uint) this.segments.Length; } }

		/// <summary>
		/// The sampling frequency in Hz
		/// </summary>
		public double SamplingFreq_Hz { get { return this.samplingFreq_Hz; } }

		/// <summary>
		/// A property which indicates the type of waveform
		/// </summary>
		public WaveType Type { get { return this.type; } }

		/// <summary>
		/// The value of the repetition to use, if only a single repetition is to
		/// insert into the waveform.  If SelectedRepetition is -1 then all repetitions are
		/// included, else only the specified repetition is include in the waveform.
		/// </summary>
		public int SelectedRepetition { get { return this.selectedRepetition; } }

		public object Clone()
		{
			WaveParams wp = new WaveParams();
			wp.segments = ( this.segments == null ) ? null : (WaveSegment[]) this.segments.Clone();
			wp.numRepetitions = this.numRepetitions;
			wp.samplingFreq_Hz = this.samplingFreq_Hz;
			wp.baseline = this.baseline;
			wp.margin_ms = this.margin_ms;
			wp.duration_ms = this.duration_ms;
			wp.type = this.type;
			wp.selectedRepetition = this.selectedRepetition;
			return wp;
		}
		
		/// <summary>
		/// Arbitrary, changeable wave structure.
		/// </summary>
		/// <param name="duration_ms">
		/// The duration of the waveform in milliseconds
		/// </param>
		/// <param name="samplingFreq_Hz">
		/// The waveform sampling frequency
		/// </param>
		/// <param name="wp">
		/// The resultant waveform
		/// </param>
		public static void CreateEmpty( double duration_ms, double samplingFreq_Hz, out WaveParams wp )
		{
			wp = new WaveParams();
			wp.segments = null;
			wp.duration_ms = duration_ms;
			wp.samplingFreq_Hz = samplingFreq_Hz;
			wp.numRepetitions = 0;
			wp.baseline = Double.NaN;
			wp.margin_ms = Double.NaN;
			wp.type = WaveType.Empty;
		}

		/// <summary>
		/// Method to create the waveform described by these parameters
		/// </summary>
		/// <param name="waveform">On exit, holds the waveform</param>
		/// <returns>
		/// Null if successful, else an error message
		/// </returns>
		public string GetContinuousWaveform( out double[] waveform )
		{
			string error = WaveGeneration.CreateWave( this, out waveform );
			return error;
		}

		# region "Constructors" - Specific Waveform Types

		/// <summary>
		/// Create a WaveParams for a bipolar square wave
		/// </summary>
		/// <param name="numRepetitions">The number of waveform repetitions</param>
		/// <param name="baseline">The output baseline in ADU</param>
		/// <param name="margin_ms">The leading and trailing margins in ms</param>
		/// <param name="amplitude">The peak amplitude of the square wave</param>
		/// <param name="period_ms">The period of the square wave in ms</param>
		/// <param name="samplingFreq_Hz">The waveform sampling frequency</param>
		/// <param name="wp">The resultant waveform</param>
		public static void CreateBipolarSquare( uint numRepetitions, double baseline, double margin_ms,
					double amplitude, double period_ms, double samplingFreq_Hz, out WaveParams wp )
		{
			wp = new WaveParams();
			wp.numRepetitions = ( numRepetitions < 1 ) ? 1 : numRepetitions;
			wp.baseline = baseline;
			wp.margin_ms = margin_ms;
			wp.samplingFreq_Hz = samplingFreq_Hz;
			WaveSegment[] segs = new WaveSegment[ 2 ];
			WaveSegment.Create( WaveSegment.SegmentType.Step, period_ms / 2, amplitude, 0, out segs[ 0 ] );
			WaveSegment.Create( WaveSegment.SegmentType.Step, period_ms / 2, -amplitude, 0, out segs[ 1 ] );
			wp.segments = segs;

			if( wp.segments == null )
				PDebug.Ex( "WaveParams", "segments is null" );
			double duration_ms = 0;
			for( uint i = 0; i < wp.segments.Length; i++ )
			{
				if( wp.segments[ i ] == null )
					PDebug.Ex( "WaveParams", string.Format( "segments[{0}] is null", i ) );
				duration_ms += wp.segments[ i ].Duration_ms;
			}
			duration_ms *= wp.numRepetitions;
			duration_ms += 2.0 * wp.margin_ms;
			wp.duration_ms = duration_ms;
			wp.type = WaveType.Square;
		}

		/// <summary>
		/// Create a WaveParams for a single square pulse
		/// </summary>
		/// <param name="numRepetitions">The number of waveform repetitions</param>
		/// <param name="baseline">The output baseline in ADU</param>
		/// <param name="margin_ms">The leading and trailing margins in ms</param>
		/// <param name="amplitude">The peak amplitude of the square pulse</param>
		/// <param name="period_ms">Twice the duration of the pulse in ms</param>
		/// <param name="samplingFreq_Hz">The waveform sampling frequency</param>
		/// <param name="wp">The resultant waveform</param>
		public static void CreateSingleSquare( uint numRepetitions, double baseline, double margin_ms,
					double amplitude, double period_ms, double samplingFreq_Hz, out WaveParams wp )
		{
			wp = new WaveParams();
			wp.numRepetitions = ( numRepetitions < 1 ) ? 1 : numRepetitions;
			wp.baseline = baseline;
			wp.margin_ms = margin_ms;
			wp.samplingFreq_Hz = samplingFreq_Hz;
			WaveSegment[] segs = new WaveSegment[ 1 ];
			WaveSegment.Create( WaveSegment.SegmentType.Step, period_ms / 2, amplitude, 0, out segs[ 0 ] );
			wp.segments = segs;

			if( wp.segments == null )
				PDebug.Ex( "WaveParams", "segments is null" );
			double duration_ms = 0;
			for( uint i = 0; i < wp.segments.Length; i++ )
			{
				if( wp.segments[ i ] == null )
					PDebug.Ex( "WaveParams", string.Format( "segments[{0}] is null", i ) );
				duration_ms += wp.segments[ i ].Duration_ms;
			}
			duration_ms *= wp.numRepetitions;
			duration_ms += 2.0 * wp.margin_ms;
			wp.duration_ms = duration_ms;
			wp.type = WaveType.SingleSquare;
		}

		/// <summary>
		/// Create a WaveParams for a bipolar trapezoid of ramps and plateaus
		/// </summary>
		/// <param name="numRepetitions">The number of waveform repetitions</param>
		/// <param name="baseline">The output baseline in ADU</param>
		/// <param name="margin_ms">The leading and trailing margins in ms</param>
		/// <param name="amplitude">The peak amplitude of the waveform</param>
		/// <param name="period_ms">The period of the waveform in ms</param>
		/// <param name="samplingFreq_Hz">The waveform sampling frequency</param>
		/// <param name="wp">The resultant waveform</param>
		public static void CreateBipolarRamps( uint numRepetitions, double baseline, double margin_ms,
					double amplitude, double period_ms, double samplingFreq_Hz, out WaveParams wp )
		{
			wp = new WaveParams();
			wp.numRepetitions = ( numRepetitions < 1 ) ? 1 : numRepetitions;
			wp.baseline = baseline;
			wp.margin_ms = margin_ms;
			wp.samplingFreq_Hz = samplingFreq_Hz;
			WaveSegment[] segs = new WaveSegment[ 6 ];
			WaveSegment.Create( WaveSegment.SegmentType.Ramp, period_ms / 6, amplitude, 0, out segs[ 0 ] );
			WaveSegment.Create( WaveSegment.SegmentType.Step, period_ms / 6, amplitude, 0, out segs[ 1 ] );
			WaveSegment.Create( WaveSegment.SegmentType.Ramp, period_ms / 6, 0, 0, out segs[ 2 ] );
			WaveSegment.Create( WaveSegment.SegmentType.Ramp, period_ms / 6, -amplitude, 0, out segs[ 3 ] );
			WaveSegment.Create( WaveSegment.SegmentType.Step, period_ms / 6, -amplitude, 0, out segs[ 4 ] );
			WaveSegment.Create( WaveSegment.SegmentType.Ramp, period_ms / 6, 0, 0, out segs[ 5 ] );

			wp.segments = segs;

			if( wp.segments == null )
				PDebug.Ex( "WaveParams", "segments is null" );
			double duration_ms = 0;
			for( uint i = 0; i < wp.segments.Length; i++ )
			{
				if( wp.segments[ i ] == null )
					PDebug.Ex( "WaveParams", string.Format( "segments[{0}] is null", i ) );
				duration_ms += wp.segments[ i ].Duration_ms;
			}
			duration_ms *= wp.numRepetitions;
			duration_ms += 2.0 * wp.margin_ms;
			wp.duration_ms = duration_ms;
			wp.type = WaveType.BipolarRamps;
		}
		#endregion

		#region Private Members
		public enum WaveType { Empty, Square, SingleSquare, BipolarRamps, Arbitrary, Invalid };
		private WaveSegment[] segments;
		private uint numRepetitions;
		private double samplingFreq_Hz;
		private double baseline;
		private double margin_ms;
		private double duration_ms;
		private WaveType type = WaveType.Invalid;
		private int selectedRepetition = -1;
		
		private WaveParams() { }
		#endregion

	}
#endregion

	#region RangeVerification Class
	/// <summary>
	/// Various methods to verify that a value is within some finite range.
	/// </summary>

	public class Comparisons
	{
		// epsilon to compare doubles.
		public static double epsilon = 1e-20;

		/// <summary>
		/// Test whether x is integer and within a given range.
		/// </summary>
		/// <param name="x">Value to check.</param>
		/// <param name="low">Lower bound (inclusive).</param>
		/// <param name="high">Upper bound (inclusive).</param>
		/// <returns>"true" of x is an integer in the range; "false" otherwise.</returns>
		public static bool IsIntegerInRange(double x, int low, int high)
		{
			return System.Math.Round(x) == x && x >= low && x <= high;
		}

		/// <summary>
		/// Test whether x is integer and within a given range.
		/// </summary>
		/// <param name="x">Value to check.</param>
		/// <param name="low">Lower bound (inclusive).</param>
		/// <param name="high">Upper bound (inclusive).</param>
		/// <returns>"true" of x is an integer in the range; "false" otherwise.</returns>
		public static bool IsIntegerInRange( double x, double low, double high )
		{
			return ( System.Math.Round(x) == x && x >= low && x <= high );
		}
			
		/// <summary>
		/// Test whether xis in a specified finite range, inclusive of endpoinds.
		/// </summary>
		/// <param name="x">Value to check.</param>
		/// <param name="low">Low limit of range.</param>
		/// <param name="high">High limit of range.</param>
		/// <returns></returns>
		public static bool IsInRange(double x, double low, double high)
		{
			return (low <= x && x <= high);
		}
		
		/// <summary>
		/// Determine if x is a strictly positive integer.
		/// </summary>
		/// <param name="x">Value to check.</param>
		/// <returns></returns>
		public static bool IsPositiveInteger(double x)
		{
			return ( System.Math.Round(x) == x && x > 0 );
		}
		
		/// <summary>
		/// Determine if x is strictly negative integer.
		/// </summary>
		/// <param name="x">Value to check.</param>
		/// <returns></returns>
		public static bool IsNegativeInteger(double x)
		{
			return (System.Math.Round(x) == x && x < 0);
		}
		
		/// <summary>
		/// Determine if x is greater than (not equal to) a value.
		/// </summary>
		/// <param name="x">Value to check.</param>
		/// <param name="low">Low limit.</param>
		/// <returns></returns>
		public static bool IsIntegerGreaterThan(double x, int low)
		{
			return ( ( System.Math.Round(x) == x ) && x > low); 
		}
		
		/// <summary>
		/// Determine if x is greater than or equal to a givn value.
		/// </summary>
		/// <param name="x">Value to check.</param>
		/// <param name="low">Low limit.</param>
		/// <returns></returns>
		public static bool IsIntegerGreaterThanOrEqual(double x, int low)
		{
			return (System.Math.Round(x) == x && x >= low);
		}
		
		/// <summary>
		/// Determine if x is a non-negative integer.
		/// </summary>
		/// <param name="x">Value to check.</param>
		/// <returns></returns>
		public static bool IsNonNegativeInteger(double x)
		{
			return (System.Math.Round(x) == x && x >= 0);
		}
		
		public static bool IsNonNegative(double x)
		{
			return ( x >= 0);
		}
		
		/// <summary>
		/// Compare x and y doubles.
		/// </summary>
		/// <param name="x">First value.</param>
		/// <param name="y">Second value.</param>
		/// <returns></returns>
		public static bool AreEqualDoubles(double x, double y)
		{
			return ( System.Math.Abs(x - y) <= epsilon );
		}
		
		/// <summary>
		/// Verify that x = 0.
		/// </summary>
		/// <param name="x">Value to check.</param>
		/// <returns></returns>
		public static bool IsEffectivelyZero(double x)
		{
			return AreEqualDoubles(x, 0);
		}
		
		/// <summary>
		/// Verify that x > 0.
		/// </summary>
		/// <param name="x">Value to check.</param>
		/// <returns></returns>
		public static bool IsPositive(double x)
		{
			return x > 0;
		}
		
		/// <summary>
		/// Verify that x <= 0.
		/// </summary>
		/// <param name="x">Value to check.</param>
		/// <returns></returns>
		public static bool IsNonPositive(double x)
		{
			return x <= 0;
		}

		/// <summary>
		/// Determine if a double is a non-negative number that is not NaN or Infinity
		/// </summary>
		/// <param name="x">The double to test</param>
		/// <returns>
		/// True if x is a finite number greater than or equal to zero
		/// </returns>
		public static bool IsPositiveNonInf( double x )
		{
			return ( !IsInfOrNaN( x ) && !( x < 0 ) );
		}

		/// <summary>
		/// Determine if a double is a Nan or Infinity
		/// </summary>
		/// <param name="x">The double to test</param>
		/// <returns>
		/// True if x is a Nan or an Infinity
		/// </returns>
		public static bool IsInfOrNaN( double x )
		{
			return ( double.IsNaN( x ) || double.IsInfinity( x ) );
		}

		#region NUnit Test Fixture
		[NUnit.Framework.TestFixture]
		/// <summary>
		/// Unit test suite.
		/// </summary>
		public class TestFixture
		{
			[NUnit.Framework.Test]
			public void IsPositiveNonInf_Zero()
			{
				double x = 0.0;
				bool y = IsPositiveNonInf( x );
				NUnit.Framework.Assert.AreEqual( true, y );
			}

			[NUnit.Framework.Test]
			public void IsPositiveNonInf_NaN()
			{
				double x = double.NaN;
				bool y = IsPositiveNonInf( x );
				NUnit.Framework.Assert.AreEqual( false, y );
			}

			[NUnit.Framework.Test]
			public void IsPositiveNonInf_Inf()
			{
				double x = double.PositiveInfinity;
				bool y = IsPositiveNonInf( x );
				NUnit.Framework.Assert.AreEqual( false, y );
			}

			[NUnit.Framework.Test]
			public void IsPositiveNonInf_Negative()
			{
				double x = -1.0;
				bool y = IsPositiveNonInf( x );
				NUnit.Framework.Assert.AreEqual( false, y );
			}

			[NUnit.Framework.Test]
			public void IsPositiveNonInf_Positive()
			{
				double x = 777.777;
				bool y = IsPositiveNonInf( x );
				NUnit.Framework.Assert.AreEqual( true, y );
			}

			[NUnit.Framework.Test]
			public void IsInfOrNaN_Zero()
			{
				double x = 0.0;
				bool y = IsInfOrNaN( x );
				NUnit.Framework.Assert.AreEqual( false, y );
			}

			[NUnit.Framework.Test]
			public void IsInfOrNaN_NaN()
			{
				double x = double.NaN;
				bool y = IsInfOrNaN( x );
				NUnit.Framework.Assert.AreEqual( true, y );
			}

			[NUnit.Framework.Test]
			public void IsInfOrNaN_Inf()
			{
				double x = double.PositiveInfinity;
				bool y = IsInfOrNaN( x );
				NUnit.Framework.Assert.AreEqual( true, y );
			}

			[NUnit.Framework.Test]
			public void IsInfOrNaN_Negative()
			{
				double x = -1.0;
				bool y = IsInfOrNaN( x );
				NUnit.Framework.Assert.AreEqual( false, y );
			}

			[NUnit.Framework.Test]
			public void IsInfOrNaN_Positive()
			{
				double x = 777.777;
				bool y = IsInfOrNaN( x );
				NUnit.Framework.Assert.AreEqual( false, y );
			}
		}
		#endregion
}
#endregion

}
