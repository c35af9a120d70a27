/*
 * Declares ASCII export of data, either written to a FileStream or returned as a string, plus
 * session start time and filename prefix.
 */
using System;
using System.IO;
using ZenbeLor.Mobius.AcquireMed64Data;

namespace ZenbeLor.Mobius.Logic
{
   #region Interfaces

   public interface ITypeSaveAsciiData
   {
      void SaveAsciiToStream(FileStream stream, bool firstBlockInTheFile);
      DateTime SessionStartTime { get; }
      string FileNamePrefix { get; }
      string GetDataAsString(bool firstBlockInTheFile);
   }
   #endregion
}
