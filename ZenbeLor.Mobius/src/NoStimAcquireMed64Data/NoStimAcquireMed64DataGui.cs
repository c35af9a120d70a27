/*
 * Shows and edits the settings of an acquisition node that records Med64 data without stimulating,
 * and keeps the WinForms controls and logic.settings in step. Settings flow from logic.settings
 * into the controls in SetSettings_OnGuiThread, and back through the controls' change, Leave and
 * Return-key handlers. Those handlers validate the text, write under logic.ssLock and then call
 * FireSettingsChanged, most of them only when the stored value actually differs. A periodic
 * display update turns the logic's remaining-point counters into h:mm:ss labels for the acquired
 * traces and for the Out traces shown under "Analyzed". Stop requests from the logic are
 * marshalled to the GUI thread, where a warning dialog may ask the user before the logic is told
 * to abort.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Media;
using System.Globalization;

using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Mobius.Nodes.Gui;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.String;
using ZenbeLor.Tools.Math;

namespace ZenbeLor.Mobius.NoStimAcquireMed64Data
{
	/// <summary>
	/// Node panel that implements INodeUi on top of BaseNodeGui. The base class calls the
	/// *_OnGuiThread overrides, and this class fills in what each of them does for this node.
	/// </summary>
	public class NoStimAcquireMed64DataGui : ZenbeLor.Mobius.Nodes.Gui.BaseNodeGui, ZenbeLor.Mobius.Logic.INodeUi
	{
        const int nStimulators = 4;

        /// <summary>
        /// Typed reference to the node logic passed to the constructor. Its ssLock object guards
        /// settings and counters that the logic's own thread reads and writes too.
        /// </summary>
        NoStimAcquireMed64DataNode logic;
        /// <summary>
        /// This dialog is created at stop request, and destroyed at stop complete.
        /// </summary>
        AbortWarningDialog abortWarningDialog;

		/// <summary>
		/// Builds no controls and leaves logic null, so none of the handlers below can run against
		/// an instance made this way.
		/// </summary>
		public NoStimAcquireMed64DataGui()
		{ }

        public NoStimAcquireMed64DataGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
		{
			// The cast throws InvalidCastException if the base logic passed in is not a
			// NoStimAcquireMed64DataNode.
			this.logic = (NoStimAcquireMed64DataNode)nodeLogic;

			// Required for Windows.Forms Class Composition Designer support
			InitializeComponent();

			// Necessary to ensure current displayed values match values in logic.settings object.
			SetSettings();

			// subscribe to event from logic.
            logic.StopRequested += new EventHandler(logic_StopRequested);
            // Subscriptions come last, after the controls exist and hold the current settings, so
            // a stop event can never reach a half-built panel.
            logic.StopExecuted += new EventHandler(logic_StopExecuted);
        }

        /// <summary>
        /// StopRequested can be raised on the logic's thread. BeginInvoke posts the prompt to the
        /// GUI thread and returns at once, so the raising thread is not held up while the modal
        /// dialog is open.
        /// </summary>
        private void logic_StopRequested(object sender, EventArgs e)
        {
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(AbortMessageBox)); // BeginInvoke returns control to caller after invoke, Invoke does not.
            else
                AbortMessageBox();
        }

        /// <summary>
        /// Posted the same way as the request. Because the modal dialog pumps messages, this close
        /// can run while AbortMessageBox is still inside ShowDialog.
        /// </summary>
        private void logic_StopExecuted(object sender, EventArgs e)
        {
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(CloseAbortMessageBox));
            else
                CloseAbortMessageBox();
        }

        /// <summary>
        /// Decides whether a stop needs confirmation. During interval acquisition it aborts right
        /// away. With under 2000 ms of output left it returns without asking. Otherwise it shows
        /// AbortWarningDialog and aborts only if the user picks Abort.
        /// </summary>
        private void AbortMessageBox()
        {

            double outNumRemainingPoints_copy;
            bool doingInterval;

            // Make a local copy of the number of remaining points on the output task and
            // the current number of traces remaining.
            // use microseconds since there are integer overflow problems otherwise
            lock (logic.ssLock)
            {
                // We could get the actual loop frequency through the canonical method, CurrentLoopFrequency.

                double loopFrequency = 20000.0; // 1000000 / 50

                // One point lasts 1000 / 20000 = 0.05 ms, so for example 40000 remaining points
                // give 2000 ms. The TimeSpan round trip returns the same millisecond count.
                double remainingOutTime_ms = TimeSpan.FromMilliseconds(1000.0 / loopFrequency * logic.OutNumRemainingPoints).TotalMilliseconds; // Makes explicit the conversions from number of points to time.
                // Despite its name, the copy holds milliseconds, not points, and it is compared
                // below against 2 * 1000 ms.
                outNumRemainingPoints_copy = remainingOutTime_ms;

                // Read inside the same lock as the counter, so both values come from one
                // consistent snapshot.
                doingInterval = logic.settings.DoingInterval;
            }

            if (doingInterval)
            {
                // Do not bother the user... the node is doing intermittent acquisition
                // and thus using many tasks, only one of which we are aborting in this
                // method.  The user wouldn't want to abort the interval manager task.
                logic.RequestAbort();
                // With interval acquisition running, this path never creates the dialog, so the
                // later CloseAbortMessageBox from StopExecuted finds a null field and does
                // nothing.
                return;
            }

            // if buffer is empty...
            if (outNumRemainingPoints_copy < 2 * 1000) return;

            // else: prompt the user...
            abortWarningDialog = new AbortWarningDialog();
            // Modal. While it is open, a posted CloseAbortMessageBox from logic_StopExecuted can
            // close the dialog and set the field to null.
            abortWarningDialog.ShowDialog();

            // The null check covers the case where the stop already completed and
            // CloseAbortMessageBox cleared the field while the dialog was open.
            if (abortWarningDialog != null && abortWarningDialog.DialogResult == DialogResult.Abort)
            {
                logic.RequestAbort();
            }
            // Always tears the dialog down after it returns. Calling this twice is harmless
            // because the field is nulled on the first call.
            CloseAbortMessageBox();
        }

        /// <summary>
        /// Closes, disposes and forgets the warning dialog. A null field means there is no dialog,
        /// or it was already handled, and the call does nothing.
        /// </summary>
        private void CloseAbortMessageBox()
        {
            if (abortWarningDialog != null)
            {
                abortWarningDialog.Close();
                abortWarningDialog.Dispose();
                abortWarningDialog = null;
            }
        }

        /// <summary>
        /// Refreshes the two progress group boxes from the logic's counters.
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            UpdateAcqPositionDisplay();
            UpdateOutPositionDisplay();
        }

        /// <summary>
        /// Shows the acquisition trace number and the time left in the current trace.
        /// </summary>
        private void UpdateAcqPositionDisplay()
        {
            // The counter is shown plus one, so a zero-based counter reads as trace 1 for the
            // first trace. It is read outside ssLock.
            AcqTraceNumberLabel.Text = (logic.AcqNumTrace + 1).ToString();
            TimeSpan remainingTime;

            // use microseconds to avoid integer overflow problems
            lock (logic.ssLock)
            {
                // We could get the actual loop frequency through the canonical method, CurrentLoopFrequency.

                double loopFrequency = 20000.0; // 1000000 / 50

                // Example: 90,000,000 remaining points * 0.05 ms = 4,500,000 ms = 1 h 15 min,
                // which the label below shows as "1:15:00".
                remainingTime = TimeSpan.FromMilliseconds(1000.0 / loopFrequency * logic.AcqNumRemainingPoints); // Makes explicit the conversions from number of points to time.      
            }

            // Hours come from TotalHours cast to int, so they can go past 23 instead of wrapping.
            // Minutes and seconds are zero-padded to two digits.
            AcqTraceDurationLabel.Text = string.Format("{0}:{1:00}:{2:00}", (int)remainingTime.TotalHours, remainingTime.Minutes, remainingTime.Seconds);
        }

        /// <summary>
        /// Same calculation as UpdateAcqPositionDisplay, applied to the Out counters shown in the
        /// "Analyzed" group.
        /// </summary>
        private void UpdateOutPositionDisplay()
        {
            OutTraceNumberLabel.Text = (logic.OutNumTrace + 1).ToString();
            TimeSpan remainingTime;

            // use microseconds to avoid integer overflow problems
            lock (logic.ssLock)
            {
                // We could get the actual loop frequency through the canonical method, CurrentLoopFrequency.

                double loopFrequency = 20000.0; // 1000000 / 50

                remainingTime = TimeSpan.FromMilliseconds(1000.0 / loopFrequency * logic.OutNumRemainingPoints); // Makes explicit the conversions from number of points to time.        
            }

            OutTraceDurationLabel.Text = string.Format("{0}:{1:00}:{2:00}", (int)remainingTime.TotalHours, remainingTime.Minutes, remainingTime.Seconds);
        }

        /// <summary>
        /// Re-enables the editable controls once the node is idle again. AutoPauseCheckBox is left
        /// untouched here and in DisableControls_OnGuiThread.
        /// </summary>
        protected override void EnableControls_OnGuiThread()
        {
            // make editable widgets editable.
            FilenameTextBox.Enabled = true;
            StorageEnabledCheckBox.Enabled = true;
            ActiveChannelsTextBox.Enabled = true;
            ElectrodeVoltageRangeComboBox.Enabled = true;

            DurationHoursComboBox.Enabled = true;
            DurationMinutesComboBox.Enabled = true;
            DurationSecondsComboBox.Enabled = true;
            NumTracesComboBox.Enabled = true;

            // The interval boxes go through this helper instead of being enabled outright, so they
            // stay disabled while NumTraces is 1.
            UpdateIntervalSettingsEnabledState();

            LowCutComboBox.Enabled = true;

            ActiveChannelsBrowseButton.Enabled = true;
        }

		/// <summary>
		/// Locks the editable controls, including all three interval boxes whatever NumTraces is.
		/// </summary>
		protected override void DisableControls_OnGuiThread()
		{
            // make editable widgets non-editable.
			FilenameTextBox.Enabled = false;
            StorageEnabledCheckBox.Enabled = false;
            ActiveChannelsTextBox.Enabled = false;
            ElectrodeVoltageRangeComboBox.Enabled = false;

            DurationHoursComboBox.Enabled = false;
            DurationMinutesComboBox.Enabled = false;
            DurationSecondsComboBox.Enabled = false;
            NumTracesComboBox.Enabled = false;

            IntervalEveryHoursComboBox.Enabled = false;
            IntervalEveryMinutesComboBox.Enabled = false;
            IntervalEverySecondsComboBox.Enabled = false;

            LowCutComboBox.Enabled = false;

            ActiveChannelsBrowseButton.Enabled = false;
        }

		/// <summary>
		/// Copies every stored setting into its control while holding ssLock. Assigning Text or
		/// Checked can raise the controls' change handlers on this thread, and those take ssLock
		/// again, which Monitor allows because the lock is reentrant.
		/// </summary>
		protected override void SetSettings_OnGuiThread()
		{
            lock (logic.ssLock)
            {
                // Only the file name part is shown, while settings may hold a full path chosen
                // with the browse dialog.
                FilenameTextBox.Text = Path.GetFileName(logic.settings.Filename);
                StorageEnabledCheckBox.Checked = logic.settings.EnableStorageAcquireNode;
                ElectrodeVoltageRangeComboBox.Text = logic.settings.ElectrodeVoltageRange_uV.ToString();
                LowCutComboBox.Text = logic.settings.LowCutFilter_Hz.ToString();
                // Shows the channel array in the text form that StringDefinedBoolArray produces,
                // the same form ActiveChannelsTextBox_Leave compares against.
                ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);
                // timing
                DurationHoursComboBox.Text = logic.settings.DurationHours.ToString();
                DurationMinutesComboBox.Text = logic.settings.DurationMinutes.ToString();
                DurationSecondsComboBox.Text = logic.settings.DurationSeconds.ToString();
                NumTracesComboBox.Text = logic.settings.NumTraces.ToString();
                IntervalEveryHoursComboBox.Text = logic.settings.IntervalEveryHours.ToString();
                IntervalEveryMinutesComboBox.Text = logic.settings.IntervalEveryMinutes.ToString();
                IntervalEverySecondsComboBox.Text = logic.settings.IntervalEverySeconds.ToString();
                AutoPauseCheckBox.Checked = logic.settings.AutoPause;
            }

            // Called after the lock is released. It takes ssLock itself to read NumTraces.
            UpdateIntervalSettingsEnabledState();

        }

        /// <summary>
        /// Commits text that was typed but not yet committed by Leave or Return, by calling each
        /// text-editable handler directly. The DropDownList boxes and the check boxes already
        /// commit on selection, so they are not in this list.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
            // Force a refresh of any settings...
            ActiveChannelsTextBox_Leave(this, null);
            
            DurationHoursComboBox_SelectedIndexChanged(this, null);
            DurationMinutesComboBox_SelectedIndexChanged(this, null);
            DurationSecondsComboBox_SelectedIndexChanged(this, null);
            NumTracesComboBox_SelectedIndexChanged(this, null);

            IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
            IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
            IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);

            // Filename goes last. Each of these calls fires a settings change only if its own
            // value differs.
            FilenameTextBox_Leave(this, EventArgs.Empty);
        }

        /// <summary>
        /// Commits the channel text. It parses the text into 64 flags, stores them, and writes the
        /// canonical text back, so the box shows what was actually stored.
        /// </summary>
        private void ActiveChannelsTextBox_Leave(object sender, EventArgs e)
        {
            string old;
            lock (logic.ssLock)
            {
                // The stored array is rendered back to text so the comparison is between two
                // strings. Text that already matches the stored array is not parsed again and
                // fires nothing.
                old = StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);
            }

            if (old != ActiveChannelsTextBox.Text)
            {
                bool[] channels = StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, 64);
                lock (logic.ssLock)
                {
                    logic.settings.ActiveChannels_cpy = channels;
                }
                // Rewriting the box normalises whatever the user typed into the form ArrayToString
                // produces.
                ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(channels);
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Return commits the channel text without moving focus. The same pattern is used by every
        /// KeyDown handler below.
        /// </summary>
        private void ActiveChannelsTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            ActiveChannelsTextBox_Leave(this, null);
            return;
        }

        /// <summary>
        /// The box is a DropDownList, so Text is one of the listed microvolt values. This handler
        /// does not compare with the stored value, so FireSettingsChanged runs on every parsed
        /// selection.
        /// </summary>
        private void ElectrodeVoltageRangeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int range_uV;
            if (int.TryParse(ElectrodeVoltageRangeComboBox.Text, out range_uV))
            {
                lock (logic.ssLock)
                {
                    logic.settings.ElectrodeVoltageRange_uV = range_uV;
                }
                FireSettingsChanged();
            }
        }
        
        /// <summary>
        /// Stores a new low-cut frequency and then asks the logic to apply it through
        /// SetLowCutFilter.
        /// </summary>
        private void LowCutComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double freqHz;

            // Parsing with the invariant culture means list items such as "0.1" are read with '.'
            // as the decimal point whatever the system locale is.
            if (double.TryParse(LowCutComboBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out freqHz))
            {
                double cutoff;
                lock (logic.ssLock)
                {
                    cutoff = logic.settings.LowCutFilter_Hz;
                }

                if (cutoff != freqHz)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.LowCutFilter_Hz = freqHz;
                    }
                    FireSettingsChanged();
                    // Called after the lock is released and after listeners have been told about
                    // the change.
                    logic.SetLowCutFilter();
                }
            }
        }

        /// <summary>
        /// Accepts whole hours from 0 to 10000. Anything else, such as "-1", "1.5" or an empty box,
        /// puts the stored value back and returns without firing a change.
        /// </summary>
        private void DurationHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int value;
            // 0 and 10000 are mins/maxs allowable by PulseStreamLogic.PrepareNextSessionIfNeeded(), long datatype.
            // 0:0:0 is also not allowed by logic due to implementation decisions - on zero duration, logic will set the running duration 
            // to 0:0:0.500 (reasoneably conservatively expecting a loop rate of 2kHz, which would mean 501 or 502 points should be enough to be safe).
            if (!(int.TryParse(DurationHoursComboBox.Text, out value) && value >= 0 && value <= 10000))
            {
                lock (logic.ssLock)
                {
                    DurationHoursComboBox.Text = logic.settings.DurationHours.ToString(); // revert to last good value

                }
                return;
            }

            bool changed = false;
            lock (logic.ssLock)
            {
                // Equal values are ignored, so Leave or Return on an unchanged box does not raise
                // SettingsChanged.
                if (value != logic.settings.DurationHours)
                {
                    logic.settings.DurationHours = value;
                    changed = true;
                }
            }
            if (changed) FireSettingsChanged();
        }

        /// <summary>
        /// Leaving the box commits typed text, because SelectedIndexChanged fires only when a list
        /// item is chosen.
        /// </summary>
        private void DurationHoursComboBox_Leave(object sender, EventArgs e)
        {
            DurationHoursComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationHoursComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            DurationHoursComboBox_SelectedIndexChanged(this, null);
            return;
        }

        /// <summary>
        /// Accepts whole minutes from 0 to 59. An out-of-range value such as "60" reverts to the
        /// stored minutes.
        /// </summary>
        private void DurationMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int value;
            // 0 and 59 are mins/maxs allowable by PulseStreamLogic.PrepareNextSessionIfNeeded(), long datatype.
            // 0:0:0 is also not allowed by logic due to implementation decisions - on zero duration, logic will set the running duration 
            // to 0:0:0.500 (reasoneably conservatively expecting a loop rate of 2kHz, which would mean 501 or 502 points should be enough to be safe).
            if (!(int.TryParse(DurationMinutesComboBox.Text, out value) && value >= 0 && value <= 59))
            {
                lock (logic.ssLock)
                {
                    DurationMinutesComboBox.Text = logic.settings.DurationMinutes.ToString(); // revert to last good value(or existing value)

                }
                return;
            }

            bool changed = false;
            lock (logic.ssLock)
            {
                if (value != logic.settings.DurationMinutes)
                {
                    logic.settings.DurationMinutes = value;
                    changed = true;
                }
            }
            if (changed) FireSettingsChanged();
        }

        private void DurationMinutesComboBox_Leave(object sender, EventArgs e)
        {
            DurationMinutesComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationMinutesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            DurationMinutesComboBox_SelectedIndexChanged(this, null);
            return;
        }

        /// <summary>
        /// Seconds may be fractional, for example the listed "0.5". The range is 0 or more and
        /// below 60, so "60" reverts. This TryParse uses the current culture, unlike the low-cut
        /// handler.
        /// </summary>
        private void DurationSecondsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double value;
            // 0 and 59.9999... are mins/maxs allowable by PulseStreamLogic.PrepareNextSessionIfNeeded(), long datatype.
            // 0:0:0 is also not allowed by logic due to implementation decisions - on zero duration, logic will set the running duration 
            // to 0:0:0.500 (reasoneably conservatively expecting a loop rate of 2kHz, which would mean 501 or 502 points should be enough to be safe).
            if (!(double.TryParse(DurationSecondsComboBox.Text, out value) && value >= 0 && value < 60))
            {
                // Unlike the other handlers, this revert reads settings without taking ssLock.
                DurationSecondsComboBox.Text = logic.settings.DurationSeconds.ToString(); // revert to last good value
                return;
            }

            bool changed = false;
            lock (logic.ssLock)
            {
                if (value != logic.settings.DurationSeconds)
                {
                    logic.settings.DurationSeconds = value;
                    changed = true;
                }
            }
            if (changed) FireSettingsChanged();
        }

        private void DurationSecondsComboBox_Leave(object sender, EventArgs e)
        {
            DurationSecondsComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationSecondsComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            DurationSecondsComboBox_SelectedIndexChanged(this, null);
            return;
        }

        /// <summary>
        /// Accepts interval hours from 0 to 1000, a narrower upper bound than the 10000 allowed for
        /// trace duration hours.
        /// </summary>
        private void IntervalEveryHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int value;
            if (!(int.TryParse(IntervalEveryHoursComboBox.Text, out value) && value >= 0 && value <= 1000))
            {
                lock (logic.ssLock)
                {
                    IntervalEveryHoursComboBox.Text = logic.settings.IntervalEveryHours.ToString();
                }
                return;
            }

            bool changed = false;
            lock (logic.ssLock)
            {
                if (value != logic.settings.IntervalEveryHours)
                {
                    logic.settings.IntervalEveryHours = value;
                    changed = true;
                }
            }
            if (changed) FireSettingsChanged();
        }

        private void IntervalEveryHoursComboBox_Leave(object sender, EventArgs e)
        {
            IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEveryHoursComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
            return;
        }

        /// <summary>
        /// Accepts interval minutes from 0 to 59 and reverts anything else to the stored value.
        /// </summary>
        private void IntervalEveryMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int value;
            // 0 and 59 are mins/maxs allowable by PulseStreamLogic.PrepareNextSessionIfNeeded(), long datatype.
            if (!(int.TryParse(IntervalEveryMinutesComboBox.Text, out value) && value >= 0 && value <= 59))
            {
                lock (logic.ssLock)
                {
                    IntervalEveryMinutesComboBox.Text = logic.settings.IntervalEveryMinutes.ToString();
                }
                return;
            }

            bool changed = false;
            lock (logic.ssLock)
            {
                if (value != logic.settings.IntervalEveryMinutes)
                {
                    logic.settings.IntervalEveryMinutes = value;
                    changed = true;
                }
            }
            if (changed) FireSettingsChanged();
        }

        private void IntervalEveryMinutesComboBox_Leave(object sender, EventArgs e)
        {
            IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEveryMinutesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
            return;
        }

        /// <summary>
        /// Fractional seconds from 0 up to but not including 60 are accepted for the interval.
        /// </summary>
        private void IntervalEverySecondsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double value;
            // 0 and 59.99999 are mins/maxs allowable by PulseStreamLogic.PrepareNextSessionIfNeeded(), long datatype.
            if (!(double.TryParse(IntervalEverySecondsComboBox.Text, out value) && value >= 0 && value < 60))
            {
                lock (logic.ssLock)
                {
                    IntervalEverySecondsComboBox.Text = logic.settings.IntervalEverySeconds.ToString();
                }
                return;
            }

            bool changed = false;
            lock (logic.ssLock)
            {
                if (value != logic.settings.IntervalEverySeconds)
                {
                    logic.settings.IntervalEverySeconds = value;
                    changed = true;
                }
            }
            if (changed) FireSettingsChanged();
        }

        private void IntervalEverySecondsComboBox_Leave(object sender, EventArgs e)
        {
            IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEverySecondsComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
            return;
        }

        /// <summary>
        /// Return commits the trace count, which can also switch the interval boxes on or off.
        /// </summary>
        private void NumTracesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;
            NumTracesComboBox_SelectedIndexChanged(this, null);
            return;
        }

        private void NumTracesComboBox_Leave(object sender, EventArgs e)
        {
            NumTracesComboBox_SelectedIndexChanged(this, null);
        }

        // Could copy to a local var and only lock when handling it, but there's no point ... 
        // ... this routine is only active when the system is idle
        private void FilenameBrowseButton_Click(object sender, EventArgs e)
        {
            // Lets the user pick the data file. The full chosen path goes into settings, and the
            // text box shows only its file name. The dialog is disposed at the end of the method.
            OpenFileDialog dialog = new OpenFileDialog();

            // With "modat" substituted into both slots, this yields a "*.modat" filter followed by
            // an all-files filter.
            dialog.Filter = string.Format
                ("data files (*.{0})|*.{0}|All files (*.*)|*.*", "modat");
            
            dialog.FilterIndex = 0;
            dialog.InitialDirectory = Application.StartupPath + @"\mobius_files\data\";
            // A file that does not exist yet may be chosen, since a new recording file is normally
            // a new name, but its folder must exist.
            dialog.CheckFileExists = false;
            dialog.CheckPathExists = true;
            dialog.DefaultExt = "modat";
            dialog.Multiselect = false;
            dialog.ShowReadOnly = false;
            dialog.Title = "Data Filename";
            dialog.ValidateNames = true;
            dialog.RestoreDirectory = true;

            lock (logic.ssLock)
            {
                // Preselects the stored filename so the dialog opens on the current choice.
                dialog.FileName = logic.settings.Filename;
            }

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                PDebug.Tag(this, "Data filename: " + dialog.FileName);

                bool changed;
                lock (logic.ssLock)
                {
                    // The compare and the write happen in one locked block, so the change flag
                    // matches exactly what was stored.
                    changed = logic.settings.Filename != dialog.FileName;
                    logic.settings.Filename = dialog.FileName;
                }

                if (changed)
                {
                    FireSettingsChanged();
                }
                FilenameTextBox.Text = Path.GetFileName(dialog.FileName);
            }

            dialog.Dispose();
        }

        /// <summary>
        /// Double-clicking the filename box opens the same browse dialog.
        /// </summary>
        private void FilenameTextBox_DoubleClick(object sender, EventArgs e)
        {
            FilenameBrowseButton_Click(this, null);
        }

        /// <summary>
        /// Accepts trace counts from 1 to 1,000,000,000. Zero or a negative number reverts to the
        /// stored count.
        /// </summary>
        private void NumTracesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int value;

            // 1 and a "large number" are mins/maxs allowable by PulseStreamLogic.PrepareNextSessionIfNeeded(), long datatype.
            if (!(int.TryParse(NumTracesComboBox.Text, out value) && value >= 1 && value <= 1000000000))
            {
                lock (logic.ssLock)
                {
                    NumTracesComboBox.Text = logic.settings.NumTraces.ToString();
                }
                return;
            }

            bool changed = false;
            lock (logic.ssLock)
            {
                if (value != logic.settings.NumTraces)
                {
                    logic.settings.NumTraces = value;
                    // Runs inside the held ssLock. The helper locks again on the same thread,
                    // which is allowed, and it then reads the value just written.
                    UpdateIntervalSettingsEnabledState(); // If NumTraces==1, the interval to settings should be disabled...
                    changed = true;
                }
            }
            if (changed) FireSettingsChanged();
        }

        /// <summary>
        /// Interval boxes matter only between traces, so they are disabled when exactly one trace
        /// is set and enabled for any other stored count.
        /// </summary>
        private void UpdateIntervalSettingsEnabledState()
        {
            int numTraces;
            lock (logic.ssLock)
            {
                numTraces = logic.settings.NumTraces;
            }

            if (numTraces == 1)
            {
                IntervalEveryHoursComboBox.Enabled = false;
                IntervalEveryMinutesComboBox.Enabled = false;
                IntervalEverySecondsComboBox.Enabled = false;
            }
            else // > 1 or >= 1
            {
                IntervalEveryHoursComboBox.Enabled = true;
                IntervalEveryMinutesComboBox.Enabled = true;
                IntervalEverySecondsComboBox.Enabled = true;
            }
        }

        /// <summary>
        /// Opens ActiveChannelsDialog on a 64-flag array parsed from the current text. The dialog's
        /// result is taken from that same array afterwards, so any edits must be made to the array
        /// in place.
        /// </summary>
        private void ActiveChannelsBrowseButton_Click(object sender, EventArgs e)
        {
            bool[] channels = StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, 64);
            using (ActiveChannelsDialog dialog = new ActiveChannelsDialog(channels))
            {
                // The dialog result is not checked. Whatever state the array is left in is
                // compared with the box below.
                dialog.ShowDialog(this);

                string newStr = StringDefinedBoolArray.ArrayToString(channels);

                // The comparison is with the box text, not the stored settings, so untidy typed
                // text that means the same channels still counts as a change.
                if (newStr != ActiveChannelsTextBox.Text)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.ActiveChannels_cpy = channels;
                    }
                    ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(channels);
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Return commits the filename the same way as leaving the box.
        /// </summary>
        private void FilenameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this.FilenameTextBox_Leave(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Commits the typed filename. An empty string is accepted. Invalid text reverts the box to
        /// the stored value as is, which can be a full path from the browse dialog.
        /// </summary>
        private void FilenameTextBox_Leave(object sender, EventArgs e)
        {
            string filename = FilenameTextBox.Text;

            // Clean up user-supplied filename...
            if (!StringAids.IsValidFilenameOrEmptyString(filename))
            {
                lock (logic.ssLock)
                {
                    FilenameTextBox.Text = logic.settings.Filename;
                }
                return;
            }

            bool filenameHasChanged = false;

            lock (logic.ssLock)
            {
                // After a browse, settings hold a full path while the box shows only the name.
                // Leaving the box then stores the bare name in its place and fires a change.
                if (filename != logic.settings.Filename)
                {
                    logic.settings.Filename = filename;
                    filenameHasChanged = true;
                }    
            }

            if (filenameHasChanged)
            {
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// The storage flag is written with no comparison, so every toggle, including one caused by
        /// SetSettings, raises SettingsChanged.
        /// </summary>
        private void RawDataFileCheckBox_CheckedChanged(object sender, EventArgs e)
        {

            // The logic will see the changed value the next loop.
            lock (logic.ssLock)
            {
                logic.settings.EnableStorageAcquireNode = StorageEnabledCheckBox.Checked;
            }

            FireSettingsChanged();
        }

        /// <summary>
        /// Works the same way as the storage check box: store the flag under the lock, then always
        /// notify.
        /// </summary>
        private void AutoPauseCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The logic will see the changed value the next loop.
            lock (logic.ssLock)
            {
                logic.settings.AutoPause = AutoPauseCheckBox.Checked;
            }

            FireSettingsChanged();
        }


        /// <summary>
        /// Alerts the user with five beeps 500 ms apart, which blocks the calling thread for about
        /// 2.5 s. It then asks for a phase name and records it in the protocol.
        /// </summary>
        protected override void OpenAutoPauseDialog_OnGuiThread()
        {
            for (int trial = 0; trial < 5; trial++)
            {
                SystemSounds.Beep.Play();
                Thread.Sleep(500);
            }
            AnnotateDialog dlg = new AnnotateDialog();
            DialogResult r = dlg.ShowDialog();

            // otherwise/if cancelled do not do anything
            if (r == DialogResult.OK)
            {
                // Only OK records a phase. Cancel or closing the dialog leaves the protocol
                // unchanged and fires no settings change.
                logic.Protocol.MarkPhase(dlg.PhaseName);
                FireSettingsChanged();
            }
            dlg.Dispose();
        }

        #region Component Designer generated code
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
            this.AcqTraceNumberLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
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
            this.AcqTraceDurationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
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
            this.OutTraceNumberLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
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
            this.OutTraceDurationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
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

        /// <summary>
        /// Controls created in InitializeComponent. The Label fields named only by a number are
        /// captions that no handler in this class reads or changes.
        /// </summary>
        GroupBox SessionDurationGroupBox;
        Label label4;
        Label label3;
        Label label2;
        ComboBox DurationSecondsComboBox;
        ComboBox DurationMinutesComboBox;
        ComboBox DurationHoursComboBox;
        GroupBox GeneralGroupBox;
        Label LowCutLabel;
        ComboBox LowCutComboBox;
        Label label14;
        ComboBox ElectrodeVoltageRangeComboBox;
        TextBox ActiveChannelsTextBox;
        Label label17;
        Label label24;
        ComboBox IntervalEveryHoursComboBox;
        Label label9;
        ComboBox IntervalEverySecondsComboBox;
        Label label7;
        ComboBox IntervalEveryMinutesComboBox;
        TextBox FilenameTextBox;
        GroupBox groupBox1;
        Label label1;
        ComboBox NumTracesComboBox;
        Label AcqTraceDurationLabel;
        Label label8;
        Label label6;
        Label label5;
        Label label10;
        Label AcqTraceNumberLabel;
        GroupBox groupBox3;
        GroupBox groupBox2;
        Label OutTraceNumberLabel;
        Label label15;
        Label OutTraceDurationLabel;
        Label label20;
        Button ActiveChannelsBrowseButton;
        CheckBox StorageEnabledCheckBox;
        Label RawDataFileLabel;
        CheckBox AutoPauseCheckBox;
	}
}
