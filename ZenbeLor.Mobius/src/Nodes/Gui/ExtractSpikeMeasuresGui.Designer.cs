namespace ZenbeLor.Mobius.Nodes.Gui
{
	public partial class ExtractSpikeMeasuresGui : BaseNodeGui
	{
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();

			RawDataContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.applyCursorsToAllChannellsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.applyCursorsToAllChannelsAndMeasuresToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.copyCursorsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteCursorsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.copyImageToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.copyImageToClipboardToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ExportContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.selectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.CursorsGridContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.ApplyToAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.MeasureGridContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.copyCursorsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.pasteCursorsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.MeasureChartContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.hideMeasureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteMeasureToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.copyDataToClipboardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.copyImageToClipboardToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.primaryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.shiftedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.ChannelSelectionComboBox = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.WhichToShowComboBox = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.ShiftComboBox = new System.Windows.Forms.ComboBox();
			this.YCursorsCheckBox = new System.Windows.Forms.CheckBox();
			this.EditEPMeasuresButton = new System.Windows.Forms.Button();
			this.ExportChannelCheckBox = new System.Windows.Forms.CheckBox();
			this.xCursorLabelsCheckBox = new System.Windows.Forms.CheckBox();
			this.ResetCursorsButton = new System.Windows.Forms.Button();
			this.MainSplitContainer = new System.Windows.Forms.SplitContainer();
			this.ChartsSplitContainer = new System.Windows.Forms.SplitContainer();
			this.AcquireChartPanel = new System.Windows.Forms.Panel();
			this.AcquiredScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
			this.Cursor1 = new NationalInstruments.UI.XYCursor();
			this.scatterPlot1 = new NationalInstruments.UI.ScatterPlot();
			this.xAxis1 = new NationalInstruments.UI.XAxis();
			this.yAxis1 = new NationalInstruments.UI.YAxis();
			this.Cursor2 = new NationalInstruments.UI.XYCursor();
			this.Cursor3 = new NationalInstruments.UI.XYCursor();
			this.ShiftCursor1 = new NationalInstruments.UI.XYCursor();
			this.ShiftCursor2 = new NationalInstruments.UI.XYCursor();
			this.ShiftCursor3 = new NationalInstruments.UI.XYCursor();
			this.YCursor1 = new NationalInstruments.UI.XYCursor();
			this.YCursor2 = new NationalInstruments.UI.XYCursor();
			this.MeasuresSplitContainer = new System.Windows.Forms.SplitContainer();
			this.MeasureHelpButton = new System.Windows.Forms.Button();
			this.AddButton = new System.Windows.Forms.Button();
			this.EPCursorGridView = new System.Windows.Forms.DataGridView();
			this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.EPMeasureGridView = new System.Windows.Forms.DataGridView();
			this.ColorColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.Channel = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.dataGridViewComboBoxColumn1 = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.ShowColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.LowerPanel = new System.Windows.Forms.Panel();
			this.TracesLabel = new System.Windows.Forms.Label();
			this.TracesComboBox = new System.Windows.Forms.ComboBox();
			this.AverageCheckBox = new System.Windows.Forms.CheckBox();
			this.SyncLabel = new System.Windows.Forms.Label();
			this.ThreshComboBox = new System.Windows.Forms.ComboBox();
			this.PercLabel = new System.Windows.Forms.Label();
			this.WinLabel = new System.Windows.Forms.Label();
			this.WinSizeComboBox = new System.Windows.Forms.ComboBox();
			this.MillisecLabel = new System.Windows.Forms.Label();
			this.CaptureButton = new System.Windows.Forms.Button();
			this.CaptureContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.ClearLastToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ClearAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ProbeLabel = new System.Windows.Forms.Label();
			this.ProbeComboBox = new System.Windows.Forms.ComboBox();
			this.scatterPlot2 = new NationalInstruments.UI.ScatterPlot();
			this.scatterPlot3 = new NationalInstruments.UI.ScatterPlot();
			this.scatterPlot4 = new NationalInstruments.UI.ScatterPlot();
			this.AutoScaleCheckBox = new System.Windows.Forms.CheckBox();
			this.HidePhaseCursorsCheckBox = new System.Windows.Forms.CheckBox();
			this.UpperPanel = new System.Windows.Forms.Panel();
			contentPanel.SuspendLayout();
			this.RawDataContextMenuStrip.SuspendLayout();
			this.ExportContextMenuStrip.SuspendLayout();
			this.CursorsGridContextMenuStrip.SuspendLayout();
			this.MeasureGridContextMenuStrip.SuspendLayout();
			this.MeasureChartContextMenuStrip.SuspendLayout();
			this.CaptureContextMenuStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.MainSplitContainer)).BeginInit();
			this.MainSplitContainer.Panel1.SuspendLayout();
			this.MainSplitContainer.Panel2.SuspendLayout();
			this.MainSplitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ChartsSplitContainer)).BeginInit();
			this.ChartsSplitContainer.Panel1.SuspendLayout();
			this.ChartsSplitContainer.Panel2.SuspendLayout();
			this.ChartsSplitContainer.SuspendLayout();
			this.AcquireChartPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.AcquiredScatterGraph)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.Cursor1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.Cursor2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.Cursor3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ShiftCursor1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ShiftCursor2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ShiftCursor3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.YCursor1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.YCursor2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.MeasuresSplitContainer)).BeginInit();
			this.MeasuresSplitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.EPCursorGridView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.EPMeasureGridView)).BeginInit();
			this.LowerPanel.SuspendLayout();
			this.UpperPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// contentPanel
			// 
			this.contentPanel.Controls.Add(this.UpperPanel);
			this.contentPanel.Controls.Add(this.LowerPanel);
			this.contentPanel.Size = new System.Drawing.Size(1250, 243);
			// 
			// RawDataContextMenuStrip
			// 
			this.RawDataContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.applyCursorsToAllChannellsToolStripMenuItem,
            this.applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem,
            this.applyCursorsToAllChannelsAndMeasuresToolStripMenuItem,
            this.toolStripSeparator3,
            this.copyCursorsToolStripMenuItem,
            this.pasteCursorsToolStripMenuItem,
            this.toolStripSeparator2,
            this.copyImageToClipboardToolStripMenuItem,
            this.copyImageToClipboardToolStripMenuItem1,
            this.toolStripSeparator5,
            this.helpToolStripMenuItem});
            this.RawDataContextMenuStrip.Name = "contextMenuStrip1";
            this.RawDataContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.RawDataContextMenuStrip.Size = new System.Drawing.Size(297, 198);
            // 
            // applyCursorsToAllChannellsToolStripMenuItem
            // 
            this.applyCursorsToAllChannellsToolStripMenuItem.Name = "applyCursorsToAllChannellsToolStripMenuItem";
            this.applyCursorsToAllChannellsToolStripMenuItem.Size = new System.Drawing.Size(296, 22);
            this.applyCursorsToAllChannellsToolStripMenuItem.Text = "Apply Cursors to All Channels";
            this.applyCursorsToAllChannellsToolStripMenuItem.Click += new System.EventHandler(this.ApplyCursorsToAllChannellsToolStripMenuItem_Click);
            // 
            // applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem
            // 
            this.applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem.Name = "applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem";
            this.applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem.Size = new System.Drawing.Size(296, 22);
            this.applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem.Text = "Apply Cursors to All Measures";
            this.applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem.Click += new System.EventHandler(this.applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem_Click);
            // 
            // applyCursorsToAllChannelsAndMeasuresToolStripMenuItem
            // 
            this.applyCursorsToAllChannelsAndMeasuresToolStripMenuItem.Name = "applyCursorsToAllChannelsAndMeasuresToolStripMenuItem";
            this.applyCursorsToAllChannelsAndMeasuresToolStripMenuItem.Size = new System.Drawing.Size(296, 22);
            this.applyCursorsToAllChannelsAndMeasuresToolStripMenuItem.Text = "Apply Cursors to All Channels and Measures";
            this.applyCursorsToAllChannelsAndMeasuresToolStripMenuItem.Click += new System.EventHandler(this.applyCursorsToAllChannelsAndMeasuresToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(293, 6);
            // 
            // copyCursorsToolStripMenuItem
            // 
            this.copyCursorsToolStripMenuItem.Name = "copyCursorsToolStripMenuItem";
            this.copyCursorsToolStripMenuItem.Size = new System.Drawing.Size(296, 22);
            this.copyCursorsToolStripMenuItem.Text = "Copy Cursors";
            this.copyCursorsToolStripMenuItem.Click += new System.EventHandler(this.CopyCursorsToolStripMenuItem_Click);
            // 
            // pasteCursorsToolStripMenuItem
            // 
            this.pasteCursorsToolStripMenuItem.Name = "pasteCursorsToolStripMenuItem";
            this.pasteCursorsToolStripMenuItem.Size = new System.Drawing.Size(296, 22);
            this.pasteCursorsToolStripMenuItem.Text = "Paste Cursors";
            this.pasteCursorsToolStripMenuItem.Click += new System.EventHandler(this.PasteCursorsSingleChannelToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(293, 6);
            // 
            // copyImageToClipboardToolStripMenuItem
            // 
            this.copyImageToClipboardToolStripMenuItem.Name = "copyImageToClipboardToolStripMenuItem";
            this.copyImageToClipboardToolStripMenuItem.Size = new System.Drawing.Size(296, 22);
            this.copyImageToClipboardToolStripMenuItem.Text = "Copy Data";
            this.copyImageToClipboardToolStripMenuItem.Click += new System.EventHandler(this.CopyAcquiredDataToClipboardToolStripMenuItem1_Click);
            // 
            // copyImageToClipboardToolStripMenuItem1
            // 
            this.copyImageToClipboardToolStripMenuItem1.Name = "copyImageToClipboardToolStripMenuItem1";
            this.copyImageToClipboardToolStripMenuItem1.Size = new System.Drawing.Size(296, 22);
            this.copyImageToClipboardToolStripMenuItem1.Text = "Capture Image";
            this.copyImageToClipboardToolStripMenuItem1.Click += new System.EventHandler(this.CopyAcquiredImageToClipboardToolStripMenuItem1_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(293, 6);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(296, 22);
            this.helpToolStripMenuItem.Text = "Zooming and Panning Help ...";
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
            // 
            // ExportContextMenuStrip
            // 
            this.ExportContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectToolStripMenuItem});
            this.ExportContextMenuStrip.Name = "ExportContextMenuStrip";
            this.ExportContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.ExportContextMenuStrip.Size = new System.Drawing.Size(130, 26);
            // 
            // selectToolStripMenuItem
            // 
            this.selectToolStripMenuItem.Name = "selectToolStripMenuItem";
            this.selectToolStripMenuItem.Size = new System.Drawing.Size(129, 22);
            this.selectToolStripMenuItem.Text = "Select ...";
            this.selectToolStripMenuItem.Click += new System.EventHandler(this.selectToolStripMenuItem_Click);
            // 
            // CursorsGridContextMenuStrip
            // 
            this.CursorsGridContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ApplyToAllToolStripMenuItem});
            this.CursorsGridContextMenuStrip.Name = "contextMenuStrip2";
            this.CursorsGridContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.CursorsGridContextMenuStrip.Size = new System.Drawing.Size(142, 26);
            // 
            // ApplyToAllToolStripMenuItem
            // 
            this.ApplyToAllToolStripMenuItem.Name = "ApplyToAllToolStripMenuItem";
            this.ApplyToAllToolStripMenuItem.Size = new System.Drawing.Size(141, 22);
            this.ApplyToAllToolStripMenuItem.Text = "Apply To All";
            this.ApplyToAllToolStripMenuItem.Click += new System.EventHandler(this.ApplyToAllToolStripMenuItem_Click);
            // 
            // MeasureGridContextMenuStrip
            // 
            this.MeasureGridContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addToolStripMenuItem,
            this.deleteRowToolStripMenuItem,
            this.toolStripSeparator4,
            this.copyCursorsToolStripMenuItem1,
            this.pasteCursorsToolStripMenuItem1});
            this.MeasureGridContextMenuStrip.Name = "contextMenuStrip1";
            this.MeasureGridContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.MeasureGridContextMenuStrip.Size = new System.Drawing.Size(153, 98);
            // 
            // addToolStripMenuItem
            // 
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            this.addToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.addToolStripMenuItem.Text = "Add";
            this.addToolStripMenuItem.Click += new System.EventHandler(this.addToolStripMenuItem_Click);
            // 
            // deleteRowToolStripMenuItem
            // 
            this.deleteRowToolStripMenuItem.Name = "deleteRowToolStripMenuItem";
            this.deleteRowToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.deleteRowToolStripMenuItem.Text = "Delete";
            this.deleteRowToolStripMenuItem.Click += new System.EventHandler(this.DeleteRowToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(149, 6);
            // 
            // copyCursorsToolStripMenuItem1
            // 
            this.copyCursorsToolStripMenuItem1.Name = "copyCursorsToolStripMenuItem1";
            this.copyCursorsToolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
            this.copyCursorsToolStripMenuItem1.Text = "Copy Cursors";
            this.copyCursorsToolStripMenuItem1.Click += new System.EventHandler(this.CopyCursorsToolStripMenuItem_Click);
            // 
            // pasteCursorsToolStripMenuItem1
            // 
            this.pasteCursorsToolStripMenuItem1.Name = "pasteCursorsToolStripMenuItem1";
            this.pasteCursorsToolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
            this.pasteCursorsToolStripMenuItem1.Text = "Paste Cursors";
            this.pasteCursorsToolStripMenuItem1.Click += new System.EventHandler(this.PasteCursorsAllChannelsToolStripMenuItem_Click);
            // 
            // MeasureChartContextMenuStrip
            // 
            this.MeasureChartContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.hideMeasureToolStripMenuItem,
            this.deleteMeasureToolStripMenuItem,
            this.toolStripSeparator1,
            this.copyDataToClipboardToolStripMenuItem,
            this.copyImageToClipboardToolStripMenuItem2});
            this.MeasureChartContextMenuStrip.Name = "MeasureChartContextMenuStrip";
            this.MeasureChartContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.MeasureChartContextMenuStrip.Size = new System.Drawing.Size(158, 98);
            // 
            // hideMeasureToolStripMenuItem
            // 
            this.hideMeasureToolStripMenuItem.Name = "hideMeasureToolStripMenuItem";
            this.hideMeasureToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.hideMeasureToolStripMenuItem.Text = "Hide";
            this.hideMeasureToolStripMenuItem.Visible = false;
            this.hideMeasureToolStripMenuItem.Click += new System.EventHandler(this.HideMeasureToolStripMenuItem_Click);
            // 
            // deleteMeasureToolStripMenuItem
            // 
            this.deleteMeasureToolStripMenuItem.Name = "deleteMeasureToolStripMenuItem";
            this.deleteMeasureToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.deleteMeasureToolStripMenuItem.Text = "Delete";
            this.deleteMeasureToolStripMenuItem.Click += new System.EventHandler(this.DeleteMeasureToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(154, 6);
            // 
            // copyDataToClipboardToolStripMenuItem
            // 
            this.copyDataToClipboardToolStripMenuItem.Name = "copyDataToClipboardToolStripMenuItem";
            this.copyDataToClipboardToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.copyDataToClipboardToolStripMenuItem.Text = "Copy Data";
            this.copyDataToClipboardToolStripMenuItem.Click += new System.EventHandler(this.CopyAmplitudeDataToClipboardToolStripMenuItem_Click);
            // 
            // copyImageToClipboardToolStripMenuItem2
            // 
            this.copyImageToClipboardToolStripMenuItem2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.primaryToolStripMenuItem,
            this.shiftedToolStripMenuItem});
            this.copyImageToClipboardToolStripMenuItem2.Name = "copyImageToClipboardToolStripMenuItem2";
            this.copyImageToClipboardToolStripMenuItem2.Size = new System.Drawing.Size(157, 22);
            this.copyImageToClipboardToolStripMenuItem2.Text = "Capture Image";
            // 
            // primaryToolStripMenuItem
            // 
            this.primaryToolStripMenuItem.Name = "primaryToolStripMenuItem";
            this.primaryToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
            this.primaryToolStripMenuItem.Text = "Primary";
            this.primaryToolStripMenuItem.Click += new System.EventHandler(this.CopyAmpltudeImageToClipboardToolStripMenuItem_Click);
            // 
            // shiftedToolStripMenuItem
            // 
            this.shiftedToolStripMenuItem.Name = "shiftedToolStripMenuItem";
            this.shiftedToolStripMenuItem.Size = new System.Drawing.Size(115, 22);
            this.shiftedToolStripMenuItem.Text = "Shifted";
            this.shiftedToolStripMenuItem.Click += new System.EventHandler(this.shiftedToolStripMenuItem_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 42;
            this.label1.Text = "Channel";
            // 
            // ChannelSelectionComboBox
            // 
            this.ChannelSelectionComboBox.ContextMenuStrip = this.ExportContextMenuStrip;
            this.ChannelSelectionComboBox.FormattingEnabled = true;
            this.ChannelSelectionComboBox.Location = new System.Drawing.Point(52, 6);
            this.ChannelSelectionComboBox.Name = "ChannelSelectionComboBox";
            this.ChannelSelectionComboBox.Size = new System.Drawing.Size(40, 21);
            this.ChannelSelectionComboBox.TabIndex = 41;
            this.ChannelSelectionComboBox.Text = "1";
            this.ChannelSelectionComboBox.SelectedIndexChanged += new System.EventHandler(this.ChannelSelectionComboBox_SelectedIndexChanged);
            this.ChannelSelectionComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ChannelSelectionComboBox_KeyDown);
            this.ChannelSelectionComboBox.Leave += new System.EventHandler(this.ChannelSelectionComboBox_Leave);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(100, 10);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(54, 13);
            this.label3.TabIndex = 43;
            this.label3.Text = "Step Filter";
            // 
            // WhichToShowComboBox
            // 
            this.WhichToShowComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.WhichToShowComboBox.FormattingEnabled = true;
            this.WhichToShowComboBox.Items.AddRange(new object[] {
            "Step 1",
            "Step 2",
            "Step 3",
            "Step 4",
            "Step 5",
            "Step 6",
            "Step 7",
            "Step 8",
            "All"});
            this.WhichToShowComboBox.Location = new System.Drawing.Point(162, 6);
            this.WhichToShowComboBox.Name = "WhichToShowComboBox";
            this.WhichToShowComboBox.Size = new System.Drawing.Size(69, 21);
            this.WhichToShowComboBox.TabIndex = 45;
            this.WhichToShowComboBox.Tag = "All traces";
            this.WhichToShowComboBox.SelectedIndexChanged += new System.EventHandler(this.WhichToShowComboBox_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(238, 10);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(50, 13);
            this.label5.TabIndex = 49;
            this.label5.Text = "Shift (ms)";
            // 
            // ShiftComboBox
            // 
            this.ShiftComboBox.Items.AddRange(new object[] {
            "0",
            "10",
            "20",
            "30",
            "40",
            "50",
            "60",
            "70",
            "80",
            "90",
            "100",
            "200"});
            this.ShiftComboBox.Location = new System.Drawing.Point(295, 6);
            this.ShiftComboBox.Name = "ShiftComboBox";
            this.ShiftComboBox.Size = new System.Drawing.Size(52, 21);
            this.ShiftComboBox.TabIndex = 50;
            this.ShiftComboBox.Tag = "All traces";
            this.ShiftComboBox.SelectedIndexChanged += new System.EventHandler(this.ShiftComboBox_SelectedIndexChanged);
            this.ShiftComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ShiftComboBox_KeyDown);
            this.ShiftComboBox.Leave += new System.EventHandler(this.ShiftComboBox_Leave);
            // 
            // YCursorsCheckBox
            // 
            this.YCursorsCheckBox.AutoSize = true;
            this.YCursorsCheckBox.Location = new System.Drawing.Point(428, 9);
            this.YCursorsCheckBox.Name = "YCursorsCheckBox";
            this.YCursorsCheckBox.Size = new System.Drawing.Size(78, 17);
            this.YCursorsCheckBox.TabIndex = 51;
            this.YCursorsCheckBox.Text = "XY-Cursors";
            this.YCursorsCheckBox.UseVisualStyleBackColor = true;
            this.YCursorsCheckBox.Visible = false;
            this.YCursorsCheckBox.CheckedChanged += new System.EventHandler(this.YCursorsCheckBox_CheckedChanged);
            // 
            // EditEPMeasuresButton
            // 
            this.EditEPMeasuresButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.EditEPMeasuresButton.Location = new System.Drawing.Point(1160, 5);
            this.EditEPMeasuresButton.Name = "EditEPMeasuresButton";
            this.EditEPMeasuresButton.Size = new System.Drawing.Size(87, 23);
            this.EditEPMeasuresButton.TabIndex = 48;
            this.EditEPMeasuresButton.Text = "Hide Measures";
            this.EditEPMeasuresButton.UseVisualStyleBackColor = true;
            this.EditEPMeasuresButton.Click += new System.EventHandler(this.EditEPMeasuresButton_Click);
            // 
            // ExportChannelCheckBox
            // 
            this.ExportChannelCheckBox.AutoSize = true;
            this.ExportChannelCheckBox.Checked = true;
            this.ExportChannelCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ExportChannelCheckBox.ContextMenuStrip = this.ExportContextMenuStrip;
            this.ExportChannelCheckBox.Location = new System.Drawing.Point(106, 9);
            this.ExportChannelCheckBox.Name = "ExportChannelCheckBox";
            this.ExportChannelCheckBox.Size = new System.Drawing.Size(33, 17);
            this.ExportChannelCheckBox.TabIndex = 52;
            this.ExportChannelCheckBox.Text = "E";
            this.ExportChannelCheckBox.UseVisualStyleBackColor = true;
            this.ExportChannelCheckBox.Visible = false;
            this.ExportChannelCheckBox.CheckedChanged += new System.EventHandler(this.ExportChannelCheckBox_CheckedChanged);
            // 
            // xCursorLabelsCheckBox
            // 
            this.xCursorLabelsCheckBox.AutoSize = true;
            this.xCursorLabelsCheckBox.Checked = true;
            this.xCursorLabelsCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.xCursorLabelsCheckBox.Location = new System.Drawing.Point(356, 9);
            this.xCursorLabelsCheckBox.Name = "xCursorLabelsCheckBox";
            this.xCursorLabelsCheckBox.Size = new System.Drawing.Size(63, 17);
            this.xCursorLabelsCheckBox.TabIndex = 53;
            this.xCursorLabelsCheckBox.Text = "X-labels";
            this.xCursorLabelsCheckBox.UseVisualStyleBackColor = true;
            this.xCursorLabelsCheckBox.CheckedChanged += new System.EventHandler(this.XCursorLabelsCheckBox_CheckedChanged);
            // 
            // ResetCursorsButton
            // 
            this.ResetCursorsButton.Location = new System.Drawing.Point(423, 5);
            this.ResetCursorsButton.Name = "ResetCursorsButton";
            this.ResetCursorsButton.Size = new System.Drawing.Size(81, 23);
            this.ResetCursorsButton.TabIndex = 54;
            this.ResetCursorsButton.Text = "Reset Cursors";
            this.ResetCursorsButton.UseVisualStyleBackColor = true;
            this.ResetCursorsButton.Click += new System.EventHandler(this.ResetCursorsButton_Click);
            // 
            // MainSplitContainer
            // 
            this.MainSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.MainSplitContainer.Name = "MainSplitContainer";
            // 
            // MainSplitContainer.Panel1
            // 
            this.MainSplitContainer.Panel1.Controls.Add(this.ChartsSplitContainer);
            // 
            // MainSplitContainer.Panel2
            // 
            this.MainSplitContainer.Panel2.Controls.Add(this.MeasureHelpButton);
            this.MainSplitContainer.Panel2.Controls.Add(this.AddButton);
            this.MainSplitContainer.Panel2.Controls.Add(this.EPCursorGridView);
            this.MainSplitContainer.Panel2.Controls.Add(this.EPMeasureGridView);
            this.MainSplitContainer.Size = new System.Drawing.Size(1250, 213);
            this.MainSplitContainer.SplitterDistance = 927;
            this.MainSplitContainer.TabIndex = 25;
            this.MainSplitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.Charts_Resize);
            // 
            // ChartsSplitContainer
            // 
            this.ChartsSplitContainer.BackColor = System.Drawing.SystemColors.Control;
            this.ChartsSplitContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ChartsSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ChartsSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.ChartsSplitContainer.Name = "ChartsSplitContainer";
            // 
            // ChartsSplitContainer.Panel1
            // 
            this.ChartsSplitContainer.Panel1.Controls.Add(this.AcquireChartPanel);
            this.ChartsSplitContainer.Panel1MinSize = 1;
            // 
            // ChartsSplitContainer.Panel2
            // 
            this.ChartsSplitContainer.Panel2.Controls.Add(this.MeasuresSplitContainer);
            this.ChartsSplitContainer.Panel2MinSize = 1;
            this.ChartsSplitContainer.Size = new System.Drawing.Size(927, 213);
            this.ChartsSplitContainer.SplitterDistance = 267;
            this.ChartsSplitContainer.TabIndex = 0;
            this.ChartsSplitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.Charts_Resize);
            this.ChartsSplitContainer.Resize += new System.EventHandler(this.Charts_Resize);
            // 
            // AcquireChartPanel
            // 
            this.AcquireChartPanel.Controls.Add(this.AcquiredScatterGraph);
            this.AcquireChartPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AcquireChartPanel.Location = new System.Drawing.Point(0, 0);
            this.AcquireChartPanel.Name = "AcquireChartPanel";
            this.AcquireChartPanel.Size = new System.Drawing.Size(265, 211);
            this.AcquireChartPanel.TabIndex = 33;
            // 
            // AcquiredScatterGraph
            // 
            this.AcquiredScatterGraph.Border = NationalInstruments.UI.Border.None;
            this.AcquiredScatterGraph.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.AcquiredScatterGraph.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.AcquiredScatterGraph.ContextMenuStrip = this.RawDataContextMenuStrip;
            this.AcquiredScatterGraph.Cursors.AddRange(new NationalInstruments.UI.XYCursor[] {
            this.Cursor1,
            this.Cursor2,
            this.Cursor3,
            this.ShiftCursor1,
            this.ShiftCursor2,
            this.ShiftCursor3,
            this.YCursor1,
            this.YCursor2});
            this.AcquiredScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AcquiredScatterGraph.InteractionMode = (((((((NationalInstruments.UI.GraphInteractionModes.ZoomX | NationalInstruments.UI.GraphInteractionModes.ZoomY) 
            | NationalInstruments.UI.GraphInteractionModes.ZoomAroundPoint) 
            | NationalInstruments.UI.GraphInteractionModes.PanX) 
            | NationalInstruments.UI.GraphInteractionModes.PanY) 
            | NationalInstruments.UI.GraphInteractionModes.DragCursor) 
            | NationalInstruments.UI.GraphInteractionModes.DragAnnotationCaption) 
            | NationalInstruments.UI.GraphInteractionModes.EditRange);
            this.AcquiredScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.AcquiredScatterGraph.Margin = new System.Windows.Forms.Padding(0);
            this.AcquiredScatterGraph.Name = "AcquiredScatterGraph";
            this.AcquiredScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot1,
            this.scatterPlot2,
            this.scatterPlot3,
            this.scatterPlot4});
            this.AcquiredScatterGraph.Size = new System.Drawing.Size(265, 211);
            this.AcquiredScatterGraph.TabIndex = 25;
            this.AcquiredScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis1});
            this.AcquiredScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis1});
            this.AcquiredScatterGraph.XAxisRangeChanged += new NationalInstruments.UI.XAxisEventHandler(this.AcquiredScatterGraph_XAxisRangeChanged);
            this.AcquiredScatterGraph.YAxisRangeChanged += new NationalInstruments.UI.YAxisEventHandler(this.AcquiredScatterGraph_YAxisRangeChanged);
            this.AcquiredScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.AcquiredScatterGraph_PlotAreaMouseWheel);
            this.AcquiredScatterGraph.CursorChanged += new System.EventHandler(this.AcquiredScatterGraph_CursorChanged);
            this.AcquiredScatterGraph.DoubleClick += new System.EventHandler(this.AutoScaleButton_Click);
            // 
            // Cursor1
            // 
            this.Cursor1.Color = System.Drawing.Color.LightGray;
            this.Cursor1.HorizontalCrosshairLength = 1F;
            this.Cursor1.HorizontalCrosshairMode = NationalInstruments.UI.CursorCrosshairMode.AllPlots;
            this.Cursor1.LabelAlignment = NationalInstruments.UI.PointAlignment.TopLeft;
            this.Cursor1.LabelDisplay = NationalInstruments.UI.XYCursorLabelDisplay.Always;
            this.Cursor1.LabelVisible = true;
            this.Cursor1.LabelXFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "0.##");
            this.Cursor1.Plot = this.scatterPlot1;
            this.Cursor1.PointStyle = NationalInstruments.UI.PointStyle.None;
            this.Cursor1.SnapMode = NationalInstruments.UI.CursorSnapMode.NearestPoint;
            this.Cursor1.VerticalCrosshairLength = 1F;
            this.Cursor1.XPosition = 20D;
            this.Cursor1.YPosition = 0D;
            // 
            // scatterPlot1
            // 
            this.scatterPlot1.LineColor = System.Drawing.Color.Green;
            this.scatterPlot1.LineColorPrecedence = NationalInstruments.UI.ColorPrecedence.UserDefinedColor;
            this.scatterPlot1.ToolTipsEnabled = true;
            this.scatterPlot1.XAxis = this.xAxis1;
            this.scatterPlot1.YAxis = this.yAxis1;
            // 
            // xAxis1
            // 
            this.xAxis1.Caption = "Trace time (ms)";
            this.xAxis1.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.xAxis1.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.xAxis1.MajorDivisions.GridVisible = true;
            this.xAxis1.Range = new NationalInstruments.UI.Range(0, 250D);
            // 
            // yAxis1
            // 
            this.yAxis1.Caption = "Potential (uV)";
            this.yAxis1.EditRangeNumericFormatMode = NationalInstruments.UI.NumericFormatMode.CreateGenericMode("0.###");
            this.yAxis1.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis1.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis1.MajorDivisions.GridVisible = true;
            // 
            // Cursor2
            // 
            this.Cursor2.Color = System.Drawing.Color.LightGray;
            this.Cursor2.HorizontalCrosshairLength = 1F;
            this.Cursor2.HorizontalCrosshairMode = NationalInstruments.UI.CursorCrosshairMode.AllPlots;
            this.Cursor2.LabelAlignment = NationalInstruments.UI.PointAlignment.TopLeft;
            this.Cursor2.LabelDisplay = NationalInstruments.UI.XYCursorLabelDisplay.Always;
            this.Cursor2.LabelVisible = true;
            this.Cursor2.LabelXFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "0.##");
            this.Cursor2.Plot = this.scatterPlot1;
            this.Cursor2.PointStyle = NationalInstruments.UI.PointStyle.None;
            this.Cursor2.SnapMode = NationalInstruments.UI.CursorSnapMode.NearestPoint;
            this.Cursor2.VerticalCrosshairLength = 1F;
            this.Cursor2.XPosition = 30D;
            this.Cursor2.YPosition = 0D;
            // 
            // Cursor3
            // 
            this.Cursor3.Color = System.Drawing.Color.LightGray;
            this.Cursor3.HorizontalCrosshairLength = 1F;
            this.Cursor3.HorizontalCrosshairMode = NationalInstruments.UI.CursorCrosshairMode.AllPlots;
            this.Cursor3.LabelAlignment = NationalInstruments.UI.PointAlignment.TopLeft;
            this.Cursor3.LabelDisplay = NationalInstruments.UI.XYCursorLabelDisplay.Always;
            this.Cursor3.LabelVisible = true;
            this.Cursor3.LabelXFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "0.##");
            this.Cursor3.Plot = this.scatterPlot1;
            this.Cursor3.PointStyle = NationalInstruments.UI.PointStyle.None;
            this.Cursor3.SnapMode = NationalInstruments.UI.CursorSnapMode.NearestPoint;
            this.Cursor3.VerticalCrosshairLength = 1F;
            this.Cursor3.XPosition = 40D;
            this.Cursor3.YPosition = 0D;
            // 
            // ShiftCursor1
            // 
            this.ShiftCursor1.Color = System.Drawing.Color.LightGray;
            this.ShiftCursor1.HorizontalCrosshairLength = 1F;
            this.ShiftCursor1.HorizontalCrosshairMode = NationalInstruments.UI.CursorCrosshairMode.AllPlots;
            this.ShiftCursor1.LabelAlignment = NationalInstruments.UI.PointAlignment.TopRight;
            this.ShiftCursor1.LabelDisplay = NationalInstruments.UI.XYCursorLabelDisplay.Always;
            this.ShiftCursor1.LabelVisible = true;
            this.ShiftCursor1.LabelXFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "0.##");
            this.ShiftCursor1.LineStyle = NationalInstruments.UI.LineStyle.Dash;
            this.ShiftCursor1.Plot = this.scatterPlot1;
            this.ShiftCursor1.PointStyle = NationalInstruments.UI.PointStyle.None;
            this.ShiftCursor1.SnapMode = NationalInstruments.UI.CursorSnapMode.NearestPoint;
            this.ShiftCursor1.VerticalCrosshairLength = 1F;
            this.ShiftCursor1.Visible = false;
            this.ShiftCursor1.XPosition = 50D;
            // 
            // ShiftCursor2
            // 
            this.ShiftCursor2.Color = System.Drawing.Color.LightGray;
            this.ShiftCursor2.HorizontalCrosshairLength = 1F;
            this.ShiftCursor2.HorizontalCrosshairMode = NationalInstruments.UI.CursorCrosshairMode.AllPlots;
            this.ShiftCursor2.LabelAlignment = NationalInstruments.UI.PointAlignment.TopRight;
            this.ShiftCursor2.LabelDisplay = NationalInstruments.UI.XYCursorLabelDisplay.Always;
            this.ShiftCursor2.LabelVisible = true;
            this.ShiftCursor2.LabelXFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "0.##");
            this.ShiftCursor2.LineStyle = NationalInstruments.UI.LineStyle.Dash;
            this.ShiftCursor2.Plot = this.scatterPlot1;
            this.ShiftCursor2.PointStyle = NationalInstruments.UI.PointStyle.None;
            this.ShiftCursor2.SnapMode = NationalInstruments.UI.CursorSnapMode.NearestPoint;
            this.ShiftCursor2.VerticalCrosshairLength = 1F;
            this.ShiftCursor2.Visible = false;
            this.ShiftCursor2.XPosition = 60D;
            // 
            // ShiftCursor3
            // 
            this.ShiftCursor3.Color = System.Drawing.Color.LightGray;
            this.ShiftCursor3.HorizontalCrosshairLength = 1F;
            this.ShiftCursor3.HorizontalCrosshairMode = NationalInstruments.UI.CursorCrosshairMode.AllPlots;
            this.ShiftCursor3.LabelAlignment = NationalInstruments.UI.PointAlignment.TopRight;
            this.ShiftCursor3.LabelDisplay = NationalInstruments.UI.XYCursorLabelDisplay.Always;
            this.ShiftCursor3.LabelVisible = true;
            this.ShiftCursor3.LabelXFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "0.##");
            this.ShiftCursor3.LineStyle = NationalInstruments.UI.LineStyle.Dash;
            this.ShiftCursor3.Plot = this.scatterPlot1;
            this.ShiftCursor3.PointStyle = NationalInstruments.UI.PointStyle.None;
            this.ShiftCursor3.SnapMode = NationalInstruments.UI.CursorSnapMode.NearestPoint;
            this.ShiftCursor3.VerticalCrosshairLength = 1F;
            this.ShiftCursor3.Visible = false;
            this.ShiftCursor3.XPosition = 70D;
            // 
            // YCursor1
            // 
            this.YCursor1.Color = System.Drawing.SystemColors.HighlightText;
            this.YCursor1.HorizontalCrosshairLength = 1F;
            this.YCursor1.LabelBackColor = System.Drawing.Color.Black;
            this.YCursor1.LabelVisible = true;
            this.YCursor1.LabelYFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "0.##");
            this.YCursor1.Plot = this.scatterPlot1;
            this.YCursor1.PointStyle = NationalInstruments.UI.PointStyle.SolidCircle;
            this.YCursor1.VerticalCrosshairLength = 1F;
            this.YCursor1.Visible = false;
            this.YCursor1.XPosition = 10D;
            this.YCursor1.YPosition = 10D;
            // 
            // YCursor2
            // 
            this.YCursor2.Color = System.Drawing.SystemColors.HighlightText;
            this.YCursor2.HorizontalCrosshairLength = 1F;
            this.YCursor2.LabelBackColor = System.Drawing.Color.Black;
            this.YCursor2.LabelVisible = true;
            this.YCursor2.LabelYFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "0.##");
            this.YCursor2.Plot = this.scatterPlot1;
            this.YCursor2.PointStyle = NationalInstruments.UI.PointStyle.SolidCircle;
            this.YCursor2.VerticalCrosshairLength = 1F;
            this.YCursor2.Visible = false;
            this.YCursor2.XPosition = 30D;
            this.YCursor2.YPosition = 30D;
            // 
            // MeasuresSplitContainer
            // 
            this.MeasuresSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MeasuresSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.MeasuresSplitContainer.Name = "MeasuresSplitContainer";
            this.MeasuresSplitContainer.Panel1MinSize = 1;
            this.MeasuresSplitContainer.Panel2MinSize = 1;
            this.MeasuresSplitContainer.Size = new System.Drawing.Size(387, 211);
            this.MeasuresSplitContainer.SplitterDistance = 189;
            this.MeasuresSplitContainer.TabIndex = 0;
            this.MeasuresSplitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.Charts_Resize);
            // 
            // MeasureHelpButton
            // 
            this.MeasureHelpButton.Location = new System.Drawing.Point(102, 5);
            this.MeasureHelpButton.Name = "MeasureHelpButton";
            this.MeasureHelpButton.Size = new System.Drawing.Size(99, 21);
            this.MeasureHelpButton.TabIndex = 16;
            this.MeasureHelpButton.Text = "Measures Help ...";
            this.MeasureHelpButton.UseVisualStyleBackColor = true;
            this.MeasureHelpButton.Click += new System.EventHandler(this.MeasureHelpButton_Click);
            // 
            // AddButton
            // 
            this.AddButton.Location = new System.Drawing.Point(3, 5);
            this.AddButton.Name = "AddButton";
            this.AddButton.Size = new System.Drawing.Size(96, 21);
            this.AddButton.TabIndex = 15;
            this.AddButton.Text = "Add Measure";
            this.AddButton.UseVisualStyleBackColor = true;
            this.AddButton.Click += new System.EventHandler(this.AddButton_Click);
            // 
            // EPCursorGridView
            // 
            this.EPCursorGridView.AllowUserToAddRows = false;
            this.EPCursorGridView.AllowUserToDeleteRows = false;
            this.EPCursorGridView.AllowUserToResizeRows = false;
            this.EPCursorGridView.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.EPCursorGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.EPCursorGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.EPCursorGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.EPCursorGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.EPCursorGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2,
            this.dataGridViewTextBoxColumn3,
            this.dataGridViewTextBoxColumn4});
            this.EPCursorGridView.ContextMenuStrip = this.CursorsGridContextMenuStrip;
            this.EPCursorGridView.Location = new System.Drawing.Point(3, 140);
            this.EPCursorGridView.MultiSelect = false;
            this.EPCursorGridView.Name = "EPCursorGridView";
            this.EPCursorGridView.RowHeadersVisible = false;
            this.EPCursorGridView.RowTemplate.Height = 15;
            this.EPCursorGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.EPCursorGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.EPCursorGridView.ShowCellToolTips = false;
            this.EPCursorGridView.Size = new System.Drawing.Size(316, 72);
            this.EPCursorGridView.TabIndex = 14;
            this.EPCursorGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.EPCursorGridView_CellEndEdit);
            this.EPCursorGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.EPCursorGridView_CellMouseDown);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewTextBoxColumn1.DefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridViewTextBoxColumn1.HeaderText = "Channel";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dataGridViewTextBoxColumn1.Width = 52;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle3.Format = "N2";
            dataGridViewCellStyle3.NullValue = null;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewTextBoxColumn2.DefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridViewTextBoxColumn2.FillWeight = 98.27586F;
            this.dataGridViewTextBoxColumn2.HeaderText = "Cursor1 (ms)";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle4.Format = "N2";
            dataGridViewCellStyle4.NullValue = null;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewTextBoxColumn3.DefaultCellStyle = dataGridViewCellStyle4;
            this.dataGridViewTextBoxColumn3.FillWeight = 98.27586F;
            this.dataGridViewTextBoxColumn3.HeaderText = "Cursor2 (ms)";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle5.Format = "N2";
            dataGridViewCellStyle5.NullValue = null;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewTextBoxColumn4.DefaultCellStyle = dataGridViewCellStyle5;
            this.dataGridViewTextBoxColumn4.FillWeight = 103.4483F;
            this.dataGridViewTextBoxColumn4.HeaderText = "Cursor3 (ms)";
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // EPMeasureGridView
            // 
            this.EPMeasureGridView.AllowUserToAddRows = false;
            this.EPMeasureGridView.AllowUserToDeleteRows = false;
            this.EPMeasureGridView.AllowUserToResizeRows = false;
            this.EPMeasureGridView.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.EPMeasureGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.EPMeasureGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle6.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.EPMeasureGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle6;
            this.EPMeasureGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.EPMeasureGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColorColumn,
            this.Channel,
            this.dataGridViewComboBoxColumn1,
            this.ShowColumn});
            this.EPMeasureGridView.ContextMenuStrip = this.MeasureGridContextMenuStrip;
            this.EPMeasureGridView.Location = new System.Drawing.Point(3, 28);
            this.EPMeasureGridView.MultiSelect = false;
            this.EPMeasureGridView.Name = "EPMeasureGridView";
            this.EPMeasureGridView.RowHeadersVisible = false;
            this.EPMeasureGridView.RowTemplate.Height = 20;
            this.EPMeasureGridView.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.EPMeasureGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.EPMeasureGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.EPMeasureGridView.Size = new System.Drawing.Size(316, 106);
            this.EPMeasureGridView.TabIndex = 13;
            this.EPMeasureGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.EPMeasureGridView_CellContentClick);
            this.EPMeasureGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.EPMeasureGridView_CellEndEdit);
            this.EPMeasureGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.EPMeasureGridView_CellMouseDown);
            this.EPMeasureGridView.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.EPMeasureGridView_RowEnter);
            this.EPMeasureGridView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.EPMeasureGridView_KeyDown);
            // 
            // ColorColumn
            // 
            this.ColorColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.ColorColumn.HeaderText = "";
            this.ColorColumn.Name = "ColorColumn";
            this.ColorColumn.ReadOnly = true;
            this.ColorColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ColorColumn.Width = 18;
            // 
            // Channel
            // 
            this.Channel.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle7.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.Channel.DefaultCellStyle = dataGridViewCellStyle7;
            this.Channel.FillWeight = 40F;
            this.Channel.HeaderText = "Custom Name";
            this.Channel.MaxInputLength = 256;
            this.Channel.Name = "Channel";
            this.Channel.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // dataGridViewComboBoxColumn1
            // 
            this.dataGridViewComboBoxColumn1.AutoComplete = false;
            this.dataGridViewComboBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle8.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewComboBoxColumn1.DefaultCellStyle = dataGridViewCellStyle8;
            this.dataGridViewComboBoxColumn1.FillWeight = 40F;
            this.dataGridViewComboBoxColumn1.HeaderText = "Measure Type";
            this.dataGridViewComboBoxColumn1.Items.AddRange(new object[] {
            "AmplitudeMaximum",
            "AmplitudeMinimum",
            "AmplitudePeakToPeak",
            "AreaAbsolute",
            "AreaPopSpike",
            "SlopeLinearFit",
            "Slope1090LinearFit",
            "Slope1040LinearFit",
            "TimeFromMinimumToHalfMinimum",
            "TimeFromMaximumToHalfMaximum",
            "TimeOfAmplitudeMaximum",
            "TimeOfAmplitudeMinimum",
            "PPRAmplitudeMaximum",
            "PPRAmplitudeMinimum",
            "PPRTimeOfAmplitudeMaximum",
            "PPRTimeOfAmplitudeMinimum",
            "PPRAmplitudePeakToPeak",
            "PPRAreaAbsolute",
            "PPRAreaPopSpike",
            "PPRSlopeLinearFit",
            "PPRSlope1090LinearFit",
            "PPRSlope1040LinearFit"});
            this.dataGridViewComboBoxColumn1.Name = "dataGridViewComboBoxColumn1";
            this.dataGridViewComboBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // ShowColumn
            // 
            this.ShowColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.ShowColumn.FillWeight = 20F;
            this.ShowColumn.HeaderText = "Show";
            this.ShowColumn.Name = "ShowColumn";
            this.ShowColumn.Visible = false;
            this.ShowColumn.Width = 35;
            // 
            // LowerPanel
            // 
            this.LowerPanel.Controls.Add(this.SyncLabel);
            this.LowerPanel.Controls.Add(this.ThreshComboBox);
            this.LowerPanel.Controls.Add(this.PercLabel);
            this.LowerPanel.Controls.Add(this.WinLabel);
            this.LowerPanel.Controls.Add(this.WinSizeComboBox);
            this.LowerPanel.Controls.Add(this.MillisecLabel);
            this.LowerPanel.Controls.Add(this.CaptureButton);
            this.LowerPanel.Controls.Add(this.ProbeLabel);
            this.LowerPanel.Controls.Add(this.ProbeComboBox);
            this.LowerPanel.Controls.Add(this.TracesLabel);
            this.LowerPanel.Controls.Add(this.TracesComboBox);
            this.LowerPanel.Controls.Add(this.AverageCheckBox);
            this.LowerPanel.Controls.Add(this.AutoScaleCheckBox);
            this.LowerPanel.Controls.Add(this.label3);
            this.LowerPanel.Controls.Add(this.HidePhaseCursorsCheckBox);
            this.LowerPanel.Controls.Add(this.ResetCursorsButton);
            this.LowerPanel.Controls.Add(this.EditEPMeasuresButton);
            this.LowerPanel.Controls.Add(this.xCursorLabelsCheckBox);
            this.LowerPanel.Controls.Add(this.label1);
            this.LowerPanel.Controls.Add(this.ExportChannelCheckBox);
            this.LowerPanel.Controls.Add(this.ChannelSelectionComboBox);
            this.LowerPanel.Controls.Add(this.YCursorsCheckBox);
            this.LowerPanel.Controls.Add(this.WhichToShowComboBox);
            this.LowerPanel.Controls.Add(this.ShiftComboBox);
            this.LowerPanel.Controls.Add(this.label5);
            this.LowerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.LowerPanel.Location = new System.Drawing.Point(0, 213);
            this.LowerPanel.Name = "LowerPanel";
            this.LowerPanel.Size = new System.Drawing.Size(1250, 30);
            this.LowerPanel.TabIndex = 25;
            // 
            // TracesLabel
            // 
            this.TracesLabel.AutoSize = true;
            this.TracesLabel.Location = new System.Drawing.Point(624, 9);
            this.TracesLabel.Name = "TracesLabel";
            this.TracesLabel.Size = new System.Drawing.Size(40, 13);
            this.TracesLabel.TabIndex = 60;
            this.TracesLabel.Text = "Traces";
            // 
            // TracesComboBox
            // 
            this.TracesComboBox.ContextMenuStrip = this.ExportContextMenuStrip;
            this.TracesComboBox.FormattingEnabled = true;
            this.TracesComboBox.Items.AddRange(new object[] {
            "2",
            "5",
            "10",
            "20",
            "50"});
            this.TracesComboBox.Location = new System.Drawing.Point(581, 5);
            this.TracesComboBox.Name = "TracesComboBox";
            this.TracesComboBox.Size = new System.Drawing.Size(40, 21);
            this.TracesComboBox.TabIndex = 59;
            this.TracesComboBox.SelectedIndexChanged += new System.EventHandler(this.TracesComboBox_SelectedIndexChanged);
            this.TracesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SettingsComboBox_KeyDown);
            this.TracesComboBox.Leave += new System.EventHandler(this.TracesComboBox_SelectedIndexChanged);
            // 
            // AverageCheckBox
            // 
            this.AverageCheckBox.AutoSize = true;
            this.AverageCheckBox.Location = new System.Drawing.Point(513, 8);
            this.AverageCheckBox.Name = "AverageCheckBox";
            this.AverageCheckBox.Size = new System.Drawing.Size(66, 17);
            this.AverageCheckBox.TabIndex = 57;
            this.AverageCheckBox.Text = "Average";
            this.AverageCheckBox.UseVisualStyleBackColor = true;
            this.AverageCheckBox.CheckedChanged += new System.EventHandler(this.AverageCheckBox_CheckedChanged);
            // 
            // AutoScaleCheckBox
            // 
            this.AutoScaleCheckBox.AutoSize = true;
            this.AutoScaleCheckBox.Checked = true;
            this.AutoScaleCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.AutoScaleCheckBox.Location = new System.Drawing.Point(767, 9);
            this.AutoScaleCheckBox.Name = "AutoScaleCheckBox";
            this.AutoScaleCheckBox.Size = new System.Drawing.Size(122, 17);
            this.AutoScaleCheckBox.TabIndex = 56;
            this.AutoScaleCheckBox.Text = "Autoscale Measures";
            this.AutoScaleCheckBox.UseVisualStyleBackColor = true;
            this.AutoScaleCheckBox.CheckedChanged += new System.EventHandler(this.AutoScaleCheckBox_CheckedChanged);
            // 
            // HidePhaseCursorsCheckBox
            // 
            this.HidePhaseCursorsCheckBox.AutoSize = true;
            this.HidePhaseCursorsCheckBox.Location = new System.Drawing.Point(673, 9);
            this.HidePhaseCursorsCheckBox.Name = "HidePhaseCursorsCheckBox";
            this.HidePhaseCursorsCheckBox.Size = new System.Drawing.Size(85, 17);
            this.HidePhaseCursorsCheckBox.TabIndex = 55;
            this.HidePhaseCursorsCheckBox.Text = "Hide phases";
            this.HidePhaseCursorsCheckBox.UseVisualStyleBackColor = true;
            this.HidePhaseCursorsCheckBox.CheckStateChanged += new System.EventHandler(this.HidePhaseCursorsCheckBox_CheckStateChanged);
            // 
            // scatterPlot2, scatterPlot3, scatterPlot4: the captured traces
            // 
            this.scatterPlot2.LineColor = System.Drawing.Color.DarkGray;
            this.scatterPlot2.XAxis = this.xAxis1;
            this.scatterPlot2.YAxis = this.yAxis1;
            this.scatterPlot3.LineColor = System.Drawing.Color.Gray;
            this.scatterPlot3.XAxis = this.xAxis1;
            this.scatterPlot3.YAxis = this.yAxis1;
            this.scatterPlot4.LineColor = System.Drawing.Color.DimGray;
            this.scatterPlot4.XAxis = this.xAxis1;
            this.scatterPlot4.YAxis = this.yAxis1;
            // 
            // SyncLabel
            // 
            this.SyncLabel.AutoSize = true;
            this.SyncLabel.Location = new System.Drawing.Point(895, 9);
            this.SyncLabel.Name = "SyncLabel";
            this.SyncLabel.Size = new System.Drawing.Size(31, 13);
            this.SyncLabel.TabIndex = 61;
            this.SyncLabel.Text = "Sync";
            // 
            // ThreshComboBox
            // 
            this.ThreshComboBox.FormattingEnabled = true;
            this.ThreshComboBox.Items.AddRange(new object[] {
            "10",
            "25",
            "50",
            "75",
            "100"});
            this.ThreshComboBox.Location = new System.Drawing.Point(928, 5);
            this.ThreshComboBox.Name = "ThreshComboBox";
            this.ThreshComboBox.Size = new System.Drawing.Size(40, 21);
            this.ThreshComboBox.TabIndex = 62;
            this.ThreshComboBox.SelectedIndexChanged += new System.EventHandler(this.ThreshComboBox_SelectedIndexChanged);
            this.ThreshComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SettingsComboBox_KeyDown);
            this.ThreshComboBox.Leave += new System.EventHandler(this.ThreshComboBox_SelectedIndexChanged);
            // 
            // PercLabel
            // 
            this.PercLabel.AutoSize = true;
            this.PercLabel.Location = new System.Drawing.Point(968, 9);
            this.PercLabel.Name = "PercLabel";
            this.PercLabel.Size = new System.Drawing.Size(15, 13);
            this.PercLabel.TabIndex = 63;
            this.PercLabel.Text = "%";
            // 
            // WinLabel
            // 
            this.WinLabel.AutoSize = true;
            this.WinLabel.Location = new System.Drawing.Point(988, 9);
            this.WinLabel.Name = "WinLabel";
            this.WinLabel.Size = new System.Drawing.Size(26, 13);
            this.WinLabel.TabIndex = 64;
            this.WinLabel.Text = "Win";
            // 
            // WinSizeComboBox
            // 
            this.WinSizeComboBox.FormattingEnabled = true;
            this.WinSizeComboBox.Items.AddRange(new object[] {
            "1",
            "2",
            "5",
            "10",
            "20",
            "50"});
            this.WinSizeComboBox.Location = new System.Drawing.Point(1016, 5);
            this.WinSizeComboBox.Name = "WinSizeComboBox";
            this.WinSizeComboBox.Size = new System.Drawing.Size(40, 21);
            this.WinSizeComboBox.TabIndex = 65;
            this.WinSizeComboBox.SelectedIndexChanged += new System.EventHandler(this.WinSizeComboBox_SelectedIndexChanged);
            this.WinSizeComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SettingsComboBox_KeyDown);
            this.WinSizeComboBox.Leave += new System.EventHandler(this.WinSizeComboBox_SelectedIndexChanged);
            // 
            // MillisecLabel
            // 
            this.MillisecLabel.AutoSize = true;
            this.MillisecLabel.Location = new System.Drawing.Point(1057, 9);
            this.MillisecLabel.Name = "MillisecLabel";
            this.MillisecLabel.Size = new System.Drawing.Size(20, 13);
            this.MillisecLabel.TabIndex = 66;
            this.MillisecLabel.Text = "ms";
            // 
            // CaptureButton
            // 
            this.CaptureButton.ContextMenuStrip = this.CaptureContextMenuStrip;
            this.CaptureButton.Location = new System.Drawing.Point(1082, 5);
            this.CaptureButton.Name = "CaptureButton";
            this.CaptureButton.Size = new System.Drawing.Size(60, 23);
            this.CaptureButton.TabIndex = 67;
            this.CaptureButton.Text = "Capture";
            this.CaptureButton.UseVisualStyleBackColor = true;
            this.CaptureButton.Click += new System.EventHandler(this.CaptureButton_Click);
            // 
            // CaptureContextMenuStrip
            // 
            this.CaptureContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ClearLastToolStripMenuItem,
            this.ClearAllToolStripMenuItem});
            this.CaptureContextMenuStrip.Name = "CaptureContextMenuStrip";
            this.CaptureContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.CaptureContextMenuStrip.Size = new System.Drawing.Size(125, 48);
            // 
            // ClearLastToolStripMenuItem
            // 
            this.ClearLastToolStripMenuItem.Name = "ClearLastToolStripMenuItem";
            this.ClearLastToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.ClearLastToolStripMenuItem.Text = "Clear last";
            this.ClearLastToolStripMenuItem.Click += new System.EventHandler(this.ClearLastToolStripMenuItem_Click);
            // 
            // ClearAllToolStripMenuItem
            // 
            this.ClearAllToolStripMenuItem.Name = "ClearAllToolStripMenuItem";
            this.ClearAllToolStripMenuItem.Size = new System.Drawing.Size(124, 22);
            this.ClearAllToolStripMenuItem.Text = "Clear all";
            this.ClearAllToolStripMenuItem.Click += new System.EventHandler(this.ClearAllToolStripMenuItem_Click);
            // 
            // ProbeLabel (no logic setting holds a probe choice, so it stays hidden)
            // 
            this.ProbeLabel.AutoSize = true;
            this.ProbeLabel.Location = new System.Drawing.Point(1082, 9);
            this.ProbeLabel.Name = "ProbeLabel";
            this.ProbeLabel.Size = new System.Drawing.Size(35, 13);
            this.ProbeLabel.TabIndex = 68;
            this.ProbeLabel.Text = "Probe";
            this.ProbeLabel.Visible = false;
            // 
            // ProbeComboBox
            // 
            this.ProbeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ProbeComboBox.Location = new System.Drawing.Point(1118, 5);
            this.ProbeComboBox.Name = "ProbeComboBox";
            this.ProbeComboBox.Size = new System.Drawing.Size(40, 21);
            this.ProbeComboBox.TabIndex = 69;
            this.ProbeComboBox.Visible = false;
            // 
            // UpperPanel
            // 
            this.UpperPanel.Controls.Add(this.MainSplitContainer);
            this.UpperPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UpperPanel.Location = new System.Drawing.Point(0, 0);
            this.UpperPanel.Name = "UpperPanel";
            this.UpperPanel.Size = new System.Drawing.Size(1250, 213);
            this.UpperPanel.TabIndex = 26;
            // 
            // ExtractSpikeMeasuresGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(1250, 270);
            this.Name = "ExtractSpikeMeasuresGui";
            this.Size = new System.Drawing.Size(1250, 270);
            this.Load += new System.EventHandler(this.ExtractEPMeasuresGui_Load);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            contentPanel.ResumeLayout(false);
            this.RawDataContextMenuStrip.ResumeLayout(false);
            this.ExportContextMenuStrip.ResumeLayout(false);
            this.CursorsGridContextMenuStrip.ResumeLayout(false);
            this.MeasureGridContextMenuStrip.ResumeLayout(false);
            this.MeasureChartContextMenuStrip.ResumeLayout(false);
            this.CaptureContextMenuStrip.ResumeLayout(false);
            this.MainSplitContainer.Panel1.ResumeLayout(false);
            this.MainSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.MainSplitContainer)).EndInit();
            this.MainSplitContainer.ResumeLayout(false);
            this.ChartsSplitContainer.Panel1.ResumeLayout(false);
            this.ChartsSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ChartsSplitContainer)).EndInit();
            this.ChartsSplitContainer.ResumeLayout(false);
            this.AcquireChartPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.AcquiredScatterGraph)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Cursor1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Cursor2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Cursor3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ShiftCursor1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ShiftCursor2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ShiftCursor3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.YCursor1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.YCursor2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MeasuresSplitContainer)).EndInit();
            this.MeasuresSplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.EPCursorGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.EPMeasureGridView)).EndInit();
            this.LowerPanel.ResumeLayout(false);
            this.LowerPanel.PerformLayout();
            this.UpperPanel.ResumeLayout(false);
            this.ResumeLayout(false);

		}
	}
}
