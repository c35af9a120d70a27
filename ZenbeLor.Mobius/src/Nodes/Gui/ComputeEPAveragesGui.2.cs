/*
 * Shows per-channel EP averages for one node as a table of measures by phases, a checked list for
 * hiding measures, and a scatter graph with one line per visible measure plus error bars.
 * UpdateDisplay_OnGuiThread rebuilds the table layout, fills in its values, redraws the chart and
 * restores the splitter position, in that order. Settings fields are read and written under
 * logic.ssLock, and the epData arrays under logic.dataLock. Control events write user edits back
 * into the settings and call FireSettingsChanged. The row and phase-column counts cached by the
 * layout step are reused when filling values, so the layout step must run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZenbeLor.Tools.Diagnostics;

using NationalInstruments.Analysis.Dsp;
using NationalInstruments.Analysis.Math;

using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

using ZenbeLor.Mobius.Logic;
using static ZenbeLor.Mobius.Logic.Magic;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public partial class ComputeEPAveragesGui : BaseNodeGui
    {
        /// <summary>
        /// Node logic cast from the constructor argument; every settings, lock and data access in
        /// this class goes through it.
        /// </summary>
        private ComputeEPAveragesNode logic;

        /// <summary>
        /// Number of phases and number of measure rows the grid was last built for, compared
        /// against the settings to decide whether a rebuild is needed and reused as loop bounds
        /// when writing cell values.
        /// </summary>
        private int currentNumDataCols = 0;
        private int currentNumRows = 0;

        /// <summary>
        /// Counts SplitterMoved calls that were ignored; once it reaches 2, later moves are saved
        /// to the settings.
        /// </summary>
        private int numSpitterSets = 0;

        private double lastXMin = Double.NaN;
        /// <summary>
        /// Rounded, widened X maximum from the last ShrinkPlotHorizontally call, used to widen the
        /// axis only when its maximum has changed. Starts as NaN, so the first call always widens.
        /// </summary>
        private double lastXMax = Double.NaN;

        /// <summary>
        /// Cleared when the user toggles a hidden measure, forcing the next layout pass to rebuild
        /// the grid; set again after each rebuild.
        /// </summary>
        private bool noChangeInMeasureVisibility = true;

        /// <summary>
        /// Builds no components and leaves logic unset; only the other constructor initializes the
        /// form.
        /// </summary>
        public ComputeEPAveragesGui()
        {
        }

        /// <summary>
        /// Casting nodeLogic throws InvalidCastException unless it is a ComputeEPAveragesNode.
        /// Fills the channel combo with all 64 one-based labels before stored settings are applied.
        /// </summary>
        public ComputeEPAveragesGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            this.logic = (ComputeEPAveragesNode)nodeLogic;
            this.InitializeComponent();

            //we have 64 possible channels
            for (int i = 0; i < 64; ++i)
            {
                // Labels are one-based while settings.Channel is zero-based; ProcessNewChannel
                // subtracts one when reading the text back.
                string s = String.Format("{0}", i + 1);
                this.ChannelComboBox.Items.Add(s);
            }

            this.SetSettings();

            //force our own style of background color
            this.EPAveragesScatterGraph.PlotAreaColor = this.logic.ProtocolSettings.ChartBackColor;
        }

        /// <summary>
        /// Does nothing until ActiveChannels, MeasureNames and PhaseNames all exist, because the
        /// layout and chart steps index into them.
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            lock (this.logic.ssLock)
            {
                if (this.logic.settings.ActiveChannels == null ||
                    this.logic.settings.MeasureNames == null ||
                    this.logic.settings.PhaseNames == null)
                {
                    return;
                }
            }

            // Layout must come before values: UpdateTableValuesFromLogic writes into cells by
            // index using the counts this step caches.
            this.UpdateTableLayoutFromLogic();
            this.UpdateTableValuesFromLogic();
            this.UpdateChartFromLogic();

            this.ComputeEPAveragesSplitContainer.SplitterDistance = this.logic.settings.SplitterDistance;
        }

        /// <summary>
        /// Rebuilds the combo list only when the settings flag reports that the active channels
        /// changed. It is called while ssLock is already held; C# lock is re-entrant on the same
        /// thread, so the nested lock does not block.
        /// </summary>
        private void UpdateActiveChannels()
        {
            lock (this.logic.ssLock)
            {
                if (this.logic.settings.HaveActiveChannelsChange)
                {
                    this.PopulateChannelSelector(this.logic.settings.ActiveChannels);
                }
            }
        }

        /// <summary>
        /// Maps the stored zero-based channel onto the matching combo entry, taking into account
        /// which channels are listed.
        /// </summary>
        private void UpdateSelectedChannel()
        {
            int currentChannel = 0;

            lock (this.logic.ssLock)
            {
                currentChannel = this.logic.settings.Channel;
                this.SetChannelSelection(currentChannel, this.logic.settings.ActiveChannels);
            }
        }

        /// <summary>
        /// Rebuilds the grid when the phase count, the measure count for the current channel,
        /// hidden-measure visibility or the ResetTableLayout flag changed. Otherwise it returns and
        /// leaves existing cells in place. The grid has one name column plus an average and an sd
        /// column per phase, so 3 phases give 7 columns.
        /// </summary>
        private void UpdateTableLayoutFromLogic()
        {
            int currentChannel;
            int newNumDataCols;
            int newNumRows;
            bool resetTableLayout;

            lock (this.logic.ssLock)
            {
                if (this.logic.settings.MeasureNames == null)
                { return; }
            }

            lock (this.logic.ssLock)
            {
                currentChannel = this.logic.settings.Channel;
                newNumDataCols = this.logic.settings.NumPhases;
                // MeasureNames is indexed by channel first, so the row count follows the selected
                // channel.
                newNumRows = this.logic.settings.MeasureNames[currentChannel].Length;
                resetTableLayout = this.logic.settings.ResetTableLayout;
            }

            if (this.currentNumDataCols == newNumDataCols && this.currentNumRows == newNumRows &&
                    this.noChangeInMeasureVisibility && !resetTableLayout)
            {
                return;
            }

            lock (this.logic.ssLock)
            {
                // ResetTableLayout is a one-shot request and is cleared as soon as a rebuild
                // starts.
                this.logic.settings.ResetTableLayout = false;
            }

            // Caches the new sizes before rebuilding; the value filler relies on them matching the
            // grid.
            currentNumDataCols = newNumDataCols;
            currentNumRows = newNumRows;

            this.EPAveragesSpikeDataGridView.Rows.Clear();
            this.EPAveragesSpikeDataGridView.Columns.Clear();
            this.HideMeasuresCheckedListBox.Items.Clear();

            this.EPAveragesSpikeDataGridView.Columns.Add("Measures", "Measures");
            lock (this.logic.ssLock)
            {
                for (int i = 0; i < this.currentNumDataCols; ++i)
                {
                    this.EPAveragesSpikeDataGridView.Columns.Add("Phase" + i, this.logic.settings.PhaseNames[i]);
                    this.EPAveragesSpikeDataGridView.Columns.Add("stdev" + i, "+/- sd");
                }
            }

            // Sorting is disabled so that row k always stays measure k, the index used by cell
            // values, colors and hidden flags.
            for (int i = 0; i < this.EPAveragesSpikeDataGridView.Columns.Count; ++i)
            {
                this.EPAveragesSpikeDataGridView.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            lock (this.logic.ssLock)
            {
                int k = 0;
                for (int i = 0; i < this.currentNumRows; ++i)
                {
                    this.EPAveragesSpikeDataGridView.Rows.Add();
                    // k advances together with i, so grid row, checked-list item and hidden-flag
                    // index all equal the measure index.
                    this.EPAveragesSpikeDataGridView.Rows[k].Cells[0].Value = this.logic.settings.MeasureNames[currentChannel][i];
                    this.HideMeasuresCheckedListBox.Items.Add(this.logic.settings.MeasureNames[currentChannel][i],
                        this.logic.settings.GetHiddenMeasure(k));
                    this.EPAveragesSpikeDataGridView.Rows[k].Visible = !this.logic.settings.GetHiddenMeasure(k);

                    // The palette depends on storage format; measure k takes entry k modulo the
                    // palette length, so colors repeat once measures outnumber entries.
                    if (this.logic.StorageFormat == TypeEPAverages.EPAveragesStorageFormat.EPS)
                    {
                        this.EPAveragesSpikeDataGridView.Rows[k].Cells[0].Style.ForeColor =
                             Display.EPLineColors[k % Display.EPLineColors.Length];
                    }
                    else
                    {
                        this.EPAveragesSpikeDataGridView.Rows[k].Cells[0].Style.ForeColor =
                             Display.LineColors[k % Display.LineColors.Length];
                    }

                    this.EPAveragesSpikeDataGridView.ClearSelection();
                    k++;
                }
            }

            this.EPAveragesSpikeDataGridView.AutoResizeColumns();
            // Marks visibility as applied, so later updates skip the rebuild until something
            // changes.
            this.noChangeInMeasureVisibility = true;
        }

        /// <summary>
        /// Writes each measure's per-phase average and standard deviation as two-decimal text, for
        /// example 3.14159 as "3.14", and shows NaN as "---". Column 0 holds names, so colIndex is
        /// incremented before each write: phase j's average lands in column 2j+1 and its sd in
        /// 2j+2.
        /// </summary>
        private void UpdateTableValuesFromLogic()
        {
            lock (this.logic.dataLock)
            {
                if (this.logic.epData == null)
                {
                    PDebug.Tag(this, "logic.epData is null");
                    return;
                }
            }

            int currentChannel = 0;
            lock (this.logic.ssLock)
            {
                currentChannel = this.logic.settings.Channel;
            }

            // Loops over the cached layout sizes, so the data arrays for the current channel must
            // have at least currentNumRows measures and currentNumDataCols phases.
            lock (this.logic.dataLock)
            {
                int k = 0;
                for (int i = 0; i < currentNumRows; ++i)
                {
                    int colIndex = 0;

                    for (int j = 0; j < currentNumDataCols; ++j)
                    {
                        colIndex++;
                        if (!Double.IsNaN(this.logic.epData.epAverages[currentChannel][i][j]))
                        {
                            this.EPAveragesSpikeDataGridView[colIndex, k].Value = String.Format("{0:0.00}", this.logic.epData.epAverages[currentChannel][i][j]);
                        }
                        else
                        {
                            this.EPAveragesSpikeDataGridView[colIndex, k].Value = "---";
                        }

                        colIndex++;
                        if (!Double.IsNaN(this.logic.epData.epStdDevs[currentChannel][i][j]))
                        {
                            this.EPAveragesSpikeDataGridView[colIndex, k].Value = String.Format("{0:0.00}", this.logic.epData.epStdDevs[currentChannel][i][j]);
                        }
                        else
                        {
                            this.EPAveragesSpikeDataGridView[colIndex, k].Value = "---";
                        }
                    }
                    k++;
                }
            }

            this.EPAveragesSpikeDataGridView.AutoResizeColumns();
        }

        /// <summary>
        /// Redraws the graph from scratch: removes and disposes every existing plot, clears the
        /// data, then adds one line per measure that is not hidden. Hidden measures are skipped but
        /// still advance k, so hidden flags and colors stay keyed by measure index.
        /// </summary>
        private void UpdateChartFromLogic()
        {
            int currentChannel = 0;
            int numPhases = 0;
            int numMeasures = 0;

            lock (this.logic.ssLock)
            {
                if (this.logic.settings.MeasureNames == null)
                { return; }
            }

            lock (this.logic.ssLock)
            {
                currentChannel = this.logic.settings.Channel;
                numPhases = this.logic.settings.NumPhases;
                numMeasures = this.logic.settings.MeasureNames[currentChannel].Length;
            }

            this.ConfigureZooming();

            // Removal runs from the last plot to the first, so removing an item never shifts the
            // index of plots still to be visited.
            for (int i = this.EPAveragesScatterGraph.Plots.Count - 1; i >= 0; --i)
            {
                ScatterPlot plot = this.EPAveragesScatterGraph.Plots[i];
                this.EPAveragesScatterGraph.Plots.Remove(plot);
                plot.Dispose();
                plot = null;
            }

            EPAveragesScatterGraph.ClearData();

            int k = 0;
            for (int i = 0; i < numMeasures; ++i)
            {
                lock (this.logic.ssLock)
                {
                    if (this.logic.settings.GetHiddenMeasure(k))
                    {
                        k++;
                        continue;
                    }
                }
                k++;

                ScatterPlot plot = null;

                Color color;
                if (this.logic.StorageFormat == TypeEPAverages.EPAveragesStorageFormat.EPS)
                {
                    color = Display.EPLineColors[i % Display.LineColors.Length];
                }
                else
                {
                    color = Display.LineColors[i % Display.LineColors.Length];
                }

                // Returns null when there is no data or an ArgumentException was caught; in that
                // case the axes are left untouched.
                plot = this.CreateNewMeasurePlot(currentChannel, numPhases, i, this.logic.epData, color);

                if (plot != null)
                {
                    // The axes are adjusted after each measure that produced a plot, so one chart
                    // update can run these adjustments several times.
                    this.ShiftYAxisDown();
                    this.ShrinkPlotHorizontally();
                }
            }
        }

        /// <summary>
        /// Copies channel list, channel selection and last-X settings into the controls under a
        /// single ssLock hold; the nested locks in the called methods re-enter it.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            lock (this.logic.ssLock)
            {
                this.UpdateActiveChannels();
                this.UpdateSelectedChannel();
                this.UseLastXPointsCheckBox.Checked = this.logic.settings.UseLastXPoints;
                this.LastXPointsCheckBox.Text = this.logic.settings.LastXPoints.ToString();
            }
        }

        /// <summary>
        /// Commits any text still being edited in the channel and last-X boxes, just as leaving
        /// those controls would.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
            this.ProcessNewChannel();
            this.LastXPointsCheckBox_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Lists only active channels as one-based labels, so active [false, true, true] gives "2"
        /// and "3". When no hardware info exists or no channel is active, it falls back to all 64
        /// channels.
        /// </summary>
        private void PopulateChannelSelector(bool[] activeChannels)
        {
            int numActiveChan = 0;

            if (activeChannels != null)
            {
                for (int i = 0; i < activeChannels.Length; ++i)
                {
                    if (activeChannels[i]) ++numActiveChan;
                }
            }

            //we dont have any hardware info, or we do, but there's no active channels
            if (activeChannels == null || (numActiveChan == 0))
            {
                this.ChannelComboBox.Items.Clear();
                //we have 64 possible channels
                for (int i = 0; i < 64; ++i)
                {
                    string s = String.Format("{0}", i + 1);
                    this.ChannelComboBox.Items.Add(s);
                }
            }
            else
            {
                this.ChannelComboBox.Items.Clear();
                for (int i = 0; i < activeChannels.Length; ++i)
                {
                    if (activeChannels[i])
                    {
                        string s = String.Format("{0}", i + 1);
                        this.ChannelComboBox.Items.Add(s);
                    }
                }
            }
        }

        /// <summary>
        /// Converts a zero-based channel into a combo index by counting the active channels before
        /// it. For example, active [T, F, T, T] with channel 3 counts channels 0 and 2, so it
        /// selects index 2 ("4"). A null array means the full 64-item list, where index equals
        /// channel.
        /// </summary>
        private void SetChannelSelection(int logicChannel, bool[] activeChannels)
        {
            if (activeChannels == null)
            {
                this.ChannelComboBox.SelectedIndex = logicChannel;
                return;
            }

            //loop through until we find our channel
            int activeIndex = 0;
            int comboSelectIndex = -1;
            for (int i = 0; i < activeChannels.Length; ++i)
            {
                if (i == logicChannel)
                {
                    if (activeChannels[i])
                    {
                        comboSelectIndex = activeIndex;
                    }
                    else
                    {
                        comboSelectIndex = -1;
                    }

                    break;
                }

                if (activeChannels[i])
                {
                    activeIndex++;
                }
            }

            // An inactive channel, or one past the array end, leaves comboSelectIndex at -1. The
            // first item is then selected if any exist; otherwise -1 clears the selection.
            if (comboSelectIndex == -1 && this.ChannelComboBox.Items.Count > 0)
            {
                this.ChannelComboBox.SelectedIndex = 0;
            }
            else
            {
                this.ChannelComboBox.SelectedIndex = comboSelectIndex;
            }
        }

        /// <summary>
        /// Pads the X range when its maximum differs from the last stored one. The maximum rises by
        /// 10 percent of its magnitude, then the minimum drops by 10 percent of that raised
        /// maximum. For example, [0, 4] becomes [-0.44, 4.4]. The next call reads 4.4, matches
        /// lastXMax and does not widen again.
        /// </summary>
        private void ShrinkPlotHorizontally()
        {
            double newXMax = (double)this.EPAveragesScatterGraph.XAxes[0].Range.Maximum;
            double newXMin = (double)this.EPAveragesScatterGraph.XAxes[0].Range.Minimum;

            if (newXMax != this.lastXMax)
            {
                newXMax += .1 * Math.Abs(newXMax);
                newXMin -= .1 * Math.Abs(newXMax);
            }

            newXMax = Math.Round(newXMax, 2);
            newXMin = Math.Round(newXMin, 2);

            // Stored before the validity check, so a rejected range still updates the comparison
            // value.
            this.lastXMax = newXMax;

            // Rejects NaN, infinite or empty ranges; the axis is then left as it was and only a
            // debug tag is written.
            if (Double.IsNaN(newXMin) || Double.IsNaN(newXMax) ||
                Double.IsInfinity(newXMin) || Double.IsInfinity(newXMax) ||
                newXMin >= newXMax)
            {
                PDebug.Tag("NationalIntrumentsAids", String.Format("Invalid range limits: xmin: {0}, xmax: {1}",
                    newXMin, newXMax));
                return;
            }

            this.EPAveragesScatterGraph.XAxes[0].Range = new Range(newXMin, newXMax);
        }

        /// <summary>
        /// Raises only the Y maximum, by half of whichever end has the larger magnitude, which
        /// leaves space above the data. For example, [-6, 4] becomes [-6, 7] and [0, 10] becomes
        /// [0, 15]; the minimum is only rounded.
        /// </summary>
        private void ShiftYAxisDown()
        {
            double newYMax = (double)this.EPAveragesScatterGraph.YAxes[0].Range.Maximum;
            double newYMin = (double)this.EPAveragesScatterGraph.YAxes[0].Range.Minimum;

            newYMax = (Math.Abs(newYMin) > Math.Abs(newYMax) ?
                            newYMax + .5 * Math.Abs(newYMin) : newYMax + .5 * Math.Abs(newYMax));

            newYMax = Math.Round(newYMax, 2);
            newYMin = Math.Round(newYMin, 2);

            if (Double.IsNaN(newYMin) || Double.IsNaN(newYMax) ||
                Double.IsInfinity(newYMin) || Double.IsInfinity(newYMax) ||
                newYMin >= newYMax)
            {
                PDebug.Tag("NationalIntrumentsAids", String.Format("Invalid range limits: ymin: {0}, ymax: {1}",
                    newYMin, newYMax));
                return;
            }

            this.EPAveragesScatterGraph.YAxes[0].Range = new Range(newYMin, newYMax);
        }

        /// <summary>
        /// Places a caption-only annotation at the axes' current maximum corner reading "Shifted"
        /// plus the measure name. Its caption is offset (numMeasures + measure) * 12 pixels down
        /// from the top left, so with 3 measures, measure 1 sits 48 pixels down.
        /// </summary>
        private void AddNewShiftedLegendItem(int measure, Color plotColor, int numMeasures)
        {
            XYPointAnnotation legendItem = new XYPointAnnotation(
                this.EPAveragesScatterGraph.XAxes[0],
                this.EPAveragesScatterGraph.YAxes[0],
                this.EPAveragesScatterGraph.XAxes[0].Range.Maximum,
                this.EPAveragesScatterGraph.YAxes[0].Range.Maximum);
            lock (this.logic.ssLock)
            {
                legendItem.Caption = "Shifted " + this.logic.settings.MeasureNames[this.logic.settings.Channel][measure];
            }
            legendItem.CaptionForeColor = plotColor;
            legendItem.ArrowVisible = false;
            legendItem.CaptionVisible = true;

            //hide the annotation in back of the graphed data, its a small price to remove jitter
            legendItem.CaptionZOrder = AnnotationZOrder.BeforePlot;

            legendItem.CaptionAlignment = new AnnotationCaptionAlignment(BoundsAlignment.TopLeft,
                                                                         2, (numMeasures + measure) * 12);

            legendItem.ShapeVisible = false;

            this.EPAveragesScatterGraph.Annotations.Add(legendItem);
        }

        /// <summary>
        /// Builds one line for a measure with x equal to the phase index and y equal to that
        /// phase's average. NaN or infinite averages are skipped and get no error bar. The line is
        /// added to the graph after its error bars.
        /// </summary>
        private ScatterPlot CreateNewMeasurePlot(int currentChannel, int newNumPhases, int measure,
            EPAverages epData, Color plotColor)
        {
            lock (this.logic.dataLock)
            {
                if (epData == null)
                {
                    PDebug.Tag(this, "logic.epData is null");
                    return null;
                }
            }

            try
            {
                // Measure lines use width 2 and 10-pixel points; error bars use width 1 and
                // 3-pixel points.
                ScatterPlot newPlot = CreateNewPlot(measure, 2, 10, plotColor);

                lock (this.logic.dataLock)
                {
                    for (int i = 0; i < newNumPhases; ++i)
                    {
                        double average = epData.epAverages[currentChannel][measure][i];
                        if (!Double.IsNaN(average) && !Double.IsInfinity(average))
                        {
                            newPlot.PlotXYAppend(i, average);

                            this.PlotErrorBar(currentChannel, i, measure, average, plotColor);
                        }
                    }
                }

                this.EPAveragesScatterGraph.Plots.Add(newPlot);

                return newPlot;
            }
            catch (ArgumentException e)
            {
                PDebug.Tag(this, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates a solid line with filled circles in one color, bound to the graph's first X and
        /// Y axes; the caller adds it to the graph.
        /// </summary>
        private ScatterPlot CreateNewPlot(int measure, int lineWidth, int circleWidth, Color plotColor)
        {
            ScatterPlot newPlot = new ScatterPlot();
            newPlot.XAxis = this.EPAveragesScatterGraph.XAxes[0];
            newPlot.YAxis = this.EPAveragesScatterGraph.YAxes[0];
            newPlot.LineStyle = LineStyle.Solid;
            newPlot.LineColor = plotColor;
            newPlot.LineWidth = lineWidth;
            newPlot.PointStyle = PointStyle.SolidCircle;
            newPlot.PointColor = newPlot.LineColor;
            newPlot.PointSize = new Size(circleWidth, circleWidth);
            newPlot.ToolTipsEnabled = true;

            return newPlot;
        }

        /// <summary>
        /// Draws a vertical segment at x = phase from average + sd to average - sd; for example,
        /// average 5 with sd 1.5 gives points (phase, 6.5) and (phase, 3.5). A NaN, infinite or
        /// zero sd adds nothing, and any exception is only logged.
        /// </summary>
        private void PlotErrorBar(int currentChannel, int phase, int measure, double average, Color plotColor)
        {
            try
            {
                ScatterPlot newPlot = CreateNewPlot(measure, 1, 3, plotColor);

                double stdDev;
                lock (this.logic.dataLock)
                {
                    stdDev = this.logic.epData.epStdDevs[currentChannel][measure][phase];
                }

                if (Double.IsNaN(stdDev) || Double.IsInfinity(stdDev) || stdDev == 0)
                { return; }

                newPlot.PlotXYAppend(phase, average + stdDev);
                newPlot.PlotXYAppend(phase, average - stdDev);

                this.EPAveragesScatterGraph.Plots.Add(newPlot);
            }
            catch (Exception exception)
            {
                PDebug.Tag(this, exception.Message);
            }
        }

        /// <summary>
        /// Enables zooming, panning, cursor dragging and range editing on the graph; it is
        /// reapplied on every chart update.
        /// </summary>
        private void ConfigureZooming()
        {
            this.EPAveragesScatterGraph.InteractionMode = GraphInteractionModes.ZoomX |
                                                          GraphInteractionModes.ZoomY |
                                                          GraphInteractionModes.ZoomAroundPoint |
                                                          GraphInteractionModes.PanX |
                                                          GraphInteractionModes.PanY |
                                                          GraphInteractionModes.DragCursor |
                                                          GraphInteractionModes.EditRange;
        }

        /// <summary>
        /// Selecting an item, pressing Enter and leaving the box all run the same channel commit.
        /// </summary>
        private void ChannelComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ProcessNewChannel();
        }

        private void ChannelComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this.ProcessNewChannel();
            }
        }

        private void ChannelComboBox_Leave(object sender, EventArgs e)
        {
            this.ProcessNewChannel();
        }

        /// <summary>
        /// Validates the one-based text and stores it as a zero-based channel, so "5" becomes
        /// Channel 4, then redraws and raises a settings change. Text that does not parse, or a
        /// number outside 1 to 64, is replaced with the stored channel; out-of-range numbers also
        /// show a message.
        /// </summary>
        private void ProcessNewChannel()
        {
            int tempChan = -1;
            bool isValidChan = Int32.TryParse(this.ChannelComboBox.Text, out tempChan);

            //bad number, just resetting it
            if (!isValidChan)
            {
                lock (this.logic.ssLock)
                {
                    //here to fix if we had a wrong window off-the-bat
                    this.ChannelComboBox.Text = (this.logic.settings.Channel + 1).ToString();
                }
                return;
            }
            else if (tempChan < 1 || tempChan > 64)
            {
                MessageBox.Show(this, String.Format("Valid range is [{0}, {1}].", 1, 64));

                lock (this.logic.ssLock)
                {
                    this.ChannelComboBox.Text = (this.logic.settings.Channel + 1).ToString();
                }
                return;
            }

            lock (this.logic.ssLock)
            {
                // An unchanged channel returns before redrawing, so repeated commits from Enter,
                // Leave and selection do not refresh twice.
                if ((this.logic.settings.Channel + 1) == tempChan) { return; }

                this.logic.settings.Channel = tempChan - 1;
            }

            this.UpdateDisplay();
            this.FireSettingsChanged();
        }

        private void copyImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copies the graph image to the clipboard after clearing whatever was there.
            Clipboard.Clear();
            this.EPAveragesScatterGraph.ToClipboard();
        }

        /// <summary>
        /// Writes the checkbox state into the settings under ssLock.
        /// </summary>
        private void UseLastXPointsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (this.logic.ssLock)
            {
                this.logic.settings.UseLastXPoints = this.UseLastXPointsCheckBox.Checked;
            }
        }

        /// <summary>
        /// Accepts any non-negative whole number, including zero; anything else restores the stored
        /// value. An unchanged value returns without raising a settings change.
        /// </summary>
        private void LastXPointsCheckBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            //default to what is currently stored in the settings
            int tempLastX;
            bool isValidLastX = Int32.TryParse(this.LastXPointsCheckBox.Text, out tempLastX);
            if (!isValidLastX || tempLastX < 0)
            {
                lock (this.logic.ssLock)
                {
                    this.LastXPointsCheckBox.Text = this.logic.settings.LastXPoints.ToString();
                }
                return;
            }

            //dont bother changing values if we dont need to
            lock (this.logic.ssLock)
            {
                if (this.logic.settings.LastXPoints == tempLastX) { return; }

                this.logic.settings.LastXPoints = tempLastX;
            }

            this.FireSettingsChanged();
        }

        private void LastXPointsCheckBox_Leave(object sender, EventArgs e)
        {
            this.LastXPointsCheckBox_SelectedIndexChanged(null, null);
        }

        private void LastXPointsCheckBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                this.LastXPointsCheckBox_SelectedIndexChanged(null, null);
            }
        }

        /// <summary>
        /// ItemCheck reports the state about to be applied, so NewValue and not the item's current
        /// state decides the flag. e.Index equals the measure index because items are added in
        /// measure order.
        /// </summary>
        private void HideMeasuresCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            bool isChecked = false;
            if (e.NewValue == CheckState.Checked)
            {
                isChecked = true;
            }

            lock (this.logic.ssLock)
            {
                this.logic.settings.SetHiddenMeasure(e.Index, isChecked);
            }
            // Forces the next layout pass to rebuild the grid and chart visibility.
            this.noChangeInMeasureVisibility = false;
            this.FireSettingsChanged();
        }

        /// <summary>
        /// The first two calls only advance the counter (0 to 1, then 1 to 2); from the third call
        /// on, the splitter position is saved and a settings change is raised.
        /// </summary>
        private void ComputeEPAveragesSplitContainer_SplitterMoved(object sender,
            SplitterEventArgs e)
        {
            //there appears to be three, not just one, initial called to this method
            if (this.numSpitterSets < 2)
            {
                this.numSpitterSets++;
                return;
            }

            lock (this.logic.ssLock)
            {
                this.logic.settings.SplitterDistance =
                    this.ComputeEPAveragesSplitContainer.SplitterDistance;
            }

            this.FireSettingsChanged();
        }

        private void AveCheckBox_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Moves to the nearest active channel below the current one for a positive wheel delta, or
        /// the nearest one above for a negative delta. For example, with active [T, F, T, T] and
        /// current channel 2, scrolling up gives 0 and scrolling down gives 3. With no active
        /// neighbor the channel stays unchanged, and ProcessNewChannel then returns early.
        /// </summary>
        private void EPAveragesScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            int move = e.Delta;

            bool[] activeChannels;
            int currentChannel;

            lock (this.logic.ssLock)
            {
                // Reads ActiveChannels_cpy and the channel together under ssLock so the neighbor
                // search uses a consistent pair.
                activeChannels = this.logic.settings.ActiveChannels_cpy;
                currentChannel = this.logic.settings.Channel;
            }

            int channelNeg = currentChannel;
            int channelPos = currentChannel;

            for (int i = currentChannel - 1; i >= 0; --i)
            {
                if (activeChannels[i])
                {
                    channelNeg = i;
                    break;
                }
            }

            for (int i = currentChannel + 1; i < activeChannels.Length; ++i)
            {
                if (activeChannels[i])
                {
                    channelPos = i;
                    break;
                }
            }

            //if we're going up, move down a channel
            currentChannel = (move > 0) ? channelNeg : channelPos;

            // Writes the one-based label into the combo text, then commits it through the same
            // validation used for typed input.
            this.ChannelComboBox.Text = (currentChannel + 1).ToString();
            this.ProcessNewChannel();
        }
    }
}
