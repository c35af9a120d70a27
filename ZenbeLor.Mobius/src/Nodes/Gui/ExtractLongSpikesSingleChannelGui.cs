/*
 * Shows and edits per-channel spike extraction settings as a 64-row grid (positive and negative
 * threshold in mV, pre and post window in ms) plus a Disable checkbox, storing everything in the
 * node logic's settings while holding its ssLock. A finished cell edit goes to a per-column setter
 * that parses, flips the sign, checks the range and then either stores the value and calls
 * FireSettingsChanged or restores the stored value. Afterwards the edited row becomes
 * SelectedChannel and the grid is redrawn so that only that row shows values. The
 * ISharedThresholds members let other code write thresholds, refresh this view through
 * SetSettings, and invoke the registered threshold callbacks. The constructor must assign logic
 * and create the rows before SetSettings, because the refresh reads logic and writes into existing
 * rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class ExtractLongSpikesSingleChannelGui : BaseNodeGui, ISharedThresholds
    {
        /// <summary>
        /// Limits enforced by the setters: pre and post must lie within [0.1, 2000] ms, and
        /// thresholds within ±1000 mV.
        /// </summary>
        private const double maxPre_ms = 2000.0;
        private const double minPre_ms = 0.1;
        private const double maxPost_ms = 2000.0;
        private const double minPost_ms = 0.1;
        private const double maxAbsThreshold_mV = 1000.0;

        /// <summary>
        /// Written by the right-click handler: the parsed value of the clicked cell and its column
        /// index.
        /// </summary>
        private double applyToAllValue;
        private int applyToAllCol;
        /// <summary>
        /// Each member's value equals its grid column index, so CellEndEdit casts e.ColumnIndex
        /// straight to this enum. Column 0 is the read-only channel label and has no member; a
        /// value of 0 matches no branch in UpdateLogicFromTableEntry.
        /// </summary>
        private enum ExtractionParams
        {
            PosThresh = 1,
            NegThresh = 2,
            Pre = 3,
            Post = 4
        }

        private ExtractLongSpikesSingleChannelNode logic;
        /// <summary>
        /// Multicast delegate built by RegisterUpdateThresholdsCallback. The null-conditional
        /// invoke makes it a no-op when nothing is registered.
        /// </summary>
        private UpdateThresholdFunction ThresholdChangedEvent;

        private DataGridView SpikeDataGridView;
        private IContainer components;
        private DataGridViewTextBoxColumn Channel;
        private DataGridViewTextBoxColumn PThreshold;
        private DataGridViewTextBoxColumn NThreshold;
        private DataGridViewTextBoxColumn Pre;
        private DataGridViewTextBoxColumn Post;
        private CheckBox DisableCheckBox;

        /// <summary>
        /// Leaves logic null and builds no controls, so only the other constructor gives a working
        /// control.
        /// </summary>
        public ExtractLongSpikesSingleChannelGui()   // needed for GUI designer
        {
        }

        public ExtractLongSpikesSingleChannelGui(BaseNodeLogic nodeLogic) : base(nodeLogic)
        {
            // Assigned first because the refresh methods lock on logic.ssLock.
            logic = (ExtractLongSpikesSingleChannelNode)nodeLogic;
            InitializeComponent();

            // Rows must exist before any refresh, because UpdateTableEntriesFromLogic indexes
            // cells by row.
            CreateNumberedGridRows();
            SetSettings();
        }

        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                // Setting Checked raises CheckedChanged. That handler sees the box already equal
                // to the settings and returns, so syncing from logic does not fire a settings
                // change.
                DisableCheckBox.Checked = logic.settings.DisableExtraction;
            }
            UpdateTableEntriesFromLogic();
        }

        protected override void UpdateDisplay_OnGuiThread()
        {
            PDebug.Tag(this, "Not implemented");
        }


        private void CreateNumberedGridRows()
        {
            // Row index i is the zero-based channel, and column 0 shows it one-based: row 5
            // displays 6.
            for (int i = 0; i < 64; i++)
            {
                SpikeDataGridView.Rows.Add();
                SpikeDataGridView.Rows[i].Cells[0].Value = i + 1;
            }
        }


        // updates logic when table entry gets modified
        private void SpikeDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // The row index is used directly as the channel number.
            int channel = e.RowIndex;
            var param = (ExtractionParams)e.ColumnIndex;

            UpdateLogicFromTableEntry(channel, param);
        }

        // updates both logic and table entries when table entry is modified
        private void UpdateLogicFromTableEntry(int channel, ExtractionParams param)
        {
            int col = (int)param;

            if (param == ExtractionParams.PosThresh)
            {
                SetPosThresholdFromTableEntry(channel, col);
            }
            else if (param == ExtractionParams.NegThresh)
            {
                SetNegThresholdFromTableEntry(channel, col);
            }
            else if (param == ExtractionParams.Pre || param == ExtractionParams.Post)
            {
                // The Pre/Post setter also refreshes the grid itself on success, so that path
                // redraws twice.
                SetPrePostFromTableEntry(channel, (int)param);
            }
            // Runs even when the setter rejected the input, so any edit attempt makes this row the
            // selected channel.
            lock (logic.ssLock)
            {
                logic.settings.SelectedChannel = channel;
            }

            UpdateTableEntriesFromLogic();
        }

        // automatically sets opposite polarity negative/positive
        private void SetPosThresholdFromTableEntry(int channel, int col)
        {
            // goodInput records whether the range check passed; parse failure is handled
            // separately by an early return.
            bool goodInput = true;
            bool parsed;
            double val;

            // check for empty string
            if (SpikeDataGridView[col, channel].Value == null ||
                string.IsNullOrEmpty(SpikeDataGridView[col, channel].Value.ToString()))
            {
                // An empty or null cell counts as 0, which is in range, so clearing the cell
                // clears the threshold; the refresh then shows 0 as an empty cell.
                parsed = true;
                val = 0d;
            }
            else
            {
                // A cell Value that is not a string gives null here, TryParse fails, and the
                // stored threshold is written back.
                parsed = double.TryParse(SpikeDataGridView[col, channel].Value as string, out val);
            }

            if (!parsed)
            {
                lock (logic.ssLock)
                {
                    SpikeDataGridView[col, channel].Value = logic.settings.GetPosThreshold_mV(channel);
                }
                return; // default to current value in the event of bad input
            }

            // A negative entry is mirrored: typing -5 stores and shows 5.
            if (val < 0) // threshold should be positive
            {
                val = -val;
                SpikeDataGridView[col, channel].Value = val;
            }

            // set logic threshold
            lock (logic.ssLock)
            {
                // A value above 1000 (for example 1500) is not stored and the cell reverts. The
                // callbacks run while ssLock is still held.
                if (0 <= val && val <= maxAbsThreshold_mV)
                {
                    logic.settings.SetPosThreshold_mV(channel, val);
                    ThresholdChangedEvent?.Invoke();
                }
                else
                {
                    goodInput = false;
                }
            }

            if (!goodInput) // default to current value in the event of bad input
            {
                lock (logic.ssLock)
                {
                    SpikeDataGridView[col, channel].Value = logic.settings.GetPosThreshold_mV(channel);
                }
            }
            else
            {
                // Settings-changed is raised only when a value was stored.
                FireSettingsChanged();
            }
        }

        private void SetNegThresholdFromTableEntry(int channel, int col)
        {
            bool goodInput = true;
            bool parsed;
            double val;

            // check for empty string
            if (SpikeDataGridView[col, channel].Value == null ||
                string.IsNullOrEmpty(SpikeDataGridView[col, channel].Value.ToString()))
            {
                parsed = true;
                val = 0d;
            }
            else
            {
                parsed = double.TryParse(SpikeDataGridView[col, channel].Value as string, out val);
            }

            if (!parsed)
            {
                lock (logic.ssLock)
                {
                    SpikeDataGridView[col, channel].Value = logic.settings.GetNegThreshold_mV(channel);
                }
                return; // default to current value in the event of bad input
            }

            // A positive entry is mirrored: typing 5 stores and shows -5.
            if (val > 0) // threshold should be negative
            {
                val = -val;
                SpikeDataGridView[col, channel].Value = val;
            }

            // set logic threshold
            lock (logic.ssLock)
            {
                // Accepts [-1000, 0]; 0 comes from an empty cell and clears the threshold.
                if (-maxAbsThreshold_mV <= val && val <= 0)
                {
                    logic.settings.SetNegThreshold_mV(channel, val);
                    ThresholdChangedEvent?.Invoke();
                }
                else
                {
                    goodInput = false;
                }
            }

            // default to current value in the event of bad input
            if (!goodInput)
            {
                lock (logic.ssLock)
                {
                    SpikeDataGridView[col, channel].Value = logic.settings.GetNegThreshold_mV(channel);
                }
            }
            else
            {
                FireSettingsChanged();
            }
        }

        private void SetPrePostFromTableEntry(int channel, int col)
        {
            bool goodInput = true;
            double val = 0d;
            // There is no empty-cell branch here, so an empty or null cell fails to parse and
            // reverts to the stored value; pre and post cannot be cleared.
            bool parsed = double.TryParse(SpikeDataGridView[col, channel].Value as string, out val);

            if (!parsed)
            {
                lock (logic.ssLock)
                {
                    if (col == (int)ExtractionParams.Pre)
                        SpikeDataGridView[col, channel].Value = logic.settings.GetPre_ms(channel);
                    else
                        SpikeDataGridView[col, channel].Value = logic.settings.GetPost_ms(channel);
                }
                return; // default to current value in the event of bad input
            }

            // -3 becomes 3 and is accepted. 0 or 0.05 fall below the 0.1 minimum and revert.
            if (val < 0) // pre/post should be positive
            {
                val = -val; // make it positive
                SpikeDataGridView[col, channel].Value = val;
            }

            if (col == (int)ExtractionParams.Pre)
            {
                if (minPre_ms <= val && val <= maxPre_ms)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.SetPre_ms(channel, val);
                    }
                }
                else
                {
                    goodInput = false;
                }
            }

            if (col == (int)ExtractionParams.Post)
            {
                if (minPost_ms <= val && val <= maxPost_ms)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.SetPost_ms(channel, val);
                    }
                }
                else
                {
                    goodInput = false;
                }
            }

            if (!goodInput) // default to current value in the event of bad input
            {
                lock (logic.ssLock)
                {
                    if (col == (int)ExtractionParams.Pre)
                        SpikeDataGridView[col, channel].Value = logic.settings.GetPre_ms(channel);
                    else
                        SpikeDataGridView[col, channel].Value = logic.settings.GetPost_ms(channel);
                }
            }
            else
            {
                FireSettingsChanged();
                // Redraws the grid so the accepted value appears in the standard formatting.
                UpdateTableEntriesFromLogic();
            }
        }


        private void UpdateTableEntriesFromLogic()
        {
            double thr;
            lock (logic.ssLock)
            {
                // Redraws every row from settings. Only the row equal to SelectedChannel shows
                // values; all other rows are blanked.
                for (int i = 0; i < SpikeDataGridView.Rows.Count; i++)
                {
                    if (logic.settings.SelectedChannel == i)   // this gui is selected
                    {
                        thr = logic.settings.GetPosThreshold_mV(i);
                        // A zero threshold shows as empty. Other thresholds use three significant
                        // digits, so 12.345 shows as "12.3".
                        SpikeDataGridView[1, i].Value = (thr == 0 ? "" : thr.ToString("G3"));

                        thr = logic.settings.GetNegThreshold_mV(i);
                        SpikeDataGridView[2, i].Value = (thr == 0 ? "" : thr.ToString("G3"));

                        // Pre and post use default formatting with no rounding.
                        SpikeDataGridView[3, i].Value = logic.settings.GetPre_ms(i).ToString();
                        SpikeDataGridView[4, i].Value = logic.settings.GetPost_ms(i).ToString();
                    }
                    else
                    {
                        SpikeDataGridView[1, i].Value = "";
                        SpikeDataGridView[2, i].Value = "";
                        SpikeDataGridView[3, i].Value = "";
                        SpikeDataGridView[4, i].Value = "";
                    }
                }
            }
        }

        /// <summary>
        /// Stores value of channel to apply to all.
        /// </summary>
        private void SpikeDataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Reacts only to a right click on a data cell; header clicks have negative indices.
            if (e.Button == MouseButtons.Right && e.ColumnIndex >= 0 && e.RowIndex >= 0)
            {
                string s;
                double val;
                bool parsed;

                // A null cell is recorded as 0.
                if (SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value == null)
                {
                    s = "";
                    parsed = true;

                    val = 0;
                }
                else
                {
                    s = SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value.ToString();
                    parsed = double.TryParse(s, out val);
                }

                // Unparsable text keeps the previously recorded value and column.
                if (!parsed)
                    return;

                applyToAllValue = val;
                applyToAllCol = e.ColumnIndex;
            }
        }

        private void ApplyToAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }


        protected override void EnableControls_OnGuiThread()
        {
            // Only the Pre and Post columns become editable again; the threshold columns are never
            // made read-only by this pair.
            SpikeDataGridView.Columns[3].ReadOnly = false;
            SpikeDataGridView.Columns[4].ReadOnly = false;
            DisableCheckBox.Enabled = true;
        }

        protected override void DisableControls_OnGuiThread()
        {
            SpikeDataGridView.Columns[3].ReadOnly = true;
            SpikeDataGridView.Columns[4].ReadOnly = true;
            DisableCheckBox.Enabled = false;
        }


        protected override void FlushModifications_OnGuiThread()
        {
            // Commits a cell still being edited, which raises CellEndEdit and sends the pending
            // value through the normal setter path.
            SpikeDataGridView.EndEdit();
        }


        private void SpikeDataGridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Delete)
                return;

            // Multiple may be selected, but only the first one will get deleted
            if (SpikeDataGridView.SelectedCells == null || SpikeDataGridView.SelectedCells.Count == 0)
                return;

            // This path neither changes SelectedChannel nor redraws the grid; the cleared cell
            // stays empty, which matches how 0 is displayed.
            int channel = SpikeDataGridView.SelectedCells[0].RowIndex;

            // Only threshold cells can be cleared with Delete. The null value makes the setter
            // store 0.
            if (SpikeDataGridView.SelectedCells[0].ColumnIndex == 1)
            {
                SpikeDataGridView.SelectedCells[0].Value = null;
                SetPosThresholdFromTableEntry(channel, 1);
            }

            if (SpikeDataGridView.SelectedCells[0].ColumnIndex == 2)
            {
                SpikeDataGridView.SelectedCells[0].Value = null;
                SetNegThresholdFromTableEntry(channel, 2);
            }
        }

        private void DisableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                // Returns without firing when the settings already match, for example when the box
                // was set from SetSettings_OnGuiThread.
                if (logic.settings.DisableExtraction == DisableCheckBox.Checked)
                    return;

                logic.settings.DisableExtraction = DisableCheckBox.Checked;
            }
            // Raised after the lock is released.
            FireSettingsChanged();

        }


        /// <summary>
        /// Values from ISharedThresholds are stored as given, with no sign flip or range check,
        /// unlike grid edits. Each setter stores, refreshes, fires settings-changed and then
        /// invokes the callbacks, in that order.
        /// </summary>
        void ISharedThresholds.SetPosThreshold_mV(int channel, double val)
        {
            lock(logic.ssLock)
                logic.settings.SetPosThreshold_mV(channel, val);

            SetSettings();

            FireSettingsChanged();
            ThresholdChangedEvent?.Invoke();
        }

        void ISharedThresholds.SetAllPosThresholds_mV(double val)
        {
            lock(logic.ssLock)
                for (int i = 0; i < 64; i++)
                    logic.settings.SetPosThreshold_mV(i, val);

            SetSettings();

            FireSettingsChanged();
            ThresholdChangedEvent?.Invoke();
        }

        /// <summary>
        /// vals needs at least 64 elements, or indexing throws while the lock is held.
        /// </summary>
        void ISharedThresholds.SetAllPosThresholds_mV(double[] vals)
        {
            lock(logic.ssLock)
                for (int i = 0; i < 64; i++)
                    logic.settings.SetPosThreshold_mV(i, vals[i]);

            SetSettings();

            FireSettingsChanged();
            ThresholdChangedEvent?.Invoke();
        }

        void ISharedThresholds.SetNegThreshold_mV(int channel, double val)
        {
            lock(logic.ssLock)
                logic.settings.SetNegThreshold_mV(channel, val);

            SetSettings();

            FireSettingsChanged();
            ThresholdChangedEvent?.Invoke();
        }

        void ISharedThresholds.SetAllNegThresholds_mV(double val)
        {
            lock(logic.ssLock)
                for (int i = 0; i < 64; i++)
                    logic.settings.SetNegThreshold_mV(i, val);

            SetSettings();

            FireSettingsChanged();
            ThresholdChangedEvent?.Invoke();
        }

        /// <summary>
        /// Same contract as the positive array overload: 64 elements, stored unchanged.
        /// </summary>
        void ISharedThresholds.SetAllNegThresholds_mV(double[] vals)
        {
            lock(logic.ssLock)
                for (int i = 0; i < 64; i++)
                    logic.settings.SetNegThreshold_mV(i, vals[i]);

            SetSettings();

            FireSettingsChanged();
            ThresholdChangedEvent?.Invoke();
        }

        /// <summary>
        /// Reads under the same lock that the setters use.
        /// </summary>
        double ISharedThresholds.GetPosThreshold_mV(int channel)
        {
            lock (logic.ssLock)
            {
                return logic.settings.GetPosThreshold_mV(channel);
            }
        }

        double ISharedThresholds.GetNegThreshold_mV(int channel)
        {
            lock (logic.ssLock)
            {
                return logic.settings.GetNegThreshold_mV(channel);
            }
        }

        /// <summary>
        /// Delegates are combined, so registering the same method twice makes it run twice per
        /// change.
        /// </summary>
        void ISharedThresholds.RegisterUpdateThresholdsCallback(UpdateThresholdFunction method)
        {
            ThresholdChangedEvent += method;
        }


        /// <summary>
        /// Column order here must match ExtractionParams and the hard-coded indices 1 to 4.
        /// Disabling user add and delete of rows keeps the row count at 64, and MultiSelect off
        /// means at most one selected cell for the Delete handler.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle channelStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle posThresholdStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle negThresholdStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle preStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle postStyle = new DataGridViewCellStyle();
            this.SpikeDataGridView = new DataGridView();
            this.Channel = new DataGridViewTextBoxColumn();
            this.PThreshold = new DataGridViewTextBoxColumn();
            this.NThreshold = new DataGridViewTextBoxColumn();
            this.Pre = new DataGridViewTextBoxColumn();
            this.Post = new DataGridViewTextBoxColumn();
            this.DisableCheckBox = new CheckBox();
            this.contentPanel.SuspendLayout();
            ((ISupportInitialize)this.SpikeDataGridView).BeginInit();
            this.SuspendLayout();
            //
            // contentPanel
            //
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
            this.SpikeDataGridView.Location = new Point(-1, 22);
            this.SpikeDataGridView.MultiSelect = false;
            this.SpikeDataGridView.Name = "SpikeDataGridView";
            this.SpikeDataGridView.RowHeadersVisible = false;
            this.SpikeDataGridView.RowTemplate.Height = 15;
            this.SpikeDataGridView.ScrollBars = ScrollBars.Vertical;
            this.SpikeDataGridView.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.SpikeDataGridView.ShowCellToolTips = false;
            this.SpikeDataGridView.Size = new Size(242, 120);
            this.SpikeDataGridView.TabIndex = 10;
            this.SpikeDataGridView.CellEndEdit += new DataGridViewCellEventHandler(this.SpikeDataGridView_CellEndEdit);
            this.SpikeDataGridView.CellMouseDown += new DataGridViewCellMouseEventHandler(this.SpikeDataGridView_CellMouseDown);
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
            posThresholdStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            posThresholdStyle.WrapMode = DataGridViewTriState.False;
            this.PThreshold.DefaultCellStyle = posThresholdStyle;
            this.PThreshold.FillWeight = 64.72081F;
            this.PThreshold.HeaderText = "+Thresh (mV)";
            this.PThreshold.Name = "PThreshold";
            this.PThreshold.SortMode = DataGridViewColumnSortMode.NotSortable;
            //
            // NThreshold
            //
            this.NThreshold.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            negThresholdStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            negThresholdStyle.WrapMode = DataGridViewTriState.False;
            this.NThreshold.DefaultCellStyle = negThresholdStyle;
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
            // DisableCheckBox
            //
            this.DisableCheckBox.AutoSize = true;
            this.DisableCheckBox.Location = new Point(3, 3);
            this.DisableCheckBox.Name = "DisableCheckBox";
            this.DisableCheckBox.Size = new Size(61, 17);
            this.DisableCheckBox.TabIndex = 11;
            this.DisableCheckBox.Text = "Disable";
            this.DisableCheckBox.UseVisualStyleBackColor = true;
            this.DisableCheckBox.CheckedChanged += new EventHandler(this.DisableCheckBox_CheckedChanged);
            //
            // ExtractLongSpikesSingleChannelGui
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.MinimumSize = new Size(242, 172);
            this.Name = "ExtractLongSpikesSingleChannelGui";
            this.Size = new Size(242, 172);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            ((ISupportInitialize)this.SpikeDataGridView).EndInit();
            this.ResumeLayout(false);
        }
    }
}
