/*
 * Edits and displays the settings of an AcquireMed64R2PacingNode through a WinForms control. The
 * settings cover acquisition timing, hardware filters and input range, channel selection, file
 * storage, and a stimulation waveform that is entered row by row in a grid and plotted on a
 * National Instruments scatter graph. Each control handler validates its input and writes into
 * logic.settings while holding logic.ssLock; it calls FireSettingsChanged when a stored value
 * changed, and it replaces invalid text with the stored value. SetSettings_OnGuiThread copies the
 * settings back into the controls, and the Update helpers redraw the grid, chart, labels and
 * enabled states. Stop events from the node arrive on another thread and are marshalled to the GUI
 * thread to show or close an abort prompt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZenbeLor.Mobius;
using ZenbeLor.Mobius.AcquireMed64R2Data;
using ZenbeLor.Mobius.Logic;
using static ZenbeLor.Mobius.Logic.Magic;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.String;
using ZenbeLor.Mobius.Nodes.Gui;
using System.IO;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

namespace ZenbeLor.Mobius.AcquireMed64R2PacingData {
    /// <summary>
    /// GUI user controls and logic controller for an AcquireMed64R2PacingNode.
    /// </summary>
	public class AcquireMed64R2PacingGui : BaseNodeGui, INodeUi {
        #region Fields

        /// <summary>
        /// Upper bound for every stimulator index this class accepts, so valid indexes are 0 and 1.
        /// Indexes at or above it that come from settings or from the combo box are either rejected
        /// or mapped to 0.
        /// </summary>
        const int nStimulators = 2; // TecellaF1 has two stim electrodes

        /// <summary>
        /// Samples per second used to turn remaining point counts into times: 1000 / 20000 gives
        /// 0.05 ms per point.
        /// </summary>
        const double kScanTotalSampleRate = 20000.0;

        /// <summary>
        /// Cleared while code sets StimChannelComboBox itself.
        /// StimChannelComboBox_SelectedIndexChanged then returns at once instead of writing the
        /// same channel back and firing a settings change.
        /// </summary>
        bool stimChannelReentryOK = true;
        /// <summary>
        /// Grid row under the last right-click on a data cell. The delete and insert menu items act
        /// on this row, not on the grid's current selection.
        /// </summary>
        int stimGridRightClickRow;

        /// <summary>
        /// Typed view of the node passed to the constructor. Its settings and ssLock are the shared
        /// state that every handler reads and writes.
        /// </summary>
        AcquireMed64R2PacingNode logic;

        /// <summary>
        /// The open abort prompt, or null when none is shown. The stop-executed path uses it to
        /// close a prompt the user has not answered.
        /// </summary>
        AbortWarningDialog abortWarningDialog;

        /// <summary>
        /// Index of the stimulation step (tab) whose settings the stimulation controls show and
        /// edit. Only tabControl1_SelectedIndexChanged changes it.
        /// </summary>
        int selectedStimStep;
        /// <summary>
        /// Step and stimulator recorded by the copy menu item. Paste reads the stimulator pattern
        /// at these indexes when paste runs, so edits made between copy and paste are carried over.
        /// </summary>
        int copyAndPasteSelectedStimStep;
        int copyAndPasteSelectedStimulator;

        #endregion

        #region Designer Fields

        System.Windows.Forms.GroupBox SessionDurationGroupBox;
        System.Windows.Forms.Label label4;
        System.Windows.Forms.Label label3;
        System.Windows.Forms.Label label2;
        System.Windows.Forms.ComboBox DurationSecondsComboBox;
        System.Windows.Forms.ComboBox DurationMinutesComboBox;
        System.Windows.Forms.ComboBox DurationHoursComboBox;
        System.Windows.Forms.GroupBox GeneralGroupBox;
        System.Windows.Forms.Label LowCutLabel;
        System.Windows.Forms.ComboBox LowCutComboBox;
        System.Windows.Forms.GroupBox StimGroupBox;
        System.Windows.Forms.ComboBox StimulatorComboBox;
        System.Windows.Forms.DataGridView StimWaveformParamsGridView;
        System.Windows.Forms.Label label14;
        System.Windows.Forms.ComboBox GainComboBox;
        System.Windows.Forms.TextBox ActiveChannelsTextBox;
        System.Windows.Forms.Label StimRepetitionsLabel;
        System.Windows.Forms.Label label17;
        System.Windows.Forms.Label label24;
        System.Windows.Forms.ComboBox IntervalEveryHoursComboBox;
        System.Windows.Forms.Label label9;
        System.Windows.Forms.ComboBox IntervalEverySecondsComboBox;
        System.Windows.Forms.Label label7;
        System.Windows.Forms.ComboBox IntervalEveryMinutesComboBox;
        System.Windows.Forms.TextBox FilenameTextBox;
        System.Windows.Forms.GroupBox groupBox1;
        System.Windows.Forms.Label label1;
        System.Windows.Forms.ComboBox NumTracesComboBox;
        System.Windows.Forms.ContextMenuStrip StimGridContextMenuStrip;
        System.ComponentModel.IContainer components;
        System.Windows.Forms.ToolStripMenuItem DeleteRowToolStripMenuItem;
        System.Windows.Forms.Label AcqTraceDurationLabel;
        System.Windows.Forms.Label label8;
        System.Windows.Forms.Label label6;
        System.Windows.Forms.Label label5;
        System.Windows.Forms.Label label10;
        System.Windows.Forms.Label AcqTraceNumberLabel;
        System.Windows.Forms.GroupBox groupBox3;
        System.Windows.Forms.Label OutTraceNumberLabel;
        System.Windows.Forms.GroupBox groupBox2;
        System.Windows.Forms.Label label15;
        System.Windows.Forms.Label OutTraceDurationLabel;
        System.Windows.Forms.Label label20;
        System.Windows.Forms.CheckBox StimPatternEnabledCheckBox;
        System.Windows.Forms.ComboBox StimRepetitionsComboBox;
        System.Windows.Forms.Button ActiveChannelsBrowseButton;
        System.Windows.Forms.Label OneRepDurationLabel;
        System.Windows.Forms.Label TotalDurationLabel;
        System.Windows.Forms.TabControl tabControl1;
        System.Windows.Forms.TabPage tabPage1;
        System.Windows.Forms.Panel panel1;
        System.Windows.Forms.Panel panel2;
        System.Windows.Forms.CheckBox ContinuousCheckBox;
        System.Windows.Forms.ComboBox LastPulseComboBox;
        System.Windows.Forms.Label AmplitudeIncrementLabel1;
        System.Windows.Forms.Label labelF1;
        System.Windows.Forms.CheckBox StimulatorEnabledCheckBox;
        System.Windows.Forms.Label Legendlabel;
        System.Windows.Forms.Label label13;
        System.Windows.Forms.CheckBox StorageEnabledCheckBox;
        System.Windows.Forms.ToolTip AcquireToolTip;
        System.Windows.Forms.ToolStripMenuItem clearAllToolStripMenuItem;
        System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        System.Windows.Forms.ToolStripMenuItem copyAllToolStripMenuItem;
        System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        System.Windows.Forms.ToolStripMenuItem insertAboveSelectedRowToolStripMenuItem;
        System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        System.Windows.Forms.Panel StimPanel;
        NationalInstruments.UI.WindowsForms.ScatterGraph StimScatterGraph;
        NationalInstruments.UI.ScatterPlot scatterPlot1;
        NationalInstruments.UI.XAxis xAxis2;
        NationalInstruments.UI.YAxis yAxis2;
        NationalInstruments.UI.ScatterPlot scatterPlot2;
        NationalInstruments.UI.ScatterPlot scatterPlot3;
        NationalInstruments.UI.ScatterPlot scatterPlot4;
        System.Windows.Forms.Label labelV1;
        System.Windows.Forms.Panel StimControlsPanel;
        System.Windows.Forms.Panel LegendPanel;
        System.Windows.Forms.Panel StimChartPanel;
        System.Windows.Forms.Button MinusButton;
        System.Windows.Forms.Button PlusButton;
        System.Windows.Forms.CheckBox LastPulseCheckBox;
        System.Windows.Forms.DataGridViewComboBoxColumn Column1;
        System.Windows.Forms.DataGridViewTextBoxColumn Column2;
        System.Windows.Forms.DataGridViewTextBoxColumn Column3;
        System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        System.Windows.Forms.ComboBox HighCutComboBox;
        System.Windows.Forms.Label label11;
        System.Windows.Forms.Panel panel3;
        System.Windows.Forms.Label labelF2;
        System.Windows.Forms.Panel panel4;
        System.Windows.Forms.Label labelV2;
        System.Windows.Forms.Label label16;
        System.Windows.Forms.Label label12;
        System.Windows.Forms.ComboBox StimChannelComboBox;
        System.Windows.Forms.Button StimChannelDialogButton;
        System.Windows.Forms.ComboBox AppendingsComboBox;

        #endregion

        #region Construction

        /// <summary>
        /// Creates no controls and leaves logic null, while every other member of this class uses
        /// logic or the designer fields.
        /// </summary>
        public AcquireMed64R2PacingGui() {
		}

        /// <summary>
        /// Instantiate the GUI
        /// </summary>
        /// <param name="nodeLogic"></param>
		public AcquireMed64R2PacingGui(BaseNodeLogic nodeLogic)
			: base(nodeLogic) {
				// ctor() of the base BaseNodeGui class  instantiates the 
				// logic controler and assigns it to the "logic" field....
			logic = (AcquireMed64R2PacingNode) nodeLogic;

			// The controls must exist before ShowDefaultWaveform adds the first grid row and
			// before SetSettings fills the controls from the node. The stop events are subscribed
			// last.
			InitializeComponent();
            ShowDefaultWaveform();
            
			SetSettings();

			// subscribe to be notified of the acquisition stopping and aborting
			logic.StopRequested += logic_StopRequested;
			logic.StopExecuted += logic_StopExecuted;

            // The chart background takes the protocol's chart colour once, at construction.
            StimScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
		}

        #endregion

        void ShowDefaultWaveform() {
            // Gives the user an empty row for the first segment. The grid's AllowUserToAddRows is
            // false, so blank rows come only from code such as this and UpdateDataGrid.
            StimWaveformParamsGridView.Rows.Add(); // add a row to start with
        }

        #region Abort Step

        /// <summary>
        /// Raised by the node when a stop is requested. InvokeRequired is true off the GUI thread.
        /// BeginInvoke queues the prompt on the GUI thread and returns without waiting, so the
        /// raising thread is not held until the modal dialog closes.
        /// </summary>
        void logic_StopRequested(object sender, EventArgs e) {
            // this is an alset. It will be delivered on the background thread; convert to GUI thread...
            if ( InvokeRequired ) {
                BeginInvoke((MethodInvoker) AbortMessageBox);
            }
            else {
                AbortMessageBox();
            }
        }

        /// <summary>
        /// Raised when the stop has completed, and marshalled the same way. Closing the prompt here
        /// makes the pending ShowDialog in AbortMessageBox return, so no prompt stays open for a
        /// stop that has already run.
        /// </summary>
        void logic_StopExecuted(object sender, EventArgs e) {
            // this is an alset. It will be delivered on the background thread; convert to GUI thread...
            if ( InvokeRequired ) {
                BeginInvoke((MethodInvoker) CloseAbortMessageBox);
            }
            else {
                CloseAbortMessageBox();
            }
        }

        /// <summary>
        /// Shows the modal abort prompt and asks the node to abort only when the user picked Abort.
        /// ShowDialog blocks this GUI-thread call but keeps pumping messages, so a queued
        /// CloseAbortMessageBox can run meanwhile and set abortWarningDialog to null. The null
        /// check covers that case.
        /// </summary>
        void AbortMessageBox() {
            double sampleRate;
            double msUntilDone;
            bool doingInterval;
            lock ( logic.ssLock ) {
                sampleRate = kScanTotalSampleRate;
                msUntilDone = TimeSpan.FromMilliseconds(1000.0/sampleRate*logic.OutNumRemainingPoints).TotalMilliseconds;
                doingInterval = logic.settings.DoingInterval;
            }

            abortWarningDialog = new AbortWarningDialog();
            abortWarningDialog.ShowDialog();
            if ( (abortWarningDialog != null) 
                && (abortWarningDialog.DialogResult == DialogResult.Abort) 
                ) { // make sure not: OK because Close() fires "Cancel", should reconsider this
                logic.RequestAbort();
            }
            // Disposes the prompt after either outcome, so abortWarningDialog is null again for
            // the next stop request.
            CloseAbortMessageBox();
        }

        /// <summary>
        /// Closing, disposing and clearing the field mean that a second call, or a call with no
        /// prompt open, does nothing.
        /// </summary>
        void CloseAbortMessageBox() {
            // forcibly close the MessageBox dialog first
            if ( abortWarningDialog != null ) {
                abortWarningDialog.Close();
                abortWarningDialog.Dispose();
                abortWarningDialog = null;
            }
        }

        #endregion

		#region Update Acquire Settings

		/// <summary>
		/// Update for Counter Total and Counter Left entries
		/// </summary>
		protected override void UpdateDisplay_OnGuiThread() {
			// Refreshes both the acquired and the analyzed counters. Both use the same conversion
			// from remaining points to time.
			UpdateAcqPositionDisplay();
			UpdateOutPositionDisplay();
		}

		/// <summary>
		/// Updates displayed time left and scan number
		/// </summary>
		private void UpdateAcqPositionDisplay() {
			// The trace number is shown one higher, so trace 0 reads as 1. Remaining time is 0.05
			// ms per point: 1,200,000 points give 60,000 ms, shown as 0:01:00. Hours come from
			// TotalHours cast to int, so spans over a day do not wrap back to zero.
			AcqTraceNumberLabel.Text = (logic.AcqNumTrace + 1).ToString();
			double sampleRate;
			TimeSpan timeLeft;
			lock ( logic.ssLock ) {
				sampleRate = kScanTotalSampleRate;
				timeLeft = TimeSpan.FromMilliseconds(1000.0/sampleRate*logic.AcqNumRemainingPoints);
			}
			AcqTraceDurationLabel.Text = string.Format("{0}:{1:00}:{2:00}",
				(int) timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);
		}

        /// <summary>
        /// Updates displayed time left and scan number
        /// </summary>
        private void UpdateOutPositionDisplay() {
            // Same calculation as UpdateAcqPositionDisplay, driven by the output counters
            // OutNumTrace and OutNumRemainingPoints.
            OutTraceNumberLabel.Text = (logic.OutNumTrace + 1).ToString();
            double sampleRate;
            TimeSpan timeLeft;
            lock (logic.ssLock) {
                sampleRate = kScanTotalSampleRate;
                timeLeft = TimeSpan.FromMilliseconds(1000.0 / sampleRate * logic.OutNumRemainingPoints);
            }
            OutTraceDurationLabel.Text = string.Format("{0}:{1:00}:{2:00}",
                (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);
        }


        /// <summary>
        /// Update the stim tabs displayed the 'enabled' state of the stim patterns.
        /// </summary>
        void UpdateStimControlsEnabledState() {
            // Ties every per-stimulator control to the selected step's Enabled flag. The
            // last-pulse interval, appendings and repetitions boxes also require continuous output
            // to be off, since turning continuous on fixes repetitions at one. A disabled step
            // also greys the grid background.
            bool stepEnabled;
            lock ( logic.ssLock ) {
                stepEnabled = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;
            }

            LastPulseComboBox.Enabled = stepEnabled && !ContinuousCheckBox.Checked;
            AppendingsComboBox.Enabled = stepEnabled && !ContinuousCheckBox.Checked;
            ContinuousCheckBox.Enabled = stepEnabled;
            LastPulseCheckBox.Enabled = stepEnabled;
            StimulatorComboBox.Enabled = stepEnabled;
            StimulatorEnabledCheckBox.Enabled = stepEnabled;
            StimChannelDialogButton.Enabled = stepEnabled;
            StimRepetitionsComboBox.Enabled = stepEnabled && !ContinuousCheckBox.Checked;
            StimChannelComboBox.Enabled = stepEnabled;
            StimWaveformParamsGridView.Enabled = stepEnabled;
            PlusButton.Enabled = stepEnabled;
            MinusButton.Enabled = stepEnabled;
            StimWaveformParamsGridView.BackgroundColor = stepEnabled
                ? SystemColors.Window
                : SystemColors.Control;
        }

        /// <summary>
        /// Enables the user interface on the GUI thread while the logic system is disabled.
        /// </summary>
        protected override void EnableControls_OnGuiThread() {
			// store files...
            FilenameTextBox.Enabled = true;
            StorageEnabledCheckBox.Enabled = true;

			// DAQ settings...
            ActiveChannelsTextBox.Enabled = true;
            GainComboBox.Enabled = true;
            DurationHoursComboBox.Enabled = true;
            DurationMinutesComboBox.Enabled = true;
            DurationSecondsComboBox.Enabled = true;
            NumTracesComboBox.Enabled = true;
            // The interval boxes follow the trace count rather than being forced on: with
            // NumTraces equal to 1 they stay disabled.
            UpdateIntervalSettingsEnabledState();
            LowCutComboBox.Enabled = true;
            HighCutComboBox.Enabled = true;
            ActiveChannelsBrowseButton.Enabled = true;
            LastPulseComboBox.Enabled = true;
            AppendingsComboBox.Enabled = true;

            // The stimulation controls are enabled here without consulting the step's Enabled or
            // continuous flags. UpdateStimControlsEnabledState applies those rules when settings
            // are loaded or a tab changes.
            ContinuousCheckBox.Enabled = true;
            LastPulseCheckBox.Enabled = true;
            StimulatorComboBox.Enabled = true;
            StimulatorEnabledCheckBox.Enabled = true;
            StimChannelDialogButton.Enabled = true;

            StimRepetitionsComboBox.Enabled = true;
            StimChannelComboBox.Enabled = true;
            StimWaveformParamsGridView.Enabled = true;
            PlusButton.Enabled = true;
            MinusButton.Enabled = true;
            StimWaveformParamsGridView.BackgroundColor = SystemColors.Window;
        }

        /// <summary>
        /// Disables the user interface on the GUI thread while the logic system is enabled.
        /// </summary>
        protected override void DisableControls_OnGuiThread() {
			// store files...
            FilenameTextBox.Enabled = false;
            // Turns off every editable control, including the interval boxes whatever the trace
            // count, so the user cannot edit settings while the node runs.
            StorageEnabledCheckBox.Enabled = false;

			// DAQ settings...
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
            StimulatorEnabledCheckBox.Enabled = false;

            StimChannelDialogButton.Enabled = false;

            LastPulseComboBox.Enabled = false;
            AppendingsComboBox.Enabled = false;

            ContinuousCheckBox.Enabled = false;
            LastPulseCheckBox.Enabled = false;
            StimulatorComboBox.Enabled = false;
            StimulatorEnabledCheckBox.Enabled = false;
            StimRepetitionsComboBox.Enabled = false;
            StimChannelComboBox.Enabled = false;
            StimWaveformParamsGridView.Enabled = false;
            PlusButton.Enabled = false;
            MinusButton.Enabled = false;
            StimWaveformParamsGridView.BackgroundColor = SystemColors.Control;
        }

        /// <inheritdoc />
        protected override void SetSettings_OnGuiThread() {
            // Copies the stored settings into the controls in one locked pass, so the values shown
            // come from a single snapshot. Setting Text or Checked can raise the controls' change
            // handlers; those compare against the stored value before storing. The lock is
            // re-entrant on this thread, so handlers that take ssLock again do not deadlock.
            lock ( logic.ssLock ) {
                // Only the file-name part is displayed. The stored FilenameModifier can hold a
                // full path chosen in the browse dialog.
                FilenameTextBox.Text = Path.GetFileName(logic.settings.FilenameModifier);
                StorageEnabledCheckBox.Checked = logic.settings.EnableStorageAcquireNode;
                
                LowCutComboBox.Text = logic.settings.LowCutFilter_Hz.ToString();
                HighCutComboBox.Text = logic.settings.HighCutFilter_Hz.ToString();
                // The channel mask is shown in StringDefinedBoolArray's text form.
                // ActiveChannelsTextBox_Leave parses the same form back into 64 entries.
                ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);
                DurationHoursComboBox.Text = logic.settings.DurationHours.ToString();
                DurationMinutesComboBox.Text = logic.settings.DurationMinutes.ToString();
                DurationSecondsComboBox.Text = logic.settings.DurationSeconds.ToString();
                NumTracesComboBox.Text = logic.settings.NumTraces.ToString();
                IntervalEveryHoursComboBox.Text = logic.settings.IntervalEveryHours.ToString();
                IntervalEveryMinutesComboBox.Text = logic.settings.IntervalEveryMinutes.ToString();
                IntervalEverySecondsComboBox.Text = logic.settings.IntervalEverySeconds.ToString();

                // The step check box here reflects the selected stimulator's Enabled flag.
                StimPatternEnabledCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Enabled;

                // validate UI settings...
                int selectedIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                // An out-of-range stored index falls back to stimulator 0; for example, a stored 3
                // selects index 0. Setting SelectedIndex raises
                // StimulatorComboBox_SelectedIndexChanged, which throws for any index outside
                // 0..1.
                StimulatorComboBox.SelectedIndex = selectedIndex>=nStimulators ? 0 : selectedIndex;

                StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                AppendingsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Appendings.ToString();
                // The target channel is stored zero-based and shown one-based, so a stored 0
                // appears as 1.
                StimChannelComboBox.Text = (logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel + 1).ToString();
                LastPulseComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseLeadIn_ms.ToString();
                LastPulseCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseOn;
                ContinuousCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput;

                // Rebuilds the input-range list for the current pre-amp setting before the gain is
                // selected below, so the index chosen refers to the right list.
                UpdateInputRangeValues(); // make sure we show the values consistent to the QAmp_PreAmpGain setting

                // we are still inside the lock, so the adding of items to the GainComboBox will pulse() the logic
                // thread with OnSettingsChanged() events!!!
                bool found = true;
                // Selects the entry whose position matches settings.Gain in AmadeusAmp.Gains,
                // provided the list has that many items. The flag named found stays true when no
                // match was made, and index 0 is chosen then. Example: Gain equal to Gains[2] with
                // five items selects index 2.
                for ( int x = 0; x < AmadeusAmp.Gains.Length; ++x ) {
                    if ( logic.settings.Gain == AmadeusAmp.Gains[x] 
                        && GainComboBox.Items.Count > x ) {
                        GainComboBox.SelectedIndex = x;
                        found = false;
                        break;
                    }
                }
                if ( found ) {
                    GainComboBox.SelectedIndex = 0;
                }
            }
           
            // With the controls filled, the grid, chart, duration labels, enabled states and tab
            // captions are rebuilt from the same settings.
            UpdateDataGrid();
            UpdateStimDisplay(false);
            UpdateDurationLabels();
            UpdateIntervalSettingsEnabledState();
            UpdateStimControlsEnabledState();
            UpdateStimTabsText();
        }

        /// <summary>
        /// Display the current waveform settings 
        /// </summary>
        void UpdateDataGrid() {
            // update my HoldingModuleIMemento from my logic...
            WaveParams waveParams;
            // Reads the wave parameters under the lock and fills the grid after releasing it.
            lock ( logic.ssLock ) {
                waveParams = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
            }
              
            StimWaveformParamsGridView.Rows.Clear();
            int numSegments = waveParams.NumSegments;
            // Adds one row per segment plus a trailing blank row for entering the next segment, so
            // 3 segments give 4 rows. Durations and amplitudes are shown with two decimals; for
            // example, 1.5 appears as 1.50.
            StimWaveformParamsGridView.Rows.Add(numSegments + 1);
            for ( int i = 0; i < numSegments; i++ ) {
                var segment = waveParams.GetSegment_cpy(i);
                StimWaveformParamsGridView.Rows[i].Cells[0].Value = segment.Type.ToString();
                StimWaveformParamsGridView.Rows[i].Cells[1].Value = string.Format("{0:0.00}", segment.Duration_ms);
                StimWaveformParamsGridView.Rows[i].Cells[2].Value = string.Format("{0:0.00}", segment.Amplitude_uA);
            }
        }

        /// <summary>
        /// Refreshes the pulse-duration label and raises warning message boxes. The warnings appear
        /// each time this method runs while their condition holds, which includes after every
        /// completed grid edit.
        /// </summary>
        void UpdateDurationLabels() {
            WaveParams waveParams;
            bool continuousOutput;
            lock ( logic.ssLock ) {
                waveParams = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy;
                continuousOutput = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput;
            }

            // The total waveform duration is rounded to two decimals. With continuous output the
            // all-pulses figure is shown as -- instead.
            double oneRepDuration_ms = Math.Round(waveParams.Duration_ms, 2);
            double firstPulseDuration = waveParams.GetFirstPulseDuration();

            OneRepDurationLabel.Text = string.Format(" Single pulse = {0:#.##} ms \n All pulses = {1:#.##} ms", string.Format("{0:0.00}", firstPulseDuration), continuousOutput ? "--" : string.Format("{0:0.00}", oneRepDuration_ms));

            double pulseTotalDurationMs = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy.Duration_ms; // set in FORTE in MakeWaveform(), updated above in GetStimWaveform()
            // The whole stimulation waveform must fit within the trace; for example, a 1500 ms
            // waveform with a 1 s trace triggers this warning.
            if ( pulseTotalDurationMs > logic.settings.DurationTotalMilliseconds ) {
                MessageBox.Show("Warning: Your stimulation waveform duration is > the trace duration! You are not allowed to stimulate longer than you acquire. \n" +
                    "You must increase the Trace Duration setting so that it is >= to your total stimulation waveform duration (all reps), or reduce the duration of the stimulation waveform. \n" +
                    "If you do not, the tail of your stimulation waveform will be cut off so the stimulation waveform is as long as the trace duration."
                                );
            }

            int numSegsWithProtocolMaxLengthSegSubst = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_cpy.NumTecellaSegments;
            // Compares the waveform's NumTecellaSegments with AmadeusAmp.MaxStimPatternSegments
            // and warns when the count exceeds it.
            if ( numSegsWithProtocolMaxLengthSegSubst > AmadeusAmp.MaxStimPatternSegments ) {
                MessageBox.Show("Warning: Your stimulation waveform is too long - there are more than 64 segements where each pulse adds two segments and each const adds one. The extra segments you are adding will not be output.");
            }

            // In continuous mode the pattern is treated as repeatable at most 32767 times. A 2 ms
            // pattern therefore reaches 65,534 ms, so a 70,000 ms trace triggers the warning.
            const double protocolMaxNumLengthSegs = 32767.0;
            double maxStimLengthDuration_ms = pulseTotalDurationMs * protocolMaxNumLengthSegs;
            if ( continuousOutput && logic.settings.DurationTotalMilliseconds > maxStimLengthDuration_ms ) {
                MessageBox.Show("Warning: Cannot stimulate to end of acquisition period! The maximum number of stim pattern repetitions is 32,385. " +
                    "When your stim pattern of duration " + pulseTotalDurationMs + " ms is repeated this many times, it is " + maxStimLengthDuration_ms + " ms long, " +
                    "which does not reach the end of the " + logic.settings.DurationTotalMilliseconds + " ms acquisition period. " +
                    "Try creating a longer initial stim pattern by adding more const and pulse segments."
                                );
            }
        }

        /// <summary>
        /// Plots the resulting stimulation.
        /// </summary>
        void PlotStimDisplay(int stimulatorIndex) {
            // first check for valid arguments...
            if ( stimulatorIndex < 0 || stimulatorIndex >= nStimulators ) {
                return;
            }

            // retrieve the X and Y values from the current tab...
            double[] xvals;
            double[] yvals;
            // Draws one stimulator's waveform for the selected step. GetStimXYVals fills xvals and
            // yvals for that step and stimulator.
            logic.settings.stimulation.GetStimXYVals(out xvals, out yvals, selectedStimStep, stimulatorIndex);

            // display the new waveform...
            if ( xvals == null || yvals == null || xvals.Length < 1 ) {
                // Clears the plot when there is no data, so an earlier waveform does not stay on
                // screen.
                StimScatterGraph.Plots[stimulatorIndex].ClearData();
                return; // end of function...
            }

            // Appends one point so the last level gets a visible width: the new x continues the
            // last spacing and y repeats the last value. Example: x {0, 1, 3}, y {0, 50, 0}
            // becomes x {0, 1, 3, 5}, y {0, 50, 0, 0}. The step uses the last two x values, so it
            // needs at least two points.
            var lenPlus = xvals.Length + 1;
            Array.Resize(ref xvals, lenPlus);
            Array.Resize(ref yvals, yvals.Length + 1);
            int i = lenPlus - 1; // index of the new last element ...
            xvals[i] = 2 * xvals[i - 1] - xvals[i - 2];
            yvals[i] = yvals[i - 1];

            StimScatterGraph.Plots[stimulatorIndex].LineStep = LineStep.XYStep;
            StimScatterGraph.Plots[stimulatorIndex].PlotXY(xvals, yvals);
        }

        /// <summary>
        /// Computes the limits of the axes based on the x and y vals passed in.
        /// </summary>
        void ComputeAxesLimits(int stimulatorIndex, out double xMax, out double yMin, out double yMax) {
            // Returns the largest x and the y extremes of one stimulator's waveform for the
            // selected step. All three start at 0, so the range always includes zero: a waveform
            // entirely at +20 uA gives yMin 0 and yMax 20. An invalid index or empty data leaves
            // all three at 0.
            xMax = 0.0;
            yMin = 0.0;
            yMax = 0.0;

            // first check for valid arguments...
            if ( stimulatorIndex < 0 || stimulatorIndex >= nStimulators ) {
                return;
            }

            // retrieve the X and Y values from the current tab...
            double[] xvals;
            double[] yvals;
            logic.settings.stimulation.GetStimXYVals(out xvals, out yvals, selectedStimStep, stimulatorIndex);

            if ( xvals == null || yvals == null || xvals.Length < 1 ) {
                return; // end of function...
            }

            var len = xvals.Length;
            for ( int i = 0; i < len; i++ ) {
                if ( xvals[i] > xMax ) {
                    xMax = xvals[i];
                }
                if ( yvals[i] < yMin ) {
                    yMin = yvals[i];
                }
                else if ( yvals[i] > yMax ) {
                    yMax = yvals[i];
                }
            }
            // Rounds the right edge up to a whole unit, so 12.3 becomes 13.
            xMax = Math.Ceiling(xMax);
        }

        /// <summary>
        /// Update the interface for the selected stimulator.
        /// </summary>
        void UpdateStimDisplay(bool zoomCurrent) {
            // retrieve the values we will need...
            int selectedStimulatorIndex;
            bool selectedStepEnabled;
            bool[] displayStimulators = {false, false};
            // Decides under the lock which stimulators count for axis scaling: every enabled one
            // when zoomCurrent is false, or only the selected one, if enabled, when it is true.
            // Only the selected stimulator is plotted, and only when its step is enabled. The
            // others are cleared, though enabled ones still widen the axes.
            lock ( logic.ssLock ) {
                selectedStimulatorIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                selectedStepEnabled = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled;
                bool selectedEnabled = logic.settings.stimulation.GetStimStep_ref(selectedStimStep)
                    .Stimulators_ref[selectedStimulatorIndex].Enabled;
                if ( !zoomCurrent ) { // not currently zoomed, so we plot all
                    for ( int j = 0; j < nStimulators; j++ ) {
                        if ( logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[j].Enabled ) {
                            displayStimulators[j] = true;
                        }
                    }
                }
                else { // currently are zoomed, so just need to plot the current one...
                    for ( int j = 0; j < nStimulators; j++ ) {
                        if ( logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[j].Enabled
                            && j == selectedStimulatorIndex ) {
                            displayStimulators[j] = true;
                        }
                    }
                }
            }

            double xMax = 0.0;
            double yMin = 0.0;
            double yMax = 0.0;
            // Merges the per-stimulator limits. Each stimulator's limits start at zero, so the
            // merged limits also begin at 0.
            for ( int j = 0; j < nStimulators; j++ ) {
                //it's enabled to display, so make the adjustments for it and plot it...
                if ( displayStimulators[j] ) {
                    double x, yMin1, yMax1;

                    // compute the limits against the currently enabled stimulators...
                    ComputeAxesLimits(j, out x, out yMin1, out yMax1);
                    xMax = Math.Max(xMax, x);
                    yMin = Math.Min(yMin, yMin1);
                    yMax = Math.Max(yMax, yMax1);
                }
                // if it's the currently enabled one
                // (and not currently locked out)...
                if ( j == selectedStimulatorIndex && displayStimulators[j]
                    && selectedStepEnabled != false ) {
                    // draw it...
                    PlotStimDisplay(j);
                }
                // not the currently enabled...
                else {
                    StimScatterGraph.Plots[j].ClearData();
                }
            }
            // The x range runs from 0 to the last x value. With no data xMax stays 0 and a 0..1
            // range is used instead.
            double rightMargin = xMax;
            if ( 0.0 < rightMargin ) {
                NationalIntrumentsAids.SafeSetXRange(StimScatterGraph, 0, rightMargin); // try to use 'hard checks' on graph max/min.  SafeSetXRange() handles any errors.
            }
            else {
                NationalIntrumentsAids.SafeSetXRange(StimScatterGraph, 0, 1.0); // try to use 'hard checks' on graph max/min.  SafeSetXRange() handles any errors.
            }
            // Adds 10% of the amplitude span above and below: yMin -50 and yMax 100 give a span of
            // 150 and a range from -65 to 115. A flat or empty waveform has zero span, the two
            // margins coincide, and the -1..1 default applies.
            double ampRange = yMax - yMin;
            double topMargin = yMax + 0.1 * ampRange;
            double bottomMargin = yMin - 0.1 * ampRange;
            // set to a reasonable default if the bottom was in fact raised above the 
            // top...
            if ( bottomMargin < topMargin ) {
                NationalIntrumentsAids.SafeSetYRange(StimScatterGraph, bottomMargin, topMargin); // try to use 'hard checks' on graph max/min.  SafeSetYRange() handles any errors.
            }
            else {
                NationalIntrumentsAids.SafeSetYRange(StimScatterGraph, -1.0, 1.0); // try to use 'hard checks' on graph max/min.  SafeSetYRange() handles any errors.
            }
        }

        /// <summary>
        /// A double-click rescales the axes to the selected stimulator only, replacing any zoom or
        /// pan made with the graph's interaction modes.
        /// </summary>
        private void StimScatterGraph_MouseDoubleClick(object sender, MouseEventArgs e) {
            // reset the zoom - double click on graph to zoom to our current wave form...
            UpdateStimDisplay(true);
        }

        #region Update Acquire Settings Event Handlers

        /// <summary>
        /// Pushes any edit still pending in a control into settings by calling each commit handler
        /// directly, as if the user had left the field. EndEdit commits an open grid cell, which
        /// raises CellEndEdit. The filter and gain boxes are drop-down lists and commit on
        /// selection.
        /// </summary>
        protected override void FlushModifications_OnGuiThread() {
            ActiveChannelsTextBox_Leave(this, null);
            DurationHoursComboBox_SelectedIndexChanged(this, null);
            DurationMinutesComboBox_SelectedIndexChanged(this, null);
            DurationSecondsComboBox_SelectedIndexChanged(this, null);
            NumTracesComboBox_SelectedIndexChanged(this, null);
            IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
            IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
            IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
            StimRepetitionsComboBox_SelectedIndexChanged(this, null);
            LastPulseComboBox_SelectedIndexChanged(this, null);
            StimWaveformParamsGridView.EndEdit();
            FilenameTextBox_Leave(this, EventArgs.Empty);
        }

        /// <summary>
        /// Commits the channel text only when it differs from the stored mask's text form. The text
        /// is parsed into 64 flags, stored, and written back in canonical form. A different
        /// spelling of the same mask is therefore stored and reported once, after which the text
        /// matches.
        /// </summary>
        void ActiveChannelsTextBox_Leave(object sender, EventArgs e) {
            string oldEntry;
            lock ( logic.ssLock ) {
                oldEntry = StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);
            }
            if ( oldEntry != ActiveChannelsTextBox.Text ) {
                var newval = StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, 64);
                lock ( logic.ssLock ) {
                    logic.settings.ActiveChannels_cpy = newval;
                }
                ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(newval);
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Enter commits the text without leaving the box; other keys are ignored here.
        /// </summary>
        void ActiveChannelsTextBox_KeyDown(object sender, KeyEventArgs e) {
            if ( e.KeyCode != Keys.Enter ) {
                return;
            }
            ActiveChannelsTextBox_Leave(this, null);
        }

        /// <summary>
        /// The combo index maps directly into AmadeusAmp.Gains, and an index beyond that array is
        /// ignored. The change is reported on every accepted selection, whether or not the value
        /// differs.
        /// </summary>
        void GainComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            if ( GainComboBox.SelectedIndex < AmadeusAmp.Gains.Length ) {
                logic.settings.Gain = AmadeusAmp.Gains[GainComboBox.SelectedIndex];
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Parses with the current culture and stores and reports the value only when it differs
        /// from the stored one.
        /// </summary>
        void HighCutComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            double newval;
            if ( double.TryParse(HighCutComboBox.Text, out newval) ) {
                double oldVal;
                lock ( logic.ssLock ) {
                    oldVal = logic.settings.HighCutFilter_Hz;
                }
                if ( oldVal != newval ) {
                    lock ( logic.ssLock ) {
                        logic.settings.HighCutFilter_Hz = newval;
                    }
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Parses with the invariant culture, so entries such as 0.1 read the same in every locale.
        /// A different value is stored and reported.
        /// </summary>
        void LowCutComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            double newval;
            if ( double.TryParse(LowCutComboBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out newval) ) {
                double oldVal;
                lock ( logic.ssLock ) {
                    oldVal = logic.settings.LowCutFilter_Hz;
                }
                if ( oldVal != newval ) {
                    lock ( logic.ssLock ) {
                        logic.settings.LowCutFilter_Hz = newval;
                    }
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Accepts whole hours from 0 to 10000. Anything else, including empty or non-numeric text,
        /// is replaced by the stored hours. A valid value fires a settings change only if it
        /// differs from the stored one, and the minute, second, interval and trace-count handlers
        /// follow the same pattern with their own ranges.
        /// </summary>
        void DurationHoursComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            int newval;
            if ( !int.TryParse(DurationHoursComboBox.Text, out newval) || newval<0 || newval>10000) {
                lock ( logic.ssLock ) {
                    DurationHoursComboBox.Text = logic.settings.DurationHours.ToString();
                }
                return;
            }
            bool changed = false;
            lock ( logic.ssLock ) {
                if ( newval != logic.settings.DurationHours ) {
                    logic.settings.DurationHours = newval;
                    changed = true;
                }
            }
            if ( changed ) {
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Leaving the box or pressing Enter commits typed text, since typing into a combo box does
        /// not change its SelectedIndex.
        /// </summary>
        void DurationHoursComboBox_Leave(object sender, EventArgs e) {
            DurationHoursComboBox_SelectedIndexChanged(this, null);
        }

        void DurationHoursComboBox_KeyDown(object sender, KeyEventArgs e) {
            if ( e.KeyCode != Keys.Enter ) {
                return;
            }
            DurationHoursComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Accepts whole minutes from 0 to 59.
        /// </summary>
        void DurationMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            int newval;
            if ( !int.TryParse(DurationMinutesComboBox.Text, out newval) || newval<0 || newval>59 ) {
                lock ( logic.ssLock ) {
                    DurationMinutesComboBox.Text = logic.settings.DurationMinutes.ToString();
                }
                return;
            }
            bool changed = false;
            lock ( logic.ssLock ) {
                if ( newval != logic.settings.DurationMinutes ) {
                    logic.settings.DurationMinutes = newval;
                    changed = true;
                }
            }
            if ( changed ) {
                FireSettingsChanged();
            }
        }

        void DurationMinutesComboBox_Leave(object sender, EventArgs e) {
            DurationMinutesComboBox_SelectedIndexChanged(this, null);
        }

        void DurationMinutesComboBox_KeyDown(object sender, KeyEventArgs e) {
            if ( e.KeyCode != Keys.Enter ) {
                return;
            }
            DurationMinutesComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Seconds may be fractional, from 0 up to but not including 60: 0.5 is accepted and 60 is
        /// rejected.
        /// </summary>
        void DurationSecondsComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            double newval;
            if ( !double.TryParse(DurationSecondsComboBox.Text, out newval) || newval<0 || newval>=60 ) {
                DurationSecondsComboBox.Text = logic.settings.DurationSeconds.ToString();
                return;
            }
            var changed = false;
            lock ( logic.ssLock ) {
                if ( newval != logic.settings.DurationSeconds ) {
                    logic.settings.DurationSeconds = newval;
                    changed = true;
                }
            }
            if ( changed ) {
                FireSettingsChanged();
            }
        }

        void DurationSecondsComboBox_Leave(object sender, EventArgs e) {
            DurationSecondsComboBox_SelectedIndexChanged(this, null);
        }

        void DurationSecondsComboBox_KeyDown(object sender, KeyEventArgs e) {
            if ( e.KeyCode != Keys.Enter ) {
                return;
            }
            DurationSecondsComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Accepts interval hours from 0 to 1000.
        /// </summary>
        void IntervalEveryHoursComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            int newval;
            if ( !int.TryParse(IntervalEveryHoursComboBox.Text, out newval) || newval<0 || newval>1000) {
                lock ( logic.ssLock ) {
                    IntervalEveryHoursComboBox.Text = logic.settings.IntervalEveryHours.ToString();
                }
                return;
            }
            bool changed = false;
            lock ( logic.ssLock ) {
                if ( newval != logic.settings.IntervalEveryHours ) {
                    logic.settings.IntervalEveryHours = newval;
                    changed = true;
                }
            }
            if ( changed ) {
                FireSettingsChanged();
            }
        }

        void IntervalEveryHoursComboBox_Leave(object sender, EventArgs e) {
            IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
        }

        void IntervalEveryHoursComboBox_KeyDown(object sender, KeyEventArgs e) {
            if ( e.KeyCode != Keys.Enter ) {
                return;
            }
            IntervalEveryHoursComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Accepts interval minutes from 0 to 59.
        /// </summary>
        void IntervalEveryMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            int newval;
            if ( !int.TryParse(IntervalEveryMinutesComboBox.Text, out newval) || newval<0 || newval>59 ) {
                lock ( logic.ssLock ) {
                    IntervalEveryMinutesComboBox.Text = logic.settings.IntervalEveryMinutes.ToString();
                }
                return;
            }
            var changed = false;
            lock ( logic.ssLock ) {
                if ( newval != logic.settings.IntervalEveryMinutes ) {
                    logic.settings.IntervalEveryMinutes = newval;
                    changed = true;
                }
            }
            if ( changed ) {
                FireSettingsChanged();
            }
        }

        void IntervalEveryMinutesComboBox_Leave(object sender, EventArgs e) {
            IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
        }

        void IntervalEveryMinutesComboBox_KeyDown(object sender, KeyEventArgs e) {
            if ( e.KeyCode != Keys.Enter ) {
                return;
            }
            IntervalEveryMinutesComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Interval seconds may be fractional, from 0 up to but not including 60.
        /// </summary>
        void IntervalEverySecondsComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            double newval;
            if ( !double.TryParse(IntervalEverySecondsComboBox.Text, out newval) || newval<0 || newval>=60 ) {
                lock ( logic.ssLock ) {
                    IntervalEverySecondsComboBox.Text = logic.settings.IntervalEverySeconds.ToString();
                }
                return;
            }
            var changed = false;
            lock ( logic.ssLock ) {
                if ( newval != logic.settings.IntervalEverySeconds ) {
                    logic.settings.IntervalEverySeconds = newval;
                    changed = true;
                }
            }
            if ( changed ) {
                FireSettingsChanged();
            }
        }

        void IntervalEverySecondsComboBox_Leave(object sender, EventArgs e) {
            IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
        }

        void IntervalEverySecondsComboBox_KeyDown(object sender, KeyEventArgs e) {
            if ( e.KeyCode != Keys.Enter ) {
                return;
            }
            IntervalEverySecondsComboBox_SelectedIndexChanged(this, null);
        }

        #region Stimulator

        /// <summary>
        /// Turns one edited grid row into a WaveSegment. Type, duration and amplitude are checked
        /// separately and flagged in entries, and the segment is stored only when all three are
        /// valid, so a row can be filled one cell at a time. An unparsable number is put back to
        /// the stored segment's value, or cleared for a new row.
        /// </summary>
        void StimWaveformParamsGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e) {
            var rowIndex = e.RowIndex;
            var colIndex = e.ColumnIndex;
            PDebug.Tag(this, string.Format("End edit at {0}, {1}", rowIndex, colIndex));

            var entries = new bool[3]; // Type, Duration, Amplitude...

            WaveParams waveParams;
            lock ( logic.ssLock ) {
                waveParams = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_ref;
            }
            // A null oldSegment is handled as a new row, such as the trailing blank row, rather
            // than as a replacement.
            WaveSegment oldSegment = waveParams.GetSegment_cpy(rowIndex);

            string typeStr = StimWaveformParamsGridView[0, rowIndex].Value == null ? null : StimWaveformParamsGridView[0, rowIndex].Value.ToString();

            // Only the three names offered by the type column are accepted. The type defaults to
            // Const but stays unflagged unless a name matched.
            var type = WaveSegment.SegmentType.Const;
            if ( !string.IsNullOrEmpty(typeStr) ) {
                if ( typeStr == "Const" ) {
                    type = WaveSegment.SegmentType.Const;
                    entries[0] = true;
                }
                else if ( typeStr == "Ramp" ) {
                    type = WaveSegment.SegmentType.Ramp;
                    entries[0] = true;
                }
                else if ( typeStr == "Pulse" ) {
                    type = WaveSegment.SegmentType.Pulse;
                    entries[0] = true;
                }
            }

            double duration = double.NaN;
            string durStr = StimWaveformParamsGridView[1, rowIndex].Value == null ? null : StimWaveformParamsGridView[1, rowIndex].Value.ToString();
            if ( !string.IsNullOrEmpty(durStr) ) {
                bool success = entries[1] = double.TryParse(durStr, out duration);
                if ( !success ) {
                    if ( oldSegment != null ) {
                        StimWaveformParamsGridView.Rows[rowIndex].Cells[1].Value = string.Format ("{0:0.00}", oldSegment.Duration_ms);
                    }
                    else {
                        StimWaveformParamsGridView.Rows[rowIndex].Cells[1].Value = "";
                    }
                }
            }
            if ( entries[1] ) { // duration
                // Durations snap to the nearest 0.05 ms, and then a floor of 0.1 ms applies. For
                // example, 0.37 gives 7.4 steps, rounded to 7, so 0.35; 0.02 rounds to 0 and is
                // raised to 0.1.
                const double step = 0.05;
                var div = duration/step;
                duration = Math.Round(div)*step;
                StimWaveformParamsGridView.Rows[rowIndex].Cells[1].Value = string.Format("{0:0.00}", duration);

                // For consistency with the Pacemap setup the minimum duration allowed is 0.1 ms
                if ( duration < 0.1) {
                    duration = 0.1;
                    StimWaveformParamsGridView.Rows[rowIndex].Cells[1].Value = string.Format("{0:0.00}", duration);
                }
            }

            double amplitude = double.NaN;
            string ampStr = StimWaveformParamsGridView[2, rowIndex].Value == null ? null : StimWaveformParamsGridView[2, rowIndex].Value.ToString();
            if ( !string.IsNullOrEmpty(ampStr) ) {
                bool success = entries[2] = double.TryParse(ampStr, out amplitude);
                if ( !success ) {
                    if ( oldSegment != null ) {
                        StimWaveformParamsGridView.Rows[rowIndex].Cells[2].Value = string.Format ("{0:0.00}", oldSegment.Amplitude_uA);
                    }
                    else {
                        StimWaveformParamsGridView.Rows[rowIndex].Cells[2].Value = "";
                    }
                }
            }
            // Amplitudes beyond ±100 uA are clipped with their sign kept, so -150 becomes -100.
            // Values inside the limit are kept as typed.
            const double limit = 100.0; // microamps
            if ( entries[2] && Math.Abs(amplitude) > limit ) {
                amplitude = limit*Math.Sign(amplitude);
                StimWaveformParamsGridView.Rows[rowIndex].Cells[2].Value = string.Format("{0:0.00}", amplitude);
            }

            if ( entries[0] && entries[1] && entries[2] ) {
                WaveSegment segment = new WaveSegment(type, duration, amplitude);

                // A new row appends the segment and adds a fresh blank row below it. An existing
                // row replaces the segment at the same index.
                if ( oldSegment == null ) {
                    lock ( logic.ssLock ) {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.AddSegment(segment);
                    }
                    StimWaveformParamsGridView.Rows.Add(); // add another row for the user to enter another segment
                }
                else {
                    lock ( logic.ssLock ) {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.ReplaceSegment(rowIndex, segment);
                    }

                    // Replacing one of the first three rows reruns UpdateStimulusRepsAndLastPulse
                    // with the stimulator's appendings, last-pulse flag and lead-in, as the
                    // appendings and last-pulse handlers do.
                    if ( rowIndex<3 ) {
                        waveParams = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_ref;
                        waveParams.UpdateStimulusRepsAndLastPulse(
                            logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Appendings,
                            logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseOn,
                            logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseLeadIn_ms);
                    }
                }

                // UpdateDataGrid runs last and rebuilds all rows from settings, so the grid then
                // shows the stored values as normalised above.
                FireSettingsChanged();
                UpdateDurationLabels();
                UpdateStimDisplay(false);
                UpdateDataGrid();
            }
            return;
        }

        /// <summary>
        /// Saves reference to which segment was clicked on for if we right click for copy/delete
        /// </summary>
        void StimWaveformParamsGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e) {
            // Header cells report index -1 and are ignored, so a right-click there keeps the
            // previously recorded row.
            if ( e.Button == MouseButtons.Right
                && e.ColumnIndex >= 0
                && e.RowIndex >= 0 ) {
                stimGridRightClickRow = e.RowIndex;
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Pressing Enter or leaving the box commits the typed trace count.
        /// </summary>
        void NumTracesComboBox_KeyDown(object sender, KeyEventArgs e) {
            if ( e.KeyCode != Keys.Enter ) {
                return;
            }
            NumTracesComboBox_SelectedIndexChanged(this, null);
        }

        void NumTracesComboBox_Leave(object sender, EventArgs e) {
            NumTracesComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Lets the user pick or name a .modat data file; CheckFileExists is false, so a new name
        /// is accepted. The full chosen path is stored, while the text box shows only its file
        /// name. The dialog is disposed after use.
        /// </summary>
        void FilenameBrowseButton_Click(object sender, EventArgs e) {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = string.Format("data files (*.{0})|*.{0}|All files (*.*)|*.*", "modat");
            openFileDialog.FilterIndex = 0;
            // Starts in the data folder under the program's startup directory. RestoreDirectory
            // puts the process's current directory back after the dialog closes.
            openFileDialog.InitialDirectory = Application.StartupPath + @"\mobius_files\data\";
            openFileDialog.CheckFileExists = false;
            openFileDialog.CheckPathExists = true;
            openFileDialog.DefaultExt = "modat";
            openFileDialog.Multiselect = false;
            openFileDialog.ShowReadOnly = false;
            openFileDialog.Title = "Data Filename";
            openFileDialog.ValidateNames = true;
            openFileDialog.RestoreDirectory = true;
            lock ( logic.ssLock ) {
                openFileDialog.FileName = logic.settings.FilenameModifier;
            }
            if ( openFileDialog.ShowDialog() == DialogResult.OK ) {
                PDebug.Tag(this, "Data filename: " + openFileDialog.FileName);
                bool changed;
                lock ( logic.ssLock ) {
                    changed = logic.settings.FilenameModifier != openFileDialog.FileName;
                    logic.settings.FilenameModifier = openFileDialog.FileName;
                }
                if ( changed ) {
                    FireSettingsChanged();
                }
                FilenameTextBox.Text = Path.GetFileName(openFileDialog.FileName);
            }
            openFileDialog.Dispose();
        }

        void FilenameTextBox_KeyDown(object sender, KeyEventArgs e) {
            if ( e.KeyCode == Keys.Enter ) {
                FilenameTextBox_Leave(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Accepts a valid file name or empty text, as judged by
        /// StringAids.IsValidFilenameOrEmptyString; otherwise the stored value is put back. A valid
        /// entry is stored as typed and reported only if it differs.
        /// </summary>
        void FilenameTextBox_Leave(object sender, EventArgs e) {
            string newval = FilenameTextBox.Text;
            if ( !StringAids.IsValidFilenameOrEmptyString(newval) ) {
                lock ( logic.ssLock ) {
                    FilenameTextBox.Text = logic.settings.FilenameModifier;
                }
                return;
            }
            bool changed = false;
            lock ( logic.ssLock ) {
                if ( newval != logic.settings.FilenameModifier ) {
                    logic.settings.FilenameModifier = newval;
                    changed = true;
                }
            }
            if ( changed ) {
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Deletes the stored segment at the right-clicked row. The grid row is removed too unless
        /// it is the last row, which stays as the blank entry row. The rest of the grid is not
        /// rebuilt here.
        /// </summary>
        void DeleteRowToolStripMenuItem_Click(object sender, EventArgs e) {
            lock ( logic.ssLock ) {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.DeleteSegment(stimGridRightClickRow);
            }
            if ( stimGridRightClickRow != StimWaveformParamsGridView.Rows.Count-1 ) {
                StimWaveformParamsGridView.Rows.RemoveAt(stimGridRightClickRow);
            }
            UpdateStimDisplay(false);
            UpdateDurationLabels();
            FireSettingsChanged();
        }

        /// <summary>
        /// Deletes every segment of the selected stimulator, empties the grid and adds one blank
        /// entry row. It then redraws and reports the change.
        /// </summary>
        void clearAllToolStripMenuItem_Click(object sender, EventArgs e) {
            lock ( logic.ssLock ) {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.DeleteAllSegments();
            }
            for ( int i = 0; i<StimWaveformParamsGridView.Rows.Count; i++ ) {
                StimWaveformParamsGridView.Rows.Clear();
            }
            StimWaveformParamsGridView.Rows.Add();
            UpdateStimDisplay(false);
            UpdateDurationLabels();
            FireSettingsChanged();
        }

        /// <summary>
        /// Accepts a trace count from 1 to 1,000,000,000. A change also updates the interval boxes
        /// right away, since a count of 1 disables them.
        /// </summary>
        void NumTracesComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            int newval;
            if ( !int.TryParse(NumTracesComboBox.Text, out newval) || newval<1 || newval>1000000000) {
                lock ( logic.ssLock ) {
                    NumTracesComboBox.Text = logic.settings.NumTraces.ToString();
                }
                return;
            }
            bool changed = false;
            lock ( logic.ssLock ) {
                if ( newval != logic.settings.NumTraces ) {
                    logic.settings.NumTraces = newval;
                    UpdateIntervalSettingsEnabledState();
                    changed = true;
                }
            }
            if ( changed ) {
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// With one trace there is no time between trace starts to set, so the three interval boxes
        /// are disabled; any other count enables them. Reads NumTraces under the lock and may be
        /// called while the lock is already held on this thread.
        /// </summary>
        void UpdateIntervalSettingsEnabledState() {
            int numTraces;
            lock ( logic.ssLock ) {
                numTraces = logic.settings.NumTraces;
            }
            if ( numTraces == 1 ) {
                IntervalEveryHoursComboBox.Enabled = false;
                IntervalEveryMinutesComboBox.Enabled = false;
                IntervalEverySecondsComboBox.Enabled = false;
            }
            else {
                IntervalEveryHoursComboBox.Enabled = true;
                IntervalEveryMinutesComboBox.Enabled = true;
                IntervalEverySecondsComboBox.Enabled = true;
            }
        }

        /// <summary>
        /// Turn on/off the waveform this tab describes...
        /// </summary>
        void StimEnabledCheckBox_CheckedChanged(object sender, EventArgs e) {
            // NOTE: We configure both stimulators in the onscreen chart to represent the step.
            // So later below when we call UpdateDisplay() whether we turn this step off or on,
            // both stimulators for this step will be turned off or on.

            // update my HoldingModuleIMemento...
            lock ( logic.ssLock ) {
                // The step's Enabled flag drives both the chart and
                // UpdateStimControlsEnabledState, which disables the per-stimulator controls of a
                // disabled step.
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Enabled = StimPatternEnabledCheckBox.Checked;
            }
            FireSettingsChanged();

            // update the UI to reflect the change
            UpdateStimDisplay(false);
            UpdateStimControlsEnabledState();
            UpdateDurationLabels();

            // add '#' to skipped steps...
            UpdateStimTabsText();
        }

        /// <summary>
        /// Updates the step tab captions, marking disabled steps with '#'.
        /// </summary>
        void UpdateStimTabsText() {
            // Marks disabled steps with # on both sides: a disabled step 2 reads #Step 2#, and an
            // enabled one reads Step 2. Tab page i is paired with settings step i.
            lock ( logic.ssLock ) {
                for ( var i = 0; i<tabControl1.TabPages.Count; i++ ) {
                    tabControl1.TabPages[i].Text = string.Format("{1}Step {0}{1}", i+1, logic.settings.stimulation.GetStimStep_ref(i).Enabled?"":"#");
                }
            }
        }

        /// <summary>
        /// Sets the stimulation repetitions.
        /// </summary>
        void StimRepetitionsComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            // Accepts 0 to 32767 repetitions, but any multiple of 128 is rejected and replaced by
            // the stored value. Since 0 is such a multiple, the smallest accepted value is 1, and
            // values like 128 or 256 are refused.
            const int kMinReps = 0;
            const int kMaxReps = 32767;
            int newval;
            if ( !int.TryParse(StimRepetitionsComboBox.Text, out newval)
                || newval<kMinReps || newval>kMaxReps
                || newval%128 == 0 ) {
                lock ( logic.ssLock ) {
                    StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                }
                return;
            }

            // update my HoldingModuleIMemento...
            bool changed = false;
            lock ( logic.ssLock ) {
                if ( newval != logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions ) {
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions = newval;
                    changed = true;
                }
            }

            if ( changed ) {
                // notify...
                FireSettingsChanged();

                // update the UI to reflect the change
                UpdateStimDisplay(false);
                UpdateDurationLabels();
            }
        }

        void StimRepetitionsComboBox_Leave(object sender, EventArgs e) {
            StimRepetitionsComboBox_SelectedIndexChanged(this, null);
        }

        void StimRepetitionsComboBox_KeyDown(object sender, KeyEventArgs e) {
            if ( e.KeyCode != Keys.Enter ) {
                return;
            }
            StimRepetitionsComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Opens the channel picker on a 64-flag array parsed from the current text. The array is
        /// read back after the dialog closes, so changes made to it there are picked up. The result
        /// is stored only when its text form differs from the box.
        /// </summary>
        void ActiveChannelsBrowseButton_Click(object sender, EventArgs e) {
            var activeChannels = StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, 64);
            using ( var dlg = new ActiveChannelsDialog(activeChannels) ) {
                dlg.ShowDialog(this);

                var activechannelstextentry = StringDefinedBoolArray.ArrayToString(activeChannels);
                if ( activechannelstextentry != ActiveChannelsTextBox.Text ) {
                    lock ( logic.ssLock ) {
                        logic.settings.ActiveChannels_cpy = activeChannels;
                    }
                    ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(activeChannels);
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// When we edit the first column we want that combo box to show up as soon as the cell is selected, so we need to end the edit.
        /// </summary>
        void StimWaveformParamsGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e) {
            // Commits a type-column choice as soon as it is picked, so CellEndEdit runs at once
            // instead of when the cell loses focus.
            if ( StimWaveformParamsGridView.CurrentCell.ColumnIndex == 0 ) {
                StimWaveformParamsGridView.EndEdit();
            }
        }

        /// <summary>
        /// Selects a new stimulator from the combo box
        /// </summary>
        void StimulatorComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            // get the newly selected stimulator...
            int selectedIndex = StimulatorComboBox.SelectedIndex;
            // Only 0 and 1 are valid, and anything else throws. SetSettings_OnGuiThread maps
            // out-of-range stored indexes to 0 before setting SelectedIndex.
            if ( selectedIndex < 0 || selectedIndex >= nStimulators ) {
                throw PDebug.Ex(this, "Invalid stimulator");
            }

            // record the selected stimulator's index in my IMemento...
            lock ( logic.ssLock ) {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex = selectedIndex;

                // make sure the display stays up to date when using reset()...
                blockEntry = true;
                // blockEntry is set around these two check boxes so their CheckedChanged handlers
                // return without writing the same values back. The channel combo is guarded the
                // same way through stimChannelReentryOK.
                bool stimulatorenabled = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[selectedIndex].Enabled;
                StimulatorEnabledCheckBox.Checked = stimulatorenabled;
                bool stimulatorlastpulseon = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[selectedIndex].LastPulseOn;
                LastPulseCheckBox.Checked = stimulatorlastpulseon;
                blockEntry = false;

                StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                AppendingsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Appendings.ToString();
                var stimTargetChannel = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel + 1;
                stimChannelReentryOK = false;
                StimChannelComboBox.Text = stimTargetChannel.ToString();
                stimChannelReentryOK = true;
                LastPulseComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseLeadIn_ms.ToString();
            }



            // if they change the stimulator lets redisplay new stuff :)
            UpdateDataGrid();
            UpdateStimDisplay(false);
            UpdateDurationLabels();

            // update my settings...
            FireSettingsChanged();
        }

        /// <summary>
        /// Stores the picked list position as the zero-based target channel, so list item 1 is
        /// channel 0. Returns at once while code is setting the box.
        /// </summary>
        void StimChannelComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            if ( !stimChannelReentryOK ) {
                return;
            }

            // get the newly selected stimulator...
            int selectedIndex = StimChannelComboBox.SelectedIndex;
            // The list holds 64 channels, and any other index, including -1 for no selection,
            // throws.
            if ( selectedIndex < 0 || selectedIndex >= 64 ) {
                throw PDebug.Ex(this, "Invalid channel");
            }

            // record the selected stimulator's index in my IMemento...
            lock ( logic.ssLock ) {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel = selectedIndex;
            }

            // update my settings...
            FireSettingsChanged();
        }


        /// <summary>
        /// Makes the new tab's step current before anything is read, then loads that step's
        /// stimulator and options into the controls. Setting the step check box to checked runs
        /// StimEnabledCheckBox_CheckedChanged when the box was unchecked, which stores Enabled true
        /// for the new step.
        /// </summary>
        void tabControl1_SelectedIndexChanged(object sender, EventArgs e) {
            var index = tabControl1.SelectedIndex;

            selectedStimStep = index;

            lock ( logic.ssLock ) {
                StimPatternEnabledCheckBox.Checked = true;
                // Setting SelectedIndex raises StimulatorComboBox_SelectedIndexChanged when the
                // index differs, and that handler also reloads the stimulator fields.
                StimulatorComboBox.SelectedIndex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions.ToString();
                AppendingsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Appendings.ToString();
                var stimTargetChannel = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel + 1;
                StimChannelComboBox.Text = stimTargetChannel.ToString();
                LastPulseComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseLeadIn_ms.ToString();
                ContinuousCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput;

                int selectedstimulatorindex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                // make sure the display stays up to date when using reset()...
                bool stimulatorenabled = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[selectedstimulatorindex].Enabled;
                StimulatorEnabledCheckBox.Checked = stimulatorenabled;

                bool stimulatorlastpulseon = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[selectedstimulatorindex].LastPulseOn;
                LastPulseCheckBox.Checked = stimulatorlastpulseon;
            }

            // if they change the stimulator lets redisplay new stuff :)
            UpdateDataGrid();
            UpdateStimDisplay(false);
            UpdateStimControlsEnabledState();
            UpdateDurationLabels();
            
            PDebug.Tag(this, string.Format("Selected tab: {0}", index));
        }

        /// <summary>
        /// Stores the step's continuous flag. Turning it on sets repetitions to 1 for stimulator
        /// indexes 0 to 3 of the step and shows 1 repetition and a 0 ms last-pulse interval;
        /// turning it off changes no other stored values. The dependent boxes stay disabled while
        /// continuous is on.
        /// </summary>
        void ContinuousCheckBox_CheckedChanged(object sender, EventArgs e) {
            lock ( logic.ssLock ) {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).ContinuousOutput = ContinuousCheckBox.Checked;
                if ( ContinuousCheckBox.Checked ) {
                    // This could be annoying for people who actually want to use this feature so let's just disallow them to loop so much
                    for ( int i = 0; i<4; i++ ) {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).GetStimulator_ref(i).Repetitions = 1;
                    }
                    StimRepetitionsComboBox.Text = "1";
                    LastPulseComboBox.Text = "0";
                }
            }
            StimRepetitionsComboBox.Enabled = !ContinuousCheckBox.Checked;
            LastPulseComboBox.Enabled = !ContinuousCheckBox.Checked;
            UpdateStimDisplay(false);
            UpdateDurationLabels();
            FireSettingsChanged();
        }

        /// <summary>
        /// Ensure enabled steps come before disable steps
        /// </summary>
        void UpdateEnabledStimsOnContinuousMode() {

            // Acts only on a continuous step. Walking stimulator indexes 0 to 3, it keeps the
            // first enabled stimulator and disables every later one, so enabled flags F,T,T,T
            // become F,T,F,F. Disabled stimulators before the first enabled one are left as they
            // are.
            bool refresh = false;
            lock ( logic.ssLock ) {
                StimStep step = logic.settings.stimulation.GetStimStep_ref(selectedStimStep);
                if ( !step.ContinuousOutput ) {
                    return;
                }

                bool disabledOne = false;
                for ( int j = 0; j < 4; j++ ) {

                    if ( disabledOne ) {
                        step.GetStimulator_ref(j).Enabled = false;
                        refresh = true;
                    }
                    else if ( step.GetStimulator_ref(j).Enabled ) {
                        disabledOne = true; // so the next one will be disabled
                    }
                }
            }
            if ( refresh ) {
                FireSettingsChanged();
                UpdateStimDisplay(false);
            }
        }

        /// <summary>
        /// Parses the interval and rounds it to whole milliseconds, so 12.4 becomes 12; unparsable
        /// text is replaced by the stored value, also rounded. A change reruns
        /// UpdateStimulusRepsAndLastPulse with the new lead-in and then redraws the chart, labels
        /// and grid.
        /// </summary>
        void LastPulseComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            double newval;
            if ( !double.TryParse(LastPulseComboBox.Text, out newval) ) {
                lock ( logic.ssLock ) {
                    LastPulseComboBox.Text = Math.Round(logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseLeadIn_ms).ToString();
                }
                return;
            }

            // round it to the nearest ms
            newval = Math.Round(newval);
            // Writes the rounded value back so the box matches what will be stored.
            LastPulseComboBox.Text = newval.ToString();

            // update my HoldingModuleIMemento...
            bool changed = false;
            lock ( logic.ssLock ) {
                if ( newval != logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseLeadIn_ms ) {
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseLeadIn_ms = newval;
                    WaveParams waveParams = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_ref;
                    waveParams.UpdateStimulusRepsAndLastPulse(logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Appendings, 
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseOn, 
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseLeadIn_ms);
                    changed = true;
                }
            }

            if ( changed ) {
                // notify...
                FireSettingsChanged();

                // update the UI to reflect the change
                UpdateStimDisplay(false);
                UpdateDurationLabels();
                UpdateDataGrid();
            }
        }

        /// <summary>
        /// Passes a null sender, which the handler does not use.
        /// </summary>
        void LastPulseComboBox_Leave(object sender, EventArgs e) {
            LastPulseComboBox_SelectedIndexChanged(null, null);
        }

        void LastPulseComboBox_KeyDown(object sender, KeyEventArgs e) {
            if ( e.KeyCode == Keys.Enter ) {
                LastPulseComboBox_SelectedIndexChanged(null, null);
            }
        }

        /// <summary>
        /// True while code sets StimulatorEnabledCheckBox or LastPulseCheckBox, making their
        /// CheckedChanged handlers ignore the change. It is reset to false right after.
        /// </summary>
        bool blockEntry = false; // prevents entry events from being acted upon

        /// <summary>
        /// Turn on/off the selected stimulator in the selected pattern.
        /// We must also handle the other stimulator, for updating the display message.
        /// </summary>
        void StimulatorEnabledCheckBox_CheckedChanged(object sender, EventArgs e) {
            // Writes the check box into the selected stimulator's Enabled flag and redraws, so the
            // chart then includes or omits this stimulator.
            if ( blockEntry ) {
                return;
            }

            // update my HoldingModuleIMemento...
            lock ( logic.ssLock ) {
                int selectedstimulatorindex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[selectedstimulatorindex].Enabled = StimulatorEnabledCheckBox.Checked;
            }
            FireSettingsChanged();

            // update the UI to reflect the change
            UpdateStimDisplay(false);
        }

        /// <summary>
        /// Stores the storage flag as is and reports each change of the check box.
        /// </summary>
        void StorageEnabledCheckBox_CheckedChanged(object sender, EventArgs e) {
            lock ( logic.ssLock ) {
                logic.settings.EnableStorageAcquireNode = StorageEnabledCheckBox.Checked;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Records only where to copy from; nothing is copied until paste runs.
        /// </summary>
        void copyAllToolStripMenuItem_Click(object sender, EventArgs e) {
            copyAndPasteSelectedStimStep = selectedStimStep;
            lock ( logic.ssLock ) {
                copyAndPasteSelectedStimulator = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
            }
        }

        void pasteToolStripMenuItem_Click(object sender, EventArgs e) {
            // isFirstStim is true for stimulator index 0 or 2 and is passed to Clone. The
            // stimulator at the copied step and index, cloned with that flag, replaces the
            // selected stimulator of the current step.
            int selectedStimulator = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
            bool isFirstStim = false;
            if ( selectedStimulator == 0 || selectedStimulator == 2 ) {
                isFirstStim = true;
            }
            lock ( logic.ssLock ) {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[selectedStimulator] = (StimulatorPattern)logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Clone(isFirstStim);
            }

            // The grid is rebuilt from the pasted pattern first. The source step's continuous flag
            // then goes to the check box, whose handler stores it for this step when the box
            // changes. When the source is not continuous, repetitions, appendings, target channel,
            // last-pulse interval and last-pulse flag are copied both to the controls and to the
            // pasted stimulator.
            UpdateDataGrid();
            bool continuousOutput;
            lock ( logic.ssLock ) {
                continuousOutput = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).ContinuousOutput;
                ContinuousCheckBox.Checked = continuousOutput;

                if ( !continuousOutput ) {
                    StimRepetitionsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Repetitions.ToString();
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Repetitions = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Repetitions;
                    AppendingsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Appendings.ToString();
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Appendings = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].Appendings;
                    StimChannelComboBox.Text = (logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].SelectedTargetChannel + 1).ToString();
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].SelectedTargetChannel;
                    LastPulseComboBox.Text = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].LastPulseLeadIn_ms.ToString();
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseLeadIn_ms = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].LastPulseLeadIn_ms;
                    LastPulseCheckBox.Checked = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].LastPulseOn;
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseOn = logic.settings.stimulation.GetStimStep_ref(copyAndPasteSelectedStimStep).Stimulators_ref[copyAndPasteSelectedStimulator].LastPulseOn;
                }
            }

            // Shows the pasted stimulator as enabled without running the check box handler, so the
            // stored Enabled flag stays whatever the clone carried.
            blockEntry = true;
            StimulatorEnabledCheckBox.Checked = true;
            blockEntry = false;
        }

        /// <summary>
        /// Inserts a Const segment of 0 ms and 0 uA at the right-clicked row, pushing that row down
        /// for the user to edit. Only the selected stimulator's pattern changes.
        /// </summary>
        void insertAboveSelectedRowToolStripMenuItem_Click(object sender, EventArgs e) {
            lock ( logic.ssLock ) {
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.InsertSegment(stimGridRightClickRow, new WaveSegment(WaveSegment.SegmentType.Const, 0, 0));  //need pattern, not *all* patterns
            }

            UpdateDataGrid();
            FireSettingsChanged();
        }

        /// <summary>
        /// Moves every Pulse amplitude in the grid away from zero by the number in
        /// LastPulseComboBox: with 5 there, -20 becomes -25 and 20 becomes 25, while zero stays
        /// zero. Each row is committed through CellEndEdit, which clips to ±100 uA and stores the
        /// segment. If the interval text cannot be parsed, it is replaced by the stored value and
        /// no amplitude changes.
        /// </summary>
        void PlusButton_Click(object sender, EventArgs e) {
            double interval=0;
            if ( !double.TryParse(LastPulseComboBox.Text, out interval) ) {
                lock ( logic.ssLock ) {
                    LastPulseComboBox.Text = Math.Round(logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseLeadIn_ms).ToString();
                }
                return;
            }

            for ( int i = 0; i<StimWaveformParamsGridView.Rows.Count; i++ ) {
                string typeStr = StimWaveformParamsGridView[0, i].Value == null ? null : StimWaveformParamsGridView[0, i].Value.ToString();

                if ( typeStr != null && typeStr == "Pulse" ) {
                    double amplitude = double.NaN;
                    if ( StimWaveformParamsGridView[2, i].Value != null && double.TryParse(StimWaveformParamsGridView[2, i].Value.ToString(), out amplitude) ) {
                        if ( amplitude > 0 ) {
                            amplitude = amplitude + interval;
                        }
                        else if ( amplitude< 0 ) {
                            amplitude = amplitude - interval;
                        }
                        StimWaveformParamsGridView[2, i].Value = string.Format("{0:0.00}", amplitude);
                        StimWaveformParamsGridView_CellEndEdit(null, new DataGridViewCellEventArgs(2, i));
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors PlusButton_Click: pulse amplitudes move toward zero by the same amount, so 20
        /// with 5 becomes 15. A step larger than the amplitude crosses zero, so 3 becomes -2.
        /// </summary>
        void MinusButton_Click(object sender, EventArgs e) {
            double interval = 0;
            if ( !double.TryParse(LastPulseComboBox.Text, out interval) ) {
                lock ( logic.ssLock ) {
                    LastPulseComboBox.Text = Math.Round(logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseLeadIn_ms).ToString();
                }
                return;
            }

            for ( int i = 0; i<StimWaveformParamsGridView.Rows.Count; i++ ) {
                string typeStr = StimWaveformParamsGridView[0, i].Value == null ? null : StimWaveformParamsGridView[0, i].Value.ToString();

                if ( typeStr != null && typeStr == "Pulse" ) {
                    double amplitude = double.NaN;
                    if ( StimWaveformParamsGridView[2, i].Value != null && double.TryParse(StimWaveformParamsGridView[2, i].Value.ToString(), out amplitude) ) {
                        if ( amplitude > 0 ) {
                            amplitude = amplitude - interval;
                        }
                        else if ( amplitude < 0 ) {
                            amplitude = amplitude + interval;
                        }
                        StimWaveformParamsGridView[2, i].Value = string.Format("{0:0.00}", amplitude);
                        StimWaveformParamsGridView_CellEndEdit(null, new DataGridViewCellEventArgs(2, i));
                    }
                }
            }
        }

        /// <summary>
        /// Stores the last-pulse flag for the selected stimulator and reruns
        /// UpdateStimulusRepsAndLastPulse so the waveform follows it, then redraws labels, chart
        /// and grid. Changes are ignored while blockEntry is set.
        /// </summary>
        void LastPulseCheckBox_CheckedChanged(object sender, EventArgs e) {
            if ( blockEntry ) {
                return;
            }

            // update my HoldingModuleIMemento...
            lock ( logic.ssLock ) {
                int selectedstimulatorindex = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulatorIndex;
                logic.settings.stimulation.GetStimStep_ref(selectedStimStep).Stimulators_ref[selectedstimulatorindex].LastPulseOn = LastPulseCheckBox.Checked;
                WaveParams waveParams = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_ref;
                waveParams.UpdateStimulusRepsAndLastPulse(
                            logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Appendings,
                            logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseOn,
                            logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseLeadIn_ms); 
            }
            FireSettingsChanged();

            // update the UI to reflect the change
            UpdateDurationLabels();
            UpdateStimDisplay(false);
            UpdateDataGrid();
        }

        /// <summary>
        /// Refills the gain list from the pre-amp or the no-pre-amp input ranges. It then reselects
        /// the entry matching settings.Gain by position in AmadeusAmp.Gains, falling back to index
        /// 0 as SetSettings_OnGuiThread does.
        /// </summary>
        void UpdateInputRangeValues() {
            GainComboBox.Items.Clear();
            lock ( logic.ssLock ) {
                if ( logic.settings.PreAmpGain ) {
                    foreach ( string gain in AmadeusAmp.InputRangePreAmp_mV ) {
                        GainComboBox.Items.Add(gain);
                    }
                }
                else {
                    foreach ( string gain in AmadeusAmp.InputRangeNoPreAmp_mV ) {
                        GainComboBox.Items.Add(gain);
                    }
                }
            }
            bool found = true;
            for ( int x = 0; x < AmadeusAmp.Gains.Length; ++x ) {
                if ( logic.settings.Gain == AmadeusAmp.Gains[x]
                    && GainComboBox.Items.Count > x ) {
                    GainComboBox.SelectedIndex = x;
                    found = false;
                    break;
                }
            }
            if ( found ) {
                GainComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Opens the channel picker at the current index and applies its ActiveChannel if it
        /// differs. The combo box is set with stimChannelReentryOK cleared, so its handler neither
        /// stores nor reports; the value is stored once here instead.
        /// </summary>
        void StimChannelDialogButton_Click(object sender, EventArgs e) {
            int currentChannel = StimChannelComboBox.SelectedIndex;
            using ( var dlg = new StimChannelsDialog(currentChannel) ) {
                dlg.ShowDialog(this);

                if ( StimChannelComboBox.SelectedIndex != dlg.ActiveChannel ) {
                    stimChannelReentryOK = false;
                    StimChannelComboBox.SelectedIndex = dlg.ActiveChannel;
                    stimChannelReentryOK = true;
                    lock ( logic.ssLock ) {
                        logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.SelectedTargetChannel = dlg.ActiveChannel;
                    }
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Holds ssLock for the whole modal dialog, so another thread needing the settings waits
        /// until it closes. The four flags are copied back whichever way the dialog was closed, and
        /// the gain list is rebuilt because the pre-amp flag selects which input ranges are
        /// offered. UpdateInputRangeValues takes the lock again on the same thread, which the
        /// re-entrant lock allows.
        /// </summary>
        protected override void OpenAdvancedSettingsDialog_OnGuiThread() {
            AcquireAdvancedSettingsDialog dialog;
            lock ( logic.ssLock ) {
                dialog = new AcquireAdvancedSettingsDialog(
                    logic.settings.PreAmpGain,
                    logic.settings.LoopBack,
                    logic.settings.MobiusHeartBeat,
                    logic.settings.Multiplex
                    );
                try {
                    dialog.ShowDialog();
                    logic.settings.PreAmpGain = dialog.HavePreAmp;
                    logic.settings.LoopBack = dialog.LoopBack;
                    logic.settings.MobiusHeartBeat = dialog.MobiusHeartBeat;
                    logic.settings.Multiplex = dialog.Multiplex;
                    UpdateInputRangeValues();
                    FireSettingsChanged();
                }
                finally {
                    if ( dialog != null )
                        dialog.Dispose();
                }
            }
        }

        /// <summary>
        /// Limits appendings to 1 to 10 and resets other text to the stored value. A change reruns
        /// UpdateStimulusRepsAndLastPulse with the new count and redraws the chart, labels and
        /// grid.
        /// </summary>
        void AppendingsComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            int newval;
            const int kMinReps = 1;
            const int kMaxReps = 10;
            if ( !int.TryParse(AppendingsComboBox.Text, out newval)
                || newval<kMinReps || newval>kMaxReps
                ) {
                lock ( logic.ssLock ) {
                    AppendingsComboBox.Text = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Appendings.ToString();
                }
                return;
            }

            // update my HoldingModuleIMemento...
            bool changed = false;
            lock ( logic.ssLock ) {
                if ( newval != logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Appendings ) {
                    logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Appendings = newval;
                    WaveParams waveParams = logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.WaveParams_ref;
                    waveParams.UpdateStimulusRepsAndLastPulse(
                            logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.Appendings,
                            logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseOn,
                            logic.settings.stimulation.GetStimStep_ref(selectedStimStep).SelectedStimulator_ref.LastPulseLeadIn_ms); 
                    changed = true;
                }
            }

            if ( changed ) {
                // notify...
                FireSettingsChanged();

                // update the UI to reflect the change
                UpdateStimDisplay(false);
                UpdateDurationLabels();
                UpdateDataGrid();
            }
        }

        void AppendingsComboBox_Leave(object sender, EventArgs e) {
            AppendingsComboBox_SelectedIndexChanged(this, null);
        }

        void AppendingsComboBox_KeyDown(object sender, KeyEventArgs e) {
            if ( e.KeyCode != Keys.Enter ) {
                return;
            }
            AppendingsComboBox_SelectedIndexChanged(this, null);
        }

        /// <summary>
        /// Next/prev wave form using the scroll wheel
        /// </summary>
        private void StimScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e) {
            // Scrolling down (negative delta) selects the next stimulator and scrolling up the
            // previous one, stopping at the ends of the list. The combo box handler then reloads
            // and redraws.
            int delta = e.Delta;

            int stimCurr = StimulatorComboBox.SelectedIndex;
            int stimNext = stimCurr + 1;
            int stimPrev = stimCurr - 1;

            lock ( logic.ssLock ) {
                if ( delta < 0 && stimNext < StimulatorComboBox.Items.Count ) {
                    StimulatorComboBox.SelectedIndex = stimNext;
                }
                else if ( delta > 0 && stimPrev >= 0 ) {
                    StimulatorComboBox.SelectedIndex = stimPrev;
                }
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Builds and places every control and wires their events to the handlers above. The grid
        /// has AllowUserToAddRows off. The chart has four plots sharing one pair of axes. The
        /// repetitions box, continuous box, step-enable box and the plus and minus buttons are
        /// created hidden.
        /// </summary>
        void InitializeComponent() {
            components = new System.ComponentModel.Container();
            SessionDurationGroupBox = new System.Windows.Forms.GroupBox();
            label8 = new System.Windows.Forms.Label();
            label5 = new System.Windows.Forms.Label();
            label1 = new System.Windows.Forms.Label();
            NumTracesComboBox = new System.Windows.Forms.ComboBox();
            label24 = new System.Windows.Forms.Label();
            IntervalEveryHoursComboBox = new System.Windows.Forms.ComboBox();
            label4 = new System.Windows.Forms.Label();
            label9 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            IntervalEverySecondsComboBox = new System.Windows.Forms.ComboBox();
            label2 = new System.Windows.Forms.Label();
            label7 = new System.Windows.Forms.Label();
            DurationSecondsComboBox = new System.Windows.Forms.ComboBox();
            IntervalEveryMinutesComboBox = new System.Windows.Forms.ComboBox();
            DurationMinutesComboBox = new System.Windows.Forms.ComboBox();
            DurationHoursComboBox = new System.Windows.Forms.ComboBox();
            AcqTraceNumberLabel = new System.Windows.Forms.Label();
            label10 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            AcqTraceDurationLabel = new System.Windows.Forms.Label();
            GeneralGroupBox = new System.Windows.Forms.GroupBox();
            HighCutComboBox = new System.Windows.Forms.ComboBox();
            label11 = new System.Windows.Forms.Label();
            ActiveChannelsBrowseButton = new System.Windows.Forms.Button();
            label17 = new System.Windows.Forms.Label();
            ActiveChannelsTextBox = new System.Windows.Forms.TextBox();
            label14 = new System.Windows.Forms.Label();
            GainComboBox = new System.Windows.Forms.ComboBox();
            LowCutLabel = new System.Windows.Forms.Label();
            LowCutComboBox = new System.Windows.Forms.ComboBox();
            StimGroupBox = new System.Windows.Forms.GroupBox();
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            StimControlsPanel = new System.Windows.Forms.Panel();
            AppendingsComboBox = new System.Windows.Forms.ComboBox();
            StimChannelDialogButton = new System.Windows.Forms.Button();
            label16 = new System.Windows.Forms.Label();
            label12 = new System.Windows.Forms.Label();
            StimChannelComboBox = new System.Windows.Forms.ComboBox();
            LastPulseCheckBox = new System.Windows.Forms.CheckBox();
            MinusButton = new System.Windows.Forms.Button();
            PlusButton = new System.Windows.Forms.Button();
            OneRepDurationLabel = new System.Windows.Forms.Label();
            StimulatorComboBox = new System.Windows.Forms.ComboBox();
            StimRepetitionsLabel = new System.Windows.Forms.Label();
            StimulatorEnabledCheckBox = new System.Windows.Forms.CheckBox();
            LastPulseComboBox = new System.Windows.Forms.ComboBox();
            StimRepetitionsComboBox = new System.Windows.Forms.ComboBox();
            AmplitudeIncrementLabel1 = new System.Windows.Forms.Label();
            TotalDurationLabel = new System.Windows.Forms.Label();
            ContinuousCheckBox = new System.Windows.Forms.CheckBox();
            StimWaveformParamsGridView = new System.Windows.Forms.DataGridView();
            Column1 = new System.Windows.Forms.DataGridViewComboBoxColumn();
            Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            Column3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            StimGridContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(components);
            DeleteRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            insertAboveSelectedRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            copyAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            clearAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            StimPanel = new System.Windows.Forms.Panel();
            StimChartPanel = new System.Windows.Forms.Panel();
            StimScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            scatterPlot1 = new NationalInstruments.UI.ScatterPlot();
            xAxis2 = new NationalInstruments.UI.XAxis();
            yAxis2 = new NationalInstruments.UI.YAxis();
            scatterPlot2 = new NationalInstruments.UI.ScatterPlot();
            scatterPlot3 = new NationalInstruments.UI.ScatterPlot();
            scatterPlot4 = new NationalInstruments.UI.ScatterPlot();
            StimPatternEnabledCheckBox = new System.Windows.Forms.CheckBox();
            LegendPanel = new System.Windows.Forms.Panel();
            labelV1 = new System.Windows.Forms.Label();
            panel1 = new System.Windows.Forms.Panel();
            Legendlabel = new System.Windows.Forms.Label();
            panel2 = new System.Windows.Forms.Panel();
            panel3 = new System.Windows.Forms.Panel();
            labelF2 = new System.Windows.Forms.Label();
            panel4 = new System.Windows.Forms.Panel();
            labelV2 = new System.Windows.Forms.Label();
            labelF1 = new System.Windows.Forms.Label();
            tabControl1 = new System.Windows.Forms.TabControl();
            tabPage1 = new System.Windows.Forms.TabPage();
            FilenameTextBox = new System.Windows.Forms.TextBox();
            groupBox1 = new System.Windows.Forms.GroupBox();
            StorageEnabledCheckBox = new System.Windows.Forms.CheckBox();
            label13 = new System.Windows.Forms.Label();
            groupBox2 = new System.Windows.Forms.GroupBox();
            OutTraceNumberLabel = new System.Windows.Forms.Label();
            label15 = new System.Windows.Forms.Label();
            OutTraceDurationLabel = new System.Windows.Forms.Label();
            label20 = new System.Windows.Forms.Label();
            groupBox3 = new System.Windows.Forms.GroupBox();
            AcquireToolTip = new System.Windows.Forms.ToolTip(components);
            contentPanel.SuspendLayout();
            SessionDurationGroupBox.SuspendLayout();
            GeneralGroupBox.SuspendLayout();
            StimGroupBox.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            StimControlsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(StimWaveformParamsGridView)).BeginInit();
            StimGridContextMenuStrip.SuspendLayout();
            StimPanel.SuspendLayout();
            StimChartPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(StimScatterGraph)).BeginInit();
            LegendPanel.SuspendLayout();
            tabControl1.SuspendLayout();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox3.SuspendLayout();
            SuspendLayout();
            // 
            // contentPanel
            // 
            contentPanel.Controls.Add(groupBox1);
            contentPanel.Controls.Add(groupBox3);
            contentPanel.Controls.Add(groupBox2);
            contentPanel.Controls.Add(GeneralGroupBox);
            contentPanel.Controls.Add(StimGroupBox);
            contentPanel.Controls.Add(SessionDurationGroupBox);
            contentPanel.Size = new System.Drawing.Size(981, 261);
            // 
            // SessionDurationGroupBox
            // 
            SessionDurationGroupBox.Controls.Add(label8);
            SessionDurationGroupBox.Controls.Add(label5);
            SessionDurationGroupBox.Controls.Add(label1);
            SessionDurationGroupBox.Controls.Add(NumTracesComboBox);
            SessionDurationGroupBox.Controls.Add(label24);
            SessionDurationGroupBox.Controls.Add(IntervalEveryHoursComboBox);
            SessionDurationGroupBox.Controls.Add(label4);
            SessionDurationGroupBox.Controls.Add(label9);
            SessionDurationGroupBox.Controls.Add(label3);
            SessionDurationGroupBox.Controls.Add(IntervalEverySecondsComboBox);
            SessionDurationGroupBox.Controls.Add(label2);
            SessionDurationGroupBox.Controls.Add(label7);
            SessionDurationGroupBox.Controls.Add(DurationSecondsComboBox);
            SessionDurationGroupBox.Controls.Add(IntervalEveryMinutesComboBox);
            SessionDurationGroupBox.Controls.Add(DurationMinutesComboBox);
            SessionDurationGroupBox.Controls.Add(DurationHoursComboBox);
            SessionDurationGroupBox.Location = new System.Drawing.Point(6, 71);
            SessionDurationGroupBox.Name = "SessionDurationGroupBox";
            SessionDurationGroupBox.Size = new System.Drawing.Size(218, 184);
            SessionDurationGroupBox.TabIndex = 31;
            SessionDurationGroupBox.TabStop = false;
            SessionDurationGroupBox.Text = "Timing";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(27, 61);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(76, 13);
            label8.TabIndex = 42;
            label8.Text = "Trace duration";
            AcquireToolTip.SetToolTip(label8, "Length of each acquired trace");
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(27, 119);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(72, 13);
            label5.TabIndex = 40;
            label5.Text = "Trace interval";
            AcquireToolTip.SetToolTip(label5, "The time between the start of each acquired trace");
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(27, 17);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(50, 13);
            label1.TabIndex = 38;
            label1.Text = "# Traces";
            AcquireToolTip.SetToolTip(label1, "Number of traces to acquire");
            // 
            // NumTracesComboBox
            // 
            NumTracesComboBox.FormattingEnabled = true;
            NumTracesComboBox.Items.AddRange(new object[] {
            "1",
            "5",
            "10",
            "100",
            "1000",
            "10000"});
            NumTracesComboBox.Location = new System.Drawing.Point(30, 32);
            NumTracesComboBox.Name = "NumTracesComboBox";
            NumTracesComboBox.Size = new System.Drawing.Size(100, 21);
            NumTracesComboBox.TabIndex = 37;
            NumTracesComboBox.SelectedIndexChanged += new System.EventHandler(NumTracesComboBox_SelectedIndexChanged);
            NumTracesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(NumTracesComboBox_KeyDown);
            NumTracesComboBox.Leave += new System.EventHandler(NumTracesComboBox_Leave);
            // 
            // label24
            // 
            label24.AutoSize = true;
            label24.Location = new System.Drawing.Point(27, 132);
            label24.Name = "label24";
            label24.Size = new System.Drawing.Size(35, 13);
            label24.TabIndex = 36;
            label24.Text = "Hours";
            // 
            // IntervalEveryHoursComboBox
            // 
            IntervalEveryHoursComboBox.FormattingEnabled = true;
            IntervalEveryHoursComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "2"});
            IntervalEveryHoursComboBox.Location = new System.Drawing.Point(28, 147);
            IntervalEveryHoursComboBox.Name = "IntervalEveryHoursComboBox";
            IntervalEveryHoursComboBox.Size = new System.Drawing.Size(50, 21);
            IntervalEveryHoursComboBox.TabIndex = 35;
            IntervalEveryHoursComboBox.SelectedIndexChanged += new System.EventHandler(IntervalEveryHoursComboBox_SelectedIndexChanged);
            IntervalEveryHoursComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(IntervalEveryHoursComboBox_KeyDown);
            IntervalEveryHoursComboBox.Leave += new System.EventHandler(IntervalEveryHoursComboBox_Leave);
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(134, 75);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(26, 13);
            label4.TabIndex = 24;
            label4.Text = "Sec";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new System.Drawing.Point(134, 132);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(26, 13);
            label9.TabIndex = 32;
            label9.Text = "Sec";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(82, 75);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(24, 13);
            label3.TabIndex = 23;
            label3.Text = "Min";
            // 
            // IntervalEverySecondsComboBox
            // 
            IntervalEverySecondsComboBox.FormattingEnabled = true;
            IntervalEverySecondsComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "5",
            "10",
            "20",
            "30"});
            IntervalEverySecondsComboBox.Location = new System.Drawing.Point(139, 147);
            IntervalEverySecondsComboBox.Name = "IntervalEverySecondsComboBox";
            IntervalEverySecondsComboBox.Size = new System.Drawing.Size(50, 21);
            IntervalEverySecondsComboBox.TabIndex = 31;
            IntervalEverySecondsComboBox.SelectedIndexChanged += new System.EventHandler(IntervalEverySecondsComboBox_SelectedIndexChanged);
            IntervalEverySecondsComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(IntervalEverySecondsComboBox_KeyDown);
            IntervalEverySecondsComboBox.Leave += new System.EventHandler(IntervalEverySecondsComboBox_Leave);
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(27, 75);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(35, 13);
            label2.TabIndex = 22;
            label2.Text = "Hours";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(82, 132);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(24, 13);
            label7.TabIndex = 28;
            label7.Text = "Min";
            // 
            // DurationSecondsComboBox
            // 
            DurationSecondsComboBox.FormattingEnabled = true;
            DurationSecondsComboBox.Items.AddRange(new object[] {
            "0",
            "0.5",
            "1",
            "5",
            "10",
            "20",
            "30"});
            DurationSecondsComboBox.Location = new System.Drawing.Point(139, 89);
            DurationSecondsComboBox.Name = "DurationSecondsComboBox";
            DurationSecondsComboBox.Size = new System.Drawing.Size(50, 21);
            DurationSecondsComboBox.TabIndex = 21;
            DurationSecondsComboBox.SelectedIndexChanged += new System.EventHandler(DurationSecondsComboBox_SelectedIndexChanged);
            DurationSecondsComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(DurationSecondsComboBox_KeyDown);
            DurationSecondsComboBox.Leave += new System.EventHandler(DurationSecondsComboBox_Leave);
            // 
            // IntervalEveryMinutesComboBox
            // 
            IntervalEveryMinutesComboBox.FormattingEnabled = true;
            IntervalEveryMinutesComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "5",
            "10",
            "20",
            "30"});
            IntervalEveryMinutesComboBox.Location = new System.Drawing.Point(84, 147);
            IntervalEveryMinutesComboBox.Name = "IntervalEveryMinutesComboBox";
            IntervalEveryMinutesComboBox.Size = new System.Drawing.Size(50, 21);
            IntervalEveryMinutesComboBox.TabIndex = 27;
            IntervalEveryMinutesComboBox.SelectedIndexChanged += new System.EventHandler(IntervalEveryMinutesComboBox_SelectedIndexChanged);
            IntervalEveryMinutesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(IntervalEveryMinutesComboBox_KeyDown);
            IntervalEveryMinutesComboBox.Leave += new System.EventHandler(IntervalEveryMinutesComboBox_Leave);
            // 
            // DurationMinutesComboBox
            // 
            DurationMinutesComboBox.FormattingEnabled = true;
            DurationMinutesComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "5",
            "10",
            "20",
            "30"});
            DurationMinutesComboBox.Location = new System.Drawing.Point(84, 89);
            DurationMinutesComboBox.Name = "DurationMinutesComboBox";
            DurationMinutesComboBox.Size = new System.Drawing.Size(50, 21);
            DurationMinutesComboBox.TabIndex = 20;
            DurationMinutesComboBox.SelectedIndexChanged += new System.EventHandler(DurationMinutesComboBox_SelectedIndexChanged);
            DurationMinutesComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(DurationMinutesComboBox_KeyDown);
            DurationMinutesComboBox.Leave += new System.EventHandler(DurationMinutesComboBox_Leave);
            // 
            // DurationHoursComboBox
            // 
            DurationHoursComboBox.FormattingEnabled = true;
            DurationHoursComboBox.Items.AddRange(new object[] {
            "0",
            "1",
            "2"});
            DurationHoursComboBox.Location = new System.Drawing.Point(28, 89);
            DurationHoursComboBox.Name = "DurationHoursComboBox";
            DurationHoursComboBox.Size = new System.Drawing.Size(50, 21);
            DurationHoursComboBox.TabIndex = 19;
            DurationHoursComboBox.SelectedIndexChanged += new System.EventHandler(DurationHoursComboBox_SelectedIndexChanged);
            DurationHoursComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(DurationHoursComboBox_KeyDown);
            DurationHoursComboBox.Leave += new System.EventHandler(DurationHoursComboBox_Leave);
            // 
            // AcqTraceNumberLabel
            // 
            AcqTraceNumberLabel.AutoSize = true;
            AcqTraceNumberLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            AcqTraceNumberLabel.Location = new System.Drawing.Point(18, 36);
            AcqTraceNumberLabel.Margin = new System.Windows.Forms.Padding(0);
            AcqTraceNumberLabel.Name = "AcqTraceNumberLabel";
            AcqTraceNumberLabel.Size = new System.Drawing.Size(19, 20);
            AcqTraceNumberLabel.TabIndex = 44;
            AcqTraceNumberLabel.Text = "1";
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new System.Drawing.Point(18, 21);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(45, 13);
            label10.TabIndex = 43;
            label10.Text = "Trace #";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(80, 21);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(124, 13);
            label6.TabIndex = 41;
            label6.Text = "Trace duration remaining";
            // 
            // AcqTraceDurationLabel
            // 
            AcqTraceDurationLabel.AutoSize = true;
            AcqTraceDurationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            AcqTraceDurationLabel.Location = new System.Drawing.Point(81, 36);
            AcqTraceDurationLabel.Margin = new System.Windows.Forms.Padding(0);
            AcqTraceDurationLabel.Name = "AcqTraceDurationLabel";
            AcqTraceDurationLabel.Size = new System.Drawing.Size(69, 20);
            AcqTraceDurationLabel.TabIndex = 39;
            AcqTraceDurationLabel.Text = "0:00:00";
            // 
            // GeneralGroupBox
            // 
            GeneralGroupBox.Controls.Add(HighCutComboBox);
            GeneralGroupBox.Controls.Add(label11);
            GeneralGroupBox.Controls.Add(ActiveChannelsBrowseButton);
            GeneralGroupBox.Controls.Add(label17);
            GeneralGroupBox.Controls.Add(ActiveChannelsTextBox);
            GeneralGroupBox.Controls.Add(label14);
            GeneralGroupBox.Controls.Add(GainComboBox);
            GeneralGroupBox.Controls.Add(LowCutLabel);
            GeneralGroupBox.Controls.Add(LowCutComboBox);
            GeneralGroupBox.Location = new System.Drawing.Point(230, 71);
            GeneralGroupBox.Name = "GeneralGroupBox";
            GeneralGroupBox.Size = new System.Drawing.Size(224, 107);
            GeneralGroupBox.TabIndex = 33;
            GeneralGroupBox.TabStop = false;
            GeneralGroupBox.Text = "Hardware";
            // 
            // HighCutComboBox
            // 
            HighCutComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            HighCutComboBox.Items.AddRange(new object[] {
            "1000",
            "2500",
            "5000",
            "7500",
            "10000"});
            HighCutComboBox.Location = new System.Drawing.Point(122, 78);
            HighCutComboBox.Name = "HighCutComboBox";
            HighCutComboBox.Size = new System.Drawing.Size(80, 21);
            HighCutComboBox.TabIndex = 62;
            HighCutComboBox.SelectedIndexChanged += new System.EventHandler(HighCutComboBox_SelectedIndexChanged);
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new System.Drawing.Point(118, 61);
            label11.Name = "label11";
            label11.Size = new System.Drawing.Size(90, 13);
            label11.TabIndex = 61;
            label11.Text = "High cut freq (Hz)";
            // 
            // ActiveChannelsBrowseButton
            // 
            ActiveChannelsBrowseButton.Location = new System.Drawing.Point(75, 76);
            ActiveChannelsBrowseButton.Name = "ActiveChannelsBrowseButton";
            ActiveChannelsBrowseButton.Size = new System.Drawing.Size(26, 21);
            ActiveChannelsBrowseButton.TabIndex = 60;
            ActiveChannelsBrowseButton.Text = "...";
            ActiveChannelsBrowseButton.UseVisualStyleBackColor = true;
            ActiveChannelsBrowseButton.Click += new System.EventHandler(ActiveChannelsBrowseButton_Click);
            // 
            // label17
            // 
            label17.AutoSize = true;
            label17.Location = new System.Drawing.Point(15, 59);
            label17.Name = "label17";
            label17.Size = new System.Drawing.Size(51, 13);
            label17.TabIndex = 35;
            label17.Text = "Channels";
            // 
            // ActiveChannelsTextBox
            // 
            ActiveChannelsTextBox.Location = new System.Drawing.Point(14, 76);
            ActiveChannelsTextBox.Name = "ActiveChannelsTextBox";
            ActiveChannelsTextBox.Size = new System.Drawing.Size(54, 20);
            ActiveChannelsTextBox.TabIndex = 34;
            ActiveChannelsTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(ActiveChannelsTextBox_KeyDown);
            ActiveChannelsTextBox.Leave += new System.EventHandler(ActiveChannelsTextBox_Leave);
            // 
            // label14
            // 
            label14.AutoSize = true;
            label14.Location = new System.Drawing.Point(14, 17);
            label14.Name = "label14";
            label14.Size = new System.Drawing.Size(90, 13);
            label14.TabIndex = 32;
            label14.Text = "Input Range (mV)";
            // 
            // GainComboBox
            // 
            GainComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            GainComboBox.FormattingEnabled = true;
            GainComboBox.Items.AddRange(new object[] {
            "2.3",
            "2.9",
            "5.0",
            "12.5",
            "25.0"});
            GainComboBox.Location = new System.Drawing.Point(14, 34);
            GainComboBox.Name = "GainComboBox";
            GainComboBox.Size = new System.Drawing.Size(80, 21);
            GainComboBox.TabIndex = 31;
            GainComboBox.SelectedIndexChanged += new System.EventHandler(GainComboBox_SelectedIndexChanged);
            // 
            // LowCutLabel
            // 
            LowCutLabel.AutoSize = true;
            LowCutLabel.Location = new System.Drawing.Point(118, 18);
            LowCutLabel.Name = "LowCutLabel";
            LowCutLabel.Size = new System.Drawing.Size(88, 13);
            LowCutLabel.TabIndex = 26;
            LowCutLabel.Text = "Low cut freq (Hz)";
            // 
            // LowCutComboBox
            // 
            LowCutComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            LowCutComboBox.FormattingEnabled = true;
            LowCutComboBox.Items.AddRange(new object[] {
            "0.1",
            "1",
            "10",
            "100"});
            LowCutComboBox.Location = new System.Drawing.Point(122, 34);
            LowCutComboBox.Name = "LowCutComboBox";
            LowCutComboBox.Size = new System.Drawing.Size(80, 21);
            LowCutComboBox.TabIndex = 25;
            LowCutComboBox.SelectedIndexChanged += new System.EventHandler(LowCutComboBox_SelectedIndexChanged);
            // 
            // StimGroupBox
            // 
            StimGroupBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            StimGroupBox.Controls.Add(tableLayoutPanel1);
            StimGroupBox.Controls.Add(tabControl1);
            StimGroupBox.Location = new System.Drawing.Point(459, 3);
            StimGroupBox.Name = "StimGroupBox";
            StimGroupBox.Size = new System.Drawing.Size(519, 253);
            StimGroupBox.TabIndex = 34;
            StimGroupBox.TabStop = false;
            StimGroupBox.Text = "Stimulation";
            // 
            // tableLayoutPanel1
            // 
            tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 254F));
            tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(StimControlsPanel, 0, 0);
            tableLayoutPanel1.Controls.Add(StimPanel, 1, 0);
            tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            tableLayoutPanel1.Location = new System.Drawing.Point(3, 37);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new System.Drawing.Size(513, 213);
            tableLayoutPanel1.TabIndex = 89;
            // 
            // StimControlsPanel
            // 
            StimControlsPanel.Controls.Add(AppendingsComboBox);
            StimControlsPanel.Controls.Add(StimChannelDialogButton);
            StimControlsPanel.Controls.Add(label16);
            StimControlsPanel.Controls.Add(label12);
            StimControlsPanel.Controls.Add(StimChannelComboBox);
            StimControlsPanel.Controls.Add(LastPulseCheckBox);
            StimControlsPanel.Controls.Add(MinusButton);
            StimControlsPanel.Controls.Add(PlusButton);
            StimControlsPanel.Controls.Add(OneRepDurationLabel);
            StimControlsPanel.Controls.Add(StimulatorComboBox);
            StimControlsPanel.Controls.Add(StimRepetitionsLabel);
            StimControlsPanel.Controls.Add(StimulatorEnabledCheckBox);
            StimControlsPanel.Controls.Add(LastPulseComboBox);
            StimControlsPanel.Controls.Add(StimRepetitionsComboBox);
            StimControlsPanel.Controls.Add(AmplitudeIncrementLabel1);
            StimControlsPanel.Controls.Add(TotalDurationLabel);
            StimControlsPanel.Controls.Add(ContinuousCheckBox);
            StimControlsPanel.Controls.Add(StimWaveformParamsGridView);
            StimControlsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            StimControlsPanel.Location = new System.Drawing.Point(3, 3);
            StimControlsPanel.Name = "StimControlsPanel";
            StimControlsPanel.Size = new System.Drawing.Size(248, 207);
            StimControlsPanel.TabIndex = 88;
            // 
            // AppendingsComboBox
            // 
            AppendingsComboBox.FormattingEnabled = true;
            AppendingsComboBox.Items.AddRange(new object[] {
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
            AppendingsComboBox.Location = new System.Drawing.Point(3, 141);
            AppendingsComboBox.Name = "AppendingsComboBox";
            AppendingsComboBox.Size = new System.Drawing.Size(55, 21);
            AppendingsComboBox.TabIndex = 93;
            AppendingsComboBox.SelectedIndexChanged += new System.EventHandler(AppendingsComboBox_SelectedIndexChanged);
            AppendingsComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(AppendingsComboBox_KeyDown);
            AppendingsComboBox.Leave += new System.EventHandler(AppendingsComboBox_Leave);
            // 
            // StimChannelDialogButton
            // 
            StimChannelDialogButton.Location = new System.Drawing.Point(214, 9);
            StimChannelDialogButton.Name = "StimChannelDialogButton";
            StimChannelDialogButton.Size = new System.Drawing.Size(26, 23);
            StimChannelDialogButton.TabIndex = 92;
            StimChannelDialogButton.Text = "...";
            StimChannelDialogButton.UseVisualStyleBackColor = true;
            StimChannelDialogButton.Click += new System.EventHandler(StimChannelDialogButton_Click);
            // 
            // label16
            // 
            label16.AutoSize = true;
            label16.Location = new System.Drawing.Point(136, 14);
            label16.Name = "label16";
            label16.Size = new System.Drawing.Size(20, 13);
            label16.TabIndex = 91;
            label16.Text = "Ch";
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            label12.Location = new System.Drawing.Point(110, 14);
            label12.Name = "label12";
            label12.Size = new System.Drawing.Size(22, 13);
            label12.TabIndex = 90;
            label12.Text = "-->";
            // 
            // StimChannelComboBox
            // 
            StimChannelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            StimChannelComboBox.FormattingEnabled = true;
            StimChannelComboBox.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10",
            "11",
            "12",
            "13",
            "14",
            "15",
            "16",
            "17",
            "18",
            "19",
            "20",
            "21",
            "22",
            "23",
            "24",
            "25",
            "26",
            "27",
            "28",
            "29",
            "30",
            "31",
            "32",
            "33",
            "34",
            "35",
            "36",
            "37",
            "38",
            "39",
            "40",
            "41",
            "42",
            "43",
            "44",
            "45",
            "46",
            "47",
            "48",
            "49",
            "50",
            "51",
            "52",
            "53",
            "54",
            "55",
            "56",
            "57",
            "58",
            "59",
            "60",
            "61",
            "62",
            "63",
            "64"});
            StimChannelComboBox.Location = new System.Drawing.Point(160, 10);
            StimChannelComboBox.Name = "StimChannelComboBox";
            StimChannelComboBox.Size = new System.Drawing.Size(50, 21);
            StimChannelComboBox.TabIndex = 89;
            StimChannelComboBox.SelectedIndexChanged += new System.EventHandler(StimChannelComboBox_SelectedIndexChanged);
            // 
            // LastPulseCheckBox
            // 
            LastPulseCheckBox.AutoSize = true;
            LastPulseCheckBox.Location = new System.Drawing.Point(3, 175);
            LastPulseCheckBox.Name = "LastPulseCheckBox";
            LastPulseCheckBox.Size = new System.Drawing.Size(139, 17);
            LastPulseCheckBox.TabIndex = 88;
            LastPulseCheckBox.Text = "Add last pulse    Interval";
            LastPulseCheckBox.UseVisualStyleBackColor = true;
            LastPulseCheckBox.CheckedChanged += new System.EventHandler(LastPulseCheckBox_CheckedChanged);
            // 
            // MinusButton
            // 
            MinusButton.Location = new System.Drawing.Point(226, 100);
            MinusButton.Name = "MinusButton";
            MinusButton.Size = new System.Drawing.Size(22, 21);
            MinusButton.TabIndex = 87;
            MinusButton.Text = "-";
            MinusButton.UseVisualStyleBackColor = true;
            MinusButton.Visible = false;
            MinusButton.Click += new System.EventHandler(MinusButton_Click);
            // 
            // PlusButton
            // 
            PlusButton.Location = new System.Drawing.Point(199, 100);
            PlusButton.Name = "PlusButton";
            PlusButton.Size = new System.Drawing.Size(22, 21);
            PlusButton.TabIndex = 86;
            PlusButton.Text = "+";
            PlusButton.UseVisualStyleBackColor = true;
            PlusButton.Visible = false;
            PlusButton.Click += new System.EventHandler(PlusButton_Click);
            // 
            // OneRepDurationLabel
            // 
            OneRepDurationLabel.AutoSize = true;
            OneRepDurationLabel.Location = new System.Drawing.Point(106, 137);
            OneRepDurationLabel.Name = "OneRepDurationLabel";
            OneRepDurationLabel.Size = new System.Drawing.Size(83, 13);
            OneRepDurationLabel.TabIndex = 64;
            OneRepDurationLabel.Text = "One pulse: 0 ms";
            // 
            // StimulatorComboBox
            // 
            StimulatorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            StimulatorComboBox.FormattingEnabled = true;
            StimulatorComboBox.Items.AddRange(new object[] {
            "F1",
            "F2"});
            StimulatorComboBox.Location = new System.Drawing.Point(56, 11);
            StimulatorComboBox.Name = "StimulatorComboBox";
            StimulatorComboBox.Size = new System.Drawing.Size(50, 21);
            StimulatorComboBox.TabIndex = 34;
            StimulatorComboBox.SelectedIndexChanged += new System.EventHandler(StimulatorComboBox_SelectedIndexChanged);
            // 
            // StimRepetitionsLabel
            // 
            StimRepetitionsLabel.AutoSize = true;
            StimRepetitionsLabel.Location = new System.Drawing.Point(62, 144);
            StimRepetitionsLabel.Name = "StimRepetitionsLabel";
            StimRepetitionsLabel.Size = new System.Drawing.Size(38, 13);
            StimRepetitionsLabel.TabIndex = 43;
            StimRepetitionsLabel.Text = "Pulses";
            // 
            // StimulatorEnabledCheckBox
            // 
            StimulatorEnabledCheckBox.AutoSize = true;
            StimulatorEnabledCheckBox.Location = new System.Drawing.Point(6, 14);
            StimulatorEnabledCheckBox.Name = "StimulatorEnabledCheckBox";
            StimulatorEnabledCheckBox.Size = new System.Drawing.Size(46, 17);
            StimulatorEnabledCheckBox.TabIndex = 84;
            StimulatorEnabledCheckBox.Text = "Stim";
            StimulatorEnabledCheckBox.UseVisualStyleBackColor = true;
            StimulatorEnabledCheckBox.CheckedChanged += new System.EventHandler(StimulatorEnabledCheckBox_CheckedChanged);
            // 
            // LastPulseComboBox
            // 
            LastPulseComboBox.FormattingEnabled = true;
            LastPulseComboBox.Items.AddRange(new object[] {
            "100",
            "200",
            "300",
            "400",
            "500",
            "600",
            "700",
            "800"});
            LastPulseComboBox.Location = new System.Drawing.Point(145, 172);
            LastPulseComboBox.Name = "LastPulseComboBox";
            LastPulseComboBox.Size = new System.Drawing.Size(55, 21);
            LastPulseComboBox.TabIndex = 79;
            LastPulseComboBox.SelectedIndexChanged += new System.EventHandler(LastPulseComboBox_SelectedIndexChanged);
            LastPulseComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(LastPulseComboBox_KeyDown);
            LastPulseComboBox.Leave += new System.EventHandler(LastPulseComboBox_Leave);
            // 
            // StimRepetitionsComboBox
            // 
            StimRepetitionsComboBox.FormattingEnabled = true;
            StimRepetitionsComboBox.Items.AddRange(new object[] {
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
            StimRepetitionsComboBox.Location = new System.Drawing.Point(236, 183);
            StimRepetitionsComboBox.Name = "StimRepetitionsComboBox";
            StimRepetitionsComboBox.Size = new System.Drawing.Size(55, 21);
            StimRepetitionsComboBox.TabIndex = 59;
            StimRepetitionsComboBox.Visible = false;
            StimRepetitionsComboBox.SelectedIndexChanged += new System.EventHandler(StimRepetitionsComboBox_SelectedIndexChanged);
            StimRepetitionsComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(StimRepetitionsComboBox_KeyDown);
            StimRepetitionsComboBox.Leave += new System.EventHandler(StimRepetitionsComboBox_Leave);
            // 
            // AmplitudeIncrementLabel1
            // 
            AmplitudeIncrementLabel1.AutoSize = true;
            AmplitudeIncrementLabel1.Location = new System.Drawing.Point(180, 176);
            AmplitudeIncrementLabel1.Name = "AmplitudeIncrementLabel1";
            AmplitudeIncrementLabel1.Size = new System.Drawing.Size(20, 13);
            AmplitudeIncrementLabel1.TabIndex = 78;
            AmplitudeIncrementLabel1.Text = "ms";
            // 
            // TotalDurationLabel
            // 
            TotalDurationLabel.AutoSize = true;
            TotalDurationLabel.Location = new System.Drawing.Point(110, 150);
            TotalDurationLabel.Name = "TotalDurationLabel";
            TotalDurationLabel.Size = new System.Drawing.Size(79, 13);
            TotalDurationLabel.TabIndex = 65;
            TotalDurationLabel.Text = "All pulses: 0 ms";
            TotalDurationLabel.Visible = false;
            // 
            // ContinuousCheckBox
            // 
            ContinuousCheckBox.AutoSize = true;
            ContinuousCheckBox.Location = new System.Drawing.Point(3, 105);
            ContinuousCheckBox.Name = "ContinuousCheckBox";
            ContinuousCheckBox.Size = new System.Drawing.Size(157, 17);
            ContinuousCheckBox.TabIndex = 76;
            ContinuousCheckBox.Text = "Repeat pattern to trace end";
            ContinuousCheckBox.UseVisualStyleBackColor = true;
            ContinuousCheckBox.Visible = false;
            ContinuousCheckBox.CheckedChanged += new System.EventHandler(ContinuousCheckBox_CheckedChanged);
            // 
            // StimWaveformParamsGridView
            // 
            StimWaveformParamsGridView.AllowUserToAddRows = false;
            StimWaveformParamsGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            StimWaveformParamsGridView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
            StimWaveformParamsGridView.ColumnHeadersHeight = 20;
            StimWaveformParamsGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            StimWaveformParamsGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            Column1,
            Column2,
            Column3});
            StimWaveformParamsGridView.ContextMenuStrip = StimGridContextMenuStrip;
            StimWaveformParamsGridView.Location = new System.Drawing.Point(2, 41);
            StimWaveformParamsGridView.MultiSelect = false;
            StimWaveformParamsGridView.Name = "StimWaveformParamsGridView";
            StimWaveformParamsGridView.RowHeadersVisible = false;
            StimWaveformParamsGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            StimWaveformParamsGridView.RowTemplate.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            StimWaveformParamsGridView.RowTemplate.Height = 20;
            StimWaveformParamsGridView.RowTemplate.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            StimWaveformParamsGridView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            StimWaveformParamsGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            StimWaveformParamsGridView.Size = new System.Drawing.Size(242, 83);
            StimWaveformParamsGridView.TabIndex = 36;
            StimWaveformParamsGridView.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(StimWaveformParamsGridView_CellEndEdit);
            StimWaveformParamsGridView.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(StimWaveformParamsGridView_CellMouseDown);
            StimWaveformParamsGridView.CurrentCellDirtyStateChanged += new System.EventHandler(StimWaveformParamsGridView_CurrentCellDirtyStateChanged);
            // 
            // Column1
            // 
            Column1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            Column1.HeaderText = "Type";
            Column1.Items.AddRange(new object[] {
            "Pulse",
            "Const",
            "Ramp"});
            Column1.MinimumWidth = 50;
            Column1.Name = "Column1";
            Column1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            Column1.Width = 60;
            // 
            // Column2
            // 
            Column2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            Column2.FillWeight = 103.6496F;
            Column2.HeaderText = "Length (ms)";
            Column2.MinimumWidth = 60;
            Column2.Name = "Column2";
            Column2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            Column2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            Column2.Width = 71;
            // 
            // Column3
            // 
            Column3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            Column3.FillWeight = 96.35036F;
            Column3.HeaderText = "Amplitude (uA)";
            Column3.MinimumWidth = 80;
            Column3.Name = "Column3";
            Column3.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            Column3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // StimGridContextMenuStrip
            // 
            StimGridContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            DeleteRowToolStripMenuItem,
            insertAboveSelectedRowToolStripMenuItem,
            toolStripMenuItem2,
            copyAllToolStripMenuItem,
            pasteToolStripMenuItem,
            toolStripSeparator1,
            clearAllToolStripMenuItem});
            StimGridContextMenuStrip.Name = "contextMenuStrip1";
            StimGridContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            StimGridContextMenuStrip.Size = new System.Drawing.Size(240, 126);
            // 
            // DeleteRowToolStripMenuItem
            // 
            DeleteRowToolStripMenuItem.AutoToolTip = true;
            DeleteRowToolStripMenuItem.Name = "DeleteRowToolStripMenuItem";
            DeleteRowToolStripMenuItem.Size = new System.Drawing.Size(239, 22);
            DeleteRowToolStripMenuItem.Text = "Delete Selected Row";
            DeleteRowToolStripMenuItem.Click += new System.EventHandler(DeleteRowToolStripMenuItem_Click);
            // 
            // insertAboveSelectedRowToolStripMenuItem
            // 
            insertAboveSelectedRowToolStripMenuItem.Name = "insertAboveSelectedRowToolStripMenuItem";
            insertAboveSelectedRowToolStripMenuItem.Size = new System.Drawing.Size(239, 22);
            insertAboveSelectedRowToolStripMenuItem.Text = "Insert Row Above Selected Row";
            insertAboveSelectedRowToolStripMenuItem.Click += new System.EventHandler(insertAboveSelectedRowToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new System.Drawing.Size(236, 6);
            // 
            // copyAllToolStripMenuItem
            // 
            copyAllToolStripMenuItem.Name = "copyAllToolStripMenuItem";
            copyAllToolStripMenuItem.Size = new System.Drawing.Size(239, 22);
            copyAllToolStripMenuItem.Text = "Copy Stimulator Waveform";
            copyAllToolStripMenuItem.Click += new System.EventHandler(copyAllToolStripMenuItem_Click);
            // 
            // pasteToolStripMenuItem
            // 
            pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
            pasteToolStripMenuItem.Size = new System.Drawing.Size(239, 22);
            pasteToolStripMenuItem.Text = "Paste Stimulator Waveform";
            pasteToolStripMenuItem.Click += new System.EventHandler(pasteToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(236, 6);
            // 
            // clearAllToolStripMenuItem
            // 
            clearAllToolStripMenuItem.Name = "clearAllToolStripMenuItem";
            clearAllToolStripMenuItem.Size = new System.Drawing.Size(239, 22);
            clearAllToolStripMenuItem.Text = "Delete All Rows";
            clearAllToolStripMenuItem.Click += new System.EventHandler(clearAllToolStripMenuItem_Click);
            // 
            // StimPanel
            // 
            StimPanel.Controls.Add(StimChartPanel);
            StimPanel.Controls.Add(LegendPanel);
            StimPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            StimPanel.Location = new System.Drawing.Point(257, 3);
            StimPanel.Name = "StimPanel";
            StimPanel.Size = new System.Drawing.Size(253, 207);
            StimPanel.TabIndex = 86;
            // 
            // StimChartPanel
            // 
            StimChartPanel.Controls.Add(StimScatterGraph);
            StimChartPanel.Controls.Add(StimPatternEnabledCheckBox);
            StimChartPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            StimChartPanel.Location = new System.Drawing.Point(0, 24);
            StimChartPanel.Name = "StimChartPanel";
            StimChartPanel.Size = new System.Drawing.Size(253, 183);
            StimChartPanel.TabIndex = 88;
            // 
            // StimScatterGraph
            // 
            StimScatterGraph.Border = NationalInstruments.UI.Border.None;
            StimScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            StimScatterGraph.InteractionMode = (((((((NationalInstruments.UI.GraphInteractionModes.ZoomX | NationalInstruments.UI.GraphInteractionModes.ZoomY) 
            | NationalInstruments.UI.GraphInteractionModes.ZoomAroundPoint) 
            | NationalInstruments.UI.GraphInteractionModes.PanX) 
            | NationalInstruments.UI.GraphInteractionModes.PanY) 
            | NationalInstruments.UI.GraphInteractionModes.DragCursor) 
            | NationalInstruments.UI.GraphInteractionModes.DragAnnotationCaption) 
            | NationalInstruments.UI.GraphInteractionModes.EditRange);
            StimScatterGraph.Location = new System.Drawing.Point(0, 0);
            StimScatterGraph.Name = "StimScatterGraph";
            StimScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            scatterPlot1,
            scatterPlot2,
            scatterPlot3,
            scatterPlot4});
            StimScatterGraph.Size = new System.Drawing.Size(253, 183);
            StimScatterGraph.TabIndex = 33;
            StimScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            xAxis2});
            StimScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            yAxis2});
            StimScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(StimScatterGraph_PlotAreaMouseWheel);
            StimScatterGraph.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(StimScatterGraph_MouseDoubleClick);
            // 
            // scatterPlot1
            // 
            scatterPlot1.ToolTipsEnabled = true;
            scatterPlot1.XAxis = xAxis2;
            scatterPlot1.YAxis = yAxis2;
            // 
            // xAxis2
            // 
            xAxis2.Caption = "  ";
            xAxis2.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            xAxis2.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            xAxis2.MajorDivisions.GridVisible = true;
            // 
            // yAxis2
            // 
            yAxis2.Caption = "uA";
            yAxis2.CaptionVisible = false;
            yAxis2.EditRangeNumericFormatMode = NationalInstruments.UI.NumericFormatMode.CreateGenericMode("0.##");
            yAxis2.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            yAxis2.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            yAxis2.MajorDivisions.GridVisible = true;
            // 
            // scatterPlot2
            // 
            scatterPlot2.LineColor = System.Drawing.Color.Red;
            scatterPlot2.LineColorPrecedence = NationalInstruments.UI.ColorPrecedence.UserDefinedColor;
            scatterPlot2.XAxis = xAxis2;
            scatterPlot2.YAxis = yAxis2;
            // 
            // scatterPlot3
            // 
            scatterPlot3.LineColor = System.Drawing.Color.RoyalBlue;
            scatterPlot3.LineColorPrecedence = NationalInstruments.UI.ColorPrecedence.UserDefinedColor;
            scatterPlot3.XAxis = xAxis2;
            scatterPlot3.YAxis = yAxis2;
            // 
            // scatterPlot4
            // 
            scatterPlot4.LineColor = System.Drawing.Color.Yellow;
            scatterPlot4.LineColorPrecedence = NationalInstruments.UI.ColorPrecedence.UserDefinedColor;
            scatterPlot4.XAxis = xAxis2;
            scatterPlot4.YAxis = yAxis2;
            // 
            // StimPatternEnabledCheckBox
            // 
            StimPatternEnabledCheckBox.AutoSize = true;
            StimPatternEnabledCheckBox.Location = new System.Drawing.Point(-18, 119);
            StimPatternEnabledCheckBox.Name = "StimPatternEnabledCheckBox";
            StimPatternEnabledCheckBox.Size = new System.Drawing.Size(82, 17);
            StimPatternEnabledCheckBox.TabIndex = 58;
            StimPatternEnabledCheckBox.Text = "Enable step";
            StimPatternEnabledCheckBox.UseVisualStyleBackColor = true;
            StimPatternEnabledCheckBox.Visible = false;
            StimPatternEnabledCheckBox.CheckedChanged += new System.EventHandler(StimEnabledCheckBox_CheckedChanged);
            // 
            // LegendPanel
            // 
            LegendPanel.Controls.Add(labelV1);
            LegendPanel.Controls.Add(panel1);
            LegendPanel.Controls.Add(Legendlabel);
            LegendPanel.Controls.Add(panel2);
            LegendPanel.Controls.Add(panel3);
            LegendPanel.Controls.Add(labelF2);
            LegendPanel.Controls.Add(panel4);
            LegendPanel.Controls.Add(labelV2);
            LegendPanel.Controls.Add(labelF1);
            LegendPanel.Dock = System.Windows.Forms.DockStyle.Top;
            LegendPanel.Location = new System.Drawing.Point(0, 0);
            LegendPanel.Name = "LegendPanel";
            LegendPanel.Size = new System.Drawing.Size(253, 24);
            LegendPanel.TabIndex = 87;
            // 
            // labelV1
            // 
            labelV1.AutoSize = true;
            labelV1.Location = new System.Drawing.Point(77, 5);
            labelV1.Name = "labelV1";
            labelV1.Size = new System.Drawing.Size(19, 13);
            labelV1.TabIndex = 80;
            labelV1.Text = "F1";
            // 
            // panel1
            // 
            panel1.BackColor = System.Drawing.Color.Lime;
            panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panel1.Location = new System.Drawing.Point(60, 5);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(12, 12);
            panel1.TabIndex = 69;
            // 
            // Legendlabel
            // 
            Legendlabel.AutoSize = true;
            Legendlabel.Location = new System.Drawing.Point(3, 4);
            Legendlabel.Name = "Legendlabel";
            Legendlabel.Size = new System.Drawing.Size(49, 13);
            Legendlabel.TabIndex = 85;
            Legendlabel.Text = "Legend: ";
            // 
            // panel2
            // 
            panel2.BackColor = System.Drawing.Color.Red;
            panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panel2.Location = new System.Drawing.Point(112, 5);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(12, 12);
            panel2.TabIndex = 73;
            // 
            // panel3
            // 
            panel3.BackColor = System.Drawing.Color.RoyalBlue;
            panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panel3.Location = new System.Drawing.Point(166, 6);
            panel3.Name = "panel3";
            panel3.Size = new System.Drawing.Size(12, 12);
            panel3.TabIndex = 74;
            panel3.Visible = false;
            // 
            // labelF2
            // 
            labelF2.AutoSize = true;
            labelF2.Location = new System.Drawing.Point(234, 6);
            labelF2.Name = "labelF2";
            labelF2.Size = new System.Drawing.Size(31, 13);
            labelF2.TabIndex = 83;
            labelF2.Text = "F2    ";
            labelF2.Visible = false;
            // 
            // panel4
            // 
            panel4.BackColor = System.Drawing.Color.Yellow;
            panel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panel4.Location = new System.Drawing.Point(218, 6);
            panel4.Name = "panel4";
            panel4.Size = new System.Drawing.Size(12, 12);
            panel4.TabIndex = 75;
            panel4.Visible = false;
            // 
            // labelV2
            // 
            labelV2.AutoSize = true;
            labelV2.Location = new System.Drawing.Point(182, 5);
            labelV2.Name = "labelV2";
            labelV2.Size = new System.Drawing.Size(32, 13);
            labelV2.TabIndex = 82;
            labelV2.Text = "V2    ";
            labelV2.Visible = false;
            // 
            // labelF1
            // 
            labelF1.AutoSize = true;
            labelF1.Location = new System.Drawing.Point(128, 5);
            labelF1.Name = "labelF1";
            labelF1.Size = new System.Drawing.Size(19, 13);
            labelF1.TabIndex = 81;
            labelF1.Text = "F2";
            // 
            // tabControl1
            // 
            tabControl1.Controls.Add(tabPage1);
            tabControl1.Dock = System.Windows.Forms.DockStyle.Top;
            tabControl1.Location = new System.Drawing.Point(3, 16);
            tabControl1.Name = "tabControl1";
            tabControl1.SelectedIndex = 0;
            tabControl1.Size = new System.Drawing.Size(513, 21);
            tabControl1.TabIndex = 64;
            tabControl1.SelectedIndexChanged += new System.EventHandler(tabControl1_SelectedIndexChanged);
            // 
            // tabPage1
            // 
            tabPage1.Location = new System.Drawing.Point(4, 22);
            tabPage1.Name = "tabPage1";
            tabPage1.Padding = new System.Windows.Forms.Padding(3);
            tabPage1.Size = new System.Drawing.Size(505, 0);
            tabPage1.TabIndex = 0;
            tabPage1.Text = "Step 1";
            tabPage1.UseVisualStyleBackColor = true;
            // 
            // FilenameTextBox
            // 
            FilenameTextBox.Location = new System.Drawing.Point(10, 33);
            FilenameTextBox.Name = "FilenameTextBox";
            FilenameTextBox.Size = new System.Drawing.Size(201, 20);
            FilenameTextBox.TabIndex = 35;
            FilenameTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(FilenameTextBox_KeyDown);
            FilenameTextBox.Leave += new System.EventHandler(FilenameTextBox_Leave);
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(StorageEnabledCheckBox);
            groupBox1.Controls.Add(label13);
            groupBox1.Controls.Add(FilenameTextBox);
            groupBox1.Location = new System.Drawing.Point(230, 179);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(224, 76);
            groupBox1.TabIndex = 37;
            groupBox1.TabStop = false;
            groupBox1.Text = "Save raw data";
            // 
            // StorageEnabledCheckBox
            // 
            StorageEnabledCheckBox.AutoSize = true;
            StorageEnabledCheckBox.Location = new System.Drawing.Point(12, 56);
            StorageEnabledCheckBox.Name = "StorageEnabledCheckBox";
            StorageEnabledCheckBox.Size = new System.Drawing.Size(97, 17);
            StorageEnabledCheckBox.TabIndex = 85;
            StorageEnabledCheckBox.Text = "Enable storage";
            StorageEnabledCheckBox.UseVisualStyleBackColor = true;
            StorageEnabledCheckBox.CheckedChanged += new System.EventHandler(StorageEnabledCheckBox_CheckedChanged);
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.Location = new System.Drawing.Point(7, 16);
            label13.Name = "label13";
            label13.Size = new System.Drawing.Size(88, 13);
            label13.TabIndex = 36;
            label13.Text = "Filename modifier";
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(AcqTraceNumberLabel);
            groupBox2.Controls.Add(label10);
            groupBox2.Controls.Add(AcqTraceDurationLabel);
            groupBox2.Controls.Add(label6);
            groupBox2.Location = new System.Drawing.Point(6, 3);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(218, 65);
            groupBox2.TabIndex = 38;
            groupBox2.TabStop = false;
            groupBox2.Text = "Acquired";
            // 
            // OutTraceNumberLabel
            // 
            OutTraceNumberLabel.AutoSize = true;
            OutTraceNumberLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            OutTraceNumberLabel.Location = new System.Drawing.Point(15, 36);
            OutTraceNumberLabel.Margin = new System.Windows.Forms.Padding(0);
            OutTraceNumberLabel.Name = "OutTraceNumberLabel";
            OutTraceNumberLabel.Size = new System.Drawing.Size(19, 20);
            OutTraceNumberLabel.TabIndex = 48;
            OutTraceNumberLabel.Text = "1";
            // 
            // label15
            // 
            label15.AutoSize = true;
            label15.Location = new System.Drawing.Point(15, 21);
            label15.Name = "label15";
            label15.Size = new System.Drawing.Size(45, 13);
            label15.TabIndex = 47;
            label15.Text = "Trace #";
            // 
            // OutTraceDurationLabel
            // 
            OutTraceDurationLabel.AutoSize = true;
            OutTraceDurationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            OutTraceDurationLabel.Location = new System.Drawing.Point(78, 36);
            OutTraceDurationLabel.Margin = new System.Windows.Forms.Padding(0);
            OutTraceDurationLabel.Name = "OutTraceDurationLabel";
            OutTraceDurationLabel.Size = new System.Drawing.Size(69, 20);
            OutTraceDurationLabel.TabIndex = 45;
            OutTraceDurationLabel.Text = "0:00:00";
            // 
            // label20
            // 
            label20.AutoSize = true;
            label20.Location = new System.Drawing.Point(77, 21);
            label20.Name = "label20";
            label20.Size = new System.Drawing.Size(124, 13);
            label20.TabIndex = 46;
            label20.Text = "Trace duration remaining";
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(label15);
            groupBox3.Controls.Add(OutTraceNumberLabel);
            groupBox3.Controls.Add(label20);
            groupBox3.Controls.Add(OutTraceDurationLabel);
            groupBox3.Location = new System.Drawing.Point(230, 3);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new System.Drawing.Size(224, 65);
            groupBox3.TabIndex = 49;
            groupBox3.TabStop = false;
            groupBox3.Text = "Analyzed";
            // 
            // AcquireMed64R2PacingGui
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            MinimumSize = new System.Drawing.Size(983, 288);
            Name = "AcquireMed64R2PacingGui";
            Size = new System.Drawing.Size(981, 288);
            Controls.SetChildIndex(contentPanel, 0);
            contentPanel.ResumeLayout(false);
            SessionDurationGroupBox.ResumeLayout(false);
            SessionDurationGroupBox.PerformLayout();
            GeneralGroupBox.ResumeLayout(false);
            GeneralGroupBox.PerformLayout();
            StimGroupBox.ResumeLayout(false);
            tableLayoutPanel1.ResumeLayout(false);
            StimControlsPanel.ResumeLayout(false);
            StimControlsPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(StimWaveformParamsGridView)).EndInit();
            StimGridContextMenuStrip.ResumeLayout(false);
            StimPanel.ResumeLayout(false);
            StimChartPanel.ResumeLayout(false);
            StimChartPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(StimScatterGraph)).EndInit();
            LegendPanel.ResumeLayout(false);
            LegendPanel.PerformLayout();
            tabControl1.ResumeLayout(false);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
