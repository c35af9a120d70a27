/*
 * Provides the per-channel settings editor for a long-spike extraction node: a 64-row grid of
 * positive and negative thresholds (mV), pre and post windows (ms) and a checked flag, plus a
 * per-channel spike rate limit (Hz) in a combo box. Edits flow from grid events into the
 * SetXFromTableEntry methods, which parse, sign-correct and range-check the value and write it
 * into logic.settings under logic.ssLock. Invalid input is undone by rewriting the cell from
 * settings. Accepted input raises FireSettingsChanged and, for thresholds, ThresholdChangedEvent.
 * The ISharedThresholds members let other code read and write the same thresholds, refresh the
 * grid and notify registered callbacks.
 */
namespace ZenbeLor.Mobius.Nodes.Gui
{
    using System;
    using System.Windows.Forms;
    using ZenbeLor.Mobius.Logic;
    using ZenbeLor.Tools.Diagnostics;

    public partial class ExtractLongSpikesGui : BaseNodeGui, ISharedThresholds
    {
        #region Const

        /// <summary>
        /// Accepted ranges for typed entries: pre 0.1..1000 ms, post 0.1..2000 ms, and threshold
        /// magnitude up to 1000 mV; entries outside them are reverted to the stored setting.
        /// </summary>
        private const double maxPre_ms = 1000;
        private const double minPre_ms = 0.1;
        private const double maxPost_ms = 2000;
        private const double minPost_ms = 0.1;
        private const double maxAbsThreshold_mV = 1000;

        #endregion

        /// <summary>
        /// Shared node logic; every read or write of logic.settings in this class is meant to
        /// happen under logic.ssLock, since the node may use the same settings off the GUI thread.
        /// </summary>
        private ExtractLongSpikesNode logic;

        /// <summary>
        /// Builds no controls and leaves logic null, so nothing here that touches logic or the grid
        /// can run on an instance made this way.
        /// </summary>
        public ExtractLongSpikesGui()
        {
        }

        public ExtractLongSpikesGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            logic = (ExtractLongSpikesNode) nodeLogic;
            // Order matters: the controls must exist before rows are added, and the rows must
            // exist before SetSettings fills them from the stored settings.
            this.InitializeComponent();
            this.CreateNumberedGridRows();
            this.SetSettings();
        }

        #region Inherited

        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                // The lock is released before the table refresh, which takes the same lock again
                // for its own reads.
                this.ChannelLimitComboBox.Text = logic.settings.ChannelSpikeLimit_Hz.ToString();
            }

            this.UpdateTableEntriesFromLogic();
        }

        protected override void UpdateDisplay_OnGuiThread()
        {
            PDebug.Tag(this, "Not implemented");
        }

        #endregion

        private void CreateNumberedGridRows()
        {
            try
            {
                // Row index i is the zero-based channel used by every settings call, while the
                // Channel column shows i + 1, so row 0 displays channel 1.
                for (int i = 0; i < 64; i++)
                {
                    this.SpikeDataGridView.Rows.Add();
                    SpikeDataGridView.Rows[i].Cells["Channel"].Value = (i + 1);
                    // Each row starts checked; the stored checked state replaces this once
                    // SetSettings refreshes the table.
                    this.SpikeDataGridView.Rows[i].Cells["EnabledColumn"].Value = true;
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        private void SpikeDataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // The row is the channel and the column index is cast straight to ExtractionParams,
            // which only works because the enum values match the grid column order.
            int chan = e.RowIndex;
            ExtractionParams param = (ExtractionParams) e.ColumnIndex;

            this.UpdateLogicFromTableEntry(chan, param);
        }

        /// <summary>
        /// Value captured by a right-click for Apply to all: a double for the numeric columns, or a
        /// bool for the Checked column, unboxed with the matching cast in
        /// ApplyToAllToolStripMenuItem_Click.
        /// </summary>
        private object applyToAllValue = 0;

        private void UpdateLogicFromTableEntry(int channel, ExtractionParams param)
        {
            // A negative row index comes from a header cell and names no channel.
            if (channel < 0)
            {
                PDebug.Tag("Channel out of range.");
                return;
            }

            int col = (int) param;

            if (param == ExtractionParams.PosThresh)
            {
                SetPosThresholdFromTableEntry(channel, col);
                return;
            }

            if (param == ExtractionParams.NegThresh)
            {
                SetNegThresholdFromTableEntry(channel, col);
                return;
            }

            // Pre and Post share one handler, which tells them apart by the column number passed
            // in.
            if (param == ExtractionParams.Pre || param == ExtractionParams.Post)
            {
                SetPrePostFromTableEntry(channel, (int) param);
                return;
            }

            // The Channel column matches none of these branches, so ending an edit there changes
            // no setting.
            if (param == ExtractionParams.Checked)
            {
                SetCheckedFromTableEntry(channel, col);
                return;
            }
        }

        private void SetCheckedFromTableEntry(int channel, int col)
        {
            // A request to check a channel is turned into false when the channel is not enabled in
            // settings, so a disabled channel can never be stored as checked.
            bool check = (bool) this.SpikeDataGridView[col, channel].Value;

            if (check == true)
            {
                if (this.logic.settings.GetEnabledChannelState(channel) == false)
                {
                    check = false;
                }
            }

            lock (logic.ssLock)
            {
                logic.settings.SetCheckedChannelState(channel, check);
            }

            FireSettingsChanged();

            // The refresh rewrites the cell from settings, so a checkbox the user ticked on a
            // disabled channel snaps back to unchecked.
            this.UpdateTableEntriesFromLogic();
        }

        private void SetPosThresholdFromTableEntry(int channel, int col)
        {
            bool valid = true;
            double val;
            object enteredVal = this.SpikeDataGridView[col, channel].Value;

            // An empty or deleted cell counts as a valid zero, which clears the threshold; the
            // table refresh later shows zero as a blank cell.
            if ((enteredVal == null) || (String.IsNullOrEmpty(enteredVal.ToString())))
            {
                valid = true;
                val = 0.0;
            }
            else
            {
                // A cell value that is not a string makes the as-cast produce null, which TryParse
                // rejects, so the cell is reverted.
                valid = Double.TryParse(enteredVal as string, out val);
            }

            if (!valid)
            {
                lock (logic.ssLock)
                {
                    this.SpikeDataGridView[col, channel].Value = logic.settings.GetPosThreshold_mV(channel);
                }

                return;
            }

            // A negative entry in the positive column is taken as its magnitude and written back
            // to the cell, e.g. typing -25 stores and shows 25.
            if (val < 0)
            {
                val = -val;
                this.SpikeDataGridView[col, channel].Value = val;
            }

            lock (logic.ssLock)
            {
                // Only 0..1000 mV is stored; e.g. 1500 fails here and the cell is restored from
                // the previous setting below.
                if (0 <= val && val <= maxAbsThreshold_mV)
                {
                    logic.settings.SetPosThreshold_mV(channel, val);
                    // The callback is raised while ssLock is still held, so a registered callback
                    // that takes the same lock re-enters it on the same thread.
                    if (this.ThresholdChangedEvent != null)
                    {
                        this.ThresholdChangedEvent();
                    }
                }
                else
                {
                    valid = false;
                }
            }

            if (!valid)
            {
                lock (logic.ssLock)
                {
                    this.SpikeDataGridView[col, channel].Value = logic.settings.GetPosThreshold_mV(channel);
                }
            }
            else
            {
                this.FireSettingsChanged();
            }
        }

        private void SetNegThresholdFromTableEntry(int channel, int col)
        {
            bool valid = true;
            double val;
            object enteredVal = this.SpikeDataGridView[col, channel].Value;

            // Empty or deleted input means a threshold of zero, exactly as in the positive
            // handler.
            if ((enteredVal == null) || (String.IsNullOrEmpty(enteredVal.ToString())))
            {
                valid = true;
                val = 0.0;
            }
            else
            {
                valid = Double.TryParse(enteredVal as string, out val);
            }

            if (!valid)
            {
                lock (logic.ssLock)
                {
                    this.SpikeDataGridView[col, channel].Value = logic.settings.GetNegThreshold_mV(channel);
                }

                return;
            }

            // The negative column only holds values at or below zero, so a positive entry is
            // negated and shown, e.g. typing 30 stores -30.
            if (val > 0)
            {
                val = -val;
                this.SpikeDataGridView[col, channel].Value = val;
            }

            lock (logic.ssLock)
            {
                // Accepts -1000..0 mV; anything beyond -1000 falls through to the revert below.
                if (-maxAbsThreshold_mV <= val && val <= 0)
                {
                    logic.settings.SetNegThreshold_mV(channel, val);
                    if (this.ThresholdChangedEvent != null)
                    {
                        this.ThresholdChangedEvent();
                    }
                }
                else
                {
                    valid = false;
                }
            }

            if (!valid)
            {
                lock (logic.ssLock)
                {
                    this.SpikeDataGridView[col, channel].Value = logic.settings.GetNegThreshold_mV(channel);
                }
            }
            else
            {
                this.FireSettingsChanged();
            }
        }

        private void SetPrePostFromTableEntry(int channel, int col)
        {
            bool valid = true;
            double val = 0;
            object enteredVal = this.SpikeDataGridView[col, channel].Value;

            // Unlike the threshold handlers, a null or empty cell is not read as zero: it fails
            // parsing and the stored pre or post value is put back.
            bool res = ((enteredVal == null) ? false : double.TryParse(enteredVal as string, out val));

            if (!res)
            {
                lock (logic.ssLock)
                {
                    if (col == (int) ExtractionParams.Pre)
                    {
                        this.SpikeDataGridView[col, channel].Value = logic.settings.GetPre_ms(channel);
                    }
                    else
                    {
                        this.SpikeDataGridView[col, channel].Value = logic.settings.GetPost_ms(channel);
                    }
                }

                return;
            }

            // A negative window is taken as its magnitude, e.g. -5 in Pre becomes 5; the flipped
            // value is still range-checked and may be reverted below.
            if (val < 0)
            {
                val = -val;
                this.SpikeDataGridView[col, channel].Value = val;
            }

            if (col == (int) ExtractionParams.Pre)
            {
                // Pre must lie in 0.1..1000 ms, so an entry of 0 is rejected and reverted.
                if (val >= minPre_ms && val <= maxPre_ms)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.SetPre_ms(channel, val);
                    }
                }
                else
                {
                    valid = false;
                }
            }

            if (col == (int) ExtractionParams.Post)
            {
                // Post must lie in 0.1..2000 ms.
                if (val >= minPost_ms && val <= maxPost_ms)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.SetPost_ms(channel, val);
                    }
                }
                else
                {
                    valid = false;
                }
            }

            if (!valid)
            {
                lock (logic.ssLock)
                {
                    if (col == (int) ExtractionParams.Pre)
                    {
                        this.SpikeDataGridView[col, channel].Value = logic.settings.GetPre_ms(channel);
                    }
                    else
                    {
                        this.SpikeDataGridView[col, channel].Value = logic.settings.GetPost_ms(channel);
                    }
                }
            }
            else
            {
                this.FireSettingsChanged();
                // The refresh reformats the cell from the stored number, e.g. an entry of 5.0 is
                // shown as 5.
                this.UpdateTableEntriesFromLogic();
            }
        }

        private void UpdateTableEntriesFromLogic()
        {
            double val;
            double v;

            lock (logic.ssLock)
            {
                // Covers every grid row, which is 64 after CreateNumberedGridRows; the hard-coded
                // column numbers 1 to 5 are the ExtractionParams positions.
                for (int i = 0; i < SpikeDataGridView.Rows.Count; i++)
                {
                    val = logic.settings.GetPosThreshold_mV(i);
                    // A zero threshold is shown as an empty cell, anything else with three
                    // decimals, e.g. 12.5 becomes 12.500; an empty cell is read back as zero by
                    // the edit handlers.
                    this.SpikeDataGridView[1, i].Value = (val == 0 ? "" : val.ToString("0.000"));
                    v = logic.settings.GetNegThreshold_mV(i);
                    this.SpikeDataGridView[2, i].Value = (v == 0 ? "" : v.ToString("0.000"));
                    this.SpikeDataGridView[3, i].Value = logic.settings.GetPre_ms(i).ToString();
                    this.SpikeDataGridView[4, i].Value = logic.settings.GetPost_ms(i).ToString();
                    this.SpikeDataGridView[5, i].Value = logic.settings.GetCheckedChannelState(i);

                    // The Checked cell is coloured by the enabled state rather than the checked
                    // state: red for a channel that cannot be checked, lime for one that can.
                    if (!logic.settings.GetEnabledChannelState(i))
                    {
                        this.SpikeDataGridView[5, i].Style.BackColor = System.Drawing.Color.Red;
                    }
                    else if (logic.settings.GetEnabledChannelState(i))
                    {
                        this.SpikeDataGridView[5, i].Style.BackColor = System.Drawing.Color.Lime;
                    }
                }
            }
        }

        private void SpikeDataGridView_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // Column 5 is the Checked column; ending the edit right after the left click commits
            // the checkbox value at once rather than when the cell loses focus.
            if (e.ColumnIndex != 5)
            {
                return;
            }

            this.SpikeDataGridView.EndEdit();
        }

        /// <summary>
        /// Column chosen by the last right-click for Apply to all; 0 is the Channel column, which
        /// makes Apply to all do nothing.
        /// </summary>
        private int applyToAllCol = 0;

        private void SpikeDataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Reset first so a right-click on a header or on an unparsable cell leaves no
                // earlier selection behind for the menu to apply.
                applyToAllCol = 0;
            }

            if (e.Button != MouseButtons.Right
                || e.ColumnIndex < 0 || e.RowIndex < 0)
            {
                return;
            }

            // Commits any pending typed value so the value captured below is what the cell shows,
            // not the text before editing.
            this.SpikeDataGridView.EndEdit();

            if (e.ColumnIndex == 5)
            {
                // For the Checked column the stored state is captured rather than the cell, so a
                // disabled channel contributes false.
                applyToAllValue = this.logic.settings.GetCheckedChannelState(e.RowIndex);
                applyToAllCol = e.ColumnIndex;
            }
            else
            {
                double val;
                string s;
                bool res;

                // An empty cell is captured as 0, so applying it to a threshold column clears that
                // threshold on every channel.
                if (this.SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value == null || String.IsNullOrEmpty(this.SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value.ToString()))
                {
                    s = "";
                    res = true;
                    val = 0;
                }
                else
                {
                    s = this.SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value.ToString();
                    res = Double.TryParse(s, out val);
                }

                if (!res)
                {
                    return;
                }

                applyToAllValue = val;
                applyToAllCol = e.ColumnIndex;
            }
        }

        private void ApplyToAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (applyToAllCol == (int) ExtractionParams.Channel)
            {
                return;
            }

            lock (logic.ssLock)
            {
                // Values are written to settings as captured, without the sign flip or range
                // checks done by the SetXFromTableEntry methods.
                for (int i = 0; i < SpikeDataGridView.RowCount; i++)
                {
                    if (applyToAllCol == (int) ExtractionParams.PosThresh)
                    {
                        logic.settings.SetPosThreshold_mV(i, (double) applyToAllValue);
                    }
                    else if (applyToAllCol == (int) ExtractionParams.NegThresh)
                    {
                        logic.settings.SetNegThreshold_mV(i, (double) applyToAllValue);
                    }
                    else if (applyToAllCol == (int) ExtractionParams.Pre)
                    {
                        logic.settings.SetPre_ms(i, (double) applyToAllValue);
                    }
                    else if (applyToAllCol == (int) ExtractionParams.Post)
                    {
                        logic.settings.SetPost_ms(i, (double) applyToAllValue);
                    }
                    else if (applyToAllCol == (int) ExtractionParams.Checked)
                    {
                        // Checking all channels still leaves each disabled channel unchecked.
                        logic.settings.SetCheckedChannelState(i, (bool) applyToAllValue && logic.settings.GetEnabledChannelState(i));
                    }
                }
            }

            FireSettingsChanged();

            // The threshold callback is raised for every column choice here, including Pre, Post
            // and Checked.
            if (ThresholdChangedEvent != null)
            {
                ThresholdChangedEvent();
            }

            UpdateTableEntriesFromLogic();
        }

        protected override void EnableControls_OnGuiThread()
        {
            // Only the pre and post columns are locked and unlocked; threshold and checked columns
            // stay editable in both states.
            this.SpikeDataGridView.Columns[3].ReadOnly = false;
            this.SpikeDataGridView.Columns[4].ReadOnly = false;
        }

        protected override void DisableControls_OnGuiThread()
        {
            this.SpikeDataGridView.Columns[3].ReadOnly = true; // pre
            this.SpikeDataGridView.Columns[4].ReadOnly = true; // post
        }

        protected override void FlushModifications_OnGuiThread()
        {
            this.SpikeDataGridView.EndEdit();
            // Commits the combo box text the same way as its own handlers; the handler does not
            // use its arguments, so passing null is enough.
            this.ChannelLimitComboBox_SelectedIndexChanged(this, null);
        }

        private void SpikeDataGridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Delete)
            {
                return;
            }

            if (this.SpikeDataGridView.SelectedCells == null || this.SpikeDataGridView.SelectedCells.Count == 0)
            {
                return;
            }

            // Only the first selected cell is cleared, even when several cells are selected.
            int chan = this.SpikeDataGridView.SelectedCells[0].RowIndex;

            if (SpikeDataGridView.SelectedCells[0].ColumnIndex == (int) ExtractionParams.PosThresh)
            {
                // Setting the cell to null makes the threshold handler store zero, which clears
                // that threshold; Delete in any other column does nothing.
                this.SpikeDataGridView.SelectedCells[0].Value = null;
                this.SetPosThresholdFromTableEntry(chan, (int) ExtractionParams.PosThresh);
            }

            if (SpikeDataGridView.SelectedCells[0].ColumnIndex == (int) ExtractionParams.NegThresh)
            {
                this.SpikeDataGridView.SelectedCells[0].Value = null;
                this.SetNegThresholdFromTableEntry(chan, (int) ExtractionParams.NegThresh);
            }
        }

        private void DisableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void ChannelLimitComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int val;
            // Text that is not a whole number leaves the stored limit untouched and the combo box
            // showing the bad text.
            bool valid = Int32.TryParse(this.ChannelLimitComboBox.Text, out val);

            if (!valid)
            {
                return;
            }

            // An unchanged value returns before settings are written, so repeated calls from
            // selection change, Enter and Leave fire no extra notifications.
            if (this.logic.settings.ChannelSpikeLimit_Hz == val)
            {
                return;
            }

            lock (logic.ssLock)
            {
                this.logic.settings.ChannelSpikeLimit_Hz = val;
            }

            FireSettingsChanged();
        }

        private void ChannelLimitComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                this.ChannelLimitComboBox_SelectedIndexChanged(this, e);
            }
        }

        private void ChannelLimitComboBox_Leave(object sender, EventArgs e)
        {
            this.ChannelLimitComboBox_SelectedIndexChanged(this, e);
        }

        #region Enumerations

        /// <summary>
        /// Each value equals the zero-based grid column it names, so column indices and these
        /// values are cast freely into each other.
        /// </summary>
        private enum ExtractionParams
        {
            Channel = 0,
            PosThresh,
            NegThresh,
            Pre,
            Post,
            Checked
        }
        ;

        #endregion

        #region ISharedThreshold Implementation

        /// <summary>
        /// External callers store the value as given, without the sign flip or range check applied
        /// to typed entries; SetSettings then loads the new value into the grid.
        /// </summary>
        void ISharedThresholds.SetPosThreshold_mV(int channel, double val)
        {
            lock (logic.ssLock)
            {
                logic.settings.SetPosThreshold_mV(channel, val);
            }

            this.SetSettings();
            this.FireSettingsChanged();

            if (this.ThresholdChangedEvent != null)
            {
                this.ThresholdChangedEvent();
            }
        }

        void ISharedThresholds.SetAllPosThresholds_mV(double val)
        {
            lock (logic.ssLock)
            {
                // Writes channels 0 to 63, matching the 64 grid rows.
                for (int i = 0; i < 64; i++)
                {
                    logic.settings.SetPosThreshold_mV(i, val);
                }
            }

            this.SetSettings();
            this.FireSettingsChanged();

            if (this.ThresholdChangedEvent != null)
            {
                this.ThresholdChangedEvent();
            }
        }

        void ISharedThresholds.SetAllPosThresholds_mV(double[] vals)
        {
            lock (logic.ssLock)
            {
                // Indexes vals[0] to vals[63], so the array needs at least 64 entries.
                for (int i = 0; i < 64; i++)
                {
                    logic.settings.SetPosThreshold_mV(i, vals[i]);
                }
            }

            this.SetSettings();
            this.FireSettingsChanged();

            if (this.ThresholdChangedEvent != null)
            {
                this.ThresholdChangedEvent();
            }
        }

        void ISharedThresholds.SetNegThreshold_mV(int channel, double val)
        {
            lock (logic.ssLock)
            {
                logic.settings.SetNegThreshold_mV(channel, val);
            }

            this.SetSettings();
            this.FireSettingsChanged();

            if (ThresholdChangedEvent != null)
            {
                ThresholdChangedEvent();
            }
        }

        void ISharedThresholds.SetAllNegThresholds_mV(double val)
        {
            lock (logic.ssLock)
            {
                for (int i = 0; i < 64; i++)
                {
                    logic.settings.SetNegThreshold_mV(i, val);
                }
            }

            this.SetSettings();
            this.FireSettingsChanged();

            if (this.ThresholdChangedEvent != null)
            {
                this.ThresholdChangedEvent();
            }
        }

        void ISharedThresholds.SetAllNegThresholds_mV(double[] vals)
        {
            lock (logic.ssLock)
            {
                for (int i = 0; i < 64; i++)
                {
                    // Like the positive array version, this reads 64 entries from vals.
                    logic.settings.SetNegThreshold_mV(i, vals[i]);
                }
            }

            this.SetSettings();
            this.FireSettingsChanged();

            if (this.ThresholdChangedEvent != null)
            {
                this.ThresholdChangedEvent();
            }
        }

        double ISharedThresholds.GetPosThreshold_mV(int channel)
        {
            double val;

            // The lock keeps the read from overlapping a concurrent write to the settings.
            lock (logic.ssLock)
            {
                val = logic.settings.GetPosThreshold_mV(channel);
            }

            return val;
        }

        double ISharedThresholds.GetNegThreshold_mV(int channel)
        {
            double val;

            lock (logic.ssLock)
            {
                val = logic.settings.GetNegThreshold_mV(channel);
            }

            return val;
        }

        void ISharedThresholds.RegisterUpdateThresholdsCallback(UpdateThresholdFunction method)
        {
            // Callbacks accumulate on one delegate and there is no way to remove them here; each
            // is invoked on every threshold change raised by this class.
            this.ThresholdChangedEvent += method;
        }

        /// <summary>
        /// Stays null until the first registration, which is why every raise checks for null first.
        /// </summary>
        private UpdateThresholdFunction ThresholdChangedEvent;

        #endregion
    }
}
