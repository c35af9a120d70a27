/*
 * NUnit tests, nested inside the partial WaveParams class, cover construction, cloning and
 * GetContinuousWaveform. Each test builds its own WaveParams from a repetition count and a
 * sampling frequency, appends WaveSegment objects, and then checks fields, segment counts or the
 * generated sample array. The waveform tests use 20000 Hz, which gives 20 samples per millisecond.
 * Their asserts expect each 1 ms segment to fill one block of 20 samples.
 */
using System;
using NUnit.Framework;

namespace ZenbeLor.Mobius.AcquireMed64R3Data
{
    public partial class WaveParams
    {
        /// <summary>
        /// FixtureTest for the WaveParams class.
        /// </summary>
        [TestFixture]
        public class TestFixture
        {
            /// <summary>
            /// Checks that the constructor stores the repetition count and sampling frequency as
            /// given, including a frequency of zero.
            /// </summary>
            [Test]
            public void Constructor()
            {
                int reps = 1;
                double samplingFreq = 0;

                WaveParams wp = new WaveParams(reps, samplingFreq);

                Assert.AreEqual(reps, wp.numRepetitions);
                Assert.AreEqual(samplingFreq, wp.samplingFreq_Hz);
            }

            /// <summary>
            /// Test copy constructor
            /// </summary>
            [Test]
            public void CopyConstructor()
            {
               int reps = 5;
               double samplingFreq = 20000;
               
               WaveSegment.SegmentType constType = WaveSegment.SegmentType.Const;

               WaveParams wp1 = new WaveParams(reps, samplingFreq);
               
               // Clone returns object, so the result must be cast back to WaveParams.
               WaveParams wp2 = (WaveParams) wp1.Clone();
               
               Assert.AreEqual(wp1.numRepetitions, wp2.numRepetitions);
               Assert.AreEqual(wp1.samplingFreq_Hz, wp2.samplingFreq_Hz);
               // Neither object has had segments appended yet, so the counts must match here.
               Assert.AreEqual(wp1.NumSegments, wp2.NumSegments);

               System.Console.WriteLine("wp1.NumSegments = " + wp1.NumSegments);
               System.Console.WriteLine("wp2.NumSegments = " + wp2.NumSegments);
               
               wp1.AppendSegment(new WaveSegment(constType, 3, 4));
               wp1.AppendSegment(new WaveSegment(constType, 6, 7));
               wp1.AppendSegment(new WaveSegment(constType, 9, 10));

               // Three segments were added to wp1 only. The counts can differ only if the clone
               // holds its own segment collection rather than sharing wp1's.
               Assert.AreNotEqual(wp1.NumSegments, wp2.NumSegments);

               System.Console.WriteLine("wp1.NumSegments = " + wp1.NumSegments);
               System.Console.WriteLine("wp2.NumSegments = " + wp2.NumSegments);

               // A second clone, made after the appends, must carry over wp1's current segments.
               wp2 = (WaveParams)wp1.Clone();
               
               Assert.AreEqual(wp1.NumSegments, wp2.NumSegments);

               System.Console.WriteLine("wp1.NumSegments = " + wp1.NumSegments);
               System.Console.WriteLine("wp2.NumSegments = " + wp2.NumSegments);

            }

			/// <summary>
			/// Tests the waveform generation algorithm with 1 bi-phasic pulse segment 
			/// and one repetition
			/// </summary>
			[Test]
			public void WaveformGeneration_OneBiPhasicPulseRepetition()
			{
				int reps = 1;
				double samplingFreq = 20000;
                WaveSegment.SegmentType constType = WaveSegment.SegmentType.Const;

				WaveParams wp = new WaveParams(reps, samplingFreq);
				// Four 1 ms segments with levels 0, 100, -100 and -50 give 4 ms in total.
				wp.AppendSegment(new WaveSegment(constType, 1, 0));
				wp.AppendSegment(new WaveSegment(constType, 1, 100));
				wp.AppendSegment(new WaveSegment(constType, 1, -100));
                wp.AppendSegment(new WaveSegment(constType, 1, -50));
				
				double[] wave;
				wp.GetContinuousWaveform(out wave);

				// At 20000 Hz there are 20 points per millisecond, and the cast truncates any
				// fraction. For 4 ms of segments this gives 4 * 20 = 80 points.
				int expectedDuration_pts = (int)(wp.duration_ms * 20);
				Assert.AreEqual(wave.Length, expectedDuration_pts);

			    System.Console.WriteLine("wave.Length = " + wave.Length + "  duration_ms * 20 = " + expectedDuration_pts);
				for (int i = 0; i < wave.Length; i++)
				{
					System.Console.WriteLine(i + " : " + wave[i]);
					
					// Each block of 20 indices maps to one segment in append order, and every
					// sample in a block must equal that segment's level.
					if ((i >= 0) && (i < 20))
					{
						Assert.AreEqual(wave[i], 0);
					}
					if ((i >= 20) && (i < 40))
					{
						Assert.AreEqual(wave[i], 100);
					}
					if ((i >= 40) && (i < 60))
					{
						Assert.AreEqual(wave[i], -100);
					}
					if ((i >= 60) && (i < 80))
					{
						Assert.AreEqual(wave[i], -50);
					}
				}
			}
            
            
			/// <summary>
			/// Tests the waveform generation algorithm with two repetitions of 
			/// 1 bi-phasic pulse segments.
			/// </summary>
			[Test]
			public void WaveformGeneration_TwoBiPhasicPulseRepetitions()
			{
				int reps = 2;
				double samplingFreq = 20000;
                WaveSegment.SegmentType constType = WaveSegment.SegmentType.Const;
				
				// With two repetitions the four segments play twice, so duration_ms should cover 8
				// ms, and the array should hold 160 points.
				WaveParams wp = new WaveParams(reps, samplingFreq);
				wp.AppendSegment(new WaveSegment(constType, 1, 0));
				wp.AppendSegment(new WaveSegment(constType, 1, 100));
				wp.AppendSegment(new WaveSegment(constType, 1, -100));
                wp.AppendSegment(new WaveSegment(constType, 1, -50));
				
				double[] wave;
				wp.GetContinuousWaveform(out wave);
				// duration_ms must already include the repetitions for this length check to pass.
				int expectedDuration_pts = (int)(wp.duration_ms * 20);
				Assert.AreEqual(wave.Length, expectedDuration_pts);

			    System.Console.WriteLine("wave.Length = " + wave.Length + "  duration_ms * 20 = " + expectedDuration_pts);
				for (int i = 0; i < wave.Length; i++)
				{
					System.Console.WriteLine(i + " : " + wave[i]);
					
					if ((i >= 0) && (i < 20))
					{
						Assert.AreEqual(wave[i], 0);
					}
					if ((i >= 20) && (i < 40))
					{
						Assert.AreEqual(wave[i], 100);
					}
					if ((i >= 40) && (i < 60))
					{
						Assert.AreEqual(wave[i], -100);
					}
					if ((i >= 60) && (i < 80))
					{
						Assert.AreEqual(wave[i], -50);
					}
                    
                    // Indices 80 to 159 are the second repetition, which restarts the same level
                    // sequence at 0.
                    if ((i >= 80) && (i < 100))
                    {
                        Assert.AreEqual(wave[i], 0);
                    }
                    if ((i >= 100) && (i < 120))
                    {
                        Assert.AreEqual(wave[i], 100);
                    }
                    if ((i >= 120) && (i < 140))
                    {
                        Assert.AreEqual(wave[i], -100);
                    }
                    if ((i >= 140) && (i < 160))
                    {
                        Assert.AreEqual(wave[i], -50);
                    }
				}
			}

            [Test]
            public void WaveformGeneration_OneRampRepetition()
			{
				int reps = 1;
				double samplingFreq = 20000;
                // The variable is named constType, but it holds the Ramp type, so these segments
                // are ramps.
                WaveSegment.SegmentType constType = WaveSegment.SegmentType.Ramp;

				WaveParams wp = new WaveParams(reps, samplingFreq);
				wp.AppendSegment(new WaveSegment(constType, 1, 0));
				wp.AppendSegment(new WaveSegment(constType, 1, 100));
				wp.AppendSegment(new WaveSegment(constType, 1, -100));
                wp.AppendSegment(new WaveSegment(constType, 1, -50));
				
				double[] wave;
				wp.GetContinuousWaveform(out wave);

				int expectedDuration_pts = (int)(wp.duration_ms * 20);
				// Only the array length is asserted for ramps. Per-sample values are printed below
				// but not checked.
				Assert.AreEqual(wave.Length, expectedDuration_pts);

			    System.Console.WriteLine("wave.Length = " + wave.Length + "  duration_ms * 20 = " + expectedDuration_pts);
				// Prints every sample and its index for manual inspection of the ramp shape.
				for (int i = 0; i < wave.Length; i++)
				{
					System.Console.WriteLine(i + " : " + wave[i]);
				}
			}
		}
    }
}
