/*
 * Runs the spike-measures screen's tables, charts and spike controls. The measure grid selects a
 * measure and toggles its charts. The cursor grid edits the x cursors of that measure, with one
 * row per active channel. The measure charts carry one phase cursor per phase marker, and a few
 * captured traces are drawn under the live one. Settings are read and written under logic.ssLock
 * and trace data mostly under logic.dataLock. Most handlers copy what they need into locals,
 * release the lock, update the grids or charts, then call FireSettingsChanged. The BaseNodeGui
 * overrides load all settings into the controls, commit pending edits, redraw traces and measures,
 * and switch the setting controls while the node runs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    /// <summary>
    /// The part of the spike-measures screen that works as in ExtractEPMeasuresGui: the cursor table,
    /// the measure and cursor table handlers, the phase cursors of the measure charts and the
    /// BaseNodeGui overrides; plus the spike controls (synchrony threshold and window, captured traces).
    /// </summary>
    public partial class ExtractSpikeMeasuresGui : BaseNodeGui
    {
        // Measures that place a third x cursor (the same set UpdateMeasureCharts shows Cursors[2] for).
        private static bool UsesThirdCursor(EPMeasures.MeasureTypes type)
        {
            // Returns true only for the listed types; any other type, None included, leaves the
            // cursor table with columns 1 and 2 only.
            switch (type)
            {
                case EPMeasures.MeasureTypes.AreaPopSpike:
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax:
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin:
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin:
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax:
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
                case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
                case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
                case EPMeasures.MeasureTypes.TimeOfSlopeCrossingHorizCursor:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Fills the cursor table with the selected measure's cursors of every active channel.
        /// The logic's ssLock must NOT be held on entrance.
        /// </summary>
        public void UpdateMeasureTables()
        {
            // The selected measure, the active-channel flags and both channel counts are read in
            // one locked block, so the grid work below runs with ssLock released.
            Measure measure;
            bool[] activeChannels;
            int numChannels, numActive;
            lock (logic.ssLock)
            {
                int selectedMeasure = logic.settings.SelectedMeasure;
                // No selection (-1), or an index past either the measure grid rows or the stored
                // measures, leaves the cursor table as it is.
                if (selectedMeasure < 0 || selectedMeasure >= EPMeasureGridView.Rows.Count ||
                    selectedMeasure >= logic.settings.MyMeasures.NumMeasures)
                    return;
                measure = logic.settings.MyMeasures.GetMeasure_cpy(selectedMeasure);
                activeChannels = logic.settings.ActiveChannels_cpy;
                numChannels = logic.settings.NumChannels;
                numActive = logic.settings.NumActiveChannels;
            }
            // A None measure or missing channel flags also leave the table untouched.
            if (measure.Type == EPMeasures.MeasureTypes.None || activeChannels == null)
                return;

            bool thirdCursor = UsesThirdCursor(measure.Type);
            // Column 3 holds the third cursor; for two-cursor measures it is hidden and its cells
            // are not refreshed below.
            EPCursorGridView.Columns[3].Visible = thirdCursor;

            // Rows are recreated only when their count differs from the number of active channels,
            // e.g. 3 active of 8 channels needs 3 rows; otherwise the existing rows are
            // overwritten in place.
            bool rebuildGrid = EPCursorGridView.Rows.Count != numActive;
            if (rebuildGrid)
                EPCursorGridView.Rows.Clear();

            int rowI = 0;
            // rowI advances only on active channels, so row k shows the k-th active channel: with
            // flags {F,T,F,T} row 0 is labelled "2" and row 1 is labelled "4". RowIndex2Channel
            // reverses this mapping.
            for (int channel = 0; channel < numChannels && channel < activeChannels.Length; ++channel)
            {
                if (!activeChannels[channel])
                    continue;
                if (rebuildGrid)
                    EPCursorGridView.Rows.Add();

                EPCursorGridView.Rows[rowI].Cells[0].Value = (channel + 1).ToString();
                // Cursor numbers start at 1 and equal the column index. FlushGridValueIntoLogic
                // relies on this when it passes colIndex as the cursor number.
                EPCursorGridView.Rows[rowI].Cells[1].Value = measure.GetXCursor(channel, 1);
                EPCursorGridView.Rows[rowI].Cells[2].Value = measure.GetXCursor(channel, 2);
                if (thirdCursor)
                    EPCursorGridView.Rows[rowI].Cells[3].Value = measure.GetXCursor(channel, 3);
                rowI++;
            }

            // Color each measure row with its line color.
            for (int measureN = 0; measureN < EPMeasureGridView.Rows.Count; ++measureN)
                EPMeasureGridView.Rows[measureN].Cells[0].Style.BackColor = Magic.Display.EPLineColors[measureN % Magic.Display.EPLineColors.Length];
        }

        private void EPCursorGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A right click keeps the clicked value, so "Apply To All" can copy it down its column;
            // it first drops the one an earlier click kept.
            if (e.Button == MouseButtons.Right)
                applyToAllCol = 0;
            // Column 0 is the channel label, so applyToAllCol == 0 means no value is kept. Header
            // clicks (index -1), empty cells and non-numeric cells leave it at 0.
            if (e.Button != MouseButtons.Right || e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            object value = EPCursorGridView[e.ColumnIndex, e.RowIndex].Value;
            double clickedDouble;
            if (value == null || !double.TryParse(value.ToString(), out clickedDouble))
                return;

            // Both values are used later by ApplyToAllToolStripMenuItem_Click.
            applyToAllValue = clickedDouble;
            applyToAllCol = e.ColumnIndex;
        }

        /// <summary>
        /// Any button on a measure row makes that row the selected measure. UpdateMeasureTables,
        /// FlushGridValueIntoLogic, ApplyCursors and the delete action all read it. A header row
        /// stores -1, which they treat as no selection.
        /// </summary>
        private void EPMeasureGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            lock (logic.ssLock)
                logic.settings.SelectedMeasure = e.RowIndex;
        }

        private void EPMeasureGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Row i, measure i, Panel1.Controls[i] (the primary chart) and Panel2.Controls[i] (the
            // shifted chart) all share one index.
            int measureIndex = e.RowIndex;
            int column = e.ColumnIndex;

            // Only the "Show" column toggles a measure chart.
            if (column != 3 || measureIndex < 0 ||
                measureIndex >= EPMeasureGridView.Rows.Count ||
                measureIndex >= MeasuresSplitContainer.Panel1.Controls.Count)
                return;

            // An empty cell only gets the stored state back; otherwise the state flips.
            object cell = EPMeasureGridView.Rows[measureIndex].Cells[column].Value;
            // The flip is made on the stored measure through GetMeasure_ref, and the result is
            // written back to the cell as a bool, so the checkbox mirrors the setting.
            bool flip = cell != null && !string.IsNullOrEmpty(cell.ToString());
            bool showState;
            lock (logic.ssLock)
            {
                Measure m = logic.settings.MyMeasures.GetMeasure_ref(measureIndex);
                if (flip)
                    m.ShowState = !m.ShowState;
                showState = m.ShowState;
            }
            EPMeasureGridView.Rows[measureIndex].Cells[column].Value = showState;
            // When nothing flipped, the charts and layout stay as they are and no settings-changed
            // event fires.
            if (!flip)
                return;

            MeasuresSplitContainer.Panel1.Controls[measureIndex].Visible = showState;
            MeasuresSplitContainer.Panel2.Controls[measureIndex].Visible = showState;
            // The layout is redone after the visibility change, so it accounts for the chart just
            // shown or hidden.
            ResizeMeasureCharts();
            FireSettingsChanged();
        }

        /// <summary>
        /// The channel of a cursor table row: the rowIndex-th active channel, or -1.
        /// </summary>
        private int RowIndex2Channel(int rowIndex)
        {
            bool[] active;
            lock (logic.ssLock)
                active = logic.settings.ActiveChannels_cpy;

            // row is incremented only on active flags, so it equals rowIndex at the rowIndex-th
            // active channel. Flags {T,F,T} with rowIndex 1 return 2. A null array, or a rowIndex
            // beyond the number of active channels, gives -1.
            for (int i = 0, row = -1; active != null && i < active.Length; ++i)
                if (active[i] && ++row == rowIndex)
                    return i;
            return -1;
        }

        /// <summary>
        /// Moves the x cursor of the selected measure to the value typed in the cursor table,
        /// or puts the old value back when the text is not a non-negative number.
        /// </summary>
        private void FlushGridValueIntoLogic(int rowIndex, int colIndex)
        {
            // A row that matches no active channel writes nothing and leaves the cell as typed.
            int channelIndex = RowIndex2Channel(rowIndex);
            if (channelIndex < 0)
                return;

            int measureIndex;
            lock (logic.ssLock)
            {
                // The selected index is taken here and reused in the second locked block. With no
                // measures, nothing is written.
                measureIndex = logic.settings.SelectedMeasure;
                if (logic.settings.MyMeasures.NumMeasures == 0)
                    return;
            }

            double newVal = double.NaN;
            object value = EPCursorGridView.Rows[rowIndex].Cells[colIndex].Value;
            // Any parsed number not below zero is accepted, so 0 passes, while -0.5, empty text or
            // words fail.
            bool edited = value != null && double.TryParse(value.ToString(), out newVal) && !(newVal < 0);

            lock (logic.ssLock)
            {
                Measure m = logic.settings.MyMeasures.GetMeasure_ref(measureIndex);
                if (!edited)
                {
                    // A rejected entry is overwritten with the stored cursor value, so the cell
                    // falls back to what the measure holds.
                    EPCursorGridView.Rows[rowIndex].Cells[colIndex].Value = m.GetXCursor(channelIndex, colIndex);
                    return;
                }
                // colIndex serves as the cursor number (columns 1 to 3 are cursors 1 to 3).
                // ArrangeCursorOrder then runs on that channel in the same locked block as the
                // write.
                m.SetXCursor(channelIndex, colIndex, newVal);
                m.ArrangeCursorOrder(channelIndex);
            }
        }

        private void EPCursorGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // The value is committed first. The table is then refilled from the measure, so a
            // rejected entry shows the restored value, then the charts are redrawn and the change
            // announced.
            FlushGridValueIntoLogic(e.RowIndex, e.ColumnIndex);
            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }

        private void ApplyToAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // 0 means no right click has kept a value from a cursor column.
            if (applyToAllCol == 0)
                return;

            // Each row receives the kept value and is committed on its own, so every row goes
            // through the row-to-channel mapping and the non-negative check. The redraw and the
            // event happen once, after the loop.
            for (int rowi = 0; rowi < EPCursorGridView.RowCount; rowi++)
            {
                EPCursorGridView[applyToAllCol, rowi].Value = applyToAllValue;
                FlushGridValueIntoLogic(rowi, applyToAllCol);
            }
            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }

        /// <summary>
        /// Copies the x cursors of the selected measure on the shown channel to other channels
        /// and/or other measures.
        /// </summary>
        private void ApplyCursors(bool allChannels, bool allMeasures)
        {
            // The whole copy runs inside one ssLock block, reading from logic.settings.Channel of
            // the selected measure.
            lock (logic.ssLock)
            {
                if (logic.settings.MyMeasures.NumMeasures == 0)
                    return;
                int channel = logic.settings.Channel;
                Measure source = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure);
                for (int cursor = 1; cursor <= source.NumXCursors; ++cursor)
                {
                    // The value is read before the inner loops, which also write back into the
                    // source measure; writing its own value leaves it unchanged. With allChannels
                    // true and allMeasures false, cursor k goes to every channel of the selected
                    // measure. With false and true, it goes to the current channel of every
                    // measure. Cursor numbers above a target's own count are still passed to
                    // SetXCursor.
                    double newVal = source.GetXCursor(channel, cursor);
                    for (int measure = 0; measure < logic.settings.MyMeasures.NumMeasures; measure++)
                    {
                        if (!allMeasures && measure != logic.settings.SelectedMeasure)
                            continue;
                        for (int ch = 0; ch < logic.settings.NumChannels; ch++)
                            if (allChannels || ch == channel)
                                logic.settings.MyMeasures.GetMeasure_ref(measure).SetXCursor(ch, cursor, newVal);
                    }
                }
            }
            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }

        private void ApplyCursorsToAllChannellsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copies the shown channel's cursors to all channels of the selected measure only.
            ApplyCursors(true, false);
        }

        private void applyCursorsToAllChannelsAndMeasuresToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copies the shown channel's cursors to every channel of every measure.
            ApplyCursors(true, true);
        }

        private void applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copies the shown channel's cursors to the same channel of every measure.
            ApplyCursors(false, true);
        }

        private void DeleteRowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int currSelMeasure, currNumMeasures;
            lock (logic.ssLock)
            {
                currSelMeasure = logic.settings.SelectedMeasure;
                currNumMeasures = logic.settings.MyMeasures.NumMeasures;
            }
            // Returns when there is nothing to delete or no measure is selected (-1).
            if (currNumMeasures == 0 || currSelMeasure < 0)
                return;

            // The cursor table is hidden when the last measure is about to go.
            if (currNumMeasures == 1)
                EPCursorGridView.Visible = false;

            // The charts are removed at the measure's index, so Panel1 and Panel2 stay aligned
            // with the measure rows.
            MeasuresSplitContainer.Panel1.Controls.RemoveAt(currSelMeasure);
            MeasuresSplitContainer.Panel2.Controls.RemoveAt(currSelMeasure);
            ResizeMeasureCharts();

            lock (logic.ssLock)
            {
                logic.settings.MyMeasures.DeleteMeasure(currSelMeasure);
                currNumMeasures = logic.settings.MyMeasures.NumMeasures;
                // The selection moves to the new last measure when the deleted one was last, and
                // otherwise keeps its index, which now holds the next measure. Deleting 2 of 3
                // gives 1, deleting 0 of 3 keeps 0, and deleting the only measure gives -1.
                logic.settings.SelectedMeasure = (currSelMeasure >= currNumMeasures - 1) ? currNumMeasures - 1 : currSelMeasure;
            }

            // With no measures left, the copy, paste and apply-to-all-channels menu items are
            // disabled.
            if (currNumMeasures == 0)
            {
                copyCursorsToolStripMenuItem.Enabled = false;
                pasteCursorsToolStripMenuItem.Enabled = false;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = false;
                copyCursorsToolStripMenuItem1.Enabled = false;
                pasteCursorsToolStripMenuItem1.Enabled = false;
            }

            // The grid row goes last, after the measure and its charts, so the refresh below sees
            // the counts after deletion.
            EPMeasureGridView.Rows.RemoveAt(currSelMeasure);

            UpdateMeasureTables();
            UpdateMeasureCharts();
            FireSettingsChanged();
        }

        private void EPMeasureGridView_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete acts on the stored selected measure. The null sender and args are fine
            // because the handler reads neither.
            if (e.KeyCode == Keys.Delete)
                DeleteRowToolStripMenuItem_Click(null, null);
        }

        private void ExportChannelCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Sets the export flag only for the channel currently shown.
            lock (logic.ssLock)
                logic.settings.ActiveChannelExports_ref[logic.settings.Channel] = ExportChannelCheckBox.Checked;
            FireSettingsChanged();
        }

        private void Charts_Resize(object sender, EventArgs e)
        {
            ResizeMeasureCharts();
        }

        private void AcquiredScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            bool[] activeChannels;
            int channel;
            lock (logic.ssLock)
            {
                activeChannels = logic.settings.ActiveChannels_cpy;
                channel = logic.settings.Channel;
            }
            if (activeChannels == null)
                return;

            // The wheel steps to the next lower or higher active channel.
            int step = e.Delta > 0 ? -1 : 1;
            // The scan stops at either end without wrapping. With active {T,F,T,T}, channel 2 and
            // the wheel turned up (Delta > 0), it skips inactive channel 1 and selects channel 0,
            // shown as "1". With no active channel in that direction, nothing changes.
            for (int i = channel + step; i >= 0 && i < activeChannels.Length; i += step)
            {
                if (activeChannels[i])
                {
                    // The combo box holds 1-based numbers; ProcessNewChannel then acts on the text
                    // just set.
                    ChannelSelectionComboBox.Text = (i + 1).ToString();
                    ProcessNewChannel();
                    return;
                }
            }
        }

        private void XCursorLabelsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
                logic.settings.XCursorLabelsVisible = xCursorLabelsCheckBox.Checked;

            SetVisibilityOfXCursorLabels(xCursorLabelsCheckBox.Checked);
            FireSettingsChanged();
        }

        private void SetVisibilityOfXCursorLabels(bool visible)
        {
            // Only the first nXCursors cursors of the acquired-trace graph are switched.
            for (int cursori = 0; cursori < nXCursors; cursori++)
                AcquiredScatterGraph.Cursors[cursori].LabelVisible = visible;
        }

        private void selectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            bool[] selected;
            // The dialog is given a clone of the export flags. The clone is copied back element by
            // element however the dialog was closed.
            lock (logic.ssLock)
                selected = (bool[])logic.settings.ActiveChannelExports_ref.Clone();

            using (ActiveChannelsDialog dialog = new ActiveChannelsDialog(selected))
            {
                dialog.ShowDialog(this);
            }

            lock (logic.ssLock)
                selected.CopyTo(logic.settings.ActiveChannelExports_ref, 0);
            FireSettingsChanged();
        }

        private void addToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AddButton_Click(this, EventArgs.Empty);
        }

        private void ResetCursorsButton_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                if (logic.settings.MyMeasures.NumMeasures == 0)
                    return;
                Measure m = logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure);

                // The three cursors go to 1/7, 2/7 and 3/7 of the shown trace time.
                Range r = AcquiredScatterGraph.XAxes[0].Range;
                // A shown range of 0 to 0.7 gives cursors 0.1, 0.2 and 0.3. Only cursors 1 to 3 of
                // the current channel of the selected measure move.
                for (int i = 0; i < 3; i++)
                    m.SetXCursor(logic.settings.Channel, i + 1, (i + 1.0) / 7.0 * (r.Maximum - r.Minimum) + r.Minimum);
            }
            UpdateMeasureCharts();
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show("ZOOMING AND PANNING HELP \n\n" +
                            "First bring focus to chart by left-clicking once, then ... \n\n" +
                            "Zoom in: Shift + left-click or left-drag a zoom box. \n\n" +
                            "Zoom undo one step: Shift + right-click. \n\n" +
                            "Pan: Cntrl + left-drag \n\n" +
                            "Pan undo one step: Cntrl + right-click. \n\n" +
                            "Undo all all zooming & panning: Shift or Cntrl + Backspace. \n\n" +
                            "Autoscale axes to current data: left double-click. \n\n" +
                            "Manually set fixed axis limits: left-click upper or lower axis value \nand edit it directly.");
        }

        private void HidePhaseCursorsCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            // Any state other than Unchecked, Indeterminate included, hides the phase cursors.
            hidePhaseCursors = HidePhaseCursorsCheckBox.CheckState != CheckState.Unchecked;

            // Hide or show the phase cursors and their captions on the primary and shifted charts.
            for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count && i < MeasuresSplitContainer.Panel2.Controls.Count; i++)
            {
                ScatterGraph main = (ScatterGraph)MeasuresSplitContainer.Panel1.Controls[i];
                ScatterGraph shift = (ScatterGraph)MeasuresSplitContainer.Panel2.Controls[i];
                // Cursor j and annotation j of a chart form the pair for phase marker j, so both
                // lists are walked by the cursor count.
                for (int j = 0; j < main.Cursors.Count; j++)
                {
                    main.Cursors[j].Visible = !hidePhaseCursors;
                    shift.Cursors[j].Visible = !hidePhaseCursors;
                    main.Annotations[j].Visible = !hidePhaseCursors;
                    shift.Annotations[j].Visible = !hidePhaseCursors;
                }
            }

            // Showing them again brings their count and positions up to date, because
            // UpdatePhaseCursors does nothing while they are hidden.
            if (!hidePhaseCursors)
                UpdatePhaseCursors();
        }

        private void PlotMeasures(int channel)
        {
            lock (logic.dataLock)
            {
                // Chart i of Panel1 is drawn for measure i of the channel from both data sets.
                // PlotShiftedMeasures calls the same routine with the sets swapped and the Panel2
                // charts.
                for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; ++i)
                    PlotCumulativeEPMeasure(logic.MeasuresData_ref, logic.ShiftedMeasuresData_ref, channel, i,
                                            MeasuresSplitContainer.Panel1.Controls[i] as ScatterGraph);
            }
        }

        private void PlotShiftedMeasures(int channel)
        {
            lock (logic.ssLock)
            {
                // skip everything if shift = 0
                if (logic.settings.Shift_ms == 0) return;
            }
            // ssLock is released before dataLock is taken, so this method never holds both at
            // once.
            lock (logic.dataLock)
            {
                for (int i = 0; i < MeasuresSplitContainer.Panel2.Controls.Count; ++i)
                    PlotCumulativeEPMeasure(logic.ShiftedMeasuresData_ref, logic.MeasuresData_ref, channel, i,
                                            MeasuresSplitContainer.Panel2.Controls[i] as ScatterGraph);
            }
        }

        /// <summary>
        /// Draws one vertical cursor with the phase name per phase marker on every measure chart.
        /// </summary>
        private void UpdatePhaseCursors()
        {
            // While hidden, neither the count nor the positions of the phase cursors are updated.
            if (hidePhaseCursors)
                return;

            for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; ++i)
            {
                ScatterGraph[] graphs = { MeasuresSplitContainer.Panel1.Controls[i] as ScatterGraph,
                                          MeasuresSplitContainer.Panel2.Controls[i] as ScatterGraph };
                lock (logic.ssLock)
                {
                    // The marker count is read per chart pair under ssLock, so both charts of a
                    // pair match the list as it stands at that moment.
                    int numMarker = logic.settings.PhaseMarkersList.List.Count;

                    // the X axes start at 0; after a new marker they are extended by 20%
                    double xMax = graphs[0].XAxes[0].Range.Maximum;
                    // For example, a maximum of 10 becomes 12. The primary chart's value is also
                    // used for the shifted chart, so both share one x range.
                    if (numMarker > 0 && logic.settings.NewMarker)
                        xMax *= 1.2;

                    foreach (ScatterGraph graph in graphs)
                    {
                        // make sure we have the same number of cursors and annotations as markers
                        while (graph.Cursors.Count < numMarker)
                        {
                            // Each new marker gets a Goldenrod vertical line, with no horizontal
                            // crosshair, that snaps to the nearest point, plus a caption-only
                            // annotation at the same index.
                            XYCursor cursor = new XYCursor();
                            cursor.HorizontalCrosshairMode = CursorCrosshairMode.None;
                            cursor.LabelVisible = false;
                            cursor.LineStyle = LineStyle.Solid;
                            cursor.LineWidth = 3.0f;
                            cursor.Color = Color.Goldenrod;
                            cursor.SnapMode = CursorSnapMode.NearestPoint;
                            graph.Cursors.Add(cursor);

                            XYPointAnnotation label = new XYPointAnnotation();
                            label.CaptionForeColor = Color.Goldenrod;
                            label.ArrowVisible = false;
                            label.CaptionVisible = true;
                            label.CaptionZOrder = AnnotationZOrder.ShowCaptionsBehindPlots;
                            label.CaptionAlignment = new AnnotationCaptionAlignment(BoundsAlignment.None, 0f, 0f);
                            label.ShapeVisible = false;
                            graph.Annotations.Add(label);
                        }
                        // Surplus pairs are removed from the front and disposed. Every remaining
                        // pair is repositioned below, so the removal order does not matter.
                        while (graph.Cursors.Count > numMarker)
                        {
                            XYCursor c = graph.Cursors[0];
                            graph.Cursors.Remove(c);
                            c.Dispose();
                            XYAnnotation a = graph.Annotations[0];
                            graph.Annotations.Remove(a);
                            a.Dispose();
                        }

                        for (int j = 0; j < numMarker; ++j)
                        {
                            PhaseMarkers.PhaseMarker marker = logic.settings.PhaseMarkersList.List[j];
                            // x positions are the marker time stamps divided by 60, so a stamp of
                            // 150 gives 2.5. The caption sits at that x at the top of the y range.
                            graph.Cursors[j].XPosition = marker.TimeStamp_secs / 60.0;
                            XYPointAnnotation label = graph.Annotations[j] as XYPointAnnotation;
                            label.XAxis = graph.XAxes[0];
                            label.YAxis = graph.YAxes[0];
                            label.SetPosition(marker.TimeStamp_secs / 60.0, graph.YAxes[0].Range.Maximum);
                            label.Caption = "  " + marker.PhaseName;
                        }
                        // The x range is reset to 0..xMax on every pass.
                        graph.XAxes[0].Range = new Range(0, xMax);
                    }

                    // the axis is extended once per new marker, after the last pair of charts
                    if (i == MeasuresSplitContainer.Panel1.Controls.Count - 1 && numMarker > 0)
                        logic.settings.NewMarker = false;
                }
            }
        }

        private void newChart_CursorChanged(object sender, EventArgs e)
        {
            // The chart's cursors are compared one by one with the markers. The first cursor whose
            // x no longer equals its marker's time stamp / 60 counts as moved, and its x is
            // multiplied by 60 before it goes to MovePhaseMarker.
            ScatterGraph chart = sender as ScatterGraph;

            lock (logic.ssLock)
            {
                // this should not happen
                if (logic.settings.PhaseMarkersList.List.Count != chart.Cursors.Count)
                {
                    // On a count mismatch, only a debug tag is written and no marker moves.
                    PDebug.Tag(this, "Num cursors not equal to num phasemarkers.");
                    return;
                }

                for (int i = 0; i < chart.Cursors.Count; ++i)
                {
                    if (logic.settings.PhaseMarkersList.List[i].TimeStamp_secs / 60.0 != chart.Cursors[i].XPosition)
                    {
                        // the marker was moved. update it in the settings
                        logic.MovePhaseMarker(logic.settings.PhaseMarkersList.List[i].TimeStamp_secs, chart.Cursors[i].XPosition * 60,
                                              logic.settings.Channel, logic.settings.SelectedMeasure, i);
                        // Only one marker is handled per event. UpdatePhaseCursors takes ssLock
                        // again, which Monitor allows on the same thread, and resets every chart's
                        // cursors from the updated list.
                        UpdatePhaseCursors();
                        FireSettingsChanged();
                        break;
                    }
                }
            }
        }

        private void MeasureHelpButton_Click(object sender, EventArgs e)
        {
            // Replace applies only to the literal, not to StartupPath, turning the backslashes of
            // the relative part into the platform separator.
            string userguide = System.Windows.Forms.Application.StartupPath + "\\mobius_files\\libraries\\electrophysiology\\user_guide\\extract_spike_measures\\extract_spike_measures.html".Replace('\\', System.IO.Path.DirectorySeparatorChar);

            if (!System.IO.File.Exists(userguide))
            {
                MessageBox.Show("Cannot find user guide at " + userguide);
                return;
            }
            try
            {
                // Opening errors are shown in a message box rather than thrown.
                Process.Start(userguide);
            }
            catch (Exception e1)
            {
                MessageBox.Show("Found User Guide file but failed to open it in browser: " + e1.Message);
            }
        }

        protected override void SetSettings_OnGuiThread()
        {
            double shift_ms, xMin, xMax, yMin, yMax;
            int channel, whichToShow, numTracesAveraged, synchThreshold_perc, windowSize_ms;
            bool measuresTableVisible, xCursorLabelsVisible, autoScaleMeasures, averagingOn;

            // Every value is read in one locked block; the graph and controls are then set with
            // the lock released.
            lock (logic.ssLock)
            {
                shift_ms = logic.settings.Shift_ms;
                channel = logic.settings.Channel;
                whichToShow = logic.settings.WhichToShow;
                measuresTableVisible = logic.settings.CursorTableVisible;
                xCursorLabelsVisible = logic.settings.XCursorLabelsVisible;
                autoScaleMeasures = logic.settings.AutoScaleMeasures;
                averagingOn = logic.settings.AveragingOn;
                numTracesAveraged = logic.settings.NumTracesAveraged;
                synchThreshold_perc = logic.settings.SynchThreshold_perc;
                windowSize_ms = logic.settings.WindowSize_ms;
                xMin = logic.settings.XMinAxis;
                xMax = logic.settings.XMaxAxis;
                yMin = logic.settings.YMinAxis;
                yMax = logic.settings.YMaxAxis;
            }

            // the range handlers of the graph must not write these values back
            blockEntry = true;
            NationalIntrumentsAids.SafeSetXRange(AcquiredScatterGraph, xMin, xMax);
            NationalIntrumentsAids.SafeSetYRange(AcquiredScatterGraph, yMin, yMax);
            blockEntry = false;

            // The channel is shown 1-based.
            ChannelSelectionComboBox.Text = (channel + 1).ToString();
            WhichToShowComboBox.SelectedIndex = whichToShow;
            MainSplitContainer.Panel2Collapsed = !measuresTableVisible;
            EditEPMeasuresButton.Text = (MainSplitContainer.Panel2Collapsed ? "Edit Measures" : "Hide Measures");
            ShiftComboBox.Text = shift_ms.ToString();
            SetShiftCursorVisibility(shift_ms);
            AddMeasuresFromLogic();
            xCursorLabelsCheckBox.Checked = xCursorLabelsVisible;
            SetVisibilityOfXCursorLabels(xCursorLabelsVisible);
            // This state comes from the GUI's own hidePhaseCursors field, not from the settings.
            HidePhaseCursorsCheckBox.Checked = hidePhaseCursors;
            AutoScaleCheckBox.Checked = autoScaleMeasures;
            AverageCheckBox.Checked = averagingOn;
            TracesComboBox.Text = numTracesAveraged.ToString();
            ThreshComboBox.Text = synchThreshold_perc.ToString();
            WinSizeComboBox.Text = windowSize_ms.ToString();
            // The tables and charts are refreshed last, after AddMeasuresFromLogic has run.
            UpdateMeasureTables();
            UpdateMeasureCharts();
        }

        protected override void FlushModifications_OnGuiThread()
        {
            // Pending text in the channel and shift boxes is applied first; then any cell still in
            // edit mode in either grid is ended, so its typed value takes effect.
            ProcessNewChannel();
            UpdateShiftComboBox();

            EPMeasureGridView.EndEdit();
            EPCursorGridView.EndEdit();
        }

        protected override void UpdateDisplay_OnGuiThread()
        {
            int channel;
            lock (logic.ssLock)
                channel = logic.settings.Channel;
            // The channel actually plotted is the one UpdateChannelSelector returns.
            channel = UpdateChannelSelector(channel);

            // the captured traces first, so the caption names the current one
            ScatterPlot[] capturePlots = { scatterPlot2, scatterPlot3, scatterPlot4 };
            // Captures fill scatterPlot2, scatterPlot3 and scatterPlot4 in list order. Any plot
            // without a capture is cleared, so after Clear Last the freed plot goes blank.
            lock (logic.dataLock)
            {
                for (int i = 0; i < capturePlots.Length; i++)
                {
                    if (i < logic.CapturedMed64Data.Count)
                        PlotRawData(logic.CapturedMed64Data[i], channel, capturePlots[i], capturePlots[i].LineColor);
                    else
                        capturePlots[i].ClearData();
                }
            }
            // The live trace is drawn with scatterPlot1's own line color.
            PlotRawData(logic.Med64DataFifo_ref, channel, scatterPlot1, scatterPlot1.LineColor);
            PlotMeasures(channel);
            PlotShiftedMeasures(channel);

            // UpdateMeasureTables takes ssLock itself, so it is called here with no lock held.
            UpdatePhaseCursors();
            UpdateMeasureTables();
        }

        protected override void EnableControls_OnGuiThread()
        {
            EnableSettingControls(true);
        }

        protected override void DisableControls_OnGuiThread()
        {
            // users cannot change these while the node is running
            EnableSettingControls(false);
        }

        private void EnableSettingControls(bool enabled)
        {
            // Only these setting controls are switched. The capture, averaging and trace-count
            // controls are not touched here.
            ShiftComboBox.Enabled = enabled;
            AddButton.Enabled = enabled;
            WhichToShowComboBox.Enabled = enabled;
            MeasureGridContextMenuStrip.Enabled = enabled;
            ExportContextMenuStrip.Enabled = enabled;
            deleteMeasureToolStripMenuItem.Enabled = enabled;
            ExportChannelCheckBox.Enabled = enabled;
            EPMeasureGridView.Enabled = enabled;
            ThreshComboBox.Enabled = enabled;
            WinSizeComboBox.Enabled = enabled;
        }

        private void AverageCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
                logic.settings.AveragingOn = AverageCheckBox.Checked;
            FireSettingsChanged();
        }

        private void SettingsComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;
            // Return in any of the three boxes applies its text at once, through the same handler
            // a list pick uses.
            if (sender == TracesComboBox)
                TracesComboBox_SelectedIndexChanged(sender, e);
            else if (sender == ThreshComboBox)
                ThreshComboBox_SelectedIndexChanged(sender, e);
            else if (sender == WinSizeComboBox)
                WinSizeComboBox_SelectedIndexChanged(sender, e);
        }

        private void TracesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int newVal;
            // Text that isn't a whole number of at least 1 is replaced by the stored value. An
            // unchanged value returns before FireSettingsChanged, so no event fires.
            if (!Int32.TryParse(TracesComboBox.Text, out newVal) || newVal < 1)
            {
                lock (logic.ssLock)
                    TracesComboBox.Text = logic.settings.NumTracesAveraged.ToString();
                return;
            }

            lock (logic.ssLock)
            {
                if (logic.settings.NumTracesAveraged == newVal)
                    return;
                logic.settings.NumTracesAveraged = newVal;
            }
            FireSettingsChanged();
        }

        // Percentage of the active channels that must spike within the window to make a trace.
        private void ThreshComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int newVal;
            // Accepted values run from 1 to 100; 0 or 150, for example, restore the stored value.
            if (!Int32.TryParse(ThreshComboBox.Text, out newVal) || newVal < 1 || newVal > 100)
            {
                lock (logic.ssLock)
                    ThreshComboBox.Text = logic.settings.SynchThreshold_perc.ToString();
                return;
            }

            lock (logic.ssLock)
            {
                if (logic.settings.SynchThreshold_perc == newVal)
                    return;
                logic.settings.SynchThreshold_perc = newVal;
            }
            FireSettingsChanged();
        }

        private void WinSizeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int newVal;
            // Must be a whole number of at least 1. Other text restores the stored value, and an
            // unchanged value fires no event.
            if (!Int32.TryParse(WinSizeComboBox.Text, out newVal) || newVal < 1)
            {
                lock (logic.ssLock)
                    WinSizeComboBox.Text = logic.settings.WindowSize_ms.ToString();
                return;
            }

            lock (logic.ssLock)
            {
                if (logic.settings.WindowSize_ms == newVal)
                    return;
                logic.settings.WindowSize_ms = newVal;
            }
            FireSettingsChanged();
        }

        // Keeps a copy of the current trace, drawn under the following ones; the oldest goes first.
        private void CaptureButton_Click(object sender, EventArgs e)
        {
            lock (logic.dataLock)
            {
                // An empty live trace captures nothing.
                if (logic.Med64DataFifo_ref.Length == 0)
                    return;
                logic.CapturedMed64Data.Add(logic.Med64DataFifo_cpy);
                // The list is capped at logic.MaxNumFifos by dropping index 0, the oldest.
                // UpdateDisplay_OnGuiThread draws at most the first three.
                if (logic.CapturedMed64Data.Count > logic.MaxNumFifos)
                    logic.CapturedMed64Data.RemoveAt(0);
            }
            // Redrawn at once so the capture appears without waiting for the next display update.
            UpdateDisplay_OnGuiThread();
        }

        private void ClearLastToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.dataLock)
            {
                // Drops the newest capture and does nothing when the list is empty.
                if (logic.CapturedMed64Data.Count > 0)
                    logic.CapturedMed64Data.RemoveAt(logic.CapturedMed64Data.Count - 1);
            }
            UpdateDisplay_OnGuiThread();
        }

        private void ClearAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.dataLock)
                logic.CapturedMed64Data.Clear();
            // Redrawn at once, so the three capture plots are cleared immediately.
            UpdateDisplay_OnGuiThread();
        }
    }
}
