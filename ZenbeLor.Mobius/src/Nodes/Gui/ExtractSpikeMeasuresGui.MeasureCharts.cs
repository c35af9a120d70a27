/*
 * Drives the chart side of the spike-measure window. It shows a scatter graph of the acquired
 * trace with draggable cursors. Below it sits a stack of per-measure charts, where Panel1 chart i
 * (unshifted), Panel2 chart i (shifted) and row i of EPMeasureGridView all describe measure i.
 * Handlers read settings under logic.ssLock, update controls outside it, and write back under the
 * lock before calling FireSettingsChanged. Loading or selecting a chart runs UpdateMeasureCharts,
 * which places the cursors from the stored measure and then calls
 * AcquiredScatterGraph_CursorChanged to reconcile the shifted cursors, the cursor order and the
 * stored values. Clipboard handlers export channel data, chart values or chart images.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

using ZenbeLor.Mobius.Logic;


namespace ZenbeLor.Mobius.Nodes.Gui
{
    /// <summary>
    /// Evoked Potential Measures
    /// </summary>
    public partial class ExtractSpikeMeasuresGui : BaseNodeGui
    {
        #region Method

        /// <summary>
        /// Returns the 0-based channel to display after making ChannelSelectionComboBox list
        /// exactly the active channels as 1-based numbers. If the given channel is no longer
        /// listed, the first listed channel is written into settings and returned instead.
        /// </summary>
        private int UpdateChannelSelector(int channel)
        {
            #region Update the channel selector

            bool[] ActiveChannels;
            lock (logic.ssLock)
            {
                // Without the active-channel copy there is nothing to compare against, so the
                // caller's channel comes back unchanged and the combo box is left as it is.
                if (logic.settings.ActiveChannels_cpy == null) return channel;

                /** Update the channel options in the channel selection combo box */
                ActiveChannels = logic.settings.ActiveChannels_cpy;
            }

            // Locking on the combo box serializes this rebuild with any other block that locks the
            // same control.
            lock (ChannelSelectionComboBox)
            {
                // Any mismatch between an active flag and the list contents sets clear, and one
                // mismatch rebuilds the whole list. Example: flags {true, false, true} against
                // items {1, 2, 3} mismatch at index 1, because channel 2 is listed but inactive,
                // so the list becomes {1, 3}.
                bool clear = false;
                /** Check for removed channels */
                for (int i = 0; i < ActiveChannels.Length; i++)
                {
                    if (ActiveChannels[i] == false)
                    {
                        if (ChannelSelectionComboBox.Items.Contains(i + 1))
                        {
                            clear = true;
                            break;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (ChannelSelectionComboBox.Items.Contains(i + 1))
                        {
                            continue;
                        }
                        else
                        {
                            clear = true;
                            break;
                        }
                    }
                }
                /** Arrange the list of visible channels if new channel added or removed */
                if (clear == true)
                {
                    // Rebuilding from scratch keeps the items in ascending channel order.
                    ChannelSelectionComboBox.Items.Clear();
                    for (int i = 0; i < ActiveChannels.Length; i++)
                    {
                        if (ActiveChannels[i] == false) continue;
                        ChannelSelectionComboBox.Items.Add(i + 1);
                    }
                }
                /** Make sure that selected channel is also visible */
                if (ChannelSelectionComboBox.Items.Count > 0 && ChannelSelectionComboBox.Items.Contains(channel + 1) == false)
                {
                    // The fallback takes item 0, parses its 1-based text and subtracts one, then
                    // stores the result so logic and GUI agree. Example: items {3, 5} with channel
                    // 0 make settings.Channel 2.
                    lock (logic.ssLock)
                    {
                        logic.settings.Channel = int.Parse(ChannelSelectionComboBox.Items[0].ToString()) - 1;
                        channel = logic.settings.Channel;
                    }
                    // Index 0 is the item whose channel was just stored; it is selected after the
                    // settings lock has been released.
                    ChannelSelectionComboBox.SelectedIndex = 0;
                }
            }

            return channel;

            #endregion
        }

        /// <summary>
        /// Copies the acquired graph as an image; any exception is only logged through PDebug and
        /// does not leave the handler.
        /// </summary>
        public void CopyAcquiredImageToClipboardToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                AcquiredScatterGraph.ToClipboard();
            }
            catch(Exception ex)
            {
                ZenbeLor.Tools.Diagnostics.PDebug.Tag(this, ex.Message);
            }
        }

        /// <summary>
        /// Puts the selected channel's samples from every FIFO element on the clipboard, one value
        /// per line, in FIFO order.
        /// </summary>
        public void CopyAcquiredDataToClipboardToolStripMenuItem1_Click(object sender, System.EventArgs e)
        {
            int channel = -1;
            // The channel is held 1-based here and turned back into a column index with channel -
            // 1 when the data matrix is read.
            lock (logic.ssLock) channel = logic.settings.Channel + 1;

            double[] channelvalues;
            // dataLock is held across both the size count and the copy, so under that lock the
            // FIFO stays the same between sizing the array and filling it.
            lock (logic.dataLock)
            {
                Med64DataFifo fifo = logic.Med64DataFifo_ref;
                // A missing or empty FIFO returns before the clipboard is cleared, so its old
                // contents stay.
                if (fifo == null || fifo.Length == 0) return;

                int num = 0;
                // The first pass sums the XValues lengths so channelvalues is allocated once.
                // Example: elements with 3 and 4 samples give 7 values.
                for (int i = 0; i < fifo.Length; ++i) num += fifo.GetElementAt(i).XValues.Length;

                channelvalues = new double[num];
                int z = 0;
                for (int i = 0; i < fifo.Length; ++i)
                {
                    double[] xvalues = fifo.GetElementAt(i).XValues;
                    double[,] datamatrix = fifo.GetElementAt(i).DataMatrix;
                    for (int j = 0; j < xvalues.Length; ++j)
                    {
                        // DataMatrix rows are samples aligned with XValues, and its columns are
                        // channels.
                        channelvalues[z] = datamatrix[j, channel - 1];
                        z += 1;
                    }
                }

            }

            // Clipboard work runs after the data lock has been released.
            Clipboard.Clear();
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < channelvalues.Length; ++i)
            {
                builder.Append(channelvalues[i]);
                builder.Append("\n");
            }

            if (builder != null) Clipboard.SetDataObject(builder.ToString());
        }

        /// <summary>
        /// Exports the selected measure's Y values from its Panel1 chart and then from its Panel2
        /// chart, each block headed by that plot's Y axis caption.
        /// </summary>
        public void CopyAmplitudeDataToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int selectedIndex = -1;
            lock (logic.ssLock)
            {
                selectedIndex = logic.settings.SelectedMeasure;
                // An out-of-range selection, including -1, returns before the clipboard is
                // touched.
                if (selectedIndex < 0 || selectedIndex >= logic.settings.MyMeasures.NumMeasures) return;
            }
            Clipboard.Clear();

            // Only the first plot of the Panel1 chart is tested for XYPlot; the Panel2 chart at
            // the same index is read without that test.
            if (((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selectedIndex]).Plots[0] is XYPlot == false) return;

            double[] yValues = ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selectedIndex]).Plots[0].GetYData();  //Amplitude
            double[] yValues2 = ((ScatterGraph)MeasuresSplitContainer.Panel2.Controls[selectedIndex]).Plots[0].GetYData();  //Amplitude (shifted)

            if (yValues == null || yValues2 == null) return;

            StringBuilder charbox = new StringBuilder();

            charbox.Append(((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selectedIndex]).Plots[0].YAxis.Caption + "\n");  //Amplitude
            for (int y = 0; y < yValues.Length; y++)
            {                
                charbox.Append(yValues[y]);
                charbox.Append("\n");
            }

            // The second block, preceded by a blank line, is written only when it has values. An
            // empty first chart still produces its caption line.
            if (yValues2.Length > 0)
            {
                charbox.Append("\n" + ((ScatterGraph)MeasuresSplitContainer.Panel2.Controls[selectedIndex]).Plots[0].YAxis.Caption + "\n");  //Amplitude (shifted)
                for (int y = 0; y < yValues2.Length; y++)
                {
                    charbox.Append(yValues2[y]);
                    charbox.Append("\n");
                }
            }

            if (charbox != null) Clipboard.SetDataObject(charbox.ToString());
        }

        /// <summary>
        /// Clears the clipboard before the selection check, so an invalid selection leaves the
        /// clipboard empty rather than unchanged.
        /// </summary>
        public void CopyAmpltudeImageToClipboardToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            Clipboard.Clear();

            int selectedIndex = -1;
            lock (logic.ssLock)
            {
                selectedIndex = logic.settings.SelectedMeasure;
                if (selectedIndex < 0 || selectedIndex >= logic.settings.MyMeasures.NumMeasures) return;
            }
            
            ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selectedIndex]).ToClipboard();
        }

        /// <summary>
        /// Works the same way as the unshifted image copy, but uses the Panel2 chart at the
        /// selected index.
        /// </summary>
        private void shiftedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clipboard.Clear();

            int selectedIndex = -1;
            lock (logic.ssLock)
            {
                selectedIndex = logic.settings.SelectedMeasure;
                if (selectedIndex < 0 || selectedIndex >= logic.settings.MyMeasures.NumMeasures) return;
            }

            ((ScatterGraph)MeasuresSplitContainer.Panel2.Controls[selectedIndex]).ToClipboard();
        }

        public void HideMeasureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int selectedIndex = -1;
            lock (logic.ssLock)
            {
                selectedIndex = logic.settings.SelectedMeasure;
            }

            // Reuses the grid's cell handler by simulating a click in column 3 of the selected
            // measure's row, so hiding follows the same path as the grid button; no range check is
            // made here.
            EPMeasureGridView_CellContentClick(null, new DataGridViewCellEventArgs(3, selectedIndex));   //performs same function as button
        }

        public void DeleteMeasureToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Delegates to the grid's delete-row handler with a null sender and null arguments.
            DeleteRowToolStripMenuItem_Click(null, null);
        }
        /// <summary>
        /// Writes the choice into settings and fires a change only when it differs from the stored
        /// value, so setting the combo box to the current value sends no notification.
        /// </summary>
        private void WhichToShowComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int whichToShow;
            lock (logic.ssLock)
            {
                whichToShow = logic.settings.WhichToShow;
            }

            if (WhichToShowComboBox.SelectedIndex != whichToShow)
            {
                lock (logic.ssLock)
                {
                    logic.settings.WhichToShow = WhichToShowComboBox.SelectedIndex;
                }

                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Stacks the visible measure charts from top to bottom. Each Panel1 chart and its Panel2
        /// partner get the same height and Y position, and only the bottom pair shows the X
        /// caption.
        /// </summary>
        public void ResizeMeasureCharts()
        {
            /** Number of shown measures -> used for resizing measure chart controls */
            int visable = 0;
            for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++) if (MeasuresSplitContainer.Panel1.Controls[i].Visible) visable++;

            // With no visible chart there is nothing to lay out, and this guard also keeps the
            // height division below from dividing by zero.
            if (visable == 0) return;

            int SplitContainerPanel1_Height = MeasuresSplitContainer.Panel1.Size.Height / visable;
            // Neighbours are placed h - 1 apart, so adjacent charts share one pixel row, and the
            // remainder is added to the last chart only. Example: a panel height of 100 with 3
            // visible charts gives h = 33, tops at 0, 32 and 64, and a remainder of 100 - 32 * 3 =
            // 4, so the last chart is 37 high.
            int SplitContainerPanel1_Height_Reminder = MeasuresSplitContainer.Panel1.Size.Height - ((SplitContainerPanel1_Height - 1) * visable);

            int index = 0;
            for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
            {
                // Hidden charts keep their size and position and don't advance index, so the
                // visible charts close up.
                if (MeasuresSplitContainer.Panel1.Controls[i].Visible == false) continue;

                Size amplitude_controlsize;
                Size amp_shifted_controlsize;
                if (index != visable - 1)
                {
                    amplitude_controlsize = new Size(MeasuresSplitContainer.Panel1.Size.Width, SplitContainerPanel1_Height);
                    amp_shifted_controlsize = new Size(MeasuresSplitContainer.Panel2.Size.Width, SplitContainerPanel1_Height);
                }
                else    //last visible one, add the painting reminder
                {
                    amplitude_controlsize = new Size(MeasuresSplitContainer.Panel1.Size.Width, SplitContainerPanel1_Height + SplitContainerPanel1_Height_Reminder);
                    amp_shifted_controlsize = new Size(MeasuresSplitContainer.Panel2.Size.Width, SplitContainerPanel1_Height + SplitContainerPanel1_Height_Reminder);
                }
                MeasuresSplitContainer.Panel1.Controls[i].Size = amplitude_controlsize;
                // The Panel2 chart at the same index gets the matching size. Both panels must
                // therefore hold the same number of charts in the same order.
                MeasuresSplitContainer.Panel2.Controls[i].Size = amp_shifted_controlsize;

                Point amplitude_controlpoint = new Point(0, index * (SplitContainerPanel1_Height - 1));
                MeasuresSplitContainer.Panel1.Controls[i].Location = amplitude_controlpoint;
                MeasuresSplitContainer.Panel2.Controls[i].Location = amplitude_controlpoint;

                // Only the bottom visible pair shows the time caption, so the stack reads as one
                // shared X axis.
                if (index == visable - 1)
                {
                    ((XYGraph)MeasuresSplitContainer.Panel1.Controls[i]).XAxes[0].Caption = "Time (minutes)";
                    ((XYGraph)MeasuresSplitContainer.Panel2.Controls[i]).XAxes[0].Caption = "Time (minutes)";
                }
                else
                {
                    ((XYGraph)MeasuresSplitContainer.Panel1.Controls[i]).XAxes[0].Caption = string.Empty;
                    ((XYGraph)MeasuresSplitContainer.Panel2.Controls[i]).XAxes[0].Caption = string.Empty;
                }

                index++;
            }
        }

        public ContextMenuStrip GetNewMenuStrip()
        {
            // Menus built here are registered in this.components, which ties their disposal to
            // that container.
            return new ContextMenuStrip(this.components);
        }

        /// <summary>
        /// Toggles the measure editor panel and keeps the button text and the persisted
        /// CursorTableVisible flag in step with it.
        /// </summary>
        private void EditEPMeasuresButton_Click(object sender, EventArgs e)
        {
            if (MainSplitContainer.Panel2Collapsed)
            {
                MainSplitContainer.Panel2Collapsed = false;
                EditEPMeasuresButton.Text = "Hide Measures";                
                lock (logic.ssLock) logic.settings.CursorTableVisible = true;
            }
            else
            {
                MainSplitContainer.Panel2Collapsed = true;
                EditEPMeasuresButton.Text = "Edit Measures";
                lock (logic.ssLock) logic.settings.CursorTableVisible = false;                
            }

            FireSettingsChanged();
        }

        private void ExtractEPMeasuresGui_Load(object sender, EventArgs e)
        {
            // Layout runs first so the charts already have their final sizes when colors,
            // highlight and cursors are applied.
            ResizeMeasureCharts();
            UpdateMeasureCharts();
        }

        /// <summary>
        /// Maps the clicked chart, from either panel, to its index and makes it the selected
        /// measure. The same index selects the matching row in EPMeasureGridView.
        /// </summary>
        public void MeasureScatterGraph_Click(object sender, EventArgs e)
        {
            int index = -1;
            if (MeasuresSplitContainer.Panel1.Controls.Contains((ScatterGraph)sender))
            {
                index = MeasuresSplitContainer.Panel1.Controls.IndexOf((ScatterGraph)sender);
            }
            else if (MeasuresSplitContainer.Panel2.Controls.Contains((ScatterGraph)sender))
            {
                index = MeasuresSplitContainer.Panel2.Controls.IndexOf((ScatterGraph)sender);
            }

            // A sender found in neither panel gives -1 and is ignored.
            if (index < 0) return;

            lock (logic.ssLock)
            {
                logic.settings.SelectedMeasure = index;
            }

            // Cell 1 of the matching grid row is selected so the grid and the charts point at the
            // same measure.
            if (EPMeasureGridView.Rows[index].Cells[1].Selected == false) EPMeasureGridView.Rows[index].Cells[1].Selected = true;

            UpdateMeasureCharts();
            UpdateMeasureTables();
        }

        /** Makes sure that all changes of the measures are reflected on the screen,
         e.g. when the gui is loaded or the selected measure is changed */
        public void UpdateMeasureCharts()
        {
            /** Changes color of last double clicked scattergraph back to normal */
            if (lastDoubleClicked != null)
            {
                // Both charts of the previously highlighted pair return to the default color
                // before the new pair is highlighted.
                lastDoubleClicked.BackColor = System.Windows.Forms.Control.DefaultBackColor;
                lastDoubleClickedShifted.BackColor = System.Windows.Forms.Control.DefaultBackColor;
            }

            /** Update selected measure gui */

            int channel;
            double msOffset;            
            int selectedIndex;                        
            Measure selectedMeasure = null;
            ScatterGraph selectedScatter, selectedShiftedScatter;
            // Settings are read once under ssLock, and the measure returned by GetMeasure_cpy is
            // used for the rest of the method after the lock is released.
            lock (logic.ssLock)
            {
                selectedIndex = logic.settings.SelectedMeasure;
                msOffset = logic.settings.Shift_ms;
                channel = logic.settings.Channel;

                // With no measures there is nothing to highlight or place cursors for; the old
                // highlight has already been reset above.
                if (logic.settings.MyMeasures.NumMeasures == 0) return;
                selectedMeasure = logic.settings.MyMeasures.GetMeasure_cpy(selectedIndex);
            }

            /** Update selected measure */
            if (MeasuresSplitContainer.Panel1.Controls.Count != 0)
            {
                // The pair at the selected index is darkened and remembered, so the next call can
                // restore its color.
                selectedScatter = (ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selectedIndex];
                selectedShiftedScatter = (ScatterGraph)MeasuresSplitContainer.Panel2.Controls[selectedIndex];
                selectedScatter.BackColor = Magic.ColorControlDarker;
                selectedShiftedScatter.BackColor = Magic.ColorControlDarker;
                lastDoubleClicked = selectedScatter;
                lastDoubleClickedShifted = selectedShiftedScatter;
            }
            else
            {
                lastDoubleClicked = null;
                lastDoubleClickedShifted = null;
            }

            /** Update graph 1 Line cursor colors */
            Color cursorColor = Magic.Display.EPLineColors[selectedIndex % Magic.Display.EPLineColors.Length];
            // Cursors 0 through 6 take the selected measure's palette color. Colors cycle by
            // index; with 5 palette entries, measure 7 uses entry 2.
            AcquiredScatterGraph.Cursors[0].Color = cursorColor;
            AcquiredScatterGraph.Cursors[1].Color = cursorColor;
            AcquiredScatterGraph.Cursors[2].Color = cursorColor;
            AcquiredScatterGraph.Cursors[3].Color = cursorColor;
            AcquiredScatterGraph.Cursors[4].Color = cursorColor;
            AcquiredScatterGraph.Cursors[5].Color = cursorColor;
            AcquiredScatterGraph.Cursors[6].Color = cursorColor;
            // Each chart pair is drawn in the palette color for its own index, so a chart matches
            // the cursors shown while it is selected.
            for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
            {
                /** Line points color of the measure charts */
                cursorColor = Magic.Display.EPLineColors[i % Magic.Display.EPLineColors.Length];
                ScatterGraph scatterGraph = (ScatterGraph)MeasuresSplitContainer.Panel1.Controls[i];
                scatterGraph.Plots[0].LineColor = cursorColor;
                scatterGraph.Plots[0].PointColor = cursorColor;

                ScatterGraph scatterGraphShifted = (ScatterGraph)MeasuresSplitContainer.Panel2.Controls[i];
                scatterGraphShifted.Plots[0].LineColor = cursorColor;
                scatterGraphShifted.Plots[0].PointColor = cursorColor;
            }

            /** Change visibility of cursors based on the measure type */
            if (selectedMeasure.Type == EPMeasures.MeasureTypes.AreaPopSpike ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfSlopeCrossingHorizCursor)
                AcquiredScatterGraph.Cursors[2].Visible = true;
            else AcquiredScatterGraph.Cursors[2].Visible = false;

            // Cursor 5, the shifted partner of cursor 2, changes visibility only when a shift is
            // set; with a zero shift it keeps whatever visibility it had.
            if (msOffset != 0)
            {
                if (selectedMeasure.Type == EPMeasures.MeasureTypes.AreaPopSpike ||
                    selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum ||
                    selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax ||
                    selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin ||
                    selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin ||
                    selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax ||
                    selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum ||
                    selectedMeasure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum ||
                    selectedMeasure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum ||
                    selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfSlopeCrossingHorizCursor) AcquiredScatterGraph.Cursors[5].Visible = true;
                else AcquiredScatterGraph.Cursors[5].Visible = false;
            }

            // Cursor 6 is the horizontal cursor and is shown only for the two crossing measure
            // types.
            if (selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfCrossingHorizCursor ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfSlopeCrossingHorizCursor)
            {
                AcquiredScatterGraph.Cursors[6].Visible = true;
            }
            else AcquiredScatterGraph.Cursors[6].Visible = false;

            // Cursors 0 to 2 are the measure's X cursors 1 to 3 for the current channel. Cursors 3
            // to 5 are the same positions moved by Shift_ms and clamped at 0. Example: X cursor 1
            // at 2 with a shift of -5 puts cursor 3 at 0.
            AcquiredScatterGraph.Cursors[0].XPosition = selectedMeasure.GetXCursor(channel, 1);
            AcquiredScatterGraph.Cursors[1].XPosition = selectedMeasure.GetXCursor(channel, 2);
            AcquiredScatterGraph.Cursors[2].XPosition = selectedMeasure.GetXCursor(channel, 3);
            AcquiredScatterGraph.Cursors[3].XPosition = (selectedMeasure.GetXCursor(channel, 1) + msOffset) < 0 ? 0 : (selectedMeasure.GetXCursor(channel, 1) + msOffset);
            AcquiredScatterGraph.Cursors[4].XPosition = (selectedMeasure.GetXCursor(channel, 2) + msOffset) < 0 ? 0 : (selectedMeasure.GetXCursor(channel, 2) + msOffset);
            AcquiredScatterGraph.Cursors[5].XPosition = (selectedMeasure.GetXCursor(channel, 3) + msOffset) < 0 ? 0 : (selectedMeasure.GetXCursor(channel, 3) + msOffset);
            AcquiredScatterGraph.Cursors[6].YPosition = selectedMeasure.GetYCursor(channel, 1);

            // The cursor handler reconciles what was just placed. If a clamp moved a shifted
            // cursor, that cursor no longer equals the stored X plus the shift, so the handler
            // rederives the pair, reorders and stores it. Example: stored X 2 with shift -5 ends
            // with A at 5 and shifted A at 0. Otherwise the handler returns early.
            AcquiredScatterGraph_CursorChanged(null, null);
        }

        /// <summary>
        /// Finds the one cursor that moved by comparing the graph with the stored measure and
        /// realigns its shifted or unshifted partner. It then keeps A ≤ B, and B ≤ C where cursor C
        /// is used, and stores the unshifted positions and the Y cursor.
        /// </summary>
        private void AcquiredScatterGraph_CursorChanged(object sender, EventArgs e)
        {
            int channel;
            int index;
            double msOffset;
            Measure selectedMeasure;
            lock (logic.ssLock)
            {
                // With no measures there are no stored positions to compare against.
                if (logic.settings.MyMeasures.NumMeasures <= 0) return;
                channel = logic.settings.Channel;
                index = logic.settings.SelectedMeasure;
                msOffset = logic.settings.Shift_ms;
                selectedMeasure = logic.settings.MyMeasures.GetMeasure_cpy(index);
            }

            double cursorA = AcquiredScatterGraph.Cursors[0].XPosition;
            double cursorB = AcquiredScatterGraph.Cursors[1].XPosition;
            double cursorC = AcquiredScatterGraph.Cursors[2].XPosition;
            double cursorASB = AcquiredScatterGraph.Cursors[3].XPosition;
            double cursorBSB = AcquiredScatterGraph.Cursors[4].XPosition;
            double cursorCSB = AcquiredScatterGraph.Cursors[5].XPosition;
            double cursorYPositiom = AcquiredScatterGraph.Cursors[6].YPosition;

            /** Change the x of shifted cursors that moved with un-shifted cursors since there is no plot shift movement event */
            if (cursorA != selectedMeasure.GetXCursor(channel, 1))
            {
                // An unshifted cursor can't go below 0, and its partner follows at cursor plus
                // shift. If that partner would be negative, the unshifted cursor is pushed right
                // by the deficit. Example: with a shift of -5, A dragged to 3 gives a shifted A of
                // -2, so A becomes 5 and shifted A becomes 0.
                cursorA = cursorA < 0 ? 0 : cursorA;
                cursorASB = cursorA + msOffset;
                if (cursorASB < 0)
                {
                    cursorA -= cursorASB;
                    cursorASB = 0;
                }
            }
            else if (cursorB != selectedMeasure.GetXCursor(channel, 2))
            {
                cursorB = cursorB < 0 ? 0 : cursorB;
                cursorBSB = cursorB + msOffset;
                if (cursorBSB < 0)
                {
                    cursorB -= cursorBSB;
                    cursorBSB = 0;
                }
            }
            else if (cursorC != selectedMeasure.GetXCursor(channel, 3))
            {
                cursorC = cursorC < 0 ? 0 : cursorC;
                cursorCSB = cursorC + msOffset;
                if (cursorCSB < 0)
                {
                    cursorC -= cursorCSB;
                    cursorCSB = 0;
                }
            }
            else if (cursorASB != selectedMeasure.GetXCursor(channel, 1) + msOffset)
            {
                // A dragged shifted cursor uses the mirror rule: clamp it at 0, set its partner to
                // shifted minus shift, and push it right if the partner would be negative.
                // Example: with a shift of 5, shifted A dragged to 2 gives A of -3, so shifted A
                // becomes 5 and A becomes 0.
                cursorASB = cursorASB < 0 ? 0 : cursorASB;
                cursorA = cursorASB - msOffset;
                if (cursorA < 0)
                {
                    cursorASB -= cursorA;
                    cursorA = 0;
                }
            }
            else if (cursorBSB != selectedMeasure.GetXCursor(channel, 2) + msOffset)
            {
                cursorBSB = cursorBSB < 0 ? 0 : cursorBSB;
                cursorB = cursorBSB - msOffset;
                if (cursorB < 0)
                {
                    cursorBSB -= cursorB;
                    cursorB = 0;
                }
            }
            else if (cursorCSB != selectedMeasure.GetXCursor(channel, 3) + msOffset)
            {
                cursorCSB = cursorCSB < 0 ? 0 : cursorCSB;
                cursorC = cursorCSB - msOffset;
                if (cursorC < 0)
                {
                    cursorCSB -= cursorC;
                    cursorC = 0;
                }
            }
            else if (cursorYPositiom != selectedMeasure.GetYCursor(channel, 1)) { }
            else return;

            // Only the first difference, checked in the order A, B, C, shifted A, shifted B,
            // shifted C, Y, is handled. A Y-only change gets no X adjustment, and no difference at
            // all has already returned above.
            double tempPosition = 0.0f;
            double tempShiftedPosition = 0.0f;

            // Each swap carries the shifted partner with its cursor, so every pair keeps its
            // shift. Example: A at 8 and B at 4 become A at 4 and B at 8.
            if (cursorA > cursorB)
            {
                tempPosition = cursorB;
                tempShiftedPosition = cursorBSB;
                cursorB = cursorA;
                cursorBSB = cursorASB;
                cursorA = tempPosition;
                cursorASB = tempShiftedPosition;
            }
            if (selectedMeasure.Type == EPMeasures.MeasureTypes.AreaPopSpike ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum ||
                selectedMeasure.Type == EPMeasures.MeasureTypes.TimeOfSlopeCrossingHorizCursor)
            {
                // B and C are ordered only for the measure types that use cursor C, the same list
                // that makes cursor 2 visible in UpdateMeasureCharts.
                if (cursorB > cursorC)
                {
                    tempPosition = cursorC;
                    tempShiftedPosition = cursorCSB;
                    cursorC = cursorB;
                    cursorCSB = cursorBSB;
                    cursorB = tempPosition;
                    cursorBSB = tempShiftedPosition;
                }
            }

            // The graph is written back so the user sees the clamped and swapped positions.
            AcquiredScatterGraph.Cursors[0].XPosition = cursorA;
            AcquiredScatterGraph.Cursors[1].XPosition = cursorB;
            AcquiredScatterGraph.Cursors[2].XPosition = cursorC;
            AcquiredScatterGraph.Cursors[3].XPosition = cursorASB;
            AcquiredScatterGraph.Cursors[4].XPosition = cursorBSB;
            AcquiredScatterGraph.Cursors[5].XPosition = cursorCSB;

            lock (logic.ssLock)
            {
                // Only the unshifted X positions and the Y position are stored;
                // UpdateMeasureCharts rebuilds the shifted cursors from these plus Shift_ms.
                logic.settings.MyMeasures.GetMeasure_ref(index).SetXCursor(channel, 1, cursorA);
                logic.settings.MyMeasures.GetMeasure_ref(index).SetXCursor(channel, 2, cursorB);
                logic.settings.MyMeasures.GetMeasure_ref(index).SetXCursor(channel, 3, cursorC);                               
                logic.settings.MyMeasures.GetMeasure_ref(index).SetYCursor(channel, 1, cursorYPositiom);
            }
            
            // The tables are refreshed from the new positions before settings listeners are
            // notified.
            UpdateMeasureTables();            
            FireSettingsChanged();
        }

        private void YCursorsCheckBox_CheckedChanged(object sender, EventArgs e)
        {            
            // The two Y cursors, 6 and 7, are shown or hidden together; the next
            // UpdateMeasureCharts sets cursor 6 again according to the measure type.
            AcquiredScatterGraph.Cursors[6].Visible = YCursorsCheckBox.Checked;
            AcquiredScatterGraph.Cursors[7].Visible = YCursorsCheckBox.Checked;
        }

        private void AddButton_Click(object sender, EventArgs e)
        {
            int numMeasures;
            lock (logic.ssLock)
            {
                numMeasures = logic.settings.MyMeasures.NumMeasures;
            }
            // New measures start with the amplitude-maximum type and are added through AddMeasure.
            AddMeasure(EPMeasures.MeasureTypes.AmplitudeMaximum);
        }
        #endregion
    }

}
