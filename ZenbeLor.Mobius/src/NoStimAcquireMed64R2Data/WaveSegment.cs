using System;
using NUnit.Framework;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;

namespace ZenbeLor.Mobius.NoStimAcquireMed64R2Data
{
    /// <summary>
    /// A value container for DSP segment parameters.
    /// </summary>
    public class WaveSegment : ICloneable
    {
        #region type table

        #region Type definitions

        public enum SegmentType
        {
            Const, Pulse, Ramp
        }

        #endregion

        #endregion

        #region Instance data

        private const string TAG = "WaveSegment";

        private readonly WaveSegment.SegmentType type;
        private double duration_ms;
        private double amplitude_uA;

        #endregion

        public WaveSegment(SegmentType type, double duration_ms, double amplitude_uA)
        {
            if (!Comparisons.IsPositiveNonInf(duration_ms))
            {
                throw PDebug.Ex(TAG, "Invalid duration value");
            }
            if (Comparisons.IsInfOrNaN(amplitude_uA))
            {
                throw PDebug.Ex(TAG, "Invalid endValue value");
            }
            this.type = type;
            this.duration_ms = System.Math.Round(duration_ms, 2);
            this.amplitude_uA = amplitude_uA; // not rounding this as the conductor takes microamp values
        }

        #region Properties, etc

        public SegmentType Type
        {
            get
            {
                return type;
            }
        }

        public double Duration_ms
        {
            get
            {
                return duration_ms;
            }
            set
            {
                duration_ms = value;
            }
        }

        public double Amplitude_uA
        {
            get
            {
                return amplitude_uA;
            }
            set
            {
                amplitude_uA = value;
            }
        }
        #endregion

        #region ICloneable
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion

        #region Unit test fixture
        #region Fixture


        /// <summary>
        /// 
        /// To call this test fixture at the command line use this command
        /// 
        ///     > nunit-console foo.dll -run=WLCCore.WaveSegment+TestFixture
        /// 
        /// where foo is the name of your binary (foo.dll, foo.exe
        ///       and WLCCore is your namespace, and WaveSegment is the class
        ///                           
        /// </summary>
        [TestFixture]
        public class TestFixture
        #endregion
        {
            #region Test implementations

            [Test]
            public void Create_FlatSegment()
            {
                const SegmentType t = SegmentType.Const;
                const double dur = 10.0;
                const double endVal = 10.0;
                WaveSegment wseg = new WaveSegment(t, dur, endVal);

                Assert.AreEqual(SegmentType.Const, wseg.Type);
                Assert.AreEqual(dur, wseg.duration_ms);
                Assert.AreEqual(endVal, wseg.amplitude_uA);
            }

            [Test]
            public void Create_RampSegment()
            {
                const SegmentType t = SegmentType.Ramp;
                const double dur = 10.0;
                const double endVal = 10.0;
                WaveSegment wseg = new WaveSegment(t, dur, endVal);

                Assert.AreEqual(SegmentType.Ramp, wseg.Type);
                Assert.AreEqual(dur, wseg.duration_ms);
                Assert.AreEqual(endVal, wseg.amplitude_uA);
            }

            [Test]
            public void Clone()
            {
                const SegmentType t = SegmentType.Const;
                const double dur = 10.0;
                const double endVal = 10.0;
                WaveSegment seg = new WaveSegment(t, dur, endVal);

                WaveSegment r = (WaveSegment)seg.Clone();
                Assert.AreNotSame(seg, r);
                Assert.AreEqual(r.Type, seg.Type);
                Assert.AreEqual(r.duration_ms, seg.duration_ms);
                Assert.AreEqual(r.amplitude_uA, seg.amplitude_uA);
            }

            [Test]
#if DEBUG
            [ExpectedException(typeof(Exception))]
#else
			[Ignore("DEBUG_OFF")]
#endif
            public void Create_DurationNan()
            {

                const SegmentType t = SegmentType.Const;
                const double dur = Double.NaN;
                const double endVal = 10.0;
                new WaveSegment(t, dur, endVal);
            }

            [Test]
#if DEBUG
            [ExpectedException(typeof(Exception))]
#else
			[Ignore("DEBUG_OFF")]
#endif
            public void Create_EndValueNan()
            {
                const SegmentType t = SegmentType.Const;
                const double dur = 10.0;
                const double endVal = Double.NaN;
                new WaveSegment(t, dur, endVal);
            }
            #endregion
        }
        #endregion
    }

}
