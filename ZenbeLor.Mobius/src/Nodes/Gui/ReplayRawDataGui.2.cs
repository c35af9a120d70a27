/*
 * A WinForms panel for a replay node: it edits the node's settings (data file, a 1-based trace
 * range, a millisecond time window, a 64-entry channel mask and a delay) and shows replay
 * progress. Reads and writes of logic.settings are made under logic.ssLock, and each accepted
 * change ends in FireSettingsChanged. Text boxes commit on Leave or Enter through common handlers
 * that check the From/To pair together and put the stored values back when the pair is rejected.
 * Progress bars and labels read the logic's current block, trace and times, and show them only
 * while started, paused or stepping with a valid position; otherwise they reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.String;

namespace ZenbeLor.Mobius.Nodes.Gui
{
	public class ReplayRawDataGui : BaseNodeGui
	{
		#region Initialize UI

		/// <summary>
		/// Length of the bool array that StringToArray builds from the channel text, for both the
		/// text box and the dialog.
		/// </summary>
		private const int numChannels = 64;
		private System.Windows.Forms.Button BrowseButton;
		private System.Windows.Forms.TextBox FilenameTextBox;
		private System.Windows.Forms.Label filenameLabel;
		private System.Windows.Forms.TextBox TimeToTextBox;
		private System.Windows.Forms.TextBox TimeFromTextBox;
		private System.Windows.Forms.TextBox TraceToTextBox;
		private System.Windows.Forms.TextBox TraceFromTextBox;
		private System.Windows.Forms.Label traceToLabel;
		private System.Windows.Forms.ProgressBar traceProgressBar;
		private System.Windows.Forms.Label tracesCompletedLabel;
		private System.Windows.Forms.Label traceTimeLabel;
		private System.Windows.Forms.ProgressBar blockProgressBar;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.TextBox ActiveChannelsTextBox;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button ActiveChannelsBrowseButton;
		private System.Windows.Forms.ComboBox comboBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox DelayComboBox;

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

		#endregion Initialize UI

		#region Private Data

		/// <summary>
		/// Block index seen at the last UpdatePositionLabels__OutputString call; -1 until then, and
		/// a value of 0 or less together with StepBack is read as being at the start of the replay.
		/// </summary>
		private int previousBlockShown = -1;

		/// <summary>
		/// Typed view of the base nodeLogic, set only by the constructor that takes a node.
		/// </summary>
		private ReplayRawDataNode logic = null;

		// For proper process of end of the replay
		private bool alreadyAtEndOfReplay;

		#endregion Private Data

		#region Constructors

		/// <summary>
		/// This constructor calls neither InitializeComponent nor SetSettings, so logic stays null.
		/// </summary>
		public ReplayRawDataGui()
		{
		}

		// Load setting from Logic
		public ReplayRawDataGui(BaseNodeLogic nodeLogic) : 
				base(nodeLogic)
		{
			// The cast throws InvalidCastException for any node that is not a ReplayRawDataNode;
			// InitializeComponent must run before SetSettings, which writes into the controls.
			logic = (ReplayRawDataNode)nodeLogic;
			InitializeComponent();
			SetSettings();

			// Let's make sure it's open and load header
			lock (logic.ssLock)
			{
				// Opens the configured file under the settings lock, passing false here, unlike
				// the true passed when the user picks a new file.
				logic.OpenDataFile(logic.settings.Filename, false);
			}

			lock (logic.ssLock)
			{
				this.traceProgressBar.Minimum = 0;
				// TraceTo is zero-based while the bar counts 1-based traces: TraceTo 9 gives
				// Maximum 10.
				this.traceProgressBar.Maximum = logic.settings.TraceTo + 1;
				// The (int) casts truncate fractional milliseconds, so a TimeTo_ms of 12.7 gives a
				// Maximum of 12.
				this.blockProgressBar.Maximum = (int)logic.settings.TimeTo_ms;
				this.blockProgressBar.Minimum = (int)logic.settings.TimeFrom_ms;
			}

			// Update UI with the latest info from logic
			UpdateDisplay();
		}

		#endregion Constructors

		#region UI Task Process

		/// <summary>
		/// Labels are refreshed first, then the two bars; all three apply the same mode and
		/// position test.
		/// </summary>
		protected override void UpdateDisplay_OnGuiThread()
		{
			UpdateProgressBarLabels();
			UpdateProgressBar_Trace();
			UpdateProgressBar_Time();
		}

		// Update UI to indicate a progress
		// How much traces loaded
		private void UpdateProgressBar_Trace()
		{ // This also operate on the logic members!

			// Progress shows only in Start mode or step mode (paused and not stopping, StepBack or
			// StepForward), with CurrentBlock in 0..TotalBlocksRequested and a trace selected.
			if ( (this.UpdatePositionLabels__IsInStepMode()
						||
						this.UpdatePositionLabels__IsInStartMode()
				)
				&&
				// Is a proper parameters?
				(logic.CurrentBlock >= 0 && logic.CurrentBlock <= logic.TotalBlocksRequested)
				&&
				(logic.CurrentTrace != -1)
				)
			{
				int value = logic.CurrentTrace + 1;
				// Clamped to Maximum because ProgressBar.Value throws ArgumentOutOfRangeException
				// outside Minimum..Maximum; CurrentTrace 0 shows as 1.
				traceProgressBar.Value = (value <= traceProgressBar.Maximum ? value : traceProgressBar.Maximum);
			}
			else
			{
				traceProgressBar.Value = traceProgressBar.Minimum;
			}
		}

		// How much time loaded for current trace
		private void UpdateProgressBar_Time()
		{ // This also operate on the logic members!

			if ( (this.UpdatePositionLabels__IsInStepMode()
						||
						this.UpdatePositionLabels__IsInStartMode()
				)
				&&
				// Is a proper parameters?
				(logic.CurrentBlock >= 0 && logic.CurrentBlock <= logic.TotalBlocksRequested)
				&&
				(logic.CurrentTrace != -1)
				)
			{
				// The end of the current chunk includes one tick: CurrentEndTime 99 with a 1 ms
				// tick gives 100.
				double endTime = logic.CurrentEndTime + logic.OneTimeTick_ms;
				blockProgressBar.Value = (int)((endTime <= blockProgressBar.Maximum) 
															? endTime 
															: blockProgressBar.Maximum);
			}
			else
			{
				this.blockProgressBar.Value = this.blockProgressBar.Minimum;
			}
		}

		// Update labels what shows the current trace and times
		private void UpdateProgressBarLabels()
		{// This also operate on the logic members!

			if ( (this.UpdatePositionLabels__IsInStepMode()
						||
						this.UpdatePositionLabels__IsInStartMode()
				)
				&&
				// Is a proper parameters?
				(logic.CurrentBlock >= 0 && logic.CurrentBlock <= logic.TotalBlocksRequested)
				&&
				(logic.CurrentTrace != -1)
				)
			{
				this.tracesCompletedLabel.Text = string.Format("Trace {0}", logic.CurrentTrace + 1);

				double startTime = logic.CurrentStartTime;
				double endTime = logic.CurrentEndTime + logic.OneTimeTick_ms;
				string format = "Trace time: {0} - {1} {2}";
				string multLabel = "ms";
				// Units are chosen from the start time alone: start 1500 and end 1999 + 1 give
				// "Trace time: 1.5 - 2.0 s", while start 900 with end 1200 stays in ms.
				if (startTime >= 1000.0)
				{
					startTime = startTime / 1000;
					endTime = endTime / 1000;
					format = "Trace time: {0:0.0} - {1:0.0} {2}";
					multLabel = "s";
				}

				this.traceTimeLabel.Text = string.Format(format, startTime, endTime, multLabel);
			}
			else
			{
				this.tracesCompletedLabel.Text = "Trace";
				this.traceTimeLabel.Text = "Trace time";
			}
		}

		protected override void SetSettings_OnGuiThread()
		{
			lock (logic.ssLock)
			{
				FilenameTextBox.Text = Path.GetFileName(logic.settings.Filename);
				// Stored trace indices are zero-based and are shown 1-based, so TraceFrom 0
				// appears as 1.
				TraceFromTextBox.Text = (logic.settings.TraceFrom + 1).ToString();
				TraceToTextBox.Text = (logic.settings.TraceTo + 1).ToString();
				TimeFromTextBox.Text = logic.settings.TimeFrom_ms.ToString();
				TimeToTextBox.Text = logic.settings.TimeTo_ms.ToString();
				ActiveChannelsTextBox.Text
					= StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);
				// If this changes the selected item, DelayComboBox_SelectedIndexChanged runs on
				// this thread; Monitor locks are re-entrant, so its nested lock on ssLock does not
				// block.
				this.DelayComboBox.Text = logic.settings.Delay_ms.ToString();
				traceProgressBar.Maximum = logic.settings.TraceTo + 1;
				blockProgressBar.Maximum = (int)logic.settings.TimeTo_ms;
				blockProgressBar.Minimum = (int)logic.settings.TimeFrom_ms;
			}

			// Runs after the settings so that a file with fewer than two traces keeps its trace
			// range boxes disabled.
			UpdateTraceSelectionEnabledState();
		}

		protected override void EnableControls_OnGuiThread()
		{
			BrowseButton.Enabled = true;
			TraceFromTextBox.Enabled = true;
			TraceToTextBox.Enabled = true;
			TimeFromTextBox.Enabled = true;
			TimeToTextBox.Enabled = true;
			FilenameTextBox.Enabled = true;
			ActiveChannelsTextBox.Enabled = true;
			ActiveChannelsBrowseButton.Enabled = true;

			// All controls are enabled first, then the trace range boxes are turned off again when
			// the file has fewer than two traces.
			UpdateTraceSelectionEnabledState();
		}

		protected override void DisableControls_OnGuiThread()
		{
			// BrowseButton is disabled only when a file name is shown, so with no file chosen it
			// stays usable. DelayComboBox is never disabled here, so the delay can still change
			// while this state is in effect.
			if (!string.IsNullOrEmpty(FilenameTextBox.Text))
			{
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
		/// Commits any text left in the boxes by calling the Leave handlers directly; the file,
		/// channel dialog and delay controls already commit the moment they change.
		/// </summary>
		protected override void FlushModifications_OnGuiThread()
		{
			TraceFromTextBox_Leave(this, null);
			TraceToTextBox_Leave(this, null);
			TimeFromTextBox_Leave(this, null);
			TimeToTextBox_Leave(this, null);
			ActiveChannelsTextBox_Leave(this, null);
		}

		#endregion UI Task Process

		#region	Support functions

		// Provide a string that shows a progress of replay
		private string UpdatePositionLabels__OutputString(int totalBlocksCompleted, string modeString)
		{
			// Builds a status string from the exec state and position; it returns null when no
			// case applies or when the time values are missing.
			string returnString = null;
			BaseAsyncProducerNode.AsyncExecFlagsEnum currentExecState = logic.SafeAsyncExecFlags;

			// Special case to kill the scope text when we move at
			// the begin of the data or at the end of the data and cannot move forward.
			// We should check a state of the logic to do that but we track user's buttons
			// to minimize Logic changes.
			if ((this.previousBlockShown <= 0)
					&&
					(currentExecState == BaseAsyncProducerNode.AsyncExecFlagsEnum.StepBack)
				)
			{
				// Reached when the previous call saw block 0 or earlier and the user steps back
				// again.
				returnString = string.Format("{0}: Already at start of replay", modeString);
			}
			else if (this.alreadyAtEndOfReplay
						&&
						(currentExecState == BaseAsyncProducerNode.AsyncExecFlagsEnum.StepForward)
					)
			{
				// alreadyAtEndOfReplay comes from the previous call, so the message appears on the
				// step forward after the end was reached.
				returnString = string.Format("{0}: Already at end of replay", modeString);
			}
			else if (totalBlocksCompleted >= 0 && totalBlocksCompleted <= logic.TotalBlocksRequested)
			{
				int trace = logic.CurrentTrace;
				double endTime = logic.CurrentEndTime;
				double delay = logic.OneTimeTick_ms;
				// Without a trace or with NaN times there is nothing to print, and the result
				// stays null.
				if (trace != -1 && !double.IsNaN(endTime) && !double.IsNaN(delay))
				{
					double startTime = logic.CurrentStartTime;
					double endPlusDelay = endTime + delay;
					string format = "{0}: Time {1:0.00} {2}";
					string msLabel = "ms";
					// Here the threshold is strictly above 1000, and only the end time plus one
					// tick is printed: end 2499 with a 1 ms tick gives "mode: Time 2.50 s".
					if (startTime > 1000.0)
					{
						startTime = startTime / 1000;
						endPlusDelay = endPlusDelay / 1000;
						msLabel = "s";
					}

					returnString = string.Format(format,
						modeString, endPlusDelay, msLabel);
				}
			}

			// Both are recorded after the string is built, so the next call compares against this
			// call's state.
			this.previousBlockShown = logic.CurrentBlock;
			this.alreadyAtEndOfReplay = this.UpdatePositionLabels__ReplayIsDone();
			return returnString;
		}

		// Check for proper flag of replay
		private bool UpdatePositionLabels__ReplayIsDone()
		{
			// With no logic the replay counts as not done, and the two mode checks below likewise
			// give false.
			return logic != null ? logic.EndOfReplay : false;
		}

		// Check an execution state of the replay
		private bool UpdatePositionLabels__IsInStartMode()
		{
			return logic != null
				? logic.SafeAsyncExecFlags == BaseAsyncProducerNode.AsyncExecFlagsEnum.Start 
				: false;
		}

		private bool UpdatePositionLabels__IsInStopMode()
		{
			return logic != null
				? logic.IsStopping
				: false;
		}

		private bool UpdatePositionLabels__IsInStepMode()
		{
			// The null test is on the base nodeLogic, but the state is read through logic.
			bool isInStepMode = false;

			if (this.nodeLogic != null)
			{
				BaseAsyncProducerNode.AsyncExecFlagsEnum currentExecState 
					= logic.SafeAsyncExecFlags;

				// Pause counts as step mode only while the node is not stopping; StepBack and
				// StepForward always count.
				isInStepMode = (currentExecState
									==
									BaseAsyncProducerNode.AsyncExecFlagsEnum.Pause
									&&
									!logic.IsStopping)
								||
								(currentExecState
									==
									BaseAsyncProducerNode.AsyncExecFlagsEnum.StepBack)
								||
								(currentExecState
									==
									BaseAsyncProducerNode.AsyncExecFlagsEnum.StepForward);
			}

			return isInStepMode;
		}

		#endregion	Support functions

		#region Event handlers

		// Select filename
		private void BrowseButton_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			// Offers both extensions in one filter entry; DefaultExt is appended when the typed
			// name has no extension.
			openFileDialog.Filter = string.Format("Data files (*{0};*{1})|*{0};*{1}", ".modat", ".med");
			openFileDialog.FilterIndex = 0;
			openFileDialog.CheckFileExists = true;
			openFileDialog.CheckPathExists = true;
			openFileDialog.DefaultExt = ".modat";
			openFileDialog.Multiselect = false;
			openFileDialog.Title = "Data Filename";
			openFileDialog.ValidateNames = true;
			openFileDialog.RestoreDirectory = true;
			openFileDialog.InitialDirectory = logic.ProtocolSettings.BaseDirectory;
			string currDir;
			lock (logic.ssLock)
			{
				currDir = logic.settings.CurrentDataDirectory;
			}
			// The stored data directory wins; with none stored, the dialog starts in the
			// mobius_files\data folder under the application startup path.
			openFileDialog.InitialDirectory = (currDir == null ? Application.StartupPath + @"\mobius_files\data\" : currDir);

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				// The file is processed before the directory is stored, and the directory update
				// fires its own settings change only when the folder differs.
				this.BrowseButtonProcess(openFileDialog.FileName);

				string newDir = Path.GetDirectoryName(openFileDialog.FileName);
				if (newDir != currDir)
				{
					lock (logic.ssLock)
					{
						logic.settings.CurrentDataDirectory = newDir;
					}
					this.FireSettingsChanged();
				}
			}

			openFileDialog.Dispose();
		}

		// Update UI according to the logic
		private void UpdateTraceSelectionEnabledState()
		{
			// A range only makes sense with two or more traces, so both range boxes are disabled
			// otherwise.
			if (logic.NumTraces < 2)
			{
				TraceFromTextBox.Enabled = false;
				TraceToTextBox.Enabled = false;
			}
			else
			{
				TraceFromTextBox.Enabled = true;
				TraceToTextBox.Enabled = true;
			}
		}

		// Process the file the user selected with
		// the select filename button
		private void BrowseButtonProcess(string selectedFilename)
		{
			string currentFilename;
			lock (logic.ssLock)
			{
				currentFilename = logic.settings.Filename;
			}

			// Picking the same path again does nothing: the file is not reopened and no event
			// fires.
			if (selectedFilename != currentFilename)
			{
				FilenameTextBox.Text = Path.GetFileName(selectedFilename);
				lock (logic.ssLock)
				{
					logic.settings.Filename = selectedFilename;
				}

				// Called outside ssLock, after settings.Filename already holds the new path, and
				// with true, unlike the constructor's false.
				logic.OpenDataFile(selectedFilename, true);

				UpdateTraceSelectionEnabledState();
				// Reloads every box and progress-bar limit from the settings as they stand after
				// the file is opened, then redraws the progress.
				SetSettings_OnGuiThread();
				UpdateDisplay_OnGuiThread();
				UpdateProgressBar_Trace();
				UpdateProgressBar_Time();
				FireSettingsChanged();
			}
		}

		private void FilenameTextBox_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// Double-clicking is ignored while the box is disabled, for example while the node is
			// running.
			if (FilenameTextBox.Enabled == false)
			{
				return;
			}

			BrowseButton_Click(sender, null);
		}

		private void TraceFromTextBox_Leave(object sender, EventArgs e)
		{
			this.TraceTextBox__CommonHandler();
		}

		private void TraceFromTextBox_KeyDown(object sender, KeyEventArgs e)
		{// Support 'Enter' key handling process too

			if (e.KeyCode == Keys.Return)
			{
				this.TraceTextBox__CommonHandler();
			}
		}

		private void TraceToTextBox_Leave(object sender, EventArgs e)
		{
			this.TraceTextBox__CommonHandler();
		}

		private void TraceToTextBox_KeyDown(object sender, KeyEventArgs e)
		{// Support 'Enter' key handling process too

			if (e.KeyCode == Keys.Return)
			{
				this.TraceTextBox__CommonHandler();
			}
		}

		// Process both "From" and "To" in the UI together
		private void TraceTextBox__CommonHandler()
		{
			// Both boxes are checked together, so leaving either one commits the pair or restores
			// both.
			int minLimit;
			int maxLimit;

			// Validate what was entered in
			if (this.TraceTextBox__ValidatePair(out minLimit, out maxLimit))
			{
				this.TraceTextBox__Process(minLimit, maxLimit);
			}
			else
			{
				// On rejection both boxes and the bar limit are put back from the stored
				// zero-based values, plus one.
				lock (logic.ssLock)
				{
					TraceFromTextBox.Text = (logic.settings.TraceFrom + 1).ToString();
					TraceToTextBox.Text = (logic.settings.TraceTo + 1).ToString();
					traceProgressBar.Maximum = logic.settings.TraceTo + 1;
				}
			}
		}

		// Check for user input
		private bool TraceTextBox__ValidatePair(out int minLimit, out int maxLimit)
		{
			bool validMinLimit;
			// Both ends must fall in 1..NumTraces in 1-based form.
			this.TraceTextBox__ConvertValue(this.TraceFromTextBox, 1, logic.NumTraces
													, out validMinLimit, out minLimit);

			bool validMaxLimit;
			this.TraceTextBox__ConvertValue(this.TraceToTextBox, 1, logic.NumTraces
													, out validMaxLimit, out maxLimit);

			bool isValidRange = (validMinLimit && validMaxLimit);
			// Equal ends are allowed, so a single trace is a valid range, unlike the time window,
			// which needs From < To.
			bool isValidProperOrder = (minLimit <= maxLimit);

			return (isValidRange && isValidProperOrder);
		}

		private void TraceTextBox__ConvertValue(TextBox inputTextBox
				, double minLimit, double maxLimit
				, out bool isValid, out int limitValue)
		{
			double candidateValue;
			// double.TryParse uses the current culture, so "5.0" may be rejected where a comma is
			// the decimal separator.
			isValid = double.TryParse(inputTextBox.Text, out candidateValue);
			isValid = isValid
				? ZenbeLor.Tools.Math.Comparisons.IsIntegerInRange(candidateValue, minLimit, maxLimit)
				: false;

			// A rejected value is reported as -1 together with isValid false.
			limitValue = (isValid)
				? Convert.ToInt32(candidateValue)
				: -1;
		}

		private void TraceTextBox__Process(int minLimit, int maxLimit)
		{
			int currentMinLimit;
			int currentMaxLimit;
			lock (logic.ssLock)
			{
				currentMinLimit = logic.settings.TraceFrom;
				currentMaxLimit = logic.settings.TraceTo;
			}

			// Compared in zero-based form: boxes "1" and "10" become TraceFrom 0 and TraceTo 9,
			// and nothing fires when these match the stored values.
			if (minLimit-1 != currentMinLimit
				  || maxLimit-1 != currentMaxLimit)
			{
				lock (logic.ssLock)
				{
					logic.settings.TraceFrom = minLimit-1;
					logic.settings.TraceTo = maxLimit-1;
					traceProgressBar.Maximum = logic.settings.TraceTo + 1;
				}

				FireSettingsChanged();
			}
		}

		private void TimeFromTextBox_Leave(object sender, EventArgs e)
		{
			this.TimeTextBox__CommonHandler();
		}

		private void TimeFromTextBox_KeyDown(object sender, KeyEventArgs e)
		{// Support 'Enter' key handling process too

			if (e.KeyCode == Keys.Return)
			{
				this.TimeTextBox__CommonHandler();
			}
		}

		private void TimeToTextBox_Leave(object sender, EventArgs e)
		{
			this.TimeTextBox__CommonHandler();
		}

		private void TimeToTextBox_KeyDown(object sender, KeyEventArgs e)
		{// Support 'Enter' key handling process too

			if (e.KeyCode == Keys.Return)
			{
				this.TimeTextBox__CommonHandler();
			}
		}

		// Process both "From" and "To" in the UI together
		private void TimeTextBox__CommonHandler()
		{
			double minLimit;
			double maxLimit;

			// Validate what was entered in
			bool isValid = TimeTextBox__ValidatePair(out minLimit, out maxLimit);

			if (isValid)
			{
				this.TimeTextBox__Process(minLimit, maxLimit);
			}
			else
			{
				lock (logic.ssLock)
				{
					// Restores the stored window when the pair is rejected, such as when From is
					// not less than To or a value lies outside 0..TraceDurationFromFile_ms.
					TimeFromTextBox.Text = logic.settings.TimeFrom_ms.ToString();
					TimeToTextBox.Text = logic.settings.TimeTo_ms.ToString();
					blockProgressBar.Maximum = (int)logic.settings.TimeTo_ms;
					blockProgressBar.Minimum = (int)logic.settings.TimeFrom_ms;
				}
			}
		}

		// Check UI controls against the trace duration of the data file
		private bool TimeTextBox__ValidatePair(out double minLimit_ms, out double maxLimit_ms)
		{
			bool validMinLimit;
			this.TimeTextBox__ConvertValue(this.TimeFromTextBox
													, 0, logic.TraceDurationFromFile_ms
													, out validMinLimit, out minLimit_ms);

			bool validMaxLimit;

			this.TimeTextBox__ConvertValue(this.TimeToTextBox
													, 0, logic.TraceDurationFromFile_ms
													, out validMaxLimit, out maxLimit_ms);

			// Strict order: From 100 with To 100 is rejected.
			bool result = (validMinLimit && validMaxLimit && (minLimit_ms < maxLimit_ms));

			return result;
		}

		private void TimeTextBox__ConvertValue(TextBox inputTextBox
														, double minLimit_ms, double maxLimit_ms
														, out bool isValid, out double limitValue_ms)
		{
			double candidateValue;
			isValid = double.TryParse(inputTextBox.Text, out candidateValue);
			isValid = isValid
				? ZenbeLor.Tools.Math.Comparisons.IsInRange(candidateValue, minLimit_ms, maxLimit_ms)
				: false;

			// NaN marks a rejected value; TimeTextBox__ValidatePair only uses these values when
			// both are valid.
			limitValue_ms = (isValid)
				? candidateValue
				: double.NaN;
		}

		// Apply the user's changes
		private void TimeTextBox__Process(double minLimit_ms, double maxLimit_ms)
		{
			double currentMinLimit_ms;
			double currentMaxLimit_ms;
			lock (logic.ssLock)
			{
				currentMinLimit_ms = logic.settings.TimeFrom_ms;
				currentMaxLimit_ms = logic.settings.TimeTo_ms;
			}

			// An exact double comparison; retyping the same numbers does not fire a settings
			// change.
			if (minLimit_ms != currentMinLimit_ms
				  || maxLimit_ms != currentMaxLimit_ms)
			{
				lock (logic.ssLock)
				{
					logic.settings.TimeFrom_ms = minLimit_ms;
					logic.settings.TimeTo_ms = maxLimit_ms;
					// Maximum is set before Minimum, and both are truncated to whole milliseconds
					// as in the constructor.
					blockProgressBar.Maximum = (int)logic.settings.TimeTo_ms;
					blockProgressBar.Minimum = (int)logic.settings.TimeFrom_ms;
				}

				FireSettingsChanged();
			}
		}

		private void ActiveChannelsTextBox_Leave(object sender, EventArgs e)
		{
			string currentStringDefinedBoolArray;
			lock (logic.ssLock)
			{
				currentStringDefinedBoolArray
					= StringDefinedBoolArray.ArrayToString(logic.settings.ActiveChannels_cpy);
			}

			// The box text is compared with the canonical string of the stored mask, so text
			// already in canonical form counts as no change.
			if (currentStringDefinedBoolArray != ActiveChannelsTextBox.Text)
			{
				bool[] boolArray
					= StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, numChannels);

				lock (logic.ssLock)
				{
					logic.settings.ActiveChannels_cpy = boolArray;
				}
				ActiveChannelsTextBox.Text
					= StringDefinedBoolArray.ArrayToString(boolArray);
				FireSettingsChanged();
			}
		}

		private void ActiveChannelsTextBox_KeyDown(object sender, KeyEventArgs e)
		{
		   if (e.KeyCode != Keys.Return)
		   {
			   return;
		   }

		   // Enter commits the same way as leaving the box.
		   ActiveChannelsTextBox_Leave(this, null);
		}

		private void ActiveChannelsBrowseButton_Click(object sender, System.EventArgs e)
		{
			// The current text seeds the dialog; after it closes, only the contents of boolArray
			// are compared with the box, and the dialog's result is not consulted.
			bool[] boolArray = StringDefinedBoolArray.StringToArray(ActiveChannelsTextBox.Text, numChannels);
			using (ActiveChannelsDialog dialog = new ActiveChannelsDialog(boolArray))
			{
				dialog.ShowDialog(this);
				string newActiveChannelsString = StringDefinedBoolArray.ArrayToString(boolArray);
				if (newActiveChannelsString != ActiveChannelsTextBox.Text)
				{
					lock (logic.ssLock)
					{
						logic.settings.ActiveChannels_cpy = boolArray;
					}
					ActiveChannelsTextBox.Text = StringDefinedBoolArray.ArrayToString(boolArray);
					FireSettingsChanged();
				}
			}
		}

		private void DelayComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int selectedIndex = DelayComboBox.SelectedIndex;
			// With no selection the first item, "0", is used.
			if (selectedIndex  < 0)
				selectedIndex = 0;
			// Items are the numeric strings added in InitializeComponent, so Convert.ToInt32 turns
			// "750" into 750.
			int selectedTime = Convert.ToInt32(DelayComboBox.Items[selectedIndex]);
			lock (logic.ssLock)
			{
				logic.settings.Delay_ms = selectedTime;
			}
			FireSettingsChanged();
		}

		#endregion Event handlers
	}
}
