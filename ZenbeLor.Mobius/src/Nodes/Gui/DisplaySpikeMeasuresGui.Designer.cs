namespace ZenbeLor.Mobius.Nodes.Gui
{
    partial class DisplaySpikeMeasuresGui
    {
        private System.ComponentModel.IContainer components;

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
            this.Plot1ScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.RawDataContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.RawDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.posThreshCursor = new NationalInstruments.UI.XYCursor();
            this.scatterPlot1 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis1 = new NationalInstruments.UI.XAxis();
            this.yAxis1 = new NationalInstruments.UI.YAxis();
            this.negThreshCursor = new NationalInstruments.UI.XYCursor();
            this.panel2 = new System.Windows.Forms.Panel();
            this.Plot3ScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.SpikeFreqContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SpikeFreqCaptureImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scatterPlot3 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis3 = new NationalInstruments.UI.XAxis();
            this.yAxis3 = new NationalInstruments.UI.YAxis();
            this.ExtractedSpikesPanel = new System.Windows.Forms.Panel();
            this.Plot2ScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.ExtractedSpikesContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SpikesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scatterPlot2 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis2 = new NationalInstruments.UI.XAxis();
            this.yAxis2 = new NationalInstruments.UI.YAxis();
            this.ControlsPanel = new System.Windows.Forms.Panel();
            this.AutoScaleButton = new System.Windows.Forms.Button();
            this.contentPanel.SuspendLayout();
            this.ChartsPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.AcquiredDataPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot1ScatterGraph)).BeginInit();
            this.RawDataContextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.posThreshCursor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.negThreshCursor)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot3ScatterGraph)).BeginInit();
            this.SpikeFreqContextMenuStrip.SuspendLayout();
            this.ExtractedSpikesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot2ScatterGraph)).BeginInit();
            this.ExtractedSpikesContextMenuStrip.SuspendLayout();
            this.ControlsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.contentPanel.Controls.Add(this.ChartsPanel);
            this.contentPanel.Controls.Add(this.ControlsPanel);
            this.contentPanel.Size = new System.Drawing.Size(594, 219);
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
            this.ChannelSelectionComboBox.Location = new System.Drawing.Point(53, 3);
            this.ChannelSelectionComboBox.Name = "ChannelSelectionComboBox";
            this.ChannelSelectionComboBox.Size = new System.Drawing.Size(47, 21);
            this.ChannelSelectionComboBox.TabIndex = 12;
            this.ChannelSelectionComboBox.Text = "1";
            this.ChannelSelectionComboBox.SelectedIndexChanged += new System.EventHandler(this.ChannelSelectionComboBox_SelectedIndexChanged);
            this.ChannelSelectionComboBox.Leave += new System.EventHandler(this.ChannelSelectionComboBox_Leave);
            this.ChannelSelectionComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ChannelSelectionComboBox_KeyDown);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "Channel";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(113, 7);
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
            "2",
            "3",
            "4",
            "5",
            "6"});
            this.traceDurationComboBox.Location = new System.Drawing.Point(181, 3);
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
            this.ChartsPanel.Size = new System.Drawing.Size(594, 193);
            this.ChartsPanel.TabIndex = 16;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanel1.Controls.Add(this.AcquiredDataPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.ExtractedSpikesPanel, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 49.5703F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50.4297F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(592, 191);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // AcquiredDataPanel
            // 
            this.AcquiredDataPanel.Controls.Add(this.Plot1ScatterGraph);
            this.AcquiredDataPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AcquiredDataPanel.Location = new System.Drawing.Point(3, 3);
            this.AcquiredDataPanel.Name = "AcquiredDataPanel";
            this.AcquiredDataPanel.Size = new System.Drawing.Size(191, 88);
            this.AcquiredDataPanel.TabIndex = 17;
            // 
            // Plot1ScatterGraph
            // 
            this.Plot1ScatterGraph.Border = NationalInstruments.UI.Border.None;
            this.Plot1ScatterGraph.Caption = "Acquired Data";
            this.Plot1ScatterGraph.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.Plot1ScatterGraph.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.Plot1ScatterGraph.ContextMenuStrip = this.RawDataContextMenuStrip;
            this.Plot1ScatterGraph.Cursors.AddRange(new NationalInstruments.UI.XYCursor[] {
            this.posThreshCursor,
            this.negThreshCursor});
            this.Plot1ScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Plot1ScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.Plot1ScatterGraph.Margin = new System.Windows.Forms.Padding(0);
            this.Plot1ScatterGraph.Name = "Plot1ScatterGraph";
            this.Plot1ScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot1});
            this.Plot1ScatterGraph.Size = new System.Drawing.Size(191, 88);
            this.Plot1ScatterGraph.TabIndex = 9;
            this.Plot1ScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis1});
            this.Plot1ScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis1});
            this.Plot1ScatterGraph.YAxisRangeChanged += new NationalInstruments.UI.YAxisEventHandler(this.Plot1ScatterGraph_YAxisRangeChanged);
            this.Plot1ScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.Plot1ScatterGraph_PlotAreaMouseWheel);
            this.Plot1ScatterGraph.DoubleClick += new System.EventHandler(this.Plot1ScatterGraph_DoubleClick);
            // 
            // RawDataContextMenuStrip
            // 
            this.RawDataContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RawDataToolStripMenuItem});
            this.RawDataContextMenuStrip.Name = "RawDataContextMenuStrip";
            this.RawDataContextMenuStrip.Size = new System.Drawing.Size(158, 26);
            // 
            // RawDataToolStripMenuItem
            // 
            this.RawDataToolStripMenuItem.Name = "RawDataToolStripMenuItem";
            this.RawDataToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.RawDataToolStripMenuItem.Text = "Capture Image";
            this.RawDataToolStripMenuItem.Click += new System.EventHandler(this.RawDataToolStripMenuItem_Click);
            // 
            // posThreshCursor
            // 
            this.posThreshCursor.Color = System.Drawing.Color.GhostWhite;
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
            this.xAxis1.MajorDivisions.LabelFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "F3");
            // 
            // yAxis1
            // 
            this.yAxis1.Caption = "Potential (mV)";
            this.yAxis1.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis1.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis1.MajorDivisions.GridVisible = true;
            this.yAxis1.MajorDivisions.LabelFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "F3");
            // 
            // negThreshCursor
            // 
            this.negThreshCursor.Color = System.Drawing.Color.GhostWhite;
            this.negThreshCursor.HorizontalCrosshairLength = 1F;
            this.negThreshCursor.Plot = this.scatterPlot1;
            this.negThreshCursor.PointStyle = NationalInstruments.UI.PointStyle.None;
            this.negThreshCursor.SnapMode = NationalInstruments.UI.CursorSnapMode.Floating;
            this.negThreshCursor.VerticalCrosshairLength = 1F;
            this.negThreshCursor.VerticalCrosshairMode = NationalInstruments.UI.CursorCrosshairMode.None;
            this.negThreshCursor.YPosition = 0;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.Plot3ScatterGraph);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(3, 97);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(191, 91);
            this.panel2.TabIndex = 17;
            // 
            // Plot3ScatterGraph
            // 
            this.Plot3ScatterGraph.Border = NationalInstruments.UI.Border.None;
            this.Plot3ScatterGraph.Caption = "Spike Frequency";
            this.Plot3ScatterGraph.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.Plot3ScatterGraph.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.Plot3ScatterGraph.ContextMenuStrip = this.SpikeFreqContextMenuStrip;
            this.Plot3ScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Plot3ScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.Plot3ScatterGraph.Margin = new System.Windows.Forms.Padding(0);
            this.Plot3ScatterGraph.Name = "Plot3ScatterGraph";
            this.Plot3ScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot3});
            this.Plot3ScatterGraph.Size = new System.Drawing.Size(191, 91);
            this.Plot3ScatterGraph.TabIndex = 11;
            this.Plot3ScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis3});
            this.Plot3ScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis3});
            this.Plot3ScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.Plot1ScatterGraph_PlotAreaMouseWheel);
            this.Plot3ScatterGraph.CursorChanged += new System.EventHandler(this.Plot3ScatterGraph_CursorChanged);
            // 
            // SpikeFreqContextMenuStrip
            // 
            this.SpikeFreqContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SpikeFreqCaptureImageToolStripMenuItem});
            this.SpikeFreqContextMenuStrip.Name = "contextMenuStrip1";
            this.SpikeFreqContextMenuStrip.Size = new System.Drawing.Size(158, 26);
            // 
            // SpikeFreqCaptureImageToolStripMenuItem
            // 
            this.SpikeFreqCaptureImageToolStripMenuItem.Name = "SpikeFreqCaptureImageToolStripMenuItem";
            this.SpikeFreqCaptureImageToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.SpikeFreqCaptureImageToolStripMenuItem.Text = "Capture Image";
            this.SpikeFreqCaptureImageToolStripMenuItem.Click += new System.EventHandler(this.SpikeFreqCaptureImageToolStripMenuItem_Click);
            // 
            // scatterPlot3
            // 
            this.scatterPlot3.LineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.scatterPlot3.ToolTipsEnabled = true;
            this.scatterPlot3.XAxis = this.xAxis3;
            this.scatterPlot3.YAxis = this.yAxis3;
            // 
            // xAxis3
            // 
            this.xAxis3.Caption = "Experiment time (s)";
            this.xAxis3.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.xAxis3.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.xAxis3.MajorDivisions.GridVisible = true;
            // 
            // yAxis3
            // 
            this.yAxis3.Caption = "Spike frequency (Hz)";
            this.yAxis3.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis3.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis3.MajorDivisions.GridVisible = true;
            this.yAxis3.Mode = NationalInstruments.UI.AxisMode.Fixed;
            // 
            // ExtractedSpikesPanel
            // 
            this.ExtractedSpikesPanel.Controls.Add(this.Plot2ScatterGraph);
            this.ExtractedSpikesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ExtractedSpikesPanel.Location = new System.Drawing.Point(397, 3);
            this.ExtractedSpikesPanel.Name = "ExtractedSpikesPanel";
            this.ExtractedSpikesPanel.Size = new System.Drawing.Size(192, 88);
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
            this.Plot2ScatterGraph.Size = new System.Drawing.Size(192, 88);
            this.Plot2ScatterGraph.TabIndex = 10;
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
            this.ExtractedSpikesContextMenuStrip.Size = new System.Drawing.Size(158, 26);
            // 
            // SpikesToolStripMenuItem
            // 
            this.SpikesToolStripMenuItem.Name = "SpikesToolStripMenuItem";
            this.SpikesToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.SpikesToolStripMenuItem.Text = "Capture Image";
            this.SpikesToolStripMenuItem.Click += new System.EventHandler(this.SpikesToolStripMenuItem_Click);
            // 
            // scatterPlot2
            // 
            this.scatterPlot2.LineColor = System.Drawing.Color.Green;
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
            // ControlsPanel
            // 
            this.ControlsPanel.Controls.Add(this.AutoScaleButton);
            this.ControlsPanel.Controls.Add(this.traceDurationComboBox);
            this.ControlsPanel.Controls.Add(this.label1);
            this.ControlsPanel.Controls.Add(this.label2);
            this.ControlsPanel.Controls.Add(this.ChannelSelectionComboBox);
            this.ControlsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ControlsPanel.Location = new System.Drawing.Point(0, 193);
            this.ControlsPanel.Name = "ControlsPanel";
            this.ControlsPanel.Size = new System.Drawing.Size(594, 26);
            this.ControlsPanel.TabIndex = 2;
            // 
            // AutoScaleButton
            // 
            this.AutoScaleButton.Location = new System.Drawing.Point(254, 3);
            this.AutoScaleButton.Name = "AutoScaleButton";
            this.AutoScaleButton.Size = new System.Drawing.Size(75, 23);
            this.AutoScaleButton.TabIndex = 16;
            this.AutoScaleButton.Text = "Autoscale";
            this.AutoScaleButton.UseVisualStyleBackColor = true;
            this.AutoScaleButton.Click += new System.EventHandler(this.AutoScaleButton_Click);
            // 
            // DisplaySpikeMeasuresGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(594, 246);
            this.Name = "DisplaySpikeMeasuresGui";
            this.Size = new System.Drawing.Size(594, 246);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            this.ChartsPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.AcquiredDataPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Plot1ScatterGraph)).EndInit();
            this.RawDataContextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.posThreshCursor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.negThreshCursor)).EndInit();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Plot3ScatterGraph)).EndInit();
            this.SpikeFreqContextMenuStrip.ResumeLayout(false);
            this.ExtractedSpikesPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Plot2ScatterGraph)).EndInit();
            this.ExtractedSpikesContextMenuStrip.ResumeLayout(false);
            this.ControlsPanel.ResumeLayout(false);
            this.ControlsPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ComboBox ChannelSelectionComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox traceDurationComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel ChartsPanel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private NationalInstruments.UI.WindowsForms.ScatterGraph Plot3ScatterGraph;
        private NationalInstruments.UI.ScatterPlot scatterPlot3;
        private NationalInstruments.UI.XAxis xAxis3;
        private NationalInstruments.UI.YAxis yAxis3;
        private NationalInstruments.UI.WindowsForms.ScatterGraph Plot2ScatterGraph;
        private NationalInstruments.UI.ScatterPlot scatterPlot2;
        private NationalInstruments.UI.XAxis xAxis2;
        private NationalInstruments.UI.YAxis yAxis2;
        private NationalInstruments.UI.WindowsForms.ScatterGraph Plot1ScatterGraph;
        private NationalInstruments.UI.XYCursor posThreshCursor;
        private NationalInstruments.UI.ScatterPlot scatterPlot1;
        private NationalInstruments.UI.XAxis xAxis1;
        private NationalInstruments.UI.YAxis yAxis1;
        private NationalInstruments.UI.XYCursor negThreshCursor;
        private System.Windows.Forms.Panel AcquiredDataPanel;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel ExtractedSpikesPanel;
        private System.Windows.Forms.Panel ControlsPanel;
        private System.Windows.Forms.ContextMenuStrip SpikeFreqContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem SpikeFreqCaptureImageToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip ExtractedSpikesContextMenuStrip;
        private System.Windows.Forms.ContextMenuStrip RawDataContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem SpikesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem RawDataToolStripMenuItem;
        private System.Windows.Forms.Button AutoScaleButton;
    }
}
