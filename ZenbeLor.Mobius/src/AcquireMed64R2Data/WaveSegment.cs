/*
 * Holds one segment of a stimulus waveform: a fixed segment type, a duration in milliseconds and
 * an amplitude in microamps. Both numbers are checked at construction and the duration is rounded
 * there; afterwards they can be changed freely through the properties. Clone gives an independent
 * copy, which is enough because every field is a value type. A nested NUnit fixture builds
 * segments, checks the stored fields directly, and expects an exception for a NaN duration or
 * amplitude.
 */
using System;
using NUnit.Framework;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;

namespace ZenbeLor.Mobius.AcquireMed64R2Data
{
    /// <summary>
    /// Waveform segment
    /// </summary>
    public class WaveSegment : ICloneable
    {
        /// <summary>
        /// Waveform segment type
        /// </summary>
        public enum SegmentType
        {
            /// <summary>
            /// Flat stimulus of constant amplitude and duration
            /// </summary>
            Const,

            /// <summary>
            /// Biphasic pulse of fixed amplitude and duration
            /// </summary>
            Pulse,

            /// <summary>
            /// Ramped stimulus from starting amplitude and duration
            /// </summary>
            Ramp
        }

        /// <summary>
        /// Fixed at construction with no setter, so changing a segment's type means building a new
        /// segment.
        /// </summary>
        private readonly SegmentType type;
        private double duration_ms;
        private double amplitude_uA;

        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        /// <param name="type">Segment type</param>
        /// <param name="duration_ms">Duration in milliseconds</param>
        /// <param name="amplitude_uA">Stimulus amplitude in microAmps</param>
        public WaveSegment(SegmentType type, double duration_ms, double amplitude_uA)
        {
            // Duration must pass IsPositiveNonInf; the NaN test below depends on this check
            // throwing the object built by PDebug.Ex.
            if (!Comparisons.IsPositiveNonInf(duration_ms))
                throw PDebug.Ex("WaveSegment", "Invalid duration value");
            // Amplitude only has to pass the IsInfOrNaN test, so zero or negative amplitudes are
            // accepted here.
            if (Comparisons.IsInfOrNaN(amplitude_uA))
                throw PDebug.Ex("WaveSegment", "Invalid endValue value");

            this.type = type;
            // Stored rounded to two decimals, e.g. 12.3456 ms becomes 12.35 ms; the Duration_ms
            // setter stores values as given, without this rounding or the check above.
            this.duration_ms = Math.Round(duration_ms, 2);
            this.amplitude_uA = amplitude_uA;
        }

        /// <summary>
        /// Stimulus type
        /// </summary>
        public SegmentType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Segment Duration in milliseconds
        /// </summary>
        public double Duration_ms
        {
            get { return duration_ms; }
            set { duration_ms = value; }
        }

        /// <summary>
        /// Amplitude in microAmps
        /// </summary>
        public double Amplitude_uA
        {
            get { return amplitude_uA; }
            set { amplitude_uA = value; }
        }
        
        /// <summary>
        /// Make a copy of this instance
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // A shallow copy is a full copy here because the enum and both doubles are value
            // types.
            return this.MemberwiseClone();
        }

        /// <summary>
        /// Nested inside WaveSegment so the tests can read the private fields directly instead of
        /// going through the properties.
        /// </summary>
        [TestFixture]
        public class TestFixture
        {
            [Test]
            public void Create_FlatSegment()
            {
                var type = SegmentType.Const;
                const double duration = 10.0;
                const double amplitude = 10.0;

                var dut = new WaveSegment(type, duration, amplitude);

                Assert.AreEqual(SegmentType.Const, dut.Type);
                // 10.0 has no digits past two decimals, so the constructor's rounding leaves it
                // equal to the input.
                Assert.AreEqual(duration, dut.duration_ms);
                Assert.AreEqual(amplitude, dut.amplitude_uA);
            }

            [Test]
            public void Create_RampSegment()
            {
                var type = SegmentType.Ramp;
                const double duration = 10.0;
                const double amplitude = 10.0;

                var dut = new WaveSegment(type, duration, amplitude);

                Assert.AreEqual(SegmentType.Ramp, dut.Type);
                Assert.AreEqual(duration, dut.duration_ms);
                Assert.AreEqual(amplitude, dut.amplitude_uA);
            }

            [Test]
            public void Clone()
            {
                var type = SegmentType.Const;
                const double duration = 10.0;
                const double amplitude = 10.0;

                var dut = new WaveSegment(type, duration, amplitude);
                var ut = (WaveSegment)dut.Clone();

                Assert.AreNotSame(dut, ut);
                Assert.AreEqual(ut.Type, dut.Type);
                Assert.AreEqual(ut.duration_ms, dut.duration_ms);
                Assert.AreEqual(ut.amplitude_uA, dut.amplitude_uA);
            }

            /// <summary>
            /// Expects the constructor to throw for a NaN duration before any field is assigned.
            /// </summary>
            [Test]
            [ExpectedException(typeof(Exception))]
            public void Create_DurationNan()
            {
                var type = SegmentType.Const;
                const double duration = double.NaN;
                const double amplitude = 10.0;

                new WaveSegment(type, duration, amplitude);
            }

            [Test]
            [ExpectedException(typeof(Exception))]
            public void Create_EndValueNan()
            {
                var type = SegmentType.Const;
                const double duration = 10.0;
                const double amplitude = double.NaN;

                new WaveSegment(type, duration, amplitude);
            }
        }
    }
}
