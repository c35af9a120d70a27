/*
 * Shows a 64-row grid in which each row is a channel, numbered from 1, and columns 1 to 4 hold the
 * positive threshold, negative threshold, pre window and post window. The grid is kept in step
 * with the node logic's settings. A finished cell edit is routed by column to a setter. That
 * setter parses the value, fixes its sign and checks its range, then either stores it and raises
 * FireSettingsChanged or writes the stored value back into the cell. Apply to All reuses the value
 * parsed when the right mouse button went down. Every access to logic.settings is made under
 * logic.ssLock.
 */
using System;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Nodes.Gui
{
	/// <summary>
	/// Control for long spike extraction settings.
	/// </summary>
	public partial class ExtractLongSpikesGui : BaseNodeGui
	{
		// Maximum and minimum values for tolerances; values intended as arbitrary enough to not
		// impose limitations, which is why they can be changed.
		private const double maxPre_ms = 1000.0;
		private const double minPre_ms = 0.1;
		private const double maxPost_ms = 1000.0;
		private const double minPost_ms = 0.1;
		private const double maxAbsThreshold_mV = 1000.0;

		private ExtractLongSpikesNode logic;

		/// <summary>
		/// Constructor for Windows.Forms.Design ONLY.
		/// </summary>
		public ExtractLongSpikesGui()
		{
		}

		public ExtractLongSpikesGui(BaseNodeLogic nodeLogic)
			: base(nodeLogic)
		{
			this.logic = (ExtractLongSpikesNode)nodeLogic;
			InitializeComponent();
			// The rows must exist before SetSettings fills the cells by row, so this call has to
			// come after InitializeComponent and before SetSettings.
			CreateNumberedGridRows();
			SetSettings();
		}

		protected override void SetSettings_OnGuiThread()
		{
			UpdateTableEntriesFromLogic();
			lock (logic.ssLock)
			{
				DisableCheckBox.Checked = logic.settings.DisableExtraction;
			}
		}

		protected override void UpdateDisplay_OnGuiThread()
		{
			PDebug.Tag(this, "Not implemented");
		}

		/// <summary>
		/// The row index is also the channel index passed to the settings getters and setters; the
		/// channel column shows it plus one, so row 0 reads 1.
		/// </summary>
		private void CreateNumberedGridRows()
		{
			// The maximum number of rows
			for (int row = 0; row < 64; row++)
			{
				SpikeDataGridView.Rows.Add();
				// Number it starting at 1
				SpikeDataGridView.Rows[row].Cells[0].Value = row + 1;
			}
		}

		private void SpikeDataGridView_CellEndEdit(object sender,
			DataGridViewCellEventArgs e)
		{
			int iRow = e.RowIndex;
			// Column indices map directly onto ExtractionParams. Column 0 (the read-only channel
			// number) matches no branch in UpdateLogicFromTableEntry, so nothing happens for it.
			ExtractionParams param = (ExtractionParams)e.ColumnIndex;

			UpdateLogicFromTableEntry(iRow, param);
		}

		/// <summary>
		/// Update all of the settings based on a manually modified value from the table. Will also
		/// call a function to update each individual setting.
		/// </summary>
		private void UpdateLogicFromTableEntry(int channel, ExtractionParams param)
		{
			// Pick out param to determine what actions need to be taken after (specifically, what
			// setters to call)
			int iParam = (int)param;

			if (param == ExtractionParams.PosThresh)
			{
				SetPosThresholdFromTableEntry(channel, iParam);
			}
			else if (param == ExtractionParams.NegThresh)
			{
				SetNegThresholdFromTableEntry(channel, iParam);
			}
			else if (param == ExtractionParams.Pre || param == ExtractionParams.Post)
			{
				SetPrePostFromTableEntry(channel, (int)param);
			}
		}

		/// <summary>
		/// Update logic from a manual column entry for positive threshold.
		/// </summary>
		/// <param name="channel">Channel for value--also table row</param>
		/// <param name="col">Column at which entry was made (typically for valid updates, this will
		/// be 1)</param>
		private void SetPosThresholdFromTableEntry(int channel, int col)
		{
			bool isValid = true;
			double amt;
			bool success;

			object objValue = SpikeDataGridView[col, channel].Value;
			// An empty or cleared cell counts as a valid 0.0, which UpdateTableEntriesFromLogic
			// shows as blank again; the Delete key relies on this to clear a threshold.
			if (objValue == null || String.IsNullOrEmpty(objValue.ToString()))
			{
				success = true;
				amt = 0.0;
			}
			else
			{
				success = Double.TryParse(objValue as string, out amt);
			}

			if (!success)
			{
				// Revert the cell if value entered is invalid
				lock (logic.ssLock)
				{
					SpikeDataGridView[col, channel].Value =
						logic.settings.GetPosThreshold_mV(channel);
				}

				return;
			}

			// Assume a negative value was entered for a positive threshold, and make it, in fact,
			// positive
			if (amt < 0) 
			{ 
				// Example: typing -25 stores 25 and rewrites the cell as 25.
				amt = -amt;
				SpikeDataGridView[col, channel].Value = amt;
			}

			lock (logic.ssLock)
			{
				// The accepted range is 0 to maxAbsThreshold_mV inclusive. An entry of 1500 fails
				// here, and the cell is reset to the stored threshold below.
				if (0.0 <= amt && amt <= maxAbsThreshold_mV)
				{
					logic.settings.SetPosThreshold_mV(channel, amt);
				}
				else
				{
					isValid = false;
				}

			}

			// Revert the cell if value entered is out-of-bounds
			if (!isValid)
			{
				lock (logic.ssLock)
				{
					SpikeDataGridView[col, channel].Value =
						logic.settings.GetPosThreshold_mV(channel);
				}
			}
			else
			{
				// Listeners are told only when a value was stored; an entry that is reverted
				// raises no event.
				FireSettingsChanged();
			}
		}

		/// <summary>
		/// Update logic from a manual column entry for negative threshold.
		/// </summary>
		/// <param name="channel">Channel for value--also table row</param>
		/// <param name="col">Column at which entry was made (typically for valid updates, this will
		/// be 2)</param>
		private void SetNegThresholdFromTableEntry(int channel, int col)
		{
			bool isValid = true;
			double amt;
			bool success;

			object objValue = SpikeDataGridView[col, channel].Value;
			// As with the positive threshold, a blank cell means 0.0.
			if (objValue == null || String.IsNullOrEmpty(objValue.ToString()))
			{
				success = true;
				amt = 0.0;
			}
			else
			{
				success = Double.TryParse(objValue as string, out amt);
			}

			if (!success)
			{
				// Revert the cell if value entered is invalid
				lock (logic.ssLock)
				{
					SpikeDataGridView[col, channel].Value =
						logic.settings.GetNegThreshold_mV(channel);
				}

				return;
			}

			// Assume a positive value was entered for a negative threshold, and make it, in fact,
			// negative
			if (amt > 0) 
			{ 
				// Example: typing 30 stores -30. Zero stays 0 and passes the range check.
				amt = -amt;
				SpikeDataGridView[col, channel].Value = amt;
			}

			lock (logic.ssLock)
			{
				// The range is -maxAbsThreshold_mV to 0, so -1000 is accepted and -1000.5 is
				// reverted.
				if (-maxAbsThreshold_mV <= amt && amt <= 0.0)
				{
					logic.settings.SetNegThreshold_mV(channel, amt);
				}
				else
				{
					isValid = false;
				}

			}

			// Revert the cell if value entered is out-of-bounds
			if (!isValid)
			{
				lock (logic.ssLock)
				{
					SpikeDataGridView[col, channel].Value =
						logic.settings.GetNegThreshold_mV(channel);
				}
			}
			else
			{
				FireSettingsChanged();
			}
		}

		/// <summary>
		/// Update logic from a manual column entry for pre and post values.
		/// </summary>
		/// <param name="channel">Channel for value--also table row</param>
		/// <param name="col">Column at which entry was made (typically for valid updates, this will
		/// be 3 for pre, 4 for post)</param>
		private void SetPrePostFromTableEntry(int channel, int col)
		{
			bool isValid = true;
			double amt = 0.0;
			bool success;

			object objValue = SpikeDataGridView[col, channel].Value;
			// Unlike the thresholds, a blank cell is not taken as zero. TryParse fails on an empty
			// string, so clearing a pre or post cell restores the stored value.
			if (objValue == null)
			{
				success = false;
			}
			else
			{
				success = Double.TryParse(objValue as string, out amt);
			}

			if (!success)
			{
				// Revert the cell if value entered is invalid
				lock (logic.ssLock)
				{
					if (col == 3)
					{
						SpikeDataGridView[col, channel].Value = logic.settings.GetPre_ms(channel);
					}
					else
					{
						SpikeDataGridView[col, channel].Value = logic.settings.GetPost_ms(channel);
					}
				}

				return;
			}

			// Assume a negative value was entered, and make it, in fact, positive
			if (amt < 0) 
			{ 
				amt = -amt;
				SpikeDataGridView[col, channel].Value = amt;
			}

			if (col == 3)
			{
				// Pre must lie from minPre_ms to maxPre_ms; for example, 0.05 is below 0.1 and is
				// reverted.
				if (amt >= minPre_ms && amt <= maxPre_ms)
				{
					lock (logic.ssLock)
					{
						logic.settings.SetPre_ms(channel, amt);
					}
				}
				else
				{
					isValid = false;
				}

			}

			if (col == 4)
			{
				if (amt >= minPost_ms && amt <= maxPost_ms)
				{
					lock (logic.ssLock)
					{
						logic.settings.SetPost_ms(channel, amt);
					}
				}
				else
				{
					isValid = false;
				}
			}

			// Revert the cell if value entered is out-of-bounds
			if (!isValid)
			{
				lock (logic.ssLock)
				{
					if (col == 3)
					{
						SpikeDataGridView[col, channel].Value = logic.settings.GetPre_ms(channel);
					}
					else
					{
						SpikeDataGridView[col, channel].Value = logic.settings.GetPost_ms(channel);
					}
				}
			}
			else
			{
				FireSettingsChanged();
				// The whole grid is reloaded from the settings, so every cell shows what the
				// settings now hold rather than the typed text.
				UpdateTableEntriesFromLogic();
			}
		}

		/// <summary>
		/// Update all table entries based on the logic's settings.
		/// </summary>
		private void UpdateTableEntriesFromLogic()
		{
			// A zero threshold is shown as an empty cell, while pre and post always show a number.
			// All values are written as strings, which the setters' TryParse on "objValue as
			// string" reads back.
			int row;
			double isPos;

			lock (logic.ssLock)
			{
				for (row = 0; row < SpikeDataGridView.Rows.Count; row++)
				{
					isPos = logic.settings.GetPosThreshold_mV(row);
					SpikeDataGridView[(int)ExtractionParams.PosThresh, row].Value =
						(isPos == 0.0) ? "" : isPos.ToString();

					isPos = logic.settings.GetNegThreshold_mV(row);
					SpikeDataGridView[(int)ExtractionParams.NegThresh, row].Value =
						(isPos == 0.0) ? "" : isPos.ToString();

					SpikeDataGridView[(int)ExtractionParams.Pre, row].Value =
						logic.settings.GetPre_ms(row).ToString();
					SpikeDataGridView[(int)ExtractionParams.Post, row].Value =
						logic.settings.GetPost_ms(row).ToString();
				}
			}
		}

		/// <summary>
		/// Implemented to enable "apply-to-all" in the context menu.
		/// </summary>
		private void SpikeDataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				applyToAllCol = 0;

			// Copy to var for access.
			if (e.Button == MouseButtons.Right && e.ColumnIndex >= 0 && e.RowIndex >= 0)
			{
				// Parse from value in the datagrid
				double retVal;
				string value;
				bool parseSuccess;
				// A null or empty cell counts as 0.0, so Apply to All from a blank threshold cell sets
				// that threshold to zero on every channel.
				if (SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value == null || String.IsNullOrEmpty(SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value.ToString()))
				{
					value = "";
					parseSuccess = true;
					retVal = 0.0;
				}
				else
				{
					value = SpikeDataGridView[e.ColumnIndex, e.RowIndex].Value.ToString();
					parseSuccess = Double.TryParse(value, out retVal);
				}
				// Return if it fails
				if (!parseSuccess)
				{
					// On a failed parse the column stays cleared, and Apply to All does nothing.
					return;
				}

				applyToAllValue = retVal;
				applyToAllCol = e.ColumnIndex;
			}
		}

		/// <summary>
		/// Both start at zero, so choosing Apply to All before any right-click targets column 0 and
		/// does nothing.
		/// </summary>
		double applyToAllValue;
		int applyToAllCol;

		private void ApplyToAllToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Clicked on Channels
			if (applyToAllCol == 0)
			{
				return;
			}

			lock (logic.ssLock)
			{
				// Every grid row, 64 in all, gets the same captured value for the captured column.
				for (int i = 0; i < SpikeDataGridView.RowCount; i++)
				{
					if (applyToAllCol == 1)
					{
						logic.settings.SetPosThreshold_mV(i, applyToAllValue);
					}
					else if (applyToAllCol == 2)
					{
						logic.settings.SetNegThreshold_mV(i, applyToAllValue);
					}
					else if (applyToAllCol == 3)
					{
						logic.settings.SetPre_ms(i, applyToAllValue);
					}
					else if (applyToAllCol == 4)
					{
						logic.settings.SetPost_ms(i, applyToAllValue);
					}
				}
			}

			// The cells are refreshed because the setters above change only logic.settings, not
			// the grid.
			FireSettingsChanged();
			UpdateTableEntriesFromLogic();
		}

		/// <summary>
		/// Only the pre and post columns and the Disable check box are toggled; the threshold
		/// columns keep their ReadOnly state.
		/// </summary>
		protected override void EnableControls_OnGuiThread()
		{
			SpikeDataGridView.Columns[3].ReadOnly = false;
			SpikeDataGridView.Columns[4].ReadOnly = false;
			DisableCheckBox.Enabled = true;
		}

		protected override void DisableControls_OnGuiThread()
		{
			SpikeDataGridView.Columns[3].ReadOnly = true;
			SpikeDataGridView.Columns[4].ReadOnly = true;
			DisableCheckBox.Enabled = false;
		}

		protected override void FlushModifications_OnGuiThread()
		{
			// EndEdit commits a cell that is still being edited, which raises CellEndEdit and so
			// runs the usual parsing and range checks.
			SpikeDataGridView.EndEdit();
		}

		/// <summary>
		/// Enable deleting value in a datagrid column.
		/// </summary>
		private void SpikeDataGridView_KeyDown(object sender, KeyEventArgs e)
		{
			// Delete clears only threshold cells: the cell is set to null and passed through the
			// normal setter, which reads null as 0.0 and stores it.
			if (e.KeyCode != Keys.Delete)
			{
				return;
			}

			if (SpikeDataGridView.SelectedCells.Count == 0)
			{
				return;
			}

			// With MultiSelect off and CellSelect mode, at most one cell is selected, so the first
			// selected cell is the target.
			int row = SpikeDataGridView.SelectedCells[0].RowIndex;
			if (SpikeDataGridView.SelectedCells[0].ColumnIndex == 1)
			{
				SpikeDataGridView.SelectedCells[0].Value = null;
				SetPosThresholdFromTableEntry(row, 1);
			}
			if (SpikeDataGridView.SelectedCells[0].ColumnIndex == 2)
			{
				SpikeDataGridView.SelectedCells[0].Value = null;
				SetNegThresholdFromTableEntry(row, 2);
			}
		}

		private void DisableCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			lock (logic.ssLock)
			{
				// Only a change is stored and raised, so SetSettings does not raise one.
				if (logic.settings.DisableExtraction == DisableCheckBox.Checked)
				{
					return;
				}
				logic.settings.DisableExtraction = DisableCheckBox.Checked;
			}
			FireSettingsChanged();
		}

		/// <summary>
		/// The values equal grid column indices, so casting between a column index and this enum
		/// depends on the column order set up in InitializeComponent.
		/// </summary>
		private enum ExtractionParams
		{
			PosThresh = 1,
			NegThresh = 2,
			Pre = 3,
			Post = 4
		}
	}
}
