/*
 * Shows a 64-row grid of per-channel spike-extraction settings, a disable checkbox and a
 * per-channel spike-rate cap, and keeps them in step with the node's settings object. A cell edit
 * flows from CellEndEdit, which maps the column to a parameter, to a per-parameter setter. The
 * setter parses the text, normalizes its sign and checks its range. It then either stores the
 * value and calls FireSettingsChanged, or writes the stored value back into the cell.
 * UpdateTableEntriesFromLogic repaints every row from the settings in the other direction.
 * Right-click records a cell's value and column so the context menu can copy it to every row, and
 * every access to logic.settings takes logic.ssLock.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;
using NationalInstruments.DAQmx;

#endregion

namespace ZenbeLor.Mobius.Nodes.Gui
{
    /// <summary>
    /// GUI for the Extract Spikes node.
    /// </summary>
    public class ExtractSpikesGui : BaseNodeGui
    {
        /// <summary>
        /// Pre and post window bounds in milliseconds, used only by SetPrePostFromTableEntry; for
        /// example 0.05 or 1200 is rejected and the cell reverts to the stored value.
        /// </summary>
        private const double maxPre_ms = 1000.0;
        private const double minPre_ms = 0.1;
        private const double maxPost_ms = 1000.0;
        private const double minPost_ms = 0.1;

        /// <summary>
        /// Magnitude cap for both thresholds: positive values are accepted in [0, 1000] and
        /// negative values in [-1000, 0].
        /// </summary>
        private const double maxAbsThreshold_mV = 1000.0;

        /// <summary>
        /// Rows added by CreateNumberedGridRows; the repaint and Apply to All loop over the grid's
        /// row count, so they touch channel indices 0 to 63.
        /// </summary>
        private const int numChannelRows = 64;

        //Enumerate columns of data grid view
        private enum ExtractionParams { PosThresh = 1, NegThresh, Pre, Post };

        /// <summary>
        /// Value of cell to be applied to all cells
        /// </summary>
        private double applyToAllValue = 0;
        /// <summary>
        /// Column index of cell to be applied to all cells
        /// </summary>
        private int applyToAllCol = 0;

        /// <summary>
        /// Node whose settings this panel edits; only the constructor taking a node logic sets it.
        /// Its ssLock guards every read and write of settings here.
        /// </summary>
        private ExtractSpikesNode logic = null;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Columns 0 to 4 are Channel, PThreshold, NThreshold, Pre and Post, in the order
        /// InitializeComponent adds them, so a column index casts directly to an ExtractionParams
        /// value.
        /// </summary>
        private DataGridView SpikeDataGridView;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem applyToAllToolStripMenuItem;
        private DataGridViewTextBoxColumn Channel;
        private DataGridViewTextBoxColumn PThreshold;
        private DataGridViewTextBoxColumn NThreshold;
        private DataGridViewTextBoxColumn Pre;
        private DataGridViewTextBoxColumn Post;
        private CheckBox DisableCheckBox;
        private Label MaxSpikesChannelLabel;
        private ComboBox MaxSpikesComboBox;

        /// <summary>
        /// Create gui properties .
        /// </summary>
        public ExtractSpikesGui()
        {
        }

        /// <summary>
        /// Create gui properties and associate this gui with its logic.
        /// </summary>
        /// <param name="nodeLogic">Reference to the node logic.</param>
        public ExtractSpikesGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // The cast throws InvalidCastException if the node logic is not an ExtractSpikesNode.
            logic = (ExtractSpikesNode)nodeLogic;
            //Do not call CreateGuiProperties - not necessary to duplicate logic

            InitializeComponent();

            // Rows are added before SetSettings because the repaint only fills rows that already
            // exist; with none it would write nothing.
            CreateNumberedGridRows();
            SetSettings();
        }

        protected override void SetSettings_OnGuiThread()
        {
            // The grid repaint takes the lock itself, so the combo box update takes it separately
            // afterwards.
            UpdateTableEntriesFromLogic();

            lock (logic.ssLock)
            {
                MaxSpikesComboBox.Text = logic.settings.MaxSpikes.ToString();
                DisableCheckBox.Checked = logic.settings.DisableExtraction;
            }
        }

        protected override void UpdateDisplay_OnGuiThread()
        {
            PDebug.Tag(this, "Not implemented");
        }

        private void CreateNumberedGridRows()
        {
            for (int i = 0; i < numChannelRows; i++)
            {
                SpikeDataGridView.Rows.Add();
                // Column 0 shows a one-based number, while the row index stays the zero-based
                // channel passed to settings; row 0 shows 1.
                SpikeDataGridView.Rows[i].Cells[0].Value = i + 1;
            }
        }

        private void SpikeDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            int channelIndex = e.RowIndex;
            // Column 0 casts to 0, which matches no ExtractionParams member, so
            // UpdateLogicFromTableEntry ignores it.
            ExtractionParams param = (ExtractionParams)e.ColumnIndex;

            UpdateLogicFromTableEntry(channelIndex, param);
        }

        private void UpdateLogicFromTableEntry(int channel, ExtractionParams param)
        {
            int iParam = (int)param;

            // Pre and Post share one setter, which tells them apart by column number 3 or 4.
            if (param == ExtractionParams.PosThresh)
                SetPosThresholdFromTableEntry(channel, iParam);
            else if (param == ExtractionParams.NegThresh)
                SetNegThresholdFromTableEntry(channel, iParam);
            else if (param == ExtractionParams.Pre || param == ExtractionParams.Post)
                SetPrePostFromTableEntry(channel, (int)param);
        }

        /// <summary>
        /// Cell text goes through parse, sign and range checks before it is stored; only a stored
        /// value fires FireSettingsChanged. Any rejection restores the stored threshold into the
        /// cell.
        /// </summary>
        private void SetPosThresholdFromTableEntry(int channel, int col)
        {
            bool validValue = true;
            double value;

            object cellValue = SpikeDataGridView[col, channel].Value;
            // An empty or null cell means a threshold of 0, which the repaint shows as blank
            // again. Otherwise only a string value is parsed: any other type makes the as-cast
            // give null, TryParse fails and the stored value is restored.
            if (cellValue == null || string.IsNullOrEmpty(cellValue.ToString())) 
            { 
                validValue = true; 
                value = 0; 
            }
            else validValue = Double.TryParse(cellValue as string, out value); ;

            // Unparseable text is replaced by the stored threshold without notifying anyone.
            if (!validValue)
            {
                lock (logic.ssLock)
                {
                    SpikeDataGridView[col, channel].Value = logic.settings.GetPosThreshold_mV(channel);
                }
                return;
            }

            //Make value positive
            if (value < 0)
            {
                value = -value;
                // Negative input is mirrored: typing -5 stores 5, and the cell is rewritten so it
                // matches what is stored.
                SpikeDataGridView[col, channel].Value = value;
            }

            lock (logic.ssLock)
            {
                // After mirroring, the lower bound can only fail for NaN; 1500 fails the upper
                // bound and is restored below.
                if (0 <= value && value <= maxAbsThreshold_mV)
                    logic.settings.SetPosThreshold_mV(channel, value);
                else validValue = false;
            }

            if (!validValue)
            {
                //Restore logic value to data grid view
                lock (logic.ssLock)
                {
                    SpikeDataGridView[col, channel].Value = logic.settings.GetPosThreshold_mV(channel);
                }
                return;
            }

            FireSettingsChanged();
        }

        /// <summary>
        /// Mirror of the positive setter with the sign reversed: 5 becomes -5, and values are
        /// accepted in [-1000, 0]; empty means 0.
        /// </summary>
        private void SetNegThresholdFromTableEntry(int channel, int col)
        {
            bool validValue = true;
            double value;

            object cellValue = SpikeDataGridView[col, channel].Value;
            if (cellValue == null || string.IsNullOrEmpty(cellValue.ToString()))
            {
                validValue = true;
                value = 0;
            }
            else validValue = Double.TryParse(cellValue as string, out value); ;
      
            if (!validValue)
            {
                lock (logic.ssLock)
                {
                    SpikeDataGridView[col, channel].Value = logic.settings.GetNegThreshold_mV(channel);
                }
                return;
            }

            //Make value negative
            if (value > 0)
            {
                value = -value;
                SpikeDataGridView[col, channel].Value = value;
            }

            lock (logic.ssLock)
            {
                if (-maxAbsThreshold_mV <= value && value <= 0)
                    logic.settings.SetNegThreshold_mV(channel, value);
                else validValue = false;
            }

            if (!validValue)
            {
                //Restore logic value to data grid view
                lock (logic.ssLock)
                {
                    SpikeDataGridView[col, channel].Value = logic.settings.GetNegThreshold_mV(channel);
                }
                return;
            }

            FireSettingsChanged();
        }

        /// <summary>
        /// Unlike the threshold setters, a null cell is invalid here. An empty string also fails
        /// TryParse, because zero is never a valid window.
        /// </summary>
        private void SetPrePostFromTableEntry(int channel, int col)
        {
            bool validValue = true;
            double value = 0;


            object cellValue = SpikeDataGridView[col, channel].Value;
            if (cellValue == null)
            {
                validValue = false;
            }
            else validValue = Double.TryParse(cellValue as string, out value);

            if (!validValue)
            {
                lock (logic.ssLock)
                {
                    // Column 3 is Pre; any other column reaching this method is treated as Post.
                    if (col == 3) SpikeDataGridView[col, channel].Value = logic.settings.GetPre_ms(channel);
                    else SpikeDataGridView[col, channel].Value = logic.settings.GetPost_ms(channel);
                }
                return;
            }

            //Make value positive
            if (value < 0)
            {
                // A typed -2 becomes 2, which is then range-checked like any positive entry.
                value = -value;
                SpikeDataGridView[col, channel].Value = value;
            }

            //Update logic object, validating range
            if (col == 3)   //Pre
            {
                if (minPre_ms <= value && value <= maxPre_ms)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.SetPre_ms(channel, value);
                    }
                }
                else validValue = false;
            }

            if (col == 4)   //Post
            {
                if (minPost_ms <= value && value <= maxPost_ms)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.SetPost_ms(channel, value);
                    }
                }
                else validValue = false;
            }

            // validValue covers both the parse result and the range check, so one restore path
            // serves Pre and Post.
            if (!validValue)
            {
                //Restore logic value to data grid view
                lock (logic.ssLock)
                {
                    if (col == 3) SpikeDataGridView[col, channel].Value = logic.settings.GetPre_ms(channel);
                    else SpikeDataGridView[col, channel].Value = logic.settings.GetPost_ms(channel);
                }
            }
            else
            {
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Holds the lock for the whole pass so all rows come from one consistent snapshot of
        /// settings. Zero thresholds are shown as empty strings, which the setters read back as 0,
        /// so the round trip is stable. Values are written as strings, which the setters' string
        /// parse expects.
        /// </summary>
        private void UpdateTableEntriesFromLogic()
        {
            lock (logic.ssLock)
            {
                for (int i = 0; i < SpikeDataGridView.Rows.Count; i++)
                {
                    double value = logic.settings.GetPosThreshold_mV(i);
                    SpikeDataGridView[1, i].Value = value == 0 ? "" : value.ToString();

                    value = logic.settings.GetNegThreshold_mV(i);
                    SpikeDataGridView[2, i].Value = value == 0 ? "" : value.ToString();

                    SpikeDataGridView[3, i].Value = logic.settings.GetPre_ms(i).ToString();
                    SpikeDataGridView[4, i].Value = logic.settings.GetPost_ms(i).ToString();
                }
            }
        }

        /// <summary>
        /// Every right-click first clears the captured column, so a right-click on a header
        /// (index -1) leaves nothing for Apply to All. A captured value from the Channel column is
        /// stored too, but Apply to All ignores column 0.
        /// </summary>
        private void SpikeDataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                applyToAllCol = 0;

            if (e.Button == MouseButtons.Right && e.ColumnIndex >= 0 && e.RowIndex >= 0)
            {
                bool validValue;
                String cellValueS;
                double cellValue = 0;

                if (SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value == null || String.IsNullOrEmpty(SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value.ToString()))
                {
                    cellValueS = "";
                    validValue = true;
                    cellValue = 0;
                }
                else
                {
                    cellValueS = SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value.ToString();
                    // ToString is used here, so numeric cell values parse as well as typed text.
                    validValue = Double.TryParse(cellValueS, out cellValue);
                }

                // A failed parse leaves the column cleared, so Apply to All does nothing.
                if (!validValue)
                {
                    //Too big or small, or not a number
                    return;
                }

                //Accept cell value and column index to be used by the Apply to All command
                applyToAllValue = cellValue;
                applyToAllCol = e.ColumnIndex;
            }
        }

        /// <summary>
        /// Column 0 is both the Channel column and the initial value of applyToAllCol, so before
        /// any data-cell right-click this does nothing. The captured value goes to the setters
        /// unchanged, without the sign and range steps of the per-cell path.
        /// </summary>
        private void ApplyToAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (applyToAllCol == 0)
            {
                return;
            }

            lock (logic.ssLock)
            {
                for (int i = 0; i < SpikeDataGridView.RowCount; i++)
                {
                    //Set the settings objects
                    if (applyToAllCol == (int)ExtractionParams.PosThresh)
                        logic.settings.SetPosThreshold_mV(i, applyToAllValue);
                    else if (applyToAllCol == (int)ExtractionParams.NegThresh)
                        logic.settings.SetNegThreshold_mV(i, applyToAllValue);
                    else if (applyToAllCol == (int)ExtractionParams.Pre)
                        logic.settings.SetPre_ms(i, applyToAllValue);
                    else if (applyToAllCol == (int)ExtractionParams.Post)
                        logic.settings.SetPost_ms(i, applyToAllValue);
                }
            }

            // The repaint comes after the settings change so every row shows the values now
            // stored.
            FireSettingsChanged();
            UpdateTableEntriesFromLogic();
        }

        protected override void EnableControls_OnGuiThread()
        {
            //Channel and threshold columns are not affected
            SpikeDataGridView.Columns[3].ReadOnly = false;
            // The MaxSpikes combo box stays editable in both states.
            SpikeDataGridView.Columns[4].ReadOnly = false;
            DisableCheckBox.Enabled = true;
        }

        protected override void DisableControls_OnGuiThread()
        {
            //Channel and threshold columns are not affected
            SpikeDataGridView.Columns[3].ReadOnly = true;
            SpikeDataGridView.Columns[4].ReadOnly = true;
            DisableCheckBox.Enabled = false;
        }

        protected override void FlushModifications_OnGuiThread()
        {
            // EndEdit commits a cell still being edited, which raises CellEndEdit and runs it
            // through the setters. The combo box is then validated as if focus had left it.
            SpikeDataGridView.EndEdit();
            MaxSpikesComboBox_Leave(this, null);
        }

        private void SpikeDataGridView_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyCode != Keys.Delete)
                return;

            //One cell only
            if(SpikeDataGridView.SelectedCells == null || SpikeDataGridView.SelectedCells.Count == 0) 
                return;

            // MultiSelect is off, so the first selected cell is the only one.
            int row = SpikeDataGridView.SelectedCells[0].RowIndex;

            //Delete threshold values and update logic
            if(SpikeDataGridView.SelectedCells[0].ColumnIndex == 1)      //Pos
            {
                // Clearing the cell lets the setter take its empty-cell path, storing 0 and firing
                // FireSettingsChanged; Delete on Pre or Post cells does nothing.
                SpikeDataGridView.SelectedCells[0].Value = null;
                SetPosThresholdFromTableEntry(row, 1);
            }
            if(SpikeDataGridView.SelectedCells[0].ColumnIndex == 2)      //Neg
            {
                SpikeDataGridView.SelectedCells[0].Value = null;
                SetNegThresholdFromTableEntry(row, 2);
            } 
        }

        private void DisableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                // Copies the checked state straight into settings under the lock.
                if (logic.settings.DisableExtraction != DisableCheckBox.Checked)
                {
                    logic.settings.DisableExtraction = DisableCheckBox.Checked;
                    FireSettingsChanged();
                }
            }
        }

        private void MaxSpikesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyCode != Keys.Return)
                return;

            // Enter, focus loss and list selection all run the same validation, so typed text is
            // committed in any of these ways.
            MaxSpikesComboBox_SelectedIndexChanged(this, null);
        }

        private void MaxSpikesComboBox_Leave(object sender, EventArgs e)
        {
            MaxSpikesComboBox_SelectedIndexChanged(this, null);
        }

        private void MaxSpikesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int val;
            // Any integer of 2 or more is accepted, not only the preset list values; "1" or "abc"
            // restores the stored value.
            bool valid = int.TryParse(MaxSpikesComboBox.Text, out val);
            if(!valid || val < 2)
            {
                //Don't accept values less than 2 since you should always extract more than
                //one spike at a time, if using spike sorting
                lock (logic.ssLock)
                {
                    MaxSpikesComboBox.Text = logic.settings.MaxSpikes.ToString();
                }
                return;
            }

            lock (logic.ssLock)
            {
                // Only an actual change fires FireSettingsChanged, so a Leave after a list
                // selection does not fire it a second time.
                if (val != logic.settings.MaxSpikes)
                {
                    logic.settings.MaxSpikes = val;
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Builds and wires the controls. The grid forbids user-added or deleted rows, so its row
        /// count stays at what CreateNumberedGridRows adds. Single-cell selection matches the
        /// KeyDown and right-click handlers, which act on one cell.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle channelStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle pThresholdStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle nThresholdStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle preStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle postStyle = new DataGridViewCellStyle();
            this.SpikeDataGridView = new DataGridView();
            this.Channel = new DataGridViewTextBoxColumn();
            this.PThreshold = new DataGridViewTextBoxColumn();
            this.NThreshold = new DataGridViewTextBoxColumn();
            this.Pre = new DataGridViewTextBoxColumn();
            this.Post = new DataGridViewTextBoxColumn();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.applyToAllToolStripMenuItem = new ToolStripMenuItem();
            this.DisableCheckBox = new CheckBox();
            this.MaxSpikesChannelLabel = new Label();
            this.MaxSpikesComboBox = new ComboBox();
            this.contentPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SpikeDataGridView)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.MaxSpikesComboBox);
            this.contentPanel.Controls.Add(this.MaxSpikesChannelLabel);
            this.contentPanel.Controls.Add(this.DisableCheckBox);
            this.contentPanel.Controls.Add(this.SpikeDataGridView);
            this.contentPanel.Size = new Size(242, 145);
            // 
            // SpikeDataGridView
            // 
            this.SpikeDataGridView.AllowUserToAddRows = false;
            this.SpikeDataGridView.AllowUserToDeleteRows = false;
            this.SpikeDataGridView.AllowUserToResizeRows = false;
            this.SpikeDataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.SpikeDataGridView.BackgroundColor = SystemColors.Window;
            this.SpikeDataGridView.BorderStyle = BorderStyle.None;
            this.SpikeDataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            headerStyle.BackColor = SystemColors.Control;
            headerStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            headerStyle.ForeColor = SystemColors.WindowText;
            headerStyle.SelectionBackColor = SystemColors.Highlight;
            headerStyle.SelectionForeColor = SystemColors.HighlightText;
            headerStyle.WrapMode = DataGridViewTriState.True;
            this.SpikeDataGridView.ColumnHeadersDefaultCellStyle = headerStyle;
            this.SpikeDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.SpikeDataGridView.Columns.AddRange(new DataGridViewColumn[] {
                this.Channel,
                this.PThreshold,
                this.NThreshold,
                this.Pre,
                this.Post});
            this.SpikeDataGridView.ContextMenuStrip = this.contextMenuStrip1;
            this.SpikeDataGridView.Location = new Point(0, 25);
            this.SpikeDataGridView.MultiSelect = false;
            this.SpikeDataGridView.Name = "SpikeDataGridView";
            this.SpikeDataGridView.RowHeadersVisible = false;
            this.SpikeDataGridView.RowTemplate.Height = 15;
            this.SpikeDataGridView.ScrollBars = ScrollBars.Vertical;
            this.SpikeDataGridView.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.SpikeDataGridView.ShowCellToolTips = false;
            this.SpikeDataGridView.Size = new Size(242, 118);
            this.SpikeDataGridView.TabIndex = 10;
            this.SpikeDataGridView.CellMouseDown += new DataGridViewCellMouseEventHandler(this.SpikeDataGridView_CellMouseDown);
            this.SpikeDataGridView.CellEndEdit += new DataGridViewCellEventHandler(this.SpikeDataGridView_CellEndEdit);
            this.SpikeDataGridView.KeyDown += new KeyEventHandler(this.SpikeDataGridView_KeyDown);
            // 
            // Channel
            // 
            this.Channel.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            channelStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            channelStyle.WrapMode = DataGridViewTriState.False;
            this.Channel.DefaultCellStyle = channelStyle;
            this.Channel.FillWeight = 64.72081F;
            this.Channel.HeaderText = "Channel";
            this.Channel.Name = "Channel";
            this.Channel.ReadOnly = true;
            this.Channel.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // PThreshold
            // 
            this.PThreshold.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            pThresholdStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            pThresholdStyle.WrapMode = DataGridViewTriState.False;
            this.PThreshold.DefaultCellStyle = pThresholdStyle;
            this.PThreshold.FillWeight = 64.72081F;
            this.PThreshold.HeaderText = "+Thresh (mV)";
            this.PThreshold.Name = "PThreshold";
            this.PThreshold.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // NThreshold
            // 
            this.NThreshold.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            nThresholdStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            nThresholdStyle.WrapMode = DataGridViewTriState.False;
            this.NThreshold.DefaultCellStyle = nThresholdStyle;
            this.NThreshold.FillWeight = 64.72081F;
            this.NThreshold.HeaderText = "-Thresh (mV)";
            this.NThreshold.Name = "NThreshold";
            this.NThreshold.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // Pre
            // 
            this.Pre.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            preStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            preStyle.WrapMode = DataGridViewTriState.False;
            this.Pre.DefaultCellStyle = preStyle;
            this.Pre.FillWeight = 64.72081F;
            this.Pre.HeaderText = "Pre (ms)";
            this.Pre.Name = "Pre";
            this.Pre.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // Post
            // 
            this.Post.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            postStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            postStyle.WrapMode = DataGridViewTriState.False;
            this.Post.DefaultCellStyle = postStyle;
            this.Post.FillWeight = 64.72081F;
            this.Post.HeaderText = "Post (ms)";
            this.Post.Name = "Post";
            this.Post.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
                this.applyToAllToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.RenderMode = ToolStripRenderMode.System;
            this.contextMenuStrip1.Size = new Size(140, 26);
            // 
            // applyToAllToolStripMenuItem
            // 
            this.applyToAllToolStripMenuItem.Name = "applyToAllToolStripMenuItem";
            this.applyToAllToolStripMenuItem.Size = new Size(139, 22);
            this.applyToAllToolStripMenuItem.Text = "Apply to All";
            this.applyToAllToolStripMenuItem.Click += new EventHandler(this.ApplyToAllToolStripMenuItem_Click);
            // 
            // DisableCheckBox
            // 
            this.DisableCheckBox.AutoSize = true;
            this.DisableCheckBox.Location = new Point(4, 5);
            this.DisableCheckBox.Name = "DisableCheckBox";
            this.DisableCheckBox.Size = new Size(61, 17);
            this.DisableCheckBox.TabIndex = 11;
            this.DisableCheckBox.Text = "Disable";
            this.DisableCheckBox.UseVisualStyleBackColor = true;
            this.DisableCheckBox.CheckedChanged += new EventHandler(this.DisableCheckBox_CheckedChanged);
            // 
            // MaxSpikesChannelLabel
            // 
            this.MaxSpikesChannelLabel.AutoSize = true;
            this.MaxSpikesChannelLabel.Location = new Point(77, 6);
            this.MaxSpikesChannelLabel.Name = "MaxSpikesChannelLabel";
            this.MaxSpikesChannelLabel.Size = new Size(93, 13);
            this.MaxSpikesChannelLabel.TabIndex = 12;
            this.MaxSpikesChannelLabel.Text = "Chan limit (spks/s)";
            // 
            // MaxSpikesComboBox
            // 
            this.MaxSpikesComboBox.FormattingEnabled = true;
            this.MaxSpikesComboBox.Items.AddRange(new object[] {
                "20",
                "40",
                "60",
                "80",
                "100",
                "200",
                "400"});
            this.MaxSpikesComboBox.Location = new Point(183, 2);
            this.MaxSpikesComboBox.Name = "MaxSpikesComboBox";
            this.MaxSpikesComboBox.Size = new Size(56, 21);
            this.MaxSpikesComboBox.TabIndex = 13;
            this.MaxSpikesComboBox.SelectedIndexChanged += new EventHandler(this.MaxSpikesComboBox_SelectedIndexChanged);
            this.MaxSpikesComboBox.Leave += new EventHandler(this.MaxSpikesComboBox_Leave);
            this.MaxSpikesComboBox.KeyDown += new KeyEventHandler(this.MaxSpikesComboBox_KeyDown);
            // 
            // ExtractSpikesGui
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.MinimumSize = new Size(242, 172);
            this.Name = "ExtractSpikesGui";
            this.Size = new Size(242, 172);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SpikeDataGridView)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
