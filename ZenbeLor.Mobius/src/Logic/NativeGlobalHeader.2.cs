using System;
using System.Collections.Generic;
using System.IO;

namespace ZenbeLor.Mobius.Logic
{
    public class NativeGlobalHeader
    {
        /// <summary>
        /// Reads the header from the file pointed at by the given binary reader.
        /// </summary>
        /// <returns></returns>
        public static NativeGlobalHeader Read(BinaryReader br)
        {
            NativeGlobalHeader ngh = new NativeGlobalHeader();
            br.BaseStream.Seek(0, SeekOrigin.Begin);
            ngh.numTraces = br.ReadInt32();
            ngh.numBlocksPerTrace = br.ReadInt32();
            ngh.formatVersion = br.ReadByte();
            ngh.samplingFreq_Hz = br.ReadDouble();
            ngh.traceDuration_ms = br.ReadDouble();
            ngh.daqVoltageRange_V = br.ReadDouble();
            ngh.conversionFactor = br.ReadDouble();
            ngh.activeChannels = new bool[nChannels];
            for (int i = 0; i < nChannels; i++)
            {
                ngh.activeChannels[i] = br.ReadByte() == 1;
            }
            br.ReadInt16(); // servant code skips these bytes, so we do too
            br.ReadByte();
            br.ReadByte();
            br.ReadInt32();
            br.ReadInt16();
            long sessionStartTime = br.ReadInt64();
            ngh.sessionStartTime = DateTime.FromBinary(sessionStartTime);
            return ngh;
        }

        public static NativeGlobalHeader Write(BinaryWriter bw, int numTraces, int numBlocksPerTrace, 
            double samplingFreq_Hz, double traceDuration_ms, double daqVoltageRange_V, bool[] activeChannels,
            DateTime sessionStartTime, double conversionFactor)
        {
            bw.BaseStream.Seek(0, SeekOrigin.Begin);
            bw.Write(numTraces);
            bw.Write(numBlocksPerTrace);
            bw.Write(writeFormatVersion);
            bw.Write(samplingFreq_Hz);
            bw.Write(traceDuration_ms);
            bw.Write(daqVoltageRange_V);
            bw.Write(conversionFactor);
            for (int i = 0; i < nChannels; i++)
            {
                byte b = (byte)(activeChannels[i] ? 1 : 0);
                bw.Write(b);
            }

            bw.Write((short)(sessionStartTime.Year));
            bw.Write((byte)(sessionStartTime.Month));
            bw.Write((byte)(sessionStartTime.Day));
            bw.Write((int)(sessionStartTime.TimeOfDay.TotalMilliseconds));
            bw.Write((short)(TimeZone.CurrentTimeZone.GetUtcOffset(sessionStartTime).TotalMinutes));
            bw.Write(sessionStartTime.ToBinary());

            NativeGlobalHeader ret = new NativeGlobalHeader();
            ret.numTraces = numTraces;
            ret.numBlocksPerTrace = numBlocksPerTrace;
            ret.formatVersion = writeFormatVersion;
            ret.samplingFreq_Hz = samplingFreq_Hz;
            ret.traceDuration_ms = traceDuration_ms;
            ret.daqVoltageRange_V = daqVoltageRange_V;
            ret.conversionFactor = conversionFactor;
            ret.activeChannels = new bool[nChannels];
            activeChannels.CopyTo(ret.activeChannels, 0);
            ret.sessionStartTime = sessionStartTime;
            return ret;
        }

        /// <summary>
        /// Writes the session start time. Can be used to set it after 
		/// a recording is actually complete, so that the timestamp in
		/// native files represents the END of the recording rather than
		/// the beginning.
        /// </summary>
        /// <param name="bw"></param>
        public static void WriteSessionStartTime(BinaryWriter bw, DateTime sessionStartTime)
        {
            const int offset = 4 + 4 + 1 + (8 * 4) + nChannels;
            bw.BaseStream.Seek(offset, SeekOrigin.Begin);

            bw.Write((short)(sessionStartTime.Year));
            bw.Write((byte)(sessionStartTime.Month));
            bw.Write((byte)(sessionStartTime.Day));
            bw.Write((int)(sessionStartTime.TimeOfDay.TotalMilliseconds));
            bw.Write((short)(TimeZone.CurrentTimeZone.GetUtcOffset(sessionStartTime).TotalMinutes));
            bw.Write(sessionStartTime.ToBinary());
        }

        /// <summary>
        /// The total number of traces in the file.
        /// </summary>
        public int NumTraces
        {
            get { return numTraces; }
        }

        /// <summary>
        /// The number of blocks in any given trace.
        /// Calculated as SamplingFreq_Hz * traceDuration_ms / 1000.
        /// </summary>
        public int NumBlocksPerTrace
        {
            get { return numBlocksPerTrace; }
        }

        /// <summary>
        /// Native file version number
        /// </summary>
        public byte FormatVersion
        {
            get { return formatVersion; }
        }
        /// <summary>
        /// The sampling frequency, Hz.
        /// </summary>
        public double SamplingFreq_Hz
        {
            get { return samplingFreq_Hz; }
        }

        /// <summary>
        /// The duration of a trace, ms.
        /// </summary>
        public double TraceDuration_ms
        {
            get { return traceDuration_ms; }
        }
        
        /// <summary>
        /// The voltage range of the DAQ board, +-V.
        /// </summary>
        public double DaqVoltageRange_V
        {
            get { return daqVoltageRange_V; }
        }

        /// <summary>
        /// The conversion factor stored in the header.
        /// </summary>
        public double ConversionFactor
        {
            get { return conversionFactor; }
        }

        /// <summary>
        /// boolean array indicating which channels are active in this native file.
        /// </summary>
        public bool[] ActiveChannels_cpy
        {
            get { return ((bool[])this.activeChannels.Clone()); }
        }

        /// <summary>
        /// Start time of the session. (DateTime)
        /// </summary>
        public DateTime SessionStartTime
        {
            get { return sessionStartTime; }
        }

        #region private members
        private const byte writeFormatVersion = 1;

        private int numTraces = -1;
        private int numBlocksPerTrace = -1;
        private byte formatVersion;
        private double samplingFreq_Hz = Double.NaN;
        private double traceDuration_ms = Double.NaN;
        private double daqVoltageRange_V = Double.NaN;
        private double conversionFactor = Double.NaN;
        private bool[] activeChannels;
        private const int nChannels = 64;

        /// <summary>
        /// The size in bytes of the serialized header.
        /// </summary>
        public const int SizeOnDisk = 4 + 4 + 1 + (8 * 4) + nChannels + 18;

        private DateTime sessionStartTime;
        #endregion
    }

}
