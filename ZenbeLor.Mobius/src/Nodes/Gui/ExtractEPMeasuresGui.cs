/*
 * Declares the fields of a partial Windows Forms editor panel derived from BaseNodeGui: context
 * menus for copy, paste, apply and delete actions, nested split containers and panels for layout,
 * a scatter graph with one plot, axes and movable cursors, two data grids, selection and option
 * controls, and a few state fields. The fields carry no initializers except components and the
 * constants, so each starts at its type's default until assigned.
 */
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Serialization;

using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic;


namespace ZenbeLor.Mobius.Nodes.Gui {
    public partial class ExtractEPMeasuresGui : BaseNodeGui {

        /// <summary>
        /// Starts null and only refers to a container once one is assigned to it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip RawDataContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem copyImageToClipboardToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyImageToClipboardToolStripMenuItem1;

        /// <summary>
        /// With minChannel this bounds an inclusive span of 64 values, 1 through 64.
        /// </summary>
        private const int maxChannel = 64;
        private const int minChannel = 1;
        private const double zoomFactor = 1.3;      //Zooming interval to max and min
        /// <summary>
        /// Equals the count of Cursor1 to Cursor3 plus ShiftCursor1 to ShiftCursor3; YCursor1 and
        /// YCursor2 are not part of that six.
        /// </summary>
        private const int nCursors = 6;


        private System.Windows.Forms.ToolStripMenuItem applyCursorsToAllChannellsToolStripMenuItem;
        private ContextMenuStrip MeasureGridContextMenuStrip;
        private ToolStripMenuItem deleteRowToolStripMenuItem;
        private ContextMenuStrip CursorsGridContextMenuStrip;
        private ToolStripMenuItem ApplyToAllToolStripMenuItem;
        private ContextMenuStrip ExportContextMenuStrip;
        private ToolStripMenuItem addToolStripMenuItem;
        private ContextMenuStrip MeasureChartContextMenuStrip;
        private ToolStripMenuItem copyDataToClipboardToolStripMenuItem;
        private ToolStripMenuItem copyImageToClipboardToolStripMenuItem2;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem hideMeasureToolStripMenuItem;
        private ToolStripMenuItem deleteMeasureToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem copyCursorsToolStripMenuItem;
        private ToolStripMenuItem pasteCursorsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem copyCursorsToolStripMenuItem1;
        private ToolStripMenuItem pasteCursorsToolStripMenuItem1;
        private SplitContainer MainSplitContainer;
        private SplitContainer ChartsSplitContainer;
        /// <summary>
        /// Public, unlike most controls here, so code outside this class can reach the graph, its
        /// plot and its axes directly.
        /// </summary>
        public ScatterGraph AcquiredScatterGraph;
        private XYCursor Cursor1;
        public ScatterPlot scatterPlot1;
        public XAxis xAxis1;
        private XYCursor Cursor2;
        private XYCursor Cursor3;
        /// <summary>
        /// Each ShiftCursor pairs by number with Cursor1 to Cursor3, giving three pairs.
        /// </summary>
        private XYCursor ShiftCursor1;
        private XYCursor ShiftCursor2;
        private XYCursor ShiftCursor3;
        private XYCursor YCursor1;
        private XYCursor YCursor2;
        public YAxis yAxis1;
        private SplitContainer MeasuresSplitContainer;
        private Button AddButton;
        private DataGridView EPCursorGridView;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private DataGridView EPMeasureGridView;
        private Button ResetCursorsButton;
        private CheckBox xCursorLabelsCheckBox;
        private CheckBox ExportChannelCheckBox;
        private Button EditEPMeasuresButton;
        private CheckBox YCursorsCheckBox;
        private ComboBox ShiftComboBox;
        private Label label5;
        private ComboBox WhichToShowComboBox;
        private Label label3;
        private ComboBox ChannelSelectionComboBox;
        private Label label1;
        private Panel LowerPanel;
        private Panel UpperPanel;
        private Panel AcquireChartPanel;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem helpToolStripMenuItem;
        private CheckBox HidePhaseCursorsCheckBox;
        private ToolStripMenuItem applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem;
        private ToolStripMenuItem applyCursorsToAllChannelsAndMeasuresToolStripMenuItem;
        private Button MeasureHelpButton;
        private CheckBox AutoScaleCheckBox;
        private ToolStripMenuItem selectToolStripMenuItem;
        private ToolStripMenuItem primaryToolStripMenuItem;
        private ToolStripMenuItem shiftedToolStripMenuItem;
        /// <summary>
        /// The measure grid's columns mix three kinds: text box columns, a combo box column and a
        /// check box column.
        /// </summary>
        private DataGridViewTextBoxColumn ColorColumn;
        private DataGridViewTextBoxColumn Channel;
        private DataGridViewComboBoxColumn dataGridViewComboBoxColumn1;
        private DataGridViewCheckBoxColumn ShowColumn;
        private CheckBox AveragingOnCheckBox;
        private ComboBox TracesComboBox;
        private Label TracesLabel;
        /// <summary>
        /// Holds the ExtractEPMeasuresNode instance this panel works with; null until assigned.
        /// </summary>
        private ExtractEPMeasuresNode logic;
        /// <summary>
        /// Two separate graph references, one plain and one shifted, both null until a graph is
        /// assigned to them.
        /// </summary>
        private ScatterGraph lastDoubleClicked;
        private ScatterGraph lastDoubleClickedShifted;
        /// <summary>
        /// An int that starts at 0, so before any assignment it denotes the first column.
        /// </summary>
        private int applyToAllCol;
        /// <summary>
        /// Starts false and stays so until code in this class sets it.
        /// </summary>
        private bool loadFromLogicDone;
        /// <summary>
        /// Holds at most one Measure at a time; null means nothing is held.
        /// </summary>
        private Measure measureCopy;
        /// <summary>
        /// A plain bool kept apart from HidePhaseCursorsCheckBox, so its value can differ from the
        /// box's Checked state.
        /// </summary>
        private bool hidePhaseCursors;
    }
}
