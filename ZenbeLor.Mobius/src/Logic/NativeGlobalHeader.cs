/*
 * Writes and reads the fixed 123-byte global header at the start of a native data file. Write
 * seeks to offset 0, stores the counts, format version, four doubles, 64 channel flags and session
 * start time, and returns an instance holding the same values. WriteSessionStartTime later
 * rewrites only the time fields at offset 105, and Read rebuilds an instance from the same
 * positions, so field order and sizes must agree across all three methods.
 */
using System;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>A version-consistant header used at the beginning of a data file.  Each instance is created with the current version number.</summary>
    public class NativeGlobalHeader
    {
        /// <summary>
        /// Stamped by Write; an instance from the default constructor keeps formatVersion 0 until
        /// Write or Read fills it.
        /// </summary>
        private const       byte    writeFormatVersion  = 1;
        private const       int     nChannels           = 64;
        /// <summary>
        /// Two 4-byte ints, one version byte and four 8-byte doubles make 41 bytes; 64 channel
        /// bytes bring it to 105; then 2 + 1 + 1 + 4 + 2 + 8 = 18 bytes of time fields give 123.
        /// </summary>
        public  const       int     SizeOnDisk          = 123;
        
        private             byte    formatVersion       = 0;

        // instance data
        private int         numTraces               = -1;
        /// <summary>
        /// All values stay -1 or NaN until Write or Read fills them.
        /// </summary>
        private int         numBlocksPerTrace       = -1;
        private double      samplingFreq_Hz         = double.NaN;
        private double      traceDuration_ms        = double.NaN;
        private double      daqVoltageRange_V       = double.NaN;
        private double      conversionFactor        = double.NaN;
        private bool[]      activeChannels          = null;
        
        private DateTime    sessionStartTime;

        public int NumTraces
        {
            get { return numTraces; }
        }

        public int NumBlocksPerTrace
        {
            get { return numBlocksPerTrace; }
        }

        public byte FormatVersion
        {
            get { return formatVersion; }
        }

        public double SamplingFreq_Hz
        {
            get { return samplingFreq_Hz; }
        }

        public double TraceDuration_ms
        {
            get { return traceDuration_ms; }
        }

        public double DaqVoltageRange_V
        {
            get { return daqVoltageRange_V; }
        }

        public double ConversionFactor
        {
            get { return conversionFactor; }
        }

        public bool[] ActiveChannels_cpy
        {
            get 
            {
                // Returns a copy, so callers cannot change the header's channel flags.
                return (bool[])(activeChannels.Clone());
            }
        }

        public DateTime SessionStartTime
        {
            get
            {
                return sessionStartTime;
            }
        }

        #region constructors, creators, and accessors
        public NativeGlobalHeader()
		{
        }

        /// <summary>Writes global data to a file. Assumes the BinaryWriter is a file opened for writing (or at least readwrite)</summary>
        /// <param name="bw">file to write to</param>
        /// <param name="numTraces">number of traces to create.</param>
        /// <param name="numBlocksPerTrace">number of blocks in one trace</param>
        /// <param name="samplingFreq_Hz">sample frequency in Hz</param>
        /// <param name="traceDuration_ms">trace duration in ms</param>
        /// <param name="daqVoltageRange_V">DAQ voltage range in V</param>
        /// <param name="activeChannels">an array of bools; acquire from channel i if activeChannels[i] = true;</param>
        /// <param name="sessionStartTime">the starting time of the session</param>
        /// <param name="conversionFactor">in addition to daq scaling factor. Always 1000 at this time. signal is given in mV while recorded in V.</param>
        public static NativeGlobalHeader Write(BinaryWriter bw, 
                                            int numTraces,
                                            int numBlocksPerTrace,
                                            double samplingFreq_Hz, 
                                            double traceDuration_ms,
                                            double daqVoltageRange_V,
                                            bool[] activeChannels,
                                            DateTime sessionStartTime,
                                            double conversionFactor
                                            ) // 123 bytes
        {
            // seek to beginning
            bw.BaseStream.Seek(0, SeekOrigin.Begin);

            // additional file info
            bw.Write(numTraces);
            // With the 4-byte counts, the 1-byte version and 8-byte doubles, the channel flags
            // start at offset 41.
            bw.Write(numBlocksPerTrace);
            bw.Write(writeFormatVersion);
            bw.Write(samplingFreq_Hz);
            bw.Write(traceDuration_ms);
            bw.Write(daqVoltageRange_V);
            bw.Write(conversionFactor);            
            
            // One byte per channel, 1 if active and 0 otherwise; activeChannels must hold exactly
            // 64 entries, since a shorter array fails in this loop and a longer one in CopyTo
            // below.
            for (int i = 0; i < nChannels; i++)
            {
                byte val = (byte)( activeChannels[i] ? 1 : 0);
                bw.Write(val);                
            }

            // Date split into year, month, day and milliseconds since midnight (at most
            // 86,399,999, within int range), then the local UTC offset in minutes, e.g. 60 for one
            // hour ahead.
            bw.Write((short)(sessionStartTime.Year));
            bw.Write((byte)(sessionStartTime.Month));
            bw.Write((byte)(sessionStartTime.Day));
            bw.Write((int)sessionStartTime.TimeOfDay.TotalMilliseconds);
            bw.Write((short)TimeZone.CurrentTimeZone.GetUtcOffset(sessionStartTime).TotalMinutes);
            // ToBinary keeps the DateTime kind along with its ticks; Read rebuilds the time from
            // this value alone.
            bw.Write(sessionStartTime.ToBinary());
            //123 bytes

            NativeGlobalHeader tw = new NativeGlobalHeader();
            tw.numTraces = numTraces;
            tw.numBlocksPerTrace = numBlocksPerTrace;
            tw.formatVersion = writeFormatVersion;
            tw.samplingFreq_Hz = samplingFreq_Hz;
            tw.traceDuration_ms = traceDuration_ms;
            tw.daqVoltageRange_V = daqVoltageRange_V;
            tw.conversionFactor = conversionFactor;
            // Copies the flags, so later changes to the caller's array do not reach the returned
            // header.
            tw.activeChannels = new bool[NativeGlobalHeader.nChannels];
            activeChannels.CopyTo(tw.activeChannels, 0);
            tw.sessionStartTime = sessionStartTime;

            return tw;
        }


        /// <summary>Overwrites the session start time fields of the header.</summary>
        public static void WriteSessionStartTime(BinaryWriter bw,
                                                 DateTime sessionStartTime)
        {
            // 105 is 41 bytes of counts, version and doubles plus 64 channel bytes; the writes
            // below must match Write's time fields byte for byte.
            int seekLoc = 105;  // offset of the session start time fields
            bw.BaseStream.Seek(seekLoc, SeekOrigin.Begin);


            bw.Write((short)(sessionStartTime.Year));


            // date
            bw.Write((byte)(sessionStartTime.Month)); 
            bw.Write((byte)(sessionStartTime.Day));

            // 4 bytes for time
            bw.Write((int)sessionStartTime.TimeOfDay.TotalMilliseconds);
        
            // 2 more to show a UTC offset
	        bw.Write((short)TimeZone.CurrentTimeZone.GetUtcOffset(sessionStartTime).TotalMinutes);		
            
            // 8 more to show a complete date  
            bw.Write(sessionStartTime.ToBinary());         
            //123 bytes, total

        }

        /// <summary>Reads global data to a structure.
        /// Assumes the BinaryReader is a file opened for reading.
        /// Seeks to the beginning of the file, expecting to read all SizeOnDisk bytes.</summary>
        /// <param name="br">file to read from</param>
        /// <returns>the header read</returns>
        public static NativeGlobalHeader Read(BinaryReader br)
        {
            NativeGlobalHeader ti = new NativeGlobalHeader();

            // seek to beginning
            br.BaseStream.Seek(0, SeekOrigin.Begin);

            // additional file info
            ti.numTraces = br.ReadInt32();
            // Read in the same order and sizes Write uses; any change to one must be made to the
            // other.
            ti.numBlocksPerTrace = br.ReadInt32();
            ti.formatVersion = br.ReadByte();
            ti.samplingFreq_Hz = br.ReadDouble();
            ti.traceDuration_ms = br.ReadDouble();
            ti.daqVoltageRange_V = br.ReadDouble();
            ti.conversionFactor = br.ReadDouble();
            ti.activeChannels = new bool[NativeGlobalHeader.nChannels];            
            for (int i = 0; i < nChannels; i++)
            {
                // Any byte other than 1 reads as inactive.
                ti.activeChannels[i] = br.ReadByte() == 1;
            }
            /**************   ADD MORE FIELDS ONLY BELOW THIS LINE !!! *******/

            short year = br.ReadInt16();
            // The split date fields and the UTC offset are read only to move past them; the
            // session start comes from the 8-byte binary value.
            byte month = br.ReadByte();
            byte day = br.ReadByte();
            int milliSecondsPastMidnight = br.ReadInt32();

            short utcOffsetMinutes = br.ReadInt16();			
            
            long binaryDateTime = br.ReadInt64();
            // FromBinary restores the ticks and kind stored by ToBinary.
            ti.sessionStartTime = DateTime.FromBinary(binaryDateTime);

            return ti;
        }

        #endregion
    }
}
