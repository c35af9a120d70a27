/*
 * Stores recorded blocks in one binary file that begins with a global header, either as a
 * temporary file that Close deletes or as a permanent file that stays on disk. OpenReadWrite
 * creates the file, writes the header and opens a second read-only handle on it, so blocks can be
 * read back while later ones are still being written. OpenReadOnly instead opens an existing file
 * and indexes its blocks. One of the two Open methods must run first, because every other member
 * uses the streams or header they set. Temporary files find block N at a computed fixed-stride
 * offset; permanent files look up the start offset recorded when each block was written or
 * scanned.
 */
using System;
using System.IO;
using System.Threading;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.XmlStrings;
using ZenbeLor.Tools.String;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
    /// used for amplifier data?
    /// </summary>
    public class NativeDataFile
    {
        #region Fields
        /// <summary>
        /// Held while the read stream is opened or closed.
        /// </summary>
        private object lockRead = new object();
        /// <summary>
        /// Held while the write stream is opened or closed, and around every Seek in SeekVolatile
        /// and SeekPermanent, including seeks on the read stream, so a seek does not overlap the
        /// header rewrite in WriteSessionStartTime.
        /// </summary>
        private object lockWrite = new object();
        /// <summary>
        /// Guards tempFilenameAll, which OpenReadWrite sets and Close clears after deleting the
        /// temporary file.
        /// </summary>
        private object lockFilename = new object();

        /// <summary>
        /// Largest block payload in bytes, set by OpenReadWrite. It stays -1 after OpenReadOnly,
        /// and only the temporary-file seek reads it.
        /// </summary>
        private int maxBlockSizeData = -1;
        /// <summary>
        /// Fixed channel count used to size a block payload, whatever number of channels is active.
        /// </summary>
        private const int nChannels = 64;

        /// <summary>
        /// Write stream, opened only by OpenReadWrite; it stays null in read-only mode, so
        /// WriteBlock and WriteSessionStartTime need OpenReadWrite first.
        /// </summary>
        private FileStream streamAll = null;
        /// <summary>
        /// Read stream used by ReadBlock; in read-write mode it is a second handle on the same file
        /// that is being written.
        /// </summary>
        private FileStream streamAllReadOnly = null;

        /// <summary>
        /// Set only when OpenReadWrite creates a temporary file.
        /// </summary>
        private string tempFilenameAll = null;

        /// <summary>
        /// Blocks written since OpenReadWrite; WriteBlock stores it as the block's number and then
        /// increments it, so blocks are numbered in write order whatever targetBlockNum is.
        /// </summary>
        private int totalNumBlocks;

        /// <summary>
        /// Selects block addressing: true uses the blockSeekPos table, false uses the fixed stride
        /// in SeekVolatile. OpenReadOnly always sets it to true.
        /// </summary>
        private bool permanent;

        /// <summary>
        /// Start offset of each block, indexed by block number, growing by one entry for each block
        /// written or scanned. Each Open method clears it, so the table always describes the file
        /// opened last on this instance.
        /// </summary>
        long[] blockSeekPos;

        // cached values
        private double globalConversionFactor = double.NaN;
        /// <summary>
        /// Only OpenReadWrite sets the gain, and only block writes use it; after OpenReadOnly it
        /// keeps its previous value, NaN on a fresh instance.
        /// </summary>
        private double globalPreAmpGain = double.NaN;

        // header only; all other data accessed by block and throughout file
        NativeGlobalHeader gh = null;
        #endregion Fields


        #region Properties
        //temp globals
        public double DaqVoltageRange_V
        {
            get 
            { 
                // Without a header this getter throws, while NumTraces and the other getters below
                // return a sentinel.
                if (gh != null)
                    return gh.DaqVoltageRange_V;
                else 
                     throw PDebug.Ex(this, "global header is null");
            }
        }
        /// <summary>
        /// Throws when no header has been read or written yet.
        /// </summary>
        public DateTime SessionStartTime
        {
            get 
            { 
                if (gh != null)
                    return gh.SessionStartTime;
                else
                    throw PDebug.Ex(this, "global header is null");
            }
        }

		/// <summary>
		/// These return -1, NaN or null instead of throwing when no header exists, so callers must
		/// check for the sentinel.
		/// </summary>
		public int NumTraces		{ get { return (gh==null ? -1 : gh.NumTraces ); } }
		public double TraceDuration_ms    { get { return (gh==null ? double.NaN : gh.TraceDuration_ms ); } }
		public double SamplingFreq_Hz	    { get { return (gh==null ? double.NaN : gh.SamplingFreq_Hz ); } }
		public bool[] ActiveChannels_cpy  { get { return (gh==null ? null : gh.ActiveChannels_cpy); } }

		#endregion Properties

		#region Methods

        // open for read
        public string OpenReadOnly(string filename)
        {
            // Set before the open so that if the open fails, the Close call below treats the file
            // as permanent and does not delete it; GenerateBlockSeekArray and ReadBlock also
            // depend on this to use the offset table.
            permanent = true;

            lock (lockRead)
            {
                try
                {
                    // FileShare.None gives this handle exclusive access, so the open fails if any
                    // other handle has the file open.
                    streamAllReadOnly = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None);
                }
                catch (Exception)
                {
                    string errMsg = "Failed to open file: " + filename + " for reading";
					PDebug.Tag( this, errMsg );
                    // Close releases streams left from an earlier open. Failure is reported by
                    // returning the message rather than by throwing; success returns null.
                    Close();
                    gh = null;
                    return errMsg;
                }
            }

			BinaryReader br = new BinaryReader( streamAllReadOnly );
			// Reading the header leaves the stream at the first block, which is where the scan
			// below starts.
			try
			{
				gh = NativeGlobalHeader.Read( br );
			}
			catch (Exception)
			{
				string errMsg = "Failed to read header of file: " + filename;
				PDebug.Tag( this, errMsg );
				Close();
				gh = null;
				return errMsg;
			}

			blockSeekPos = null;
			if ( blockSeekPos == null )
			{
                PDebug.Tag(this, "The blocks seek position array is null");
                // Scans from the current position to the end of the file and records each block's
                // start offset.
                GenerateBlockSeekArray();
            }

            // Blocks are decoded with the header's conversion factor.
            globalConversionFactor = gh.ConversionFactor;                
             
            return null;
        }

        private void GenerateBlockSeekArray()
        {
            // The scan moves the shared read stream, so the position just past the header is saved
            // and restored afterward.
            long savedPos = streamAllReadOnly.Position;

            while (streamAllReadOnly.Position < streamAllReadOnly.Length)
            {
                // The position is recorded before Skip moves past the block, so entry N holds the
                // start of the Nth block after the header.
                AddSeekPosToArray(streamAllReadOnly.Position);
                if (!permanent)
                    throw PDebug.Ex(this, "Not implemented for volatile files yet");
                NativeDataFileBlock.Skip(streamAllReadOnly);
            }

            streamAllReadOnly.Seek(savedPos, SeekOrigin.Begin);
        }

        /// <summary>
        /// Returns null on success or an error message on failure. After a failure, Close has
        /// already released the streams and, for a temporary file, deleted it.
        /// </summary>
        public string OpenReadWrite(string filename, bool permanent, int maxSamplesPerChannel, int numTraces, int numBlocksPerTrace, 
			double samplingFreq_Hz, double traceDuration_ms, double daqVoltageRange_V, double preAmpGain, double conversionFactor, bool[] activeChannels, DateTime sessionStartTime)
		{
            // create/open file
            // open the file here, for write, blocking read
            // write the (volatile) global header to the file
            // skip to the start of block 0

			int maxTrialSize = 4 + (maxSamplesPerChannel * nChannels * 2);  

			// Cached so WriteBlock can pass them to every block without reading them back from the
			// header.
			globalConversionFactor = conversionFactor;
			globalPreAmpGain = preAmpGain;

            // Block numbering restarts for each file, and so does the offset table.
            totalNumBlocks = 0;
            blockSeekPos = null;

            // if this is not a permanent file, then generate a temp filename
            if (!permanent)
                filename = Path.GetTempFileName();

            // Path.GetTempFileName creates an empty file with a unique name, and FileMode.Create
            // below then opens and truncates that same file.
            if (!permanent)
            {
                Monitor.Enter( lockFilename );
                try
                {
                    tempFilenameAll = filename;
                }
                finally
                {
                    Monitor.Exit( lockFilename );
                }
            }
            
            lock( lockWrite )
            {
                // Assigned before the opens so that a failing open makes Close delete the
                // temporary file just created.
                this.permanent = permanent;
					
                // Payload is 4 bytes plus 2 bytes per sample for all 64 channels: 100 samples per
                // channel gives 4 + 100 * 64 * 2 = 12804 bytes, the stride SeekVolatile adds to
                // each slot.
                maxBlockSizeData = maxTrialSize;

                // open up data file stream
                try
                {
                    // FileShare.Read lets the read-only handle below open the same file while this
                    // one writes.
                    streamAll = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read);
                }
                catch
                {
                    string errMsg = "Failed to open file: " + filename + " as buffer, for writing";
					PDebug.Tag( this, errMsg );
                    Close();
                    return errMsg;
                }       
            }
                
            lock (lockRead)
            {
                // open up data file stream
                try
                {
                    // FileShare.ReadWrite is required here because the write handle above is
                    // already open; a share mode that does not allow writing would make this open
                    // fail.
                    streamAllReadOnly = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                catch
                {
                    string errMsg =  "Failed to open file: " + filename + " as buffer, for reading";
					PDebug.Tag( this, errMsg );
                    Close();
                    return errMsg;
                }
            }

			BinaryWriter bw = new BinaryWriter( streamAll );
			// The header is written only after both handles exist. It returns the header object
			// that the properties read.
			gh = NativeGlobalHeader.Write( bw, 
				numTraces, numBlocksPerTrace, samplingFreq_Hz, traceDuration_ms,
				daqVoltageRange_V, activeChannels, sessionStartTime, conversionFactor );

            // Moves the reader to the first byte after the header, which is the start of block 0,
            // so both streams begin at the same place.
            streamAllReadOnly.Position = streamAll.Position;

            return null;
            
        }

        /// <summary>
        /// Needs OpenReadWrite first, because streamAll is null otherwise.
        /// </summary>
        public void WriteSessionStartTime(DateTime sessionStartTime)
        {
            lock (lockWrite)
            {
                // The header writer rewrites the time and may move the stream; restoring the saved
                // position keeps the next WriteBlock writing where it left off.
                long savedPos = streamAll.Position;
                BinaryWriter bw = new BinaryWriter( streamAll );
                NativeGlobalHeader.WriteSessionStartTime(bw, sessionStartTime);
                streamAll.Seek(savedPos, SeekOrigin.Begin);
            }
        }

        #region Close

        /// <summary>
        /// Each stream is closed under its own lock and its field set to null, so a second call
        /// finds nothing to close. Temporary files are also deleted, while permanent files stay on
        /// disk.
        /// </summary>
        public void  Close()
		{

            // close write stream
            lock (lockWrite)
            {
                if (streamAll != null)
                {
                    streamAll.Close();
                }
                streamAll = null;
            }
            // close read stream
            lock (lockRead)
            {
                if (streamAllReadOnly != null)
                {
                    streamAllReadOnly.Close();
                }
                streamAllReadOnly = null;
            }



            // delete file
            if (!permanent && tempFilenameAll!=null)
            {
                // Deleted only after both handles are closed, since File.Delete fails on a file
                // that is still open without delete sharing.
                File.Delete(tempFilenameAll);

                Monitor.Enter( lockFilename );
                try
                {
                    tempFilenameAll = null;
                }
                finally
                {
                    Monitor.Exit( lockFilename );
                }
            }

        }

        #endregion Close

        #region Write [trial data]

        // write out trial data
        public void WriteBlock(int targetBlockNum,
            double[,] data1,
            double[,] data2,
            int samplesPerChannel, 
			double expectedInputVoltageMax_V,
            int traceNumber, double traceOffset_ms, double blockOffset_ms,
            bool isFirstBlockOfTrace, bool isLastBlockOfTrace,
            int numTraces, double samplingFreq_Hz, double daqVoltageRange_V,
            bool[] activeChannels, DateTime sessionStartTime,
            int stimulationLoop, int stimulationStep)
        {
            // if this is a volatile/temporary file, go to predicted target block
            if (!permanent)
                SeekVolatile(targetBlockNum, streamAll);

            // For temporary files the seek above puts the block in its fixed slot, so a later
            // write with the same targetBlockNum overwrites it; permanent files append at the
            // current end. The position is recorded in both cases, but ReadBlock consults the
            // table only for permanent files.
            AddSeekPosToArray(streamAll.Position);

            BinaryWriter bw = new BinaryWriter( streamAll );
            // samplesPerChannel is passed twice, once among the timing fields and once beside the
            // data arrays. The block number written is totalNumBlocks, not targetBlockNum.
            NativeDataFileBlock.Write(bw,
                traceNumber, totalNumBlocks, traceOffset_ms, blockOffset_ms,
                samplesPerChannel,
                isFirstBlockOfTrace, isLastBlockOfTrace,
                data1,
                data2,
                samplesPerChannel,
                expectedInputVoltageMax_V,
                globalPreAmpGain, globalConversionFactor,
                activeChannels, stimulationLoop, stimulationStep);

            totalNumBlocks++;
        }

        /// <summary>
        /// Copies the array on every call to grow it by one; Array.Resize creates a one-element
        /// array while blockSeekPos is still null.
        /// </summary>
        private void AddSeekPosToArray(long pos)
        {
            int array_size = (blockSeekPos == null ? 0 : blockSeekPos.Length);
            Array.Resize(ref blockSeekPos, array_size + 1);
            blockSeekPos[array_size] = pos;
        }

        //# Read trial data
        public NativeDataFileBlock ReadBlock(int sourceBlockNum)
        {
            // Returns null rather than throwing for an out-of-range permanent block number and for
            // any exception while seeking or reading, so callers cannot tell these cases apart.
            NativeDataFileBlock dfb = null;
            try
            {
                bool ok = true;

                // if this is a volatile/temporary file, go to predicted source block
                if (!permanent)
                    SeekVolatile(sourceBlockNum, streamAllReadOnly);
                else
                    ok = SeekPermanent(sourceBlockNum, streamAllReadOnly);

                if (!ok)
                    return null;

                BinaryReader br = new BinaryReader( streamAllReadOnly );
                // Decoding needs the header's active-channel mask. With no header the exception is
                // caught and null is returned.
                dfb = NativeDataFileBlock.Read(br, gh.ActiveChannels_cpy, globalConversionFactor);
            }
            catch
            {
                return null;
            }

            return dfb;
        }

        private void SeekVolatile(int blockNum, FileStream fs)
        {
            if (permanent)
                throw PDebug.Ex(this, "This method is invalid on permanent data files");

            // Slots have a fixed size, so block N starts at 123 + N * (35 + maxBlockSizeData):
            // with 12804, block 2 starts at 123 + 2 * 12839 = 25801. Because the offset depends
            // only on the number, a block can be read before later blocks exist, or rewritten in
            // place.
            long targetPos = 123L + blockNum * (35L + maxBlockSizeData);

            // find the possibly volatile block

            lock (lockWrite)
            {
                // Uses the write lock for either stream, so a seek does not interleave with
                // WriteSessionStartTime's header rewrite.
                fs.Seek(targetPos, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Returns false without moving the stream for a number outside the recorded table.
        /// </summary>
        public bool SeekPermanent(int blockNum, FileStream fs)
        {
            if (!permanent)
                throw PDebug.Ex(this, "This method is invalid on volatile data files");

            // get target position from array of recorded block start positions
            if (blockNum < 0 || blockNum >= blockSeekPos.Length)
            {
				PDebug.Tag( this, "Invalid block number: "+blockNum );
				return false;
            }

            // find the possibly volatile block

            lock (lockWrite)
            {
                fs.Seek(blockSeekPos[blockNum], SeekOrigin.Begin);
            }

            return true;
        }

        public void SeekPermanent(int numTraces, int numBlocksPerTrace, int numTrace, int numBlockWithinTrace, FileStream fs)
        {
            // Converts the trace and block-within-trace pair to an absolute block number and seeks
            // to it; the inner seek's true/false result is discarded.
            SeekPermanent(TraceBlockIndexToAbsBlock(numTraces, numBlocksPerTrace, numTrace, numBlockWithinTrace), fs); }
        private int TraceBlockIndexToAbsBlock(int numTraces, int numBlocksPerTrace, int numTrace, int numBlockWithinTrace)
        {
            // Only upper bounds are checked. Blocks are counted trace by trace, so with 5 blocks
            // per trace, trace 2 block 3 is 2 * 5 + 3 = 13.
            if (numTrace >= numTraces)
                throw PDebug.Ex(this, "Invalid numTrace: " + numTrace);
            if (numBlockWithinTrace >= numBlocksPerTrace)
                throw PDebug.Ex(this, "Invalid numBlockWithinTrace: " + numBlockWithinTrace);
            return (numTrace * numBlocksPerTrace + numBlockWithinTrace);
        }
        #endregion Read [trial data]

        #endregion Methods
    }
}
