/*
 * Writes and reads one block of a multichannel trace file. A block is a fixed 35-byte header, a
 * 4-byte data size, and then 16-bit samples of the active channels, interleaved one time step at a
 * time. Write emits the header and then the data, the same order in which Read's ReadHeader and
 * ReadData take them back. Skip uses the header size and the stored data size to jump over a
 * block. A reader must pass the same active-channel pattern and conversion factor that the writer
 * used, because the file stores neither.
 */
using System;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Logic
{	/// <summary>
	/// One (partial or complete) block from a native-format Mobius trace file.
	/// </summary>
	/// <remarks>
	/// All data stored in the native trace file format is in a specific order and
	/// of a specific type.
	/// </remarks>
	public class NativeDataFileBlock
	{
		/// <summary>
		/// activeChannels needs at least 64 entries; when writing, channels 0–31 come from data1
		/// and channels 32–63 come from data2.
		/// </summary>
		private const int nChannels = 64;
		
		/// <summary>
		/// This sums to 35 bytes, matching WriteHeader. The data-size int that follows is not
		/// counted here, so Skip reads it separately.
		/// </summary>
		public const int HeaderSizeOnDisk =
			4+			// traceNumber
			4+			// blockNumber
			8+			// traceStartOffset
			8+			// blockStartOffset
			4+			// numSamples
			1+			// isFirstBlockOfTrace
			1+			// isLastBlockOfTrace
			4+			// stimulationLoop
			1;			// stimulationStep
			
		/// <summary>
		/// This stays -1 until ReadData reads it from the file.
		/// </summary>
		private int dataSizeOnDisk = -1;
		
		private int traceNumber;
		private int blockNumber;
		private bool isFirstBlockOfTrace;
		private bool isLastBlockOfTrace;
		private TimeSpan traceStartOffset;
		private TimeSpan blockStartOffset;
		private int numSamples;
		private double[,] data;
		private int stimulationLoop;
		private int stimulationStep;
		
		#region Properties
		public int TraceNumber {get {return traceNumber;}}
		public int BlockNumber {get {return blockNumber;}}
		public bool IsFirstBlockOfTrace {get {return isFirstBlockOfTrace;}}
		public bool IsLastBlockOfTrace {get {return isLastBlockOfTrace;}}
		public TimeSpan TraceStartOffset {get {return traceStartOffset;}}
		public TimeSpan BlockStartOffset {get {return blockStartOffset;}}
		public int NumSamples {get {return numSamples;} }
		public int DataSizeOnDisk {get { return dataSizeOnDisk;}}
		public double[,] Data {get {return data;}}
		public int StimulationLoop {get {return stimulationLoop;}}
		public int StimulationStep { get { return stimulationStep; } }
		#endregion
		
		public static void Write(
			BinaryWriter	bw,
			int				traceNumber,
			int				totalNumBlocks,
			double			traceOffset_ms,
			double			blockOffset_ms,
			int				nPoints,
			bool			isFirstBlockOfTrace,
			bool			isLastBlockOfTrace,
			double[,]		data1,
			double[,]		data2,
			int				samplesPerChannel,
			double			expectedInputVoltageMax_V,
			double			preAmpGain,
			double			conversionFactor,
			bool[]			activeChannels,
			int				stimulationLoop,
			int				stimulationStep)
		{

			WriteHeader(bw,
				traceNumber,
				totalNumBlocks,
				traceOffset_ms,
				blockOffset_ms,
				nPoints,
				isFirstBlockOfTrace,
				isLastBlockOfTrace,
				stimulationLoop,
				stimulationStep);

			WriteData(bw,
				data1,
				data2,
				samplesPerChannel,
				expectedInputVoltageMax_V,
				preAmpGain,
				conversionFactor,
				activeChannels);

			bw.Flush();
		}
		
		private static void WriteHeader(
			BinaryWriter	bw,
			int				traceNumber,
			int				totalNumBlocks,
			double			traceOffset_ms,
			double			blockOffset_ms,
			int				nPoints,
			bool			isFirstBlockOfTrace,
			bool			isLastBlockOfTrace,
			int				stimulationLoop,
			int				stimulationStep)
		{
			bw.Write(traceNumber);
			// ReadHeader reads this slot back into blockNumber.
			bw.Write(totalNumBlocks);
			bw.Write(traceOffset_ms);
			bw.Write(blockOffset_ms);
			bw.Write(nPoints);
			// ReadHeader treats any byte other than 1 as false.
			bw.Write(isFirstBlockOfTrace ? (byte)1 : (byte)0);
			bw.Write(isLastBlockOfTrace ? (byte)1 : (byte)0);
			bw.Write(stimulationLoop);
			// Only values from -128 to 127 survive; in an unchecked context, 200 would be written
			// and read back as -56.
			bw.Write((sbyte)stimulationStep);
		}
		
		/// <summary>
		/// Skip a block in a native format file (without reading the data)
		/// </summary>
		/// <param name="fs"></param>
		public static void Skip(FileStream fs)
		{
			// Any failure, such as reaching the end of the file, is swallowed, and the stream
			// stays wherever the failing call left it.
			try {
				// skip past the header parts we're not interested in
				fs.Seek(HeaderSizeOnDisk, SeekOrigin.Current);
				
				// read the size of the data
				BinaryReader br = new BinaryReader(fs);
				int dataSize = br.ReadInt32();

				// skip past the data
				fs.Seek(dataSize, SeekOrigin.Current);
			} catch {
			}
		}
		
		public static NativeDataFileBlock Read(
			BinaryReader	br,
			bool[]			activeChannels,
			double			conversionFactor)
		{
			NativeDataFileBlock result = new NativeDataFileBlock();

			try
			{
				result.ReadHeader(br);
				result.ReadData(br, activeChannels, conversionFactor);
			}
			catch
			{
				// Every failure, including the NaN check in ReadData, surfaces as this one
				// exception, and the stream may be left partway through the block.
				throw new Exception("NativeDataFileBlock: Failed to read data.");
			}
						
			return result;
		}
		
		private void ReadHeader(
			BinaryReader	br)
		{
			traceNumber = br.ReadInt32();
			blockNumber = br.ReadInt32();
            double ms1 = br.ReadDouble();
            double ms2 = br.ReadDouble();
            // In .NET Framework, FromMilliseconds rounds to the nearest whole millisecond, so
            // fractional offsets come back rounded.
            traceStartOffset = TimeSpan.FromMilliseconds(ms1);
            blockStartOffset = TimeSpan.FromMilliseconds(ms2);
			numSamples = br.ReadInt32();
			isFirstBlockOfTrace = br.ReadByte() == 1;
			isLastBlockOfTrace = br.ReadByte() == 1;
			stimulationLoop = br.ReadInt32();
			stimulationStep = (int)br.ReadSByte();
		}

		private static void WriteData(
			BinaryWriter	bw,
			double[,]		data1,
			double[,]		data2,
			int				samplesPerChannel,
			double			expectedInputVoltageMax_V,
			double			preAmpGain,
			double			conversionFactor,	// raw units -> mV
			bool[]			activeChannels)
		{
			int nActiveChannels = 0;
			for (int k = 0; k < nChannels; k++) {
				if (activeChannels[k])
					nActiveChannels++;
			}

			// Each sample takes 2 bytes, so 1000 samples on 8 active channels give 16000; Skip
			// uses this count.
			int dataSizeOnDisk = samplesPerChannel * nActiveChannels * 2;
			bw.Write(dataSizeOnDisk);
			
			for (int sampleCounter = 0; sampleCounter < samplesPerChannel; sampleCounter++)
			{
				// The input arrays are indexed [channel, sample]. For each time step the output
				// holds the active channels of data1 and then those of data2.
				for (int channel = 0; channel < 32; channel++) {
					if (activeChannels[channel]) {
						double sample = data1[channel,sampleCounter];

						// The cast truncates toward zero, so adding ±0.5 rounds half away from
						// zero. With preAmpGain 100 and conversionFactor 0.01, a sample of 0.5
						// gives 0.5/100·1000/0.01 + 0.5 = 500.5, which becomes 500, and -0.5 gives
						// -500.
						short n = (short)(sample / preAmpGain * 1000.0 / conversionFactor + ((sample < 0)? -0.5 : 0.5));
						
						bw.Write(n);
					}
				}
				for (int channel = 0; channel < 32; channel++) {
					if (activeChannels[channel+32]) {
						double sample = data2[channel,sampleCounter];

						short n = (short)(sample / preAmpGain * 1000.0 / conversionFactor + ((sample < 0)? -0.5 : 0.5));
						
						bw.Write(n);
					}
				}
			}		
		}
		
		private void ReadData(
			BinaryReader	br,
			bool[]			activeChannels,
			double			conversionFactor)
		{
			if (double.IsNaN(conversionFactor)) {
				throw PDebug.Ex("BlockData","conversionFactor is NaN");
			}
			
			//
			// now read the data
			//
			dataSizeOnDisk = br.ReadInt32();
			// This array is indexed [sample, channel], the transpose of WriteData's inputs, and
			// inactive channels stay 0.
			data = new double[numSamples, nChannels];
			for (int sampleCounter = 0; sampleCounter < numSamples; sampleCounter++)
			{
				for (int channel = 0; channel < nChannels; channel++) {
					if (activeChannels[channel]) {
						short n = br.ReadInt16();
						// Only the conversion factor is undone: a raw value of 500 × 0.01 gives
						// 5.0, not the 0.5 that was written.
						data[sampleCounter,channel] = (double)n * conversionFactor;
					}
				}
			}
		}
	}
}
