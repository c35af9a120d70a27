/*
 * The R3 stimulation screen: the R2 screen (AcquireMed64R2DataGui) with its handlers bound to an
 * AcquireMed64R3DataNode, whose steps address target channel SelectedTargetChannels[0] and hold
 * nStimulators stimulators.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ZenbeLor.Tools.String;
using ZenbeLor.Mobius.Logic;

using NationalInstruments.UI;
using System.IO;
using ZenbeLor.Tools.Diagnostics;

using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Mobius.Nodes.Gui;

namespace ZenbeLor.Mobius.AcquireMed64R3Data
{
    /// <summary>
    /// The R2 stimulation screen's layout, inherited with its node-free handlers; the handlers
    /// that read or write the node are overridden here for AcquireMed64R3DataNode, and the
    /// methods below do what their namesakes in AcquireMed64R2DataGui describe.
    /// </summary>
    public class AcquireMed64R3DataGui : AcquireMed64R2Data.AcquireMed64R2DataGui
    {
        /// <summary>
        /// The node passed to the constructor; the cast throws InvalidCastException for any other
        /// node type. The handlers reach logic.settings through it under lock (logic.ssLock).
        /// </summary>
        private AcquireMed64R3DataNode logic { get { return (AcquireMed64R3DataNode)nodeLogic; } }

        #region Con/Destructor

        /// <summary>
        /// Runs only the base parameterless constructor. No node is attached, no stop events are
        /// subscribed and the grid gets no blank entry row, so logic has no node to cast until the
        /// other constructor is used.
        /// </summary>
        public AcquireMed64R3DataGui() : base() { }

        /// <summary>
        /// The extra grid row is the blank entry row that StimWaveformParamsGridView_CellEndEdit
        /// turns into a new segment; UpdateDataGrid rebuilds the grid with the same trailing blank
        /// row. Both stop events are wired to inherited handlers, and the plot background comes
        /// from the node's protocol settings.
        /// </summary>
        public AcquireMed64R3DataGui(BaseNodeLogic nodeLogic) : base(nodeLogic, true)
        {
            Name = "AcquireMed64R3DataGui";
            StimWaveformParamsGridView.Rows.Add();

            logic.StopRequested += new EventHandler(logic_StopRequested);
            logic.StopExecuted += new EventHandler(logic_StopExecuted);

            StimScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
        }

        #endregion

        #region Abort 

        protected override void AbortMessageBox()
        {
                abortWarningDialog = new AbortWarningDialog();
                abortWarningDialog.ShowDialog();
                // Only an Abort result calls RequestAbort; any other way of closing the dialog
                // requests nothing. The dialog is disposed and the field cleared in both cases, so
                // the next call builds a fresh dialog.
                if ((abortWarningDialog != null) && (abortWarningDialog.DialogResult == DialogResult.Abort))
                {
                    logic.RequestAbort();
                }
                if (abortWarningDialog != null)
                {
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
        /// Shows the 1-based trace number and the time left in the current acquisition trace.
        /// Remaining points become time at a fixed 0.05 ms per point, so 1,200,000 points give
        /// 60,000 ms and the label reads 0:01:00. Hours come from TotalHours, so spans past a day
        /// keep counting (25 h shows 25:00:00), while minutes and seconds are the components.
        /// </summary>
        protected override void UpdateAcqPositionDisplay()
        {
            TimeSpan acqTime;
            double samp_freq;

            AcqTraceNumberLabel.Text = ( logic.AcqNumTrace + 1).ToString();

            lock (logic.ssLock)
            {
                // The rate is a fixed 20,000 samples per second and is not read from settings. The
                // lock guards the read of AcqNumRemainingPoints.
                samp_freq = 20000;
                acqTime = TimeSpan.FromMilliseconds((1000 / samp_freq) * logic.AcqNumRemainingPoints);
            }

            AcqTraceDurationLabel.Text = string.Format("{0}:{1:00}:{2:00}", (int)acqTime.TotalHours, acqTime.Minutes, acqTime.Seconds);
        }
        
        /// <summary>
        /// The output side uses the same conversion on OutNumRemainingPoints: 36,000,000 points ×
        /// 0.05 ms gives 1,800,000 ms, shown as 0:30:00.
        /// </summary>
        protected override void UpdateOutPositionDisplay()
        {
            TimeSpan intervalTime;
            double samp_freq;

            OutTraceNumberLabel.Text = (logic.OutNumTrace + 1).ToString();

            lock (logic.ssLock)
            {
                samp_freq = 20000;
                intervalTime = TimeSpan.FromMilliseconds(((1000 / samp_freq) * logic.OutNumRemainingPoints));
            }
            OutTraceDurationLabel.Text = string.Format("{0}:{1:00}:{2:00}", (int)intervalTime.TotalHours, intervalTime.Minutes, intervalTime.Seconds);
        }

        /// <summary>
        /// The step's Enabled flag gates every stimulation control. Repetitions and increment are
        /// also locked in continuous mode, where ContinuousCheckBox_CheckedChanged forces
        /// repetitions to 1 and the increment text to 0. The grid background switches to the
        /// control colour so a disabled step looks greyed out.
        /// </summary>
        protected override void UpdateStimControlsEnabledState()
        {
            bool enable;
            lock (logic.ssLock)
            {
                enable = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).Enabled;
            }

            StimulatorComboBox.Enabled = enable;
            StimRepetitionsComboBox.Enabled = (enable && !ContinuousCheckBox.Checked);
            StimChannelComboBox.Enabled = enable;
            IncrementComboBox.Enabled = (enable && !ContinuousCheckBox.Checked);
            StimWaveformParamsGridView.Enabled = enable;
            ContinuousCheckBox.Enabled = enable;
            StimWaveformParamsGridView.BackgroundColor = enable ? SystemColors.Window : SystemColors.Control;
        }
        #endregion

        /// <summary>
        /// Position of the selected tab in tabControl1 (0..7), used as the step index; every
        /// stimulation read and write goes through GetStimStep_ref(selectedStimStep).
        /// </summary>
        int selectedStimStep = 0;
        /// <summary>
        /// Pushes every stored setting into the controls while holding ssLock, then refreshes the
        /// derived views after releasing it. Setting a control here can raise its change handler.
        /// Those handlers take ssLock again, which the same thread may do because a C# lock is
        /// re-entrant, and several of them write and fire only when the value differs from what is
        /// stored.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                // Only the file-name part of FilenameModifier is shown, while
                // FilenameTextBox_Leave compares the box with the full stored string.
                FilenameTextBox.Text = Path.GetFileName(logic.settings.FilenameModifier);
                StorageEnabledCheckBox.Checked = logic.settings.EnableStorageAcquireNode;

                LowCutComboBox.Text = logic.settings.LowCutFilter_Hz.ToString();

                HighCutComboBox.Text = logic.settings.HighCutFilter_Hz.ToString();

                ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);

                DurationHoursComboBox.Text = logic.settings.DurationHours.ToString();
                DurationMinutesComboBox.Text = logic.settings.DurationMinutes.ToString();
                DurationSecondsComboBox.Text = logic.settings.DurationSeconds.ToString();
                NumTracesComboBox.Text = logic.settings.NumTraces.ToString();
                IntervalEveryHoursComboBox.Text = logic.settings.IntervalEveryHours.ToString();
                IntervalEveryMinutesComboBox.Text = logic.settings.IntervalEveryMinutes.ToString();
                IntervalEverySecondsComboBox.Text = logic.settings.IntervalEverySeconds.ToString();

                StimPatternEnabledCheckBox.Checked = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).Enabled;
                int stimulatorIndex = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                // The combo box has nStimulators entries, so a stored index above 1 is shown as
                // stimulator 0 rather than selecting past the end of the list.
                StimulatorComboBox.SelectedIndex = (stimulatorIndex > 1) ? 0 : stimulatorIndex;
                StimRepetitionsComboBox.Text = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                // Channels are stored 0-based and shown 1-based: a stored 0 appears as "1".
                StimChannelComboBox.Text = ( logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannels[0] + 1 ).ToString();
                IncrementComboBox.Text = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA.ToString();
                AutoIncrementCheckBox.Checked = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AutoIncrementOn;
                ContinuousCheckBox.Checked = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).ContinuousOutput;
                // The loop-back box is always cleared here, whatever LoopBack holds. If it was
                // checked, its handler then stores LoopBack = false.
                LoopCheckBox.Checked = false;
                PreCheckBox.Checked = logic.settings.PreAmpGain;

                // The range list is refilled for the current pre-amp state first, so the gain
                // index chosen next refers to the list actually shown.
                UpdateInputRangeValues();

                // The flag stays true only when no entry of Gains equals the stored Gain exactly,
                // and then index 0 is shown. If Gain equals Gains[2], index 2 is selected and the
                // flag turns false.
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

            // These refreshes run after the lock above is released, and each takes ssLock itself
            // where it reads settings.
            UpdateDataGrid();
            UpdateStimDisplay();
            UpdateDurationLabels();
            UpdateIntervalSettingsEnabledState();
            UpdateStimControlsEnabledState();
            UpdateStimTabsText();
            UpdateEnabledStimsOnContinuousMode();
        }

        /// <summary>
        /// Rebuilds the grid from the selected stimulator's wave: one row per segment plus a
        /// trailing blank row for a new entry, so 3 segments give 4 rows with row 3 empty. The type
        /// is written as the enum name, which is exactly the text CellEndEdit parses back; duration
        /// and amplitude use two decimals.
        /// </summary>
        private void UpdateDataGrid()
        {
            WaveParams wave;
            lock (logic.ssLock)
            {
                wave = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
            }
            StimWaveformParamsGridView.Rows.Clear();

            int c = wave.NumSegments;
            StimWaveformParamsGridView.Rows.Add(c + 1);
            for (int i = 0; i < c; i++)
            {
                WaveSegment seg = wave.GetSegment_cpy(i);
                StimWaveformParamsGridView.Rows[i].Cells[0].Value = seg.Type.ToString();
                StimWaveformParamsGridView.Rows[i].Cells[1].Value = string.Format("{0:0.00}", seg.Duration_ms);
                StimWaveformParamsGridView.Rows[i].Cells[2].Value = string.Format("{0:0.00}", seg.Amplitude_uA);
            }
        }

        /// <summary>
        /// Shows the single-rep and all-reps durations of the selected stimulator's waveform and
        /// warns about waveforms that are too long. The all-reps figure is read first. The same
        /// wave object then gets Repetitions = 1 and LeadIn_ms = 0, so its Duration_ms gives one
        /// bare repetition. In continuous mode the all-reps figure shows "--".
        /// </summary>
        private void UpdateDurationLabels()
        {
            WaveParams wave;
            bool continuous;

            lock (logic.ssLock)
            {
                wave = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
                continuous = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).ContinuousOutput;
            }

            double allRepsDurationMs = Math.Round(wave.Duration_ms, 2);

            wave.Repetitions = 1;
            wave.LeadIn_ms = 0;
            double oneRepDurationMs = Math.Round(wave.Duration_ms, 2);
            // Both arguments are already strings, so the #.## format items have no effect on them.
            // The inner 0.00 formatting decides the text, so 12.5 shows as 12.50.
            OneRepDurationLabel.Text = string.Format(" Single rep = {0:#.##} ms \n All reps = {1:#.##} ms", string.Format("{0:0.00}", oneRepDurationMs),
                continuous ? "--" : string.Format("{0:0.00}", allRepsDurationMs));

            // The full waveform duration is compared with the trace duration. This only warns, and
            // it runs on every call, so each edit that leaves the waveform too long shows the box
            // again.
            double stimDur = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy.Duration_ms;

            if ( stimDur > logic.settings.DurationTotalMilliseconds )
            {
                MessageBox.Show("Warning: Your stimulation waveform duration is > the trace duration! You are not allowed to stimulate longer than you acquire. \nYou must increase the Trace Duration setting so that it is >= to your total stimulation waveform duration (all reps), or reduce the duration of the stimulation waveform. \nIf you do not, the tail of your stimulation waveform will be cut off so the stimulation waveform is as long as the trace duration.");
            }

            // This count is NumTecellaSegments, not the NumSegments used for the grid. Above 64 a
            // warning is shown and the settings are left as they are.
            int segments = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy.NumTecellaSegments;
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
            xMax = 0;
            yMin = 0;
            yMax = 0;

            // An index outside 0..nStimulators-1 returns the zero extent without touching any
            // plot.
            if (stimulatorIndex < 0 || stimulatorIndex >= nStimulators) return;

            double[] x_vals, y_vals;
            logic.settings.stimulationSettings.GetStimXYVals(out x_vals, out y_vals, this.selectedStimStep, stimulatorIndex);
            if (x_vals == null || y_vals == null || x_vals.Length < 1)
            {
                StimScatterGraph.Plots[stimulatorIndex].ClearData();
            }
            else
            {
                // One point is appended so the step plot draws the final level through to its end.
                // The new x continues the last spacing and y repeats the last value: with x ending
                // 4, 6 and y ending 5, the added point is (8, 5).
                Array.Resize(ref x_vals, x_vals.Length + 1);
                Array.Resize(ref y_vals, y_vals.Length + 1);
                int lastIndex = x_vals.Length - 1;
                x_vals[lastIndex] = 2 * x_vals[lastIndex - 1] - x_vals[lastIndex - 2];
                y_vals[lastIndex] = y_vals[lastIndex - 1];

                // An unchecked stimulator is cleared from the graph, but its extent is still
                // measured below.
                if (stimEnabled)
                {
                    // XYStep holds each y until the next x, which gives the segments their square
                    // edges.
                    this.StimScatterGraph.Plots[stimulatorIndex].LineStep = NationalInstruments.UI.LineStep.XYStep;
                    this.StimScatterGraph.Plots[stimulatorIndex].PlotXY(x_vals, y_vals);
                }
                else
                {
                    StimScatterGraph.Plots[stimulatorIndex].ClearData();
                }

                // Both y bounds start at 0, so the reported extent always includes zero. A value
                // below yMin is negative and so cannot exceed yMax, which means the else-if misses
                // nothing.
                int count = x_vals.Length;
                for (int i = 0; i < count; i++)
                {
                    if (x_vals[i] > xMax) xMax = x_vals[i];
                    if (y_vals[i] < yMin) yMin = y_vals[i];
                    else if (y_vals[i] > yMax) yMax = y_vals[i];
                }
            }
        }

        /// <summary>
        /// Draws every stimulator of the selected step and fits the axes to all of them together. A
        /// stimulator is plotted only when the step is enabled and it is both the selected
        /// stimulator and enabled itself. Every other stimulator's plot is cleared, yet its extent
        /// still counts.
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
                stimulatorEnabled = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).Enabled;
                currentStimulatorIndex = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                for (int i = 0; i < nStimulators; i++)
                {
                    // stimulatorsEnabled stays false except at currentStimulatorIndex, and is true
                    // there only when that stimulator is Enabled.
                    if (i == currentStimulatorIndex &&
                        logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).Stimulators_ref[i].Enabled)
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

            // With no data xAxisMax stays 0, and the x axis falls back to 0..1.
            double xMax = xAxisMax;
            if (0.0 < xMax)
                NationalIntrumentsAids.SafeSetXRange(StimScatterGraph, 0.0, xMax);
            else
                NationalIntrumentsAids.SafeSetXRange(StimScatterGraph, 0.0, 1.0);

            // The y range is padded by 10% of the span on each side: yMin -20 and yMax 80 give a
            // span of 100 and an axis of -30..90. With no data or an all-zero line the span is 0,
            // yMin equals yMax, and the axis falls back to -1..1.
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
        
        #region Event Handlers

        /// <summary>
        /// Works on the normalized text form. The stored array is rendered to a string and compared
        /// with the box. Only when they differ is the box parsed into a 64-entry array, stored and
        /// written back in normalized form, so after a change the box shows what was stored.
        /// </summary>
        protected override void ActiveChannelsTextBox_Leave(object sender, EventArgs e)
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
                ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(val);
                FireSettingsChanged();
            }
        }

        protected override void GainComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list position indexes Gains directly, and a position at or past Gains.Length
            // changes nothing. A settings event fires on every accepted selection, even when Gain
            // is unchanged.
            if (GainComboBox.SelectedIndex < Magic.AmadeusAmp.Gains.Length)
            {
                logic.settings.Gain = Magic.AmadeusAmp.Gains[GainComboBox.SelectedIndex];
                FireSettingsChanged();
            }

        }

        /// <summary>
        /// The text is parsed with the current culture. Text that does not parse leaves both the
        /// stored value and the box as they are. The stored value is read and written in separate
        /// lock sections, and an event follows only when the value differs.
        /// </summary>
        protected override void HighCutComboBox_SelectedIndexChanged(object sender, EventArgs e)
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

        protected override void LowCutComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double val;
            // This parse uses the invariant culture, so '.' is always the decimal separator here,
            // while the high-cut box follows the user's locale.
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

        protected override void DurationHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int val;

            // Accepts whole hours from 0 to 10000. Anything else, including empty or non-numeric
            // text, puts the stored value back into the box. The changed flag keeps
            // FireSettingsChanged outside the lock and skips it when the value is the same.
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

        protected override void DurationMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int val;
            // Accepts whole minutes from 0 to 59; out-of-range or unparsable text is replaced by
            // the stored value.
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

        protected override void DurationSecondsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double val;
            // Seconds are a double in [0, 60): 59.5 is accepted, while 60 is reverted to the
            // stored value.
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

        protected override void IntervalEveryHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int val;
            // Accepts interval hours from 0 to 1000, a smaller cap than the 10000 allowed for
            // trace-duration hours.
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

        protected override void IntervalEveryMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int val;
            // Accepts interval minutes from 0 to 59, the same rule as duration minutes.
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

        protected override void IntervalEverySecondsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double val;
            // Interval seconds must be in [0, 60), and fractional values are allowed as for
            // duration seconds.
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

        /// <summary>
        /// Re-reads all three cells of the edited row, whichever column changed, and stores a
        /// segment only when type, duration and amplitude are all valid; a partly filled row lives
        /// only in the grid. A row for which GetSegment_cpy gives null becomes a new segment
        /// appended at the end, with a fresh blank row added. Any other row replaces the segment at
        /// that index. PlusButton_Click and MinusButton_Click call this with a null sender to store
        /// their edits.
        /// </summary>
        protected override void StimWaveformParamsGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            int row = e.RowIndex;
            int col = e.ColumnIndex;
            PDebug.Tag(this, String.Format("End edit at {0}, {1}", row, col));

            // Indexes 0, 1 and 2 follow the grid's column order.
            bool[] valid = new bool[3] { false, false, false }; // type, dur, amp
            WaveParams wave;
            lock (logic.ssLock)
            {
                wave = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
            }
            WaveSegment segment = wave.GetSegment_cpy(row);
            string t = (StimWaveformParamsGridView[0, row].Value != null) ? StimWaveformParamsGridView[0, row].Value.ToString() : null;
            WaveSegment.SegmentType type = WaveSegment.SegmentType.Const;
            // The type text must match an enum name exactly, case included. Any other text leaves
            // the type invalid and the cell untouched, so nothing is stored.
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
            double dur = double.NaN;
            string d = (StimWaveformParamsGridView[1, row].Value != null) ? StimWaveformParamsGridView[1, row].Value.ToString() : null;
            // valid[1] is assigned inside the condition, so it is set only for non-empty text.
            // Text that fails to parse is replaced by the existing segment's duration, or cleared
            // on a new row. An empty cell stays empty and invalid.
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
            // Durations snap to 0.05 ms steps: 1.23 gives a ratio of 24.6, which rounds to 25, so
            // the duration becomes 1.25 ms. Anything that lands below 0.1 ms, including 0 and
            // negatives (-3 snaps to -3), becomes 0.10. This keeps the value positive for the
            // WaveSegment constructor, whose two-decimal rounding then removes float residue such
            // as 1.2500000000000002.
            if (valid[1])
            {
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
            double amp = double.NaN;
            string a = (StimWaveformParamsGridView[2, row].Value != null) ? StimWaveformParamsGridView[2, row].Value.ToString() : null;
            // Amplitude follows the same pattern: bad text is restored from the segment or
            // cleared, and empty text leaves the amplitude invalid.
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
            // Amplitude is clamped to ±100 and keeps its sign: -150 becomes -100 and the cell
            // shows -100.00.
            double max_amp = 100;
            if (valid[2] &&
                Math.Abs(amp) > max_amp)
            {
                amp = max_amp * Math.Sign(amp);
                StimWaveformParamsGridView.Rows[row].Cells[2].Value = string.Format("{0:0.00}", amp);
            }
            if (valid[0] && valid[1] && valid[2])
            {
                WaveSegment seg = new WaveSegment(type, dur, amp);
                if (segment == null)
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AddSegment(seg);
                    }
                    // The appended segment uses up the blank row, so a new blank row is added to
                    // keep one at the end.
                    StimWaveformParamsGridView.Rows.Add();
                }
                else
                {
                    lock (logic.ssLock)
                    {
                        logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.ReplaceSegment(row, seg);
                    }
                }
                // After storing, a settings event is raised and the plot and duration labels are
                // recomputed from the stored waveform.
                FireSettingsChanged();
                UpdateStimDisplay();
                UpdateDurationLabels();
            }
        }

        protected override void FilenameTextBox_Leave(object sender, EventArgs e)
        {
            string n = FilenameTextBox.Text;
            // An empty box passes IsValidFilenameOrEmptyString and is accepted. A rejected name
            // resets the box to the full stored FilenameModifier, and the event fires only when
            // the accepted text differs from the stored one.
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
                if (n != logic.settings.FilenameModifier)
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
        /// Deletes the segment at the right-clicked row, held in the inherited
        /// stimGridRightClickRow. The grid row is removed too unless it is the last row, the blank
        /// entry row. The grid is not rebuilt here.
        /// </summary>
        protected override void DeleteRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.DeleteSegment(stimGridRightClickRow);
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

        protected override void clearAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.DeleteAllSegments();
            }
            for (int i = 0; i < StimWaveformParamsGridView.Rows.Count; i++)
            {
                StimWaveformParamsGridView.Rows.Clear();
            }
            // Leaves the grid as UpdateDataGrid would build it for zero segments: a single blank
            // entry row.
            StimWaveformParamsGridView.Rows.Add();
            UpdateStimDisplay();
            UpdateDurationLabels();
            FireSettingsChanged();
        }

        protected override void NumTracesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int val;
            // Accepts a trace count from 1 to 1,000,000,000.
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
                    // This runs while ssLock is held and takes ssLock again, which the re-entrant
                    // lock allows on the same thread.
                    UpdateIntervalSettingsEnabledState();
                    changed = true;
                }
            }
            if (changed)
            {
                FireSettingsChanged();
            }
        }

        protected override void UpdateIntervalSettingsEnabledState()
        {
            int num_traces;
            lock (logic.ssLock)
            {
                num_traces = logic.settings.NumTraces;
            }

            // Exactly one trace disables all three interval boxes; any other count enables them.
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
        /// Stores the selected step's Enabled flag, then refreshes the plot, the control states,
        /// the duration labels and the tab titles, all of which read it.
        /// </summary>
        protected override void StimEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).Enabled = StimPatternEnabledCheckBox.Checked;
            }
            FireSettingsChanged();
            UpdateStimDisplay();
            UpdateStimControlsEnabledState();
            UpdateDurationLabels();
            UpdateStimTabsText();
        }

        private void UpdateStimTabsText()
        {
            lock (logic.ssLock)
            {
                for (int i = 0; i < 8; i++)
                {
                    // A disabled step is wrapped in '#', so a disabled step 3 reads "#Step 3#" and
                    // an enabled one reads "Step 3". All eight pages of tabControl1 are written.
                    tabControl1.TabPages[i].Text = String.Format("{1}Step {0}{1}", i + 1, (logic.settings.stimulationSettings.GetStimStep_ref(i).Enabled ? "" : "#"));
                }
            }
        }

        protected override void StimRepetitionsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int minReps = 0;
            int val;
            // Accepts 0 to 256 repetitions, zero included; other text restores the stored count.
            // On a change the plot and duration labels are redrawn, since the all-reps duration
            // depends on the count.
            if (!int.TryParse(StimRepetitionsComboBox.Text, out val) ||
                val < minReps || val > 256)
            {
                lock (logic.ssLock)
                {
                    StimRepetitionsComboBox.Text = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                }
                return;
            }

            bool changed = false;
            lock (logic.ssLock)
            {
                if (val != logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions)
                {
                    logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions = val;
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

        protected override void ActiveChannelsBrowseButton_Click(object sender, EventArgs e)
        {
            // The box text is parsed into 64 entries, and the dialog receives that same array.
            // After the dialog closes, the array is rendered again and stored only if the text
            // differs from the box, for example when entries in the array were changed or the box
            // text was not in normalized form.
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
        /// Switches the step's selected stimulator and reloads its controls. Index -1, which the
        /// combo box reports when nothing is selected, is out of range and throws.
        /// </summary>
        protected override void StimulatorComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int newStimulator = StimulatorComboBox.SelectedIndex;

            if (newStimulator < 0 || newStimulator >= nStimulators)
            {
                throw PDebug.Ex(this, "Invalid stimulator");
            }

            lock (logic.ssLock)
            {
                logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex = newStimulator;
                StimRepetitionsComboBox.Text = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                int chan = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannels[0] + 1;
                // The flag is cleared around setting the channel text so that
                // StimChannelComboBox_SelectedIndexChanged returns at once and does not write the
                // same channel back.
                stimChannelReentryOK = false;
                StimChannelComboBox.Text = chan.ToString();
                stimChannelReentryOK = true;
                IncrementComboBox.Text = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA.ToString();
                // Setting this box can raise StimulatorEnabledCheckBox_CheckedChanged, which
                // writes the value back to the stimulator it was just read from.
                StimulatorEnabledCheckBox.Checked = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).Stimulators_ref[newStimulator].Enabled;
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
        protected override void StimChannelComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!stimChannelReentryOK) return;
            // The combo index is used as the channel directly: index 0 is stored as channel 0,
            // which is displayed elsewhere as "1". Indexes outside 0..63, including -1 for no
            // selection, throw.
            int newChannel = StimChannelComboBox.SelectedIndex;

            if (newChannel < 0 || newChannel >= 64)
            {
                throw PDebug.Ex(this, "Invalid channel");
            }

            lock (logic.ssLock)
            {
                logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannels[0] = newChannel;
            }

            FireSettingsChanged();
        }

        protected override void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selection = tabControl1.SelectedIndex;
            // The step index is set before anything is read, because the reads below and the
            // refresh calls all depend on it.
            selectedStimStep = selection;
            
            lock (logic.ssLock)
            {
                StimPatternEnabledCheckBox.Checked = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).Enabled;
                // Setting this to a different index raises
                // StimulatorComboBox_SelectedIndexChanged, which reloads the stimulator controls
                // and raises a settings event.
                StimulatorComboBox.SelectedIndex = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                StimRepetitionsComboBox.Text = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                StimChannelComboBox.Text = ( logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannels[0] + 1 ).ToString();
                IncrementComboBox.Text = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA.ToString();
                ContinuousCheckBox.Checked = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).ContinuousOutput;
                int stimulatorIndex = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                StimulatorEnabledCheckBox.Checked = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).Stimulators_ref[stimulatorIndex].Enabled;
                AutoIncrementCheckBox.Checked = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).Stimulators_ref[stimulatorIndex].AutoIncrementOn; 
            }
            UpdateDataGrid();
            UpdateStimDisplay();
            UpdateStimControlsEnabledState();
            UpdateDurationLabels();
            PDebug.Tag(this, String.Format("Selected tab: {0}", selection));
        }

        protected override void ContinuousCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                // Turning continuous on forces Repetitions to 1 on every stimulator of the step
                // and sets the repetitions and increment boxes to 1 and 0. Turning it off leaves
                // the repetitions at whatever they hold, which is 1 after a continuous period.
                logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).ContinuousOutput = ContinuousCheckBox.Checked;
                if (ContinuousCheckBox.Checked)
                {
                    for (int stimulator = 0; stimulator < nStimulators; stimulator++)
                        logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).GetStimulator_ref(stimulator).Repetitions = 1;
                    StimRepetitionsComboBox.Text = "1";
                    IncrementComboBox.Text = "0";
                }
            }
            StimRepetitionsComboBox.Enabled = !ContinuousCheckBox.Checked;
            IncrementComboBox.Enabled = !ContinuousCheckBox.Checked;
            // This then leaves at most one stimulator of the step enabled.
            UpdateEnabledStimsOnContinuousMode();
            UpdateStimDisplay();
            UpdateDurationLabels();
            FireSettingsChanged();
        }

        /// <summary>
        /// In continuous mode, keeps only the first enabled stimulator of the nStimulators and
        /// disables every later one; for example, with 1 and 3 enabled, 3 is turned off. It returns
        /// early without raising anything when the step is not continuous.
        /// </summary>
        private void UpdateEnabledStimsOnContinuousMode()
        {
            bool changed = false;
            lock (logic.ssLock)
            {
                StimStep stim = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep);
                if (!stim.ContinuousOutput)
                    return;

                bool found = false;
                // found becomes true at the first enabled stimulator. Every later index is then
                // disabled and counts as a change even if it was already off, so a continuous step
                // whose stimulator 0 is enabled always raises a settings event here.
                for (int s = 0; s < nStimulators; s++)
                {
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

        protected override void IncrementComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double val;
            if (!double.TryParse(IncrementComboBox.Text, out val))
            {
                lock (logic.ssLock)
                {
                    IncrementComboBox.Text = Math.Round(logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA).ToString();
                }
                return;
            }
            // The box shows a whole number, but the unrounded value is stored: typing 2.6 shows 3
            // and stores 2.6. Unparsable text restores the rounded stored value.
            IncrementComboBox.Text = Math.Round(val).ToString();

            bool changed = false;
            lock (logic.ssLock)
            {
                if (val != logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA)
                {
                    logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA = val;
                    changed = true;
                }
            }
            if (changed)
            {
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Applies the checkbox to the step's selected stimulator, then redraws, since
        /// UpdateStimDisplay plots the selected stimulator only when it is enabled.
        /// </summary>
        protected override void StimulatorEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                int stimulatorIndex = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).Stimulators_ref[stimulatorIndex].Enabled = StimulatorEnabledCheckBox.Checked;
            }
            FireSettingsChanged();
            UpdateStimDisplay();
        }

        protected override void StorageEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                // Writes the storage flag and raises a settings event; no display refresh follows.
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
        protected override void copyAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            copyAndPasteSelectedStimStep = this.selectedStimStep;
            lock (logic.ssLock)
            {
                // The stimulator index is read under ssLock; the step index comes from this
                // screen's own field.
                copyAndPasteSelectedStimulator = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
            }
        }

        /// <summary>
        /// Replaces the selected stimulator of the current step with a clone of the recorded
        /// source. The continuous flag is copied through
        /// the checkbox, whose handler stores it; without continuous mode, reps, channel, increment
        /// and auto-increment are copied into both the controls and settings.
        /// </summary>
        protected override void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The target is whichever stimulator is selected on the current step. Pasting a
            // stimulator onto itself replaces it with its own clone.
            int thisStim = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;

            lock (logic.ssLock)
            {
                // A clone, not the source object, is put into the target slot.
                logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).Stimulators_ref[thisStim] =
                    (StimulatorPattern)logic.settings.stimulationSettings.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Clone();
            }

            UpdateDataGrid();

            lock (logic.ssLock)
            {
                bool newCont = logic.settings.stimulationSettings.GetStimStep_ref(copyAndPasteSelectedStimStep).ContinuousOutput;
                // Setting a new value raises ContinuousCheckBox_CheckedChanged here, which takes
                // ssLock re-entrantly and stores the flag on the current step. When the flag is
                // on, that handler forces repetitions to 1 and the copy of repetitions, channel
                // and increment below is skipped.
                ContinuousCheckBox.Checked = newCont;
                if (!newCont)
                {
                    StimRepetitionsComboBox.Text = logic.settings.stimulationSettings.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Repetitions.ToString();
                    logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions =
                        logic.settings.stimulationSettings.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Repetitions;
                    StimChannelComboBox.Text = (logic.settings.stimulationSettings.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].SelectedTargetChannels[0] + 1).ToString();
                    logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannels[0] =
                        logic.settings.stimulationSettings.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].SelectedTargetChannels[0];
                    IncrementComboBox.Text = logic.settings.stimulationSettings.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].AmplitudeIncrement_uA.ToString();
                    logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA =
                        logic.settings.stimulationSettings.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].AmplitudeIncrement_uA;
                    AutoIncrementCheckBox.Checked = logic.settings.stimulationSettings.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].AutoIncrementOn;
                    logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AutoIncrementOn =
                        logic.settings.stimulationSettings.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].AutoIncrementOn;
                }
            }
            // Setting Checked to the value it already has raises no event, so when the box is
            // already checked the handler is called directly. Either way the pasted stimulator
            // ends up Enabled and the plot is redrawn.
            if (StimulatorEnabledCheckBox.Checked)
                StimulatorEnabledCheckBox_CheckedChanged(this, EventArgs.Empty);
            else
                StimulatorEnabledCheckBox.Checked = true;
        }

        protected override void insertAboveSelectedRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.InsertSegment(stimGridRightClickRow,
                    new WaveSegment(WaveSegment.SegmentType.Const, 0, 0));
            }
            // The grid is rebuilt from settings after the insert, so row positions follow the new
            // segment order.
            UpdateDataGrid();
            FireSettingsChanged();
        }

        /// <summary>
        /// Grows the magnitude of every Pulse amplitude by the increment and keeps its sign: 5 with
        /// an increment of 2 becomes 7, -5 becomes -7, and 0 stays 0. Each new value is written to
        /// the grid and stored by calling CellEndEdit for that cell, which also applies the ±100
        /// clamp, so 99 + 2 ends at 100.
        /// </summary>
        protected override void PlusButton_Click(object sender, EventArgs e)
        {
            double increment_uA = 0;
            if (!double.TryParse(IncrementComboBox.Text, out increment_uA))
            {
                lock (logic.ssLock)
                {
                    IncrementComboBox.Text = Math.Round(logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA).ToString();
                }
                return;
            }

            for (int i = 0; i < StimWaveformParamsGridView.Rows.Count; i++)
            {
                string type = StimWaveformParamsGridView[0, i].Value == null ? null : StimWaveformParamsGridView[0, i].Value.ToString();
                // Only rows whose type cell reads exactly "Pulse" change; Const and Ramp segments
                // keep their amplitude.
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
        /// Shrinks the magnitude of every Pulse amplitude by the increment: 5 with 2 becomes 3 and
        /// -5 becomes -3, while zero is left alone. Storing and clamping go through CellEndEdit as
        /// in PlusButton_Click.
        /// </summary>
        protected override void MinusButton_Click(object sender, EventArgs e)
        {
            double increment_uA = 0;
            if (!double.TryParse(IncrementComboBox.Text, out increment_uA))
            {
                lock (logic.ssLock)
                {
                    IncrementComboBox.Text = Math.Round(logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AmplitudeIncrement_uA).ToString();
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

        protected override void AutoIncrementCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                // The flag goes to the step's selected stimulator; the grid amplitudes are not
                // touched here.
                int stimulatorIndex = logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).Stimulators_ref[stimulatorIndex].AutoIncrementOn = AutoIncrementCheckBox.Checked;
            }
            FireSettingsChanged();
        }

        protected override void LoopCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.LoopBack = LoopCheckBox.Checked;
            }
            FireSettingsChanged();
        }

        protected override void PreCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.PreAmpGain = PreCheckBox.Checked;
            }
            // The range list is refilled before the event fires, so the gain list already matches
            // the new pre-amp state.
            UpdateInputRangeValues();
            FireSettingsChanged();
        }

        /// <summary>
        /// Refills the gain list from the pre-amp or no-pre-amp range table and keeps the previous
        /// position when the new list is long enough. Position 4 in a list that now has 3 entries
        /// falls back to 0. The position is kept, not the text, so the same index can name a
        /// different range in the other table.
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

        protected override void StimChannelDialogButton_Click(object sender, EventArgs e)
        {
            int currentChannel = StimChannelComboBox.SelectedIndex;
            using (StimChannelsDialog dlg = new StimChannelsDialog(currentChannel))
            {
                dlg.ShowDialog(this);
                if (StimChannelComboBox.SelectedIndex != dlg.ActiveChannel)
                {
                    // The re-entry flag is cleared so that the channel handler skips this change,
                    // and the channel is stored directly just below.
                    stimChannelReentryOK = false;
                    StimChannelComboBox.SelectedIndex = dlg.ActiveChannel;
                    stimChannelReentryOK = true;
                    lock (logic.ssLock)
                    {
                        logic.settings.stimulationSettings.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannels[0] = dlg.ActiveChannel;
                    }
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// ssLock is held while the dialog is open, so other code taking ssLock waits until it
        /// closes. All five values are written back and a settings event is raised whether or not
        /// anything changed, and UpdateInputRangeValues then refills the range list for the new
        /// pre-amp state.
        /// </summary>
        protected override void OpenAdvancedSettingsDialog_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                using (AcquireAdvancedSettingsDialog dlg = new AcquireAdvancedSettingsDialog(logic.settings.PreAmpGain, logic.settings.LoopBack, logic.settings.MobiusHeartBeat, logic.settings.stimulationSettings.NumWells, logic.settings.stimulationSettings.ColorWells))
                {
                    dlg.ShowDialog();

                    logic.settings.PreAmpGain = dlg.HavePreAmp;
                    logic.settings.LoopBack = dlg.LoopBack;
                    logic.settings.MobiusHeartBeat = dlg.MobiusHeartBeat;
                    logic.settings.stimulationSettings.NumWells = dlg.NumWells;
                    logic.settings.stimulationSettings.ColorWells = dlg.ColorWells;
                    // The refill runs inside the lock and takes ssLock again on the same thread,
                    // which the re-entrant lock allows.
                    UpdateInputRangeValues();
                    FireSettingsChanged();
                }
            }
        }
    }
}
