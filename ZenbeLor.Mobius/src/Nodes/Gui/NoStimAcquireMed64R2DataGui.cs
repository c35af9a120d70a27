/*
 * Binds the acquisition node's settings to this panel's controls. Each edit handler parses its
 * control's text and range-checks it. A valid value is written into logic.settings under
 * logic.ssLock, and FireSettingsChanged is called only when the stored value actually changed; bad
 * input puts the stored value back into the control. SetSettings_OnGuiThread pushes settings the
 * other way into every control, then rebuilds the waveform grid, the preview plot, the duration
 * labels and the enabled states. All stimulation edits target the step in selectedStimStep and
 * that step's selected stimulator, so the grid and plot are rebuilt whenever either selection
 * changes. Stop events from the node are marshalled to the GUI thread to show and close an abort
 * confirmation dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

using ZenbeLor.Mobius.Logic;
using static ZenbeLor.Mobius.Logic.Magic;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.String;
using ZenbeLor.Mobius.Nodes.Gui;

namespace ZenbeLor.Mobius.NoStimAcquireMed64R2Data
{
    public partial class NoStimAcquireMed64R2DataGui : BaseNodeGui, INodeUi
    {
        #region fields
        /// <summary>
        /// Number of stimulators the selector and the preview plot handle. PlotStimDisplay returns
        /// early for indexes at or above it, and StimulatorComboBox_SelectedIndexChanged throws for
        /// them. The continuous-mode and paste code still loop over four stimulators per step.
        /// </summary>
        private const int nStimulators = 2;
        private bool stimulatorEnabledCheckBoxReentryOK = true;
        /// <summary>
        /// Cleared around programmatic writes to StimChannelComboBox. While it is false,
        /// StimChannelComboBox_SelectedIndexChanged returns at once instead of storing the channel
        /// and firing a settings change. Every path that clears it sets it back to true straight
        /// after, or user picks would be ignored from then on.
        /// </summary>
        private bool stimChannelReentryOK = true;
        // gets set in contextMenu dropDownItemClick event
        // used to know which row to delete
        private int stimGridRightClickRow;
        /// <summary>
        /// Node whose settings and ssLock this panel reads and writes. Nearly every settings access
        /// here is wrapped in lock(logic.ssLock). Monitor locks are re-entrant, so handlers raised
        /// by control assignments made inside a lock can take the lock again on the same thread
        /// without deadlock.
        /// </summary>
        private NoStimAcquireMed64R2DataNode logic;
        /// <summary>
        /// Kept in a field so CloseAbortMessageBox can close the dialog that AbortMessageBox is
        /// still waiting on. It is set back to null once closed, so later close calls do nothing.
        /// </summary>
        private AbortWarningDialog abortWarningDialog;
        /// <summary>
        /// Zero-based index of the stimulation step whose parameters the stim controls show and
        /// edit. It starts at 0 and changes only in tabControl1_SelectedIndexChanged.
        /// </summary>
        private int selectedStimStep;
        /// <summary>
        /// Source step recorded by the copy menu item; paste clones from it. Both copy fields
        /// default to 0, so pasting before any copy clones stimulator 0 of step 0.
        /// </summary>
        private int copyAndPasteSelectedStimStep;
        /// <summary>
        /// Source stimulator index recorded together with copyAndPasteSelectedStimStep when
        /// copying.
        /// </summary>
        private int copyAndPasteSelectedStimulator;
        #endregion

        #region constructors
        /// <summary>
        /// InitializeComponent is not called here and logic stays null, so only the other
        /// constructor yields a panel whose controls and handlers work.
        /// </summary>
        public NoStimAcquireMed64R2DataGui()
        {
        }

        public NoStimAcquireMed64R2DataGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // The cast throws InvalidCastException if the node passed in is of any other type.
            this.logic = (NoStimAcquireMed64R2DataNode)nodeLogic;
            InitializeComponent();
            // The designer sets AllowUserToAddRows to false, so this blank row is the entry row
            // for the first segment. UpdateDataGrid keeps the same layout: one row per segment
            // plus a blank row at the end.
            StimWaveformParamsGridView.Rows.Add();
            // The stop handlers check InvokeRequired, so they work whichever thread raises these
            // events.
            logic.StopRequested += new EventHandler(logic_StopRequested);
            logic.StopExecuted += new EventHandler(logic_StopExecuted);
            // The preview plot area takes its colour from the protocol settings once, at
            // construction.
            StimScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;

        }
        #endregion

        #region stop event handlers
        private void logic_StopRequested(object sender, EventArgs e)
        {
            // BeginInvoke only queues AbortMessageBox on the GUI thread and returns. The raising
            // thread is therefore not blocked while the modal dialog is open.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(AbortMessageBox));
            }
            else
            {
                AbortMessageBox();
            }
        }

        /// <summary>
        /// Closing must also run on the GUI thread, because the dialog was created there.
        /// </summary>
        private void logic_StopExecuted(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MethodInvoker(CloseAbortMessageBox));
            }
            else
            {
                CloseAbortMessageBox();
            }
        }
        #endregion

        #region more private methods
        /// <summary>
        /// ShowDialog blocks until the dialog closes. The user may close it, or
        /// CloseAbortMessageBox may close it when StopExecuted arrives, since queued calls still
        /// run inside the modal loop. RequestAbort is called only when the result is
        /// DialogResult.Abort.
        /// </summary>
        private void AbortMessageBox()
        {
            double sampleRate;
            double msUntilDone;
            bool doingInterval;

            lock (logic.ssLock)
            {
                sampleRate = 20000;
                msUntilDone = TimeSpan.FromMilliseconds(1000 / sampleRate * logic.OutNumRemainingPoints).TotalMilliseconds;
                doingInterval = logic.settings.DoingInterval;
            }

            abortWarningDialog = new AbortWarningDialog();
            abortWarningDialog.ShowDialog();

            // CloseAbortMessageBox may run during the modal loop and set the field to null before
            // ShowDialog returns. The null check then skips the abort request, because the stop
            // has already completed.
            if (abortWarningDialog != null && abortWarningDialog.DialogResult == DialogResult.Abort)
            {
                logic.RequestAbort();
            }
            CloseAbortMessageBox();
        }

        /// <summary>
        /// Close ends the modal loop of AbortMessageBox. Dispose and the reset to null make
        /// repeated StopExecuted notifications harmless.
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
        #endregion

        #region BaseNodeGui expected overrides
        /// <summary>
        /// Called by the base class on the GUI thread to refresh both progress boxes: the Acquired
        /// trace and countdown, and the Analyzed trace and countdown.
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            UpdateAcqPositionDisplay();
            UpdateOutPositionDisplay();
        }

        private void UpdateAcqPositionDisplay()
        {
            // AcqNumTrace is used as a zero-based count, so the first trace shows as 1.
            AcqTraceNumberLabel.Text = (logic.AcqNumTrace + 1).ToString();

            TimeSpan remain;
            double sampleRate;

            lock (logic.ssLock)
            {
                sampleRate = 20000;
                // 1000 / sampleRate is the length of one point in milliseconds. At 20000 that is
                // 0.05 ms, so 40000 remaining points give 2000 ms.
                remain = TimeSpan.FromMilliseconds(1000 / sampleRate * logic.AcqNumRemainingPoints);
            }

            // Hours come from the truncated TotalHours, so spans over a day keep counting up
            // instead of wrapping. Minutes and seconds are components. For example, 3725 s shows
            // as "1:02:05".
            AcqTraceDurationLabel.Text = String.Format("{0}:{1:00}:{2:00}", (Int32)remain.TotalHours, remain.Minutes, remain.Seconds);
        }

        private void UpdateOutPositionDisplay()
        {
            // Same display for the analysis side. OutNumTrace is also shown one-based.
            OutTraceNumberLabel.Text = (logic.OutNumTrace + 1).ToString();

            TimeSpan remain;
            double sampleRate;

            lock (logic.ssLock)
            {
                sampleRate = 20000;
                // Same points-to-milliseconds conversion as the acquisition countdown, using the
                // output's remaining point count.
                remain = TimeSpan.FromMilliseconds(1000 / sampleRate * logic.OutNumRemainingPoints);
            }

            OutTraceDurationLabel.Text = String.Format("{0}:{1:00}:{2:00}", (Int32)remain.TotalHours, remain.Minutes, remain.Seconds);
        }

        /// <summary>
        /// Enables the stimulation editors only while the selected step is enabled. Repetitions and
        /// increment also stay off in continuous mode, where ContinuousCheckBox_CheckedChanged
        /// forces one repetition. StimPatternEnabledCheckBox is not touched here, so a disabled
        /// step can still be switched back on.
        /// </summary>
        private void UpdateStimControlsEnabledState()
        {
            bool sEnabled;

            lock(logic.ssLock)
            {
                sEnabled = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;
            }

            StimulatorComboBox.Enabled = sEnabled;
            StimRepetitionsComboBox.Enabled = sEnabled && !ContinuousCheckBox.Checked;
            StimChannelComboBox.Enabled = sEnabled;
            IncrementComboBox.Enabled = sEnabled && !ContinuousCheckBox.Checked;
            StimWaveformParamsGridView.Enabled = sEnabled;
            ContinuousCheckBox.Enabled = sEnabled;

            // The grey Control colour makes a disabled grid look inactive;
            // DisableControls_OnGuiThread sets the same colour.
            StimWaveformParamsGridView.BackgroundColor = sEnabled ? System.Drawing.SystemColors.Window : System.Drawing.SystemColors.Control;
        }

        /// <summary>
        /// Re-enables input after a run. The interval boxes go through
        /// UpdateIntervalSettingsEnabledState, so they stay off when NumTraces is 1. The
        /// stimulation editors go through UpdateStimControlsEnabledState, so they follow the step's
        /// Enabled flag rather than turning on unconditionally.
        /// </summary>
        protected override void EnableControls_OnGuiThread()
        {
            FilenameTextBox.Enabled = true;
            StorageEnabledCheckBox.Enabled = true;
            ActiveChannelsTextBox.Enabled = true;
            GainComboBox.Enabled = true;
            DurationHoursComboBox.Enabled = true;
            DurationMinutesComboBox.Enabled = true;
            DurationSecondsComboBox.Enabled = true;
            NumTracesComboBox.Enabled = true;
            UpdateIntervalSettingsEnabledState();
            LowCutComboBox.Enabled = true;
            HighCutComboBox.Enabled = true;
            ActiveChannelsBrowseButton.Enabled = true;
            StimPatternEnabledCheckBox.Enabled = true;
            AutoIncrementCheckBox.Enabled = true;
            LoopCheckBox.Enabled = true;
            PreCheckBox.Enabled = true;

            UpdateStimControlsEnabledState();
        }

        /// <summary>
        /// Locks every editable control, including those that EnableControls_OnGuiThread later
        /// turns on only conditionally.
        /// </summary>
        protected override void DisableControls_OnGuiThread()
        {
            FilenameTextBox.Enabled = false;
            StorageEnabledCheckBox.Enabled = false;
            ActiveChannelsTextBox.Enabled = false;
            GainComboBox.Enabled = false;
            DurationHoursComboBox.Enabled = false;
            DurationMinutesComboBox.Enabled = false;
            DurationSecondsComboBox.Enabled = false;
            NumTracesComboBox.Enabled = false;
            IntervalEveryHoursComboBox.Enabled = false;
            IntervalEveryMinutesComboBox.Enabled = false;
            IntervalEverySecondsComboBox.Enabled = false;
            LowCutComboBox.Enabled = false;
            HighCutComboBox.Enabled = false;
            ActiveChannelsBrowseButton.Enabled = false;
            StimPatternEnabledCheckBox.Enabled = false;
            StimulatorComboBox.Enabled = false;
            StimRepetitionsComboBox.Enabled = false;
            StimChannelComboBox.Enabled = false;
            IncrementComboBox.Enabled = false;
            StimWaveformParamsGridView.Enabled = false;
            StimWaveformParamsGridView.BackgroundColor = System.Drawing.SystemColors.Control;
            ContinuousCheckBox.Enabled = false;
            AutoIncrementCheckBox.Enabled = false;
            LoopCheckBox.Enabled = false;
            PreCheckBox.Enabled = false;
        }

        /// <summary>
        /// Loads all controls inside one lock, so they reflect a single consistent state of the
        /// settings. Each assignment can raise that control's change handler. Most handlers parse
        /// back the same value, find no difference and fire nothing. Handlers that store
        /// unconditionally, such as the stimulator selector and the check boxes, do write and fire.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                // Only the file-name part is shown, while FilenameModifier may hold a full path.
                FilenameTextBox.Text = System.IO.Path.GetFileName(logic.settings.FilenameModifier);
                StorageEnabledCheckBox.Checked = logic.settings.EnableStorageAcquireNode;
                LowCutComboBox.Text = logic.settings.LowCutFilter_Hz.ToString();
                HighCutComboBox.Text = logic.settings.HighCutFilter_Hz.ToString();
                // The active-channel flags are shown in the string form that
                // ActiveChannelsTextBox_Leave compares against and parses back.
                ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);
                DurationHoursComboBox.Text = logic.settings.DurationHours.ToString();
                DurationMinutesComboBox.Text = logic.settings.DurationMinutes.ToString();
                DurationSecondsComboBox.Text = logic.settings.DurationSeconds.ToString();
                NumTracesComboBox.Text = logic.settings.NumTraces.ToString();
                IntervalEveryHoursComboBox.Text = logic.settings.IntervalEveryHours.ToString();
                IntervalEveryMinutesComboBox.Text = logic.settings.IntervalEveryMinutes.ToString();
                IntervalEverySecondsComboBox.Text = logic.settings.IntervalEverySeconds.ToString();
                StimPatternEnabledCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;
                int stimIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                // An index above 1 is shown as the first entry, because the combo box lists only
                // two stimulators. If this changes SelectedIndex,
                // StimulatorComboBox_SelectedIndexChanged runs and writes that index back into the
                // step.
                StimulatorComboBox.SelectedIndex = stimIndex > 1 ? 0 : stimIndex;
                StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                // The stored channel is zero-based and the combo box lists 1 to 64, hence the +1.
                // For example, stored channel 0 shows as "1".
                StimChannelComboBox.Text = (logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel + 1).ToString();
                IncrementComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA.ToString();
                AutoIncrementCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AutoIncrementOn;
                ContinuousCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput;
                // Loop box is always cleared on load. If it was checked,
                // LoopCheckBox_CheckedChanged runs and stores LoopBack as false.
                LoopCheckBox.Checked = false;
                PreCheckBox.Checked = logic.settings.PreAmpGain;
                // Refills GainComboBox from the stored pre-amp flag. This must happen before the
                // search below selects an index in that list.
                UpdateInputRangeValues();

                // match stays true only when no entry of AmadeusAmp.Gains equals the stored gain.
                // The selection is made by position, the inverse of
                // GainComboBox_SelectedIndexChanged, which maps a position back to
                // Gains[position].
                bool match = true;
                for (int i = 0; i < AmadeusAmp.Gains.Length; i++)
                {
                    if (logic.settings.Gain == AmadeusAmp.Gains[i])
                    {
                        GainComboBox.SelectedIndex = i;
                        match = false;
                        break;
                    }
                }
                // fell through, set to lowest
                if (match)
                {
                    GainComboBox.SelectedIndex = 0;
                }
            }

            // Derived views are refreshed after the lock: grid and plot first, then the duration
            // labels, which may pop up warnings. Enabled states and tab captions follow. The
            // continuous-mode pass runs last and may itself switch stimulators off and fire a
            // change.
            UpdateDataGrid();
            UpdateStimDisplay();
            UpdateDurationLabels();
            UpdateIntervalSettingsEnabledState();
            UpdateStimControlsEnabledState();
            UpdateStimTabsText();
            UpdateEnabledStimsOnContinuousMode();
        }

        /// <summary>
        /// Rebuilds the grid from the segments of the selected step's selected stimulator. Row i
        /// shows segment i, followed by one blank row. CellEndEdit treats that blank row as the
        /// place to append a new segment.
        /// </summary>
        private void UpdateDataGrid()
        {
            WaveParams waveParams;
            lock (logic.ssLock)
            {
                waveParams = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
            }

            StimWaveformParamsGridView.Rows.Clear();

            int numRows = waveParams.NumSegments;
            // Adds NumSegments + 1 rows in one call. For example, 3 segments give 4 rows, and the
            // last row stays blank.
            StimWaveformParamsGridView.Rows.Add(numRows + 1);

            for (int i = 0; i < numRows; i++)
            {
                WaveSegment segment = waveParams.GetSegment_cpy(i);

                // The type is written as its enum name. CellEndEdit maps it back by exact string
                // comparison with "Const", "Ramp" and "Pulse", which are also the column's list
                // items.
                StimWaveformParamsGridView.Rows[i].Cells[0].Value = segment.Type.ToString();
                // Length and amplitude are shown with two decimals, matching the formatting
                // CellEndEdit writes back after snapping or clamping.
                StimWaveformParamsGridView.Rows[i].Cells[1].Value = String.Format("{0:0.00}", segment.Duration_ms);
                StimWaveformParamsGridView.Rows[i].Cells[2].Value = String.Format("{0:0.00}", segment.Amplitude_uA);
            }
        }

        /// <summary>
        /// Shows single-repetition and all-repetition lengths of the selected stimulator's
        /// waveform. It warns when the waveform is longer than the trace, or when it has more than
        /// 64 output segments. The warnings pop up every time this runs while the condition holds:
        /// after each segment edit, repetition change, step or stimulator switch, and settings
        /// load.
        /// </summary>
        private void UpdateDurationLabels()
        {
            WaveParams waveParams;
            bool singleRep;
            lock (logic.ssLock)
            {
                waveParams = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
                // In continuous output the all-reps figure is replaced by "--" in the label below.
                singleRep = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput;
            }

            // calculate duration of all stim reps (approximated to 2 digits)
            double allDuration = Math.Round(waveParams.Duration_ms, 2);
            // calculate duration of only 1 rep (approximated to 2 digits)
            waveParams.Repetitions = 1;
            // Duration_ms is read again with one repetition and no lead-in. That gives the length
            // of a single pass of the segments, while allDuration above was read with the stored
            // repetitions and lead-in.
            waveParams.LeadIn_ms = 0;
            double oneDuration = Math.Round(waveParams.Duration_ms, 2);

            // Both values are already turned into text with two decimals before the outer format,
            // so 1.5 ms shows as "1.50 ms".
            OneRepDurationLabel.Text = System.String.Format(" Single rep = {0:#.##} ms \n All reps = {1:#.##} ms", String.Format("{0:0.00}", oneDuration), singleRep ? "--" : String.Format("{0:0.00}", allDuration));

            double duration = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy.Duration_ms;
            // The trace length from the Timing box is the bound. The message states what happens
            // to a longer waveform: its tail is cut to the trace length.
            if (duration > logic.settings.DurationTotalMilliseconds)
            {
                System.Windows.Forms.MessageBox.Show("Warning: Your stimulation waveform duration is > the trace duration! You are not allowed to stimulate longer than you acquire. \nYou must increase the Trace Duration setting so that it is >= to your total stimulation waveform duration (all reps), or reduce the duration of the stimulation waveform. \nIf you do not, the tail of your stimulation waveform will be cut off so the stimulation waveform is as long as the trace duration.");
            }

            // The count is checked against 64. The message explains how it grows: each pulse adds
            // two segments and each constant adds one.
            int numTecellaSegments = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy.NumTecellaSegments;
            if (numTecellaSegments > 64)
            {
                System.Windows.Forms.MessageBox.Show("Warning: Your stimulation waveform is too long - there are more than 64 segements where each pulse adds two segments and each const adds one. The extra segments you are adding will not be output.");
            }

        }

        /// <summary>
        /// Draws one stimulator's waveform for the selected step on the plot with the same index,
        /// and returns that waveform's extents. xMax, yMin and yMax start at 0, so the returned
        /// range always includes zero. Indexes outside 0 to nStimulators-1 return all zeros without
        /// touching the plot.
        /// </summary>
        private void PlotStimDisplay(int stimulatorIndex, bool stimEnabled, out double xMax, out double yMin, out double yMax)
        {
            xMax = 0;
            yMin = 0;
            yMax = 0;

            // ignore 3rd/4th stimulators until GUI is modified to support them
            if (stimulatorIndex < 0 || stimulatorIndex >= nStimulators) return;

            double[] x, y;
            // Fills x and y with the step points of this stimulator in the selected step.
            logic.settings.stimulation.GetStimXYVals(out x, out y, selectedStimStep, stimulatorIndex);

            // Without data the plot is cleared and the extents stay at zero. UpdateStimDisplay
            // then falls back to its default axis ranges if neither stimulator has data.
            if (x == null || y == null || x.Length < 1)
            {
                StimScatterGraph.Plots[stimulatorIndex].ClearData();
                return;
            }

            // extend the duration by one pulse width
            Array.Resize(ref x, x.Length + 1);
            // One point is appended one step beyond the end, spaced like the last two points and
            // at the last level. For example, x values 0, 2, 5 gain 8, and the final y is
            // repeated. A step plot can then draw the last segment's level as a visible horizontal
            // run.
            Array.Resize(ref y, y.Length + 1);
            int last = x.Length - 1;
            x[last] = 2 * x[last - 1] - x[last - 2];
            y[last] = y[last - 1];

            // display waveform only if enabled
            if (stimEnabled)
            {
                // XYStep draws each value as a flat run until the next x, matching segments that
                // hold a level over their length.
                StimScatterGraph.Plots[stimulatorIndex].LineStep = LineStep.XYStep;
                StimScatterGraph.Plots[stimulatorIndex].PlotXY(x, y);
            }
            else
            {
                // A disabled stimulator is cleared from the plot, but its extents are still
                // computed below. The axes therefore still fit the hidden waveform.
                StimScatterGraph.Plots[stimulatorIndex].ClearData();
            }

            // calculate the min/max values
            int n = x.Length;
            // Time values start at zero, so only the upper end is tracked.
            for (int i = 0; i < n; i++)
            {
                // lower bound is zero for all data, so we don't test it
                // upper bound is changing, so we test
                if (x[i] > xMax) xMax = x[i];
            }
            // The else-if is enough: a value that lowers yMin is at or below zero, so it can never
            // exceed yMax, which starts at zero.
            for (int i = 0; i < n; i++)
            {
                if (y[i] < yMin) yMin = y[i];
                else if (y[i] > yMax) yMax = y[i];
            }
        }

        /// <summary>
        /// Replots both stimulators of the selected step and fits the axes to the combined extents.
        /// </summary>
        private void UpdateStimDisplay()
        {
            // calculate the overall x/y min/max values
            double xMax = 0;
            double yMin = 0;
            double yMax = 0;
            double x, y1, y2;

            // if the stimulation is disabled, then all is disabled, 
            // but the user can select alternate stimulator parameters to view
            // and set them when stimulation is disabled.
            bool stimEnabled;
            int stimIndex;
            // Two entries, one per stimulator counted by nStimulators.
            bool[] stimulatorEnabled = new bool[2];
            lock (logic.ssLock)
            {
                stimEnabled = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;
                stimIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                for (int ndx = 0; ndx < nStimulators; ndx++)
                {
                    // Only the selected stimulator is drawn, and only if its own Enabled flag is
                    // set. The other plot is always cleared, so the preview shows at most one
                    // waveform at a time.
                    if (ndx == stimIndex && logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[ndx].Enabled)
                    {
                        stimulatorEnabled[ndx] = true;
                    }
                }
            }
            for (int ndx = 0; ndx < nStimulators; ndx++)
            {
                // A waveform is drawn only if both the step and this stimulator are enabled.
                PlotStimDisplay(ndx, stimEnabled && stimulatorEnabled[ndx],
                    out x, out y1, out y2);
                xMax = Math.Max(xMax, x);
                yMin = Math.Min(yMin, y1);
                yMax = Math.Max(yMax, y2);
            }

            // adjust the axes
            x = xMax;
            // With no data xMax stays 0, and the x axis falls back to 0 to 1 so it still has a
            // valid range.
            if (0 < x)
            {
                NationalIntrumentsAids.SafeSetXRange(StimScatterGraph, 0, x);
            }
            else
            {
                NationalIntrumentsAids.SafeSetXRange(StimScatterGraph, 0, 1);
            }

            // Adds 10% of the span on each side. For example, yMin -20 and yMax 80 give a span of
            // 100 and an axis from -30 to 90. An all-zero waveform gives y1 == y2, and the axis
            // falls back to -1 to +1.
            double yRange = yMax - yMin;
            y1 = yMin - 0.1 * yRange;
            y2 = yMax + 0.1 * yRange;
            if (y1 < y2)
            {
                NationalIntrumentsAids.SafeSetYRange(StimScatterGraph, y1, y2);
            }
            else
            {
                NationalIntrumentsAids.SafeSetYRange(StimScatterGraph, -1, +1);
            }
        }

        /// <summary>
        /// Runs the text-based handlers directly so typed but uncommitted values are stored. Those
        /// handlers read only their own control, so the null arguments are not used.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
            // call all of the textchanging events to force output values relying on the textbox entries
            ActiveChannelsTextBox_Leave(this, null);
            DurationHoursComboBox_SelectedIndexChanged(this, null);
            DurationMinutesComboBox_SelectedIndexChanged(this, null);
            DurationSecondsComboBox_SelectedIndexChanged(this, null);
            NumTracesComboBox_SelectedIndexChanged(this, null);
            IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
            IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
            IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
            StimRepetitionsComboBox_SelectedIndexChanged(this, null);
            IncrementComboBox_SelectedIndexChanged(this, null);
            // Commits a cell edit still open in the grid, which raises CellEndEdit and stores that
            // row's segment if all three cells are valid.
            StimWaveformParamsGridView.EndEdit();

            // The file name is committed last, with EventArgs.Empty as the argument.
            FilenameTextBox_Leave(this, EventArgs.Empty);
        }
        #endregion

        #region more private methods
        /// <summary>
        /// Compares the box text with the string form of the stored channels, so an unchanged box
        /// does nothing. On a difference the text is parsed for 64 channels and stored. The box is
        /// then rewritten from the parsed array, so it shows exactly what was stored.
        /// </summary>
        private void ActiveChannelsTextBox_Leave(object sender, EventArgs e)
        {
            string channelsString;
            lock (logic.ssLock)
            {
                channelsString = StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);
            }
            if (channelsString != ActiveChannelsTextBox.Text)
            {
                bool[] newArray = StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, 64);
                lock (logic.ssLock)
                {
                    logic.settings.ActiveChannels_cpy = newArray;
                }
                ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(newArray);
                FireSettingsChanged();
            }
        }

        private void ActiveChannelsTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the text without the focus leaving the box.
            if (e.KeyCode == Keys.Enter)
                ActiveChannelsTextBox_Leave(this, null);
        }
        #endregion

        #region more private methods
        /// <summary>
        /// The selected position maps to the gain at the same position in AmadeusAmp.Gains. A
        /// position past the end of Gains is ignored. This write is unconditional and not locked.
        /// </summary>
        private void GainComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (GainComboBox.SelectedIndex >= AmadeusAmp.Gains.Length) return;

            logic.settings.Gain = AmadeusAmp.Gains[GainComboBox.SelectedIndex];
            FireSettingsChanged();
        }

        /// <summary>
        /// The list is DropDownList, so the text is always one of the listed values. The stored
        /// value is compared first, and FireSettingsChanged runs only when it differs. Reloading
        /// the same value therefore stays silent.
        /// </summary>
        private void HighCutComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double newVal;
            if (Double.TryParse(HighCutComboBox.Text, out newVal))
            {
                double oldVal;

                lock (logic.ssLock)
                {
                    oldVal = logic.settings.HighCutFilter_Hz;
                }

                if (oldVal != newVal)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.HighCutFilter_Hz = newVal;
                    }
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Same compare-then-store pattern as the high cut-off, for the low cut-off list.
        /// </summary>
        private void LowCutComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double newVal;
            if (Double.TryParse(LowCutComboBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out newVal))
            {
                double oldVal;
                lock (logic.ssLock)
                {
                    oldVal = logic.settings.LowCutFilter_Hz;
                }

                if (oldVal != newVal)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.LowCutFilter_Hz = newVal;
                    }
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Shared pattern of the Timing boxes, used for SelectedIndexChanged, Leave and Enter
        /// alike. Typing into an editable combo box does not raise SelectedIndexChanged, which is
        /// why Leave and Enter also call this. Text that fails to parse, or lies outside 0 to 10000
        /// hours, is replaced with the stored value.
        /// </summary>
        private void DurationHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int newVal;
            if (!Int32.TryParse(DurationHoursComboBox.Text, out newVal) ||
                newVal < 0 || newVal > 10000)
            {
                lock (logic.ssLock)
                {
                    DurationHoursComboBox.Text = logic.settings.DurationHours.ToString();
                }
            }
            else
            {
                bool fireSettingsChanged = false;
                lock (logic.ssLock)
                {
                    // The comparison keeps repeat calls from Leave, Enter and
                    // FlushModifications_OnGuiThread from firing a change when nothing differs.
                    if (newVal != logic.settings.DurationHours)
                    {
                        logic.settings.DurationHours = newVal;
                        fireSettingsChanged = true;
                    }
                }
                // Fired after the lock is released, so listeners do not run while holding ssLock.
                if (fireSettingsChanged) FireSettingsChanged();
            }
        }

        private void DurationHoursComboBox_Leave(object sender, EventArgs e)
        {
            DurationHoursComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationHoursComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                DurationHoursComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Minutes are accepted from 0 to 59. Anything else, or non-numeric text, restores the
        /// stored minutes.
        /// </summary>
        private void DurationMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int newVal;
            if (!Int32.TryParse(DurationMinutesComboBox.Text, out newVal) ||
                newVal < 0 || newVal > 59)
            {
                lock (logic.ssLock)
                {
                    DurationMinutesComboBox.Text = logic.settings.DurationMinutes.ToString();
                }
            }
            else
            {
                bool fireSettingsChanged = false;
                lock (logic.ssLock)
                {
                    if (newVal != logic.settings.DurationMinutes)
                    {
                        logic.settings.DurationMinutes = newVal;
                        fireSettingsChanged = true;
                    }
                }
                if (fireSettingsChanged) FireSettingsChanged();
            }
        }

        private void DurationMinutesComboBox_Leave(object sender, EventArgs e)
        {
            DurationMinutesComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationMinutesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                DurationMinutesComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Seconds parse as a double, so fractions such as the listed 0.5 are allowed. The range is
        /// 0 up to but not including 60.
        /// </summary>
        private void DurationSecondsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double newVal;
            if (!Double.TryParse(DurationSecondsComboBox.Text, out newVal) ||
                newVal < 0 || newVal >= 60)
            {
                DurationSecondsComboBox.Text = logic.settings.DurationSeconds.ToString();
            }
            else
            {
                bool fireSettingsChanged = false;
                lock (logic.ssLock)
                {
                    if (newVal != logic.settings.DurationSeconds)
                    {
                        logic.settings.DurationSeconds = newVal;
                        fireSettingsChanged = true;
                    }
                }
                if (fireSettingsChanged) FireSettingsChanged();
            }
        }

        private void DurationSecondsComboBox_Leave(object sender, EventArgs e)
        {
            DurationSecondsComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationSecondsComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                DurationSecondsComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Interval hours use a 0 to 1000 range, smaller than the trace-duration hours.
        /// </summary>
        private void IntervalEveryHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int newVal;
            if (!Int32.TryParse(IntervalEveryHoursComboBox.Text, out newVal) ||
                newVal < 0 || newVal > 1000)
            {
                lock (logic.ssLock)
                {
                    IntervalEveryHoursComboBox.Text = logic.settings.IntervalEveryHours.ToString();
                }
            }
            else
            {
                bool fireSettingsChanged = false;
                lock (logic.ssLock)
                {
                    if (newVal != logic.settings.IntervalEveryHours)
                    {
                        logic.settings.IntervalEveryHours = newVal;
                        fireSettingsChanged = true;
                    }
                }
                if (fireSettingsChanged) FireSettingsChanged();
            }
        }

        private void IntervalEveryHoursComboBox_Leave(object sender, EventArgs e)
        {
            IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEveryHoursComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Interval minutes are accepted from 0 to 59, as for the trace duration.
        /// </summary>
        private void IntervalEveryMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int newVal;
            if (!Int32.TryParse(IntervalEveryMinutesComboBox.Text, out newVal) ||
                newVal < 0 || newVal > 59)
            {
                lock (logic.ssLock)
                {
                    IntervalEveryMinutesComboBox.Text = logic.settings.IntervalEveryMinutes.ToString();
                }
            }
            else
            {
                bool fireSettingsChanged = false;
                lock (logic.ssLock)
                {
                    if (newVal != logic.settings.IntervalEveryMinutes)
                    {
                        logic.settings.IntervalEveryMinutes = newVal;
                        fireSettingsChanged = true;
                    }
                }
                if (fireSettingsChanged) FireSettingsChanged();
            }
        }

        private void IntervalEveryMinutesComboBox_Leave(object sender, EventArgs e)
        {
            IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEveryMinutesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Interval seconds parse as a double in [0, 60), the same rule as the duration seconds.
        /// </summary>
        private void IntervalEverySecondsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double newVal;
            if (!Double.TryParse(IntervalEverySecondsComboBox.Text, out newVal) ||
                newVal < 0 || newVal >= 60)
            {
                lock (logic.ssLock)
                {
                    IntervalEverySecondsComboBox.Text = logic.settings.IntervalEverySeconds.ToString();
                }
            }
            else
            {
                bool fireSettingsChanged = false;
                lock (logic.ssLock)
                {
                    if (newVal != logic.settings.IntervalEverySeconds)
                    {
                        logic.settings.IntervalEverySeconds = newVal;
                        fireSettingsChanged = true;
                    }
                }
                if (fireSettingsChanged) FireSettingsChanged();
            }
        }

        private void IntervalEverySecondsComboBox_Leave(object sender, EventArgs e)
        {
            IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEverySecondsComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Whichever column was edited, all three cells of the row are read. The segment is stored
        /// only when type, length and amplitude are all valid, so a new row stays pending until all
        /// three are filled in. PlusButton_Click and MinusButton_Click also call this, with a null
        /// sender, to push amplitude changes through.
        /// </summary>
        private void StimWaveformParamsGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // the grid holds 1 row per segment, each segment is identified by a 3-tuple: {Type, Duration, Amplitude}
            // columns: 0 = Type, 1 = Duration, 2 = Amplitude
            int row = e.RowIndex;
            int col = e.ColumnIndex;
            PDebug.Tag(this, String.Format("End edit at {0}, {1}", row, col));

            // maintain a "dirty" flag for each value changed; the segment is only
            // updated when all three values of the row are valid.
            bool[] dirty = new bool[3] { false, false, false };

            // stashing context for the row being edited
            WaveParams waveParams;
            lock (logic.ssLock)
            {
                waveParams = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
            }
            // A null segment marks the blank entry row. A valid row there is appended as a new
            // segment instead of replacing an existing one.
            WaveSegment segment = waveParams.GetSegment_cpy(row);

            // Type: parse user input, allow only Const, Ramp, Pulse
            string s = StimWaveformParamsGridView[0, row].Value == null ? null : StimWaveformParamsGridView[0, row].Value.ToString();
            // Any text other than the three names leaves dirty[0] false, so the segment is not
            // updated.
            WaveSegment.SegmentType t = WaveSegment.SegmentType.Const;
            if (!String.IsNullOrEmpty(s))
            {
                if (s == "Const")
                {
                    t = WaveSegment.SegmentType.Const;
                    dirty[0] = true;
                }
                else if (s == "Ramp")
                {
                    t = WaveSegment.SegmentType.Ramp;
                    dirty[0] = true;
                }
                else if (s == "Pulse")
                {
                    t = WaveSegment.SegmentType.Pulse;
                    dirty[0] = true;
                }
            }

            // Duration: parse user input, reset to the current segment value
            double duration = double.NaN;
            string p = StimWaveformParamsGridView[1, row].Value == null ? null : StimWaveformParamsGridView[1, row].Value.ToString();
            // The assignment inside the condition sets dirty[1] only for non-empty text. An empty
            // cell leaves it false without reverting. A parse failure puts back the stored length,
            // or clears the cell on the entry row.
            if (!String.IsNullOrEmpty(p) &&
                !(dirty[1] = Double.TryParse(p, out duration)))
            {
                // failed to parse the value the user entered, revert to current value
                if (segment != null)
                {
                    StimWaveformParamsGridView.Rows[row].Cells[1].Value = String.Format("{0:0.00}", segment.Duration_ms);
                }
                else
                {
                    StimWaveformParamsGridView.Rows[row].Cells[1].Value = "";
                }
            }
            if (dirty[1])
            {
                // if it's parseable, then we snap it to a 0.05 ms boundary to avoid rounding errors later in the tecella code.
                double resolution = 0.05;
                // Rounds to the nearest multiple of 0.05 ms. For example, 1.234 / 0.05 = 24.68,
                // which rounds to 25, giving 1.25 ms.
                double durationRatio = duration / resolution;
                duration = (double)Math.Round(durationRatio) * resolution;
                StimWaveformParamsGridView.Rows[row].Cells[1].Value = String.Format("{0:0.00}", duration);
                // Applied after snapping, so 0.04 becomes 0.05 and then 0.10. Negative lengths
                // also end up at 0.10.
                if (duration < 0.1)
                {
                    // Minimum length is 0.1 millisecond
                    duration = 0.1;
                    StimWaveformParamsGridView.Rows[row].Cells[1].Value = String.Format("{0:0.00}", duration);
                }
            }

            // Amplitude: parse user input, and reset to the current segment value if it doesn't parse
            double amplitude = double.NaN;
            string q = StimWaveformParamsGridView[2, row].Value == null ? null : StimWaveformParamsGridView[2, row].Value.ToString();
            if (!String.IsNullOrEmpty(q) &&
                !(dirty[2] = Double.TryParse(q, out amplitude)))
            {
                if (segment != null)
                {
                    StimWaveformParamsGridView.Rows[row].Cells[2].Value = String.Format("{0:0.00}", segment.Amplitude_uA);
                }
                else
                {
                    StimWaveformParamsGridView.Rows[row].Cells[2].Value = "";
                }
            }
            // user can only have values (+-) in the nanoampere to 100 microampere range
            const double maxStimAmp = 100.0;
            // Amplitudes beyond ±100 are clamped and the sign is kept. For example, -250 becomes
            // -100.00 in the cell and in the segment.
            if (dirty[2] && Math.Abs(amplitude) > maxStimAmp)
            {
                amplitude = maxStimAmp * Math.Sign(amplitude);
                StimWaveformParamsGridView.Rows[row].Cells[2].Value = String.Format("{0:0.00}", amplitude);
            }

            // Update the waveform segment according to what we have finished updating above
            if (dirty[0] && dirty[1] && dirty[2])
            {
                WaveSegment newSegment = new WaveSegment(t, duration, amplitude);

                // On the entry row the segment is appended. A fresh blank row is then added, so
                // there is always an entry row at the bottom.
                if (segment == null)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AddSegment(newSegment);
                    }
                    StimWaveformParamsGridView.Rows.Add();
                }
                else
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.ReplaceSegment(row, newSegment);
                    }
                }

                // After storing, the plot and the duration labels are refreshed; the labels may
                // show their warnings.
                FireSettingsChanged();
                UpdateStimDisplay();
                UpdateDurationLabels();
            }
        }

        /// <summary>
        /// Records the right-clicked row so the delete and insert menu items know their target.
        /// Clicks on headers (index -1) are ignored, so the previously recorded row is kept.
        /// </summary>
        private void StimWaveformParamsGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && e.ColumnIndex >= 0 && e.RowIndex >= 0)
            {
                stimGridRightClickRow = e.RowIndex;
            }
        }


        #endregion


        #region more private methods
        /// <summary>
        /// Enter commits the typed trace count without leaving the box.
        /// </summary>
        private void NumTracesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                NumTracesComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Leaving the box commits typed text, which raises no SelectedIndexChanged on its own.
        /// </summary>
        private void NumTracesComboBox_Leave(object sender, EventArgs e)
        {
            NumTracesComboBox_SelectedIndexChanged(this, null);
        }

        private void FilenameBrowseButton_Click(object sender, EventArgs e)
        {
            string dataFileExt = "modat";

            OpenFileDialog fsd = new OpenFileDialog();
            fsd.Filter = String.Format("data files (*.{0})|*.{0}|All files (*.*)|*.*", dataFileExt);
            fsd.FilterIndex = 0;
            fsd.InitialDirectory = System.Windows.Forms.Application.StartupPath + "\\mobius_files\\data\\";
            fsd.CheckFileExists = false;
            fsd.CheckPathExists = true;
            fsd.DefaultExt = dataFileExt;
            fsd.Multiselect = false;
            fsd.ShowReadOnly = false;
            fsd.Title = "Data Filename";
            fsd.ValidateNames = true;
            fsd.RestoreDirectory = true;

            lock (logic.ssLock)
            {
                fsd.FileName = logic.settings.FilenameModifier;
            }
            if (fsd.ShowDialog() == DialogResult.OK)
            {
                PDebug.Tag(this, "Data filename: " + fsd.FileName);
                bool changed;
                lock (logic.ssLock)
                {
                    changed = logic.settings.FilenameModifier != fsd.FileName;
                    logic.settings.FilenameModifier = fsd.FileName;
                }
                if (changed)
                {
                    FireSettingsChanged();
                }
                FilenameTextBox.Text = System.IO.Path.GetFileName(fsd.FileName);
            }
            fsd.Dispose();
        }

        private void FilenameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                FilenameTextBox_Leave(this, EventArgs.Empty);
        }

        /// <summary>
        /// Text that StringAids.IsValidFilenameOrEmptyString rejects is replaced by the stored
        /// FilenameModifier, which may be a full path, unlike the name-only form
        /// SetSettings_OnGuiThread shows. Empty text is accepted. A valid text is stored as typed,
        /// and FireSettingsChanged runs only if it differs.
        /// </summary>
        private void FilenameTextBox_Leave(object sender, EventArgs e)
        {
            string fullfilepath = FilenameTextBox.Text;
            if (!StringAids.IsValidFilenameOrEmptyString(fullfilepath))
            {
                lock (logic.ssLock)
                {
                    FilenameTextBox.Text = logic.settings.FilenameModifier;
                }
                return;
            }

            bool fireSettingsChanged = false;
            lock (logic.ssLock)
            {
                if (fullfilepath != logic.settings.FilenameModifier)
                {
                    logic.settings.FilenameModifier = fullfilepath;
                    fireSettingsChanged = true;
                }
            }
            if (fireSettingsChanged) FireSettingsChanged();
        }

        /// <summary>
        /// Deletes the segment at the right-clicked row from the settings. The grid row is removed
        /// too, except when it is the last (blank entry) row, which must stay in place.
        /// </summary>
        private void DeleteRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.DeleteSegment(stimGridRightClickRow);
            }
            if (stimGridRightClickRow != StimWaveformParamsGridView.Rows.Count - 1)
            {
                StimWaveformParamsGridView.Rows.RemoveAt(stimGridRightClickRow);
            }
            UpdateStimDisplay();
            UpdateDurationLabels();
            FireSettingsChanged();
        }

        /// <summary>
        /// The first pass of the loop empties the grid, so the loop then ends. One blank entry row
        /// is added back, matching the layout UpdateDataGrid builds for zero segments.
        /// </summary>
        private void clearAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.DeleteAllSegments();
            }
            for (int i = 0; i < StimWaveformParamsGridView.Rows.Count; i++)
            {
                StimWaveformParamsGridView.Rows.Clear();
            }
            StimWaveformParamsGridView.Rows.Add();

            UpdateStimDisplay();
            UpdateDurationLabels();
            FireSettingsChanged();
        }

        /// <summary>
        /// Trace count must be 1 to 1000000000. On a change the interval boxes are re-evaluated at
        /// once, since a single trace has no interval.
        /// </summary>
        private void NumTracesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int newVal;
            if (!Int32.TryParse(NumTracesComboBox.Text, out newVal) ||
                newVal < 1 || newVal > 1000000000)
            {
                lock (logic.ssLock)
                {
                    NumTracesComboBox.Text = logic.settings.NumTraces.ToString();
                }
            }
            else
            {
                bool fireSettingsChanged = false;
                lock (logic.ssLock)
                {
                    if (newVal != logic.settings.NumTraces)
                    {
                        logic.settings.NumTraces = newVal;
                        UpdateIntervalSettingsEnabledState();
                        fireSettingsChanged = true;
                    }
                }
                if (fireSettingsChanged) FireSettingsChanged();
            }
        }

        /// <summary>
        /// With exactly one trace, all three interval boxes are disabled; any other count enables
        /// them. The count is read from settings, not from the box.
        /// </summary>
        private void UpdateIntervalSettingsEnabledState()
        {
            int newVal;
            lock (logic.ssLock)
            {
                newVal = logic.settings.NumTraces;
            }
            if (newVal == 1)
            {
                IntervalEveryHoursComboBox.Enabled = false;
                IntervalEveryMinutesComboBox.Enabled = false;
                IntervalEverySecondsComboBox.Enabled = false;
            }
            else
            {
                IntervalEveryHoursComboBox.Enabled = true;
                IntervalEveryMinutesComboBox.Enabled = true;
                IntervalEverySecondsComboBox.Enabled = true;
            }
        }

        /// <summary>
        /// Stores the "Enable step" flag for the selected step. The preview, enabled states and
        /// duration labels are then refreshed, and the tab captions too, so the step's caption
        /// gains or loses its # marks.
        /// </summary>
        private void StimEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled = StimPatternEnabledCheckBox.Checked;
            }
            FireSettingsChanged();
            UpdateStimDisplay();
            UpdateStimControlsEnabledState();
            UpdateDurationLabels();
            UpdateStimTabsText();
        }

        /// <summary>
        /// Captions cover eight steps and eight tabs. An enabled step reads "Step 3"; a disabled
        /// one reads "#Step 3#".
        /// </summary>
        private void UpdateStimTabsText()
        {
            lock (logic.ssLock)
            {
                for (int i = 0; i < 8; i++)
                {
                    tabControl1.TabPages[i].Text = System.String.Format("{1}Step {0}{1}", i + 1, logic.settings.stimulation.GetStimStep_ref(i).Enabled ? "" : "#");
                }
            }
        }

        /// <summary>
        /// Repetitions are accepted from 0 to 256, so zero passes. Invalid text restores the stored
        /// count. A real change also replots and recomputes the duration labels.
        /// </summary>
        private void StimRepetitionsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int MinPatternRepetitions = 0;

            int newVal;
            if (!int.TryParse(StimRepetitionsComboBox.Text, out newVal) ||
                newVal < MinPatternRepetitions || newVal > 256)
            {
                lock (logic.ssLock)
                {
                    StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                }
            }
            else
            {
                bool fireSettingsChanged = false;
                lock (logic.ssLock)
                {
                    if (newVal != logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions)
                    {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions = newVal;
                        fireSettingsChanged = true;
                    }
                }
                if (fireSettingsChanged)
                {
                    FireSettingsChanged();
                    UpdateStimDisplay();
                    UpdateDurationLabels();
                }
            }
        }

        private void StimRepetitionsComboBox_Leave(object sender, EventArgs e)
        {
            StimRepetitionsComboBox_SelectedIndexChanged(this, null);
        }

        private void StimRepetitionsComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                StimRepetitionsComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// The dialog receives the array parsed from the box, and the same array is read back after
        /// it closes, whatever the DialogResult. The settings are stored only when its string form
        /// differs from the box text.
        /// </summary>
        private void ActiveChannelsBrowseButton_Click(object sender, EventArgs e)
        {
            bool[] state = StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, 64);
            using (ActiveChannelsDialog dialog = new ActiveChannelsDialog(state))
            {
                dialog.ShowDialog(this);

                string s = StringDefinedBoolArray.ArrayToString(state);
                if (s != ActiveChannelsTextBox.Text)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.ActiveChannels_cpy = state;
                    }
                    ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(state);
                    FireSettingsChanged();
                }
            }
        }

        private void StimWaveformParamsGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // only do this for type comboboxes.  In other gridviews, the value of the visible text changes
            // only when an edit is complete, non-combobox setups.  For combo boxes, I cannot figure out how
            // to get this to fire as the user makes the selection (but can capture click as the user goes to click the combo box)!
            // If we don't flush the changes to values as soon as possible, this dirty state flag gets lost on a save or play operation
            // sequence that follows, so we are allowing this modification here to fire the corresponding changed value in the
            // table model (which we can use to trigger change events on the pattern for playing).
            if (StimWaveformParamsGridView.CurrentCell.ColumnIndex == 0)
            {
                // For the Type column, EndEdit commits the combo choice at once, raising
                // CellEndEdit so the new type is stored without waiting for the cell to lose
                // focus.
                StimWaveformParamsGridView.EndEdit();
            }
        }

        /// <summary>
        /// Stores the chosen stimulator index for the selected step. That stimulator's repetitions,
        /// channel, increment and enabled flag are then loaded into the controls, and the grid,
        /// plot and labels are rebuilt. A cleared selection (-1), or any index outside 0 to 1,
        /// throws the exception PDebug.Ex returns. Settings-changed fires on every call.
        /// </summary>
        private void StimulatorComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = StimulatorComboBox.SelectedIndex;
            if (index < 0 || index >= nStimulators)
            {
                throw PDebug.Ex(this, "Invalid stimulator");
            }
            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex = index;
                StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                int c = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel + 1;
                // Keeps the programmatic channel change from being written back as a user edit.
                stimChannelReentryOK = false;
                StimChannelComboBox.Text = c.ToString();
                stimChannelReentryOK = true;
                IncrementComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA.ToString();
                // Runs after the index was stored above. The enabled-flag handler this may raise
                // therefore writes to the newly selected stimulator.
                StimulatorEnabledCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[index].Enabled;
            }
            UpdateDataGrid();
            UpdateStimDisplay();
            UpdateDurationLabels();
            FireSettingsChanged();
        }

        /// <summary>
        /// The combo position is the zero-based channel. For example, picking "5" stores 4.
        /// </summary>
        private void StimChannelComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!stimChannelReentryOK)
                return;

            int newVal = StimChannelComboBox.SelectedIndex;
            if (newVal < 0 || newVal >= 64)
            {
                throw PDebug.Ex(this, "Invalid channel");
            }
            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel = newVal;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Switches the edited step and reloads every stimulation control from it. Setting
        /// StimulatorComboBox.SelectedIndex can raise its handler, which reloads the same fields
        /// and fires a settings change.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedIndex = tabControl1.SelectedIndex;
            selectedStimStep = selectedIndex;
            lock (logic.ssLock)
            {
                StimPatternEnabledCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;
                StimulatorComboBox.SelectedIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                StimChannelComboBox.Text = (logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel + 1).ToString();
                IncrementComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA.ToString();
                ContinuousCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput;
                int stimIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                // Enabled flag and auto-increment come from the step's selected stimulator, looked
                // up by index.
                StimulatorEnabledCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[stimIndex].Enabled;
                AutoIncrementCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[stimIndex].AutoIncrementOn;
            }
            UpdateDataGrid();
            UpdateStimDisplay();
            UpdateStimControlsEnabledState();
            UpdateDurationLabels();
            PDebug.Tag(this, String.Format("Selected tab: {0}", selectedIndex));
        }

        /// <summary>
        /// Stores the continuous flag for the selected step. Turning it on sets repetitions to 1 on
        /// all four stimulators of the step, and the boxes show 1 and 0. Turning it off restores
        /// nothing; the values stay as they were.
        /// </summary>
        private void ContinuousCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput = ContinuousCheckBox.Checked;
                if (ContinuousCheckBox.Checked)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).GetStimulator_ref(i).Repetitions = 1;
                    }
                    StimRepetitionsComboBox.Text = "1";
                    IncrementComboBox.Text = "0";
                }
            }
            StimRepetitionsComboBox.Enabled = !ContinuousCheckBox.Checked;
            IncrementComboBox.Enabled = !ContinuousCheckBox.Checked;

            // Continuous mode then keeps only the first enabled stimulator on.
            UpdateEnabledStimsOnContinuousMode();
            UpdateStimDisplay();
            UpdateDurationLabels();
            FireSettingsChanged();
        }

        /// <summary>
        /// In continuous mode, keeps only the first enabled stimulator
        /// of the selected step enabled and turns off the ones after it.
        /// You must turn them back on to use them.
        /// </summary>
        private void UpdateEnabledStimsOnContinuousMode()
        {
            bool fireSettingsChanged = false;
            StimStep step;
            lock (logic.ssLock)
            {
                step = logic.settings.stimulation.GetStimStep_ref(selectedStimStep);
                if (step.ContinuousOutput)
                {
                    bool foundOneEnabled = false;
                    // Scans stimulators 0 to 3 in order. For example, enabled flags F,T,T,F become
                    // F,T,F,F, and a settings change is fired.
                    for (int i = 0; i < 4; i++)
                    {
                        if (foundOneEnabled)
                        {
                            // turn off the rest on that step
                            step.GetStimulator_ref(i).Enabled = false;
                            fireSettingsChanged = true;
                        }
                        else if (step.GetStimulator_ref(i).Enabled)
                        {
                            foundOneEnabled = true;
                        }
                    }
                }
            }

            if (fireSettingsChanged)
            {
                FireSettingsChanged();
                UpdateStimDisplay();
            }
        }

        /// <summary>
        /// Text is shown rounded to a whole number, while the parsed value is stored as typed. For
        /// example, "2.6" shows "3" but stores 2.6. The next Leave or Enter parses "3" and stores
        /// 3.
        /// </summary>
        private void IncrementComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double newVal;
            if (!Double.TryParse(IncrementComboBox.Text, out newVal))
            {
                lock (logic.ssLock)
                {
                    IncrementComboBox.Text = Math.Round(logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA).ToString();
                }
            }
            else
            {
                IncrementComboBox.Text = Math.Round(newVal).ToString();

                bool fireSettingsChanged = false;
                lock (logic.ssLock)
                {
                    if (newVal != logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA)
                    {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA = newVal;
                        fireSettingsChanged = true;
                    }
                }
                if (fireSettingsChanged) FireSettingsChanged();
            }
        }

        /// <summary>
        /// Null arguments are passed; the handler reads only the box text.
        /// </summary>
        private void IncrementComboBox_Leave(object sender, EventArgs e)
        {
            IncrementComboBox_SelectedIndexChanged(null, null);
        }

        private void IncrementComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                IncrementComboBox_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Writes the check box into the Enabled flag of the selected stimulator of the current
        /// step, then replots.
        /// </summary>
        private void StimulatorEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            int selectedIndex;
            lock (logic.ssLock)
            {
                selectedIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[selectedIndex].Enabled = StimulatorEnabledCheckBox.Checked;
            }
            FireSettingsChanged();
            UpdateStimDisplay();
        }

        /// <summary>
        /// Stores the storage check box into EnableStorageAcquireNode and fires a settings change.
        /// </summary>
        private void StorageEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.EnableStorageAcquireNode = StorageEnabledCheckBox.Checked;
            }
            FireSettingsChanged();
        }


        /// <summary>
        /// Only the source step and stimulator indexes are recorded. Paste reads that stimulator's
        /// contents at paste time, so edits made in between are included.
        /// </summary>
        private void copyAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // store the state of the copy in the class variables, for use with "paste"
            copyAndPasteSelectedStimStep = selectedStimStep;
            lock (logic.ssLock)
            {
                copyAndPasteSelectedStimulator = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
            }
        }

        /// <summary>
        /// Replaces the selected stimulator with a clone of the recorded one; Clone receives true
        /// when the target index is 0 or 2. Unless the source step is continuous, its repetitions,
        /// channel, increment and auto-increment are then copied as well. The matching controls are
        /// updated to show them.
        /// </summary>
        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int selectedStim = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
            bool nonOverlappingStimulatorsOnly = false;
            if (selectedStim == 0 || selectedStim == 2)
            {
                nonOverlappingStimulatorsOnly = true;
            }
            // clone it
            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[selectedStim] =
                    (StimulatorPattern)logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).
                    Stimulators_ref[copyAndPasteSelectedStimulator].Clone(nonOverlappingStimulatorsOnly);
            }
            UpdateDataGrid();

            bool isContinuous;
            lock (logic.ssLock)
            {
                isContinuous = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).ContinuousOutput;
                // The source step's continuous flag is applied to the check box. Its handler
                // writes the flag into the current step when the state changes.
                ContinuousCheckBox.Checked = isContinuous;
                if (!isContinuous)
                {
                    StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).
                        Stimulators_ref[copyAndPasteSelectedStimulator].Repetitions.ToString();
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions =
                        logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).
                        Stimulators_ref[copyAndPasteSelectedStimulator].Repetitions;

                    StimChannelComboBox.Text = (logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].SelectedTargetChannel + 1).ToString();
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel =
                        logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).
                        Stimulators_ref[copyAndPasteSelectedStimulator].SelectedTargetChannel;

                    IncrementComboBox.Text = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).
                        Stimulators_ref[copyAndPasteSelectedStimulator].AmplitudeIncrement_uA.ToString();
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA =
                        logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).
                        Stimulators_ref[copyAndPasteSelectedStimulator].AmplitudeIncrement_uA;

                    AutoIncrementCheckBox.Checked = logic.settings.stimulation.
                        GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].AutoIncrementOn;
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AutoIncrementOn =
                        logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).
                        Stimulators_ref[copyAndPasteSelectedStimulator].AutoIncrementOn;
                }
            }

            // StimulatorEnabledCheckBox_CheckedChanged enables the target stimulator, fires a change
            // and replots; it is raised by checking the box, or called directly when already checked.
            if (StimulatorEnabledCheckBox.Checked)
                StimulatorEnabledCheckBox_CheckedChanged(this, EventArgs.Empty);
            else
                StimulatorEnabledCheckBox.Checked = true;
        }

        /// <summary>
        /// Inserts a constant segment of 0 ms and 0 uA above the right-clicked row and rebuilds the
        /// grid. These values skip the 0.1 ms minimum and ±100 clamp until the row is edited.
        /// </summary>
        private void insertAboveSelectedRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.InsertSegment(stimGridRightClickRow, new WaveSegment(WaveSegment.SegmentType.Const, 0.0, 0.0));
            }
            UpdateDataGrid();
            FireSettingsChanged();
        }

        /// <summary>
        /// Adds the increment to the magnitude of every Pulse amplitude. With increment 5, 10
        /// becomes 15 and -10 becomes -15, while 0 stays 0. Each changed row goes through
        /// CellEndEdit, so the ±100 clamp applies and a settings change fires per row.
        /// </summary>
        private void PlusButton_Click(object sender, EventArgs e)
        {
            double amp = 0.0;
            if (!double.TryParse(IncrementComboBox.Text, out amp))
            {
                lock (logic.ssLock)
                {
                    IncrementComboBox.Text =
                        Math.Round(
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA).ToString();
                }
                return; // don't bother trying if a poorly formed number
            }

            for (int row = 0; row < StimWaveformParamsGridView.Rows.Count; row++)
            {
                string t = StimWaveformParamsGridView[0, row].Value == null ? null : StimWaveformParamsGridView[0, row].Value.ToString();
                if (t != null && t == "Pulse")
                {
                    // get the amplitude value from this row
                    double a = double.NaN;
                    if (StimWaveformParamsGridView[2, row].Value != null && double.TryParse(StimWaveformParamsGridView[2, row].Value.ToString(), out a))
                    {
                        if (a > 0)
                        {
                            a += amp;
                        }
                        else if (a < 0)
                        {
                            a -= amp;
                        }
                        // update the amplitude value in the table
                        StimWaveformParamsGridView[2, row].Value = String.Format("{0:0.00}", a);
                        // update the waveform in teh tableview to match
                        StimWaveformParamsGridView_CellEndEdit(null, new System.Windows.Forms.DataGridViewCellEventArgs(2, row));
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts the increment from each Pulse amplitude's magnitude, moving it toward zero.
        /// Values smaller than the increment cross zero: with increment 5, 3 becomes -2.
        /// </summary>
        private void MinusButton_Click(object sender, EventArgs e)
        {
            double amp = 0.0;
            if (!double.TryParse(IncrementComboBox.Text, out amp))
            {
                lock (logic.ssLock)
                {
                    IncrementComboBox.Text =
                        Math.Round(logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA).ToString();
                }
                return; // don't bother trying if a poorly formed number
            }

            for (int row = 0; row < StimWaveformParamsGridView.Rows.Count; row++)
            {
                string t = StimWaveformParamsGridView[0, row].Value == null ? null : StimWaveformParamsGridView[0, row].Value.ToString();
                if (t != null && t == "Pulse")
                {
                    // get the amplitude value from this row
                    double a = double.NaN;
                    if (StimWaveformParamsGridView[2, row].Value != null && double.TryParse(StimWaveformParamsGridView[2, row].Value.ToString(), out a))
                    {
                        if (a > 0)
                        {
                            a -= amp;
                        }
                        else if (a < 0)
                        {
                            a += amp;
                        }
                        // update the amplitude value in the table
                        StimWaveformParamsGridView[2, row].Value = String.Format("{0:0.00}", a);
                        // update the waveform in teh tableview to match
                        StimWaveformParamsGridView_CellEndEdit(null, new System.Windows.Forms.DataGridViewCellEventArgs(2, row));
                    }
                }
            }
        }

        /// <summary>
        /// Stores the auto-increment flag on the selected stimulator of the current step.
        /// </summary>
        private void AutoIncrementCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            int selectedIndex;
            lock (logic.ssLock)
            {
                selectedIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[selectedIndex].AutoIncrementOn = AutoIncrementCheckBox.Checked;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Stores the loop-back flag and fires a settings change.
        /// </summary>
        private void LoopCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.LoopBack = LoopCheckBox.Checked;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Stores the pre-amp flag, refills the input-range list for it, then fires.
        /// </summary>
        private void PreCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.PreAmpGain = PreCheckBox.Checked;
            }
            UpdateInputRangeValues();
            FireSettingsChanged();
        }

        /// <summary>
        /// Refills the input-range list for the current pre-amp flag and keeps the same position if
        /// the new list has it, otherwise the first entry. Selecting an index raises
        /// GainComboBox_SelectedIndexChanged, which stores the gain at that position. When nothing
        /// was selected (prevIndex -1), nothing is selected afterwards.
        /// </summary>
        private void UpdateInputRangeValues()
        {
            int prevIndex = GainComboBox.SelectedIndex;
            GainComboBox.Items.Clear();
            lock (logic.ssLock)
            {
                if (logic.settings.PreAmpGain)
                {
                    foreach (string n in AmadeusAmp.InputRangePreAmp_mV)
                    {
                        GainComboBox.Items.Add(n);
                    }
                }
                else
                {
                    foreach (string n in AmadeusAmp.InputRangeNoPreAmp_mV)
                    {
                        GainComboBox.Items.Add(n);
                    }
                }
            }

            if (GainComboBox.Items.Count > prevIndex)
            {
                GainComboBox.SelectedIndex = prevIndex;
            }
            else
            {
                GainComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The dialog starts from the current zero-based channel, and its ActiveChannel is read
        /// after it closes, whatever the DialogResult. The guard flag stops the combo handler, so
        /// the channel is stored here and fired once.
        /// </summary>
        private void StimChannelDialogButton_Click(object sender, EventArgs e)
        {
            int channel = StimChannelComboBox.SelectedIndex;
            using (StimChannelsDialog dialog = new StimChannelsDialog(channel))
            {
                dialog.ShowDialog(this);

                if (StimChannelComboBox.SelectedIndex != dialog.ActiveChannel)
                {
                    stimChannelReentryOK = false;
                    StimChannelComboBox.SelectedIndex = dialog.ActiveChannel;
                    stimChannelReentryOK = true;
                    lock (logic.ssLock)
                    {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel = dialog.ActiveChannel;
                    }
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// ssLock is held for the whole time the modal dialog is open, so any other thread taking
        /// ssLock waits until it closes. The dialog's values are stored however it was closed. The
        /// input-range list is then rebuilt and a settings change fired.
        /// </summary>
        protected override void OpenAdvancedSettingsDialog_OnGuiThread()
        {
            NoStimAcquireAdvancedSettingsDialog dialog;
            lock (logic.ssLock)
            {
                dialog = new NoStimAcquireAdvancedSettingsDialog(logic.settings.PreAmpGain, logic.settings.LoopBack, logic.settings.MobiusHeartBeat);

                try
                {
                    dialog.ShowDialog();
                    logic.settings.PreAmpGain = dialog.HavePreAmp;
                    logic.settings.LoopBack = dialog.LoopBack;
                    logic.settings.MobiusHeartBeat = dialog.MobiusHeartBeat;
                    UpdateInputRangeValues();
                    FireSettingsChanged();
                }
                finally
                {
                    dialog.Dispose();
                }
            }
        }
        #endregion
    }
}
