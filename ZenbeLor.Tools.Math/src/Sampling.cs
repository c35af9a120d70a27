using System;

using NUnit.Framework;

using ZenbeLor.Tools.Diagnostics;


namespace ZenbeLor.Tools.Math
{
/// <summary>
/// Static methods for time - index conversion,
/// given the data sampling frequency. 
/// </summary>
public class Sampling
{
/// <summary>
/// Always take the "floor" value, round down toward zero for fractional results. 
/// Example) 766.3 ms at 333.33 Hz --> index 255, give or take a sample or two. 
/// </summary>
/// <param name="time_ms"></param>
/// <param name="samplingFreq_Hz"></param>
/// <returns>Index number representing the same time on the other side of the sampler. </returns>
public static uint TimeToIndex(  double	time_ms,
						double	samplingFreq_Hz)
	{
	if (time_ms < 0 || double.IsNaN(time_ms) || double.IsInfinity(time_ms))
		throw PDebug.Ex("Sampling", "Invalid time value");

	if (IsInvalidSamplingFrequency(samplingFreq_Hz))
		throw PDebug.Ex("Sampling", "Invalid sampling frequency value");

	return (uint) (samplingFreq_Hz * (time_ms/1000));
	}


/// <summary>
/// Example) Index 76 --> 1000 * (76 / 333.33) --> 228 ms. 
/// </summary>
/// <param name="index"></param>
/// <param name="samplingFreq_Hz"></param>
/// <returns>Time (ms) conversion of the index. </returns>
public static double IndexToTime(uint index,
						double samplingFreq_Hz)
	{
	if (IsInvalidSamplingFrequency(samplingFreq_Hz))
		throw PDebug.Ex("Sampling", "Invalid sampling frequency value");

	if (index > uint.MaxValue / 1000)
		throw PDebug.Ex("Sampling", "Overflow: 'index' is too large");
	
	return index * 1000u / samplingFreq_Hz;
	}

	

/// <summary>
/// Check that a sampling rate frequency is a reasonable value. 
/// </summary>
/// <param name="samplingFreq_Hz"></param>
/// <returns></returns>
private static bool IsInvalidSamplingFrequency(double samplingFreq_Hz)
	{
	return 
		(samplingFreq_Hz <= 0) || double.IsNaN(samplingFreq_Hz) || double.IsInfinity(samplingFreq_Hz);
	}

private Sampling()
	{
	}
    
#if !DEBUG
	[TestFixture]
	public class TestFixture
		{
		[Test]
		public void TimeToIndex_TimeZero()
			{
			double time_ms = 0;
			double freq_Hz = 1000;
			uint	result = TimeToIndex(time_ms, freq_Hz);
			Assert.AreEqual(0, result);
			}

	
		[Test, ExpectedException(typeof(Exception))]
		public void TimeToIndex_TimeNegative()		{
			double time_ms = -1;
			double freq_Hz = 1000;
			uint result = TimeToIndex(time_ms, freq_Hz);
			}

				
		
		[Test, ExpectedException(typeof(Exception))]
		public void TimeToIndex_TimeNaN()		{
			double time_ms = double.NaN;
			double freq_Hz = 1000;
			uint result = TimeToIndex(time_ms, freq_Hz);
			}


		[Test, ExpectedException(typeof(Exception))]
		public void TimeToIndex_TimeInfinity()		{
			double time_ms = double.PositiveInfinity;
			double freq_Hz = 1000;
			uint result = TimeToIndex(time_ms, freq_Hz);
			}
			


		
		[Test]
		public void TimeToIndex_TimePositive()
			{
			double time_ms = 77.12;
			double freq_Hz = 3333.33;
			uint	result = TimeToIndex(time_ms, freq_Hz);
			Assert.AreEqual(257, result);
			}
		


		[Test, ExpectedException(typeof(Exception))]
		public void TimeToIndex_FreqZero()		{
			double time_ms = 77;
			double freq_Hz = 0;
			uint result = TimeToIndex(time_ms, freq_Hz);
			}
		

		
		
		[Test, ExpectedException(typeof(Exception))]
		public void TimeToIndex_FreqNegative()		{
			double time_ms = 77;
			double freq_Hz = -1;
			uint result = TimeToIndex(time_ms, freq_Hz);
			}
		
				
		
		[Test, ExpectedException(typeof(Exception))]
		public void TimeToIndex_FreqNaN()		{
			double time_ms = 77;
			double freq_Hz = double.NaN;
			uint result = TimeToIndex(time_ms, freq_Hz);
			}


		
		[Test, ExpectedException(typeof(Exception))]
		public void TimeToIndex_FreqInfinity()		{
			double time_ms = 77;
			double freq_Hz = double.PositiveInfinity;
			uint result = TimeToIndex(time_ms, freq_Hz);
			}
			



		[Test]
		public void IndexToTime_IndexZero()
			{
			uint index = 0;
			double freq_Hz = 1000;
			double	result = IndexToTime(index, freq_Hz);
			Assert.AreEqual(0, result);
			}


		[Test, ExpectedException(typeof(Exception))]
		public void IndexToTime_IndexOverflow()		{
			uint index = uint.MaxValue;
			double freq_Hz = 444.44;
			double result = IndexToTime(index, freq_Hz);
			}
		
		
		[Test, ExpectedException(typeof(Exception))]
		public void IndexToTime_FreqZero()		{
			uint index = 33;
			double freq_Hz = 0;
			double result = IndexToTime(index, freq_Hz);
			}
		

		
		
		[Test, ExpectedException(typeof(Exception))]
		public void IndexToTime_FreqNegative()		{
			uint index = 33;
			double freq_Hz = -1;
			double result = IndexToTime(index, freq_Hz);
			}
		
				
		
		[Test, ExpectedException(typeof(Exception))]
		public void IndexToTime_FreqNaN()		{
			uint index = 33;
			double freq_Hz = double.NaN;
			double result = IndexToTime(index, freq_Hz);
			}


		
		[Test, ExpectedException(typeof(Exception))]
		public void IndexToTime_FreqInfinity()		{
			uint index = 33;
			double freq_Hz = double.PositiveInfinity;
			double result = IndexToTime(index, freq_Hz);
			}
		}
#endif
	}
}
