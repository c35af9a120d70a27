/*
 * Holds the settings for a test waveform built from step and ramp segments, and works out its
 * total length when created. The constructor is private, so every instance comes from one of the
 * static factories. Each factory clamps the repetition count to at least 1 and stores the
 * segments. It then sums the segments' Duration_ms, multiplies by the repetition count and adds
 * the margin twice, once before and once after. Apart from Baseline, the stored values never
 * change after creation, and GetContinuousWaveform passes the whole object to
 * WaveGeneration.CreateWave for sampling.
 */
using System;
using NUnit.Framework;
using ZenbeLor.Tools;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;

namespace ZenbeLor.Tools.Math
{
	/// <summary>
	/// A class, describing properties of a waveform. The only option to create an instance
	/// of the class is a public method that perform all required initializations, as well as
	/// checking the correctness of the initialization parameters.
	/// </summary>
	public class WaveParams : ICloneable
	{
		/// <summary>
		/// Invalid appears only as the initial value of the type field, and every factory replaces
		/// it with one of the other values.
		/// </summary>
		public enum WaveType
		{
			Empty,
			Square,
			SingleSquare,
			BipolarRamps,
			Arbitrary,
			Invalid
		}

		/// <summary>
		/// Private so that an instance can only come from a factory, which always sets duration_ms
		/// to agree with the segments and repetitions.
		/// </summary>
		private WaveParams()
		{
		}

		public object Clone()
		{
			WaveParams wp = new WaveParams();
			// Array.Clone gives the copy its own array, so replacing an entry in one object's
			// segments array does not affect the other; a null array stays null.
			wp.segments           = (this.segments == null ? null : (WaveSegment[])this.segments.Clone());
			wp.numRepetitions     = this.numRepetitions;
			wp.samplingFreq_Hz    = this.samplingFreq_Hz;
			wp.baseline           = this.baseline;
			wp.margin_ms          = this.margin_ms;
			wp.duration_ms        = this.duration_ms;
			wp.type               = this.type;
			wp.selectedRepetition = this.selectedRepetition;
			return wp;
		}
		/// <summary>
		/// Create an all-zero WaveParams object
		/// </summary>
		public static void CreateEmpty(double duration_ms, double samplingFreq_Hz, out WaveParams wp)
		{
			// The segments are left null and the repetition count is 0, so the length of the wave
			// is just the duration_ms passed in; selectedRepetition keeps its default of -1.
			wp                 = new WaveParams();
			wp.segments        = null;
			wp.duration_ms     = duration_ms;
			wp.samplingFreq_Hz = samplingFreq_Hz;
			wp.numRepetitions  = 0;
			wp.baseline        = double.NaN;
			wp.margin_ms       = double.NaN;
			wp.type            = WaveType.Empty;
		}
		/// <summary>
		/// The sampled values come back through the out array, and whatever string
		/// WaveGeneration.CreateWave returns is passed straight back to the caller.
		/// </summary>
		public string GetContinuousWaveform(out double[] waveform)
		{
			// get waveform
			return WaveGeneration.CreateWave(this, out waveform);
		}
		/// <summary>
		/// Each repetition is a step at +amplitude followed by a step at -amplitude, each lasting
		/// half the period, so one repetition lasts one full period.
		/// </summary>
		public static void CreateBipolarSquare(  uint           numRepetitions
			, double           baseline
			, double           margin_ms
			, double           amplitude
			, double           period_ms
			, double           samplingFreq_Hz
			, out WaveParams   wp
			)
		{
			// object itself
			wp = new WaveParams();
			// A count of 0 is raised to 1, so the wave always has at least one repetition.
			wp.numRepetitions         = (numRepetitions<1?1:numRepetitions);
			wp.baseline               = baseline;
			wp.margin_ms              = margin_ms;
			wp.samplingFreq_Hz        = samplingFreq_Hz;
			// wave segments definition
			WaveSegment[] segments    = new WaveSegment[2];
			WaveSegment.Create(  WaveSegment.SegmentType.Step //+ve step
							   , period_ms/2
							   , amplitude
							   , 0
							   , out segments[0]
							   );
			WaveSegment.Create(  WaveSegment.SegmentType.Step //-ve step
							   , period_ms/2
							   , -amplitude
							   , 0
							   , out segments[1]
							   );
			wp.segments               = segments;
			// compute duration
			if (wp.segments == null)
				PDebug.Ex("WaveParams","segments is null");
			
			// The loop adds up the segment durations for one repetition. For example, with a
			// period of 10 ms, 3 repetitions and a 5 ms margin, the total is (5+5)*3 + 2*5 = 40
			// ms.
			double total_ms       = 0;
			for (uint i=0; i<wp.segments.Length; ++i)
			{
				if (wp.segments[i] == null)
					PDebug.Ex("WaveParams",String.Format("segments[{0}] is null",i));
				total_ms              += wp.segments[i].Duration_ms;
			}
			total_ms              *= wp.numRepetitions;
			total_ms              += 2*wp.margin_ms;
			wp.duration_ms        = total_ms;
			wp.type               = WaveType.Square;
		}
		/// <summary>
		/// This builds a single step at +amplitude lasting half the period, so each repetition
		/// takes period/2 and has no negative half.
		/// </summary>
		public static void CreateSingleSquare(  uint           numRepetitions
			, double           baseline
			, double           margin_ms
			, double           amplitude
			, double           period_ms
			, double           samplingFreq_Hz
			, out WaveParams   wp
			)
		{
			// object itself
			wp = new WaveParams();
			wp.numRepetitions         = (numRepetitions<1?1:numRepetitions);
			wp.baseline               = baseline;
			wp.margin_ms              = margin_ms;
			wp.samplingFreq_Hz        = samplingFreq_Hz;
			// wave segments definition
			WaveSegment[] segments    = new WaveSegment[1];
			WaveSegment.Create(  WaveSegment.SegmentType.Step //+ve step
							   , period_ms/2
							   , amplitude
							   , 0
							   , out segments[0]
							   );
			wp.segments               = segments;
			// compute duration
			if (wp.segments == null)
				PDebug.Ex("WaveParams","segments is null");
			
			double total_ms       = 0;
			for (uint i=0; i<wp.segments.Length; ++i)
			{
				if (wp.segments[i] == null)
					PDebug.Ex("WaveParams",String.Format("segments[{0}] is null",i));
				total_ms              += wp.segments[i].Duration_ms;
			}
			// For example, with a period of 10 ms, 2 repetitions and a 5 ms margin, the total is
			// 5*2 + 2*5 = 20 ms.
			total_ms              *= wp.numRepetitions;
			total_ms              += 2*wp.margin_ms;
			wp.duration_ms        = total_ms;
			wp.type               = WaveType.SingleSquare;
		}
		/// <summary>
		/// The period is split into six equal parts: a ramp toward +amplitude, a hold at
		/// +amplitude, a ramp to 0, then the same three parts mirrored at -amplitude.
		/// </summary>
		public static void CreateBipolarRamps(  uint           numRepetitions
			, double           baseline
			, double           margin_ms
			, double           amplitude
			, double           period_ms
			, double           samplingFreq_Hz
			, out WaveParams   wp
			)
		{
			// object itself
			wp = new WaveParams();
			wp.numRepetitions         = (numRepetitions<1?1:numRepetitions);
			wp.baseline               = baseline;
			wp.margin_ms              = margin_ms;
			wp.samplingFreq_Hz        = samplingFreq_Hz;
			// wave segments definition
			WaveSegment[] segments    = new WaveSegment[6];
			WaveSegment.Create(  WaveSegment.SegmentType.Ramp //+ve ramp
							   , period_ms/6
							   , amplitude
							   , 0
							   , out segments[0]
							   );
			WaveSegment.Create(  WaveSegment.SegmentType.Step //+ve step
							   , period_ms/6
							   , amplitude
							   , 0
							   , out segments[1]
							   );
			WaveSegment.Create(  WaveSegment.SegmentType.Ramp //0 ramp
							   , period_ms/6
							   , 0
							   , 0
							   , out segments[2]
							   );
			WaveSegment.Create(  WaveSegment.SegmentType.Ramp //-ve ramp
							   , period_ms/6
							   , -amplitude
							   , 0
							   , out segments[3]
							   );
			WaveSegment.Create(  WaveSegment.SegmentType.Step //-ve step
							   , period_ms/6
							   , -amplitude
							   , 0
							   , out segments[4]
							   );
			WaveSegment.Create(  WaveSegment.SegmentType.Ramp //0 ramp
							   , period_ms/6
							   , 0
							   , 0
							   , out segments[5]
							   );
			wp.segments               = segments;
			// compute duration
			if (wp.segments == null)
				PDebug.Ex("WaveParams","segments is null");
			
			double total_ms       = 0;
			for (uint i=0; i<wp.segments.Length; ++i)
			{
				if (wp.segments[i] == null)
					PDebug.Ex("WaveParams",String.Format("segments[{0}] is null",i));
				total_ms              += wp.segments[i].Duration_ms;
			}
			// Because the six sixths add up to the period, the total is period*repetitions +
			// 2*margin.
			total_ms              *= wp.numRepetitions;
			total_ms              += 2*wp.margin_ms;
			wp.duration_ms        = total_ms;
			wp.type               = WaveType.BipolarRamps;
		}
		/// <summary>
		/// The caller's array is stored without copying, and the duration is calculated only here.
		/// Later changes to that array's contents therefore show up when the wave is sampled, but
		/// they do not update Duration_ms.
		/// </summary>
		public static void Create(  uint           numRepetitions
			, int            selectedRepetition
			, double           baseline
			, double           margin_ms
			, WaveSegment[]    segments
			, double           samplingFreq_Hz
			, out WaveParams    wp
			)
		{
			wp = new WaveParams();
			wp.numRepetitions         = (numRepetitions<1?1:numRepetitions);
			wp.baseline               = baseline;
			wp.margin_ms              = margin_ms;
			wp.segments               = segments;
			wp.samplingFreq_Hz        = samplingFreq_Hz;
			// A negative value becomes -1, which means all repetitions are used. A value that is
			// too large is set to the last index; for example, with 4 repetitions a selection of 7
			// becomes 3.
			if (selectedRepetition<0)
				wp.selectedRepetition = -1;
			else if (selectedRepetition>(wp.numRepetitions-1))
				wp.selectedRepetition = (int)wp.numRepetitions-1;
			else
				wp.selectedRepetition = selectedRepetition;
			// compute duration
			if (wp.segments == null)
				PDebug.Ex("WaveParams","segments is null");
			
			double total_ms       = 0;
			for (uint i=0; i<wp.segments.Length; ++i)
			{
				if (wp.segments[i] == null)
					PDebug.Ex("WaveParams",String.Format("segments[{0}] is null",i));
				total_ms              += wp.segments[i].Duration_ms;
			}
			// When a single repetition is selected, the total covers only one pass through the
			// segments plus the two margins.
			if (wp.selectedRepetition==-1) // all reps
				total_ms              *= wp.numRepetitions;
			total_ms              += 2*wp.margin_ms;
			wp.duration_ms        = total_ms;
			wp.type               = WaveType.Arbitrary;
		}
		/// <summary>
		/// Returns a new array each time, so a caller cannot swap entries inside the stored
		/// segments.
		/// </summary>
		public WaveSegment[] Segments { get { return (segments == null ? new WaveSegment[0] : (WaveSegment[])segments.Clone()); } }
		public double Duration_ms     { get { return duration_ms;       } }
		public double Margin_ms       { get { return margin_ms;         } }
		public uint NRepetitions      { get { return numRepetitions;    } }
		public uint NSegments         { get { return (segments == null ? 0u : (uint)segments.Length); } }
		public double SamplingFreq_Hz { get { return samplingFreq_Hz;   } }
		public WaveType   Type              { get { return type;              } }
		public int        SelectedRepetition{ get { return selectedRepetition;} }
		/// <summary>
		/// The only value that can change after creation; setting it does not recalculate the
		/// duration, which never depends on the baseline.
		/// </summary>
		public double     Baseline          { get { return baseline;          } set { baseline = value; } }
		
		
		// fields
		private  uint         numRepetitions;
		private     WaveSegment[] segments; 
		private  double         samplingFreq_Hz; // frequency to sample the wave 
		/// <summary>
		/// CreateEmpty sets this to NaN.
		/// </summary>
		private  double         baseline; // can be NaN 
		/// <summary>
		/// The margin is counted twice in duration_ms, once before the wave and once after it;
		/// CreateEmpty sets it to NaN.
		/// </summary>
		private  double         margin_ms; // time to wait with this baseline before and after the wave
		private  double         duration_ms; 
		private  WaveType       type = WaveType.Invalid;
		/// <summary>
		/// Only Create sets this field; every other factory leaves it at -1.
		/// </summary>
		private  int            selectedRepetition = -1; // 0..numRepetitions-1
	}
}
