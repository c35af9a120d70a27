/*
 * Stores recorded multichannel blocks in a binary file and reads them back. NativeDataFile opens
 * either a new file for writing, with a second read-only stream on the same file, or an existing
 * file for reading only. The global header is written or read first. Each block after it is a
 * 35-byte header, a 4-byte data size and one 16-bit value per active channel per sample point, all
 * passing through NativeDataFileBlock. Permanent files append blocks and find them through a table
 * of block start positions, built while writing or by scanning on open; volatile files use a
 * temporary file with fixed-size slots found by arithmetic.
 */
using System ;
using System.IO ;
using System.Windows.Forms ;

using ZenbeLor.Tools.Diagnostics ;

using NationalInstruments.DAQmx ;
using NationalInstruments.Analysis.Math ;

namespace ZenbeLor.Mobius.Logic
{
   /// <summary>
   /// Holds one block as read from disk. The static Write and Skip work on a stream directly, while
   /// Read builds an instance by calling ReadHeader then ReadData. That order is required because
   /// ReadData sizes its array from the sample count ReadHeader stores.
   /// </summary>
   public class NativeDataFileBlock
   {
      /// <summary>
      /// The channel count is fixed at 64: WriteData and ReadData index activeChannels 0 to 63, so
      /// that array needs at least 64 entries or an IndexOutOfRangeException is thrown.
      /// </summary>
      private const int nChannels = 64 ;
    //--------------------------------------------------------------------------
      public int TraceNumber { get { return traceNumber ; } }
      public int BlockNumber { get { return blockNumber ; } }
      public bool IsFirstBlockOfTrace { get { return isFirstBlockOfTrace ; } }
      public bool IsLastBlockOfTrace  { get { return isLastBlockOfTrace ; } }
      /// <summary>
      /// Offsets are stored on disk as millisecond doubles and turned into TimeSpan values on read.
      /// </summary>
      public TimeSpan TraceStartOffset { get { return traceStartOffset ; } }
      public TimeSpan BlockStartOffset { get { return blockStartOffset ; } }
      public int NumSamples { get { return numSamples ; } }
      /// <summary>
      /// Holds the byte count stored before the samples; it stays -1 until ReadData reads it, and
      /// the read loop itself does not use it.
      /// </summary>
      public int DataSizeOnDisk { get { return dataSizeOnDisk ; } }
      /// <summary>
      /// Indexed [sample, channel] with all 64 channels present; channels inactive in the file stay
      /// 0.
      /// </summary>
      public double [ , ] Data { get { return data ; } }
      public int StimulationLoop { get { return stimulationLoop ; } }
      public int StimulationStep { get { return stimulationStep ; } }
    //--------------------------------------------------------------------------
      public static void Write ( BinaryWriter bw ,
                                 int traceNumber ,
                                 int blockNumber ,
                                 double traceOffset_ms ,
                                 double blockOffset_ms ,
                                 int nPoints ,
                                 bool isFirstBlockOfTrace ,
                                 bool isLastBlockOfTrace ,
                                 double [ , ] data1 ,
                                 double [ , ] data2 ,
                                 int samplesPerChannel ,
                                 double expectedInputVoltageMax_V ,
                                 double preAmpGain ,
                                 double conversionFactor ,
                                 bool [ ] activeChannels ,
                                 int stimulationLoop ,
                                 int stimulationStep )
      {
         // The header comes first, then the data size and the samples; Skip and ReadBlock rely on
         // this order.
         WriteHeader ( bw , traceNumber , blockNumber ,
                       traceOffset_ms , blockOffset_ms ,
                       nPoints , isFirstBlockOfTrace , isLastBlockOfTrace ,
                       stimulationLoop , stimulationStep ) ;

         WriteData ( bw , data1 , data2 , samplesPerChannel , expectedInputVoltageMax_V , preAmpGain , conversionFactor , activeChannels ) ;

         // Pushes the block out of the writer's buffers so the separate read-only FileStream on
         // the same file can read it.
         bw.Flush () ;
      }
    //--------------------------------------------------------------------------
      private static void WriteHeader ( BinaryWriter bw ,
                                        int traceNumber ,
                                        int blockNumber ,
                                        double traceOffset_ms ,
                                        double blockOffset_ms ,
                                        int nPoints ,
                                        bool isFirstBlockOfTrace ,
                                        bool isLastBlockOfTrace ,
                                        int stimulationLoop ,
                                        int stimulationStep )
      {
         // Field order and widths must match ReadHeader exactly and add up to HeaderSizeOnDisk: 4
         // + 4 + 8 + 8 + 4 + 1 + 1 + 4 + 1 = 35 bytes.
         bw.Write ( traceNumber ) ;
         bw.Write ( blockNumber ) ;
         bw.Write ( traceOffset_ms ) ;
         bw.Write ( blockOffset_ms ) ;
         bw.Write ( nPoints ) ;
         // Flags go out as single bytes 1 or 0; ReadHeader treats only 1 as true.
         bw.Write ( (byte) ( isFirstBlockOfTrace ? 1 : 0 ) ) ;
         bw.Write ( (byte) ( isLastBlockOfTrace ? 1 : 0 ) ) ;
         bw.Write ( stimulationLoop ) ;
         // The step is narrowed to a signed byte, so only -128 to 127 survive the round trip
         // through ReadSByte.
         bw .Write ( (sbyte) stimulationStep ) ;
      }
    //--------------------------------------------------------------------------
      public static void Skip ( FileStream fs )
      {
         // Moves past one block without decoding it: first over the 35-byte header, then over the
         // data by the byte count stored right after it. Any exception is swallowed, leaving the
         // stream wherever it stopped.
         try 
         {
            fs.Seek ( HeaderSizeOnDisk , SeekOrigin.Current ) ;
            BinaryReader br = new BinaryReader ( fs ) ;
            // The count excludes its own 4 bytes, which this read has already consumed, so seeking
            // by it lands on the next block's header.
            int size = br.ReadInt32 () ;
            fs.Seek ( size , SeekOrigin.Current ) ;
         }
         catch {}
      }
    //--------------------------------------------------------------------------
      public const int HeaderSizeOnDisk = 4 + 4 + 8 + 8 + 4 + 1 + 1 + 4 + 1 ;
      private int traceNumber ;
      private int blockNumber ;
      private bool isFirstBlockOfTrace ;
      private bool isLastBlockOfTrace ;
      private TimeSpan traceStartOffset ;
      private TimeSpan blockStartOffset ;
      private int numSamples ;
      private int dataSizeOnDisk = -1 ;
      private double [ , ] data ;
      private int stimulationLoop ;
      private int stimulationStep ;
    //--------------------------------------------------------------------------
      public static NativeDataFileBlock Read ( BinaryReader br ,
                                     bool [ ] activeChannels ,
                                     double conversionFactor ) 
      {
         NativeDataFileBlock blockData = new NativeDataFileBlock() ;

         try 
         {
             blockData.ReadHeader ( br ) ;
             blockData.ReadData ( br, activeChannels, conversionFactor ) ;
         }
         catch // exception here can be a simple EOF exception
         {
             // The original exception is not kept, so callers such as ReadBlock only learn that
             // the read failed, not why.
             throw new Exception ( "NativeDataFileBlock: Failed to read data." ) ;
         }

         return blockData ;
      }
    //--------------------------------------------------------------------------
      private void ReadHeader ( BinaryReader br )
      {
         // Reads fields back in WriteHeader's order, leaving the stream at the data size integer
         // that ReadData reads next.
         traceNumber = br.ReadInt32 () ;
         blockNumber = br.ReadInt32 () ;

         double traceOffset_ms = br.ReadDouble () ;
         double blockOffset_ms = br.ReadDouble () ;

         traceStartOffset = TimeSpan.FromMilliseconds ( traceOffset_ms ) ;
         blockStartOffset = TimeSpan.FromMilliseconds ( blockOffset_ms ) ;

         // The per-channel sample count written as nPoints; ReadData uses it for the first
         // dimension of the data array.
         numSamples = br.ReadInt32 () ;
         isFirstBlockOfTrace = br.ReadByte () == 1 ;
         isLastBlockOfTrace = br.ReadByte () == 1 ;

         stimulationLoop = br.ReadInt32 () ;
         stimulationStep = br .ReadSByte () ;
      }
    //--------------------------------------------------------------------------
      private static void WriteData ( BinaryWriter bw ,
                                      double [ , ] data1 ,
                                      double [ , ] data2 ,
                                      int samplesPerChannel ,
                                      double expectedInputVoltageMax_V ,
                                      double preAmpGain ,
                                      double conversionFactor ,
                                      bool [ ] activeChannels )
      {
         // determine number of active channels
         int nActiveChannels = 0 ;
         // Counting active channels first lets the size prefix be written before any sample.
         for ( int i = 0 ; i < nChannels ; i ++ )
         {
            if ( activeChannels [ i ] )
            {
               nActiveChannels ++ ;
            } // end if
         } // end for

         // total data size
         int numBytes = samplesPerChannel * nActiveChannels * 2 ;

         // write data
         bw.Write ( numBytes ) ;

         // Values are written point by point: for each sample index, active channels 0 to 31 from
         // data1, then 32 to 63 from row k of data2, so both arrays are indexed [channel, sample].
         // With channels 0 and 33 active and 2 samples, the order is data1[0,0], data2[1,0],
         // data1[0,1], data2[1,1], after a prefix of 2 * 2 * 2 = 8.
         for ( int i = 0 ; i < samplesPerChannel ; i ++ )
         {
            // first 32 channels
            for ( int k = 0 ; k < 32 ; k ++ ) 
            {
               if ( activeChannels [ k ] )
               {
                  double val = data1 [ k , i ] ;

                  // Scales to an integer count and rounds half away from zero by adding ±0.5
                  // before the truncating cast. With preAmpGain 1 and conversionFactor 0.01, val
                  // 0.012346 gives 1234.6 + 0.5 = 1235.1, stored as 1235, and -0.012346 gives
                  // -1235.1, stored as -1235.
                  short val_srt = (short) ( val / preAmpGain * 1000
                                        / conversionFactor
                                        + ( val < 0 ? -0.5 : 0.5 ) ) ;

                  // write to disk
                  bw.Write ( val_srt ) ;

               } // end if
            } // end for

            // second 32 channels
            for ( int k = 0 ; k < 32 ; k ++ )
            {
               // Flag k + 32 selects row k of data2.
               if ( activeChannels [ k+32 ] )
               {
                  double val = data2 [ k , i ] ;

                  short val_srt = (short) ( val / preAmpGain * 1000
                                        /conversionFactor
                                        + ( val < 0 ? -0.5 : 0.5 ) ) ;
               
                  // write to disk
                  bw.Write ( val_srt ) ;

               } // end if
            } // end for
         } // end for
      }
    //--------------------------------------------------------------------------
      private void ReadData ( BinaryReader br ,
                                          bool [ ] activeChannels ,
                                          double conversionFactor )
      {
         // A NaN factor would make every sample NaN, so it is rejected before the data section is
         // read.
         if ( double.IsNaN ( conversionFactor ) )
         {
            throw PDebug.Ex ( "BlockData" , "conversionFactor is NaN" ) ;
         }

         // The number of shorts read comes from numSamples and the active flags, not from this
         // size, so both must match what WriteData used.
         dataSizeOnDisk = br.ReadInt32 () ;

         // Inactive channels take no bytes on disk, so the loop skips them and leaves their column
         // at 0. Channels are visited 0 to 63, the same order WriteData wrote them.
         data = new double [ numSamples , nChannels ] ;
         for ( int i = 0 ; i < numSamples ; i++ )
         {
            for ( int j = 0 ; j < nChannels ; j++ )
            {
               if ( activeChannels [ j ] )
               {
                  short val = br.ReadInt16 () ;
                  // The value kept is the stored count times conversionFactor.
                  data [ i , j ] = val * conversionFactor ;
               }
            }
         }
      }
    //--------------------------------------------------------------------------
   }

   /// <summary>
   /// Must be opened with OpenReadOnly or OpenReadWrite before blocks are read or written; both
   /// return null on success, or an error message after calling Close.
   /// </summary>
   public class NativeDataFile
   {
      private const int nChannels = 64 ;

      /// <summary>
      /// Data part of a volatile slot, set by OpenReadWrite with room for the size integer and all
      /// 64 channels even if inactive; it stays -1 for files opened read-only.
      /// </summary>
      private int maxBlockSizeData = -1 ;

      /// <summary>
      /// streamAll writes and streamAllReadOnly reads; while writing, both point at the same file,
      /// each with its own position.
      /// </summary>
      private FileStream streamAll ;
      private FileStream streamAllReadOnly ;
      private string tempFilenameAll ;
      /// <summary>
      /// Blocks written since OpenReadWrite; it becomes the block number stored in each block
      /// header.
      /// </summary>
      private int totalNumBlocks ;
      /// <summary>
      /// True for files kept on disk and located through blockSeekPos; false for temporary files
      /// that Close deletes and that are located by slot arithmetic.
      /// </summary>
      private bool permanent ;
      /// <summary>
      /// Start offset of each block, one entry appended per block written or per block found by the
      /// open-time scan.
      /// </summary>
      private long [ ] blockSeekPos = null ;
      /// <summary>
      /// lockWrite covers streamAll and the seeks on either stream, lockRead covers opening and
      /// closing streamAllReadOnly, and lockFilename covers tempFilenameAll.
      /// </summary>
      private object lockRead = new object () ;
      private object lockWrite = new object () ;
      private object lockFilename = new object () ;
      private NativeGlobalHeader gh ;
      /// <summary>
      /// Used both to scale samples on write and to restore them on read; it comes from
      /// OpenReadWrite's argument or from the global header, and while it is NaN ReadData throws.
      /// </summary>
      private double globalConversionFactor = double.NaN ;
      /// <summary>
      /// Only OpenReadWrite changes it; WriteBlock passes it to WriteData as a divisor for every
      /// sample.
      /// </summary>
      private double globalPreAmpGain = 1.0 ;

      /// <summary>
      /// Unlike the properties below, this and the next two throw instead of returning a marker
      /// when no global header is loaded.
      /// </summary>
      public double ConversionFactor
      {
          get
          {
              if (gh != null)
                  return globalConversionFactor;
              else
                  throw PDebug.Ex(this, "global header is null");
          }
      }
      public double DaqVoltageRange_V
      {
          get
          {
              if (gh != null)
                  return gh.DaqVoltageRange_V;
              else
                  throw PDebug.Ex(this, "global header is null");
          }
      }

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
      /// These return -1, NaN or null when no header is loaded.
      /// </summary>
      public int NumTraces { get { return gh != null ? gh.NumTraces : -1 ; } }
      public double TraceDuration_ms{get{return gh != null ? gh.TraceDuration_ms : double.NaN ;}}
      public double SamplingFreq_Hz { get { return gh != null ? gh.SamplingFreq_Hz : double.NaN ; } }
      public bool [ ] ActiveChannels_cpy { get { return gh != null ? gh.ActiveChannels_cpy : null ; } }

      public string OpenReadOnly ( string filename )
      {
         // Set first, so a Close on either failure path below treats the file as permanent and
         // deletes nothing.
         permanent = true ;
         lock ( lockRead )
         {
            try
            {
               // FileShare.None keeps any other handle from opening the file while it is read.
               streamAllReadOnly = new FileStream ( filename , FileMode.Open ,
                                                    FileAccess.Read , FileShare.None ) ;
            }
            catch ( Exception )
            {
               string msg = "Failed to open file: "+filename+" for reading" ;
               PDebug.Tag ( this , msg ) ;
               Close () ;
               gh = null ;
               return msg ;
            } // end try/catch
         } // end lock
         BinaryReader br = new BinaryReader ( streamAllReadOnly ) ;

         try
         {
            // The block scan below starts from the position this read leaves, so the read must end
            // exactly at the first block.
            gh = NativeGlobalHeader.Read ( br ) ;
         }
         catch ( Exception )
         {
            string msg = "Failed to read header of file: "+filename ;
            PDebug.Tag ( this , msg ) ;
            Close () ;
            gh = null ;
            return msg ;
         }

         // The table is cleared first, so the check always passes and every open rebuilds it by
         // scanning the whole file.
         blockSeekPos = null ;
         if ( blockSeekPos == null ) 
         {
            PDebug.Tag ( this , "The blocks seek position array is null" ) ;
            GenerateBlockSeekArray () ;
         }

         globalConversionFactor = gh.ConversionFactor ;

         return null ;
      }
      //-----------------------------------------------------------------------
      private void GenerateBlockSeekArray ()
      {
         // Walks the file with Skip, recording each block start, then returns to the starting
         // position so the first ReadBlock is unaffected. A volatile file throws after recording
         // its first position.
         long oldpos = streamAllReadOnly.Position ;
         while ( streamAllReadOnly.Position < streamAllReadOnly.Length ) 
         {
            AddSeekPosToArray ( streamAllReadOnly.Position ) ;
   
            if ( !permanent )
            {
               throw PDebug.Ex ( this , "Not implemented for volatile files yet" ) ;
            }
            else
            {
               NativeDataFileBlock.Skip ( streamAllReadOnly ) ;
            }
         } // end while

         streamAllReadOnly.Seek ( oldpos , SeekOrigin.Begin ) ;
      }
      //-----------------------------------------------------------------------
      public string OpenReadWrite ( string filename ,
                                    bool permanent , int maxSamplesPerChannel ,
                                    int numTraces , int numBlocksPerTrace ,
                                    double samplingFreq_Hz ,
                                    double traceDuration_ms ,
                                    double daqVoltageRange_V ,
                                    double preAmpGain ,
                                    double conversionFactor ,
                                    bool [ ] activeChannels ,
                                    DateTime sessionStartTime )
      {
         // With maxSamplesPerChannel 1000, each slot's data part is 4 + 1000 * 64 * 2 = 128004
         // bytes, following its 35-byte block header.
         int numBytesData = 4 + maxSamplesPerChannel * nChannels * 2 ;
         globalConversionFactor = conversionFactor ;
         globalPreAmpGain = preAmpGain ;
         totalNumBlocks = 0 ;
         blockSeekPos = null ;

         if ( !permanent )
         {
            // Volatile buffers go to a fresh temporary file instead of the given name, and that
            // name is kept so Close can delete it.
            filename = Path.GetTempFileName () ;
         }

         if ( !permanent )
         {
            lock ( lockFilename )
            {
               tempFilenameAll = filename ;
            }
         }

         lock ( lockWrite )
         {
            this.permanent = permanent ;
            maxBlockSizeData = numBytesData ;

            try 
            {
               // FileMode.Create truncates an existing file. FileShare.Read lets the read-only
               // stream below open the same file, and that stream must allow ReadWrite sharing
               // because this writer already holds write access.
               streamAll = new FileStream ( filename ,
                                            FileMode.Create , FileAccess.Write , FileShare.Read );

            }
            catch
            {
               string msg = "Failed to open file: "+filename+" as buffer, for writing" ;
               PDebug.Tag( this , msg ) ;
               Close () ;
               return msg ;
            }
         } // end lock

         lock ( lockRead )
         {
            try 
            {
               streamAllReadOnly = new FileStream ( filename , 
                                                    FileMode.Open , 
                                                    FileAccess.Read , 
                                                    FileShare.ReadWrite ) ;
            }
            catch 
            {
               string msg = "Failed to open file: "+filename+" as buffer, for reading" ;
               PDebug.Tag( this , msg ) ;
               Close () ;
               return msg ;
            }
         } // end lock

         // disk all blocks: write global header
         BinaryWriter bwAll = new BinaryWriter ( streamAll ) ;

         // gh keeps what NativeGlobalHeader.Write returns; ReadBlock later takes its
         // active-channel flags.
         gh = NativeGlobalHeader.Write ( bwAll , numTraces , numBlocksPerTrace ,
                                    samplingFreq_Hz , traceDuration_ms ,
                                    daqVoltageRange_V , activeChannels ,
                                    sessionStartTime , conversionFactor );

         // Places the reader just after the global header, where the first block will be written.
         streamAllReadOnly.Position = streamAll.Position ;
         return null ;
      }
    //--------------------------------------------------------------------------
      public void WriteSessionStartTime ( DateTime sessionStartTime )
      {
         // Saving and restoring the position keeps later WriteBlock calls writing where they left
         // off, whatever position the header update leaves.
         lock ( lockWrite )
         {
            // save the current position
            long oldPos = streamAll.Position ;

            // create a binary writer
            BinaryWriter bw = new BinaryWriter ( streamAll ) ;

            // save the header
            NativeGlobalHeader.WriteSessionStartTime ( bw , sessionStartTime ) ;

            // restore the current position
            streamAll.Seek ( oldPos , SeekOrigin.Begin ) ;
         }
      }
      //-----------------------------------------------------------------------
      public void Close()
      {
         // Each stream is closed under its own lock and set to null, so a second call finds null
         // and closes nothing.
         lock ( lockWrite )
         {
            if ( streamAll != null ) streamAll.Close();
            streamAll = null ;
         }
         lock ( lockRead )
         {
            if ( streamAllReadOnly != null ) streamAllReadOnly.Close ();
            streamAllReadOnly = null ;
         }
         // Only volatile files are deleted; clearing the name afterwards keeps a second Close from
         // deleting again.
         if ( !permanent && tempFilenameAll != null )
         {
            File.Delete ( tempFilenameAll ) ;
            lock ( lockFilename )
            {
               tempFilenameAll = null ;
            }
         }
      }
      //-----------------------------------------------------------------------
      public void WriteBlock ( int targetBlockNum ,
                               double [ , ] data1 ,
                               double [ , ] data2 ,
                               int samplesPerChannel ,
                               double expectedInputVoltageMax_V ,
                               int traceNumber ,
                               double traceOffset_ms ,
                               double blockOffset_ms ,
                               bool isFirstBlockOfTrace ,
                               bool isLastBlockOfTrace ,
                               int numTraces ,
                               double samplingFreq_Hz ,
                               double daqVoltageRange_V ,
                               bool [ ] activeChannels ,
                               DateTime sessionStartTime ,
                               int stimulationLoop , 
                               int stimulationStep )
      {
         // select block to write
         if ( !permanent )
         {
            // Volatile files overwrite the slot for targetBlockNum; permanent files append at the
            // writer's current position.
            SeekVolatile ( targetBlockNum , streamAll ) ;
         }

         if ( streamAll == null )
         {
            PDebug.Tag ( "Problem writing data block in NativeDataFile->WriteBlock." ) ;
            return ;
         }
         // Recorded before the write, so the entry points at the block header.
         AddSeekPosToArray ( streamAll.Position ) ;

         // write data header, deposit the file stream into a binarydatawriter:
         BinaryWriter bw = new BinaryWriter ( streamAll ) ;

         // The stored block number is the running count totalNumBlocks, not targetBlockNum, and
         // nPoints is samplesPerChannel.
         NativeDataFileBlock.Write ( bw, traceNumber , totalNumBlocks ,
                                       traceOffset_ms , blockOffset_ms ,
                                       samplesPerChannel ,
                                       isFirstBlockOfTrace , isLastBlockOfTrace ,
                                       data1 , data2 , samplesPerChannel ,
                                       expectedInputVoltageMax_V ,
                                       globalPreAmpGain , globalConversionFactor ,
                                       activeChannels ,
                                       stimulationLoop , stimulationStep ) ;

         totalNumBlocks ++ ;
      }
      //-----------------------------------------------------------------------
      private void AddSeekPosToArray ( long pos )
      {
         // Grows the table by one entry per block, copying it each time; a null table counts as
         // length 0.
         int oldlen = blockSeekPos == null ? 0 : blockSeekPos.Length ;
         Array.Resize ( ref blockSeekPos , oldlen + 1 ) ;
         blockSeekPos [ oldlen ] = pos ;
      }
      //-----------------------------------------------------------------------
      public NativeDataFileBlock ReadBlock ( int sourceBlockNum )
      {
         NativeDataFileBlock data = null ;

         // Any exception, including a failed block read or a missing header, yields null, as does
         // an out-of-range block number on a permanent file.
         try 
         {
            if ( !permanent )
            {
               SeekVolatile ( sourceBlockNum , streamAllReadOnly ) ;
            }
            else 
            {
               if ( ! SeekPermanent ( sourceBlockNum , streamAllReadOnly ) ) return null ;
            }

            // read the data
            BinaryReader br = new BinaryReader ( streamAllReadOnly ) ;
            // Uses the active-channel flags from the global header, so the stored layout must
            // match what was written with those flags.
            data = NativeDataFileBlock.Read( br, gh.ActiveChannels_cpy, globalConversionFactor );
         }
         catch
         {
            return null ;
         }

         return data ;
      }
      //-----------------------------------------------------------------------
      private void SeekVolatile(int blockNum, FileStream fs)
      {
          if (permanent)
              throw PDebug.Ex(this, "This method is invalid on permanent data files");

          // the first 123 bytes are for the global header
          long pos = NativeGlobalHeader.SizeOnDisk + (long)blockNum * (NativeDataFileBlock.HeaderSizeOnDisk + maxBlockSizeData);

          // Slot n starts after the global header plus n whole slots: with the 128004-byte data
          // part above, block 2 starts 2 * (35 + 128004) = 256078 bytes after the global header.
          lock (this.lockWrite)
              fs.Seek(pos, SeekOrigin.Begin);
      }
      //-----------------------------------------------------------------------
      public bool SeekPermanent ( int blockNum , FileStream fs )
      {
         if ( !permanent ) throw PDebug.Ex ( this , "This method is invalid on volatile data files" ) ;

         // blockSeekPos must already hold entries from the open-time scan or from WriteBlock;
         // while it is null, the Length access throws.
         if ( blockNum < 0 || blockNum >= blockSeekPos.Length ) 
         {
            PDebug.Tag ( this , "Invalid block number: " + blockNum ) ;
            return false ;
         }
         lock ( this.lockWrite ) fs.Seek ( blockSeekPos [ blockNum ] , SeekOrigin.Begin ) ;
         return true ;
      }
      //-----------------------------------------------------------------------
      public void SeekPermanent ( int numTraces ,
                                  int numBlocksPerTrace ,
                                  int numTrace ,
                                  int numBlockWithinTrace ,
                                  FileStream fs )
      {
         // The bool result is dropped, so a refused index leaves the stream where it was without
         // telling the caller.
         SeekPermanent ( TraceBlockIndexToAbsBlock ( numTraces , numBlocksPerTrace ,
                                                      numTrace , numBlockWithinTrace ) , fs ) ;
      }
      //-----------------------------------------------------------------------
      private int TraceBlockIndexToAbsBlock ( int numTraces , int numBlocksPerTrace ,
                                              int numTrace , int numBlockWithinTrace )
      {
         // Only upper bounds are checked here; a negative index that results is refused by
         // SeekPermanent's range check.
         if ( numTrace >= numTraces ) 
         {
            throw PDebug.Ex ( this , "Invalid numTrace: " + numTrace ) ;
         }
         if ( numBlockWithinTrace >= numBlocksPerTrace ) 
         {
            throw PDebug.Ex ( this , "Invalid numBlockWithinTrace: "
                                   + numBlockWithinTrace ) ;
         }

         // With 4 blocks per trace, trace 2 block 1 maps to 2 * 4 + 1 = 9.
         return numTrace * numBlocksPerTrace + numBlockWithinTrace ;
      }
    //--------------------------------------------------------------------------
   }
}
