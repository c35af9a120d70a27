using System;
using System.Linq;
using NUnit.Framework;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.AcquireMed64Data
{
    public class WaveParams :
        System.ICloneable
    {
        private int numRepetitions;
        private WaveSegment[] segments;
        private double samplingFreq_Hz;
        // These parameters are assumed to be validated on entry to the setter
        // Any calculation methods that reference these variables directly assume
        //  varaibles are already validated

        /// <summary>
        /// Return a reference to the indicated segment as cloned data.
        /// </summary>
        /// <param name="segmentIndex"></param>
        /// <returns></returns>
        public WaveSegment GetSegment_cpy( int segmentIndex )
        {
            if ( segmentIndex < 0 || segmentIndex >= NumSegments )
            {
                return null;
            }
            return( (WaveSegment) segments[segmentIndex].Clone() );
        }

        public WaveParams( int numRepetitions, double samplingFreq_Hz )
        {
            this.numRepetitions = numRepetitions;
            this.samplingFreq_Hz = samplingFreq_Hz;
            segments = null;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            WaveParams cpy = new WaveParams( numRepetitions, samplingFreq_Hz );
            cpy.duration_ms = duration_ms;
            cpy.leadIn_ms = leadIn_ms;
            if ( segments == null )
            {
                cpy.segments = null;
            }
            else
            {
                cpy.segments = new WaveSegment[segments.Length];
                for ( int i = 0; i < segments.Length; i++ )
                {
                    cpy.segments[i] = (WaveSegment) segments[i].Clone();
                }
            }
            return( cpy );
        }

        // Timing parameters
        /// <summary>
        /// In msec.
        /// </summary>
        public double Duration_ms
        {
            get { return( duration_ms ); }
        }
        private double duration_ms;
        /// <summary>
        /// Return the number of Tecella waveform segments that will be generated based on the current
        /// segments array.
        /// </summary>
        public int NumTecellaSegments
        {
            get
            {
                if ( segments == null )
                {
                    return( 0 );
                }
                int numTecellaSegments = 0;
                foreach ( WaveSegment segment in segments )
                {
                    if ( segment.Type == WaveSegment.SegmentType.Const )
                    {
                        numTecellaSegments++;
                    }
                    else if ( segment.Type == WaveSegment.SegmentType.Pulse )
                    {
                        numTecellaSegments += 2;
                    }
                }
                return( numTecellaSegments );
            }
        }

        public WaveSegment[] Segments
        {
            get { return( this.segments ); }
        }


        /// <summary>
        /// The number of times to output the waveform
        /// </summary>
        public int Repetitions
        {
            get { return( numRepetitions ); }
            set
            {
                if ( value < 1 )
                {
                    throw PDebug.Ex( this, "Repetitions must be >= 1" );
                }
                numRepetitions = value;
                UpdateDuration();
            }
        }
        /// <summary>
        /// The number of segments in the segments array, or 0 if segments == null.
        /// </summary>
        public int NumSegments
        {
            get { return( ( segments != null ) ? segments.Length : 0 ); }
        }

        /// <summary>
        /// Sampling frequency in Hz
        /// </summary>
        public double SamplingFreq_Hz
        {
            get { return( samplingFreq_Hz ); }
            set
            {
                if ( double.IsNaN( value ) )
                {
                    throw PDebug.Ex( this, "SamplingFreq_Hz cannot be set to NaN" );
                }
                if ( value < 1 )
                {
                    throw PDebug.Ex( this, "SamplingFreq_Hz must be >= 1" );
                }
                samplingFreq_Hz = value;
                UpdateDuration();
            }
        }

        private double leadIn_ms;
        /// <summary>
        /// Number of milliseconds of inserted constant that should be added to the beginning of
        /// the overall waveform. This is typically used to make sure that images being captures
        /// during which the Amadeus amplifier output is switch on and off at the end of the
        /// CalibrationNotUsingU phase and start of the Experiment phase truly contain data from
        /// the entire associated interval.
        /// </summary>
        public double LeadIn_ms
        {
            get { return( leadIn_ms ); }
            set
            {
                if ( double.IsNaN( value ) )
                {
                    throw PDebug.Ex( this, "LeadIn_ms cannot be set to NaN" );
                }
                if ( value < 0 )
                {
                    throw PDebug.Ex( this, "LeadIn_ms must be >= 0" );
                }
                leadIn_ms = value;
                UpdateDuration();
            }
        }

        /// <summary>
        /// Add the indicated segment to the end of the segments array, increasing the size
        /// of the segments array by one element.
        /// </summary>
        /// <param name="newSegment"></param>
        public void AppendSegment( WaveSegment newSegment )
        {
            if ( segments == null )
            {
                segments = new WaveSegment[1];
                segments[0] = newSegment;
            }
            else
            {
                WaveSegment[] expandedSegmentsArray = new WaveSegment[segments.Length + 1];
                for ( int i = 0; i < segments.Length; i++ )
                {
                    expandedSegmentsArray[i] = segments[i];
                }
                expandedSegmentsArray[expandedSegmentsArray.Length - 1] = newSegment;
                segments = expandedSegmentsArray;
            }
            UpdateDuration();
        }

        /// <summary>
        /// Inserts the new segment before the segment identified by index as a zero-based
        /// segment index. The overall segments array length is therefore expanded by one
        /// element on each call to InsertSegment().
        /// </summary>
        /// <param name="index"></param>
        /// <param name="newSegment"></param>
        public void InsertSegment( int index, WaveSegment newSegment )
        {
            if ( segments == null || index < 0 || index >= segments.Length )
            {
                return;
            }
            Array.Resize( ref segments, segments.Length + 1 );
            int i = segments.Length - 1;
            while ( i > index )
            {
                segments[i] = segments[--i];
            }
            segments[index] = newSegment;
            UpdateDuration();
        }

        /// <summary>
        /// Replace the waveform segment identified with index by the new waveform segment
        /// provided.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="newSegment"></param>
        public void ReplaceSegment( int index, WaveSegment newSegment )
        {
            if ( segments == null || index < 0 || index >= segments.Length || newSegment == null )
            {
                return;
            }
            segments[index] = newSegment;
            UpdateDuration();
        }

        /// <summary>
        /// Deletes the segment identified by index as a zero-based segment idnex.
        /// </summary>
        /// <param name="index"></param>
        public void DeleteSegment( int index )
        {
            if ( segments == null || index < 0 || index >= segments.Length )
            {
                return;
            }
            while ( index + 1 < segments.Length )
            {
                segments[index] = segments[++index];
            }
            Array.Resize( ref segments, segments.Length - 1 );
            UpdateDuration();
        }

        /// <summary>
        /// Deletes all of the WaveSegment objects in the array by clearing the segments
        /// member and resetting the duration to 0. The lead-in and repetitions values are not changed.
        /// </summary>
        public void DeleteAllSegments()
        {
            segments = null;
            UpdateDuration();
        }

        /// <summary>
        /// Fills waveform with the continuous waveform of all repetitions. Returns null on
        /// success or an error message otherwise. If there are no segments, waveform is null.
        /// </summary>
        /// <param name="waveform"></param>
        /// <returns></returns>
        public string GetContinuousWaveform( out double[] waveform )
        {
            if ( segments == null )
            {
                waveform = null;
                return( "segments array is null" );
            }

            // sets waveform length from total duration and segment start time from leadInTime_ms
            string retVal = CreateWave( out waveform );   // fills in waveform with appropriate data
            return( retVal );
        }

        /// <summary>
        /// Increment the amplitude of the rectangular-pulse tecella waveform by the indicated number of uA.
        /// </summary>
        /// <param name="amplitudeIncrement_uA"></param>
        public void IncrementAmplitude( double amplitudeIncrement_uA )
        {
            if ( segments == null )
            {
                return;
            }
            for ( int i = 0 ; i < segments.Length ; i++ )
            {
                if ( segments[i] == null )
                {
                    throw PDebug.Ex( this, string.Format( "segments[{0}] is null", i ) );
                }
                // Don't create spikes as we switch from negative to positive amplitudes. Positive
                // amplitudes are increased by the increment and negative ones decreased by it; an
                // amplitude that would cross zero is held at 0.
                if ( segments[i].Amplitude_uA > 0 )
                {
                    segments[i].Amplitude_uA += amplitudeIncrement_uA;
                    if ( segments[i].Amplitude_uA < 0 )
                    {
                        segments[i].Amplitude_uA = 0;
                    }
                }
                else if ( segments[i].Amplitude_uA < 0 )
                {
                    segments[i].Amplitude_uA -= amplitudeIncrement_uA;
                    if ( segments[i].Amplitude_uA > 0 )
                    {
                        segments[i].Amplitude_uA = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the duration member to match the number of repetitions and segments in the array.
        /// The total duration is usually the number of repetitions times the sum of the duration of all
        /// segments in the segments array. If the leadInTime_ms is non-zero, the overall duration time
        /// will also be increased by that amount.
        /// </summary>
        private void UpdateDuration()
        {
            double total_ms = 0;
            if ( segments != null )
            {
                for ( int i = 0; i < segments.Length; i++ )
                {
                    if ( segments[i] == null )
                    {
                        throw PDebug.Ex( this, string.Format( "segments[{0}] is null", i ) );
                    }
                    total_ms += segments[i].Duration_ms;
                }
                total_ms *= numRepetitions;
            }
            duration_ms = Math.Round( leadIn_ms + total_ms, 2 );
        }

        /// <summary>
        /// Create the waveform array for the current duration and samplingFreq_Hz and fill it with
        /// the lead-in followed by all segments for each repetition.
        /// Returns null on success or an error message otherwise.
        /// </summary>
        /// <param name="wave"></param>
        /// <returns></returns>
        private string CreateWave( out double[] wave )
        {
            wave = null;
            string retVal = CreateZeroArray( out wave );
            if ( retVal != null )
            {
                return ( retVal );
            }
            if ( wave == null )
            {
                return ( "wave is null" );
            }

            // Insert the lead-in time first.
            double segmentStart_ms = 0;
            if ( this.leadIn_ms > 0 )
            {
                retVal = InsertSegment( ref wave, WaveSegment.SegmentType.Const, 0, 0, ref segmentStart_ms, leadIn_ms );
                if ( retVal != null )
                {
                    return ( retVal );
                }
            }

            for ( int rep = 0 ; rep < numRepetitions ; rep++ )
            {
                // Initialized to 0 on each repetition iteration, so a ramp at the start of a
                // repetition begins at zero.
                double previousAmplitude_uA = 0;

                for ( uint segmentIndex = 0 ;
                      segmentIndex < segments.Length ;
                      segmentIndex++ )
                {
                    double endAmplitude_uA = segments[segmentIndex].Amplitude_uA;
                    double segmentDuration_ms = segments[segmentIndex].Duration_ms;
                    WaveSegment.SegmentType segType = segments[segmentIndex].Type;

                    if ( segmentDuration_ms > 0 )
                    {
                        if ( segType == WaveSegment.SegmentType.Const )
                        {
                            double startAmplitude_uA = endAmplitude_uA;
                            retVal = InsertSegment( ref wave, segType, startAmplitude_uA, endAmplitude_uA, ref segmentStart_ms, segmentDuration_ms );
                        }
                        else if ( segType == WaveSegment.SegmentType.Ramp )
                        {
                            double startAmplitude_uA = previousAmplitude_uA;
                            retVal = InsertSegment( ref wave, segType, startAmplitude_uA, endAmplitude_uA, ref segmentStart_ms, segmentDuration_ms );
                        }
                        else if ( segType == WaveSegment.SegmentType.Pulse )
                        {
                            double startAmplitude_uA = endAmplitude_uA;

                            double sampIntv_ms = 1000 / this.SamplingFreq_Hz;
                            int samplesInSegment = (int) Math.Round( segmentDuration_ms / sampIntv_ms );
                            int samplesInPos = samplesInSegment / 2;  // the negative phase gets the extra sample when odd
                            int samplesInNeg = samplesInSegment - samplesInPos;
                            double positiveSegmentDuration_ms = samplesInPos * sampIntv_ms;
                            double negativeSegmentDuration_ms = samplesInNeg * sampIntv_ms;

                            retVal = InsertSegment( ref wave, segType, startAmplitude_uA, endAmplitude_uA, ref segmentStart_ms, positiveSegmentDuration_ms );
                            retVal = InsertSegment( ref wave, segType, -startAmplitude_uA, -endAmplitude_uA, ref segmentStart_ms, negativeSegmentDuration_ms );
                        }
                        else
                        {
                            return ( "Invalid waveform segment type" );
                        }
                        if ( retVal != null )
                        {
                            return ( retVal );
                        }
                    }
                    previousAmplitude_uA = endAmplitude_uA;
                }
            }
            return ( null );
        }


        private string CreateZeroArray( out double[] wave )
        {
            wave = null;

            if ( duration_ms <= 0 )
            {
                return "duration_ms = " + duration_ms + " out of range";
            }

            if ( samplingFreq_Hz <= 0 )
            {
                return "samplingFreq_Hz = " + samplingFreq_Hz + " out of range";
            }

            uint waveDuration_pts = (uint) Math.Ceiling( ( samplingFreq_Hz / 1000 ) * duration_ms );

            if ( waveDuration_pts == 0 )
            {
                return ( "waveDuration_pts is zero" );
            }

            wave = new double[waveDuration_pts];

            return ( null );
        }

        private string InsertSegment( ref double[] wave,
                                      WaveSegment.SegmentType segType,
                                      double startAmplitude_uA,
                                      double endAmplitude_uA,
                                  ref double segmentStart_ms,
                                      double segmentDuration_ms )
        {
            if ( wave == null )
            {
                return ( "wave is null" );
            }
            if ( segmentStart_ms < 0 )
            {
                return ( "segmentStart_ms < 0" );
            }
            if ( segmentDuration_ms <= 0 )
            {
                return ( "segmentDuration_ms <= 0" );
            }
            if ( samplingFreq_Hz <= 0 )
            {
                return ( "samplingFreq_Hz <= 0" );
            }

            long waveLength = wave.Length;

            double samplesPerMSec = ( samplingFreq_Hz / 1000 );

            // calculate the segment start point
            long segmentStartOscPt = (long) Math.Floor( segmentStart_ms * samplesPerMSec );
            // calculate the segment end point
            long segmentEndOscPt = (long) Math.Floor( ( segmentStart_ms + segmentDuration_ms ) * samplesPerMSec ) - 1;

            if ( segmentEndOscPt < 0 )
            {
                segmentEndOscPt = 0;
            }
            else if ( segmentEndOscPt > waveLength )
            {
                return ( "inserted segment exceeds length of wave" );
            }

            long segmentLength = segmentEndOscPt - segmentStartOscPt + 1;

            // update the new segment start time and return
            double currentPointInterval_ms = 1 / samplesPerMSec;
            double segmentEnd_ms = ( segmentStartOscPt + segmentLength ) * currentPointInterval_ms;
            segmentStart_ms = segmentEnd_ms;


            long i = segmentStartOscPt;
            long endpt = segmentEndOscPt;

            double y_value = startAmplitude_uA;
            double b = endAmplitude_uA;
            int j = 0;
            for ( int n = (int) i; n < endpt; n++ )
            {
                j = n - (int) i;
                if ( segType == WaveSegment.SegmentType.Ramp )
                {
                    wave[n] = YValueFromSlope( j, b, y_value, endpt, i );
                }
                else // for a Const tecella or Pulse tecella, they're both constant values beginning at this point
                {
                    wave[n] = b;
                }
            }
            // Since the rest of the algorithm assumes that some segment is placed here, we extend the last value
            // to the end of the array so that it is treated as the start of the next segment until the next
            // insert operation happens and should replace the temporarily extended value
            for ( int k = (int) endpt ; k < wave.Length ; k++ )
            {
                wave[k] = b;
            }
            if ( wave == null )
            {
                return ( "wave is null" );
            }
            return ( null );
        }

        private double YValueFromSlope( int x, double yf, double yi, double xf, double xi )
        {
            double slope = ( xf - xi != 0 ) ? ( yf - yi ) / ( xf - xi ) : 0.0;
            return ( yi + x * slope );
        }

        #region Additions for Pre-amble One-shot Pulses
        // Support added on Mar 1 2011 to support the new 1-pulse-plus-delay
        // preamble and intra-phase sequence.
        /// <summary>
        /// Appends reps - 1 further copies of the first three segments (one 3-segment BPP
        /// sequence), since the first BPP is already present in the segments array.
        /// A reps value below 1 appends nothing.
        /// </summary>
        /// <param name="reps"></param>
        public void AppendRepeatPulses( int reps )
        {
            // the first BPP is already in the segments array, so only the remaining
            // repetitions are appended
            if ( reps < 1 )
            {
                // no sense in having 0 end up as -1
                reps = 0;
            }
            else
            {
                reps--;
            }
            for ( int i = 0 ; i < reps ; i++ )
            {
                AppendSegment( this.segments[0].Clone() as WaveSegment );
                AppendSegment( this.segments[1].Clone() as WaveSegment );
                AppendSegment( this.segments[2].Clone() as WaveSegment );
            }
        }

        /// <summary>
        /// Appends a final BPP whose first segment is a copy of the first segment with the
        /// indicated duration, followed by copies of the second and third segments. This method
        /// assumes that the WaveParams object already holds at least one BPP. A duration of 0
        /// is replaced by 1 ms.
        /// </summary>
        /// <param name="duration_ms"></param>
        public void AppendLastPulse( double duration_ms )
        {
            if ( duration_ms == 0 )
            {
                PDebug.Tag( "In WaveParams.AppendlastPulse: Cannot have 0 duration for last pulse interval" );
                duration_ms = 1;
            }
            WaveSegment ws = segments[0].Clone() as WaveSegment;
            ws.Duration_ms = duration_ms;
            AppendSegment( ws );
            // now append the other two segments
            AppendSegment( segments[1].Clone() as WaveSegment );
            AppendSegment( segments[2].Clone() as WaveSegment );
        }

        #endregion
        #region UNIT TEST
        #region UNIT TEST

        [TestFixture]
        public class TestFixture
        {
            [Test]
            public void Constructor()
            {
                int numReps = 1;
                double sfreq = 0;

                WaveParams wp = new WaveParams( numReps, sfreq );
                Assert.AreEqual( numReps, wp.numRepetitions );
                Assert.AreEqual( sfreq, wp.samplingFreq_Hz );
            }

            [Test]
            public void CopyConstructor()
            {
                int numReps = 5;
                double sfreq = 20000;

                WaveSegment.SegmentType segtype = new WaveSegment.SegmentType();
                segtype = WaveSegment.SegmentType.Const;

                WaveParams wpOrig = new WaveParams( numReps, sfreq );
                WaveParams wpCopy = (WaveParams) wpOrig.Clone();

                Assert.AreEqual( wpOrig.numRepetitions, wpCopy.numRepetitions );
                Assert.AreEqual( wpOrig.samplingFreq_Hz, wpCopy.samplingFreq_Hz );
                Assert.AreEqual( wpOrig.NumSegments, wpCopy.NumSegments );

                Console.WriteLine( "wp1.NumSegments = " + wpOrig.NumSegments );
                Console.WriteLine( "wp2.NumSegments = " + wpCopy.NumSegments );

                wpOrig.AppendSegment( new WaveSegment( segtype, 3, 4
                ) );
                wpOrig.AppendSegment( new WaveSegment( segtype, 6, 7
                ) );
                wpOrig.AppendSegment( new WaveSegment( segtype, 9, 10
                ) );

                Assert.AreNotEqual( wpOrig.NumSegments, wpCopy.NumSegments );
                Console.WriteLine( "wp1.NumSegments = " + wpOrig.NumSegments );
                Console.WriteLine( "wp2.NumSegments = " + wpCopy.NumSegments );

                wpCopy = (WaveParams) wpOrig.Clone();

                Assert.AreEqual( wpOrig.NumSegments, wpCopy.NumSegments );
                Console.WriteLine( "wp1.NumSegments = " + wpOrig.NumSegments );
                Console.WriteLine( "wp2.NumSegments = " + wpCopy.NumSegments );
            }

            [Test]
            public void WaveformGeneration_OneBiPhasicPulseRepetition()
            {
                int numReps = 1;
                double sfreq = 20000;

                WaveSegment.SegmentType segtype = new WaveSegment.SegmentType();
                segtype = WaveSegment.SegmentType.Const;

                WaveParams wp = new WaveParams( numReps, sfreq );   // 1 repetition of the waveform

                wp.AppendSegment( new WaveSegment( segtype, 1, 0 ) );
                wp.AppendSegment( new WaveSegment( segtype, 1, 100 ) );
                wp.AppendSegment( new WaveSegment( segtype, 1, -100 ) );
                wp.AppendSegment( new WaveSegment( segtype, 1, -50 ) );

                double[] wave;
                wp.GetContinuousWaveform( out wave );

                int waveDuration_pts = (int) ( wp.duration_ms * 20 );

                Assert.AreEqual( wave.Length, waveDuration_pts );

                Console.WriteLine( "wave.Length = " + wave.Length + "  duration_ms * 20 = " + waveDuration_pts );
                for ( int i = 0; i < wave.Length; i++ )
                {
                    Console.WriteLine( i + " : " + wave[i] );
                    if ( i < 20 )
                    {
                        Assert.AreEqual( wave[i], 0 );
                    }
                    else if ( i < 40 )
                    {
                        Assert.AreEqual( wave[i], 100 );
                    }
                    else if ( i < 60 )
                    {
                        Assert.AreEqual( wave[i], -100 );
                    }
                    else if ( i < 80 )
                    {
                        Assert.AreEqual( wave[i], -50 );
                    }
                }
            }

            [Test]
            public void WaveformGeneration_TwoBiPhasicPulseRepetitions()
            {
                int numReps = 2;
                double sfreq = 20000;

                WaveSegment.SegmentType segtype = new WaveSegment.SegmentType();
                segtype = WaveSegment.SegmentType.Const;

                WaveParams wp = new WaveParams( numReps, sfreq );

                wp.AppendSegment( new WaveSegment( segtype, 1, 0 ) );
                wp.AppendSegment( new WaveSegment( segtype, 1, 100 ) );
                wp.AppendSegment( new WaveSegment( segtype, 1, -100 ) );
                wp.AppendSegment( new WaveSegment( segtype, 1, -50 ) );

                double[] wave;
                wp.GetContinuousWaveform( out wave );

                int waveDuration_pts = (int) ( wp.duration_ms * 20 );

                Assert.AreEqual( wave.Length, waveDuration_pts );

                Console.WriteLine( "wave.Length = " + wave.Length + "  duration_ms * 20 = " + waveDuration_pts );
                for ( int i = 0; i < wave.Length; i++ )
                {
                    Console.WriteLine( i + " : " + wave[i] );
                    if ( i < 20 )
                    {
                        Assert.AreEqual( wave[i], 0 );
                    }
                    else if ( i < 40 )
                    {
                        Assert.AreEqual( wave[i], 100 );
                    }
                    else if ( i < 60 )
                    {
                        Assert.AreEqual( wave[i], -100 );
                    }
                    else if ( i < 80 )
                    {
                        Assert.AreEqual( wave[i], -50 );
                    }
                    else if ( i < 100 )
                    {
                        Assert.AreEqual( wave[i], 0 );
                    }
                    else if ( i < 120 )
                    {
                        Assert.AreEqual( wave[i], 100 );
                    }
                    else if ( i < 140 )
                    {
                        Assert.AreEqual( wave[i], -100 );
                    }
                    else if ( i < 160 )
                    {
                        Assert.AreEqual( wave[i], -50 );
                    }
                }
            }

            [Test]
            public void WaveformGeneration_OneRampRepetition()
            {
                int numReps = 1;
                double sfreq = 20000;

                WaveSegment.SegmentType segtype = new WaveSegment.SegmentType();
                segtype = WaveSegment.SegmentType.Ramp;

                WaveParams wp = new WaveParams( numReps, sfreq );
                wp.AppendSegment( new WaveSegment( segtype, 1, 0 ) );
                wp.AppendSegment( new WaveSegment( segtype, 1, 100 ) );
                wp.AppendSegment( new WaveSegment( segtype, 1, -100 ) );
                wp.AppendSegment( new WaveSegment( segtype, 1, -50 ) );

                double[] wave;
                wp.GetContinuousWaveform( out wave );

                int waveDuration_pts = (int) ( wp.duration_ms * 20 );

                Assert.AreEqual( wave.Length, waveDuration_pts );

                Console.WriteLine( "wave.Length = " + wave.Length + "  duration_ms * 20 = " + waveDuration_pts );
                for ( int i = 0; i < wave.Length; i++ )
                {
                    Console.WriteLine( i + " : " + wave[i] );
                }
            }
        }
        #endregion

        #endregion
    }
}
