/*
 * Represents one stimulation waveform segment: a kind (Const, Pulse or Ramp), a duration in ms and
 * an amplitude in uA. The constructor checks both numbers and rounds the duration, but the
 * property setters do neither. Clone gives an independent copy, and the nested NUnit fixture
 * checks construction, cloning and the rejection of NaN inputs.
 */
using System;
using NUnit.Framework;
using ZenbeLor.Tools.Math;
using ZenbeLor.Tools.Diagnostics;
namespace ZenbeLor.Mobius.NoStimAcquireMed64Data
{
    /// <summary>
    /// stimulation wave segments, including const., pulse and linear (ramp).
    /// Variables have duration_ms and amplitude_uA.
    /// </summary>
    public class WaveSegment : ICloneable
    {
        public enum SegmentType { Const, Pulse, Ramp };
        /// <summary>
        /// Readonly with no setter, so a segment's kind is fixed once constructed.
        /// </summary>
        readonly SegmentType type;
        double duration_ms;
        double amplitude_uA;
        public WaveSegment(SegmentType type, double duration_ms, double amplitude_uA)
        {
            // Duration is checked before rounding, so the stored value comes from an input that
            // passed IsPositiveNonInf.
            if (!Comparisons.IsPositiveNonInf(duration_ms))
                throw PDebug.Ex("WaveSegment", "Invalid duration value");
            // Amplitude is only guarded by IsInfOrNaN; there is no sign check here.
            if (Comparisons.IsInfOrNaN(amplitude_uA))
                throw PDebug.Ex("WaveSegment", "Invalid endValue value");
            this.type = type;
            // Rounds to two decimals, e.g. 10.456 is stored as 10.46.
            this.duration_ms = System.Math.Round(duration_ms, 2);
            this.amplitude_uA = amplitude_uA;
        }
        public SegmentType Type { get { return type; } }
        /// <summary>
        /// These setters skip the constructor's validation and rounding, so callers must keep
        /// values valid themselves.
        /// </summary>
        public double Duration_ms { get { return duration_ms; } set { duration_ms = value;}}
        public double Amplitude_uA { get { return amplitude_uA; } set { amplitude_uA = value;}}
        #region ICloneable Members
        public object Clone()
        {
            // All three fields are value types, so the memberwise copy shares no state with the
            // original.
            return this.MemberwiseClone();
        }
        #endregion
        #region Unit tests
        /// <summary>
        /// Being nested, the fixture reads the private fields directly to see stored values.
        /// </summary>
        [TestFixture]
        public class TestFixture
        {
            [Test]
            public void Create_FlatSegment()
            {
                SegmentType type = SegmentType.Const;
                double duration_ms = 10;
                double endValue = 10;
                WaveSegment ws;
                ws = new WaveSegment(type, duration_ms, endValue);
                Assert.AreEqual(SegmentType.Const, ws.Type);
                Assert.AreEqual(duration_ms, ws.duration_ms);
                Assert.AreEqual(endValue, ws.amplitude_uA);
            }
            [Test]
            public void Create_RampSegment()
            {
                SegmentType type = SegmentType.Ramp;
                double duration_ms = 10;
                double endValue = 10;
                WaveSegment ws;
                ws = new WaveSegment(type, duration_ms, endValue);
                Assert.AreEqual(SegmentType.Ramp, ws.Type);
                Assert.AreEqual(duration_ms, ws.duration_ms);
                Assert.AreEqual(endValue, ws.amplitude_uA);
            }
            [Test]
            public void Clone()
            {
                SegmentType type = SegmentType.Const;
                double duration_ms = 10;
                double endValue = 10;
                WaveSegment ws;
                ws = new WaveSegment(type, duration_ms, endValue);
                WaveSegment ws2 = (WaveSegment)ws.Clone();

                Assert.AreNotSame(ws, ws2);
                Assert.AreEqual(ws2.Type, ws.Type);
                Assert.AreEqual(ws2.duration_ms, ws.duration_ms);
                Assert.AreEqual(ws2.amplitude_uA, ws.amplitude_uA);
            }
            [Test]
            [ExpectedException(typeof(Exception))]
            public void Create_DurationNan()
            {
                SegmentType type = SegmentType.Const;
                // NaN must make the constructor's duration check throw.
                double duration_ms = double.NaN;
                double endValue = 10;
                new WaveSegment(type, duration_ms, endValue);
            }
            [Test]
            [ExpectedException(typeof(Exception))]
            public void Create_EndValueNan()
            {
                SegmentType type = SegmentType.Const;
                double duration_ms = 10;
                // A valid duration with NaN amplitude must make the amplitude check throw.
                double endValue = double.NaN;
                new WaveSegment(type, duration_ms, endValue);
            }
        }
        #endregion
    }
}
