/*
 * A WinForms panel for a node that extracts EP measures: it draws one channel's raw trace, built
 * from a FIFO of acquired blocks, and per-measure charts of measure values over time. Axis ranges,
 * the shift setting and measure y-limits live in logic.settings and are read or written only while
 * holding logic.ssLock. Acquired and downstream data are guarded by logic.dataLock. Every handler
 * that edits settings releases the locks first and then calls FireSettingsChanged. Changing the
 * shift resets the shifted measure data, toggles the shifted cursors and panel, and then redraws
 * the measure charts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Drawing;
using System.Threading;

using ZenbeLor.Mobius;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;

using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public partial class ExtractEPMeasuresGui : BaseNodeGui
    {
        const int maxChannel = 64;
        const int minChannel = 1;
        const double zoomFactor = 1.3;
        /// <summary>
        /// Of the acquired graph's cursors, indices 3 to 5 are the ones SetShiftCursorVisibility
        /// shows or hides with the shift setting.
        /// </summary>
        private const int nCursors = 6;

        /// <summary>
        /// The node this panel edits: its settings are guarded by ssLock and its measure and raw
        /// data by dataLock.
        /// </summary>
        Logic.ExtractEPMeasuresNode logic;

        ScatterGraph lastDoubleClicked;
        ScatterGraph lastDoubleClickedShifted;

        int applyToAllCol;
        double applyToAllValue = Double.NaN;

        bool loadFromLogicDone = false;

        int copiedChannel = -1;
        /// <summary>
        /// Holds the measure whose cursors were copied; while it is null, pasting does nothing.
        /// </summary>
        Logic.Measure measureCopy = null;

        /// <summary>
        /// True only while InitializeComponent runs, so the axis-range handlers don't write the
        /// designer's default ranges into the node's settings.
        /// </summary>
        bool blockEntry;

        private System.ComponentModel.IContainer components;
        private ContextMenuStrip RawDataContextMenuStrip;
        private ToolStripMenuItem copyImageToClipboardToolStripMenuItem;
        private ToolStripMenuItem copyImageToClipboardToolStripMenuItem1;
        private ToolStripMenuItem applyCursorsToAllChannellsToolStripMenuItem;
        private ContextMenuStrip MeasureGridContextMenuStrip;
        private ToolStripMenuItem deleteRowToolStripMenuItem;
        private ContextMenuStrip CursorsGridContextMenuStrip;
        private ToolStripMenuItem ApplyToAllToolStripMenuItem;
        private ContextMenuStrip ExportContextMenuStrip;
        private ToolStripMenuItem addToolStripMenuItem;
        private ContextMenuStrip MeasureChartContextMenuStrip;
        private ToolStripMenuItem copyDataToClipboardToolStripMenuItem;
        private ToolStripMenuItem copyImageToClipboardToolStripMenuItem2;
        private ToolStripMenuItem hideMeasureToolStripMenuItem;
        private ToolStripMenuItem deleteMeasureToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem copyCursorsToolStripMenuItem;
        private ToolStripMenuItem pasteCursorsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem copyCursorsToolStripMenuItem1;
        private ToolStripMenuItem pasteCursorsToolStripMenuItem1;
        private ToolStripMenuItem primaryToolStripMenuItem;
        private ToolStripMenuItem shiftedToolStripMenuItem;
        private SplitContainer MainSplitContainer;
        private SplitContainer ChartsSplitContainer;
        public ScatterGraph AcquiredScatterGraph;
        private XYCursor Cursor1;
        public ScatterPlot scatterPlot1;
        public XAxis xAxis1;
        public YAxis yAxis1;
        private XYCursor Cursor2;
        private XYCursor Cursor3;
        private XYCursor ShiftCursor1;
        private XYCursor ShiftCursor2;
        private XYCursor ShiftCursor3;
        private XYCursor YCursor1;
        private XYCursor YCursor2;
        private SplitContainer MeasuresSplitContainer;
        private Button AddButton;
        private DataGridView EPCursorGridView;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private DataGridView EPMeasureGridView;
        private Button ResetCursorsButton;
        private CheckBox xCursorLabelsCheckBox;
        private CheckBox ExportChannelCheckBox;
        private Button EditEPMeasuresButton;
        private CheckBox YCursorsCheckBox;
        private ComboBox ShiftComboBox;
        private Label label5;
        private ComboBox WhichToShowComboBox;
        private Label label3;
        private ComboBox ChannelSelectionComboBox;
        private Label label1;
        private Panel LowerPanel;
        private Panel UpperPanel;
        private Panel AcquireChartPanel;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem helpToolStripMenuItem;
        private CheckBox HidePhaseCursorsCheckBox;
        private ToolStripMenuItem applyDisplayedCursorsToAllMeasuresOfCurrentChannelToolStripMenuItem;
        private ToolStripMenuItem applyCursorsToAllChannelsAndMeasuresToolStripMenuItem;
        private Button MeasureHelpButton;
        private CheckBox AutoScaleCheckBox;
        private ToolStripMenuItem selectToolStripMenuItem;
        private DataGridViewTextBoxColumn ColorColumn;
        private DataGridViewTextBoxColumn Channel;
        private DataGridViewComboBoxColumn dataGridViewComboBoxColumn1;
        private DataGridViewCheckBoxColumn ShowColumn;
        private CheckBox AveragingOnCheckBox;
        private ComboBox TracesComboBox;
        private Label TracesLabel;

        #region Constructors and Initialization

        public ExtractEPMeasuresGui()
            : base()
        {
        }

        /// <summary>
        /// Builds the controls, loads settings into them, seeds default measures if there are none,
        /// and pins both raw-graph axes to fixed mode.
        /// </summary>
        public ExtractEPMeasuresGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // The cast throws InvalidCastException if a different node type is passed in.
            logic = (ExtractEPMeasuresNode)nodeLogic;

            blockEntry = true;
            InitializeComponent();
            blockEntry = false;

            SetSettings();

            // With an empty measure list, three starting measures are added so the charts are not
            // blank.
            if (logic.settings.MyMeasures.NumMeasures == 0)
            {
                //display some default starting measures
                AddMeasure(EPMeasures.MeasureTypes.AmplitudePeakToPeak);
                AddMeasure(EPMeasures.MeasureTypes.SlopeLinearFit);
                AddMeasure(EPMeasures.MeasureTypes.AreaAbsolute);
            }

            // Fixed mode keeps the ranges set from settings in place instead of letting the graph
            // autoscale them.
            AcquiredScatterGraph.XAxes[0].Mode = AxisMode.Fixed;
            AcquiredScatterGraph.YAxes[0].Mode = AxisMode.Fixed;

            SetAcquireGraphInteractionModes();

            WhichToShowComboBox.SelectedItem = 8;

            EPMeasureGridView.CellMouseLeave += new DataGridViewCellEventHandler(EPMeasureGridView_CellMouseLeave);
            AcquiredScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
        }

        /// <summary>
        /// Ends the grid edit when the pointer leaves a cell in column 2, so a value chosen there
        /// is committed without the focus having to move.
        /// </summary>
        void EPMeasureGridView_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex != 2)
            {
                return;
            }
            EPMeasureGridView.EndEdit();
        }

        /// <summary>
        /// A nonzero shift shows cursors 3 to 5 and expands the splitter's second panel; a zero
        /// shift hides both.
        /// </summary>
        private void SetShiftCursorVisibility(double shift_ms)
        {
            if (shift_ms != 0)
            {

                AcquiredScatterGraph.Cursors[3].Visible = true;
                AcquiredScatterGraph.Cursors[4].Visible = true;
                AcquiredScatterGraph.Cursors[5].Visible = true;
                MeasuresSplitContainer.Panel2Collapsed = false;
            }
            else
            {

                AcquiredScatterGraph.Cursors[3].Visible = false;
                AcquiredScatterGraph.Cursors[4].Visible = false;
                AcquiredScatterGraph.Cursors[5].Visible = false;
                MeasuresSplitContainer.Panel2Collapsed = true;
            }
        }

        /// <summary>
        /// Leaving the box, pressing Return and picking a list entry all route to the same update.
        /// </summary>
        private void ShiftComboBox_Leave(object sender, EventArgs e)
        {
            UpdateShiftComboBox();
        }

        private void ShiftComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                UpdateShiftComboBox();
            }
        }

        private void ShiftComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateShiftComboBox();
        }

        /// <summary>
        /// Parses the box text as the new shift in ms. If the text is unparsable, the stored value
        /// is restored. A zero shift is refused while paired-pulse measures exist. When the value
        /// actually changes, it is stored, shifted data is reset, and the charts are redrawn.
        /// </summary>
        private void UpdateShiftComboBox()
        {
            double shiftval = 0;
            // For example, text "abc" fails to parse, so the box is reset to the current Shift_ms
            // and nothing else changes.
            if (!Double.TryParse(ShiftComboBox.Text, out shiftval))
            {
                bool wasLocked = false;

                try
                {
                    // The ref-bool form of Monitor.Enter lets the finally block release the lock
                    // only if it was actually taken.
                    Monitor.Enter(logic.ssLock, ref wasLocked);
                    shiftval = logic.settings.Shift_ms;
                    ShiftComboBox.Text = shiftval.ToString();
                }
                finally
                {
                    if (wasLocked)
                    {
                        Monitor.Exit(logic.ssLock);
                    }
                }
                return;
            }

            if (shiftval == 0)
            {
                bool wasLocked = false;
                bool foundPairedPulseRatioMeasure = false;

                try
                {
                    Monitor.Enter(logic.ssLock, ref wasLocked);

                    for (int i = 0; i < logic.settings.MyMeasures.NumMeasures; i++)
                    {
                        Measure measure = logic.settings.MyMeasures.GetMeasure_cpy(i);
                        // Measure types whose enum value is 20 or more are treated as paired-pulse
                        // ratio measures, as the message below says.
                        if ((int)measure.Type >= 20)
                        {
                            foundPairedPulseRatioMeasure = true;
                            break;
                        }
                    }

                    if (foundPairedPulseRatioMeasure)
                    {
                        // The current shift is kept so the box can show it again after the zero is
                        // refused.
                        shiftval = logic.settings.Shift_ms;
                    }

                }
                finally
                {
                    if (wasLocked)
                    {
                        Monitor.Exit(logic.ssLock);
                    }
                }

                if (foundPairedPulseRatioMeasure)
                {
                    MessageBox.Show("A zero 'Shift' setting will disable paired-pulse analysis.\n" +
                        "Remove your paired-pulse ratio measures first.");
                    ShiftComboBox.SelectedIndex = -1;
                    ShiftComboBox.Text = shiftval.ToString();
                    return;
                }
            }

            int channel;
            bool settingsLocked = false;
            try
            {
                Monitor.Enter(logic.ssLock, ref settingsLocked);

                // An unchanged value returns here; the finally block still releases ssLock.
                if (logic.settings.Shift_ms == shiftval)
                {
                    return;
                }
                logic.settings.Shift_ms = shiftval;
                logic.settings.UpdateDownstream = true;

                bool dataLocked = false;
                try
                {
                    // dataLock is taken while ssLock is held, so settings and data change
                    // together.
                    Monitor.Enter(logic.dataLock, ref dataLocked);
                    //clear downstream shifted epMeasures;
                    if (logic.ShiftedMeasuresData_ref != null)
                    {
                        // Shifted results computed with the old shift no longer apply, so they are
                        // cleared and resized to the current channel and measure counts.
                        logic.ShiftedMeasuresData_ref.Reset(
                            logic.settings.NumChannels,
                            logic.settings.MyMeasures.NumMeasures);
                    }
                }
                finally
                {
                    if (dataLocked)
                    {
                        Monitor.Exit(logic.dataLock);
                    }
                }

                // The channel is copied under the lock so plotting below can run after the lock is
                // released.
                channel = logic.settings.Channel;
            }
            finally
            {
                if (settingsLocked)
                {
                    Monitor.Exit(logic.ssLock);
                }
            }
            // Listeners are notified only after both locks are released.
            FireSettingsChanged();

            SetShiftCursorVisibility(shiftval);

            MeasuresSplitContainer.Panel2Collapsed = ((shiftval == 0) ? true : false);

            // The charts are resized before they are refilled, so the second panel's new
            // visibility is taken into account.
            ResizeMeasureCharts();
            UpdateMeasureCharts();
            PlotShiftedMeasures(channel);
        }

        /// <summary>
        /// Plots one measure's values for one channel against time in minutes. The y range comes
        /// from the stored limits, or from autoscaling over this dataset and the optional other
        /// one, so both series fit on the same scale.
        /// </summary>
        private void PlotCummulativeEPMeasure(CumulativeEPMeasuresData epMeasures, CumulativeEPMeasuresData epMeasuresOther, int channel, int selectedMeasure, ScatterGraph chart)
        {
            if (epMeasures == null || epMeasures.Measures == null || epMeasures.Measures[channel] == null)
            {
                return;
            }
            if (selectedMeasure >= epMeasures.NumMeasures)
            {
                return;
            }

            double[] seconds = epMeasures.MeasureTimes[channel][selectedMeasure];
            if (seconds == null || seconds.Length == 0)
            {
                return;
            }

            // Times are stored in seconds; for example, 90 s plots at x = 1.5 min.
            double [] minutes = new double[seconds.Length];
            for (int i = 0; i < minutes.Length; i++)
            {
                minutes[i] = seconds[i] / 60;
            }

            chart.XAxes[0].Mode = AxisMode.Fixed;
            // The x range spans from the first to the last stored time.
            NationalIntrumentsAids.SafeSetXRange(chart, minutes[0], minutes[minutes.Length - 1]);

            double maxValue = Double.NaN;
            double minValue = Double.NaN;

            bool autoscale;
            double plotLimitYMax, plotLimitYMin;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(logic.ssLock, ref lockTaken);
                autoscale = logic.settings.AutoScaleMeasures;
                plotLimitYMax = logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).YMax;
                plotLimitYMin = logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).YMin;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(logic.ssLock);
                }
            }

            // Autoscaling is used when it is switched on, or when either stored limit is NaN and
            // so no fixed range exists.
            if (autoscale || Double.IsNaN(plotLimitYMax) || Double.IsNaN(plotLimitYMin))
            {
                maxValue = Math.Ceiling(MaxValue(epMeasures.Measures[channel][selectedMeasure]));
                minValue = Math.Floor(MinValue(epMeasures.Measures[channel][selectedMeasure]));

                if (epMeasuresOther != null &&
                    epMeasuresOther.Measures != null &&
                    epMeasuresOther.Measures[channel] != null &&
                    epMeasuresOther.Measures[channel][selectedMeasure] != null)
                {
                    double maxValue2 = Math.Ceiling(MaxValue(epMeasuresOther.Measures[channel][selectedMeasure]));
                    double minValue2 = Math.Floor(MinValue(epMeasuresOther.Measures[channel][selectedMeasure]));

                    // The combined range is the union of both series' rounded extents.
                    maxValue = maxValue >= maxValue2 ? maxValue : maxValue2;
                    minValue = minValue <= minValue2 ? minValue : minValue2;
                }

                // Adds 10% of the span on each side; for example, min -2 and max 8 give a span of
                // 10 and an offset of 1, so the y range is -3 to 9.
                double padding = 0.1;
                double range = maxValue - minValue;
                double offset = padding * range;
                NationalIntrumentsAids.SafeSetYRange(chart, minValue - offset, maxValue + offset);
            }
            else
            {
                maxValue = plotLimitYMax;
                minValue = plotLimitYMin;
                NationalIntrumentsAids.SafeSetYRange(chart, minValue, maxValue);
            }

            // The cloned array, rather than the stored measure array, is what gets cropped and
            // plotted.
            double[] measureTimes = (double[])(epMeasures.Measures[channel][selectedMeasure].Clone());
            MathAids.CropNans(minutes, measureTimes, out minutes, out measureTimes);
            // When cropping leaves nothing to plot, the old curve is cleared instead of being left
            // on screen.
            if (minutes != null && measureTimes != null)
            {
                chart.Plots[0].PlotXY(minutes, measureTimes); 
            }
            else
            {
                chart.Plots[0].ClearData();
            }
        }

        #endregion

        #region UpdateSettings

        /// <summary>
        /// Stores the autoscale flag. When autoscale is turned off, it copies each chart's
        /// displayed y range into its measure's YMin and YMax, so the fixed limits start from what
        /// the user currently sees.
        /// </summary>
        private void AutoScaleCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(logic.ssLock, ref lockTaken);
                logic.settings.AutoScaleMeasures = AutoScaleCheckBox.Checked;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(logic.ssLock);
                }
            }

            if (!AutoScaleCheckBox.Checked)
            {
                lock (logic.ssLock)
                for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
                {
                    Range newYrange = (((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[i]).YAxes[0]).Range;
                    logic.settings.MyMeasures.GetMeasure_ref(i).YMin = newYrange.Minimum;
                    logic.settings.MyMeasures.GetMeasure_ref(i).YMax = newYrange.Maximum;
                }
            }

            FireSettingsChanged();
        }

        /// <summary>
        /// Saves the y range of the chart at the selected measure's index (not necessarily the
        /// sender) as that measure's fixed limits.
        /// </summary>
        private void newChart_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            int selectedMeasure;
            Range newYrange;
            bool lockTaken = false;
            try
            {
                Monitor.Enter(logic.ssLock, ref lockTaken);
                selectedMeasure = logic.settings.SelectedMeasure;
                newYrange = (((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selectedMeasure]).YAxes[0]).Range;

                logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).YMin = newYrange.Minimum;
                logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).YMax = newYrange.Maximum;
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(logic.ssLock);
                }
            }

            FireSettingsChanged();
        }
        #endregion UpdateSettings

        /// <summary>
        /// Joins every block in the FIFO into one trace for the given channel. Times are made
        /// relative to the first sample and values scaled by 1000, then the trace is plotted with
        /// the stored axis ranges.
        /// </summary>
        private void PlotRawData(Med64DataFifo med64DataFifo, int channel)
        {
            double[] tValues; double[] epValues;

            #region Buffer Create

            lock (logic.dataLock)
            {
                if (med64DataFifo == null || med64DataFifo.Length == 0)
                {
                    return;
                }

                // A StimulationStep of -1 gives a trace-only caption; otherwise step, loop and
                // trace are shown 1-based, e.g. step 0, loop 2, trace 4 gives "Step 1-3 (Trace
                // 5)".
                if (med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep == -1)
                {
                    AcquiredScatterGraph.Caption =
                        String.Format("Trace {0}", 
                            med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1);
                }
                else
                {
                    AcquiredScatterGraph.Caption =
                        String.Format("Step {0}-{1} (Trace {2})",
                            med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep + 1,
                            med64DataFifo.GetElementAt(0).BlockInfo.StimulationLoop + 1,
                            med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1);
                }

                int numPts = 0;
                for (int i = 0; i < med64DataFifo.Length; i++)
                {
                    numPts += med64DataFifo.GetElementAt(i).XValues.Length;
                }

                // One extra slot holds the synthetic final point added after the loop.
                tValues = new double[numPts + 1];
                epValues = new double[numPts + 1];

                int valIndex = 0;
                for (int i = 0; i < med64DataFifo.Length; i++)
                {
                    double[] times = med64DataFifo.GetElementAt(i).XValues;
                    double[,] epData = med64DataFifo.GetElementAt(i).DataMatrix;

                    for (int j = 0; j < times.Length; j++)
                    {
                        // For example, if the first block starts at 12.50 s, a sample at 12.51 s
                        // plots at 0.01.
                        tValues[valIndex] = times[j] - med64DataFifo.GetElementAt(0).XValues[0];
                        epValues[valIndex] = epData[j, channel] * 1000; //mV
                        valIndex++;
                    }
                }
                //fix plot to extend the final datum the meaningful duration - it is synthetic so we can't rely on the wall time - could be anything by the time we process it.

                int lastindex = numPts;

                // Extends time by one more step past the last sample, e.g. 0.09 and 0.10 give
                // 0.11, and repeats the final value so the last sample is drawn as a flat step;
                // this relies on at least two samples.
                tValues[lastindex] = 2*tValues[lastindex - 1] - tValues[lastindex - 2];
                epValues[lastindex] = epValues[lastindex - 1];
            }

            #endregion

            #region Buffer Plot

            // Plotting runs after dataLock is released, using the local arrays.
            scatterPlot1.PlotXY(tValues, epValues);

            lock (logic.ssLock)
            {
                // The stored view ranges are reapplied after plotting, so a new trace doesn't
                // change the user's zoom.
                NationalIntrumentsAids.SafeSetXRange(AcquiredScatterGraph, logic.settings.XMinAxis, logic.settings.XMaxAxis);
                NationalIntrumentsAids.SafeSetYRange(AcquiredScatterGraph, logic.settings.YMinAxis, logic.settings.YMaxAxis);

                SetAcquireGraphInteractionModes();
            }

            #endregion
        }

        private void SetAcquireGraphInteractionModes()
        {
            // The same zoom, pan and cursor-drag modes used by the measure charts.
            AcquiredScatterGraph.InteractionMode =
                GraphInteractionModes.ZoomX | GraphInteractionModes.ZoomY | GraphInteractionModes.ZoomAroundPoint | GraphInteractionModes.ZoomToRectangle | GraphInteractionModes.PanX | GraphInteractionModes.PanY
                | GraphInteractionModes.DragCursor;
        }

        /// <summary>
        /// Writes the displayed x range back to settings when the user zooms or pans; it is ignored
        /// during initialization.
        /// </summary>
        private void AcquiredScatterGraph_XAxisRangeChanged(object sender, XAxisEventArgs e)
        {
            if (blockEntry)
            {
                return;
            }

            Range rangeval = (AcquiredScatterGraph.XAxes[0]).Range;
            double minVal = rangeval.Minimum;
            double maxVal = rangeval.Maximum;

            NationalIntrumentsAids.SafeSetXRange(AcquiredScatterGraph, minVal, maxVal);

            lock (logic.ssLock)
            {
                logic.settings.XMinAxis = minVal;
                logic.settings.XMaxAxis = maxVal;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// The y-axis counterpart of the x handler above, storing YMinAxis and YMaxAxis.
        /// </summary>
        private void AcquiredScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            if (blockEntry)
            {
                return;
            }

            Range rangeval = (AcquiredScatterGraph.YAxes[0]).Range;
            double minVal = rangeval.Minimum;
            double maxVal = rangeval.Maximum;

            NationalIntrumentsAids.SafeSetYRange(AcquiredScatterGraph, minVal, maxVal);

            lock (logic.ssLock)
            {
                logic.settings.YMinAxis = minVal;
                logic.settings.YMaxAxis = maxVal;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Autoscales y-axis.  Used when raw data graph isn't updating.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoScaleButton_Click(object sender, EventArgs e)
        {
            // Fits x to the data's exact extents and makes y symmetric about zero with 5% padding,
            // rounded outward.
            double[] xData = AcquiredScatterGraph.Plots[0].GetXData();
            double[] yData = AcquiredScatterGraph.Plots[0].GetYData();
            if (xData == null || yData == null || xData.Length == 0)
            {
                return;
            }

            double xMin = xData[0];
            double xMax = xData[0];
            double yMin = yData[0];
            double yMax = yData[0];

            int nVals = yData.Length;
            for (int i = 1; i < nVals; i++)
            {
                // An else-if is enough: a value below the running minimum cannot also be above the
                // running maximum.
                if (xData[i] < xMin)
                {
                    xMin = xData[i];
                }
                else if (xData[i] > xMax)
                {
                    xMax = xData[i];
                }
                if (yData[i] < yMin)
                {
                    yMin = yData[i];
                }
                else if (yData[i] > yMax)
                {
                    yMax = yData[i];
                }
            }

            double xMinPadded = xMin;
            double xMaxPadded = xMax;
            // For example, y from -3.2 to 4.1 becomes ±4.1; padding gives ±4.305, and floor and
            // ceiling give -5 and 5.
            yMax = Math.Max(Math.Abs(yMin), Math.Abs(yMax));
            yMin = -yMax;
            double yCenter = 0;
            double yMinPadded = Math.Floor(yCenter + 1.05 * (yMin - yCenter));
            double yMaxPadded = Math.Ceiling(yCenter + 1.05 * (yMax - yCenter));

            lock (logic.ssLock)
            {
                // Settings are updated only when the range was actually applied, so they stay in
                // step with the graph.
                if (NationalIntrumentsAids.SafeSetXRange(AcquiredScatterGraph, xMinPadded, xMaxPadded))
                {
                    logic.settings.XMinAxis = xMinPadded;
                    logic.settings.XMaxAxis = xMaxPadded;
                }
                if (NationalIntrumentsAids.SafeSetYRange(AcquiredScatterGraph, yMinPadded, yMaxPadded))
                {
                    logic.settings.YMinAxis = yMinPadded;
                    logic.settings.YMaxAxis = yMaxPadded;
                }
            }

            FireSettingsChanged();
        }

        /// <summary>
        /// Largest finite value, skipping NaN and infinities; a null or empty array, or one with no
        /// finite values, returns NaN.
        /// </summary>
        private double MaxValue(double[] values)
        {
            if (values == null || values.Length == 0)
            {
                return double.NaN;
            }

            double maxValue = double.MinValue;

            for (int i = 0; i < values.Length; i++)
            {
                if (!double.IsNaN(values[i]) && !double.IsInfinity(values[i]))
                {
                    if (values[i] > maxValue)
                    {
                        maxValue = values[i];
                    }
                }
            }
            if (maxValue == double.MinValue)
            {
                maxValue = double.NaN;
            }
            return maxValue;
        }

        /// <summary>
        /// The mirror of MaxValue: smallest finite value, or NaN when none exists.
        /// </summary>
        private double MinValue(double[] values)
        {
            if (values == null || values.Length == 0)
            {
                return double.NaN;
            }

            double minValue = double.MaxValue;

            for (int i = 0; i < values.Length; i++)
            {
                if (!double.IsNaN(values[i]) && !double.IsInfinity(values[i]) && !double.IsNaN(values[i]))
                {
                    if (values[i] < minValue)
                    {
                        minValue = values[i];
                    }
                }
            }
            if (minValue == double.MaxValue)
            {
                minValue = double.NaN;
            }
            return minValue;
        }

        /// <summary>
        /// Builds a measure chart with one point-and-line plot. A NaN, infinite or inverted y range
        /// (min &gt;= max) falls back to 0 to 10. The chart is named by the y caption and shares
        /// the measure-chart context menu and handlers.
        /// </summary>
        public ScatterGraph CreateScatterGraph(string xAxisCaption, string yAxisCaption, Color plotColor, bool solidLine, double maxYValue, double minYValue)
        {

            ScatterPlot scatterPlot = new ScatterPlot();
            scatterPlot.LineColor = plotColor;
            scatterPlot.PointColor = plotColor;
            scatterPlot.PointStyle = PointStyle.SolidCircle;
            scatterPlot.PointSize = new System.Drawing.Size(5, 5);
            // Solid or dashed lines let two series on similar charts be told apart.
            scatterPlot.LineStyle = (solidLine) ? LineStyle.Solid : LineStyle.Dash;
            XAxis xAxis = new XAxis();
            YAxis yAxis = new YAxis();

            scatterPlot.XAxis = xAxis;
            scatterPlot.YAxis = yAxis;
            scatterPlot.YAxis.Mode = AxisMode.Fixed;
            scatterPlot.ToolTipsEnabled = true;

            xAxis.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            xAxis.MajorDivisions.GridLineStyle = LineStyle.Dot;
            xAxis.MajorDivisions.GridVisible = true;

            yAxis.Caption = yAxisCaption;
            yAxis.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            yAxis.MajorDivisions.GridLineStyle = LineStyle.Dot;
            yAxis.MajorDivisions.GridVisible = true;

            if (Double.IsNaN(minYValue) || Double.IsNaN(maxYValue) || Double.IsInfinity(minYValue) || Double.IsInfinity(maxYValue) || minYValue >= maxYValue)
            {
                yAxis.Range = new Range(0, 10);
            }
            else
            {
                yAxis.Range = new Range(minYValue, maxYValue);
            }

            ScatterGraph newChart = new ScatterGraph();
            newChart.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            newChart.Border = Border.Solid;
            newChart.CaptionBackColor = System.Drawing.SystemColors.Control;
            newChart.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            newChart.ContextMenuStrip = MeasureChartContextMenuStrip;
            newChart.Dock = DockStyle.None;
            newChart.Location = new Point(0, 0);
            newChart.Margin = new Padding(0);
            newChart.Name = yAxisCaption;
            newChart.Plots.AddRange(new ScatterPlot[] {
            scatterPlot});
            newChart.Size = new Size(100, 100);
            newChart.TabIndex = 25;
            newChart.XAxes.AddRange(new XAxis[] {
            xAxis});
            newChart.YAxes.AddRange(new YAxis[] {
            yAxis});
            newChart.InteractionMode = NationalInstruments.UI.GraphInteractionModes.ZoomX |
                NationalInstruments.UI.GraphInteractionModes.ZoomY |
                NationalInstruments.UI.GraphInteractionModes.ZoomAroundPoint |
                NationalInstruments.UI.GraphInteractionModes.ZoomToRectangle |
                NationalInstruments.UI.GraphInteractionModes.PanX |
                NationalInstruments.UI.GraphInteractionModes.PanY |
                NationalInstruments.UI.GraphInteractionModes.DragCursor;

            newChart.CursorChanged += new EventHandler(newChart_CursorChanged);
            newChart.MouseDown += new MouseEventHandler(MeasureScatterGraph_Click);
            newChart.MouseWheel += new MouseEventHandler(NewChart_MouseWheel);

            // Each y-range change on this chart is saved into the selected measure's limits by
            // newChart_YAxisRangeChanged.
            newChart.YAxisRangeChanged += new NationalInstruments.UI.YAxisEventHandler(this.newChart_YAxisRangeChanged);
            // The range editor shows up to three decimal places.
            newChart.YAxes[0].EditRangeNumericFormatMode = NationalInstruments.UI.NumericFormatMode.CreateGenericMode("0.###");
            return newChart;
        }

        /// <summary>
        /// Applies the copied measure's cursors to every channel of the selected measure, then
        /// refreshes the charts and tables and notifies listeners.
        /// </summary>
        private void PasteCursorsAllChannelsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (measureCopy == null)
            {
                return;
            }

            bool lockTaken = false;
            try
            {
                Monitor.Enter(logic.ssLock, ref lockTaken);
                logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).SetCursorsAllChannels(measureCopy);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(logic.ssLock);
                }
            }

            UpdateMeasureCharts();
            UpdateMeasureTables();
            FireSettingsChanged();
        }
    }
}
