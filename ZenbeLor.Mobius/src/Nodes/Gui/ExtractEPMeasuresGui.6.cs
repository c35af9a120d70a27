/*
 * Shows one channel's evoked-potential raw data, measures and phase-marker cursors, and passes the
 * user's edits back to the node's settings. Every read or write of node settings takes
 * logic.ssLock, and raw-data access takes logic.dataLock. The settings handlers copy values out
 * under the lock and then apply them to controls after the lock is released. Setting changes are
 * written into logic.settings and then announced with FireSettingsChanged.
 * UpdateDisplay_OnGuiThread keeps the channel list in step with the active channels, then redraws
 * the plots, cursors and tables.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public partial class ExtractEPMeasuresGui : BaseNodeGui
    {
        // cursor dragged with mouse in raw data plot
        private void newChart_CursorChanged(object sender, EventArgs e)
        {
            // The sender is the raw-data scatter graph, and its cursors line up by index with the
            // phase-marker list.
            NationalInstruments.UI.WindowsForms.ScatterGraph gui = sender as NationalInstruments.UI.WindowsForms.ScatterGraph;

            #region * paranoid check on cursors
            // Cursor i is matched to marker i, so a count mismatch would pair the wrong ones; the
            // event is dropped instead.
            lock (logic.ssLock)
            {
                if (logic.settings.PhaseMarkersList.List.Count != gui.Cursors.Count)
                {
                    PDebug.Tag(this, "Num cursors not equal to num phasemarkers.");
                    return;
                }
            }
            #endregion

            int i;

            // The cursor X axis is in minutes and markers store seconds, so the marker time is
            // divided by 60 before comparing. For example, a marker at 120 s sits at 2.0, and
            // dragging it to 2.5 calls MoveMarker(120, 150). Only the first cursor that differs is
            // handled per event. The same thread can re-enter ssLock, so the nested lock in
            // MoveMarker does not block.
            lock (logic.ssLock)
                for (i = 0; i < gui.Cursors.Count; i++)
                    if (logic.settings.PhaseMarkersList.List[i].TimeStamp_secs / 60 != gui.Cursors[i].XPosition)
                    {
                        MoveMarker(logic.settings.PhaseMarkersList.List[i].TimeStamp_secs, gui.Cursors[i].XPosition * 60);
                        UpdatePhaseCursors();
                        FireSettingsChanged();
                        break;
                    }
        }

        /// <summary>
        /// Looks up the marker by its old time and asks the logic to move it for the current
        /// channel and selected measure.
        /// </summary>
        private void MoveMarker(double prevTime_secs, double newTime_secs)
        {
            int index = 0;
            int chan;
            int selected;

            lock (logic.ssLock)
            {
                // Matching uses exact double equality, and the last match wins. If no marker
                // matches, index stays 0.
                foreach (Logic.PhaseMarkers.PhaseMarker m in logic.settings.PhaseMarkersList.List)
                {
                    if (m.TimeStamp_secs == prevTime_secs)
                    {
                        index = logic.settings.PhaseMarkersList.List.IndexOf(m);
                    }
                }
            }

            lock (logic.ssLock)
            {
                chan = logic.settings.Channel;
                selected = logic.settings.SelectedMeasure;
                logic.MovePhaseMarker(prevTime_secs, newTime_secs, chan, selected, index);
            }

        }

        private void MeasureHelpButton_Click(object sender, EventArgs e)
        {
            // The guide is looked up at a fixed install path. Process.Start opens the file with
            // whatever program Windows has associated with .html files.
            const string htmlFilePath = "C:/Program Files/ZenbeLor/Mobius/mobius_files/libraries/electrophysiology/user_guide/extract_ep_measures/extract_ep_measures.html";

            if (System.IO.File.Exists(htmlFilePath))
            {
                try
                {
                    Process.Start(htmlFilePath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Found User Guide file but failed to open it in browser: " + ex.Message);
                }
            }
            else
            {
                MessageBox.Show("Cannot find user guide at " + htmlFilePath);
            }
        }

        /// <summary>
        /// Mirrors logic.settings into the controls. The lock is held only while the values are
        /// copied into locals.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            double shift;
            int chan;
            int whichToShow;
            bool measuresVisible;
            bool xCursorLabelsVisible;
            bool autoScaleMeasures;
            bool averagingOn;
            int tracesValue;

            lock (logic.ssLock)
            {
                shift = logic.settings.Shift_ms;
                chan = logic.settings.Channel;
                whichToShow = logic.settings.WhichToShow;
                measuresVisible = logic.settings.CursorTableVisible;
                xCursorLabelsVisible = logic.settings.XCursorLabelsVisible;
                autoScaleMeasures = logic.settings.AutoScaleMeasures;
                averagingOn = logic.settings.AveragingOn;
                tracesValue = logic.settings.NumTracesAveraged;
            }

            // The channel is stored 0-based but shown 1-based, so channel 0 appears as "1".
            ChannelSelectionComboBox.Text = (chan + 1).ToString();
            WhichToShowComboBox.SelectedIndex = whichToShow;
            // A collapsed measures panel means the cursor table is hidden, and the button caption
            // offers the opposite action.
            MainSplitContainer.Panel2Collapsed = !measuresVisible;
            EditEPMeasuresButton.Text = MainSplitContainer.Panel2Collapsed ? "Edit Measures" : "Hide Measures";
            ShiftComboBox.Text = shift.ToString();
            SetShiftCursorVisibility(shift);
            AddMeasuresFromLogic();
            xCursorLabelsCheckBox.Checked = xCursorLabelsVisible;
            SetVisibilityOfXCursorLabels(xCursorLabelsVisible);
            AutoScaleCheckBox.Checked = autoScaleMeasures;
            AveragingOnCheckBox.Checked = averagingOn;
            TracesComboBox.Text = tracesValue.ToString();
            UpdateMeasureTables();
            UpdateMeasureCharts();
        }

        /// <summary>
        /// Commits edits still pending in the controls, such as a typed channel or shift and open
        /// grid cells, before the settings are read elsewhere.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
            ProcessNewChannel();
            UpdateShiftComboBox();
            EPMeasureGridView.EndEdit();
            EPCursorGridView.EndEdit();
        }

        protected override void UpdateDisplay_OnGuiThread()
        {
            int chan;
            bool[] activeChannels_cpy;

            lock (logic.ssLock)
            {
                chan = logic.settings.Channel;
                activeChannels_cpy = logic.settings.ActiveChannels_cpy;
            }

            // The channel list is only checked once the data FIFO holds something.
            lock (logic.dataLock)
            {
                if (logic.Med64DataFifo_ref.Length != 0)
                {
                    bool comboChanDenied = false;
                    // The list must rebuild if an inactive channel is listed or an active one is
                    // missing. With active [T, F, T], the items {1, 3} pass. The items {1, 2, 3}
                    // fail because 2 is listed but inactive, so the list is rebuilt as {1, 3}.
                    for (int i = 0; i < activeChannels_cpy.Length; i++)
                    {
                        if (!activeChannels_cpy[i])
                        {
                            if (!ChannelSelectionComboBox.Items.Contains(i + 1))
                            {
                                continue;
                            }
                            else
                            {
                                comboChanDenied = true;
                                break;
                            }
                        }
                        else
                        {
                            if (!ChannelSelectionComboBox.Items.Contains(i + 1))
                            {
                                comboChanDenied = true;
                                break;
                            }
                        }
                    }
                    if (comboChanDenied)
                    {
                        ChannelSelectionComboBox.Items.Clear();
                        for (int i = 0; i < activeChannels_cpy.Length; i++)
                        {
                            if (activeChannels_cpy[i])
                            {
                                ChannelSelectionComboBox.Items.Add(i + 1);
                            }
                        }
                    }
                    // If the stored channel is no longer offered, the first listed channel is
                    // selected.
                    if (ChannelSelectionComboBox.Items.Count > 0 && !ChannelSelectionComboBox.Items.Contains(chan + 1))
                    {
                        ChannelSelectionComboBox.SelectedIndex = 0;
                    }
                }
            }
            // Plotting runs after both locks are released.
            PlotRawData(logic.Med64DataFifo_ref, chan);
            PlotMeasures(chan);
            PlotShiftedMeasures(chan);
            UpdatePhaseCursors();
            UpdateMeasureTables();
        }

        protected override void EnableControls_OnGuiThread()
        {
            ShiftComboBox.Enabled = true;
            AddButton.Enabled = true;
            WhichToShowComboBox.Enabled = true;
            MeasureGridContextMenuStrip.Enabled = true;
            ExportContextMenuStrip.Enabled = true;
            deleteMeasureToolStripMenuItem.Enabled = true;

            ExportChannelCheckBox.Enabled = true;
            EPMeasureGridView.Enabled = true;
        }

        protected override void DisableControls_OnGuiThread()
        {
            ShiftComboBox.Enabled = false;
            AddButton.Enabled = false;
            WhichToShowComboBox.Enabled = false;
            MeasureGridContextMenuStrip.Enabled = false;
            ExportContextMenuStrip.Enabled = false;
            deleteMeasureToolStripMenuItem.Enabled = false;

            ExportChannelCheckBox.Enabled = false;
            EPMeasureGridView.Enabled = false;
        }
        
        private void AveragingOnCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
                logic.settings.AveragingOn = AveragingOnCheckBox.Checked;

            FireSettingsChanged();
        }

        private void TracesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter commits the typed value the same way a list selection does.
            if (e.KeyCode == Keys.Return)
                TracesComboBox_SelectedIndexChanged(null, null);
        }

        private void TracesComboBox_Leave(object sender, EventArgs e)
        {
            // Leaving the box also commits the text, so a value typed without pressing Enter is
            // not lost.
            TracesComboBox_SelectedIndexChanged(null, null);
        }

        private void TracesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int value;
            // Text that is not a number, or is below 1, is replaced with the stored count. For
            // example, "0" or "abc" reverts to the current value.
            if (!int.TryParse(TracesComboBox.Text, out value) || value < 1)
            {
                int prevNum;
                lock (logic.ssLock)
                    prevNum = logic.settings.NumTracesAveraged;
                TracesComboBox.Text = prevNum.ToString();
                return;
            }

            lock (logic.ssLock)
            {
                // Settings are only fired when the count actually changes.
                if (logic.settings.NumTracesAveraged != value)
                {
                    logic.settings.NumTracesAveraged = value;
                    FireSettingsChanged();
                }
            }
        }
    }
}
