/*
 * Plots one channel of buffered multi-channel raw data as a time trace on a NationalInstruments
 * ScatterGraph. It keeps the chart's axes, the selected channel and the trace duration in step
 * with the logic node's settings. UpdateDisplay_OnGuiThread reads the data FIFO under dataLock and
 * rebuilds the channel list from the first block's active-channel flags. PlotRawData then joins
 * all blocks into one x/y series, converts times from ms to s and applies x limits stored as
 * offsets from the first sample time. Channel entry, the mouse wheel, the duration list,
 * autoscaling and manual axis edits each write settings under ssLock and then call
 * FireSettingsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenbeLor.Mobius.Logic;
using System.Windows.Forms;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using ZenbeLor.Tools.Diagnostics;
using System.Drawing;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Math;
using ZenbeLor.Tools;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class DisplayRawDataGui : BaseNodeGui
    {
        /// <summary>
        /// Channels are one-based in the UI and in settings.Channel, while array and matrix indices
        /// use Channel - 1.
        /// </summary>
        private const int numChannels = 64;
        private const int minChannel = 1;
        private const int maxChannel = 64;
        /// <summary>
        /// One entry per channel, zeroed by ResetDisplay_OnGuiThread.
        /// </summary>
        private double[] rawAbsMaxYValue = new double[DisplayRawDataGui.numChannels];
        /// <summary>
        /// Time in ms of the first sample of the last plotted trace. Stored x-axis limits are
        /// offsets from this point, so a zoom stays in place as new traces arrive.
        /// </summary>
        private double winStart_ms = 0;
        private double winEnd_ms = 0;
        /// <summary>
        /// Set while settings are pushed into the duration box, so
        /// traceDurationComboBox_SelectedIndexChanged does not overwrite the stored x-axis maximum.
        /// </summary>
        private bool blocking = false;
        private const double alpha = 0.10;
        private const double rawMarginFactor = 1.10;
        private const double timeScaleShiftPoint_ms = 1500;

        #region Winforms Designer Section

        private System.Windows.Forms.ComboBox ChannelSelectionComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox traceDurationComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel LowerPanel;
        private NationalInstruments.UI.WindowsForms.ScatterGraph Plot1ScatterGraph;
        private NationalInstruments.UI.ScatterPlot scatterPlot1;
        private NationalInstruments.UI.XAxis xAxis1;
        private NationalInstruments.UI.YAxis yAxis1;
        private System.Windows.Forms.Panel UpperPanel;
        private System.Windows.Forms.Button AutoscaleOnceButton;
        private System.Windows.Forms.CheckBox AutoscaleContinuouslyCheckBox;
        private System.Windows.Forms.ContextMenuStrip ChartContextMenuStrip;
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem zoomingAndPanningHelpToolStripMenuItem;

        /// <summary>
        /// Duration index 0 ("&lt; 0.5") stands for a trace duration of -1 in settings. The
        /// Autoscale Once button and a double-click on the graph share one handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ChannelSelectionComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.traceDurationComboBox = new System.Windows.Forms.ComboBox();
            this.LowerPanel = new System.Windows.Forms.Panel();
            this.AutoscaleOnceButton = new System.Windows.Forms.Button();
            this.AutoscaleContinuouslyCheckBox = new System.Windows.Forms.CheckBox();
            this.Plot1ScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.ChartContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.zoomingAndPanningHelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scatterPlot1 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis1 = new NationalInstruments.UI.XAxis();
            this.yAxis1 = new NationalInstruments.UI.YAxis();
            this.UpperPanel = new System.Windows.Forms.Panel();
            this.contentPanel.SuspendLayout();
            this.LowerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot1ScatterGraph)).BeginInit();
            this.ChartContextMenuStrip.SuspendLayout();
            this.UpperPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left);
            this.contentPanel.Controls.Add(this.UpperPanel);
            this.contentPanel.Controls.Add(this.LowerPanel);
            this.contentPanel.Size = new System.Drawing.Size(482, 166);
            // 
            // ChannelSelectionComboBox
            // 
            this.ChannelSelectionComboBox.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.ChannelSelectionComboBox.FormattingEnabled = true;
            this.ChannelSelectionComboBox.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10",
            "11",
            "12",
            "13",
            "14",
            "15",
            "16",
            "17",
            "18",
            "19",
            "20",
            "21",
            "22",
            "23",
            "24",
            "25",
            "26",
            "27",
            "28",
            "29",
            "30",
            "31",
            "32",
            "33",
            "34",
            "35",
            "36",
            "37",
            "38",
            "39",
            "40",
            "41",
            "42",
            "43",
            "44",
            "45",
            "46",
            "47",
            "48",
            "49",
            "50",
            "51",
            "52",
            "53",
            "54",
            "55",
            "56",
            "57",
            "58",
            "59",
            "60",
            "61",
            "62",
            "63",
            "64"});
            this.ChannelSelectionComboBox.Location = new System.Drawing.Point(55, 7);
            this.ChannelSelectionComboBox.Name = "ChannelSelectionComboBox";
            this.ChannelSelectionComboBox.Size = new System.Drawing.Size(47, 21);
            this.ChannelSelectionComboBox.TabIndex = 12;
            this.ChannelSelectionComboBox.Text = "1";
            this.ChannelSelectionComboBox.SelectedIndexChanged += new System.EventHandler(this.ChannelSelectionComboBox_SelectedIndexChanged);
            this.ChannelSelectionComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ChannelSelectionComboBox_KeyDown);
            this.ChannelSelectionComboBox.Leave += new System.EventHandler(this.ChannelSelectionComboBox_Leave);
            // 
            // label1
            // 
            this.label1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "Channel";
            // 
            // label2
            // 
            this.label2.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(110, 11);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "Duration (s)";
            // 
            // traceDurationComboBox
            // 
            this.traceDurationComboBox.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.traceDurationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.traceDurationComboBox.FormattingEnabled = true;
            this.traceDurationComboBox.Items.AddRange(new object[] {
            "< 0.5",
            "0.5",
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10"});
            this.traceDurationComboBox.Location = new System.Drawing.Point(174, 7);
            this.traceDurationComboBox.Name = "traceDurationComboBox";
            this.traceDurationComboBox.Size = new System.Drawing.Size(50, 21);
            this.traceDurationComboBox.TabIndex = 15;
            this.traceDurationComboBox.SelectedIndexChanged += new System.EventHandler(this.traceDurationComboBox_SelectedIndexChanged);
            // 
            // LowerPanel
            // 
            this.LowerPanel.Controls.Add(this.AutoscaleOnceButton);
            this.LowerPanel.Controls.Add(this.AutoscaleContinuouslyCheckBox);
            this.LowerPanel.Controls.Add(this.traceDurationComboBox);
            this.LowerPanel.Controls.Add(this.label1);
            this.LowerPanel.Controls.Add(this.label2);
            this.LowerPanel.Controls.Add(this.ChannelSelectionComboBox);
            this.LowerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.LowerPanel.Location = new System.Drawing.Point(0, 135);
            this.LowerPanel.Name = "LowerPanel";
            this.LowerPanel.Size = new System.Drawing.Size(482, 31);
            this.LowerPanel.TabIndex = 16;
            // 
            // AutoscaleOnceButton
            // 
            this.AutoscaleOnceButton.Location = new System.Drawing.Point(238, 6);
            this.AutoscaleOnceButton.Name = "AutoscaleOnceButton";
            this.AutoscaleOnceButton.Size = new System.Drawing.Size(99, 23);
            this.AutoscaleOnceButton.TabIndex = 17;
            this.AutoscaleOnceButton.Text = "Autoscale Once";
            this.AutoscaleOnceButton.UseVisualStyleBackColor = true;
            this.AutoscaleOnceButton.Click += new System.EventHandler(this.Plot1AutoScaleOnce_DoubleClick);
            // 
            // AutoscaleContinuouslyCheckBox
            // 
            this.AutoscaleContinuouslyCheckBox.AutoSize = true;
            this.AutoscaleContinuouslyCheckBox.Location = new System.Drawing.Point(351, 10);
            this.AutoscaleContinuouslyCheckBox.Name = "AutoscaleContinuouslyCheckBox";
            this.AutoscaleContinuouslyCheckBox.Size = new System.Drawing.Size(73, 17);
            this.AutoscaleContinuouslyCheckBox.TabIndex = 16;
            this.AutoscaleContinuouslyCheckBox.Text = "Autoscale";
            this.AutoscaleContinuouslyCheckBox.UseVisualStyleBackColor = true;
            // 
            // Plot1ScatterGraph
            // 
            this.Plot1ScatterGraph.Border = NationalInstruments.UI.Border.SolidBlack;
            this.Plot1ScatterGraph.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.Plot1ScatterGraph.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.Plot1ScatterGraph.ContextMenuStrip = this.ChartContextMenuStrip;
            this.Plot1ScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Plot1ScatterGraph.InteractionMode = (((((((NationalInstruments.UI.GraphInteractionModes.ZoomX | NationalInstruments.UI.GraphInteractionModes.ZoomY)
                        | NationalInstruments.UI.GraphInteractionModes.ZoomAroundPoint)
                        | NationalInstruments.UI.GraphInteractionModes.PanX)
                        | NationalInstruments.UI.GraphInteractionModes.PanY)
                        | NationalInstruments.UI.GraphInteractionModes.DragCursor)
                        | NationalInstruments.UI.GraphInteractionModes.DragAnnotationCaption)
                        | NationalInstruments.UI.GraphInteractionModes.EditRange);
            this.Plot1ScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.Plot1ScatterGraph.Margin = new System.Windows.Forms.Padding(0);
            this.Plot1ScatterGraph.Name = "Plot1ScatterGraph";
            this.Plot1ScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot1});
            this.Plot1ScatterGraph.Size = new System.Drawing.Size(482, 135);
            this.Plot1ScatterGraph.TabIndex = 9;
            this.Plot1ScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis1});
            this.Plot1ScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis1});
            this.Plot1ScatterGraph.XAxisRangeChanged += new NationalInstruments.UI.XAxisEventHandler(this.Plot1ScatterGraph_XAxisRangeChanged);
            this.Plot1ScatterGraph.YAxisRangeChanged += new NationalInstruments.UI.YAxisEventHandler(this.Plot1ScatterGraph_YAxisRangeChanged);
            this.Plot1ScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.Plot1ScatterGraph_PlotAreaMouseWheel);
            this.Plot1ScatterGraph.DoubleClick += new System.EventHandler(this.Plot1AutoScaleOnce_DoubleClick);
            // 
            // ChartContextMenuStrip
            // 
            this.ChartContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zoomingAndPanningHelpToolStripMenuItem});
            this.ChartContextMenuStrip.Name = "ChartContextMenuStrip";
            this.ChartContextMenuStrip.Size = new System.Drawing.Size(227, 26);
            // 
            // zoomingAndPanningHelpToolStripMenuItem
            // 
            this.zoomingAndPanningHelpToolStripMenuItem.Name = "zoomingAndPanningHelpToolStripMenuItem";
            this.zoomingAndPanningHelpToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.zoomingAndPanningHelpToolStripMenuItem.Text = "Zooming and Panning Help ...";
            this.zoomingAndPanningHelpToolStripMenuItem.Click += new System.EventHandler(this.zoomingAndPanningHelpToolStripMenuItem_Click);
            // 
            // scatterPlot1
            // 
            this.scatterPlot1.LineColor = System.Drawing.Color.LimeGreen;
            this.scatterPlot1.LineColorPrecedence = NationalInstruments.UI.ColorPrecedence.UserDefinedColor;
            this.scatterPlot1.ToolTipsEnabled = true;
            this.scatterPlot1.XAxis = this.xAxis1;
            this.scatterPlot1.YAxis = this.yAxis1;
            // 
            // xAxis1
            // 
            this.xAxis1.Caption = "Trace time (s)";
            this.xAxis1.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.xAxis1.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.xAxis1.MajorDivisions.GridVisible = true;
            // 
            // yAxis1
            // 
            this.yAxis1.Caption = "Potential (uV)";
            this.yAxis1.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis1.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis1.MajorDivisions.GridVisible = true;
            // 
            // UpperPanel
            // 
            this.UpperPanel.Controls.Add(this.Plot1ScatterGraph);
            this.UpperPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UpperPanel.Location = new System.Drawing.Point(0, 0);
            this.UpperPanel.Name = "UpperPanel";
            this.UpperPanel.Size = new System.Drawing.Size(482, 135);
            this.UpperPanel.TabIndex = 17;
            // 
            // DisplayRawDataGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(482, 193);
            this.Name = "DisplayRawDataGui";
            this.Size = new System.Drawing.Size(482, 193);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            this.LowerPanel.ResumeLayout(false);
            this.LowerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot1ScatterGraph)).EndInit();
            this.ChartContextMenuStrip.ResumeLayout(false);
            this.UpperPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// The reference to our logic component.
        /// </summary>
        private readonly DisplayRawDataNode logic;

        #region Constructors

        /// <summary>
        /// Leaves logic null and builds no controls.
        /// </summary>
        public DisplayRawDataGui()
            : base()
        {
        }

        /// <summary>
        /// Order matters: logic must be set before SetSettings reads it, and the controls must
        /// exist before settings are pushed into them.
        /// </summary>
        public DisplayRawDataGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // Get the logic component for this GUI.
            this.logic = (DisplayRawDataNode)nodeLogic;

            // Initialize the Designer generated code.
            this.InitializeComponent();

            // Set the GUI to default/current settings.
            this.SetSettings();

            // Set the appearance of the NI chart
            this.SetInteractionMode();

            // Set the axes to fixed scaling
            XYGraph chart = this.Plot1ScatterGraph;
            // Fixed mode stops the graph from rescaling itself, so only the code and the user's
            // zoom set the ranges.
            chart.XAxes[0].Mode = AxisMode.Fixed;
            chart.YAxes[0].Mode = AxisMode.Fixed;

            Plot1ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
        }

        #endregion

        #region Core Protocol Communication API
        #region Settings Processing

        /// <summary>
        /// Updates the GUI based on what was just read from the logic component.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            // The duration box handler runs on this thread inside this lock and takes ssLock
            // again, which a C# lock allows for the same thread.
            lock (logic.ssLock)
            {
                ChannelSelectionComboBox.Text = logic.settings.Channel.ToString();

                blocking = true;
                // -1 means the whole trace is shown and maps to the "< 0.5" entry.
                if (logic.settings.TraceDuration_ms == -1)
                    traceDurationComboBox.SelectedIndex = 0;
                else
                {
                    // Assigning Text to the drop-down list selects the item with matching text;
                    // for example, 2000 ms gives "2".
                    traceDurationComboBox.Text = (logic.settings.TraceDuration_ms / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture);

                    // Initialize x-axis to defaults
                    logic.settings.XMaxAxisOffset_s = logic.settings.TraceDuration_ms / 1000.0;
                }

                blocking = false;

                // Stored limits are applied as they are here; PlotRawData later shifts the x range
                // by the first sample time.
                NationalIntrumentsAids.SafeSetXRange(Plot1ScatterGraph,
                    logic.settings.XMinAxisOffset_s, logic.settings.XMaxAxisOffset_s);
                NationalIntrumentsAids.SafeSetYRange(Plot1ScatterGraph,
                    logic.settings.YMinAxis_uV, logic.settings.YMaxAxis_uV);
            }
        }

        protected override void UpdateDisplay_OnGuiThread()
        {
            // Grab the channel that is in the logic
            // ... since it might be out of range for what is in this particular block.
            int channel;
            lock (logic.ssLock)
            {
                // Copied under ssLock so the channel stays fixed while dataLock is held below.
                channel = logic.settings.Channel - 1;
            }

            bool[] activeChannels = null;
            bool bUpdateComboBox;

            lock (logic.dataLock)
            {
                // Populate channel combo box first
                if (logic.Med64DataFifo.Length > 0)
                {
                    // The active-channel flags come only from the oldest block in the FIFO.
                    activeChannels = logic.Med64DataFifo.GetElementAt(0).BlockInfo.ActiveChannels_ref;

                    // Need to update the channel combo box
                    lock (this.ChannelSelectionComboBox)
                    {
                        // Update list of selectable channels.
                        bUpdateComboBox = false;
                        // Looks for a mismatch: an active channel missing from the list, or an
                        // inactive one still in it. Rebuilt items are boxed ints, while the
                        // designer filled in strings, so on the first pass any active channel
                        // counts as missing.
                        for (int i = 0; i < activeChannels.Length; i++)
                        {
                            if (activeChannels[i])
                            {
                                if (!this.ChannelSelectionComboBox.Items.Contains(i + 1))
                                {
                                    bUpdateComboBox = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (this.ChannelSelectionComboBox.Items.Contains(i + 1))
                                {
                                    bUpdateComboBox = true;
                                    break;
                                }
                            }
                        }

                        if (bUpdateComboBox)
                        {
                            // The list is rebuilt only on a mismatch, which keeps the user's
                            // selection and typed text while the active set is unchanged.
                            this.ChannelSelectionComboBox.Items.Clear();

                            for (int i = 0; i < activeChannels.Length; i++)
                            {
                                if (activeChannels[i])
                                    this.ChannelSelectionComboBox.Items.Add(i + 1);
                            }
                        }

                        // Set default selection to first item if we aren't in bounds
                        if (this.ChannelSelectionComboBox.Items.Count > 0 &&
                            !this.ChannelSelectionComboBox.Items.Contains(channel + 1))
                        {
                            lock (logic.ssLock)
                            {
                                // The first listed channel becomes the setting before
                                // SelectedIndex is set. The SelectedIndexChanged call to
                                // ProcessNewChannel then finds no change and does not redraw
                                // again.
                                logic.settings.Channel = int.Parse(
                                    this.ChannelSelectionComboBox.Items[0].ToString());

                                channel = logic.settings.Channel - 1;
                            }

                            this.ChannelSelectionComboBox.SelectedIndex = 0;
                        }
                    }
                }

                // Plotting happens inside dataLock, so the FIFO cannot change while it is read.
                PlotRawData(logic.Med64DataFifo, channel);
            }
        }

        #endregion

        #endregion

        #region private methods

        /// <summary>
        /// Joins every block in the FIFO into one series for the given zero-based channel, then
        /// sets the axes. The x range runs from the first sample time plus the stored offsets, or
        /// to the last point when the duration is -1.
        /// </summary>
        private void PlotRawData(Med64DataFifo med64DataFifo, int channel)
        {
            if (med64DataFifo == null || med64DataFifo.Length == 0)
                return;

            // Get max offset, in milliseconds
            double tMax;

            lock (logic.ssLock)
            {
                // A duration of -1 changes how xMax is chosen below.
                tMax = logic.settings.TraceDuration_ms;
            }

            // Assemble xValues. Each block is start to stop uniformly spaced, but last element of each block
            // is first element of next block so xValues will look non-uniform at block boundaries.
            int xValuesLength = 0;
            for (int i = 0; i < med64DataFifo.Length; i++)
                xValuesLength += med64DataFifo.GetElementAt(i).XValues.Length;

            // One slot more than the samples, for a point added after the last one.
            double[] xValues = new double[xValuesLength + 1];

            int j = 0; // Declare and static assign index outside loops
            for (int i = 0; i < med64DataFifo.Length; i++)
            {
                double[] oneXBlock = med64DataFifo.GetElementAt(i).XValues;
                for (int k = 0; k < oneXBlock.Length; k++)
                {
                    xValues[j] = oneXBlock[k];
                    j++;
                }
            }

            // Adds one more step beyond the last time by repeating the last spacing; for example,
            // times 99.9 and 100.0 add 100.1.
            xValues[xValuesLength] = 2 * xValues[xValuesLength - 1] - xValues[xValuesLength - 2];

            if (xValues == null || xValues.Length == 0)
            {
                PDebug.Tag("xValues is null or has zero elements.");
                return;
            }

            // Assemble yValues. Same procedure as for xValues.
            double[] yValues = new double[xValuesLength + 1];

            j = 0;  // Declare and static assign index outside loops
            for (int i = 0; i < med64DataFifo.Length; i++)
            {
                // Rows are samples and columns are channels, so a single column gives this
                // channel's trace.
                double[,] oneYBlock = med64DataFifo.GetElementAt(i).DataMatrix;
                for (int k = 0; k < oneYBlock.GetLength(0); k++)
                {
                    // Multiplied by 1000 for the y axis, which is captioned in uV.
                    yValues[j] = oneYBlock[k, channel] * 1000;
                    j++;
                }
            }

            // The added point repeats the last value, so the trace ends flat.
            yValues[xValuesLength] = yValues[xValuesLength - 1];

            if (yValues == null || yValues.Length == 0)
            {
                PDebug.Tag("yValues is null or has zero elements.");
                return;
            }

            // Set time window for actual trace that were displaying.
            winStart_ms = xValues[0];

            // Convert to units of seconds ... (boy, this complicated transformation makes one wonder if
            // the NI ScatterGraph was really a good choice for our needs.)
            string xAxisTitle = "Trace time (s)"; // Let's stop messing with this and let axis scaling sort it out

            // Times are plotted in seconds while winStart_ms stays in ms.
            for (int i = 0; i < xValues.Length; i++)
                xValues[i] = xValues[i] / 1000.0;

            if (!Plot1ScatterGraph.IsDisposed)
                Plot1ScatterGraph.Caption = String.Format("Trace {0}", 
                    med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1);

            if (!Plot1ScatterGraph.IsDisposed)
                Plot1ScatterGraph.XAxes[0].Caption = xAxisTitle;

            // Set data to plots and axes
            double xMin = winStart_ms / 1000 + logic.settings.XMinAxisOffset_s; 
            
            double xMax = winStart_ms / 1000 + logic.settings.XMaxAxisOffset_s;

            // For the whole trace, the end is the last x value, which is the added point.
            if (tMax == -1) // Set Max x-axis time limit to last point in trace array
               xMax = xValues[xValues.Length - 1];

            XYGraph chart = this.Plot1ScatterGraph;

            chart.XAxes[0].Mode = AxisMode.Fixed;
            NationalIntrumentsAids.SafeSetXRange(Plot1ScatterGraph, xMin, xMax);

            if (!scatterPlot1.IsDisposed)
                scatterPlot1.PlotXY(xValues, yValues);

            // Continuously autoscale
            lock (logic.ssLock)
                if (AutoscaleContinuouslyCheckBox.Checked)
                    Plot1AutoScaleOnce_DoubleClick(this, EventArgs.Empty);
                else
                    NationalIntrumentsAids.SafeSetYRange(Plot1ScatterGraph, 
                        logic.settings.YMinAxis_uV, logic.settings.YMaxAxis_uV);
        }

        /// <summary>
        /// Replaces the designer's interaction mode and leaves out cursor dragging and caption
        /// dragging.
        /// </summary>
        private void SetInteractionMode()
        {
            // Zooming in/out done by setting chart InteractionMode. In systems where there are several channels
            // plotted simultaneosly, one may want to give the user the option to zoom in time (XMin and XMax) only.
            // This could be done by adding a comboBox to GUI containing options like "Zoom X", "Zoom Y", "Zoom XY".
            // An event would trigger the calling of this method and a switch would decide the case.
            Plot1ScatterGraph.InteractionMode = GraphInteractionModes.ZoomX | GraphInteractionModes.ZoomY |
                GraphInteractionModes.ZoomAroundPoint | GraphInteractionModes.PanX | GraphInteractionModes.PanY |
                GraphInteractionModes.EditRange;
        }

        /// <summary>
        /// Called when the channel combo box loses focus.
        /// </summary>
        private void ChannelSelectionComboBox_Leave(object sender, EventArgs e)
        {
            this.ProcessNewChannel();
        }

        private void ChannelSelectionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ProcessNewChannel();
        }

        private void ChannelSelectionComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                this.ProcessNewChannel();
        }

        /// <summary>
        /// Commits the typed or selected channel. Text that does not parse, or lies outside 1 to
        /// 64, is replaced by the stored channel, with a message only for out-of-range values. An
        /// unchanged channel returns before redrawing or firing.
        /// </summary>
        private void ProcessNewChannel()
        {
            int val;

            // Make sure that the value is between the bounds
            bool bValid = int.TryParse(ChannelSelectionComboBox.Text, out val);
            if (!bValid)
            {
                // Reset box text to current setting.
                lock (logic.ssLock)
                    ChannelSelectionComboBox.Text = logic.settings.Channel.ToString();

                return;
            }

            if (val < minChannel || val > maxChannel)
            {
                MessageBox.Show(this, String.Format("Valid range is [{0}, {1}].", minChannel, maxChannel));

                // Reset box text to current setting.
                lock (logic.ssLock)
                    ChannelSelectionComboBox.Text = logic.settings.Channel.ToString();

                return;
            }

            // Commit selected channel to settings immediately.
            lock (logic.ssLock)
            {
                // Returning here stops repeat calls from Leave, Enter and SelectedIndexChanged
                // from redrawing and firing again.
                if (logic.settings.Channel == val)
                    return;

                logic.settings.Channel = val;
            }

            // The redraw comes before the notice so the plot already shows the new channel.
            UpdateDisplay();
            FireSettingsChanged();
        }

        #endregion

        #region Event handlers for GUI Input

        protected override void FlushModifications_OnGuiThread()
        {
            // Commits a channel that was typed but not yet confirmed.
            ProcessNewChannel();
        }

        private void traceDurationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double val;

            lock (logic.ssLock)
            {
                // Index 0 stores -1, the whole-trace case.
                if (traceDurationComboBox.SelectedIndex == 0)
                    logic.settings.TraceDuration_ms = -1;
                else
                {
                    // Make sure that the value is between the bounds
                    bool bOk = double.TryParse(traceDurationComboBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val);
                    if (!bOk)
                    {
                        // Quitely ignore parsing error
                        return;
                    }

                    // Text is parsed with the invariant culture, so "0.5" gives 500 ms on any
                    // locale.
                    logic.settings.TraceDuration_ms = (int)(val * 1000);

                    // Only a user choice moves the x-axis end; while settings are being pushed in,
                    // the stored offset is kept.
                    if (!blocking)
                    {
                        // Axis max offset will follow trace duration
                        logic.settings.XMaxAxisOffset_s = logic.settings.TraceDuration_ms / 1000.0;
                    }
                }
            }
                      
            // Both indices redraw and fire, including the whole-trace case.
            UpdateDisplay();
            FireSettingsChanged();
        }

        #endregion

        #region Built-in ScatterGraph GUI functionality
        private void zoomingAndPanningHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string zoomingAndPanningHelpStr =
                "ZOOMING AND PANNING HELP \n\n" +
                "First bring focus to chart by left-clicking once, then ... \n\n" +
                
                "Zoom in: Shift + left-click or left-drag a zoom box. \n\n" +
                
                "Zoom undo one step: Shift + right-click. \n\n" +
                
                "Pan: Cntrl + left-drag \n\n" +
                
                "Pan undo one step: Cntrl + right-click. \n\n" +
                
                "Undo all all zooming & panning: Shift or Cntrl + Backspace. \n\n" +
                
                "Autoscale axes to current data: left double-click. \n\n" +
                
                "Manually set fixed axis limits: left-click upper or lower axis value \n" +
                "and edit it directly.";
            
            MessageBox.Show(zoomingAndPanningHelpStr);
        }

        /// <summary>
        /// Scrolling forward moves to the next active channel below the current one, and scrolling
        /// back moves to the next one above. For example, with channels 1, 3 and 5 active and 3
        /// selected, forward gives 1 and back gives 5. At either end the channel stays the same,
        /// and ProcessNewChannel then does nothing.
        /// </summary>
        private void Plot1ScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            int mouseWheelDirection = e.Delta;  // Positive for forward (away from you), negative for backward.
                                                // Can rotate about 5 or more clicks vs. typical 1 for zooming.

            // Get active channels and selected channel.
            bool[] actChan;
            int channel;

            lock (logic.ssLock)
            {
                actChan = logic.settings.ActiveChannels_cpy;  
                channel = logic.settings.Channel - 1;
            }

            // Without active-channel flags the wheel does nothing.
            if (actChan == null)
                return;

            // Find channel up and down from selected one.

            int chanDown = channel;
            int chanUp = channel;

            // Going down
            for (int i = channel - 1; i >= 0; i--)
            {
                if (actChan[i])
                {
                    chanDown = i;
                    break;
                }
            }

            // Going up
            for (int i = channel + 1; i < actChan.Length; i++)
            {
                if (actChan[i])
                {
                    chanUp = i;
                    break;
                }
            }

            // Select channel up or down depending on direction of mouse wheel.
            channel = (mouseWheelDirection > 0) ? chanDown : chanUp;

            ChannelSelectionComboBox.Text = (channel + 1).ToString();
            ProcessNewChannel();  // Plots need settings updated here
        }

        /// <summary>
        /// Fits x to the span of the plotted data. Makes y symmetric about zero, widens it by 5%
        /// and rounds outward. For example, y from -42.3 to 30 becomes ±42.3, then -44.415 to
        /// 44.415, and finally -45 to 45.
        /// </summary>
        private void Plot1AutoScaleOnce_DoubleClick(object sender, EventArgs e)
        {
            // Autoscale x and y axes to just fit data.

            double[] xValues = Plot1ScatterGraph.Plots[0].GetXData();
            double[] yValues = Plot1ScatterGraph.Plots[0].GetYData();
            
            if (xValues == null || yValues == null || xValues.Length == 0)
                return;

            double xMin = xValues[0];
            double xMax = xValues[0];
            double yMin = yValues[0];
            double yMax = yValues[0];

            // The loop runs over the y length, so it expects one x per y.
            for (int i = 1, len = yValues.Length; i < len; i++)
            {
                if (xValues[i] < xMin)
                    xMin = xValues[i];
                else if (xValues[i] > xMax)
                    xMax = xValues[i];

                if (yValues[i] < yMin)
                    yMin = yValues[i];
                else if (yValues[i] > yMax)
                    yMax = yValues[i];
            }

            // X-window for plotting.
            double xTmpMin = xMin;
            double xTmpMax = xMax;
            double xTmp2Min = xTmpMin;
            double xTmp2Max = xTmpMax;

            // Symmetric y-range around zero with a small margin.
            yMax = Math.Max(Math.Abs(yMin), Math.Abs(yMax));
            yMin = -yMax;
            double ave = 0;
            // With ave at 0 this is just 1.05 times the limit, rounded outward.
            double yTmpMin = Math.Floor(ave + 1.05 * (yMin - ave));
            double yTmpMax = Math.Ceiling(ave + 1.05 * (yMax - ave));

            blocking = true;
            NationalIntrumentsAids.SafeSetXRange(Plot1ScatterGraph, xTmp2Min, xTmp2Max);
            blocking = false;

            // Axis limits are in units of s for x and uV for y...
            logic.settings.XMinAxisOffset_s = xTmp2Min - winStart_ms / 1000;
            logic.settings.XMaxAxisOffset_s = xTmp2Max - winStart_ms / 1000;

            // Only update databound properties if axis range set succeeds.
            lock (logic.ssLock)
                if (NationalIntrumentsAids.SafeSetYRange(Plot1ScatterGraph, yTmpMin, yTmpMax))
                {
                    logic.settings.YMinAxis_uV = yTmpMin;
                    logic.settings.YMaxAxis_uV = yTmpMax;
                }
        }

        /// <summary>
        /// Reset data and display as if we are loading up the protocol for the first time; 
        /// precalculate data so that we can display a new dataset if needed
        /// </summary>
        protected override void ResetDisplay_OnGuiThread()
        {
            // Reset all variables related to displaying data
            if (rawAbsMaxYValue != null)
                for (int i = 0; i < rawAbsMaxYValue.Length; i++)
                    rawAbsMaxYValue[i] = 0;
        }

        #endregion

        #region Click event FireSettingsChanged

        /// <summary>
        /// A y range changed on the chart is stored unchanged in uV, and the change is announced.
        /// </summary>
        private void Plot1ScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            Range range = Plot1ScatterGraph.YAxes[0].Range;
            double min = range.Minimum;
            double max = range.Maximum;

            lock (logic.ssLock)
            {
                logic.settings.YMinAxis_uV = min;
                logic.settings.YMaxAxis_uV = max;
            }

            FireSettingsChanged();
        }

        /// <summary>
        /// Stores the x range as offsets from the trace start; for example, 4.5 s to 5.5 s with
        /// winStart_ms 4000 gives 0.5 and 1.5.
        /// </summary>
        private void Plot1ScatterGraph_XAxisRangeChanged(object sender, XAxisEventArgs e)
        {
            Range range = Plot1ScatterGraph.XAxes[0].Range;
            double min = range.Minimum;
            double max = range.Maximum;

            lock (logic.ssLock)
            {
                logic.settings.XMinAxisOffset_s = min - winStart_ms / 1000;                
                logic.settings.XMaxAxisOffset_s = max - winStart_ms / 1000;
            }

            FireSettingsChanged();
        }

        #endregion
    }
}
