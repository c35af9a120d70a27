/*
 * Handles the acquisition screen's user events. The recorded trace graph (AcquiredScatterGraph)
 * carries eight cursors: 0–2 are the plain time cursors, 3–5 are the same cursors offset by
 * Shift_ms, and 6–7 are Y cursors. Each measure has a plain chart in MeasuresSplitContainer.Panel1
 * and a shifted chart at the same index in Panel2, and that index also matches its grid row and
 * its place in settings.MyMeasures, so every handler relies on the four staying aligned. Selecting
 * a chart sets settings.SelectedMeasure. UpdateMeasureCharts then highlights that chart pair and
 * places the trace cursors from the stored measure, and AcquiredScatterGraph_CursorChanged clamps
 * and orders dragged cursors and writes them back. Settings are read and written under
 * logic.ssLock. Measures are read through GetMeasure_cpy and changed through GetMeasure_ref.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

using NationalInstruments.UI.WindowsForms;
using NationalInstruments.UI;

using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Nodes.Gui;



namespace ZenbeLor.Mobius.Nodes.Gui
{
    public partial class ExtractEPMeasuresGui : BaseNodeGui
    {
        #region Form Events

        /// <summary>
        /// Builds newline-separated text of the selected measure's Y values. The plain chart's
        /// values come first, then, after a blank line, the shifted chart's values, and each block
        /// is headed by its Y axis caption. For example, plain values {1.5, 2} and an empty shifted
        /// series give "Caption\n1.5\n2\n".
        /// </summary>
        public void CopyAmplitudeDataToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int selectedMeasure;

            // The selection is read under the lock and then range-checked against NumMeasures,
            // which keeps the Controls indexing below inside the chart list.
            lock (logic.ssLock)
            {
                selectedMeasure = logic.settings.SelectedMeasure;
            }

            if (selectedMeasure < 0 || selectedMeasure >= logic.settings.MyMeasures.NumMeasures)
            {
                return;
            }

            // The clipboard is cleared before the null checks, so any early return below leaves it
            // empty rather than holding stale data.
            Clipboard.Clear();
            if (((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selectedMeasure]).Plots[0] == null)
            {
                return;
            }

            double[] yData1 = ((XYPlot)((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selectedMeasure]).Plots[0]).GetYData();
            double[] yData2 = ((XYPlot)((ScatterGraph)MeasuresSplitContainer.Panel2.Controls[selectedMeasure]).Plots[0]).GetYData();

            if (yData1 == null || yData2 == null)
            {
                return;
            }
            StringBuilder data = new StringBuilder();
            data.Append(((Axis)((XYPlot)((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selectedMeasure]).Plots[0]).YAxis).Caption + "\n");
            for (int i = 0; i < yData1.Length; i++)
            {
                data.Append(yData1[i]);
                data.Append("\n");
            }
            // The shifted block and its caption are only added when the shifted series has values.
            if (yData2.Length > 0)
            {
                data.Append("\n" + ((Axis)((XYPlot)((ScatterGraph)MeasuresSplitContainer.Panel2.Controls[selectedMeasure]).Plots[0]).YAxis).Caption + "\n");
                for (int i = 0; i < yData2.Length; i++)
                {
                    data.Append(yData2[i]);
                    data.Append("\n");
                }
            }
            if (data != null)
            {
                Clipboard.SetDataObject(data.ToString());
            }
        }

        /// <summary>
        /// Copies the selected plain chart as an image. The clipboard is cleared even when the
        /// selection is out of range and nothing gets copied.
        /// </summary>
        public void CopyAmpltudeImageToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clipboard.Clear();
            int selectedMeasure;

            lock (logic.ssLock)
            {
                selectedMeasure = logic.settings.SelectedMeasure;
            }

            if (selectedMeasure < 0 || selectedMeasure >= logic.settings.MyMeasures.NumMeasures)
            {
                return;
            }

            ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selectedMeasure]).ToClipboard();
        }

        /// <summary>
        /// Same as the plain image copy, but for the shifted chart at the same index in Panel2.
        /// </summary>
        private void shiftedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clipboard.Clear();
            int selectedMeasure;
            lock (logic.ssLock)
            {
                selectedMeasure = logic.settings.SelectedMeasure;
            }

            if (selectedMeasure < 0 || selectedMeasure >= logic.settings.MyMeasures.NumMeasures)
            {
                return;
            }

            ((ScatterGraph)MeasuresSplitContainer.Panel2.Controls[selectedMeasure]).ToClipboard();
        }

        public void HideMeasureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int selectedMeasure;
            lock (logic.ssLock)
            {
                selectedMeasure = logic.settings.SelectedMeasure;
            }

            // Hiding reuses the grid's cell-click handler for column 3 of the selected row, so a
            // menu hide and a grid click take the same path.
            this.EPMeasureGridView_CellContentClick(null, new DataGridViewCellEventArgs(3, selectedMeasure));
        }

        public void DeleteMeasureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Deletion is delegated to the grid's delete-row handler with null sender and
            // arguments, so that handler must not depend on them.
            this.DeleteRowToolStripMenuItem_Click(null, null);
        }

        private void WhichToShowComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int myValue;

            lock (logic.ssLock)
            {
                myValue = logic.settings.WhichToShow;
            }

            // Settings are only written and the change event fired when the index really differs,
            // so a selection that puts back the stored value raises no event.
            if (this.WhichToShowComboBox.SelectedIndex != myValue)
            {
                lock (logic.ssLock)
                {
                    logic.settings.WhichToShow = this.WhichToShowComboBox.SelectedIndex;
                }

                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Stacks the visible charts top to bottom in both panels, giving them equal heights with a
        /// one-pixel overlap. Only the chart at the last control index receives the leftover height
        /// and the "Time (minutes)" X caption. For example, a 300-pixel panel with 3 visible charts
        /// gives newHeight 100 and lastHeight 300 - 99*3 = 3, so the charts sit at y = 0, 99 and
        /// 198.
        /// </summary>
        public void ResizeMeasureCharts()
        {
            int numVisible = 0;

            for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
            {
                if (MeasuresSplitContainer.Panel1.Controls[i].Visible)
                {
                    numVisible++;
                }
            }

            // Returning here avoids dividing by zero when every chart is hidden.
            if (numVisible == 0) { return; }

            int newHeight = MeasuresSplitContainer.Panel1.Size.Height / numVisible;
            // This is the height left after the one-pixel overlaps. The last chart adds it to
            // newHeight.
            int lastHeight = MeasuresSplitContainer.Panel1.Size.Height - ((newHeight - 1) * numVisible);
            int index = 0;

            Size newSize;
            Size newSizeShifted;

            for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
            {
                if (MeasuresSplitContainer.Panel1.Controls[i].Visible)
                {
                    if (index != numVisible - 1)
                    {
                        newSize = new Size(MeasuresSplitContainer.Panel1.Size.Width, newHeight);
                        newSizeShifted = new Size(MeasuresSplitContainer.Panel2.Size.Width, newHeight);
                    }
                    else
                    {
                        newSize = new Size(MeasuresSplitContainer.Panel1.Size.Width, newHeight + lastHeight);
                        newSizeShifted = new Size(MeasuresSplitContainer.Panel2.Size.Width, newHeight + lastHeight);
                    }

                    MeasuresSplitContainer.Panel1.Controls[i].Size = newSize;
                    MeasuresSplitContainer.Panel2.Controls[i].Size = newSizeShifted;
                    // The index counts only visible charts, so hidden charts leave no gap. A plain
                    // chart and its shifted partner share the same location in their own panels.
                    Point newLocation = new Point(0, (index++) * (newHeight - 1));
                    MeasuresSplitContainer.Panel1.Controls[i].Location = newLocation;
                    MeasuresSplitContainer.Panel2.Controls[i].Location = newLocation;

                    if (index == numVisible)
                    {
                        ((Axis)((XYGraph)MeasuresSplitContainer.Panel1.Controls[i]).XAxes[0]).Caption = "Time (minutes)";
                        ((Axis)((XYGraph)MeasuresSplitContainer.Panel2.Controls[i]).XAxes[0]).Caption = "Time (minutes)";
                    }
                    else
                    {
                        ((Axis)((XYGraph)MeasuresSplitContainer.Panel1.Controls[i]).XAxes[0]).Caption = String.Empty;
                        ((Axis)((XYGraph)MeasuresSplitContainer.Panel2.Controls[i]).XAxes[0]).Caption = String.Empty;
                    }
                }
            }
        }

        public ContextMenuStrip GetNewMenuStrip()
        {
            // The strip is added to the form's components container, so it is disposed together
            // with the form.
            return new ContextMenuStrip(this.components);
        }

        #endregion

        #region Support Functions

        #region Form Events

        /// <summary>
        /// Toggles the measure editing panel, swaps the button text and records the panel's
        /// visibility in CursorTableVisible, then fires the settings change.
        /// </summary>
        private void EditEPMeasuresButton_Click(object sender, EventArgs e)
        {
            if (MainSplitContainer.Panel2Collapsed)
            {
                MainSplitContainer.Panel2Collapsed = false;
                EditEPMeasuresButton.Text = "Hide Measures";
                logic.settings.CursorTableVisible = true;
            }
            else
            {
                MainSplitContainer.Panel2Collapsed = true;
                EditEPMeasuresButton.Text = "Edit Measures";
                logic.settings.CursorTableVisible = false;
            }
            FireSettingsChanged();
        }

        private void ExtractEPMeasuresGui_Load(object sender, EventArgs e)
        {
            // Lays the charts out first, then highlights the selected pair and places the trace
            // cursors.
            this.ResizeMeasureCharts();
            this.UpdateMeasureCharts();
        }

        /// <summary>
        /// The sender may be either a plain or a shifted chart. Because both panels keep the same
        /// order, its index within its own panel is the measure index. A sender found in neither
        /// panel is ignored.
        /// </summary>
        public void MeasureScatterGraph_Click(object sender, EventArgs e)
        {
            int selectedMeasure = -1;
            if (MeasuresSplitContainer.Panel1.Controls.Contains((ScatterGraph)sender))
            {
                selectedMeasure = MeasuresSplitContainer.Panel1.Controls.IndexOf((ScatterGraph)sender);
            }
            else if (MeasuresSplitContainer.Panel2.Controls.Contains((ScatterGraph)sender))
            {
                selectedMeasure = MeasuresSplitContainer.Panel2.Controls.IndexOf((ScatterGraph)sender);
            }
            if (selectedMeasure == -1) 
            {
                return; 
            }
            lock (logic.ssLock)
            {
                logic.settings.SelectedMeasure = selectedMeasure;
            }
            // Selects column 1 of the matching grid row so the grid shows the same measure as the
            // charts. The cell is only set when it is not already selected.
            if (!this.EPMeasureGridView.Rows[selectedMeasure].Cells[1].Selected)
            {
                this.EPMeasureGridView.Rows[selectedMeasure].Cells[1].Selected = true;
            }
            this.UpdateMeasureCharts();
            this.UpdateMeasureTables();
        }

        /// <summary>
        /// Moves the highlight to the selected chart pair, colours the trace cursors and every plot
        /// with their measure's colour, and shows the third time cursor only for measure types that
        /// use it. It then places cursors 0–2 from the stored measure values for the current
        /// channel and cursors 3–5 at those values plus Shift_ms, floored at 0.
        /// </summary>
        public void UpdateMeasureCharts()
        {
            // The two last-highlighted fields are always set or cleared together, so checking one
            // of them is enough.
            if (lastDoubleClicked != null)
            {
                lastDoubleClicked.BackColor = SystemColors.Control;
                lastDoubleClickedShifted.BackColor = SystemColors.Control;
            }

            int channel;
            double shift;
            int selectedMeasure;
            Measure measure;
            lock (logic.ssLock)
            {
                selectedMeasure = logic.settings.SelectedMeasure;
                shift = logic.settings.Shift_ms;
                channel = logic.settings.Channel;

                // Returning inside the lock block releases the lock. With no measures, the cursors
                // and highlight are left as they are.
                if (logic.settings.MyMeasures.NumMeasures == 0)
                {
                    return;
                }

                // A copy is taken under the lock so the rest of the method can read it without
                // holding ssLock.
                measure = logic.settings.MyMeasures.GetMeasure_cpy(selectedMeasure);
            }

            if (MeasuresSplitContainer.Panel1.Controls.Count != 0)
            {
                ScatterGraph scatterGraph1 = (ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selectedMeasure];
                ScatterGraph scatterGraph2 = (ScatterGraph)MeasuresSplitContainer.Panel2.Controls[selectedMeasure];

                scatterGraph1.BackColor = Magic.ColorControlDarker;
                scatterGraph2.BackColor = Magic.ColorControlDarker;

                lastDoubleClicked = scatterGraph1;
                lastDoubleClickedShifted = scatterGraph2;
            }
            else
            {
                lastDoubleClicked = null;
                lastDoubleClickedShifted = null;
            }

            Color lineColor;
            // Colours cycle through the palette by measure index. With four colours, for example,
            // measure 5 gets colour 1.
            lineColor = Magic.Display.EPLineColors[selectedMeasure % Magic.Display.EPLineColors.Length];

            AcquiredScatterGraph.Cursors[0].Color = lineColor;
            AcquiredScatterGraph.Cursors[1].Color = lineColor;
            AcquiredScatterGraph.Cursors[2].Color = lineColor;
            AcquiredScatterGraph.Cursors[3].Color = lineColor;
            AcquiredScatterGraph.Cursors[4].Color = lineColor;
            AcquiredScatterGraph.Cursors[5].Color = lineColor;

            for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
            {
                lineColor = Magic.Display.EPLineColors[i % Magic.Display.EPLineColors.Length];

                ScatterGraph scatterGraph1 = (ScatterGraph)MeasuresSplitContainer.Panel1.Controls[i];
                scatterGraph1.Plots[0].LineColor = lineColor;
                scatterGraph1.Plots[0].PointColor = lineColor;

                ScatterGraph scatterGraph2 = (ScatterGraph)MeasuresSplitContainer.Panel2.Controls[i];
                scatterGraph2.Plots[0].LineColor = lineColor;
                scatterGraph2.Plots[0].PointColor = lineColor;
            }

            // Only these types use the third time cursor, so for all other types it is hidden.
            if (measure.Type == EPMeasures.MeasureTypes.AreaPopSpike
                || measure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum
                || measure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum
                || measure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum
                || measure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum)
            {
                AcquiredScatterGraph.Cursors[2].Visible = true;
            }
            else
            {
                AcquiredScatterGraph.Cursors[2].Visible = false;
            }

            // The shifted third cursor's visibility is only updated when the shift is nonzero.
            // With a zero shift it keeps whatever visibility it already had.
            if (shift != 0)
            {
                if (measure.Type == EPMeasures.MeasureTypes.AreaPopSpike
                    || measure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum
                    || measure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum
                    || measure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum
                    || measure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum)
                {
                    AcquiredScatterGraph.Cursors[5].Visible = true;
                }
                else
                {
                    AcquiredScatterGraph.Cursors[5].Visible = false;
                }
            }

            AcquiredScatterGraph.Cursors[0].XPosition = measure.GetCursor(channel, 1);
            AcquiredScatterGraph.Cursors[1].XPosition = measure.GetCursor(channel, 2);
            AcquiredScatterGraph.Cursors[2].XPosition = measure.GetCursor(channel, 3);

            // Each shifted cursor is its plain cursor plus shift, floored at 0. For example, a
            // stored value of 3 ms with a shift of -5 gives -2, which becomes 0.
            AcquiredScatterGraph.Cursors[3].XPosition = (measure.GetCursor(channel, 1) + shift) < 0 ? 0 : (measure.GetCursor(channel, 1) + shift);
            AcquiredScatterGraph.Cursors[4].XPosition = (measure.GetCursor(channel, 2) + shift) < 0 ? 0 : (measure.GetCursor(channel, 2) + shift);
            AcquiredScatterGraph.Cursors[5].XPosition = (measure.GetCursor(channel, 3) + shift) < 0 ? 0 : (measure.GetCursor(channel, 3) + shift);
            // Usually all six positions now match the stored values and the handler returns early.
            // When a shifted cursor was floored at 0 it no longer matches, so the handler rebuilds
            // its plain cursor from it. With a stored left of 3 and a shift of -5, left becomes 0
            // - (-5) = 5 and that value is stored.
            AcquiredScatterGraph_CursorChanged(null, null);
        }

        /// <summary>
        /// Only the first cursor found to differ from the stored values is handled, checked in
        /// order left, mid, right, then the shifted cursors. It is clamped at 0 and its partner is
        /// derived from shift. If the partner would go negative, both are pushed up so the partner
        /// sits at 0. The cursors are then reordered and written back, and only the plain positions
        /// are stored.
        /// </summary>
        private void AcquiredScatterGraph_CursorChanged(object sender, EventArgs e)
        {
            int channel;
            int selectedMeasure;
            double shift;
            Measure measure;

            lock (logic.ssLock)
            {
                if (logic.settings.MyMeasures.NumMeasures <= 0) { return; }
                channel = logic.settings.Channel;
                selectedMeasure = logic.settings.SelectedMeasure;
                shift = logic.settings.Shift_ms;
                measure = logic.settings.MyMeasures.GetMeasure_cpy(selectedMeasure);
            }
            double left = AcquiredScatterGraph.Cursors[0].XPosition;
            double mid = AcquiredScatterGraph.Cursors[1].XPosition;
            double right = AcquiredScatterGraph.Cursors[2].XPosition;
            double Shift_Left = AcquiredScatterGraph.Cursors[3].XPosition;
            double Shift_Mid = AcquiredScatterGraph.Cursors[4].XPosition;
            double Shift_Right = AcquiredScatterGraph.Cursors[5].XPosition;
            // For example, with a shift of -5 and left dragged to 2, Shift_Left is -3. Left
            // therefore becomes 2 - (-3) = 5 and Shift_Left becomes 0, so a plain cursor cannot go
            // below -shift.
            if (left != measure.GetCursor(channel, 1))
            {
                left = (left < 0) ? 0 : left;
                Shift_Left = (left + shift);
                if (Shift_Left < 0)
                {
                    left = left - Shift_Left;
                    Shift_Left = 0;
                }
            }
            else if (mid != measure.GetCursor(channel, 2))
            {
                mid = (mid < 0) ? 0 : mid;
                Shift_Mid = (mid + shift);
                if (Shift_Mid < 0)
                {
                    mid = mid - Shift_Mid;
                    Shift_Mid = 0;
                }
            }
            else if (right != measure.GetCursor(channel, 3))
            {
                right = (right < 0) ? 0 : right;
                Shift_Right = (right + shift);
                if (Shift_Right < 0)
                {
                    right = right - Shift_Right;
                    Shift_Right = 0;
                }
            }
            else if (Shift_Left != (measure.GetCursor(channel, 1) + shift))
            {
                Shift_Left = (Shift_Left < 0) ? 0 : Shift_Left;
                left = (Shift_Left - shift);
                if (left < 0)
                {
                    Shift_Left = Shift_Left - left;
                    left = 0;
                }
            }
            else if (Shift_Mid != (measure.GetCursor(channel, 2) + shift))
            {
                Shift_Mid = (Shift_Mid < 0) ? 0 : Shift_Mid;
                mid = (Shift_Mid - shift);
                if (mid < 0)
                {
                    Shift_Mid = Shift_Mid - mid;
                    mid = 0;
                }
            }
            else if (Shift_Right != (measure.GetCursor(channel, 3) + shift))
            {
                Shift_Right = (Shift_Right < 0) ? 0 : Shift_Right;
                right = (Shift_Right - shift);
                if (right < 0)
                {
                    Shift_Right = Shift_Right - right;
                    right = 0;
                }
            }
            else
            {
                // Nothing has moved, so nothing is written and no settings event is fired.
                return;
            }

            double temp = 0;
            double temp2 = 0;

            // Plain and shifted values are swapped as pairs, so each shifted cursor stays shift
            // away from its plain cursor. For example, left 8 and mid 6 become left 6 and mid 8.
            if (left > mid) //switch them
            {
                temp = mid;
                temp2 = Shift_Mid;
                mid = left;
                Shift_Mid = Shift_Left;
                left = temp;
                Shift_Left = temp2;
            }

            if (measure.Type == EPMeasures.MeasureTypes.AreaPopSpike
                || measure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum
                || measure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum
                || measure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum
                || measure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum)
            {

                // The mid/right order is only enforced for the types that show the third cursor.
                // For the other types the right cursor is hidden and is left unordered.
                if (mid > right)
                {
                    temp = right;
                    temp2 = Shift_Right;
                    right = mid;
                    Shift_Right = Shift_Mid;
                    mid = temp;
                    Shift_Mid = temp2;

                    if (left > mid)
                    {
                        temp = mid;
                        temp2 = Shift_Mid;
                        mid = left;
                        Shift_Mid = Shift_Left;
                        left = temp;
                        Shift_Left = temp2;
                    }
                }
            }

            AcquiredScatterGraph.Cursors[0].XPosition = left;
            AcquiredScatterGraph.Cursors[1].XPosition = mid;
            AcquiredScatterGraph.Cursors[2].XPosition = right;
            AcquiredScatterGraph.Cursors[3].XPosition = Shift_Left;
            AcquiredScatterGraph.Cursors[4].XPosition = Shift_Mid;
            AcquiredScatterGraph.Cursors[5].XPosition = Shift_Right;

            // Only the plain positions are stored. The shifted positions are always rebuilt as
            // plain plus Shift_ms by UpdateMeasureCharts.
            lock (logic.ssLock)
            {
                logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).SetCursor(channel, 1, left);
                logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).SetCursor(channel, 2, mid);
                logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).SetCursor(channel, 3, right);

            }
            // The tables are refreshed and listeners notified only after the new positions are
            // stored, so both see the updated measure.
            this.UpdateMeasureTables();
            FireSettingsChanged();
        }


        private void YCursorsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Cursors 6 and 7 are the Y cursors, and the checkbox shows or hides them together.
            AcquiredScatterGraph.Cursors[6].Visible = this.YCursorsCheckBox.Checked;
            AcquiredScatterGraph.Cursors[7].Visible = this.YCursorsCheckBox.Checked;
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                int numMeasures = logic.settings.MyMeasures.NumMeasures;
            }

            // A new measure always starts as an AmplitudeMaximum measure.
            this.AddMeasure(EPMeasures.MeasureTypes.AmplitudeMaximum);
        }
        #endregion

        #endregion    
    }
}
