/*
 * Declares read-only accessors for settings-dirty state, measure data, phase markers, session
 * start time, filename prefix, measure names and active-channel flags.
 */
using System;

namespace ZenbeLor.Mobius.Logic
{
   #region Interfaces

   internal interface ITypeCumulativeMeasures
   {
      bool SettingsDirty { get; }
      CumulativeMeasuresData MeasuresData { get; }
      PhaseMarkers PhaseMarkerList { get; }

      DateTime SessionStartTime { get; }
      string FileNamePrefix { get; }
      string[][] MeasureNames { get; }
      bool[] ActiveChannels { get; }
   }
   #endregion
}
