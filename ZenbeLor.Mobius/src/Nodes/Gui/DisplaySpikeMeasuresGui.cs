/*
 * Shows one electrode channel of the node's data in three scatter graphs: the raw trace with
 * threshold lines and spike overlays, the extracted spike waveforms with cluster centroids, and
 * spike frequency over experiment time with phase-marker cursors. UpdateDisplay_OnGuiThread holds
 * the node's dataLock and first syncs the channel list with the first raw block's active channels.
 * It then calls PlotSpikes, PlotRawData, PlotCentroids, PlotFrequencies and UpdatePhaseCursors in
 * that order, because the centroid plots are appended after the spike plots that PlotSpikes sizes.
 * Settings live in logic.settings under ssLock. Every user change writes there, redraws and calls
 * FireSettingsChanged, and SetSettings_OnGuiThread copies the settings back into the controls.
 */
namespace ZenbeLor.Mobius.Nodes.Gui
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using NationalInstruments.UI;
    using NationalInstruments.UI.WindowsForms;
    using ZenbeLor.Mobius.Logic;
    using ZenbeLor.Mobius.Logic.Magic;
    using ZenbeLor.Mobius.Logic.Tools;
    using ZenbeLor.Tools.Diagnostics;

    /// <summary>
    /// DisplaySpikeMeasuresGui is the GUI for a DisplaySpikeMeasuresNode.
    /// </summary>
    public partial class DisplaySpikeMeasuresGui : BaseNodeGui
    {
        /// <summary>
        /// Channel count used to size the per-channel arrays below.
        /// </summary>
        private const int numChannels = 64;
        /// <summary>
        /// Channel numbers shown to the user are 1-based, so ProcessNewChannel accepts 1 to 64
        /// while settings.Channel holds 0 to 63.
        /// </summary>
        private const int minChannel = 1;
        private const int maxChannel = 64;
        private const double alpha = 0.05;
        private const double rawMarginFactor = 0.35;
        private const double spikesMarginFactor = 1.1;

        private double[] spikesMinYValue = new double[numChannels];
        private double[] spikesMaxYValue = new double[numChannels];
        private double[] rawAbsMaxYValue = new double[numChannels];

        private readonly DisplaySpikeMeasuresNode logic;



        ///<summary>for designer compatability</summary>
         public DisplaySpikeMeasuresGui() 
        {}

        /// <summary>
        /// Initializes a new DisplaySpikeMeasuresGui. 
        /// </summary>
        public DisplaySpikeMeasuresGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // The cast requires the logic to be a DisplaySpikeMeasuresNode. The methods below
            // reach its settings, locks and FIFOs through this field.
            logic = (DisplaySpikeMeasuresNode)nodeLogic;
            InitializeComponent();
            // Runs after InitializeComponent because it writes into the combo boxes and axes
            // created there.
            SetSettings();
            Plot1ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            Plot2ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            Plot3ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            // Cell (0,0) holds the raw-data panel and cell (0,1) the spike-frequency panel. The
            // raw trace therefore spans two of the three columns beside the extracted spikes in
            // column 2, and the frequency graph fills the whole bottom row.
            tableLayoutPanel1.SetColumnSpan(tableLayoutPanel1.GetControlFromPosition(0, 0), 2);
            tableLayoutPanel1.SetColumnSpan(tableLayoutPanel1.GetControlFromPosition(0, 1), 3);
            SetGraphInteractionModes();
        }


        /// <summary>
        /// Lets the user zoom, pan and edit the Y range of the raw and spike graphs. Y edits reach
        /// the settings through the YAxisRangeChanged handlers.
        /// </summary>
        private void SetGraphInteractionModes()
        {
            Plot1ScatterGraph.InteractionMode = GraphInteractionModes.ZoomX | GraphInteractionModes.ZoomY |
                GraphInteractionModes.ZoomAroundPoint | GraphInteractionModes.PanX | GraphInteractionModes.PanY |
                GraphInteractionModes.DragCursor | GraphInteractionModes.EditRange;
            Plot2ScatterGraph.InteractionMode = GraphInteractionModes.ZoomX | GraphInteractionModes.ZoomY |
                GraphInteractionModes.ZoomAroundPoint | GraphInteractionModes.PanX | GraphInteractionModes.PanY |
                GraphInteractionModes.DragCursor | GraphInteractionModes.EditRange;
        }

        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                // The stored channel is 0-based and is shown plus one, so Channel 0 appears as
                // "1".
                ChannelSelectionComboBox.Text = (logic.settings.Channel + 1).ToString();
                // -1 stands for the whole trace and maps to the first item, "< 0.5". Other values
                // are ms shown as seconds, so 2000 becomes "2". A changed selection raises
                // traceDurationComboBox_SelectedIndexChanged, which takes ssLock again; that works
                // because the lock is reentrant on the same thread.
                if (logic.settings.TraceDuration_ms == -1)
                    traceDurationComboBox.SelectedIndex = 0;
                else
                    traceDurationComboBox.Text = (logic.settings.TraceDuration_ms / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture);
                // Fixed mode keeps the stored Y range in place when new data is plotted.
                Plot1ScatterGraph.YAxes[0].Mode = AxisMode.Fixed;
                Plot1ScatterGraph.YAxes[0].Range = new Range(logic.settings.YAxisMinimum_mv, logic.settings.YAxisMaximum_mv);
                Plot2ScatterGraph.YAxes[0].Mode = AxisMode.Fixed;
                Plot2ScatterGraph.YAxes[0].Range = new Range(logic.settings.YAxisMinimumSpikes_mv, logic.settings.YAxisMaximumSpikes_mv);
            }
        }

        protected override void UpdateDisplay_OnGuiThread()
        {
            int channel;

            // The channel is read once under ssLock. The data pass below then works on that one
            // value, and ssLock is taken again only when the channel must be reset.
            lock (logic.ssLock)
                channel = logic.settings.Channel;

            lock (logic.dataLock)
            {
                #region Channel combobox
                if (logic.Med64DataFifo.Length != 0)
                {
                    // Only the first buffered block's active-channel flags decide which channels
                    // the box offers.
                    bool[] activeChannels = logic.Med64DataFifo.GetElementAt(0).BlockInfo.ActiveChannels_ref;
                    lock (ChannelSelectionComboBox)
                    {
                        // Items added here are boxed ints (i + 1), while the designer fills the
                        // box with strings, and Contains compares with Equals. So when any channel
                        // is active, the first pass with data finds a mismatch and rebuilds the
                        // list as ints.
                        bool repopulateChannelSelection = false;
                        for (int i = 0; i < activeChannels.Length; i++)
                        {
                            if (!activeChannels[i])
                            {
                                if (ChannelSelectionComboBox.Items.Contains(i + 1))
                                {
                                    // Channel is in the combobox but should not be.
                                    repopulateChannelSelection = true;
                                    break;
                                }
                            }
                            else if (!ChannelSelectionComboBox.Items.Contains(i + 1))
                            {
                                // Channel is not a combobox item, but should be.
                                repopulateChannelSelection = true;
                                break;
                            }
                        }
    
                        if (repopulateChannelSelection)
                        {
                            // The list is rebuilt in ascending channel order, holding active
                            // channels only.
                            ChannelSelectionComboBox.Items.Clear();
                            for (int i = 0; i < activeChannels.Length; i++)
                            {
                                if (activeChannels[i])
                                    ChannelSelectionComboBox.Items.Add(i + 1);
                            }
                        }
    
                        // When the stored channel isn't offered, the first offered one is used.
                        // For example, stored 5 (shown "6") with items 1, 2 and 4 becomes 0.
                        // Settings are updated before SelectedIndex, so the SelectedIndexChanged
                        // that SelectedIndex raises finds the same channel in ProcessNewChannel
                        // and doesn't redraw again.
                        if (!ChannelSelectionComboBox.Items.Contains(channel + 1))
                        {
                            lock (logic.ssLock)
                            {
                                logic.settings.Channel = (int)ChannelSelectionComboBox.Items[0] - 1;
                                channel = logic.settings.Channel;
                            }
                            ChannelSelectionComboBox.SelectedIndex = 0;
                        }
                    }
                }
                #endregion

                // Stays NaN when no raw block is buffered. PlotSpikes and PlotCentroids then skip
                // drawing.
                double samplingFreq_Hz = double.NaN;
                if (logic.Med64DataFifo.Length > 0)
                    samplingFreq_Hz = logic.Med64DataFifo.GetElementAt(0).BlockInfo.SamplingFreq_Hz;

                // For autoscaling
                int numSpikes;
                double ySpikesMin, ySpikesMax;
                // PlotSpikes runs first because it trims the spike graph to exactly one plot per
                // spike. PlotCentroids then appends centroid plots starting at index numSpikes.
                PlotSpikes(
                    logic.SpikeDataFifo,
                    logic.ClusterMeans,
                    channel,
                    samplingFreq_Hz,
                    out numSpikes,
                    out ySpikesMin,
                    out ySpikesMax);

                PlotRawData(
                    logic.Med64DataFifo,
                    logic.SpikeDataFifo,
                    channel,
                    ySpikesMin,
                    ySpikesMax);

                if (logic.ClusterMeans != null)
                    PlotCentroids(logic.ClusterMeans, channel, samplingFreq_Hz, numSpikes);

                // UpdatePhaseCursors places its captions at the top of the frequency Y range, so
                // it must follow PlotFrequencies, which sets that range.
                if (logic.FrequencyData != null)
                {
                    PlotFrequencies(logic.FrequencyData, channel);
                    UpdatePhaseCursors();
                }
            }
        }

        #region Plotting
        /// <summary>
        /// Joins every buffered raw block, in FIFO order, into one trace of the chosen channel. It
        /// sets the time axis from the trace-duration setting, positions the threshold cursors and
        /// overlays the channel's spike waveforms as extra plots colored by cluster.
        /// </summary>
        private void PlotRawData(
            Med64DataFifo med64DataFifo,
            SpikeDataFifo spikeDataFifo,
            int channel,
            double yMin,
            double yMax)
        {
            if (med64DataFifo == null || med64DataFifo.Length == 0)
                return;

            // Collect all of the raw waveforms and time-stamps
            int totalNumTimePoints = 0;
            // Each block's XValues length must equal its DataMatrix row count, since both arrays
            // are sized from the XValues total.
            for (int i = 0; i < med64DataFifo.Length; i++)
                totalNumTimePoints += med64DataFifo.GetElementAt(i).XValues.Length;
            double[] xValues = new double[totalNumTimePoints + 1];
            int count = 0;
            for (int i = 0; i < med64DataFifo.Length; i++)
            {
                double[] xv = med64DataFifo.GetElementAt(i).XValues;
                for (int j = 0; j < xv.Length; j++)
                {
                    xValues[count] = xv[j];
                    count++;
                }
            }
            
            double[] yValues = new double[totalNumTimePoints + 1];
            count = 0;
            for (int i = 0; i < med64DataFifo.Length; i++)
            {
                double[,] dm = med64DataFifo.GetElementAt(i).DataMatrix;
                for (int j = 0; j < dm.GetLength(0); j++)
                {
                    // DataMatrix is indexed [sample, channel].
                    yValues[count] = dm[j, channel];
                    count++;
                }
            }

            // We need to add one point so that the scatterPlot is able to display
            // the last data-time-point, since it always plots n-1 data points.
            int length = totalNumTimePoints;
            // Extrapolates one step past the last sample and repeats the last y. For example, x
            // values ending 9.9 and 10.0 gain 10.1. This needs at least two samples.
            xValues[length] = 2 * xValues[length - 1] - xValues[length - 2];
            yValues[length] = yValues[length - 1];

            // Crop data for display if necessary
            double duration_ms;
            lock (logic.ssLock)
                duration_ms = logic.settings.TraceDuration_ms;
            double maxX;
            // x is in ms here. -1 shows the whole trace; otherwise the window ends duration_ms
            // after the first sample.
            if (duration_ms == -1)
                maxX = xValues[xValues.Length - 1];
            else
                maxX = xValues[0] + duration_ms;

            bool inSeconds;
            string tString;
            // Windows longer than 1.5 s switch the axis to seconds. For example, a 2000 ms setting
            // from x0 = 0 gives maxX 2000, so every x is divided by 1000, inSeconds is set false,
            // and the spike x values are scaled the same way further down.
            if (maxX > 1500.0)
            {
                inSeconds = false;
                tString = "Trace time (s)";
                for (int i = 0; i < xValues.Length; i++)
                    xValues[i] /= 1000.0;
            }
            else
            {
                inSeconds = true;
                tString = "Trace time (ms)";
            }

            // Set the graph caption
            if (med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep == -1)
                Plot1ScatterGraph.Caption
                    = String.Format("Trace {0}",
                                    med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1);
            else
                Plot1ScatterGraph.Caption
                    = String.Format("Trace {0} -- Step{1}",
                                    med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1,
                                    med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep + 1);

            // Plot the data
            scatterPlot1.PlotXY(xValues, yValues);
            // Plot 0 is always the raw trace; the spike overlays occupy plots 1 to numSpikes.
            Plot1ScatterGraph.Plots[0].LineColor = Color.Green;
            ((XYPlot)Plot1ScatterGraph.Plots[0]).ToolTipsEnabled = true;

            XAxis xAxis = (XAxis)Plot1ScatterGraph.XAxes[0];
            xAxis.Caption = tString;
            if (xValues != null && xValues.Length > 0)
            {
                xAxis.Mode = AxisMode.Fixed;
                double min = xValues[0];
                double max;
                // When inSeconds is true the values are still ms and max is rounded up to a whole
                // ms. Otherwise they are seconds and max is rounded up to 0.1 s. For example, a
                // last x of 2.345 gives ceil(23.45)/10 = 2.4, and min 0.12 with 2000 ms gives 2.2.
                if (inSeconds)
                {
                    if (duration_ms == -1)
                        max = Math.Ceiling(xValues[xValues.Length - 1]);
                    else
                        max = Math.Ceiling(min + duration_ms);
                }
                else
                {
                    if (duration_ms == -1)
                        max = Math.Ceiling(10.0 * xValues[xValues.Length - 1]) / 10.0;
                    else
                        max = Math.Ceiling((min + duration_ms / 1000.0) * 10.0) / 10.0;
                }
                // A degenerate range, such as all samples at one time, leaves the previous range
                // in place.
                if (min < max)
                    xAxis.Range = new Range(min, max);
            }

            // Plot the trigger levels
            TypeSpikeData sd = (spikeDataFifo != null && spikeDataFifo.Length != 0) ? spikeDataFifo.GetElementAt(0) : null;
            if (sd != null)
            {
                // Cursors 0 and 1 are the designer's positive and negative threshold lines. The
                // thresholds come from the first buffered spike block only, and a threshold of
                // exactly 0 hides its line.
                double posThreshold_mV = sd.GetPosThreshold_mV(channel);
                double negThreshold_mV = sd.GetNegThreshold_mV(channel);
                Plot1ScatterGraph.Cursors[0].YPosition = posThreshold_mV;
                Plot1ScatterGraph.Cursors[1].YPosition = negThreshold_mV;
                Plot1ScatterGraph.Cursors[0].Visible = posThreshold_mV != 0;
                Plot1ScatterGraph.Cursors[1].Visible = negThreshold_mV != 0;
            }

            // Accumulate the spikeWaveform and Timestamm buffers from all of the available SpikeData objects
            ArrayList spikes = new ArrayList(); // Of Spike
            if ((spikeDataFifo != null) && (spikeDataFifo.Length != 0))
            {
                // Spikes are gathered in block order, so overlay plot j + 1 shows the j-th spike
                // counted across all blocks.
                for (int j = 0; j < spikeDataFifo.Length; j++)
                {
                    TypeSpikeData currSpikeData = spikeDataFifo.GetElementAt(j);
                    if (currSpikeData != null)
                    {
                        ArrayList curSpikes = currSpikeData.SpikesInAllChannels[channel];
                        for (int i = 0; i < curSpikes.Count; ++i)
                        {
                            spikes.Add((Spike)curSpikes[i]);
                        }
                    }
                } // j's
            }

            int numSpikes = spikes.Count;
            int numPlots = Plot1ScatterGraph.Plots.Count;
            int nPlotsRequired = numSpikes + 1;
            // One plot more than the spike count is needed, for the raw trace. Existing plots are
            // reused and extras are removed from the end, so plot 0 is never dropped.
            if (numPlots > nPlotsRequired)
            {
                for (int i = 0; i < numPlots - nPlotsRequired; ++i)
                {
                    ScatterPlot tmpPlot = Plot1ScatterGraph.Plots[Plot1ScatterGraph.Plots.Count - 1];
                    Plot1ScatterGraph.Plots.Remove(tmpPlot);
                    tmpPlot.Dispose();
                }
            }
            else if (numPlots < nPlotsRequired)
            {
                for (int i = 0; i < nPlotsRequired - numPlots; ++i)
                {
                    ScatterPlot curPlot = new ScatterPlot();
                    // New overlays share the raw trace's axes so they line up with it.
                    curPlot.XAxis = xAxis1;
                    curPlot.YAxis = yAxis1;
                    Plot1ScatterGraph.Plots.Add(curPlot);
                }
            }

            for (int j = 0; j < numSpikes; ++j)
            {
                Spike curSpike = (Spike)spikes[j];
                // Colors go by cluster + 1 modulo the palette, so cluster -1 uses color 0 and
                // cluster 0 uses color 1. Spikes in cluster -2 are left out of this pass.
                if (curSpike.Cluster != -2)
                {
                    Plot1ScatterGraph.Plots[j + 1].LineColor = Display.LineColors[(curSpike.Cluster + 1) % Display.LineColors.Length];
                    Plot1ScatterGraph.Plots[j + 1].LineStyle = LineStyle.Solid;

                    double[] xSpike = curSpike.Trace.XValues;
                    double[] ySpike = curSpike.Trace.YValues;
                    double[] xSpikeTmp, ySpikeTmp;
                    MathAids.CropNans(xSpike, ySpike, out xSpikeTmp, out ySpikeTmp);
                    // Spike x values are in ms. They follow the raw trace into seconds when the
                    // trace was converted.
                    if (!inSeconds)
                    {
                        for (int i = 0; i < xSpikeTmp.Length; i++)
                            xSpikeTmp[i] /= 1000.0;
                    }
                    Plot1ScatterGraph.Plots[j + 1].PlotXY(xSpikeTmp, ySpikeTmp);
                    ((XYPlot)Plot1ScatterGraph.Plots[j + 1]).ToolTipsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Draws every buffered spike of the channel on the spike graph, one plot per spike, on a
        /// common time base built from the sampling frequency. It reports the spike count so
        /// PlotCentroids knows where its plots start.
        /// </summary>
        private void PlotSpikes(
            SpikeDataFifo spikeDataFifo,
            TypeClusterMeans clusterMeans,
            int channel,
            double samplingFreq_Hz,
            out int numSpikes,
            out double yMin,
            out double yMax)
        {
            bool plotCentroids = (clusterMeans != null);

            // Out values must be assigned on every path, including the early return below.
            yMin = double.NaN;
            yMax = double.NaN;
            // Without a sampling frequency there is no time base, so nothing is drawn and the
            // count reported is 0.
            if (double.IsNaN(samplingFreq_Hz))
            {
                PDebug.Tag(this, "Sampling freq is NaN");
                numSpikes = 0;
                return;
            }

            // Accumulate the spikeWaveform and Timestamm buffers from all of the available SpikeData objects
            ArrayList spikes = new ArrayList(); // Of Spike
            if ((spikeDataFifo != null) && (spikeDataFifo.Length != 0))
            {
                for (int j = 0; j < spikeDataFifo.Length; j++)
                {
                    TypeSpikeData currSpikeData = spikeDataFifo.GetElementAt(j);
                    if (currSpikeData != null)
                    {
                        ArrayList curSpikes = currSpikeData.SpikesInAllChannels[channel];
                        for (int i = 0; i < curSpikes.Count; ++i)
                        {
                            spikes.Add((Spike)curSpikes[i]);
                        }
                    }
                } // j's
            }


            numSpikes = spikes.Count;
            int nPlots = Plot2ScatterGraph.Plots.Count;
            // Resizes the graph to exactly numSpikes plots, reusing existing ones. This also
            // removes or recycles the centroid plots that PlotCentroids appended on the previous
            // update. With no spikes, every plot is removed, including the designer's
            // scatterPlot2.
            if (nPlots > numSpikes)
            {
                for (int i = 0; i < nPlots - numSpikes; ++i)
                {
                    ScatterPlot tmpPlot = Plot2ScatterGraph.Plots[Plot2ScatterGraph.Plots.Count - 1];
                    Plot2ScatterGraph.Plots.Remove(tmpPlot);
                    tmpPlot.Dispose();
                }
            }
            else if (nPlots < numSpikes)
            {
                for (int i = 0; i < numSpikes - nPlots; ++i)
                {
                    ScatterPlot newPlot = new ScatterPlot();
                    newPlot.XAxis = xAxis2;
                    newPlot.YAxis = yAxis2;
                    newPlot.ToolTipsEnabled = true;
                    Plot2ScatterGraph.Plots.Add(newPlot);
                }
            }

            if (numSpikes == 0)
                return;

            // Set x-axis
            int ntp = ((Spike)spikes[0]).Trace.XValues.Length;
            double[] xValues = new double[ntp];
            {
                // Sample spacing in ms. For example, 20000 Hz gives 0.05 ms, so 40 samples span 0
                // to 1.95 ms.
                double delta_ms = 1000.0 / samplingFreq_Hz;
                for (int i = 0; i < ntp; i++)
                    xValues[i] = i * delta_ms;
            }

            Plot2ScatterGraph.XAxes[0].Mode = AxisMode.Fixed;
            // A one-sample waveform ends at 0, and the range is then left unchanged.
            if (0 < xValues[ntp - 1])
                Plot2ScatterGraph.XAxes[0].Range = new Range(0, xValues[ntp - 1]);
            
            for (int j = 0; j < numSpikes; ++j)
            {
                Spike currSpike = (Spike)spikes[j];
                if (currSpike.Cluster != -2)
                {
                    // Without cluster means every spike is solid lime. With them, spikes are
                    // dotted in their cluster color so the solid centroid lines stand out.
                    if (!plotCentroids)
                    {
                        Plot2ScatterGraph.Plots[j].LineColor = Color.Lime;
                        Plot2ScatterGraph.Plots[j].LineStyle = LineStyle.Solid;
                    }
                    else
                    {
                        Plot2ScatterGraph.Plots[j].LineColor = Display.LineColors[(currSpike.Cluster + 1) % Display.LineColors.Length];
                        Plot2ScatterGraph.Plots[j].LineStyle = LineStyle.Dot;
                    }

                    double[] ySpike = currSpike.Trace.YValues;
                    double[] xValuesCropped, yValuesCropped;
                    MathAids.CropNans(xValues, ySpike, out xValuesCropped, out yValuesCropped);
                    // The plot is updated only when CropNans returned both arrays.
                    if (xValuesCropped != null && yValuesCropped != null)
                        Plot2ScatterGraph.Plots[j].PlotXY(xValuesCropped, yValuesCropped);
                }
            }
        }

        /// <summary>
        /// Appends one plot per cluster after the spike plots. Each cluster mean of the channel is
        /// drawn on the same time base as the spikes and colored through ClusterMapping.
        /// </summary>
        private void PlotCentroids(
            TypeClusterMeans clusterMeans,
            int channel,
            double samplingFreq_Hz,
            int numSpikes)
        {
            if (double.IsNaN(samplingFreq_Hz))
            {
                PDebug.Tag(this, "Sampling freq is NaN");
                return;
            }
            if (clusterMeans == null)
                return;

            // Pre-allocate graph objects for plotting centroid lines
            int numClusters = clusterMeans.NumClusters(channel);
            if (numClusters < 1)
                return;
            // These plots are not cleared here; PlotSpikes trims them on the next update. So
            // centroid k always sits at index numSpikes + k.
            for (int i = 0; i < numClusters; i++)
            {
                ScatterPlot newPlot = new ScatterPlot();
                newPlot.XAxis = xAxis2;
                newPlot.YAxis = yAxis2;
                Plot2ScatterGraph.Plots.Add(newPlot);
            }

            // Figure out x axis time vector for centroids
            double[] centroid0 = clusterMeans.GetCentroid(channel, 0);
            if (centroid0 == null)
                return;
            // Centroid 0's length sets the time base for all centroids. The spacing matches the
            // spike waveforms, so the means line up with the spikes.
            int np = centroid0.Length;
            double[] xValues = new double[np];
            {
                double delta_ms = 1000.0 / samplingFreq_Hz;
                for (int i = 0; i < np; i++)
                    xValues[i] = i * delta_ms;
            }

            for (int clust = 0; clust < numClusters; clust++)
            {
                double[] y = clusterMeans.GetCentroid(channel, clust);

                int cPlotsNdx = numSpikes + clust;
                if (cPlotsNdx < Plot2ScatterGraph.Plots.Count)
                {
                    // A mapping of -2 leaves the centroid undrawn. A mapping of -1 colors it by
                    // cluster index + 1 modulo the palette. A value g of 0 or more uses color g +
                    // 1, so g = 0 takes color 1.
                    int sortedUnitGroup = clusterMeans.ClusterMapping[channel][clust];

                    if (sortedUnitGroup != -2)
                    {
                        Color plotColor;
                        if (sortedUnitGroup == -2)
                            plotColor = Color.Lime;
                        else if (sortedUnitGroup == -1)
                        {
                            int colNdx = (clust + 1) % Display.LineColors.Length;
                            plotColor = Display.LineColors[colNdx];
                        }
                        else
                            plotColor = Display.LineColors[sortedUnitGroup + 1];

                        Plot2ScatterGraph.Plots[cPlotsNdx].LineColor = plotColor;
                        Plot2ScatterGraph.Plots[cPlotsNdx].LineStyle = LineStyle.Solid;
                        ((XYPlot)Plot2ScatterGraph.Plots[cPlotsNdx]).ToolTipsEnabled = true;

                        double[] tmpY = y;
                        double[] xValuesCropped, yValuesCropped;
                        MathAids.CropNans(xValues, tmpY, out xValuesCropped, out yValuesCropped);
                        if (xValuesCropped != null && yValuesCropped != null)
                            Plot2ScatterGraph.Plots[cPlotsNdx].PlotXY(xValuesCropped, yValuesCropped);
                    }
                } // if []
            }     // for [clust]
        }

        /// <summary>
        /// Rebuilds the frequency graph from scratch on each update. It draws one point-and-line
        /// plot per cluster plus one for cluster index -1, scales Y to the largest frequency and
        /// scales X to the latest time.
        /// </summary>
        private void PlotFrequencies(
            TypeCumulativeSpikeFrequencyData spikeFrequencies,
            int channel)
        {
            if (spikeFrequencies.Data == null)
                return;
            // When Data.NumPoints for the channel is below 1, nothing is redrawn and the old plots
            // stay.
            int numClusters = spikeFrequencies.Data.NumPoints(channel);
            if (numClusters < 1)
                return;

            // Eliminate all the existing plots for the graph
            while (Plot3ScatterGraph.Plots.Count != 0)
            {
                ScatterPlot oldPlot = Plot3ScatterGraph.Plots[Plot3ScatterGraph.Plots.Count - 1];
                Plot3ScatterGraph.Plots.Remove(oldPlot);
                oldPlot.Dispose();
            }

            // Pre-allocate plot objects
            for (int i = -1; i < spikeFrequencies.NumClusters(channel); i++)
            {
                // Plot i + 1 belongs to cluster index i, so NumClusters of 2 yields three plots,
                // for -1, 0 and 1.
                ScatterPlot curPlot = new ScatterPlot();
                curPlot.XAxis = xAxis3;
                curPlot.YAxis = yAxis3;
                curPlot.ToolTipsEnabled = true;
                Plot3ScatterGraph.Plots.Add(curPlot);
            }

            // Find a tasteful y-scale
            double yLim = 1.0;
            // yLim starts at 1 and rises to the ceiling of any larger maximum. For example, a peak
            // of 7.3 Hz gives 8 and an axis of 0 to 9. A NaN maximum fails the comparison and
            // changes nothing.
            for (int i = -1; i < spikeFrequencies.NumClusters(channel); i++)
            {
                double m = MaxValue(spikeFrequencies.Data.GetFreqs(channel, i));
                if (yLim < m)
                    yLim = Math.Ceiling(m);
            }

            Plot3ScatterGraph.YAxes[0].Mode = AxisMode.Fixed;
            if (0 < yLim + 1)
                Plot3ScatterGraph.YAxes[0].Range = new Range(0, yLim + 1);

            // Plot the data
            double tLim = 0;
            for (int i = -1; i < spikeFrequencies.NumClusters(channel); i++)
            {
                double[] tFreqs = spikeFrequencies.Data.GetFreqsTime(channel, i);
                // Times arrive in ms and are divided in place. tLim tracks the latest time in
                // seconds for the X range.
                for (int j = 0; j < tFreqs.Length; j++)
                {
                    tFreqs[j] /= 1000.0; // Convert to seconds
                    if (tFreqs[j] > tLim)
                        tLim = tFreqs[j];
                }

                // Same palette rule as the spike plots: index -1 takes color 0.
                Color lColor = Display.LineColors[(i + 1) % Display.LineColors.Length];
                Plot3ScatterGraph.Plots[i + 1].LineColor = lColor;
                Plot3ScatterGraph.Plots[i + 1].PointColor = lColor;
                Plot3ScatterGraph.Plots[i + 1].PointStyle = PointStyle.SolidCircle;
                Plot3ScatterGraph.Plots[i + 1].PointSize = new Size(5, 5);

                Plot3ScatterGraph.Plots[i + 1].PlotXY(tFreqs, spikeFrequencies.Data.GetFreqs(channel, i));
            }

            // With no positive time, the X range is left as it was.
            if (0 < tLim)
            {
                Plot3ScatterGraph.XAxes[0].Mode = AxisMode.Fixed;
                Plot3ScatterGraph.XAxes[0].Range = new Range(0, tLim);
            }
        }

        // Assumes Plot2ScatterGraph has been updated
        private void UpdatePhaseCursors()
        {
            // Replaces all cursors and annotations on the frequency graph with one vertical line
            // and one caption per phase marker, each cloned from the two templates below. Any
            // exception is logged, so the display update still completes.
            try
            {
                // Line cursor
                // Some of these properties are probably implied, but don't see
                // a harm in being verbose.
                XYCursor lineCursor = new XYCursor();
                lineCursor.HorizontalCrosshairMode = CursorCrosshairMode.None;
                lineCursor.LabelVisible = false;
                lineCursor.LineStyle = LineStyle.Solid;
                lineCursor.LineWidth = 3;
                lineCursor.Color = Color.Goldenrod;
                lineCursor.SnapMode = CursorSnapMode.NearestPoint;
                lineCursor.XPosition = 0;

                // Text Annotation
                XYPointAnnotation annot = new XYPointAnnotation();
                annot.CaptionForeColor = Color.Goldenrod;
                annot.ArrowVisible = false;
                annot.CaptionVisible = true;
                annot.CaptionZOrder = AnnotationZOrder.BelowPlot;
                annot.CaptionAlignment = new AnnotationCaptionAlignment(BoundsAlignment.None, 0, 0);
                annot.ShapeVisible = false;
                annot.XPosition = 0;

                // Remove all existing markers/annotations
                ScatterGraph graph = Plot3ScatterGraph;

                // The frequency graph gets no cursors from the designer, and this method adds one
                // annotation per cursor. Removing both in pairs from index 0 therefore clears them
                // together.
                int nCursors = graph.Cursors.Count;
                for (int i = 0; i < nCursors; ++i)
                {
                    XYCursor c = graph.Cursors[0];
                    graph.Cursors.Remove(c);
                    c.Dispose();
                    c = null;

                    XYAnnotation an = graph.Annotations[0];
                    graph.Annotations.Remove(an);
                    an.Dispose();
                    an = null;
                }

                // Each marker's time in seconds positions both its line and its caption. The
                // caption sits at the top of the current Y range, and its leading spaces keep it
                // off the line.
                lock (logic.ssLock)
                for (int i = 0; i < logic.settings.PhaseMarkersList.List.Count; ++i)
                {
                    // Update cursor
                    lineCursor.XPosition = logic.settings.PhaseMarkersList.List[i].TimeStamp_secs;
                    graph.Cursors.Add((XYCursor)lineCursor.Clone());

                    // Update annotation
                    annot.XAxis = graph.XAxes[0];
                    annot.YAxis = graph.YAxes[0];
                    annot.SetPosition(logic.settings.PhaseMarkersList.List[i].TimeStamp_secs, graph.YAxes[0].Range.Maximum);
                    annot.Caption = "  " + logic.settings.PhaseMarkersList.List[i].PhaseName;
                    graph.Annotations.Add((XYAnnotation)annot.Clone());
                } // i

                // So that the graph redisplays with the last marker in view.
                lock (logic.ssLock)
                {
                    // After a new marker is added, the X range is widened once by 20% of its
                    // maximum, so 0 to 50 s becomes 0 to 60 s. The flag is then cleared so later
                    // updates don't widen it again.
                    if (graph.Cursors.Count > 0 && logic.settings.NewMarker)
                    {
                        graph.XAxes[0].Range = new Range(graph.XAxes[0].Range.Minimum,
                            graph.XAxes[0].Range.Maximum + graph.XAxes[0].Range.Maximum * 0.2);
                        logic.settings.NewMarker = false;
                    }
                }

                // The templates were only used for cloning, so they are disposed here.
                lineCursor.Dispose();
                lineCursor = null;
                annot.Dispose();
                annot = null;
            }
            catch (Exception ex)
            {
                PDebug.Tag("Problem updating phase cursors. " + ex.Message);
            }
        }

        /// <summary>
        /// Turns a drag of a phase-marker cursor into a marker move in the logic.
        /// </summary>
        private void Plot3ScatterGraph_CursorChanged(object sender, EventArgs e)
        {
            // There will be an event issued for EVERY INTERACTIVE CHANGE!
            ScatterGraph sg = sender as ScatterGraph;

            lock (logic.ssLock)
            {
                // Cursor i pairs with marker i only when both lists have the same length; other
                // events are ignored.
                if (logic.settings.PhaseMarkersList.List.Count != sg.Cursors.Count)
                    return;
            }

            // Determine which marker has moved
            lock (logic.ssLock)
            {
                // The first cursor whose X differs from its marker's stored time is taken as the
                // moved one, and only that one is handled per event. MoveMarker runs while ssLock
                // is held, which works because the lock is reentrant on the same thread.
                for (int i = 0; i < sg.Cursors.Count; ++i)
                {
                    if (logic.settings.PhaseMarkersList.List[i].TimeStamp_secs != sg.Cursors[i].XPosition)
                    {
                        MoveMarker(logic.settings.PhaseMarkersList.List[i].TimeStamp_secs, sg.Cursors[i].XPosition);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the marker's list index by its previous time, then hands the move to
        /// logic.MovePhaseMarker with the current channel.
        /// </summary>
        private void MoveMarker(double prevTime_secs, double newTime_secs)
        {
            int index = 0;
            lock (logic.ssLock)
            {
                foreach (ZenbeLor.Mobius.Logic.PhaseMarkers.PhaseMarker m in logic.settings.PhaseMarkersList.List)
                {
                    // Uses exact double equality. If several markers share the time, the index of
                    // the last one is kept.
                    if (m.TimeStamp_secs == prevTime_secs)
                        index = logic.settings.PhaseMarkersList.List.IndexOf(m);
                }
            }

            int channel;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                logic.MovePhaseMarker(prevTime_secs, newTime_secs, channel, index);
            }
        }

        #endregion

        #region Operations
        /// <summary>
        /// Returns the largest element, so {3, 9, 2} gives 9. Null or empty input gives NaN, which
        /// the comparison in PlotFrequencies ignores.
        /// </summary>
        private double MaxValue(double[] values)
        {
            if (values == null || values.Length == 0)
                return double.NaN;
            double max = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > max)
                    max = values[i];
            }
            return max;
        }

        /// <summary>
        /// Leaving the box, picking an item and pressing Return all lead to ProcessNewChannel. It
        /// does nothing when the channel is unchanged, so overlapping events cost no extra redraw.
        /// </summary>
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
            // Return commits typed text without the box losing focus.
            if (e.KeyCode == Keys.Return)
            {
                ProcessNewChannel();
            }
        }

        /// <summary>
        /// Stores the 1-based text in the channel box as a 0-based settings.Channel, then redraws
        /// and notifies listeners.
        /// </summary>
        private void ProcessNewChannel()
        {
            int newC;
            bool parsed = int.TryParse(ChannelSelectionComboBox.Text, out newC);

            int currC;
            lock(logic.ssLock)
                currC = logic.settings.Channel;
            // Text that doesn't parse, or a number outside 1 to 64 such as "70", restores the
            // current channel's text and changes nothing. Active channels aren't checked here;
            // UpdateDisplay_OnGuiThread falls back to the first offered channel if the new one
            // isn't listed.
            if (!parsed || newC < minChannel || newC > maxChannel)
            {
                lock (logic.ssLock)
                    ChannelSelectionComboBox.Text = (currC + 1).ToString();
                return;
            }

            // Only a real change redraws and raises FireSettingsChanged.
            if (currC != newC - 1)
            {
                lock (logic.ssLock)
                    logic.settings.Channel = newC - 1;
                UpdateDisplay();
                FireSettingsChanged();
            }
        }

        protected override void FlushModifications_OnGuiThread()
        {
            // Commits a channel that was typed but not yet confirmed.
            ProcessNewChannel();
        }


        private void traceDurationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double newTraceDuration;
            // Index 0, "< 0.5", stores -1 for the whole trace. Other items are seconds stored as
            // whole ms, so "0.5" becomes 500. Text that doesn't parse leaves the setting as it
            // was.
            if (traceDurationComboBox.SelectedIndex == 0)
            {
                lock (logic.ssLock)
                    logic.settings.TraceDuration_ms = -1;
            }
            else
            {
                bool parsed = double.TryParse(traceDurationComboBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out newTraceDuration);
                if (!parsed)
                    return;

                lock (logic.ssLock)
                    logic.settings.TraceDuration_ms = (int)(newTraceDuration * 1000.0);
            }

            UpdateDisplay();
            FireSettingsChanged();
        }
        #endregion

        #region Menu items
        /// <summary>
        /// Copies the graph image to the clipboard; failures are only logged.
        /// </summary>
        private void SpikeFreqCaptureImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Plot3ScatterGraph.ToClipboard();
            }
            catch (Exception ex1)
            {
                PDebug.Tag(this, ex1.Message);
            }
        }


        /// <summary>
        /// Same clipboard copy for the spike graph.
        /// </summary>
        private void SpikesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Plot2ScatterGraph.ToClipboard();
            }
            catch (Exception ex1)
            {
                PDebug.Tag(this, ex1.Message);
            }
        }

        /// <summary>
        /// Same clipboard copy for the raw trace graph.
        /// </summary>
        private void RawDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Plot1ScatterGraph.ToClipboard();
            }
            catch (Exception ex1)
            {
                PDebug.Tag(this, ex1.Message);
            }
        }
        #endregion

        /// <summary>
        /// Saves a user zoom or range edit of the raw graph's Y axis so SetSettings_OnGuiThread
        /// restores it.
        /// </summary>
        private void Plot1ScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            Range r = Plot1ScatterGraph.YAxes[0].Range;
            
            lock (logic.ssLock)
            {
                logic.settings.YAxisMinimum_mv = r.Minimum;
                logic.settings.YAxisMaximum_mv = r.Maximum;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Saves the spike graph's Y range the same way, in the separate spike fields.
        /// </summary>
        private void Plot2ScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            Range r = Plot2ScatterGraph.YAxes[0].Range;

            lock (logic.ssLock)
            {
                logic.settings.YAxisMinimumSpikes_mv = r.Minimum;
                logic.settings.YAxisMaximumSpikes_mv = r.Maximum;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Shared by all three graphs. Wheel up (positive Delta) moves to the nearest lower active
        /// channel and wheel down to the nearest higher one; at either end the channel stays put.
        /// For example, with active channels 0 and 2 and channel 2 selected, wheel up selects 0 and
        /// the box shows "1".
        /// </summary>
        private void Plot1ScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            int scrolldir = e.Delta;

            bool[] ac;
            int c;
            lock (logic.ssLock)
            {
                ac = logic.settings.ActiveChannels_cpy;
                c = logic.settings.Channel;
            }

            int backStop = c;
            int forwardStop = c;
            for (int i = c - 1; i >= 0; i--)
            {
                if (ac[i])
                {
                    backStop = i;
                    break;
                }
            }
            for (int i = c + 1; i < ac.Length; i++)
            {
                if (ac[i])
                {
                    forwardStop = i;
                    break;
                }
            }

            c = scrolldir > 0 ? backStop : forwardStop;

            // Goes through ProcessNewChannel so the change is stored, redrawn and announced like a
            // typed one.
            ChannelSelectionComboBox.Text = (c + 1).ToString();
            ProcessNewChannel();
        }
        #region autoscaling
        /// <summary>
        /// Autoscales from plot 0 only, the raw trace, ignoring the overlays. Plot 0 always exists
        /// because PlotRawData never removes it.
        /// </summary>
        private void Plot1ScatterGraph_DoubleClick(object sender, EventArgs e)
        {
            double[] x = ((XYPlot)Plot1ScatterGraph.Plots[0]).GetXData();
            double[] y = ((XYPlot)Plot1ScatterGraph.Plots[0]).GetYData();
            if (x == null || y == null || x.Length == 0)
                return;

            double xNew_min = x[0];
            double xNew_max = x[0];
            double yNew_min = y[0];
            double yNew_max = y[0];
            // x and y must have the same length, as the loop bounds both by y.Length.
            for (int i = 1, n = y.Length; i < n; i++)
            {
                if (x[i] < xNew_min)
                    xNew_min = x[i];
                else if (x[i] > xNew_max)
                    xNew_max = x[i];
                if (y[i] < yNew_min)
                    yNew_min = y[i];
                else if (y[i] > yNew_max)
                    yNew_max = y[i];
            }

            double xVal_min = xNew_min;
            double xVal_max = xNew_max;

            // Y becomes symmetric about 0 with a 5% margin, so samples from -0.8 to 0.5 mV give
            // -0.84 to 0.84. With anchor 0, the formula reduces to 1.05 times each limit.
            yNew_max = Math.Max(Math.Abs(yNew_min), Math.Abs(yNew_max));
            yNew_min = -yNew_max;
            double anchor = 0;
            double yVal_min = anchor + 1.05 * (yNew_min - anchor);
            double yVal_max = anchor + 1.05 * (yNew_max - anchor);

            NationalIntrumentsAids.SafeSetXRange(Plot1ScatterGraph, xVal_min, xVal_max);
            NationalIntrumentsAids.SafeSetYRange(Plot1ScatterGraph, yVal_min, yVal_max);
        }

        /// <summary>
        /// Same scaling for the spike graph, taken from its plot 0. That plot is the first spike
        /// or, when there are no spikes, the first centroid.
        /// </summary>
        private void Plot2ScatterGraph_DoubleClick(object sender, EventArgs e)
        {
            if (Plot2ScatterGraph.Plots.Count == 0)
                return;
            double[] x = ((XYPlot)Plot2ScatterGraph.Plots[0]).GetXData();
            double[] y = ((XYPlot)Plot2ScatterGraph.Plots[0]).GetYData();
            if (x == null || y == null || x.Length == 0)
                return;

            double xNew_min = x[0];
            double xNew_max = x[0];
            double yNew_min = y[0];
            double yNew_max = y[0];
            for (int i = 1, n = y.Length; i < n; i++)
            {
                if (x[i] < xNew_min)
                    xNew_min = x[i];
                else if (x[i] > xNew_max)
                    xNew_max = x[i];
                if (y[i] < yNew_min)
                    yNew_min = y[i];
                else if (y[i] > yNew_max)
                    yNew_max = y[i];
            }

            double xVal_min = xNew_min;
            double xVal_max = xNew_max;

            yNew_max = Math.Max(Math.Abs(yNew_min), Math.Abs(yNew_max));
            yNew_min = -yNew_max;
            double anchor = 0;
            double yVal_min = anchor + 1.05 * (yNew_min - anchor);
            double yVal_max = anchor + 1.05 * (yNew_max - anchor);

            NationalIntrumentsAids.SafeSetXRange(Plot2ScatterGraph, xVal_min, xVal_max);
            NationalIntrumentsAids.SafeSetYRange(Plot2ScatterGraph, yVal_min, yVal_max);
        }

        private void AutoScaleButton_Click(object sender, EventArgs e)
        {
            // Passes null for sender and arguments; both handlers ignore them.
            Plot1ScatterGraph_DoubleClick(null, null);
            Plot2ScatterGraph_DoubleClick(null, null);
        }
        #endregion


    }
}
