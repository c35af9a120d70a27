/*
 * Edits the per-channel spike extraction settings held by an ExtractSpikesNode: the positive and
 * negative thresholds, the pre and post window lengths, a disable flag and a per-channel spike
 * limit. The constructor builds the controls, adds 64 numbered grid rows and then pulls the
 * current settings into them. Each edit goes from the cell or control, through parsing and range
 * checks, into logic.settings, and then FireSettingsChanged is raised; input that fails the checks
 * is overwritten with the stored value. A right-click remembers a cell's value and column so that
 * "Apply to All" can copy it to every row. Every read or write of logic.settings takes
 * logic.ssLock.
 */
using System;
using System.Windows.Forms;

using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class ExtractSpikesGui : BaseNodeGui
    {
        #region Constants

        const double maxPre_ms = 1000;  // maximum number of milliseconds of spike data before threshold crossing
        const double minPre_ms = 0.1;      // minumum number of milliseconds of spike data before threshold crossing
        const double maxPost_ms = 1000; // maximum number of milliseconds of spike data after threshold crossing
        const double minPost_ms = 0.1;     // minumum number of milliseconds of spike data after threshold crossing
        /// <summary>
        /// Used as an inclusive bound on both sides: positive thresholds must lie in [0, 1000] and
        /// negative thresholds in [-1000, 0].
        /// </summary>
        const double maxAbsThreshold_mV = 1000;  // maximum (absolute value) of spike thresholds
        /// <summary>
        /// The grid gets exactly this many rows, and UpdateTableEntriesFromLogic reads settings for
        /// each row index from 0 to 63.
        /// </summary>
        const int maxChannels = 64;       // number of channel rows in the grid

        #endregion

        #region Member Variables

        /// <summary>
        /// Captured on right-click; an empty cell is captured as 0.
        /// </summary>
        double applyToAllValue; // the value to copy down a given column, accessible to the contex menu handlers
        /// <summary>
        /// Zero means "nothing usable to copy", because column 0 holds the channel numbers; every
        /// right-click resets it to 0 before looking at the cell.
        /// </summary>
        int applyToAllCol; // the column to copy the value down, accessible to the context menu handlers

        /// <summary>
        /// Source of the settings object and of ssLock, which guards every access to those settings
        /// from this panel.
        /// </summary>
        ExtractSpikesNode logic;

        #endregion

        #region Designer Controls

        private System.Windows.Forms.DataGridView SpikeDataGridView;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem applyToAllToolStripMenuItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn Channel;
        private System.Windows.Forms.DataGridViewTextBoxColumn PThreshold;
        private System.Windows.Forms.DataGridViewTextBoxColumn NThreshold;
        private System.Windows.Forms.DataGridViewTextBoxColumn Pre;
        private System.Windows.Forms.DataGridViewTextBoxColumn Post;
        private System.Windows.Forms.CheckBox DisableCheckBox;
        private System.Windows.Forms.Label MaxSpikesChannelLabel;
        private System.Windows.Forms.ComboBox MaxSpikesComboBox;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds no controls and sets no logic, so none of the handlers below have anything to
        /// work on.
        /// </summary>
        public ExtractSpikesGui()
        {
        }

        /// <summary>
        /// The order matters: the grid must exist before rows are added, and the rows must exist
        /// before SetSettings fills them, because the fill loops over the grid's current row count.
        /// </summary>
        public ExtractSpikesGui(BaseNodeLogic nodeLogic) : base(nodeLogic)
        {
            logic = (ExtractSpikesNode)nodeLogic;

            InitializeComponent();
            CreateNumberedGridRows();

            SetSettings();
        }

        #endregion

        #region BaseNodeGui Overrides

        #region SetSettings

        /// <summary>
        /// Setting Checked raises DisableCheckBox_CheckedChanged, which finds the value already
        /// equal to the setting and returns without raising a settings change. Each lock is taken
        /// separately because UpdateTableEntriesFromLogic takes ssLock itself.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
                DisableCheckBox.Checked = logic.settings.DisableExtraction;

            UpdateTableEntriesFromLogic();

            lock (logic.ssLock)
                MaxSpikesComboBox.Text = logic.settings.MaxSpikes.ToString();
        }

        #endregion
        #region UpdateDisplay

        protected override void UpdateDisplay_OnGuiThread()
        {
            PDebug.Tag(this, "Not implemented");
        }

        #endregion

        #endregion

        #region Private Methods

        #region CreateNumberedGridRows

        /// <summary>
        /// The cell shows the channel number counted from 1, while the row index is the 0-based
        /// channel number used everywhere else; for example, row 0 shows 1.
        /// </summary>
        void CreateNumberedGridRows()
        {
            for (int r = 0; r < maxChannels; r++)
            {
                SpikeDataGridView.Rows.Add();
                SpikeDataGridView.Rows[r].Cells[0].Value = r+1;
            }
        }

        #endregion

        #region Cell Entry Handling

        #region SpikeDataGridView_CellEndEdit
        private void SpikeDataGridView_CellEndEdit(object sender, 
                                                   DataGridViewCellEventArgs e)
        {
            int channel = e.RowIndex;
            // The cast only works because the ExtractionParams values equal the grid column
            // indices (PosThresh = 1 through Post = 4); column 0 is read-only and maps to no
            // member.
            ExtractionParams param = (ExtractionParams)e.ColumnIndex;

            UpdateLogicFromTableEntry(channel, param);
        }

        #endregion

        #region UpdateLogicFromTableEntry

        /// <summary>
        /// Sends the edit to the handler for its column; a value that matches no branch is ignored.
        /// </summary>
        void UpdateLogicFromTableEntry(int channel,
                                       ExtractionParams param)
        {
            int col = (int)param;

            if (param == ExtractionParams.PosThresh)
                SetPosThresholdFromTableEntry(channel, col);

            else if (param == ExtractionParams.NegThresh)
                SetNegThresholdFromTableEntry(channel, col);

            else if (param == ExtractionParams.Pre || param == ExtractionParams.Post)
                SetPrePostFromTableEntry(channel, (int)param);
        }


        #endregion
        #region SetPosThresholdFromTableEntry
        /// <summary>
        /// Blank input is accepted as 0, which UpdateTableEntriesFromLogic later shows as blank
        /// again. Text that is not a number restores the stored value. A negative entry has its
        /// sign flipped, so "-30" is stored and shown as 30. The value must then lie in [0, 1000]:
        /// for example, 1500 is refused and the cell is reset from settings. The flag "later" stays
        /// true only when the value was stored, and only then is FireSettingsChanged raised.
        /// </summary>
        void SetPosThresholdFromTableEntry(int channel, int col)
        {
            bool later = true;

            object cellVal = SpikeDataGridView[col, channel].Value;
            double newThresh;

            bool wrongFormat;
            // handle an empty string input situation.
            if (cellVal == null || string.IsNullOrEmpty(cellVal.ToString()))
            {
                wrongFormat = false;
                newThresh = 0;
            }
            else
                wrongFormat = !double.TryParse(cellVal as string, out newThresh);

            // if the entry in the field is not a double...
            if (wrongFormat)
            {
                lock (logic.ssLock)
                    // restore the old value from the settings and return
                    SpikeDataGridView[col, channel].Value = logic.settings.GetPosThreshold_mV(channel);

                // exit this method
                return;
            }

            // The sign is flipped before the range check, so the magnitude is what gets validated.
            if (newThresh < 0)
            {
                newThresh = - newThresh;
                SpikeDataGridView[col, channel].Value = newThresh;
            }

            lock (logic.ssLock)
            {
                // if the entry is within the range...
                if (0 <= newThresh && newThresh <= maxAbsThreshold_mV)
                    logic.settings.SetPosThreshold_mV(channel, newThresh);

                // if the entry is not within the valid range...
                else
                    later = false;
            }

            // if the entry was not valid...
            if (!later)

                // restore the old value from the settings
                lock (logic.ssLock)
                    SpikeDataGridView[col, channel].Value = logic.settings.GetPosThreshold_mV(channel);
            else
                FireSettingsChanged();
        }

        #endregion

        #region SetNegThresholdFromTableEntry

        /// <summary>
        /// Mirrors SetPosThresholdFromTableEntry with the sign reversed. Blank input becomes 0, a
        /// positive entry is flipped so that 30 becomes -30, and the result must lie in [-1000, 0];
        /// for example, -1200 is refused and the stored value is restored.
        /// </summary>
        void SetNegThresholdFromTableEntry(int channel, int col)
        {
            bool later = true;

            object cellVal = SpikeDataGridView[col, channel].Value;
            double newThresh;

            bool wrongFormat;
            // handle an empty string input situation.
            if (cellVal == null || string.IsNullOrEmpty(cellVal.ToString()))
            {
                wrongFormat = false;
                newThresh = 0;
            }
            else
                wrongFormat = !double.TryParse(cellVal as string, out newThresh);

            // if the entry in the field is not a double...
            if (wrongFormat)
            {
                lock (logic.ssLock)
                    // restore the old value from the settings and return
                    SpikeDataGridView[col, channel].Value = logic.settings.GetNegThreshold_mV(channel);

                // exit this method
                return;
            }

            if (newThresh > 0)
            {
                newThresh = -newThresh;
                SpikeDataGridView[col, channel].Value = newThresh;
            }

            lock (logic.ssLock)
            {
                // if the entry is within the range...
                if (-maxAbsThreshold_mV <= newThresh && newThresh <= 0)
                    logic.settings.SetNegThreshold_mV(channel, newThresh);

                // if the entry is not within the valid range...
                else
                    later = false;
            }

            // if the entry was not valid...
            if (!later)

                // restore the old value from the settings
                lock (logic.ssLock)
                    SpikeDataGridView[col, channel].Value = logic.settings.GetNegThreshold_mV(channel);
            else
                FireSettingsChanged();
        }

        #endregion

        #region SetPrePostFromTableEntry

        /// <summary>
        /// Unlike the thresholds, a blank or null cell here counts as bad input and restores the
        /// stored value. Column 3 is Pre and column 4 is Post, matching the enum. A negative entry
        /// is flipped first, then checked against [0.1, 1000]: "-2" is stored as 2, while "0.05" is
        /// refused and reset.
        /// </summary>
        void SetPrePostFromTableEntry(int channel, int col)
        {
            // if the entry is valid...
            bool later = true;

            double value = 0.0;
            bool wrongFormat = (SpikeDataGridView[col, channel].Value == null) ||
                               !double.TryParse(SpikeDataGridView[col, channel].Value as string, out value);

            // if the entry in the field is not a double...
            if (wrongFormat)
            {
                lock (logic.ssLock)
                {
                    // restore the old value from the settings and return
                    if (col == 3)
                        SpikeDataGridView[col, channel].Value = logic.settings.GetPre_ms(channel);
                    else
                        SpikeDataGridView[col, channel].Value = logic.settings.GetPost_ms(channel);
                }

                // exit this method
                return;
            }

            if (value < 0)
            {
                value = -value;
                SpikeDataGridView[col, channel].Value = value;
            }

            // At most one of these two column checks matches, because col is either 3 or 4 when
            // the caller dispatches here.
            if (col == 3)
            {
                // if the entry is within the range...
                if (value >= minPre_ms && value <= maxPre_ms)
                {
                    lock (logic.ssLock)
                        logic.settings.SetPre_ms(channel, value);
                }
                else // if the entry is not within the valid range...
                    later = false;
            }

            if (col == 4)
            {
                // if the entry is within the range...
                if (value >= minPost_ms && value <= maxPost_ms)
                {
                    lock (logic.ssLock)
                        logic.settings.SetPost_ms(channel, value);
                }
                else // if the entry is not within the valid range...
                    later = false;
            }

            // if the entry was not valid...
            if (!later)
            {
                lock (logic.ssLock)
                {
                    // restore the old value from the settings
                    if (col == 3)
                        SpikeDataGridView[col, channel].Value = logic.settings.GetPre_ms(channel);
                    else
                        SpikeDataGridView[col, channel].Value = logic.settings.GetPost_ms(channel);
                }
            }
            else
                FireSettingsChanged();
        }

        #endregion

        #region UpdateTableEntriesFromLogic
        /// <summary>
        /// A zero threshold is shown as an empty cell, so "no threshold" reads as blank; Pre and
        /// Post are always shown. The values are written as strings, which is the form the entry
        /// handlers read back with "as string".
        /// </summary>
        void UpdateTableEntriesFromLogic()
        {
            lock (logic.ssLock)
            {
                for (int chan = 0; chan < SpikeDataGridView.Rows.Count; chan++)
                {
                    double val = logic.settings.GetPosThreshold_mV(chan);
                    SpikeDataGridView[1, chan].Value = val ==0 ? "" : val.ToString();

                    val = logic.settings.GetNegThreshold_mV(chan);
                    SpikeDataGridView[2, chan].Value = val == 0 ? "" : val.ToString();

                    SpikeDataGridView[3, chan].Value = logic.settings.GetPre_ms(chan).ToString();

                    SpikeDataGridView[4, chan].Value = logic.settings.GetPost_ms(chan).ToString();
                }
            }
        }

        #endregion

        #region Context Menu Handling

        #region SpikeDataGridView_CellMouseDown
        /// <summary>
        /// The reset to column 0 happens on every right-click, so a click on a header (row or
        /// column index -1), on the Channel column or on a cell that does not parse leaves "Apply
        /// to All" doing nothing.
        /// </summary>
        private void SpikeDataGridView_CellMouseDown(object sender, 
                                                DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                applyToAllCol = 0;

            // An empty cell is captured as 0, the same meaning a blank threshold has in the
            // per-cell handlers.
            if (e.Button == MouseButtons.Right && e.ColumnIndex >= 0 && e.RowIndex >= 0)
            {
                double value;
                bool   valid;
                string strValue;

                // if there is no string in the given location, treat it as zero
                if (SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value == null || String.IsNullOrEmpty(SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value.ToString()))
                {
                    strValue = "";
                    valid = true;
                    value = 0;
                }
                else
                {
                    strValue = SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value.ToString();
                    valid = double.TryParse(strValue, out value);
                }

                // if the value at the given location is not a valid double, exit
                if (!valid)
                    return;

                applyToAllValue = value;
                applyToAllCol = e.ColumnIndex;
            }
        }

        #endregion
        #region ApplyToAllToolStripMenuItem_Click
        /// <summary>
        /// Writes the captured value as it is to every row of the remembered column; for example,
        /// after a right-click on a -Thresh cell showing -20, every channel's negative threshold
        /// becomes -20. The settings change is raised before the grid is refreshed from the stored
        /// values.
        /// </summary>
        private void ApplyToAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // if this is the channel column, somthing is wrong, exit this method
            if (applyToAllCol == 0)
                return;

            lock (logic.ssLock)
            {
                // for every row in the grid...
                for (int chan = 0; chan < SpikeDataGridView.RowCount; chan++)
                {
                    // if this is the PThresh column...
                    if (applyToAllCol == 1)
                        logic.settings.SetPosThreshold_mV(chan,
                                                          applyToAllValue);
                    // if this is the NThresh column...
                    else if (applyToAllCol == 2)
                        logic.settings.SetNegThreshold_mV(chan, 
                                                          applyToAllValue);

                    // if this is the Pre column...
                    else if (applyToAllCol == 3)
                        logic.settings.SetPre_ms(chan, applyToAllValue);

                    // if this is the Post column...
                    else if (applyToAllCol == 4)
                        logic.settings.SetPost_ms(chan, applyToAllValue);
                }
            }

            FireSettingsChanged(); // make the node dirty and save

            // update the gui from the logic
            UpdateTableEntriesFromLogic();
        }

        #endregion

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// The values double as grid column indices; the casts in the cell handlers depend on this.
        /// </summary>
        enum ExtractionParams { PosThresh = 1, NegThresh, Pre, Post };
        #region BaseNodeGui Overrides

        /// <summary>
        /// Only the Pre and Post columns and the checkbox are switched; the threshold columns and
        /// the spike limit box stay editable.
        /// </summary>
        protected override void EnableControls_OnGuiThread()
        {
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

        /// <summary>
        /// EndEdit commits any cell still being edited, which runs CellEndEdit and its validation.
        /// The combo-box handler is then called to push any typed text into the settings.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
            SpikeDataGridView.EndEdit();
            MaxSpikesComboBox_Leave(this, null);
        }

        #endregion

#region Event Handlers

        /// <summary>
        /// MultiSelect is off, so at most one cell is selected. Delete is handled only in the
        /// threshold columns, where clearing the cell goes through the blank-input path and stores
        /// 0; Delete in the Pre and Post columns does nothing here.
        /// </summary>
        private void SpikeDataGridView_KeyDown(object sender, KeyEventArgs e)
        {
            // if the key pressed is not the delete key, exit
            if (e.KeyCode != Keys.Delete)
                return;

            // if the key pressed is not a valid cell, exit
            if (SpikeDataGridView.SelectedCells.Count == 0)
                return;

            int i = SpikeDataGridView.SelectedCells[0].RowIndex;

            // if Posthreshold was just deleted...
            if (SpikeDataGridView.SelectedCells[0].ColumnIndex == 1)
            {
                SpikeDataGridView.SelectedCells[0].Value = null;
                SetPosThresholdFromTableEntry(i, 1);
            }

            // if Negthreshold was just deleted...
            if (SpikeDataGridView.SelectedCells[0].ColumnIndex == 2)
            {
                SpikeDataGridView.SelectedCells[0].Value = null;
                SetNegThresholdFromTableEntry(i, 2);
            }
        }

        /// <summary>
        /// The equality check means that assigning Checked from settings, as
        /// SetSettings_OnGuiThread does, does not raise a settings change.
        /// </summary>
        private void DisableCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                if (logic.settings.DisableExtraction == DisableCheckBox.Checked)
                    return;

                logic.settings.DisableExtraction = DisableCheckBox.Checked;
            }

            FireSettingsChanged();
        }

        /// <summary>
        /// Pressing Return commits typed text in the same way as leaving the box.
        /// </summary>
        private void MaxSpikesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            MaxSpikesComboBox_SelectedIndexChanged(this, null);
        }

        private void MaxSpikesComboBox_Leave(object sender, EventArgs e)
        {
            MaxSpikesComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Accepts whole numbers of 2 or more; input such as "1" or "abc" restores the stored
        /// limit. Because the change is only raised when the value differs, the repeated calls from
        /// Leave, Return and FlushModifications do not produce repeated settings changes. Here
        /// FireSettingsChanged runs while ssLock is still held.
        /// </summary>
        private void MaxSpikesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int maxSpikes;

            // if the combobox entry is not a valid integer...
            if (!int.TryParse(MaxSpikesComboBox.Text, out maxSpikes) || maxSpikes < 2)
            {
                lock (logic.ssLock)
                    // restore the old value from the backing store
                    MaxSpikesComboBox.Text = logic.settings.MaxSpikes.ToString();

                // exit this method
                return;
            }

            lock (logic.ssLock)
            {
                // if this number is different from the backing store...
                if (maxSpikes != logic.settings.MaxSpikes)
                {
                    // update the backing store
                    logic.settings.MaxSpikes = maxSpikes;

                    FireSettingsChanged();
                }
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Lays out the panel and wires the event handlers. The grid columns are added in the order
        /// Channel, PThreshold, NThreshold, Pre and Post, which is the order the column indices in
        /// the handlers depend on. The spike limit box offers preset values but also accepts typed
        /// text, which MaxSpikesComboBox_SelectedIndexChanged validates.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle headerStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle channelStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle pThresholdStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle nThresholdStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle preStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle postStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.SpikeDataGridView = new System.Windows.Forms.DataGridView();
            this.Channel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PThreshold = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NThreshold = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Pre = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Post = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.applyToAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DisableCheckBox = new System.Windows.Forms.CheckBox();
            this.MaxSpikesChannelLabel = new System.Windows.Forms.Label();
            this.MaxSpikesComboBox = new System.Windows.Forms.ComboBox();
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
            this.contentPanel.Size = new System.Drawing.Size(242, 145);
            // 
            // SpikeDataGridView
            // 
            this.SpikeDataGridView.AllowUserToAddRows = false;
            this.SpikeDataGridView.AllowUserToDeleteRows = false;
            this.SpikeDataGridView.AllowUserToResizeRows = false;
            this.SpikeDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.SpikeDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.SpikeDataGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.SpikeDataGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            headerStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            headerStyle.BackColor = System.Drawing.SystemColors.Control;
            headerStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            headerStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            headerStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            headerStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            headerStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.SpikeDataGridView.ColumnHeadersDefaultCellStyle = headerStyle;
            this.SpikeDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.SpikeDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Channel,
            this.PThreshold,
            this.NThreshold,
            this.Pre,
            this.Post});
            this.SpikeDataGridView.ContextMenuStrip = this.contextMenuStrip1;
            this.SpikeDataGridView.Location = new System.Drawing.Point(0, 25);
            this.SpikeDataGridView.MultiSelect = false;
            this.SpikeDataGridView.Name = "SpikeDataGridView";
            this.SpikeDataGridView.RowHeadersVisible = false;
            this.SpikeDataGridView.RowTemplate.Height = 15;
            this.SpikeDataGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.SpikeDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.SpikeDataGridView.ShowCellToolTips = false;
            this.SpikeDataGridView.Size = new System.Drawing.Size(242, 118);
            this.SpikeDataGridView.TabIndex = 10;
            this.SpikeDataGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.SpikeDataGridView_CellMouseDown);
            this.SpikeDataGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.SpikeDataGridView_CellEndEdit);
            this.SpikeDataGridView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SpikeDataGridView_KeyDown);
            // 
            // Channel
            // 
            this.Channel.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            channelStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            channelStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.Channel.DefaultCellStyle = channelStyle;
            this.Channel.FillWeight = 64.72081F;
            this.Channel.HeaderText = "Channel";
            this.Channel.Name = "Channel";
            this.Channel.ReadOnly = true;
            this.Channel.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // PThreshold
            // 
            this.PThreshold.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            pThresholdStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            pThresholdStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.PThreshold.DefaultCellStyle = pThresholdStyle;
            this.PThreshold.FillWeight = 64.72081F;
            this.PThreshold.HeaderText = "+Thresh (mV)";
            this.PThreshold.Name = "PThreshold";
            this.PThreshold.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // NThreshold
            // 
            this.NThreshold.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            nThresholdStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            nThresholdStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.NThreshold.DefaultCellStyle = nThresholdStyle;
            this.NThreshold.FillWeight = 64.72081F;
            this.NThreshold.HeaderText = "-Thresh (mV)";
            this.NThreshold.Name = "NThreshold";
            this.NThreshold.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Pre
            // 
            this.Pre.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            preStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            preStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.Pre.DefaultCellStyle = preStyle;
            this.Pre.FillWeight = 64.72081F;
            this.Pre.HeaderText = "Pre (ms)";
            this.Pre.Name = "Pre";
            this.Pre.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Post
            // 
            this.Post.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            postStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            postStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.Post.DefaultCellStyle = postStyle;
            this.Post.FillWeight = 64.72081F;
            this.Post.HeaderText = "Post (ms)";
            this.Post.Name = "Post";
            this.Post.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.applyToAllToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenuStrip1.Size = new System.Drawing.Size(140, 26);
            // 
            // applyToAllToolStripMenuItem
            // 
            this.applyToAllToolStripMenuItem.Name = "applyToAllToolStripMenuItem";
            this.applyToAllToolStripMenuItem.Size = new System.Drawing.Size(139, 22);
            this.applyToAllToolStripMenuItem.Text = "Apply to All";
            this.applyToAllToolStripMenuItem.Click += new System.EventHandler(this.ApplyToAllToolStripMenuItem_Click);
            // 
            // DisableCheckBox
            // 
            this.DisableCheckBox.AutoSize = true;
            this.DisableCheckBox.Location = new System.Drawing.Point(4, 5);
            this.DisableCheckBox.Name = "DisableCheckBox";
            this.DisableCheckBox.Size = new System.Drawing.Size(61, 17);
            this.DisableCheckBox.TabIndex = 11;
            this.DisableCheckBox.Text = "Disable";
            this.DisableCheckBox.UseVisualStyleBackColor = true;
            this.DisableCheckBox.CheckedChanged += new System.EventHandler(this.DisableCheckBox_CheckedChanged);
            // 
            // MaxSpikesChannelLabel
            // 
            this.MaxSpikesChannelLabel.AutoSize = true;
            this.MaxSpikesChannelLabel.Location = new System.Drawing.Point(77, 6);
            this.MaxSpikesChannelLabel.Name = "MaxSpikesChannelLabel";
            this.MaxSpikesChannelLabel.Size = new System.Drawing.Size(93, 13);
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
            this.MaxSpikesComboBox.Location = new System.Drawing.Point(183, 2);
            this.MaxSpikesComboBox.Name = "MaxSpikesComboBox";
            this.MaxSpikesComboBox.Size = new System.Drawing.Size(56, 21);
            this.MaxSpikesComboBox.TabIndex = 13;
            this.MaxSpikesComboBox.SelectedIndexChanged += new System.EventHandler(this.MaxSpikesComboBox_SelectedIndexChanged);
            this.MaxSpikesComboBox.Leave += new System.EventHandler(this.MaxSpikesComboBox_Leave);
            this.MaxSpikesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MaxSpikesComboBox_KeyDown);
            // 
            // ExtractSpikesGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(242, 172);
            this.Name = "ExtractSpikesGui";
            this.Size = new System.Drawing.Size(242, 172);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SpikeDataGridView)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

    }
}
