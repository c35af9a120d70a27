/*
 * Draws this node's measure graphs and phase-marker cursors on the GUI thread, and moves values
 * between the form's controls and the node logic's settings. Settings are read and written under
 * logic.ssLock and measure data under logic.dataLock; most methods copy settings into locals
 * inside the lock and touch controls afterwards. UpdateDisplay_OnGuiThread drives a refresh: it
 * syncs the channel list, plots raw data, unshifted measures and shifted measures, then rebuilds
 * the phase cursors and the tables. Graphs in MeasuresSplitContainer.Panel1 (unshifted) and Panel2
 * (shifted) are paired by index, and UpdatePhaseCursors mirrors each cursor and caption it adds or
 * removes on both graphs of a pair. Dragging a cursor goes back through MoveMarker into the logic
 * and raises a settings change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using ZenbeLor.Tools.Diagnostics;
using NationalInstruments.UI.WindowsForms;
using NationalInstruments.UI;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    #region Class ExtractEPMeasuresGui
    /// <summary>
    /// User Interface Class for the ExtractEPMeasuresNode.
    /// </summary>
    public partial class ExtractEPMeasuresGui : BaseNodeGui
    {
        #region Private Methods

        /// <summary>
        /// Redraws each Panel1 graph for the given channel, one per measure index i. The unshifted
        /// data is passed first and the shifted data second, the reverse of PlotShiftedMeasures.
        /// dataLock is held across the whole loop, so every graph is drawn in one hold of the lock.
        /// </summary>
        private void PlotMeasures(int channel)
        {
            lock (logic.dataLock)
            {
                for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; ++i)          
                    PlotCummulativeEPMeasure
                        (
                            logic.MeasuresData_ref,
                            logic.ShiftedMeasuresData_ref,
                            channel,
                            i,
                            MeasuresSplitContainer.Panel1.Controls[i] as ScatterGraph
                        );
            }
        }
        /// <summary>
        /// Does for the Panel2 graphs what PlotMeasures does for Panel1, with the two data sets
        /// passed in the opposite order. When Shift_ms is 0 nothing is drawn, so those graphs keep
        /// what they last showed. ssLock is released before dataLock is taken, so the two locks are
        /// never held together here.
        /// </summary>
        private void PlotShiftedMeasures(int channel)
        {
            lock (logic.ssLock)
            {
                // skip everything if shift = 0
                if (logic.settings.Shift_ms == 0) return;
            }
            lock (logic.dataLock)
            {
                for (int i = 0; i < MeasuresSplitContainer.Panel2.Controls.Count; ++i)
                    PlotCummulativeEPMeasure
                        (
                            logic.ShiftedMeasuresData_ref,
                            logic.MeasuresData_ref,
                            channel,
                            i,
                            MeasuresSplitContainer.Panel2.Controls[i] as ScatterGraph
                        );
            }
        }


        /// <summary>
        /// Keeps one cursor and one caption per phase marker on every graph pair, places them at
        /// the marker times, and widens the X axis once when a marker is new. While
        /// HidePhaseCursors is set nothing is done, and existing cursors stay as they are.
        /// </summary>
        private void UpdatePhaseCursors()
        {
            lock (logic.ssLock)
            {
                // skip everything if marker visiblility is turned off
                if (logic.settings.HidePhaseCursors) return;
            }

            // Template cursor: every added cursor is a clone of it, so all phase lines share this
            // style, a vertical line with no label.
            XYCursor tempXYCursor = new XYCursor();
            tempXYCursor.HorizontalCrosshairMode = CursorCrosshairMode.None;
            tempXYCursor.LabelVisible = false;
            tempXYCursor.LineStyle = LineStyle.Solid;
            tempXYCursor.LineWidth = 3.0f;
            tempXYCursor.Color = Color.Goldenrod;
            tempXYCursor.SnapMode = CursorSnapMode.NearestPoint;

            // Template for the phase-name captions, which show text only, with no arrow or shape.
            XYPointAnnotation tempXYPointAnnotation = new XYPointAnnotation();
            tempXYPointAnnotation.CaptionForeColor = Color.Goldenrod;
            tempXYPointAnnotation.ArrowVisible = false;
            tempXYPointAnnotation.CaptionVisible = true;
            tempXYPointAnnotation.CaptionZOrder = AnnotationZOrder.ShowCaptionsBehindPlots;
            tempXYPointAnnotation.CaptionAlignment = new AnnotationCaptionAlignment(BoundsAlignment.None, 0f, 0f);
            tempXYPointAnnotation.ShapeVisible = false;

            // Panel2 is indexed with the same i, so it must hold at least as many graphs as
            // Panel1.
            for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; ++i)
            {
                ScatterGraph graph = MeasuresSplitContainer.Panel1.Controls[i] as ScatterGraph;
                ScatterGraph graphShifted = MeasuresSplitContainer.Panel2.Controls[i] as ScatterGraph;

                // make sure we have the same number of cursors and annotations as markers
                int numMarker = 0;
                lock (logic.ssLock)
                {
                    numMarker = logic.settings.PhaseMarkersList.List.Count;
                }
                int numCursor = graph.Cursors.Count;
                // diff is how many cursors to add if positive or remove if negative. The Panel1
                // graph's count stands for both graphs of the pair; for example, 3 markers and 5
                // cursors give diff -2.
                int diff = numMarker - numCursor;

                if (diff > 0)
                {
                    // add cursors as needed
                    for (int j = 0; j < diff; ++j)
                    {
                        // Four clones per missing marker: a cursor and a caption on each graph of
                        // the pair.
                        graph.Cursors.Add(tempXYCursor.Clone() as XYCursor);
                        graphShifted.Cursors.Add(tempXYCursor.Clone() as XYCursor);
                        graph.Annotations.Add(tempXYPointAnnotation.Clone() as XYPointAnnotation);
                        graphShifted.Annotations.Add(tempXYPointAnnotation.Clone() as XYPointAnnotation);
                    }
                }
                else if (diff < 0)
                {
                    // remove cursors as needed
                    for (int j = 0; j < -diff; ++j)
                    {
                        // Removal always takes index 0, so the surplus comes off the front.
                        // Positions and captions of the remaining objects are rewritten below, so
                        // which ones go does not matter. Each removed object is disposed.
                        XYCursor c = graph.Cursors[0];
                        graph.Cursors.Remove(c);
                        c.Dispose();
                        c = null;

                        c = graphShifted.Cursors[0];
                        graphShifted.Cursors.Remove(c);
                        c.Dispose();
                        c = null;

                        XYAnnotation a = graph.Annotations[0];
                        graph.Annotations.Remove(a);
                        a.Dispose();
                        a = null;

                        a = graphShifted.Annotations[0];
                        graphShifted.Annotations.Remove(a);
                        a.Dispose();
                        a = null;
                    }
                }

                lock (logic.ssLock)
                {
                    // set x position
                    for (int j = 0; j < graph.Cursors.Count; ++j)
                    {
                        // Marker times are in seconds and the X axis is in minutes, hence the
                        // division by 60: a marker at 90 s puts its cursor at 1.5 on both graphs.
                        graph.Cursors[j].XPosition = logic.settings.PhaseMarkersList.List[j].TimeStamp_secs / 60.0;
                        graphShifted.Cursors[j].XPosition = logic.settings.PhaseMarkersList.List[j].TimeStamp_secs / 60.0;

                        // Each caption is bound to its own graph's first axes and sits at the
                        // marker's X and the top of that graph's current Y range. The two leading
                        // spaces pad the text away from the cursor line.
                        XYPointAnnotation label = graph.Annotations[j] as XYPointAnnotation;
                        label.XAxis = graph.XAxes[0];
                        label.YAxis = graph.YAxes[0];
                        label.SetPosition(logic.settings.PhaseMarkersList.List[j].TimeStamp_secs / 60.0, graph.YAxes[0].Range.Maximum);

                        label.Caption = "  " + logic.settings.PhaseMarkersList.List[j].PhaseName;
                        label = graphShifted.Annotations[j] as XYPointAnnotation;
                        label.XAxis = graphShifted.XAxes[0];
                        label.YAxis = graphShifted.YAxes[0];
                        label.SetPosition(logic.settings.PhaseMarkersList.List[j].TimeStamp_secs / 60.0, graphShifted.YAxes[0].Range.Maximum);
                        label.Caption = "  " + logic.settings.PhaseMarkersList.List[j].PhaseName;
                        
                    }

                    // adjust X axis so that last cursor is not visible
                    graph.XAxes[0].Range = new Range(0, graph.XAxes[0].Range.Maximum);
                    // The shifted graph takes the unshifted graph's maximum, so both graphs of a
                    // pair show the same X span starting at 0.
                    graphShifted.XAxes[0].Range = new Range(0, graph.XAxes[0].Range.Maximum);

                    // ssLock is already held by this thread, and Monitor lets the same thread
                    // enter it again.
                    lock (logic.ssLock)
                    {
                        // extend X axis
                        if (graph.Cursors.Count > 0 && logic.settings.NewMarker)                            
                        {
                            // Grows the maximum by 20%; for example, 10 becomes 12. The shifted
                            // graph then copies the new value. NewMarker is cleared only after the
                            // last pair, so every pair gets the extension once in this call.
                            graph.XAxes[0].Range =
                                    new Range(0, graph.XAxes[0].Range.Maximum + graph.XAxes[0].Range.Maximum * 0.2);
                            graphShifted.XAxes[0].Range =
                                new Range(0, graph.XAxes[0].Range.Maximum);

                            // indicate we showed a new marker so we don't keep adjusting axis
                            if (i == MeasuresSplitContainer.Panel1.Controls.Count - 1)
                            { // this hack is because we only need to extend once, but we re-run this in a loop for all graphs
                                // we only clear it on the last loop.
                                logic.settings.NewMarker = false;
                            }
                        }
                    }
                }
            }

            // The templates were used only for cloning, so they are disposed once all graphs are
            // done.
            tempXYCursor.Dispose();
            tempXYCursor = null;
            tempXYPointAnnotation.Dispose();
            tempXYPointAnnotation = null;
        }

        /// <summary>
        /// Disposes the cursor at each index of chart and the cursor at the same index of
        /// chartShifted, then empties both cursor collections. chartShifted needs at least as many
        /// cursors as chart. Annotations are left untouched.
        /// </summary>
        private static void ClearChartCursorsAndAnnotations(ScatterGraph chart, ScatterGraph chartShifted)
        {
            for (int i = 0; i < chart.Cursors.Count; ++i)
            {
                chart.Cursors[i].Dispose();
                chartShifted.Cursors[i].Dispose();
            }
            chart.Cursors.Clear();
            chartShifted.Cursors.Clear();
        }

        /// <summary>
        /// Runs after a cursor moves on a graph, and brings the marker list into line with the
        /// cursor that no longer matches its marker.
        /// </summary>
        private void newChart_CursorChanged(object sender, EventArgs e)
        {
            ScatterGraph chart = sender as ScatterGraph;

            lock (logic.ssLock)
            {
                // this should not happen
                if (logic.settings.PhaseMarkersList.List.Count != chart.Cursors.Count)
                {
                    PDebug.Tag(this,"Num cursors not equal to num phasemarkers.");
                    return;
                }
            }

            lock (logic.ssLock)
            {
                for (int i = 0; i < chart.Cursors.Count; ++i)
                {
                    // Exact comparison in minutes: the first cursor whose position differs from
                    // its marker's time/60 counts as moved, so a cursor dragged to 2.5 becomes a
                    // marker at 150 s. Only that one is handled, and the break stops the loop
                    // after UpdatePhaseCursors has rebuilt the collections. Both calls run with
                    // ssLock held, which is allowed because the lock is re-entrant for this
                    // thread.
                    if (logic.settings.PhaseMarkersList.List[i].TimeStamp_secs/60.0 !=
                        chart.Cursors[i].XPosition)
                    {
                        // the marker was moved. update it in the settings
                        MoveMarker(logic.settings.PhaseMarkersList.List[i].TimeStamp_secs, chart.Cursors[i].XPosition * 60);
                        UpdatePhaseCursors();
                        FireSettingsChanged();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the list index of the marker whose time equals prevTime_secs. It then passes the
        /// old time, new time, current channel, selected measure and that index to
        /// logic.MovePhaseMarker. If several markers share the time, the last match wins; if none
        /// matches, index stays 0.
        /// </summary>
        private void MoveMarker(double prevTime_secs, double newTime_secs)
        {
            int index = 0;

            lock (logic.ssLock)
            {
                // find the index of the previous marker
                foreach (PhaseMarkers.PhaseMarker pm in logic.settings.PhaseMarkersList.List)
                {
                    if (pm.TimeStamp_secs == prevTime_secs)
                    {
                        index = logic.settings.PhaseMarkersList.List.IndexOf(pm);
                    }
                }
            }

            lock (logic.ssLock)
            {
                int chan = logic.settings.Channel;
                int selm = logic.settings.SelectedMeasure;
                logic.MovePhaseMarker(prevTime_secs, newTime_secs, chan, selm, index);
            }
        }

        private void MeasureHelpButton_Click(object sender, EventArgs e)
        {
            // Replace applies only to the literal, before the concatenation, so the relative part
            // gets the platform's separator and StartupPath is used as it is.
            string userguide = Application.StartupPath + "\\mobius_files\\libraries\\electrophysiology\\user_guide\\extract_ep_measures\\extract_ep_measures.html".Replace('\\', System.IO.Path.DirectorySeparatorChar);

            if (System.IO.File.Exists(userguide) == true)
            {
                 try
                {
                    // Process.Start on a file path opens it with its associated program. A failure
                    // is shown to the user instead of being thrown.
                    Process.Start(userguide);
                }
                catch (System.Exception e1)
                {
                    System.Windows.Forms.MessageBox.Show("Found User Guide file but failed to open it in browser: " + e1.Message);
                } 
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Cannot find user guide at " + userguide);
            }

        }

        #endregion

        #region BaseNodeGui Overrides

        /// <summary>
        /// Copies every needed setting into locals under ssLock, then applies them to the controls
        /// with the lock released.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            double shift_ms;
            int channel;
            int whichToShow;
            bool measuresTableVisible;
            bool xCursorLabelsVisible;
            bool hidePhaseCursors;
            bool autoScaleMeasures;
            bool averagingOn = false; // Not very general ...
            int numTracesAveraged;

            double xMin;
            double xMax;
            double yMin;
            double yMax;

            lock (logic.ssLock)
            {
                shift_ms = logic.settings.Shift_ms;
                channel = logic.settings.Channel;
                whichToShow = logic.settings.WhichToShow;
                measuresTableVisible = logic.settings.CursorTableVisible;
                xCursorLabelsVisible = logic.settings.XCursorLabelsVisible;
                hidePhaseCursors = logic.settings.HidePhaseCursors;
                autoScaleMeasures = logic.settings.AutoScaleMeasures;
                averagingOn = logic.settings.AveragingOn;
                numTracesAveraged = logic.settings.NumTracesAveraged;

                xMin = logic.settings.XMinAxis;
                xMax = logic.settings.XMaxAxis;
                yMin = logic.settings.YMinAxis;
                yMax = logic.settings.YMaxAxis;
            }

            // we need to block changes to the axis settings or show/hide phasemarkers
            // because we are responding to changes to these in the graph, so we are setting
            // them here (and they are set). The picture should be the same, so let it go.
            blockEntry = true;

            // here is where we set the scatter graph range.
            ZenbeLor.Mobius.Logic.Tools.NationalIntrumentsAids.SafeSetXRange(AcquiredScatterGraph, xMin, xMax);
            ZenbeLor.Mobius.Logic.Tools.NationalIntrumentsAids.SafeSetYRange(AcquiredScatterGraph, yMin, yMax);

            blockEntry = false;



            // Channels are stored from 0 and shown from 1, so channel 0 appears as "1".
            ChannelSelectionComboBox.Text = (channel+1).ToString();
            WhichToShowComboBox.SelectedIndex = whichToShow;
            MainSplitContainer.Panel2Collapsed = !measuresTableVisible;
            // The label follows the collapsed state just set: a collapsed panel shows "Edit
            // Measures".
            EditEPMeasuresButton.Text = (MainSplitContainer.Panel2Collapsed ? "Edit Measures" : "Hide Measures");
            ShiftComboBox.Text = shift_ms.ToString();
            SetShiftCursorVisibility(shift_ms);
            AddMeasuresFromLogic();
            xCursorLabelsCheckBox.Checked = xCursorLabelsVisible;
            SetVisibilityOfXCursorLabels(xCursorLabelsVisible);
            HidePhaseCursorsCheckBox.Checked = hidePhaseCursors;
            AutoScaleCheckBox.Checked = autoScaleMeasures;
            AveragingOnCheckBox.Checked = averagingOn;
            TracesComboBox.Text = numTracesAveraged.ToString();
            UpdateMeasureTables();
            UpdateMeasureCharts();
        }

        /// <summary>
        /// Applies input still pending in the controls: the channel and shift boxes are processed
        /// first, then EndEdit commits any cell still being edited in the two grids.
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
            // First, update the channel display, in case there is new stuff
            int channel;
            bool[] activeChannels;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                // Read as one flag per 0-based channel, and used after the lock is released.
                activeChannels = logic.settings.ActiveChannels_cpy;
            }

            // Update the channel combo box: add new channels. Note that we only add or remove
            // a channel if there is new data in the FIFO.
            lock (logic.dataLock)
                if (logic.Med64DataFifo_ref.Length > 0)
                {
                    // The first channel whose active flag disagrees with the list ends the check,
                    // and the list is then rebuilt from scratch. Items are boxed ints, and
                    // Contains compares them by value; for example, flags [true, false, true] give
                    // items 1 and 3.
                    bool resetNeeded = false;
                    for (int channelNumber = 0; channelNumber < activeChannels.Length; ++channelNumber)
                    {                        
                        if (!activeChannels[channelNumber])
                        {
                            if (ChannelSelectionComboBox.Items.Contains(channelNumber + 1))
                            {
                                resetNeeded = true;
                                break;
                            }
                        }
                        else
                        {
                            if (!ChannelSelectionComboBox.Items.Contains(channelNumber + 1))
                            {
                                resetNeeded = true;
                                break;
                            }
                        }
                    }
                    if (resetNeeded)
                    {
                        ChannelSelectionComboBox.Items.Clear();
                        for (int channelNumber = 0; channelNumber < activeChannels.Length; ++channelNumber)
                        {
                            if (activeChannels[channelNumber])
                                ChannelSelectionComboBox.Items.Add(channelNumber + 1);
                        }
                    }

                    // If the stored channel is no longer listed, the first listed channel is
                    // selected.
                    if (ChannelSelectionComboBox.Items.Count > 0 && !ChannelSelectionComboBox.Items.Contains(channel + 1))
                    {
                        ChannelSelectionComboBox.SelectedIndex = 0;
                    }
                }

            // Plotting runs whether or not the FIFO had data. UpdatePhaseCursors runs after the
            // plots, so the captions use the Y range as it stands after drawing.
            PlotRawData(logic.Med64DataFifo_ref, channel);
            PlotMeasures(channel);
            PlotShiftedMeasures(channel);

            UpdatePhaseCursors();

            UpdateMeasureTables();
        }

        protected override void EnableControls_OnGuiThread()
        {
            // Enable user controls once the node is no longer running.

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
            // Disable user controls so users don't try to change something on the UI while 
            // the node is running.

            ShiftComboBox.Enabled = false;
            AddButton.Enabled = false;
            WhichToShowComboBox.Enabled = false;
            MeasureGridContextMenuStrip.Enabled = false;
            ExportContextMenuStrip.Enabled = false;
            deleteMeasureToolStripMenuItem.Enabled = false;
            ExportChannelCheckBox.Enabled = false;
            EPMeasureGridView.Enabled = false;
        }

        #endregion
        /// <summary>
        /// Writes the checkbox state straight into the settings, and raises the change after ssLock
        /// is released.
        /// </summary>
        private void AveragingOnCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
                logic.settings.AveragingOn = AveragingOnCheckBox.Checked;
            FireSettingsChanged();
        }
        /// <summary>
        /// Enter commits the typed value through the same check as a list selection. Sender and
        /// args are passed as null, and that handler does not read them.
        /// </summary>
        private void TracesComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                TracesComboBox_SelectedIndexChanged(null, null);
            }
        }
        /// <summary>
        /// Leaving the box commits the typed text too, so a typed value is checked even without
        /// Enter.
        /// </summary>
        private void TracesComboBox_Leave(object sender, EventArgs e)
        {
            TracesComboBox_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Accepts only whole numbers of 1 or more; other text, such as "0" or "abc", is replaced
        /// by the stored value and nothing is raised. A valid value equal to the stored one is
        /// ignored, so repeated Enter and Leave calls raise at most one change.
        /// </summary>
        private void TracesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int newVal;
            bool haveNewVal = Int32.TryParse(TracesComboBox.Text, out newVal);
            if (!haveNewVal || newVal < 1)
            {
                int currentVal;
                lock (logic.ssLock)
                    currentVal = logic.settings.NumTracesAveraged;
                TracesComboBox.Text = currentVal.ToString();
                return;
            }

            lock (logic.ssLock)
                if (logic.settings.NumTracesAveraged != newVal)
                {
                    logic.settings.NumTracesAveraged = newVal;
                    FireSettingsChanged();
                }
        }
    }
    #endregion
}
