/*
 * Holds one segment of a stimulation waveform as a shape, a duration in milliseconds and an
 * amplitude in microamps, checked and rounded once when constructed. Segments can be copied
 * through ICloneable, and a nested NUnit fixture checks construction, cloning and the rejection of
 * NaN inputs.
 */
using System;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;
using NUnit.Framework;

namespace ZenbeLor.Mobius.AcquireMed64Data
{
	/// <summary>
	/// Stores the features of a wave segment.
	/// </summary>
	public class WaveSegment : ICloneable
	{
		/// <summary>
		/// Segment shapes. The stimulator conversion in the acquisition node writes one entry for
		/// Const, two half-length entries of opposite sign for Pulse, and none for Ramp.
		/// </summary>
		public enum SegmentType
		{
			Const,
			Pulse,
			Ramp
		}

		private readonly SegmentType type;
		private double duration_ms;
		private double amplitude_uA;

		#region CTOR
        /// <summary>
        /// Throws through PDebug.Ex when the duration fails Comparisons.IsPositiveNonInf or the
        /// amplitude is infinite or NaN; the type itself is not checked.
        /// </summary>
        public WaveSegment(SegmentType type, double duration_ms, double amplitude_uA)
		{
			if (! Comparisons.IsPositiveNonInf(duration_ms))
			{
				throw PDebug.Ex("WaveSegment", "Invalid duration value");
			}
            if (Comparisons.IsInfOrNaN(amplitude_uA))
			{
				throw PDebug.Ex("WaveSegment", "Invalid endValue value");
			}

			this.type		 = type;
			// Duration keeps two decimal places, so 1.237 ms is stored as 1.24 ms; the amplitude
			// is stored unrounded.
			this.duration_ms = Math.Round(duration_ms, 2);
			this.amplitude_uA   = amplitude_uA;
		}
		#endregion

		#region Properties
        public SegmentType Type { get { return this.type; } }
        /// <summary>
        /// Both setters assign directly, without the constructor's range checks or rounding.
        /// </summary>
        public double Duration_ms { get { return this.duration_ms; } set { this.duration_ms = value; } }
        public double Amplitude_uA { get { return this.amplitude_uA; } set { this.amplitude_uA = value; } }
		#endregion

		#region Clone
		/// <summary>
		/// Builds the copy through the constructor, so the duration goes through the same checks
		/// again; all three fields are value types, so the copy shares no state with the original.
		/// </summary>
		public object	Clone() 
		{
			WaveSegment copy = new WaveSegment
			(
				this.type,
				this.duration_ms,
				this.amplitude_uA
				);
			copy.duration_ms = this.duration_ms;
			return copy;
		}
		#endregion

		#region Unit Tests

        /// <summary>
        /// Nested inside WaveSegment, so its tests can read the private duration_ms and
        /// amplitude_uA fields directly.
        /// </summary>
        [TestFixture]
        public class TestFixture
        {
            // test basic functionality - verify triple contains exact values passed in

            [Test]
            public void Create_FlatSegment()
            {
                SegmentType segType = SegmentType.Const;
                double duration_ms = 10.0;
                double amplitude_uA = 10.0;

                WaveSegment target = new WaveSegment(segType, duration_ms, amplitude_uA);

                Assert.AreEqual(SegmentType.Const, target.Type);
                Assert.AreEqual(duration_ms, target.duration_ms);
                Assert.AreEqual(amplitude_uA, target.amplitude_uA);
		
            }

            [Test]
            public void Create_RampSegment()
            {
                SegmentType segType = SegmentType.Ramp;
                double duration_ms = 10.0;
                double amplitude_uA = 10.0;

                WaveSegment target = new WaveSegment(segType, duration_ms, amplitude_uA);

                Assert.AreEqual(SegmentType.Ramp, target.Type);
                Assert.AreEqual(duration_ms, target.duration_ms);
                Assert.AreEqual(amplitude_uA, target.amplitude_uA);
            }

            [Test]
            public void Clone()
            {
                SegmentType segType = SegmentType.Const;
                double duration_ms = 10.0;
                double amplitude_uA = 10.0;

                WaveSegment target = new WaveSegment(segType, duration_ms, amplitude_uA);

                WaveSegment clone = (WaveSegment)target.Clone();

                Assert.AreNotSame(target, clone);
                Assert.AreEqual(clone.Type, target.Type);
                Assert.AreEqual(clone.duration_ms, target.duration_ms);
                Assert.AreEqual(clone.amplitude_uA, target.amplitude_uA);
            }

            // test error conditions - verify proper exception generation
            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void Create_DurationNan()
            {
                SegmentType segType = SegmentType.Const;
                double duration_ms = Double.NaN;
                double amplitude_uA = 10.0;

                // Constructing with a NaN duration is expected to throw; the next test expects the
                // same for a NaN amplitude.
                WaveSegment target = new WaveSegment(segType, duration_ms, amplitude_uA);
            }

            [Test]
            [ExpectedException(typeof(System.Exception))]
            public void Create_EndValueNan()
            {
                SegmentType segType = SegmentType.Const;
                double duration_ms = 10.0;
                double amplitude_uA = Double.NaN;

                WaveSegment target = new WaveSegment(segType, duration_ms, amplitude_uA);
            }
        } // end TestFixture

		#endregion

	} // end class WaveSegment

}
