/*
 * Edits the settings of a raw-data save node: filename modifier, output format, storage on or off,
 * export directory, a step filter with its step, and one file per trace. Each control change is
 * copied into the node's settings under ssLock and followed by FireSettingsChanged. Format index 0
 * disables every export option; any other index enables them, and the step filter and
 * one-file-per-trace options cancel each other out. Text boxes are committed when left, on Return,
 * or when modifications are flushed.
 */
namespace ZenbeLor.Mobius.Nodes.Gui
{
	using System;
	using System.Windows.Forms;

	using ZenbeLor.Mobius.Logic;
	using ZenbeLor.Mobius.Logic.Tools;

    public partial class SaveRawDataGui : BaseNodeGui
    {
        /// <summary>
        /// Cast from the base node logic to reach settings and ssLock; passing any other node type
        /// throws InvalidCastException.
        /// </summary>
        private SaveRawDataNode logic;

        #region Designer methods using in initialization and layout.
        /// <summary>
        /// initializes the graphical user interface
        /// </summary>
        public SaveRawDataGui()
        {
            StepFilterCheckBox.Enabled = false;
            StepFilterComboBox.Enabled = false;
            StepFilterComboBox.SelectedIndex = 0;
            OneFilePerTraceCheckBox.Enabled = false;
            ExportDirectoryTextBox.Enabled = false;
            ExportDirectoryDialogOpenButton.Enabled = false;
        }

        /// <summary>
        /// Initializes the GUI object and links it to the logic node
        /// </summary>
        public SaveRawDataGui(BaseNodeLogic nodeLogic) : base(nodeLogic)
        {
            logic = (SaveRawDataNode) nodeLogic;

            InitializeComponent();
            SetSettings();
        }
        #endregion  DESIGNER


        #region Protected Methods used in Initializing Values
        /// <summary>
        /// Sets the controls of the GUI to the last saved state
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                FilenameModifierTextBox.Text = logic.settings.Filename;
                // SelectedIndex accepts only -1 or a valid item index, so a stored Format or
                // SelectedStep outside the list's range throws ArgumentOutOfRangeException.
                FormatComboBox.SelectedIndex = logic.settings.Format;
                enableStorageCheckBox.Checked = logic.settings.StorageEnabled;
                ExportDirectoryTextBox.Text = logic.settings.ExportDirectory;
                StepFilterCheckBox.Checked = logic.settings.StepFilter;
                StepFilterComboBox.SelectedIndex = logic.settings.SelectedStep;
                OneFilePerTraceCheckBox.Checked = logic.settings.OneFilePerTrace;

                // Called directly with null arguments to recompute which controls are enabled.
                // These calls also write the format and step-filter flag back to settings and fire
                // SettingsChanged; re-entering ssLock is fine because Monitor is re-entrant. If
                // StepFilter and OneFilePerTrace were both stored true, the second call clears
                // OneFilePerTrace.
                FormatComboBox_SelectedIndexChanged(null, null);
                StepFilterCheckBox_CheckedChanged(null, null);
            }
        }

        /// <summary>
        /// Re-enables all controls on the GUI
        /// </summary>
        protected override void EnableControls_OnGuiThread()
        {
            FilenameModifierTextBox.Enabled = true;
            FormatComboBox.Enabled = true;
            enableStorageCheckBox.Enabled = true;
            // Only the three always-available controls are forced on; the export options follow
            // the current format.
            EnableAndDisableControls();
        }

        /// <summary>
        /// Disables all controls on the GUI.
        /// </summary>
        protected override void DisableControls_OnGuiThread()
        {
            FilenameModifierTextBox.Enabled = false;
            FormatComboBox.Enabled = false;
            enableStorageCheckBox.Enabled = false;
            StepFilterCheckBox.Enabled = false;
            StepFilterComboBox.Enabled = false;
            OneFilePerTraceCheckBox.Enabled = false;
            ExportDirectoryTextBox.Enabled = false;
            ExportDirectoryDialogOpenButton.Enabled = false;
            ExportDirectoryLabel.Enabled = false;
        }
        #endregion   PROTECTED METHODS


        #region Events Handlers
        #region Filename and Format Specifiers
        /// <summary>
        /// Sets the format specifier in the settings object to the
        /// value in the combo box when the value changes.
        /// </summary>
        void FormatComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.Format = FormatComboBox.SelectedIndex;
            }

            EnableAndDisableControls();
            FireSettingsChanged();
        }


        /// <summary>
        /// Enables and disables controls based on the settings.
        /// </summary>
        private void EnableAndDisableControls()
        {
            // Index 0 turns off every export option, including the label. Any other index turns
            // them on, but this method only ever enables the step combo box, so with the filter
            // unchecked it keeps its previous state.
            if (FormatComboBox.SelectedIndex == 0)
            {
                StepFilterCheckBox.Enabled = false;
                StepFilterComboBox.Enabled = false;
                OneFilePerTraceCheckBox.Enabled = false;
                ExportDirectoryTextBox.Enabled = false;
                ExportDirectoryDialogOpenButton.Enabled = false;
                ExportDirectoryLabel.Enabled = false;
            }
            else
            {
                StepFilterCheckBox.Enabled = true;
                if (StepFilterCheckBox.Checked)
                    StepFilterComboBox.Enabled = true;
                OneFilePerTraceCheckBox.Enabled = true;
                ExportDirectoryTextBox.Enabled = true;
                ExportDirectoryDialogOpenButton.Enabled = true;
                ExportDirectoryLabel.Enabled = true;
            }
        }

        private void FilenameModifierTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                FilenameModifierTextBox_Leave(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the filename specifier in the settings object to the
        /// value in the text box if valid when the value changes.
        /// </summary>
        void FilenameModifierTextBox_Leave(object sender, EventArgs e)
        {
            string filename = FilenameModifierTextBox.Text;

            // Invalid text is replaced by the stored filename and nothing is saved; an empty
            // string is accepted.
            if (! StringAids.IsValidFilenameOrEmptyString(filename))
            {
                lock (logic.ssLock)
                {
                    FilenameModifierTextBox.Text = logic.settings.Filename;
                }
                return;
            }

            bool changed = false;
            lock (logic.ssLock)
            {
                if (filename != logic.settings.Filename)
                {
                    logic.settings.Filename = filename;
                    changed = true;
                }
            }

            // Notification happens only when the text differed from the stored value, and only
            // after the lock is released.
            if (changed == true)
            {
                FireSettingsChanged();
            }
        }


        private void TargetDirectoryTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                ExportDirectoryTextBox_Leave(this, EventArgs.Empty);
        }

        void ExportDirectoryTextBox_Leave(object sender, EventArgs e)
        {
            // No validation is done here: any text, including an empty string, is stored as the
            // export directory.
            string filename = ExportDirectoryTextBox.Text;

            bool changed = false;
            lock (logic.ssLock)
            {
                if (filename != logic.settings.ExportDirectory)
                {
                    logic.settings.ExportDirectory = filename;
                    changed = true;
                }
            }

            if (changed)
            {
                FireSettingsChanged();
            }
        }

        protected override void FlushModifications_OnGuiThread()
        {
            // Commits pending edits in both text boxes, filename first; each one fires
            // SettingsChanged only if its value changed.
            FilenameModifierTextBox_Leave(this, EventArgs.Empty);
            ExportDirectoryTextBox_Leave(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the storageEnable field of the settings object to the
        /// value of the checkbox when the value changes.
        /// </summary>
        void EnableStorageCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                // Stored and announced on every change, without comparing against the old value.
                logic.settings.StorageEnabled = enableStorageCheckBox.Checked;
            }
            FireSettingsChanged();
        }

        void StepFilterCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Step filter and one file per trace exclude each other. Turning the filter on while
            // per-trace output is checked unchecks that box and also clears its settings flag
            // directly, so the two stored flags do not end up both true.
            if (StepFilterCheckBox.Checked && OneFilePerTraceCheckBox.Checked)
            {
                OneFilePerTraceCheckBox.Checked = false;
                lock (logic.ssLock)
                {
                    logic.settings.OneFilePerTrace = false;
                }
            }
            lock (logic.ssLock)
            {
                logic.settings.StepFilter = StepFilterCheckBox.Checked;
            }
            EnableBasedOnCheckStates();
            FireSettingsChanged();
        }

        void OneFilePerTraceCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Same rule from the other side: checking per-trace output clears the step filter box
            // and its flag.
            if (OneFilePerTraceCheckBox.Checked && StepFilterCheckBox.Checked)
            {
                StepFilterCheckBox.Checked = false;
                lock (logic.ssLock)
                {
                    logic.settings.StepFilter = false;
                }
            }
            lock (logic.ssLock)
            {
                logic.settings.OneFilePerTrace = OneFilePerTraceCheckBox.Checked;
            }
            EnableBasedOnCheckStates();
            FireSettingsChanged();
        }

        void EnableBasedOnCheckStates()
        {
            // Worked cases: filter checked, per-trace unchecked and format 1 enables the step
            // combo box. Filter unchecked disables it, whatever per-trace says. Filter checked
            // with format 0, or with per-trace checked, leaves its state unchanged.
            if (StepFilterCheckBox.Checked && !OneFilePerTraceCheckBox.Checked && FormatComboBox.SelectedIndex != 0)
            {
                StepFilterComboBox.Enabled = true;
            }
            else if (!StepFilterCheckBox.Checked && OneFilePerTraceCheckBox.Checked)
            {
                StepFilterComboBox.Enabled = false;
            }
            else if (!StepFilterCheckBox.Checked && !OneFilePerTraceCheckBox.Checked)
            {
                StepFilterComboBox.Enabled = false;
            }
        }

        void TargetDirectoryDialogOpenButton_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog();
            fb.ShowNewFolderButton = true;
            fb.Description = "Open Export Directory";
            lock (logic.ssLock)
            {
                fb.RootFolder = System.Environment.SpecialFolder.Desktop;
            }
            if (fb.ShowDialog() == DialogResult.OK)
            {
                lock (logic.ssLock)
                {
                    // The chosen path replaces the stored directory. SetSettings_OnGuiThread then
                    // reloads every control, which also reruns the format and step-filter
                    // handlers.
                    logic.settings.ExportDirectory = fb.SelectedPath;
                }
                SetSettings_OnGuiThread();
                FireSettingsChanged();
            }
            // This fires whether or not a folder was chosen, including when the dialog is
            // cancelled.
            FireSettingsChanged();
        }

        private void StepFilterComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                // The raw index is stored, and SetSettings_OnGuiThread restores it as
                // SelectedIndex, so the item list must keep the same order.
                logic.settings.SelectedStep = StepFilterComboBox.SelectedIndex;
            }
            FireSettingsChanged();
        }
        #endregion
        #endregion

    }
}
