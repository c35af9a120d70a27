/*
 * Builds sampled waveforms as double arrays and matching bool safe-zone masks, plus helpers for
 * range checks, index/time conversion and trapezoidal integration, each class carrying its own
 * NUnit fixture. WaveSegment.Create checks a segment's duration, end value and per-repetition step
 * through Comparisons, and it is the only way to construct one. CreateWave and CreateSafeZoneWave
 * allocate an array from the overall duration and rate. They then move a single millisecond cursor
 * through the initial margin, each repetition's segments and the final margin, calling
 * InsertSegment or InsertSafeZoneSegment in time order. Each insert writes its span, fills every
 * later sample with its final value and moves the cursor to its end rounded down to the sample
 * grid, so each later insert overwrites the tail left by the one before. Validation failures in
 * WaveSegment and Sampling throw, while WaveGeneration and Integration return an error string, or
 * null on success.
 */
using System;
using NUnit.Framework;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Tools.Math
{
    /// <summary>
    /// Class that contains a wave segment.
    /// </summary>
    public class WaveSegment
    {
        /// <summary>
        /// Step holds EndValue over the whole segment; Ramp runs linearly from the previous
        /// segment's level to EndValue, as InsertSegment and CreateWave use them.
        /// </summary>
        public enum SegmentType
        {
            Step,
            Ramp
        }

        // Member preperties.

        private readonly SegmentType type;
        /// <summary>
        /// Set only through Create, which admits zero but rejects negative, NaN and infinite
        /// durations; CreateWave skips segments whose duration is zero.
        /// </summary>
        private readonly double duration_ms;
        /// <summary>
        /// Level reached at the segment's end, before CreateWave adds StepSize per repetition and
        /// then the wave's Baseline.
        /// </summary>
        private readonly double endValue;
        /// <summary>
        /// CreateWave adds repeatCnt times this to endValue, so repetition 2 of a segment with
        /// EndValue 100 and StepSize 10 ends at 120 before Baseline is added.
        /// </summary>
        private readonly double stepSize;

        // Create a WaveSegment class.
        public static void Create(SegmentType type,
            double duration_ms,
            double endValue,
            double stepSize,
            out WaveSegment ws)
        {
            // The checks run in this order, so the first bad argument decides the message;
            // IsPositiveNonInf accepts a duration of exactly zero.
            if (!Comparisons.IsPositiveNonInf(duration_ms))
            {
                // The value returned by PDebug.Ex is thrown here, so no WaveSegment is produced
                // for a bad duration.
                throw PDebug.Ex("WaveSegment", "Invalid duration value");
            }
            // Only NaN and infinities are rejected; negative end values are allowed and give
            // segments below the baseline.
            if (Comparisons.IsInfOrNaN(endValue))
            {
                throw PDebug.Ex("WaveSegment", "Invalid endValue value");
            }
            // A negative step size is allowed and makes each repetition end lower than the one
            // before.
            if (Comparisons.IsInfOrNaN(stepSize))
            {
                throw PDebug.Ex("WaveSegment", "Invalid stepSize value");
            }
            // The constructor is private, so outside this class every instance comes from this
            // call and has passed the checks above.
            ws = new WaveSegment(type, duration_ms, endValue, stepSize);
        }
        // Read only accessors.

        /// <summary>
        /// Gets the type of the wave segment,
        /// SegmentType.Step or SegmentType.Ramp.
        /// </summary>
        public SegmentType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Gets the duration of the wave segment in milliseconds.
        /// </summary>
        public double Duration_ms
        {
            get { return duration_ms; }
        }

        /// <summary>
        /// Gets the minimum or maximum Y value of the wave segment.
        /// </summary>
        public double EndValue
        {
            get { return endValue; }
        }

        /// <summary>
        /// The initial variable value is increased by this size with each repetition.
        /// </summary>
        public double StepSize
        {
            get { return stepSize; }
        }

        /// <summary>
        /// Does no checks of its own and relies on Create having validated the arguments.
        /// </summary>
        WaveSegment(SegmentType type, double duration_ms, double endValue, double stepSize)
        {
            // Populate member properties.
            this.type = type;
            this.duration_ms = duration_ms;
            this.endValue = endValue;
            this.stepSize = stepSize;
        }

        /// <summary>
        /// Nested inside WaveSegment so its tests can read the private fields directly.
        /// </summary>
        [NUnit.Framework.TestFixture]
        public class TestFixture
        {
            [Test]
            public void Create_AreEqual()
            {
                SegmentType passType = SegmentType.Step;
                double passDuration_ms = 10;
                double passEndValue = 10;
                double passStepSize = 1;
                WaveSegment ws;
                WaveSegment.Create(passType,
                    passDuration_ms, passEndValue, passStepSize, out ws);
                Assert.AreEqual(SegmentType.Step, ws.Type);
                // Reads the private fields rather than the properties, which the nested fixture is
                // allowed to do.
                Assert.AreEqual(passDuration_ms, ws.duration_ms);
                Assert.AreEqual(passEndValue, ws.endValue);
                Assert.AreEqual(passStepSize, ws.stepSize);
            }

            /// <summary>
            /// Tests marked ExpectedException pass only when the call throws; here a NaN duration
            /// fails IsPositiveNonInf.
            /// </summary>
            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void Create_DurationNan()
            {
                SegmentType passType = SegmentType.Step;
                double passDuration_ms = System.Double.NaN;
                double passEndValue = 10;
                double passStepSize = 1;
                WaveSegment ws;
                WaveSegment.Create(passType,
                    passDuration_ms, passEndValue, passStepSize, out ws);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void Create_EndValueNan()
            {
                SegmentType passType = SegmentType.Step;
                double passDuration_ms = 10;
                double passEndValue = System.Double.NaN;
                double passStepSize = 1;
                WaveSegment ws;
                WaveSegment.Create(passType,
                    passDuration_ms, passEndValue, passStepSize, out ws);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void Create_StepSizeNan()
            {
                SegmentType passType = SegmentType.Step;
                double passDuration_ms = 10;
                double passEndValue = 10;
                double passStepSize = System.Double.NaN;
                WaveSegment ws;
                WaveSegment.Create(passType,
                    passDuration_ms, passEndValue, passStepSize, out ws);
            }
        }
    }

    /// <summary>
    /// Class with methods to convert between data indices and time.
    /// </summary>
    public class Sampling
    {
        /// <summary>
        /// Convert a time in units of milliseconds to an data index.
        /// </summary>
        /// <param name="time_ms">The time (ms from start)</param>
        /// <param name="samplingFreq_Hz"></param>
        /// <returns>The data index</returns>
        public static uint TimeToIndex(double time_ms, double samplingFreq_Hz)
        {
            // Negative, NaN and infinite times are rejected; zero is allowed and maps to index 0.
            if (time_ms < 0 || Double.IsNaN(time_ms) || Double.IsInfinity(time_ms))
            {
                throw PDebug.Ex("Sampling", "Invalid time value");
            }
            if (IsInvalidSamplingFrequency(samplingFreq_Hz))
            {
                throw PDebug.Ex("Sampling", "Invalid sampling frequency value");
            }
            // Converts ms to seconds, multiplies by the rate and truncates toward zero, so a time
            // between samples maps to the sample at or before it: 77.12 ms at 3333.33 Hz gives
            // 257.066, hence index 257, as TimeToIndex_TimePositive expects.
            return (uint)(samplingFreq_Hz*(time_ms/1e3));
        }

        /// <summary>
        /// Convert a data index to a time in units of milliseconds.
        /// </summary>
        /// <param name="index">The data index</param>
        /// <param name="samplingFreq_Hz"></param>
        /// <returns>The time (ms from start)</returns>
        public static double IndexToTime(uint index, double samplingFreq_Hz)
        {
            // The rate is checked before the index, so a bad rate is reported even when the index
            // is also too large.
            if (IsInvalidSamplingFrequency(samplingFreq_Hz))
            {
                throw PDebug.Ex("Sampling", "Invalid sampling frequency value");
            }
            // uint.MaxValue/1000 is 4294967 in integer division; any larger index would make
            // index*1000 wrap around, since that product is computed in uint.
            if (index > uint.MaxValue/1000)
            {
                throw PDebug.Ex("Sampling", "Overflow: 'index' is too large");
            }
            // index*1000 is uint arithmetic and is converted to double only for the division, so
            // index 33 at 1000 Hz gives 33000/1000 = 33 ms.
            return (index*1000/samplingFreq_Hz);
        }

        /// <summary>
        /// Shared by both conversions so they reject exactly the same rates.
        /// </summary>
        private static bool IsInvalidSamplingFrequency(double samplingFreq_Hz)
        {
            // NaN must be tested explicitly because every comparison with NaN, including <= 0, is
            // false.
            return samplingFreq_Hz <= 0 || Double.IsNaN(samplingFreq_Hz) || Double.IsInfinity(samplingFreq_Hz);
        }

        // Class does not need a constructor.
        private Sampling()
        {
        }

        [NUnit.Framework.TestFixture]
        public class TestFixture
        {
            [Test]
            public void TimeToIndex_TimeZero()
            {
                double passTime_ms = 0;
                double passFreq_Hz = 1000;
                uint index = Sampling.TimeToIndex(passTime_ms, passFreq_Hz);
                Assert.AreEqual(0, index);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void TimeToIndex_TimeNegative()
            {
                double passTime_ms = -1;
                double passFreq_Hz = 1000;
                uint index = Sampling.TimeToIndex(passTime_ms, passFreq_Hz);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void TimeToIndex_TimeNaN()
            {
                double passTime_ms = System.Double.NaN;
                double passFreq_Hz = 1000;
                uint index = Sampling.TimeToIndex(passTime_ms, passFreq_Hz);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void TimeToIndex_TimeInfinity()
            {
                double passTime_ms = System.Double.PositiveInfinity;
                double passFreq_Hz = 1000;
                uint index = Sampling.TimeToIndex(passTime_ms, passFreq_Hz);
            }

            [Test]
            public void TimeToIndex_TimePositive()
            {
                double passTime_ms = 77.12;
                double passFreq_Hz = 3333.33;
                uint index = Sampling.TimeToIndex(passTime_ms, passFreq_Hz);
                Assert.AreEqual(257, index);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void TimeToIndex_FreqZero()
            {
                double passTime_ms = 77;
                double passFreq_Hz = 0;
                uint index = Sampling.TimeToIndex(passTime_ms, passFreq_Hz);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void TimeToIndex_FreqNegative()
            {
                double passTime_ms = 77;
                double passFreq_Hz = -1;
                uint index = Sampling.TimeToIndex(passTime_ms, passFreq_Hz);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void TimeToIndex_FreqNaN()
            {
                double passTime_ms = 77;
                double passFreq_Hz = System.Double.NaN;
                uint index = Sampling.TimeToIndex(passTime_ms, passFreq_Hz);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void TimeToIndex_FreqInfinity()
            {
                double passTime_ms = 77;
                double passFreq_Hz = System.Double.PositiveInfinity;
                uint index = Sampling.TimeToIndex(passTime_ms, passFreq_Hz);
            }

            [Test]
            public void IndexToTime_IndexZero()
            {
                uint passIndex = 0;
                double passFreq_Hz = 1000;
                double time = Sampling.IndexToTime(passIndex, passFreq_Hz);
                Assert.AreEqual(0, time);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void IndexToTime_IndexOverflow()
            {
                // The rate 444.44 is valid, so the index check decides; uint.MaxValue is far above
                // the 4294967 limit and the call throws.
                uint passIndex = uint.MaxValue;
                double passFreq_Hz = 444.44;
                double time = Sampling.IndexToTime(passIndex, passFreq_Hz);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void IndexToTime_FreqZero()
            {
                uint passIndex = 33;
                double passFreq_Hz = 0;
                double time = Sampling.IndexToTime(passIndex, passFreq_Hz);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void IndexToTime_FreqNegative()
            {
                uint passIndex = 33;
                double passFreq_Hz = -1;
                double time = Sampling.IndexToTime(passIndex, passFreq_Hz);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void IndexToTime_FreqNaN()
            {
                uint passIndex = 33;
                double passFreq_Hz = System.Double.NaN;
                double time = Sampling.IndexToTime(passIndex, passFreq_Hz);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void IndexToTime_FreqInfinity()
            {
                uint passIndex = 33;
                double passFreq_Hz = System.Double.PositiveInfinity;
                double time = Sampling.IndexToTime(passIndex, passFreq_Hz);
            }

        }
    }

    /// <summary>
    /// Compare floating point numbers.
    /// </summary>
    public class Comparisons
    {
        /// <summary>
        /// Public and mutable, so any code can change the tolerance that AreEqualDoubles and
        /// IsEffectivelyZero use for every caller.
        /// </summary>
        public static double epsilon = 1E-20;

        /// <summary>
        /// Test if x is an integer in the range low inclusive to high inclusive.
        /// </summary>
        /// <param name="x">number to test</param>
        /// <param name="low">low range</param>
        /// <param name="high">high range</param>
        /// <returns>true if x is an integer in [low, high] inclusive</returns>
        public static bool IsIntegerInRange(double x, int low, int high)
        {
            // Round(x) == x is the integer test: NaN fails it because NaN never equals itself, and
            // infinities pass it, leaving the range bounds to decide.
            return System.Math.Round(x) == x && x >= low && x <= high;
        }

        /// <summary>
        /// Test if x is an integer in the range low inclusive to high inclusive.
        /// </summary>
        /// <param name="x">number to test</param>
        /// <param name="low">low range</param>
        /// <param name="high">high range</param>
        /// <returns>true if x is an integer in [low, high] inclusive</returns>
        public static bool IsIntegerInRange(double x, double low, double high)
        {
            // Same test with double bounds; the bounds need not be integers, so 3 is accepted for
            // [2.5, 3.5].
            return System.Math.Round(x) == x && x >= low && x <= high;
        }

        /// <summary>
        /// Test if x is in the range low inclusive to high inclusive.
        /// </summary>
        /// <param name="x">number to test</param>
        /// <param name="low">low range</param>
        /// <param name="high">high range</param>
        /// <returns>true if x is in [low, high] inclusive</returns>
        public static bool IsInRange(double x, double low, double high)
        {
            // A NaN in x, low or high makes a comparison false, so the result is false.
            return low <= x && x <= high;
        }

        /// <summary>
        /// Test if x is a positive integer (> 0).
        /// </summary>
        /// <param name="x">number to test</param>
        /// <returns>true if x is positive integer</returns>
        public static bool IsPositiveInteger(double x)
        {
            // Round leaves infinities unchanged, so PositiveInfinity passes both conditions here.
            return System.Math.Round(x) == x && x > 0;
        }

        /// <summary>
        /// Test if x is a negative integer (&lt; 0).
        /// </summary>
        /// <param name="x">number to test</param>
        /// <returns>true if x is negative integer</returns>
        public static bool IsNegativeInteger(double x)
        {
            return System.Math.Round(x) == x && x < 0;
        }

        /// <summary>
        /// Test if x is an integer greater than low.
        /// </summary>
        /// <param name="x">number to test</param>
        /// <param name="low">low range</param>
        /// <returns>true if x is an integer and x > low</returns>
        public static bool IsIntegerGreaterThan(double x, int low)
        {
            return System.Math.Round(x) == x && x > low;
        }

        /// <summary>
        /// Test if x is an integer greater than or equal to low.
        /// </summary>
        /// <param name="x">number to test</param>
        /// <param name="low">low range</param>
        /// <returns>true if x is an integer and x >= low</returns>
        public static bool IsIntegerGreaterThanOrEqual(double x, int low)
        {
            return System.Math.Round(x) == x && x >= low;
        }

        /// <summary>
        /// Test if x is an integer greater than or equal to zero.
        /// </summary>
        /// <param name="x">number to test</param>
        /// <returns>true if x is an integer and x >= 0</returns>
        public static bool IsNonNegativeInteger(double x)
        {
            return System.Math.Round(x) == x && x >= 0;
        }

        /// <summary>
        /// Test if x is a non-negative number.
        /// </summary>
        /// <param name="x">number to test</param>
        /// <returns>true if x >= 0</returns>
        public static bool IsNonNegative(double x)
        {
            return x >= 0;
        }

        /// <summary>
        /// Test of x and y are double with the precision of this system.
        /// </summary>
        /// <param name="x">on double to compare</param>
        /// <param name="y">the other double to compare</param>
        /// <returns>true if the two doubles are equal within precision</returns>
        public static bool AreEqualDoubles(double x, double y)
        {
            // The tolerance is absolute, not scaled by x or y. At 1E-20 it is smaller than the gap
            // between neighbouring doubles near 1, so for values of ordinary size only exactly
            // equal numbers pass.
            return System.Math.Abs(x - y) <= epsilon;
        }

        /// <summary>
        /// Test if x is effectively zero, that is, it is zero with the precision of this system.
        /// </summary>
        /// <param name="x">value to test</param>
        /// <returns>true if x is effectively zero</returns>
        public static bool IsEffectivelyZero(double x)
        {
            // Passes when |x| is at most epsilon, so with the default 1E-20, 1E-21 counts as zero
            // and 1E-19 does not.
            return AreEqualDoubles(x, 0);
        }

        /// <summary>
        /// Test if x is a positive number.
        /// </summary>
        /// <param name="x">number to test</param>
        /// <returns>true if x > 0</returns>
        public static bool IsPositive(double x)
        {
            return x > 0;
        }

        /// <summary>
        /// Test if x is a non-positive number.
        /// </summary>
        /// <param name="x">number to test</param>
        /// <returns>true if x &lt;= 0</returns>
        public static bool IsNonPositive(double x)
        {
            return x <= 0;
        }

        /// <summary>
        /// Tests if x is positive or zero, not infinity and not NaN
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static bool IsPositiveNonInf(double x)
        {
            // Zero passes, as the IsPositiveNonInf_Zero test asserts; WaveSegment.Create depends
            // on this to allow zero-length segments.
            return !IsInfOrNaN(x) && x >= 0;
        }

        /// <summary>
        /// Tests if x is infinity or NaN
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static bool IsInfOrNaN(double x)
        {
            // Double.IsInfinity covers both signs, so negative infinity is caught too.
            return Double.IsNaN(x) || Double.IsInfinity(x);
        }

        /// <summary>
        /// Each helper is tested at zero, NaN, positive infinity, a negative and a positive value.
        /// </summary>
        [NUnit.Framework.TestFixture]
        public class TestFixture
        {
            [Test]
            public void IsPositiveNonInf_Zero()
            {
                double x = 0;
                bool result = IsPositiveNonInf(x);
                Assert.AreEqual(true, result);
            }

            [Test]
            public void IsPositiveNonInf_NaN()
            {
                double x = System.Double.NaN;
                bool result = IsPositiveNonInf(x);
                Assert.AreEqual(false, result);
            }

            [Test]
            public void IsPositiveNonInf_Inf()
            {
                double x = System.Double.PositiveInfinity;
                bool result = IsPositiveNonInf(x);
                Assert.AreEqual(false, result);
            }

            [Test]
            public void IsPositiveNonInf_Negative()
            {
                double x = -1;
                bool result = IsPositiveNonInf(x);
                Assert.AreEqual(false, result);
            }

            [Test]
            public void IsPositiveNonInf_Positive()
            {
                double x = 777.777;
                bool result = IsPositiveNonInf(x);
                Assert.AreEqual(true, result);
            }

            [Test]
            public void IsInfOrNaN_Zero()
            {
                double x = 0;
                bool result = IsInfOrNaN(x);
                Assert.AreEqual(false, result);
            }

            [Test]
            public void IsInfOrNaN_NaN()
            {
                double x = System.Double.NaN;
                bool result = IsInfOrNaN(x);
                Assert.AreEqual(true, result);
            }

            [Test]
            public void IsInfOrNaN_Inf()
            {
                double x = System.Double.PositiveInfinity;
                bool result = IsInfOrNaN(x);
                Assert.AreEqual(true, result);
            }

            [Test]
            public void IsInfOrNaN_Negative()
            {
                double x = -1;
                bool result = IsInfOrNaN(x);
                Assert.AreEqual(false, result);
            }

            [Test]
            public void IsInfOrNaN_Positive()
            {
                double x = 777.777;
                bool result = IsInfOrNaN(x);
                Assert.AreEqual(false, result);
            }

        }

    }

    /// <summary>
    /// Class with methods to assist in the generation of single
    /// and multi segment wave forms.
    /// </summary>
    public class WaveGeneration
    {
        /// <summary>
        /// Generate a double array filled with zeros.
        /// </summary>
        /// <param name="duration_ms">duration of wave in ms</param>
        /// <param name="samplingFreq_Hz"></param>
        /// <param name="wave">double[] of zeros length (duration_ms*freq_Hz/1000)</param>
        /// <returns>null if success, otherwise error string</returns>
        public static string CreateZeroArray(double duration_ms, double samplingFreq_Hz, out double[] wave)
        {
            // wave is set to null first so every early error return leaves the out parameter null.
            wave = null;
            // Zero and negative inputs return an error string instead of throwing, unlike
            // WaveSegment and Sampling.
            if (duration_ms <= 0)
            {
                return "duration_ms = " + duration_ms + " out of range";
            }
            if (samplingFreq_Hz <= 0)
            {
                return "samplingFreq_Hz = " + samplingFreq_Hz + " out of range";
            }
            double samplesPerMs = samplingFreq_Hz/1000;
            // Rounds up so a partial sample still gets a slot: 100 ms at 1000 Hz gives 100
            // samples, and 0.5 ms at 1000 Hz gives 1.
            uint waveDuration_pts = (uint)System.Math.Ceiling((samplesPerMs*duration_ms));
            // The ceiling of a positive product is at least 1, so this only triggers when the
            // product itself is zero, as after floating-point underflow of very small inputs.
            if (waveDuration_pts == 0)
            {
                return "waveDuration_pts is zero";
            }
            // Create memory and zero it
            wave = new double[waveDuration_pts];
            // A newly allocated double array is zero-filled by the runtime, so it is returned
            // without a clearing loop.
            return null;
        }

        /// <summary>
        /// Generate a bool array filled with false.
        /// </summary>
        /// <param name="duration_ms">duration of wave in ms</param>
        /// <param name="samplingFreq_Hz"></param>
        /// <param name="wave">bool[] of false length (duration_ms*freq_Hz/1000)</param>
        /// <returns>null if success, otherwise error string</returns>
        public static string CreateFalseArray(double duration_ms, double samplingFreq_Hz, out bool[] wave)
        {
            wave = null;
            if (duration_ms <= 0)
            {
                return "duration_ms = " + duration_ms + " out of range";
            }
            if (samplingFreq_Hz <= 0)
            {
                return "samplingFreq_Hz = " + samplingFreq_Hz + " out of range";
            }
            double samplesPerMs = samplingFreq_Hz/1000;
            // Same length formula as CreateZeroArray, so for equal duration and rate the mask has
            // exactly as many samples as the double wave.
            uint waveDuration_pts = (uint)System.Math.Ceiling((samplesPerMs*duration_ms));
            if (waveDuration_pts == 0)
            {
                return "waveDuration_pts is zero";
            }
            // Create memory and zero it
            wave = new bool[waveDuration_pts];
            if (wave == null)
            {
                return "wave is null";
            }
            return null;
        }

        /// <summary>
        /// Create a segment with the specified lengths and values and inserts
        /// it into the wave. Following the insertion of the ramp or step segment
        /// all remaining values of the wave are set to endValue.
        /// </summary>
        /// <param name="wave">double array of Y-values</param>
        /// <param name="segType">wave segment type ramp or step</param>
        /// <param name="startValue">the startting Y-value of the wave segment</param>
        /// <param name="endValue">the ending Y-value of the wave segment</param>
        /// <param name="segmentStart_ms">start time of step or ramp in milliseconds, if success returns the actual end</param>
        /// <param name="segmentDuration_ms">duration of step or ramp in milliseconds</param>
        /// <param name="samplingFreq_Hz"></param>
        /// <returns>null if success, otherwise error string</returns>
        public static string InsertSegment(ref double[] wave, WaveSegment.SegmentType segType,
                                       double startValue, double endValue,
                                       ref double segmentStart_ms, double segmentDuration_ms,
                                       double samplingFreq_Hz)
        {
            // Each check returns before wave or segmentStart_ms is touched, so a rejected call
            // leaves both unchanged.
            if (wave == null) return "wave is null";
            if (segmentStart_ms < 0) return "segmentStart_ms < 0";
            if (segmentDuration_ms <= 0) return "segmentDuration_ms <= 0";
            if (samplingFreq_Hz <= 0) return "samplingFreq_Hz <= 0";
            long waveLength_pts = wave.Length;
            // Samples per millisecond: 1 at 1000 Hz, 20 at 20 kHz.
            double samplesPerMs = samplingFreq_Hz / 1000;
            // Set indexStart to start of protocol ramp or step, indexEnd - 1 to end of protocol ramp or step.
            long indexStart = (long)System.Math.Floor(((double)(segmentStart_ms * samplesPerMs)));
            // indexEnd is one less than the sample at the rounded-down end time: a start of 15 ms
            // and a duration of 20 ms at 1000 Hz give indexStart 15 and indexEnd 34.
            long indexEnd = (long)System.Math.Floor(((double)((segmentStart_ms + segmentDuration_ms) * samplesPerMs))) - 1;
            // A segment ending inside the first sample would give -1; clamping keeps the indexing
            // non-negative and puts the new cursor one sample in.
            if (indexEnd < 0)
            {
                indexEnd = 0;
            }
            // indexEnd equal to the wave length is still accepted: the first loop then stops at
            // the last sample and the tail fill writes nothing.
            if (indexEnd > waveLength_pts)
            {
                return "inserted segment exceeds length of wave";
            }
            // The time for indexEnd is the time for after the ramp or the step.
            long indexEndPlusOne = indexEnd + 1;
            // Milliseconds per sample, the inverse of samplesPerMs.
            double timePerIndex = 1.0 / samplesPerMs;

            // Because There is no intermediate data point for index indexEnd, the starting
            // value of the program for the next segment will be incorrect without adjustment.
            // Set segmentStart_ms to time for indexEnd.
            double segmentEnd_ms = indexEndPlusOne * timePerIndex;

            // The cursor becomes (indexEnd + 1) * timePerIndex, the requested end rounded down to
            // the sample grid; in the example above it is 35 ms, so the next insert starts at
            // sample 35, right after indexEnd.
            segmentStart_ms = segmentEnd_ms;
            // Now modify the wave within the range indexStart -> indexEnd - 1.
            long firstItemToModify = indexStart;
            long lastItemToModify = indexEnd;
            double intialYvalue = startValue;
            double finalYvalue = endValue;
            int index = 0;
            // Writes indexStart up to indexEnd - 1, and sample indexEnd gets finalYvalue from the
            // tail fill below. If the segment is shorter than one sample, indexStart can exceed
            // indexEnd and this loop writes nothing.
            for (int i = (int)firstItemToModify; i < lastItemToModify; i++)
            {
                // The offset into the segment, which YValueFromSlope expects as its x.
                index = i - (int)firstItemToModify;
                if (segType == WaveSegment.SegmentType.Ramp)
                {
                    // Runs linearly from intialYvalue at indexStart so that the line would reach
                    // finalYvalue at indexEnd; the tail fill then sets indexEnd to that value
                    // exactly.
                    wave[i] = YValueFromSlope(index, finalYvalue, intialYvalue, lastItemToModify, firstItemToModify);
                }
                else
                {
                    // A step ignores startValue and holds finalYvalue over the whole span.
                    wave[i] = finalYvalue;
                }
            }
            // Insure new segment ends at modified value, and all following values are the same
            for (int i = (int)lastItemToModify; i < wave.Length; i++)
            {
                // Every sample from indexEnd to the end of the array takes the final value,
                // overwriting whatever an earlier insert left there. This is why inserts must be
                // made in increasing time order, and why samples after the last segment keep its
                // level.
                wave[i] = finalYvalue;
            }
            if (wave == null) return "wave is null";
            return null;
        }

        /// <summary>
        /// Marks one segment of a bool mask using the same index and cursor rules as InsertSegment.
        /// A sample in the span is true only when it lies more than the margin, in whole samples,
        /// from both indexStart and indexEnd, and every sample from indexEnd on is set false.
        /// </summary>
        public static string InsertSafeZoneSegment(ref bool[] wave,
                                       ref double segmentStart_ms, double segmentDuration_ms,
                                       double samplingFreq_Hz, double safeMargin_ms)
        {
            if (wave == null) return "wave is null";
            if (segmentStart_ms < 0) return "segmentStart_ms < 0";
            if (segmentDuration_ms <= 0) return "segmentDuration_ms <= 0";
            if (samplingFreq_Hz <= 0) return "samplingFreq_Hz <= 0";
            long waveLength_pts = wave.Length;
            double samplesPerMs = samplingFreq_Hz/1000;
            
            // The margin is floored to whole samples, so 2.5 ms at 1000 Hz gives 2. With a margin
            // of zero only sample indexStart stays false inside the span, and a negative margin
            // leaves none false.
            long safeMargin_pts = (long)System.Math.Floor(((double)(safeMargin_ms * samplesPerMs)));
            
            // Set indexStart to start of protocol segment, indexEnd - 1 to end of protocol segment.
            long indexStart = (long)System.Math.Floor(((double)(segmentStart_ms * samplesPerMs)));
            // Same index math as InsertSegment, so for equal arguments both calls cover the same
            // span and move the cursor to the same time.
            long indexEnd = (long)System.Math.Floor(((double)((segmentStart_ms + segmentDuration_ms) * samplesPerMs))) - 1;
            if (indexEnd < 0)
            {
                indexEnd = 0;
            }
            if (indexEnd > waveLength_pts)
            {
                return "inserted segment exceeds length of wave";
            }
            // The time for indexEnd is the time for after the segment.
            long indexEndPlusOne = indexEnd + 1;
            double timePerIndex = 1.0 / samplesPerMs;

            // Because There is no intermediate data point for index indexEnd, the starting
            // value of the program for the next segment will be incorrect without adjustment.
            // Set segmentStart_ms to time for indexEnd.
            double segmentEnd_ms = indexEndPlusOne*timePerIndex;

            // The cursor advances exactly as in InsertSegment, which keeps the mask aligned with
            // the double wave built from the same parameters.
            segmentStart_ms = segmentEnd_ms;
            // Now modify the wave within the range indexStart -> indexEnd - 1.
            long firstItemToModify = indexStart;
            long lastItemToModify = indexEnd;
            for (int i = (int) firstItemToModify; i < lastItemToModify; i++)
            {
                // At 1000 Hz, with start 0 ms, duration 10 ms and margin 2 ms, indexStart is 0,
                // indexEnd is 9 and the margin is 2 samples, so only samples 3 to 6 are true.
                if (((i - firstItemToModify) > safeMargin_pts) && ((lastItemToModify - i) > safeMargin_pts))
                {
                    wave[i] = true;
                }
                else
                {
                    wave[i] = false;
                }
            }

            // Insure new segment ends at modified value, and all following values are the same
            for (int i = (int) lastItemToModify; i < wave.Length; i++)
            {
                // Clears everything after the span, so, as with InsertSegment, a later insert must
                // start at or after this one's end.
                wave[i] = false;
            }
            if (wave == null) return "wave is null";
            return null;
        }

        /// <summary>
        /// Create the wave defined by waveParams and return it in wave.
        /// </summary>
        /// <param name="waveParams">the defining parameters of the wave</param>
        /// <param name="wave">wave are double[] of Y-values if return string is null, or undefined otherwise</param>
        /// <returns>returns string if an error occured, or null on success</returns>
        public static string CreateWave(WaveParams waveParams, out double[] wave)
        {
            string errorReturn;
            // wave is null if waveParams is rejected; once CreateZeroArray succeeds, any later
            // error leaves the partly built array in wave rather than null.
            wave = null;
            if (waveParams == null) return "waveParams is null";
            // create the return wave
            errorReturn = CreateZeroArray(waveParams.Duration_ms, waveParams.SamplingFreq_Hz, out wave);
            if (errorReturn != null)
            {
                return errorReturn;
            }
            if (wave == null) return "wave is null";
            // insert the waveform
            double ReturnedSegmentStart_ms = 0;
            
            // insert initial margin
            if (waveParams.Margin_ms > 0)
            {
                // A flat Baseline step that advances the cursor by Margin_ms, rounded down to the
                // sample grid, and whose tail fill sets every sample to Baseline before the first
                // segment.
                errorReturn = WaveGeneration.InsertSegment(ref wave, WaveSegment.SegmentType.Step,
                                                           waveParams.Baseline, waveParams.Baseline,
                                                           ref ReturnedSegmentStart_ms,
                                                           waveParams.Margin_ms,
                                                           waveParams.SamplingFreq_Hz);
                if (errorReturn != null)
                {
                    return errorReturn;
                }
            }
            if (waveParams.NRepetitions == 0) return null;
            uint startRepetition = 0;
            uint endRepetition = waveParams.NRepetitions - 1;
            // With SelectedRepetition at -1, repetitions 0 to NRepetitions - 1 are all generated.
            // Otherwise only the chosen one is generated, placed right after the initial margin,
            // and it keeps that repetition's amplitude because repeatCnt still scales StepSize.
            if (waveParams.SelectedRepetition != -1)
            {
                // isolate a single repetition
                startRepetition = (uint)waveParams.SelectedRepetition;
                endRepetition = startRepetition; // start == end
            }

            // iterate over the defined repetitions --
            for (uint repeatCnt = startRepetition; repeatCnt <= endRepetition; repeatCnt++)
            {
                // Ramp start levels are tracked relative to Baseline and reset at each repetition,
                // so a repetition's first ramp never starts from the previous repetition's last
                // level.
                double currentBaseline = 0;
                for (uint wvSegmentIdx = 0; wvSegmentIdx < waveParams.NSegments; wvSegmentIdx++)
                {
                    // define all the variables
                    double stepSize = waveParams.Segments[wvSegmentIdx].StepSize;
                    // Each repetition shifts the segment's end by StepSize: with EndValue 100 and
                    // StepSize 10, repetitions 0, 1 and 2 end at 100, 110 and 120 before Baseline
                    // is added.
                    double endValue = waveParams.Segments[wvSegmentIdx].EndValue + repeatCnt*stepSize;
                    double duration_ms = waveParams.Segments[wvSegmentIdx].Duration_ms;
                    WaveSegment.SegmentType segType = waveParams.Segments[wvSegmentIdx].Type;

                    // Zero-duration segments are skipped without moving the cursor, but the
                    // currentBaseline update after this block still runs, so the next ramp starts
                    // from this segment's end value.
                    if (duration_ms > 0) // if there is a segment, insert
                    {
                        double startValue;
                        switch (segType)
                        {
                            // A ramp starts at the previous segment's end level, while a step
                            // starts and ends at its own end value; InsertSegment ignores
                            // startValue for steps.
                            case WaveSegment.SegmentType.Ramp:
                                startValue = currentBaseline;
                                break;
                            case WaveSegment.SegmentType.Step:
                                startValue = endValue;
                                break;
                            // Reached only by an enum value outside Step and Ramp, which ends
                            // generation with an error string.
                            default:
                                return "Invalid waveform segment type";
                        }

                        // <see cref="WaveGeneration.InsertSegment">
                        // does precise round down to time steps on segment end
                        // and returns this adjusted value through the 
                        // ReturnedSegmentStart_ms parameter
                        errorReturn = WaveGeneration.InsertSegment(ref wave, segType,
                                                                   startValue + waveParams.Baseline,
                                                                   endValue + waveParams.Baseline,
                                                                   ref ReturnedSegmentStart_ms, duration_ms,
                                                                   waveParams.SamplingFreq_Hz);
                        // Stops at the first failing segment, typically one that runs past the
                        // array length, and leaves the samples written so far in wave.
                        if (errorReturn != null)
                        {
                            return errorReturn;
                        }
                    }

                    // track the baseline for calculating the ramp FROM positions
                    currentBaseline = endValue;
                } // end for all wave segments
            } // end for repeated forming

            // insert final margin
            if (waveParams.Margin_ms > 0)
            {
                // Brings the level back to Baseline and, through the tail fill, holds it to the
                // end of the array.
                errorReturn = WaveGeneration.InsertSegment(ref wave, WaveSegment.SegmentType.Step,
                                                           waveParams.Baseline, waveParams.Baseline,
                                                           ref ReturnedSegmentStart_ms,
                                                           waveParams.Margin_ms, waveParams.SamplingFreq_Hz);
                if (errorReturn != null)
                {
                    return errorReturn;
                }
            }

            return null;

        } // end CreateWave()

        /// <summary>
        /// Create the safe zone wave defined by waveParams and return it in wave.
        /// </summary>
        /// <param name="waveParams">the defining parameters of the wave</param>
        /// <param name="safeMargin_ms">margin at each segment edge that is not safe, in ms</param>
        /// <param name="wave">wave are bool[] of safe zone flags if return string is null, or undefined otherwise</param>
        /// <returns>returns string if an error occured, or null on success</returns>
        public static string CreateSafeZoneWave(WaveParams waveParams,
                                                double safeMargin_ms, out bool[] wave)
        {
            string errorReturn;
            wave = null;
            if (waveParams == null) return "waveParams is null";
            // create the return wave
            errorReturn = WaveGeneration.CreateFalseArray(waveParams.Duration_ms, waveParams.SamplingFreq_Hz, out wave);
            if (errorReturn != null)
            {
                return errorReturn;
            }
            if (wave == null) return "wave is null";
            double ReturnedSegmentStart_ms = 0;

            // insert initial margin 
            if (waveParams.Margin_ms > 0)
            {
                // Unlike in CreateWave, the margins are inserted as safe-zone segments too, so the
                // inner part of each margin, away from its edges, is marked true.
                errorReturn = WaveGeneration.InsertSafeZoneSegment(ref wave,
                                                           ref ReturnedSegmentStart_ms,
                                                           waveParams.Margin_ms,
                                                           waveParams.SamplingFreq_Hz,
                                                           safeMargin_ms);
                if (errorReturn != null)
                {
                    return errorReturn;
                }
            }
            if (waveParams.NRepetitions == 0) return null;
            uint startRepetition = 0;
            uint endRepetition = waveParams.NRepetitions - 1;
            // Repetition selection matches CreateWave so the mask's spans line up with the
            // generated segments; levels do not matter here, so repeatCnt has no other use.
            if (waveParams.SelectedRepetition != -1)
            {
                // isolate a single repetition
                startRepetition = (uint)waveParams.SelectedRepetition;
                endRepetition = startRepetition; // start == end
            }

            // iterate over the defined repetitions --
            for (uint repeatCnt = startRepetition; repeatCnt <= endRepetition; repeatCnt++)
            {
                for (uint wvSegmentIdx = 0; wvSegmentIdx < waveParams.NSegments; wvSegmentIdx++)
                {
                    // define all the variables
                    double duration_ms = waveParams.Segments[wvSegmentIdx].Duration_ms;
                    // Skips the same zero-duration segments that CreateWave skips, keeping both
                    // cursors in step.
                    if (duration_ms > 0) // if there is a segment, insert
                    {
                        // <see cref="WaveGeneration.InsertSafeZoneSegment">
                        // does precise round down to time steps on segment end
                        // and returns this adjusted value through the 
                        // ReturnedSegmentStart_ms parameter
                        errorReturn = WaveGeneration.InsertSafeZoneSegment(ref wave,
                                                                   ref ReturnedSegmentStart_ms, duration_ms,
                                                                   waveParams.SamplingFreq_Hz, safeMargin_ms);
                        if (errorReturn != null)
                        {
                            return errorReturn;
                        }
                    }

                } // end for all wave segments
            } // end for repeated forming

            // insert final margin
            if (waveParams.Margin_ms > 0)
            {
                // After the final margin's span, its tail fill leaves the rest of the mask false.
                errorReturn = WaveGeneration.InsertSafeZoneSegment(ref wave,
                                                                   ref ReturnedSegmentStart_ms,
                                                                   waveParams.Margin_ms,
                                                                   waveParams.SamplingFreq_Hz,
                                                                   safeMargin_ms);
                if (errorReturn != null)
                {
                    return errorReturn;
                }
            }
            if (wave == null) return "wave is null";

            return null;

        } // end CreateSafeZoneWave()

        /// <summary>
        /// Calculate the y value by applying the slope
        /// specified in slopeX to x.
        /// </summary>
        /// <param name="x">x from 0 to slopeX.x</param>
        /// <param name="yf">final y for x</param>
        /// <param name="yi">inital y of ramp</param>
        /// <param name="xf">final time point</param>
        /// <param name="xi">initial time point</param>
        /// <returns>y for corresponding x</returns>
        static private double YValueFromSlope(int x, double yf, double yi, double xf, double xi)
        {
            // Equal xf and xi give slope 0 instead of a division by zero, so the result stays at
            // yi.
            double slope = (xf - xi == 0) ? 0 : ((yf - yi) / (xf - xi));
            // x is an offset from xi, not an absolute index: with yi 0, yf 10, xi 15 and xf 34, x
            // 18 gives 0 + 18*10/19, about 9.47.
            return yi + x * slope;
        }

        [NUnit.Framework.TestFixture]
        public class TestFixture
        {
            [Test]
            public void Test_CreateWave()
            {
                // Two 50 ms steps, to 100 and then to -100, with step size 0, so every repetition
                // repeats the same levels.
                WaveSegment[] segArray = new WaveSegment[2];
                WaveSegment.Create(WaveSegment.SegmentType.Step,
                    50, 100, 0, out segArray[0]);
                WaveSegment.Create(WaveSegment.SegmentType.Step,
                    50, -100, 0, out segArray[1]);
                WaveParams waveParams;
                WaveParams.Create(
                    1, 
                    -1, 
                    -15, 
                    20,
                    segArray,
                    1000,
                    out waveParams
                );
                double[] wave;
                // The returned string is not checked and nothing is asserted; the test fails only
                // if CreateWave or the printing loop throws, for example when wave is left null.
                WaveGeneration.CreateWave(waveParams, out wave);
                for (uint i = 0; i < wave.Length; i++)
                {
                    Console.WriteLine("[{0}] {1}", i, wave[i]);
                }
            }

            [Test]
            public void Test_InsertSegment_InsertTwoSuccessiveRamps()
            {
                double samplingFreq_Hz = 1000;
                double testLen_ms = 100;
                double[] wave;
                string retVal = WaveGeneration.CreateZeroArray(testLen_ms, samplingFreq_Hz, out wave);
                Assert.IsNull(retVal);
                Console.WriteLine("Wave Length = " + wave.Length);
                double segmentStart_ms = 15;
                // At 1000 Hz the first ramp covers samples 15 to 34, rising from 0 to 10, and
                // moves the cursor to 35 ms. The second ramps 5 to 15 over samples 35 to 54 and
                // holds 15 to sample 99, so the output drops from 10 to 5 between samples 34 and
                // 35.
                WaveGeneration.InsertSegment(ref wave, WaveSegment.SegmentType.Ramp,
                    0, 10, ref segmentStart_ms, 20, samplingFreq_Hz
                );
                WaveGeneration.InsertSegment(ref wave, WaveSegment.SegmentType.Ramp,
                    5, 15, ref segmentStart_ms, 20, samplingFreq_Hz
                );
                // print all values
                for (int i = 0; i < wave.Length; i++)
                {
                    Console.WriteLine(
                        i.ToString("0###") + ": " +
                        wave[i].ToString("0#.##") + " ");
                }
            }

            [Test]
            public void Test_InsertSegment_InsertTwoSuccessiveSteps()
            {
                double samplingFreq_Hz = 1000;
                double testLen_ms = 100;
                double[] wave;
                string retVal = WaveGeneration.CreateZeroArray(testLen_ms, samplingFreq_Hz, out wave);
                Assert.IsNull(retVal);
                double segmentStart_ms = 15;
                Console.WriteLine("Wave Length = " + wave.Length);
                // Expected result: samples 0 to 14 stay 0, 15 to 34 are 16 and 35 to 99 are 10,
                // because the second step's tail fill runs to the end.
                WaveGeneration.InsertSegment(ref wave, WaveSegment.SegmentType.Step,
                    0, 16, ref segmentStart_ms, 20, samplingFreq_Hz
                );
                WaveGeneration.InsertSegment(ref wave, WaveSegment.SegmentType.Step,
                    0, 10, ref segmentStart_ms, 20, samplingFreq_Hz
                );
                // print all values
                for (int i = 0; i < wave.Length; i++)
                {
                    Console.WriteLine(
                        i.ToString("0###") + ": " +
                        wave[i].ToString("0#.##") + " ");
                }
            }

            [Test]
            public void Test_InsertSegment_InsertACWaveform()
            {
                // alternate positive and negative steps of 5 ms each
                double samplingFreq_Hz = 1000;
                double testLen_ms = 100;
                double[] wave;
                string retVal = WaveGeneration.CreateZeroArray(testLen_ms, samplingFreq_Hz, out wave);
                Assert.IsNull(retVal);
                double segmentStart_ms = 0;
                Console.WriteLine("Wave Length = " + wave.Length);
                // Each 5 ms step covers five samples, so the ten steps fill samples 0 to 49 with
                // alternating 7 and -7, and the last step's tail fill leaves samples 50 to 99 at
                // -7.
                for (int i = 0; i < 5; i++)
                {
                    WaveGeneration.InsertSegment(ref wave, WaveSegment.SegmentType.Step,
                        0, 7, ref segmentStart_ms, 5, samplingFreq_Hz
                    );
                    WaveGeneration.InsertSegment(ref wave, WaveSegment.SegmentType.Step,
                        0, -7, ref segmentStart_ms, 5, samplingFreq_Hz
                    );
                }
                // print all values
                for (int i = 0; i < wave.Length; i++)
                {
                    Console.WriteLine(
                        i.ToString("0###") + ": " +
                        wave[i].ToString("0#.##") + " ");
                }
            }
        } // end TestFixture
    } // end WaveGeneration

    /// <summary>
    /// Class with methods to approximate integrals of data sets.
    /// </summary>
    public class Integration
    {
        /// <summary>
        /// Calculate the integral of y with respect to the time interval
        /// using the Trapezoidal Rule for defining the integral.
        /// </summary>
        /// <param name="y">values at each point in time</param>
        /// <param name="indexStart">first index used in integral, y[indexStart]</param>
        /// <param name="indexEnd">last index used in integral, y[indexEnd]</param>
        /// <param name="timeStep_ms">the time between timepoints</param>
        /// <param name="integral">the calculated integral, NaN on error</param>
        /// <returns>string is error or null for success</returns>
        public static string TrapezoidalRule(double[] y, uint indexStart, uint indexEnd, double timeStep_ms, out double integral)
        {
            // Starts as NaN so every error return leaves integral at NaN.
            integral = Double.NaN;
            if (y == null) { return "y is null"; }
            // Negative or NaN steps are rejected; a zero step is accepted and gives an integral of
            // 0.
            if (timeStep_ms < 0 || Double.IsNaN(timeStep_ms)) { return "invalid timeStep_ms"; }
            // At least one interval is needed, so equal indices return an error rather than 0.
            if (indexEnd <= indexStart || indexEnd >= y.Length) { return "invalid integration indices"; }
            integral = 0;
            // Requires indexEnd < y.Length, because the last pass reads y[i + 1], which is
            // y[indexEnd].
            for (uint i = indexStart; i < indexEnd; i++)
            {
                // Each interval adds its width times the mean of its two end samples: for y = {0,
                // 2, 4}, indices 0 to 2 and a 1 ms step, the sum is 1*(0+2)/2 + 1*(2+4)/2 = 4.
                integral += timeStep_ms * ((y[i] + y[i + 1]) / 2);
            }
            return null;
        }
    }
}
