/*
 * Reads time ranges of recorded traces from a binary file of 16-bit samples, using layout and
 * scaling values from a ConductorParameterFile. The constructor opens the file and marks the data
 * usable only if that succeeded. GetTrace then checks the time range, builds a table whose first
 * column is time in ms and whose other columns are channel values in volts, and fills it with one
 * of two readers. FillChannelColumns2 handles export files in which active channels are
 * interleaved; FillChannelColumns handles files split into per-board one-shot blocks, locating
 * them through OffsetIntoTrace. Both readers seek to absolute offsets, so the position one call
 * leaves behind does not affect the next.
 */
using System;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Reads trace data from a data file described by a ConductorParameterFile.
	/// </summary>
	public class ConductorDataFile
	{
		#region Fields
		private ConductorParameterFile baseDsp;

		private FileStream fs;
		private BinaryReader br;

		private int numChannels;
		private double samplingFreq_Hz;
		/// <summary>
		/// True only when the file opened; otherwise GetTrace always returns null data.
		/// </summary>
		private bool dataOk;
		#endregion Fields

        #region Constructors
        /// <summary>
		/// 
		/// </summary>
		/// <param name="medDataFilename"></param>
		/// <param name="dsp"></param>
		public ConductorDataFile(string medDataFilename, ConductorParameterFile dsp)
		{
			// The parameter file is kept by reference and read again on every GetTrace call.
			baseDsp = dsp;
			numChannels = dsp.NumChannels;
			samplingFreq_Hz = dsp.SamplingFreq_Hz;

			// Open errors come back as a message instead of an exception, so construction succeeds
			// even when the file is missing.
			string errorMessage = OpenDataForRead(medDataFilename);
				
			if (!ErrorExists(errorMessage))
				dataOk = true;
			else
				Console.WriteLine("MedDataSource:MedDataSource:{0}", errorMessage);
		}

		/// <summary>
		/// Cleanup efforts
		/// </summary>
		public void Dispose()
		{
			// Closing the reader also closes the file stream it wraps, so disposing fs afterward
			// has no further effect.
			if (br != null)
				br.Close();

			if (fs != null)
				fs.Dispose();
		}
		#endregion Constructors

		#region Methods
		/// <summary>
		/// 
		/// </summary>
		public void Reset()
		{
			// Only moves the stream to the start; GetTrace computes absolute positions, so its
			// results do not depend on this.
			if (fs != null)
				fs.Seek(0, SeekOrigin.Begin);
		}

		#region internal methods
		private string OpenDataForRead(string medDataFilename)
		{
			string errorMessage = null;

			try
			{
				// On failure, every error is written to the console and returned as its message,
				// and fs and br stay null.
				fs = new FileStream(medDataFilename, FileMode.Open, FileAccess.Read);
				br = new BinaryReader(fs);
			}
			catch (FileNotFoundException e)
			{
				Console.WriteLine("The file {0} was not found", medDataFilename);
				errorMessage = e.Message;
			}
			catch (ArgumentNullException e)
			{
				Console.WriteLine("The filestream was null");
				errorMessage = e.Message;
			}
			catch (FormatException e)
			{
				Console.WriteLine("A FormatException was thrown");
				errorMessage = e.Message;
			}
			catch (Exception e)
			{
				Console.WriteLine("Exception {0}: {1}", e.GetType().ToString(), e.Message);
				errorMessage = e.Message;
			}

			return errorMessage;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="traceNum"></param>
		/// <param name="startTime_ms"></param>
		/// <param name="endTime_ms"></param>
		/// <param name="data"></param>
		public void GetTrace(int traceNum, double startTime_ms, double endTime_ms, out double[,] data)
		{
			// data stays null for an unopened file, for a negative, reversed, NaN or infinite time
			// range, for a missing parameter file, and for an end time at or past one fragment's
			// duration.
			data = null;

			if (!dataOk)
				return;

			if ((startTime_ms < 0.0) || (endTime_ms < 0.0) || (endTime_ms < startTime_ms) || IsNonValue(startTime_ms) || IsNonValue(endTime_ms))
				return;

			ConductorParameterFile dsp = baseDsp;
			if (dsp == null)
				return;

			bool isMED = dsp.IsMedExportFile;
			long fragmentSize = dsp.FragmentSize;

			// Only ranges ending inside the first FragmentSize samples are read: with FragmentSize
			// 1000 at 10 kHz the limit is 100 ms, and an end time of 100 ms or more leaves data
			// null.
			if (TimeToIndex(endTime_ms, dsp.SamplingFreq_Hz) < fragmentSize)
			{
				// Both ends are included: start 10 ms and end 20 ms at 10 kHz are indexes 100 and
				// 200, which gives 101 rows.
				long numPointsPerExtent = TimeToIndex(endTime_ms, dsp.SamplingFreq_Hz) - TimeToIndex(startTime_ms,
						dsp.SamplingFreq_Hz) + 1;

				// Column 0 holds time and channel x goes in column x + 1; columns the reader does
				// not fill stay 0.
				data = new double[numPointsPerExtent, dsp.NumChannels + 1];
				FillTimeStampColumn(data, numPointsPerExtent, startTime_ms, dsp.SamplingFreq_Hz);

				if (isMED)
					FillChannelColumns2(dsp, traceNum, startTime_ms, numPointsPerExtent, data);
				else
					FillChannelColumns(dsp, traceNum, startTime_ms, numPointsPerExtent, data);
			}
		}

		private void FillTimeStampColumn(double[,] data, long numPointsPerExtent, double startTime_ms, double samplingFreq_Hz)
		{
			// At 10 kHz the period is 0.1 ms, so row t holds startTime_ms + 0.1 * t.
			double dSamplePeriod_ms = 1000.0 / samplingFreq_Hz;
			for ( int t = 0; t < numPointsPerExtent; t++)
				data[t, 0] = t * dSamplePeriod_ms + startTime_ms;
		}

		private void FillChannelColumns2(ConductorParameterFile dsp, int traceNum, double offsetInToTrace_ms, long numPointsPerExtent, double[,] data)
		{
			// Each raw count is multiplied by Amplitude * (5 / Gain) / 2048 to give volts.
			double maxV = dsp.Amplitude * MaxV(dsp.Gain) / 2048.0;
			int numChannels = dsp.NumChannels;
			// Export files store only active channels, interleaved sample by sample, so one trace
			// spans OneRecordSize * NumActiveChannels samples. The byte offset is (trace * that
			// span + startIndex * NumActiveChannels) * 2.
			int oneRecordSize = dsp.OneRecordSize * dsp.NumActiveChannels; // size in samples, of oneRecord
			long currentTraceOffset = (long) traceNum * oneRecordSize;
			long offsetIntoTrace = TimeToIndex(offsetInToTrace_ms, dsp.SamplingFreq_Hz) * dsp.NumActiveChannels;
			long nChannelsToRead = currentTraceOffset + offsetIntoTrace;
			long totalOffset = nChannelsToRead * sizeof(Int16);

			// Seeks only when the stream is not already at that offset.
			if (totalOffset != br.BaseStream.Position)
				br.BaseStream.Seek(totalOffset, SeekOrigin.Begin);

			for (long t = 0; t < numPointsPerExtent; t++)
				for (long x = 0; x < numChannels; x++)
					if (dsp.ActiveChannels_ref[x])
					{
						byte[] temp = br.ReadBytes(sizeof(Int16));
						// An empty read at the end of the file gives 0 rather than an exception,
						// so a range past the data yields zeros.
						short value = (temp.Length < sizeof(Int16) ? (short) 0 : BitConverter.ToInt16(temp, 0));
						data[t, x + 1] = maxV * value;
					}
		}

		private void FillChannelColumns(ConductorParameterFile dsp, int traceNum, double startTime_ms, long numPointsPerExtent, double[,] data)
		{
			double maxV = dsp.Amplitude * MaxV(dsp.Gain) / 2048.0;

			int currentColumn = 0;
			// Boards fill consecutive blocks of columns, each block as wide as the number of
			// channels on a board.
			int onBoardChannels = dsp.NumChannelsPerBoard;

			for (int dboard = 0; dboard < dsp.NumDaqBoards; dboard++)
			{				
				long indexIntoTrace = TimeToIndex(startTime_ms, dsp.SamplingFreq_Hz);

				for (long t = 0; t < numPointsPerExtent; t++)
				{
					// The offset is recomputed for every sample, because one board's rows are
					// contiguous only inside one one-shot; the next one-shot starts after the
					// blocks of every board.
					long offsetIntoTrace = OffsetIntoTrace(dsp, traceNum, dboard, indexIntoTrace);
					if (offsetIntoTrace != br.BaseStream.Position)
						br.BaseStream.Seek(offsetIntoTrace, SeekOrigin.Begin);	// skip to position

					// One read returns this board's channel values for a single sample.
					byte[] tempBytes = br.ReadBytes(sizeof(Int16) * onBoardChannels);

					for	(int x = 0; x < onBoardChannels; x++)
					{   	
						int column = currentColumn + x;
						short value = (tempBytes.Length < sizeof(Int16) * (x + 1) ? (short) 0 : BitConverter.ToInt16(tempBytes, sizeof(Int16) * x));
						data[t, column + 1] = maxV * value;
					}

					indexIntoTrace++;
				}

				currentColumn += onBoardChannels;
			}
		}
		#endregion internal methods

		#region private methods
		// Determine file offset into TRI data
		private long OffsetIntoTrace(ConductorParameterFile dsp, int traceNum, int daqBoard, long indexIntoTrace)
		{
			// Traces are FragmentSize samples of all channels; each trace is split into one-shots
			// of OneShotSize samples, each one-shot holds one block per board, and each block
			// holds OneShotSize rows of that board's channels. With 64 channels, 32 per board,
			// OneShotSize 100 and FragmentSize 1000, trace 1, board 1, index 250 gives 128000 + 2
			// * 12800 + 6400 + 50 * 32 * 2 = 163200.
			long numAddInTotalChannels = dsp.NumChannels;
			long numAddOnBoardChannels = dsp.NumChannelsPerBoard;
			long offsetIntoTrace;

			long bytesInTrial = dsp.FragmentSize * numAddInTotalChannels * sizeof(Int16);

			long oneShotIndex = indexIntoTrace / dsp.OneShotSize;
			long oneShotIndexRemainder = indexIntoTrace % dsp.OneShotSize;

			long bytesInOneShotHolyCol = dsp.OneShotSize * numAddInTotalChannels * sizeof(Int16);
			long bytesInOneShotOnboard = dsp.OneShotSize * numAddOnBoardChannels * sizeof(Int16);

			long fileOffsetTraceBegin = bytesInTrial * traceNum;
			long fileOffsetOneShotBegin = oneShotIndex * bytesInOneShotHolyCol;
			long fileOffsetDaqBoard = daqBoard * bytesInOneShotOnboard;
			long fileOffsetInOneShot = oneShotIndexRemainder * numAddOnBoardChannels * sizeof(Int16);
			offsetIntoTrace = (fileOffsetTraceBegin + fileOffsetOneShotBegin + fileOffsetDaqBoard + fileOffsetInOneShot);

			return offsetIntoTrace;
		}
	
		// Determine maximum Voltage for "gain" level
		private double MaxV(double gain)
		{
			// A gain of 0 gives positive infinity.
			double maxV = 5.0 / gain;
			return maxV;
		}

		// Determine sample index, based on sample time and sampling frequency
		private long TimeToIndex(double time_ms, double samplingFreq_Hz)
		{
			// -1 marks invalid input.
			long sampleIndex = -1;

			if ((time_ms < 0) || double.IsNaN( time_ms ) || double.IsInfinity( time_ms )
				|| (samplingFreq_Hz < 0) || double.IsNaN( samplingFreq_Hz ) ||  double.IsInfinity( samplingFreq_Hz ) )
				return sampleIndex;

			// Convert.ToInt64 rounds to the nearest integer, sending halves to the even neighbor:
			// 0.25 ms at 10 kHz is 2.5 samples and becomes index 2.
			sampleIndex = Convert.ToInt64( time_ms * (samplingFreq_Hz / 1000.0) );
			return sampleIndex;
		}

		// Determine sample time, based on sample index and sampling frequency
		private double IndexToTime_Ms(long index, double samplingFreq_Hz)
		{
			double time_ms = double.NaN;

			if ((index < 0) || (samplingFreq_Hz < 0) || double.IsNaN( samplingFreq_Hz ) ||  double.IsInfinity( samplingFreq_Hz ) )
				return time_ms;

			// Inverse of TimeToIndex without rounding: index 1000 at 10 kHz is 100 ms.
			time_ms = 1000.0 * index / samplingFreq_Hz;
			return time_ms;
		}

        /// <summary>
        /// Tests to see if the given value is not a valid value, e.g. NaN, +/- Infinity
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
		private bool IsNonValue(double x)
		{
			return (double.IsNaN(x) || double.IsInfinity(x));
		}

		// Verification utility
		private bool ErrorExists(string errorMessage)
		{
			// A null message means no error occurred.
			return !(null == errorMessage);
		}
		#endregion private methods
		#endregion Methods
	}
}
