/*
 * Binds the acquisition and stimulation settings of an AcquireMed64R2DataNode to the panel's
 * controls, and every read and write of logic.settings is done under lock (logic.ssLock).
 * SetSettings_OnGuiThread pushes stored values into the controls. In the other direction, each
 * editor validates its text, reverts invalid input, writes only changed values and calls
 * FireSettingsChanged; typed text is committed on Enter, on focus loss or by
 * FlushModifications_OnGuiThread. The stimulation section edits one step (the selected tab) and
 * one stimulator of that step at a time, and the grid, chart and duration labels are rebuilt from
 * that stimulator, with the grid kept ending in a blank row for entering a new segment. Stop
 * events from the node are marshalled to the GUI thread to show or close an abort dialog, and the
 * progress labels turn remaining point counts into time.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using ZenbeLor.Tools.String;
using ZenbeLor.Mobius.Logic;

using NationalInstruments.UI.WindowsForms;
using NationalInstruments.UI;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Mobius.Nodes.Gui;

namespace ZenbeLor.Mobius.AcquireMed64R2Data
{
    public partial class AcquireMed64R2DataGui : BaseNodeGui, INodeUi
    {
        /// <summary>
        /// Set only by the constructor that takes a BaseNodeLogic; the handlers reach
        /// logic.settings through it under lock (logic.ssLock), the same lock the progress display
        /// takes for the remaining-point counters.
        /// </summary>
        private AcquireMed64R2DataNode logic;
        /// <summary>
        /// Holds the abort dialog while it is open and is null otherwise; both AbortMessageBox and
        /// CloseAbortMessageBox test it for null before using it.
        /// </summary>
        protected AbortWarningDialog abortWarningDialog;

        #region Con/Destructor

        /// <summary>
        /// Leaves logic null and builds no controls, so only the constructor taking a BaseNodeLogic
        /// yields a working panel.
        /// </summary>
        public AcquireMed64R2DataGui() : base() { }

        public AcquireMed64R2DataGui(BaseNodeLogic nodeLogic) : base(nodeLogic)
        {
            // The cast throws InvalidCastException for any other node type, so this panel only
            // pairs with AcquireMed64R2DataNode.
            logic = (AcquireMed64R2DataNode)nodeLogic;

            InitializeComponent();
            // Seeds the grid with the blank entry row that the editing code expects as its last
            // row; UpdateDataGrid later rebuilds the grid with the same trailing blank row.
            StimWaveformParamsGridView.Rows.Add();

            // Both handlers check InvokeRequired, so these events may be raised off the GUI
            // thread.
            logic.StopRequested += new EventHandler(logic_StopRequested);
            logic.StopExecuted += new EventHandler(logic_StopExecuted);

            // The chart background is taken from the protocol settings once, at construction.
            StimScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
        }

        /// <summary>
        /// Builds the controls only and leaves logic null; AcquireMed64R3DataGui shares this layout
        /// and overrides the handlers that use the node.
        /// </summary>
        protected AcquireMed64R2DataGui(BaseNodeLogic nodeLogic, bool layoutOnly) : base(nodeLogic)
        {
            InitializeComponent();
        }

        #endregion

        #region Storage Destination

        #endregion

        #region Abort 

        /// <summary>
        /// Shows the abort warning dialog on the GUI thread when a stop is requested.
        /// </summary>
        protected void logic_StopRequested(object sender, EventArgs e)
        {
            // BeginInvoke queues the call and returns at once, so the raising thread does not wait
            // while the modal dialog is open.
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)AbortMessageBox);
            }
            else
            {
                AbortMessageBox();
            }
        }

        /// <summary>
        /// Closes the abort dialog once the stop has been carried out, marshalled to the GUI thread
        /// the same way as logic_StopRequested.
        /// </summary>
        protected void logic_StopExecuted(object sender, EventArgs e)
        {
            if(InvokeRequired)
            {
                BeginInvoke((MethodInvoker)CloseAbortMessageBox);
            }
            else
            {
                CloseAbortMessageBox();
            }
        }

        protected virtual void AbortMessageBox()
        {
                // ShowDialog blocks here inside a nested message loop; a StopExecuted posted
                // meanwhile runs CloseAbortMessageBox within that loop, which closes the dialog
                // and sets the field to null.
                abortWarningDialog = new AbortWarningDialog();
                abortWarningDialog.ShowDialog();
                // The null test covers that case: if the stop finished while the dialog was open,
                // the field is null and no abort is requested. Only an explicit Abort result calls
                // RequestAbort.
                if ((abortWarningDialog != null) && (abortWarningDialog.DialogResult == DialogResult.Abort))
                {
                    logic.RequestAbort();
                }
                CloseAbortMessageBox();
        }

        private void CloseAbortMessageBox()
        {
            // Has no effect when no dialog is showing, so a StopExecuted without a preceding
            // StopRequested changes nothing.
            if (abortWarningDialog != null)
            {
                // Close ends the ShowDialog loop in AbortMessageBox; clearing the field afterwards
                // is what lets that method see the dialog was closed from here.
                abortWarningDialog.Close();
                abortWarningDialog.Dispose();
                abortWarningDialog = null;
            }
        }
        #endregion

        #region Display

        /// <summary>
        /// Number of stimulators handled per step, matching the two entries F1 and F2 of
        /// StimulatorComboBox and the index range StimulatorComboBox_SelectedIndexChanged and
        /// PlotStimDisplay accept.
        /// </summary>
        const int nStimulators = 2;
        /// <summary>
        /// Grid row under the last right-click on a data cell; the delete and insert menu actions
        /// act on this row. It starts at 0 and keeps its value when a click lands on a header.
        /// </summary>
        protected int stimGridRightClickRow = 0;

        /// <summary>
        /// Refreshes only the progress labels; the two helpers read counters and write no settings.
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {

            UpdateAcqPositionDisplay();
            UpdateOutPositionDisplay();
        }

        protected virtual void UpdateAcqPositionDisplay()
        {
            TimeSpan acqTime;
            double samp_freq;

            // AcqNumTrace is shown one-based, so a counter of 0 displays as trace 1.
            AcqTraceNumberLabel.Text = ( logic.AcqNumTrace + 1).ToString();

            lock (logic.ssLock)
            {
                // Remaining time is points times the sample period: at 20000 samples per second
                // each point is 1000 / 20000 = 0.05 ms, so 40000 remaining points give 2000 ms.
                samp_freq = 20000;
                acqTime = TimeSpan.FromMilliseconds((1000 / samp_freq) * logic.AcqNumRemainingPoints);
            }

            // Hours come from TotalHours so they keep counting past 24, while minutes and seconds
            // are the TimeSpan components; 3725 s shows as 1:02:05.
            AcqTraceDurationLabel.Text = string.Format("{0}:{1:00}:{2:00}", (int)acqTime.TotalHours, acqTime.Minutes, acqTime.Seconds);
        }
        
        protected virtual void UpdateOutPositionDisplay()
        {
            TimeSpan intervalTime;
            double samp_freq;

            // Same one-based numbering and 0.05 ms per point as the acquired display, applied to
            // OutNumTrace and OutNumRemainingPoints.
            OutTraceNumberLabel.Text = (logic.OutNumTrace + 1).ToString();

            lock (logic.ssLock)
            {
                samp_freq = 20000;
                intervalTime = TimeSpan.FromMilliseconds(((1000 / samp_freq) * logic.OutNumRemainingPoints));
            }
            OutTraceDurationLabel.Text = string.Format("{0}:{1:00}:{2:00}", (int)intervalTime.TotalHours, intervalTime.Minutes, intervalTime.Seconds);
        }

        /// <summary>
        /// Reflects the selected step's Enabled flag onto the step's editing controls: all of them
        /// are greyed when the step is off, and Reps and Increment also stay off in continuous
        /// mode, where ContinuousCheckBox_CheckedChanged pins repetitions to one.
        /// </summary>
        protected virtual void UpdateStimControlsEnabledState()
        {
            bool enable;
            lock (logic.ssLock)
            {
                // Only the step's flag is read here; whether the individual stimulator is enabled
                // affects the chart, not these controls.
                enable = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;
            }

            StimulatorComboBox.Enabled = enable;
            StimRepetitionsComboBox.Enabled = (enable && !ContinuousCheckBox.Checked);
            StimChannelComboBox.Enabled = enable;
            IncrementComboBox.Enabled = (enable && !ContinuousCheckBox.Checked);
            StimWaveformParamsGridView.Enabled = enable;
            ContinuousCheckBox.Enabled = enable;
            // The grid background switches to the control colour so a disabled grid looks greyed,
            // matching DisableControls_OnGuiThread.
            StimWaveformParamsGridView.BackgroundColor = enable ? SystemColors.Window : SystemColors.Control;
        }
        #endregion

        #region Enable/Disable

        /// <summary>
        /// Re-enables editing. Interval and stimulation controls are not simply switched on: they
        /// go through UpdateIntervalSettingsEnabledState and UpdateStimControlsEnabledState, so a
        /// single-trace setup or a disabled step keeps its controls greyed.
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
        /// Locks every editable control regardless of settings; the enable path recomputes the
        /// conditional ones, so the two methods do not mirror each other control for control.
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
            StimWaveformParamsGridView.BackgroundColor = SystemColors.Control;
            ContinuousCheckBox.Enabled = false;
            AutoIncrementCheckBox.Enabled = false;
            LoopCheckBox.Enabled = false;
            PreCheckBox.Enabled = false;
        }
        #endregion

        /// <summary>
        /// Position of the selected tab in tabControl1 (0..7), used as the step index; every
        /// stimulation read and write goes through GetStimStep_ref(selectedStimStep).
        /// </summary>
        int selectedStimStep = 0;
        protected override void SetSettings_OnGuiThread()
        {
            // Setting Text, Checked or SelectedIndex inside this block raises the controls' change
            // handlers, which take ssLock again; a C# lock is reentrant on the same thread, so
            // this does not deadlock, and the value-comparing handlers find nothing changed.
            lock (logic.ssLock)
            {
                // Only the file-name part of FilenameModifier is displayed, while
                // FilenameTextBox_Leave stores whatever text the box holds.
                FilenameTextBox.Text = Path.GetFileName(logic.settings.FilenameModifier);
                StorageEnabledCheckBox.Checked = logic.settings.EnableStorageAcquireNode;

                LowCutComboBox.Text = logic.settings.LowCutFilter_Hz.ToString();

                HighCutComboBox.Text = logic.settings.HighCutFilter_Hz.ToString();

                // Active channels round-trip through StringDefinedBoolArray text, the same form
                // ActiveChannelsTextBox_Leave compares against to detect edits.
                ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);

                DurationHoursComboBox.Text = logic.settings.DurationHours.ToString();
                DurationMinutesComboBox.Text = logic.settings.DurationMinutes.ToString();
                DurationSecondsComboBox.Text = logic.settings.DurationSeconds.ToString();
                NumTracesComboBox.Text = logic.settings.NumTraces.ToString();
                IntervalEveryHoursComboBox.Text = logic.settings.IntervalEveryHours.ToString();
                IntervalEveryMinutesComboBox.Text = logic.settings.IntervalEveryMinutes.ToString();
                IntervalEverySecondsComboBox.Text = logic.settings.IntervalEverySeconds.ToString();

                // Step-level values such as Enabled and ContinuousOutput come from the step; the
                // rest come from the stimulator the step has selected.
                StimPatternEnabledCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;
                int stimulatorIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                // The stimulator list has only two entries, so a stored index above 1 is shown as
                // index 0; the assignment raises StimulatorComboBox_SelectedIndexChanged, which
                // writes the shown index back to the step.
                StimulatorComboBox.SelectedIndex = (stimulatorIndex > 1) ? 0 : stimulatorIndex;
                StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                // Target channels are stored zero-based and shown one-based: stored 4 appears as
                // "5".
                StimChannelComboBox.Text = ( logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel + 1 ).ToString();
                IncrementComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA.ToString();
                AutoIncrementCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AutoIncrementOn;
                ContinuousCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput;
                // Loop is reset to unchecked here rather than read from LoopBack; if that changes
                // the box, LoopCheckBox_CheckedChanged stores false into LoopBack.
                LoopCheckBox.Checked = false;
                PreCheckBox.Checked = logic.settings.PreAmpGain;

                // Fills GainComboBox with the range list matching PreAmpGain before the loop below
                // picks an entry from it.
                UpdateInputRangeValues();

                // found_gain_setting stays true only when no entry of Gains equals the stored
                // Gain, and then the first range is selected. The index into Gains is also used as
                // the index into the displayed range list, so both lists must stay in the same
                // order.
                bool found_gain_setting = true;
                for (int i = 0; i < Magic.AmadeusAmp.Gains.Length; i++)
                {
                    if (logic.settings.Gain == Magic.AmadeusAmp.Gains[i])
                    {
                        GainComboBox.SelectedIndex = i;
                        found_gain_setting = false;
                        break;
                    }
                }
                if (found_gain_setting)
                    GainComboBox.SelectedIndex = 0;
            }

            // The refresh helpers run after the lock block; UpdateEnabledStimsOnContinuousMode
            // comes last and may disable extra stimulators and redraw when the step is in
            // continuous mode.
            UpdateDataGrid();
            UpdateStimDisplay();
            UpdateDurationLabels();
            UpdateIntervalSettingsEnabledState();
            UpdateStimControlsEnabledState();
            UpdateStimTabsText();
            UpdateEnabledStimsOnContinuousMode();
        }

        /// <summary>
        /// Rebuilds the grid from the selected stimulator's segments, one row per segment plus a
        /// trailing blank row for entering a new one. The grid is cleared first, so any uncommitted
        /// cell text is lost.
        /// </summary>
        private void UpdateDataGrid()
        {
            WaveParams wave;
            lock (logic.ssLock)
            {
                wave = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
            }
            StimWaveformParamsGridView.Rows.Clear();

            int c = wave.NumSegments;
            // Adds NumSegments + 1 rows at once; with 3 segments the grid gets 4 rows and the row
            // at index 3 stays blank.
            StimWaveformParamsGridView.Rows.Add(c + 1);
            for (int i = 0; i < c; i++)
            {
                WaveSegment seg = wave.GetSegment_cpy(i);
                // Type is written as the enum name, which has to match the Column1 items Pulse,
                // Const and Ramp for the combo cell to show it; numbers use two decimals, the same
                // format CellEndEdit writes back.
                StimWaveformParamsGridView.Rows[i].Cells[0].Value = seg.Type.ToString();
                StimWaveformParamsGridView.Rows[i].Cells[1].Value = string.Format("{0:0.00}", seg.Duration_ms);
                StimWaveformParamsGridView.Rows[i].Cells[2].Value = string.Format("{0:0.00}", seg.Amplitude_uA);
            }
        }

        /// <summary>
        /// Shows single-rep and all-reps durations for the selected stimulator, then warns with a
        /// message box when the waveform outlasts the trace or has more than 64 output segments. It
        /// runs after every waveform, repetition or stimulator change, so the warnings reappear on
        /// each such edit while the condition holds.
        /// </summary>
        private void UpdateDurationLabels()
        {
            WaveParams wave;
            bool continuous;

            lock (logic.ssLock)
            {
                wave = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
                continuous = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput;
            }

            // The all-reps figure is taken from the wave exactly as stored, with its repetitions
            // and lead-in.
            double allRepsDurationMs = Math.Round(wave.Duration_ms, 2);

            // Forcing one repetition and no lead-in on the wave object turns Duration_ms into the
            // length of a single pass, which becomes the first label figure.
            wave.Repetitions = 1;
            wave.LeadIn_ms = 0;
            double oneRepDurationMs = Math.Round(wave.Duration_ms, 2);
            // Both figures are passed as strings already formatted with two decimals, so the #.##
            // specifiers have no effect on them; continuous mode shows -- in place of the all-reps
            // figure.
            OneRepDurationLabel.Text = string.Format(" Single rep = {0:#.##} ms \n All reps = {1:#.##} ms", string.Format("{0:0.00}", oneRepDurationMs),
                continuous ? "--" : string.Format("{0:0.00}", allRepsDurationMs));

            // Compares the full stimulus against the trace length; for example, a 600 ms stimulus
            // with a 500 ms trace duration shows the warning.
            double stimDur = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy.Duration_ms;

            if ( stimDur > logic.settings.DurationTotalMilliseconds )
            {
                MessageBox.Show("Warning: Your stimulation waveform duration is > the trace duration! You are not allowed to stimulate longer than you acquire. \nYou must increase the Trace Duration setting so that it is >= to your total stimulation waveform duration (all reps), or reduce the duration of the stimulation waveform. \nIf you do not, the tail of your stimulation waveform will be cut off so the stimulation waveform is as long as the trace duration.");
            }

            // The 64 limit applies to the NumTecellaSegments count of the wave, not to the number
            // of grid rows.
            int segments = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy.NumTecellaSegments;
            if (segments > 64)
            {
                MessageBox.Show("Warning: Your stimulation waveform is too long - there are more than 64 segements where each pulse adds two segments and each const adds one. The extra segments you are adding will not be output.");
            }
        }

        /// <summary>
        /// Draws one stimulator's waveform for the selected step and reports its extent through the
        /// out values, which stay 0 when there is no data. The extent is computed even when the
        /// plot is cleared, so a hidden stimulator still widens the shared axes.
        /// </summary>
        private void PlotStimDisplay(int stimulatorIndex, bool stimEnabled,
            out double xMax, out double yMin, out double yMax)
        {
            // default values
            xMax = 0;
            yMin = 0;
            yMax = 0;

            // Out-of-range indices leave the plot untouched and return zeros.
            if (stimulatorIndex < 0 || stimulatorIndex >= nStimulators) return;

            double[] x_vals, y_vals;
            logic.settings.stimulation.GetStimXYVals(out x_vals, out y_vals, this.selectedStimStep, stimulatorIndex);
            // An empty waveform clears this plot and contributes nothing to the axis range.
            if (x_vals == null || y_vals == null || x_vals.Length < 1)
            {
                StimScatterGraph.Plots[stimulatorIndex].ClearData();
            }
            else
            {
                // One point is appended so the last level gets a horizontal run of its own; the
                // new x repeats the last interval, so x = {0, 1, 3} gains 5 and the last y is
                // repeated.
                Array.Resize(ref x_vals, x_vals.Length + 1);
                Array.Resize(ref y_vals, y_vals.Length + 1);
                int lastIndex = x_vals.Length - 1;
                x_vals[lastIndex] = 2 * x_vals[lastIndex - 1] - x_vals[lastIndex - 2];
                y_vals[lastIndex] = y_vals[lastIndex - 1];

                // With LineStep.XYStep each y value is held until the next x, which draws segments
                // as flat levels.
                if (stimEnabled)
                {
                    this.StimScatterGraph.Plots[stimulatorIndex].LineStep = NationalInstruments.UI.LineStep.XYStep;
                    this.StimScatterGraph.Plots[stimulatorIndex].PlotXY(x_vals, y_vals);
                }
                else
                {
                    // clear plot
                    StimScatterGraph.Plots[stimulatorIndex].ClearData();
                }

                // calculate min and max values
                int count = x_vals.Length;
                // Extents start from 0, so the axes always include zero; a waveform from -20 to 50
                // uA yields yMin -20 and yMax 50.
                for (int i = 0; i < count; i++)
                {
                    if (x_vals[i] > xMax) xMax = x_vals[i];
                    if (y_vals[i] < yMin) yMin = y_vals[i];
                    else if (y_vals[i] > yMax) yMax = y_vals[i];
                }
            }
        }

        /// <summary>
        /// Redraws both stimulator plots for the selected step and fits shared axes. Only the
        /// stimulator selected in StimulatorComboBox is drawn, and only when both the step and that
        /// stimulator are enabled; the other plot is cleared, but its data still counts toward the
        /// axis range.
        /// </summary>
        private void UpdateStimDisplay()
        {
            double xAxisMax = 0;
            double yAxisMin = 0;
            double yAxisMax = 0;
            bool stimulatorEnabled;
            int currentStimulatorIndex;
            bool[] stimulatorsEnabled = new bool[nStimulators];

            lock (logic.ssLock)
            {
                stimulatorEnabled = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;
                currentStimulatorIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                for (int i = 0; i < nStimulators; i++)
                {
                    // stimulatorsEnabled stays false for every index but the selected one, which
                    // is why switching stimulators changes what is drawn.
                    if (i == currentStimulatorIndex &&
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[i].Enabled)
                    {
                        stimulatorsEnabled[i] = true;
                    }
                }
            }

            for (int stimulatorIndex = 0; stimulatorIndex < nStimulators; stimulatorIndex++)
            {
                double stimXMax;
                double stimYMin;
                double stimYMax;

                PlotStimDisplay(stimulatorIndex, stimulatorEnabled && stimulatorsEnabled[stimulatorIndex],
                    out stimXMax, out stimYMin, out stimYMax);
                xAxisMax = Math.Max(xAxisMax, stimXMax);
                yAxisMin = Math.Min(yAxisMin, stimYMin);
                yAxisMax = Math.Max(yAxisMax, stimYMax);
            }

            double xMax = xAxisMax;
            // With no data xMax stays 0 and the x axis falls back to 0..1.
            if (0.0 < xMax)
                NationalIntrumentsAids.SafeSetXRange(StimScatterGraph, 0.0, xMax);
            else
                NationalIntrumentsAids.SafeSetXRange(StimScatterGraph, 0.0, 1.0);

            // Adds 10% of the span above and below: data from -50 to 100 uA (span 150) gives an
            // axis of -65 to 115. A flat zero waveform has span 0, so yMin equals yMax and the
            // axis uses -1..1.
            double yRange = yAxisMax - yAxisMin;
            double yMin = yAxisMin - 0.10 * yRange;
            double yMax = yAxisMax + 0.10 * yRange;
            if (yMin < yMax)
            {
                NationalIntrumentsAids.SafeSetYRange(StimScatterGraph, yMin, yMax);
            }
            else
            {
                NationalIntrumentsAids.SafeSetYRange(StimScatterGraph, -1.0, 1.0);
            }

        }
        
        /// <summary>
        /// Pushes any text typed but not yet committed into settings by calling each commit handler
        /// directly; those handlers ignore their sender and event arguments, so null is passed.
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

            // EndEdit commits a cell still in edit mode, which runs
            // StimWaveformParamsGridView_CellEndEdit and may store a segment.
            StimWaveformParamsGridView.EndEdit();
            // The filename is committed last through its own validating handler.
            FilenameTextBox_Leave(this, EventArgs.Empty);
        }

        #region Event Handlers

        /// <summary>
        /// Commits the channel text only if it differs from the stored array's own text form, so
        /// leaving the box unedited raises nothing; the text is parsed into 64 flags.
        /// </summary>
        protected virtual void ActiveChannelsTextBox_Leave(object sender, EventArgs e)
        {
            string cur;
            lock (logic.ssLock)
            {
                cur = StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);
            }

            if (cur != ActiveChannelsTextBox.Text)
            {
                bool[] val = StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, 64);

                lock (logic.ssLock)
                {
                    logic.settings.ActiveChannels_cpy = val;
                }
                // format the text with the value actually stored
                ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(val);
                FireSettingsChanged();
            }
        }

        private void ActiveChannelsTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            //if the enter key was pressed invoke the leave event
            if (e.KeyCode == Keys.Return)
                ActiveChannelsTextBox_Leave(this, null);
        }
        /// <summary>
        /// Changes the input range by the pre amp gain index if it exists
        /// </summary>
        protected virtual void GainComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // List positions map straight to Gains, so the displayed range at position i selects
            // Gains[i]; a position beyond Gains leaves Gain as it was.
            if (GainComboBox.SelectedIndex < Magic.AmadeusAmp.Gains.Length)
            {
                logic.settings.Gain = Magic.AmadeusAmp.Gains[GainComboBox.SelectedIndex];
                FireSettingsChanged();
            }

        }

        /// <summary>
        /// Parses the chosen cutoff in Hz and writes it only when it differs, so picking the same
        /// entry again raises no settings event. The list is DropDownList, so users can only pick
        /// listed values.
        /// </summary>
        protected virtual void HighCutComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double val;
            if (double.TryParse(HighCutComboBox.Text, out val))
            {
                double cur;
                lock (logic.ssLock)
                {
                    cur = logic.settings.HighCutFilter_Hz;
                }

                if (cur != val)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.HighCutFilter_Hz = val;
                    }
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Same compare-then-write pattern as the high cut, applied to LowCutFilter_Hz.
        /// </summary>
        protected virtual void LowCutComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double val;
            if (double.TryParse(LowCutComboBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
            {
                double cur;
                lock (logic.ssLock)
                {
                    cur = logic.settings.LowCutFilter_Hz;
                }

                if (cur != val)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.LowCutFilter_Hz = val;
                    }
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Commits the trace-duration hours. Non-integers or values outside 0..10000 put the stored
        /// value back in the box and leave settings alone; a valid new value is stored and
        /// announced once. The Leave and KeyDown handlers route here so typed text is committed on
        /// focus loss or Enter.
        /// </summary>
        protected virtual void DurationHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int val;

            if (!int.TryParse(DurationHoursComboBox.Text, out val) ||
                val < 0 || val > 10000)
            {
                lock (logic.ssLock)
                {
                    DurationHoursComboBox.Text = logic.settings.DurationHours.ToString();
                }
                return;
            }

            bool changed = false;
            lock (logic.ssLock)
            {
                if (val != logic.settings.DurationHours)
                {
                    logic.settings.DurationHours = val;
                    changed = true;
                }
            }
            if (changed)
            {
                FireSettingsChanged();
            }
        }

        private void DurationHoursComboBox_Leave(object sender, EventArgs e)
        {
            DurationHoursComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Only Enter commits; other keys fall through to normal editing.
        /// </summary>
        private void DurationHoursComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;

            DurationHoursComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Minutes must be whole numbers 0..59; typing 75 puts the stored minutes back.
        /// </summary>
        protected virtual void DurationMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int val;
            if (!int.TryParse(DurationMinutesComboBox.Text, out val) ||
                 val < 0 || val > 59)
            {
                lock (logic.ssLock)
                {
                    DurationMinutesComboBox.Text = logic.settings.DurationMinutes.ToString();
                }
                return;
            }

            bool changed = false;
            lock (logic.ssLock)
            {
                if (val != logic.settings.DurationMinutes)
                {
                    logic.settings.DurationMinutes = val;
                    changed = true;
                }
            }
            if (changed)
            {
                FireSettingsChanged();
            }
        }

        private void DurationMinutesComboBox_Leave(object sender, EventArgs e)
        {
            DurationMinutesComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationMinutesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;

            DurationMinutesComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Seconds are parsed as a double in 0 up to but not including 60, so fractions such as 0.5
        /// are accepted and 60 is rejected.
        /// </summary>
        protected virtual void DurationSecondsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double val;
            if (!double.TryParse(DurationSecondsComboBox.Text, out val) ||
                val < 0 || val >= 60)
            {
                DurationSecondsComboBox.Text = logic.settings.DurationSeconds.ToString();
                return;
            }

            bool changed = false;
            lock (logic.ssLock)
            {
                if (val != logic.settings.DurationSeconds)
                {
                    logic.settings.DurationSeconds = val;
                    changed = true;
                }
            }
            if (changed)
            {
                FireSettingsChanged();
            }
        }

        private void DurationSecondsComboBox_Leave(object sender, EventArgs e)
        {
            DurationSecondsComboBox_SelectedIndexChanged(this, null);
        }

        private void DurationSecondsComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;

            DurationSecondsComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// The interval controls mirror the duration ones but store the spacing between trace
        /// starts; hours accept 0..1000.
        /// </summary>
        protected virtual void IntervalEveryHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int val;
            if (!int.TryParse(IntervalEveryHoursComboBox.Text, out val) ||
                val < 0 || val > 1000)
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
                if (val != logic.settings.IntervalEveryHours)
                {
                    logic.settings.IntervalEveryHours = val;
                    changed = true;
                }
            }
            if (changed)
            {
                FireSettingsChanged();
            }
        }

        private void IntervalEveryHoursComboBox_Leave(object sender, EventArgs e)
        {
            IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEveryHoursComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;

            IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Interval minutes follow the same 0..59 whole-number rule as duration minutes.
        /// </summary>
        protected virtual void IntervalEveryMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int val;
            if (!int.TryParse(IntervalEveryMinutesComboBox.Text, out val) ||
                val < 0 || val > 59)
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
                if (val != logic.settings.IntervalEveryMinutes)
                {
                    logic.settings.IntervalEveryMinutes = val;
                    changed = true;
                }
            }
            if (changed)
            {
                FireSettingsChanged();
            }
        }

        private void IntervalEveryMinutesComboBox_Leave(object sender, EventArgs e)
        {
            IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEveryMinutesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;

            IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Interval seconds accept fractions from 0 up to but not including 60, like duration
        /// seconds.
        /// </summary>
        protected virtual void IntervalEverySecondsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double val;
            if (!double.TryParse(IntervalEverySecondsComboBox.Text, out val) ||
                val < 0 || val >= 60)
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
                if (val != logic.settings.IntervalEverySeconds)
                {
                    logic.settings.IntervalEverySeconds = val;
                    changed = true;
                }
            }
            if (changed)
            {
                FireSettingsChanged();
            }
        }

        private void IntervalEverySecondsComboBox_Leave(object sender, EventArgs e)
        {
            IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
        }

        private void IntervalEverySecondsComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;

            IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Commits one grid row after any cell edit. All three cells are re-read and validated
        /// together, and a WaveSegment is built only when type, duration and amplitude are all
        /// valid, so a new row stays uncommitted while its cells are filled one by one. It is also
        /// called directly by the plus and minus buttons.
        /// </summary>
        protected virtual void StimWaveformParamsGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            int row = e.RowIndex;
            int col = e.ColumnIndex;
            PDebug.Tag(this, String.Format("End edit at {0}, {1}", row, col));

            bool[] valid = new bool[3] { false, false, false }; // type, dur, amp
            WaveParams wave;
            lock (logic.ssLock)
            {
                wave = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
            }
            // A null result is treated as the blank entry row and takes the add path below.
            WaveSegment segment = wave.GetSegment_cpy(row);
            // type
            string t = (StimWaveformParamsGridView[0, row].Value != null) ? StimWaveformParamsGridView[0, row].Value.ToString() : null;
            // Type defaults to Const but counts as valid only when the cell holds one of the three
            // Column1 names.
            WaveSegment.SegmentType type = WaveSegment.SegmentType.Const;
            if (!String.IsNullOrEmpty(t))
            {
                if (t == "Const")
                {
                    type = WaveSegment.SegmentType.Const;
                    valid[0] = true;
                }
                else if (t == "Ramp")
                {
                    type = WaveSegment.SegmentType.Ramp;
                    valid[0] = true;
                }
                else if (t == "Pulse")
                {
                    type = WaveSegment.SegmentType.Pulse;
                    valid[0] = true;
                }
            }
            // duration
            double dur = double.NaN;
            string d = (StimWaveformParamsGridView[1, row].Value != null) ? StimWaveformParamsGridView[1, row].Value.ToString() : null;
            // valid[1] is assigned inside the condition, so it is set only for non-empty text; an
            // empty cell leaves it false without restoring anything, while a failed parse restores
            // the previous text or blanks the cell.
            if (!String.IsNullOrEmpty(d) &&
                !(valid[1] = double.TryParse(d, out dur)))
            {
                if (segment != null)
                {
                    StimWaveformParamsGridView.Rows[row].Cells[1].Value = string.Format("{0:0.00}", segment.Duration_ms);
                }
                else
                {
                    StimWaveformParamsGridView.Rows[row].Cells[1].Value = "";
                }
            }
            if (valid[1])
            {
                // Duration is snapped to 0.05 ms steps, then raised to at least 0.1 ms: 1.23
                // becomes 24.6 steps, rounds to 25 and gives 1.25, while 0.02 rounds to 0 steps
                // and is raised to 0.10.
                double duration_step_ms = 0.05;
                double dur_ratio = dur / duration_step_ms;
                dur = Math.Round(dur_ratio) * duration_step_ms;
                StimWaveformParamsGridView.Rows[row].Cells[1].Value = string.Format("{0:0.00}", dur);
                if (dur < 0.1)
                {
                    dur = 0.1;
                    StimWaveformParamsGridView.Rows[row].Cells[1].Value = string.Format("{0:0.00}", dur);
                }
            }
            // amplitude
            double amp = double.NaN;
            string a = (StimWaveformParamsGridView[2, row].Value != null) ? StimWaveformParamsGridView[2, row].Value.ToString() : null;
            if (!String.IsNullOrEmpty(a) &&
                !(valid[2] = double.TryParse(a, out amp)))
            {
                if (segment != null)
                {
                    StimWaveformParamsGridView.Rows[row].Cells[2].Value = string.Format("{0:0.00}", segment.Amplitude_uA);
                }
                else
                {
                    StimWaveformParamsGridView.Rows[row].Cells[2].Value = "";
                }
            }
            // Amplitude is capped at 100 uA in magnitude with its sign kept: 150 becomes 100.00
            // and -250 becomes -100.00.
            double max_amp = 100;
            if (valid[2] &&
                Math.Abs(amp) > max_amp)
            {
                amp = max_amp * Math.Sign(amp);
                StimWaveformParamsGridView.Rows[row].Cells[2].Value = string.Format("{0:0.00}", amp);
            }
            // segment
            if (valid[0] && valid[1] && valid[2])
            {
                // On the blank row the segment is appended and a fresh blank row added, so an
                // entry row remains; otherwise the segment at the same index is replaced, which
                // depends on grid rows and segments sharing indices.
                WaveSegment seg = new WaveSegment(type, dur, amp);
                if (segment == null)
                {
                    // new row
                    lock (logic.ssLock)
                    {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AddSegment(seg);
                    }
                    StimWaveformParamsGridView.Rows.Add();
                }
                else
                {
                    // existing row
                    lock (logic.ssLock)
                    {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.ReplaceSegment(row, seg);
                    }
                }
                // The settings event, redraw and duration labels follow every successful commit,
                // including each row adjusted by PlusButton_Click or MinusButton_Click.
                FireSettingsChanged();
                UpdateStimDisplay();
                UpdateDurationLabels();
            }
        }

        private void StimWaveformParamsGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Left clicks and header cells (index -1) leave the remembered row unchanged.
            if (e.Button == MouseButtons.Right)
            {
                if (e.ColumnIndex >= 0 && e.RowIndex >= 0)
                {
                    stimGridRightClickRow = e.RowIndex;
                }
            }
        }

        private void NumTracesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;

            NumTracesComboBox_SelectedIndexChanged(this, null);
        }

        private void NumTracesComboBox_Leave(object sender, EventArgs e)
        {
            NumTracesComboBox_SelectedIndexChanged(this, null);
        }

        private void FilenameBrowseButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = string.Format("data files (*.{0})|*.{0}|All files (*.*)|*.*", "modat");
            dlg.FilterIndex = 0;
            dlg.InitialDirectory = Application.StartupPath + "\\mobius_files\\data\\";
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
            {
                FilenameTextBox_Leave(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Accepts the text when StringAids.IsValidFilenameOrEmptyString passes; otherwise the box
        /// is reset to the full stored FilenameModifier rather than the file-name part
        /// SetSettings_OnGuiThread shows.
        /// </summary>
        protected virtual void FilenameTextBox_Leave(object sender, EventArgs e)
        {
            string n = FilenameTextBox.Text;
            if (!StringAids.IsValidFilenameOrEmptyString(n))
            {
                lock (logic.ssLock)
                {
                    FilenameTextBox.Text = logic.settings.FilenameModifier;
                }
                return;
            }
            bool changed = false;
            lock (logic.ssLock)
            {
                if (n != logic.settings.FilenameModifier && n != Path.GetFileName(logic.settings.FilenameModifier))
                {
                    logic.settings.FilenameModifier = n;
                    changed = true;
                }
            }
            if (changed)
            {
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Removes the segment at the right-clicked row from settings, then drops the grid row
        /// unless it is the last one, so the blank entry row survives. Grid rows and segments shift
        /// together, keeping row i bound to segment i.
        /// </summary>
        protected virtual void DeleteRowToolStripMenuItem_Click(object sender, EventArgs e)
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
        #endregion

        /// <summary>
        /// Empties the selected stimulator's waveform and leaves the grid with only the blank entry
        /// row. The first Clear empties the rows, so the loop ends after one pass.
        /// </summary>
        protected virtual void clearAllToolStripMenuItem_Click(object sender, EventArgs e)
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
        /// Accepts 1 to 1,000,000,000 traces. A change also refreshes the interval controls, which
        /// are disabled when the count is 1.
        /// </summary>
        protected virtual void NumTracesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int val;
            if (!int.TryParse(NumTracesComboBox.Text, out val) ||
                val < 1 || val > 1000000000)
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
                if (val != logic.settings.NumTraces)
                {
                    logic.settings.NumTraces = val;
                    UpdateIntervalSettingsEnabledState();
                    changed = true;
                }
            }
            if (changed)
            {
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Called both with and without ssLock held; since the lock is reentrant, the nested
        /// acquire from NumTracesComboBox_SelectedIndexChanged does not block.
        /// </summary>
        protected virtual void UpdateIntervalSettingsEnabledState()
        {
            int num_traces;
            lock (logic.ssLock)
            {
                num_traces = logic.settings.NumTraces;
            }

            if (num_traces == 1)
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
        /// Switches the whole selected step on or off, then refreshes the chart, the control enable
        /// states, the duration labels and the tab captions.
        /// </summary>
        protected virtual void StimEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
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
        /// Captions tabs by position: a disabled step is wrapped in #, so step index 2 switched off
        /// reads #Step 3#. Positions, not TabPage names, map to steps, which is why tabPage8 in
        /// fourth place is labelled Step 4.
        /// </summary>
        private void UpdateStimTabsText()
        {
            lock (logic.ssLock)
            {
                for (int i = 0; i < 8; i++)
                {
                    tabControl1.TabPages[i].Text = String.Format("{1}Step {0}{1}", i + 1, (logic.settings.stimulation.GetStimStep_ref(i).Enabled ? "" : "#"));
                }
            }
        }

        /// <summary>
        /// Accepts whole numbers 0..256. Repetitions change the total duration, so the chart and
        /// labels are refreshed after a change.
        /// </summary>
        protected virtual void StimRepetitionsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int minReps = 0;
            int val;
            if (!int.TryParse(StimRepetitionsComboBox.Text, out val) ||
                val < minReps || val > 256)
            {
                lock (logic.ssLock)
                {
                    StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                }
                return;
            }

            bool changed = false;
            lock (logic.ssLock)
            {
                if (val != logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions)
                {
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions = val;
                    changed = true;
                }
            }
            if (changed)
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
            if (e.KeyCode != Keys.Return) return;

            StimRepetitionsComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Opens the channel picker on a 64-flag array parsed from the current text. The result is
        /// read back from that same array after the dialog closes, so only changes the dialog makes
        /// to it are picked up.
        /// </summary>
        protected virtual void ActiveChannelsBrowseButton_Click(object sender, EventArgs e)
        {
            bool[] val = StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, 64);
            using (ActiveChannelsDialog dlg = new ActiveChannelsDialog(val))
            {
                dlg.ShowDialog(this);
                string text = StringDefinedBoolArray.ArrayToString(val);
                if (text != ActiveChannelsTextBox.Text)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.ActiveChannels_cpy = val;
                    }
                    ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(val);
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Commits the type combo as soon as a value is picked, so CellEndEdit runs without the
        /// user leaving the cell; the text columns commit in the usual way.
        /// </summary>
        private void StimWaveformParamsGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (StimWaveformParamsGridView.CurrentCell.ColumnIndex == 0)
                StimWaveformParamsGridView.EndEdit();
        }

        /// <summary>
        /// Switches which stimulator of the step is edited and reloads the per-stimulator controls,
        /// grid, chart and labels. Any index outside 0..nStimulators-1, including -1 for no
        /// selection, throws.
        /// </summary>
        protected virtual void StimulatorComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int newStimulator = StimulatorComboBox.SelectedIndex;

            if (newStimulator < 0 || newStimulator >= nStimulators)
            {
                throw PDebug.Ex(this, "Invalid stimulator");
            }

            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex = newStimulator;
                StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                int chan = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel + 1;
                // The guard stops StimChannelComboBox_SelectedIndexChanged from acting while the
                // text is set in code, so loading the channel neither writes it back nor raises a
                // settings event.
                stimChannelReentryOK = false;
                StimChannelComboBox.Text = chan.ToString();
                stimChannelReentryOK = true;
                IncrementComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA.ToString();
                StimulatorEnabledCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[newStimulator].Enabled;
                AutoIncrementCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[newStimulator].AutoIncrementOn;
            }
            UpdateDataGrid();
            UpdateStimDisplay();
            UpdateDurationLabels();
            FireSettingsChanged();
        }
        /// <summary>
        /// False only around channel changes made in code; while it is false the channel handler
        /// returns at once.
        /// </summary>
        private bool stimChannelReentryOK = true;
        protected virtual void StimChannelComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!stimChannelReentryOK) return;
            // The list index equals the zero-based channel stored in settings: entry "1" is index
            // 0.
            int newChannel = StimChannelComboBox.SelectedIndex;

            if (newChannel < 0 || newChannel >= 64)
            {
                throw PDebug.Ex(this, "Invalid channel");
            }

            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel = newChannel;
            }

            FireSettingsChanged();
        }

        /// <summary>
        /// Loads the controls for the newly chosen step. Setting them raises their handlers, which
        /// mostly find the stored values unchanged; the enable states are then recomputed for the
        /// new step.
        /// </summary>
        protected virtual void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selection = tabControl1.SelectedIndex;
            selectedStimStep = selection;
            
            lock (logic.ssLock)
            {
                StimPatternEnabledCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;
                StimulatorComboBox.SelectedIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                StimChannelComboBox.Text = ( logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel + 1 ).ToString();
                IncrementComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA.ToString();
                ContinuousCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput;
                // The stimulator index is read again so the enable and auto-increment boxes
                // reflect this step's selected stimulator.
                int stimulatorIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                StimulatorEnabledCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[stimulatorIndex].Enabled;
                AutoIncrementCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[stimulatorIndex].AutoIncrementOn; 
            }
            UpdateDataGrid();
            UpdateStimDisplay();
            UpdateStimControlsEnabledState();
            UpdateDurationLabels();
            PDebug.Tag(this, String.Format("Selected tab: {0}", selection));
        }

        /// <summary>
        /// Turning continuous mode on forces one repetition on stimulators 0 to 3 of the step and
        /// resets the reps and increment fields, while turning it off leaves repetitions as they
        /// are. Then UpdateEnabledStimsOnContinuousMode keeps at most one enabled stimulator.
        /// </summary>
        protected virtual void ContinuousCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput = ContinuousCheckBox.Checked;
                // repetitions
                if (ContinuousCheckBox.Checked)
                {
                    for (int stimulator = 0; stimulator < 4; stimulator++)
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).GetStimulator_ref(stimulator).Repetitions = 1;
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
        /// In continuous mode, keeps only the first enabled stimulator among indices 0..3 and
        /// disables every later one; for example, with 1 and 3 enabled, 3 is turned off. It returns
        /// early without raising anything when the step is not continuous.
        /// </summary>
        private void UpdateEnabledStimsOnContinuousMode()
        {
            bool changed = false;
            lock (logic.ssLock)
            {
                StimStep stim = logic.settings.stimulation.GetStimStep_ref(selectedStimStep);
                if (!stim.ContinuousOutput)
                    return;

                bool found = false;
                for (int s = 0; s < 4; s++)
                {
                    // changed is set for every stimulator after the first enabled one, even one
                    // already off, so the event and redraw follow whenever such a stimulator
                    // exists.
                    if (found)
                    {
                        stim.GetStimulator_ref(s).Enabled = false;
                        changed = true;
                    }
                    else if (stim.GetStimulator_ref(s).Enabled)
                    {
                        found = true;
                    }
                }
            }
            if (changed)
            {
                FireSettingsChanged();
                UpdateStimDisplay();
            }
        }

        /// <summary>
        /// Any parsable number is accepted. The box shows the value rounded to a whole number while
        /// the unrounded value is stored: typing 2.6 shows 3 and stores 2.6.
        /// </summary>
        protected virtual void IncrementComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double val;
            if (!double.TryParse(IncrementComboBox.Text, out val))
            {
                lock (logic.ssLock)
                {
                    IncrementComboBox.Text = Math.Round(logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA).ToString();
                }
                return;
            }
            IncrementComboBox.Text = Math.Round(val).ToString();

            bool changed = false;
            lock (logic.ssLock)
            {
                if (val != logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA)
                {
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA = val;
                    changed = true;
                }
            }
            if (changed)
            {
                FireSettingsChanged();
            }
        }

        private void IncrementComboBox_Leave(object sender, EventArgs e)
        {
            IncrementComboBox_SelectedIndexChanged(null, null);
        }

        private void IncrementComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return) return;

            IncrementComboBox_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Enables or disables the selected stimulator of the step and redraws; since only the
        /// selected stimulator is drawn, this decides whether the chart shows a waveform.
        /// </summary>
        protected virtual void StimulatorEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                int stimulatorIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[stimulatorIndex].Enabled = StimulatorEnabledCheckBox.Checked;
            }
            FireSettingsChanged();
            UpdateStimDisplay();
        }

        /// <summary>
        /// Written straight through without comparison, so each toggle raises a settings event.
        /// </summary>
        protected virtual void StorageEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.EnableStorageAcquireNode = StorageEnabledCheckBox.Checked;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Copy records only where the source is, not its contents; paste reads the source as it
        /// stands at paste time, so edits made in between are carried over.
        /// </summary>
        int copyAndPasteSelectedStimStep = 0;
        int copyAndPasteSelectedStimulator = 0;
        protected virtual void copyAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            copyAndPasteSelectedStimStep = this.selectedStimStep;
            lock (logic.ssLock)
            {
                copyAndPasteSelectedStimulator = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
            }
        }

        /// <summary>
        /// Replaces the selected stimulator of the current step with Clone(pos) of the recorded
        /// source, where pos is true for target index 0 or 2. The continuous flag is copied through
        /// the checkbox, whose handler stores it; without continuous mode, reps, channel, increment
        /// and auto-increment are copied into both the controls and settings.
        /// </summary>
        protected virtual void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int thisStim = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
            bool pos = false;
            if (thisStim == 0 || thisStim == 2) //function 1 or 3
                pos = true;

            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[thisStim] =
                    (StimulatorPattern)logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Clone(pos);
            }

            UpdateDataGrid();

            lock (logic.ssLock)
            {
                bool newCont = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).ContinuousOutput;
                ContinuousCheckBox.Checked = newCont;
                if (!newCont)
                {
                    StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Repetitions.ToString();
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions =
                        logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Repetitions;
                    StimChannelComboBox.Text = (logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].SelectedTargetChannel + 1).ToString();
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel =
                        logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].SelectedTargetChannel;
                    IncrementComboBox.Text = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].AmplitudeIncrement_uA.ToString();
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA =
                        logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].AmplitudeIncrement_uA;
                    AutoIncrementCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].AutoIncrementOn;
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AutoIncrementOn =
                        logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].AutoIncrementOn;
                }
            }
            // StimulatorEnabledCheckBox_CheckedChanged enables the pasted stimulator and redraws;
            // it is raised by checking the box, or called directly when the box is already checked.
            if (StimulatorEnabledCheckBox.Checked)
                StimulatorEnabledCheckBox_CheckedChanged(this, EventArgs.Empty);
            else
                StimulatorEnabledCheckBox.Checked = true;
        }

        /// <summary>
        /// Inserts a zero-length, zero-amplitude Const segment at the right-clicked row, pushing
        /// that row down, then rebuilds the grid from settings. A 0 ms segment adds no duration, so
        /// the chart and labels are left as they were.
        /// </summary>
        protected virtual void insertAboveSelectedRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.InsertSegment(stimGridRightClickRow,
                    new WaveSegment(WaveSegment.SegmentType.Const, 0, 0));
            }
            UpdateDataGrid();
            FireSettingsChanged();
        }

        /// <summary>
        /// Moves every Pulse amplitude away from zero by the increment: with 5 uA, 20 becomes 25
        /// and -20 becomes -25, and zero stays zero. Each changed row goes through CellEndEdit,
        /// which applies the 100 uA cap and stores the segment.
        /// </summary>
        protected virtual void PlusButton_Click(object sender, EventArgs e)
        {
            double increment_uA = 0;
            // An unparsable increment puts the stored one back and changes nothing.
            if (!double.TryParse(IncrementComboBox.Text, out increment_uA))
            {
                lock (logic.ssLock)
                {
                    IncrementComboBox.Text = Math.Round(logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA).ToString();
                }
                return;
            }

            for (int i = 0; i < StimWaveformParamsGridView.Rows.Count; i++)
            {
                string type = StimWaveformParamsGridView[0, i].Value == null ? null : StimWaveformParamsGridView[0, i].Value.ToString();
                if (type != null &&
                    type == "Pulse")
                {
                    double currAmp_uA = double.NaN;
                    if (double.TryParse(Convert.ToString(StimWaveformParamsGridView[2, i].Value), out currAmp_uA))
                    {
                        if (currAmp_uA > 0)
                            currAmp_uA += increment_uA;
                        else if (currAmp_uA < 0)
                            currAmp_uA -= increment_uA;

                        StimWaveformParamsGridView[2, i].Value = string.Format("{0:0.00}", currAmp_uA);
                        StimWaveformParamsGridView_CellEndEdit(null, new DataGridViewCellEventArgs(2, i));
                    }
                }
            }
        }

        /// <summary>
        /// Moves Pulse amplitudes toward zero by the increment: with 5 uA, 20 becomes 15 and -20
        /// becomes -15; a value smaller than the increment crosses zero, so 3 becomes -2.
        /// </summary>
        protected virtual void MinusButton_Click(object sender, EventArgs e)
        {
            double increment_uA = 0;
            if (!double.TryParse(IncrementComboBox.Text, out increment_uA))
            {
                lock (logic.ssLock)
                {
                    IncrementComboBox.Text = Math.Round(logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA).ToString();
                }
                return;
            }

            for (int i = 0; i < StimWaveformParamsGridView.Rows.Count; i++)
            {
                string type = StimWaveformParamsGridView[0, i].Value == null ? null : StimWaveformParamsGridView[0, i].Value.ToString();
                if (type != null &&
                    type == "Pulse")
                {
                    double currAmp_uA = double.NaN;
                    if (double.TryParse(Convert.ToString(StimWaveformParamsGridView[2, i].Value), out currAmp_uA))
                    {
                        if (currAmp_uA > 0)
                            currAmp_uA -= increment_uA;
                        else if (currAmp_uA < 0)
                            currAmp_uA += increment_uA;

                        StimWaveformParamsGridView[2, i].Value = string.Format("{0:0.00}", currAmp_uA);
                        StimWaveformParamsGridView_CellEndEdit(null, new DataGridViewCellEventArgs(2, i));
                    }
                }
            }
        }

        protected virtual void AutoIncrementCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                int stimulatorIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[stimulatorIndex].AutoIncrementOn = AutoIncrementCheckBox.Checked;
            }
            FireSettingsChanged();
        }

        protected virtual void LoopCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.LoopBack = LoopCheckBox.Checked;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Switching pre-amp changes which input range list GainComboBox shows;
        /// UpdateInputRangeValues keeps the list position, so the gain index carries over to the
        /// new list.
        /// </summary>
        protected virtual void PreCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.PreAmpGain = PreCheckBox.Checked;
            }
            UpdateInputRangeValues();
            FireSettingsChanged();
        }

        /// <summary>
        /// Refills GainComboBox from the pre-amp or no-pre-amp range list, then restores the
        /// previous position if it still exists, else the first entry; position 3 survives in a
        /// 5-item list but becomes 0 in a 3-item one. Selecting the entry raises
        /// GainComboBox_SelectedIndexChanged, which writes the matching Gains value.
        /// </summary>
        private void UpdateInputRangeValues()
        {
            int index = GainComboBox.SelectedIndex;
            GainComboBox.Items.Clear();
            lock (logic.ssLock)
            {
                if (logic.settings.PreAmpGain == true)
                {
                    foreach (string range in Magic.AmadeusAmp.InputRangePreAmp_mV)
                        GainComboBox.Items.Add(range);
                }
                else
                {
                    foreach (string range in Magic.AmadeusAmp.InputRangeNoPreAmp_mV)
                        GainComboBox.Items.Add(range);
                }
            }

            if (GainComboBox.Items.Count > index)
                GainComboBox.SelectedIndex = index;
            else
                GainComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// The dialog starts at the current zero-based channel. If the returned ActiveChannel
        /// differs, the combo is updated with the guard off and the setting is written here, so
        /// only one settings event is raised.
        /// </summary>
        protected virtual void StimChannelDialogButton_Click(object sender, EventArgs e)
        {
            int currentChannel = StimChannelComboBox.SelectedIndex;
            using (StimChannelsDialog dlg = new StimChannelsDialog(currentChannel))
            {
                dlg.ShowDialog(this);
                if (StimChannelComboBox.SelectedIndex != dlg.ActiveChannel)
                {
                    stimChannelReentryOK = false;
                    StimChannelComboBox.SelectedIndex = dlg.ActiveChannel;
                    stimChannelReentryOK = true;
                    lock (logic.ssLock)
                    {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel = dlg.ActiveChannel;
                    }
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// ssLock is held while the dialog is open, so other code taking ssLock waits until it
        /// closes. All four values are written back and a settings event is raised whether or not
        /// anything changed, and UpdateInputRangeValues then refills the range list for the new
        /// pre-amp state.
        /// </summary>
        protected override void OpenAdvancedSettingsDialog_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                using (AcquireAdvancedSettingsDialog dlg = new AcquireAdvancedSettingsDialog(logic.settings.PreAmpGain, logic.settings.LoopBack, logic.settings.MobiusHeartBeat, logic.settings.Multiplex))
                {
                    dlg.ShowDialog();

                    logic.settings.PreAmpGain = dlg.HavePreAmp;
                    logic.settings.LoopBack = dlg.LoopBack;
                    logic.settings.MobiusHeartBeat = dlg.MobiusHeartBeat;
                    logic.settings.Multiplex = dlg.Multiplex;
                    UpdateInputRangeValues();
                    FireSettingsChanged();
                }
            }
        }
    }
}
