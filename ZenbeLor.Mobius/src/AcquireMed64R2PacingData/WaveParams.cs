/*
 * Describes a stimulus waveform as an ordered array of WaveSegment objects, plus a repetition
 * count, a lead-in time and a sampling frequency, and renders it into a sampled array of
 * amplitudes. Every method that changes the segments, the repetitions, the lead-in or the sampling
 * frequency calls UpdateDuration, so the cached duration_ms tracks the current shape.
 * GetContinuousWaveform sizes a zero array from that duration with CreateZeroArray. CreateWave
 * then writes the lead-in and each segment, repetition after repetition, through the private
 * InsertSegment, which advances a shared start time. The profiling helpers rebuild the array from
 * its first three segments, and nested NUnit tests check cloning and rendering.
 */
using System;
using System.Diagnostics;
using System.Linq;
using NUnit.Framework;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.AcquireMed64R2Data;

namespace ZenbeLor.Mobius.AcquireMed64R2PacingData
{
    /// <summary>
    /// Holds one waveform definition; Clone gives a copy whose segment array and segment objects
    /// are separate from this one's.
    /// </summary>
    public class WaveParams : ICloneable
    {
        /// <summary>
        /// Number of passes CreateWave makes over the segment array; UpdateDuration multiplies the
        /// summed segment time by it.
        /// </summary>
        private int numRepetitions;
        /// <summary>
        /// Kept, validated and cloned here, but no duration or sample calculation in this class
        /// reads it.
        /// </summary>
        private int numAppendings;
        /// <summary>
        /// Null means no segments; DeleteSegment can also leave an empty array, which NumSegments
        /// reports as 0 just like null.
        /// </summary>
        private WaveSegment[] segments;
        /// <summary>
        /// Used both to size the output array and to map milliseconds to sample indices, at
        /// samplingFreq_Hz / 1000 samples per millisecond.
        /// </summary>
        private double samplingFreq_Hz;
        /// <summary>
        /// Cached total length, lead-in included; it stays 0 after construction until some method
        /// calls UpdateDuration.
        /// </summary>
        private double duration_ms;
        /// <summary>
        /// Flat zero-amplitude time placed once before the first repetition; it is not multiplied
        /// by numRepetitions.
        /// </summary>
        private double leadIn_ms;

        /// <summary>
        /// Get a copy of one of the segments in the waveform
        /// </summary>
        /// <param name="segmentIndex"></param>
        /// <returns></returns>
        public WaveSegment GetSegment_cpy(int segmentIndex)
        {
            // An index outside the array, or a null array, gives null rather than an exception.
            if (segmentIndex < 0 || segmentIndex >= NumSegments)
                return null;
            // Returns a clone, so changes to the returned segment leave this waveform and its
            // cached duration untouched.
            return (WaveSegment) segments[segmentIndex].Clone();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="numRepetitions">Number of times to repeat the wave segments</param>
        /// <param name="samplingFreq_Hz">Stimulator sampling frequency in Hz.</param>
        public WaveParams(int numRepetitions, int numAppendings, double samplingFreq_Hz)
        {
            this.numRepetitions = numRepetitions;
            this.numAppendings = numAppendings;
            this.samplingFreq_Hz = samplingFreq_Hz;
            segments = null;
        }
        
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The constructor leaves duration_ms at 0, so the cached duration and lead-in are
            // copied explicitly instead of being recomputed.
            var result = new WaveParams(numRepetitions, numAppendings, samplingFreq_Hz);

            result.duration_ms = duration_ms;
            result.leadIn_ms = leadIn_ms;

            // A null array stays null in the copy instead of becoming an empty array, because the
            // two states render differently.
            if (segments == null)
            {
                result.segments = null;
                return result;
            }

            //copy segment array elements
            result.segments = new WaveSegment[segments.Length];
            // Each segment is cloned, so editing a segment of one waveform does not change the
            // other.
            for (int i = 0; i < segments.Length; i++)
                result.segments[i] = (WaveSegment) segments[i].Clone();

            return result;
        }
        
        /// <summary>
        /// Duration of the stimulus waveform in milliseconds
        /// </summary>
        public double Duration_ms
        {
            get { return duration_ms; }
        }

        /// <summary>
        /// The number of actual segments that will be sent to the Tecella.
        /// This takes into account that twophase pulse segments have
        /// to be split into two sequential Tecella segments
        /// </summary>
        public int NumTecellaSegments
        {
            get
            {
                // Counts hardware segments: a Const segment adds 1, a Pulse adds 2 for its two
                // halves, and any other type, Ramp included, adds nothing. For example, [Const,
                // Pulse, Ramp] gives 3.
                if (segments == null)
                    return 0;

                int count = 0;

                foreach (WaveSegment s in segments)
                {
                    if (s.Type == WaveSegment.SegmentType.Const)
                        count++;
                    else if (s.Type == WaveSegment.SegmentType.Pulse)
                        count += 2;
                }

                return count;
            }
        }

        /// <summary>
        /// waveform segments array
        /// </summary>
        public WaveSegment[] Segments
        {
            // Returns the live internal array, not a copy; editing its elements in place bypasses
            // UpdateDuration, so Duration_ms can go stale.
            get { return segments; }
        }

        /// <summary>
        /// Number of times the entire stimulus is repeated
        /// </summary>
        public int Repetitions
        {
            get { return numRepetitions; }
            set
            {
                // Rejects values below 1 here, although the constructor stores any value it is
                // given.
                if (value < 1)
                    throw PDebug.Ex(this, "Repetitions must be >= 1");

                numRepetitions = value;
                // Repetitions scale the segment time, so the cached duration must be recomputed.
                UpdateDuration();
            }
        }

        /// <summary>
        /// Number of appendings
        /// </summary>
        public int Appendings
        {
            get { return numAppendings; }
            set
            {
                // Changing appendings does not call UpdateDuration, because appendings play no
                // part in the duration.
                if (value < 1)
                    throw PDebug.Ex(this, "Repetitions must be >= 1");

                numAppendings = value;
            }
        }


        /// <summary>
        /// Number of segments that define the waveform
        /// </summary>
        public int NumSegments
        {
            get
            {
                if (segments != null)
                    return segments.Length;
                return 0;
            }
        }

        /// <summary>
        /// Stimulator sampling frequency in Hz
        /// </summary>
        public double SamplingFreq_Hz
        {
            get { return samplingFreq_Hz; }
            set
            {
                // NaN is tested first because NaN < 1.0 is false and would otherwise slip past the
                // range check below.
                if (Double.IsNaN(value))
                    throw PDebug.Ex(this, "SamplingFreq_Hz cannot be set to NaN");

                // The duration does not depend on frequency, but UpdateDuration is still called
                // after storing the value.
                if (value < 1.0)
                    throw PDebug.Ex(this, "SamplingFreq_Hz must be >= 1");

                samplingFreq_Hz = value;
                UpdateDuration();
            }
        }

        /// <summary>
        /// Lead-In duration prior to the stimulus waveform segments
        /// </summary>
        public double LeadIn_ms
        {
            get { return leadIn_ms; }
            set
            {
                // NaN is tested separately because NaN < 0.0 is false.
                if (Double.IsNaN(value))
                    throw PDebug.Ex(this, "LeadIn_ms cannot be set to NaN");

                if (value < 0.0)
                    throw PDebug.Ex(this, "LeadIn_ms must be >= 0");

                leadIn_ms = value;
                // The lead-in is added once to the total, after the repeated segment time.
                UpdateDuration();
            }
        }

        /// <summary>
        /// Add a waveform segment to the end of the waveform
        /// </summary>
        /// <param name="newSegment"></param>
        public void AppendSegment(WaveSegment newSegment)
        {
            if (segments == null)
            {
                // The first append creates a one-element array in place of null.
                segments = new WaveSegment[1];  
                segments[0] = newSegment;
            }
            else
            {
                // Every append copies the whole array into one that is a single element longer, so
                // building n segments costs O(n²) copies.
                var temp = new WaveSegment[segments.Length + 1];
                
                for (int i = 0; i < segments.Length; i++)
                    temp[i] = segments[i];

                temp[temp.Length - 1] = newSegment;
                segments = temp;
            }

            UpdateDuration();
        }

        public void InsertSegment(int index, WaveSegment newSegment)
        {
            // Works only at an existing position, so it cannot insert into an empty waveform or at
            // the end; AppendSegment covers both. A null newSegment is not filtered out here.
            if (segments == null || index < 0 || index >= segments.Length)
                return;

            // Grows by one slot, then shifts right from the end down to index+1. For example,
            // [A,B,C] with X at 1 becomes [A,B,C,null], then [A,B,B,C], then [A,X,B,C].
            Array.Resize(ref segments, segments.Length + 1);

            for (int i = segments.Length-1; i > index; i--)
                segments[i] = segments[i - 1];

            segments[index] = newSegment;
            UpdateDuration();
        }

        /// <summary>
        /// will replace the segment at the index with the new one
        /// </summary>
        /// <param name="index">segment position (0 based)</param>
        /// <param name="newSegment">new waveform segment data</param>
        public void ReplaceSegment(int index, WaveSegment newSegment)
        {
            // Out-of-range indices and null segments are silently ignored, so a failed call looks
            // the same as a successful one.
            if (segments == null || index < 0 || index >= segments.Length || newSegment == null)
                return;

            segments[index] = newSegment;
            UpdateDuration();
        }

        /// <summary>
        /// will delete the segment at the specified index, will shift all segments
        /// following the deleted segment into its place.
        /// </summary>
        /// <param name="index">position of the segment to delete, 0-based</param>
        public void DeleteSegment(int index)
        {
            if (segments == null || index < 0 || index >= segments.Length)
                return;

            // Shifts each later segment one place left, overwriting the deleted one. The last slot
            // then holds a duplicate reference, which the resize drops.
            for (;index + 1 < segments.Length; index++)
                segments[index] = segments[index + 1];

            // Deleting the only segment leaves an empty array, not null. GetContinuousWaveform
            // then gets past its null check but can still fail in CreateZeroArray when no lead-in
            // is set.
            Array.Resize(ref segments, segments.Length - 1);

            UpdateDuration();
        }

        /// <summary>
        /// Delete all waveform segments
        /// </summary>
        public void DeleteAllSegments()
        {
            // Setting the array to null, rather than to an empty array, makes
            // GetContinuousWaveform return its "segments array is null" message.
            segments = null;
            UpdateDuration();
        }

        /// <summary>
        /// Calculate the continuous waveform for this waveform
        /// </summary>
        /// <param name="waveform">Calculated waveform</param>
        /// <returns>Error message or null on success</returns>
        public string GetContinuousWaveform(out double[] waveform)
        {
            // Only a null array is caught here; every other check happens in CreateZeroArray and
            // InsertSegment.
            if (segments == null)
            {
                waveform = null;
                return "segments array is null";
            }

            return CreateWave(out waveform);
        }

        /// <summary>
        /// Add or subtract a fixed amount from the magnitude of all segments of the stimulus waveform.
        /// Segment amplitudes never cross zero.
        /// </summary>
        /// <param name="amplitudeIncrement_uA">Amount to change the value of all stimulus segments</param>
        public void IncrementAmplitude(double amplitudeIncrement_uA)
        {
            // Does not call UpdateDuration, since only amplitudes change.
            if (segments == null)
                return;

            for (int i = 0; i < segments.Length; i++)
            {
                if (segments[i] == null)
                    throw PDebug.Ex(this, String.Format("segments[{0}] is null", i));

                // Moves each segment's magnitude by the increment while keeping its sign, and
                // clamps at zero. For example, with an increment of 5, -3 becomes -8, and with -5,
                // +3 goes to -2 and is clamped to 0. A segment already at 0 is skipped, so it
                // never moves again.
                if (segments[i].Amplitude_uA > 0.0)
                {
                    segments[i].Amplitude_uA += amplitudeIncrement_uA;
                    if (segments[i].Amplitude_uA < 0.0)
                        segments[i].Amplitude_uA = 0.0;
                }
                else if (segments[i].Amplitude_uA < 0.0)
                {
                    segments[i].Amplitude_uA -= amplitudeIncrement_uA;
                    if (segments[i].Amplitude_uA > 0.0)
                        segments[i].Amplitude_uA = 0.0;
                }
            }
        }

        /// <summary>
        /// Compute the waveform duration
        /// </summary>
        private void UpdateDuration()
        {
            // Total = lead-in + (sum of segment durations × repetitions), rounded to 2 decimals.
            // For example, four 1 ms segments, 2 repetitions and a 0.5 ms lead-in give 8.5.
            double d = 0.0;
            if (segments != null)
            {
                for (int i = 0; i < segments.Length; i++)
                {
                    if (segments[i] == null)
                        throw PDebug.Ex(this, String.Format("segments[{0}] is null", i));

                    d += segments[i].Duration_ms;
                }
                //multiply by repeats
                d *= numRepetitions;
            }

            // Rounding to hundredths keeps floating-point sums such as 0.1+0.2 from adding a
            // fractional sample when CreateZeroArray takes the ceiling.
            duration_ms = Math.Round(leadIn_ms + d, 2);
        }

        
        /// <summary>
        /// Sums the durations of at most the first three segments, once, with no lead-in and no
        /// repetition factor; gives 0.0 when there are no segments.
        /// </summary>
        public double GetFirstPulseDuration()
        {
            if (segments == null)
                return 0.0;
            
            int last = segments.Length;
            // Three matches the stimulus / no-stimulus / DC-pulse group that
            // UpdateStimulusRepsAndLastPulse keeps at the front of the array.
            const int MAX_FIRST_PULSE = 3; 
            if (segments.Length > MAX_FIRST_PULSE)
                last = MAX_FIRST_PULSE;

            double d = 0.0;
            for (int i = 0; i < last; i++)
            {
                if (segments[i] == null)
                    throw PDebug.Ex(this, String.Format("segments[{0}] is null", i));

                d += segments[i].Duration_ms;
            }

            return d;
        }

        /// <summary>
        /// Create a continuous waveform from this waveform
        /// </summary>
        /// <param name="wave"></param>
        /// <returns>Error message or null on success</returns>
        private string CreateWave(out double[] wave)
        {
            // Renders in two stages: allocate a zero array sized from duration_ms, then overwrite
            // it segment by segment in time order, with start_ms carrying each segment's end time
            // into the next call.
            wave = null;
            string failed;

            // This depends on duration_ms being current; a waveform whose mutators were never
            // called still has duration 0 and fails here.
            failed = CreateZeroArray(out wave);
            if (failed != null)
                return failed;

            if (wave == null)
                return "wave is null";

            double start_ms = 0.0;

            //insert lead-in
            if (leadIn_ms > 0.0)
            {
                // The lead-in is rendered as a Const segment with amplitude 0, starting at 0 ms.
                // Its end time, in start_ms, becomes the first segment's start.
                failed = InsertSegment(ref wave, WaveSegment.SegmentType.Const, 0, 0, ref start_ms, leadIn_ms);
                if (failed != null)
                    return failed;
            }

            // start_ms is not reset between repetitions, so each pass continues where the previous
            // one ended.
            for (int cnt = 0; cnt < numRepetitions; cnt++)
            {
                // Reset for each repetition, so a Ramp in the first position always starts from 0
                // rather than from the last segment of the previous pass.
                double previousValue = 0;
                for (uint index = 0; index < segments.Length; index++)
                {
                    double amplitude = segments[index].Amplitude_uA;
                    double duration = segments[index].Duration_ms;
                    WaveSegment.SegmentType segType = segments[index].Type;

                    // Segments with zero or negative duration write nothing, but their amplitude
                    // still becomes previousValue for a following ramp.
                    if (duration > 0.0)
                    {
                        //CONST
                        if (segType == WaveSegment.SegmentType.Const)
                        {
                            double value = (double) amplitude;
                            failed = InsertSegment(ref wave, segType, value, amplitude, ref start_ms, duration);
                        }
                        //RAMP
                        else if (segType == WaveSegment.SegmentType.Ramp)
                        {
                            // A ramp runs from the previous segment's amplitude to its own, so it
                            // needs no start value of its own.
                            double oldValue = (double) previousValue;
                            failed = InsertSegment(ref wave, segType, oldValue, amplitude, ref start_ms, duration);
                        }
                        //PULSE
                        else if (segType == WaveSegment.SegmentType.Pulse)
                        {
                            // A pulse is drawn as two halves: +amplitude, then -amplitude, with
                            // the same time on both sides.
                            double pulseValue = (double) amplitude;
                            // One sample period in milliseconds; at 20000 Hz it is 0.05 ms.
                            double period_ms = 1000.0 / SamplingFreq_Hz;
                            // Converts the duration to a whole number of samples, then gives any
                            // odd sample to the second half. For example, 1.05 ms at 20 kHz is 21
                            // points: 10 positive and 11 negative.
                            int pulseDuration_pts = (int) Math.Round((double) (duration / period_ms));
                            int halfPeriod_pts = pulseDuration_pts / 2;
                            int remainder_pts = pulseDuration_pts - halfPeriod_pts;

                            // The half durations are whole multiples of the sample period, so each
                            // half lines up with sample boundaries in InsertSegment.
                            double halfPeriod_ms = halfPeriod_pts * period_ms;
                            double remainder_ms = remainder_pts * period_ms;

                            // Each call advances start_ms, so the negative half begins exactly
                            // where the positive half ends.
                            failed = InsertSegment(ref wave, segType, pulseValue, amplitude, ref start_ms, halfPeriod_ms);
                            failed = InsertSegment(ref wave, segType, -pulseValue, -amplitude, ref start_ms, remainder_ms);
                        }
                        else
                            return "Invalid waveform segment type";

                        if (failed != null)
                            return failed;
                    }

                    // Recorded after every segment, rendered or not, for a ramp that may follow.
                    previousValue = amplitude;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a reason string and leaves wave null when the duration or the frequency is not
        /// positive.
        /// </summary>
        private string CreateZeroArray(out double[] wave)
        {
            wave = null;

            string reason;
            if (duration_ms <= 0.0)
            {
                reason = "duration_ms = " + duration_ms + " out of range";
                return reason;
            }

            if (samplingFreq_Hz <= 0.0)
            {
                reason = "samplingFreq_Hz = " + samplingFreq_Hz + " out of range";
                return reason;
            }

            // Length = ceil(samples per ms × duration_ms). For example, 20000 Hz and 4 ms give 80
            // samples, and 8 ms give 160.
            uint arrayLength = (uint) Math.Ceiling(samplingFreq_Hz / 1000.0 * duration_ms);
            if (arrayLength == 0)
                return "waveDuration_pts is zero";

            wave = new double[arrayLength];

            return null;
        }

        /// <summary>
        /// Insert a segment into the wave Y value array.  The Y value array will
        /// hold the continuous time independant waveform.  Each segment of the wave
        /// can be any combination of three basic shapes: CONST, RAMP & PULSE.
        /// </summary>
        /// <param name="wave">stim wave Y array</param>
        /// <param name="segType">segment shape ID</param>
        /// <param name="startAmplitude">Y starting value of this segment</param>
        /// <param name="endAmplitude">Y ending value of the segment</param>
        /// <param name="segmentStart_ms">starting time of the segment</param>
        /// <param name="segmentDuration_ms">segment total duration</param>
        /// <returns></returns>
        private string InsertSegment(ref double[] wave, WaveSegment.SegmentType segType, double startAmplitude, double endAmplitude, ref double segmentStart_ms, double segmentDuration_ms)
        {
            // Writes one segment into wave starting at segmentStart_ms. On success it moves
            // segmentStart_ms to the segment's end, snapped to the sample grid.
            if (wave == null)
                return "wave is null";
            if (segmentStart_ms < 0.0)
                return "segmentStart_ms < 0";
            if (segmentDuration_ms <= 0.0)
                return "segmentDuration_ms <= 0";
            if (samplingFreq_Hz <= 0)
                return "samplingFreq_Hz <= 0";

            long waveLen = wave.Length;
            // At 20000 Hz this is 20 samples per millisecond.
            double samplesPerMillisecond = (samplingFreq_Hz / 1000.0);
            // The first sample index is rounded down. For example, a start of 1.0 ms at 20
            // samples/ms gives startX 20.
            long startX = (long) Math.Floor((double) segmentStart_ms * samplesPerMillisecond);
            // endX is the last sample inside the segment. For example, start 1.0 ms with duration
            // 1.0 ms gives floor(40) - 1 = 39.
            long endX = (long) Math.Floor((segmentStart_ms + segmentDuration_ms) * samplesPerMillisecond) - 1;
            // A segment that ends before the first sample boundary is held at index 0 so the index
            // stays valid.
            if (endX < 0)
                endX = 0;
            // endX equal to waveLen is still accepted; in that case the tail fill below writes
            // nothing.
            if (endX > waveLen)
                return "inserted segment exceeds length of wave";

            // Because endX + 1 equals the floored end sample, segmentLen is a sample count from
            // time zero, not from startX.
            long segmentLen = endX + 1;
            double period_ms = 1.0 / (double) samplesPerMillisecond;
            // newStartTime is the segment's end snapped to a sample boundary. For example, 40
            // samples × 0.05 ms gives 2.0 ms.
            double newStartTime = segmentLen * period_ms;

            System.Diagnostics.Debug.WriteLine("waveLen = " + waveLen + "  wordsPerPeriod = " + samplesPerMillisecond + "  startX = " + startX + "  endX = " + endX + "  segmentLen = " + segmentLen + "  period_ms = " + period_ms);

            System.Diagnostics.Debug.WriteLine("waveLen = " + waveLen + "  samplesPerSecond = " + samplesPerMillisecond + " newStartTime_ms = " + newStartTime);
            // Only writes a debug message when the snapped end is not the end of the wave, which
            // is true for every segment but the last; nothing in the output changes.
            if (Math.Floor(newStartTime * samplesPerMillisecond) != waveLen)
                System.Diagnostics.Debug.WriteLine("samplesPerSecond < waveLen!!!!!!!!!!");

            // Passing the snapped end back by ref is what chains consecutive segments without gaps
            // or overlaps.
            segmentStart_ms = newStartTime;

            double rampY = 0.0;
            int insertIndex = 0;

            // Fills from startX up to, but not including, endX; sample endX is set by the tail
            // fill below.
            for (int x = (int) startX; x < endX; x++)
            {
                insertIndex = (int) (x - startX);

                if(segType == WaveSegment.SegmentType.Ramp)
                {
                  // The offset from startX is used as x. For example, a ramp from 0 to 100 with
                  // startX 20 and endX 39 has slope 100/19, so index 20 gets 0, index 38 gets
                  // about 94.7, and index 39 gets 100 from the tail fill.
                  rampY = YValueFromSlope(insertIndex, endAmplitude, startAmplitude, endX, startX);
                  wave[x] = rampY;
                }
                else
                  wave[x] = endAmplitude;
            }
            // Sets everything from endX to the end of the array to the end amplitude. Later
            // segments overwrite their own part, so after the last segment the final value is held
            // to the end.
            for (int i = (int) endX; i < wave.Length; i++)
                wave[i] = endAmplitude;

            if (wave == null)
                return "wave is null";
            return null;
        }

        /// <summary>
        /// get y value on line given two points
        /// </summary>
        /// <param name="x"></param>
        /// <param name="yf"></param>
        /// <param name="yi"></param>
        /// <param name="xf"></param>
        /// <param name="xi"></param>
        /// <returns></returns>
        private double YValueFromSlope(int x, double yf, double yi, double xf, double xi)
        {
            // A zero-width span gives slope 0, so the result is just yi instead of a division by
            // zero.
            double slope = (xf - xi) != 0 ? (yf - yi) / (xf - xi) : 0.0;

            //y = yi + slope * (x-xi)
            return yi + x * slope;
        }

        /// <summary>
        /// this method is intended to speed up profiling.  It assumes that 
        /// the wave params have three types of segments:
        /// [0] a pulsed segment that represents the stimulus
        /// [1] a const segment that represents the current amp level of the no-stimulus
        /// [2] a DC pulse, which is a pulse and a const that immediately follows the pulse
        /// [3+] the above sequence repeated n-1 times.  n is equal to the number of measurements in the profile, and on the first iteration
        ///         the stimulus pulse (segment[0]) is omitted.
        /// </summary>
        /// <param name="reps">number of times the stim-no_stim pair will appear in the waveform</param>
        /// <param name="haveLast"></param>
        /// <param name="duration_ms"></param>
        public void UpdateStimulusRepsAndLastPulse(int reps, bool haveLast, double duration_ms)
        {
            // Needs at least the stimulus, no-stimulus and DC-pulse segments; with fewer it
            // changes nothing.
            if (segments == null || segments.Length < 3)
                return; 

            // The first three segment objects are kept as they are, not cloned, before the array
            // is cleared and rebuilt from them.
            WaveSegment stimulus = segments[0];
            WaveSegment noStim = segments[1];
            WaveSegment pulse = segments[2];

            // Clearing and re-appending drops every segment after the first three and recomputes
            // the duration on each append.
            DeleteAllSegments();

            AppendSegment(stimulus);
            AppendSegment(noStim);
            AppendSegment(pulse);

            // Adds reps - 1 more cloned triples. For example, reps 4 with haveLast true gives 3 +
            // 9 + 3 = 15 segments.
            AppendRepeatPulses(reps);

            // The parameter duration_ms, not the field of the same name, is passed on as the
            // length of the final first segment.
            if (haveLast)
                AppendLastPulse(duration_ms);
        }

        /// <summary>
        /// The first triple already counts as one repetition, so a count of 0 or 1 adds nothing and
        /// 5 adds four triples.
        /// </summary>
        private void AppendRepeatPulses(int reps)
        {
            if (reps < 1)
                reps = 0;
            else
                reps--;

            for (int i = 0; i < reps; i++)
            {
                // Indices 0 to 2 always refer to the retained originals, since every append goes
                // to the end of the array.
                AppendSegment((WaveSegment) segments[0].Clone());
                AppendSegment((WaveSegment) segments[1].Clone());
                AppendSegment((WaveSegment) segments[2].Clone());
            }
        }

        /// <summary>
        /// Appends one more cloned triple and changes only the duration of its first segment.
        /// </summary>
        private void AppendLastPulse(double duration_ms)
        {
            // Only an exact 0.0 is replaced with 1.0, and the replacement is reported through
            // PDebug.Tag; negative values pass through unchanged.
            if (duration_ms == 0.0)
            {
                PDebug.Tag("In WaveParams.AppendlastPulse: Cannot have 0 duration for last pulse interval");
                duration_ms = 1.0;
            }

            // The clone is edited, so the original first segment keeps its duration.
            WaveSegment first = (WaveSegment) segments[0].Clone();
            first.Duration_ms = duration_ms;

            AppendSegment(first);                 //final ISI segment
            AppendSegment(segments[1].Clone() as WaveSegment);  //final no-stim segment
            AppendSegment(segments[2].Clone() as WaveSegment);  //final DC pulse
        }

        /// <summary>
        /// Nested tests that read the private fields directly, including duration_ms.
        /// </summary>
        [TestFixture]
        public class TestFixture
        {
            [Test]
            public void Constructor()
            {
                int numRepetitions = 1;
                int numAppendings = 1;
                double rate = 0.0;

                // A rate of 0 is accepted here because the constructor does not run the
                // SamplingFreq_Hz setter's checks.
                var dut = new WaveParams(numRepetitions, numAppendings, rate);

                Assert.AreEqual(numRepetitions, dut.numRepetitions);
                Assert.AreEqual(rate, dut.samplingFreq_Hz);
            }

            [Test]
            public void CopyConstructor()
            {
                const int numRepetitions = 5;
                const int numAppendings = 1;
                const double rate = 20000.0;
                const WaveSegment.SegmentType flatType = WaveSegment.SegmentType.Const;

                var wp1 = new WaveParams(numRepetitions, numAppendings, rate);
                // Both waveforms have no segments at this point, so the two NumSegments values
                // match at 0.
                var wp2 = (WaveParams)wp1.Clone();

                //verify that we have created a deep copy
                Assert.AreEqual(wp1.numRepetitions, wp2.numRepetitions);
                Assert.AreEqual(wp1.samplingFreq_Hz, wp2.samplingFreq_Hz);

                Assert.AreEqual(wp1.NumSegments, wp2.NumSegments);

                Console.WriteLine("wp1.NumSegments = " + wp1.NumSegments);
                Console.WriteLine("wp2.NumSegments = " + wp2.NumSegments);

                wp1.AppendSegment(new WaveSegment(flatType, 3.0, 4.0));
                wp1.AppendSegment(new WaveSegment(flatType, 6.0, 7.0));
                wp1.AppendSegment(new WaveSegment(flatType, 9.0, 10.0));

                // wp2 was cloned before the appends, so its count stays 0; this shows that the
                // clone holds a separate array.
                Assert.AreNotEqual(wp1.NumSegments, wp2.NumSegments);

                Console.WriteLine("wp1.NumSegments = " + wp1.NumSegments);
                Console.WriteLine("wp2.NumSegments = " + wp2.NumSegments);

                // Cloning again after the appends should give matching counts of 3.
                wp2 = (WaveParams)wp1.Clone();

                Assert.AreEqual(wp1.NumSegments, wp2.NumSegments);

                Console.WriteLine("wp1.NumSegments = " + wp1.NumSegments);
                Console.WriteLine("wp2.NumSegments = " + wp2.NumSegments);
            }

            [Test]
            public void WaveformGeneration_OneBiPhasicPulseRepetition()
            {
                const int numRepetitions = 1;
                const int numAppendings = 1;
                const double numSegmentSamples = 20000;
                const WaveSegment.SegmentType constType = WaveSegment.SegmentType.Const;

                var wave = new WaveParams(numRepetitions, numAppendings, numSegmentSamples);

                // The expected ranges below assert 20 samples per segment at 20000 Hz, which is 1
                // ms per segment, with amplitudes 0, 100, -100 and -50.
                wave.AppendSegment(new WaveSegment(constType, 1.0, 0.0));
                wave.AppendSegment(new WaveSegment(constType, 1.0, 100));
                wave.AppendSegment(new WaveSegment(constType, 1.0, -100));
                wave.AppendSegment(new WaveSegment(constType, 1.0, -50));

                double[] stimulus;
                wave.GetContinuousWaveform(out stimulus);
                // With 4 ms of segments this is 80, which matches CreateZeroArray's ceiling for a
                // whole-millisecond duration.
                int expectedLen = (int)((wave.duration_ms * 20.0));
                Assert.AreEqual(stimulus.Length, expectedLen);

                Console.WriteLine("wave.Length = " + stimulus.Length + "  duration_ms * 20 = " + expectedLen);
                
                for (int i = 0; i < stimulus.Length; i++)
                {
                    Console.WriteLine(i + " : " + stimulus[i]);
                    
                    // Each 20-sample block must hold the constant amplitude of one segment, in
                    // order.
                    if (i < 20)
                        Assert.AreEqual(stimulus[i], 0);
                    else if (i < 40)
                        Assert.AreEqual(stimulus[i], 100);
                    else if (i < 60)
                        Assert.AreEqual(stimulus[i], -100);
                    else if (i < 80)
                        Assert.AreEqual(stimulus[i], -50);
                }
            }

            [Test]
            public void WaveformGeneration_TwoBiPhasicPulseRepetitions()
            {
                const int numRepetitions = 2;
                const int numAppendings = 1;
                const double numSegmentSamples = 20000;
                const WaveSegment.SegmentType constType = WaveSegment.SegmentType.Const;

                var wave = new WaveParams(numRepetitions, numAppendings, numSegmentSamples);

                // Same segments as the single-repetition test, but two passes give 8 ms and 160
                // samples.
                wave.AppendSegment(new WaveSegment(constType, 1.0, 0.0));
                wave.AppendSegment(new WaveSegment(constType, 1.0, 100));
                wave.AppendSegment(new WaveSegment(constType, 1.0, -100));
                wave.AppendSegment(new WaveSegment(constType, 1.0, -50));

                double[] stimulus;
                wave.GetContinuousWaveform(out stimulus);
                // duration_ms includes the factor of 2 repetitions, so expectedLen is 160.
                int expectedLen = (int)((wave.duration_ms * 20.0));
                Assert.AreEqual(stimulus.Length, expectedLen);

                Console.WriteLine("wave.Length = " + stimulus.Length + "  duration_ms * 20 = " + expectedLen);

                for (int i = 0; i < stimulus.Length; i++)
                {
                    Console.WriteLine(i + " : " + stimulus[i]);

                    // The second block of 80 samples repeats the first, starting again at 0,
                    // because each pass renders the segments in the same order.
                    if (i < 20)
                        Assert.AreEqual(stimulus[i], 0);
                    else if (i < 40)
                        Assert.AreEqual(stimulus[i], 100);
                    else if (i < 60)
                        Assert.AreEqual(stimulus[i], -100);
                    else if (i < 80)
                        Assert.AreEqual(stimulus[i], -50);
                    else if (i < 100)
                        Assert.AreEqual(stimulus[i], 0);
                    else if (i < 120)
                        Assert.AreEqual(stimulus[i], 100);
                    else if (i < 140)
                        Assert.AreEqual(stimulus[i], -100);
                    else if (i < 160)
                        Assert.AreEqual(stimulus[i], -50);
                }
            }

            [Test]
            public void WaveformGeneration_OneRampRepetition()
            {
                const int numRepetitions = 1;
                const int numAppendings = 1;
                const double numSegmentSamples = 20000;
                const WaveSegment.SegmentType rampType = WaveSegment.SegmentType.Ramp;

                var wave = new WaveParams(numRepetitions, numAppendings, numSegmentSamples);

                // All-ramp segments: the first ramps from 0 to 0, and each later one ramps from
                // the previous amplitude to its own.
                wave.AppendSegment(new WaveSegment(rampType, 1.0, 0.0));
                wave.AppendSegment(new WaveSegment(rampType, 1.0, 100));
                wave.AppendSegment(new WaveSegment(rampType, 1.0, -100));
                wave.AppendSegment(new WaveSegment(rampType, 1.0, -50));

                double[] stimulus;
                wave.GetContinuousWaveform(out stimulus);
                int expectedLen = (int)((wave.duration_ms * 20.0));
                Assert.AreEqual(stimulus.Length, expectedLen);

                Console.WriteLine("wave.Length = " + stimulus.Length + "  duration_ms * 20 = " + expectedLen);

                // Only the length is asserted for ramps; the sample values are printed but not
                // checked.
                for (int i = 0; i < stimulus.Length; i++)
                {
                    Console.WriteLine(i + " : " + stimulus[i]);

                }
            }
        }
    }
}
