/*
 * Shows, for one chosen recording channel, the per-phase averages and standard deviations of each
 * measure held by a ComputeEPAveragesNode, both as a grid and as a scatter graph with vertical
 * error bars. User edits in the lower panel (channel, last-points count, hidden measures) and
 * splitter moves are written into logic.settings under ssLock and announced with
 * FireSettingsChanged. SetSettings_OnGuiThread and UpdateDisplay_OnGuiThread read settings and
 * data back on the GUI thread. A display update rebuilds the table layout first, then fills its
 * cells, then redraws every plot, because cell writes index into the grid the layout step built.
 * Settings are guarded by logic.ssLock and epData by logic.dataLock, each held only briefly around
 * reads or writes.
 */
#region using
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Magic;
using ZenbeLor.Tools.Diagnostics;

#endregion


namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class ComputeEPAveragesGui : BaseNodeGui
    {
        #region fields

        private System.Windows.Forms.DataGridView EPAveragesSpikeDataGridView;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel LowerPanel;
        private System.Windows.Forms.Label ChannelLabel;
        private System.Windows.Forms.ComboBox ChannelComboBox;
        private System.Windows.Forms.Panel TablePanel;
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

        /// <summary>
        /// Node whose settings (under ssLock) and epData (under dataLock) this panel reads and
        /// edits; it is set only by the constructor that takes a node, so the parameterless
        /// constructor leaves it null.
        /// </summary>
        private ComputeEPAveragesNode logic;
        /// <summary>
        /// Number of phases the grid was last built for; together with currentNumRows it decides
        /// whether the next update must rebuild the layout, and it bounds the cell writes in
        /// UpdateTableValuesFromLogic.
        /// </summary>
        int currentNumDataCols;
        /// <summary>
        /// Number of measure rows the grid was last built for; zero until the first layout build.
        /// </summary>
        int currentNumRows;
        /// <summary>
        /// Counts SplitterMoved events ignored so far; once it reaches 2, later moves are saved to
        /// settings.
        /// </summary>
        int numSpitterSets;

        #endregion

        #region windows forms designer methods
        /// <summary>
        /// Builds the fixed layout: the grid and graph share a split container above a bottom strip
        /// of option controls. The four designer columns are replaced whenever
        /// UpdateTableLayoutFromLogic rebuilds the grid.
        /// </summary>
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
        #endregion

        #region ctor

        public ComputeEPAveragesGui()
        {
            //
            // use this one only for the designer
            //
        }

        public ComputeEPAveragesGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // The cast comes before InitializeComponent so that any handler raised while the
            // controls are built already has the node.
            logic = (ComputeEPAveragesNode)nodeLogic;

            InitializeComponent();

            //
            // populate channel select combo box
            //
            for (int i = 0; i < 64; i++)
            {
                // The combo shows channels 1-based, while settings.Channel is 0-based; "1" here
                // stands for channel index 0.
                string channelNumberString = String.Format("{0}", i + 1);
                ChannelComboBox.Items.Add(channelNumberString);
            }

            //Set the settings to the setting from the logic
            SetSettings();

            // Plot area colour is taken once, at construction, from the protocol settings.
            EPAveragesScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
        }

        #endregion

        #region double-read lock members

        /// <summary>
        /// Updates the GUI from the logic.  Base implementation wraps the call
        /// to UpdateDisplay_OnGuiThread in a Control.Invoke call, which will queue
        /// and invocation of the passed in action on the GUI on the GUI thread.  If
        /// the GUI handle is not yet available the implementation will wait until it
        /// is available.
        /// 
        /// UpdateDisplay() is marked virtual, and can be replaced by a subclass
        /// GUI if required.
        /// </summary>
        override protected void UpdateDisplay_OnGuiThread()
        {
            //
            // if settings came from a pre-2.0 pxp file
            // then no setings objects are present.
            // cancel reading them
            //
            lock (logic.ssLock)
            {
                // Without all three arrays there is no channel list, measure list or phase headers
                // to lay out, so the whole update is skipped.
                if ((logic.settings.ActiveChannels == null) ||
                    (logic.settings.MeasureNames == null) ||
                    (logic.settings.PhaseNames == null))
                    return;
            }

            // Order matters: the layout step resizes the grid and resets
            // currentNumRows/currentNumDataCols, which the value step then uses as loop bounds for
            // cell indexing.
            UpdateTableLayoutFromLogic();
            UpdateTableValuesFromLogic();
            UpdateChartFromLogic();
            // Setting the distance raises SplitterMoved; the handler ignores the first two such
            // events so this restore is not written back as a user change.
            ComputeEPAveragesSplitContainer.SplitterDistance = logic.settings.SplitterDistance;
        }

        private void UpdateActiveChannels()
        {
            lock (logic.ssLock)
            {
                // The channel list is repopulated only when the settings flag a change, so an
                // unchanged list keeps its current selection.
                if (logic.settings.HaveActiveChannelsChange)
                {
                    PopulateChannelSelector(logic.settings.ActiveChannels);
                }
            }
        }

        private void UpdateSelectedChannel()
        {
            int channel = 0;
            lock (logic.ssLock)
            {
                // Maps the 0-based logic channel onto a position in the combo, which may list only
                // active channels.
                channel = logic.settings.Channel;

                SetChannelSelection(channel, logic.settings.ActiveChannels);

            }

        }

        private void UpdateTableLayoutFromLogic()
        {

            lock (logic.ssLock)
            {
                if (logic.settings.MeasureNames == null)
                {
                    return;
                }
            }

            int channel = 0;
            int numPhases = 0;
            int numMeasures = 0;
            bool resetMeasureVisibility = false;

            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                numPhases = logic.settings.NumPhases;
                // Row count is the number of measure names for the selected channel, so switching
                // to a channel with a different measure list forces a rebuild.
                numMeasures = logic.settings.MeasureNames[channel].Length;
                resetMeasureVisibility = logic.settings.ResetTableLayout;
            }

            // Rebuilds when the phase or measure count changed, when a hide checkbox was toggled
            // (noChangeInMeasureVisibility false) or when the settings request a reset; otherwise
            // the grid is reused and only its values change.
            if ((currentNumDataCols != numPhases) ||
                (currentNumRows != numMeasures) ||
                (noChangeInMeasureVisibility == false) ||
                resetMeasureVisibility)
            {
                // reset rebuilt user controls
                lock (logic.ssLock)
                {
                    // Clears the one-shot reset request before rebuilding so the next update does
                    // not rebuild again.
                    logic.settings.ResetTableLayout = false;
                }

                // table layout or axis update
                currentNumDataCols = numPhases;
                currentNumRows = numMeasures;

                // setup table layout
                EPAveragesSpikeDataGridView.Rows.Clear();
                // Removes the designer columns too, so the final layout always comes from the
                // settings.
                EPAveragesSpikeDataGridView.Columns.Clear();
                // The hide list is rebuilt in the same row order as the grid, which makes a
                // checked-list index equal to a measure row index.
                HideMeasuresCheckedListBox.Items.Clear();

                // measure column
                EPAveragesSpikeDataGridView.Columns.Add("Measures", "Measures");

                //
                // phase and stdev columns
                //
                lock (logic.ssLock)
                {
                    for (int i = 0; i < currentNumDataCols; i++)
                    {
                        // Each phase adds an average column and a stdev column, so with 3 phases
                        // the grid has 7 columns: Measures, Phase0, stdev0, Phase1, stdev1,
                        // Phase2, stdev2.
                        EPAveragesSpikeDataGridView.Columns.Add("Phase" + i, logic.settings.PhaseNames[i]);
                        EPAveragesSpikeDataGridView.Columns.Add("stdev" + i, "+/- sd");
                    }
                }


                for (int i = 0; i < EPAveragesSpikeDataGridView.Columns.Count; ++i)
                {
                    EPAveragesSpikeDataGridView.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                }

                //
                // rows
                //
                int rowIndex;
                lock (logic.ssLock)
                {
                    rowIndex = 0;
                    for (int i = 0; i < currentNumRows; ++i)
                    {
                        EPAveragesSpikeDataGridView.Rows.Add();
                        EPAveragesSpikeDataGridView.Rows[rowIndex].Cells[0].Value = logic.settings.MeasureNames[channel][i];

                        // The item is added with its saved hidden state, so a checked box means
                        // the measure is hidden.
                        HideMeasuresCheckedListBox.Items.Add(logic.settings.MeasureNames[channel][i], logic.settings.GetHiddenMeasure(rowIndex));

                        // Hidden measures keep their row but are made invisible, so row indices
                        // still match measure indices for value filling.
                        if (logic.settings.GetHiddenMeasure(rowIndex))
                        {
                            EPAveragesSpikeDataGridView.Rows[rowIndex].Visible = false;
                        }
                        else
                        {
                            EPAveragesSpikeDataGridView.Rows[rowIndex].Visible = true;
                        }

                        //
                        // change color of measure text to match plots
                        //
                        if (logic.StorageFormat == TypeEPAverages.EPAveragesStorageFormat.EPS)
                            EPAveragesSpikeDataGridView.Rows[rowIndex].Cells[0].Style.ForeColor = Display.EPLineColors[i % Display.EPLineColors.Length];
                        else
                            EPAveragesSpikeDataGridView.Rows[rowIndex].Cells[0].Style.ForeColor = Display.LineColors[i % Display.LineColors.Length];

                        EPAveragesSpikeDataGridView.ClearSelection();
                        ++rowIndex;
                    }
                }
                EPAveragesSpikeDataGridView.AutoResizeColumns();
            }
            // Marks the toggle as consumed so later updates reuse the grid until the visibility
            // changes again.
            noChangeInMeasureVisibility = true;
        }

        private void UpdateTableValuesFromLogic()
        {
            lock (logic.dataLock)
            {
                // With no data yet the grid keeps its names and last values; nothing is cleared.
                if (logic.epData == null)
                {
                    PDebug.Tag(this, "logic.epData is null");
                    return;
                }
            }

            int channel = 0;
            // The channel is read under ssLock, separately from the data lock taken below.
            lock (logic.ssLock)
                channel = logic.settings.Channel;

            lock (logic.dataLock)
            {

                int rowtoProcess = 0;
                //
                // iterate measures (row)
                //
                for (int i = 0; i < currentNumRows; i++)
                {

                    int index = 0;
                    //
                    // iterate phases (data columns)
                    //
                    for (int j = 0; j < currentNumDataCols; j++)
                    {
                        // Column 0 holds the name; for phase j the average goes to column 2j+1 and
                        // the stdev to 2j+2, so phase 1 fills columns 3 and 4.
                        index++;
                        //
                        // average value
                        //
                        if (!Double.IsNaN(logic.epData.epAverages[channel][i][j]))
                        {
                            // Values are shown with two decimals, so 3.14159 appears as "3.14".
                            EPAveragesSpikeDataGridView[index, rowtoProcess].Value = String.Format("{0:0.00}", logic.epData.epAverages[channel][i][j]);
                        }
                        else
                        {
                            EPAveragesSpikeDataGridView[index, rowtoProcess].Value = "---";
                        }
                        index++;

                        //
                        // standard deviation
                        //
                        if (!Double.IsNaN(logic.epData.epStdDevs[channel][i][j]))
                        {
                            EPAveragesSpikeDataGridView[index, rowtoProcess].Value = String.Format("{0:0.00}", logic.epData.epStdDevs[channel][i][j]);
                        }
                        else
                        {
                            EPAveragesSpikeDataGridView[index, rowtoProcess].Value = "---";
                        }
                    }
                    // Rows advance with measures one for one, hidden rows included, matching the
                    // layout built earlier.
                    rowtoProcess++;
                }
            }

            //
            // auto-size the columns to show full values
            //
            EPAveragesSpikeDataGridView.AutoResizeColumns();

        }

        private void UpdateChartFromLogic()
        {
            //
            // no data to show if there are no measure names
            //
            lock (logic.ssLock)
            {
                if (logic.settings.MeasureNames == null)
                {
                    return;
                }
            }


            int channel = 0;
            int numPhases = 0;
            int numMeasures = 0;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                numPhases = logic.settings.NumPhases;
                // Counts are taken under the lock and then used without it while the plots are
                // rebuilt.
                numMeasures = logic.settings.MeasureNames[channel].Length;

            }

            //
            // controls zooming abilities
            //
            ConfigureZooming();

            // Every plot, including the designer plot and old error bars, is removed in reverse
            // order so the indices still to visit are unaffected, then disposed.
            for (int i = EPAveragesScatterGraph.Plots.Count - 1; i >= 0; --i)
            {
                NationalInstruments.UI.ScatterPlot plottoremove = EPAveragesScatterGraph.Plots[i];
                EPAveragesScatterGraph.Plots.Remove(plottoremove);   // must remove plot from chart or process crashes with "Ambiguous internal C# type mapping exception"
                plottoremove.Dispose();
                plottoremove = null;
            }

            // Clears any remaining data before the fresh plots are added.
            EPAveragesScatterGraph.ClearData();

            int rowIndex = 0;
            for (int i = 0; i < numMeasures; ++i)
            {
                //
                // don't create plot lines for hidden measures
                //
                lock (logic.ssLock)
                {
                    // rowIndex advances with i on both paths, so the hidden check always uses the
                    // current measure's index.
                    if (logic.settings.GetHiddenMeasure(rowIndex))
                    {
                        ++rowIndex;
                        continue;
                    }
                }
                ++rowIndex;
                NationalInstruments.UI.ScatterPlot plot = null;
                Color plotColor;
                if (logic.StorageFormat == TypeEPAverages.EPAveragesStorageFormat.EPS)
                    plotColor = Display.EPLineColors[i % Display.LineColors.Length];
                else
                    plotColor = Display.LineColors[i % Display.LineColors.Length];

                // Passes logic.epData, which CreateNewMeasurePlot checks for null before reading.
                plot = CreateNewMeasurePlot(channel, numPhases, i, logic.epData, plotColor);
                if (plot != null)
                {
                    // Axes are adjusted only after a plot was actually added; a null return skips
                    // both adjustments.
                    ShiftYAxisDown();

                    ShrinkPlotHorizontally();
                }
            }
        }

        private double lastXMin = double.NaN;
        /// <summary>
        /// Maximum from the last horizontal padding, used to avoid padding an axis that still
        /// reports that maximum.
        /// </summary>
        private double lastXMax = double.NaN;
        /// <summary>
        /// False after a hide checkbox toggle, which makes the next layout update rebuild the grid.
        /// </summary>
        private bool noChangeInMeasureVisibility = true;
        /// <summary>
        /// Updates the settings of the GUI from the logic SettingsStruct.  This
        /// is usually a result of the logic calling FireSubscriberCallback after 
        /// a device or settings change event.
        /// 
        /// Base implementation wraps the call to SetSettings_OnGuiThread in an Invoke 
        /// call.
        /// 
        /// SetSettings() is marked virtual, and can be replaced by a subclass GUI
        /// as required.
        /// </summary>
        override protected void SetSettings_OnGuiThread()
        {
            // The nested locks on ssLock in the called methods are fine, since C# lock is
            // re-entrant for the same thread.
            lock (logic.ssLock)
            {

                UpdateActiveChannels();

                UpdateSelectedChannel();

                UseLastXPointsCheckBox.Checked = logic.settings.UseLastXPoints;
                // Writes the text rather than a selected index, so a count that is not in the
                // drop-down list still shows.
                LastXPointsCheckBox.Text = logic.settings.LastXPoints.ToString();
            }
        }

        /// <summary>
        /// Flushes any pending edits in the GUI by applying the setting back into the 
        /// logic's settings structure and outputting the changes to the device.
        /// </summary>
        override protected void FlushModifications_OnGuiThread()
        {
            // Applies any channel or point count typed but not yet committed with Enter or by
            // leaving the box.
            ProcessNewChannel();

            // Passing null is fine because the handler reads only the combo text.
            LastXPointsCheckBox_SelectedIndexChanged(null, null);
        }

        #endregion

        #region consumer helpers

        /// <summary>
        /// Fills the combo with 1-based labels: all 64 channels when the array is null or has no
        /// true entry, otherwise only the active ones in index order, so [F,T,T] gives "2","3".
        /// </summary>
        private void PopulateChannelSelector(bool[] activeChannels)
        {
            int activeChannelCount = 0;
            if (activeChannels != null)
            {
                for (int i = 0; i < activeChannels.Length; ++i)
                {
                    if (activeChannels[i])
                        ++activeChannelCount;
                }
            }

            if ((activeChannels == null) || (activeChannelCount == 0))
            {
                ChannelComboBox.Items.Clear();

                //
                // active channel list off, show all channels
                //
                for (int i = 0; i < 64; i++)
                {
                    string channelNumberString = String.Format("{0}", i + 1);
                    ChannelComboBox.Items.Add(channelNumberString);
                }
            }
            else
            {
                ChannelComboBox.Items.Clear();

                for (int i = 0; i < activeChannels.Length; ++i)
                {
                    if (activeChannels[i])
                    {
                        string channelNumberString = String.Format("{0}", i + 1);
                        ChannelComboBox.Items.Add(channelNumberString);
                    }
                }
            }
        }

        /// <summary>
        /// Converts the 0-based logic channel into a combo index by counting active channels before
        /// it. With active [T,F,T,T] and channel 2, one active channel precedes it, so index 1
        /// ("3") is selected.
        /// </summary>
        private void SetChannelSelection(int logicChannel, bool[] activeChannels)
        {
            // A null array means the combo lists all channels in order, so the channel index is
            // the combo index.
            if (activeChannels == null)
            {
                ChannelComboBox.SelectedIndex = logicChannel;
                return;
            }

            int mappedIndex = 0;
            int postMappedIndex = -1;  // assume no channels are on
            for (int i = 0; i < activeChannels.Length; ++i)
            {
                if (i == logicChannel)
                {
                    if (activeChannels[i])
                        postMappedIndex = mappedIndex;
                    else
                        postMappedIndex = -1;

                    break;
                }

                if (activeChannels[i])
                    ++mappedIndex;

            }

            // An inactive or out-of-range channel falls back to the first listed entry when the
            // combo has any items.
            if ((postMappedIndex == -1) && (ChannelComboBox.Items.Count > 0))
            {
                ChannelComboBox.SelectedIndex = 0;
                return;
            }

            ChannelComboBox.SelectedIndex = postMappedIndex;


        }

        /// <summary>
        /// Pads the x range by 10% so the end points are not drawn on the plot border. From 0..2
        /// with no prior padding: max 2.2, min 0 − 0.22 = −0.22.
        /// </summary>
        private void ShrinkPlotHorizontally()
        {
            //get the value of X axis max of the main plot
            double XaxisMaximum = EPAveragesScatterGraph.XAxes[0].Range.Maximum;
            double XaxisMinimum = EPAveragesScatterGraph.XAxes[0].Range.Minimum;
            // When the axis still reports the maximum padded last time, no further padding is
            // applied, so the range does not keep widening.
            if (XaxisMaximum != lastXMax)
            {
                XaxisMaximum = XaxisMaximum + (double)0.1 * Math.Abs(XaxisMaximum);
                XaxisMinimum = XaxisMinimum - (double)0.1 * Math.Abs(XaxisMaximum);
            }
            XaxisMaximum = Math.Round(XaxisMaximum, 2);
            XaxisMinimum = Math.Round(XaxisMinimum, 2);
            lastXMax = XaxisMaximum;

            // Invalid or inverted limits are logged and the range is left unchanged.
            if (Double.IsNaN(XaxisMinimum) || Double.IsNaN(XaxisMaximum) ||
                Double.IsInfinity(XaxisMinimum) || Double.IsInfinity(XaxisMaximum) ||
                (XaxisMinimum >= XaxisMaximum))
            {
                PDebug.Tag("NationalIntrumentsAids", String.Format("Invalid range limits: xmin: {0}, xmax: {1}",
                    XaxisMinimum, XaxisMaximum));
            }
            else
            {
                EPAveragesScatterGraph.XAxes[0].Range = new Range(XaxisMinimum, XaxisMaximum);
            }
        }

        /// <summary>
        /// Raises the y maximum by half the larger of |min| and |max| to leave room above the
        /// points and error bars. For −1..4: 4 + 0.5 × 4 = 6, giving −1..6.
        /// </summary>
        private void ShiftYAxisDown()
        {
            double YaxisMaximum = EPAveragesScatterGraph.YAxes[0].Range.Maximum;
            double YaxisMinimum = EPAveragesScatterGraph.YAxes[0].Range.Minimum;
            if (Math.Abs(YaxisMinimum) > Math.Abs(YaxisMaximum))
                YaxisMaximum = YaxisMaximum + 0.5 * Math.Abs(YaxisMinimum);
            else
                YaxisMaximum = YaxisMaximum + 0.5 * Math.Abs(YaxisMaximum);
            YaxisMaximum = Math.Round(YaxisMaximum, 2);
            YaxisMinimum = Math.Round(YaxisMinimum, 2);

            // As for x, a range that is not finite or is inverted is logged and left unchanged.
            if (Double.IsNaN(YaxisMinimum) || Double.IsNaN(YaxisMaximum) ||
                Double.IsInfinity(YaxisMinimum) || Double.IsInfinity(YaxisMaximum) ||
                (YaxisMinimum >= YaxisMaximum))
            {
                PDebug.Tag("NationalIntrumentsAids", String.Format("Invalid range limits: ymin: {0}, ymax: {1}",
                    YaxisMinimum, YaxisMaximum));
            }
            else
            {
                EPAveragesScatterGraph.YAxes[0].Range = new Range(YaxisMinimum, YaxisMaximum);
            }

        }

        private void AddNewShiftedLegendItem(int measure, Color plotColor, int numMeasures)
        {
            XYPointAnnotation p1Name = new XYPointAnnotation(EPAveragesScatterGraph.XAxes[0], EPAveragesScatterGraph.YAxes[0],
                                                             EPAveragesScatterGraph.XAxes[0].Range.Maximum,
                                                             EPAveragesScatterGraph.YAxes[0].Range.Maximum);
            p1Name.Caption = "Shifted " + logic.settings.MeasureNames[logic.settings.Channel][measure];
            p1Name.CaptionForeColor = plotColor;
            p1Name.ArrowVisible = false;
            p1Name.CaptionVisible = true;
            p1Name.CaptionZOrder = AnnotationZOrder.Overlay;
            p1Name.CaptionAlignment = new AnnotationCaptionAlignment(BoundsAlignment.TopLeft, 2.0F, (numMeasures + measure) * 12);
            p1Name.ShapeVisible = false;
            EPAveragesScatterGraph.Annotations.Add(p1Name);
        }

        /// <summary>
        /// Creates a new line segment in the graph for the passed in measure.
        /// </summary>
        /// <param name="measure"></param>
        private NationalInstruments.UI.ScatterPlot CreateNewMeasurePlot(int currentChannel, int newNumPhases, int measure, EPAverages epData, Color plotColor)
        {
            try
            {
                // Only the null check is done here; the reads below take dataLock again.
                lock (logic.dataLock)
                {
                    if (epData == null)
                    {
                        PDebug.Tag(this, "logic.epData is null");
                        return null;
                    }
                }

                // Measure lines are width 2 with 10-pixel points; error bars use 1 and 3.
                NationalInstruments.UI.ScatterPlot plot = CreateNewPlot(measure, 2, 10, plotColor);

                //
                // no shifting, so each phase starts at integer coordinates
                //
                double average;
                // Points use the phase index as x (0, 1, 2...), so each phase sits on an integer
                // tick.
                lock (logic.dataLock)
                {
                    for (int phase = 0; phase < newNumPhases; phase++)
                    {
                        average = epData.epAverages[currentChannel][measure][phase];
                        // Non-finite averages are left out, so the line joins the neighbouring
                        // finite phases and no error bar is drawn for the skipped phase.
                        if (!Double.IsNaN(average) && !Double.IsInfinity(average))
                        {
                            plot.PlotXYAppend(phase, average);

                            //
                            // plot the error bars
                            //
                            PlotErrorBar(currentChannel, phase, measure, average, plotColor);
                        }
                    }
                }

                // Added to the graph only after all points and error bars are appended.
                EPAveragesScatterGraph.Plots.Add(plot);
                return plot;
            }
            catch (ArgumentException ex)
            {
                // An ArgumentException is logged and the measure gets no line; the error bars
                // already added stay on the graph.
                PDebug.Tag(this, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Binds the plot to the graph's first axes so it shares the scale set by
        /// ShrinkPlotHorizontally and ShiftYAxisDown.
        /// </summary>
        private NationalInstruments.UI.ScatterPlot CreateNewPlot(int measure, int lineWidth, int circleWidth, Color plotColor)
        {
            NationalInstruments.UI.ScatterPlot plot = new NationalInstruments.UI.ScatterPlot();
            plot.XAxis = EPAveragesScatterGraph.XAxes[0];
            plot.YAxis = EPAveragesScatterGraph.YAxes[0];

            // set color and width of lines between data points 
            plot.LineStyle = LineStyle.Solid;
            plot.LineColor = plotColor;
            plot.LineWidth = lineWidth;

            // set appearance of data points
            plot.PointStyle = PointStyle.SolidCircle;
            plot.PointColor = plot.LineColor;
            plot.PointSize = new System.Drawing.Size(circleWidth, circleWidth);

            // enable tool tip for data points, for at least for ancient plot
            plot.ToolTipsEnabled = true;
            // The plot is returned unattached; callers add it to the graph.
            return plot;
        }

        /// <summary>
        /// Plots an error bar above and below the current online fixed interval average.
        /// </summary>
        /// <param name="phase"></param>
        /// <param name="measure"></param>
        private void PlotErrorBar(int currentChannel, int phase, int measure, double average, Color plotColor)
        {
            try
            {
                // Each error bar is its own two-point plot, which draws a vertical segment at the
                // phase's x.
                NationalInstruments.UI.ScatterPlot errorBarPlot = CreateNewPlot(measure, 1, 3, plotColor);
                double standardDev;

                lock (logic.dataLock)
                    standardDev = logic.epData.epStdDevs[currentChannel][measure][phase];

                //
                // don't plot error bars for NaN or zero standard deviations
                // NaN standard deviations mean the population size was smaller
                // than the measure count
                //
                if (Double.IsNaN(standardDev) || Double.IsInfinity(standardDev) || (standardDev == 0))
                    return;

                // For average 5 and sd 1.5 at phase 1, the segment runs from (1, 6.5) to (1, 3.5).
                errorBarPlot.PlotXYAppend(phase, average + standardDev);
                errorBarPlot.PlotXYAppend(phase, average - standardDev);

                EPAveragesScatterGraph.Plots.Add(errorBarPlot);
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the bar is left out without stopping the caller.
                PDebug.Tag(this, ex.Message);
            }

        }

        private void ConfigureZooming()
        {
            //
            // allow zooming on: x, y, x+y and around a point, panning and dragging annotation captions
            //
            EPAveragesScatterGraph.InteractionMode = GraphInteractionModes.ZoomX | GraphInteractionModes.ZoomY | GraphInteractionModes.ZoomXY |
                GraphInteractionModes.ZoomAroundPoint | GraphInteractionModes.PanX | GraphInteractionModes.PanY |
                GraphInteractionModes.DragAnnotationCaption;
        }

        private void ChannelComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Channel selection, Enter and leaving the box all go through ProcessNewChannel, whose
            // same-channel check keeps repeated triggers from redrawing.
            ProcessNewChannel();
        }

        private void ChannelComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                ProcessNewChannel();

        }

        private void ChannelComboBox_Leave(object sender, EventArgs e)
        {
            ProcessNewChannel();
        }
        /// <summary>
        /// Takes the 1-based combo text, checks that it is a number in 1..64, stores it 0-based and
        /// redraws before announcing the change. Text that is not a number or is out of range is
        /// replaced by the current channel.
        /// </summary>
        private void ProcessNewChannel()
        {
            int tmpVal = -1;
            bool success = Int32.TryParse(ChannelComboBox.Text, out tmpVal);
            if (!success)
            {
                lock (logic.ssLock)
                    ChannelComboBox.Text = (logic.settings.Channel + 1).ToString();

                return;
            }

            if ((tmpVal < 1) || (tmpVal > 64))
            {
                MessageBox.Show(this, String.Format("Valid range is [{0}, {1}].", 1, 64));

                lock (logic.ssLock)
                    ChannelComboBox.Text = (logic.settings.Channel + 1).ToString();

                return;
            }

            lock (logic.ssLock)
            {
                // An unchanged channel returns early, so no redraw and no settings event.
                if ((logic.settings.Channel + 1) == tmpVal)
                    return;

                logic.settings.Channel = tmpVal - 1;
            }

            // Redraws before FireSettingsChanged, so the panel already shows the new channel when
            // the change is announced.
            UpdateDisplay();

            FireSettingsChanged();
        }

        private void copyImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clipboard.Clear();
            // The clipboard is cleared first so it holds only the graph image afterwards.
            EPAveragesScatterGraph.ToClipboard();
        }

        private void UseLastXPointsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                // Only stores the flag; it fires no settings event and does not redraw.
                logic.settings.UseLastXPoints = UseLastXPointsCheckBox.Checked;
            }
        }

        /// <summary>
        /// Zero and positive counts are accepted; text that is not a number or is negative is
        /// replaced by the stored value. An unchanged value fires no event.
        /// </summary>
        private void LastXPointsCheckBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int tempVal = -1;
            bool success = Int32.TryParse(LastXPointsCheckBox.Text, out tempVal);
            if (!success || (tempVal < 0))
            {
                lock (logic.ssLock)
                    LastXPointsCheckBox.Text = logic.settings.LastXPoints.ToString();

                return;
            }

            lock (logic.ssLock)
            {
                if (logic.settings.LastXPoints == tempVal)
                    return;

                logic.settings.LastXPoints = tempVal;
            }

            FireSettingsChanged();
        }

        private void LastXPointsCheckBox_Leave(object sender, EventArgs e)
        {
            // Leaving the box commits typed text the same way a list selection does.
            LastXPointsCheckBox_SelectedIndexChanged(null, null);
        }

        private void LastXPointsCheckBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                LastXPointsCheckBox_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// ItemCheck fires before the box changes, so e.NewValue is the state about to apply;
        /// checked means hidden. e.Index matches the measure row because the list is built in row
        /// order.
        /// </summary>
        private void HideMeasuresCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            bool checkedness = false;

            if (e.NewValue == CheckState.Checked)
                checkedness = true;

            lock (logic.ssLock)
                logic.settings.SetHiddenMeasure(e.Index, checkedness);

            // Forces the next layout update to rebuild so the grid rows and plots reflect the new
            // visibility.
            noChangeInMeasureVisibility = false;
            FireSettingsChanged();
        }

        private void ComputeEPAveragesSplitContainer_SplitterMoved(object sender, SplitterEventArgs e)
        {
            //
            // the splitter gets moved automatically when UpdateDisplay is first called,
            // so ignore the first two requests to move the slider
            //
            if (numSpitterSets < 2)
            {
                numSpitterSets++;
                return;
            }

            lock (logic.ssLock)
            {
                // The saved distance is reapplied by UpdateDisplay_OnGuiThread.
                logic.settings.SplitterDistance = ComputeEPAveragesSplitContainer.SplitterDistance;
            }
            FireSettingsChanged();
        }

        private void AveCheckBox_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void EPAveragesScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            int delta = e.Delta;            // delta will generally be +120 or -120
            bool[] channels;
            int currentChannel;
            lock (logic.ssLock)
            {
                // The channel flags and current channel are read together under one lock so they
                // match each other.
                channels = logic.settings.ActiveChannels_cpy;
                currentChannel = logic.settings.Channel;
            }

            // find the next active channels from current to left (lower index of array)
            int leftChannel = currentChannel;
            int rightChannel = currentChannel;
            // Searches for the nearest active channel below the current one; if there is none,
            // leftChannel stays on the current channel.
            for (int i = currentChannel - 1; i >= 0; --i)
            {
                if (channels[i])
                {
                    leftChannel = i;
                    break;
                }
            }

            // find the next active channels from current to right (higher index of array)
            for (int i = currentChannel + 1; i < channels.Length; ++i)
            {
                if (channels[i])
                {
                    rightChannel = i;
                    break;
                }
            }
            
            // determine direction to move: positive delta => next channel to the left
            currentChannel = (delta > 0) ? leftChannel : rightChannel;

            // Writes the 1-based label so ProcessNewChannel validates and applies it like typed
            // input.
            ChannelComboBox.Text = (currentChannel + 1).ToString();

            // trick the UI into thinking you typed a new value

            ProcessNewChannel();
        }
        #endregion
    }
}
