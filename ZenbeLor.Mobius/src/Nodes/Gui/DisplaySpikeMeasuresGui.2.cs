/*
 * Node panel with three scatter graphs for one electrode channel: the raw trace with threshold
 * cursors and spikes overlaid, the extracted spike waveforms with cluster centroids, and spike
 * frequency over experiment time with draggable phase markers. Each display update reads the
 * channel under ssLock, then holds dataLock while it refreshes the channel list from the first raw
 * block's active flags and redraws the graphs in a fixed order. Control events (channel combo,
 * duration list, mouse wheel, axis edits, cursor drags) write to logic.settings under ssLock and
 * then redraw or report the change. Channels are zero-based in settings and shown one-based.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

using ZenbeLor.Mobius.Logic.Tools;

using ZenbeLor.Tools.Diagnostics;

using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    // WARNING and REMINDER
    /// <summary>
    /// Improper updating of MainWindow.MainGuiPanel controls can cause
    /// BIG problems -- including HALTS without any decernable error
    /// information!
    /// Use PDebug.Tag extensively for reporting.
    /// </summary>
    public class DisplaySpikeMeasuresGui : BaseNodeGui
    {
        private double[] spikesMinYValue = new double[numChannels];
        private double[] spikesMaxYValue = new double[numChannels];
        private double[] rawAbsMaxYValue = new double[numChannels];

        // These cannot be changed without affecting behavior
        private const int numChannels = 64;
        /// <summary>
        /// These are one-based bounds for a typed channel number in ProcessNewChannel, so valid
        /// entries are 1 through 64 and map to settings channels 0 through 63.
        /// </summary>
        private const int minChannel = 1;
        private const int maxChannel = numChannels;

        // Don't change this, please
        private const double alpha = 0.05;
        private const double rawMarginFactor = 0.35;
        private const double spikesMarginFactor = 1.1;

        // cluster labels with a special meaning
        private const int unusedCluster = -2;
        /// <summary>
        /// In PlotCentroids a noise centroid takes its color from its position in the centroid list
        /// rather than from its label. Spikes labelled unusedCluster are skipped when plotting.
        /// </summary>
        private const int noiseCluster = -1;

        /// <summary>
        /// Settings are guarded by logic.ssLock and the data FIFOs by logic.dataLock. The display
        /// update takes ssLock while holding dataLock, so the nesting order is dataLock then
        /// ssLock.
        /// </summary>
        private readonly DisplaySpikeMeasuresNode logic;

        /// <summary>
        /// After the first rebuild in UpdateDisplay_OnGuiThread the items are boxed ints, not the
        /// designer's strings.
        /// </summary>
        private System.Windows.Forms.ComboBox ChannelSelectionComboBox;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Index 0 ("&lt; 0.5") stands for TraceDuration_ms == -1, meaning the whole acquired trace
        /// is shown.
        /// </summary>
        private System.Windows.Forms.ComboBox traceDurationComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel ChartsPanel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private NationalInstruments.UI.WindowsForms.ScatterGraph Plot3ScatterGraph;
        private NationalInstruments.UI.ScatterPlot scatterPlot3;
        private NationalInstruments.UI.XAxis xAxis3;
        private NationalInstruments.UI.YAxis yAxis3;
        private NationalInstruments.UI.WindowsForms.ScatterGraph Plot2ScatterGraph;
        private NationalInstruments.UI.ScatterPlot scatterPlot2;
        private NationalInstruments.UI.XAxis xAxis2;
        private NationalInstruments.UI.YAxis yAxis2;
        private NationalInstruments.UI.WindowsForms.ScatterGraph Plot1ScatterGraph;
        private NationalInstruments.UI.XYCursor posThreshCursor;
        private NationalInstruments.UI.ScatterPlot scatterPlot1;
        private NationalInstruments.UI.XAxis xAxis1;
        private NationalInstruments.UI.YAxis yAxis1;
        private NationalInstruments.UI.XYCursor negThreshCursor;
        private System.Windows.Forms.Panel AcquiredDataPanel;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel ExtractedSpikesPanel;
        private System.Windows.Forms.Panel ControlsPanel;
        private System.Windows.Forms.ContextMenuStrip SpikeFreqContextMenuStrip;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripMenuItem SpikeFreqCaptureImageToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip ExtractedSpikesContextMenuStrip;
        private System.Windows.Forms.ContextMenuStrip RawDataContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem SpikesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem RawDataToolStripMenuItem;
        private System.Windows.Forms.Button AutoScaleButton;

        /// <summary>
        /// This constructor leaves logic null, so no settings, display or event code may run on an
        /// instance built this way.
        /// </summary>
        public DisplaySpikeMeasuresGui()
        {
        }

        /// <summary>
        /// The order matters: InitializeComponent must create the controls before SetSettings
        /// writes to them, and the table spans below need the panels already placed in the layout.
        /// </summary>
        public DisplaySpikeMeasuresGui(BaseNodeLogic nodeLogic) : base(nodeLogic)
        {
            // instance of logic, you need this for any apparent operations to
            // the node
            logic = (DisplaySpikeMeasuresNode) nodeLogic ;

            InitializeComponent();

            SetSettings() ;
            Plot1ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor ;
            Plot2ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor ;
            Plot3ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor ;

            // The raw-data panel at (0,0) spans two of the three columns, leaving the spikes graph
            // in column 2. The frequency panel at (0,1) spans the full bottom row.
            tableLayoutPanel1.SetColumnSpan(tableLayoutPanel1.GetControlFromPosition(0, 0), 2);
            tableLayoutPanel1.SetColumnSpan(tableLayoutPanel1.GetControlFromPosition(0, 1), 3);

            SetGraphInteractionModes();
        }

        /// <summary>
        /// Only the raw and spike graphs get zoom, pan, cursor drag and range editing. The
        /// frequency graph keeps its default interaction mode.
        /// </summary>
        private void SetGraphInteractionModes()
        {
            Plot1ScatterGraph.InteractionMode =
                    GraphInteractionModes.ZoomX |
                    GraphInteractionModes.ZoomY |
                    GraphInteractionModes.ZoomAroundPoint |
                    GraphInteractionModes.PanX |
                    GraphInteractionModes.PanY |
                    GraphInteractionModes.DragCursor |
                    GraphInteractionModes.EditRange;

            Plot2ScatterGraph.InteractionMode =
                    GraphInteractionModes.ZoomX |
                    GraphInteractionModes.ZoomY |
                    GraphInteractionModes.ZoomAroundPoint |
                    GraphInteractionModes.PanX |
                    GraphInteractionModes.PanY |
                    GraphInteractionModes.DragCursor |
                    GraphInteractionModes.EditRange;
        }

        /// <summary>
        /// This copies stored settings into the controls. Example: TraceDuration_ms 2000 sets the
        /// duration text to "2" using invariant formatting, which matches how
        /// traceDurationComboBox_SelectedIndexChanged parses it back.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                // The zero-based channel is shown one-based, so channel 0 appears as "1".
                ChannelSelectionComboBox.Text = (logic.settings.Channel + 1).ToString();

                if (logic.settings.TraceDuration_ms == -1)
                {
                    traceDurationComboBox.SelectedIndex = 0;
                }
                else
                {
                    traceDurationComboBox.Text = (logic.settings.TraceDuration_ms / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }

                // Fixed mode keeps the stored millivolt range, so newly plotted data does not
                // rescale the axis.
                Plot1ScatterGraph.YAxes[0].Mode = AxisMode.Fixed;
                Plot1ScatterGraph.YAxes[0].Range = new Range(
                    logic.settings.YAxisMinimum_mv,
                    logic.settings.YAxisMaximum_mv);

                Plot2ScatterGraph.YAxes[0].Mode = AxisMode.Fixed;
                Plot2ScatterGraph.YAxes[0].Range = new Range(
                    logic.settings.YAxisMinimumSpikes_mv,
                    logic.settings.YAxisMaximumSpikes_mv);
            }
        }
        /// <summary>
        /// Plot order is significant. PlotSpikes trims Plot2 to exactly one plot per spike, and
        /// PlotCentroids then appends centroid plots after those. The trim on the next update
        /// removes those centroid plots again.
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            int ch;
            lock (logic.ssLock)
            {
                // This is a local copy so the lock is not held across drawing. It is overwritten
                // below if the selected channel turns out to be inactive.
                ch = logic.settings.Channel;
            } /* lock(logic.ssLock) */

            lock (logic.dataLock)
            {
                // Update the channel selection list...do this only if
                // data is changed
                if (logic.Med64DataFifo.Length != 0)
                {
                    // The active-channel flags come only from the oldest block in the raw FIFO;
                    // one flag per channel, where index i is channel i+1.
                    bool[] activeChannels =
                        logic.Med64DataFifo.GetElementAt(0).BlockInfo.ActiveChannels_ref;
                    bool refreshChannels;

                    // We have to suspend thread using the combo because
                    // of some debility in the way C# handles its event
                    // queue.
                    lock (ChannelSelectionComboBox)
                    {
                        // determine if we need to rebuild the channel list
                        refreshChannels = false;
                        // The loop stops at the first mismatch: an active channel missing from the
                        // list, or an inactive one still in it. The designer items are strings, so
                        // Contains with an int finds none of them, and the first update with any
                        // active channel forces a rebuild.
                        for (int i = 0; i < activeChannels.Length; i++)
                        {
                            if (activeChannels[i] == true)
                            {
                                if (ChannelSelectionComboBox.Items.Contains(i + 1))
                                    continue;

                                refreshChannels = true;
                                break;
                            }
                            else
                            {
                                if (ChannelSelectionComboBox.Items.Contains(i + 1))
                                {
                                    refreshChannels = true;
                                    break;
                                }
                                continue;
                            }
                        } /* for */

                        // rebuild channel list as necessary
                        if (refreshChannels)
                        {
                            // The rebuilt list holds only active channels, as one-based ints.
                            ChannelSelectionComboBox.Items.Clear();
                            for (int i = 0; i < activeChannels.Length; i++)
                            {
                                if (activeChannels[i] == true)
                                    ChannelSelectionComboBox.Items.Add(i + 1);
                            }
                        } /* if(refreshChannels) */

                        // switch to the first active channel if the current
                        // channel is not active
                        if (ChannelSelectionComboBox.Items.Count > 0
                            && !ChannelSelectionComboBox.Items.Contains(ch + 1))
                        {
                            // ssLock is taken here while dataLock is already held.
                            lock (logic.ssLock)
                            {
                                // The first item is the lowest active channel. Example: if the
                                // active flags are set at indices 3 and 7, item 0 is 4 and the
                                // setting becomes 3.
                                logic.settings.Channel = // new channel
                                    int.Parse(ChannelSelectionComboBox.Items[0].ToString()) - 1;
                                ch = logic.settings.Channel; // assume channel to display
                            } /* lock(logic.ssLock) */
                            // This raises SelectedIndexChanged. ProcessNewChannel then finds the
                            // setting already equal to the chosen item and does not redraw a
                            // second time.
                            ChannelSelectionComboBox.SelectedIndex = 0;
                        } /* if(...) */
                    } /* lock(ChannelSelectionComboBox) */
                } /* if(numSamples...) */

                // need sampling freq to calculate x-axis on graph
                double samplingFreq_Hz = double.NaN;
                // The sampling rate stays NaN when the raw FIFO is empty, and PlotSpikes and
                // PlotCentroids both return early on NaN.
                if (logic.Med64DataFifo.Length > 0)
                {
                    samplingFreq_Hz =
                        (logic.Med64DataFifo.GetElementAt(0).BlockInfo).SamplingFreq_Hz;
                }

                int numSpikes;
                double ymin;
                double ymax;
                // The min/max outputs are not used by this caller.
                PlotSpikes(logic.SpikeDataFifo, logic.ClusterMeans, ch, samplingFreq_Hz,
                           out numSpikes, out ymax, out ymin);
                // Raw data is drawn after PlotSpikes but does not depend on its results; it
                // collects the spikes itself for the overlay.
                PlotRawData(logic.Med64DataFifo, logic.SpikeDataFifo, ch);
                // Centroids are drawn only when clustering has produced cluster means.
                if (logic.ClusterMeans != null)
                    PlotCentroids(logic.ClusterMeans, ch, samplingFreq_Hz, numSpikes);
                // The frequency graph and its phase markers are refreshed only when frequency data
                // exists. The markers are rebuilt after the plots, so their caption height uses
                // the y range PlotFrequencies just set.
                if (logic.FrequencyData != null)
                {
                    PlotFrequencies(logic.FrequencyData, ch);
                    UpdatePhaseCursors();
                }
            } /* lock(dataLock) */
        }
        /// <summary>
        /// This concatenates every raw block's x values and the chosen channel's column into one
        /// trace, picks ms or s units from the display duration, and fixes the x range. It then
        /// places the threshold cursors and overlays each detected spike on its own plot after plot
        /// 0.
        /// </summary>
        private void PlotRawData(Med64DataFifo med64DataFifo,
                                 SpikeDataFifo spikeDataFifo, int channel)
        {
            // check for valid samples
            if (med64DataFifo == null || med64DataFifo.Length == 0)
                return;

            // channel not selected, blank display and exit early
            if (!logic.settings.ActiveChannels_cpy[channel])
            {
                // The graph is cleared, so an inactive channel shows nothing rather than stale
                // data from the previous channel.
                Plot1ScatterGraph.ClearData();
                return;
            }

            // Build appropriate x,y datasets from the raw data fifo.
            int n = 0;
            int i;
            for (i = 0; i < med64DataFifo.Length; ++i)
                n += med64DataFifo.GetElementAt(i).XValues.Length;
            // This has one slot more than the sample count, for an extrapolated end point.
            double[] xVals = new double[n + 1];
            int index = 0;
            for (i = 0; i < med64DataFifo.Length; ++i)
            {
                double[] trace_i = med64DataFifo.GetElementAt(i).XValues;
                for (int j = 0; j < trace_i.Length; ++j)
                {
                    xVals[index] = trace_i[j];
                    ++index;
                }
            } /* for(i) */
            double[] yVals = new double[n + 1];
            index = 0;
            for (i = 0; i < med64DataFifo.Length; ++i)
            {
                double[,] data_i = med64DataFifo.GetElementAt(i).DataMatrix;
                // Each block's DataMatrix rows are taken to line up one-to-one with its XValues,
                // with one column per channel.
                for (int j = 0; j < data_i.GetLength(0); ++j)
                {
                    yVals[index] = data_i[j, channel];
                    ++index;
                }
            }
            // The extra point continues the last sample step. Example: a trace ending at 99.9 and
            // 99.95 ms gets 100.0 ms with the last y repeated. This needs at least two samples in
            // total.
            xVals[n] = 2 * xVals[n - 1] - xVals[n - 2];
            yVals[n] = yVals[n - 1];

            // lock settings duration values
            double duration_ms;
            lock (logic.ssLock)
            {
                duration_ms = logic.settings.TraceDuration_ms;
            } /* lock(logic.ssLock) */
            double xMax;
            // -1 means show the whole trace, so the extent is the last x, including the
            // extrapolated point.
            if (duration_ms == -1)
            {
                xMax = xVals[xVals.Length-1];
            }
            else
            {
                xMax = xVals[0] + duration_ms;
            }

            bool xScaleIsMs;
            string xAxisTitle;
            // Extents above 1500 ms switch the axis to seconds and convert every x value. Example:
            // a 2000 ms duration from x 0 gives xMax 2000, so the graph is drawn in seconds.
            if (xMax > 1500)
            {
                xScaleIsMs = false;
                xAxisTitle = @"Trace time (s)";
                for (int j = 0; j < xVals.Length; ++j)
                    xVals[j] = xVals[j] / 1000;
            }
            else
            {
                xScaleIsMs = true;
                xAxisTitle = "Trace time (ms)";
            }

            // A stimulation step of -1 means none is shown. Both numbers are displayed one-based,
            // so trace 0 at step 2 reads "Trace 1 -- Step3".
            if (med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep == -1)
            {
                Plot1ScatterGraph.Caption = string.Format("Trace {0}",
                    med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1);
            }
            else
            {
                Plot1ScatterGraph.Caption = string.Format("Trace {0} -- Step{1}",
                    med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1,
                    med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep + 1);
            }
            // Plot 0 always carries the raw trace, and the spike overlays use plots 1 and up.
            scatterPlot1.PlotXY(xVals, yVals);
            Plot1ScatterGraph.Plots[0].LineColor = Color.Green;
            Plot1ScatterGraph.Plots[0].ToolTipsEnabled = true;
            Plot1ScatterGraph.XAxes[0].Caption = xAxisTitle;

            if (xVals != null && xVals.Length > 0)
            {
                Plot1ScatterGraph.XAxes[0].Mode = AxisMode.Fixed;

                double xmin = xVals[0];
                double axisMax;

                if (xScaleIsMs)
                {
                    if (duration_ms == -1)
                    {
                        // In ms the end is rounded up to a whole ms. Example: last x 99.95 becomes
                        // 100.
                        axisMax = Math.Ceiling(xVals[xVals.Length - 1]);
                    }
                    else
                    {
                        axisMax = Math.Ceiling(xmin + duration_ms);
                    }
                }
                else // xScale is seconds
                {
                    if (duration_ms == -1)
                    {
                        // In seconds the end is rounded up to 0.1 s. Example: 1.234 s becomes 1.3
                        // s.
                        axisMax = Math.Ceiling(xVals[xVals.Length - 1] * 10) / 10;
                    }
                    else
                    {
                        // xmin is already in seconds here, so only the duration is converted.
                        // Example: xmin 0 and 2000 ms give 2.0.
                        axisMax = Math.Ceiling((xmin + duration_ms / 1000) * 10) / 10;
                    }
                }
                // The range is set only if it is non-empty; otherwise the previous range is kept.
                if (xmin < axisMax)
                    Plot1ScatterGraph.XAxes[0].Range = new Range(xmin, axisMax);
            }

            // get spikes
            if (spikeDataFifo == null || spikeDataFifo.Length == 0)
                return ;
            // Thresholds are taken from the oldest spike block only.
            TypeSpikeData spikeData = spikeDataFifo.GetElementAt(0);
            // put in threshold cursors
            double posThresh = spikeData.GetPosThreshold_mV(channel);
            double negThresh = spikeData.GetNegThreshold_mV(channel);
            // don't show default thresholds
            Plot1ScatterGraph.Cursors[0].YPosition = posThresh;
            // Cursor 0 is the positive threshold and cursor 1 the negative one, in the order the
            // designer added them.
            Plot1ScatterGraph.Cursors[1].YPosition = negThresh;
            Plot1ScatterGraph.Cursors[0].Visible = posThresh != 0d ;
            Plot1ScatterGraph.Cursors[1].Visible = negThresh != 0d ;

            // collect the spikes in a list
            ArrayList spikes = new ArrayList();
            if (spikeDataFifo != null && spikeDataFifo.Length != 0)
            {
                for(int j = 0; j < spikeDataFifo.Length; j++)
                {
                    TypeSpikeData spikeData_j = spikeDataFifo.GetElementAt(j) ;
                    if (spikeData_j != null)
                    {
                        // SpikesInAllChannels is indexed by the zero-based channel and holds Spike
                        // objects in an ArrayList.
                        ArrayList slist = spikeData_j.SpikesInAllChannels[channel] ;
                        for(int k = 0 ; k < slist.Count ; ++k)
                        {
                            spikes.Add((Spike)slist[k]);
                        }
                    }
                }
            }
            
            // resize plot point list for the number of spikes (plus 1 for raw data)
            int numSpikes = spikes.Count;
            int numPlots = Plot1ScatterGraph.Plots.Count;
            // Extra plots are removed from the end and disposed, and missing ones are added bound
            // to the raw graph's axes, so the count becomes spikes + 1.
            if (numPlots > (numSpikes + 1)) {
                for (int k = 0; k < (numPlots - (numSpikes + 1)); k++) {
                    ScatterPlot plot = Plot1ScatterGraph.Plots[Plot1ScatterGraph.Plots.Count - 1];
                    Plot1ScatterGraph.Plots.Remove(plot);
                    plot.Dispose();
                }
            }
            else if (numPlots < (numSpikes + 1)) {
                for (int k = 0; k < ((numSpikes + 1) - numPlots); k++) {
                    ScatterPlot plot = new ScatterPlot();
                    plot.XAxis = xAxis1;
                    plot.YAxis = yAxis1;
                    Plot1ScatterGraph.Plots.Add(plot);
                }
            }
            // plot the spikes
            if (spikes != null && spikes.Count > 0)
                PlotSpikesOnRawData(xScaleIsMs, spikes, numSpikes);
        }

        /// <summary>
        /// This draws spike i on plot i+1 at its own trace times, so it lands on top of the raw
        /// data. The caller must have already sized the plot collection.
        /// </summary>
        private void PlotSpikesOnRawData(bool xScaleIsMs, ArrayList spikes, int numSpikes) {
            for (int i = 0; i < numSpikes; i++) {
                Spike spike = (Spike)spikes[i];
                if (spike.Cluster != unusedCluster) {
                    // The color index is cluster + 1, wrapped by the color count. Example: noise
                    // (-1) uses color 0 and cluster 2 uses color 3, matching the other graphs.
                    Plot1ScatterGraph.Plots[i + 1].LineColor = Magic.Display.LineColors[(spike.Cluster + 1) % Magic.Display.LineColors.Length];
                    Plot1ScatterGraph.Plots[i + 1].LineStyle = LineStyle.Solid;
                    double[] spikeX = spike.Trace.XValues;
                    double[] spikeY = spike.Trace.YValues;
                    double[] countedX;
                    double[] countedY;
                    // CropNans returns arrays with NaN samples dropped; a null result skips
                    // drawing.
                    MathAids.CropNans(spikeX, spikeY, out countedX, out countedY);
                    // Spike trace times are in ms, so they are divided by 1000 when the raw axis
                    // is in seconds.
                    if (!xScaleIsMs)
                    {
                        for (int j = 0; j < countedX.Length; ++j)
                            countedX[j] /= 1000;
                    }
                    if (countedX != null && countedY != null)
                        Plot1ScatterGraph.Plots[i + 1].PlotXY(countedX, countedY);
                    Plot1ScatterGraph.Plots[i + 1].ToolTipsEnabled = true;
                }
            }
        }

        /// <summary>
        /// This draws every spike of the channel from all spike blocks on the spike graph, with one
        /// plot per spike and all spikes sharing a time axis that starts at zero. It reports the
        /// spike count so PlotCentroids can append its plots after them.
        /// </summary>
        private void PlotSpikes(SpikeDataFifo spikeDataFifo,
                                TypeClusterMeans clusterMeans, int channel,
                                double samplingFreq_Hz,
                                out int numSpikes, out double yMin, out double yMax)
        {
            // Whether cluster means exist decides between uniform coloring and per-cluster
            // coloring below.
            bool clustering = !(clusterMeans == null);
            yMin = double.NaN;
            yMax = double.NaN;
            // don't try to plot if sampling frequency is not set
            if (double.IsNaN(samplingFreq_Hz))
            {
                // NaN means there is no raw block to give the rate. The spike plots are then left
                // as they were, and numSpikes 0 tells PlotCentroids where to start.
                PDebug.Tag(this, "Sampling freq is NaN");
                numSpikes = 0;
                return;
            }
            // collect the spikes in a list
            ArrayList spikes = new ArrayList();
            if (spikeDataFifo != null && spikeDataFifo.Length != 0)
            {
                for(int i = 0; i < spikeDataFifo.Length; i++)
                {
                    TypeSpikeData spikeData_i = spikeDataFifo.GetElementAt(i) ;
                    if (spikeData_i != null)
                    {
                        ArrayList slist = spikeData_i.SpikesInAllChannels[channel] ;
                        for(int j = 0 ; j < slist.Count ; ++j)
                        {
                            spikes.Add((Spike)slist[j]);
                        }
                    }
                }
            }
            
            // resize plot point list for the number of spikes
            numSpikes = spikes.Count;
            int numPlots = Plot2ScatterGraph.Plots.Count;
            // Unlike the raw graph there is no extra plot here, so after this the count equals
            // numSpikes exactly. This also removes the centroid plots appended on the previous
            // update.
            if (numPlots > numSpikes) {
                for (int i = 0; i < (numPlots - numSpikes); i++) {
                    ScatterPlot plot = Plot2ScatterGraph.Plots[Plot2ScatterGraph.Plots.Count - 1];
                    Plot2ScatterGraph.Plots.Remove(plot);
                    plot.Dispose();
                }
            }
            else if (numPlots < numSpikes) {
                for (int i = 0; i < (numSpikes - numPlots); i++) {
                    ScatterPlot plot = new ScatterPlot();
                    plot.XAxis = xAxis2;
                    plot.YAxis = yAxis2;
                    plot.ToolTipsEnabled = true;
                    Plot2ScatterGraph.Plots.Add(plot);
                }
            }
            // plot the spikes
            if (numSpikes == 0)
                return;

            int spikelen;
            // All spikes are drawn against x values sized from the first spike, so they are
            // expected to have the same number of samples.
            spikelen = ((Spike)spikes[0]).Trace.XValues.Length;
            double[] x = new double[spikelen];
            // The sample spacing is in ms. Example: 20000 Hz gives 0.05 ms, and 40 samples reach
            // 1.95 ms.
            double tick = 1000 / samplingFreq_Hz;
            for (int i = 0; i < spikelen; i++) {
                x[i] = i * tick;
            }

            Plot2ScatterGraph.XAxes[0].Mode = AxisMode.Fixed;
            // The range is only set when there are at least two samples, so the last x is
            // positive.
            if (0 < x[spikelen - 1])
                Plot2ScatterGraph.XAxes[0].Range = new Range(0, x[spikelen - 1]);

            for (int i = 0; i < numSpikes; i++) {
                Spike spike = (Spike)spikes[i];
                if (spike.Cluster != unusedCluster) {
                    // Without clustering every spike is solid lime. With clustering each spike is
                    // dotted in its cluster color, while PlotCentroids draws the means as solid
                    // lines.
                    if (!clustering) {
                        Plot2ScatterGraph.Plots[i].LineColor = Color.Lime;
                        Plot2ScatterGraph.Plots[i].LineStyle = LineStyle.Solid;
                    }
                    else {
                        Plot2ScatterGraph.Plots[i].LineColor = Magic.Display.LineColors[(spike.Cluster + 1) % Magic.Display.LineColors.Length];
                        Plot2ScatterGraph.Plots[i].LineStyle = LineStyle.Dot;
                    }
                    double[] y = spike.Trace.YValues;
                    double[] countedX;
                    double[] countedY;
                    MathAids.CropNans(x, y, out countedX, out countedY);
                    if (countedX != null && countedY != null)
                        Plot2ScatterGraph.Plots[i].PlotXY(countedX, countedY);
                }
            }
        }

        /// <summary>
        /// This appends one plot per centroid after the first numSpikes plots and draws each mean
        /// waveform in its cluster color. It uses the same sample-time axis as PlotSpikes.
        /// </summary>
        private void PlotCentroids(TypeClusterMeans clusterMeans, int channel,
                                   double samplingFreq_Hz, int numSpikes)
        {
            // don't try to plot if sampling frequency is not set
            if (double.IsNaN(samplingFreq_Hz))
            {
                PDebug.Tag(this, "Sampling freq is NaN");
                return;
            }

            if (clusterMeans == null)
                return;

            // add a new plot for each centroid
            int numCentroids = clusterMeans.NumClusters(channel);
            if (numCentroids < 1)
                return;
            // The plots are added before the null check below, so they stay empty if it returns;
            // the next PlotSpikes trim removes them.
            for (int i = 0; i < numCentroids; i++)
            {
                ScatterPlot plot = new ScatterPlot();
                plot.XAxis = xAxis2;
                plot.YAxis = yAxis2;
                Plot2ScatterGraph.Plots.Add(plot);
            }


            // Do xValues (the sample times) as with the spikes, taking the
            // number of samples from the first centroid.
            double[] centroid0 = clusterMeans.GetCentroid(channel, 0);
            if (centroid0 == null)
                return;
            // All centroids are drawn against x values sized from centroid 0.
            int n = centroid0.Length;
            double[] xValues = new double[n];
            double tick = 1000 / samplingFreq_Hz;
            for (int i = 0; i < n; i++) {
                xValues[i] = i * tick;
            }

            for (int i = 0; i < numCentroids; i++) {
                double[] yAmps_mV = clusterMeans.GetCentroid(channel, i);
                // Centroid i lands at plot numSpikes + i, just after the spike plots.
                int plotIndex = numSpikes + i;
                if (plotIndex < Plot2ScatterGraph.Plots.Count) {
                    int clusterLabel = clusterMeans.ClusterMapping[channel][i];

                    // if channel has a centroid, and we have a color for it, set
                    // the plot to that color -- otherwise, leave the default for
                    // now..
                    if (clusterLabel != unusedCluster)
                    {
                        Color c;
                        if (clusterLabel == noiseCluster)
                        {
                            int k = (i + 1) % Magic.Display.LineColors.Length;
                            c = Magic.Display.LineColors[k];
                        }
                        else
                        {
                            // Label L uses color L + 1 without wrapping, which matches the spike
                            // coloring for labels below the color count. Example: label 0 uses
                            // color 1.
                            c = Magic.Display.LineColors[clusterLabel + 1];
                        }
                        Plot2ScatterGraph.Plots[plotIndex].LineColor = c;
                        Plot2ScatterGraph.Plots[plotIndex].LineStyle = LineStyle.Solid;
                        Plot2ScatterGraph.Plots[plotIndex].ToolTipsEnabled = true;

                        // A centroid with the unused label gets no data, so its plot stays empty.
                        double[] y = yAmps_mV; // centroid plot data
                        double[] countedX;
                        double[] countedY;
                        MathAids.CropNans(xValues, y, out countedX, out countedY);
                        if (countedX != null && countedY != null)
                            Plot2ScatterGraph.Plots[plotIndex].PlotXY(countedX, countedY);
                    }
                }
            }
        }


        /// <summary>
        /// This rebuilds the frequency graph from scratch. There is one point plot per cluster plus
        /// one for cluster -1, with the y axis from 0 and the x axis in seconds.
        /// </summary>
        private void PlotFrequencies(TypeCumulativeSpikeFrequencyData spikeFrequencies,
                                     int channel)
        {
            if (spikeFrequencies.Data == null)
                return;
            if (spikeFrequencies.Data.NumPoints(channel) < 1)
                return;

            // delete extraneous graph plots
            while (Plot3ScatterGraph.Plots.Count > 0)
            {
                ScatterPlot plot =
                    Plot3ScatterGraph.Plots[Plot3ScatterGraph.Plots.Count - 1];
                Plot3ScatterGraph.Plots.Remove(plot);
                plot.Dispose();
            }

            // add appropriately many plots for each channel
            for (int i = -1;
                 i < spikeFrequencies.NumClusters(channel);
                 ++i)
            {
                ScatterPlot plot = new ScatterPlot();
                plot.XAxis = xAxis3;
                plot.YAxis = yAxis3;
                plot.ToolTipsEnabled = true;
                Plot3ScatterGraph.Plots.Add(plot);
            }

            // calculate a suitable range on the y-axis, from 0 to the
            // maximum spike frerquency found in all rates
            double ymax = 1;
            for (int i = -1;
                 i < spikeFrequencies.NumClusters(channel);
                 ++i)
            {
                double amax =
                    MaxValue(spikeFrequencies.Data.GetFreqs(channel, i));
                if (amax > ymax)
                    ymax = Math.Ceiling(amax);
            }
            Plot3ScatterGraph.YAxes[0].Mode = AxisMode.Fixed;
            if (0 < ymax + 1)
                Plot3ScatterGraph.YAxes[0].Range = new Range(0, ymax + 1);


            // find the largest x-value, converted to seconds
            double xmax = 0;
            for (int i = -1;
                 i < spikeFrequencies.NumClusters(channel);
                 ++i)
            {
                double[] x = spikeFrequencies.Data.GetFreqsTime(channel, i);
                for (int k = 0; k < x.Length; ++k)
                {
                    // The time values are divided by 1000 in the array GetFreqsTime returned,
                    // converting ms to s, while the largest value is tracked.
                    x[k] /= 1000.0d;
                    if (x[k] > xmax)
                        xmax = x[k];
                }

                // set the color of this plot, drawn as small solid points
                Color c = Magic.Display.LineColors[(i + 1) % Magic.Display.LineColors.Length];
                Plot3ScatterGraph.Plots[i + 1].LineColor = c;
                Plot3ScatterGraph.Plots[i + 1].PointColor = c;
                Plot3ScatterGraph.Plots[i + 1].PointStyle = PointStyle.SolidCircle;
                Plot3ScatterGraph.Plots[i + 1].PointSize = new Size(5, 5);

                Plot3ScatterGraph.Plots[i + 1].PlotXY(x,
                    spikeFrequencies.Data.GetFreqs(channel, i));
            }
            // The x range is only set when some point lies after time 0; otherwise the previous
            // range is kept.
            if (0 < xmax)
            {
                Plot3ScatterGraph.XAxes[0].Mode = AxisMode.Fixed;
                Plot3ScatterGraph.XAxes[0].Range = new Range(0, xmax);
            }
        }
        

        /// <summary>
        /// This clears every cursor and annotation on the frequency graph and adds one goldenrod
        /// vertical cursor and caption per phase marker, at the marker's time in seconds. A pending
        /// new marker widens the x axis once. Any exception is only logged.
        /// </summary>
        private void UpdatePhaseCursors()
        {
            try
            {
                // Add event markers to spike frequency graph
                XYCursor cursor = new XYCursor();
                cursor.HorizontalCrosshairMode = CursorCrosshairMode.None;
                cursor.LabelVisible = false;
                cursor.LineStyle = LineStyle.Solid;
                cursor.LineWidth = 3.0f;
                cursor.Color = Color.Goldenrod;
                cursor.SnapMode = CursorSnapMode.Floating;
                cursor.XPosition = 0.0d;

                XYPointAnnotation marker = new XYPointAnnotation();
                marker.CaptionForeColor = Color.Goldenrod;
                marker.ArrowVisible = false;
                marker.CaptionVisible = true;
                marker.CaptionZOrder = AnnotationZOrder.AboveGraph;
                marker.CaptionAlignment = new AnnotationCaptionAlignment(
                    BoundsAlignment.None, 0f, 0f);
                marker.ShapeVisible = false;
                marker.XPosition = 0d;

                ScatterGraph graph = Plot3ScatterGraph;

                // clear all annotations and cursors
                int graphCursorCount = graph.Cursors.Count;
                // Cursors and annotations are removed in pairs from the front, one annotation per
                // cursor, which matches how the loop below adds them.
                for (int i = 0; i < graphCursorCount; ++i)
                {
                    XYCursor thisCursor = graph.Cursors[0];
                    graph.Cursors.Remove(thisCursor);
                    thisCursor.Dispose();
                    thisCursor = null;

                    XYAnnotation thisAnnotation = graph.Annotations[0];
                    graph.Annotations.Remove(thisAnnotation);
                    thisAnnotation.Dispose();
                    thisAnnotation = null;
                }

                // rebuild annotations and cursors from logic PhaseMarkers
                lock (logic.ssLock)
                for (int i = 0; i < logic.settings.PhaseMarkersList.List.Count; ++i)
                {
                    cursor.XPosition = logic.settings.PhaseMarkersList.List[i].TimeStamp_secs;
                    // Each marker gets its own clone of the template cursor and annotation. The
                    // templates are disposed at the end.
                    graph.Cursors.Add((XYCursor)cursor.Clone());

                    marker.XAxis = graph.XAxes[0];
                    marker.YAxis = graph.YAxes[0];
                    // The caption sits at the top of the current y range, at the marker's time.
                    marker.SetPosition(
                        logic.settings.PhaseMarkersList.List[i].TimeStamp_secs,
                        graph.YAxes[0].Range.Maximum);
                    marker.Caption =
                        "  " + logic.settings.PhaseMarkersList.List[i].PhaseName;
                    graph.Annotations.Add((XYAnnotation)marker.Clone());
                }

                // widen the x-axis once for a new marker
                lock (logic.ssLock)
                {
                    if (graph.Cursors.Count > 0 && logic.settings.NewMarker)
                    {
                        // The maximum grows by 20% so a new marker at the right edge stays
                        // visible. Example: 0 to 50 s becomes 0 to 60 s. Clearing NewMarker stops
                        // it growing again on later updates.
                        graph.XAxes[0].Range = new Range(graph.XAxes[0].Range.Minimum,
                            graph.XAxes[0].Range.Maximum + (graph.XAxes[0].Range.Maximum * .2));
                        logic.settings.NewMarker = false;
                    }
                }

                // reset pan on graph
                graph.PanXY(0, 0);

                // dispose items
                cursor.Dispose();
                cursor = null;
                marker.Dispose();
                marker = null;
            }
            catch (Exception exx)
            {
                PDebug.Tag("Problem updating phase cursors. " + exx.Message);
            }
        }

        /// <summary>
        /// This syncs a dragged cursor back to settings. It finds the first cursor whose position
        /// differs from its stored marker time, moves that marker, then rebuilds all cursors.
        /// </summary>
        private void Plot3ScatterGraph_CursorChanged(object sender, EventArgs e)
        {
            // this is a ScatterGraph, always...
            NationalInstruments.UI.WindowsForms.ScatterGraph graph =
                sender as NationalInstruments.UI.WindowsForms.ScatterGraph;

            // don't listen to inconsistent cursor counts
            lock (logic.ssLock)
            {
                // Different counts mean the cursors do not match the marker list one-to-one, so
                // positions cannot be compared by index.
                if (logic.settings.PhaseMarkersList.List.Count != graph.Cursors.Count)
                    return;
            }

            lock (logic.ssLock)
            {
                for(int i = 0 ; i < graph.Cursors.Count ; ++i)
                {
                    if (logic.settings.PhaseMarkersList.List[i].TimeStamp_secs != graph.Cursors[i].XPosition)
                    {
                        // MoveMarker takes ssLock again while this block holds it. Monitor locks
                        // are re-entrant on the same thread, so this does not block.
                        MoveMarker(logic.settings.PhaseMarkersList.List[i].TimeStamp_secs,
                            graph.Cursors[i].XPosition);
                        break;
                    }
                }
            }
            // migh be best to disable the mouse during the update
            // to prevent reappearing markers.
            UpdatePhaseCursors();
        }

        /// <summary>
        /// This finds the marker at the old time and asks the node logic to move it, passing the
        /// current channel and the marker's list index.
        /// </summary>
        private void MoveMarker(double prevTime_secs, double newTime_secs)
        {
            // find marker's index in collection
            int index = 0;
            lock (logic.ssLock)
            {
                // The loop runs to the end, so duplicate timestamps give the last match. If
                // nothing matches, the index stays 0.
                foreach (PhaseMarkers.PhaseMarker marker in logic.settings.PhaseMarkersList.List)
                {
                    if (marker.TimeStamp_secs == prevTime_secs)
                        index = logic.settings.PhaseMarkersList.List.IndexOf(marker);
                }
            }

            // manage logic for changing marker's notification position
            int channel;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                logic.MovePhaseMarker(
                    prevTime_secs, newTime_secs, channel, index);
            }
        }

        // returns the maximum value in an array of doubles, or NaN if the
        // array is empty or null
        private double MaxValue(double[] values)
        {
            // This returns NaN so callers comparing with > skip empty series.
            if (values == null || values.Length == 0)
                return double.NaN;
            double max = values[0];
            for (int i = 1; i < values.Length; ++i)
                if (values[i] > max)
                    max = values[i];
            return max;
        }

        //-------------------------------------
        //          EVENT HANDLING
        //-------------------------------------

        //-------
        // Channel Selection
        //-------

        private void ChannelSelectionComboBox_Leave(object sender, System.EventArgs e)
        {
            ProcessNewChannel();
        }

        private void ChannelSelectionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ProcessNewChannel();
        }

        private void ChannelSelectionComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                ProcessNewChannel();
            }
        }

        /// <summary>
        /// This validates the combo text as a one-based channel and commits it. Input that is not a
        /// number or lies outside 1 to 64 restores the last channel's text. Example: typing "65"
        /// while on channel 4 shows "5" again.
        /// </summary>
        private void ProcessNewChannel()
        {
            int typedChannel;
            bool isNumber = int.TryParse(ChannelSelectionComboBox.Text, out typedChannel);
            int lastUsedChannel;
            lock (logic.ssLock)
            {
                lastUsedChannel = logic.settings.Channel;
            }
            // backup to last channel if non-number entered
            if (!isNumber || typedChannel < minChannel || typedChannel > maxChannel)
            {
                lock (logic.ssLock)
                {
                    ChannelSelectionComboBox.Text = (lastUsedChannel + 1).ToString();
                }
                return;
            }
            // record new channel choice if different
            if (lastUsedChannel != (typedChannel - 1))
            {
                lock (logic.ssLock)
                {
                    logic.settings.Channel = typedChannel - 1;
                }
                UpdateDisplay();
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// A channel typed but not yet confirmed by Enter or by leaving the box is committed here.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
            ProcessNewChannel();
        }

        //-------
        // Duration
        //-------
        private void traceDurationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 stores -1, which PlotRawData treats as showing the whole trace.
            if (traceDurationComboBox.SelectedIndex == 0)
            {
                lock (logic.ssLock)
                {
                    logic.settings.TraceDuration_ms = -1;
                }
            }
            else
            {
                double dur_sec;
                // The list text is parsed with the invariant culture to match how
                // SetSettings_OnGuiThread writes it. Example: "0.5" becomes 500 ms. The fraction
                // is truncated by the int cast.
                bool success = double.TryParse(traceDurationComboBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dur_sec);
                if (!success)
                    return;
                lock (logic.ssLock)
                {
                    logic.settings.TraceDuration_ms = (int)(dur_sec * 1000);
                }
            }
            UpdateDisplay();
            FireSettingsChanged();
        }

        //-------
        // Context Menu for Spike Frequency Graph
        //-------
        private void SpikeFreqCaptureImageToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                // This copies the graph image to the clipboard. Failures are only logged.
                Plot3ScatterGraph.ToClipboard();
            }
            catch (Exception exx)
            {
                PDebug.Tag(this, exx.Message);
            }
        }

        //-------
        // Context Menu for Extracted Spikes Graph
        //-------
        private void SpikesToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                Plot2ScatterGraph.ToClipboard();
            }
            catch (Exception exx)
            {
                PDebug.Tag(this, exx.Message);
            }
        }

        //-------
        // Context Menu for Raw Data Graph
        //-------
        private void RawDataToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                Plot1ScatterGraph.ToClipboard();
            }
            catch (Exception exx)
            {
                PDebug.Tag(this, exx.Message);
            }
        }

        /// <summary>
        /// The range the user set on the raw graph is stored, so SetSettings_OnGuiThread restores
        /// it.
        /// </summary>
        private void Plot1ScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            // keep whatever writes to a setting in here, and off the
            // graphed values themselves, which also changes
            Range r = Plot1ScatterGraph.YAxes[0].Range;
            lock (logic.ssLock)
            {
                logic.settings.YAxisMinimum_mv = r.Minimum;
                logic.settings.YAxisMaximum_mv = r.Maximum;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Same as for the raw graph, but for the spike graph's own millivolt range.
        /// </summary>
        private void Plot2ScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            // keep whatever writes to a setting in here, and off the
            // graphed values themselves, which also changes
            Range r = Plot2ScatterGraph.YAxes[0].Range;
            lock (logic.ssLock)
            {
                logic.settings.YAxisMinimumSpikes_mv = r.Minimum;
                logic.settings.YAxisMaximumSpikes_mv = r.Maximum;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// This handler is wired to all three graphs. Wheel up moves to the next lower active
        /// channel and wheel down to the next higher, and the channel stays put at either end.
        /// Example: active indices 2, 5 and 9 with channel 5 give 2 for up and 9 for down.
        /// </summary>
        private void Plot1ScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            int delta = e.Delta;
            bool[] channels;
            int channel;
            lock (logic.ssLock)
            {
                channels = logic.settings.ActiveChannels_cpy;
                channel = logic.settings.Channel;
            }
            // on cycle each way, find next index for each way

            int nextDown = channel;
            int nextUp = channel;
            for (int i = channel - 1; i >= 0; --i)
            {
                if (channels[i] == true)
                {
                    nextDown = i;
                    break;
                }
            }
            for (int i = channel + 1; i < channels.Length; ++i)
            {
                if (channels[i] == true)
                {
                    nextUp = i;
                    break;
                }
            }

            // assign appropriate channel based on wheel direction
            channel = (delta > 0) ? nextDown : nextUp;
            // The combo text is set first because ProcessNewChannel reads and validates the
            // channel from it.
            ChannelSelectionComboBox.Text = (channel + 1).ToString();
            ProcessNewChannel();
        }

        /// <summary>
        /// This autoscales from plot 0 only, which is the raw trace. The x range spans the data,
        /// and the y range is symmetric about zero with a 5% margin. Example: data from -0.2 to
        /// 0.08 mV gives -0.21 to 0.21.
        /// </summary>
        private void Plot1ScatterGraph_DoubleClick(object sender, EventArgs e)
        {
            if (Plot1ScatterGraph.Plots.Count == 0)
                return;
            double[] xValues = Plot1ScatterGraph.Plots[0].GetXData();
            double[] yValues = Plot1ScatterGraph.Plots[0].GetYData();
            if (xValues == null || yValues == null || xValues.Length == 0)
                return;

            double xmin = xValues[0];
            double xmax = xValues[0];
            double ymin = yValues[0];
            double ymax = yValues[0];
            int measureLength = yValues.Length;
            for (int i = 1; i < measureLength; ++i)
            {
                if (xValues[i] < xmin)
                    xmin = xValues[i];
                else if (xValues[i] > xmax)
                    xmax = xValues[i];
                if (yValues[i] < ymin)
                    ymin = yValues[i];
                else if (yValues[i] > ymax)
                    ymax = yValues[i];
            }
            double newXMin = xmin;
            double newXMax = xmax;
            // The larger magnitude sets both ends, so zero stays centered.
            ymax = Math.Max(Math.Abs(ymin), Math.Abs(ymax));
            ymin = -ymax;

            double zero = 0.0d;
            double newYMin = zero + 1.05 * (ymin - zero);
            double newYMax = zero + 1.05 * (ymax - zero);

            NationalIntrumentsAids.SafeSetXRange(Plot1ScatterGraph,
                        newXMin, newXMax);
            NationalIntrumentsAids.SafeSetYRange(Plot1ScatterGraph,
                        newYMin, newYMax);
        }

        /// <summary>
        /// Same autoscale as the raw graph, but plot 0 here is the first extracted spike. With no
        /// spikes there may be no plots, and the method returns.
        /// </summary>
        private void Plot2ScatterGraph_DoubleClick(object sender, EventArgs e)
        {
            if (Plot2ScatterGraph.Plots.Count == 0)
                return;
            double[] xValues = Plot2ScatterGraph.Plots[0].GetXData();
            double[] yValues = Plot2ScatterGraph.Plots[0].GetYData();
            if (xValues == null || yValues == null || xValues.Length == 0)
                return;

            double xmin = xValues[0];
            double xmax = xValues[0];
            double ymin = yValues[0];
            double ymax = yValues[0];
            int measureLength = yValues.Length;
            for (int i = 1; i < measureLength; ++i)
            {
                if (xValues[i] < xmin)
                    xmin = xValues[i];
                else if (xValues[i] > xmax)
                    xmax = xValues[i];
                if (yValues[i] < ymin)
                    ymin = yValues[i];
                else if (yValues[i] > ymax)
                    ymax = yValues[i];
            }
            double newXMin = xmin;
            double newXMax = xmax;
            ymax = Math.Max(Math.Abs(ymin), Math.Abs(ymax));
            ymin = -ymax;

            double zero = 0.0d;
            double newYMin = zero + 1.05 * (ymin - zero);
            double newYMax = zero + 1.05 * (ymax - zero);

            NationalIntrumentsAids.SafeSetXRange(Plot2ScatterGraph,
                        newXMin, newXMax);
            NationalIntrumentsAids.SafeSetYRange(Plot2ScatterGraph,
                        newYMin, newYMax);
        }

        /// <summary>
        /// The handlers ignore sender and the event arguments, so null can be passed.
        /// </summary>
        private void AutoScaleButton_Click(object sender, EventArgs e)
        {
            Plot1ScatterGraph_DoubleClick(null, null);
            Plot2ScatterGraph_DoubleClick(null, null);
        }

        /// <summary>
        /// This builds the layout. Three graphs sit in a 3x2 table above a bottom panel holding the
        /// channel combo (64 string items), the duration list and the autoscale button. The raw
        /// graph gets two threshold cursors bound to its first plot, and the mouse-wheel handler is
        /// wired to all three graphs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ChannelSelectionComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.traceDurationComboBox = new System.Windows.Forms.ComboBox();
            this.ChartsPanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.AcquiredDataPanel = new System.Windows.Forms.Panel();
            this.Plot1ScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.RawDataContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.RawDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.posThreshCursor = new NationalInstruments.UI.XYCursor();
            this.scatterPlot1 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis1 = new NationalInstruments.UI.XAxis();
            this.yAxis1 = new NationalInstruments.UI.YAxis();
            this.negThreshCursor = new NationalInstruments.UI.XYCursor();
            this.panel2 = new System.Windows.Forms.Panel();
            this.Plot3ScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.SpikeFreqContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SpikeFreqCaptureImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scatterPlot3 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis3 = new NationalInstruments.UI.XAxis();
            this.yAxis3 = new NationalInstruments.UI.YAxis();
            this.ExtractedSpikesPanel = new System.Windows.Forms.Panel();
            this.Plot2ScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.ExtractedSpikesContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SpikesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scatterPlot2 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis2 = new NationalInstruments.UI.XAxis();
            this.yAxis2 = new NationalInstruments.UI.YAxis();
            this.ControlsPanel = new System.Windows.Forms.Panel();
            this.AutoScaleButton = new System.Windows.Forms.Button();
            this.contentPanel.SuspendLayout();
            this.ChartsPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.AcquiredDataPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot1ScatterGraph)).BeginInit();
            this.RawDataContextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.posThreshCursor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.negThreshCursor)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot3ScatterGraph)).BeginInit();
            this.SpikeFreqContextMenuStrip.SuspendLayout();
            this.ExtractedSpikesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot2ScatterGraph)).BeginInit();
            this.ExtractedSpikesContextMenuStrip.SuspendLayout();
            this.ControlsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.contentPanel.Controls.Add(this.ChartsPanel);
            this.contentPanel.Controls.Add(this.ControlsPanel);
            this.contentPanel.Size = new System.Drawing.Size(594, 219);
            // 
            // ChannelSelectionComboBox
            // 
            this.ChannelSelectionComboBox.FormattingEnabled = true;
            this.ChannelSelectionComboBox.Items.AddRange(new object[] {
            "1", "2", "3", "4", "5", "6", "7", "8",
            "9", "10", "11", "12", "13", "14", "15", "16",
            "17", "18", "19", "20", "21", "22", "23", "24",
            "25", "26", "27", "28", "29", "30", "31", "32",
            "33", "34", "35", "36", "37", "38", "39", "40",
            "41", "42", "43", "44", "45", "46", "47", "48",
            "49", "50", "51", "52", "53", "54", "55", "56",
            "57", "58", "59", "60", "61", "62", "63", "64"});
            this.ChannelSelectionComboBox.Location = new System.Drawing.Point(53, 3);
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
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "Channel";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(113, 7);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(61, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "Duration (s)";
            // 
            // traceDurationComboBox
            // 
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
            "6"});
            this.traceDurationComboBox.Location = new System.Drawing.Point(181, 3);
            this.traceDurationComboBox.Name = "traceDurationComboBox";
            this.traceDurationComboBox.Size = new System.Drawing.Size(50, 21);
            this.traceDurationComboBox.TabIndex = 15;
            this.traceDurationComboBox.SelectedIndexChanged += new System.EventHandler(this.traceDurationComboBox_SelectedIndexChanged);
            // 
            // ChartsPanel
            // 
            this.ChartsPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ChartsPanel.Controls.Add(this.tableLayoutPanel1);
            this.ChartsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ChartsPanel.Location = new System.Drawing.Point(0, 0);
            this.ChartsPanel.Name = "ChartsPanel";
            this.ChartsPanel.Size = new System.Drawing.Size(594, 193);
            this.ChartsPanel.TabIndex = 16;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanel1.Controls.Add(this.AcquiredDataPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.ExtractedSpikesPanel, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 49.5703F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50.4297F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(592, 191);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // AcquiredDataPanel
            // 
            this.AcquiredDataPanel.Controls.Add(this.Plot1ScatterGraph);
            this.AcquiredDataPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AcquiredDataPanel.Location = new System.Drawing.Point(3, 3);
            this.AcquiredDataPanel.Name = "AcquiredDataPanel";
            this.AcquiredDataPanel.Size = new System.Drawing.Size(191, 88);
            this.AcquiredDataPanel.TabIndex = 17;
            // 
            // Plot1ScatterGraph
            // 
            this.Plot1ScatterGraph.Border = NationalInstruments.UI.Border.None;
            this.Plot1ScatterGraph.Caption = "Acquired Data";
            this.Plot1ScatterGraph.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.Plot1ScatterGraph.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.Plot1ScatterGraph.ContextMenuStrip = this.RawDataContextMenuStrip;
            this.Plot1ScatterGraph.Cursors.AddRange(new NationalInstruments.UI.XYCursor[] {
            this.posThreshCursor,
            this.negThreshCursor});
            this.Plot1ScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Plot1ScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.Plot1ScatterGraph.Margin = new System.Windows.Forms.Padding(0);
            this.Plot1ScatterGraph.Name = "Plot1ScatterGraph";
            this.Plot1ScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot1});
            this.Plot1ScatterGraph.Size = new System.Drawing.Size(191, 88);
            this.Plot1ScatterGraph.TabIndex = 9;
            this.Plot1ScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis1});
            this.Plot1ScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis1});
            this.Plot1ScatterGraph.YAxisRangeChanged += new NationalInstruments.UI.YAxisEventHandler(this.Plot1ScatterGraph_YAxisRangeChanged);
            this.Plot1ScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.Plot1ScatterGraph_PlotAreaMouseWheel);
            this.Plot1ScatterGraph.DoubleClick += new System.EventHandler(this.Plot1ScatterGraph_DoubleClick);
            // 
            // RawDataContextMenuStrip
            // 
            this.RawDataContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RawDataToolStripMenuItem});
            this.RawDataContextMenuStrip.Name = "RawDataContextMenuStrip";
            this.RawDataContextMenuStrip.Size = new System.Drawing.Size(158, 26);
            // 
            // RawDataToolStripMenuItem
            // 
            this.RawDataToolStripMenuItem.Name = "RawDataToolStripMenuItem";
            this.RawDataToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.RawDataToolStripMenuItem.Text = "Capture Image";
            this.RawDataToolStripMenuItem.Click += new System.EventHandler(this.RawDataToolStripMenuItem_Click);
            // 
            // posThreshCursor
            // 
            this.posThreshCursor.Color = System.Drawing.Color.GhostWhite;
            this.posThreshCursor.HorizontalCrosshairLength = 1F;
            this.posThreshCursor.Plot = this.scatterPlot1;
            this.posThreshCursor.PointStyle = NationalInstruments.UI.PointStyle.None;
            this.posThreshCursor.SnapMode = NationalInstruments.UI.CursorSnapMode.Fixed;
            this.posThreshCursor.VerticalCrosshairLength = 1F;
            this.posThreshCursor.VerticalCrosshairMode = NationalInstruments.UI.CursorCrosshairMode.None;
            this.posThreshCursor.YPosition = 0;
            // 
            // scatterPlot1
            // 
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
            this.xAxis1.MajorDivisions.LabelFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "F3");
            // 
            // yAxis1
            // 
            this.yAxis1.Caption = "Potential (mV)";
            this.yAxis1.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis1.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis1.MajorDivisions.GridVisible = true;
            this.yAxis1.MajorDivisions.LabelFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "F3");
            // 
            // negThreshCursor
            // 
            this.negThreshCursor.Color = System.Drawing.Color.GhostWhite;
            this.negThreshCursor.HorizontalCrosshairLength = 1F;
            this.negThreshCursor.Plot = this.scatterPlot1;
            this.negThreshCursor.PointStyle = NationalInstruments.UI.PointStyle.None;
            this.negThreshCursor.SnapMode = NationalInstruments.UI.CursorSnapMode.Fixed;
            this.negThreshCursor.VerticalCrosshairLength = 1F;
            this.negThreshCursor.VerticalCrosshairMode = NationalInstruments.UI.CursorCrosshairMode.None;
            this.negThreshCursor.YPosition = 0;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.Plot3ScatterGraph);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(3, 97);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(191, 91);
            this.panel2.TabIndex = 17;
            // 
            // Plot3ScatterGraph
            // 
            this.Plot3ScatterGraph.Border = NationalInstruments.UI.Border.None;
            this.Plot3ScatterGraph.Caption = "Spike Frequency";
            this.Plot3ScatterGraph.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.Plot3ScatterGraph.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.Plot3ScatterGraph.ContextMenuStrip = this.SpikeFreqContextMenuStrip;
            this.Plot3ScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Plot3ScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.Plot3ScatterGraph.Margin = new System.Windows.Forms.Padding(0);
            this.Plot3ScatterGraph.Name = "Plot3ScatterGraph";
            this.Plot3ScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot3});
            this.Plot3ScatterGraph.Size = new System.Drawing.Size(191, 91);
            this.Plot3ScatterGraph.TabIndex = 11;
            this.Plot3ScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis3});
            this.Plot3ScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis3});
            this.Plot3ScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.Plot1ScatterGraph_PlotAreaMouseWheel);
            this.Plot3ScatterGraph.CursorChanged += new System.EventHandler(this.Plot3ScatterGraph_CursorChanged);
            // 
            // SpikeFreqContextMenuStrip
            // 
            this.SpikeFreqContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SpikeFreqCaptureImageToolStripMenuItem});
            this.SpikeFreqContextMenuStrip.Name = "contextMenuStrip1";
            this.SpikeFreqContextMenuStrip.Size = new System.Drawing.Size(158, 26);
            // 
            // SpikeFreqCaptureImageToolStripMenuItem
            // 
            this.SpikeFreqCaptureImageToolStripMenuItem.Name = "SpikeFreqCaptureImageToolStripMenuItem";
            this.SpikeFreqCaptureImageToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.SpikeFreqCaptureImageToolStripMenuItem.Text = "Capture Image";
            this.SpikeFreqCaptureImageToolStripMenuItem.Click += new System.EventHandler(this.SpikeFreqCaptureImageToolStripMenuItem_Click);
            // 
            // scatterPlot3
            // 
            this.scatterPlot3.LineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.scatterPlot3.ToolTipsEnabled = true;
            this.scatterPlot3.XAxis = this.xAxis3;
            this.scatterPlot3.YAxis = this.yAxis3;
            // 
            // xAxis3
            // 
            this.xAxis3.Caption = "Experiment time (s)";
            this.xAxis3.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.xAxis3.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.xAxis3.MajorDivisions.GridVisible = true;
            // 
            // yAxis3
            // 
            this.yAxis3.Caption = "Spike frequency (Hz)";
            this.yAxis3.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis3.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis3.MajorDivisions.GridVisible = true;
            this.yAxis3.Mode = NationalInstruments.UI.AxisMode.Fixed;
            // 
            // ExtractedSpikesPanel
            // 
            this.ExtractedSpikesPanel.Controls.Add(this.Plot2ScatterGraph);
            this.ExtractedSpikesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ExtractedSpikesPanel.Location = new System.Drawing.Point(397, 3);
            this.ExtractedSpikesPanel.Name = "ExtractedSpikesPanel";
            this.ExtractedSpikesPanel.Size = new System.Drawing.Size(192, 88);
            this.ExtractedSpikesPanel.TabIndex = 17;
            // 
            // Plot2ScatterGraph
            // 
            this.Plot2ScatterGraph.Border = NationalInstruments.UI.Border.None;
            this.Plot2ScatterGraph.Caption = "Extracted Spikes";
            this.Plot2ScatterGraph.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.Plot2ScatterGraph.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.Plot2ScatterGraph.ContextMenuStrip = this.ExtractedSpikesContextMenuStrip;
            this.Plot2ScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Plot2ScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.Plot2ScatterGraph.Margin = new System.Windows.Forms.Padding(0);
            this.Plot2ScatterGraph.Name = "Plot2ScatterGraph";
            this.Plot2ScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot2});
            this.Plot2ScatterGraph.Size = new System.Drawing.Size(192, 88);
            this.Plot2ScatterGraph.TabIndex = 10;
            this.Plot2ScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis2});
            this.Plot2ScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis2});
            this.Plot2ScatterGraph.YAxisRangeChanged += new NationalInstruments.UI.YAxisEventHandler(this.Plot2ScatterGraph_YAxisRangeChanged);
            this.Plot2ScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.Plot1ScatterGraph_PlotAreaMouseWheel);
            this.Plot2ScatterGraph.DoubleClick += new System.EventHandler(this.Plot2ScatterGraph_DoubleClick);
            // 
            // ExtractedSpikesContextMenuStrip
            // 
            this.ExtractedSpikesContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SpikesToolStripMenuItem});
            this.ExtractedSpikesContextMenuStrip.Name = "ExtractedSpikesContextMenuStrip";
            this.ExtractedSpikesContextMenuStrip.Size = new System.Drawing.Size(158, 26);
            // 
            // SpikesToolStripMenuItem
            // 
            this.SpikesToolStripMenuItem.Name = "SpikesToolStripMenuItem";
            this.SpikesToolStripMenuItem.Size = new System.Drawing.Size(157, 22);
            this.SpikesToolStripMenuItem.Text = "Capture Image";
            this.SpikesToolStripMenuItem.Click += new System.EventHandler(this.SpikesToolStripMenuItem_Click);
            // 
            // scatterPlot2
            // 
            this.scatterPlot2.LineColor = System.Drawing.Color.Green;
            this.scatterPlot2.ToolTipsEnabled = true;
            this.scatterPlot2.XAxis = this.xAxis2;
            this.scatterPlot2.YAxis = this.yAxis2;
            // 
            // xAxis2
            // 
            this.xAxis2.AutoMinorDivisionFrequency = 4;
            this.xAxis2.Caption = "Time (ms)";
            this.xAxis2.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.xAxis2.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.xAxis2.MajorDivisions.GridVisible = true;
            this.xAxis2.MajorDivisions.LabelFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "F3");
            // 
            // yAxis2
            // 
            this.yAxis2.Caption = "Potential (mV)";
            this.yAxis2.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis2.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis2.MajorDivisions.GridVisible = true;
            this.yAxis2.MajorDivisions.LabelFormat = new NationalInstruments.UI.FormatString(NationalInstruments.UI.FormatStringMode.Numeric, "F3");
            // 
            // ControlsPanel
            // 
            this.ControlsPanel.Controls.Add(this.AutoScaleButton);
            this.ControlsPanel.Controls.Add(this.traceDurationComboBox);
            this.ControlsPanel.Controls.Add(this.label1);
            this.ControlsPanel.Controls.Add(this.label2);
            this.ControlsPanel.Controls.Add(this.ChannelSelectionComboBox);
            this.ControlsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ControlsPanel.Location = new System.Drawing.Point(0, 193);
            this.ControlsPanel.Name = "ControlsPanel";
            this.ControlsPanel.Size = new System.Drawing.Size(594, 26);
            this.ControlsPanel.TabIndex = 2;
            // 
            // AutoScaleButton
            // 
            this.AutoScaleButton.Location = new System.Drawing.Point(254, 3);
            this.AutoScaleButton.Name = "AutoScaleButton";
            this.AutoScaleButton.Size = new System.Drawing.Size(75, 23);
            this.AutoScaleButton.TabIndex = 16;
            this.AutoScaleButton.Text = "Autoscale";
            this.AutoScaleButton.UseVisualStyleBackColor = true;
            this.AutoScaleButton.Click += new System.EventHandler(this.AutoScaleButton_Click);
            // 
            // DisplaySpikeMeasuresGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(594, 246);
            this.Name = "DisplaySpikeMeasuresGui";
            this.Size = new System.Drawing.Size(594, 246);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            this.ChartsPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.AcquiredDataPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Plot1ScatterGraph)).EndInit();
            this.RawDataContextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.posThreshCursor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.negThreshCursor)).EndInit();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Plot3ScatterGraph)).EndInit();
            this.SpikeFreqContextMenuStrip.ResumeLayout(false);
            this.ExtractedSpikesPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Plot2ScatterGraph)).EndInit();
            this.ExtractedSpikesContextMenuStrip.ResumeLayout(false);
            this.ControlsPanel.ResumeLayout(false);
            this.ControlsPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    } /* class DisplaySpikeMeasuresGui */
} /* namespace */
