/*
 * Element names shared by the node settings that are written to and read from the workflow file.
 */

namespace ZenbeLor.Mobius.Logic
{
    /// <summary>
    /// XML element names of node settings.
    /// </summary>
    public abstract class Tags
    {
        /// <summary>
        /// Same text as the wrapper element that SaveSpikeDataSettings writes and stops reading at.
        /// That class uses literals, so changing this constant alone does not change its output.
        /// </summary>
        public const string nodesettings = "node_settings";
        /// <summary>
        /// This constant and storageEnabled equal the element names that SaveSpikeDataSettings
        /// writes.
        /// </summary>
        public const string filename = "filename";
        public const string storageEnabled = "storageEnabled";

        /// <summary>
        /// Element names for the settings of other nodes. Constant names and values differ in
        /// places, such as activechannelexports, so look them up by constant name.
        /// </summary>
        public const string channel = "channel";
        public const string trace_duration_ms = "trace_duration_ms";
        public const string which_to_show = "which_to_show";
        public const string y_range_uV = "y_range_uV";
        public const string shift_ms = "shift_ms";
        public const string cursor_table_visible = "cursor_table_visible";
        public const string x_cursor_labels_visible = "x_cursor_labels_visible";
        public const string hidePhaseCursors_visible = "hidePhaseCursors_visible";
        public const string autoscale_measures = "autoscale_measures";
        public const string averagingOn = "averagingOn";
        public const string numTracesAveraged = "numTracesAveraged";
        public const string activechannelexports = "activeChannelExports";
        public const string xMinAxis = "xMinAxis";
        public const string xMaxAxis = "xMaxAxis";
        public const string yMinAxis = "yMinAxis";
        public const string yMaxAxis = "yMaxAxis";

        public const string measure = "measure";
        public const string measure_name = "measure_name";
        public const string measure_type = "measure_type";
        public const string measure_num_channels = "measure_num_channels";
        public const string measure_show_state = "measure_show_state";
        public const string measure_ymax = "measure_ymax";
        public const string measure_ymin = "measure_ymin";
        public const string measure_cursor = "cursor";

        /// <summary>
        /// These six take their values from PhaseMarkers.PhaseMarker, so the phase-marker element
        /// names are defined there, and those must stay compile-time constants for these to
        /// compile.
        /// </summary>
        public const string phase_marker = PhaseMarkers.PhaseMarker.phaseMarkerTag;
        public const string stampFromProtocol = PhaseMarkers.PhaseMarker.timeStamp_secsTag;
        public const string blockNoFromProtocol = PhaseMarkers.PhaseMarker.blockNumberTag;
        public const string traceNoFromProtocol = PhaseMarkers.PhaseMarker.traceNumberTag;
        public const string nameFromProtocol = PhaseMarkers.PhaseMarker.phaseNameTag;
        public const string markerstateFromProtocol = PhaseMarkers.PhaseMarker.markerStateTag;
    }
}
