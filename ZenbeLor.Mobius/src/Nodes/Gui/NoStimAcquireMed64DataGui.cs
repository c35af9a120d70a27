/*
 * Edits the settings of an acquisition node and shows how far its acquisition and analysis have
 * got. Every read and write of logic.settings and of the point counters happens under
 * logic.ssLock, because the node's own threads share them. Control handlers follow one pattern:
 * parse the text, restore the stored value if it is invalid or out of range, store it if it
 * differs, then call FireSettingsChanged. Stop events from the node are marshalled onto the GUI
 * thread, where a warning dialog may be shown before a long trace is cut short. The base class
 * calls the *_OnGuiThread overrides to refresh labels, lock or unlock the inputs, reload the
 * settings and commit pending edits.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;
using System.Drawing;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Nodes.Gui
{
	public class NoStimAcquireMed64DataGui : BaseNodeGui, INodeUi
	{
        const int nStimulators = 4;
        /// <summary>
        /// The node this panel edits; its settings object and point counters are shared with other
        /// threads and guarded by logic.ssLock.
        /// </summary>
        private ZenbeLor.Mobius.Logic.NoStimAcquireMed64DataNode logic;

        /// <summary>
        /// Set while the abort warning is open; CloseAbortMessageBox disposes it and sets it back
        /// to null, and AbortMessageBox relies on that null to know the dialog was closed from
        /// outside.
        /// </summary>
        private AbortWarningDialog abortWarningDialog;

        private System.Windows.Forms.GroupBox SessionDurationGroupBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox DurationSecondsComboBox;
        private System.Windows.Forms.ComboBox DurationMinutesComboBox;
        private System.Windows.Forms.ComboBox DurationHoursComboBox;
        private System.Windows.Forms.GroupBox GeneralGroupBox;
        private System.Windows.Forms.Label LowCutLabel;
        private System.Windows.Forms.ComboBox LowCutComboBox;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.ComboBox ElectrodeVoltageRangeComboBox;
        private System.Windows.Forms.TextBox ActiveChannelsTextBox;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.ComboBox IntervalEveryHoursComboBox;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox IntervalEverySecondsComboBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox IntervalEveryMinutesComboBox;
        private System.Windows.Forms.TextBox FilenameTextBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox NumTracesComboBox;
        private System.Windows.Forms.Label AcqTraceDurationLabel;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label AcqTraceNumberLabel;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label OutTraceNumberLabel;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label OutTraceDurationLabel;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Button ActiveChannelsBrowseButton;
        private System.Windows.Forms.CheckBox StorageEnabledCheckBox;
        private System.Windows.Forms.Label RawDataFileLabel;
        private System.Windows.Forms.CheckBox AutoPauseCheckBox;
    
        public NoStimAcquireMed64DataGui()
        {
            // nothing to do here.
        }

		public NoStimAcquireMed64DataGui(BaseNodeLogic nodeLogic) : base(nodeLogic)
		{
            // The cast requires the node to be a NoStimAcquireMed64DataNode, or an
            // InvalidCastException is thrown here. InitializeComponent has to run before
            // SetSettings, because SetSettings writes into the controls it creates.
            logic = (NoStimAcquireMed64DataNode)nodeLogic;
			InitializeComponent();
            SetSettings();

            // Subscribed last, so a stop event cannot reach the handlers before the controls exist
            // and hold the current settings.
            logic.StopRequested += new EventHandler(logic_StopRequested);
            logic.StopExecuted += new EventHandler(logic_StopExecuted);
        }

        /// <summary>
        /// May be raised on a node thread. BeginInvoke queues the work on the GUI thread and
        /// returns at once, so the raising thread is not held up while the modal dialog is open.
        /// </summary>
        void logic_StopRequested(object sender, EventArgs e)
        {
            if (this.InvokeRequired) //Are we on the main thread?
            {
                this.BeginInvoke(new MethodInvoker(AbortMessageBox));
                return;
            }

            AbortMessageBox();
        }

        /// <summary>
        /// Also marshalled with BeginInvoke, so it runs on the GUI thread even while the warning
        /// dialog's modal loop is running there.
        /// </summary>
        void logic_StopExecuted(object sender, EventArgs e)
        {
            if (this.InvokeRequired) //Are we on the main thread?
            {
                this.BeginInvoke(new MethodInvoker(CloseAbortMessageBox));
                return;
            }

            CloseAbortMessageBox();
        }

        /// <summary>
        /// Decides whether a stop request goes through at once, after confirmation, or not at all.
        /// Points are turned into milliseconds at 1000 / 20000 = 0.05 ms each. For example, 40,000
        /// remaining output points gives 2000 ms, which is not under the 2000 ms limit, so the
        /// dialog is shown.
        /// </summary>
        private void AbortMessageBox()
        {
            double estimatedTimeRemaining;
            bool doingInterval = false;
            double fs;
            // Both values are read inside the lock as one consistent snapshot; the decision itself
            // is made outside it, so the modal dialog never runs while ssLock is held.
            lock(logic.ssLock)
            {
                fs = 20000;
                estimatedTimeRemaining = (TimeSpan.FromMilliseconds(1000 / fs * logic.OutNumRemainingPoints)).TotalMilliseconds;
                doingInterval = logic.settings.DoingInterval;
            }

            // When the settings report an interval in progress, the abort is requested straight
            // away and no dialog is shown.
            if (doingInterval)
            {
                logic.RequestAbort();
            }
            else
            {
                if (estimatedTimeRemaining < 2000) //If the current trace only has 2 sec or less remaining, let it finish
                {
                }
                else
                {
                    //create the abort warning dialog
                    this.abortWarningDialog = new AbortWarningDialog();
                    // ShowDialog blocks here but keeps pumping messages. A StopExecuted that
                    // arrives meanwhile can therefore close the dialog and clear the field before
                    // this call returns.
                    this.abortWarningDialog.ShowDialog();

                    // A null field means CloseAbortMessageBox already closed and disposed the
                    // dialog, so its result is not read and no abort is requested.
                    if (this.abortWarningDialog != null)
                    {
                        DialogResult result = this.abortWarningDialog.DialogResult;
                        this.abortWarningDialog.Dispose();
                        this.abortWarningDialog = null;
                        if (result == DialogResult.Abort)
                        {
                            logic.RequestAbort();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Safe to call when no dialog is open. Close ends a running ShowDialog, Dispose frees the
        /// form, and the null tells AbortMessageBox the dialog was closed from outside.
        /// </summary>
        private void CloseAbortMessageBox()
        {
            if (this.abortWarningDialog != null)
            {
                this.abortWarningDialog.Close();
				this.abortWarningDialog.Dispose();
				this.abortWarningDialog = null;
            }
        }

        #region UI Update/Reset
        /// <summary>
        /// Refreshes both progress boxes, the acquired one and the analysed one.
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            UpdateAcqPositionDisplay();
            UpdateOutPositionDisplay();
        }

        /// <summary>
        /// The trace counter is shown plus one, so a zero-based count of 0 appears as trace 1.
        /// </summary>
        private void UpdateAcqPositionDisplay()
        {
            AcqTraceNumberLabel.Text = (logic.AcqNumTrace + 1).ToString();
            TimeSpan ts;
            lock (logic.ssLock)
            {
                double fs = 20000;
                // Each remaining point counts as 0.05 ms. For example, 90,000,000 points gives
                // 4,500,000 ms, which the format below shows as 1:15:00.
                ts = TimeSpan.FromMilliseconds(1000 / fs * logic.AcqNumRemainingPoints);
            }
            // Hours come from (int)TotalHours rather than Hours, so times of a day or more are not
            // wrapped; for example, 25 hours shows as 25:00:00.
            AcqTraceDurationLabel.Text = string.Format("{0}:{1:00}:{2:00}",
                (int)ts.TotalHours, ts.Minutes, ts.Seconds);
        }

        /// <summary>
        /// Same conversion as UpdateAcqPositionDisplay, but using the output counters, which
        /// AbortMessageBox also reads for its estimate.
        /// </summary>
        private void UpdateOutPositionDisplay()
        {
            OutTraceNumberLabel.Text = (logic.OutNumTrace + 1).ToString();
            TimeSpan ts;
            lock (logic.ssLock)
            {
                double fs = 20000;
                ts = TimeSpan.FromMilliseconds(1000 / fs * logic.OutNumRemainingPoints);
            }
            OutTraceDurationLabel.Text = string.Format("{0}:{1:00}:{2:00}",
                (int)ts.TotalHours, ts.Minutes, ts.Seconds);
        }

        /// <summary>
        /// Unlocks every input. The interval boxes are the exception: they go through
        /// UpdateIntervalSettingsEnabledState, so they stay disabled when only one trace is set.
        /// </summary>
        protected override void EnableControls_OnGuiThread()
        {
            this.FilenameTextBox.Enabled = true;
            this.StorageEnabledCheckBox.Enabled = true;

            this.ActiveChannelsTextBox.Enabled = true;
            this.ElectrodeVoltageRangeComboBox.Enabled = true;

            this.DurationHoursComboBox.Enabled = true;
            this.DurationMinutesComboBox.Enabled = true;
            this.DurationSecondsComboBox.Enabled = true;
            
            this.NumTracesComboBox.Enabled = true;
            UpdateIntervalSettingsEnabledState();

            this.LowCutComboBox.Enabled = true;

            this.ActiveChannelsBrowseButton.Enabled = true;
        }

        /// <summary>
        /// Locks every input, including all three interval boxes whatever the trace count.
        /// AutoPauseCheckBox is left as it is.
        /// </summary>
        protected override void DisableControls_OnGuiThread()
        {
            this.FilenameTextBox.Enabled = false;
            this.StorageEnabledCheckBox.Enabled = false;

            this.ActiveChannelsTextBox.Enabled = false;
            this.ElectrodeVoltageRangeComboBox.Enabled = false;

            this.DurationHoursComboBox.Enabled = false;
            this.DurationMinutesComboBox.Enabled = false;
            this.DurationSecondsComboBox.Enabled = false;

            this.NumTracesComboBox.Enabled = false;
            this.IntervalEveryHoursComboBox.Enabled = false;
            this.IntervalEveryMinutesComboBox.Enabled = false;
            this.IntervalEverySecondsComboBox.Enabled = false;

            this.LowCutComboBox.Enabled = false;

            this.ActiveChannelsBrowseButton.Enabled = false;
        }

        /// <summary>
        /// Copies the stored settings into the controls under a single lock, so they show one
        /// consistent state. Only the file name part of the stored path is displayed.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                this.FilenameTextBox.Text = Path.GetFileName(logic.settings.Filename);
                this.StorageEnabledCheckBox.Checked = logic.settings.EnableStorageAcquireNode;
                this.ElectrodeVoltageRangeComboBox.Text = logic.settings.ElectrodeVoltageRange_uV.ToString();
                this.LowCutComboBox.Text = logic.settings.LowCutFilter_Hz.ToString();
                // ArrayToString turns the bool array into the text form that
                // ActiveChannelsTextBox_Leave later compares against.
                this.ActiveChannelsTextBox.Text = ZenbeLor.Tools.String.StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);
                this.DurationHoursComboBox.Text = logic.settings.DurationHours.ToString();
                this.DurationMinutesComboBox.Text = logic.settings.DurationMinutes.ToString();
                this.DurationSecondsComboBox.Text = logic.settings.DurationSeconds.ToString();
                this.NumTracesComboBox.Text = logic.settings.NumTraces.ToString();
                this.IntervalEveryHoursComboBox.Text = logic.settings.IntervalEveryHours.ToString();
                this.IntervalEveryMinutesComboBox.Text = logic.settings.IntervalEveryMinutes.ToString();
                this.IntervalEverySecondsComboBox.Text = logic.settings.IntervalEverySeconds.ToString();
                this.AutoPauseCheckBox.Checked = logic.settings.AutoPause;
            }

            // Called after the lock is released; it takes ssLock itself to read NumTraces.
            UpdateIntervalSettingsEnabledState();
        }
        #endregion //UI Update/Reset

        /// <summary>
        /// Commits edits that were typed but never confirmed with Enter or by leaving the control.
        /// Each commit handler is called directly, and they ignore their arguments, so null
        /// EventArgs does no harm. Voltage range, low cut and the check boxes are not listed
        /// because they store their values as soon as they change.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
            this.ActiveChannelsTextBox_Leave(this, null);
            this.DurationHoursComboBox_SelectedIndexChanged(this, null);
            this.DurationMinutesComboBox_SelectedIndexChanged(this, null);
            this.DurationSecondsComboBox_SelectedIndexChanged(this, null);
            this.NumTracesComboBox_SelectedIndexChanged(this, null);
            this.IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
            this.IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
            this.IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
            this.FilenameTextBox_Leave(this, EventArgs.Empty);
        }

        #region Event Handling (fun!)

        //***************************Active Channels*****************************************
        private void ActiveChannelsTextBox_Leave(object sender, EventArgs e)
        {
            // The current array is turned into text and compared with the box. Text that is
            // unchanged causes no parsing and no change event.
            string oldValue;
            lock (logic.ssLock)
            {
                oldValue = ZenbeLor.Tools.String.StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);
            }
            // Check to see if the string represents a valid set of active channel... members
            if (oldValue != ActiveChannelsTextBox.Text)
            {
                // Parses the text into exactly 64 flags. The canonical string is then written back
                // to the box, so the box always shows the form the stored array produces.
                bool[] newValue = ZenbeLor.Tools.String.StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, 64);
                lock (logic.ssLock)
                {
                    logic.settings.ActiveChannels_cpy = newValue;
                }
                ActiveChannelsTextBox.Text = ZenbeLor.Tools.String.StringDefinedBoolArray.ArrayToString(newValue);
                FireSettingsChanged();
            }
        }

        private void ActiveChannelsTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the text the same way as leaving the box does.
            if (e.KeyCode != Keys.Return) return;
            this.ActiveChannelsTextBox_Leave(this, null);
        }

        // *********************Range************************************
        private void ElectrodeVoltageRangeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The box is a DropDownList, so its text is always one of the listed microvolt values.
            // If parsing fails, nothing is stored and no event is raised.
            int foo;
            bool parsedSuccessfully = Int32.TryParse(ElectrodeVoltageRangeComboBox.Text, out foo);
            if (parsedSuccessfully)
            {
                lock (logic.ssLock)
                {
                    // No check against the old value here, so choosing the same item again still
                    // raises FireSettingsChanged.
                    logic.settings.ElectrodeVoltageRange_uV = foo;
                }
                FireSettingsChanged();
            }
        }

        // ************************LowCut**************************************
        private void LowCutComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only a value that parses and differs from the stored cutoff is applied. The stored
            // setting changes first, then FireSettingsChanged is raised, then
            // logic.SetLowCutFilter is called, outside the lock.
            double cutOffFreq;
            if (double.TryParse(LowCutComboBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out cutOffFreq))
            {
                double oldCutOff;
                lock (logic.ssLock)
                {
                    oldCutOff = logic.settings.LowCutFilter_Hz;
                }
                if (oldCutOff != cutOffFreq)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.LowCutFilter_Hz = cutOffFreq;
                    }
                    FireSettingsChanged();
                    logic.SetLowCutFilter();
                }
            }
        }

        //***********************Duration Times************************************
        // Hours
        private void DurationHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int n;
            // Accepts whole hours from 0 to 10000. Anything else, such as "-3" or "abc", puts the
            // stored value back in the box and leaves the settings as they were.
            if (!int.TryParse(DurationHoursComboBox.Text, out n) || n < 0 || n > 10000)
            {
                lock (logic.ssLock)
                {
                    DurationHoursComboBox.Text = logic.settings.DurationHours.ToString();
                }
                return;
            }
            bool fire = false;
            lock (logic.ssLock)
            {
                // The comparison and the write happen in one lock. FireSettingsChanged is raised
                // after the lock is released, and only if the value actually changed.
                if (n != logic.settings.DurationHours)
                {
                    logic.settings.DurationHours = n;
                    fire = true;
                }
            }
            if (fire) FireSettingsChanged();
        }

        /// <summary>
        /// Leave and Enter both reuse the SelectedIndexChanged handler, so typed text is checked
        /// and stored the same way as a picked item.
        /// </summary>
        private void DurationHoursComboBox_Leave(object sender, EventArgs e)
        {
            this.DurationHoursComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationHoursComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            this.DurationHoursComboBox_SelectedIndexChanged(this, null);
        }
        
        // Minutes
        private void DurationMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int n;
            // Minutes must be whole numbers from 0 to 59; 60 is rejected and the previous value
            // comes back.
            if (!int.TryParse(DurationMinutesComboBox.Text, out n) || n < 0 || n > 59)
            {
                lock (logic.ssLock)
                {
                    DurationMinutesComboBox.Text = logic.settings.DurationMinutes.ToString();
                }
                return;
            }
            bool fire = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.DurationMinutes)
                {
                    logic.settings.DurationMinutes = n;
                    fire = true;
                }
            }
            if (fire) FireSettingsChanged();
        }

        private void DurationMinutesComboBox_Leave(object sender, EventArgs e)
        {
            this.DurationMinutesComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationMinutesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            this.DurationMinutesComboBox_SelectedIndexChanged(this, null);
        }

        // Seconds
        private void DurationSecondsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Seconds may have a fraction, which is why the box offers 0.5. The range is 0
            // inclusive to 60 exclusive, so "59.9" is accepted and "60" is restored to the stored
            // value.
            double n;
            if (!double.TryParse(DurationSecondsComboBox.Text, out n) || n < 0.0 || n >= 60)
            {
                DurationSecondsComboBox.Text = logic.settings.DurationSeconds.ToString();
                return;
            }
            bool fire = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.DurationSeconds)
                {
                    logic.settings.DurationSeconds = n;
                    fire = true;
                }
            }
            if (fire) FireSettingsChanged();
        }

        private void DurationSecondsComboBox_Leave(object sender, EventArgs e)
        {
            this.DurationSecondsComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationSecondsComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            this.DurationSecondsComboBox_SelectedIndexChanged(this, null);
        }

        // **********************IntervalDuration****************************************
        //Hours
        private void IntervalEveryHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int n;
            // The hours part of the interval allows 0 to 1000, a smaller upper bound than the
            // trace duration's 10000.
            if (!int.TryParse(IntervalEveryHoursComboBox.Text, out n) || n < 0 || n > 1000)
            {
                lock (logic.ssLock)
                {
                    IntervalEveryHoursComboBox.Text = logic.settings.IntervalEveryHours.ToString();
                }
                return;
            }
            bool fire = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.IntervalEveryHours)
                {
                    logic.settings.IntervalEveryHours = n;
                    fire = true;
                }
            }
            if (fire) FireSettingsChanged();
        }

        private void IntervalEveryHoursComboBox_Leave(object sender, EventArgs e)
        {
            this.IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEveryHoursComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            this.IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
        }

        //Minutes
        private void IntervalEveryMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int n;
            // Interval minutes must be whole numbers from 0 to 59, the same rule as the duration
            // minutes.
            if (!int.TryParse(IntervalEveryMinutesComboBox.Text, out n) || n < 0 || n > 59)
            {
                lock (logic.ssLock)
                {
                    IntervalEveryMinutesComboBox.Text = logic.settings.IntervalEveryMinutes.ToString();
                }
                return;
            }
            bool fire = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.IntervalEveryMinutes)
                {
                    logic.settings.IntervalEveryMinutes = n;
                    fire = true;
                }
            }
            if (fire) FireSettingsChanged();
        }

        private void IntervalEveryMinutesComboBox_Leave(object sender, EventArgs e)
        {
            this.IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEveryMinutesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            this.IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
        }

        //Seconds
        private void IntervalEverySecondsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double n;
            // Interval seconds may have a fraction and must be at least 0 and below 60; rejected
            // text is replaced by the stored value, read under the lock.
            if (!double.TryParse(IntervalEverySecondsComboBox.Text, out n) || n < 0.0 || n >= 60.0)
            {
                lock (logic.ssLock)
                {
                    IntervalEverySecondsComboBox.Text = logic.settings.IntervalEverySeconds.ToString();
                }
                return;
            }
            bool fire = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.IntervalEverySeconds)
                {
                    logic.settings.IntervalEverySeconds = n;
                    fire = true;
                }
            }
            if (fire) FireSettingsChanged();
        }

        private void IntervalEverySecondsComboBox_Leave(object sender, EventArgs e)
        {
            this.IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEverySecondsComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            this.IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
        }
        
        // *****************Number of traces*******************
        private void NumTracesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the trace count in the same way as picking an item does.
            if (e.KeyCode != Keys.Return) return;
            this.NumTracesComboBox_SelectedIndexChanged(this, null);
        }

        private void NumTracesComboBox_Leave(object sender, EventArgs e)
        {
            this.NumTracesComboBox_SelectedIndexChanged(this, null);
        }

        // *****************Filename for modat*****************
        private void FilenameBrowseButton_Click(object sender, System.EventArgs e)
        {
            // A file-open dialog is used to pick a save target. CheckFileExists is false so that a
            // file which does not exist yet can be named, while CheckPathExists still requires its
            // folder to exist.
            OpenFileDialog fileWindow = new OpenFileDialog();
            fileWindow.Filter = String.Format("data files (*.{0})|*.{0}|All files (*.*)|*.*", "modat");
            fileWindow.FilterIndex = 0;
            fileWindow.InitialDirectory = Application.StartupPath + @"\mobius_files\data\";
            fileWindow.CheckFileExists = false;
            fileWindow.CheckPathExists = true;
            fileWindow.DefaultExt = "modat";
            fileWindow.Multiselect = false;
            fileWindow.ShowReadOnly = false;
            fileWindow.Title = "Data Filename";
            fileWindow.ValidateNames = true;
            fileWindow.RestoreDirectory = true;
            // The dialog starts from the stored full path; RestoreDirectory puts the process
            // working directory back after the dialog closes.
            lock (logic.ssLock) fileWindow.FileName = logic.settings.Filename;

            if (fileWindow.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                PDebug.Tag(this, "Data filename: " + fileWindow.FileName);

                string oldFilename;
                lock (logic.ssLock)
                {
                    oldFilename = logic.settings.Filename;
                    logic.settings.Filename = fileWindow.FileName;
                }
                // The settings keep the full path, but the box shows only the file name. A change
                // event is raised whenever the stored full path differs.
                if (oldFilename != fileWindow.FileName)
                    FireSettingsChanged();

                FilenameTextBox.Text = Path.GetFileName(fileWindow.FileName);
            }
            // The dialog is created without a using block, so it is disposed explicitly once the
            // result has been handled.
            fileWindow.Dispose();
        }

        private void FilenameTextBox_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking the box opens the same file picker as a browse button would.
            this.FilenameBrowseButton_Click(this, null);
        }

        // **********************************
        private void NumTracesComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            int n;
            // Accepts from 1 up to 1,000,000,000 traces; 0 or text that does not parse brings back
            // the stored count.
            if (!int.TryParse(NumTracesComboBox.Text, out n) || n < 1 || n > 1000000000)
            {
                lock (logic.ssLock)
                {
                    NumTracesComboBox.Text = logic.settings.NumTraces.ToString();
                }
                return;
            }
            bool fire = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.NumTraces)
                {
                    logic.settings.NumTraces = n;
                    // Called while ssLock is held. It takes ssLock again, which works because a C#
                    // lock can be re-entered by the thread that holds it.
                    UpdateIntervalSettingsEnabledState();
                    fire = true;
                }
            }
            if (fire) FireSettingsChanged();
        }

        /// <summary>
        /// Disables the three interval boxes when exactly one trace is set and enables them for any
        /// other count. It reads NumTraces from the settings, not from the box, so it reflects only
        /// committed values.
        /// </summary>
        private void UpdateIntervalSettingsEnabledState()
        {
            int n;
            lock (logic.ssLock) n = logic.settings.NumTraces;
            if (n == 1)
            {
                this.IntervalEveryHoursComboBox.Enabled = false;
                this.IntervalEveryMinutesComboBox.Enabled = false;
                this.IntervalEverySecondsComboBox.Enabled = false;
                return;
            }
            this.IntervalEveryHoursComboBox.Enabled = true;
            this.IntervalEveryMinutesComboBox.Enabled = true;
            this.IntervalEverySecondsComboBox.Enabled = true;
        }

        //***************************ChannelDisplayDialog*********************************
        private void ActiveChannelsBrowseButton_Click(object sender, System.EventArgs e)
        {
            // Builds a fresh 64-entry array from the box text and hands it to the dialog.
            bool[] actChanBool = ZenbeLor.Tools.String.StringDefinedBoolArray.StringToArray(this.ActiveChannelsTextBox.Text, 64);
            using (ActiveChannelsDialog dialog = new ActiveChannelsDialog(actChanBool))
            {
                dialog.ShowDialog(this);
                // The array is read again after the dialog closes. A change is detected only if
                // the dialog changed the entries of the array it was given; the dialog's result is
                // not checked.
                string newText = ZenbeLor.Tools.String.StringDefinedBoolArray.ArrayToString(actChanBool);
                if (newText != this.ActiveChannelsTextBox.Text)
                {
                    lock (logic.ssLock)
                        logic.settings.ActiveChannels_cpy = actChanBool;
                    this.ActiveChannelsTextBox.Text = ZenbeLor.Tools.String.StringDefinedBoolArray.ArrayToString(actChanBool);
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Enter commits the file name text in the same way as leaving the box does.
        /// </summary>
        private void FilenameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                this.FilenameTextBox_Leave(this, EventArgs.Empty);
        }

        private void FilenameTextBox_Leave(object sender, EventArgs e)
        {
            string text = this.FilenameTextBox.Text;
            // Text that StringAids rejects brings back the stored Filename. An empty string is let
            // through and stored as is.
            if (!StringAids.IsValidFilenameOrEmptyString(text))
            {
                lock (logic.ssLock)
                    this.FilenameTextBox.Text = logic.settings.Filename;
                return;
            }
            bool fire = false;
            lock (logic.ssLock)
            {
                // Compares the typed text with the full stored value, and stores the text as it
                // was typed.
                if (text != logic.settings.Filename)
                {
                    logic.settings.Filename = text;
                    fire = true;
                }
            }
            if (fire)
                this.FireSettingsChanged();
        }

        /// <summary>
        /// Writes the check state and raises FireSettingsChanged every time, with no comparison
        /// against the old value.
        /// </summary>
        private void RawDataFileCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
                logic.settings.EnableStorageAcquireNode = this.StorageEnabledCheckBox.Checked;
            FireSettingsChanged();
        }

        /// <summary>
        /// Same pattern for AutoPause: the value is stored under the lock and the change event is
        /// always raised.
        /// </summary>
        private void AutoPauseCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
                logic.settings.AutoPause = AutoPauseCheckBox.Checked;
            FireSettingsChanged();
        }

        #endregion // Event Handling (fun!)

        #region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.SessionDurationGroupBox = new System.Windows.Forms.GroupBox();
            this.AutoPauseCheckBox = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.NumTracesComboBox = new System.Windows.Forms.ComboBox();
            this.label24 = new System.Windows.Forms.Label();
            this.IntervalEveryHoursComboBox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.IntervalEverySecondsComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.DurationSecondsComboBox = new System.Windows.Forms.ComboBox();
            this.IntervalEveryMinutesComboBox = new System.Windows.Forms.ComboBox();
            this.DurationMinutesComboBox = new System.Windows.Forms.ComboBox();
            this.DurationHoursComboBox = new System.Windows.Forms.ComboBox();
            this.AcqTraceNumberLabel = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.AcqTraceDurationLabel = new System.Windows.Forms.Label();
            this.GeneralGroupBox = new System.Windows.Forms.GroupBox();
            this.ActiveChannelsBrowseButton = new System.Windows.Forms.Button();
            this.label17 = new System.Windows.Forms.Label();
            this.ActiveChannelsTextBox = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.ElectrodeVoltageRangeComboBox = new System.Windows.Forms.ComboBox();
            this.LowCutLabel = new System.Windows.Forms.Label();
            this.LowCutComboBox = new System.Windows.Forms.ComboBox();
            this.FilenameTextBox = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.StorageEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.RawDataFileLabel = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.OutTraceNumberLabel = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.OutTraceDurationLabel = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.contentPanel.SuspendLayout();
            this.SessionDurationGroupBox.SuspendLayout();
            this.GeneralGroupBox.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.groupBox3);
            this.contentPanel.Controls.Add(this.groupBox2);
            this.contentPanel.Controls.Add(this.groupBox1);
            this.contentPanel.Controls.Add(this.GeneralGroupBox);
            this.contentPanel.Controls.Add(this.SessionDurationGroupBox);
            this.contentPanel.Size = new System.Drawing.Size(394, 261);
            // 
            // SessionDurationGroupBox
            // 
            this.SessionDurationGroupBox.Controls.Add(this.AutoPauseCheckBox);
            this.SessionDurationGroupBox.Controls.Add(this.label8);
            this.SessionDurationGroupBox.Controls.Add(this.label5);
            this.SessionDurationGroupBox.Controls.Add(this.label1);
            this.SessionDurationGroupBox.Controls.Add(this.NumTracesComboBox);
            this.SessionDurationGroupBox.Controls.Add(this.label24);
            this.SessionDurationGroupBox.Controls.Add(this.IntervalEveryHoursComboBox);
            this.SessionDurationGroupBox.Controls.Add(this.label4);
            this.SessionDurationGroupBox.Controls.Add(this.label9);
            this.SessionDurationGroupBox.Controls.Add(this.label3);
            this.SessionDurationGroupBox.Controls.Add(this.IntervalEverySecondsComboBox);
            this.SessionDurationGroupBox.Controls.Add(this.label2);
            this.SessionDurationGroupBox.Controls.Add(this.label7);
            this.SessionDurationGroupBox.Controls.Add(this.DurationSecondsComboBox);
            this.SessionDurationGroupBox.Controls.Add(this.IntervalEveryMinutesComboBox);
            this.SessionDurationGroupBox.Controls.Add(this.DurationMinutesComboBox);
            this.SessionDurationGroupBox.Controls.Add(this.DurationHoursComboBox);
            this.SessionDurationGroupBox.Location = new System.Drawing.Point(6, 69);
            this.SessionDurationGroupBox.Name = "SessionDurationGroupBox";
            this.SessionDurationGroupBox.Size = new System.Drawing.Size(187, 189);
            this.SessionDurationGroupBox.TabIndex = 31;
            this.SessionDurationGroupBox.TabStop = false;
            this.SessionDurationGroupBox.Text = "Timing";
            // 
            // AutoPauseCheckBox
            // 
            this.AutoPauseCheckBox.AutoSize = true;
            this.AutoPauseCheckBox.Location = new System.Drawing.Point(72, 44);
            this.AutoPauseCheckBox.Name = "AutoPauseCheckBox";
            this.AutoPauseCheckBox.Size = new System.Drawing.Size(80, 17);
            this.AutoPauseCheckBox.TabIndex = 43;
            this.AutoPauseCheckBox.Text = "Auto-pause";
            this.AutoPauseCheckBox.UseVisualStyleBackColor = true;
            this.AutoPauseCheckBox.CheckedChanged += new System.EventHandler(this.AutoPauseCheckBox_CheckedChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(15, 66);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(76, 13);
            this.label8.TabIndex = 42;
            this.label8.Text = "Trace duration";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(15, 124);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(72, 13);
            this.label5.TabIndex = 40;
            this.label5.Text = "Trace interval";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 38;
            this.label1.Text = "# Traces";
            // 
            // NumTracesComboBox
            // 
            this.NumTracesComboBox.FormattingEnabled = true;
            this.NumTracesComboBox.Items.AddRange(new object[] {
            "1",
            "5",
            "10",
            "100",
            "1000",
            "10000"});
            this.NumTracesComboBox.Location = new System.Drawing.Point(72, 17);
            this.NumTracesComboBox.Name = "NumTracesComboBox";
            this.NumTracesComboBox.Size = new System.Drawing.Size(98, 21);
            this.NumTracesComboBox.TabIndex = 37;
            this.NumTracesComboBox.SelectedIndexChanged += new System.EventHandler(this.NumTracesComboBox_SelectedIndexChanged);
            this.NumTracesComboBox.Leave += new System.EventHandler(this.NumTracesComboBox_Leave);
            this.NumTracesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumTracesComboBox_KeyDown);
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(15, 140);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(35, 13);
            this.label24.TabIndex = 36;
            this.label24.Text = "Hours";
            // 
            // IntervalEveryHoursComboBox
            // 
            this.IntervalEveryHoursComboBox.FormattingEnabled = true;
            this.IntervalEveryHoursComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "2"});
            this.IntervalEveryHoursComboBox.Location = new System.Drawing.Point(16, 156);
            this.IntervalEveryHoursComboBox.Name = "IntervalEveryHoursComboBox";
            this.IntervalEveryHoursComboBox.Size = new System.Drawing.Size(50, 21);
            this.IntervalEveryHoursComboBox.TabIndex = 35;
            this.IntervalEveryHoursComboBox.SelectedIndexChanged += new System.EventHandler(this.IntervalEveryHoursComboBox_SelectedIndexChanged);
            this.IntervalEveryHoursComboBox.Leave += new System.EventHandler(this.IntervalEveryHoursComboBox_Leave);
            this.IntervalEveryHoursComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.IntervalEveryHoursComboBox_KeyDown);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(119, 82);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(26, 13);
            this.label4.TabIndex = 24;
            this.label4.Text = "Sec";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(119, 140);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(26, 13);
            this.label9.TabIndex = 32;
            this.label9.Text = "Sec";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(69, 82);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(24, 13);
            this.label3.TabIndex = 23;
            this.label3.Text = "Min";
            // 
            // IntervalEverySecondsComboBox
            // 
            this.IntervalEverySecondsComboBox.FormattingEnabled = true;
            this.IntervalEverySecondsComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "5",
            "10",
            "20",
            "30"});
            this.IntervalEverySecondsComboBox.Location = new System.Drawing.Point(120, 156);
            this.IntervalEverySecondsComboBox.Name = "IntervalEverySecondsComboBox";
            this.IntervalEverySecondsComboBox.Size = new System.Drawing.Size(50, 21);
            this.IntervalEverySecondsComboBox.TabIndex = 31;
            this.IntervalEverySecondsComboBox.SelectedIndexChanged += new System.EventHandler(this.IntervalEverySecondsComboBox_SelectedIndexChanged);
            this.IntervalEverySecondsComboBox.Leave += new System.EventHandler(this.IntervalEverySecondsComboBox_Leave);
            this.IntervalEverySecondsComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.IntervalEverySecondsComboBox_KeyDown);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 82);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 22;
            this.label2.Text = "Hours";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(69, 140);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(24, 13);
            this.label7.TabIndex = 28;
            this.label7.Text = "Min";
            // 
            // DurationSecondsComboBox
            // 
            this.DurationSecondsComboBox.FormattingEnabled = true;
            this.DurationSecondsComboBox.Items.AddRange(new object[] {
            "0",
            "0.5",
            "1",
            "5",
            "10",
            "20",
            "30"});
            this.DurationSecondsComboBox.Location = new System.Drawing.Point(120, 97);
            this.DurationSecondsComboBox.Name = "DurationSecondsComboBox";
            this.DurationSecondsComboBox.Size = new System.Drawing.Size(50, 21);
            this.DurationSecondsComboBox.TabIndex = 21;
            this.DurationSecondsComboBox.SelectedIndexChanged += new System.EventHandler(this.DurationSecondsComboBox_SelectedIndexChanged);
            this.DurationSecondsComboBox.Leave += new System.EventHandler(this.DurationSecondsComboBox_Leave);
            this.DurationSecondsComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DurationSecondsComboBox_KeyDown);
            // 
            // IntervalEveryMinutesComboBox
            // 
            this.IntervalEveryMinutesComboBox.FormattingEnabled = true;
            this.IntervalEveryMinutesComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "5",
            "10",
            "20",
            "30"});
            this.IntervalEveryMinutesComboBox.Location = new System.Drawing.Point(68, 156);
            this.IntervalEveryMinutesComboBox.Name = "IntervalEveryMinutesComboBox";
            this.IntervalEveryMinutesComboBox.Size = new System.Drawing.Size(50, 21);
            this.IntervalEveryMinutesComboBox.TabIndex = 27;
            this.IntervalEveryMinutesComboBox.SelectedIndexChanged += new System.EventHandler(this.IntervalEveryMinutesComboBox_SelectedIndexChanged);
            this.IntervalEveryMinutesComboBox.Leave += new System.EventHandler(this.IntervalEveryMinutesComboBox_Leave);
            this.IntervalEveryMinutesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.IntervalEveryMinutesComboBox_KeyDown);
            // 
            // DurationMinutesComboBox
            // 
            this.DurationMinutesComboBox.FormattingEnabled = true;
            this.DurationMinutesComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "5",
            "10",
            "20",
            "30"});
            this.DurationMinutesComboBox.Location = new System.Drawing.Point(68, 97);
            this.DurationMinutesComboBox.Name = "DurationMinutesComboBox";
            this.DurationMinutesComboBox.Size = new System.Drawing.Size(50, 21);
            this.DurationMinutesComboBox.TabIndex = 20;
            this.DurationMinutesComboBox.SelectedIndexChanged += new System.EventHandler(this.DurationMinutesComboBox_SelectedIndexChanged);
            this.DurationMinutesComboBox.Leave += new System.EventHandler(this.DurationMinutesComboBox_Leave);
            this.DurationMinutesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DurationMinutesComboBox_KeyDown);
            // 
            // DurationHoursComboBox
            // 
            this.DurationHoursComboBox.FormattingEnabled = true;
            this.DurationHoursComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "2"});
            this.DurationHoursComboBox.Location = new System.Drawing.Point(16, 97);
            this.DurationHoursComboBox.Name = "DurationHoursComboBox";
            this.DurationHoursComboBox.Size = new System.Drawing.Size(50, 21);
            this.DurationHoursComboBox.TabIndex = 19;
            this.DurationHoursComboBox.SelectedIndexChanged += new System.EventHandler(this.DurationHoursComboBox_SelectedIndexChanged);
            this.DurationHoursComboBox.Leave += new System.EventHandler(this.DurationHoursComboBox_Leave);
            this.DurationHoursComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DurationHoursComboBox_KeyDown);
            // 
            // AcqTraceNumberLabel
            // 
            this.AcqTraceNumberLabel.AutoSize = true;
            this.AcqTraceNumberLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AcqTraceNumberLabel.Location = new System.Drawing.Point(19, 36);
            this.AcqTraceNumberLabel.Margin = new System.Windows.Forms.Padding(0);
            this.AcqTraceNumberLabel.Name = "AcqTraceNumberLabel";
            this.AcqTraceNumberLabel.Size = new System.Drawing.Size(19, 20);
            this.AcqTraceNumberLabel.TabIndex = 44;
            this.AcqTraceNumberLabel.Text = "0";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(6, 20);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(45, 13);
            this.label10.TabIndex = 43;
            this.label10.Text = "Trace #";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(56, 20);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(124, 13);
            this.label6.TabIndex = 41;
            this.label6.Text = "Trace duration remaining";
            // 
            // AcqTraceDurationLabel
            // 
            this.AcqTraceDurationLabel.AutoSize = true;
            this.AcqTraceDurationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AcqTraceDurationLabel.Location = new System.Drawing.Point(84, 36);
            this.AcqTraceDurationLabel.Margin = new System.Windows.Forms.Padding(0);
            this.AcqTraceDurationLabel.Name = "AcqTraceDurationLabel";
            this.AcqTraceDurationLabel.Size = new System.Drawing.Size(69, 20);
            this.AcqTraceDurationLabel.TabIndex = 39;
            this.AcqTraceDurationLabel.Text = "0:00:00";
            // 
            // GeneralGroupBox
            // 
            this.GeneralGroupBox.Controls.Add(this.ActiveChannelsBrowseButton);
            this.GeneralGroupBox.Controls.Add(this.label17);
            this.GeneralGroupBox.Controls.Add(this.ActiveChannelsTextBox);
            this.GeneralGroupBox.Controls.Add(this.label14);
            this.GeneralGroupBox.Controls.Add(this.ElectrodeVoltageRangeComboBox);
            this.GeneralGroupBox.Controls.Add(this.LowCutLabel);
            this.GeneralGroupBox.Controls.Add(this.LowCutComboBox);
            this.GeneralGroupBox.Location = new System.Drawing.Point(200, 69);
            this.GeneralGroupBox.Name = "GeneralGroupBox";
            this.GeneralGroupBox.Size = new System.Drawing.Size(187, 106);
            this.GeneralGroupBox.TabIndex = 33;
            this.GeneralGroupBox.TabStop = false;
            this.GeneralGroupBox.Text = "Hardware";
            // 
            // ActiveChannelsBrowseButton
            // 
            this.ActiveChannelsBrowseButton.Location = new System.Drawing.Point(150, 72);
            this.ActiveChannelsBrowseButton.Name = "ActiveChannelsBrowseButton";
            this.ActiveChannelsBrowseButton.Size = new System.Drawing.Size(26, 21);
            this.ActiveChannelsBrowseButton.TabIndex = 60;
            this.ActiveChannelsBrowseButton.Text = "...";
            this.ActiveChannelsBrowseButton.UseVisualStyleBackColor = true;
            this.ActiveChannelsBrowseButton.Click += new System.EventHandler(this.ActiveChannelsBrowseButton_Click);
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(10, 57);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(51, 13);
            this.label17.TabIndex = 35;
            this.label17.Text = "Channels";
            // 
            // ActiveChannelsTextBox
            // 
            this.ActiveChannelsTextBox.Location = new System.Drawing.Point(10, 72);
            this.ActiveChannelsTextBox.Name = "ActiveChannelsTextBox";
            this.ActiveChannelsTextBox.Size = new System.Drawing.Size(137, 20);
            this.ActiveChannelsTextBox.TabIndex = 34;
            this.ActiveChannelsTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ActiveChannelsTextBox_KeyDown);
            this.ActiveChannelsTextBox.Leave += new System.EventHandler(this.ActiveChannelsTextBox_Leave);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(10, 17);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(61, 13);
            this.label14.TabIndex = 32;
            this.label14.Text = "Range (uV)";
            // 
            // ElectrodeVoltageRangeComboBox
            // 
            this.ElectrodeVoltageRangeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ElectrodeVoltageRangeComboBox.FormattingEnabled = true;
            this.ElectrodeVoltageRangeComboBox.Items.AddRange(new object[] {
            "50",
            "100",
            "250",
            "500",
            "1000",
            "2500",
            "5000",
            "10000"});
            this.ElectrodeVoltageRangeComboBox.Location = new System.Drawing.Point(10, 34);
            this.ElectrodeVoltageRangeComboBox.Name = "ElectrodeVoltageRangeComboBox";
            this.ElectrodeVoltageRangeComboBox.Size = new System.Drawing.Size(77, 21);
            this.ElectrodeVoltageRangeComboBox.TabIndex = 31;
            this.ElectrodeVoltageRangeComboBox.SelectedIndexChanged += new System.EventHandler(this.ElectrodeVoltageRangeComboBox_SelectedIndexChanged);
            // 
            // LowCutLabel
            // 
            this.LowCutLabel.AutoSize = true;
            this.LowCutLabel.Location = new System.Drawing.Point(90, 18);
            this.LowCutLabel.Name = "LowCutLabel";
            this.LowCutLabel.Size = new System.Drawing.Size(88, 13);
            this.LowCutLabel.TabIndex = 26;
            this.LowCutLabel.Text = "Low cut freq (Hz)";
            // 
            // LowCutComboBox
            // 
            this.LowCutComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.LowCutComboBox.FormattingEnabled = true;
            this.LowCutComboBox.Items.AddRange(new object[] {
            "0.1",
            "1",
            "10",
            "100"});
            this.LowCutComboBox.Location = new System.Drawing.Point(93, 34);
            this.LowCutComboBox.Name = "LowCutComboBox";
            this.LowCutComboBox.Size = new System.Drawing.Size(64, 21);
            this.LowCutComboBox.TabIndex = 25;
            this.LowCutComboBox.SelectedIndexChanged += new System.EventHandler(this.LowCutComboBox_SelectedIndexChanged);
            // 
            // FilenameTextBox
            // 
            this.FilenameTextBox.Location = new System.Drawing.Point(10, 35);
            this.FilenameTextBox.Name = "FilenameTextBox";
            this.FilenameTextBox.Size = new System.Drawing.Size(168, 20);
            this.FilenameTextBox.TabIndex = 35;
            this.FilenameTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FilenameTextBox_KeyDown);
            this.FilenameTextBox.Leave += new System.EventHandler(this.FilenameTextBox_Leave);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.StorageEnabledCheckBox);
            this.groupBox1.Controls.Add(this.RawDataFileLabel);
            this.groupBox1.Controls.Add(this.FilenameTextBox);
            this.groupBox1.Location = new System.Drawing.Point(200, 177);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(187, 81);
            this.groupBox1.TabIndex = 37;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Save raw data";
            // 
            // StorageEnabledCheckBox
            // 
            this.StorageEnabledCheckBox.AutoSize = true;
            this.StorageEnabledCheckBox.Location = new System.Drawing.Point(13, 60);
            this.StorageEnabledCheckBox.Name = "StorageEnabledCheckBox";
            this.StorageEnabledCheckBox.Size = new System.Drawing.Size(97, 17);
            this.StorageEnabledCheckBox.TabIndex = 37;
            this.StorageEnabledCheckBox.Text = "Enable storage";
            this.StorageEnabledCheckBox.UseVisualStyleBackColor = true;
            this.StorageEnabledCheckBox.CheckedChanged += new System.EventHandler(this.RawDataFileCheckBox_CheckedChanged);
            // 
            // RawDataFileLabel
            // 
            this.RawDataFileLabel.AutoSize = true;
            this.RawDataFileLabel.Location = new System.Drawing.Point(10, 18);
            this.RawDataFileLabel.Name = "RawDataFileLabel";
            this.RawDataFileLabel.Size = new System.Drawing.Size(88, 13);
            this.RawDataFileLabel.TabIndex = 36;
            this.RawDataFileLabel.Text = "Filename modifier";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.AcqTraceNumberLabel);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.AcqTraceDurationLabel);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Location = new System.Drawing.Point(6, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(187, 65);
            this.groupBox2.TabIndex = 38;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Acquired";
            // 
            // OutTraceNumberLabel
            // 
            this.OutTraceNumberLabel.AutoSize = true;
            this.OutTraceNumberLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OutTraceNumberLabel.Location = new System.Drawing.Point(17, 36);
            this.OutTraceNumberLabel.Margin = new System.Windows.Forms.Padding(0);
            this.OutTraceNumberLabel.Name = "OutTraceNumberLabel";
            this.OutTraceNumberLabel.Size = new System.Drawing.Size(19, 20);
            this.OutTraceNumberLabel.TabIndex = 48;
            this.OutTraceNumberLabel.Text = "0";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(4, 20);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(45, 13);
            this.label15.TabIndex = 47;
            this.label15.Text = "Trace #";
            // 
            // OutTraceDurationLabel
            // 
            this.OutTraceDurationLabel.AutoSize = true;
            this.OutTraceDurationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OutTraceDurationLabel.Location = new System.Drawing.Point(84, 36);
            this.OutTraceDurationLabel.Margin = new System.Windows.Forms.Padding(0);
            this.OutTraceDurationLabel.Name = "OutTraceDurationLabel";
            this.OutTraceDurationLabel.Size = new System.Drawing.Size(69, 20);
            this.OutTraceDurationLabel.TabIndex = 45;
            this.OutTraceDurationLabel.Text = "0:00:00";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(56, 20);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(124, 13);
            this.label20.TabIndex = 46;
            this.label20.Text = "Trace duration remaining";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label15);
            this.groupBox3.Controls.Add(this.OutTraceNumberLabel);
            this.groupBox3.Controls.Add(this.label20);
            this.groupBox3.Controls.Add(this.OutTraceDurationLabel);
            this.groupBox3.Location = new System.Drawing.Point(200, 3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(187, 65);
            this.groupBox3.TabIndex = 49;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Analyzed";
            // 
            // NoStimAcquireMed64DataGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(394, 288);
            this.Name = "NoStimAcquireMed64DataGui";
            this.Size = new System.Drawing.Size(394, 288);
            this.contentPanel.ResumeLayout(false);
            this.SessionDurationGroupBox.ResumeLayout(false);
            this.SessionDurationGroupBox.PerformLayout();
            this.GeneralGroupBox.ResumeLayout(false);
            this.GeneralGroupBox.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
