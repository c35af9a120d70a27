/*
 * Declares ASCII spike export to a FileStream with timestamps-only and down-sample-rate options,
 * plus session start time and filename prefix.
 */
using System;
using ZenbeLor.Mobius.AcquireMed64Data;

namespace ZenbeLor.Mobius.Logic
{
   internal interface ITypeSaveSpikeData
   {
      void SaveAsciiToStream(System.IO.FileStream stream, bool firstBlockInTheFile, bool timeStampsOnly, int downSampleRate);
      DateTime SessionStartTime { get; }
      string FileNamePrefix { get; }
   }
}
