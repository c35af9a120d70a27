/*
 * Defines DataBlockInfo, the metadata that travels with each data block between nodes. It carries
 * block and trace numbers, session start and offsets, first- and last-of-trace flags, a direction
 * type, the channel mask, sampling rate, block and trace durations, and stimulation loop and step.
 * Every field is readonly and set in the constructor, which copies the caller's mask, so an
 * instance does not change after creation except through the array that ActiveChannels_ref hands
 * out. Clone rebuilds an equal instance through the same constructor. The display queues use the
 * block type and trace flags to order blocks, and BlockNumber to skip repeats.
 */
#region Using Directives
using System ;
using System.Security.Cryptography ;
using ZenbeLor.Tools.Math ;
using ZenbeLor.Tools.Diagnostics;
#endregion

namespace ZenbeLor.Mobius.Logic
{
	#region Datastructures
	//---------------------------------------------------------------------
	//			D A T A   S T R U C T U R E S
	//---------------------------------------------------------------------
	// The following structures are used to move data through the system.
	#region DataBlockInfo
	/// <summary>
	/// This class encapsulates the extra info that needs to be transferred along with the
	/// data when data moves between nodes. This class can also aggregate data blocks
	/// as well. This is used in the acquire data node.
	/// </summary>
	public class DataBlockInfo : ICloneable
	{
		/// <summary>
		/// Constructor: Default constructor.
		/// </summary>
		public DataBlockInfo()
		{
		}

		/// <summary>
		/// Values for the type of block.
		/// </summary>
		public enum BlockType  {ForwardNew, ForwardOld, Backward} ;
		
		// These are constants the define the data. They should only be here and changed
		// rarely.
		private readonly int blockNumber ;
		private readonly int traceNumber ;
		private readonly string storageNamePrefix ;
		private readonly DateTime sessionStartTime ;
		private readonly TimeSpan blockStartOffset ;
		private readonly TimeSpan traceStartOffset ;
		/// <summary>
		/// Together with isFirstBlockOfTrace, this tells the display queues when to start afresh: a
		/// first block clears the queue before it is appended, and a last block arriving backward
		/// clears it before it is added.
		/// </summary>
		private readonly Boolean isLastBlockOfTrace;
		private readonly Boolean isFirstBlockOfTrace;
		/// <summary>
		/// ForwardNew and ForwardOld blocks are appended at the back of the display queues and
		/// Backward blocks are inserted at the front; any other value makes the display node throw.
		/// </summary>
		private readonly BlockType blockType ;
		/// <summary>
		/// The block's own copy of the caller's mask, one entry per channel, true for active.
		/// </summary>
		private readonly bool[] activeChannels ;
		/// <summary>
		/// These initializers matter only for the parameterless constructor, which keeps -1 for
		/// step and loop and leaves the mask null; IsActiveChannel is the only mask reader that
		/// checks for null.
		/// </summary>
		private readonly int stimulationStep = -1 ;
		private readonly int stimulationLoop = -1 ;
		private readonly double samplingFreq_Hz ;
		private readonly double blockDuration_ms ;
        private readonly double traceDuration_ms;

		/// <summary>
		/// Property: Constructor.
		/// </summary>
		/// <param name="blockNumber">The sequential block number in the session.</param>
		/// <param name="traceNumber">The sequential block number in the trace.</param>
		/// <param name="storageNamePrefix">The prefix of the storage name.</param>
		/// <param name="sessionStartTime">The time the session was started.</param>
		/// <param name="blockStartOffset">The time offset of the starting point of the block
		/// of data from the start of acquisition for the session.</param>
		/// <param name="traceStartOffset">The time offset of the starting point of the block
		/// of data from the start of aquisition for the trace.</param>
		/// <param name="isLastBlockOfTrace">This boolean member indicates the last block of trace.</param>
		/// <param name="isFirstBlockOfTrace">This boolean member indicates the first block of trace.</param>
		/// <param name="blockType">This member indicates that is a new or an old block</param>
		/// <param name="activeChannels">This boolean set shows which channels are active.</param>
		/// <param name="samplingFreq_Hz">The rate following data points are aquired.</param>
		/// <param name="blockDuration_ms">The duration of the block in ms.</param>
		/// <param name="traceDuration_ms">The duration of the trace.</param>
        /// <param name="stimulationLoop">The stimulation loop number for this data.</param>
        /// <param name="stimulationStep">The stimulation step number for this data.</param>
        public DataBlockInfo
		(
			int blockNumber,
			int traceNumber,
			string storageNamePrefix,
			DateTime sessionStartTime,
			TimeSpan blockStartOffset,
			TimeSpan traceStartOffset,
			Boolean isLastBlockOfTrace,
			Boolean isFirstBlockOfTrace,
			BlockType blockType,
			bool[] activeChannels,
			double samplingFreq_Hz,
			double blockDuration_ms,
            double traceDuration_ms,
            int stimulationLoop,
            int stimulationStep
		)
		{
			// No value is range-checked; everything is stored exactly as given, apart from the
			// mask copy.
			this.blockNumber = blockNumber ;
			this.traceNumber = traceNumber ;
			this.storageNamePrefix = storageNamePrefix ;
			this.sessionStartTime = sessionStartTime ;
			this.blockStartOffset = blockStartOffset ;
			this.traceStartOffset = traceStartOffset ;
			this.isLastBlockOfTrace = isLastBlockOfTrace;
			this.isFirstBlockOfTrace = isFirstBlockOfTrace;
			this.blockType = blockType ;
			// Because of the copy, later edits to the caller's array do not reach this block; a
			// null mask throws here.
			this.activeChannels = (bool[])activeChannels.Clone() ; // Deep copy
			this.samplingFreq_Hz = samplingFreq_Hz ;
			this.blockDuration_ms = blockDuration_ms ;
			this.traceDuration_ms = traceDuration_ms ;
            this.stimulationLoop = stimulationLoop;
            this.stimulationStep = stimulationStep;
		}

        /// <summary>
        /// Clone function
        /// </summary>
        /// <returns> A copy of this </returns>
        public object Clone()
        {
            // Without a mask there is nothing to share, so a member-wise copy is returned.
            if (activeChannels == null)
                return MemberwiseClone();
            // The mask goes through the constructor, which copies it again, so the clone shares no
            // array with this instance.
            return new DataBlockInfo(blockNumber, traceNumber, storageNamePrefix, sessionStartTime,
                blockStartOffset, traceStartOffset, isLastBlockOfTrace, isFirstBlockOfTrace, blockType,
                activeChannels, samplingFreq_Hz, blockDuration_ms, traceDuration_ms, stimulationLoop, stimulationStep);
        }
        #region public fields
        /// <summary>
        /// Total number of channels
        /// </summary>
        public int NumChannels
        {
            // Counts every channel, active or not, so it equals the mask length, for example 64.
            get { return activeChannels.Length; }
        }
        /// <summary>
        /// Number of active channels
        /// </summary>
        public int NumActiveChannels
        {
            get
            {
                // Counts true entries: a 64-entry mask with four channels off gives 60.
                int n = 0;
                for (int i = 0; i < activeChannels.Length; i++)
                    if (activeChannels[i])
                        n++;
                return n;
            }
            
        }
        /// <summary>
        /// True if this block corresponds to the end of the trace
        /// </summary>
        public Boolean IsLastBlockOfTrace
        {
            get { return isLastBlockOfTrace; }
        }
        /// <summary>
		/// True if this block corresponds to the start of this trace
		/// </summary>
        public Boolean IsFirstBlockOfTrace
        {
            get { return isFirstBlockOfTrace; }
        }
        /// <summary>
        /// Block number of this data calculated since the onset of the protocol.
        /// </summary>
        public int BlockNumber
        {
			// The display queues compare only this number to decide whether they already hold a
			// block.
			get {return blockNumber ;}
		}

		/// <summary>
		/// Trace number of this data set.
		/// </summary>
		public int TraceNumber
		{
			get {return traceNumber ;}
		}

		/// <summary>
		/// The file name (without the extension)
		/// </summary>
		public string StorageNamePrefix
		{
			get {return storageNamePrefix ;}
		}

		/// <summary>
		/// Property: Get the DateTime that the session was started.
		/// </summary>
		/// <value>The starting time.</value>
		public DateTime SessionStartTime 
		{
			get {return sessionStartTime ;}
		}

		/// <summary>
		/// Property: Get the TimeSpan elapsed since the beginning of the trace.
		/// </summary>
		/// <value>The time elapsed since the beginning of the trace.</value>
		public TimeSpan TraceStartOffset
		{
			get {return traceStartOffset ;}
		}

		/// <summary>
		/// Property: Get the TimeSpan elapsed since the beginning of the block.
		/// </summary>
		/// <value>The time elapsed since the beginning of the trace.</value>
		public TimeSpan BlockStartOffset
		{
			get {return blockStartOffset ;}
		}

		/// <summary>
		/// Property: Get the type of the block.
		/// </summary>
		/// <value>The type of the block.</value>
		public BlockType TypeOfBlock
		{
			get {return blockType ;}
		}

		/// <summary>
		/// Property: Get the state of the given channel.
		/// </summary>
		/// <param name="ch">The channel number.</param>
		/// <returns>True if the state is active.</returns>
		public bool IsActiveChannel(int ch)
		{
			// A null mask gives false; a channel outside the mask length throws
			// IndexOutOfRangeException.
			return activeChannels != null && activeChannels[ch] ;
		}

		/// <summary>
		/// Property: Get the array of the active channels.
		/// </summary>
		/// <value>A reference to the channel array.</value>
		public bool[] ActiveChannels_ref
		{
			// Returns the stored array itself, and writes through it change this block's mask,
			// because readonly fixes only the reference.
			get {return activeChannels ;}
		}

		/// <summary>
		/// Property: Get the array of the active channels.
		/// </summary>
		/// <value>A copy of the channel array.</value>
		public bool[] ActiveChannels_cpy
		{
			// Returns a new copy on each call, so callers can edit it without touching this block.
			get {return (bool[])activeChannels.Clone();}
		}

		/// <summary>
		/// Property: Get the sampling frequency the data was acquired at.
		/// </summary>
		/// <value>Sampling frequency in Hz.</value>
		public double SamplingFreq_Hz
		{
			get {return samplingFreq_Hz ;}
		}

		/// <summary>
		/// Property: Get the duration of the data block in ms.
		/// </summary>
		/// <value>The duration.</value>
		public double BlockDuration_ms
		{
			get {return blockDuration_ms ;}
		}

		/// <summary>
		/// Property: Get the duration of the trace in ms.
		/// </summary>
		/// <value>The duration.</value>
		public double TraceDuration_ms
		{
			get {return traceDuration_ms ;}
		}

		/// <summary>
		/// Property: Get the stimulation loop number for this data.
		/// </summary>
		/// <value>Loop number.</value>
		public int StimulationLoop
		{
			// -1 when built with the parameterless constructor.
			get {return stimulationLoop ;}
        }

        /// <summary>
        /// Property: Get the stimulation step number for this data.
        /// </summary>
        /// <value>Step number.</value>
        public int StimulationStep
		{
			// -1 when built with the parameterless constructor.
			get {return stimulationStep ;}
		}

		#endregion
		#endregion

	}

	#endregion
}
