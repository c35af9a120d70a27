/*
 * Edits the replay settings of a ReplayRawDataNode and shows where its playback currently is. Each
 * edit box is checked when it loses focus or gets Return, written into logic.settings under
 * logic.ssLock only when the value differs, and followed by FireSettingsChanged. The base class
 * calls the *_OnGuiThread overrides to push settings into the controls, enable or disable them,
 * commit pending edits, and refresh the two progress bars and their labels from the node's current
 * trace, block and time. Trace numbers are shown one-based while the settings hold zero-based
 * indices.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.String;
using ZenbeLor.Tools.Math;

using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.Nodes.Gui {
	/// <summary>
	/// Panel bound to one node; logic is the same object the base class receives as nodeLogic, cast
	/// once in the constructor so the node-specific members are reachable.
	/// </summary>
	public class ReplayRawDataGui : BaseNodeGui {

		//--------------------------------------------------------------------
		//						Private Constants
		//--------------------------------------------------------------------
		private const int numChannels = 64;
		//--------------------------------------------------------------------
		
		
		//--------------------------------------------------------------------
		//						Private Properties
		//--------------------------------------------------------------------
		private ReplayRawDataNode logic;
		//--------------------------------------------------------------------
		

		//--------------------------------------------------------------------
		//						Private Fields
		//--------------------------------------------------------------------
		private bool alreadyAtEndOfReplay;
		/// <summary>
		/// Block index seen at the previous status string, with -1 before any call, so the first
		/// StepBack is reported as already at the start; alreadyAtEndOfReplay likewise holds the
		/// end flag from the previous call.
		/// </summary>
		private int previousBlockShown = -1;
		//--------------------------------------------------------------------


		//--------------------------------------------------------------------
		//						Constructors:
		//--------------------------------------------------------------------
		public ReplayRawDataGui() {
		}

		/// <summary>
		/// Order matters: logic first, then controls, then settings into controls, then the data
		/// file, then the bar ranges and a first display refresh.
		/// </summary>
		public ReplayRawDataGui(BaseNodeLogic nodeLogic)
			: base(nodeLogic) {
			logic = (ReplayRawDataNode) nodeLogic;

			// Do AFTER setting 'logic' (Property overridden in this class):
			InitializeComponent();

			SetSettings();

            // The whole open runs under ssLock with false as its second argument, unlike
            // BrowseButtonProcess, which calls OpenDataFile with true and without the lock.
            lock(logic.ssLock)
			    logic.OpenDataFile(logic.settings.Filename, false); // Sets Total NumBlocks
			
			// Sets both bars to the trace and time ranges of the settings, as SetSettings does.
			lock (logic.ssLock) {
				traceProgressBar.Minimum = 0;
				traceProgressBar.Maximum = logic.settings.TraceTo + 1;
				blockProgressBar.Maximum = (int)logic.settings.TimeTo_ms;
				blockProgressBar.Minimum = (int)logic.settings.TimeFrom_ms;
			}

			UpdateDisplay(); // Update NOW instead of waiting for user to click START.
		}
		//--------------------------------------------------------------------


		//--------------------------------------------------------------------
		//							Base Overrides
		//--------------------------------------------------------------------
		protected override void UpdateDisplay_OnGuiThread () {
			// Labels and both bars share one guard, so they show either the live position or their
			// idle defaults together.
			UpdateProgressBarLabels();
			UpdateProgressBar_Trace();
			UpdateProgressBar_Time();
		}

		private void UpdateProgressBar_Trace() {
			// Progress is shown only while starting or stepping, with a block in
			// 0..TotalBlocksRequested and a known trace; otherwise the bar drops to its minimum.
			if ((UpdatePositionLabels__IsInStepMode() || UpdatePositionLabels__IsInStartMode()) &&
				(logic.CurrentBlock >= 0 && logic.CurrentBlock <= logic.TotalBlocksRequested && logic.CurrentTrace != -1)) {
				int traceValue = logic.CurrentTrace + 1; // Since Max value is max index + 1
				// Clamped because ProgressBar.Value throws above Maximum; e.g. trace index 7 gives
				// 8, and with Maximum 5 (TraceTo 4) the bar shows 5.
				traceProgressBar.Value = ((traceValue <= traceProgressBar.Maximum) ? (traceValue) : (traceProgressBar.Maximum));
			} else {
				traceProgressBar.Value = traceProgressBar.Minimum;
			}
		}

		private void UpdateProgressBar_Time() {
			if ((UpdatePositionLabels__IsInStepMode() || UpdatePositionLabels__IsInStartMode()) &&
				(logic.CurrentBlock >= 0 && logic.CurrentBlock <= logic.TotalBlocksRequested && logic.CurrentTrace != -1)) {
				double traceValue = logic.CurrentEndTime + logic.OneTimeTick_ms; // Since Max value is max index + 1 * dtms
				// E.g. an end time of 99 ms plus a 1 ms tick gives 100, which is clamped to
				// Maximum (TimeTo_ms) and then truncated to int.
				blockProgressBar.Value = (int) ((traceValue <= blockProgressBar.Maximum) ? (traceValue) : (blockProgressBar.Maximum));
			} else {
				blockProgressBar.Value = blockProgressBar.Minimum;
			}
		}

		private void UpdateProgressBarLabels() {
			if ((UpdatePositionLabels__IsInStepMode() || UpdatePositionLabels__IsInStartMode()) &&
				(logic.CurrentBlock >= 0 && logic.CurrentBlock <= logic.TotalBlocksRequested && logic.CurrentTrace != -1)) {
				// One-based for display, so trace index 0 reads "Trace 1".
				tracesCompletedLabel.Text = String.Format("Trace {0}", logic.CurrentTrace + 1);
				
				double startValue;
				double endValue;
				startValue = logic.CurrentStartTime;
				endValue = logic.CurrentEndTime + logic.OneTimeTick_ms;
				
				string mask = "Trace time: {0} - {1} {2}";
				string unit = "ms";
				// The unit follows the start time only: 1200 to 1500 ms reads "1.2 - 1.5 s", while
				// 900 to 1100 ms stays "900 - 1100 ms".
				if (startValue >= 1000.0d) {
					startValue /= 1000.0d;
					endValue /= 1000.0d;
					mask = "Trace time: {0:0.0} - {1:0.0} {2}";
					unit = "s";
				}
				traceTimeLabel.Text = String.Format(mask, startValue, endValue, unit);
			} else {
				tracesCompletedLabel.Text = "Trace";
				traceTimeLabel.Text = "Trace time";
			}
		}

		/// <summary>
		/// Copies every setting into the controls inside one lock so they come from one consistent
		/// snapshot.
		/// </summary>
		protected override void SetSettings_OnGuiThread () {

            lock (logic.ssLock)
            {
                // Only the file name is shown; the full path stays in settings.
                FilenameTextBox.Text = Path.GetFileName(logic.settings.Filename);

                TraceFromTextBox.Text = (logic.settings.TraceFrom + 1).ToString();
                TraceToTextBox.Text = (logic.settings.TraceTo + 1).ToString();

                TimeFromTextBox.Text = logic.settings.TimeFrom_ms.ToString();
                TimeToTextBox.Text = logic.settings.TimeTo_ms.ToString();

                // The channel flags are shown in the text form StringDefinedBoolArray produces,
                // which the Leave handler compares against.
                ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);

                DelayComboBox.Text = logic.settings.Delay_ms.ToString();

                // The trace bar spans 0..TraceTo+1, and the time bar spans the time window
                // truncated to whole milliseconds.
                traceProgressBar.Maximum = logic.settings.TraceTo + 1;
                blockProgressBar.Maximum = (int)logic.settings.TimeTo_ms;
                blockProgressBar.Minimum = (int)logic.settings.TimeFrom_ms;
            }
	        
			// Runs after the lock is released; it can disable the trace boxes again, depending on
			// the file's trace count.
			UpdateTraceSelectionEnabledState();
		}

		/// <summary>
		/// Enables every editable control, then the last call disables the trace boxes again when
		/// the file holds fewer than two traces.
		/// </summary>
		protected override void EnableControls_OnGuiThread () {
			BrowseButton.Enabled = true;

			TraceFromTextBox.Enabled = true;
			TraceToTextBox.Enabled = true;

			TimeFromTextBox.Enabled = true;
			TimeToTextBox.Enabled = true;

			FilenameTextBox.Enabled = true;

			ActiveChannelsTextBox.Enabled = true;
			ActiveChannelsBrowseButton.Enabled = true;
			
			UpdateTraceSelectionEnabledState();
		}

		protected override void DisableControls_OnGuiThread () {

			// BrowseButton stays enabled when no file has been chosen yet.
			if (!String.IsNullOrEmpty(FilenameTextBox.Text)) {
				BrowseButton.Enabled = false;
				FilenameTextBox.Enabled = false;
			}
		
			TraceFromTextBox.Enabled = false;
			TraceToTextBox.Enabled = false;

			TimeFromTextBox.Enabled = false;
			TimeToTextBox.Enabled = false;

			FilenameTextBox.Enabled = false;

			ActiveChannelsTextBox.Enabled = false;
			ActiveChannelsBrowseButton.Enabled = false;
		}

		/// <summary>
		/// Runs each Leave handler directly so that text typed but not yet committed is checked and
		/// stored; unchanged values fire nothing, and invalid trace or time pairs are overwritten
		/// from settings.
		/// </summary>
		protected override void FlushModifications_OnGuiThread () {
			TraceFromTextBox_Leave(this, null);
			TraceToTextBox_Leave(this, null);
			
			TimeFromTextBox_Leave(this, null);
			TimeToTextBox_Leave(this, null);

			ActiveChannelsTextBox_Leave(this, null);
		}


		//--------------------------------------------------------------------
		//							Update Helper Methods
		//--------------------------------------------------------------------
		private string UpdatePositionLabels__OutputString (int totalBlocksCompleted, string modeString) {
			// Builds a status line for the given mode; it returns null when neither edge case
			// applies and no valid trace and time are known.
			string displayString = null;							
						
			BaseAsyncProducerNode.AsyncExecFlagsEnum flags = logic.SafeAsyncExecFlags;
			// previousBlockShown comes from the previous call, so a StepBack at block 0, or before
			// any block was shown, reports the start edge.
			if (previousBlockShown <= 0 && flags == BaseAsyncProducerNode.AsyncExecFlagsEnum.StepBack) {
				displayString = String.Format("{0}: Already at start of replay", modeString);
			} else if (alreadyAtEndOfReplay && flags == BaseAsyncProducerNode.AsyncExecFlagsEnum.StepForward) {
				displayString = String.Format("{0}: Already at end of replay", modeString);
			} else if (totalBlocksCompleted >= 0 && totalBlocksCompleted <= logic.TotalBlocksRequested) {
				int traceIndex = logic.CurrentTrace;
				double timeEnd = logic.CurrentEndTime;
				double timeTick = logic.OneTimeTick_ms;

				// A missing trace (-1) or a NaN end time or tick means there is no time to show.
				if (traceIndex != -1 && !Double.IsNaN(timeEnd) && !Double.IsNaN(timeTick)) {
					double timeStart = logic.CurrentStartTime;
					double time = timeEnd + timeTick;

					string mask = "{0}: Time {1:0.00} {2}";
					string unit = "ms";
					// Switches to seconds only when the start exceeds 1000 ms; a start of exactly
					// 1000 ms stays in ms.
					if (timeStart > 1000.0d) {
						timeStart /= 1000.0d;
						time /= 1000.0d;
						unit = "s";
					}
					displayString = String.Format(mask, modeString, time, unit);
				}
			}

			// Track these for when showing end of recording, and show change from last tic:
			previousBlockShown = logic.CurrentBlock;
			// Both markers are refreshed after the text is built, so the edge checks above always
			// see the previous call's state.
			alreadyAtEndOfReplay = UpdatePositionLabels__ReplayIsDone();

			return displayString;
		}

		private bool UpdatePositionLabels__ReplayIsDone() {
			return (logic != null && logic.EndOfReplay);
		}

		private bool UpdatePositionLabels__IsInStartMode() {
			return (logic != null && logic.SafeAsyncExecFlags == BaseAsyncProducerNode.AsyncExecFlagsEnum.Start);
		}

		private bool UpdatePositionLabels__IsInStopMode() {
			return (logic != null && logic.IsStopping);
		}

		/// <summary>
		/// Pause counts as stepping unless the node is stopping, so a pause during a stop shows the
		/// idle labels.
		/// </summary>
		private bool UpdatePositionLabels__IsInStepMode() {
			bool stepMode = false;
			if (nodeLogic != null) {
				BaseAsyncProducerNode.AsyncExecFlagsEnum flags = logic.SafeAsyncExecFlags;
				stepMode = ((flags == BaseAsyncProducerNode.AsyncExecFlagsEnum.Pause && !logic.IsStopping) ||
							 flags == BaseAsyncProducerNode.AsyncExecFlagsEnum.StepBack ||
							 flags == BaseAsyncProducerNode.AsyncExecFlagsEnum.StepForward);
			}
			return stepMode;
		}
		//--------------------------------------------------------------------


		//--------------------------------------------------------------------
		//		Filename Selection Methods:
		//--------------------------------------------------------------------
		private void BrowseButton_Click(object sender, EventArgs e) {
			OpenFileDialog fileBrowser = new OpenFileDialog();
			// Accepts both .modat and .med files in one filter entry.
			fileBrowser.Filter = string.Format("Data files (*{0};*{1})|*{0};*{1}", ".modat", ".med");
			fileBrowser.FilterIndex = 0;
			fileBrowser.CheckFileExists = true;
			fileBrowser.CheckPathExists = true;
			fileBrowser.DefaultExt = ".modat";
			fileBrowser.Multiselect = false;
			fileBrowser.Title = "Data Filename";
			fileBrowser.ValidateNames = true;
			fileBrowser.RestoreDirectory = true;

			fileBrowser.InitialDirectory = logic.ProtocolSettings.BaseDirectory;
			string currentDataDirectory = null;

			lock (logic.ssLock) {
				currentDataDirectory = logic.settings.CurrentDataDirectory;
			}

			// The directory chosen here replaces the protocol base directory set above: the last
			// used data directory, or the mobius_files\data folder under the application's startup
			// path.
			fileBrowser.InitialDirectory = ((currentDataDirectory == null) ? (Application.StartupPath + "\\mobius_files\\data\\") : currentDataDirectory);

			if (fileBrowser.ShowDialog() == DialogResult.OK) {
				// The file is processed before the directory is saved, so choosing the same file
				// from a new folder still stores that folder.
				BrowseButtonProcess(fileBrowser.FileName);
				string loadDirectory = Path.GetDirectoryName(fileBrowser.FileName);
				if (loadDirectory != currentDataDirectory) // only when changed
				{
                    lock(logic.ssLock)
						logic.settings.CurrentDataDirectory = loadDirectory;
					FireSettingsChanged();
				}
			}
			fileBrowser.Dispose();
		}

		private void UpdateTraceSelectionEnabledState () {
			// With fewer than two traces there is no range to choose, so both trace boxes are
			// disabled.
			if (logic.NumTraces < 2) {
				TraceFromTextBox.Enabled = false;
				TraceToTextBox.Enabled = false;
			} else {
				TraceFromTextBox.Enabled = true;
				TraceToTextBox.Enabled = true;
			}
		}

		/// <summary>
		/// Choosing the path that is already stored does nothing; otherwise the path is stored, the
		/// file is reopened, and the controls and display are rebuilt before a single
		/// settings-changed notice.
		/// </summary>
		private void BrowseButtonProcess (string selectedFilename) {
			string currentFilename;
            lock (logic.ssLock)
				currentFilename = logic.settings.Filename;

			if (selectedFilename != currentFilename) {
			
				FilenameTextBox.Text = Path.GetFileName(selectedFilename);

                lock(logic.ssLock)
				    logic.settings.Filename = selectedFilename;
				
				logic.OpenDataFile(selectedFilename, true);

				UpdateTraceSelectionEnabledState();

				// The GUI-thread variants are called directly because a click handler already runs
				// on the UI thread.
				SetSettings_OnGuiThread();
				UpdateDisplay_OnGuiThread();

				UpdateProgressBar_Trace();
				UpdateProgressBar_Time();

				FireSettingsChanged();
			}
		}

		private void FilenameTextBox_MouseDoubleClick(object sender, MouseEventArgs e) {
			// Double-click opens the browser only while the box is enabled.
			if (!FilenameTextBox.Enabled)
				return;

			BrowseButton_Click(sender, null);
		}
		//--------------------------------------------------------------------
		

		//--------------------------------------------------------------------
		//	Trace From/To Modification Event Handlers:
		//--------------------------------------------------------------------
		private void TraceFromTextBox_Leave(object sender, System.EventArgs e) {
			TraceTextBox__CommonHandler();
		}

		private void TraceFromTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == System.Windows.Forms.Keys.Return)
				TraceTextBox__CommonHandler();
		}

		private void TraceToTextBox_Leave(object sender, System.EventArgs e) {
			TraceTextBox__CommonHandler();
		}

		private void TraceToTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == System.Windows.Forms.Keys.Return)
				TraceTextBox__CommonHandler();
		}

		/// <summary>
		/// Either commits a valid pair or rewrites both boxes from settings, discarding the edit.
		/// </summary>
		private void TraceTextBox__CommonHandler () {
			int minLimit;
			int maxLimit;
			if (TraceTextBox__ValidatePair(out minLimit, out maxLimit)) {
				TraceTextBox__Process(minLimit, maxLimit);
			} else { // bad value, so restore good one and update ProgressBar:
				lock (logic.ssLock) {
					TraceFromTextBox.Text = (logic.settings.TraceFrom + 1).ToString();
					TraceToTextBox.Text = (logic.settings.TraceTo + 1).ToString();

                    traceProgressBar.Maximum = logic.settings.TraceTo + 1;
				}
			}
		}

		/// <summary>
		/// Both boxes must hold whole numbers in 1..NumTraces with From &lt;= To; with 10 traces,
		/// "3" to "3" passes and "4" to "2" fails.
		/// </summary>
		private bool TraceTextBox__ValidatePair (out int minLimit, out int maxLimit) {
			bool isValidTraceFromTextBox;
			TraceTextBox__ConvertValue(TraceFromTextBox, 1.0d, logic.NumTraces, out isValidTraceFromTextBox, out minLimit);
			
			bool isValidTraceToTextBox;
			TraceTextBox__ConvertValue(TraceToTextBox, 1.0d, logic.NumTraces, out isValidTraceToTextBox, out maxLimit);

			bool isValidTraceBoxValues = (isValidTraceFromTextBox && isValidTraceToTextBox);
			bool allAreGood = (isValidTraceBoxValues && (minLimit <= maxLimit));
			return allAreGood;
		}

		/// <summary>
		/// Parses as double, then asks Comparisons.IsIntegerInRange to accept it; a rejected box
		/// yields -1.
		/// </summary>
		private void TraceTextBox__ConvertValue (
				TextBox inputTextBox, double minLimit, double maxLimit, out bool isValid, out int limitValue) {
			double tempValue;
			isValid = Double.TryParse(inputTextBox.Text, out tempValue);
			isValid = isValid && Comparisons.IsIntegerInRange(tempValue, minLimit, maxLimit);

			limitValue = (isValid ? Convert.ToInt32(tempValue) : -1);
		}

		/// <summary>
		/// Boxes are one-based and settings zero-based: entering 1 to 5 stores TraceFrom 0 and
		/// TraceTo 4. Reads and writes take the lock separately.
		/// </summary>
		private void TraceTextBox__Process (int minLimit, int maxLimit) {
			int traceFromIndex;
			int traceToIndex;
			lock (logic.ssLock) {
				traceFromIndex = logic.settings.TraceFrom;
				traceToIndex = logic.settings.TraceTo;
			}

			if (minLimit - 1 != traceFromIndex || maxLimit - 1 != traceToIndex) { // only if changed
				lock (logic.ssLock) {
					logic.settings.TraceFrom = (minLimit - 1);
					logic.settings.TraceTo = (maxLimit - 1);
					traceProgressBar.Maximum = logic.settings.TraceTo + 1;
				}
				FireSettingsChanged();
			}
		}
		//--------------------------------------------------------------------
		

		//--------------------------------------------------------------------
		//	Time (ms) From/To Modification Event Handlers:
		//--------------------------------------------------------------------
		private void TimeFromTextBox_Leave(object sender, System.EventArgs e) {
			TimeTextBox__CommonHandler();
		}

		private void TimeFromTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == System.Windows.Forms.Keys.Return)
				TimeTextBox__CommonHandler();
		}

		private void TimeToTextBox_Leave(object sender, System.EventArgs e) {
			TimeTextBox__CommonHandler();
		}

		private void TimeToTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == System.Windows.Forms.Keys.Return)
				TimeTextBox__CommonHandler();
		}

		/// <summary>
		/// Same flow as the trace pair: commit a valid pair or restore both boxes and the bar range
		/// from settings.
		/// </summary>
		private void TimeTextBox__CommonHandler () {
			double minLimit_ms;
			double maxLimit_ms;
			bool allAreGood = TimeTextBox__ValidatePair(out minLimit_ms, out maxLimit_ms);
			
			if (allAreGood) {
				TimeTextBox__Process(minLimit_ms, maxLimit_ms);
			} else { // Restore with current active settings:
				lock (logic.ssLock) {
					TimeFromTextBox.Text = logic.settings.TimeFrom_ms.ToString();
					TimeToTextBox.Text = logic.settings.TimeTo_ms.ToString();
                    blockProgressBar.Maximum = (int)logic.settings.TimeTo_ms;
                    blockProgressBar.Minimum = (int)logic.settings.TimeFrom_ms;
				}
			}
		}

		/// <summary>
		/// Each bound must lie within 0..TraceDurationFromFile_ms, and From must be strictly below
		/// To, so equal bounds fail here although equal trace bounds pass.
		/// </summary>
		private bool TimeTextBox__ValidatePair (out double minLimit_ms, out double maxLimit_ms) {
			bool isValidTimeFromTextBox;
			TimeTextBox__ConvertValue(TimeFromTextBox, 0.0d, logic.TraceDurationFromFile_ms, out isValidTimeFromTextBox, out minLimit_ms); 
			
			bool isValidTimeToTextBox;
			TimeTextBox__ConvertValue(TimeToTextBox, 0.0d, logic.TraceDurationFromFile_ms, out isValidTimeToTextBox, out maxLimit_ms);

			return (isValidTimeFromTextBox && isValidTimeToTextBox && (minLimit_ms < maxLimit_ms));
		}

		/// <summary>
		/// A rejected box yields NaN rather than a number.
		/// </summary>
		private void TimeTextBox__ConvertValue (
				TextBox inputTextBox, double minLimit_ms, double maxLimit_ms, out bool isValid, out double limitValue_ms) {
			double tempValue;
			isValid = Double.TryParse(inputTextBox.Text, out tempValue);
			isValid = isValid && Comparisons.IsInRange(tempValue, minLimit_ms, maxLimit_ms);

			limitValue_ms = (isValid ? (tempValue) : (Double.NaN));
		}

		/// <summary>
		/// Exact double comparison: retyping "100.0" for a stored 100 counts as unchanged.
		/// </summary>
		private void TimeTextBox__Process (double minLimit_ms, double maxLimit_ms) {
			double timeFromIndex_ms;
			double timeToIndex_ms;
			lock (logic.ssLock) {
				timeFromIndex_ms = logic.settings.TimeFrom_ms;
				timeToIndex_ms = logic.settings.TimeTo_ms;
			}

			if (minLimit_ms != timeFromIndex_ms || maxLimit_ms != timeToIndex_ms) { // only if changed
				lock (logic.ssLock) {
					logic.settings.TimeFrom_ms = minLimit_ms;
					logic.settings.TimeTo_ms = maxLimit_ms;
                    // The bar takes the new window truncated to int; e.g. 12.7 to 250.9 ms gives a
                    // range of 12..250.
                    blockProgressBar.Maximum = (int)logic.settings.TimeTo_ms;
                    blockProgressBar.Minimum = (int)logic.settings.TimeFrom_ms;
				}
				FireSettingsChanged();
			}
		}
		//--------------------------------------------------------------------
		

		//--------------------------------------------------------------------
		//	Active Channels Modification Event Handlers:
		//--------------------------------------------------------------------
		private void ActiveChannelsTextBox_Leave(object sender, System.EventArgs e) {
			// When the stored channels' text differs from the box, the box is parsed into 64
			// flags, stored, and written back in normalized form, so the next Leave compares equal
			// and fires nothing.
			string tiedActiveChannelsString;
            lock (logic.ssLock)
				tiedActiveChannelsString = StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);
			
			if (tiedActiveChannelsString != ActiveChannelsTextBox.Text) { // Only when Channels change
				bool[] boolValue = StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, numChannels);
                lock(logic.ssLock)
					logic.settings.ActiveChannels_cpy = boolValue;
				ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(boolValue); // refresh anyhow
				FireSettingsChanged();
			}
		}

		private void ActiveChannelsTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode != System.Windows.Forms.Keys.Return)
				return;

			// Return reuses the Leave logic.
			ActiveChannelsTextBox_Leave(this, null);
		}

		private void ActiveChannelsBrowseButton_Click (object sender, EventArgs e) {
			// The parsed array is handed to the dialog and read back from that same array after it
			// closes, whatever result ShowDialog returns.
			bool[] activeChannels = StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, numChannels);
			using (ActiveChannelsDialog activeChannelsDialogBox = new ActiveChannelsDialog(activeChannels)) {
				activeChannelsDialogBox.ShowDialog(this);

				string newActiveChannelsString = StringDefinedBoolArray.ArrayToString(activeChannels);
				// Compared against the box text, not the stored settings, so only a change made
				// through the dialog is committed.
				if (newActiveChannelsString != ActiveChannelsTextBox.Text) { // Only when Channels change
                    lock(logic.ssLock)
						logic.settings.ActiveChannels_cpy = activeChannels;
					ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(activeChannels); // refresh anyhow
					FireSettingsChanged();
				}
			}
		}
		//--------------------------------------------------------------------


		//--------------------------------------------------------------------
		//	Delay:
		//--------------------------------------------------------------------
		private void DelayComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			int index = DelayComboBox.SelectedIndex;
			// SelectedIndex is -1 when nothing is selected; the first item, "0", is used instead.
			if (index < 0) {
				index = 0;
			}
			// Items are strings such as "750", converted to an int millisecond delay.
			int delay_ms = Convert.ToInt32(DelayComboBox.Items[index]);

            lock(logic.ssLock)
				logic.settings.Delay_ms = delay_ms;

			FireSettingsChanged();
		}
		//--------------------------------------------------------------------
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.BrowseButton = new System.Windows.Forms.Button();
            this.FilenameTextBox = new System.Windows.Forms.TextBox();
            this.filenameLabel = new System.Windows.Forms.Label();
            this.TraceFromTextBox = new System.Windows.Forms.TextBox();
            this.TraceToTextBox = new System.Windows.Forms.TextBox();
            this.TimeFromTextBox = new System.Windows.Forms.TextBox();
            this.TimeToTextBox = new System.Windows.Forms.TextBox();
            this.traceToLabel = new System.Windows.Forms.Label();
            this.traceProgressBar = new System.Windows.Forms.ProgressBar();
            this.tracesCompletedLabel = new System.Windows.Forms.Label();
            this.blockProgressBar = new System.Windows.Forms.ProgressBar();
            this.traceTimeLabel = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.ActiveChannelsTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.ActiveChannelsBrowseButton = new System.Windows.Forms.Button();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.DelayComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.blockProgressBar);
            this.contentPanel.Controls.Add(this.label1);
            this.contentPanel.Controls.Add(this.DelayComboBox);
            this.contentPanel.Controls.Add(this.TimeToTextBox);
            this.contentPanel.Controls.Add(this.label5);
            this.contentPanel.Controls.Add(this.comboBox1);
            this.contentPanel.Controls.Add(this.ActiveChannelsBrowseButton);
            this.contentPanel.Controls.Add(this.label4);
            this.contentPanel.Controls.Add(this.label3);
            this.contentPanel.Controls.Add(this.TimeFromTextBox);
            this.contentPanel.Controls.Add(this.label2);
            this.contentPanel.Controls.Add(this.TraceFromTextBox);
            this.contentPanel.Controls.Add(this.TraceToTextBox);
            this.contentPanel.Controls.Add(this.label17);
            this.contentPanel.Controls.Add(this.ActiveChannelsTextBox);
            this.contentPanel.Controls.Add(this.traceToLabel);
            this.contentPanel.Controls.Add(this.tracesCompletedLabel);
            this.contentPanel.Controls.Add(this.traceProgressBar);
            this.contentPanel.Controls.Add(this.traceTimeLabel);
            this.contentPanel.Controls.Add(this.BrowseButton);
            this.contentPanel.Controls.Add(this.FilenameTextBox);
            this.contentPanel.Controls.Add(this.filenameLabel);
            this.contentPanel.Size = new System.Drawing.Size(245, 245);
            // 
            // BrowseButton
            // 
            this.BrowseButton.Location = new System.Drawing.Point(211, 28);
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.Size = new System.Drawing.Size(26, 21);
            this.BrowseButton.TabIndex = 4;
            this.BrowseButton.Text = "...";
            this.BrowseButton.UseVisualStyleBackColor = true;
            this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            // 
            // FilenameTextBox
            // 
            this.FilenameTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.FilenameTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.FilenameTextBox.Location = new System.Drawing.Point(12, 29);
            this.FilenameTextBox.MinimumSize = new System.Drawing.Size(100, 20);
            this.FilenameTextBox.Name = "FilenameTextBox";
            this.FilenameTextBox.ReadOnly = true;
            this.FilenameTextBox.Size = new System.Drawing.Size(196, 20);
            this.FilenameTextBox.TabIndex = 3;
            this.FilenameTextBox.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.FilenameTextBox_MouseDoubleClick);
            // 
            // filenameLabel
            // 
            this.filenameLabel.AutoSize = true;
            this.filenameLabel.Location = new System.Drawing.Point(9, 11);
            this.filenameLabel.Name = "filenameLabel";
            this.filenameLabel.Size = new System.Drawing.Size(49, 13);
            this.filenameLabel.TabIndex = 26;
            this.filenameLabel.Text = "Filename";
            // 
            // TraceFromTextBox
            // 
            this.TraceFromTextBox.Location = new System.Drawing.Point(69, 57);
            this.TraceFromTextBox.Name = "TraceFromTextBox";
            this.TraceFromTextBox.Size = new System.Drawing.Size(46, 20);
            this.TraceFromTextBox.TabIndex = 1;
            this.TraceFromTextBox.Leave += new System.EventHandler(this.TraceFromTextBox_Leave);
            this.TraceFromTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TraceFromTextBox_KeyDown);
            // 
            // TraceToTextBox
            // 
            this.TraceToTextBox.Location = new System.Drawing.Point(136, 57);
            this.TraceToTextBox.Name = "TraceToTextBox";
            this.TraceToTextBox.Size = new System.Drawing.Size(72, 20);
            this.TraceToTextBox.TabIndex = 3;
            this.TraceToTextBox.Leave += new System.EventHandler(this.TraceToTextBox_Leave);
            this.TraceToTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TraceToTextBox_KeyDown);
            // 
            // TimeFromTextBox
            // 
            this.TimeFromTextBox.Location = new System.Drawing.Point(69, 84);
            this.TimeFromTextBox.Name = "TimeFromTextBox";
            this.TimeFromTextBox.Size = new System.Drawing.Size(46, 20);
            this.TimeFromTextBox.TabIndex = 1;
            this.TimeFromTextBox.Leave += new System.EventHandler(this.TimeFromTextBox_Leave);
            this.TimeFromTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TimeFromTextBox_KeyDown);
            // 
            // TimeToTextBox
            // 
            this.TimeToTextBox.Location = new System.Drawing.Point(136, 84);
            this.TimeToTextBox.Name = "TimeToTextBox";
            this.TimeToTextBox.Size = new System.Drawing.Size(72, 20);
            this.TimeToTextBox.TabIndex = 3;
            this.TimeToTextBox.Leave += new System.EventHandler(this.TimeToTextBox_Leave);
            this.TimeToTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TimeToTextBox_KeyDown);
            // 
            // traceToLabel
            // 
            this.traceToLabel.AutoSize = true;
            this.traceToLabel.Location = new System.Drawing.Point(117, 61);
            this.traceToLabel.Name = "traceToLabel";
            this.traceToLabel.Size = new System.Drawing.Size(16, 13);
            this.traceToLabel.TabIndex = 2;
            this.traceToLabel.Text = "to";
            // 
            // traceProgressBar
            // 
            this.traceProgressBar.Location = new System.Drawing.Point(12, 185);
            this.traceProgressBar.Name = "traceProgressBar";
            this.traceProgressBar.Size = new System.Drawing.Size(224, 19);
            this.traceProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.traceProgressBar.TabIndex = 10;
            // 
            // tracesCompletedLabel
            // 
            this.tracesCompletedLabel.AutoSize = true;
            this.tracesCompletedLabel.Location = new System.Drawing.Point(9, 171);
            this.tracesCompletedLabel.Name = "tracesCompletedLabel";
            this.tracesCompletedLabel.Size = new System.Drawing.Size(35, 13);
            this.tracesCompletedLabel.TabIndex = 9;
            this.tracesCompletedLabel.Text = "Trace";
            // 
            // blockProgressBar
            // 
            this.blockProgressBar.Location = new System.Drawing.Point(12, 222);
            this.blockProgressBar.Name = "blockProgressBar";
            this.blockProgressBar.Size = new System.Drawing.Size(224, 19);
            this.blockProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.blockProgressBar.TabIndex = 8;
            // 
            // traceTimeLabel
            // 
            this.traceTimeLabel.AutoSize = true;
            this.traceTimeLabel.Location = new System.Drawing.Point(9, 208);
            this.traceTimeLabel.Name = "traceTimeLabel";
            this.traceTimeLabel.Size = new System.Drawing.Size(57, 13);
            this.traceTimeLabel.TabIndex = 7;
            this.traceTimeLabel.Text = "Trace time";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(9, 116);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(51, 13);
            this.label17.TabIndex = 52;
            this.label17.Text = "Channels";
            // 
            // ActiveChannelsTextBox
            // 
            this.ActiveChannelsTextBox.Location = new System.Drawing.Point(68, 113);
            this.ActiveChannelsTextBox.Name = "ActiveChannelsTextBox";
            this.ActiveChannelsTextBox.Size = new System.Drawing.Size(110, 20);
            this.ActiveChannelsTextBox.TabIndex = 51;
            this.ActiveChannelsTextBox.Leave += new System.EventHandler(this.ActiveChannelsTextBox_Leave);
            this.ActiveChannelsTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ActiveChannelsTextBox_KeyDown);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 87);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(57, 13);
            this.label2.TabIndex = 55;
            this.label2.Text = "Trace time";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(117, 87);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(16, 13);
            this.label3.TabIndex = 56;
            this.label3.Text = "to";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 61);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(40, 13);
            this.label4.TabIndex = 57;
            this.label4.Text = "Traces";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(211, 87);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(20, 13);
            this.label5.TabIndex = 58;
            this.label5.Text = "ms";
            // 
            // ActiveChannelsBrowseButton
            // 
            this.ActiveChannelsBrowseButton.Location = new System.Drawing.Point(182, 113);
            this.ActiveChannelsBrowseButton.Name = "ActiveChannelsBrowseButton";
            this.ActiveChannelsBrowseButton.Size = new System.Drawing.Size(26, 21);
            this.ActiveChannelsBrowseButton.TabIndex = 59;
            this.ActiveChannelsBrowseButton.Text = "...";
            this.ActiveChannelsBrowseButton.UseVisualStyleBackColor = true;
            this.ActiveChannelsBrowseButton.Click += new System.EventHandler(this.ActiveChannelsBrowseButton_Click);
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "ms",
            "s",
            "min"});
            this.comboBox1.Location = new System.Drawing.Point(191, 146);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(40, 21);
            this.comboBox1.TabIndex = 60;
            this.comboBox1.Visible = false;
            // 
            // DelayComboBox
            // 
            this.DelayComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DelayComboBox.FormattingEnabled = true;
            this.DelayComboBox.Items.AddRange(new object[] {
            "0",
            "100",
            "200",
            "300",
            "400",
            "500",
            "750",
            "1000",
            "1500",
            "2000",
            "2500",
            "3000"});
            this.DelayComboBox.Location = new System.Drawing.Point(69, 143);
            this.DelayComboBox.Name = "DelayComboBox";
            this.DelayComboBox.Size = new System.Drawing.Size(55, 21);
            this.DelayComboBox.TabIndex = 61;
            this.DelayComboBox.SelectedIndexChanged += new System.EventHandler(this.DelayComboBox_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 146);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 13);
            this.label1.TabIndex = 62;
            this.label1.Text = "Delay (ms)";
            // 
            // ReplayRawDataGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(245, 272);
            this.Name = "ReplayRawDataGui";
            this.Size = new System.Drawing.Size(245, 272);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

        private Button BrowseButton;
        private TextBox FilenameTextBox;
        private Label filenameLabel;
        private TextBox TimeToTextBox;
        private TextBox TimeFromTextBox;
        private TextBox TraceToTextBox;
        private TextBox TraceFromTextBox;
        private Label traceToLabel;
        /// <summary>
        /// Ranges 0..TraceTo+1 and shows the current trace index plus one.
        /// </summary>
        private ProgressBar traceProgressBar;
        private Label tracesCompletedLabel;
        private Label traceTimeLabel;
        /// <summary>
        /// Shows time within the trace in whole milliseconds, ranged TimeFrom_ms..TimeTo_ms.
        /// </summary>
        private ProgressBar blockProgressBar;
        private Label label17;
        private TextBox ActiveChannelsTextBox;
        private Label label5;
        private Label label4;
        private Label label3;
        private Label label2;
        private Button ActiveChannelsBrowseButton;
        private ComboBox comboBox1;
        private Label label1;
        /// <summary>
        /// DropDownList style limits the delay to the listed values.
        /// </summary>
        private ComboBox DelayComboBox;
	}
}
