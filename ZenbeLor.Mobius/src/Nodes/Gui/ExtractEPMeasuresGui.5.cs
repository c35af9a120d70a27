/*
 * Lets the user place measurement cursors on recorded channels, edit them in a grid, copy them
 * across channels and measures, pick which channels are exported, and show per-measure cumulative
 * charts with phase markers. Every handler reads or writes the logic node's shared state under its
 * locks, ssLock for settings and dataLock for measure data. It then refreshes tables and charts
 * and raises a settings-changed notification. Cursor grid rows list only active channels, so
 * RowIndex2Channel and Channel2RowIndex translate between row and channel. Each measure owns the
 * measure-grid row, the Panel1 chart and the Panel2 shifted chart at the same index, so the three
 * must be added and removed together.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using NationalInstruments;
using NationalInstruments.Analysis.Dsp;
using NationalInstruments.Analysis.Dsp.Filters;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public partial class ExtractEPMeasuresGui : BaseNodeGui
    {
        //======================CLASS CONSTS, DATAFIELDS, & ACCESSORS=================
        private const int maxChannel = 64;
        /// <summary>
        /// These five menu items are disabled together when the last measure is deleted, because
        /// every cursor action needs at least one measure.
        /// </summary>
        private ToolStripMenuItem applyCursorsToAllChannellsToolStripMenuItem;
        private ToolStripMenuItem copyCursorsToolStripMenuItem;
        private ToolStripMenuItem pasteCursorsToolStripMenuItem;
        private ToolStripMenuItem copyCursorsToolStripMenuItem1;
        private ToolStripMenuItem pasteCursorsToolStripMenuItem1;
        /// <summary>
        /// Cursors 0 to 5 of this graph have their labels shown or hidden as a group by
        /// SetVisibilityOfXCursorLabels.
        /// </summary>
        public ScatterGraph AcquiredScatterGraph;
        /// <summary>
        /// Panel1 holds one cumulative ScatterGraph per measure and Panel2 the shifted twin at the
        /// same index. That index also equals the measure's row in EPMeasureGridView, which is why
        /// handlers cast Controls[row] straight to ScatterGraph.
        /// </summary>
        private SplitContainer MeasuresSplitContainer;
        private DataGridView EPCursorGridView;
        private DataGridView EPMeasureGridView;
        private CheckBox xCursorLabelsCheckBox;
        /// <summary>
        /// Mirrors the export flag of the channel currently shown; changing it writes only that
        /// channel's entry.
        /// </summary>
        private CheckBox ExportChannelCheckBox;
        private ComboBox ChannelSelectionComboBox;
        private CheckBox HidePhaseCursorsCheckBox;
        private DataGridViewTextBoxColumn Channel;

        /// <summary>
        /// Shared node state; settings are guarded by ssLock and measure data arrays by dataLock.
        /// </summary>
        private ExtractEPMeasuresNode logic;
        /// <summary>
        /// Column and value captured by a right-click in the cursor grid and consumed by
        /// ApplyToAllToolStripMenuItem_Click; column 0 means nothing usable was captured.
        /// </summary>
        int applyToAllCol;
        /// <summary>
        /// Set from the phase-cursor checkbox; while true, UpdatePhaseCursors does nothing.
        /// </summary>
        bool hidePhaseCursors;
        double applyToAllValue;

        //======================UI CONTROLS EVENT HANDLERS==========================
        private void EPCursorGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Only a right-click arms the apply-to-all action, which is then run from the context
            // menu.
            if (e.Button != MouseButtons.Right)
                return;
            applyToAllCol = 0;

            double value;
            // The value and the column stored below both come from the clicked cell.
            int curRow = e.RowIndex;
            int curColumn = e.ColumnIndex;
            if (curRow < 0 || curColumn < 0 || EPCursorGridView[curColumn, curRow].Value == null)
                return;
            string textValue = EPCursorGridView[curColumn, curRow].Value.ToString();
            bool success = Double.TryParse(textValue, out value);
            // An unparseable cell leaves the column cleared, so Apply to All does nothing.
            if (!success)
                return;

            applyToAllValue = value;
            applyToAllCol = e.ColumnIndex;
        }

        private void EPMeasureGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The clicked row becomes the selected measure, whose cursors the cursor grid then
            // edits.
            if (e.RowIndex < 0)
                return;
            lock (logic.ssLock)
                logic.settings.SelectedMeasure = e.RowIndex;
        }

        private void EPMeasureGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            int row = e.RowIndex, col = e.ColumnIndex;
            // Only column 3, the show/hide checkbox, reacts to content clicks.
            if (col != 3)
                return;

            // The row must exist both in the grid and as a chart in Panel1, or the casts below
            // would index past the controls.
            if (row < 0 || row >= EPMeasureGridView.Rows.Count || row >= MeasuresSplitContainer.Panel1.Controls.Count)
                return;

            // An empty cell is first filled with the stored ShowState without toggling, so the
            // first click only syncs the checkbox with the settings.
            if (EPMeasureGridView.Rows[row].Cells[col].Value == null || String.IsNullOrEmpty(EPMeasureGridView.Rows[row].Cells[col].Value.ToString()))
            {
                bool visible;
                lock (logic.ssLock)
                    visible = logic.settings.MyMeasures.GetMeasure_ref(row).ShowState;
                EPMeasureGridView.Rows[row].Cells[col].Value = visible;
                return;
            }

            bool isVisible;
            // The flag is flipped and written back inside one lock so the read and write see the
            // same measure.
            lock (logic.ssLock)
            {
                isVisible = logic.settings.MyMeasures.GetMeasure_ref(row).ShowState ? false : true;
                logic.settings.MyMeasures.GetMeasure_ref(row).ShowState = isVisible;
            }
            
            // Both the main and the shifted chart of this measure follow the new state, then the
            // remaining charts are resized to fill the space.
            EPMeasureGridView.Rows[row].Cells[col].Value = isVisible;
            ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[row]).Visible = isVisible;
            ((ScatterGraph)MeasuresSplitContainer.Panel2.Controls[row]).Visible = isVisible;
            ResizeMeasureCharts();
            FireSettingsChanged();
        }

        /// <summary>
        /// Maps a cursor-grid row to a channel by counting active channels. For example, with
        /// active flags [T, F, T, T], row 1 is the second active entry, so channel 2. Returns -1
        /// when the row is past the last active channel.
        /// </summary>
        private int RowIndex2Channel(int rowIndex)
        {
            bool[] activeChannelExports;
            lock (logic.ssLock)
                activeChannelExports = logic.settings.ActiveChannels_cpy;

            int row = 0;
            for (int i = 0; i < activeChannelExports.Length; i++)
                if (activeChannelExports[i])
                {
                    row++;
                    if (row == rowIndex + 1)
                        return i;
                }
            return -1;
        }
        /// <summary>
        /// Inverse of RowIndex2Channel: starts from the channel number and subtracts one for each
        /// inactive channel below it. For example, channel 3 with flags [T, F, T, T] gives row 2.
        /// The result is only meaningful when the channel itself is active.
        /// </summary>
        private int Channel2RowIndex(int channel)
        {
            if (channel < 0 || channel >= maxChannel)
                return -1;

            bool[] activeChannelExports;
            lock (logic.ssLock)
                activeChannelExports = logic.settings.ActiveChannels_cpy;

            int rowIndex = channel;
            for (int i = 0; i < channel; i++)
                if (!activeChannelExports[i])
                    rowIndex--;
            return rowIndex;
        }

        /// <summary>
        /// Moves one edited cursor-grid cell into the selected measure. The row picks the channel
        /// through RowIndex2Channel, and the column index is used directly as the cursor number.
        /// Empty, unparseable or negative text is rejected, and the cell is reset to the stored
        /// value.
        /// </summary>
        private void FlushGridValueIntoLogic(int rowIndex, int colIndex)
        {
            int channel = RowIndex2Channel(rowIndex);
            if (channel < 0)
                return;

            int selectedMeasure, numMeasures;
            lock (logic.ssLock)
            {
                selectedMeasure = logic.settings.SelectedMeasure;
                numMeasures = logic.settings.MyMeasures.NumMeasures;
            }

            // With no measures there is nothing to write into, and GetMeasure_ref would have no
            // valid index.
            if (numMeasures == 0)
                return;

            string str = null;
            double value = Double.NaN;
            bool retrieved = false;
            if (EPCursorGridView.Rows[rowIndex].Cells[colIndex].Value != null) //retrieve string from grid
            {
                string str2 = EPCursorGridView.Rows[rowIndex].Cells[colIndex].Value.ToString();
                str = str2;
                if (!String.IsNullOrEmpty(str2))
                    if (Double.TryParse(str, out value)) // if got double from string & double >= 0
                        if (!(value < 0.0))
                            retrieved = true;
            }

            if (!retrieved)
            {
                //if here, then retrieval of new double from grid cell value string has failed
                //.. so reset cell to current valid value in data structure
                lock (logic.ssLock)
                    value = logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).GetCursor(channel, colIndex); //retrieve current valid double from data structure
                EPCursorGridView.Rows[rowIndex].Cells[colIndex].Value = value; //reset cell string to current valid double
                return;
            }

            //&& if here, new double value is in hand
            lock (logic.ssLock) //store new double value into data structure
            {
                // After storing, the channel's cursors are reordered, so the grid cell may no
                // longer match the stored order until UpdateMeasureTables runs.
                logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).SetCursor(channel, colIndex, value);
                logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).ArrangeCursorOrder(channel);
            }
        }

        private void EPCursorGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            int rowIndex = e.RowIndex, colIndex = e.ColumnIndex;
            // The value is flushed first so that the table and chart refresh below read the new
            // cursor.
            FlushGridValueIntoLogic(rowIndex, colIndex);
            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }

        private void ApplyToAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Column 0 is never treated as a cursor column, so a capture there does nothing.
            if (applyToAllCol == 0)
                return;

            // Each row is written and flushed in turn. A negative captured value fails the check
            // in FlushGridValueIntoLogic, which puts the stored value back in that cell.
            for (int i = 0; i < EPCursorGridView.RowCount; i++)
            {
                EPCursorGridView[applyToAllCol, i].Value = applyToAllValue;
                FlushGridValueIntoLogic(i, applyToAllCol);
            }
            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }

        /// <summary>
        /// Copies every cursor of the current channel in the selected measure to all channels of
        /// that same measure. Cursor numbers run 1..NumCursors, hence j + 1.
        /// </summary>
        void ApplyCursorsToAllChannellsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (logic.settings.MyMeasures.NumMeasures == 0)            
                return;

            int numCursors;
            double value;
            int channel, row;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                numCursors = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).NumCursors;
                // Channel2RowIndex takes ssLock again while it is already held; Monitor locks are
                // re-entrant on the same thread, so this does not block.
                row = Channel2RowIndex(channel);
                for (int j = 0; j < numCursors; j++) //retrieve values for each cursor on a given channel, in a given measure
                {
                    value = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).GetCursor(channel, j + 1);
                    for (int i = 0; i < logic.settings.NumChannels; i++) //store values for each cursor onto all rows in data structure
                        logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).SetCursor(i, j + 1, value);
                }
            } //lock

            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }

        /// <summary>
        /// Copies the current channel's cursors from the selected measure to every channel of every
        /// measure. The cursor count comes from the selected measure only, so other measures
        /// receive cursors 1..that count.
        /// </summary>
        private void applyCursorsToAllChannelsAndMeasuresToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (logic.settings.MyMeasures.NumMeasures == 0)            
                return;
            

            int original_numCursors;
            double value;
            int channel;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                original_numCursors = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).NumCursors;
                int row = Channel2RowIndex(channel);
                for (int k = 0; k < original_numCursors; k++) //k, c, and m are zero-index-based
                {
                    value = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).GetCursor(channel, k + 1);
                    for (int m = 0; m < logic.settings.MyMeasures.NumMeasures; m++)
                        for (int c = 0; c < logic.settings.NumChannels; c++)
                            logic.settings.MyMeasures.GetMeasure_ref(m).SetCursor(c, k + 1, value);
                }
            } //lock

            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }

        /// <summary>
        /// Copies the current channel's cursors from the selected measure into the same channel of
        /// every measure, leaving other channels unchanged.
        /// </summary>
        private void applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (logic.settings.MyMeasures.NumMeasures == 0)
                return;


            int original_numCursors;
            double value;
            int channel;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                original_numCursors = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).NumCursors;
                int row = Channel2RowIndex(channel);
                for (int k = 0; k < original_numCursors; k++) //k, c, and m are zero-index-based
                {
                    value = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).GetCursor(channel, k + 1);
                    for (int m = 0; m < logic.settings.MyMeasures.NumMeasures; m++)
                        logic.settings.MyMeasures.GetMeasure_ref(m).SetCursor(channel, k + 1, value);
                }
            } //lock

            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }        

        /// <summary>
        /// Deletes the selected measure. Its two charts are removed before the measure itself,
        /// while selectedMeasure still names their index, and its grid row is removed after.
        /// </summary>
        private void DeleteRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int selectedMeasure = 0, numMeasures = 0;
            lock (logic.ssLock)
            {
                selectedMeasure = logic.settings.SelectedMeasure;
                numMeasures = logic.settings.MyMeasures.NumMeasures;
            }

            if (numMeasures == 0)
                return;

            // Removing the last measure leaves no cursors to edit, so the cursor grid is hidden.
            if (numMeasures == 1)
                EPCursorGridView.Visible = false;

            Control removedMain = MeasuresSplitContainer.Panel1.Controls[selectedMeasure];
            Control removedShift = MeasuresSplitContainer.Panel2.Controls[selectedMeasure];
            MeasuresSplitContainer.Panel1.Controls.RemoveAt(selectedMeasure);
            MeasuresSplitContainer.Panel2.Controls.RemoveAt(selectedMeasure);
            removedMain.Dispose();
            removedShift.Dispose();
            ResizeMeasureCharts();

            lock (logic.ssLock)
            {
                logic.settings.MyMeasures.DeleteMeasure(selectedMeasure);
                numMeasures = logic.settings.MyMeasures.NumMeasures;
                // Keeps the selection in range. For example, with 3 measures and measure 2
                // selected, 2 remain and the selection becomes 1. Deleting the only measure leaves
                // it at -1.
                logic.settings.SelectedMeasure = selectedMeasure >= numMeasures - 1 ? numMeasures - 1 : selectedMeasure; //zero-based
            }

            if (numMeasures == 0)
            {
                copyCursorsToolStripMenuItem.Enabled = false;
                pasteCursorsToolStripMenuItem.Enabled = false;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = false;
                copyCursorsToolStripMenuItem1.Enabled = false;
                pasteCursorsToolStripMenuItem1.Enabled = false;
            }
            
            EPMeasureGridView.Rows.RemoveAt(selectedMeasure);

            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }

        private void EPMeasureGridView_KeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key runs the same path as the context-menu delete; that handler does not
            // use its arguments.
            if (e.KeyCode == Keys.Delete)            
                DeleteRowToolStripMenuItem_Click(null, null);            
        }

        private void ExportChannelCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Only the current channel's export flag changes; the other channels keep theirs.
            lock (logic.ssLock)
                logic.settings.ActiveChannelExports_ref[logic.settings.Channel] = ExportChannelCheckBox.Checked;
            FireSettingsChanged();
        }

        /// <summary>
        /// All splitter moves and resizes route to ResizeMeasureCharts so the measure charts always
        /// fill the current layout.
        /// </summary>
        private void ChartsSplitContainer_SplitterMoved(object sender, SplitterEventArgs e)
        {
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

        /// <summary>
        /// The mouse wheel steps through active channels: a positive delta moves to the nearest
        /// active channel below, a negative one to the nearest above. With no active channel in
        /// that direction it stays put. For example, current 4 with 2 and 6 active goes to 2 or 6.
        /// </summary>
        private void AcquiredScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            int delta = (e.Delta); 
            bool[] activeChannelExports;
            int currentChannel;
            lock (logic.ssLock)
            {
                activeChannelExports = logic.settings.ActiveChannels_cpy;
                currentChannel = logic.settings.Channel;
            }

            int prevChannel, nextChannel;
            prevChannel = nextChannel = currentChannel;
            for (int k = currentChannel - 1; k >= 0; k--)
                if (activeChannelExports[k])
                    {prevChannel = k; break;}
            for (int k = currentChannel + 1; k < activeChannelExports.Length; k++)
                if (activeChannelExports[k])
                    {nextChannel = k; break;}
            
            currentChannel = delta > 0 ? prevChannel : nextChannel;
            // The combo box shows channels 1-based, so channel 2 appears as "3"; ProcessNewChannel
            // then acts on the new selection.
            ChannelSelectionComboBox.Text = (currentChannel + 1).ToString();
            ProcessNewChannel();
        }

        private void XCursorLabelsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
                logic.settings.XCursorLabelsVisible = xCursorLabelsCheckBox.Checked;
            // The setting is stored before the graph is updated, so the saved settings and the
            // display agree.
            SetVisibilityOfXCursorLabels(xCursorLabelsCheckBox.Checked);
            FireSettingsChanged();
        }

        private void SetVisibilityOfXCursorLabels(bool visible)
        {
            // Only the first six cursors of the acquired graph are affected; the graph must hold
            // at least six.
            for (int j = 0; j < 6; j++)
                ((NationalInstruments.UI.Cursor)AcquiredScatterGraph.Cursors[j]).LabelVisible = visible;
        }       

        private void AllOnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                for (int i = 0; i < logic.settings.NumChannels; i++)
                    logic.settings.ActiveChannelExports_ref[i] = true;
            }
            // Setting the checkbox raises its CheckedChanged handler only when the state actually
            // changes, which writes the current channel's flag again and raises one more settings
            // change.
            ExportChannelCheckBox.Checked = true;
            FireSettingsChanged();
        }

        private void AllOffToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                for (int i = 0; i < logic.settings.NumChannels; i++)
                    logic.settings.ActiveChannelExports_ref[i] = false;
            }
            ExportChannelCheckBox.Checked = false;
            FireSettingsChanged();
        }

        /// <summary>
        /// The copied flags are handed to the dialog, and that same array is stored back after it
        /// closes, so whatever state the dialog leaves in it becomes the export selection.
        /// </summary>
        private void selectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool[] activeChannelExports;
            lock (logic.ssLock)
                activeChannelExports = logic.settings.ActiveChannelExports_cpy;
            using (ActiveChannelsDialog dialog = new ActiveChannelsDialog(activeChannelExports))
            {
                dialog.ShowDialog(this);
            }
            lock (logic.ssLock)
                logic.settings.ActiveChannelExports = activeChannelExports;
            FireSettingsChanged();
        }

        private void addToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddButton_Click(this, EventArgs.Empty);
        }

        private void pasteCursorPositionsAllChannelsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copy must run before paste so the paste takes the positions just copied.
            CopyCursorsToolStripMenuItem_Click(this, EventArgs.Empty);
            PasteCursorsAllChannelsToolStripMenuItem_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Spreads the selected measure's first three cursors for the current channel evenly over
        /// the visible X range, at 1/7, 2/7 and 3/7. For example, a range of 0..70 gives 10, 20 and
        /// 30.
        /// </summary>
        private void ResetCursorsButton_Click(object sender, EventArgs e)
        {
            int selectedMeasure, channel;
            lock (logic.ssLock)
            {
                selectedMeasure = logic.settings.SelectedMeasure;
                channel = logic.settings.Channel;

                // Returning inside the lock block still releases the lock.
                if (logic.settings.MyMeasures.NumMeasures == 0)
                    return;

                var measure = logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure);
                Range bounds = AcquiredScatterGraph.XAxes[0].Range;
                double boundsRange = bounds.Maximum - bounds.Minimum;
                for (int upCursNum = 0; upCursNum < 3; upCursNum++)
                {
                    double value = (upCursNum + 1) / 7.0 * boundsRange + bounds.Minimum;
                    measure.SetCursor(channel, upCursNum + 1, value);
                }
            }
            UpdateMeasureCharts();
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string graphMessage = "ZOOMING AND PANNING HELP \n\n" +
                                  "First bring focus to chart by left-clicking once, then ... \n\n" +
                                  "Zoom in: Shift + left-click or left-drag a zoom box. \n\n" +
                                  "Zoom undo one step: Shift + right-click. \n\n" +
                                  "Pan: Cntrl + left-drag \n\n" +
                                  "Pan undo one step: Cntrl + right-click. \n\n" +
                                  "Undo all all zooming & panning: Shift or Cntrl + Backspace. \n\n" +
                                  "Autoscale axes to current data: left double-click. \n\n" +
                                  "Manually set fixed axis limits: left-click upper or lower axis value \n" +
                                  "and edit it directly.";
            MessageBox.Show(graphMessage);
        }

        private void HidePhaseCursorsCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            // An indeterminate checkbox counts as checked, so phase markers are hidden in both
            // states.
            if (HidePhaseCursorsCheckBox.CheckState == CheckState.Checked || HidePhaseCursorsCheckBox.CheckState == CheckState.Indeterminate)           
                hidePhaseCursors = true;            
            else
                hidePhaseCursors = false;

            try //just a safety measure
            {
                // Cursors and annotations are paired by index across the main and shifted charts,
                // so unequal chart counts stop the update with a message.
                if (MeasuresSplitContainer.Panel1.Controls.Count != MeasuresSplitContainer.Panel2.Controls.Count)
                    throw new Exception("Extract EP's: HidePhaseCursorsCheckBox: Different num controls in main and shifted cumm plots.");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            
            for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
            {
                ScatterGraph cumChart = (ScatterGraph)MeasuresSplitContainer.Panel1.Controls[i];
                ScatterGraph cumChartS = (ScatterGraph)MeasuresSplitContainer.Panel2.Controls[i];
                for (int j = 0; j < cumChart.Cursors.Count; j++)
                {
                    cumChart.Cursors[j].Visible = !hidePhaseCursors;
                    cumChartS.Cursors[j].Visible = !hidePhaseCursors;
                    cumChart.Annotations[j].Visible = !hidePhaseCursors;
                    cumChartS.Annotations[j].Visible = !hidePhaseCursors;
                }
            }

            // Markers may have changed while hidden, so showing them again repositions them from
            // the current marker list.
            if (!hidePhaseCursors)            
                UpdatePhaseCursors();            
        }

        //======================CLASS METHODS==========================
        private void PlotMeasures(int channel)
        {
            // Charts are replotted under dataLock so the measure arrays are not changed during
            // plotting; chart i plots measure i.
            lock (logic.dataLock)
            {
                for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
                {
                    ScatterGraph chart = (ScatterGraph)MeasuresSplitContainer.Panel1.Controls[i];
                    PlotCummulativeEPMeasure(logic.MeasuresData_ref, logic.ShiftedMeasuresData_ref, channel, i, chart);
                }
            }
        }

        private void PlotShiftedMeasures(int channel)
        {
            // No shift means the shifted panel has nothing to plot. The settings lock is released
            // before dataLock is taken, so the two are never held together here.
            lock (logic.ssLock)
                if (logic.settings.Shift_ms == 0)
                    return;

            lock (logic.dataLock)
            {
                for (int i = 0; i < MeasuresSplitContainer.Panel2.Controls.Count; i++)
                {
                    ScatterGraph chart = (ScatterGraph)MeasuresSplitContainer.Panel2.Controls[i];
                    // The two data arrays are passed in the opposite order to PlotMeasures.
                    PlotCummulativeEPMeasure(logic.ShiftedMeasuresData_ref, logic.MeasuresData_ref, channel, i, chart);
                }
            }
        }

        /// <summary>
        /// Brings the phase cursors and annotations on every measure chart and its shifted twin in
        /// line with the settings' phase marker list. It adds or removes items until the counts
        /// match, positions each one at its marker time, and resets the X range to start at 0.
        /// </summary>
        private void UpdatePhaseCursors()
        {
            if (hidePhaseCursors)
                return;

            //Create templates for the phase cursor and annotation
            NationalInstruments.UI.XYCursor phaseCursor = new NationalInstruments.UI.XYCursor();
            phaseCursor.HorizontalCrosshairMode = CursorCrosshairMode.None;
            phaseCursor.LabelVisible = false;
            phaseCursor.LineStyle = LineStyle.Solid;
            phaseCursor.LineWidth = 3f;
            phaseCursor.Color = Color.Goldenrod;
            phaseCursor.SnapMode = CursorSnapMode.NearestPoint;

            NationalInstruments.UI.XYPointAnnotation xyPointAnnotation = new NationalInstruments.UI.XYPointAnnotation();
            xyPointAnnotation.CaptionForeColor = Color.Goldenrod;
            xyPointAnnotation.ArrowVisible = false;
            xyPointAnnotation.CaptionVisible = true;
            xyPointAnnotation.CaptionZOrder = NationalInstruments.UI.AnnotationZOrder.BelowData;
            xyPointAnnotation.CaptionAlignment = new NationalInstruments.UI.AnnotationCaptionAlignment(NationalInstruments.UI.BoundsAlignment.None, 0f, 0f);
            xyPointAnnotation.ShapeVisible = false;

            for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
            {
                ScatterGraph cumChart = (ScatterGraph)MeasuresSplitContainer.Panel1.Controls[i];
                ScatterGraph cumChartS = (ScatterGraph)MeasuresSplitContainer.Panel2.Controls[i];

                //One cursor and annotation for each phase marker
                int numMarkers = 0;
                lock (logic.ssLock)
                    numMarkers = logic.settings.PhaseMarkersList.List.Count;

                int numCursors = cumChart.Cursors.Count;
                // The count is taken from the main chart only, assuming the shifted chart and both
                // annotation collections hold the same number of items.
                int diffCursors = numMarkers - numCursors;
                if (diffCursors > 0)
                {
                    for (int j = 0; j < diffCursors; j++)
                    {
                        cumChart.Cursors.Add((NationalInstruments.UI.XYCursor)phaseCursor.Clone());
                        cumChartS.Cursors.Add((NationalInstruments.UI.XYCursor)phaseCursor.Clone());
                        cumChart.Annotations.Add((NationalInstruments.UI.XYAnnotation)xyPointAnnotation.Clone());
                        cumChartS.Annotations.Add((NationalInstruments.UI.XYAnnotation)xyPointAnnotation.Clone());
                    }
                }
                if (diffCursors < 0)
                {
                    for (int j = 0; j < -diffCursors; j++)
                    {
                        // Surplus items are always taken from index 0, and each is removed and
                        // disposed as a main and shifted cursor and annotation set.
                        NationalInstruments.UI.XYCursor myCursor = cumChart.Cursors[0];//First, so that it is dynamic
                        cumChart.Cursors.Remove(myCursor);
                        myCursor.Dispose(); //!!!Important.  Will otherwise keep running from the previous instantiation!
                        myCursor = null;
                        myCursor = cumChartS.Cursors[0];
                        cumChartS.Cursors.Remove(myCursor);
                        myCursor.Dispose();
                        myCursor = null;
                        NationalInstruments.UI.XYAnnotation myAnnotation = cumChart.Annotations[0];
                        cumChart.Annotations.Remove(myAnnotation);
                        myAnnotation.Dispose(); //!!!Important.  Will otherwise keep running from the previous instantiation!
                        myAnnotation = null;
                        myAnnotation = cumChartS.Annotations[0];
                        cumChartS.Annotations.Remove(myAnnotation);
                        myAnnotation.Dispose();
                        myAnnotation = null;
                    }
                }

                lock (logic.ssLock)
                {
                    for (int j = 0; j < cumChart.Cursors.Count; j++)
                    {
                        // Marker times are in seconds and the charts' X axes in minutes, so a
                        // marker at 90 s sits at 1.5.
                        cumChart.Cursors[j].XPosition = logic.settings.PhaseMarkersList.List[j].TimeStamp_secs / 60; //Both plots have the same time axis
                        cumChartS.Cursors[j].XPosition = logic.settings.PhaseMarkersList.List[j].TimeStamp_secs / 60;
                        NationalInstruments.UI.XYPointAnnotation annotation = (NationalInstruments.UI.XYPointAnnotation)cumChart.Annotations[j];
                        annotation.XAxis = cumChart.XAxes[0];
                        annotation.YAxis = cumChart.YAxes[0];
                        // Each annotation sits at its marker's time at the top of the current Y
                        // range; the caption is padded with two spaces to move it off the cursor
                        // line.
                        annotation.SetPosition(logic.settings.PhaseMarkersList.List[j].TimeStamp_secs / 60, cumChart.YAxes[0].Range.Maximum);
                        annotation.Caption = "  "+logic.settings.PhaseMarkersList.List[j].PhaseName;
                        annotation = (NationalInstruments.UI.XYPointAnnotation)cumChartS.Annotations[j];
                        annotation.XAxis = cumChartS.XAxes[0];
                        annotation.YAxis = cumChartS.YAxes[0];
                        annotation.SetPosition(logic.settings.PhaseMarkersList.List[j].TimeStamp_secs / 60, cumChartS.YAxes[0].Range.Maximum);
                        annotation.Caption = "  " + logic.settings.PhaseMarkersList.List[j].PhaseName;
                    } //!cursors

                    cumChart.XAxes[0].Range = new NationalInstruments.UI.Range(0, cumChart.XAxes[0].Range.Maximum);
                    // The shifted chart takes the main chart's maximum so both charts share one
                    // time axis.
                    cumChartS.XAxes[0].Range = new NationalInstruments.UI.Range(0, cumChart.XAxes[0].Range.Maximum);
                    lock (logic.ssLock)
                    {
                        if (cumChart.Cursors.Count > 0 && logic.settings.NewMarker) //extend plot range a little to reveal added phase marker cursor
                        {
                            // A new marker widens the range by 20%, so a maximum of 10 becomes 12;
                            // the shifted chart again copies the main chart's new maximum.
                            cumChart.XAxes[0].Range = new NationalInstruments.UI.Range(0, cumChart.XAxes[0].Range.Maximum + cumChart.XAxes[0].Range.Maximum * 0.2);
                            cumChartS.XAxes[0].Range = new NationalInstruments.UI.Range(0, cumChart.XAxes[0].Range.Maximum);
                            // The flag is cleared only after the last chart so every chart gets
                            // the wider range.
                            if (i == MeasuresSplitContainer.Panel1.Controls.Count - 1) //reset new marker flag on iteration of last loop
                            {
                                logic.settings.NewMarker = false;
                            }
                        }
                    }
                }
            }

            phaseCursor.Dispose();
            phaseCursor = null;
            xyPointAnnotation.Dispose();
            xyPointAnnotation = null;
        }

        /// <summary>
        /// Disposes and clears the cursors of a main chart and its shifted twin. It indexes both by
        /// the main chart's count, so the shifted chart must hold at least as many cursors.
        /// </summary>
        private static void ClearChartCursorsAndAnnotations(ScatterGraph chart, ScatterGraph chartShifted)
        {
            for (int j = 0; j < chart.Cursors.Count; j++)
            {
                chart.Cursors[j].Dispose();
                chartShifted.Cursors[j].Dispose();
            }
            chart.Cursors.Clear();
            chartShifted.Cursors.Clear();
        }
    }
}
