namespace ZenbeLor.Mobius.Nodes.Gui
{
    partial class ComputeEPAveragesGui
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Component Designer generated code
        /// </summary>
        private System.Windows.Forms.Panel LowerPanel;
        private System.Windows.Forms.Label ChannelLabel;
        private System.Windows.Forms.ComboBox ChannelComboBox;
        private System.Windows.Forms.Panel TablePanel;
        private System.Windows.Forms.DataGridView EPAveragesSpikeDataGridView;
        private System.Windows.Forms.SplitContainer ComputeEPAveragesSplitContainer;
        private System.Windows.Forms.Panel ChartPanel;
        private NationalInstruments.UI.WindowsForms.ScatterGraph EPAveragesScatterGraph;
        private NationalInstruments.UI.ScatterPlot scatterPlot1;
        private NationalInstruments.UI.XAxis xAxis1;
        private NationalInstruments.UI.YAxis yAxis1;
        private System.Windows.Forms.ContextMenuStrip ChartContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem copyImageToolStripMenuItem;
        private System.Windows.Forms.CheckBox UseLastXPointsCheckBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox LastXPointsCheckBox;
        private System.Windows.Forms.DataGridViewTextBoxColumn Measures;
        private System.Windows.Forms.DataGridViewTextBoxColumn Phase1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Phase2;
        private System.Windows.Forms.DataGridViewTextBoxColumn Phase3;
        private System.Windows.Forms.CheckedListBox HideMeasuresCheckedListBox;
        private System.Windows.Forms.Label HideLabel;
        private System.Windows.Forms.Panel UpperPanel;
        private System.Windows.Forms.CheckBox AveCheckBox;
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.EPAveragesSpikeDataGridView = new System.Windows.Forms.DataGridView();
            this.Measures = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Phase1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Phase2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Phase3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.TablePanel = new System.Windows.Forms.Panel();
            this.LowerPanel = new System.Windows.Forms.Panel();
            this.AveCheckBox = new System.Windows.Forms.CheckBox();
            this.HideLabel = new System.Windows.Forms.Label();
            this.HideMeasuresCheckedListBox = new System.Windows.Forms.CheckedListBox();
            this.UseLastXPointsCheckBox = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.LastXPointsCheckBox = new System.Windows.Forms.ComboBox();
            this.ChannelLabel = new System.Windows.Forms.Label();
            this.ChannelComboBox = new System.Windows.Forms.ComboBox();
            this.ComputeEPAveragesSplitContainer = new System.Windows.Forms.SplitContainer();
            this.ChartPanel = new System.Windows.Forms.Panel();
            this.EPAveragesScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.ChartContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scatterPlot1 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis1 = new NationalInstruments.UI.XAxis();
            this.yAxis1 = new NationalInstruments.UI.YAxis();
            this.UpperPanel = new System.Windows.Forms.Panel();
            this.contentPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.EPAveragesSpikeDataGridView)).BeginInit();
            this.TablePanel.SuspendLayout();
            this.LowerPanel.SuspendLayout();
            this.ComputeEPAveragesSplitContainer.Panel1.SuspendLayout();
            this.ComputeEPAveragesSplitContainer.Panel2.SuspendLayout();
            this.ComputeEPAveragesSplitContainer.SuspendLayout();
            this.ChartPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.EPAveragesScatterGraph)).BeginInit();
            this.ChartContextMenuStrip.SuspendLayout();
            this.UpperPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.UpperPanel);
            this.contentPanel.Controls.Add(this.LowerPanel);
            this.contentPanel.Size = new System.Drawing.Size(704, 125);
            // 
            // EPAveragesSpikeDataGridView
            // 
            this.EPAveragesSpikeDataGridView.AllowUserToAddRows = false;
            this.EPAveragesSpikeDataGridView.AllowUserToDeleteRows = false;
            this.EPAveragesSpikeDataGridView.AllowUserToResizeRows = false;
            this.EPAveragesSpikeDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.EPAveragesSpikeDataGridView.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            this.EPAveragesSpikeDataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.EPAveragesSpikeDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.EPAveragesSpikeDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.EPAveragesSpikeDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Measures,
            this.Phase1,
            this.Phase2,
            this.Phase3});
            this.EPAveragesSpikeDataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.EPAveragesSpikeDataGridView.Location = new System.Drawing.Point(0, 0);
            this.EPAveragesSpikeDataGridView.Name = "EPAveragesSpikeDataGridView";
            this.EPAveragesSpikeDataGridView.RowHeadersVisible = false;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.EPAveragesSpikeDataGridView.RowsDefaultCellStyle = dataGridViewCellStyle2;
            this.EPAveragesSpikeDataGridView.RowTemplate.Height = 15;
            this.EPAveragesSpikeDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.EPAveragesSpikeDataGridView.ShowCellToolTips = false;
            this.EPAveragesSpikeDataGridView.ShowEditingIcon = false;
            this.EPAveragesSpikeDataGridView.Size = new System.Drawing.Size(347, 96);
            this.EPAveragesSpikeDataGridView.TabIndex = 10;
            // 
            // Measures
            // 
            this.Measures.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.Measures.DefaultCellStyle = dataGridViewCellStyle3;
            this.Measures.FillWeight = 105.9645F;
            this.Measures.HeaderText = "Measures";
            this.Measures.Name = "Measures";
            this.Measures.ReadOnly = true;
            this.Measures.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Phase1
            // 
            this.Phase1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Phase1.FillWeight = 105.9645F;
            this.Phase1.HeaderText = "Baseline";
            this.Phase1.Name = "Phase1";
            // 
            // Phase2
            // 
            this.Phase2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Phase2.FillWeight = 105.9645F;
            this.Phase2.HeaderText = "Washin";
            this.Phase2.Name = "Phase2";
            // 
            // Phase3
            // 
            this.Phase3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Phase3.FillWeight = 105.9645F;
            this.Phase3.HeaderText = "Washout";
            this.Phase3.Name = "Phase3";
            // 
            // TablePanel
            // 
            this.TablePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TablePanel.Controls.Add(this.EPAveragesSpikeDataGridView);
            this.TablePanel.Location = new System.Drawing.Point(0, 3);
            this.TablePanel.Name = "TablePanel";
            this.TablePanel.Size = new System.Drawing.Size(347, 96);
            this.TablePanel.TabIndex = 11;
            // 
            // LowerPanel
            // 
            this.LowerPanel.Controls.Add(this.AveCheckBox);
            this.LowerPanel.Controls.Add(this.HideLabel);
            this.LowerPanel.Controls.Add(this.HideMeasuresCheckedListBox);
            this.LowerPanel.Controls.Add(this.UseLastXPointsCheckBox);
            this.LowerPanel.Controls.Add(this.label2);
            this.LowerPanel.Controls.Add(this.LastXPointsCheckBox);
            this.LowerPanel.Controls.Add(this.ChannelLabel);
            this.LowerPanel.Controls.Add(this.ChannelComboBox);
            this.LowerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.LowerPanel.Location = new System.Drawing.Point(0, 99);
            this.LowerPanel.Name = "LowerPanel";
            this.LowerPanel.Size = new System.Drawing.Size(704, 26);
            this.LowerPanel.TabIndex = 12;
            // 
            // AveCheckBox
            // 
            this.AveCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.AveCheckBox.AutoSize = true;
            this.AveCheckBox.Location = new System.Drawing.Point(608, 5);
            this.AveCheckBox.Name = "AveCheckBox";
            this.AveCheckBox.Size = new System.Drawing.Size(92, 17);
            this.AveCheckBox.TabIndex = 15;
            this.AveCheckBox.Text = "Ave Channels";
            this.AveCheckBox.UseVisualStyleBackColor = true;
            this.AveCheckBox.Visible = false;
            this.AveCheckBox.CheckedChanged += new System.EventHandler(this.AveCheckBox_CheckedChanged);
            // 
            // HideLabel
            // 
            this.HideLabel.AutoSize = true;
            this.HideLabel.Location = new System.Drawing.Point(342, 7);
            this.HideLabel.Name = "HideLabel";
            this.HideLabel.Size = new System.Drawing.Size(29, 13);
            this.HideLabel.TabIndex = 7;
            this.HideLabel.Text = "Hide";
            // 
            // HideMeasuresCheckedListBox
            // 
            this.HideMeasuresCheckedListBox.CheckOnClick = true;
            this.HideMeasuresCheckedListBox.FormattingEnabled = true;
            this.HideMeasuresCheckedListBox.Location = new System.Drawing.Point(378, 5);
            this.HideMeasuresCheckedListBox.Name = "HideMeasuresCheckedListBox";
            this.HideMeasuresCheckedListBox.Size = new System.Drawing.Size(209, 19);
            this.HideMeasuresCheckedListBox.TabIndex = 6;
            this.HideMeasuresCheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.HideMeasuresCheckedListBox_ItemCheck);
            // 
            // UseLastXPointsCheckBox
            // 
            this.UseLastXPointsCheckBox.AutoSize = true;
            this.UseLastXPointsCheckBox.Location = new System.Drawing.Point(132, 6);
            this.UseLastXPointsCheckBox.Name = "UseLastXPointsCheckBox";
            this.UseLastXPointsCheckBox.Size = new System.Drawing.Size(64, 17);
            this.UseLastXPointsCheckBox.TabIndex = 5;
            this.UseLastXPointsCheckBox.Text = "Use last";
            this.UseLastXPointsCheckBox.UseVisualStyleBackColor = true;
            this.UseLastXPointsCheckBox.CheckedChanged += new System.EventHandler(this.UseLastXPointsCheckBox_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(271, 7);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(55, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "pts/phase";
            // 
            // LastXPointsCheckBox
            // 
            this.LastXPointsCheckBox.FormattingEnabled = true;
            this.LastXPointsCheckBox.Items.AddRange(new object[] {
            "5",
            "10",
            "15",
            "20",
            "25",
            "30",
            "35"});
            this.LastXPointsCheckBox.Location = new System.Drawing.Point(207, 4);
            this.LastXPointsCheckBox.Name = "LastXPointsCheckBox";
            this.LastXPointsCheckBox.Size = new System.Drawing.Size(55, 21);
            this.LastXPointsCheckBox.TabIndex = 2;
            this.LastXPointsCheckBox.SelectedIndexChanged += new System.EventHandler(this.LastXPointsCheckBox_SelectedIndexChanged);
            this.LastXPointsCheckBox.Leave += new System.EventHandler(this.LastXPointsCheckBox_Leave);
            this.LastXPointsCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.LastXPointsCheckBox_KeyDown);
            // 
            // ChannelLabel
            // 
            this.ChannelLabel.AutoSize = true;
            this.ChannelLabel.Location = new System.Drawing.Point(3, 7);
            this.ChannelLabel.Name = "ChannelLabel";
            this.ChannelLabel.Size = new System.Drawing.Size(46, 13);
            this.ChannelLabel.TabIndex = 1;
            this.ChannelLabel.Text = "Channel";
            // 
            // ChannelComboBox
            // 
            this.ChannelComboBox.FormattingEnabled = true;
            this.ChannelComboBox.Location = new System.Drawing.Point(55, 3);
            this.ChannelComboBox.Name = "ChannelComboBox";
            this.ChannelComboBox.Size = new System.Drawing.Size(56, 21);
            this.ChannelComboBox.TabIndex = 0;
            this.ChannelComboBox.SelectedIndexChanged += new System.EventHandler(this.ChannelComboBox_SelectedIndexChanged);
            this.ChannelComboBox.Leave += new System.EventHandler(this.ChannelComboBox_Leave);
            this.ChannelComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ChannelComboBox_KeyDown);
            // 
            // ComputeEPAveragesSplitContainer
            // 
            this.ComputeEPAveragesSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ComputeEPAveragesSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.ComputeEPAveragesSplitContainer.Name = "ComputeEPAveragesSplitContainer";
            // 
            // ComputeEPAveragesSplitContainer.Panel1
            // 
            this.ComputeEPAveragesSplitContainer.Panel1.Controls.Add(this.TablePanel);
            this.ComputeEPAveragesSplitContainer.Panel1MinSize = 1;
            // 
            // ComputeEPAveragesSplitContainer.Panel2
            // 
            this.ComputeEPAveragesSplitContainer.Panel2.Controls.Add(this.ChartPanel);
            this.ComputeEPAveragesSplitContainer.Panel2MinSize = 1;
            this.ComputeEPAveragesSplitContainer.Size = new System.Drawing.Size(704, 99);
            this.ComputeEPAveragesSplitContainer.SplitterDistance = 350;
            this.ComputeEPAveragesSplitContainer.TabIndex = 13;
            this.ComputeEPAveragesSplitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.ComputeEPAveragesSplitContainer_SplitterMoved);
            // 
            // ChartPanel
            // 
            this.ChartPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ChartPanel.Controls.Add(this.EPAveragesScatterGraph);
            this.ChartPanel.Location = new System.Drawing.Point(3, 3);
            this.ChartPanel.Name = "ChartPanel";
            this.ChartPanel.Size = new System.Drawing.Size(347, 96);
            this.ChartPanel.TabIndex = 0;
            // 
            // EPAveragesScatterGraph
            // 
            this.EPAveragesScatterGraph.ContextMenuStrip = this.ChartContextMenuStrip;
            this.EPAveragesScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.EPAveragesScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.EPAveragesScatterGraph.Name = "EPAveragesScatterGraph";
            this.EPAveragesScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot1});
            this.EPAveragesScatterGraph.Size = new System.Drawing.Size(347, 96);
            this.EPAveragesScatterGraph.TabIndex = 0;
            this.EPAveragesScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis1});
            this.EPAveragesScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis1});
            this.EPAveragesScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.EPAveragesScatterGraph_PlotAreaMouseWheel);
            // 
            // ChartContextMenuStrip
            // 
            this.ChartContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyImageToolStripMenuItem});
            this.ChartContextMenuStrip.Name = "ChartContextMenuStrip";
            this.ChartContextMenuStrip.Size = new System.Drawing.Size(144, 26);
            // 
            // copyImageToolStripMenuItem
            // 
            this.copyImageToolStripMenuItem.Name = "copyImageToolStripMenuItem";
            this.copyImageToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
            this.copyImageToolStripMenuItem.Text = "Copy Image";
            this.copyImageToolStripMenuItem.Click += new System.EventHandler(this.copyImageToolStripMenuItem_Click);
            // 
            // scatterPlot1
            // 
            this.scatterPlot1.ToolTipsEnabled = true;
            this.scatterPlot1.XAxis = this.xAxis1;
            this.scatterPlot1.YAxis = this.yAxis1;
            // 
            // xAxis1
            // 
            this.xAxis1.Caption = "Phase";
            this.xAxis1.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.xAxis1.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.xAxis1.MajorDivisions.GridVisible = true;
            // 
            // yAxis1
            // 
            this.yAxis1.Caption = "Measure Averages";
            this.yAxis1.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis1.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis1.MajorDivisions.GridVisible = true;
            // 
            // UpperPanel
            // 
            this.UpperPanel.Controls.Add(this.ComputeEPAveragesSplitContainer);
            this.UpperPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UpperPanel.Location = new System.Drawing.Point(0, 0);
            this.UpperPanel.Name = "UpperPanel";
            this.UpperPanel.Size = new System.Drawing.Size(704, 99);
            this.UpperPanel.TabIndex = 14;
            // 
            // ComputeEPAveragesGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(704, 152);
            this.Name = "ComputeEPAveragesGui";
            this.Size = new System.Drawing.Size(704, 152);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.EPAveragesSpikeDataGridView)).EndInit();
            this.TablePanel.ResumeLayout(false);
            this.LowerPanel.ResumeLayout(false);
            this.LowerPanel.PerformLayout();
            this.ComputeEPAveragesSplitContainer.Panel1.ResumeLayout(false);
            this.ComputeEPAveragesSplitContainer.Panel2.ResumeLayout(false);
            this.ComputeEPAveragesSplitContainer.ResumeLayout(false);
            this.ChartPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.EPAveragesScatterGraph)).EndInit();
            this.ChartContextMenuStrip.ResumeLayout(false);
            this.UpperPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
