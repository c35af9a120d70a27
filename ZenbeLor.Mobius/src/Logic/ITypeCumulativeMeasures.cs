using System;

namespace ZenbeLor.Mobius.Logic
{
	/// <summary>
	/// ITypeCumulativeMeasures interface.
	/// </summary>
	internal interface ITypeCumulativeMeasures
	{
		/// <summary>
		/// Gets the dirty state of the settings
		/// </summary>
        bool SettingsDirty { get; }

		/// <summary>
        /// Gets the Cumulative Measure data.
		/// </summary>
        CumulativeMeasuresData MeasuresData { get; }

		/// <summary>
		/// Gets the phase markers list.
		/// </summary>
        PhaseMarkers PhaseMarkerList { get; }
		
		/// <summary>
		/// Gets the session start time.
		/// </summary>
		DateTime SessionStartTime { get; }

        /// <summary>
        /// Gets the file name prefix.
        /// </summary>
        string FileNamePrefix { get; }

        /// <summary>
        /// Gets the measure names.
        /// </summary>
        string[][] MeasureNames { get; }

        /// <summary>
        /// Gets the active channels
        /// P2.0.0
        /// </summary>
        bool[] ActiveChannels { get; }    
    }
}
