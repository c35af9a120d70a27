/*
 * Plots one electrode channel's recorded voltage from the node's block FIFO on a scatter graph,
 * and keeps the channel and duration controls in step with the node's settings.
 * UpdateDisplay_OnGuiThread reads the channel under ssLock. Then, holding dataLock, it rebuilds
 * the channel list from the first block's active-channel flags and hands the FIFO to PlotRawData.
 * PlotRawData flattens all blocks into one trace, picks milliseconds or seconds, sets the X range,
 * and either autoscales Y or reapplies the last Y range. Every channel change goes through
 * ProcessNewChannel, which validates, stores the number, redraws and fires a settings change; Y
 * ranges from autoscale or user edits are kept in fields so redraws preserve them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using NationalInstruments;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class DisplayRawDataGui : BaseNodeGui
    {
        private const int numChannels = 64; // keep private to be consistent with Med64 node area
        /// <summary>
        /// ProcessNewChannel rejects any typed channel number outside [minChannel, maxChannel] with
        /// a message box and puts the stored channel back in the box.
        /// </summary>
        private const int minChannel = 1;   // keep private to be consistent with Med64 node area
        private const int maxChannel = 64;  // keep private to be consistent with Med64 node area

        private const double alpha = 0.1; // First order filter with time constant 0.9 sec

        /// <summary>
        /// Source of both the settings, always read or written under ssLock, and Med64DataFifo,
        /// read under dataLock.
        /// </summary>
        readonly DisplayRawDataNode logic;

        private System.Windows.Forms.ComboBox ChannelSelectionComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox traceDurationComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel LowerPanel;
        private NationalInstruments.UI.WindowsForms.ScatterGraph Plot1ScatterGraph;

        /// <summary>
        /// One entry per channel; ResetDisplay_OnGuiThread sets every entry back to 0.
        /// </summary>
        private double[] rawAbsMaxYValue = new double[numChannels];

        /// <summary>
        /// NaN means no range has been chosen yet; while any of the four is NaN, PlotRawData
        /// autoscales. yMinAxis and yMaxAxis also record user edits of the Y axis, and PlotRawData
        /// reapplies them on every redraw that does not autoscale.
        /// </summary>
        private double xMinAxis = double.NaN;
        private double xMaxAxis = double.NaN;
        private double yMinAxis = double.NaN;
        private double yMaxAxis = double.NaN;

        private NationalInstruments.UI.ScatterPlot scatterPlot1;
        private NationalInstruments.UI.XAxis xAxis1;
        private NationalInstruments.UI.YAxis yAxis1;

        private const double rawMarginFactor = 1.1;
        private Panel UpperPanel;
        private Button AutoscaleOnceButton;
        private CheckBox AutoscaleContinuouslyCheckBox;
        private System.Windows.Forms.ContextMenuStrip ChartContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem zoomingAndPanningHelpToolStripMenuItem;
        private System.ComponentModel.IContainer components;


        /// <summary>
        /// Creates no controls and leaves logic null, so the members below can only be used on an
        /// instance built by the other constructor.
        /// </summary>
        public DisplayRawDataGui() { }

        public DisplayRawDataGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // Throws InvalidCastException if the node is not a DisplayRawDataNode.
            this.logic = (DisplayRawDataNode)nodeLogic;

            // Must run first: the combo boxes and graph used by the following lines are created
            // here.
            InitializeComponent();

            SetSettings();

            //This may be unnecessary. I added this and the autoscale behavior started working the way it was supposed to.
            //These two lines make sure the scatter graph is using the correct scaling.
            Plot1ScatterGraph.XAxes[0].Mode = NationalInstruments.UI.AxisMode.Fixed;
            Plot1ScatterGraph.YAxes[0].Mode = NationalInstruments.UI.AxisMode.Fixed;

            // The plot background colour comes from the protocol settings, not from the designer
            // values.
            Plot1ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor; 
        }

        /// <summary>
        /// Copies the stored channel and trace duration into the two combo boxes. Assigning them
        /// can raise their change handlers, which take ssLock again; a lock statement is re-entrant
        /// on the same thread, so this does not block.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                ChannelSelectionComboBox.Text = logic.settings.Channel.ToString();

                // -1 is the stored marker for "show all data", shown as the first list item "<
                // 0.5".
                if (logic.settings.TraceDuration_ms == -1)
                {
                    traceDurationComboBox.SelectedIndex = 0;
                }
                else
                {
                    //'Logic'.'settings' values are in milliseconds
                    traceDurationComboBox.Text = (((double)logic.settings.TraceDuration_ms) / 1000).ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        protected override void UpdateDisplay_OnGuiThread()
        {
            int localChannelIndex;
            lock (logic.ssLock)
            {
                // The stored channel is 1-based (1..64); the index used for the data matrix column
                // is 0-based.
                localChannelIndex = logic.settings.Channel - 1;
            }

            lock (logic.dataLock)
            {
                //NOTE: We assume block-to-block active channels are consistent

                if (logic.Med64DataFifo.Length > 0)
                {
                    // Only the first block's flags are read; index n stands for channel n + 1.
                    bool[] active = logic.Med64DataFifo.GetElementAt(0).BlockInfo.ActiveChannels_ref;
                    lock (ChannelSelectionComboBox)
                    {
                        // Update combo box. Only update if need to.
                        bool forceIt = false;
                        for (int n = 0; n < active.Length; n++)
                            if (active[n])
                            {
                                // The designer fills the list with strings, which never equal a
                                // boxed int, so the first pass with any active channel always
                                // forces a rebuild to int items.
                                if (!ChannelSelectionComboBox.Items.Contains(n + 1))
                                {
                                    forceIt = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (ChannelSelectionComboBox.Items.Contains(n + 1))
                                {
                                    forceIt = true;
                                    break;
                                }
                            }

                        // Rebuilding only on a mismatch keeps the user's open list and text from
                        // being reset on every refresh.
                        if (forceIt)
                        {
                            ChannelSelectionComboBox.Items.Clear();
                            for (int n = 0; n < active.Length; n++)
                                if (active[n])
                                    ChannelSelectionComboBox.Items.Add(n + 1);
                        }

                        // If the shown channel is no longer active, the first active channel is
                        // taken instead.
                        if (!ChannelSelectionComboBox.Items.Contains(localChannelIndex + 1))
                        {
                            lock (logic.ssLock)
                            {
                                localChannelIndex = (int)ChannelSelectionComboBox.Items[0] - 1;
                                logic.settings.Channel = localChannelIndex + 1;
                            }
                            // Setting SelectedIndex raises SelectedIndexChanged, so
                            // ProcessNewChannel runs and stores the number now shown in the box.
                            ChannelSelectionComboBox.SelectedIndex = 0;
                        }
                    }
                }

                // Called even when the FIFO is empty; PlotRawData then returns without touching
                // the graph.
                PlotRawData(logic.Med64DataFifo, localChannelIndex);
            }
        }

        /// <summary>
        /// Builds one trace from every block in the FIFO, in FIFO order, for the given 0-based
        /// channel column. It then sets the axes; the graph must hold the new data before the
        /// autoscale handler runs, because that handler reads points back from the plot.
        /// </summary>
        private void PlotRawData(Med64DataFifo med64DataFifo, int channel)
        {
            if ((med64DataFifo == null) || (med64DataFifo.Length == 0))
                return;

            double traceDuration_ms; // [ms]
            lock (logic.ssLock)
            {
                traceDuration_ms = logic.settings.TraceDuration_ms;
            }

            // Total sample count over all blocks; the arrays get one extra slot for the
            // extrapolated point added below.
            int numValues = 0;
            for (int n = 0; n < med64DataFifo.Length; n++)
                numValues += med64DataFifo.GetElementAt(n).XValues.Length;

            double[] xData;
            xData = new double[numValues + 1];
            int k = 0;
            for (int n = 0; n < med64DataFifo.Length; n++) // Take all the X axis time points from the live buffer
            {
                double[] x = med64DataFifo.GetElementAt(n).XValues;
                for (int i = 0; i < x.Length; i++)
                {
                    xData[k] = x[i];
                    k++;
                }
            }

            //This is a hack to avoid knowing the sample frequency of the incoming dataset.
            //Note that we call Plot.AutoRange() after plotting the data to ensure that the additional data point will not be displayed when NB is running.

            int newX = numValues;
            // Extends time by one sample step past the end, e.g. last times 9.8 and 9.9 give 10.0.
            // This needs at least two samples in total.
            xData[newX] = 2 * xData[newX - 1] - xData[newX - 2];

            double[] yData;
            yData = new double[numValues + 1];
            k = 0;
            for (int n = 0; n < med64DataFifo.Length; n++) // Take all the Y axis values from the live buffer
            {
                double[,] x = med64DataFifo.GetElementAt(n).DataMatrix;
                // Each block's DataMatrix must have one row per entry in its XValues, so that
                // yData lines up with xData index for index.
                for (int i = 0; i < x.GetLength(0); i++)
                {
                    // channel is a 0-based column index into the block's matrix.
                    yData[k] = x[i, channel] * 1.0e+3; // Plot in [uV]
                    k++;
                }
            }

            //This is a hack to avoid knowing the sample frequency of the incoming dataset.
            //Note that we call Plot.AutoRange() after plotting the data to ensure that the additional data point will not be displayed when NB is running.

            yData[newX] = yData[newX - 1];

            // X-axis as seconds
            double x2 = -1;

            // x2 is the intended right edge in milliseconds: the extended last time for "all
            // data", otherwise first time plus duration.
            if (traceDuration_ms == -1)
            {
                x2 = xData[xData.Length - 1]; // all sample times
            }
            else
            {
                x2 = xData[0] + traceDuration_ms; // [ms]
            }

            bool timeInMilliseconds;
            string x1Text;
            // The unit test uses the absolute right edge, not the span. With xData[0] = 0 and 1000
            // ms, x2 = 1000, so milliseconds are used. With xData[0] = 5000 and 500 ms, x2 = 5500,
            // so the axis switches to seconds.
            if (x2 <= 1500)  // 1.5 second time limit
            {
                timeInMilliseconds = true;
                x1Text = "Trace time (ms)";
            }
            else
            {
                timeInMilliseconds = false;
                x1Text = "Trace time (s)";
                for (int n = 0; n < xData.Length; n++)
                {
                    xData[n] = xData[n] / 1e+3; // Convert trace time from [ms] to [s].
                }
            }

            if (!Plot1ScatterGraph.IsDisposed)
            {
                // Trace numbers are shown 1-based.
                Plot1ScatterGraph.Caption = string.Format("Trace {0}", med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1);
            }

            if (!scatterPlot1.IsDisposed)
            {
                scatterPlot1.PlotXY(xData, yData);
            }

            if (!Plot1ScatterGraph.IsDisposed)
            {
                Plot1ScatterGraph.XAxes[0].Caption = x1Text;
            }

            if (xData != null && xData.Length > 0)
            {
                Plot1ScatterGraph.XAxes[0].Mode = NationalInstruments.UI.AxisMode.Fixed;

                double x1 = xData[0];     //This makes sure the plot starts displaying at the extreme left of the plot

                // The right edge is rounded up in display units: to a whole millisecond, or to 0.1
                // s. For example, a last time of 7.234 s gives ceil(72.34) / 10 = 7.3.
                if (timeInMilliseconds)
                {
                    if (traceDuration_ms == -1)
                        x2 = Math.Ceiling(xData[xData.Length - 1]);
                    else
                        x2 = Math.Ceiling(x1 + traceDuration_ms);
                }
                else
                {
                    if (traceDuration_ms == -1)
                        x2 = Math.Ceiling(xData[xData.Length - 1] * 10) / 10;
                    else
                        x2 = Math.Ceiling((x1 + (traceDuration_ms / 1e+3)) * 10) / 10;
                }

                // Skips the call when the edge does not lie right of the start, so no empty or
                // inverted range is set.
                if (x1 < x2)
                    NationalIntrumentsAids.SafeSetXRange(Plot1ScatterGraph, x1, x2);
            }

            // If it's our first time, initialize the Y range to data's range. (Good for both offline and live analysis.)
            // If 'continuuous autoscale' is activated, update the Y range every time.
            if (double.IsNaN(this.xMinAxis) || double.IsNaN(this.xMaxAxis) ||
                 double.IsNaN(this.yMinAxis) || double.IsNaN(this.yMaxAxis) ||
                this.AutoscaleContinuouslyCheckBox.Checked)
            {
                // Init y scale based on data min/max's; the X range set above from the trace
                // duration is put back, as the autoscale also fits X to the data.
                NationalInstruments.UI.Range xRange = Plot1ScatterGraph.XAxes[0].Range;
                Plot1AutoScaleOnce_DoubleClick(this, EventArgs.Empty);
                Plot1ScatterGraph.XAxes[0].Range = xRange;
                // From then on, zooming and panning by the user are limited to the Y axis.
                SetInteractionMode();
            }
            else
            {
                // Keeps the user's or last autoscaled Y range across live refreshes.
                NationalIntrumentsAids.SafeSetYRange(Plot1ScatterGraph, this.yMinAxis, this.yMaxAxis);
            }
        }

        // Set user to be able to drag axes.
        private void SetInteractionMode()
        {
            // Narrower than the designer's set: X zoom and pan, cursor dragging and caption
            // dragging are dropped, so the X axis is driven only by code.
            Plot1ScatterGraph.InteractionMode =
                GraphInteractionModes.ZoomY |
                GraphInteractionModes.ZoomAroundPoint |
                GraphInteractionModes.PanY |
                GraphInteractionModes.EditRange;
        }

        /// <summary>
        /// Records whatever Y range the graph now has in yMinAxis and yMaxAxis, so the next
        /// PlotRawData call reapplies it instead of autoscaling.
        /// </summary>
        private void Plot1ScatterGraph_YAxisRangeChanged(object sender, NationalInstruments.UI.YAxisEventArgs e)
        {
            NationalInstruments.UI.Range yrange = Plot1ScatterGraph.YAxes[0].Range;
            double maxy = yrange.Maximum;
            double miny = yrange.Minimum;
            Plot1ScatterGraph.YAxes[0].Range = new NationalInstruments.UI.Range(miny, maxy);
            this.yMinAxis = miny;
            this.yMaxAxis = maxy;
        }

        // Autoscale axes based on data *envelope*.
        // (We want to do this after the data has been displayed; Plot1WFGraph.AutoScaleY() doesn't cut it with NB.)
        private void Plot1AutoScaleOnce_DoubleClick(object sender, EventArgs e)
        {
            // Reads the data already plotted, so the result matches what is on screen; with no
            // data it returns and leaves the stored ranges unchanged.
            double[] xdata = this.Plot1ScatterGraph.Plots[0].GetXData();
            double[] ydata = this.Plot1ScatterGraph.Plots[0].GetYData();
            if (xdata == null || ydata == null || xdata.Length == 0)
                return;

            double minx = xdata[0];
            double maxx = xdata[0];
            double miny = ydata[0];
            double maxy = ydata[0];
            // Loops over ydata.Length while also indexing xdata; both come from the same PlotXY
            // call and have equal length. A value cannot be both a new minimum and a new maximum,
            // because both start at the first element.
            for (int i = 1, imax = ydata.Length; i < imax; ++i)
            {
                if (xdata[i] < minx)
                    minx = xdata[i];
                else if (xdata[i] > maxx)
                    maxx = xdata[i];

                if (ydata[i] < miny)
                    miny = ydata[i];
                else if (ydata[i] > maxy)
                    maxy = ydata[i];
            }

            double rangeMinX = minx;
            double rangeMaxX = maxx;
            // Makes the Y range symmetric, e.g. data from -30 to 42 gives ±42, then ±44.1 after
            // the 5% margin, then floor and ceiling give -45 to 45.
            maxy = Math.Max(Math.Abs(miny), Math.Abs(maxy));
            miny = -maxy;
            double zero = 0.0; // override: since raw data hovers about zero, use 0.
            double rangeMinY = Math.Floor(zero + 1.05 * ((double)(miny - zero)));   // display sometimes chops off negative side if not expanded a little
            double rangeMaxY = Math.Ceiling(zero + 1.05 * ((double)(maxy - zero)));

            // The stored fields change only when the setter returns true.
            if (NationalIntrumentsAids.SafeSetXRange(this.Plot1ScatterGraph, rangeMinX, rangeMaxX))
            {
                this.xMinAxis = rangeMinX;
                this.xMaxAxis = rangeMaxX;
            }
            if (NationalIntrumentsAids.SafeSetYRange(this.Plot1ScatterGraph, rangeMinY, rangeMaxY))
            {
                this.yMinAxis = rangeMinY;
                this.yMaxAxis = rangeMaxY;
            }
        }

        /// <summary>
        /// Clears only the per-channel values; the stored axis ranges stay, so the view is kept
        /// after a reset.
        /// </summary>
        protected override void ResetDisplay_OnGuiThread()
        {
            if (rawAbsMaxYValue != null)
            {
                for (int i = 0; i < rawAbsMaxYValue.Length; i++)
                {
                    rawAbsMaxYValue[i] = 0.0;
                }
            }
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
        /// Shared by the list, Enter key, focus-loss, wheel and flush paths, so all of them
        /// validate and store in one way. localChannelIndex holds the 1-based number typed in the
        /// box.
        /// </summary>
        private void ProcessNewChannel()
        {
            int localChannelIndex;
            bool wasParsed = int.TryParse(ChannelSelectionComboBox.Text, out localChannelIndex);
            // Text that is not a number is replaced by the stored channel, with no message.
            if (!wasParsed)
            {
                lock (logic.ssLock)
                {
                    ChannelSelectionComboBox.Text = logic.settings.Channel.ToString();
                }
                return;
            }

            if ((localChannelIndex < DisplayRawDataGui.minChannel) || (localChannelIndex > DisplayRawDataGui.maxChannel))
            {
                MessageBox.Show(this, string.Format("Valid range is [{0}, {1}].", DisplayRawDataGui.minChannel, DisplayRawDataGui.maxChannel));
                lock (logic.ssLock)
                {
                    ChannelSelectionComboBox.Text = logic.settings.Channel.ToString();
                }
                return;
            }

            lock (logic.ssLock)
            {
                // An unchanged channel neither redraws nor fires a settings change, so repeated
                // events from the same selection cost nothing.
                if (logic.settings.Channel == localChannelIndex)
                    return;

                logic.settings.Channel = localChannelIndex;
            }

            // Redraw comes before the settings event, so the graph already shows the new channel.
            UpdateDisplay();
            FireSettingsChanged();
        }

        protected override void FlushModifications_OnGuiThread()
        {
            // Commits any channel typed but not yet confirmed by Enter or by leaving the box.
            ProcessNewChannel(); // be consistent with settings approach elsewhere
        }

        private void traceDurationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double num_s; // [s]

            lock (logic.ssLock)
            {
                // The first item, "< 0.5", selects all available data.
                if (traceDurationComboBox.SelectedIndex == 0)
                {
                    // Display all available data. In 'Logic'.'settings' we signal this with
                    // a TraceDuration_ms value of -1.
                    logic.settings.TraceDuration_ms = -1;
                }
                else
                {
                    bool parsed = double.TryParse(traceDurationComboBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out num_s);
                    if (!parsed)
                        return;
                    // Seconds become whole milliseconds, truncated, e.g. "0.5" gives 500;
                    // unparsable text leaves the setting unchanged and skips the redraw.
                    logic.settings.TraceDuration_ms = (int)(num_s * 1000);
                }
            }

            UpdateDisplay();
            FireSettingsChanged();
        }

        private void zoomingAndPanningHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string s = "ZOOMING AND PANNING HELP " +
                      "\n\nFirst bring focus to chart by left-clicking once, then ... " +
                      "\n\nZoom in: Shift + left-click or left-drag a zoom box. " +
                      "\n\nZoom undo one step: Shift + right-click. " +
                      "\n\nPan: Cntrl + left-drag " +
                      "\n\nPan undo one step: Cntrl + right-click. " +
                      "\n\nUndo all all zooming & panning: Shift or Cntrl + Backspace. " +
                      "\n\nAutoscale axes to current data: left double-click. " +
                      "\n\nManually set fixed axis limits: left-click upper or lower axis value " +
                      "\nand edit it directly.";
            MessageBox.Show(s);
        }

        /// <summary>
        /// Moves to the nearest active channel below or above the current one. Positive delta goes
        /// down, negative goes up; with no active channel in that direction it stays put. For
        /// example, with active channels 3, 5 and 9 and channel 5 shown, wheel up gives 3 and wheel
        /// down gives 9.
        /// </summary>
        private void Plot1ScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            int direction = e.Delta; // +120, -120 in my tests
            bool[] active;
            int n;

            lock (logic.ssLock)
            {
                active = logic.settings.ActiveChannels_cpy;
                // 0-based index, to match the flag array.
                n = logic.settings.Channel - 1;
            }

            if (null == active)
                return; // < precaution

            int n1 = n;
            int n2 = n;

            for (int lower = n - 1; lower >= 0; lower--)
            {
                if (active[lower])
                {
                    n1 = lower;
                    break;
                }
            }

            for (int upper = n + 1; upper < active.Length; upper++)
            {
                if (active[upper])
                {
                    n2 = upper;
                    break;
                }
            }
            n = (0 < direction) ? n1 : n2;

            this.ChannelSelectionComboBox.Text = (n + 1).ToString();
            // If the channel did not move, ProcessNewChannel returns without redrawing.
            ProcessNewChannel();
        }

        #region Designer code
        /// <summary>
        /// Lays the graph over a bottom strip of controls. The graph's double-click and the
        /// Autoscale Once button share one autoscale handler. The duration list's first item stands
        /// for "all data", and the channel list starts as strings "1" to "64" until
        /// UpdateDisplay_OnGuiThread replaces them with int items.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ChannelSelectionComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.traceDurationComboBox = new System.Windows.Forms.ComboBox();
            this.LowerPanel = new System.Windows.Forms.Panel();
            this.AutoscaleOnceButton = new System.Windows.Forms.Button();
            this.AutoscaleContinuouslyCheckBox = new System.Windows.Forms.CheckBox();
            this.Plot1ScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.ChartContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.zoomingAndPanningHelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scatterPlot1 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis1 = new NationalInstruments.UI.XAxis();
            this.yAxis1 = new NationalInstruments.UI.YAxis();
            this.UpperPanel = new System.Windows.Forms.Panel();
            this.contentPanel.SuspendLayout();
            this.LowerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot1ScatterGraph)).BeginInit();
            this.ChartContextMenuStrip.SuspendLayout();
            this.UpperPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.contentPanel.Controls.Add(this.UpperPanel);
            this.contentPanel.Controls.Add(this.LowerPanel);
            this.contentPanel.Size = new System.Drawing.Size(482, 166);
            // 
            // ChannelSelectionComboBox
            // 
            this.ChannelSelectionComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.ChannelSelectionComboBox.FormattingEnabled = true;
            this.ChannelSelectionComboBox.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10",
            "11",
            "12",
            "13",
            "14",
            "15",
            "16",
            "17",
            "18",
            "19",
            "20",
            "21",
            "22",
            "23",
            "24",
            "25",
            "26",
            "27",
            "28",
            "29",
            "30",
            "31",
            "32",
            "33",
            "34",
            "35",
            "36",
            "37",
            "38",
            "39",
            "40",
            "41",
            "42",
            "43",
            "44",
            "45",
            "46",
            "47",
            "48",
            "49",
            "50",
            "51",
            "52",
            "53",
            "54",
            "55",
            "56",
            "57",
            "58",
            "59",
            "60",
            "61",
            "62",
            "63",
            "64"});
            this.ChannelSelectionComboBox.Location = new System.Drawing.Point(55, 7);
            this.ChannelSelectionComboBox.Name = "ChannelSelectionComboBox";
            this.ChannelSelectionComboBox.Size = new System.Drawing.Size(47, 21);
            this.ChannelSelectionComboBox.TabIndex = 12;
            this.ChannelSelectionComboBox.Text = "1";
            this.ChannelSelectionComboBox.SelectedIndexChanged += new System.EventHandler(this.ChannelSelectionComboBox_SelectedIndexChanged);
            this.ChannelSelectionComboBox.Leave += new System.EventHandler(this.ChannelSelectionComboBox_Leave);
            this.ChannelSelectionComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ChannelSelectionComboBox_KeyDown);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "Channel";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(110, 11);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "Duration (s)";
            // 
            // traceDurationComboBox
            // 
            this.traceDurationComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.traceDurationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.traceDurationComboBox.FormattingEnabled = true;
            this.traceDurationComboBox.Items.AddRange(new object[] {
            "< 0.5",
            "0.5",
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10"});
            this.traceDurationComboBox.Location = new System.Drawing.Point(174, 7);
            this.traceDurationComboBox.Name = "traceDurationComboBox";
            this.traceDurationComboBox.Size = new System.Drawing.Size(50, 21);
            this.traceDurationComboBox.TabIndex = 15;
            this.traceDurationComboBox.SelectedIndexChanged += new System.EventHandler(this.traceDurationComboBox_SelectedIndexChanged);
            // 
            // LowerPanel
            // 
            this.LowerPanel.Controls.Add(this.AutoscaleOnceButton);
            this.LowerPanel.Controls.Add(this.AutoscaleContinuouslyCheckBox);
            this.LowerPanel.Controls.Add(this.traceDurationComboBox);
            this.LowerPanel.Controls.Add(this.label1);
            this.LowerPanel.Controls.Add(this.label2);
            this.LowerPanel.Controls.Add(this.ChannelSelectionComboBox);
            this.LowerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.LowerPanel.Location = new System.Drawing.Point(0, 135);
            this.LowerPanel.Name = "LowerPanel";
            this.LowerPanel.Size = new System.Drawing.Size(482, 31);
            this.LowerPanel.TabIndex = 16;
            // 
            // AutoscaleOnceButton
            // 
            this.AutoscaleOnceButton.Location = new System.Drawing.Point(238, 6);
            this.AutoscaleOnceButton.Name = "AutoscaleOnceButton";
            this.AutoscaleOnceButton.Size = new System.Drawing.Size(99, 23);
            this.AutoscaleOnceButton.TabIndex = 17;
            this.AutoscaleOnceButton.Text = "Autoscale Once";
            this.AutoscaleOnceButton.UseVisualStyleBackColor = true;
            this.AutoscaleOnceButton.Click += new System.EventHandler(this.Plot1AutoScaleOnce_DoubleClick);
            // 
            // AutoscaleContinuouslyCheckBox
            // 
            this.AutoscaleContinuouslyCheckBox.AutoSize = true;
            this.AutoscaleContinuouslyCheckBox.Location = new System.Drawing.Point(351, 10);
            this.AutoscaleContinuouslyCheckBox.Name = "AutoscaleContinuouslyCheckBox";
            this.AutoscaleContinuouslyCheckBox.Size = new System.Drawing.Size(73, 17);
            this.AutoscaleContinuouslyCheckBox.TabIndex = 16;
            this.AutoscaleContinuouslyCheckBox.Text = "Autoscale";
            this.AutoscaleContinuouslyCheckBox.UseVisualStyleBackColor = true;
            // 
            // Plot1ScatterGraph
            // 
            this.Plot1ScatterGraph.Border = NationalInstruments.UI.Border.SolidBlack;
            this.Plot1ScatterGraph.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.Plot1ScatterGraph.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.Plot1ScatterGraph.ContextMenuStrip = this.ChartContextMenuStrip;
            this.Plot1ScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Plot1ScatterGraph.InteractionMode = ((NationalInstruments.UI.GraphInteractionModes)((((((((NationalInstruments.UI.GraphInteractionModes.ZoomX | NationalInstruments.UI.GraphInteractionModes.ZoomY) 
            | NationalInstruments.UI.GraphInteractionModes.ZoomAroundPoint) 
            | NationalInstruments.UI.GraphInteractionModes.PanX) 
            | NationalInstruments.UI.GraphInteractionModes.PanY) 
            | NationalInstruments.UI.GraphInteractionModes.DragCursor) 
            | NationalInstruments.UI.GraphInteractionModes.DragAnnotationCaption) 
            | NationalInstruments.UI.GraphInteractionModes.EditRange)));
            this.Plot1ScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.Plot1ScatterGraph.Margin = new System.Windows.Forms.Padding(0);
            this.Plot1ScatterGraph.Name = "Plot1ScatterGraph";
            this.Plot1ScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot1});
            this.Plot1ScatterGraph.Size = new System.Drawing.Size(482, 135);
            this.Plot1ScatterGraph.TabIndex = 9;
            this.Plot1ScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis1});
            this.Plot1ScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis1});
            this.Plot1ScatterGraph.YAxisRangeChanged += new NationalInstruments.UI.YAxisEventHandler(this.Plot1ScatterGraph_YAxisRangeChanged);
            this.Plot1ScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.Plot1ScatterGraph_PlotAreaMouseWheel);
            this.Plot1ScatterGraph.DoubleClick += new System.EventHandler(this.Plot1AutoScaleOnce_DoubleClick);
            // 
            // ChartContextMenuStrip
            // 
            this.ChartContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zoomingAndPanningHelpToolStripMenuItem});
            this.ChartContextMenuStrip.Name = "ChartContextMenuStrip";
            this.ChartContextMenuStrip.Size = new System.Drawing.Size(227, 26);
            // 
            // zoomingAndPanningHelpToolStripMenuItem
            // 
            this.zoomingAndPanningHelpToolStripMenuItem.Name = "zoomingAndPanningHelpToolStripMenuItem";
            this.zoomingAndPanningHelpToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
            this.zoomingAndPanningHelpToolStripMenuItem.Text = "Zooming and Panning Help ...";
            this.zoomingAndPanningHelpToolStripMenuItem.Click += new System.EventHandler(this.zoomingAndPanningHelpToolStripMenuItem_Click);
            // 
            // scatterPlot1
            // 
            this.scatterPlot1.LineColor = System.Drawing.Color.LimeGreen;
            this.scatterPlot1.ToolTipsEnabled = true;
            this.scatterPlot1.XAxis = this.xAxis1;
            this.scatterPlot1.YAxis = this.yAxis1;
            // 
            // xAxis1
            // 
            this.xAxis1.Caption = "Trace time (s)";
            this.xAxis1.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.xAxis1.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.xAxis1.MajorDivisions.GridVisible = true;
            // 
            // yAxis1
            // 
            this.yAxis1.Caption = "Potential (uV)";
            this.yAxis1.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis1.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis1.MajorDivisions.GridVisible = true;
            // 
            // UpperPanel
            // 
            this.UpperPanel.Controls.Add(this.Plot1ScatterGraph);
            this.UpperPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UpperPanel.Location = new System.Drawing.Point(0, 0);
            this.UpperPanel.Name = "UpperPanel";
            this.UpperPanel.Size = new System.Drawing.Size(482, 135);
            this.UpperPanel.TabIndex = 17;
            // 
            // DisplayRawDataGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(482, 193);
            this.Name = "DisplayRawDataGui";
            this.Size = new System.Drawing.Size(482, 193);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            this.LowerPanel.ResumeLayout(false);
            this.LowerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot1ScatterGraph)).EndInit();
            this.ChartContextMenuStrip.ResumeLayout(false);
            this.UpperPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
