/*
 * Binds a settings panel to an AcquireMed64DataNode. Each edit handler checks the control's text,
 * writes the parsed value into logic.settings inside logic.ssLock, and calls FireSettingsChanged
 * once that lock block ends. SetSettings_OnGuiThread does the reverse and pushes the stored
 * settings back into the controls. Stimulation is edited one step (tab) and one stimulator at a
 * time, tracked by selectedStimStep and the step's SelectedStimulatorIndex. The segment grid,
 * waveform graph and duration labels are rebuilt from those settings after each change. The base
 * class drives periodic progress updates, locks controls during a run and flushes half-typed
 * values, while stop events from the node are moved onto the GUI thread to show or close an abort
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.String;
using ZenbeLor.Mobius.Nodes.Gui;

namespace ZenbeLor.Mobius.AcquireMed64Data
{
    /// <summary>
    /// Every settings read or write here is wrapped in lock (logic.ssLock), because the node reads
    /// the same settings object. Each handler calls FireSettingsChanged only after its own lock
    /// block has ended.
    /// </summary>
    public class AcquireMed64DataGui : BaseNodeGui, ZenbeLor.Mobius.Logic.INodeUi
    {
        /// <summary>
        /// Number of stimulators in each step. It bounds stimulator indexes, the graph's Plots
        /// collection (one plot per stimulator, same index) and the four StimulatorComboBox
        /// entries.
        /// </summary>
        private const int nStimulators = 4;
        private bool stimulatorEnabledCheckBoxReentryOK = true;

        /// <summary>
        /// Grid row under the last right-click on a data cell. The delete and insert menu actions
        /// work on this row, and it keeps its previous value when the click lands on a header.
        /// </summary>
        private int stimGridRightClickRow = 0;
        /// <summary>
        /// Node whose settings this panel edits. Its settings object and its progress counters are
        /// read or written here only under logic.ssLock.
        /// </summary>
        private AcquireMed64DataNode logic;

        /// <summary>
        /// Dialog to display message when abort button is activated
        /// </summary>
        private AbortWarningDialog abortWarningDialog = null;

        /// <summary>
        /// Currently selected info on the UI
        /// </summary>
        private int selectedStimStep = 0;

        /// <summary>
        /// Used for copy/paste
        /// </summary>
        private int copyAndPasteSelectedStimStep = 0;
        /// <summary>
        /// Paired with copyAndPasteSelectedStimStep. Copy records only these two indexes, and paste
        /// reads the source stimulator from the settings at paste time, so edits made to the source
        /// between copy and paste are carried along.
        /// </summary>
        private int copyAndPasteSelectedStimulator = 0;

        #region Initialization

        /// <summary>
        /// Constructor for the component.
        /// </summary>
        public AcquireMed64DataGui()
        {
        }


        /// <summary>
        /// Casts the node logic, builds the controls, loads the settings and subscribes to the stop
        /// events. logic is assigned first because every settings handler and
        /// SetSettings_OnGuiThread read through it.
        /// </summary>
        public AcquireMed64DataGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            logic = (AcquireMed64DataNode)nodeLogic;

            InitializeComponent();

            // Gives the grid one blank row for typing a new segment. AllowUserToAddRows is off, so
            // this panel adds and keeps that trailing row itself.
            StimWaveformParamsGridView.Rows.Add();

            SetSettings();

            // Both handlers check InvokeRequired and re-post themselves to the GUI thread, so the
            // node may raise these events from any thread.
            logic.StopRequested += new EventHandler(logic_StopRequested);
            logic.StopExecuted += new EventHandler(logic_StopExecuted);

            StimScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
        }

        /// <summary>
        /// Shows the abort dialog on the GUI thread. BeginInvoke only queues the call, so the
        /// thread that raised the event returns at once instead of waiting on the modal dialog.
        /// </summary>
        private void logic_StopRequested(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(this.AbortMessageBox));
                return;
            }

            AbortMessageBox();
        }

        /// <summary>
        /// Closes any open abort dialog on the GUI thread once the node reports that the stop has
        /// been carried out.
        /// </summary>
        private void logic_StopExecuted(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(this.CloseAbortMessageBox));
                return;
            }

            CloseAbortMessageBox();
        }

        /// <summary>
        /// Shows a modal confirmation dialog and calls logic.RequestAbort only when the user picks
        /// Abort. If StopExecuted arrives while the dialog is open, CloseAbortMessageBox runs from
        /// the dialog's message loop and sets abortWarningDialog to null, so the check after
        /// ShowDialog returns skips the abort request.
        /// </summary>
        private void AbortMessageBox()
        {
            double sampleRate;
            double durationMs;

            lock (logic.ssLock)
            {
                sampleRate = 20000.0;

                durationMs = TimeSpan.FromMilliseconds((1000.0 / sampleRate) * logic.OutNumRemainingPoints).TotalMilliseconds;
                bool doingIntervalTimerDelay = logic.settings.DoingInterval;
            }

            // A new dialog is made for each stop request, and the field keeps it so
            // CloseAbortMessageBox can reach the same instance.
            CloseAbortMessageBox();
            abortWarningDialog = new AbortWarningDialog();
            abortWarningDialog.ShowDialog();
            if (abortWarningDialog != null && abortWarningDialog.DialogResult == DialogResult.Abort)
            {
                logic.RequestAbort();
            }
        }

        /// <summary>
        /// Repeated calls do nothing: after the first call the field is null.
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

        #endregion Initialization

        #region Update GUI from settings object and disable controls while executing

        /// <summary>
        /// Update the display of node state information.  Called at regular intervals by the base node UI class.
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            // Since we are on the main GUI thread here (the thread on which windows messages are processed)
            // it is safe to make changes to the user interface.

            UpdateAcqPositionDisplay();
            // The acquired and the analyzed counters are refreshed separately, and each reads the
            // node under ssLock.
            UpdateOutPositionDisplay();
        }

        /// <summary>
        /// Shows the 1-based acquired trace number and the time left in that trace, derived from
        /// the remaining point count at a fixed 20000 points per second. For example, 30,000,000
        /// points give 1,500,000 ms, shown as 0:25:00. Hours come from TotalHours, so 25 hours
        /// shows as 25:00:00 rather than wrapping at 24.
        /// </summary>
        private void UpdateAcqPositionDisplay()
        {
            AcqTraceNumberLabel.Text = (logic.AcqNumTrace + 1).ToString();

            TimeSpan dt;
            double acqRate;
            lock (logic.ssLock)
            {
                acqRate = 20000.0;
                dt = TimeSpan.FromMilliseconds((1000.0 / acqRate) * logic.AcqNumRemainingPoints);
            }
            AcqTraceDurationLabel.Text = string.Format("{0}:{1:00}:{2:00}", (int)dt.TotalHours, dt.Minutes, dt.Seconds);
        }

        /// <summary>
        /// Same calculation as UpdateAcqPositionDisplay, but it uses the node's OutNumTrace and
        /// OutNumRemainingPoints and fills the labels in the Analyzed group.
        /// </summary>
        private void UpdateOutPositionDisplay()
        {
            OutTraceNumberLabel.Text = (logic.OutNumTrace + 1).ToString();

            TimeSpan dt;
            double acqRate;
            lock (logic.ssLock)
            {
                acqRate = 20000.0;
                dt = TimeSpan.FromMilliseconds((1000.0 / acqRate) * logic.OutNumRemainingPoints);
            }
            OutTraceDurationLabel.Text = string.Format("{0}:{1:00}:{2:00}", (int)dt.TotalHours, dt.Minutes, dt.Seconds);
        }

        /// <summary>
        /// Enable or disable GUI controls depending on input
        /// </summary>
        private void UpdateStimControlsEnabledState()
        {
            // A disabled step greys out all its stimulus controls. Repetitions and increment also
            // stay disabled in continuous mode, where ContinuousCheckBox_CheckedChanged has forced
            // one repetition.
            bool enabled;
            lock (logic.ssLock)
            {
                enabled = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;
            }
            StimulatorComboBox.Enabled = enabled;
            StimRepetitionsComboBox.Enabled = enabled && !ContinuousCheckBox.Checked;
            IncrementComboBox.Enabled = enabled && !ContinuousCheckBox.Checked;
            StimWaveformParamsGridView.Enabled = enabled;
            ContinuousCheckBox.Enabled = enabled;
            // The grid background is switched by hand so that a disabled grid also looks greyed
            // out.
            StimWaveformParamsGridView.BackgroundColor = enabled ? SystemColors.Window : SystemColors.Control;
        }

        /// <summary>
        /// Restores controls after a run. The interval boxes and the stimulus controls go through
        /// their helpers, so the one-trace rule and the step-enabled rule still hold instead of
        /// everything being enabled.
        /// </summary>
        protected override void EnableControls_OnGuiThread()
        {
            FilenameTextBox.Enabled = true;
            StorageEnabledCheckBox.Enabled = true;
            ActiveChannelsTextBox.Enabled = true;
            ElectrodeVoltageRangeComboBox.Enabled = true;
            DurationHoursComboBox.Enabled = true;
            DurationMinutesComboBox.Enabled = true;
            DurationSecondsComboBox.Enabled = true;
            NumTracesComboBox.Enabled = true;
            UpdateIntervalSettingsEnabledState();
            LowCutComboBox.Enabled = true;
            ActiveChannelsBrowseButton.Enabled = true;
            StimPatternEnabledCheckBox.Enabled = true;
            AutoIncrementCheckBox.Enabled = true;
            PlusButton.Enabled = true;
            MinusButton.Enabled = true;
            StimulatorEnabledCheckBox.Enabled = true;
            UpdateStimControlsEnabledState();
        }

        /// <summary>
        /// Locks every editable control during a run, including the interval and stimulus controls
        /// that the enable path sets only conditionally.
        /// </summary>
        protected override void DisableControls_OnGuiThread()
        {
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
            StimPatternEnabledCheckBox.Enabled = false;
            StimulatorComboBox.Enabled = false;
            StimRepetitionsComboBox.Enabled = false;
            IncrementComboBox.Enabled = false;
            StimWaveformParamsGridView.Enabled = false;
            StimWaveformParamsGridView.BackgroundColor = SystemColors.Control;
            ContinuousCheckBox.Enabled = false;
            AutoIncrementCheckBox.Enabled = false;
            PlusButton.Enabled = false;
            MinusButton.Enabled = false;
            StimulatorEnabledCheckBox.Enabled = false;
        }

        /// <summary>
        /// Pushes the stored settings into the controls, then rebuilds the grid, graph, labels,
        /// enabled states and tab captions. Assigning Checked, SelectedIndex or Text can raise the
        /// controls' change handlers. Most of those compare with the stored value and write nothing
        /// back, but the stimulator combo handler fires a settings change whenever its index
        /// actually changes.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                // Only the file-name part of FilenameModifier is shown, because the browse dialog
                // stores a full path there.
                FilenameTextBox.Text = Path.GetFileName(logic.settings.FilenameModifier);
                StorageEnabledCheckBox.Checked = logic.settings.EnableStorageAcquireNode;
                ElectrodeVoltageRangeComboBox.Text = logic.settings.ElectrodeVoltageRange_uV.ToString();
                LowCutComboBox.Text = logic.settings.LowCutFilter_Hz.ToString();
                // The channel mask is shown in the text form made by StringDefinedBoolArray, the
                // same form ActiveChannelsTextBox_Leave parses back.
                ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);

                DurationHoursComboBox.Text = logic.settings.DurationHours.ToString();
                DurationMinutesComboBox.Text = logic.settings.DurationMinutes.ToString();
                DurationSecondsComboBox.Text = logic.settings.DurationSeconds.ToString();
                NumTracesComboBox.Text = logic.settings.NumTraces.ToString();
                IntervalEveryHoursComboBox.Text = logic.settings.IntervalEveryHours.ToString();
                IntervalEveryMinutesComboBox.Text = logic.settings.IntervalEveryMinutes.ToString();
                IntervalEverySecondsComboBox.Text = logic.settings.IntervalEverySeconds.ToString();


                // The stimulus controls always show the step of the selected tab and that step's
                // selected stimulator.
                StimPatternEnabledCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;
                StimulatorComboBox.SelectedIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                IncrementComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA.ToString();
                
                AutoIncrementCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AutoIncrementOn;

                ContinuousCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput;
            }

            // These run after the lock is released, and each helper takes ssLock itself.
            UpdateDataGrid();
            UpdateStimDisplay();
            UpdateDurationLabels();
            UpdateIntervalSettingsEnabledState();
            UpdateStimControlsEnabledState();
            UpdateStimTabsText();
            // Runs last, so a continuous-mode step loaded from the settings is cut down to its
            // first enabled stimulator.
            UpdateEnabledStimsOnContinuousMode();
        }

        /// <summary>
        /// Rebuilds the segment grid from the selected stimulator's wave parameters: one row per
        /// segment plus a trailing blank row for a new entry. With two segments the grid gets three
        /// rows, with rows 0 and 1 filled and row 2 empty.
        /// </summary>
        private void UpdateDataGrid()
        {
            WaveParams wp;

            lock (logic.ssLock)
            {
                wp = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
            }
            StimWaveformParamsGridView.Rows.Clear();
            
            //setup a new grid
            int segs = wp.NumSegments;
            StimWaveformParamsGridView.Rows.Add(segs + 1);

            for (int i = 0; i < segs; i++)
            {
                WaveSegment seg = wp.GetSegment_cpy(i);
                StimWaveformParamsGridView.Rows[i].Cells[0].Value = seg.Type.ToString();
                // Duration and amplitude use two decimals, the same format CellEndEdit writes back
                // into edited cells.
                StimWaveformParamsGridView.Rows[i].Cells[1].Value = string.Format("{0:0.00}", seg.Duration_ms);
                StimWaveformParamsGridView.Rows[i].Cells[2].Value = string.Format("{0:0.00}", seg.Amplitude_uA);
            }
        }

        /// <summary>
        /// Refreshes the single-rep and all-reps label for the selected stimulator, and warns when
        /// the stimulus is longer than the trace.
        /// </summary>
        private void UpdateDurationLabels()
        {
            WaveParams stimWaveParams;
            bool continuousWave;

            lock (logic.ssLock)
            {
                stimWaveParams = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
                continuousWave = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput;
            }

            // First reading: the duration with the stored repetitions and lead-in, shown as the
            // all-reps figure.
            double dur = Math.Round(stimWaveParams.Duration_ms, 2);

            // Duration_ms is read again after forcing one repetition and no lead-in, which gives
            // the length of a single repetition.
            stimWaveParams.Repetitions = 1;
            stimWaveParams.LeadIn_ms = 0.0;
            
            double singleRepDur = Math.Round(stimWaveParams.Duration_ms, 2);

            // The values are passed as already formatted strings, so the {0:#.##} specifiers have
            // no effect and the 0.00 format decides the output: 1.5 ms shows as 1.50 ms. In
            // continuous mode the all-reps figure is shown as --.
            OneRepDurationLabel.Text = string.Format(" Single rep = {0:#.##} ms \n All reps = {1:#.##} ms", string.Format("{0:0.00}", singleRepDur), continuousWave ? "--" : string.Format("{0:0.00}", dur));

            double stimDurationMs = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy.Duration_ms;
            // The modal warning appears on every call while the stimulus is longer than the trace,
            // including tab switches and each committed grid edit.
            if (stimDurationMs > logic.settings.DurationTotalMilliseconds)
            {
                MessageBox.Show("Warning: Your stimulation waveform duration is > the trace duration! You are not allowed to stimulate longer than you acquire. \nYou " +
                        "must increase the Trace Duration setting so that it is >= to your total stimulation waveform duration (all reps), or reduce the duration of the " +
                        "stimulation waveform. \nIf you do not, the tail of your stimulation waveform will be cut off so the stimulation waveform is as long as the " +
                        "trace duration.");
            }
        }

        /// <summary>
        /// Plots one stimulator of the selected step and returns the extents of its points. Extents
        /// are computed even when the plot is cleared for a disabled stimulator, so hidden
        /// waveforms still widen the axis ranges set in UpdateStimDisplay. All three outputs start
        /// at 0, so the returned ranges always include the origin.
        /// </summary>
        private void PlotStimDisplay(
            int stimulatorIndex,
            bool stimEnabled,
            out double xMax,
            out double yMin,
            out double yMax)
        {
            xMax = 0;
            yMin = 0;
            yMax = 0;

            // An out-of-range index returns zero extents without touching the graph.
            if (stimulatorIndex < 0 || stimulatorIndex >= nStimulators)
                return;

            // Get the list of x-y coordinates for the current curve
            double[] xVals;
            double[] yVals;

            logic.settings.stimulation.GetStimXYVals(out xVals, out yVals, selectedStimStep, stimulatorIndex);

            // With no points the plot is cleared and zero extents are returned, so this stimulator
            // does not affect the axis ranges.
            if (xVals == null || yVals == null || xVals.Length < 1)
            {
                StimScatterGraph.Plots[stimulatorIndex].ClearData();
                return;
            }

            // Add the point to the line out to the right
            Array.Resize(ref xVals, xVals.Length + 1);
            Array.Resize(ref yVals, yVals.Length + 1);
            int maxIdx = xVals.Length - 1;
            xVals[maxIdx] = 2 * xVals[maxIdx - 1] - xVals[maxIdx - 2];
            yVals[maxIdx] = yVals[maxIdx - 1];

            if (stimEnabled)
            {
                StimScatterGraph.Plots[stimulatorIndex].LineStep = LineStep.XYStep;
                StimScatterGraph.Plots[stimulatorIndex].PlotXY(xVals, yVals);
            }
            else
            {
                StimScatterGraph.Plots[stimulatorIndex].ClearData();
            }

            // Track max and min
            for (int i = 0, n = xVals.Length; i < n; i++)
            {
                if (xVals[i] > xMax)
                    xMax = xVals[i];

                if (yVals[i] < yMin)
                    yMin = yVals[i];
                else if (yVals[i] > yMax)
                    yMax = yVals[i];
            }
        }

        /// <summary>
        /// Redraws all four plots. A stimulator is drawn only when it is the step's selected
        /// stimulator and both the step and that stimulator are enabled; the other plots are
        /// cleared. Axis ranges are then set from the combined extents of all four.
        /// </summary>
        private void UpdateStimDisplay()
        {
            double xMax = 0.0;
            double yMin = 0.0;
            double yMax = 0.0;
            double x, y1, y2;

            bool stepEnabled;
            int selectedIndex;
            bool[] selected = new bool[4];

            lock (logic.ssLock)
            {
                stepEnabled = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;

                selectedIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                for (int i = 0; i < nStimulators; i++)
                {
                    if (i == selectedIndex && logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[i].Enabled)
                        selected[i] = true;
                }
            }

            for (int iStim = 0; iStim < nStimulators; iStim++)
            {
                PlotStimDisplay(iStim, stepEnabled && selected[iStim], out x, out y1, out y2);
                xMax = Math.Max(xMax, x);
                yMin = Math.Min(yMin, y1);
                yMax = Math.Max(yMax, y2);
            }

            // Set chart ranges
            #region Set chart ranges

            x = xMax;
            // When no stimulator has a positive x extent, the x axis falls back to 0 to 1.
            if (x > 0.0)
            {
                NationalIntrumentsAids.SafeSetXRange(StimScatterGraph, 0.0, x);
            }
            else
            {
                NationalIntrumentsAids.SafeSetXRange(StimScatterGraph, 0.0, 1.0);
            }

            // The y range is padded by a tenth of the span on each side, so extents -100 and 50
            // give a span of 150 and a range of -115 to 65. When every value is zero the span is
            // zero, and the fallback of -1 to 1 is used.
            double ySpan = yMax - yMin;
            double minTmp = yMin - 0.1 * ySpan;
            double maxTmp = yMax + 0.1 * ySpan;
            if (minTmp < maxTmp)
            {
                NationalIntrumentsAids.SafeSetYRange(StimScatterGraph, minTmp, maxTmp);
            }
            else
            {
                NationalIntrumentsAids.SafeSetYRange(StimScatterGraph, -1.0, 1.0);
            }

            #endregion Set chart ranges
        }

        #endregion Update GUI from settings object and disable controls while executing

        #region Update Settings object

        /// <summary>
        /// Commits values that were typed but never confirmed by Enter or by leaving the box, by
        /// calling each commit handler directly. Those handlers ignore their arguments. EndEdit on
        /// the grid raises CellEndEdit for any cell still being edited.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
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
            StimWaveformParamsGridView.EndEdit();
            FilenameTextBox_Leave(this, EventArgs.Empty);
        }

        /// <summary>
        /// Parses the text only when it differs from the text form of the stored mask, so leaving
        /// an unchanged box fires nothing. The parsed 64-entry array is stored and the box is
        /// rewritten in canonical form, so typed input ends up in the form StringDefinedBoolArray
        /// produces.
        /// </summary>
        private void ActiveChannelsTextBox_Leave(object sender, EventArgs e)
        {
            string activeChannelsTextboxValue;
            lock (logic.ssLock)
            {
                activeChannelsTextboxValue = StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);
            }
            if (activeChannelsTextboxValue != ActiveChannelsTextBox.Text)
            {
                bool[] activeChannels = StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, 64);
                lock (logic.ssLock)
                {
                    logic.settings.ActiveChannels_cpy = activeChannels;
                }
                ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(activeChannels);
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Enter commits the channel text at once, just as leaving the box does.
        /// </summary>
        private void ActiveChannelsTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            ActiveChannelsTextBox_Leave(this, null);
        }

        /// <summary>
        /// The list holds only numbers, so parsing fails only when nothing is selected. A
        /// successful parse always stores the value and fires a change, even when it equals the
        /// stored one.
        /// </summary>
        private void ElectrodeVoltageRangeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int range;
            if (int.TryParse(ElectrodeVoltageRangeComboBox.Text, out range))
            {
                lock (logic.ssLock)
                {
                    logic.settings.ElectrodeVoltageRange_uV = range;
                }
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Stores the new low-cut frequency only when it differs from the stored one. It then fires
        /// the change and calls logic.SetLowCutFilter after the lock is released.
        /// </summary>
        private void LowCutComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double f;
            if (double.TryParse(LowCutComboBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f))
            {
                double lcf;
                lock (logic.ssLock)
                {
                    lcf = logic.settings.LowCutFilter_Hz;
                }
                if (lcf != f)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.LowCutFilter_Hz = f;
                    }
                    FireSettingsChanged();
                    logic.SetLowCutFilter();
                }
            }
        }

        /// <summary>
        /// Accepts whole hours from 0 to 10000, and any other or unparsable text is replaced with
        /// the stored value. A change fires only when the value differs, so the repeated
        /// SelectedIndexChanged, Leave and Enter calls stay quiet.
        /// </summary>
        private void DurationHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int n;
            if (!int.TryParse(DurationHoursComboBox.Text, out n) || n < 0 || n > 10000)
            {
                lock (logic.ssLock)
                {
                    DurationHoursComboBox.Text = logic.settings.DurationHours.ToString();
                }
                return;
            }
            bool fireChanged = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.DurationHours)
                {
                    logic.settings.DurationHours = n;
                    fireChanged = true;
                }
            }
            if (fireChanged)
                FireSettingsChanged();
        }

        /// <summary>
        /// Leaving the box commits typed text that never raised SelectedIndexChanged.
        /// </summary>
        private void DurationHoursComboBox_Leave(object sender, EventArgs e)
        {
            DurationHoursComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationHoursComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            DurationHoursComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Minutes are limited to 0 through 59, so the three boxes always form a normal duration.
        /// Typing 75 is rejected and the stored minutes come back.
        /// </summary>
        private void DurationMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int n;
            if (!int.TryParse(DurationMinutesComboBox.Text, out n) || n < 0 || n > 59)
            {
                lock (logic.ssLock)
                {
                    DurationMinutesComboBox.Text = logic.settings.DurationMinutes.ToString();
                }
                return;
            }
            bool fireChanged = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.DurationMinutes)
                {
                    logic.settings.DurationMinutes = n;
                    fireChanged = true;
                }
            }
            if (fireChanged)
                FireSettingsChanged();
        }

        private void DurationMinutesComboBox_Leave(object sender, EventArgs e)
        {
            DurationMinutesComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationMinutesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            DurationMinutesComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Seconds may be fractional, from 0 up to but not including 60. So 0.5 from the list is
        /// valid and 60 is rejected.
        /// </summary>
        private void DurationSecondsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double n;
            if (!double.TryParse(DurationSecondsComboBox.Text, out n) || n < 0 || n >= 60)
            {
                DurationSecondsComboBox.Text = logic.settings.DurationSeconds.ToString();
                return;
            }
            bool fireChanged = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.DurationSeconds)
                {
                    logic.settings.DurationSeconds = n;
                    fireChanged = true;
                }
            }
            if (fireChanged)
                FireSettingsChanged();
        }

        private void DurationSecondsComboBox_Leave(object sender, EventArgs e)
        {
            DurationSecondsComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationSecondsComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            DurationSecondsComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Same pattern for the interval between trace starts, with hours capped at 1000 instead of
        /// 10000.
        /// </summary>
        private void IntervalEveryHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int n;
            if (!int.TryParse(IntervalEveryHoursComboBox.Text, out n) || n < 0 || n > 1000)
            {
                lock (logic.ssLock)
                {
                    IntervalEveryHoursComboBox.Text = logic.settings.IntervalEveryHours.ToString();
                }
                return;
            }
            bool fireChanged = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.IntervalEveryHours)
                {
                    logic.settings.IntervalEveryHours = n;
                    fireChanged = true;
                }
            }
            if (fireChanged)
                FireSettingsChanged();
        }

        private void IntervalEveryHoursComboBox_Leave(object sender, EventArgs e)
        {
            IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEveryHoursComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Interval minutes accept 0 through 59, with the same reject-and-restore rule.
        /// </summary>
        private void IntervalEveryMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int n;
            if (!int.TryParse(IntervalEveryMinutesComboBox.Text, out n) || n < 0 || n > 59)
            {
                lock (logic.ssLock)
                {
                    IntervalEveryMinutesComboBox.Text = logic.settings.IntervalEveryMinutes.ToString();
                }
                return;
            }
            bool fireChanged = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.IntervalEveryMinutes)
                {
                    logic.settings.IntervalEveryMinutes = n;
                    fireChanged = true;
                }
            }
            if (fireChanged)
                FireSettingsChanged();
        }

        private void IntervalEveryMinutesComboBox_Leave(object sender, EventArgs e)
        {
            IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEveryMinutesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Interval seconds may be fractional, from 0 up to but not including 60.
        /// </summary>
        private void IntervalEverySecondsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double n;
            if (!double.TryParse(IntervalEverySecondsComboBox.Text, out n) || n < 0 || n >= 60)
            {
                lock (logic.ssLock)
                {
                    IntervalEverySecondsComboBox.Text = logic.settings.IntervalEverySeconds.ToString();
                }
                return;
            }
            bool fireChanged = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.IntervalEverySeconds)
                {
                    logic.settings.IntervalEverySeconds = n;
                    fireChanged = true;
                }
            }
            if (fireChanged)
                FireSettingsChanged();
        }

        private void IntervalEverySecondsComboBox_Leave(object sender, EventArgs e)
        {
            IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEverySecondsComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Checks the edited row as a whole and commits it only when type, duration and amplitude
        /// are all valid, so a partly filled row stays in the grid without reaching the settings.
        /// The code treats a null segment from GetSegment_cpy as the trailing blank row: it appends
        /// the new segment and adds another blank row. Otherwise the segment at that index is
        /// replaced. The edited column is never consulted.
        /// </summary>
        private void StimWaveformParamsGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            int r = e.RowIndex;
            int c = e.ColumnIndex;
            PDebug.Tag(this, string.Format("End edit at {0}, {1}", r, c));

            bool[] valid = new bool[3];
            for (int i = 0; i < 3; i++)
                valid[i] = false;

            WaveParams wp;
            lock (logic.ssLock)
            {
                wp = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
            }
            // oldSeg supplies the values put back into cells whose text does not parse.
            WaveSegment oldSeg = wp.GetSegment_cpy(r);

            //Type string
            string sType = (StimWaveformParamsGridView[0, r].Value == null) ? null : StimWaveformParamsGridView[0, r].Value.ToString();
            WaveSegment.SegmentType type = WaveSegment.SegmentType.Const;
            if (!string.IsNullOrEmpty(sType))
            {
                // The type must match one of the Column1 item strings exactly. An empty or
                // different string leaves valid[0] false, and the row is not committed.
                if (sType == "Const")
                {
                    type = WaveSegment.SegmentType.Const;
                    valid[0] = true;
                }
                else if (sType == "Ramp")
                {
                    type = WaveSegment.SegmentType.Ramp;
                    valid[0] = true;
                }
                else if (sType == "Pulse")
                {
                    type = WaveSegment.SegmentType.Pulse;
                    valid[0] = true;
                }
            }

            //duration
            double dur = Double.NaN;
            string sDur = (StimWaveformParamsGridView[1, r].Value == null) ? null : StimWaveformParamsGridView[1, r].Value.ToString();
            if (!string.IsNullOrEmpty(sDur))
            {
                valid[1] = double.TryParse(sDur, out dur);
                // Unparsable text is replaced by the old duration, or blanked on the new-entry
                // row.
                if (!valid[1])
                {
                    if (oldSeg != null)
                        StimWaveformParamsGridView.Rows[r].Cells[1].Value = string.Format("{0:0.00}", oldSeg.Duration_ms);
                    else
                        StimWaveformParamsGridView.Rows[r].Cells[1].Value = "";
                }
            }
            // Durations are snapped to a multiple of 0.05 ms with Math.Round, which rounds halves
            // to even. For example, 1.237 gives 24.74, which rounds to 25 and yields 1.25 ms.
            if (valid[1])
            {
                //Round to nearest 50 microseconds
                double microsecondRounding = 0.05;
                double tmpDur = dur / microsecondRounding;
                dur = Math.Round(tmpDur) * microsecondRounding;
                StimWaveformParamsGridView.Rows[r].Cells[1].Value = string.Format("{0:0.00}", dur);

                // Anything under 0.1 ms after snapping is raised to 0.1, so 0.02 snaps to 0 and is
                // stored as 0.10.
                if (dur < 0.1)
                {
                    dur = 0.1;
                    StimWaveformParamsGridView.Rows[r].Cells[1].Value = string.Format("{0:0.00}", dur);
                }
            }

            //amp
            double amp = Double.NaN;
            string sAmp = (StimWaveformParamsGridView[2, r].Value == null) ? null : StimWaveformParamsGridView[2, r].Value.ToString();
            if (!string.IsNullOrEmpty(sAmp))
            {
                valid[2] = double.TryParse(sAmp, out amp);
                // An unparsable amplitude is handled like the duration: the old value is restored,
                // or the cell is blanked on the new-entry row.
                if (!valid[2])
                {
                    if (oldSeg != null)
                        StimWaveformParamsGridView.Rows[r].Cells[2].Value = string.Format("{0:0.00}", oldSeg.Amplitude_uA);
                    else
                        StimWaveformParamsGridView.Rows[r].Cells[2].Value = "";
                }
            }

            double ampMax;

            // The amplitude limit depends on the stimulator: indexes 0 and 2 (V1 and V2 in the
            // stimulator list) allow ±200 uA, and the others allow ±2000 uA.
            int si;
            lock (logic.ssLock)
            {
                si = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                if (si == 0 || si == 2)
                {
                    ampMax = 200.0; // uA
                }
                else
                {
                    ampMax = 2000.0; // uA
                }
            }
            // Out-of-range amplitudes are clamped with their sign kept, and the cell is rewritten.
            // For example, 250 on stimulator 0 becomes 200, and -2500 on stimulator 1 becomes
            // -2000.
            if (valid[2] && Math.Abs(amp) > ampMax)
            {
                amp = ampMax * Math.Sign(amp);
                StimWaveformParamsGridView.Rows[r].Cells[2].Value = string.Format("{0:0.00}", amp);
            }

            if (valid[0] && valid[1] && valid[2])
            {
                WaveSegment seg = new WaveSegment(type, dur, amp);
                if (oldSeg == null)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AddSegment(seg);
                    }
                    StimWaveformParamsGridView.Rows.Add();
                }
                else
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.ReplaceSegment(r, seg);
                    }
                }
                // Only the graph and labels are refreshed, because the grid cells already hold the
                // edited values.
                FireSettingsChanged();
                UpdateStimDisplay();
                UpdateDurationLabels();
            }
        }

        /// <summary>
        /// Records the row so the context menu acts on the right-clicked row even when it is not
        /// the current cell.
        /// </summary>
        private void StimWaveformParamsGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right &&
                e.ColumnIndex >= 0 && e.RowIndex >= 0)
                this.stimGridRightClickRow = e.RowIndex;
        }

        private void NumTracesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            NumTracesComboBox_SelectedIndexChanged(this, null);
        }

        private void NumTracesComboBox_Leave(object sender, EventArgs e)
        {
            NumTracesComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Lets the user pick a data file, starting in a folder under the application start path.
        /// CheckFileExists is off, so a new name may be typed. The full chosen path goes into
        /// FilenameModifier while the text box shows only the file name, and a change fires only
        /// when that shown name differs.
        /// </summary>
        private void FilenameBrowseButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = String.Format("data files (*.{0})|*.{0}|All files (*.*)|*.*", "modat");
            dlg.FilterIndex = 0;

            dlg.InitialDirectory = Application.StartupPath + @"\mobius_files\data\";

            dlg.CheckFileExists = false;
            dlg.CheckPathExists = true;
            dlg.DefaultExt = "modat";
            dlg.Multiselect = false;
            dlg.ShowReadOnly = false;
            dlg.Title = "Data Filename";
            dlg.ValidateNames = true;
            dlg.RestoreDirectory = true;
            lock (logic.ssLock)
            {
                dlg.FileName = logic.settings.FilenameModifier;
            }
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                PDebug.Tag(this, "Data filename: " + dlg.FileName);
                bool changed;
                lock (logic.ssLock)
                {
                    changed = logic.settings.FilenameModifier != dlg.FileName;
                    logic.settings.FilenameModifier = dlg.FileName;
                }
                if (changed)
                {
                    FireSettingsChanged();
                }
                FilenameTextBox.Text = Path.GetFileName(dlg.FileName);
            }
            dlg.Dispose();
        }

        private void FilenameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                FilenameTextBox_Leave(this, EventArgs.Empty);
        }

        /// <summary>
        /// Accepts the typed text when it is a valid file name or empty, and replaces invalid text
        /// with the stored FilenameModifier. A change fires only when the text differs from the
        /// stored value.
        /// </summary>
        private void FilenameTextBox_Leave(object sender, EventArgs e)
        {
            string t = FilenameTextBox.Text;
            if (!StringAids.IsValidFilenameOrEmptyString(t))
            {
                lock (logic.ssLock)
                {
                    FilenameTextBox.Text = logic.settings.FilenameModifier;
                }
                return;
            }
            bool fireChanged = false;
            lock (logic.ssLock)
            {
                if (t != Path.GetFileName(logic.settings.FilenameModifier))
                {
                    logic.settings.FilenameModifier = t;
                    fireChanged = true;
                }
            }
            if (fireChanged)
                FireSettingsChanged();
        }

        /// <summary>
        /// Removes the segment at the right-clicked row from the settings and from the grid. The
        /// last grid row is never removed, because it serves as the blank entry row.
        /// </summary>
        private void DeleteRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.DeleteSegment(stimGridRightClickRow);
            }
            //don't delete last row as it is needed for a new segment entry
            if (stimGridRightClickRow != StimWaveformParamsGridView.Rows.Count - 1)
                StimWaveformParamsGridView.Rows.RemoveAt(stimGridRightClickRow);
            UpdateStimDisplay();
            UpdateDurationLabels();
            FireSettingsChanged();
        }

        /// <summary>
        /// Removes every segment of the selected stimulator and leaves the grid with one blank
        /// entry row.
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
        /// Accepts a trace count from 1 to 1,000,000,000. A change also refreshes whether the
        /// interval boxes are enabled.
        /// </summary>
        private void NumTracesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int n;
            if (!int.TryParse(NumTracesComboBox.Text, out n) || n < 1 || n > 1000000000)
            {
                lock (logic.ssLock)
                {
                    NumTracesComboBox.Text = logic.settings.NumTraces.ToString();
                }
                return;
            }
            bool fireChanged = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.NumTraces)
                {
                    logic.settings.NumTraces = n;
                    // Called while ssLock is held. The helper's nested lock on the same object is
                    // allowed, because C# locks can be re-entered by the same thread.
                    UpdateIntervalSettingsEnabledState();
                    fireChanged = true;
                }
            }
            if (fireChanged)
                FireSettingsChanged();
        }

        /// <summary>
        /// The interval only has meaning between trace starts, so the interval boxes are disabled
        /// when exactly one trace is set and enabled for any other count.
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
            else
            {
                IntervalEveryHoursComboBox.Enabled = true;
                IntervalEveryMinutesComboBox.Enabled = true;
                IntervalEverySecondsComboBox.Enabled = true;
            }
        }

        /// <summary>
        /// Turns the whole selected step on or off, then refreshes the graph, control states,
        /// labels and the tab captions that mark disabled steps.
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
        /// Captions follow the tab index, and a disabled step is framed by #, so a disabled step 3
        /// reads #Step 3#. The fixed count of 8 matches the eight tab pages.
        /// </summary>
        private void UpdateStimTabsText()
        {
            lock (logic.ssLock)
            {
                for (int i = 0; i < 8; i++)
                    tabControl1.TabPages[i].Text = string.Format("{1}Step {0}{1}", i + 1, logic.settings.stimulation.GetStimStep_ref(i).Enabled ? "" : "#");
            }
        }

        /// <summary>
        /// Sets the repetitions of the selected stimulator. minReps is 0, so 0 is accepted and only
        /// negative or unparsable text is rejected and restored. A change redraws the graph and the
        /// duration labels, since both depend on the count.
        /// </summary>
        private void StimRepetitionsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int minReps = 0;
            int reps;
            if (!int.TryParse(StimRepetitionsComboBox.Text, out reps) || reps < minReps)
            {
                lock (logic.ssLock)
                {
                    StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                }
                return;
            }

            bool fireChanged = false;
            lock (logic.ssLock)
            {
                if (reps != logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions)
                {
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions = reps;
                    fireChanged = true;
                }
            }

            if (fireChanged)
            {
                FireSettingsChanged();
                UpdateStimDisplay();
                UpdateDurationLabels();
            }
        }

        private void StimRepetitionsComboBox_Leave(object sender, EventArgs e)
        {
            StimRepetitionsComboBox_SelectedIndexChanged(this, null);
        }

        private void StimRepetitionsComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            StimRepetitionsComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Opens the channel picker on an array parsed from the current text, then reads the same
        /// array after the dialog closes. A change therefore shows up only if the dialog edits that
        /// array. When the resulting text differs, it is stored and a change fires.
        /// </summary>
        private void ActiveChannelsBrowseButton_Click(object sender, EventArgs e)
        {
            bool[] activeChannels = StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, 64);
            using (ActiveChannelsDialog form = new ActiveChannelsDialog(activeChannels))
            {
                form.ShowDialog(this);
                string newString = StringDefinedBoolArray.ArrayToString(activeChannels);
                if (newString != ActiveChannelsTextBox.Text)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.ActiveChannels_cpy = activeChannels;
                    }
                    ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(activeChannels);
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// The type column is a combo box. Ending the edit as soon as its value turns dirty commits
        /// the choice through CellEndEdit without a second click.
        /// </summary>
        private void StimWaveformParamsGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            //End edit on combo box when selection changes to avoiding having to forle popup closed with a second click
            if (StimWaveformParamsGridView.CurrentCell.ColumnIndex == 0)
                StimWaveformParamsGridView.EndEdit();
        }

        /// <summary>
        /// Switches which stimulator of the current step is edited, and reloads its repetitions,
        /// increment, enabled flag, grid, graph and labels. A change always fires, because the
        /// selected index is itself stored in the settings.
        /// </summary>
        private void StimulatorComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Must be 0 through 3 inclusive
            int n = StimulatorComboBox.SelectedIndex;
            // A SelectedIndex of -1 (no selection) throws instead of being stored.
            if (n < 0 || n >= nStimulators)
            {
                throw PDebug.Ex(this, "Invalid stimulator");
            }

            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex = n;
                StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                IncrementComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA.ToString();
                StimulatorEnabledCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[n].Enabled;
                AutoIncrementCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[n].AutoIncrementOn;
            }
            UpdateDataGrid();
            UpdateStimDisplay();
            UpdateDurationLabels();
            FireSettingsChanged();
        }

        /// <summary>
        /// Switches the edited step to the tab's index and reloads every stimulus control from that
        /// step.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int newStimPattern = tabControl1.SelectedIndex;
            // Must be set before the controls are updated, because their change handlers run
            // during these assignments and write to the step selectedStimStep names.
            selectedStimStep = newStimPattern;
            int si;
            lock (logic.ssLock)
            {
                StimPatternEnabledCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;
                StimulatorComboBox.SelectedIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                IncrementComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA.ToString();
                ContinuousCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput;
                si = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                StimulatorEnabledCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[si].Enabled;
                AutoIncrementCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[si].AutoIncrementOn;
            }

            UpdateDataGrid();
            UpdateStimDisplay();
            UpdateStimControlsEnabledState();
            UpdateDurationLabels();
            PDebug.Tag(this, string.Format("Selected tab: {0}", newStimPattern));
        }

        /// <summary>
        /// Stores the repeat-to-trace-end flag for the step. Turning it on sets every stimulator's
        /// repetitions to 1 and shows 1 and 0 in the repetitions and increment boxes. Those boxes
        /// are then disabled, and the step is reduced to one enabled stimulator.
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
            UpdateEnabledStimsOnContinuousMode();
            UpdateStimDisplay();
            UpdateDurationLabels();
            FireSettingsChanged();
        }

        /// <summary>
        /// In continuous mode, keeps only the lowest-index enabled stimulator and disables every
        /// later one: flags true, false, true, true become true, false, false, false. Returns at
        /// once when the step is not continuous. The flag is set for every stimulator after the
        /// first enabled one, so a change fires even when those were already off.
        /// </summary>
        private void UpdateEnabledStimsOnContinuousMode()
        {
            bool stimEnabledCheckBoxChanged = false;
            lock (logic.ssLock)
            {
                StimStep stimStep = logic.settings.stimulation.GetStimStep_ref(selectedStimStep);
                if (!stimStep.ContinuousOutput)
                    return;
                bool enabledFound = false;
                for (int i = 0; i < 4; i++)
                {
                    if (enabledFound)
                    {
                        stimStep.GetStimulator_ref(i).Enabled = false;
                        stimEnabledCheckBoxChanged = true;
                    }
                    else if (stimStep.GetStimulator_ref(i).Enabled)
                        enabledFound = true;
                }
            }
            if (stimEnabledCheckBoxChanged)
            {
                FireSettingsChanged();
                UpdateStimDisplay();
            }
        }

        /// <summary>
        /// Parses the amplitude increment, and replaces invalid text with the stored value rounded
        /// to a whole number. Valid text is rewritten rounded to a whole number, and the parsed
        /// value is stored only when it differs from the stored one.
        /// </summary>
        private void IncrementComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double amp;
            if (!double.TryParse(IncrementComboBox.Text, out amp))
            {
                lock (logic.ssLock)
                {
                    IncrementComboBox.Text = Math.Round(logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA).ToString();
                }
                return;
            }

            IncrementComboBox.Text = Math.Round(amp).ToString();

            bool fireChanged = false;
            lock (logic.ssLock)
            {
                if (amp != logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA)
                {
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA = amp;
                    fireChanged = true;
                }
            }
            if (fireChanged)
            {
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Passes a null sender and null args, which the handler never reads.
        /// </summary>
        private void IncrementComboBox_Leave(object sender, EventArgs e)
        {
            IncrementComboBox_SelectedIndexChanged(null, null);
        }

        private void IncrementComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                IncrementComboBox_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Sets the enabled flag of the step's selected stimulator and redraws, because the graph
        /// draws only enabled stimulators.
        /// </summary>
        private void StimulatorEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                int n = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[n].Enabled = StimulatorEnabledCheckBox.Checked;
            }
            FireSettingsChanged();
            UpdateStimDisplay();
        }

        /// <summary>
        /// Stores whether the acquired data is saved to file.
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
        /// Remembers which step and stimulator to copy from. Nothing is copied until paste.
        /// </summary>
        private void copyAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            copyAndPasteSelectedStimStep = selectedStimStep;
            lock (logic.ssLock)
            {
                copyAndPasteSelectedStimulator = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
            }
        }

        /// <summary>
        /// Replaces the current stimulator with a clone of the copied one, passing deep as true for
        /// indexes 0 and 2 and false otherwise. Setting ContinuousCheckBox raises its handler when
        /// the value changes, which copies the source step's flag into this step. Outside
        /// continuous mode, repetitions, increment and auto-increment are copied and shown
        /// explicitly.
        /// </summary>
        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int stimulatorIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
            bool deep = false;
            if (stimulatorIndex == 0 || stimulatorIndex == 2)
                deep = true;
            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[stimulatorIndex] = (StimulatorPattern)logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Clone(deep);
            }
            UpdateDataGrid();
            bool continuousOutput;
            lock (logic.ssLock)
            {
                continuousOutput = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).ContinuousOutput;
                ContinuousCheckBox.Checked = continuousOutput;
                if (!continuousOutput)
                {
                    StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Repetitions.ToString();
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Repetitions;
                    IncrementComboBox.Text = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].AmplitudeIncrement_uA.ToString();
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].AmplitudeIncrement_uA;
                    AutoIncrementCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].AutoIncrementOn;
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AutoIncrementOn = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].AutoIncrementOn;
                }
            }
            // StimulatorEnabledCheckBox_CheckedChanged enables the pasted stimulator and redraws;
            // it is raised by checking the box, or called directly when the box is already checked.
            if (StimulatorEnabledCheckBox.Checked)
                StimulatorEnabledCheckBox_CheckedChanged(this, EventArgs.Empty);
            else
                StimulatorEnabledCheckBox.Checked = true;
            UpdateDurationLabels();
        }

        /// <summary>
        /// Inserts a Const segment with zero duration and amplitude at the right-clicked row index,
        /// then rebuilds the grid from the settings.
        /// </summary>
        private void insertAboveSelectedRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.InsertSegment(stimGridRightClickRow, new WaveSegment(WaveSegment.SegmentType.Const, 0, 0));
            }
            UpdateDataGrid();
            FireSettingsChanged();
        }

        /// <summary>
        /// Moves every Pulse amplitude in the grid away from zero by the increment: with increment
        /// 10, 50 becomes 60 and -50 becomes -60, while 0 stays 0. Each changed row goes through
        /// CellEndEdit, which clamps it to the stimulator limit and commits it.
        /// </summary>
        private void PlusButton_Click(object sender, EventArgs e)
        {
            double val = 0;
            if (!double.TryParse(IncrementComboBox.Text, out val))
            {
                lock (logic.ssLock)
                {
                    IncrementComboBox.Text = Math.Round(logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA).ToString();
                }
                return;
            }
            for (int i = 0; i < StimWaveformParamsGridView.Rows.Count; i++)
            {
                string cellText = (StimWaveformParamsGridView[0, i].Value == null) ? null : StimWaveformParamsGridView[0, i].Value.ToString();
                // Rows of another type, including the blank entry row, are skipped, and so are
                // rows whose amplitude cell does not parse.
                if (cellText != null && cellText == "Pulse")
                {
                    double amp = Double.NaN;
                    if (StimWaveformParamsGridView[2, i].Value != null && double.TryParse(StimWaveformParamsGridView[2, i].Value.ToString(), out amp))
                    {
                        if (amp > 0)
                            amp += val;
                        else if (amp < 0)
                            amp -= val;
                        StimWaveformParamsGridView[2, i].Value = string.Format("{0:0.00}", amp);
                        StimWaveformParamsGridView_CellEndEdit(null, new DataGridViewCellEventArgs(2, i));
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of PlusButton_Click that moves Pulse amplitudes toward zero: with increment 10,
        /// 50 becomes 40 and -50 becomes -40. An amplitude smaller than the increment crosses zero,
        /// so 5 becomes -5.
        /// </summary>
        private void MinusButton_Click(object sender, EventArgs e)
        {
            double val = 0;
            if (!double.TryParse(IncrementComboBox.Text, out val))
            {
                lock (logic.ssLock)
                {
                    IncrementComboBox.Text = Math.Round(logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA).ToString();
                }
                return;
            }
            for (int i = 0; i < StimWaveformParamsGridView.Rows.Count; i++)
            {
                string cellText = (StimWaveformParamsGridView[0, i].Value == null) ? null : StimWaveformParamsGridView[0, i].Value.ToString();
                if (cellText != null && cellText == "Pulse")
                {
                    double amp = Double.NaN;
                    if (StimWaveformParamsGridView[2, i].Value != null && double.TryParse(StimWaveformParamsGridView[2, i].Value.ToString(), out amp))
                    {
                        if (amp > 0)
                            amp -= val;
                        else if (amp < 0)
                            amp += val;
                        StimWaveformParamsGridView[2, i].Value = string.Format("{0:0.00}", amp);
                        StimWaveformParamsGridView_CellEndEdit(null, new DataGridViewCellEventArgs(2, i));
                    }
                }
            }
        }

        /// <summary>
        /// Stores the auto-increment flag on the step's selected stimulator.
        /// </summary>
        private void AutoIncrementCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                int si = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[si].AutoIncrementOn = AutoIncrementCheckBox.Checked;
            }
            FireSettingsChanged();
        }
    
        #endregion Update Settings object

        #region Component Designer generated code

        /// <summary>
        /// Creates and lays out all controls and attaches every event handler in this class.
        /// Settings are loaded only after this returns. The tab pages are added in the order 1, 2,
        /// 3, 8, 4, 5, 6, 7, so the page named tabPage8 sits at index 3 and reads Step 4. Code
        /// reaches pages by index only.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SessionDurationGroupBox = new System.Windows.Forms.GroupBox();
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
            this.StimGroupBox = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.StimControlsPanel = new System.Windows.Forms.Panel();
            this.AutoIncrementCheckBox = new System.Windows.Forms.CheckBox();
            this.MinusButton = new System.Windows.Forms.Button();
            this.PlusButton = new System.Windows.Forms.Button();
            this.OneRepDurationLabel = new System.Windows.Forms.Label();
            this.StimulatorComboBox = new System.Windows.Forms.ComboBox();
            this.StimRepetitionsLabel = new System.Windows.Forms.Label();
            this.StimulatorEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.StimPatternEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.IncrementComboBox = new System.Windows.Forms.ComboBox();
            this.StimRepetitionsComboBox = new System.Windows.Forms.ComboBox();
            this.AmplitudeIncrementLabel1 = new System.Windows.Forms.Label();
            this.TotalDurationLabel = new System.Windows.Forms.Label();
            this.ContinuousCheckBox = new System.Windows.Forms.CheckBox();
            this.StimWaveformParamsGridView = new System.Windows.Forms.DataGridView();
            this.Column1 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.StimGridContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.DeleteRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.insertAboveSelectedRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.copyAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.clearAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.StimPanel = new System.Windows.Forms.Panel();
            this.StimChartPanel = new System.Windows.Forms.Panel();
            this.StimScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.scatterPlot1 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis2 = new NationalInstruments.UI.XAxis();
            this.yAxis2 = new NationalInstruments.UI.YAxis();
            this.scatterPlot2 = new NationalInstruments.UI.ScatterPlot();
            this.scatterPlot3 = new NationalInstruments.UI.ScatterPlot();
            this.scatterPlot4 = new NationalInstruments.UI.ScatterPlot();
            this.LegendPanel = new System.Windows.Forms.Panel();
            this.labelV1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.Legendlabel = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.labelF2 = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.labelV2 = new System.Windows.Forms.Label();
            this.labelF1 = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.tabPage8 = new System.Windows.Forms.TabPage();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.tabPage7 = new System.Windows.Forms.TabPage();
            this.FilenameTextBox = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.StorageEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.label13 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.OutTraceNumberLabel = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.OutTraceDurationLabel = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.AcquireToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.contentPanel.SuspendLayout();
            this.SessionDurationGroupBox.SuspendLayout();
            this.GeneralGroupBox.SuspendLayout();
            this.StimGroupBox.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.StimControlsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StimWaveformParamsGridView)).BeginInit();
            this.StimGridContextMenuStrip.SuspendLayout();
            this.StimPanel.SuspendLayout();
            this.StimChartPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StimScatterGraph)).BeginInit();
            this.LegendPanel.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.groupBox1);
            this.contentPanel.Controls.Add(this.groupBox3);
            this.contentPanel.Controls.Add(this.groupBox2);
            this.contentPanel.Controls.Add(this.GeneralGroupBox);
            this.contentPanel.Controls.Add(this.StimGroupBox);
            this.contentPanel.Controls.Add(this.SessionDurationGroupBox);
            this.contentPanel.Size = new System.Drawing.Size(981, 261);
            // 
            // SessionDurationGroupBox
            // 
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
            this.SessionDurationGroupBox.Location = new System.Drawing.Point(6, 71);
            this.SessionDurationGroupBox.Name = "SessionDurationGroupBox";
            this.SessionDurationGroupBox.Size = new System.Drawing.Size(217, 184);
            this.SessionDurationGroupBox.TabIndex = 31;
            this.SessionDurationGroupBox.TabStop = false;
            this.SessionDurationGroupBox.Text = "Timing";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(27, 61);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(76, 13);
            this.label8.TabIndex = 42;
            this.label8.Text = "Trace duration";
            this.AcquireToolTip.SetToolTip(this.label8, "Length of each acquired trace");
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(27, 118);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(72, 13);
            this.label5.TabIndex = 40;
            this.label5.Text = "Trace interval";
            this.AcquireToolTip.SetToolTip(this.label5, "The time between the start of each acquired trace");
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 38;
            this.label1.Text = "# Traces";
            this.AcquireToolTip.SetToolTip(this.label1, "Number of traces to acquire");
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
            this.NumTracesComboBox.Location = new System.Drawing.Point(30, 32);
            this.NumTracesComboBox.Name = "NumTracesComboBox";
            this.NumTracesComboBox.Size = new System.Drawing.Size(100, 21);
            this.NumTracesComboBox.TabIndex = 37;
            this.NumTracesComboBox.SelectedIndexChanged += new System.EventHandler(this.NumTracesComboBox_SelectedIndexChanged);
            this.NumTracesComboBox.Leave += new System.EventHandler(this.NumTracesComboBox_Leave);
            this.NumTracesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumTracesComboBox_KeyDown);
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(27, 131);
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
            this.IntervalEveryHoursComboBox.Location = new System.Drawing.Point(28, 147);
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
            this.label4.Location = new System.Drawing.Point(134, 75);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(26, 13);
            this.label4.TabIndex = 24;
            this.label4.Text = "Sec";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(134, 131);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(26, 13);
            this.label9.TabIndex = 32;
            this.label9.Text = "Sec";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(83, 75);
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
            this.IntervalEverySecondsComboBox.Location = new System.Drawing.Point(139, 147);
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
            this.label2.Location = new System.Drawing.Point(27, 75);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(35, 13);
            this.label2.TabIndex = 22;
            this.label2.Text = "Hours";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(82, 131);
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
            this.DurationSecondsComboBox.Location = new System.Drawing.Point(139, 90);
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
            this.IntervalEveryMinutesComboBox.Location = new System.Drawing.Point(84, 147);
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
            this.DurationMinutesComboBox.Location = new System.Drawing.Point(84, 90);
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
            this.DurationHoursComboBox.Location = new System.Drawing.Point(28, 90);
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
            this.AcqTraceNumberLabel.Location = new System.Drawing.Point(18, 36);
            this.AcqTraceNumberLabel.Margin = new System.Windows.Forms.Padding(0);
            this.AcqTraceNumberLabel.Name = "AcqTraceNumberLabel";
            this.AcqTraceNumberLabel.Size = new System.Drawing.Size(19, 20);
            this.AcqTraceNumberLabel.TabIndex = 44;
            this.AcqTraceNumberLabel.Text = "1";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(18, 21);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(45, 13);
            this.label10.TabIndex = 43;
            this.label10.Text = "Trace #";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(80, 21);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(124, 13);
            this.label6.TabIndex = 41;
            this.label6.Text = "Trace duration remaining";
            // 
            // AcqTraceDurationLabel
            // 
            this.AcqTraceDurationLabel.AutoSize = true;
            this.AcqTraceDurationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.AcqTraceDurationLabel.Location = new System.Drawing.Point(81, 36);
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
            this.GeneralGroupBox.Location = new System.Drawing.Point(229, 71);
            this.GeneralGroupBox.Name = "GeneralGroupBox";
            this.GeneralGroupBox.Size = new System.Drawing.Size(217, 107);
            this.GeneralGroupBox.TabIndex = 33;
            this.GeneralGroupBox.TabStop = false;
            this.GeneralGroupBox.Text = "Hardware";
            // 
            // ActiveChannelsBrowseButton
            // 
            this.ActiveChannelsBrowseButton.Location = new System.Drawing.Point(164, 77);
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
            this.label17.Location = new System.Drawing.Point(15, 59);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(51, 13);
            this.label17.TabIndex = 35;
            this.label17.Text = "Channels";
            // 
            // ActiveChannelsTextBox
            // 
            this.ActiveChannelsTextBox.Location = new System.Drawing.Point(13, 77);
            this.ActiveChannelsTextBox.Name = "ActiveChannelsTextBox";
            this.ActiveChannelsTextBox.Size = new System.Drawing.Size(143, 20);
            this.ActiveChannelsTextBox.TabIndex = 34;
            this.ActiveChannelsTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ActiveChannelsTextBox_KeyDown);
            this.ActiveChannelsTextBox.Leave += new System.EventHandler(this.ActiveChannelsTextBox_Leave);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(13, 17);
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
            this.ElectrodeVoltageRangeComboBox.Location = new System.Drawing.Point(13, 34);
            this.ElectrodeVoltageRangeComboBox.Name = "ElectrodeVoltageRangeComboBox";
            this.ElectrodeVoltageRangeComboBox.Size = new System.Drawing.Size(80, 21);
            this.ElectrodeVoltageRangeComboBox.TabIndex = 31;
            this.ElectrodeVoltageRangeComboBox.SelectedIndexChanged += new System.EventHandler(this.ElectrodeVoltageRangeComboBox_SelectedIndexChanged);
            // 
            // LowCutLabel
            // 
            this.LowCutLabel.AutoSize = true;
            this.LowCutLabel.Location = new System.Drawing.Point(107, 18);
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
            this.LowCutComboBox.Location = new System.Drawing.Point(110, 34);
            this.LowCutComboBox.Name = "LowCutComboBox";
            this.LowCutComboBox.Size = new System.Drawing.Size(80, 21);
            this.LowCutComboBox.TabIndex = 25;
            this.LowCutComboBox.SelectedIndexChanged += new System.EventHandler(this.LowCutComboBox_SelectedIndexChanged);
            // 
            // StimGroupBox
            // 
            this.StimGroupBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
            this.StimGroupBox.Controls.Add(this.tableLayoutPanel1);
            this.StimGroupBox.Controls.Add(this.tabControl1);
            this.StimGroupBox.Location = new System.Drawing.Point(452, 3);
            this.StimGroupBox.Name = "StimGroupBox";
            this.StimGroupBox.Size = new System.Drawing.Size(526, 253);
            this.StimGroupBox.TabIndex = 34;
            this.StimGroupBox.TabStop = false;
            this.StimGroupBox.Text = "Stimulation";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 253F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.StimControlsPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.StimPanel, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 37);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(520, 213);
            this.tableLayoutPanel1.TabIndex = 89;
            // 
            // StimControlsPanel
            // 
            this.StimControlsPanel.Controls.Add(this.AutoIncrementCheckBox);
            this.StimControlsPanel.Controls.Add(this.MinusButton);
            this.StimControlsPanel.Controls.Add(this.PlusButton);
            this.StimControlsPanel.Controls.Add(this.OneRepDurationLabel);
            this.StimControlsPanel.Controls.Add(this.StimulatorComboBox);
            this.StimControlsPanel.Controls.Add(this.StimRepetitionsLabel);
            this.StimControlsPanel.Controls.Add(this.StimulatorEnabledCheckBox);
            this.StimControlsPanel.Controls.Add(this.StimPatternEnabledCheckBox);
            this.StimControlsPanel.Controls.Add(this.IncrementComboBox);
            this.StimControlsPanel.Controls.Add(this.StimRepetitionsComboBox);
            this.StimControlsPanel.Controls.Add(this.AmplitudeIncrementLabel1);
            this.StimControlsPanel.Controls.Add(this.TotalDurationLabel);
            this.StimControlsPanel.Controls.Add(this.ContinuousCheckBox);
            this.StimControlsPanel.Controls.Add(this.StimWaveformParamsGridView);
            this.StimControlsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StimControlsPanel.Location = new System.Drawing.Point(3, 3);
            this.StimControlsPanel.Name = "StimControlsPanel";
            this.StimControlsPanel.Size = new System.Drawing.Size(247, 207);
            this.StimControlsPanel.TabIndex = 88;
            // 
            // AutoIncrementCheckBox
            // 
            this.AutoIncrementCheckBox.AutoSize = true;
            this.AutoIncrementCheckBox.Location = new System.Drawing.Point(160, 187);
            this.AutoIncrementCheckBox.Name = "AutoIncrementCheckBox";
            this.AutoIncrementCheckBox.Size = new System.Drawing.Size(66, 17);
            this.AutoIncrementCheckBox.TabIndex = 88;
            this.AutoIncrementCheckBox.Text = "Auto Inc";
            this.AutoIncrementCheckBox.UseVisualStyleBackColor = true;
            this.AutoIncrementCheckBox.CheckedChanged += new System.EventHandler(this.AutoIncrementCheckBox_CheckedChanged);
            // 
            // MinusButton
            // 
            this.MinusButton.Location = new System.Drawing.Point(131, 184);
            this.MinusButton.Name = "MinusButton";
            this.MinusButton.Size = new System.Drawing.Size(22, 21);
            this.MinusButton.TabIndex = 87;
            this.MinusButton.Text = "-";
            this.MinusButton.UseVisualStyleBackColor = true;
            this.MinusButton.Click += new System.EventHandler(this.MinusButton_Click);
            // 
            // PlusButton
            // 
            this.PlusButton.Location = new System.Drawing.Point(103, 184);
            this.PlusButton.Name = "PlusButton";
            this.PlusButton.Size = new System.Drawing.Size(22, 21);
            this.PlusButton.TabIndex = 86;
            this.PlusButton.Text = "+";
            this.PlusButton.UseVisualStyleBackColor = true;
            this.PlusButton.Click += new System.EventHandler(this.PlusButton_Click);
            // 
            // OneRepDurationLabel
            // 
            this.OneRepDurationLabel.AutoSize = true;
            this.OneRepDurationLabel.Location = new System.Drawing.Point(94, 154);
            this.OneRepDurationLabel.Name = "OneRepDurationLabel";
            this.OneRepDurationLabel.Size = new System.Drawing.Size(114, 13);
            this.OneRepDurationLabel.TabIndex = 64;
            this.OneRepDurationLabel.Text = "One rep duration: 0 ms";
            // 
            // StimulatorComboBox
            // 
            this.StimulatorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.StimulatorComboBox.FormattingEnabled = true;
            this.StimulatorComboBox.Items.AddRange(new object[] {
            "V1",
            "F1",
            "V2",
            "F2"});
            this.StimulatorComboBox.Location = new System.Drawing.Point(5, 24);
            this.StimulatorComboBox.Name = "StimulatorComboBox";
            this.StimulatorComboBox.Size = new System.Drawing.Size(50, 21);
            this.StimulatorComboBox.TabIndex = 34;
            this.StimulatorComboBox.SelectedIndexChanged += new System.EventHandler(this.StimulatorComboBox_SelectedIndexChanged);
            // 
            // StimRepetitionsLabel
            // 
            this.StimRepetitionsLabel.AutoSize = true;
            this.StimRepetitionsLabel.Location = new System.Drawing.Point(58, 160);
            this.StimRepetitionsLabel.Name = "StimRepetitionsLabel";
            this.StimRepetitionsLabel.Size = new System.Drawing.Size(32, 13);
            this.StimRepetitionsLabel.TabIndex = 43;
            this.StimRepetitionsLabel.Text = "Reps";
            // 
            // StimulatorEnabledCheckBox
            // 
            this.StimulatorEnabledCheckBox.AutoSize = true;
            this.StimulatorEnabledCheckBox.Location = new System.Drawing.Point(61, 26);
            this.StimulatorEnabledCheckBox.Name = "StimulatorEnabledCheckBox";
            this.StimulatorEnabledCheckBox.Size = new System.Drawing.Size(114, 17);
            this.StimulatorEnabledCheckBox.TabIndex = 84;
            this.StimulatorEnabledCheckBox.Text = "Stimulator Enabled";
            this.StimulatorEnabledCheckBox.UseVisualStyleBackColor = true;
            this.StimulatorEnabledCheckBox.CheckedChanged += new System.EventHandler(this.StimulatorEnabledCheckBox_CheckedChanged);
            // 
            // StimPatternEnabledCheckBox
            // 
            this.StimPatternEnabledCheckBox.AutoSize = true;
            this.StimPatternEnabledCheckBox.Location = new System.Drawing.Point(6, 5);
            this.StimPatternEnabledCheckBox.Name = "StimPatternEnabledCheckBox";
            this.StimPatternEnabledCheckBox.Size = new System.Drawing.Size(89, 17);
            this.StimPatternEnabledCheckBox.TabIndex = 58;
            this.StimPatternEnabledCheckBox.Text = "Step enabled";
            this.StimPatternEnabledCheckBox.UseVisualStyleBackColor = true;
            this.StimPatternEnabledCheckBox.CheckedChanged += new System.EventHandler(this.StimEnabledCheckBox_CheckedChanged);
            // 
            // IncrementComboBox
            // 
            this.IncrementComboBox.FormattingEnabled = true;
            this.IncrementComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "2",
            "5",
            "10",
            "15",
            "20"});
            this.IncrementComboBox.Location = new System.Drawing.Point(3, 183);
            this.IncrementComboBox.Name = "IncrementComboBox";
            this.IncrementComboBox.Size = new System.Drawing.Size(55, 21);
            this.IncrementComboBox.TabIndex = 79;
            this.IncrementComboBox.SelectedIndexChanged += new System.EventHandler(this.IncrementComboBox_SelectedIndexChanged);
            this.IncrementComboBox.Leave += new System.EventHandler(this.IncrementComboBox_Leave);
            this.IncrementComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.IncrementComboBox_KeyDown);
            // 
            // StimRepetitionsComboBox
            // 
            this.StimRepetitionsComboBox.FormattingEnabled = true;
            this.StimRepetitionsComboBox.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10"});
            this.StimRepetitionsComboBox.Location = new System.Drawing.Point(3, 156);
            this.StimRepetitionsComboBox.Name = "StimRepetitionsComboBox";
            this.StimRepetitionsComboBox.Size = new System.Drawing.Size(55, 21);
            this.StimRepetitionsComboBox.TabIndex = 59;
            this.StimRepetitionsComboBox.SelectedIndexChanged += new System.EventHandler(this.StimRepetitionsComboBox_SelectedIndexChanged);
            this.StimRepetitionsComboBox.Leave += new System.EventHandler(this.StimRepetitionsComboBox_Leave);
            this.StimRepetitionsComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.StimRepetitionsComboBox_KeyDown);
            // 
            // AmplitudeIncrementLabel1
            // 
            this.AmplitudeIncrementLabel1.AutoSize = true;
            this.AmplitudeIncrementLabel1.Location = new System.Drawing.Point(60, 187);
            this.AmplitudeIncrementLabel1.Name = "AmplitudeIncrementLabel1";
            this.AmplitudeIncrementLabel1.Size = new System.Drawing.Size(40, 13);
            this.AmplitudeIncrementLabel1.TabIndex = 78;
            this.AmplitudeIncrementLabel1.Text = "(+/-uA)";
            // 
            // TotalDurationLabel
            // 
            this.TotalDurationLabel.AutoSize = true;
            this.TotalDurationLabel.Location = new System.Drawing.Point(97, 168);
            this.TotalDurationLabel.Name = "TotalDurationLabel";
            this.TotalDurationLabel.Size = new System.Drawing.Size(110, 13);
            this.TotalDurationLabel.TabIndex = 65;
            this.TotalDurationLabel.Text = "All reps duration: 0 ms";
            this.TotalDurationLabel.Visible = false;
            // 
            // ContinuousCheckBox
            // 
            this.ContinuousCheckBox.AutoSize = true;
            this.ContinuousCheckBox.Location = new System.Drawing.Point(3, 137);
            this.ContinuousCheckBox.Name = "ContinuousCheckBox";
            this.ContinuousCheckBox.Size = new System.Drawing.Size(157, 17);
            this.ContinuousCheckBox.TabIndex = 76;
            this.ContinuousCheckBox.Text = "Repeat pattern to trace end";
            this.ContinuousCheckBox.UseVisualStyleBackColor = true;
            this.ContinuousCheckBox.CheckedChanged += new System.EventHandler(this.ContinuousCheckBox_CheckedChanged);
            // 
            // StimWaveformParamsGridView
            // 
            this.StimWaveformParamsGridView.AllowUserToAddRows = false;
            this.StimWaveformParamsGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.StimWaveformParamsGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            this.StimWaveformParamsGridView.ColumnHeadersHeight = 20;
            this.StimWaveformParamsGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.StimWaveformParamsGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Column2,
            this.Column3});
            this.StimWaveformParamsGridView.ContextMenuStrip = this.StimGridContextMenuStrip;
            this.StimWaveformParamsGridView.Location = new System.Drawing.Point(2, 49);
            this.StimWaveformParamsGridView.MultiSelect = false;
            this.StimWaveformParamsGridView.Name = "StimWaveformParamsGridView";
            this.StimWaveformParamsGridView.RowHeadersVisible = false;
            this.StimWaveformParamsGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.StimWaveformParamsGridView.RowTemplate.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.StimWaveformParamsGridView.RowTemplate.Height = 20;
            this.StimWaveformParamsGridView.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.StimWaveformParamsGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.StimWaveformParamsGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.StimWaveformParamsGridView.Size = new System.Drawing.Size(242, 84);
            this.StimWaveformParamsGridView.TabIndex = 36;
            this.StimWaveformParamsGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.StimWaveformParamsGridView_CellMouseDown);
            this.StimWaveformParamsGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.StimWaveformParamsGridView_CellEndEdit);
            this.StimWaveformParamsGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.StimWaveformParamsGridView_CurrentCellDirtyStateChanged);
            // 
            // Column1
            // 
            this.Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Column1.HeaderText = "Type";
            this.Column1.Items.AddRange(new object[] {
            "Pulse",
            "Const",
            "Ramp"});
            this.Column1.MinimumWidth = 50;
            this.Column1.Name = "Column1";
            this.Column1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column1.Width = 60;
            // 
            // Column2
            // 
            this.Column2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Column2.FillWeight = 103.6496F;
            this.Column2.HeaderText = "Length (ms)";
            this.Column2.MinimumWidth = 60;
            this.Column2.Name = "Column2";
            this.Column2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Column2.Width = 71;
            // 
            // Column3
            // 
            this.Column3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column3.FillWeight = 96.35036F;
            this.Column3.HeaderText = "Amplitude (uA)";
            this.Column3.MinimumWidth = 80;
            this.Column3.Name = "Column3";
            this.Column3.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // StimGridContextMenuStrip
            // 
            this.StimGridContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.DeleteRowToolStripMenuItem,
            this.insertAboveSelectedRowToolStripMenuItem,
            this.toolStripMenuItem2,
            this.copyAllToolStripMenuItem,
            this.pasteToolStripMenuItem,
            this.toolStripSeparator1,
            this.clearAllToolStripMenuItem});
            this.StimGridContextMenuStrip.Name = "contextMenuStrip1";
            this.StimGridContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.StimGridContextMenuStrip.Size = new System.Drawing.Size(241, 126);
            // 
            // DeleteRowToolStripMenuItem
            // 
            this.DeleteRowToolStripMenuItem.AutoToolTip = true;
            this.DeleteRowToolStripMenuItem.Name = "DeleteRowToolStripMenuItem";
            this.DeleteRowToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.DeleteRowToolStripMenuItem.Text = "Delete Selected Row";
            this.DeleteRowToolStripMenuItem.Click += new System.EventHandler(this.DeleteRowToolStripMenuItem_Click);
            // 
            // insertAboveSelectedRowToolStripMenuItem
            // 
            this.insertAboveSelectedRowToolStripMenuItem.Name = "insertAboveSelectedRowToolStripMenuItem";
            this.insertAboveSelectedRowToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.insertAboveSelectedRowToolStripMenuItem.Text = "Insert Row Above Selected Row";
            this.insertAboveSelectedRowToolStripMenuItem.Click += new System.EventHandler(this.insertAboveSelectedRowToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(237, 6);
            // 
            // copyAllToolStripMenuItem
            // 
            this.copyAllToolStripMenuItem.Name = "copyAllToolStripMenuItem";
            this.copyAllToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.copyAllToolStripMenuItem.Text = "Copy Stimulator Waveform";
            this.copyAllToolStripMenuItem.Click += new System.EventHandler(this.copyAllToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            this.pasteToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.pasteToolStripMenuItem.Text = "Paste Stimulator Waveform";
            this.pasteToolStripMenuItem.Click += new System.EventHandler(this.pasteToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(237, 6);
            // 
            // clearAllToolStripMenuItem
            // 
            this.clearAllToolStripMenuItem.Name = "clearAllToolStripMenuItem";
            this.clearAllToolStripMenuItem.Size = new System.Drawing.Size(240, 22);
            this.clearAllToolStripMenuItem.Text = "Delete All Rows";
            this.clearAllToolStripMenuItem.Click += new System.EventHandler(this.clearAllToolStripMenuItem_Click);
            // 
            // StimPanel
            // 
            this.StimPanel.Controls.Add(this.StimChartPanel);
            this.StimPanel.Controls.Add(this.LegendPanel);
            this.StimPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StimPanel.Location = new System.Drawing.Point(256, 3);
            this.StimPanel.Name = "StimPanel";
            this.StimPanel.Size = new System.Drawing.Size(261, 207);
            this.StimPanel.TabIndex = 86;
            // 
            // StimChartPanel
            // 
            this.StimChartPanel.Controls.Add(this.StimScatterGraph);
            this.StimChartPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StimChartPanel.Location = new System.Drawing.Point(0, 24);
            this.StimChartPanel.Name = "StimChartPanel";
            this.StimChartPanel.Size = new System.Drawing.Size(261, 183);
            this.StimChartPanel.TabIndex = 88;
            // 
            // StimScatterGraph
            // 
            this.StimScatterGraph.Border = NationalInstruments.UI.Border.None;
            this.StimScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.StimScatterGraph.InteractionMode = (((((((NationalInstruments.UI.GraphInteractionModes.ZoomX | NationalInstruments.UI.GraphInteractionModes.ZoomY)
            | NationalInstruments.UI.GraphInteractionModes.ZoomAroundPoint)
            | NationalInstruments.UI.GraphInteractionModes.PanX)
            | NationalInstruments.UI.GraphInteractionModes.PanY)
            | NationalInstruments.UI.GraphInteractionModes.DragCursor)
            | NationalInstruments.UI.GraphInteractionModes.DragAnnotationCaption)
            | NationalInstruments.UI.GraphInteractionModes.EditRange);
            this.StimScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.StimScatterGraph.Name = "StimScatterGraph";
            this.StimScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot1,
            this.scatterPlot2,
            this.scatterPlot3,
            this.scatterPlot4});
            this.StimScatterGraph.Size = new System.Drawing.Size(261, 183);
            this.StimScatterGraph.TabIndex = 33;
            this.StimScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis2});
            this.StimScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis2});
            // 
            // scatterPlot1
            // 
            this.scatterPlot1.ToolTipsEnabled = true;
            this.scatterPlot1.XAxis = this.xAxis2;
            this.scatterPlot1.YAxis = this.yAxis2;
            // 
            // xAxis2
            // 
            this.xAxis2.Caption = "  ";
            this.xAxis2.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.xAxis2.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.xAxis2.MajorDivisions.GridVisible = true;
            // 
            // yAxis2
            // 
            this.yAxis2.Caption = "uA";
            this.yAxis2.CaptionVisible = false;
            this.yAxis2.EditRangeNumericFormatMode = NationalInstruments.UI.NumericFormatMode.CreateGenericMode("0.##");
            this.yAxis2.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis2.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis2.MajorDivisions.GridVisible = true;
            // 
            // scatterPlot2
            // 
            this.scatterPlot2.LineColor = System.Drawing.Color.Red;
            this.scatterPlot2.XAxis = this.xAxis2;
            this.scatterPlot2.YAxis = this.yAxis2;
            // 
            // scatterPlot3
            // 
            this.scatterPlot3.LineColor = System.Drawing.Color.RoyalBlue;
            this.scatterPlot3.XAxis = this.xAxis2;
            this.scatterPlot3.YAxis = this.yAxis2;
            // 
            // scatterPlot4
            // 
            this.scatterPlot4.LineColor = System.Drawing.Color.Yellow;
            this.scatterPlot4.XAxis = this.xAxis2;
            this.scatterPlot4.YAxis = this.yAxis2;
            // 
            // LegendPanel
            // 
            this.LegendPanel.Controls.Add(this.labelV1);
            this.LegendPanel.Controls.Add(this.panel1);
            this.LegendPanel.Controls.Add(this.Legendlabel);
            this.LegendPanel.Controls.Add(this.panel2);
            this.LegendPanel.Controls.Add(this.panel3);
            this.LegendPanel.Controls.Add(this.labelF2);
            this.LegendPanel.Controls.Add(this.panel4);
            this.LegendPanel.Controls.Add(this.labelV2);
            this.LegendPanel.Controls.Add(this.labelF1);
            this.LegendPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.LegendPanel.Location = new System.Drawing.Point(0, 0);
            this.LegendPanel.Name = "LegendPanel";
            this.LegendPanel.Size = new System.Drawing.Size(261, 24);
            this.LegendPanel.TabIndex = 87;
            // 
            // labelV1
            // 
            this.labelV1.AutoSize = true;
            this.labelV1.Location = new System.Drawing.Point(77, 5);
            this.labelV1.Name = "labelV1";
            this.labelV1.Size = new System.Drawing.Size(29, 13);
            this.labelV1.TabIndex = 80;
            this.labelV1.Text = "V1   ";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Lime;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Location = new System.Drawing.Point(60, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(12, 12);
            this.panel1.TabIndex = 69;
            // 
            // Legendlabel
            // 
            this.Legendlabel.AutoSize = true;
            this.Legendlabel.Location = new System.Drawing.Point(3, 4);
            this.Legendlabel.Name = "Legendlabel";
            this.Legendlabel.Size = new System.Drawing.Size(49, 13);
            this.Legendlabel.TabIndex = 85;
            this.Legendlabel.Text = "Legend: ";
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Red;
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Location = new System.Drawing.Point(112, 5);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(12, 12);
            this.panel2.TabIndex = 73;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.RoyalBlue;
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Location = new System.Drawing.Point(166, 6);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(12, 12);
            this.panel3.TabIndex = 74;
            // 
            // labelF2
            // 
            this.labelF2.AutoSize = true;
            this.labelF2.Location = new System.Drawing.Point(234, 6);
            this.labelF2.Name = "labelF2";
            this.labelF2.Size = new System.Drawing.Size(31, 13);
            this.labelF2.TabIndex = 83;
            this.labelF2.Text = "F2    ";
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.Color.Yellow;
            this.panel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel4.Location = new System.Drawing.Point(217, 6);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(12, 12);
            this.panel4.TabIndex = 75;
            // 
            // labelV2
            // 
            this.labelV2.AutoSize = true;
            this.labelV2.Location = new System.Drawing.Point(182, 5);
            this.labelV2.Name = "labelV2";
            this.labelV2.Size = new System.Drawing.Size(32, 13);
            this.labelV2.TabIndex = 82;
            this.labelV2.Text = "V2    ";
            // 
            // labelF1
            // 
            this.labelF1.AutoSize = true;
            this.labelF1.Location = new System.Drawing.Point(128, 5);
            this.labelF1.Name = "labelF1";
            this.labelF1.Size = new System.Drawing.Size(31, 13);
            this.labelF1.TabIndex = 81;
            this.labelF1.Text = "F1    ";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage8);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPage5);
            this.tabControl1.Controls.Add(this.tabPage6);
            this.tabControl1.Controls.Add(this.tabPage7);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabControl1.Location = new System.Drawing.Point(3, 16);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(520, 21);
            this.tabControl1.TabIndex = 64;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(512, 0);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Step 1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(512, 0);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Step 2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(512, 0);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Step 3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // tabPage8
            // 
            this.tabPage8.BackColor = System.Drawing.Color.Transparent;
            this.tabPage8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.tabPage8.ForeColor = System.Drawing.SystemColors.ControlText;
            this.tabPage8.Location = new System.Drawing.Point(4, 22);
            this.tabPage8.Name = "tabPage8";
            this.tabPage8.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage8.Size = new System.Drawing.Size(512, 0);
            this.tabPage8.TabIndex = 7;
            this.tabPage8.Text = "Step 4";
            this.tabPage8.UseVisualStyleBackColor = true;
            // 
            // tabPage4
            // 
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(512, 0);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Step 5";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // tabPage5
            // 
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(512, 0);
            this.tabPage5.TabIndex = 4;
            this.tabPage5.Text = "Step 6";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // tabPage6
            // 
            this.tabPage6.Location = new System.Drawing.Point(4, 22);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage6.Size = new System.Drawing.Size(512, 0);
            this.tabPage6.TabIndex = 5;
            this.tabPage6.Text = "Step 7";
            this.tabPage6.UseVisualStyleBackColor = true;
            // 
            // tabPage7
            // 
            this.tabPage7.Location = new System.Drawing.Point(4, 22);
            this.tabPage7.Name = "tabPage7";
            this.tabPage7.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage7.Size = new System.Drawing.Size(512, 0);
            this.tabPage7.TabIndex = 6;
            this.tabPage7.Text = "Step 8";
            this.tabPage7.UseVisualStyleBackColor = true;
            // 
            // FilenameTextBox
            // 
            this.FilenameTextBox.Location = new System.Drawing.Point(10, 33);
            this.FilenameTextBox.Name = "FilenameTextBox";
            this.FilenameTextBox.Size = new System.Drawing.Size(201, 20);
            this.FilenameTextBox.TabIndex = 35;
            this.FilenameTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FilenameTextBox_KeyDown);
            this.FilenameTextBox.Leave += new System.EventHandler(this.FilenameTextBox_Leave);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.StorageEnabledCheckBox);
            this.groupBox1.Controls.Add(this.label13);
            this.groupBox1.Controls.Add(this.FilenameTextBox);
            this.groupBox1.Location = new System.Drawing.Point(229, 179);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(217, 76);
            this.groupBox1.TabIndex = 37;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Save raw data";
            // 
            // StorageEnabledCheckBox
            // 
            this.StorageEnabledCheckBox.AutoSize = true;
            this.StorageEnabledCheckBox.Location = new System.Drawing.Point(12, 56);
            this.StorageEnabledCheckBox.Name = "StorageEnabledCheckBox";
            this.StorageEnabledCheckBox.Size = new System.Drawing.Size(97, 17);
            this.StorageEnabledCheckBox.TabIndex = 85;
            this.StorageEnabledCheckBox.Text = "Enable storage";
            this.StorageEnabledCheckBox.UseVisualStyleBackColor = true;
            this.StorageEnabledCheckBox.CheckedChanged += new System.EventHandler(this.StorageEnabledCheckBox_CheckedChanged);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(7, 16);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(88, 13);
            this.label13.TabIndex = 36;
            this.label13.Text = "Filename modifier";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.AcqTraceNumberLabel);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.AcqTraceDurationLabel);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Location = new System.Drawing.Point(6, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(217, 65);
            this.groupBox2.TabIndex = 38;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Acquired";
            // 
            // OutTraceNumberLabel
            // 
            this.OutTraceNumberLabel.AutoSize = true;
            this.OutTraceNumberLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.OutTraceNumberLabel.Location = new System.Drawing.Point(15, 36);
            this.OutTraceNumberLabel.Margin = new System.Windows.Forms.Padding(0);
            this.OutTraceNumberLabel.Name = "OutTraceNumberLabel";
            this.OutTraceNumberLabel.Size = new System.Drawing.Size(19, 20);
            this.OutTraceNumberLabel.TabIndex = 48;
            this.OutTraceNumberLabel.Text = "1";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(15, 21);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(45, 13);
            this.label15.TabIndex = 47;
            this.label15.Text = "Trace #";
            // 
            // OutTraceDurationLabel
            // 
            this.OutTraceDurationLabel.AutoSize = true;
            this.OutTraceDurationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.OutTraceDurationLabel.Location = new System.Drawing.Point(78, 36);
            this.OutTraceDurationLabel.Margin = new System.Windows.Forms.Padding(0);
            this.OutTraceDurationLabel.Name = "OutTraceDurationLabel";
            this.OutTraceDurationLabel.Size = new System.Drawing.Size(69, 20);
            this.OutTraceDurationLabel.TabIndex = 45;
            this.OutTraceDurationLabel.Text = "0:00:00";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(77, 21);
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
            this.groupBox3.Location = new System.Drawing.Point(229, 3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(217, 65);
            this.groupBox3.TabIndex = 49;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Analyzed";
            // 
            // AcquireMed64DataGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(983, 288);
            this.Name = "AcquireMed64DataGui";
            this.Size = new System.Drawing.Size(981, 288);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            this.SessionDurationGroupBox.ResumeLayout(false);
            this.SessionDurationGroupBox.PerformLayout();
            this.GeneralGroupBox.ResumeLayout(false);
            this.GeneralGroupBox.PerformLayout();
            this.StimGroupBox.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.StimControlsPanel.ResumeLayout(false);
            this.StimControlsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.StimWaveformParamsGridView)).EndInit();
            this.StimGridContextMenuStrip.ResumeLayout(false);
            this.StimPanel.ResumeLayout(false);
            this.StimChartPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.StimScatterGraph)).EndInit();
            this.LegendPanel.ResumeLayout(false);
            this.LegendPanel.PerformLayout();
            this.tabControl1.ResumeLayout(false);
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
        /// Holds the trace count, trace duration and trace interval boxes under the Timing caption.
        /// </summary>
        private System.Windows.Forms.GroupBox SessionDurationGroupBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        /// <summary>
        /// Hours, minutes and seconds together give the trace duration, and each box is checked by
        /// its own handler.
        /// </summary>
        private System.Windows.Forms.ComboBox DurationSecondsComboBox;
        private System.Windows.Forms.ComboBox DurationMinutesComboBox;
        private System.Windows.Forms.ComboBox DurationHoursComboBox;
        private System.Windows.Forms.GroupBox GeneralGroupBox;
        private System.Windows.Forms.Label LowCutLabel;
        private System.Windows.Forms.ComboBox LowCutComboBox;
        private System.Windows.Forms.GroupBox StimGroupBox;
        private System.Windows.Forms.ComboBox StimulatorComboBox;
        /// <summary>
        /// Three columns: type, length in ms and amplitude in uA. CellEndEdit and the plus and
        /// minus buttons read them by index 0, 1 and 2.
        /// </summary>
        private System.Windows.Forms.DataGridView StimWaveformParamsGridView;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.ComboBox ElectrodeVoltageRangeComboBox;
        private System.Windows.Forms.TextBox ActiveChannelsTextBox;
        private System.Windows.Forms.Label StimRepetitionsLabel;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label24;
        /// <summary>
        /// The three interval boxes are enabled together and only when more than one trace is set.
        /// </summary>
        private System.Windows.Forms.ComboBox IntervalEveryHoursComboBox;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox IntervalEverySecondsComboBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox IntervalEveryMinutesComboBox;
        private System.Windows.Forms.TextBox FilenameTextBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox NumTracesComboBox;
        /// <summary>
        /// Holds the delete, insert, copy, paste and clear actions, all working on
        /// stimGridRightClickRow or the selected stimulator.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip StimGridContextMenuStrip;
        /// <summary>
        /// Container passed to the context menu and tooltip constructors.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripMenuItem DeleteRowToolStripMenuItem;
        private System.Windows.Forms.Label AcqTraceDurationLabel;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label10;
        /// <summary>
        /// Acquired-side progress labels, refreshed by UpdateAcqPositionDisplay.
        /// </summary>
        private System.Windows.Forms.Label AcqTraceNumberLabel;
        private System.Windows.Forms.GroupBox groupBox3;
        /// <summary>
        /// Analyzed-side progress labels, refreshed by UpdateOutPositionDisplay.
        /// </summary>
        private System.Windows.Forms.Label OutTraceNumberLabel;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label OutTraceDurationLabel;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.CheckBox StimPatternEnabledCheckBox;
        private System.Windows.Forms.ComboBox StimRepetitionsComboBox;
        private System.Windows.Forms.Button ActiveChannelsBrowseButton;
        private System.Windows.Forms.Label OneRepDurationLabel;
        private System.Windows.Forms.Label TotalDurationLabel;
        /// <summary>
        /// Eight tabs, one per stimulation step. SelectedIndex is used directly as the step number.
        /// </summary>
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.TabPage tabPage6;
        private System.Windows.Forms.TabPage tabPage7;
        /// <summary>
        /// Added fourth, so it is the tab at index 3, captioned Step 4.
        /// </summary>
        private System.Windows.Forms.TabPage tabPage8;
        /// <summary>
        /// Legend swatches. panel2, panel3 and panel4 use the same colors as scatterPlot2,
        /// scatterPlot3 and scatterPlot4.
        /// </summary>
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.CheckBox ContinuousCheckBox;
        /// <summary>
        /// Amplitude step in uA used by the plus and minus buttons, and stored per stimulator.
        /// </summary>
        private System.Windows.Forms.ComboBox IncrementComboBox;
        private System.Windows.Forms.Label AmplitudeIncrementLabel1;
        private System.Windows.Forms.Label labelF2;
        private System.Windows.Forms.Label labelV2;
        private System.Windows.Forms.Label labelF1;
        /// <summary>
        /// Shows and sets the enabled flag of the step's selected stimulator only.
        /// </summary>
        private System.Windows.Forms.CheckBox StimulatorEnabledCheckBox;
        private System.Windows.Forms.Label Legendlabel;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.CheckBox StorageEnabledCheckBox;
        private System.Windows.Forms.ToolTip AcquireToolTip;
        private System.Windows.Forms.ToolStripMenuItem clearAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem copyAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem insertAboveSelectedRowToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Panel StimPanel;
        /// <summary>
        /// Plots[i] shows stimulator i of the selected step, and all four plots share one x axis
        /// and one y axis.
        /// </summary>
        private NationalInstruments.UI.WindowsForms.ScatterGraph StimScatterGraph;
        private NationalInstruments.UI.ScatterPlot scatterPlot1;
        private NationalInstruments.UI.XAxis xAxis2;
        private NationalInstruments.UI.YAxis yAxis2;
        private NationalInstruments.UI.ScatterPlot scatterPlot2;
        private NationalInstruments.UI.ScatterPlot scatterPlot3;
        private NationalInstruments.UI.ScatterPlot scatterPlot4;
        private System.Windows.Forms.Label labelV1;
        private System.Windows.Forms.Panel StimControlsPanel;
        private System.Windows.Forms.Panel LegendPanel;
        private System.Windows.Forms.Panel StimChartPanel;
        private System.Windows.Forms.Button MinusButton;
        private System.Windows.Forms.Button PlusButton;
        private System.Windows.Forms.CheckBox AutoIncrementCheckBox;
        /// <summary>
        /// Its item strings Pulse, Const and Ramp are the exact strings CellEndEdit and the plus
        /// and minus buttons compare against.
        /// </summary>
        private System.Windows.Forms.DataGridViewComboBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column3;
        /// <summary>
        /// Splits the stimulation area into a fixed 253-pixel control column and a graph column
        /// that takes the remaining width.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

    }
}
