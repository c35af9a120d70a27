using System;
using System.Linq;
using ZenbeLor.Tools.Diagnostics;
using NUnit.Framework;

namespace ZenbeLor.Mobius.NoStimAcquireMed64Data
{
    public class WaveParams : System.ICloneable
    {
        private int numRepetitions;
        private WaveSegment[] segments;

        private double samplingFreq_Hz;
        private double duration_ms;
        // amount of time between beginning of acquisition and beginning of stimulus
        private double leadIn_ms;

        // ------- WaveParams public methods ---------------
        /// <summary>
        /// Clone method that creates a copy
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            WaveParams temp = new WaveParams(this.numRepetitions, this.samplingFreq_Hz);
            temp.duration_ms = this.duration_ms;
            temp.leadIn_ms = this.leadIn_ms;
            if (this.segments == null)
            {
                temp.segments = null;
            }
            else 
            { 
                temp.segments = new WaveSegment[this.segments.Length];
                for (int i = 0; i < this.segments.Length; i++)
                {
                    temp.segments[i] = (WaveSegment)this.segments[i].Clone();
                }
            }
            return temp;
        }


        /// <summary>
        /// this copies a waveSegment
        /// </summary>
        /// <param name="segmentIndex"></param>
        /// <returns></returns>
        public WaveSegment GetSegment_cpy(int segmentIndex)
        {
            // check to make sure that the requested segment is in range
            if (segmentIndex < 0 || segmentIndex >= this.NumSegments) return null;
            else return (WaveSegment)this.segments[segmentIndex].Clone();
        }


        // ------------------- WaveParams Properties --------------------
        //
        public double Duration_ms { get { return this.duration_ms; } }
        public int NumTecellaSegments
        {
            get
            {
                if (this.segments == null) return 0;
                else
                {
                    int count = 0;
                    foreach (WaveSegment ws in this.segments)
                    {
                        if (ws.Type == WaveSegment.SegmentType.Const)
                        {
                            ++count;
                        }
                        else if (ws.Type == WaveSegment.SegmentType.Pulse)
                        {
                            count += 2;
                        }
                    }
                    return count;
                }
            }
        }
        public WaveSegment[] Segments { get { return this.segments; } }
        public int Repetitions 
        { 
            get 
            { 
                return this.numRepetitions; 
            }
            set
            {
                if (value < 1) 
                    throw PDebug.Ex(this, "Repetitions must be >= 1");
                this.numRepetitions = value;
                this.UpdateDuration();
            }
        }
        public int NumSegments 
        { 
            get
            {
                if (this.segments == null) return 0;
                else return this.segments.Length;
            } 
        }

        public double SamplingFreq_Hz 
        { 
            get 
            { 
                return this.samplingFreq_Hz; 
            }
            set
            {
                if (Double.IsNaN(value))
                    throw PDebug.Ex(this, "SamplingFreq_Hz cannot be set to NaN");
                else if (value < 1)
                    throw PDebug.Ex(this, "SamplingFreq_Hz must be >= 1");
                this.samplingFreq_Hz = value;
                UpdateDuration();
            }
        }

        public double LeadIn_ms 
        { 
            get 
            { 
                return this.leadIn_ms; 
            }
            set
            {
                if (Double.IsNaN(value))
                    throw PDebug.Ex(this, "LeadIn_ms cannot be set to NaN");
                else if (value < 0)           
                    throw PDebug.Ex(this, "LeadIn_ms must be >= 0");
                this.leadIn_ms = value;
                UpdateDuration();
            }
        }

        // -------------- WaveParams  constructor-------------
        public WaveParams(int numRepetitions, double samplingFreq_Hz)
        {
            this.numRepetitions = numRepetitions;
            this.samplingFreq_Hz = samplingFreq_Hz;
            this.segments = null;
        }

        // ------------ WaveParams  public methods -----------------

        /// <summary>
        /// append a WaveSegment
        /// </summary>
        /// <param name="newSegment"></param>
        public void AppendSegment(WaveSegment newSegment)
        {
            // if there are no segments
            if (this.segments == null)
            {
                this.segments = new WaveSegment[1];
                this.segments[0] = newSegment;
            }
            else
            {
                WaveSegment[] newSegments = new WaveSegment[this.segments.Length + 1];
                for (int i = 0; i < this.segments.Length; i++) newSegments[i] = this.segments[i];
                newSegments[newSegments.Length - 1] = newSegment;
                this.segments = newSegments;
            }
            this.UpdateDuration();
        }


        /// <summary>
        /// insert segment somewhere within the segment list
        /// </summary>
        /// <param name="index"></param>
        /// <param name="newSegment"></param>
        public void InsertSegment(int index, WaveSegment newSegment)
        {
            if (this.segments == null || index < 0 || index >= this.segments.Length) return;
            Array.Resize(ref this.segments, this.segments.Length + 1);
            for (int i = this.segments.Length - 1; i > index; i--) this.segments[i] = this.segments[i - 1];
            this.segments[index] = newSegment;
            this.UpdateDuration();
        }


        public void ReplaceSegment(int index, WaveSegment newSegment)
        {
            if (this.segments == null || index < 0 || index >= this.segments.Length || newSegment == null) return;
            this.segments[index] = newSegment;
            this.UpdateDuration();
        }


        /// <summary>
        /// delete a segment in the middle of segment list
        /// </summary>
        /// <param name="index"></param>
        public void DeleteSegment(int index)
        {
            if (this.segments == null ||index < 0 || index >= this.segments.Length) return;
            while ((index + 1) < this.segments.Length)
            {
                this.segments[index] = this.segments[++index];
            }
            Array.Resize(ref this.segments, this.segments.Length - 1);
            this.UpdateDuration();
        }


        /// <summary>
        /// delete all segments in the segment list
        /// </summary>
        public void DeleteAllSegments()
        {
            this.segments = null;
            UpdateDuration();
        }

        /// <summary>
        /// returns continuous waveform
        /// 
        /// This implementation differs from the original version by the fact that
        /// it does not use any caching, as processing time is not an issue for this
        /// device, the original version employed caching on request by 
        /// DeviceInstanceWaveParams which was needed in that apps toggle duty 
        /// state in case where it NumRepetitions = 1. That feature has been dropped
        /// for this application.
        /// </summary>
        /// <returns></returns>
        public string GetContinuousWaveform( out double[] waveform )
        {
            if (this.segments == null)
            {
                waveform = null;
                return "segments array is null";
            }
            return CreateWave(out waveform);
        }


        /// <summary>
        /// increments the amplitude of each segment by the amount specified by 
        /// amplitudeIncrement_uA. This is useful for operations that scan/ramp
        /// current in small steps.
        /// </summary>
        /// <param name="amplitudeIncrement_uA"></param>
        public void IncrementAmplitude( double amplitudeIncrement_uA )
        { 
            if (this.segments == null)
                return;
            for (int segi = 0; segi < this.segments.Length; segi++)
            {
                // if segment is null we are in serious error state that should
                // be handled properly
                if (this.segments[segi] == null)
                    throw PDebug.Ex(this, String.Format("segments[{0}] is null", segi));
                    
                if (this.segments[segi].Amplitude_uA > 0)
                {
                    this.segments[segi].Amplitude_uA += amplitudeIncrement_uA;
                    if (this.segments[segi].Amplitude_uA < 0) 
                        this.segments[segi].Amplitude_uA = 0; // clip ampl to prevent switching polarity
                }
                else if( this.segments[segi].Amplitude_uA < 0 )
                {
                    this.segments[segi].Amplitude_uA -= amplitudeIncrement_uA;
                    if( this.segments[segi].Amplitude_uA > 0 ) 
                        this.segments[segi].Amplitude_uA = 0; // clip ampl to prevent switching polarity
                }
          }
        }


        // ------------ WaveParams  private helper methods

        /// <summary>
        /// this method calculate the total duration of the signal that is
        /// then used to create the appropriate wave.
        /// </summary>
        private void UpdateDuration()
        {
            double d = 0.0;
            if (this.segments != null)
            {
                for (int i = 0; i < this.segments.Length; i++)
                {
                    if (this.segments[i] == null)
                        throw PDebug.Ex(this, String.Format("segments[{0}] is null", i));
                    d += this.segments[i].Duration_ms;
                }
                d *= this.numRepetitions;
            }
            this.duration_ms = Math.Round( this.leadIn_ms + d, 2 );
        }


        /// <summary>
        /// creates a continuous waveform for the beginning of the stimulus
        /// until the end of the stimulus
        /// </summary>
        /// <param name="wave"></param>
        /// <returns></returns>
        private string CreateWave(out double[] wave)
        {
            wave = null;
            // set up wave of 0's that we'll stuff with the desired data
            string result = this.CreateZeroArray(out wave);
            if (result != null) return result;

            // initialize variables for creating wave
            if(wave == null) return "wave is null";
            double currentSegmentStart_ms = 0;  // in terms of absolute timing from beginning of begin of stimulus output to device to end of stimulus output

            // stuff in lead in
            if (this.leadIn_ms > 0)
            {
                result = this.InsertSegment(
                    ref wave, WaveSegment.SegmentType.Const, 0.0, 0.0,
                    ref currentSegmentStart_ms, this.leadIn_ms);
                if (result != null) return result;
            }

            // build the waveform
            int repetitionCount = this.numRepetitions - 1; // number of reps - 1 to account for offset
            for (int j = 0; j <= repetitionCount; j++)
            {
                double priorStartAmplitude = 0.0;
                for (uint segi = 0; segi < this.segments.Length; segi++)
                {
                    double startAmplitude = this.segments[segi].Amplitude_uA;
                    double duration_ms = this.segments[segi].Duration_ms;
                    WaveSegment.SegmentType type = this.segments[segi].Type;
                    if (duration_ms > 0)
                    {
                        double endAmplitude;
                        if (type == WaveSegment.SegmentType.Const)
                        {
                            endAmplitude = startAmplitude;
                            result = this.InsertSegment(
                                ref wave, type, endAmplitude, startAmplitude, 
                                ref currentSegmentStart_ms, duration_ms
                            );
                        }
                        else if (type == WaveSegment.SegmentType.Ramp)
                        {
                            endAmplitude = priorStartAmplitude;
                            result = this.InsertSegment(
                                ref wave, type, endAmplitude, startAmplitude,
                                ref currentSegmentStart_ms, duration_ms
                            );
                        }
                        else if (type == WaveSegment.SegmentType.Pulse)
                        {
                            endAmplitude = startAmplitude;
                            // calculate the total number of samples in pulse
                            double ms_per_sample = 1000.0 / this.SamplingFreq_Hz;
                            int numSamples = (int)Math.Round(duration_ms / ms_per_sample);
                            int leadingSamples = numSamples / 2;
                            int trailingSamples = numSamples - leadingSamples;
                            double leadingSamples_ms = leadingSamples * ms_per_sample;
                            double trailingSamples_ms = trailingSamples * ms_per_sample;
                            result = this.InsertSegment(
                               ref wave, type, endAmplitude, startAmplitude,
                               ref currentSegmentStart_ms, leadingSamples_ms
                           );
                            result = this.InsertSegment(
                                ref wave, type, -endAmplitude, -startAmplitude,
                                ref currentSegmentStart_ms, trailingSamples_ms
                            );
                        }
                        else
                        {
                            return "Invalid waveform segment type";
                        }
                        if (result != null) return result;
                    }
                    priorStartAmplitude = startAmplitude;
                }
            }
            return null;
        }



        /// <summary>
        /// creates a zero array for generating the wave on the specified
        /// to be sent to the specified NI device / PCI card
        /// </summary>
        /// <param name="wave"></param>
        /// <returns></returns>
        private string CreateZeroArray(out double[] wave)
        {
            wave = null;
            string result;
            if (this.duration_ms <= 0)
            {
                result = "duration_ms = " + this.duration_ms + " out of range";
                return result;
            }
            if (this.samplingFreq_Hz <= 0)
            {
                result = "samplingFreq_Hz = " + this.samplingFreq_Hz + " out of range";
                return result;
            }
            uint waveDuration_pts = (uint)Math.Ceiling(
                (this.samplingFreq_Hz / 1000.0) * (this.duration_ms)
            );
            if (waveDuration_pts == 0) return "waveDuration_pts is zero";
            wave = new double[waveDuration_pts];
            return null;
        }

        /// <summary>
        /// Insert a wave segment 
        /// </summary>
        /// <param name="segType">WaveSegment.SegmentType</param>
        /// <param name="startAmplitude"></param>
        /// <param name="endAmplitude"></param>
        /// <param name="segmentStart_ms"></param>
        /// <param name="segmentDuration_ms"></param>
        /// <returns></returns>
        private string InsertSegment(
            ref double[] wave, 
            WaveSegment.SegmentType segType, double startAmplitude, double endAmplitude, 
            ref double segmentStart_ms, double segmentDuration_ms)
        {
            if (wave == null) return "wave is null";
            if (segmentStart_ms < 0) return "segmentStart_ms < 0";
            if (segmentDuration_ms <= 0) return "segmentDuration_ms <= 0";
            if( this.SamplingFreq_Hz <= 0 ) return "samplingFreq_Hz <= 0";
            long waveLength = wave.Length;
            double samples_per_ms = this.SamplingFreq_Hz / 1000.0;
            long startIndex = (long)Math.Floor(segmentStart_ms * samples_per_ms);
            long endIndex = (long)Math.Floor((segmentStart_ms + segmentDuration_ms) * samples_per_ms) - 1;
            if (endIndex < 0) endIndex = 0;
            if (endIndex > waveLength) return "inserted segment exceeds length of wave";
            long startIndexOfNextSegment = endIndex + 1;
            double ms_per_sample = 1 / samples_per_ms;
            double nextSegmentStart_ms = startIndexOfNextSegment * ms_per_sample;
            long actualStartIndexOfNextSegment = (long)Math.Floor(nextSegmentStart_ms * samples_per_ms);

            // Export the actual segment start time so that caller knows the 
            // exact start of next segment - if the caller tries to calculate
            // this independently because of round off errors it wil be off.
            segmentStart_ms = nextSegmentStart_ms;

            long actualStartIndex = startIndex;
            long actualEndIndex = endIndex;
            double thisStartAmplitude = startAmplitude;
            double thisEndAmplitude = endAmplitude;

            int wavei = 0;
            for (int i = (int)actualStartIndex; i < actualEndIndex; i++)
            {
                wavei = i - (int)actualStartIndex;
                if (segType == WaveSegment.SegmentType.Ramp)
                {
                    // this has been changed to count linear 
                    // points instead of analog hw points.
                    // modified for the 64Pin system.
                    wave[i] = YValueFromSlope(wavei, thisEndAmplitude, thisStartAmplitude,
                        actualEndIndex, actualStartIndex
                    );
                }
                else
                {
                    wave[i] = thisEndAmplitude;
                }
            }

            // fill out the rest of the wave
            for (int i = (int)actualEndIndex; i < wave.Length; i++) 
                wave[i] = thisEndAmplitude;
            if (wave == null) return "wave is null";
            return null;
        }
        
        /// <summary>
        /// given x-coordinate and slope, calculate y value
        /// </summary>
        /// <param name="x"></param>
        /// <param name="yf"></param>
        /// <param name="yi"></param>
        /// <param name="xf"></param>
        /// <param name="xi"></param>
        /// <returns></returns>
        private double YValueFromSlope(int x, double yf, double yi, double xf, double xi)
        {
            double slope = (xf - xi) != 0 ? (yf - yi) / (xf - xi) : 0;
            return yi + (x * slope);
        }

        #region MOBIUS_IMPLEMENTATION_SPECIFIC_SERVICES_VIA_EXTENSION

        /**
         * This section of the code is much like the extensions/mods
         * used in the original Mobius for restricted experimental protocols.
         * 
         * Although this is appropriate to the plugin and not to the 
         * core device/wave algorithms, we include it here and make
         * as appropriate refactoring after a few months of experience
         * with the device when such modifications have stabilized.
         * 
         */

        /// <summary>
        /// This provides an abstraction that allows a particular
        /// waveform timing to be specified w.r.t repetitions, timing
        /// of each repetition, etc.
        /// </summary>
        /// <param name="reps"></param>
        public void AppendRepeatPulses(int reps)
        {
            if (reps < 1) reps = 0;
            else reps--;

            for (int j = 0; j < reps; j++)
            {
                this.AppendSegment(segments[0].Clone() as WaveSegment);
                this.AppendSegment(segments[1].Clone() as WaveSegment);
                this.AppendSegment(segments[2].Clone() as WaveSegment);
            }
        }


        /// <summary>
        /// This specifies a different time interval 
        /// for the last repetition
        /// </summary>
        /// <param name="duration_ms"></param>
        public void AppendLastPulse(double duration_ms)
        {
            // We can't have 0 interval
            if (duration_ms == 0)
            {
                PDebug.Tag("In WaveParams.AppendlastPulse: Cannot have 0 duration for last pulse interval");
                duration_ms = 1;
            }

            // A copy of the 1st segment gets the duration for the last
            //  pulse only. The other segments are copied unchanged
            WaveSegment temp = segments[0].Clone() as WaveSegment;
            temp.Duration_ms = duration_ms;
            this.AppendSegment(temp);
            this.AppendSegment(segments[1].Clone() as WaveSegment);
            this.AppendSegment(segments[2].Clone() as WaveSegment);
        }

        #endregion

        #region WAVE_PARAM_TEST_FIXTURE
        [TestFixture]
        public class TestFixture
        {
            #region TEST_FOR_CLONE_CREATION
            /// <summary>
            /// assert that the fields set by the WaveParams constructor have the
            /// expected values
            /// </summary>
            [Test]
            public void Constructor()
            {
                // set tested configuration 
                int numReps = 1;
                double samplingFreq = 0.0; // bogus value to check on command

                // do test
                WaveParams w = new WaveParams(numReps, samplingFreq);

                // assert pass conditions
                NUnit.Framework.Assert.AreEqual(numReps, w.numRepetitions);
                NUnit.Framework.Assert.AreEqual(samplingFreq, w.samplingFreq_Hz);
            }



            /// <summary>
            /// assert that the fields in the clone are the same as the cloned object
            /// for both default case and non-default case.
            /// </summary>
            [Test]
            public void CopyConstructor()
            {
                // set tested configuration 
                int numReps = 5;
                double samplingFreq = 2e4;
                WaveSegment.SegmentType type = WaveSegment.SegmentType.Const;
                WaveParams wp1 = new WaveParams(numReps, samplingFreq);
                WaveParams wp2 =(WaveParams) wp1.Clone();

                // assert that for default case with 0 segments, clone resulted in
                // copy.
                NUnit.Framework.Assert.AreEqual(wp1.numRepetitions, wp2.numRepetitions);
                NUnit.Framework.Assert.AreEqual(wp1.samplingFreq_Hz, wp2.samplingFreq_Hz);
                NUnit.Framework.Assert.AreEqual(wp1.NumSegments, wp2.NumSegments);
                Console.WriteLine("wp1.NumSegments = " + wp1.NumSegments);
                Console.WriteLine("wp2.NumSegments = " + wp2.NumSegments);

                // load up wp1 with a couple of segments...
                WaveSegment ws3 = new WaveSegment(type, 3.0, 4.0);
                WaveSegment ws6 = new WaveSegment(type, 6.0, 7.0);
                WaveSegment ws9 = new WaveSegment(type, 9.0, 10.0);
                wp1.AppendSegment(ws3);
                wp1.AppendSegment(ws6);
                wp1.AppendSegment(ws9);

                // assert that clone no longer has equal number.
                NUnit.Framework.Assert.AreNotEqual(wp1.NumSegments, wp2.NumSegments);
                Console.WriteLine("wp1.NumSegments = " + wp1.NumSegments);
                Console.WriteLine("wp2.NumSegments = " + wp2.NumSegments);

                // create a new clone and asssert it has the proper number 
                // of segments
                wp2 = (WaveParams)wp1.Clone();
                NUnit.Framework.Assert.AreEqual(wp1.NumSegments, wp2.NumSegments);
                Console.WriteLine("wp1.NumSegments = " + wp1.NumSegments);
                Console.WriteLine("wp2.NumSegments = " + wp2.NumSegments);
            }
            #endregion

            #region TEST_FOR_WAVEFORM_GENERATION
            /// <summary>
            /// create a waveparam that has 4 segments representing
            /// 1 repetition of a biphasic pulse and assert that we get the
            /// expected pattern out.
            /// </summary>
            [Test]
            public void WaveformGeneration_OneBiPhasicPulseRepetition()
            {
                int    numReps = 1;
                double samplingFreq = 2e4;
                WaveSegment.SegmentType type = WaveSegment.SegmentType.Const;
                WaveSegment ws1 = new WaveSegment(type, 1.0, 0.0);
                WaveSegment ws2 = new WaveSegment(type, 1.0, 100.0);
                WaveSegment ws3 = new WaveSegment(type, 1.0, -100.0);
                WaveSegment ws4 = new WaveSegment(type, 1.0, -50.0);
                WaveParams wp = new WaveParams(numReps, samplingFreq);
                wp.AppendSegment(ws1);
                wp.AppendSegment(ws2);
                wp.AppendSegment(ws3);
                wp.AppendSegment(ws4);
                double[] wave;
                wp.GetContinuousWaveform( out wave );
                // expected length is the duration times the samples per ms
                int expectedLength = (int)(wp.duration_ms * (samplingFreq / 1000));
                NUnit.Framework.Assert.AreEqual(wave.Length, expectedLength);
                Console.WriteLine("wave.Length = " + wave.Length + "  duration_ms * 20 = " + expectedLength);
               double  ms_per_sample = 1000.0 / samplingFreq;
          
               int samples = (int)(1 / ms_per_sample);

                for (int i = 0; i < wave.Length; i++)
                {
                    int x = 1;
                    Console.WriteLine(i.ToString() + " : " + wave[i].ToString());
                     if (i < (samples * x))
                         NUnit.Framework.Assert.AreEqual(wave[i], 0);
                     else if ((i >= (samples * x)) && (i < (samples * (x + 1))))
                         NUnit.Framework.Assert.AreEqual(wave[i], 100);
                     else if ((i >= (samples * (x + 1))) && (i < (samples * (x + 2))))
                         NUnit.Framework.Assert.AreEqual(wave[i], -100);
                     else if ((i >= (samples * (x + 2))) && (i < (samples * (x + 3))))
                         NUnit.Framework.Assert.AreEqual(wave[i], -50);
                }
            }


            /// <summary>
            /// create a waveparam that has 4 segments representing
            /// 2 repetition of a biphasic pulse and assert that we get the
            /// expected pattern out.
            /// </summary>
            [Test]
            public void WaveformGeneration_TwoBiPhasicPulseRepetitions()
            {
                int numReps = 2;
                double samplingFreq = 2e4;
                WaveSegment.SegmentType type = WaveSegment.SegmentType.Const;
                WaveSegment ws1 = new WaveSegment(type, 1.0, 0.0);
                WaveSegment ws2 = new WaveSegment(type, 1.0, 100.0);
                WaveSegment ws3 = new WaveSegment(type, 1.0, -100.0);
                WaveSegment ws4 = new WaveSegment(type, 1.0, -50.0);
                WaveParams wp = new WaveParams(numReps, samplingFreq);
                wp.AppendSegment(ws1);
                wp.AppendSegment(ws2);
                wp.AppendSegment(ws3);
                wp.AppendSegment(ws4);
                double[] wave;
                wp.GetContinuousWaveform(out wave);
                // expected length is the duration times the samples per ms
                int expectedLength = (int)(wp.duration_ms * (samplingFreq / 1000));
                NUnit.Framework.Assert.AreEqual(wave.Length, expectedLength);
                Console.WriteLine("wave.Length = " + wave.Length + "  duration_ms * 20 = " + expectedLength);
                double ms_per_sample = 1000.0 / samplingFreq;
                int samples = (int)(1 / ms_per_sample);
  
                for (int i = 0; i < wave.Length; i++)
                {
                    Console.WriteLine(i.ToString() + " : " + wave[i].ToString());
                    if( i < samples )
                            NUnit.Framework.Assert.AreEqual( wave[i], 0);
                     else if (i < (samples * 2) )
                            NUnit.Framework.Assert.AreEqual(wave[i], 100);
                     else if (i < (samples * 3)  )
                            NUnit.Framework.Assert.AreEqual(wave[i], -100);
                     else if (i < ( samples * 4 ))
                            NUnit.Framework.Assert.AreEqual(wave[i], -50);
                    else if (i < (samples * 5))
                         NUnit.Framework.Assert.AreEqual(wave[i], 0);
                     else if (i < (samples * 6))
                            NUnit.Framework.Assert.AreEqual(wave[i], 100);
                     else if (i < (samples * 7))
                            NUnit.Framework.Assert.AreEqual(wave[i], -100);
                     else if (i < (samples * 8))
                            NUnit.Framework.Assert.AreEqual(wave[i], -50);
                }
            }


            /// <summary>
            /// create a waveparam that has 4 segments representing
            /// 1 repetition of a tri-phasic ramped pulse, assert the
            /// length and print the pattern out.
            /// </summary>
            //******************************************************
            //  Test not directly usable for MED64 configuration because of 
            //   special transformation
            //******************************************************
            [Test]
            public void WaveformGeneration_OneRampRepetition()
            {
                int numReps = 1;
                double samplingFreq = 2e4;
                WaveSegment.SegmentType type = WaveSegment.SegmentType.Ramp;
                WaveSegment ws1 = new WaveSegment(type, 1.0, 0.0);
                WaveSegment ws2 = new WaveSegment(type, 1.0, 100.0);
                WaveSegment ws3 = new WaveSegment(type, 1.0, -100.0);
                WaveSegment ws4 = new WaveSegment(type, 1.0, -50.0);
                WaveParams wp = new WaveParams(numReps, samplingFreq);
                wp.AppendSegment(ws1);
                wp.AppendSegment(ws2);
                wp.AppendSegment(ws3);
                wp.AppendSegment(ws4);
               
                double[] wave;
                wp.GetContinuousWaveform(out wave);
                // expected length is the duration times the samples per ms
                int expectedLength = (int)(wp.duration_ms * (samplingFreq / 1000));
                NUnit.Framework.Assert.AreEqual(wave.Length, expectedLength);
                Console.WriteLine("wave.Length = " + wave.Length + "  duration_ms * 20 = " + expectedLength);

                for (int i = 0; i < wave.Length; i++)
                {
                    Console.WriteLine(i.ToString() + " : " + wave[i].ToString());
                }
            }
            #endregion
        }
        #endregion
    }
}
