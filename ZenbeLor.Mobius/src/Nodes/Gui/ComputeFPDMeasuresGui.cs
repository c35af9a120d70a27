/*
 * Builds an eight-chart FPD screen and keeps it in step with the node's settings and results. The
 * constructor lays out a 2x4 grid of waveform sub-GUIs; each is bound to the matching
 * DisplaySpikesNode entry and is given a block of channels and a chart number. The settings boxes,
 * chart cursors and splitter write into logic.settings under ssLock and then fire a settings
 * change. SetSettings_OnGuiThread does the reverse, copying stored values back into the controls.
 * UpdateDisplay_OnGuiThread copies the FPD results under dataLock and refills the table with one
 * row per active channel.
 */
using System;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    /// <summary>
    /// Screen of the FPD node: the 2x4 spike-waveform charts of its display sub-nodes, one per
    /// group of 8 channels, whose cursors split each beat of that group into its first and last
    /// peak; the measure settings; and a table of the latest results per active channel.
    /// </summary>
    public class ComputeFPDMeasuresGui : BaseNodeGui
    {
        private const int numRows = 2;
        private const int numCols = 4;
        private const int channelsPerChart = 8;

        private ComputeFPDMeasuresNode logic;
        /// <summary>
        /// Indexed by chart number (row * numCols + col), which is the same index used in
        /// settings.CursorPosition_ms.
        /// </summary>
        private DisplayExtractedSpikesWaveformsGui[] charts = new DisplayExtractedSpikesWaveformsGui[numRows * numCols];

        private void InitializeComponent()
        {
            this.SettingsPanel = new System.Windows.Forms.Panel();
            this.ComputeForLabel = new System.Windows.Forms.Label();
            this.ComputeForComboBox = new System.Windows.Forms.ComboBox();
            this.FirstPeakLabel = new System.Windows.Forms.Label();
            this.FirstPeakComboBox = new System.Windows.Forms.ComboBox();
            this.BrcFpdLabel = new System.Windows.Forms.Label();
            this.BrcFpdComboBox = new System.Windows.Forms.ComboBox();
            this.FPDSplitContainer = new System.Windows.Forms.SplitContainer();
            this.ChartsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.ResultsGridView = new System.Windows.Forms.DataGridView();
            this.contentPanel.SuspendLayout();
            this.SettingsPanel.SuspendLayout();
            this.FPDSplitContainer.Panel1.SuspendLayout();
            this.FPDSplitContainer.Panel2.SuspendLayout();
            this.FPDSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ResultsGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.FPDSplitContainer);
            this.contentPanel.Controls.Add(this.SettingsPanel);
            this.contentPanel.Size = new System.Drawing.Size(1590, 560);
            // 
            // SettingsPanel
            // 
            this.SettingsPanel.Controls.Add(this.ComputeForLabel);
            this.SettingsPanel.Controls.Add(this.ComputeForComboBox);
            this.SettingsPanel.Controls.Add(this.FirstPeakLabel);
            this.SettingsPanel.Controls.Add(this.FirstPeakComboBox);
            this.SettingsPanel.Controls.Add(this.BrcFpdLabel);
            this.SettingsPanel.Controls.Add(this.BrcFpdComboBox);
            this.SettingsPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.SettingsPanel.Location = new System.Drawing.Point(0, 0);
            this.SettingsPanel.Name = "SettingsPanel";
            this.SettingsPanel.Size = new System.Drawing.Size(1590, 30);
            this.SettingsPanel.TabIndex = 0;
            // 
            // ComputeForLabel
            // 
            this.ComputeForLabel.AutoSize = true;
            this.ComputeForLabel.Location = new System.Drawing.Point(3, 9);
            this.ComputeForLabel.Name = "ComputeForLabel";
            this.ComputeForLabel.Size = new System.Drawing.Size(111, 13);
            this.ComputeForLabel.TabIndex = 0;
            this.ComputeForLabel.Text = "Compute every (mins)";
            // 
            // ComputeForComboBox
            // 
            this.ComputeForComboBox.FormattingEnabled = true;
            this.ComputeForComboBox.Items.AddRange(new object[] {
            "0.5",
            "1",
            "2",
            "5",
            "10"});
            this.ComputeForComboBox.Location = new System.Drawing.Point(120, 5);
            this.ComputeForComboBox.Name = "ComputeForComboBox";
            this.ComputeForComboBox.Size = new System.Drawing.Size(60, 21);
            this.ComputeForComboBox.TabIndex = 1;
            this.ComputeForComboBox.SelectionChangeCommitted += new System.EventHandler(this.ComputeForComboBox_Commit);
            this.ComputeForComboBox.Leave += new System.EventHandler(this.ComputeForComboBox_Commit);
            // 
            // FirstPeakLabel
            // 
            this.FirstPeakLabel.AutoSize = true;
            this.FirstPeakLabel.Location = new System.Drawing.Point(200, 9);
            this.FirstPeakLabel.Name = "FirstPeakLabel";
            this.FirstPeakLabel.Size = new System.Drawing.Size(55, 13);
            this.FirstPeakLabel.TabIndex = 2;
            this.FirstPeakLabel.Text = "First peak";
            // 
            // FirstPeakComboBox
            // 
            this.FirstPeakComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FirstPeakComboBox.FormattingEnabled = true;
            this.FirstPeakComboBox.Items.AddRange(new object[] {
            "Maximum",
            "Minimum",
            "Peak-to-peak"});
            this.FirstPeakComboBox.Location = new System.Drawing.Point(261, 5);
            this.FirstPeakComboBox.Name = "FirstPeakComboBox";
            this.FirstPeakComboBox.Size = new System.Drawing.Size(95, 21);
            this.FirstPeakComboBox.TabIndex = 3;
            this.FirstPeakComboBox.SelectionChangeCommitted += new System.EventHandler(this.MethodComboBox_SelectionChangeCommitted);
            // 
            // BrcFpdLabel
            // 
            this.BrcFpdLabel.AutoSize = true;
            this.BrcFpdLabel.Location = new System.Drawing.Point(376, 9);
            this.BrcFpdLabel.Name = "BrcFpdLabel";
            this.BrcFpdLabel.Size = new System.Drawing.Size(94, 13);
            this.BrcFpdLabel.TabIndex = 4;
            this.BrcFpdLabel.Text = "Rate-corrected FPD";
            // 
            // BrcFpdComboBox
            // 
            this.BrcFpdComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.BrcFpdComboBox.FormattingEnabled = true;
            this.BrcFpdComboBox.Items.AddRange(new object[] {
            "Bazett",
            "Fridericia"});
            this.BrcFpdComboBox.Location = new System.Drawing.Point(480, 5);
            this.BrcFpdComboBox.Name = "BrcFpdComboBox";
            this.BrcFpdComboBox.Size = new System.Drawing.Size(95, 21);
            this.BrcFpdComboBox.TabIndex = 5;
            this.BrcFpdComboBox.SelectionChangeCommitted += new System.EventHandler(this.MethodComboBox_SelectionChangeCommitted);
            // 
            // FPDSplitContainer
            // 
            this.FPDSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FPDSplitContainer.Location = new System.Drawing.Point(0, 30);
            this.FPDSplitContainer.Name = "FPDSplitContainer";
            this.FPDSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // FPDSplitContainer.Panel1
            // 
            this.FPDSplitContainer.Panel1.Controls.Add(this.ChartsTableLayoutPanel);
            // 
            // FPDSplitContainer.Panel2
            // 
            this.FPDSplitContainer.Panel2.Controls.Add(this.ResultsGridView);
            this.FPDSplitContainer.Size = new System.Drawing.Size(1590, 530);
            this.FPDSplitContainer.SplitterDistance = 345;
            this.FPDSplitContainer.TabIndex = 1;
            this.FPDSplitContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.FPDSplitContainer_SplitterMoved);
            // 
            // ChartsTableLayoutPanel
            // 
            this.ChartsTableLayoutPanel.ColumnCount = numCols;
            this.ChartsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.ChartsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.ChartsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.ChartsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.ChartsTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ChartsTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.ChartsTableLayoutPanel.Name = "ChartsTableLayoutPanel";
            this.ChartsTableLayoutPanel.RowCount = numRows;
            this.ChartsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ChartsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ChartsTableLayoutPanel.Size = new System.Drawing.Size(1590, 345);
            this.ChartsTableLayoutPanel.TabIndex = 0;
            // 
            // ResultsGridView
            // 
            this.ResultsGridView.AllowUserToAddRows = false;
            this.ResultsGridView.AllowUserToDeleteRows = false;
            this.ResultsGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ResultsGridView.Columns.Add("Channel", "Channel");
            this.ResultsGridView.Columns.Add("Fpd", "FPD (ms)");
            this.ResultsGridView.Columns.Add("FpdSD", "+/- sd");
            this.ResultsGridView.Columns.Add("Cfpd", "cFPD (ms)");
            this.ResultsGridView.Columns.Add("CfpdSD", "+/- sd");
            this.ResultsGridView.Columns.Add("FirstPeak", "First peak (uV)");
            this.ResultsGridView.Columns.Add("Isi", "Interspike (ms)");
            this.ResultsGridView.Columns.Add("Bpm", "Beats/min");
            this.ResultsGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ResultsGridView.Location = new System.Drawing.Point(0, 0);
            this.ResultsGridView.Name = "ResultsGridView";
            this.ResultsGridView.ReadOnly = true;
            this.ResultsGridView.RowHeadersVisible = false;
            this.ResultsGridView.Size = new System.Drawing.Size(1590, 181);
            this.ResultsGridView.TabIndex = 0;
            // 
            // ComputeFPDMeasuresGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(800, 400);
            this.Name = "ComputeFPDMeasuresGui";
            this.Size = new System.Drawing.Size(1590, 587);
            this.contentPanel.ResumeLayout(false);
            this.SettingsPanel.ResumeLayout(false);
            this.SettingsPanel.PerformLayout();
            this.FPDSplitContainer.Panel1.ResumeLayout(false);
            this.FPDSplitContainer.Panel2.ResumeLayout(false);
            this.FPDSplitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ResultsGridView)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel SettingsPanel;
        private System.Windows.Forms.Label ComputeForLabel;
        private System.Windows.Forms.ComboBox ComputeForComboBox;
        private System.Windows.Forms.Label FirstPeakLabel;
        private System.Windows.Forms.ComboBox FirstPeakComboBox;
        private System.Windows.Forms.Label BrcFpdLabel;
        private System.Windows.Forms.ComboBox BrcFpdComboBox;
        private System.Windows.Forms.SplitContainer FPDSplitContainer;
        private System.Windows.Forms.TableLayoutPanel ChartsTableLayoutPanel;
        private System.Windows.Forms.DataGridView ResultsGridView;

        public ComputeFPDMeasuresGui()
        {
        }

        public ComputeFPDMeasuresGui(BaseNodeLogic nodeLogic) : base(nodeLogic)
        {
            logic = (ComputeFPDMeasuresNode)nodeLogic;
            InitializeComponent();

            // Chart n shows channels 8n..8n+7, and its cursor is the FPD cursor of that group.
            for (int row = 0; row < numRows; row++)
            {
                for (int col = 0; col < numCols; col++)
                {
                    // Row-major numbering: row 1, col 2 gives chart 6, so the sub-GUI receives
                    // bounds 48 and 56 and chart number 6.
                    int chart = row * numCols + col;
                    DisplayExtractedSpikesWaveformsGui gui = new DisplayExtractedSpikesWaveformsGui(logic.DisplaySpikesNode[row, col],
                        chart * channelsPerChart, (chart + 1) * channelsPerChart, chart);
                    // Registers the new sub-GUI as the UI of its display sub-node.
                    logic.DisplaySpikesNode[row, col].SetNodeUiInterface(gui);
                    gui.Title = "";
                    gui.Dock = DockStyle.Fill;
                    gui.CursorChangedPosition += new EventHandler(Chart_CursorChangedPosition);
                    gui.SettingsChanged += new EventHandler(Chart_SettingsChanged);
                    ChartsTableLayoutPanel.Controls.Add(gui, col, row);
                    charts[chart] = gui;
                }
            }

            // Runs after every chart exists, because applying settings sets each chart's cursor.
            SetSettings();
        }

        protected override void SetSettings_OnGuiThread()
        {
            double[] cursors;
            int splitterPosition;
            // Values are read under the lock and applied to the controls after it is released; the
            // cursor array is cloned so later edits to the settings don't change this snapshot.
            lock (logic.ssLock)
            {
                ComputeForComboBox.Text = logic.settings.ComputeForValue_mins.ToString();
                FirstPeakComboBox.SelectedItem = logic.settings.FirstPeakComputeMethod;
                BrcFpdComboBox.SelectedItem = logic.settings.BrcFpdComputeMethod;
                cursors = (double[])logic.settings.CursorPosition_ms.Clone();
                splitterPosition = logic.settings.SplitterPosition;
            }

            // Bounded by both lengths, so a shorter stored cursor array leaves the remaining
            // charts' cursors unchanged.
            for (int i = 0; i < charts.Length && i < cursors.Length; i++)
                charts[i].SetCursor(cursors[i]);

            // A stored position of 0, or one not smaller than the container height, is ignored and
            // the current split is kept.
            if (splitterPosition > 0 && splitterPosition < FPDSplitContainer.Height)
                FPDSplitContainer.SplitterDistance = splitterPosition;
        }

        protected override void UpdateDisplay_OnGuiThread()
        {
            FPDData fpd;
            bool[] activeChannels;
            lock (logic.dataLock)
            {
                // Both arrays are cloned under dataLock so the table is filled without holding the
                // lock.
                fpd = (FPDData)logic.settings.FPD.Clone();
                activeChannels = (bool[])logic.settings.ActiveChannels_ref.Clone();
            }

            // The table is rebuilt on every update and inactive channels are skipped, so a row's
            // index is not its channel. The Channel column is 1-based, e.g. channel index 0 shows
            // as 1.
            ResultsGridView.Rows.Clear();
            for (int ch = 0; ch < fpd.NumChannels && ch < activeChannels.Length; ch++)
            {
                if (!activeChannels[ch])
                    continue;
                // "0.##" keeps at most two decimals and drops trailing zeros, e.g. 312.456 becomes
                // "312.46" and 300.0 becomes "300".
                ResultsGridView.Rows.Add(ch + 1,
                    fpd.FpdAverage_ms[ch].ToString("0.##"), fpd.FpdSD_ms[ch].ToString("0.##"),
                    fpd.CfpdAverage_ms[ch].ToString("0.##"), fpd.CfpdSD_ms[ch].ToString("0.##"),
                    fpd.FirstPeakAverage_uV[ch].ToString("0.##"),
                    fpd.InterspikeAverages_ms[ch].ToString("0.##"),
                    fpd.BeatsPerMinAverages[ch].ToString("0.##"));
            }
        }

        protected override void FlushModifications_OnGuiThread()
        {
            foreach (DisplayExtractedSpikesWaveformsGui chart in charts)
                chart.FlushModifications();
        }

        private void Chart_CursorChangedPosition(object sender, EventArgs e)
        {
            DisplayExtractedSpikesWaveformsGui chart = (DisplayExtractedSpikesWaveformsGui)sender;
            lock (logic.ssLock)
            {
                // The chart number picks which cursor slot the dragged chart writes.
                logic.settings.CursorPosition_ms[chart.ChartNumber] = chart.CursorPosition_ms;
            }
            FireSettingsChanged();
        }

        private void Chart_SettingsChanged(object sender, EventArgs e)
        {
            FireSettingsChanged();
        }

        private void ComputeForComboBox_Commit(object sender, EventArgs e)
        {
            double mins;
            // This box is editable, so typed text is used when nothing in the list is selected.
            string text = ComputeForComboBox.SelectedIndex >= 0 ? ComputeForComboBox.SelectedItem.ToString() : ComputeForComboBox.Text;
            // Text such as "abc", "0" or "-1" restores the stored value, and no change is fired.
            if (!double.TryParse(text, out mins) || mins <= 0)
            {
                lock (logic.ssLock)
                    ComputeForComboBox.Text = logic.settings.ComputeForValue_mins.ToString();
                return;
            }

            lock (logic.ssLock)
            {
                // An unchanged value returns without firing a settings change; leaving the lock
                // block releases the lock.
                if (logic.settings.ComputeForValue_mins == mins)
                    return;
                logic.settings.ComputeForValue_mins = mins;
            }
            FireSettingsChanged();
        }

        private void MethodComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                // Both boxes share this handler, so both methods are written whichever box raised
                // it; an empty selection keeps the stored value.
                if (FirstPeakComboBox.SelectedItem != null)
                    logic.settings.FirstPeakComputeMethod = FirstPeakComboBox.SelectedItem.ToString();
                if (BrcFpdComboBox.SelectedItem != null)
                    logic.settings.BrcFpdComputeMethod = BrcFpdComboBox.SelectedItem.ToString();
            }
            FireSettingsChanged();
        }

        private void FPDSplitContainer_SplitterMoved(object sender, SplitterEventArgs e)
        {
            lock (logic.ssLock)
            {
                // Skips the event when the distance already matches what is stored.
                if (logic.settings.SplitterPosition == FPDSplitContainer.SplitterDistance)
                    return;
                logic.settings.SplitterPosition = FPDSplitContainer.SplitterDistance;
            }
            FireSettingsChanged();
        }
    }
}
