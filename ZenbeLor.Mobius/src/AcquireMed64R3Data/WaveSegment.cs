/*
 * Holds one piece of a waveform: its kind (constant, pulse or ramp), its length in milliseconds
 * and its amplitude in microamps. The constructor checks both numbers before storing anything, and
 * Clone gives an independent copy. A nested NUnit fixture checks construction, cloning and
 * rejection of NaN inputs.
 */
using System;

using NUnit.Framework;

using ZenbeLor.Tools.Math;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.AcquireMed64R3Data
{
    public class WaveSegment : ICloneable
    {
        public enum SegmentType { Const, Pulse, Ramp };

        /// <summary>
        /// Readonly, so a segment's kind is fixed once it is constructed; only duration and
        /// amplitude can change afterwards.
        /// </summary>
        readonly SegmentType type;
        double duration_ms;
        double amplitude_uA;

        public WaveSegment(SegmentType type, double duration_ms, double amplitude_uA)
        {
            // Both checks run before any field is assigned, so a rejected value throws through
            // PDebug.Ex and no segment is created.
            if (!Comparisons.IsPositiveNonInf(duration_ms))
                throw PDebug.Ex("WaveSegment", "Invalid duration value");
            if (Comparisons.IsInfOrNaN(amplitude_uA))
                throw PDebug.Ex("WaveSegment", "Invalid endValue value");

            this.type = type;

            // Only the constructor rounds the duration to two decimals; for example, 10.456 is
            // stored as 10.46.
            this.duration_ms = Math.Round(duration_ms, 2);
            this.amplitude_uA = amplitude_uA;
        }

        public SegmentType Type { get { return type; } }

        public double Duration_ms
        {
            get { return duration_ms; }
            // The setter neither validates nor rounds, so a value set here skips the constructor's
            // checks.
            set { duration_ms = value; }
        }

        public double Amplitude_uA
        {
            get { return amplitude_uA; }
            set { amplitude_uA = value; }
        }

        public object Clone()
        {
            // Every field is a value type or an enum, so the memberwise copy shares no state with
            // the original.
            return this.MemberwiseClone();
        }

        // *****************************************************************
        #region Test Fixture
        [TestFixture]
        public class TestFixture
        {
            [Test]
            public void Create_FlatSegment()
            {
                WaveSegment.SegmentType type = SegmentType.Const;
                double duration_ms = 10;
                double value_uA = 10;

                WaveSegment s = new WaveSegment(type, duration_ms, value_uA);

                // The fixture is nested in WaveSegment, so these asserts can read the private
                // fields directly.
                Assert.AreEqual(SegmentType.Const, s.Type);
                Assert.AreEqual(duration_ms, s.duration_ms);
                Assert.AreEqual(value_uA, s.amplitude_uA);
            }

            [Test]
            public void Create_RampSegment()
            {
                WaveSegment.SegmentType type = SegmentType.Ramp;
                double duration_ms = 10;
                double endValue_uA = 10;

                WaveSegment s = new WaveSegment(type, duration_ms, endValue_uA);

                Assert.AreEqual(SegmentType.Ramp, s.Type);
                Assert.AreEqual(duration_ms, s.duration_ms);
                Assert.AreEqual(endValue_uA, s.amplitude_uA);
            }

            [Test]
            public void Clone()
            {
                WaveSegment.SegmentType type = SegmentType.Const;
                double duration_ms = 10;
                double value_uA = 10;

                WaveSegment ws1 = new WaveSegment(type, duration_ms, value_uA);
                WaveSegment ws2 = (WaveSegment)ws1.Clone();

                Assert.AreNotSame(ws1, ws2);

                Assert.AreEqual(ws2.Type, ws1.Type);
                Assert.AreEqual(ws2.duration_ms, ws1.duration_ms);
                Assert.AreEqual(ws2.amplitude_uA, ws1.amplitude_uA);
            }

            /// <summary>
            /// A NaN duration must throw from the constructor's duration check.
            /// </summary>
            [ExpectedException(typeof(System.Exception))]
            [Test]
            public void Create_DurationNan()
            {
                WaveSegment.SegmentType type = SegmentType.Const;
                double duration_ms = double.NaN;
                double endValue_uA = 10;

                new WaveSegment(type, duration_ms, endValue_uA);
            }

            [ExpectedException(typeof(System.Exception))]
            [Test]
            public void Create_EndValueNan()
            {
                WaveSegment.SegmentType type = SegmentType.Const;
                double duration_ms = 10;
                double endValue_uA = double.NaN;

                new WaveSegment(type, duration_ms, endValue_uA);
            }
        }
        #endregion
    }
}
