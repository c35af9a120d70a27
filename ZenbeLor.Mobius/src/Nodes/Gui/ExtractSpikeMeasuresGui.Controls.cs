/*
 * Declares the fields of the ExtractSpikeMeasuresGui form, a BaseNodeGui subclass: constants for
 * channel numbers, zoom and cursor count, the Windows Forms controls and National Instruments
 * graph, plot, axis and cursor objects of its layout, and a few state fields. Those state fields
 * start at their language defaults (null, 0 or false) until other members assign them.
 */
namespace ZenbeLor.Mobius.Nodes.Gui
{
	using System.Windows.Forms;
	using ZenbeLor.Mobius.Logic;
	using NationalInstruments.UI;
	using NationalInstruments.UI.WindowsForms;

    public partial class ExtractSpikeMeasuresGui : BaseNodeGui
    {
        /// <summary>
        /// Upper and lower channel-number bounds; counting both ends, the span maxChannel −
        /// minChannel + 1 is 64.
        /// </summary>
        private const int maxChannel = 64;
        private const int minChannel = 1;

        /// <summary>
        /// Zoom multiplier; a range of 10 scaled by it becomes 13, and divided by it becomes about
        /// 7.69.
        /// </summary>
        private const double zoomFactor = 1.3;
        /// <summary>
        /// Matches the six X cursor fields below, Cursor1–Cursor3 and ShiftCursor1–ShiftCursor3;
        /// YCursor1 and YCursor2 are not in this count, so adding or removing an X cursor field
        /// means changing this constant too.
        /// </summary>
        private const int nXCursors = 6;
        /// <summary>
        /// In the Windows Forms designer pattern this container collects components created with it
        /// so they can be disposed together with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Six context menu strips are declared here and below, one each for raw data, the measure
        /// grid, the cursors grid, export, the measure chart and capture.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip RawDataContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem copyImageToClipboardToolStripMenuItem;
        /// <summary>
        /// A ToolStripMenuItem can sit in only one ToolStrip at a time, so items with the same
        /// caption on different menus need separate fields with numbered suffixes.
        /// </summary>
        private System.Windows.Forms.ToolStripMenuItem copyImageToClipboardToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem applyCursorsToAllChannellsToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip MeasureGridContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem deleteRowToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip CursorsGridContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem ApplyToAllToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip ExportContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem addToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip MeasureChartContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem copyDataToClipboardToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyImageToClipboardToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem hideMeasureToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteMeasureToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem copyCursorsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteCursorsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem copyCursorsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem pasteCursorsToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem primaryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem shiftedToolStripMenuItem;

        private System.Windows.Forms.SplitContainer MainSplitContainer;
        private System.Windows.Forms.SplitContainer ChartsSplitContainer;
        /// <summary>
        /// The graph, its first plot and its axes are public, unlike the other controls, so code
        /// outside this class can reach them directly.
        /// </summary>
        public NationalInstruments.UI.WindowsForms.ScatterGraph AcquiredScatterGraph;
        /// <summary>
        /// XYCursor objects belong to a NationalInstruments.UI graph and track a position on one of
        /// its plots.
        /// </summary>
        private NationalInstruments.UI.XYCursor Cursor1;
        public NationalInstruments.UI.ScatterPlot scatterPlot1;
        public NationalInstruments.UI.XAxis xAxis1;
        public NationalInstruments.UI.YAxis yAxis1;
        private NationalInstruments.UI.XYCursor Cursor2;
        private NationalInstruments.UI.XYCursor Cursor3;
        private NationalInstruments.UI.XYCursor ShiftCursor1;
        private NationalInstruments.UI.XYCursor ShiftCursor2;
        private NationalInstruments.UI.XYCursor ShiftCursor3;
        private NationalInstruments.UI.XYCursor YCursor1;
        private NationalInstruments.UI.XYCursor YCursor2;
        private System.Windows.Forms.SplitContainer MeasuresSplitContainer;
        private System.Windows.Forms.Button AddButton;
        /// <summary>
        /// The cursor grid has four text columns, dataGridViewTextBoxColumn1 to
        /// dataGridViewTextBoxColumn4.
        /// </summary>
        private System.Windows.Forms.DataGridView EPCursorGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private System.Windows.Forms.DataGridView EPMeasureGridView;
        private System.Windows.Forms.Button ResetCursorsButton;
        private System.Windows.Forms.CheckBox xCursorLabelsCheckBox;
        private System.Windows.Forms.CheckBox ExportChannelCheckBox;
        private System.Windows.Forms.Button EditEPMeasuresButton;
        private System.Windows.Forms.CheckBox YCursorsCheckBox;
        private System.Windows.Forms.ComboBox ShiftComboBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox WhichToShowComboBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox ChannelSelectionComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel LowerPanel;
        private System.Windows.Forms.Panel UpperPanel;
        private System.Windows.Forms.Panel AcquireChartPanel;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.CheckBox HidePhaseCursorsCheckBox;
        private System.Windows.Forms.ToolStripMenuItem applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem applyCursorsToAllChannelsAndMeasuresToolStripMenuItem;
        private System.Windows.Forms.Button MeasureHelpButton;
        private System.Windows.Forms.CheckBox AutoScaleCheckBox;
        private System.Windows.Forms.ToolStripMenuItem selectToolStripMenuItem;
        private System.Windows.Forms.CheckBox AverageCheckBox;
        private System.Windows.Forms.Label TracesLabel;
        private System.Windows.Forms.ComboBox TracesComboBox;
        private System.Windows.Forms.Label PercLabel;
        private System.Windows.Forms.ComboBox ThreshComboBox;
        private System.Windows.Forms.Label SyncLabel;
        private System.Windows.Forms.ComboBox WinSizeComboBox;
        private System.Windows.Forms.Label WinLabel;
        private System.Windows.Forms.Label MillisecLabel;
        private System.Windows.Forms.Button CaptureButton;
        private System.Windows.Forms.ComboBox ProbeComboBox;
        private System.Windows.Forms.Label ProbeLabel;
        private System.Windows.Forms.ContextMenuStrip CaptureContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem ClearLastToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ClearAllToolStripMenuItem;

        /// <summary>
        /// The extra plots stay private while scatterPlot1 is public, so outside code sees only the
        /// first plot.
        /// </summary>
        private NationalInstruments.UI.ScatterPlot scatterPlot2;
        private NationalInstruments.UI.ScatterPlot scatterPlot3;
        private NationalInstruments.UI.ScatterPlot scatterPlot4;

		private System.Windows.Forms.DataGridViewTextBoxColumn ColorColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn Channel;
		/// <summary>
		/// A DataGridViewComboBoxColumn cell value must be one of the column's items, otherwise the
		/// grid raises its DataError event.
		/// </summary>
		private System.Windows.Forms.DataGridViewComboBoxColumn dataGridViewComboBoxColumn1;
        /// <summary>
        /// Check box column; its cell values are booleans, or null on a new row.
        /// </summary>
        private System.Windows.Forms.DataGridViewCheckBoxColumn ShowColumn;

        /// <summary>
        /// The node model this form works with; it stays null until assigned.
        /// </summary>
        ExtractSpikeMeasuresNode logic;
        /// <summary>
        /// Both graph references start as null, so reading them before any assignment needs a null
        /// check.
        /// </summary>
        ScatterGraph lastDoubleClicked;
        ScatterGraph lastDoubleClickedShifted;
        /// <summary>
        /// Starts at 0, which is also a valid column index, so 0 alone doesn't tell "unset" apart
        /// from the first column.
        /// </summary>
        int applyToAllCol;
        /// <summary>
        /// Starts false and stays false until some member sets it.
        /// </summary>
        bool loadFromLogicDone;

        /// <summary>
        /// Holds one copied Measure; it is null until something is copied.
        /// </summary>
        Measure measureCopy;
        bool hidePhaseCursors;
        /// <summary>
        /// Both flags start false.
        /// </summary>
        bool blockEntry;

    }
}
