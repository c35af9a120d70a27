/*
 * Drives the per-channel cursor table and the menus and controls around the measure graphs.
 * UpdateMeasureTables snapshots the selected measure and the active channels under logic.ssLock
 * and fills one cursor row per active channel. Because of that layout, row positions are
 * translated to channel indices through RowIndex2Channel and Channel2RowIndex. Typed cursor edits
 * go through FlushGridValueIntoLogic, while bulk copies write the stored measures directly. Each
 * kind of change is followed by UpdateMeasureTables, UpdateMeasureCharts and FireSettingsChanged
 * in that order. Other handlers toggle graph visibility, delete measures, step between channels
 * with the mouse wheel, and store export and cursor display flags in settings.
 */
using System;
using System.Windows.Forms;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

using System.Drawing;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    /// <summary>
    /// Graphical user interface for the ExtractEPMeasures node.
    /// </summary>
    public partial class ExtractEPMeasuresGui : BaseNodeGui
    {
        /// <summary>
        /// Updates the measure table and graphs to reflect the values in the
        /// logic settings object. Note that the logic's ssLock should NOT be
        /// locked on entrance to this method.
        /// </summary>
        public void UpdateMeasureTables()
        {
            // The selection index is read under the lock, but the later measure reads in this
            // method go through logic without holding it.
            int selectedMeasure;
            lock (logic.ssLock)
            {
                selectedMeasure = logic.settings.SelectedMeasure;
            }

            // Returns when the selection points past the grid, as happens when SelectedMeasure
            // already names a row that AddMeasure has not added yet.
            if (selectedMeasure >= EPMeasureGridView.Rows.Count)
            {
                return;
            }

            // A measure of type None leaves the cursor table and cursor visibility as they are.
            if (logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).Type == EPMeasures.MeasureTypes.None)
            {
                return;
            }

       
            
            EPMeasures.MeasureTypes type = logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).Type;

           
            // Only TimeOfAmplitudeMinimum, TimeOfAmplitudeMaximum, AreaPopSpike and their PPR
            // counterparts use a third x cursor. Every other type, including the default branch,
            // hides column 3 and the graph's third cursor.
            switch (type)
            {
                case EPMeasures.MeasureTypes.AmplitudePeakToPeak:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.AmplitudeMinimum:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.AmplitudeMaximum:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
                    this.EPCursorGridView.Columns[3].Visible = true;
                    this.AcquiredScatterGraph.Cursors[2].Visible = true;
                    break;

                case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
                    this.EPCursorGridView.Columns[3].Visible = true;
                    this.AcquiredScatterGraph.Cursors[2].Visible = true;
                    break;

                case EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.AreaAbsolute:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.AreaPopSpike:
                    this.EPCursorGridView.Columns[3].Visible = true;
                    this.AcquiredScatterGraph.Cursors[2].Visible = true;
                    break;

                case EPMeasures.MeasureTypes.SlopeLinearFit:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.Slope1090LinearFit:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.Slope1040LinearFit:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.PPRAmplitudeMinimum:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.PPRAmplitudeMaximum:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
                    this.EPCursorGridView.Columns[3].Visible = true;
                    this.AcquiredScatterGraph.Cursors[2].Visible = true;
                    break;

                case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
                    this.EPCursorGridView.Columns[3].Visible = true;
                    this.AcquiredScatterGraph.Cursors[2].Visible = true;
                    break;

                case EPMeasures.MeasureTypes.PPRAreaAbsolute:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.PPRAreaPopSpike:
                    this.EPCursorGridView.Columns[3].Visible = true;
                    this.AcquiredScatterGraph.Cursors[2].Visible = true;
                    break;

                case EPMeasures.MeasureTypes.PPRSlopeLinearFit:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.PPRSlope1090LinearFit:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                case EPMeasures.MeasureTypes.PPRSlope1040LinearFit:
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;

                default: //none of the measures
                    //don't display the third cursor
                    this.EPCursorGridView.Columns[3].Visible = false;
                    this.AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
            }
            
            
            bool[] activeChannels;
            int numChannels;
            Measure measure;
            int N;
            bool isLockTakenUTM = false;
            try
            {
                // Monitor.Enter with a lock-taken flag inside try/finally holds ssLock just as a
                // lock statement would, so all four values come from one snapshot. The measure is
                // taken through GetMeasure_cpy and is read after the lock is released.
                System.Threading.Monitor.Enter(logic.ssLock, ref isLockTakenUTM);
            
                activeChannels = logic.settings.ActiveChannels_cpy;
                numChannels = logic.settings.NumChannels;
                
                measure = logic.settings.MyMeasures.GetMeasure_cpy(selectedMeasure);
                
                N = logic.settings.NumActiveChannels;
            }
            finally
            {
                // Ensure we release lock at some point
                if (isLockTakenUTM)
                    System.Threading.Monitor.Exit(logic.ssLock);
            }
                
            bool rebuildGrid = false;
            // Rows are rebuilt only when their count differs from the number of active channels.
            // Otherwise the existing rows are overwritten in place, so switching which channels
            // are active while keeping the same count reuses the rows.
            if (this.EPCursorGridView.Rows.Count != N)
            {
                this.EPCursorGridView.Rows.Clear();
                rebuildGrid = true;
            }

            int rowI = 0;
            // Each active channel fills the next row in ascending order, with a 1-based channel
            // number in column 0. For example, with active flags {true, false, true, true}, rows
            // 0, 1 and 2 show 1, 3 and 4.
            for (int channel = 0; channel < numChannels; ++channel)
            {
                if (!activeChannels[channel])
                    continue;
                
                if (rebuildGrid) 
                    this.EPCursorGridView.Rows.Add();

                this.EPCursorGridView.Rows[rowI].Cells[0].Value = (channel + 1).ToString();
                // Columns 1 and 2 show x cursors 1 and 2 of this channel, so a column index equals
                // its cursor number.
                this.EPCursorGridView.Rows[rowI].Cells[1].Value = measure.GetXCursor(channel, 1);
                this.EPCursorGridView.Rows[rowI].Cells[2].Value = measure.GetXCursor(channel, 2);
                
                // Column 3 is written only for the three-cursor types; for other types it keeps
                // whatever it held and stays hidden by the switch above.
                if (type == EPMeasures.MeasureTypes.AreaPopSpike                 ||
                    type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum       ||
                    type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum       ||
                    type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum    ||
                    type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum    ||
                    type == EPMeasures.MeasureTypes.PPRAreaPopSpike                )
                {
                    this.EPCursorGridView.Rows[rowI].Cells[3].Value = measure.GetXCursor(channel, 3);
                }

                rowI++;
            }

            // Color each measure row with its line color.
            for (int measureN = 0; measureN < this.EPMeasureGridView.Rows.Count; ++measureN)
            {
                // Uses the same palette cycling as when rows were added. It is reapplied to every
                // row, so colours follow row positions after a deletion shifts them.
                Color c = Magic.Display.EPLineColors[measureN % Magic.Display.EPLineColors.Length];
                EPMeasureGridView.Rows[measureN].Cells[0].Style.BackColor = c;
            }
        }


        /// <summary>
        /// Records a right-clicked cursor value for ApplyToAllToolStripMenuItem_Click.
        /// </summary>
        private void EPCursorGridView_CellMouseDown(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
        {
            // If it was not a right click on a cell, do nothing.
            if (e.Button != MouseButtons.Right)
                return;
            // Resetting the column first means that any right-click not landing on a numeric cell
            // leaves the apply-to-all action with nothing to do.
            this.applyToAllCol = 0;

            // Save the value that was right-clicked.
            double clickedDouble;
            int rowIndex = e.RowIndex;
            int columnIndex = e.ColumnIndex;
            // Negative indices come from header clicks.
            if (rowIndex < 0 || columnIndex < 0 || EPCursorGridView[columnIndex, rowIndex].Value == null)
                return;
            string clickedString = EPCursorGridView[columnIndex, rowIndex].Value.ToString();
            bool parseable = double.TryParse(clickedString, out clickedDouble);
            if (!parseable)
                return;

            // Save this value in case the user wants to apply it elsewhere.
            this.applyToAllValue = clickedDouble;
            // A right-click on column 0 also ends with a column of 0: its channel number parses,
            // but the apply-to-all action then does nothing.
            this.applyToAllCol = e.ColumnIndex;
        }

        /// <summary>
        /// Records the pressed row as the selected measure without refreshing anything; header
        /// presses (row -1) are ignored.
        /// </summary>
        private void EPMeasureGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0)
                return;

            lock (logic.ssLock)
            {
                logic.settings.SelectedMeasure = e.RowIndex;
            }
        }

        /// <summary>
        /// Column 3 is the "Show?" check box. Here row holds e.ColumnIndex and measureIndex holds
        /// e.RowIndex.
        /// </summary>
        private void EPMeasureGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            int measureIndex = e.RowIndex;
            int row = e.ColumnIndex;

            // If they pressed other than "Show?", do nothing.
            if (row != 3)
                return;

            // If no controls, do nothing.  (Extra safety margin.)
            if (measureIndex < 0 ||
                measureIndex >= EPMeasureGridView.Rows.Count ||
                measureIndex >= MeasuresSplitContainer.Panel1.Controls.Count)
                return;

            bool showState;

            // We flip flop because it already changed when we got here.
            if (EPMeasureGridView.Rows[measureIndex].Cells[row].Value == null ||
                string.IsNullOrEmpty(EPMeasureGridView.Rows[measureIndex].Cells[row].Value.ToString()))
            {
                // A blank cell is refilled from the stored ShowState, and the graphs are left
                // alone.
                lock (logic.ssLock)
                {
                    showState = logic.settings.MyMeasures.GetMeasure_ref(measureIndex).ShowState;
                }

                EPMeasureGridView.Rows[measureIndex].Cells[row].Value = showState;
                return;
            }
            else
            {
                lock (logic.ssLock)
                {
                    // The new state is the stored flag inverted, not the cell's value, and the
                    // cell is then overwritten with that result.
                    showState = !logic.settings.MyMeasures.GetMeasure_ref(measureIndex).ShowState;
                    logic.settings.MyMeasures.GetMeasure_ref(measureIndex).ShowState = showState;
                }

                EPMeasureGridView.Rows[measureIndex].Cells[row].Value = showState;
            }


            // Both the main and the shifted graph at this index follow the flag, and the remaining
            // charts are then resized to share the space.
            MeasuresSplitContainer.Panel1.Controls[measureIndex].Visible = showState;
            MeasuresSplitContainer.Panel2.Controls[measureIndex].Visible = showState;
            ResizeMeasureCharts();

            FireSettingsChanged();
        }


        /// <summary>
        /// Converts a row index into the grid of measures into a channel index.
        /// For example, if channels 25 through 30 are active then the rowIndex
        /// of channel 26 is 1 and this method should return 26.  
        ///
        /// This method assumes that the logics lock is NOT on entrance.
        /// This method DOES not have side effects such as:
        ///   Showing/hiding the cursors on the charts
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        private int RowIndex2Channel(int rowIndex)
        {
        	// Create a copy of the active channels list.
        	bool[] active;
        	// The active flags are copied under the lock, so the scan below runs without it.
        	lock (logic.ssLock)
        	active = logic.settings.ActiveChannels_cpy;
        	
        	int channelCounter = 0;
        	for (int i = 0; i < active.Length; ++i)
        	{
        		if (active[i])
        		{
        		    ++channelCounter;		// Don't count disabled channels.
        		    
        		    // Returns the channel at which the count of active channels reaches
        		    // rowIndex+1. With flags {false, true, false, true}, rowIndex 1 returns 3. A
        		    // negative rowIndex, or one at or past the active count, returns -1.
        		    if (channelCounter == rowIndex+1)
        		        return i;			// Return the index of this channel.
        		}
        	}
            
        	return -1;
        }
        
        
        
        /// <summary>
        /// Converts a channel index into its row index within the 
        /// active channels grid of measures.
        /// For example, if only channels 25, 26 and 27 are active then
        /// the row index of channel 26 is 1 and this method would
        /// return 1.
        ///
        /// This method assumes that the logic lock is NOT on entrance.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        private int Channel2RowIndex(int channel)
        {
            // maxChannel bounds the argument before the copied array is indexed.
            if (channel < 0 || channel >= maxChannel)
            	return -1;
            
            // Create a copy of the active channels list.
        	bool[] active;
        	lock (logic.ssLock)
        	active = logic.settings.ActiveChannels_cpy;
        	
        	// Now search through the list...
        	int counter = channel;		// If all are active this is the answer.
        	
        	// Subtracts one for each inactive channel below it: with flags {true, false, true,
        	// true}, channel 3 gives 3 - 1 = 2. Whether the channel itself is active is not
        	// checked.
        	for (int i = 0; i < channel; ++i)
        	{
        		if (!active[i])	// For disabled channels, the row index subtracts one.
        		    --counter;
        	}
        	return counter;
        }
        
        

		/// <summary>
		/// Sets the x cursor located at the specified row and column within the grid to
		/// whatever value the user entered.  Does not update the measure table or ensure
		/// that the data of the value is within bounds.
		///
		/// This method assumes that the logic's lock is NOT on entrance, but will
		/// lock the logic before making its modifications.  Note that we do NOT lock
		/// the logic while setting the value of the textboxes within the grid so as
		/// to avoid blocking things.
		/// </summary>
		private void FlushGridValueIntoLogic(int rowIndex, int colIndex)
		{
		    // Rows that map to no active channel are ignored.
		    int channelIndex = RowIndex2Channel(rowIndex);
		    if (channelIndex < 0)
		        return;
		         
		    int measureIndex;
		    int measureCount;
		    lock (logic.ssLock)
		    {
		        measureIndex = logic.settings.SelectedMeasure;
		        measureCount = logic.settings.MyMeasures.NumMeasures;
		    }

		    // With no measures there is nothing to write into.
		    if (measureCount == 0)
		        return;
		    
		    // Step 1: Get the value from the textbox and convert it to a double.
		    //         If not a valid double, reset to the value currently in the logic.
		    //         No need to lock logic in this step since its read-only.
		    
		    string strVal = null;
		    double newVal = double.NaN;
		    bool edited = false;
		    // A value is accepted only when the text parses and is not below zero; typing "-2" or
		    // "abc" sends the cell back to the stored value.
		    if (EPCursorGridView.Rows[rowIndex].Cells[colIndex].Value != null)
		    {
		    	strVal = EPCursorGridView.Rows[rowIndex].Cells[colIndex].Value.ToString();
		    	edited = !string.IsNullOrEmpty(strVal) && 
				    double.TryParse(strVal, out newVal) && 
				    !(newVal < 0);
		    }
		    
		    if (!edited)
		    {
		        // We need to revert.
		        double oldVal;
		        lock (logic.ssLock)
		            oldVal = logic.settings.MyMeasures.GetMeasure_ref(measureIndex).GetXCursor(channelIndex, colIndex);
		        
		        EPCursorGridView.Rows[rowIndex].Cells[colIndex].Value = oldVal;
		        return;
		    }

			// If we get here, the user has changed the value.
			// Now lock the logic and make the change.
			lock (logic.ssLock)
			{
			    // The write goes into whichever measure is selected when the edit ends, on the
			    // channel of the edited row.
			    logic.settings.MyMeasures.GetMeasure_ref(measureIndex).SetXCursor(channelIndex, colIndex, newVal);
			    logic.settings.MyMeasures.GetMeasure_ref(measureIndex).ArrangeCursorOrder(channelIndex);
			    //can't ArrangeCursorOrder at only one of 3 indexes, so do it regardless of which changed
       		}
		}
		
	    private void EPCursorGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
	    {
			int rowIndex = e.RowIndex;
			int colIndex = e.ColumnIndex;
			
			// Stores the typed value first; UpdateMeasureTables then rewrites every cell from
			// logic, so any reordering done by ArrangeCursorOrder shows in the table before the
			// charts redraw and the settings are saved.
			FlushGridValueIntoLogic(rowIndex, colIndex);
			
			//since we know channel and cursor, we can update these
			UpdateMeasureTables();
			UpdateMeasureCharts();
						
			// This saves the settings.
			FireSettingsChanged();
	    }
		

        /// <summary>
        /// Writes the value saved by the last right-click into the same column of every row and
        /// flushes each one. Each row therefore goes through the same parse and range check as a
        /// typed edit.
        /// </summary>
        private void ApplyToAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Nothing to do but return.
            if (applyToAllCol == 0)
                return;

            // Update the grid, which implicitly updates the logic.
            for(int rowi = 0; rowi < EPCursorGridView.RowCount; rowi++)
            {
                EPCursorGridView[applyToAllCol, rowi].Value = applyToAllValue;
                FlushGridValueIntoLogic(rowi, applyToAllCol);
            }

            // Update the UI.
            UpdateMeasureTables();
            UpdateMeasureCharts();
                
            // Tell the system to save the output now.
            FireSettingsChanged();
        }

        /// <summary>
        /// Copies cursors 1 to NumXCursors of the selected measure from the current channel to
        /// every channel index below NumChannels, inactive ones included.
        /// </summary>
        private void ApplyCursorsToAllChannellsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (logic.settings.MyMeasures.NumMeasures == 0)
                return;
            
            int ch, numCursors;
            double newVal;
            int i;
            // All copying happens under a single hold of ssLock; Channel2RowIndex locks it again,
            // which Monitor allows for the thread that already holds it.
            lock (logic.ssLock)
            {
                ch = logic.settings.Channel;
                numCursors = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).NumXCursors;
                int trash = Channel2RowIndex(ch);	// Just to make sure it doesn't crash.
                
                for (int cursor = 0; cursor < numCursors; ++cursor)
                {
                    //get the newly dragged value from the current channel
                    newVal = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).GetXCursor(ch, cursor+1);
                    //then use it to set it on all channels
                    for (i = 0; i < logic.settings.NumChannels; i++)
                    {
                        logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).SetXCursor(i, cursor+1, newVal);
                    }
                }
            }
            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }
        
        
        
        /// <summary>
        /// Like the all-channels copy, but every measure, not just the selected one, receives the
        /// current channel's cursor values on every channel.
        /// </summary>
        private void applyCursorsToAllChannelsAndMeasuresToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (logic.settings.MyMeasures.NumMeasures == 0)
                return;
            
            int channel, numCursors;
            double newVal;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                numCursors = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).NumXCursors;
                int trash = Channel2RowIndex(channel);	// Just to make sure it doesn't crash.
                
                for (int cursor = 0; cursor < numCursors; ++cursor)
                {
                    //get the newly dragged value from the current channel
                    newVal = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).GetXCursor(channel, cursor+1);
                    //then use it to set it on all channels
                    for (int measure = 0; measure < logic.settings.MyMeasures.NumMeasures; measure++)
                        for (int ch = 0; ch < logic.settings.NumChannels; ch++)
                        {
                            logic.settings.MyMeasures.GetMeasure_ref(measure).SetXCursor(ch, cursor + 1, newVal);
                        }
                }
            }
            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }

        /// <summary>
        /// Copies the selected measure's cursors on the current channel into the same channel of
        /// every measure; other channels are untouched.
        /// </summary>
        private void applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (logic.settings.MyMeasures.NumMeasures == 0)
                return;

            int channel, numCursors;
            double newVal;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                numCursors = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).NumXCursors;
                int trash = Channel2RowIndex(channel);	// Just to make sure it doesn't crash.

                for (int cursor = 0; cursor < numCursors; ++cursor)
                {
                    //get the newly dragged value from the current channel
                    newVal = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).GetXCursor(channel, cursor + 1);
                    //then use it to set it on all channels
                    for (int measure = 0; measure < logic.settings.MyMeasures.NumMeasures; measure++)
                        logic.settings.MyMeasures.GetMeasure_ref(measure).SetXCursor(channel, cursor + 1, newVal);
                }
            }
            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }

        private void DeleteRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int currSelMeasure = 0;
            int currNumMeasures = 0;
            lock(logic.ssLock)
            {
                currSelMeasure = logic.settings.SelectedMeasure;
                currNumMeasures = logic.settings.MyMeasures.NumMeasures;
            }
            // Nothing is deleted without measures or without a selection.
            if (currNumMeasures == 0 || currSelMeasure < 0)
                return;

            // Deleting the last remaining measure hides the cursor grid, mirroring AddMeasure
            // showing it for the first.
            if (currNumMeasures == 1)
            {
                EPCursorGridView.Visible = false;
            }

            // The graph pair at the selected index is taken from both panels, removed and
            // disposed, keeping the panel order aligned with the remaining measures.
            Control removedMain = MeasuresSplitContainer.Panel1.Controls[currSelMeasure];
            Control removedShift = MeasuresSplitContainer.Panel2.Controls[currSelMeasure];
            MeasuresSplitContainer.Panel1.Controls.RemoveAt(currSelMeasure);
            MeasuresSplitContainer.Panel2.Controls.RemoveAt(currSelMeasure);
            removedMain.Dispose();
            removedShift.Dispose();
            ResizeMeasureCharts();


            lock (logic.ssLock)
            {
                logic.settings.MyMeasures.DeleteMeasure(currSelMeasure);

                currNumMeasures = logic.settings.MyMeasures.NumMeasures;
                // Keeps the same index, which now holds the following measure, unless that would
                // point past the end. With 4 measures, deleting index 1 leaves 3 and selects 1,
                // while deleting index 3 selects 2; deleting the only measure selects -1.
                logic.settings.SelectedMeasure = (currSelMeasure >= currNumMeasures - 1) ? currNumMeasures - 1 : currSelMeasure;
            }

  
            if (currNumMeasures == 0)
            {
                copyCursorsToolStripMenuItem.Enabled = false;
                pasteCursorsToolStripMenuItem.Enabled = false;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = false;
                copyCursorsToolStripMenuItem1.Enabled = false;
                pasteCursorsToolStripMenuItem1.Enabled = false;
            }
            

            // The grid row is removed last, after logic and the panels already hold one entry
            // fewer.
            EPMeasureGridView.Rows.RemoveAt(currSelMeasure);

            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }

        private void EPMeasureGridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Delete)
            {
                // The Delete key runs the same path as the menu item; that handler does not use
                // its arguments, so nulls are passed.
                DeleteRowToolStripMenuItem_Click(null, null);
            }
        }

        private void ExportChannelCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                // Stores the export flag only for the channel currently shown.
                logic.settings.ActiveChannelExports_ref[logic.settings.Channel] = this.ExportChannelCheckBox.Checked;
            }
            FireSettingsChanged();
        }

        private void ChartsSplitContainer_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // Each splitter move or panel resize below re-lays out the measure graphs the same
            // way.
            ResizeMeasureCharts();
        }

        private void ChartsSplitContainer_Resize(object sender, EventArgs e)
        {
            ResizeMeasureCharts();
        }

        private void MainSplitContainer_SplitterMoved(object sender, SplitterEventArgs e)
        {
            ResizeMeasureCharts();
        }

        private void MeasuresSplitContainer_SplitterMoved(object sender, SplitterEventArgs e)
        {
            ResizeMeasureCharts();
        }

        private void MeasureTableLayoutPanel_Resize(object sender, EventArgs e)
        {
            ResizeMeasureCharts();
        }

        private void AcquiredScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            int direction = e.Delta;
            
            bool[] activeChannels;
            int channel;
            
            lock (logic.ssLock)
            {
                activeChannels = logic.settings.ActiveChannels_cpy;
                channel = logic.settings.Channel;
            }
            
            // Both neighbours start at the current channel, so the channel stays put when no
            // active channel lies in the chosen direction.
            int nextLower = channel;		// Initial value in case all channels are active.
            int nextHigher = channel;
        	
            for (int i = channel-1; i >= 0; --i)
            {
            	if (activeChannels[i])
            	{
            		nextLower = i;
            		break;
            	}
            }
            
            for (int i = channel+1; i < activeChannels.Length; ++i)
            {
            	if (activeChannels[i])
            	{
            		nextHigher = i;
            		break;
            	}
            }

            // A positive delta (wheel up) steps to the previous active channel, and any other
            // delta to the next. With flags {true, false, true} and channel 2, wheel up gives 0.
            channel = (direction > 0) ? nextLower : nextHigher;

            // Cause the combobox's selectedText to change.
            // This will result in an event, which will then change the
            // channel and its measures.
            ChannelSelectionComboBox.Text = (channel + 1).ToString();
            // ProcessNewChannel is also called directly after the combobox text is set.
            ProcessNewChannel();
        }

        private void XCursorLabelsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                // The flag is stored in settings and also applied to the graph at once.
                logic.settings.XCursorLabelsVisible = xCursorLabelsCheckBox.Checked;
            }
            
            SetVisibilityOfXCursorLabels(xCursorLabelsCheckBox.Checked);
            FireSettingsChanged();
        }

        private void SetVisibilityOfXCursorLabels(bool visible)
        {
            // Only the first nCursors cursors of the acquired graph are changed.
            for (int cursori = 0; cursori < nCursors; cursori++)
            {
                AcquiredScatterGraph.Cursors[cursori].LabelVisible = visible;
            }
        }
        
        private void AllOnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock(logic.ssLock)
            {
            	// Sets every channel's export flag, then ticks the box so the shown channel
            	// matches.
            	for (int i = 0; i < logic.settings.NumChannels; ++i)
            	    logic.settings.ActiveChannelExports_ref[i] = true;
            }
            ExportChannelCheckBox.Checked = true;
            FireSettingsChanged();
        }

        private void AllOffToolStripMenuItem_Click(object sender, EventArgs e)
        {
        	lock (logic.ssLock)
        	{
            	// Clears every channel's export flag, then unticks the box so the shown channel
            	// matches.
            	for (int i = 0; i < logic.settings.NumChannels; ++i)
            	    logic.settings.ActiveChannelExports_ref[i] = false;		    
        	}
            ExportChannelCheckBox.Checked = false;
            FireSettingsChanged();
        }

        private void selectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool[] selected;
            lock(logic.ssLock)
        	selected = logic.settings.ActiveChannelExports_cpy;
            
            // The copy handed to the dialog is the same array stored back afterwards, so changes
            // the dialog makes to it in place are kept. The dialog's result is not checked, so the
            // array is stored however the dialog closes.
            using (ActiveChannelsDialog dialog = new ActiveChannelsDialog(selected))
            {
                dialog.ShowDialog(this);
            }
            
            lock (logic.ssLock)
            logic.settings.ActiveChannelExports = selected;
            FireSettingsChanged();
        }
        
        private void addToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu item runs the same handler as the add button.
            this.AddButton_Click(this, System.EventArgs.Empty);
        }
        
        private void pasteCursorPositionsAllChannelsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Runs the copy handler and then the paste-to-all-channels handler, in that order.
            CopyCursorsToolStripMenuItem_Click(this, System.EventArgs.Empty);
            PasteCursorsAllChannelsToolStripMenuItem_Click(this, System.EventArgs.Empty);
        }
        
        /// <summary>
        /// Spreads the three x cursors of the selected measure on the current channel across the
        /// acquired graph's visible x range.
        /// </summary>
        private void ResetCursorsButton_Click(object sender, EventArgs e)
        {
            int measure, channel;
            Measure m;
            Range r;
            double maxOfRange, val;
            
            lock (logic.ssLock)
            {
                measure = logic.settings.SelectedMeasure;
                channel = logic.settings.Channel;
                // The early return leaves the lock block, which releases ssLock.
                if  (logic.settings.MyMeasures.NumMeasures == 0)
                    return;
                m = logic.settings.MyMeasures.GetMeasure_ref(measure);

                r = this.AcquiredScatterGraph.XAxes[0].Range;
                maxOfRange = r.Maximum - r.Minimum;
                for (int i = 0; i < 3; i++)
                {
                    // Cursor i+1 lands at (i+1)/7 of the range above its minimum: for a range of 0
                    // to 70 the cursors go to 10, 20 and 30.
                    val = (i + 1.0) / 7.0 * maxOfRange + r.Minimum;
                    m.SetXCursor(channel, i + 1, val);
                }
            }
            UpdateMeasureCharts();
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string helpZoomAndPan = "ZOOMING AND PANNING HELP \n\n" +
                                    "First bring focus to chart by left-clicking once, then ... \n\n" +
                                    "Zoom in: Shift + left-click or left-drag a zoom box. \n\n" +
                                    "Zoom undo one step: Shift + right-click. \n\n" +
                                    "Pan: Cntrl + left-drag \n\n" +
                                    "Pan undo one step: Cntrl + right-click. \n\n" +
                                    "Undo all all zooming & panning: Shift or Cntrl + Backspace. \n\n" +
                                    "Autoscale axes to current data: left double-click. \n\n" +
                                    "Manually set fixed axis limits: left-click upper or lower axis value \nand edit it directly.";
            // Shows static help text for zooming and panning the charts.
            MessageBox.Show(helpZoomAndPan);
        }
        
        private void HidePhaseCursorsCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            bool hide;
            lock (logic.ssLock)
            {
                // Both Checked and Indeterminate count as hide.
                if (HidePhaseCursorsCheckBox.CheckState == CheckState.Checked || HidePhaseCursorsCheckBox.CheckState == CheckState.Indeterminate)
                {
                    logic.settings.HidePhaseCursors = true;
                }
                else
                    logic.settings.HidePhaseCursors = false;

                // The flag is stored before the panel check below, so it is kept even when the
                // graphs are not updated.
                hide = logic.settings.HidePhaseCursors;
            }

            try
            {
                // Both panels must hold the same number of graphs, since graph i in each is
                // updated together. A mismatch is thrown and caught right away, shown in a message
                // box, and the method returns.
                if (this.MeasuresSplitContainer.Panel1.Controls.Count != this.MeasuresSplitContainer.Panel2.Controls.Count)
                {
                    throw new Exception("Extract EP's: HidePhaseCursorsCheckBox: Different num controls in main and shifted cumm plots.");
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return;
            }

            for (int i = 0; i < this.MeasuresSplitContainer.Panel1.Controls.Count; i++)
            {
                ScatterGraph main = (ScatterGraph)this.MeasuresSplitContainer.Panel1.Controls[i];
                ScatterGraph shift = (ScatterGraph)this.MeasuresSplitContainer.Panel2.Controls[i];

                //hide all graph phase cursors and annotations on main and shifted plots
                for (int j = 0; j < main.Cursors.Count; j++)
                {
                    main.Cursors[j].Visible = !hide;
                    shift.Cursors[j].Visible = !hide;
                    main.Annotations[j].Visible = !hide;
                    shift.Annotations[j].Visible = !hide;
                }
                
            }

            // When the cursors are shown again, UpdatePhaseCursors is called to refresh them.
            if (!hide)
                UpdatePhaseCursors();
            FireSettingsChanged();
        }
    }
}
