/*
 * Drives the editor window for a spike-measure node. It reads and writes the node's settings under
 * logic.ssLock and reads acquired and measured data under logic.dataLock, holding each lock only
 * around the shared access. Raw traces from a FIFO of data blocks are drawn on
 * AcquiredScatterGraph. Each measure gets its own ScatterGraph, built by CreateScatterGraph and
 * filled by PlotCumulativeEPMeasure. User edits to axes, the shift, the channel and cursor
 * copy/paste are written into the settings and then announced with FireSettingsChanged. The
 * per-measure charts in MeasuresSplitContainer.Panel1 are addressed by measure index, so their
 * order must match the order of the measures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;

using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

// This module is the user interface for the Mobius node that computes filtered spike measures.

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public partial class ExtractSpikeMeasuresGui : BaseNodeGui
    {
        #region Data Members

        // for copy-paste functionality
        private int copiedChannel = -1;

        /// <summary>
        /// Holds NaN until something assigns it.
        /// </summary>
        private double applyToAllValue = double.NaN;

        #endregion

        // for the designer
        public ExtractSpikeMeasuresGui()
        {
        }

        /// <summary>
        /// Builds the GUI for an existing node. It casts the logic to ExtractSpikeMeasuresNode, so
        /// any other logic type throws InvalidCastException here.
        /// </summary>
        public ExtractSpikeMeasuresGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            logic = (ExtractSpikeMeasuresNode)nodeLogic;

            // blockEntry is raised while the designer code runs, so the axis range handlers return
            // early instead of writing designer default ranges into the settings.
            blockEntry = true;
            InitializeComponent();
            blockEntry = false;

            SetSettings();

            // A node with no measures is given three default ones: peak-to-peak amplitude,
            // linear-fit slope and absolute area.
            if (logic.settings.MyMeasures.NumMeasures == 0)
            {
                AddMeasure(EPMeasures.MeasureTypes.AmplitudePeakToPeak);
                AddMeasure(EPMeasures.MeasureTypes.SlopeLinearFit);
                AddMeasure(EPMeasures.MeasureTypes.AreaAbsolute);
            }

            //Prevent auto scaling of trace chart by setting the scaling of the axes to 'Fixed'.
            AcquiredScatterGraph.XAxes[0].Mode = AxisMode.Fixed;
            AcquiredScatterGraph.YAxes[0].Mode = AxisMode.Fixed;

            // The interaction modes are set again after every raw-data plot in PlotRawData, so the
            // same set of modes applies from the start.
            SetAcquireGraphInteractionModes();

            WhichToShowComboBox.SelectedItem = 8;

            // needed for the disabling of editing cells of the measures table foreground color when clicking from other cells.
            EPMeasureGridView.CellMouseLeave += new DataGridViewCellEventHandler(EPMeasureGridView_CellMouseLeave);

            // The trace chart shares the protocol's chart background colour with the measure
            // charts made in CreateScatterGraph.
            AcquiredScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
        }

        /// <summary>
        /// Committing the edit when the mouse leaves the description column ends editing of that
        /// cell, so typed text is kept without a further click.
        /// </summary>
        private void EPMeasureGridView_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            // column index 2 only: the measurement descriptions column.
            if (e.ColumnIndex != 2)
                return;

            EPMeasureGridView.EndEdit();
        }
        
        /// <summary>
        /// Cursors 3 to 5 and the lower measure panel belong to the shifted analysis, so they are
        /// shown only when the shift is non-zero; any non-zero value, negative included, shows
        /// them.
        /// </summary>
        private void SetShiftCursorVisibility(double shift_ms)
        {
            // Analysis settings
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
        /// Leave, Return and a list selection all go through UpdateShiftComboBox, so typed and
        /// picked values are checked the same way.
        /// </summary>
        private void ShiftComboBox_Leave(object sender, EventArgs e)
        {
            UpdateShiftComboBox();
        }

        private void ShiftComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                UpdateShiftComboBox();
        }

        private void ShiftComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateShiftComboBox();
        }

        /// <summary>
        /// Parses the shift text, keeps the settings consistent with it and redraws. Unparseable
        /// text is replaced by the stored shift and nothing else changes. An unchanged value
        /// returns without firing a settings change.
        /// </summary>
        private void UpdateShiftComboBox()
        {
            double shift_ms;
            if (!double.TryParse(ShiftComboBox.Text, out shift_ms))
            {
                lock (logic.ssLock)
                {
                    shift_ms = logic.settings.Shift_ms;
                    ShiftComboBox.Text = shift_ms.ToString();
                }
                return;
            }

            bool pairedPulseMeasures = false;
            int channelIndex = 0;
            lock (logic.ssLock)
            {
                // A zero shift is refused while any paired-pulse measure exists. Those are the
                // measure types whose enum value is at or above PPRAmplitudePeakToPeak, so this
                // test depends on the order of the enum. The stored shift is kept in that case.
                if (shift_ms == 0.0)
                {
                    for (int j = 0; j < logic.settings.MyMeasures.NumMeasures; ++j)
                    {
                        Measure m = logic.settings.MyMeasures.GetMeasure_cpy(j);
                        if ((int)m.Type >= (int)EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak)
                        {
                            pairedPulseMeasures = true;
                            break;
                        }
                    }
                    if (pairedPulseMeasures)
                        shift_ms = logic.settings.Shift_ms;
                }

                // On a real change, the shifted-measure buffers are reset to the current channel
                // and measure counts under dataLock, so no results computed with the old shift
                // remain. channelIndex stays 0 unless this branch runs.
                if (logic.settings.Shift_ms != shift_ms)
                {
                    logic.settings.Shift_ms = shift_ms;
                    logic.settings.UpdateDownstream = true;

                    lock (logic.dataLock)
                    {
                        if (logic.ShiftedMeasuresData_ref != null)
                            logic.ShiftedMeasuresData_ref.Reset(logic.settings.NumChannels, logic.settings.MyMeasures.NumMeasures);
                    }
                    channelIndex = logic.settings.Channel;
                }
                else if (!pairedPulseMeasures)
                    return;
            }

            // Reached only when a zero shift was refused. The combo box is cleared of its
            // selection and shows the kept shift again.
            if (pairedPulseMeasures)
            {
                MessageBox.Show("A zero 'Shift' setting will disable paired-pulse analysis.\n" +
                    "Remove your paired-pulse ratio measures first.");

                ShiftComboBox.SelectedIndex = -1;
                ShiftComboBox.Text = shift_ms.ToString();
                return;
            }

            FireSettingsChanged();

            SetShiftCursorVisibility(shift_ms);

            // The panel is set again here after SetShiftCursorVisibility so the chart resize that
            // follows sees the final layout.
            MeasuresSplitContainer.Panel2Collapsed = shift_ms == 0.0 ? true : false;
            ResizeMeasureCharts();
            UpdateMeasureCharts();

            PlotShiftedMeasures(channelIndex);
        }

        // this is the original measures which are from the 'real' EPMeasures 
        // (the ones from ExtractSpikeMeasuresNode.logic) class, NOT from the 'pseudo' class used for plotting
        private void PlotCumulativeEPMeasure(CumulativeEPMeasuresData epMeasures, CumulativeEPMeasuresData epMeasuresOther,
                                             int channel, int selectedMeasure, 
                                             ScatterGraph chart)
        {

            try
            {
                if ((epMeasures == null) || (epMeasures.Measures == null) || (epMeasures.Measures[channel] == null))
                    return;

                if (selectedMeasure >= epMeasures.NumMeasures)
                    return;

                double[] times = epMeasures.MeasureTimes[channel][selectedMeasure];
                if ((times == null) || (times.Length == 0))
                    return;

                // Each time stamp is divided by 60 to give the x values held in minutes, and the x
                // range spans from the first stamp to the last.
                double[] minutes = new double[times.Length];
                for (int j = 0; j < minutes.Length; ++j)
                    minutes[j] = times[j] / 60.0;

                // open up the chart x-axis again to allow spanning other ranges for multiple runs
                chart.XAxes[0].Mode = AxisMode.Fixed;

                NationalIntrumentsAids.SafeSetXRange(chart, minutes[0], minutes[minutes.Length - 1]);

                double maxv = double.NaN, minv = double.NaN;
                bool autoscale;
                double s, t;
                lock (logic.ssLock)
                {
                    autoscale = logic.settings.AutoScaleMeasures;

                    s = logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).YMax;
                    t = logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).YMin;
                }
                // Autoscale is used when it is switched on or when either stored bound is NaN.
                // Otherwise the stored YMin and YMax are used as they are.
                if (autoscale || double.IsNaN(s) || double.IsNaN(t))
                {
                    // The range covers both data sets when the second one has values for this
                    // channel and measure. It is rounded outward to whole numbers and padded by
                    // 10% of its span on each side. Example: values 2.3 to 7.6 give 2 to 8, a span
                    // of 6 and a pad of 0.6, so the range is 1.4 to 8.6.
                    maxv = Math.Ceiling(MaxValue(epMeasures.Measures[channel][selectedMeasure]));
                    minv = Math.Floor(MinValue(epMeasures.Measures[channel][selectedMeasure]));
                    if ((epMeasuresOther != null) && (epMeasuresOther.Measures != null) &&
                        (epMeasuresOther.Measures[channel] != null) && (epMeasuresOther.Measures[channel][selectedMeasure] != null))
                    {
                        double maxx = Math.Ceiling(MaxValue(epMeasuresOther.Measures[channel][selectedMeasure]));
                        double minx = Math.Floor(MinValue(epMeasuresOther.Measures[channel][selectedMeasure]));
                        maxv = maxv >= maxx ? maxv : maxx;
                        minv = minv <= minx ? minv : minx;
                    }

                    double f = 0.1;
                    double diff = maxv - minv;
                    double adjust = f * diff;

                    NationalIntrumentsAids.SafeSetYRange(chart, (minv - adjust), (maxv + adjust));
                }
                else
                {
                    maxv = s;
                    minv = t;
                    NationalIntrumentsAids.SafeSetYRange(chart, minv, maxv);
                }

                // Using cropped data

                double[] yvalues = (double[])epMeasures.Measures[channel][selectedMeasure].Clone();
                double[] xvaluesAux = null;
                double[] yvaluesAux = null;
                // The measure array is cloned before cropping, so the stored results are left as
                // they are. If CropNans yields no arrays, the plot is cleared instead.
                MathAids.CropNans(minutes, yvalues, out xvaluesAux, out yvaluesAux);

                if ((xvaluesAux != null) && (yvaluesAux != null))
                    chart.Plots[0].PlotXY(xvaluesAux, yvaluesAux);
                else
                    chart.Plots[0].ClearData();

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return;
            }
        }

        /// <summary>
        /// When autoscale is switched off, the range each chart shows now is stored as that
        /// measure's YMin and YMax. Later plots then keep these bounds. This relies on Panel1 chart
        /// j belonging to measure j.
        /// </summary>
        private void AutoScaleCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
                logic.settings.AutoScaleMeasures = AutoScaleCheckBox.Checked;

            if (!AutoScaleCheckBox.Checked)
            {
                for (int j = 0; j < MeasuresSplitContainer.Panel1.Controls.Count; ++j)
                {
                    NationalInstruments.UI.Range aux = ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[j]).YAxes[0].Range;
                    logic.settings.MyMeasures.GetMeasure_ref(j).YMin = aux.Minimum;
                    logic.settings.MyMeasures.GetMeasure_ref(j).YMax = aux.Maximum;
                }
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Any measure chart's Y-range change is stored on the currently selected measure. The
        /// range is read from the Panel1 chart at that index, not from the sender.
        /// </summary>
        private void newChart_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            int selectedMeasure;
            lock (logic.ssLock)
            {
                selectedMeasure = logic.settings.SelectedMeasure;
                NationalInstruments.UI.Range aux = ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selectedMeasure]).YAxes[0].Range;
                logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).YMin = aux.Minimum;
                logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).YMax = aux.Maximum;

            }

            FireSettingsChanged();
        }

        /// <summary>
        /// Draws one channel of the buffered raw blocks on the given plot. Channels flagged as
        /// having no spikes are cleared at once. The caption shows either the 1-based sync firing
        /// event number, when StimulationStep is -1, or the 1-based step and loop.
        /// </summary>
        private void PlotRawData(Med64DataFifo med64DataFifo,
                            int channel,
                            ScatterPlot scatterPlot, System.Drawing.Color lineColor)
        {
            if ((scatterPlot != null) && (logic.settings.ChannelsWithSpikes != null) && !logic.settings.ChannelsWithSpikes[channel])
            {
                scatterPlot.ClearData();
                return;
            }

            double[] xvalues;
            double[] yvalues;

            // Monitor.Enter with a taken flag releases the lock only if it was acquired. This
            // includes the early return on an empty FIFO, which happens inside the try.
            bool taken = false;
            try
            {
                Monitor.Enter(logic.dataLock, ref taken);

                if ((med64DataFifo == null) || (med64DataFifo.Length == 0))
                    return;


                if (med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep == -1)
                    AcquiredScatterGraph.Caption = string.Format("Sync Firing Event {0}", med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1);
                else
                    AcquiredScatterGraph.Caption = string.Format("Step {0}-{1}", med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep + 1, med64DataFifo.GetElementAt(0).BlockInfo.StimulationLoop + 1);

                // The first pass counts samples across all blocks so one array of samples + 1 can
                // hold them, with one spare slot at the end.
                int samples = 0;
                for (int j = 0; j < med64DataFifo.Length; ++j)
                    samples += med64DataFifo.GetElementAt(j).XValues.Length;

                xvalues = new double[samples + 1];
                yvalues = new double[samples + 1];

                int counter = 0;
                for (int j = 0; j < med64DataFifo.Length; ++j)
                {
                    double[] xlocal = med64DataFifo.GetElementAt(j).XValues;
                    double[,] ylocal = med64DataFifo.GetElementAt(j).DataMatrix;
                    for (int k = 0; k < xlocal.Length; ++k)
                    {
                        xvalues[counter] = xlocal[k];
                        // Each sample of this channel is multiplied by 1000 before plotting.
                        yvalues[counter] = ylocal[k, channel] * 1000.0;
                        ++counter;
                    }
                }

                // extend the trace by one extrapolated point at the right edge
                int last = samples;
                // The spare point continues the last sample step and repeats the last value.
                // Example: x values ending 0.98 and 0.99 give 1.00. At least two samples are
                // needed for this step.
                xvalues[last] = 2.0d * xvalues[last - 1] - xvalues[last - 2];
                yvalues[last] = yvalues[last - 1];
            }
            finally
            {
                if (taken)
                    Monitor.Exit(logic.dataLock);
            }

            // Plotting happens outside dataLock, on arrays this method built, so the data lock is
            // not held during drawing.
            try
            {
                scatterPlot.LineColor = lineColor;
                scatterPlot.PointColor = lineColor;
                scatterPlot.PlotXY(xvalues, yvalues);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            taken = false;
            try
            {
                // After each plot, the axes go back to the ranges stored in the settings, so a new
                // trace never rescales the chart.
                Monitor.Enter(logic.ssLock, ref taken);
                NationalIntrumentsAids.SafeSetXRange(AcquiredScatterGraph, logic.settings.XMinAxis, logic.settings.XMaxAxis);
                NationalIntrumentsAids.SafeSetYRange(AcquiredScatterGraph, logic.settings.YMinAxis, logic.settings.YMaxAxis);

                SetAcquireGraphInteractionModes();
            }
            finally
            {
                if (taken)
                    Monitor.Exit(logic.ssLock);
            }
        }

        private void SetAcquireGraphInteractionModes()
        {
            AcquiredScatterGraph.InteractionMode = GraphInteractionModes.ZoomX |
                GraphInteractionModes.ZoomY |
                GraphInteractionModes.ZoomXY |
                GraphInteractionModes.ZoomAroundPoint |
                GraphInteractionModes.PanX |
                GraphInteractionModes.PanY |
                GraphInteractionModes.EditRange;
        }

        /// <summary>
        /// Stores a user zoom or pan of the trace X axis in the settings, then notifies. It is
        /// ignored while blockEntry is set during construction.
        /// </summary>
        private void AcquiredScatterGraph_XAxisRangeChanged(object sender, XAxisEventArgs e)
        {
            if (blockEntry)
                return;

            NationalInstruments.UI.Range xRange1 = AcquiredScatterGraph.XAxes[0].Range;

            double min = xRange1.Minimum;
            double max = xRange1.Maximum;

            NationalIntrumentsAids.SafeSetXRange(AcquiredScatterGraph, min, max);

            bool taken = false;
            try
            {
                Monitor.Enter(logic.ssLock, ref taken);
                logic.settings.XMinAxis = min;
                logic.settings.XMaxAxis = max;
            }
            finally
            {
                if (taken)
                    Monitor.Exit(logic.ssLock);
            }

            FireSettingsChanged();
        }

        /// <summary>
        /// Same as the X handler, for the Y axis range of the trace chart.
        /// </summary>
        private void AcquiredScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            if (blockEntry)
                return;

            NationalInstruments.UI.Range yRange1 = AcquiredScatterGraph.YAxes[0].Range;

            double min = yRange1.Minimum;
            double max = yRange1.Maximum;

            NationalIntrumentsAids.SafeSetYRange(AcquiredScatterGraph, min, max);

            bool taken = false;
            try
            {
                Monitor.Enter(logic.ssLock, ref taken);
                logic.settings.YMinAxis = min;
                logic.settings.YMaxAxis = max;
            }
            finally
            {
                if (taken)
                    Monitor.Exit(logic.ssLock);
            }

            FireSettingsChanged();

        }

        /// <summary>
        /// Fits the trace chart to its current data. X spans the data exactly. Y is made symmetric
        /// about zero from the larger absolute extreme, widened by 5% and rounded outward. Example:
        /// Y from -3.2 to 4.1 gives ±4.305, then -5 to 5.
        /// </summary>
        private void AutoScaleButton_Click(object sender, EventArgs e)
        {
            double[] xValues = AcquiredScatterGraph.Plots[0].GetXData();
            double[] yValues = AcquiredScatterGraph.Plots[0].GetYData();
            if ((xValues == null) || (yValues == null) || (xValues.Length == 0))
                return;

            double minX = xValues[0];
            double maxX = xValues[0];
            double minY = yValues[0];
            double maxY = yValues[0];
            for (int j = 1, lim = yValues.Length; j < lim; ++j)
            {
                if (xValues[j] < minX)
                    minX = xValues[j];
                else if (xValues[j] > maxX)
                    maxX = xValues[j];

                if (yValues[j] < minY)
                    minY = yValues[j];
                else if (yValues[j] > maxY)
                    maxY = yValues[j];
            }

            double newMaxX = maxX;
            double newMinX = minX;
            maxY = System.Math.Max(System.Math.Abs(minY), System.Math.Abs(maxY));
            minY = -maxY;
            double newMaxY = Math.Ceiling(0 + 1.05 * (maxY - 0));
            double newMinY = Math.Floor(0 + 1.05 * (minY - 0));

            // Each axis range is written to the settings only if SafeSetXRange or SafeSetYRange
            // reports that it was applied.
            if (NationalIntrumentsAids.SafeSetXRange(AcquiredScatterGraph, newMinX, newMaxX))
            {
                logic.settings.XMinAxis = newMinX;
                logic.settings.XMaxAxis = newMaxX;
            }

            if (NationalIntrumentsAids.SafeSetYRange(AcquiredScatterGraph, newMinY, newMaxY))
            {
                logic.settings.YMinAxis = newMinY;
                logic.settings.YMaxAxis = newMaxY;
            }

            FireSettingsChanged();
        }

        /// <summary>
        /// Returns the largest finite value, skipping NaN and infinities. Null, empty or all
        /// non-finite input gives NaN, which callers pass on to Math.Ceiling and the range setter.
        /// </summary>
        private double MaxValue(double[] values)
        {
            if ((values == null) || (values.Length == 0))
                return double.NaN;

            double max = double.MinValue;
            for (int j = 0, lim = values.Length; j < lim; ++j)
                if (!double.IsNaN(values[j]) && !double.IsInfinity(values[j]) && values[j] > max)
                    max = values[j];

            if (max == double.MinValue)
                max = double.NaN;

            return max;
        }

        /// <summary>
        /// Mirror of MaxValue. Returns the smallest finite value, or NaN when there is none.
        /// </summary>
        private double MinValue(double[] values)
        {
            if ((values == null) || (values.Length == 0))
                return double.NaN;

            double min = double.MaxValue;
            for (int j = 0, lim = values.Length; j < lim; ++j)
                if (!double.IsNaN(values[j]) && !double.IsInfinity(values[j]) && (!double.IsNaN(values[j])) && values[j] < min)
                    min = values[j];

            if (min == double.MaxValue)
                min = double.NaN;

            return min;
        }


        /// <summary>
        /// Creates a scatter graph used to chart a single measure.
        /// </summary>
        /// <param name="xAxisCaption">not used</param>
        /// <param name="yAxisCaption">text for Y axis label, also used as the graph name</param>
        /// <param name="plotColor">line and point color</param>
        /// <param name="solidLine">is a solid line draw between measures or a dashed line</param>
        /// <param name="maxYValue">upper Y bound; an invalid range falls back to 0 to 10</param>
        /// <param name="minYValue">lower Y bound; an invalid range falls back to 0 to 10</param>
        /// <returns></returns>
        public ScatterGraph CreateScatterGraph(string xAxisCaption, string yAxisCaption,
                                               System.Drawing.Color plotColor, bool solidLine,
                                               double maxYValue, double minYValue)
        {
            ScatterPlot yPlot = new NationalInstruments.UI.ScatterPlot();
            yPlot.LineColor = plotColor;
            yPlot.PointColor = plotColor;
            yPlot.PointStyle = NationalInstruments.UI.PointStyle.SolidCircle;
            yPlot.PointSize = new System.Drawing.Size(5, 5);
            yPlot.LineStyle = solidLine ? NationalInstruments.UI.LineStyle.Solid : NationalInstruments.UI.LineStyle.Dash;

            NationalInstruments.UI.XAxis xAxis = new NationalInstruments.UI.XAxis();
            NationalInstruments.UI.YAxis yAxis = new NationalInstruments.UI.YAxis();
            yPlot.XAxis = xAxis;
            yPlot.YAxis = yAxis;
            yPlot.YAxis.Mode = AxisMode.Fixed;
            yPlot.ToolTipsEnabled = true;

            xAxis.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            xAxis.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            xAxis.MajorDivisions.GridVisible = true;

            yAxis.Caption = yAxisCaption;
            yAxis.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            yAxis.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            yAxis.MajorDivisions.GridVisible = true;

            if ((double.IsNaN(minYValue)) || (double.IsNaN(maxYValue)) ||
                (double.IsInfinity(minYValue)) || (double.IsInfinity(maxYValue)) ||
                (minYValue >= maxYValue))
            {
                yAxis.Range = new NationalInstruments.UI.Range(0.0, 10.0);
            }
            else
            {
                yAxis.Range = new NationalInstruments.UI.Range(minYValue, maxYValue);
            }

            ScatterGraph newChart = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            newChart.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            newChart.Border = NationalInstruments.UI.Border.Solid;
            newChart.CaptionBackColor = System.Drawing.SystemColors.Control;
            newChart.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            newChart.ContextMenuStrip = MeasureChartContextMenuStrip;
            newChart.Dock = System.Windows.Forms.DockStyle.None;
            newChart.Location = new System.Drawing.Point(0, 0);
            newChart.Margin = new System.Windows.Forms.Padding(0);
            newChart.Name = yAxisCaption;
            newChart.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            yPlot});
            newChart.Size = new System.Drawing.Size(100, 100);
            newChart.TabIndex = 25;
            newChart.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            xAxis});
            newChart.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            yAxis});
            newChart.InteractionMode = GraphInteractionModes.ZoomX |
                GraphInteractionModes.ZoomY |
                GraphInteractionModes.ZoomXY |
                GraphInteractionModes.ZoomAroundPoint |
                GraphInteractionModes.PanX |
                GraphInteractionModes.PanY |
                GraphInteractionModes.EditRange;
            // The chart is wired to the shared measure-chart handlers. MouseDown selects, the
            // wheel steps through measures, and a Y-range change is stored on the selected
            // measure.
            newChart.CursorChanged += new System.EventHandler(newChart_CursorChanged);
            newChart.MouseDown += MeasureScatterGraph_Click;
            newChart.MouseWheel += new MouseEventHandler(NewChart_MouseWheel);
            newChart.YAxisRangeChanged += new NationalInstruments.UI.YAxisEventHandler(newChart_YAxisRangeChanged);
            // Typed range limits in the edit box are shown with up to three decimals.
            newChart.YAxes[0].EditRangeNumericFormatMode = NumericFormatMode.CreateGenericMode("0.###");

            return newChart;
        }

        /// <summary>
        /// Applies the copied measure's cursors to every channel of the selected measure. It does
        /// nothing until a copy has been made.
        /// </summary>
        private void PasteCursorsAllChannelsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (measureCopy == null)
                return;

            lock (logic.ssLock)
                logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).SetCursorsAllChannels(measureCopy);

            UpdateMeasureCharts();
            UpdateMeasureTables();
            FireSettingsChanged();
        }

        /// <summary>
        /// Applies the cursors from the channel that was current at copy time to the current
        /// channel of the selected measure.
        /// </summary>
        private void PasteCursorsSingleChannelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (measureCopy == null)
                return;

            lock (logic.ssLock)
                logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).SetCursorsSingleChannel(
                    measureCopy,
                    copiedChannel,
                    logic.settings.Channel);

            UpdateMeasureCharts();
            UpdateMeasureTables();
            FireSettingsChanged();
        }

        /// <summary>
        /// Takes a copy, not a reference, of the selected measure, so later edits do not change
        /// what will be pasted. The current channel is recorded with it.
        /// </summary>
        private void CopyCursorsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                if (logic.settings.MyMeasures.NumMeasures == 0)
                    return;

                measureCopy = logic.settings.MyMeasures.GetMeasure_cpy(logic.settings.SelectedMeasure);
                copiedChannel = logic.settings.Channel;
            }
        }

        /// <summary>
        /// Changes the selected measure when the mouse wheel is used. This allows the user to select which
        /// measure is described by the active controls.
        /// </summary>
        private void NewChart_MouseWheel(object sender, MouseEventArgs e)
        {
            // Only the sign of Delta is used, so one wheel event moves one measure whatever its
            // size. A negative delta (scrolling down) selects the next measure. The result is
            // clamped to the valid range. Example: with three measures, scrolling down at index 2
            // stays at 2.
            int sign = e.Delta;

            int selectedMeasure;
            lock (logic.ssLock)
            {
                selectedMeasure = logic.settings.SelectedMeasure;

                if (sign < 0)
                    ++selectedMeasure;
                else
                    --selectedMeasure;

                if (selectedMeasure < 0)
                    selectedMeasure = 0;

                if (selectedMeasure >= logic.settings.MyMeasures.NumMeasures)
                    selectedMeasure = logic.settings.MyMeasures.NumMeasures - 1;

                logic.settings.SelectedMeasure = selectedMeasure;
            }

            // The matching row in the measures grid is selected so the table follows the wheel
            // choice.
            if (!EPMeasureGridView.Rows[selectedMeasure].Cells[1].Selected)
                EPMeasureGridView.Rows[selectedMeasure].Cells[1].Selected = true;

            UpdateMeasureCharts();
            UpdateMeasureTables();
        }

        private void ChannelSelectionComboBox_Leave(object sender, EventArgs e)
        {
            ProcessNewChannel();
        }

        private void ChannelSelectionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ProcessNewChannel();
        }

        private void ChannelSelectionComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                ProcessNewChannel();
        }

        /// <summary>
        /// The combo box shows channels from 1 and the settings store them from 0. Text that is not
        /// a number or falls outside 1 to maxChannel is replaced by the stored channel. Picking the
        /// channel that is already current returns without any update.
        /// </summary>
        private void ProcessNewChannel()
        {
            try
            {
                int newChannel;

                bool parseable = Int32.TryParse(ChannelSelectionComboBox.Text, out newChannel);
                if (!parseable || (newChannel < 1) || (newChannel > maxChannel))
                {
                    int oldChannel;
                    lock (logic.ssLock)
                        oldChannel = logic.settings.Channel;

                    ChannelSelectionComboBox.Text = (oldChannel + 1).ToString();
                    return;
                }

                bool newExport;
                bool hasRows;
                int row = 0;
                lock (logic.ssLock)
                {
                    if (newChannel == (logic.settings.Channel + 1))
                        return;

                    logic.settings.Channel = newChannel - 1;

                    newExport = logic.settings.ActiveChannelExports_ref[newChannel - 1];
                    hasRows = (logic.settings.MyMeasures.NumMeasures != 0) &&
                        (EPCursorGridView.Rows.Count != 0);

                    // The cursor-grid row for the channel is looked up only when there are
                    // measures and grid rows. Otherwise only the export checkbox is refreshed and
                    // the change is announced.
                    if (hasRows)
                        row = logic.settings.GetRowNumberOfChannel(newChannel - 1);
                }

                ExportChannelCheckBox.Checked = newExport;

                if (!hasRows)
                {
                    FireSettingsChanged();
                    return;
                }

                EPCursorGridView.Rows[row].Cells[0].Selected = true;
                UpdateDisplay_OnGuiThread();

                // After the display refresh, the measure-chart click handler is called again with
                // lastDoubleClicked and no mouse arguments, so the chart view follows the new
                // channel.
                MeasureScatterGraph_Click(lastDoubleClicked, null);

                FireSettingsChanged();
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception carrying only the message. The
                // original type and stack are not kept.
                throw new Exception(e.Message);
            }
        }
    }
}
