using System;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// Contains all information which would be common to all Data Blocks.
	/// </summary>
	public class DataBlockInfo : ICloneable
	{
		public enum BlockType { ForwardNew = 0, ForwardOld = 1, Backward = 2, Unknown =3, Forward = ForwardNew, Spike = ForwardNew }
		
		/// <summary>
		/// The current nth block within its trace; zero indexed
		/// </summary>
		private readonly int blockNumber;
		/// <summary>
		/// The trace this block belongs to; zero indexed
		/// </summary>
		private readonly int traceNumber;
		/// <summary>
		/// The maximum trace number
		/// </summary>
		private readonly int lastTraceNumber;
			
		/// <summary>
		/// The file name [path] to use for any produced file [i.e. not pat]
		/// </summary>
		private readonly string storageNamePrefix;
			
		/// <summary>
		/// Date time the session was started; an ideal cross reference to file names.
		/// </summary>
		private readonly DateTime sessionStartTime;
			
		/// <summary>
		/// Time offset from the start of the trace for this block.
		/// </summary>
		private readonly TimeSpan blockStartOffset;

		/// <summary>
		/// Time offset from the start of the average experiment
		/// </summary>
		private readonly TimeSpan traceStartOffset;

		/// <summary>
		/// Flagged by protocol if this is the last block of the current file
		/// </summary>
		private bool isLastBlockOfTrace;

		/// <summary>
		/// Flagged by the protocol if this is the first block of the current file.
		/// </summary>
		private readonly bool isFirstBlockOfTrace;

		/// <summary>
		/// Used by the DataBlock -> BlockInfo Constructor to Enum a type if one is not passed in.
		/// </summary>
		private readonly DataBlockInfo.BlockType blockType;

		/// <summary>
		/// Indicates which of the maximum of 64 channels are active
		/// </summary>
		private bool[] activeChannels;
		
		/// <summary>
		/// Hz: Describes the current sampling frequency of the data; e.g. 20,000 = 20KHz
		/// </summary>
		private readonly double samplingFreq_Hz;
		
		/// <summary>
		/// ms
		/// </summary>
		private readonly double blockDuration_ms;

		/// <summary>
		/// ms
		/// </summary>
		private readonly double traceDuration_ms;
		/// <summary>
		/// Stimulus step and loop numbers
		/// </summary>
		private readonly int stimulationStep = -1;
		private readonly int stimulationLoop = -1;
		private readonly int numTraces;
		private readonly int numBlocksPerTrace;
		private readonly double durationTotalMilliseconds;
		private readonly Magic.AmplifierTypes ampType;
		private readonly double preAmpGain = 1.0;
		private readonly double conversionFactor = 1.0;


		public DataBlockInfo()
		{
		}

		public DataBlockInfo(int blockNumber, 
		                     int traceNumber, 
		                     int lastTraceNumber, 
		                     string storageNamePrefix,
		                     DateTime sessionStartTime, 
		                     TimeSpan blockStartOffset,
		                     TimeSpan traceStartOffset, 
		                     bool isLastBlockOfTrace,		// no need for lastfile yet. 
		                     bool isFirstBlockOfTrace,
		                     BlockType blockType,
		                     bool[] activeChannels, 
		                     double samplingFreq_Hz, 
		                     double blockDuration_ms,
		                     double traceDuration_ms,
		                     int stimulationLoop, 
		                     int stimulationStep, 
		                     int numTraces, 
		                     int numBlocksPerTrace,
		                     double durationTotalMilliseconds, 
		                     Magic.AmplifierTypes ampType,
		                     double preAmpGain,
		                     double conversionFactor)
		{
			this.blockNumber = blockNumber;
			this.traceNumber = traceNumber;
			this.lastTraceNumber = lastTraceNumber;
			this.storageNamePrefix = storageNamePrefix;
			this.sessionStartTime = sessionStartTime;
			this.blockStartOffset = blockStartOffset;
			this.traceStartOffset = traceStartOffset;
			this.isLastBlockOfTrace = isLastBlockOfTrace;
			this.isFirstBlockOfTrace = isFirstBlockOfTrace;
			this.blockType = blockType;
			this.activeChannels = (activeChannels == null) ? null : (bool[]) activeChannels.Clone();
			this.samplingFreq_Hz = samplingFreq_Hz;
			this.blockDuration_ms = blockDuration_ms;
			this.traceDuration_ms = traceDuration_ms;
			this.stimulationLoop = stimulationLoop;
			this.stimulationStep = stimulationStep;
			this.numTraces = numTraces;
			this.numBlocksPerTrace = numBlocksPerTrace;
			this.durationTotalMilliseconds = durationTotalMilliseconds;
			this.ampType = ampType;
			this.preAmpGain = preAmpGain;
			this.conversionFactor = conversionFactor;
			return;
		}

		public object Clone()
		{
			return new DataBlockInfo(	this.blockNumber, this.traceNumber, this.lastTraceNumber, this.storageNamePrefix, this.sessionStartTime,
			                         this.blockStartOffset, this.traceStartOffset, this.isLastBlockOfTrace, this.isFirstBlockOfTrace, this.blockType,
			                         activeChannels,
			                         this.samplingFreq_Hz, this.blockDuration_ms, this.traceDuration_ms,
			                         this.stimulationLoop, this.stimulationStep, this.numTraces, this.numBlocksPerTrace,
			                         this.durationTotalMilliseconds, this.ampType, this.preAmpGain, this.conversionFactor);
		}
		
		public double ConversionFactor
		{
			get
			{
				return this.conversionFactor;
			}
		}
		
		public double PreAmpGain
		{
			get
			{
				return this.preAmpGain;
			}
		}
	
		public Magic.AmplifierTypes AmpType
		{
			get
			{
				return this.ampType;
			}
		}
		
		public double DurationTotalMilliseconds
		{
			get
			{
				return this.durationTotalMilliseconds;
			}
		}
		
		public int NumTraces
		{
			get 
			{
				return this.numTraces;
			}
		}
		
		public int NumBlocksPerTrace 
		{
			get 
			{
				return this.numBlocksPerTrace;
			}
		}

		public int NumChannels 
		{
			get 
			{
				return this.activeChannels.Length;
			}
		}

		public int NumActiveChannels
		{
			get 
			{
				int count = 0;
				for (int c = 0; c < this.activeChannels.Length; c++)
					if (this.activeChannels[c])
						count++;
				return count;
			}
		}


		public bool IsLastBlockOfTrace
		{
			get
			{
				return this.isLastBlockOfTrace;
			}
			set
			{
				this.isLastBlockOfTrace = value;
			}
		}

		public bool IsFirstBlockOfTrace
		{
			get
			{
				return this.isFirstBlockOfTrace;
			}
		}

		public  int BlockNumber 
		{
			get
			{
				return this.blockNumber;
			}
		}
		public  int TraceNumber
		{
			get
			{
				return traceNumber;
			}
		}

		public int LastTraceNumber 
		{
			get
			{
				return lastTraceNumber;
			}
		}


		public bool IsFirstTrace
		{
			get
			{
				return this.traceNumber == 0;
			}
		}

		public bool IsLastTrace
		{
			get
			{
				return this.traceNumber == this.lastTraceNumber;
			}
		}

		/// <summary>
		/// Files created from this node's data should be prefixed with this path name
		/// </summary>
		public string StorageNamePrefix
		{
			get
			{
				return this.storageNamePrefix;
			}
		}
		
		public DateTime SessionStartTime
		{ 
			get
			{
				return this.sessionStartTime;
			}
		}

		public TimeSpan TraceStartOffset
		{
			get
			{
				return this.traceStartOffset;
			}
		}

		public TimeSpan BlockStartOffset 
		{
			get
			{
				return this.blockStartOffset;
			}
		}
		
		public BlockType TypeOfBlock
		{
			get
			{
				return this.blockType;
			} 
		}

		/// <summary>
		/// Answers the value of the flag that delineates if the channel is active
		/// </summary>
		public bool IsActiveChannel(int ch)
		{
			return (this.activeChannels != null) && this.activeChannels[ch];
		}

		/// <summary>
		/// Gets the current activeChannels.
		/// </summary>
		public bool[] ActiveChannels_ref
		{
			get
			{
				return this.activeChannels;
			}
			set
			{
				this.activeChannels = value;
			}
		}

		/// <summary>
		/// Gets a clone of the activeChannels.
		/// </summary>
		public bool[] ActiveChannels_cpy
		{
			get
			{
				return (bool[])this.activeChannels.Clone();
			}
		}

		public double SamplingFreq_Hz 
		{
			get 
			{
				return this.samplingFreq_Hz;
			}
		}

		public double BlockDuration_ms
		{
			get 
			{
				return this.blockDuration_ms;
			}
		}

		public double TraceDuration_ms
		{
			get 
			{
				return this.traceDuration_ms;
			}
		}

		public int StimulationLoop
		{
			get
			{
				return this.stimulationLoop;
			}
		}

		public int StimulationStep 
		{
			get
			{
				return this.stimulationStep;
			}
		}
	}
}
