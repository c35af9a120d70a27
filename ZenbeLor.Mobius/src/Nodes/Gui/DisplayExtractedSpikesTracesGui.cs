/*
 * Shows one channel of a 64-channel recording in a node window: a scatter graph of the buffered
 * trace, with detected spikes drawn on top and two red cursors for the positive and negative
 * thresholds. UpdateDisplay_OnGuiThread reads the chosen channel under logic.ssLock. Then, under
 * logic.dataLock, it syncs the channel selector with the active channels, places the threshold
 * cursors and redraws the trace from Med64DataFifo and SpikeDataFifo. Channel, trace duration,
 * y-axis ranges and SD percentage live in logic.settings; control handlers write them back under
 * ssLock and then call FireSettingsChanged. Built with an ISharedThresholds object, the cursors
 * become draggable, and drags write into that shared store. In that mode a panel also derives
 * thresholds for every channel from each channel's standard deviation.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class DisplayExtractedSpikesTracesGui : BaseNodeGui
    {
        #region GUI Stuff

        /// <summary>
        /// Designer layout. The channel combo starts with the strings "1" to "64", which
        /// UpdateChannelSelector later swaps for int items. Duration item 0 ("&lt; 0.5") stands for
        /// the whole trace. Column 0 of the table takes 100% while the spikes panel sits in a 0%
        /// column with Plot2 hidden, so only the trace graph shows. Cursor order matters: index 0
        /// is the positive threshold and index 1 the negative one. Plot2's mouse wheel is routed to
        /// the Plot1 handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ChannelSelectionComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.traceDurationComboBox = new System.Windows.Forms.ComboBox();
            this.ChartsPanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.AcquiredDataPanel = new System.Windows.Forms.Panel();
            this.RMSPanel = new System.Windows.Forms.Panel();
            this.RMSLabel = new System.Windows.Forms.Label();
            this.RMSComboBox = new System.Windows.Forms.ComboBox();
            this.RmsButton = new System.Windows.Forms.Button();
            this.Plot1ScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.RawDataContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.RawDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.applyToAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.posThreshCursor = new NationalInstruments.UI.XYCursor();
            this.scatterPlot1 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis1 = new NationalInstruments.UI.XAxis();
            this.yAxis1 = new NationalInstruments.UI.YAxis();
            this.negThreshCursor = new NationalInstruments.UI.XYCursor();
            this.ExtractedSpikesPanel = new System.Windows.Forms.Panel();
            this.Plot2ScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.ExtractedSpikesContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SpikesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scatterPlot2 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis2 = new NationalInstruments.UI.XAxis();
            this.yAxis2 = new NationalInstruments.UI.YAxis();
            this.SpikeFreqContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SpikeFreqCaptureImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ControlsPanel = new System.Windows.Forms.Panel();
            this.AutoScaleButton = new System.Windows.Forms.Button();
            this.contentPanel.SuspendLayout();
            this.ChartsPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.AcquiredDataPanel.SuspendLayout();
            this.RMSPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot1ScatterGraph)).BeginInit();
            this.RawDataContextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.posThreshCursor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.negThreshCursor)).BeginInit();
            this.ExtractedSpikesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot2ScatterGraph)).BeginInit();
            this.ExtractedSpikesContextMenuStrip.SuspendLayout();
            this.SpikeFreqContextMenuStrip.SuspendLayout();
            this.ControlsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.contentPanel.Controls.Add(this.ChartsPanel);
            this.contentPanel.Controls.Add(this.ControlsPanel);
            this.contentPanel.Size = new System.Drawing.Size(676, 264);
            // 
            // ChannelSelectionComboBox
            // 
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
            this.ChannelSelectionComboBox.Location = new System.Drawing.Point(53, 4);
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
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "Channel";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(113, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "Duration (s)";
            // 
            // traceDurationComboBox
            // 
            this.traceDurationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.traceDurationComboBox.FormattingEnabled = true;
            this.traceDurationComboBox.Items.AddRange(new object[] {
            "< 0.5",
            "0.5",
            "1",
            "1.5",
            "2",
            "2.5",
            "3",
            "3.5",
            "4",
            "4.5",
            "5",
            "5.5",
            "6"});
            this.traceDurationComboBox.Location = new System.Drawing.Point(181, 4);
            this.traceDurationComboBox.Name = "traceDurationComboBox";
            this.traceDurationComboBox.Size = new System.Drawing.Size(50, 21);
            this.traceDurationComboBox.TabIndex = 15;
            this.traceDurationComboBox.SelectedIndexChanged += new System.EventHandler(this.traceDurationComboBox_SelectedIndexChanged);
            // 
            // ChartsPanel
            // 
            this.ChartsPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ChartsPanel.Controls.Add(this.tableLayoutPanel1);
            this.ChartsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ChartsPanel.Location = new System.Drawing.Point(0, 0);
            this.ChartsPanel.Name = "ChartsPanel";
            this.ChartsPanel.Size = new System.Drawing.Size(676, 238);
            this.ChartsPanel.TabIndex = 16;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 0F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 0F));
            this.tableLayoutPanel1.Controls.Add(this.AcquiredDataPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.ExtractedSpikesPanel, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(674, 236);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // AcquiredDataPanel
            // 
            this.AcquiredDataPanel.Controls.Add(this.RMSPanel);
            this.AcquiredDataPanel.Controls.Add(this.Plot1ScatterGraph);
            this.AcquiredDataPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AcquiredDataPanel.Location = new System.Drawing.Point(3, 3);
            this.AcquiredDataPanel.Name = "AcquiredDataPanel";
            this.AcquiredDataPanel.Size = new System.Drawing.Size(668, 230);
            this.AcquiredDataPanel.TabIndex = 17;
            // 
            // RMSPanel
            // 
            this.RMSPanel.Controls.Add(this.RMSLabel);
            this.RMSPanel.Controls.Add(this.RMSComboBox);
            this.RMSPanel.Controls.Add(this.RmsButton);
            this.RMSPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.RMSPanel.Location = new System.Drawing.Point(468, 0);
            this.RMSPanel.Name = "RMSPanel";
            this.RMSPanel.Size = new System.Drawing.Size(200, 230);
            this.RMSPanel.TabIndex = 10;
            // 
            // RMSLabel
            // 
            this.RMSLabel.AutoSize = true;
            this.RMSLabel.Location = new System.Drawing.Point(63, 47);
            this.RMSLabel.Name = "RMSLabel";
            this.RMSLabel.Size = new System.Drawing.Size(80, 13);
            this.RMSLabel.TabIndex = 2;
            this.RMSLabel.Text = "SD Percentage";
            // 
            // RMSComboBox
            // 
            this.RMSComboBox.FormattingEnabled = true;
            this.RMSComboBox.Items.AddRange(new object[] {
            "200",
            "300",
            "400",
            "500",
            "600",
            "700",
            "800",
            "900"});
            this.RMSComboBox.Location = new System.Drawing.Point(65, 68);
            this.RMSComboBox.Name = "RMSComboBox";
            this.RMSComboBox.Size = new System.Drawing.Size(72, 21);
            this.RMSComboBox.TabIndex = 1;
            this.RMSComboBox.SelectedIndexChanged += new System.EventHandler(this.RMSComboBox_SelectedIndexChanged);
            this.RMSComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.RMSComboBox_KeyDown);
            this.RMSComboBox.Leave += new System.EventHandler(this.RMSComboBox_Leave);
            // 
            // RmsButton
            // 
            this.RmsButton.Location = new System.Drawing.Point(58, 103);
            this.RmsButton.Name = "RmsButton";
            this.RmsButton.Size = new System.Drawing.Size(90, 23);
            this.RmsButton.TabIndex = 0;
            this.RmsButton.Text = "Set Thresholds";
            this.RmsButton.UseVisualStyleBackColor = true;
            this.RmsButton.Click += new System.EventHandler(this.rmsButton_Click);
            // 
            // Plot1ScatterGraph
            // 
            this.Plot1ScatterGraph.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.Plot1ScatterGraph.Border = NationalInstruments.UI.Border.None;
            this.Plot1ScatterGraph.Caption = "Trace Data";
            this.Plot1ScatterGraph.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.Plot1ScatterGraph.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.Plot1ScatterGraph.ContextMenuStrip = this.RawDataContextMenuStrip;
            this.Plot1ScatterGraph.Cursors.AddRange(new NationalInstruments.UI.XYCursor[] {
            this.posThreshCursor,
            this.negThreshCursor});
            this.Plot1ScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.Plot1ScatterGraph.Margin = new System.Windows.Forms.Padding(0);
            this.Plot1ScatterGraph.Name = "Plot1ScatterGraph";
            this.Plot1ScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot1});
            this.Plot1ScatterGraph.Size = new System.Drawing.Size(465, 230);
            this.Plot1ScatterGraph.TabIndex = 9;
            this.Plot1ScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis1});
            this.Plot1ScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis1});
            this.Plot1ScatterGraph.YAxisRangeChanged += new NationalInstruments.UI.YAxisEventHandler(this.Plot1ScatterGraph_YAxisRangeChanged);
            this.Plot1ScatterGraph.AfterMoveCursor += new NationalInstruments.UI.AfterMoveXYCursorEventHandler(this.Plot1ScatterGraph_AfterMoveCursor);
            this.Plot1ScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.Plot1ScatterGraph_PlotAreaMouseWheel);
            this.Plot1ScatterGraph.DoubleClick += new System.EventHandler(this.Plot1ScatterGraph_DoubleClick);
            // 
            // RawDataContextMenuStrip
            // 
            this.RawDataContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RawDataToolStripMenuItem,
            this.applyToAllToolStripMenuItem});
            this.RawDataContextMenuStrip.Name = "RawDataContextMenuStrip";
            this.RawDataContextMenuStrip.Size = new System.Drawing.Size(153, 48);
            // 
            // RawDataToolStripMenuItem
            // 
            this.RawDataToolStripMenuItem.Name = "RawDataToolStripMenuItem";
            this.RawDataToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.RawDataToolStripMenuItem.Text = "Capture Image";
            this.RawDataToolStripMenuItem.Click += new System.EventHandler(this.RawDataToolStripMenuItem_Click);
            // 
            // applyToAllToolStripMenuItem
            // 
            this.applyToAllToolStripMenuItem.Name = "applyToAllToolStripMenuItem";
            this.applyToAllToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.applyToAllToolStripMenuItem.Text = "Apply To All";
            this.applyToAllToolStripMenuItem.Click += new System.EventHandler(this.applyToAllToolStripMenuItem_Click_1);
            // 
            // posThreshCursor
            // 
            this.posThreshCursor.Color = System.Drawing.Color.Red;
            this.posThreshCursor.HorizontalCrosshairLength = 1F;
            this.posThreshCursor.Plot = this.scatterPlot1;
            this.posThreshCursor.PointStyle = NationalInstruments.UI.PointStyle.None;
            this.posThreshCursor.SnapMode = NationalInstruments.UI.CursorSnapMode.Floating;
            this.posThreshCursor.VerticalCrosshairLength = 1F;
            this.posThreshCursor.VerticalCrosshairMode = NationalInstruments.UI.CursorCrosshairMode.None;
            this.posThreshCursor.YPosition = 0;
            // 
            // scatterPlot1
            // 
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
            this.yAxis1.Caption = "Potential (mV)";
            this.yAxis1.EditRangeNumericFormatMode = NationalInstruments.UI.NumericFormatMode.CreateSimpleDoubleMode(3);
            this.yAxis1.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis1.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis1.MajorDivisions.GridVisible = true;
            this.yAxis1.MajorDivisions.LabelFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "F3");
            // 
            // negThreshCursor
            // 
            this.negThreshCursor.Color = System.Drawing.Color.Red;
            this.negThreshCursor.HorizontalCrosshairLength = 1F;
            this.negThreshCursor.Plot = this.scatterPlot1;
            this.negThreshCursor.PointStyle = NationalInstruments.UI.PointStyle.None;
            this.negThreshCursor.SnapMode = NationalInstruments.UI.CursorSnapMode.Floating;
            this.negThreshCursor.VerticalCrosshairLength = 1F;
            this.negThreshCursor.VerticalCrosshairMode = NationalInstruments.UI.CursorCrosshairMode.None;
            this.negThreshCursor.YPosition = 0;
            // 
            // ExtractedSpikesPanel
            // 
            this.ExtractedSpikesPanel.Controls.Add(this.Plot2ScatterGraph);
            this.ExtractedSpikesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ExtractedSpikesPanel.Location = new System.Drawing.Point(677, 3);
            this.ExtractedSpikesPanel.Name = "ExtractedSpikesPanel";
            this.ExtractedSpikesPanel.Size = new System.Drawing.Size(1, 230);
            this.ExtractedSpikesPanel.TabIndex = 17;
            // 
            // Plot2ScatterGraph
            // 
            this.Plot2ScatterGraph.Border = NationalInstruments.UI.Border.None;
            this.Plot2ScatterGraph.Caption = "Extracted Spikes";
            this.Plot2ScatterGraph.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.Plot2ScatterGraph.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.Plot2ScatterGraph.ContextMenuStrip = this.ExtractedSpikesContextMenuStrip;
            this.Plot2ScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Plot2ScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.Plot2ScatterGraph.Margin = new System.Windows.Forms.Padding(0);
            this.Plot2ScatterGraph.Name = "Plot2ScatterGraph";
            this.Plot2ScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot2});
            this.Plot2ScatterGraph.Size = new System.Drawing.Size(1, 230);
            this.Plot2ScatterGraph.TabIndex = 10;
            this.Plot2ScatterGraph.Visible = false;
            this.Plot2ScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis2});
            this.Plot2ScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis2});
            this.Plot2ScatterGraph.YAxisRangeChanged += new NationalInstruments.UI.YAxisEventHandler(this.Plot2ScatterGraph_YAxisRangeChanged);
            this.Plot2ScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.Plot1ScatterGraph_PlotAreaMouseWheel);
            this.Plot2ScatterGraph.DoubleClick += new System.EventHandler(this.Plot2ScatterGraph_DoubleClick);
            // 
            // ExtractedSpikesContextMenuStrip
            // 
            this.ExtractedSpikesContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SpikesToolStripMenuItem});
            this.ExtractedSpikesContextMenuStrip.Name = "ExtractedSpikesContextMenuStrip";
            this.ExtractedSpikesContextMenuStrip.Size = new System.Drawing.Size(153, 26);
            // 
            // SpikesToolStripMenuItem
            // 
            this.SpikesToolStripMenuItem.Name = "SpikesToolStripMenuItem";
            this.SpikesToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.SpikesToolStripMenuItem.Text = "Capture Image";
            this.SpikesToolStripMenuItem.Click += new System.EventHandler(this.SpikesToolStripMenuItem_Click);
            // 
            // scatterPlot2
            // 
            this.scatterPlot2.LineColor = System.Drawing.Color.Green;
            this.scatterPlot2.LineColorPrecedence = NationalInstruments.UI.ColorPrecedence.UserDefinedColor;
            this.scatterPlot2.ToolTipsEnabled = true;
            this.scatterPlot2.XAxis = this.xAxis2;
            this.scatterPlot2.YAxis = this.yAxis2;
            // 
            // xAxis2
            // 
            this.xAxis2.AutoMinorDivisionFrequency = 4;
            this.xAxis2.Caption = "Time (ms)";
            this.xAxis2.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.xAxis2.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.xAxis2.MajorDivisions.GridVisible = true;
            this.xAxis2.MajorDivisions.LabelFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "F3");
            // 
            // yAxis2
            // 
            this.yAxis2.Caption = "Potential (mV)";
            this.yAxis2.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis2.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis2.MajorDivisions.GridVisible = true;
            this.yAxis2.MajorDivisions.LabelFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "F3");
            // 
            // SpikeFreqContextMenuStrip
            // 
            this.SpikeFreqContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SpikeFreqCaptureImageToolStripMenuItem});
            this.SpikeFreqContextMenuStrip.Name = "contextMenuStrip1";
            this.SpikeFreqContextMenuStrip.Size = new System.Drawing.Size(153, 26);
            // 
            // SpikeFreqCaptureImageToolStripMenuItem
            // 
            this.SpikeFreqCaptureImageToolStripMenuItem.Name = "SpikeFreqCaptureImageToolStripMenuItem";
            this.SpikeFreqCaptureImageToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.SpikeFreqCaptureImageToolStripMenuItem.Text = "Capture Image";
            // 
            // ControlsPanel
            // 
            this.ControlsPanel.Controls.Add(this.AutoScaleButton);
            this.ControlsPanel.Controls.Add(this.traceDurationComboBox);
            this.ControlsPanel.Controls.Add(this.label1);
            this.ControlsPanel.Controls.Add(this.label2);
            this.ControlsPanel.Controls.Add(this.ChannelSelectionComboBox);
            this.ControlsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ControlsPanel.Location = new System.Drawing.Point(0, 238);
            this.ControlsPanel.Name = "ControlsPanel";
            this.ControlsPanel.Size = new System.Drawing.Size(676, 26);
            this.ControlsPanel.TabIndex = 2;
            // 
            // AutoScaleButton
            // 
            this.AutoScaleButton.Location = new System.Drawing.Point(249, 3);
            this.AutoScaleButton.Name = "AutoScaleButton";
            this.AutoScaleButton.Size = new System.Drawing.Size(75, 23);
            this.AutoScaleButton.TabIndex = 16;
            this.AutoScaleButton.Text = "Autoscale";
            this.AutoScaleButton.UseVisualStyleBackColor = true;
            this.AutoScaleButton.Click += new System.EventHandler(this.AutoScaleButton_Click);
            // 
            // DisplayExtractedSpikesTracesGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(350, 200);
            this.Name = "DisplayExtractedSpikesTracesGui";
            this.Size = new System.Drawing.Size(676, 291);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            this.ChartsPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.AcquiredDataPanel.ResumeLayout(false);
            this.RMSPanel.ResumeLayout(false);
            this.RMSPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot1ScatterGraph)).EndInit();
            this.RawDataContextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.posThreshCursor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.negThreshCursor)).EndInit();
            this.ExtractedSpikesPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Plot2ScatterGraph)).EndInit();
            this.ExtractedSpikesContextMenuStrip.ResumeLayout(false);
            this.SpikeFreqContextMenuStrip.ResumeLayout(false);
            this.ControlsPanel.ResumeLayout(false);
            this.ControlsPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #region Variables

        /// <summary>
        /// Returns the zero-based channel index kept in the node settings; the selector shows this
        /// value plus one.
        /// </summary>
        public int GetCurrentChannel()
        {
            int ret = -1;
            // With the Enter(obj, ref bool) pattern, lockTaken turns true only once the monitor is
            // held, so the finally block releases only a lock that was really acquired.
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this.logic.ssLock, ref lockTaken);
                ret = this.logic.settings.Channel;
            }
            finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this.logic.ssLock);
                }
            }
            return ret;
        }

        private System.Windows.Forms.ComboBox ChannelSelectionComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox traceDurationComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel ChartsPanel;
        private ScatterGraph Plot2ScatterGraph;
        private NationalInstruments.UI.ScatterPlot scatterPlot2;
        private NationalInstruments.UI.XAxis xAxis2;
        private NationalInstruments.UI.YAxis yAxis2;
        private TableLayoutPanel tableLayoutPanel1;
        private ScatterGraph Plot1ScatterGraph;
        private XYCursor posThreshCursor;
        private ScatterPlot scatterPlot1;
        private XAxis xAxis1;
        private YAxis yAxis1;
        private XYCursor negThreshCursor;
        private Panel AcquiredDataPanel;
        private Panel ExtractedSpikesPanel;
        /// <summary>
        /// Per-channel arrays indexed by zero-based channel, sized by numChannels.
        /// </summary>
        private double[] spikesMinYValue = new double[numChannels];
        private double[] spikesMaxYValue = new double[numChannels];
        private double[] rawAbsMaxYValue = new double[numChannels];
        private Panel ControlsPanel;
        private System.Windows.Forms.ContextMenuStrip SpikeFreqContextMenuStrip;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripMenuItem SpikeFreqCaptureImageToolStripMenuItem;

        #endregion
        private ContextMenuStrip ExtractedSpikesContextMenuStrip;
        private ContextMenuStrip RawDataContextMenuStrip;
        private ToolStripMenuItem SpikesToolStripMenuItem;
        private ToolStripMenuItem RawDataToolStripMenuItem;
        /// <summary>
        /// Channel count and the one-based bounds that ProcessNewChannel accepts from the selector
        /// text; stored channels are zero-based, 0 to 63.
        /// </summary>
        private const int numChannels = 64;
        private const int minChannel = 1;
        private const int maxChannel = 64;
        private Button AutoScaleButton;
        /// <summary>
        /// Padding factor for the double-click autoscale: the symmetric y bounds are multiplied by
        /// 1 + alpha, so a peak of 2.0 mV gives a range of -2.1 to 2.1 mV.
        /// </summary>
        private const double alpha = 0.05;
        private const double rawMarginFactor = 0.35;
        private const double spikesMarginFactor = 1.1;
        /// <summary>
        /// Raised from ProcessNewChannel with the new zero-based channel, only in threshold-sharing
        /// mode and only when a handler is attached, so other views can follow the selection.
        /// </summary>
        public UpdateValue ChannelChange;
        private ToolStripMenuItem applyToAllToolStripMenuItem;

        private Panel RMSPanel;
        private Label RMSLabel;
        private ComboBox RMSComboBox;
        private Button RmsButton;

        #endregion

        
        #region Constructor (boilerplate)

        public DisplayExtractedSpikesTracesGui()
            : base()
        {
            // Boilerplate needed for designer to work.  Never called.
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Node logic that owns the settings, the data FIFOs and the two locks; every method here
        /// reaches shared state through it.
        /// </summary>
        private readonly ZenbeLor.Mobius.Logic.DisplayExtractedSpikesTracesNode logic;
        
        /// <summary>
        /// Standalone mode: thresholds come from the spike data, cursors cannot be dragged, and the
        /// SD threshold panel and the Apply To All item are hidden.
        /// </summary>
        public DisplayExtractedSpikesTracesGui(ZenbeLor.Mobius.Logic.BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // The cast throws if nodeLogic is not a DisplayExtractedSpikesTracesNode, so the wrong
            // kind of node fails here and not later.
            this.logic = (ZenbeLor.Mobius.Logic.DisplayExtractedSpikesTracesNode)nodeLogic;

            this.InitializeComponent();
            // Must run after InitializeComponent, because applying the settings writes into the
            // combo boxes and the axes that it creates.
            this.SetSettings();

            this.Plot1ScatterGraph.PlotAreaColor = this.logic.ProtocolSettings.ChartBackColor;
            this.Plot2ScatterGraph.PlotAreaColor = this.logic.ProtocolSettings.ChartBackColor;

            // Lets the trace panel span column 1 as well, so it covers the whole width next to the
            // 0% spikes column.
            this.tableLayoutPanel1.SetColumnSpan(this.tableLayoutPanel1.GetControlFromPosition(0, 0), 2);

            this.SetGraphInteractionModes();

            this.applyToAllToolStripMenuItem.Visible = false;
            RMSPanel.Visible = false;
            // With the right-docked SD panel hidden, filling the parent lets the trace graph take
            // its space.
            Plot1ScatterGraph.Dock = DockStyle.Fill;
        }
        /// <summary>
        /// Chooses the threshold source: true reads and writes ISharedThresholds, while false reads
        /// thresholds from the first SpikeDataFifo element.
        /// </summary>
        public bool thresholdSharing = false;
        ZenbeLor.Mobius.Logic.ISharedThresholds sharedThresholds;
        /// <summary>
        /// Sharing mode: the cursors can be dragged to edit the shared thresholds, and the SD panel
        /// and the Apply To All item are shown.
        /// </summary>
        public DisplayExtractedSpikesTracesGui(ZenbeLor.Mobius.Logic.BaseNodeLogic nodeLogic, Mobius.Logic.ISharedThresholds sharedThresholds)
            : base(nodeLogic)
        {
            // Fails fast on null, because the cursor drag handler, Apply To All and the SD button
            // all use sharedThresholds.
            if (sharedThresholds == null) throw new Exception("DisplayExtractedSpikesGui needs a non-null sharedThresholds!");
            this.sharedThresholds = sharedThresholds;
            thresholdSharing = true;

            this.logic = (ZenbeLor.Mobius.Logic.DisplayExtractedSpikesTracesNode)nodeLogic;

            this.InitializeComponent();
            this.SetSettings();

            this.Plot1ScatterGraph.PlotAreaColor = this.logic.ProtocolSettings.ChartBackColor;
            this.Plot2ScatterGraph.PlotAreaColor = this.logic.ProtocolSettings.ChartBackColor;

            this.tableLayoutPanel1.SetColumnSpan(this.tableLayoutPanel1.GetControlFromPosition(0, 0), 2);


            this.SetGraphInteractionModesWithCursorDragging();

            this.applyToAllToolStripMenuItem.Visible = true;
            RMSPanel.Visible = true;
        }


        /// <summary>
        /// Zoom, pan and range editing on both graphs, without cursor dragging, so the threshold
        /// cursors stay where the spike data puts them.
        /// </summary>
        private void SetGraphInteractionModes()
        {
            this.Plot1ScatterGraph.InteractionMode =
                NationalInstruments.UI.GraphInteractionModes.ZoomX
                | NationalInstruments.UI.GraphInteractionModes.ZoomY
                | NationalInstruments.UI.GraphInteractionModes.ZoomAroundPoint
                | NationalInstruments.UI.GraphInteractionModes.PanX
                | NationalInstruments.UI.GraphInteractionModes.PanY
                | NationalInstruments.UI.GraphInteractionModes.EditRange;

            this.Plot2ScatterGraph.InteractionMode =
                NationalInstruments.UI.GraphInteractionModes.ZoomX
                | NationalInstruments.UI.GraphInteractionModes.ZoomY
                | NationalInstruments.UI.GraphInteractionModes.ZoomAroundPoint
                | NationalInstruments.UI.GraphInteractionModes.PanX
                | NationalInstruments.UI.GraphInteractionModes.PanY
                | NationalInstruments.UI.GraphInteractionModes.EditRange;
        }
        /// <summary>
        /// Same modes as SetGraphInteractionModes plus DragCursor, which lets
        /// Plot1ScatterGraph_AfterMoveCursor receive user moves of the threshold cursors.
        /// </summary>
        private void SetGraphInteractionModesWithCursorDragging()
        {
            this.Plot1ScatterGraph.InteractionMode =
                NationalInstruments.UI.GraphInteractionModes.ZoomX
                | NationalInstruments.UI.GraphInteractionModes.ZoomY
                | NationalInstruments.UI.GraphInteractionModes.ZoomAroundPoint
                | NationalInstruments.UI.GraphInteractionModes.PanX
                | NationalInstruments.UI.GraphInteractionModes.PanY
                | NationalInstruments.UI.GraphInteractionModes.DragCursor
                | NationalInstruments.UI.GraphInteractionModes.EditRange;

            this.Plot2ScatterGraph.InteractionMode =
                NationalInstruments.UI.GraphInteractionModes.ZoomX
                | NationalInstruments.UI.GraphInteractionModes.ZoomY
                | NationalInstruments.UI.GraphInteractionModes.ZoomAroundPoint
                | NationalInstruments.UI.GraphInteractionModes.PanX
                | NationalInstruments.UI.GraphInteractionModes.PanY
                | NationalInstruments.UI.GraphInteractionModes.DragCursor
                | NationalInstruments.UI.GraphInteractionModes.EditRange;
        }

        #endregion

        #region Load / Save settings

        /// <summary>
        /// Copies the settings into the controls under ssLock. The displayed channel is one-based,
        /// the duration is shown in seconds, and both y axes are fixed to the stored ranges.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this.logic.ssLock, ref lockTaken);
                // Set the GUI controls based on the settings object's current state.

                // Channel
                this.ChannelSelectionComboBox.Text = (this.logic.settings.Channel + 1).ToString();

                // Trace duration
                if (this.logic.settings.TraceDuration_ms == -1) {
                    // Item 0 ("< 0.5") maps to a stored duration of -1, meaning the whole buffered
                    // trace is shown.
                    this.traceDurationComboBox.SelectedIndex = 0;
                }
                else {
                    // Milliseconds to seconds with invariant culture so the text matches the list
                    // items; for example 2500 ms becomes "2.5".
                    this.traceDurationComboBox.Text = (this.logic.settings.TraceDuration_ms / 1000.0).ToString(CultureInfo.InvariantCulture);
                }

                // Fix the y axes of the raw data and spikes graphs to the stored ranges
                this.Plot1ScatterGraph.YAxes[0].Mode = NationalInstruments.UI.AxisMode.Fixed;
                // Fixed mode keeps the stored range in place and stops the graph from rescaling
                // itself on new data.
                this.Plot1ScatterGraph.YAxes[0].Range = new NationalInstruments.UI.Range(this.logic.settings.YAxisMinimum_mv, this.logic.settings.YAxisMaximum_mv);
                this.Plot2ScatterGraph.YAxes[0].Mode = NationalInstruments.UI.AxisMode.Fixed;
                this.Plot2ScatterGraph.YAxes[0].Range = new NationalInstruments.UI.Range(this.logic.settings.YAxisMinimumSpikes_mv, this.logic.settings.YAxisMaximumSpikes_mv);

                // The SD percentage combo is filled only in sharing mode, because its panel is
                // hidden otherwise.
                if (thresholdSharing)
                {
                    this.RMSComboBox.Text = logic.settings.RMSPercentage.ToString();
                }
            }
            finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this.logic.ssLock);
                }
            }
        }
        #endregion

        #region UpdateDisplay

        /// <summary>
        /// Takes ssLock alone to copy the channel, releases it, then holds dataLock while
        /// redrawing. UpdateChannelSelector and PlotThresholdsFromSharedData take ssLock inside
        /// dataLock, so here the order is dataLock first, then ssLock.
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            int selectedChannel;
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this.logic.ssLock, ref lockTaken);
                selectedChannel = this.logic.settings.Channel;
            }
            finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this.logic.ssLock);
                }
            }

            lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this.logic.dataLock, ref lockTaken);
                bool lockTaken2;

                // The channel can change here: if the stored channel is not active in the newest
                // data, the selector moves to the first active channel and this returns that
                // channel.
                selectedChannel = this.UpdateChannelSelector(selectedChannel);
                if (this.thresholdSharing)
                {
                    PlotThresholdsFromSharedData(selectedChannel);
                }

                // Monitor locks are re-entrant, so entering dataLock again on the same thread
                // succeeds at once, and each Exit balances its own Enter.
                lockTaken2 = false;
                try {
                    System.Threading.Monitor.Enter(this.logic.dataLock, ref lockTaken2);
                    PlotRawData(logic.Med64DataFifo, logic.SpikeDataFifo, selectedChannel);
                }
                finally {
                    if (lockTaken2) {
                        System.Threading.Monitor.Exit(this.logic.dataLock);
                    }
                }
            }
            finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this.logic.dataLock);
                }
            }
        }

        /// <summary>
        /// Joins every FIFO element's samples for one channel into a single series in plot 0. It
        /// picks ms or s for the x axis and fixes the x range to the chosen duration. It then
        /// places the thresholds, sizes the list of overlay plots to one per spike and draws the
        /// spikes.
        /// </summary>
        private void PlotRawData(ZenbeLor.Mobius.Logic.Med64DataFifo med64DataFifo, ZenbeLor.Mobius.Logic.SpikeDataFifo spikeDataFifo, int channel)
        {
            //nothing to display
            if (med64DataFifo == null || med64DataFifo.Length == 0) {
                // An empty FIFO returns without clearing, so the last drawn trace stays on screen.
                return;
            }
            // An inactive channel clears the graph's data so no stale trace from another channel
            // stays visible.
            if (!this.logic.settings.ActiveChannels_cpy[channel]) {
                this.Plot1ScatterGraph.ClearData();
                return;
            }

            // Counts samples from XValues, while the y copy below walks DataMatrix rows; this
            // relies on each element having one matrix row per x value.
            int capacity = 0;
            //get the total number of points over all fifo elements
            for (int i = 0; i < med64DataFifo.Length; i++) {
                capacity += med64DataFifo.GetElementAt(i).XValues.Length;
            }

            //copy x-values
            double[] xValues = new double[capacity + 1];
            int currIdx = 0;
            for (int i = 0; i < med64DataFifo.Length; i++) {
                double[] copyFrom = med64DataFifo.GetElementAt(i).XValues;
                for (int j = 0; j < copyFrom.Length; j++) {
                    xValues[currIdx] = copyFrom[j];
                    currIdx++;
                }
            }

            //copy y-values
            double[] yValues = new double[capacity + 1];
            currIdx = 0;
            for (int i = 0; i < med64DataFifo.Length; i++) {
                double[,] copyFrom = med64DataFifo.GetElementAt(i).DataMatrix;
                for (int j = 0; j < copyFrom.GetLength(0); j++) {
                    // DataMatrix holds samples by row and channels by column, so this reads one
                    // column at the zero-based channel.
                    yValues[currIdx] = copyFrom[j, channel];
                    currIdx++;
                }
            }

            //Add a last dot for nicer GUI
            int payloadLength = capacity;
            // Adds one extra point one sample step past the end, holding the last y value. For
            // example, x ending 9.90, 9.95 gives 10.00. This needs at least two samples.
            xValues[payloadLength] = 2 * xValues[payloadLength - 1] - xValues[payloadLength - 2];
            yValues[payloadLength] = yValues[payloadLength - 1];

            //crop graph if trace is longer than 1500 ms
            double xUpperBound = 0.0;
            double traceDuration;
            bool xScaleIsMs;  // true if xScale is in milliseconds, false if it's in seconds
            string xCaptionMsg;
            // The x values are in milliseconds here; a stored duration of -1 means the whole
            // trace.
            lock (this.logic.ssLock) {
                traceDuration = this.logic.settings.TraceDuration_ms;
            }

            if (traceDuration == -1) {
                // display entire trace
                xUpperBound = xValues[xValues.Length - 1];
            }
            else {
                // show only set duration;
                xUpperBound = xValues[0] + traceDuration;
            }

            // The limit is checked on the absolute upper bound, not on the span. A trace starting
            // at 0 with a 2000 ms duration switches to seconds, and so does a short window that
            // starts after 1500 ms.
            if (xUpperBound > 1500) {
                xScaleIsMs = false;
                xCaptionMsg = "Trace time (s)";
                // convert times from milliseconds to seconds for display
                for (int j = 0; j < xValues.Length; ++j) {
                    xValues[j] = xValues[j] / 1000.0;
                }
            }
            else {
                xScaleIsMs = true;
                xCaptionMsg = "Trace time (ms)";
            }

            // Show trace number
            if (med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep == -1) {
                                // BlockInfo counts traces and steps from zero; a StimulationStep
                                // of -1 marks a trace with no step, so only the trace number is
                                // shown.
                                this.Plot1ScatterGraph.Caption = string.Format("Trace {0}", med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1);
            }
            else {
                this.Plot1ScatterGraph.Caption = string.Format("Trace {0} -- Step{1}",  med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1, med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep + 1);
            }
            
            // plot the trace data
            this.scatterPlot1.PlotXY(xValues, yValues);
            // Plot 0 is reserved for the joined trace; plots 1 and up carry one spike each.
            this.Plot1ScatterGraph.Plots[0].LineColor = System.Drawing.Color.Green;
            this.Plot1ScatterGraph.Plots[0].ToolTipsEnabled = true;

            this.Plot1ScatterGraph.XAxes[0].Caption = xCaptionMsg;

            if (xValues != null && xValues.Length > 0) {
                // Set the x-range of the extracted spikes traces to the trace duration
                this.Plot1ScatterGraph.XAxes[0].Mode = NationalInstruments.UI.AxisMode.Fixed;
                double xMin = xValues[0];
                double xMax;
                // Rounds the upper bound up. In ms: xMin 0 and duration 1000 gives 1000. In s:
                // xMin 0.12 and duration 1000 ms gives ceil(11.2)/10 = 1.2. The whole-trace case
                // uses the extra last point.
                if (xScaleIsMs) {
                    // set upper bound to closest integer in milliseconds
                    if (traceDuration == -1) {
                        xMax = Math.Ceiling(xValues[xValues.Length - 1]);
                    }
                    else {
                        xMax = Math.Ceiling(xMin + traceDuration);
                    }
                }
                else {
                    // set upper bound to closest tenth in seconds
                    if (traceDuration == -1) {
                        xMax = Math.Ceiling(xValues[xValues.Length - 1] * 10) / 10;
                    }
                    else {
                        xMax = Math.Ceiling((xMin + traceDuration / 1000.0) * 10) / 10;
                    }
                }
                // Skips setting a range whose maximum does not exceed its minimum.
                if (xMin < xMax)
                    this.Plot1ScatterGraph.XAxes[0].Range = new NationalInstruments.UI.Range(xMin, xMax);
            }

            // If not sharing try to display thresholds for current channel. If
            // data for channel is not present in file or spike detection was not
            // performed on channel these will be set to zero.
            if (!this.thresholdSharing)
            {
                // In sharing mode the cursors were already placed from the shared store in
                // UpdateDisplay_OnGuiThread, before this method ran.
                this.PlotThresholdsFromSpikeData(spikeDataFifo, channel);
            }

            // Collects this channel's spikes from every non-null FIFO element in FIFO order; that
            // order decides which overlay plot each spike gets.
            ArrayList spikes = new ArrayList();
            if (spikeDataFifo != null && spikeDataFifo.Length != 0) {
                for (int i = 0; i < spikeDataFifo.Length; i++) {
                    ZenbeLor.Mobius.Logic.TypeSpikeData element = spikeDataFifo.GetElementAt(i);
                    if (element != null) {
                        ArrayList spikesInChannel = element.SpikesInAllChannels[channel];
                        for (int j = 0; j < spikesInChannel.Count; j++) {
                            spikes.Add((ZenbeLor.Mobius.Logic.Spike)spikesInChannel[j]);
                        }
                    }
                }
            }
            int currentlyPlottedSpikes = spikes.Count;
            int alreadyUsedPlots = Plot1ScatterGraph.Plots.Count;
            // One plot per spike plus plot 0 for the trace; for example 5 spikes need 6 plots.
            int neededPlots = currentlyPlottedSpikes + 1;

            // Adjust the number of plots on the raw data graph
            if (alreadyUsedPlots > neededPlots) {
                // Removes surplus plots from the end and disposes them, so plot 0 (the trace) is
                // not removed.
                for (int i = 0; i < (alreadyUsedPlots - neededPlots); i++) {
                    NationalInstruments.UI.ScatterPlot lastPlot = Plot1ScatterGraph.Plots[Plot1ScatterGraph.Plots.Count - 1];
                    Plot1ScatterGraph.Plots.Remove(lastPlot);
                    lastPlot.Dispose();
                }
            }
            else if (alreadyUsedPlots < neededPlots) {
                for (int i = 0; i < (neededPlots - alreadyUsedPlots); i++) {
                    NationalInstruments.UI.ScatterPlot newPlot = new NationalInstruments.UI.ScatterPlot();
                    // New overlay plots share the trace's axes, so spikes are scaled and zoomed
                    // together with it.
                    newPlot.XAxis = xAxis1; // hook the new plot up to the established horiz axes
                    newPlot.YAxis = yAxis1; // hook the new plot up to the established vert axes
                    Plot1ScatterGraph.Plots.Add(newPlot);
                }
            }

            if (spikes != null && spikes.Count > 0) {
                // Plot all the spikes on top of the raw data graph
                PlotSpikesOnRawData(xScaleIsMs, spikes, currentlyPlottedSpikes);
            }
        }
        /// <summary>
        /// Reads both thresholds from the first FIFO element only; with an empty FIFO both stay
        /// 0.0. A value of exactly 0.0 hides its cursor, which is also how a channel with no
        /// detection shows.
        /// </summary>
        private void PlotThresholdsFromSpikeData(ZenbeLor.Mobius.Logic.SpikeDataFifo spikeDataFifo, int channel)
        {
            ZenbeLor.Mobius.Logic.TypeSpikeData element = null;
            double negThreshold = 0.0;
            double posThreshold = 0.0;
            if (spikeDataFifo.Length > 0) {
                element = spikeDataFifo.GetElementAt(0);
                posThreshold = element.GetPosThreshold_mV(channel);
                negThreshold = element.GetNegThreshold_mV(channel);
            }
            this.Plot1ScatterGraph.Cursors[0].YPosition = posThreshold;
            this.Plot1ScatterGraph.Cursors[1].YPosition = negThreshold;
            this.Plot1ScatterGraph.Cursors[0].Visible = !(posThreshold == 0.0);
            this.Plot1ScatterGraph.Cursors[1].Visible = !(negThreshold == 0.0);
        }

        /// <summary>
        /// Draws spike i on plot i + 1, skipping unassigned spikes. It expects the caller to have
        /// sized the plot list to at least numSpikes + 1.
        /// </summary>
        private void PlotSpikesOnRawData(bool xScaleIsMs, System.Collections.ArrayList spikes, int numSpikes)
        {
            for (int i = 0; i < numSpikes; i++) {
                ZenbeLor.Mobius.Logic.Spike spike = (ZenbeLor.Mobius.Logic.Spike)spikes[i];
                // With N display colors, cluster -1 maps to color 0 and cluster k to color (k + 1)
                // mod N, so clusters past N - 1 reuse earlier colors.
                if (spike.Cluster != ZenbeLor.Mobius.Logic.Magic.Clusters.Unassigned) {
                    // Cluster is usually -1 for unclustered
                    // or 0..n-1 for clustered spikes;
                    // thus we need to bias the placement in the color array
                    this.Plot1ScatterGraph.Plots[i + 1].LineColor =
                        ZenbeLor.Mobius.Logic.Magic.Display.LineColors[(spike.Cluster + 1) %
                        ZenbeLor.Mobius.Logic.Magic.Display.LineColors.Length];
                    this.Plot1ScatterGraph.Plots[i + 1].LineStyle = NationalInstruments.UI.LineStyle.Solid;

                    double[] xValues = spike.Trace.XValues;
                    double[] yValues = spike.Trace.YValues;

                    double[] xFiltered, yFiltered;
                    // Waveforms go through MathAids.CropNans before plotting; a plot is drawn only
                    // when both returned arrays are non-null.
                    MathAids.CropNans(xValues, yValues, out xFiltered, out yFiltered);

                    // Adjust time units
                    if (!xScaleIsMs) {
                        for (int j = 0; j < xFiltered.Length; j++) {
                            xFiltered[j] /= 1000;
                        }
                    }

                    if (xFiltered != null && yFiltered != null)
                        this.Plot1ScatterGraph.Plots[i + 1].PlotXY(xFiltered, yFiltered);
                    this.Plot1ScatterGraph.Plots[i + 1].ToolTipsEnabled = true;
                }
            }
        }
        #endregion

        #region Extracted Spikes

        /// <summary>
        /// Overlays every spike waveform of one channel on the spikes graph. The x axis is rebuilt
        /// from sample index and sampling rate instead of each spike's own times. numSpikes tells
        /// PlotCentroids where the centroid plots start.
        /// </summary>
        private void PlotSpikes(ZenbeLor.Mobius.Logic.SpikeDataFifo spikeDataFifo, ZenbeLor.Mobius.Logic.TypeClusterMeans clusterMeans, int channel, double samplingFreq_Hz, out int numSpikes)
        {
            if (spikeDataFifo == null || spikeDataFifo.Length == 0) {
                numSpikes = 0;
                return;
            }
            // With cluster means present, spikes are drawn dotted in their cluster colors;
            // otherwise they are drawn solid lime.
            bool drawClustered = !(clusterMeans == null);
            if (double.IsNaN(samplingFreq_Hz)) {
                PDebug.Tag(this, "Sampling freq is NaN");
                numSpikes = 0;
                return;
            }

            // Create the list of spikes to plot
            System.Collections.ArrayList allSpikes = new ArrayList();
            for (int i = 0; i < spikeDataFifo.Length; i++) {
                ZenbeLor.Mobius.Logic.TypeSpikeData spikeData = spikeDataFifo.GetElementAt(i);
                if (spikeData != null) {
                    System.Collections.ArrayList spikesInChannel = spikeData.SpikesInAllChannels[channel];
                    for (int j = 0; j < spikesInChannel.Count; j++) {
                        allSpikes.Add((ZenbeLor.Mobius.Logic.Spike)spikesInChannel[j]);
                    }
                }
            }
            numSpikes = allSpikes.Count;

            // Determinenumber of spikes to plot
            int plottedSpikes = this.Plot2ScatterGraph.Plots.Count;
            // Only adds plots. With fewer spikes than plots, the extra plots are left as they are.
            if (plottedSpikes < numSpikes) {
                for (int i = 0; i < numSpikes - plottedSpikes; i++) {
                    NationalInstruments.UI.ScatterPlot newPlot = new NationalInstruments.UI.ScatterPlot();
                    newPlot.XAxis = xAxis2; // hook the new plot up to the established horiz axes
                    newPlot.YAxis = yAxis2; // hook the new plot up to the established vert axes
                    newPlot.ToolTipsEnabled = true;
                    this.Plot2ScatterGraph.Plots.Add(newPlot);
                }
            }

            if (numSpikes == 0) {
                // nothing else to do!
                return;
            }

            // Every spike is assumed to have as many samples as the first one.
            int xLength = ((ZenbeLor.Mobius.Logic.Spike)(allSpikes[0])).Trace.XValues.Length; // assume all spikes same length!
            double[] results = new double[xLength];
            // For example 25000 Hz gives 0.04 ms per sample, so 60 samples span 0 to 2.36 ms.
            double ms_per_sample = (1000 / samplingFreq_Hz);
            for (int i = 0; i < xLength; i++) {
                results[i] = i * ms_per_sample;
            }
            this.Plot2ScatterGraph.XAxes[0].Mode = AxisMode.Fixed;
            // A single-sample waveform gives a last x of 0, and a 0 to 0 range is not set.
            if (0 < results[xLength - 1]) // guard against adding degenerate range)
            {
                this.Plot2ScatterGraph.XAxes[0].Range = new NationalInstruments.UI.Range(0.0, results[xLength - 1]);
            }

            for (int i = 0; i < numSpikes; i++) {
                ZenbeLor.Mobius.Logic.Spike spike = (ZenbeLor.Mobius.Logic.Spike)allSpikes[i];
                if (spike.Cluster != ZenbeLor.Mobius.Logic.Magic.Clusters.Unassigned) {
                    if (!drawClustered) {
                        this.Plot2ScatterGraph.Plots[i].LineColor = System.Drawing.Color.Lime;
                        this.Plot2ScatterGraph.Plots[i].LineStyle = NationalInstruments.UI.LineStyle.Solid;
                    }
                    else {
                        // Cluster is usually -1 for unclustered
                        // or 0..n-1 for clustered spikes;
                        // thus we need to bias the placement in the color array
                        this.Plot2ScatterGraph.Plots[i].LineColor = ZenbeLor.Mobius.Logic.Magic.Display.LineColors[(spike.Cluster + 1) % ZenbeLor.Mobius.Logic.Magic.Display.LineColors.Length];
                        this.Plot2ScatterGraph.Plots[i].LineStyle = NationalInstruments.UI.LineStyle.Dot;
                    }
                    double[] xValues = results;
                    double[] yValues = spike.Trace.YValues;

                    double[] xFiltered, yFiltered;
                    MathAids.CropNans(xValues, yValues, out xFiltered, out yFiltered);
                    if (xFiltered != null && yFiltered != null)
                        this.Plot2ScatterGraph.Plots[i].PlotXY(xFiltered, yFiltered);
                }
            }
        }
        #endregion

        #region Cluster Centroids

        /// <summary>
        /// Appends one plot per cluster after the numSpikes spike plots and draws each centroid
        /// there. Discarded clusters are drawn lime, unclustered ones are colored by position, and
        /// the rest by cluster number.
        /// </summary>
        private void PlotCentroids(ZenbeLor.Mobius.Logic.TypeClusterMeans clusterMeans, int channel, double samplingFreq_Hz, int numSpikes)
        {
            // Cluster means will be a null pointer if no clustering has been done yet.
            if (this.logic.ClusterMeans == null) {
                return;
            }
            
            if (double.IsNaN(samplingFreq_Hz)) {
                PDebug.Tag(this, "Sampling freq is NaN");
                return;
            }
            if (clusterMeans == null) {
                return;
            }

            // Draw the cluster centroid results
            int numClusters = clusterMeans.NumClusters(channel);
            if (numClusters < 1) {
                return;
            }
            for (int i = 0; i < numClusters; i++) {
                NationalInstruments.UI.ScatterPlot newPlot = new NationalInstruments.UI.ScatterPlot();
                newPlot.XAxis = xAxis2; // hook the new plot up to the established horiz axes
                newPlot.YAxis = yAxis2; // hook the new plot up to the established vert axes
                newPlot.ToolTipsEnabled = true;
                this.Plot2ScatterGraph.Plots.Add(newPlot);
            }

            // all centroids share same shape, so we just find the length of the first
            double[] x = clusterMeans.GetCentroid(channel, 0);
            if (x == null) {
                return;
            }
            int numPts = x.Length;
            // results = x-axis values in ms for each sample
            double[] results = new double[numPts];
            double ms_per_sample = (1000 / samplingFreq_Hz);
            for (int i = 0; i < numPts; i++) {
                results[i] = i * ms_per_sample;
            }

            for (int i = 0; i < numClusters; i++) {
                double[] yValues = clusterMeans.GetCentroid(channel, i);

                // Centroid i goes right after the spike plots; for example with 12 spikes and 3
                // clusters, centroids use plots 12 to 14.
                int plotIndex = numSpikes + i;
                if (plotIndex < this.Plot2ScatterGraph.Plots.Count) {
                    // Select cluster color
                    int cluster = clusterMeans.ClusterMapping[channel][i];
                    if (cluster != ZenbeLor.Mobius.Logic.Magic.Clusters.Unassigned) {
                        System.Drawing.Color clusterColor;
                        if (cluster == ZenbeLor.Mobius.Logic.Magic.Clusters.Discard) {
                            clusterColor = System.Drawing.Color.Lime;
                        }
                        else if (cluster == ZenbeLor.Mobius.Logic.Magic.Clusters.Unclustered) {
                            clusterColor = ZenbeLor.Mobius.Logic.Magic.Display.LineColors[
                                (i+1) % ZenbeLor.Mobius.Logic.Magic.Display.LineColors.Length];
                        }
                        else {
                            // Unlike the other color lookups this one does not wrap, so cluster +
                            // 1 must be a valid index into LineColors.
                            clusterColor = ZenbeLor.Mobius.Logic.Magic.Display.LineColors[cluster + 1];
                        }

                        this.Plot2ScatterGraph.Plots[plotIndex].LineColor = clusterColor;
                        this.Plot2ScatterGraph.Plots[plotIndex].LineStyle = NationalInstruments.UI.LineStyle.Solid;

                        double[] xValues = results;

                        double[] xFiltered, yFiltered;
                        MathAids.CropNans(xValues, yValues, out xFiltered, out yFiltered);
                        if (xFiltered != null && yFiltered != null)
                            this.Plot2ScatterGraph.Plots[plotIndex].PlotXY(xFiltered, yFiltered);
                    }
                }
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Linear scan for the largest element; null or empty input gives NaN instead of throwing.
        /// </summary>
        private double MaxValue(double[] values)
        {
            if (values == null || values.Length == 0) {
                return double.NaN;
            }
            double maxValue = values[0];
            for (int i = 1; i < values.Length; ++i) {
                if (values[i] > maxValue) {
                    maxValue = values[i];
                }
            }
            return maxValue;
        }
        #endregion

        #region GUI Event Handlers

        /// <summary>
        /// Leave, selection change and Enter all route to ProcessNewChannel, which does nothing
        /// when the channel is unchanged, so calls on the same value are harmless.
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
            if (e.KeyCode == Keys.Return) {
                this.ProcessNewChannel();
            }
        }

        /// <summary>
        /// Parses the one-based selector text. Invalid text or a value outside 1 to 64 restores the
        /// stored channel. For a new value it stores value - 1, notifies listeners in sharing mode,
        /// redraws and fires settings-changed. For example "13" with a stored 11 sets the channel
        /// to 12.
        /// </summary>
        private void ProcessNewChannel()
        {
            int newChannel;
            bool validCast = int.TryParse(this.ChannelSelectionComboBox.Text, out newChannel);

            int oldChannel;
            bool lockTaken = false;
            try {
                System.Threading.Monitor.Enter(this.logic.ssLock, ref lockTaken);
                oldChannel = this.logic.settings.Channel;
            }
            finally {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(this.logic.ssLock);
                }
            }

            if (!validCast || newChannel < minChannel || newChannel > maxChannel) {
                // Set channel selector back to last valid value
                
                // do this only on the gui thread
                bool lockTaken2 = false;
                try {
                    System.Threading.Monitor.Enter(this.logic.ssLock, ref lockTaken2);
                    this.ChannelSelectionComboBox.Text = (oldChannel + 1).ToString();
                }
                finally {
                    if (lockTaken2) {
                        System.Threading.Monitor.Exit(this.logic.ssLock);
                    }
                }
            
                return;
            }

            // At this point the input is known to be valid; update if the value is new
            if (oldChannel != newChannel - 1) {
                // Update the channel
                lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this.logic.ssLock, ref lockTaken);
                    logic.settings.Channel = newChannel - 1;
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this.logic.ssLock);
                    }
                }
                lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this.logic.ssLock, ref lockTaken);
                    // update other graphs
                    if (this.thresholdSharing && this.ChannelChange != null)
                        ChannelChange(logic.settings.Channel);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this.logic.ssLock);
                    }
                }
                // Redraw first, then notify, so listeners see settings that already match the
                // display.
                this.UpdateDisplay();
                this.FireSettingsChanged();
            }
        }

        /// <summary>
        /// Rebuilds the selector from the active-channel flags of the newest FIFO element, as int
        /// items holding one-based numbers. If the selected channel is missing, it moves to the
        /// first listed channel. Returns the channel to display. For example, active channels 0, 2
        /// and 5 give items 1, 3 and 6, and a stored channel 3 becomes 0.
        /// </summary>
        private int UpdateChannelSelector(int channel)
        {
            if (logic.Med64DataFifo.Length != 0)
            {
                bool[] activeChannels = logic.Med64DataFifo.GetElementAt(0).BlockInfo.ActiveChannels_ref;
                // Contains compares boxed ints, so the string items from the designer never match
                // and the first pass with data rebuilds the list.
                lock (this.ChannelSelectionComboBox)
                {
                    // check if we need to update the selector
                    bool change = false;
                    for (int i = 0; i < activeChannels.Length; i++)
                    {
                        // A rebuild is needed if an inactive channel is listed or an active one is
                        // missing; the first mismatch ends the scan.
                        if (!activeChannels[i])
                        {
                            if (!this.ChannelSelectionComboBox.Items.Contains(i + 1))
                                continue;
                            else
                            {
                                change = true;
                                break;
                            }
                        }
                        // active channel
                        if (!ChannelSelectionComboBox.Items.Contains(i + 1))
                        {
                            change = true;
                            break;
                        }

                    }

                    if (change)
                    {
                        //clear selector
                        this.ChannelSelectionComboBox.Items.Clear();
                        for (int j = 0; j < activeChannels.Length; j++)
                        {
                            if (activeChannels[j])
                            {
                                this.ChannelSelectionComboBox.Items.Add(j + 1);
                            }
                        }
                    }
                    //select first channel if selected channel is not present
                    if (this.ChannelSelectionComboBox.Items.Count > 0 &&
                        !this.ChannelSelectionComboBox.Items.Contains(channel + 1))
                    {
                        lock (logic.ssLock)
                        {
                            // The settings are updated before SelectedIndex is set, so the
                            // resulting SelectedIndexChanged, through ProcessNewChannel, finds the
                            // channel unchanged and does not redraw again.
                            logic.settings.Channel = int.Parse(this.ChannelSelectionComboBox.Items[0].ToString()) - 1;
                            channel = logic.settings.Channel;
                        }
                        this.ChannelSelectionComboBox.SelectedIndex = 0;
                    }
                }
            }
            return channel;
        }

        /// <summary>
        /// Runs ProcessNewChannel so that text typed into the selector without Enter or leaving the
        /// control is applied.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
            // The user could have selected a channel, but not hit return.
            // Flush the modification and remove the focus from the combobox and flush the modification.
            ProcessNewChannel();
        }

        /// <summary>
        /// Index 0 stores -1 for the whole trace; any other item is read as seconds and stored in
        /// whole milliseconds, for example "2.5" gives 2500. Unparsable text leaves the settings as
        /// they were and skips the redraw.
        /// </summary>
        private void traceDurationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.traceDurationComboBox.SelectedIndex == 0) {
                lock (this.logic.ssLock) {
                    this.logic.settings.TraceDuration_ms = -1;
                }
            }
            else {
                double newDuration;
                bool validCast = double.TryParse(this.traceDurationComboBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out newDuration);
                if (!validCast) {
                    return;
                }
                lock (this.logic.ssLock) {
                    this.logic.settings.TraceDuration_ms = (int)(newDuration * 1000);
                }
            }
            UpdateDisplay();
            this.FireSettingsChanged();
        }

        /// <summary>
        /// Copies the spikes graph image to the clipboard; failures are only logged through PDebug,
        /// so the UI carries on.
        /// </summary>
        private void SpikesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try {
                this.Plot2ScatterGraph.ToClipboard();
            }
            catch (Exception ex) {
                PDebug.Tag(this, ex.Message);
            }
        }

        private void RawDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try {
                this.Plot1ScatterGraph.ToClipboard();
            }
            catch (Exception ex) {
                PDebug.Tag(this, ex.Message);
            }
        }

        /// <summary>
        /// Steps to the nearest active channel below (positive delta) or above (zero or negative
        /// delta). If no active channel exists in that direction, the channel stays the same. The
        /// result goes through the selector text and ProcessNewChannel, so the bounds check and
        /// notifications apply.
        /// </summary>
        private void Plot1ScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            // Mouse wheel up invokes negative delta events;
            // Mouse wheel down gives positive deltas
            int delta = e.Delta;

            bool[] activeChannels;
            int channel;
            lock (this.logic.ssLock) {
                activeChannels = this.logic.settings.ActiveChannels_cpy;
                channel = this.logic.settings.Channel;
            }

            if (activeChannels == null) {
                // no available array (yet), nothing to do
                return;
            }

            int lowerActiveChannel = channel;
            int higherActiveChannel = channel;
            for (int i = channel - 1; i >= 0; --i) {
                if (activeChannels[i]) {
                    lowerActiveChannel = i;
                    break;
                }
            }
            for (int i = channel + 1; i < activeChannels.Length; ++i) {
                if (activeChannels[i]) {
                    higherActiveChannel = i;
                    break;
                }
            }
            if (delta > 0) {
                // new selected channel = next decrease
                channel = lowerActiveChannel;
            }
            else {
                // new selected channel = next increase
                channel = higherActiveChannel;
            }
            this.ChannelSelectionComboBox.Text = (channel + 1).ToString();
            this.ProcessNewChannel();
        }

        /// <summary>
        /// Saves any range change on the trace graph's y axis into the settings so it comes back
        /// through SetSettings_OnGuiThread.
        /// </summary>
        private void Plot1ScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            NationalInstruments.UI.Range newRange = this.Plot1ScatterGraph.YAxes[0].Range;
            lock (this.logic.ssLock) {
                this.logic.settings.YAxisMinimum_mv = newRange.Minimum;
                this.logic.settings.YAxisMaximum_mv = newRange.Maximum;
            }
            this.FireSettingsChanged();
        }

        /// <summary>
        /// Autoscale for the trace graph from plot 0 only. The x range runs from the smallest to
        /// the largest x. The y range is symmetric about zero, widened to include the threshold
        /// cursors, then padded by alpha. For example, data from -1.2 to 0.8 with thresholds 1.5
        /// and -0.5 gives -1.26 to 1.575.
        /// </summary>
        private void Plot1ScatterGraph_DoubleClick(object sender, EventArgs e)
        {
            // Calculate new x-axis range
            double[] xValues = this.Plot1ScatterGraph.Plots[0].GetXData();
            double[] yValues = this.Plot1ScatterGraph.Plots[0].GetYData();

            if (xValues == null || yValues == null || xValues.Length == 0) {
                return;
            }
            // max and min x-value is first and last
            double xMin = xValues[0];
            double xMax = xValues[0];

            double lowestYValue = yValues[0];
            double highestYValue = yValues[0];
            // Index 0 seeds the extremes, so the loop stops at 1; x is indexed by the y length,
            // which assumes equal lengths.
            for (int i = (yValues.Length - 1); i > 0; i--) {
                if (xValues[i] < xMin) {
                    xMin = xValues[i];
                }
                else if (xValues[i] > xMax) {
                    xMax = xValues[i];
                }

                if (yValues[i] < lowestYValue) {
                    lowestYValue = yValues[i];
                }
                else if (yValues[i] > highestYValue) {
                    highestYValue = yValues[i];
                }
            }


            double newRangeXMin = xMin;
            double newRangeXMax = xMax;

            // Calculate new y-axis range
            highestYValue = Math.Max(Math.Abs(lowestYValue), Math.Abs(highestYValue));
            // Makes the range symmetric using the larger magnitude, so a trace from -1.2 to 0.8
            // becomes -1.2 to 1.2.
            lowestYValue = -highestYValue;
            // compare with thresholds of current trace
            // pos threshold
            double posThreshold = this.Plot1ScatterGraph.Cursors[0].YPosition;
            double negThreshold = this.Plot1ScatterGraph.Cursors[1].YPosition;
           
            // The cursors can only widen the range, so both thresholds stay visible after
            // autoscaling.
            if (posThreshold > highestYValue) {
                highestYValue = posThreshold;
            }

            // neg threshold
            if (negThreshold < lowestYValue) {
                lowestYValue = negThreshold;
            }
            // With the origin at zero this simply scales both bounds by 1 + alpha; a nonzero
            // origin would pad relative to that level.
            const double yOrigin = 0.0;
            double newRangeLowerY = yOrigin + (1 + alpha) * (lowestYValue - yOrigin);
            double newRangeUpperY = yOrigin + (1 + alpha) * (highestYValue - yOrigin);
            // Set the graph's new range
            NationalIntrumentsAids.SafeSetXRange(this.Plot1ScatterGraph, newRangeXMin, newRangeXMax);
            NationalIntrumentsAids.SafeSetYRange(this.Plot1ScatterGraph, newRangeLowerY, newRangeUpperY);

        }

        /// <summary>
        /// Same as the trace graph's handler, but stored in the separate spikes-graph range fields.
        /// </summary>
        private void Plot2ScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            NationalInstruments.UI.Range newRange = this.Plot2ScatterGraph.YAxes[0].Range;
            lock (this.logic.ssLock) {
                this.logic.settings.YAxisMinimumSpikes_mv = newRange.Minimum;
                this.logic.settings.YAxisMaximumSpikes_mv = newRange.Maximum;
            }
            this.FireSettingsChanged();
        }

        /// <summary>
        /// Autoscale for the spikes graph from plot 0's data only, symmetric about zero and padded
        /// by alpha, with no threshold cursors involved. Returns early when the graph has no plots.
        /// </summary>
        private void Plot2ScatterGraph_DoubleClick(object sender, EventArgs e)
        {
            if (this.Plot2ScatterGraph.Plots.Count == 0)
                return;

            // Calculate new x-axis range
            double[] xValues = this.Plot2ScatterGraph.Plots[0].GetXData();
            double[] yValues = this.Plot2ScatterGraph.Plots[0].GetYData();

            if (xValues == null || yValues == null || xValues.Length == 0) {
                return;
            }
            // max and min x-value is first and last
            double xMin = xValues[0];
            double xMax = xValues[0];

            double lowestYValue = yValues[0];
            double highestYValue = yValues[0];
            for (int i = (yValues.Length - 1); i > 0; i--) {
                if (xValues[i] < xMin) {
                    xMin = xValues[i];
                }
                else if (xValues[i] > xMax) {
                    xMax = xValues[i];
                }

                if (yValues[i] < lowestYValue) {
                    lowestYValue = yValues[i];
                }
                else if (yValues[i] > highestYValue) {
                    highestYValue = yValues[i];
                }
            }


            double newRangeXMin = xMin;
            double newRangeXMax = xMax;

            // Calculate new y-axis range
            highestYValue = Math.Max(Math.Abs(lowestYValue), Math.Abs(highestYValue));
            lowestYValue = -highestYValue;

            const double yOrigin = 0.0;
            double newRangeLowerY = yOrigin + (1 + alpha) * (lowestYValue - yOrigin);
            double newRangeUpperY = yOrigin + (1 + alpha) * (highestYValue - yOrigin);

           // Set the graph's new range

                NationalIntrumentsAids.SafeSetXRange(this.Plot2ScatterGraph, newRangeXMin, newRangeXMax);
                NationalIntrumentsAids.SafeSetYRange(this.Plot2ScatterGraph, newRangeLowerY, newRangeUpperY);
        }
        #endregion

        /// <summary>
        /// Both double-click handlers ignore sender and args, so they can be called directly with
        /// nulls.
        /// </summary>
        private void AutoScaleButton_Click(object sender, EventArgs e)
        {
            Plot1ScatterGraph_DoubleClick(null, null);
            Plot2ScatterGraph_DoubleClick(null, null);
        }
        public delegate void UpdateValue(int channel);
        /// <summary>
        /// Redraws so the cursors pick up thresholds that changed in the shared store, for example
        /// from another view.
        /// </summary>
        public void UpdateThresholdValue()
        {
            int newChannel;
            lock (this.logic.ssLock)
            {
                newChannel = this.logic.settings.Channel;

            }
            this.UpdateDisplay();
        }
        /// <summary>
        /// Reads both shared thresholds for the channel under ssLock and places the cursors; a
        /// value of exactly 0.0 hides its cursor.
        /// </summary>
        private void PlotThresholdsFromSharedData(int channel)
        {
            if (sharedThresholds == null)
                return;
            double negThreshold, posThreshold;
            lock (this.logic.ssLock)
            {
                posThreshold = this.sharedThresholds.GetPosThreshold_mV(channel);
                negThreshold = this.sharedThresholds.GetNegThreshold_mV(channel);

                this.Plot1ScatterGraph.Cursors[0].YPosition = posThreshold;
                this.Plot1ScatterGraph.Cursors[1].YPosition = negThreshold;
                this.Plot1ScatterGraph.Cursors[0].Visible = !(posThreshold == 0.0);
                this.Plot1ScatterGraph.Cursors[1].Visible = !(negThreshold == 0.0);
            }
          
        }

        /// <summary>
        /// Writes a dragged cursor's new value into the shared store for the current channel,
        /// telling the cursors apart by reference. A cursor left at exactly 0.0 is not stored.
        /// </summary>
        private void Plot1ScatterGraph_AfterMoveCursor(object sender, AfterMoveXYCursorEventArgs e)
        {
            if (this.Plot1ScatterGraph == null || this.Plot1ScatterGraph.Cursors[0] == null || this.Plot1ScatterGraph.Cursors[1] == null || sharedThresholds == null)
                return;
            // determine channel for displayed part of cursor
            int channel;
            lock (this.logic.ssLock)
            {
                channel = logic.settings.Channel;
            }
            if (e.Cursor == this.Plot1ScatterGraph.Cursors[0])  // pos threshold
            {
                double threshold = this.Plot1ScatterGraph.Cursors[0].YPosition;
                if (threshold != 0.0)
                    sharedThresholds.SetPosThreshold_mV(channel, threshold);
            }

            else if (e.Cursor == this.Plot1ScatterGraph.Cursors[1])
            {
                double threshold = this.Plot1ScatterGraph.Cursors[1].YPosition;
                if (threshold != 0.0)
                    sharedThresholds.SetNegThreshold_mV(channel, threshold);
            }
        }

        /// <summary>
        /// Changes the selector only if the one-based channel is listed. ToString comparison works
        /// whether the items are the designer's strings or the rebuilt ints.
        /// </summary>
        public void ChangeChannel(int channel)
        {
            string currentSelection = (channel + 1).ToString() ;
            for (int i = 0; i < ChannelSelectionComboBox.Items.Count; i++)
            {
                if (ChannelSelectionComboBox.Items[i].ToString() == currentSelection)
                    ChannelSelectionComboBox.Text = currentSelection;
            }
        }
        /// <summary>
        /// Applies to all channels the current thresholds of the channel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void applyToAllToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            double posThreshold = this.Plot1ScatterGraph.Cursors[0].YPosition;
            double negThreshold = this.Plot1ScatterGraph.Cursors[1].YPosition;
            // Copies the displayed cursor values to every channel in the shared store, including
            // 0.0 when a cursor is hidden.
            this.sharedThresholds.SetAllPosThresholds_mV(posThreshold);
            this.sharedThresholds.SetAllNegThresholds_mV(negThreshold);
        }

        /// <summary>
        /// Sets thresholds for all 64 channels to plus and minus SD × percentage/100. For example
        /// 300% with SD 0.02 mV gives ±0.06 mV. A channel whose SD comes back NaN keeps its current
        /// shared thresholds. All channels are written in one call for each polarity.
        /// </summary>
        private void rmsButton_Click(object sender, EventArgs e)
        {
            double percentage;
            lock (this.logic.ssLock)
            {
                // Uses the stored percentage, which ProcessRMSPercentageChange sets from the
                // combo, not the combo's current text.
                percentage = this.logic.settings.RMSPercentage / 100.0;
            }

            // do this only on the gui thread
            double[] posThreshold = new double[numChannels];
            double[] negThreshold = new double[numChannels];

            double SD = double.NaN;
            double mean = double.NaN;
            double rmsValue;
            for (int channel = 0; channel < numChannels; channel++)
            {
                this.logic.ComputeSD(channel, ref SD, ref mean);
                if (Double.IsNaN(SD))
                {
                    posThreshold[channel] = this.sharedThresholds.GetPosThreshold_mV(channel);
                    negThreshold[channel] = this.sharedThresholds.GetNegThreshold_mV(channel);
                }
                else
                {
                    rmsValue = SD * percentage;
                    posThreshold[channel] = rmsValue;
                    negThreshold[channel] = -rmsValue;
                }
            }

            this.sharedThresholds.SetAllPosThresholds_mV(posThreshold);
            this.sharedThresholds.SetAllNegThresholds_mV(negThreshold);
        }

        private void RMSComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ProcessRMSPercentageChange();
        }

        private void RMSComboBox_Leave(object sender, EventArgs e)
        {
            this.ProcessRMSPercentageChange();
        }

        private void RMSComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this.ProcessRMSPercentageChange();
            }
        }

        /// <summary>
        /// Accepts any integer of zero or more and stores it, then fires settings-changed even if
        /// the value is unchanged. Text that is not an integer, or a negative one, puts back the
        /// stored value.
        /// </summary>
        private void ProcessRMSPercentageChange()
        {
            int newRMS = 300;
            bool validCast = int.TryParse(this.RMSComboBox.Text, out newRMS);

            int oldRMS;
            lock (this.logic.ssLock)
            {
                oldRMS = this.logic.settings.RMSPercentage;
            }

            if (!validCast || newRMS < 0)
            {
                // Set combo box back to last valid value

                //do this only on the gui thread
                lock (this.logic.ssLock)
                {
                    this.RMSComboBox.Text = oldRMS.ToString();
                }

                return;
            }

            lock (this.logic.ssLock)
            {
                logic.settings.RMSPercentage = newRMS;
            }
            this.FireSettingsChanged();
        }

    }
}
