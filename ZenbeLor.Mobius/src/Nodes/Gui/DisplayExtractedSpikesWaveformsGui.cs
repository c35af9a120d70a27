/*
 * Shows one recording channel at a time in a node's canvas panel. Extracted spike waveforms and
 * cluster centroids are drawn on the "Spike Waveforms" graph, and an "Acquired Data" graph sits
 * beside it whose axis ranges and autoscale are handled here. SetSettings_OnGuiThread copies
 * logic.settings into the controls under ssLock. User edits to the channel, trace duration, Y
 * ranges and cursor write back under ssLock and then call FireSettingsChanged or
 * FireCursorChanged. UpdateDisplay_OnGuiThread reads the channel, then under dataLock syncs the
 * channel list with the active-channel flags and calls PlotSpikes before PlotCentroids, so
 * centroid plots follow the spike plots. Channels are zero-based in settings and one-based in the
 * combo box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using System.Drawing;
using System.Globalization;
using NationalInstruments.UI;
using static ZenbeLor.Mobius.Logic.Magic;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    /// <summary>
    /// This is a Node-Specific GUI (based on the BaseNodeGui class). 
    /// It sets up one particular node's appearance on the canvas.
    /// </summary>
    public class DisplayExtractedSpikesWaveformsGui : BaseNodeGui
    {
        #region Member Variables.
        const int numChannels = 64;
        /// <summary>
        /// Offset between the zero-based channel index kept in settings and the one-based number
        /// shown to the user, e.g. settings channel 4 is displayed as "5".
        /// </summary>
        const int minChannel = 0 + 1;
        const int maxChannel = numChannels;

        double[] spikesMinYValue = new double[numChannels];
        double[] spikesMaxYValue = new double[numChannels];
        double[] rawAbsMaxYValue = new double[numChannels];

        /// <summary>
        /// Widening factor used by the double-click autoscale: a symmetric range of ±2 mV becomes
        /// ±2.1 mV.
        /// </summary>
        const double alpha = 0.05;
        const double rawMarginFactor = 0.35;
        const double spikesMarginFactor = 1.1;

        /// <summary>
        /// Node logic that owns settings, ssLock, dataLock and the spike data; every read and write
        /// of settings here goes through ssLock.
        /// </summary>
        readonly DisplayExtractedSpikesWaveformsNode logic = null;
        /// <summary>
        /// Half-open channel range [firstChannel, lastChannel) this chart offers; the defaults
        /// cover all 64 channels.
        /// </summary>
        private int firstChannel = 0;
        private int lastChannel = numChannels;
        private int chartNumber = 0;
        #endregion
        //-----------------------------------------------------------------------------------------
        #region Construction/destruction.

        // Needed by the designer...
        public DisplayExtractedSpikesWaveformsGui()
        {
        }
        //-----------------------------------------------------------------------------------------
        public DisplayExtractedSpikesWaveformsGui(BaseNodeLogic nodeLogic) : base(nodeLogic)
        {
            // A logic object of any other type makes this cast throw, so the GUI must be paired
            // with its own node type.
            logic = (DisplayExtractedSpikesWaveformsNode)nodeLogic;

            InitializeComponent();

            SetSettings();      // sets the GUI to match the logic settings

            Plot1ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            Plot2ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            // Cell (0,0) holds AcquiredDataPanel, which is stretched across the first two table
            // columns.
            tableLayoutPanel1.SetColumnSpan(tableLayoutPanel1.GetControlFromPosition(0, 0), 2);
            SetGraphInteractionModes();
            // The single-chart form hides the spike-graph cursor; the ranged constructor shows it.
            Plot2ScatterGraph.Cursors[0].Visible = false;
        }
        //-----------------------------------------------------------------------------------------
        public DisplayExtractedSpikesWaveformsGui(BaseNodeLogic nodeLogic, int firstChannel, int lastChannel, int chartNumber)
            : base(nodeLogic)
        {
            // Ranged form used when channels are split across several charts; chartNumber only
            // identifies the chart to callers through ChartNumber.
            logic = (DisplayExtractedSpikesWaveformsNode)nodeLogic;
            this.firstChannel = firstChannel;
            this.lastChannel = lastChannel;
            this.chartNumber = chartNumber;
            InitializeComponent();

            Plot1ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            Plot2ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            tableLayoutPanel1.SetColumnSpan(tableLayoutPanel1.GetControlFromPosition(0, 0), 2);
            SetGraphInteractionModes();
            // The designer list is replaced by one-based numbers for this range. They are added as
            // ints so the Items.Contains checks in UpdateChannelSelector, which pass ints, can
            // match them.
            ChannelSelectionComboBox.Items.Clear();
            for (int i = firstChannel; i < lastChannel; ++i)
                ChannelSelectionComboBox.Items.Add(i+1);
            Plot2ScatterGraph.Cursors[0].Visible = true;
            // Runs after the combo box is filled so the selected channel text can be taken from
            // this chart's range.
            SetSettings();      // sets the GUI to match the logic settings
        }
        //-----------------------------------------------------------------------------------------
        private void SetGraphInteractionModes()
        {
            this.Plot1ScatterGraph.InteractionMode =
                GraphInteractionModes.ZoomX |
                GraphInteractionModes.ZoomY |
                GraphInteractionModes.ZoomAroundPoint |
                GraphInteractionModes.PanX |
                GraphInteractionModes.PanY |
                GraphInteractionModes.DragCursor |
                GraphInteractionModes.EditRange;

            this.Plot2ScatterGraph.InteractionMode =
                GraphInteractionModes.ZoomX |
                GraphInteractionModes.ZoomY |
                GraphInteractionModes.ZoomAroundPoint |
                GraphInteractionModes.PanX |
                GraphInteractionModes.PanY |
                GraphInteractionModes.DragCursor |
                GraphInteractionModes.EditRange;
        }
        //-----------------------------------------------------------------------------------------
        #endregion
        //-----------------------------------------------------------------------------------------
        #region Set/Update
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                // When the stored channel lies outside this chart's range, the first channel of
                // the range is shown instead, e.g. range 32..63 with stored channel 5 shows "33".
                // Settings are left unchanged.
                if (logic.settings.Channel >= firstChannel && logic.settings.Channel < lastChannel)
                    ChannelSelectionComboBox.Text = (logic.settings.Channel + minChannel).ToString();
                else
                    ChannelSelectionComboBox.Text = (firstChannel + minChannel).ToString();

                // -1 means "show all" and maps to the first list entry. Other values are converted
                // from ms to seconds with the invariant culture, e.g. 1500 → "1.5", to match the
                // list text. A selection change raises traceDurationComboBox_SelectedIndexChanged,
                // which re-enters ssLock on this thread; Monitor locks are reentrant, so it does
                // not block.
                if (logic.settings.TraceDuration_ms == -1)
                    traceDurationComboBox.SelectedIndex = 0;
                else
                    this.traceDurationComboBox.Text = (logic.settings.TraceDuration_ms / 1000.0).ToString(CultureInfo.InvariantCulture);

                // Fixed mode keeps the stored ranges from being replaced by automatic scaling when
                // new data is plotted.
                this.Plot1ScatterGraph.YAxes[0].Mode = AxisMode.Fixed;
                this.Plot1ScatterGraph.YAxes[0].Range =
                    new Range(logic.settings.YAxisMinimum_mv, logic.settings.YAxisMaximum_mv);

                this.Plot2ScatterGraph.YAxes[0].Mode = AxisMode.Fixed;
                this.Plot2ScatterGraph.YAxes[0].Range =
                    new Range(logic.settings.YAxisMinimumSpikes_mv, logic.settings.YAxisMaximumSpikes_mv);
                // Plot2ScatterGraph_CursorChanged compares the cursor with this stored value and
                // returns early when they match, so restoring it does not re-raise
                // CursorChangedPosition.
                this.Plot2ScatterGraph.Cursors[0].XPosition = logic.settings.CursorPosition_ms;

            }   // lock (logic.ssLock)

        }

        public int ChartNumber { get { return chartNumber; } }

        public double CursorPosition_ms
        {
            get
            {
                lock (logic.ssLock)
                {
                    return logic.settings.CursorPosition_ms;
                }
            }
        }

        /// <summary>
        /// Moves only the graph cursor. The stored position is updated by
        /// Plot2ScatterGraph_CursorChanged if the graph raises CursorChanged. Negative positions
        /// are rejected and logged.
        /// </summary>
        public void SetCursor(double val)
        {
            if (null != Plot2ScatterGraph && Plot2ScatterGraph.Cursors[0] != null && val >= 0)
            {
                Plot2ScatterGraph.Cursors[0].XPosition = val;
            }
            else
            {
                PDebug.Tag(this, "Cursor failed to set.");
            }
        }

        /// <summary>
        /// The channel is read under ssLock and that lock is released before dataLock is taken. The
        /// inner lock(logic.dataLock) blocks re-acquire a lock this thread already holds.
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            int channel;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
            }   // lock (logic.ssLock)

            // Cascading lock is used here, so that the datalock
            // remains active during access to the synced data.
            lock (logic.dataLock)
            {
                // May replace the channel with the first active one if the stored channel is no
                // longer in the list.
                channel = UpdateChannelSelector(channel);

                int numSpikes;
                lock (logic.dataLock)
                {
                    // numSpikes tells PlotCentroids where the centroid plots start, so it must be
                    // computed first.
                    PlotSpikes(logic.SpikeDataFifo, logic.ClusterMeans, channel, logic.settings.SamplingFreq_Hz, out numSpikes);
                }

                lock (logic.dataLock)
                {
                    PlotCentroids(logic.ClusterMeans, channel, logic.settings.SamplingFreq_Hz, numSpikes);
                }
            }   // lock (logic.dataLock)
        }   // UpdateDisplay_OnGuiThread()

        private void PlotSpikes(SpikeDataFifo spikeDataFifo, TypeClusterMeans clusterMeans,
            int channel, double samplingFreq_Hz, out int numSpikes)
        {
            // With no buffered blocks the existing plots are left as they are, and centroids are
            // placed from index 0.
            if (null == spikeDataFifo || spikeDataFifo.Length == 0)
            {
                numSpikes = 0;
                return;
            }

            bool isClusteringAvailable = (null != clusterMeans);

            if (double.IsNaN(samplingFreq_Hz))
            {
                PDebug.Tag(this, "Sampling freq is NaN");
                numSpikes = 0;
                return;
            }   // if (double.IsNaN(samplingFreq_Hz))

            // Spikes of the chosen channel from every buffered block are merged into one list, in
            // block order.
            ArrayList totalSpikesToDisplay = new ArrayList();
            // Merge spikes from all the blocks
            for (int b = 0; b < spikeDataFifo.Length; ++b)
            {
                TypeSpikeData tsp = spikeDataFifo.GetElementAt(b);
                if (null != tsp)
                {
                    // Each block keeps one ArrayList of Spike objects per channel, indexed by the
                    // zero-based channel.
                    ArrayList spikesToDisplay = tsp.SpikesInAllChannels[channel];
                    for (int sp = 0; sp < spikesToDisplay.Count; ++sp)
                    {
                        totalSpikesToDisplay.Add((Spike)spikesToDisplay[sp]);
                    }
                } // if null != tsp)
            }   // for (int b = 0; b < spikeDataFifo.Length; ++ b)
            numSpikes = totalSpikesToDisplay.Count;


            // The graph ends up with exactly one plot per spike. Surplus plots, including centroid
            // plots from the previous update, are removed from the end and disposed; e.g. 10 plots
            // and 7 spikes removes 3.
            int numExistingSpikePlots = Plot2ScatterGraph.Plots.Count;
            if ( numExistingSpikePlots > numSpikes)
            {
                for (int i = 0; i < numExistingSpikePlots - numSpikes; ++i)
                {
                    ScatterPlot lastPlot = Plot2ScatterGraph.Plots[Plot2ScatterGraph.Plots.Count - 1];
                    Plot2ScatterGraph.Plots.Remove(lastPlot);
                    lastPlot.Dispose();
                }
            }
            else if (numExistingSpikePlots < numSpikes)
            {
                for (int i = 0; i < numSpikes - numExistingSpikePlots; ++i)
                {
                    ScatterPlot newPlot = new ScatterPlot();
                    newPlot.XAxis = xAxis2;
                    newPlot.YAxis = yAxis2;
                    newPlot.ToolTipsEnabled = true;
                    Plot2ScatterGraph.Plots.Add(newPlot);
                }
            }

            // With no spikes every plot has just been removed, including the designer's
            // scatterPlot2, and nothing is drawn.
            if (0 == numSpikes)
                return;



            // The time axis is built from the first spike's sample count. incTime_ms is the sample
            // period, e.g. 30000 Hz gives 0.0333 ms, so 48 samples span 0 to about 1.567 ms.
            int numSpikeEntries = ((Spike)totalSpikesToDisplay[0]).Trace.XValues.Length;
            double[] traceTimePoints = new double[numSpikeEntries];
            double incTime_ms = 1000.0 / samplingFreq_Hz;

            for (int i = 0; i < numSpikeEntries; ++i)
            {
                traceTimePoints[i] = (i * incTime_ms);
            }

            this.Plot2ScatterGraph.XAxes[0].Mode = AxisMode.Fixed;
            // The X range is set only when the last time point is positive, which needs at least
            // two samples and a positive sampling rate.
            if (0 < traceTimePoints[numSpikeEntries - 1])
            {
                this.Plot2ScatterGraph.XAxes[0].Range =
                    new Range(0, traceTimePoints[numSpikeEntries - 1]);
            }

            for (int spikeIdx = 0; spikeIdx < numSpikes; ++spikeIdx)
            {
                Spike spike = (Spike)totalSpikesToDisplay[spikeIdx];
                // Unassigned spikes keep their plot but with its data cleared, so plot index
                // spikeIdx stays aligned with the merged spike list.
                if (spike.Cluster == Magic.Clusters.Unassigned)
                {
                        Plot2ScatterGraph.Plots[spikeIdx].ClearData();
                        continue;
                }
                
                if (!isClusteringAvailable)
                {
                    Plot2ScatterGraph.Plots[spikeIdx].LineColor = System.Drawing.Color.Lime;
                    Plot2ScatterGraph.Plots[spikeIdx].LineStyle = NationalInstruments.UI.LineStyle.Solid;
                }
                else
                {
                    // Color is picked by (cluster + 1) modulo the palette length, e.g. cluster 0
                    // uses LineColors[1]. Spikes are dotted so the solid centroids stand out.
                    Plot2ScatterGraph.Plots[spikeIdx].LineColor = Display.LineColors[(spike.Cluster + 1) % Display.LineColors.Length];
                    Plot2ScatterGraph.Plots[spikeIdx].LineStyle = NationalInstruments.UI.LineStyle.Dot;
                }

                double[] yData = spike.Trace.YValues;
                double[] croppedTraceTimePoints;
                double[] croppedYData;
                // Only the cropped time and value pair returned by MathAids.CropNans is plotted,
                // and only when both arrays are non-null.
                MathAids.CropNans(traceTimePoints, yData, out croppedTraceTimePoints, out croppedYData);
                if (null != croppedTraceTimePoints 
                    && null != croppedYData)
                {
                    Plot2ScatterGraph.Plots[spikeIdx].PlotXY(croppedTraceTimePoints, croppedYData);
                }
            }   // for (int spikeIdx = 0; spikeIdx < numSpikes; ++spikeIdx)

            // The cursor is attached to the first spike plot; with the designer's NearestPoint
            // snap mode it snaps to that plot's points.
            VerticalCursor.Plot = Plot2ScatterGraph.Plots[0];
        }   // PlotSpikes()

        private void PlotCentroids(TypeClusterMeans clusterMeans,
            int channel, double samplingFreq_Hz, int numSpikes)
        {
            // Both this check and the later null check on the argument see the same object at the
            // call site in UpdateDisplay_OnGuiThread.
            if (logic.ClusterMeans == null)
                return;

            if (double.IsNaN(samplingFreq_Hz))
            {
                PDebug.Tag(this, "Sampling freq is NaN");
                return;
            }   // if (double.IsNaN(samplingFreq_Hz))

            if (null == clusterMeans)
                return;


            // With no clusters for this channel no centroid plots are added.
            int numClusters = clusterMeans.NumClusters(channel);
            if (numClusters < 1)
                return;
            
            
            
            // We need a number of plots equal to the sum of clusters and number of not
            // labeled spikes.
            for (int i = Plot2ScatterGraph.Plots.Count; i < numSpikes + numClusters; ++i)
            {
                // Plots are appended until the graph holds numSpikes + numClusters plots, e.g. 7
                // spikes and 3 clusters put the centroids at indices 7, 8 and 9.
                ScatterPlot newPlot = new ScatterPlot();
                newPlot.XAxis = xAxis2;
                newPlot.YAxis = yAxis2;
                newPlot.ToolTipsEnabled = true;
                Plot2ScatterGraph.Plots.Add(newPlot);
            }

            // The first centroid's length sets the centroid time axis; if it is null nothing is
            // drawn.
            double[] centroid = clusterMeans.GetCentroid(channel, 0);
            if (centroid == null)
                return;

            int numSpikeEntries = centroid.Length;
            double[] traceTimePoints = new double[numSpikeEntries];
            double incTime_ms = 1000.0 / samplingFreq_Hz;

            for (int i = 0; i < numSpikeEntries; ++i)
            {
                traceTimePoints[i] = (i * incTime_ms);
            }

            for (int clIdx = 0; clIdx < numClusters; ++clIdx)
            {
                double[] yData = clusterMeans.GetCentroid(channel, clIdx);

                int graphPlotIdx = numSpikes + clIdx;
                // Guards the index in case the graph holds fewer plots than the loop expects.
                if (graphPlotIdx < Plot2ScatterGraph.Plots.Count)
                {
                    // Adjustable colors
                    int cluser = clusterMeans.ClusterMapping[channel][clIdx];
                    // A centroid mapped to Unassigned gets its plot cleared rather than removed,
                    // keeping later indices in place.
                    if (cluser == Magic.Clusters.Unassigned)
                    {
                        Plot2ScatterGraph.Plots[graphPlotIdx].ClearData();
                        continue;
                    }
                    System.Drawing.Color lineColor;
                    // Unclustered centroids are colored by their own index. Others are colored by
                    // the mapped cluster id with the same (id + 1) modulo palette rule used for
                    // spikes, so matching ids share a color.
                    if (cluser == Magic.Clusters.Unclustered)
                    {
                        int lineColorIdx = (clIdx + 1) % Display.LineColors.Length;
                        lineColor = Display.LineColors[lineColorIdx];
                    }   // if (cluser == Magic.Clusters.Unclustered)
                    else
                    {
                        lineColor = Display.LineColors[(cluser + 1) % Display.LineColors.Length];
                    }

                    Plot2ScatterGraph.Plots[graphPlotIdx].LineColor = lineColor;
                    Plot2ScatterGraph.Plots[graphPlotIdx].LineStyle = NationalInstruments.UI.LineStyle.Solid;


                    double[] croppedTraceTimePoints;
                    double[] croppedYData;
                    MathAids.CropNans(traceTimePoints, yData, out croppedTraceTimePoints, out croppedYData);
                    if (null != croppedTraceTimePoints
                        && null != croppedYData)
                    {
                        Plot2ScatterGraph.Plots[graphPlotIdx].PlotXY(croppedTraceTimePoints, croppedYData);
                    }
                }   // if (plotIdx < graph.Plots.Count)
            }   // for (int clIdx = 0; clIdx < numClusters; ++ clIdx)
        }   // PlotCentroids

        /// <summary>
        /// Returns NaN for null or empty input. A NaN first element stays the result, because
        /// comparisons against NaN are false; NaNs further along are skipped for the same reason.
        /// </summary>
        private double MaxValue(double[] values)
        {
            if (null == values || 0 == values.Length)
                return double.NaN;
            double max = values[0];
            for (int i = 1; i < values.Length; ++i)
            {
                if (values[i] > max)
                    max = values[i];
            }
            return max;
        }
        #endregion
        //-----------------------------------------------------------------------------------------
        #region Event Handlers

        private void ChannelSelectionComboBox_Leave(object sender, EventArgs e)
        {
            // Leaving the box, picking an item and pressing Return all commit the channel through
            // ProcessNewChannel.
            ProcessNewChannel();
        }

        private void ChannelSelectionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ProcessNewChannel();
        }

        private void ChannelSelectionComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                ProcessNewChannel();
            }
        }

        /// <summary>
        /// Parses the text as a one-based channel. Anything unparsable or outside 1..64 reverts the
        /// text to the stored channel. A valid new value is stored zero-based, e.g. "5" → 4, and
        /// then the view is redrawn and listeners are notified.
        /// </summary>
        private void ProcessNewChannel()
        {
            int inputChannel;
            bool successConverted = int.TryParse(ChannelSelectionComboBox.Text, out inputChannel);

            int ovChannel;
            lock (logic.ssLock)
            {
                ovChannel = logic.settings.Channel;
            }   // lock (logic.ssLock)

            if (!successConverted || inputChannel < minChannel || inputChannel > maxChannel)
            {
                lock (logic.ssLock)
                {
                    ChannelSelectionComboBox.Text = (ovChannel + minChannel).ToString();
                }
                return;
            }
            
            // Re-entering the current channel does nothing, which also stops repeat calls from the
            // Leave, KeyDown and SelectedIndexChanged events.
            if (ovChannel != inputChannel - minChannel)
            {
                lock (logic.ssLock)
                {
                    logic.settings.Channel = inputChannel - minChannel;
                }   // lock (ssLock)
                UpdateDisplay();
                FireSettingsChanged();
            }   // if ( != )
        }
        
        /// <summary>
        /// Update the content of the ChannelSelector with the active channels.
        /// If the current channel is not present, select the first one.
        /// </summary>
        /// <returns>the channel to display.</returns>
        private int UpdateChannelSelector(int channel)
        {
            // Without buffered blocks there are no activity flags, so the channel passes through
            // unchanged.
            if (logic.SpikeDataFifo.Length == 0)
                return channel;

            // Active-channel flags come from the first buffered block only.
            bool[] actChannels = logic.SpikeDataFifo.GetElementAt(0).BlockInfo.ActiveChannels_ref;
            lock (ChannelSelectionComboBox)
            {
                bool changed = false;
                // The scan stops at the first mismatch: an inactive channel that is listed, or an
                // active channel that is missing.
                for (int idx = firstChannel; idx < actChannels.Length && idx < lastChannel; ++idx)
                {
                    if (actChannels[idx] == false)
                    {
                        if (ChannelSelectionComboBox.Items.Contains(idx + minChannel))
                        {
                            changed = true;
                            break;
                        }
                    }   // if (actChannels[idx] == false)
                    else
                    {
                        if (!ChannelSelectionComboBox.Items.Contains(idx + minChannel))
                        {
                            changed = true;
                            break;
                        }
                    }   // if (actChannels[idx] == false)
                }

                // Rebuild the content of the ChannelSelector comboBox.
                if (changed)
                {
                    // The list is rebuilt with only the active channels in this chart's range, as
                    // one-based ints.
                    ChannelSelectionComboBox.Items.Clear();
                    for (int channelIdx = firstChannel; channelIdx < actChannels.Length && channelIdx < lastChannel; ++channelIdx)
                    {
                        if (actChannels[channelIdx])
                            ChannelSelectionComboBox.Items.Add(channelIdx + minChannel);
                    }
                }   // if (changed)

                // Set the initial value of the channel (if present) and sync.
                if (ChannelSelectionComboBox.Items.Count > 0 &&
                    !ChannelSelectionComboBox.Items.Contains(channel + minChannel))
                {
                    lock (logic.ssLock)
                    {
                        // Settings are written before SelectedIndex is set. If the selection
                        // change raises ProcessNewChannel, it finds the stored channel equal to
                        // the text and does not redraw again.
                        logic.settings.Channel = int.Parse(ChannelSelectionComboBox.Items[0].ToString()) - minChannel;
                        channel = logic.settings.Channel;
                    }   // lock (ssLock)
                    ChannelSelectionComboBox.SelectedIndex = 0;
                }   // if (ChannelSelectionComboBox.Items.Count > 0 ...)
            }   // lock (ChannelSelectionComboBox)
            return channel;
        }   // UpdateChannelSelector()

        protected override void FlushModifications_OnGuiThread()
        {
            // Commits any channel number typed but not yet confirmed.
            ProcessNewChannel();
        }

        private void traceDurationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The first entry ("< 0.5") is stored as -1.
            if (traceDurationComboBox.SelectedIndex == 0)
            {   // Show all.
                lock (logic.ssLock)
                {
                    logic.settings.TraceDuration_ms = -1;
                }   // lock (logic.ssLock)
            }
            else
            {                    // Do not accept wrong input.
                double durationSec;
                // Text is read with the invariant culture to match the list entries. It is
                // converted to whole milliseconds by truncation, e.g. "2.5" → 2500.
                bool successConverted = double.TryParse(traceDurationComboBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out durationSec);
                if (!successConverted)
                    return;
                lock (logic.ssLock)
                {
                    logic.settings.TraceDuration_ms = (int)(durationSec * 1000);
                }   // lock (logic.ssLock)
                // Logic will be updated accordingly with the common-to-all-displays data.
            }
            UpdateDisplay();
            FireSettingsChanged();
        }
        #endregion

        #region Context menu call back functions

        private void SpikesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Clipboard failures are logged and otherwise ignored.
                Plot2ScatterGraph.ToClipboard();
            }
            catch (Exception ex)
            {
                PDebug.Tag(this, ex.Message);
            }
        }

        private void RawDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Plot1ScatterGraph.ToClipboard();
            }
            catch (Exception ex)
            {
                PDebug.Tag(this, ex.Message);
            }
        }
        #endregion
        #region Events

        /// <summary>
        /// Also wired to the spike graph. Wheel up (positive Delta) moves to the nearest active
        /// channel below the current one, and wheel down to the nearest above; if there is none in
        /// that direction the channel stays. E.g. active {2,5,9}, current 5, wheel up → 2.
        /// </summary>
        private void Plot1ScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            int increment = e.Delta;

            bool[] actChannels;
            int currentChannel;
            lock (logic.ssLock)
            {
                // The flags are read from settings here, not from the buffered blocks used by
                // UpdateChannelSelector.
                actChannels = logic.settings.ActiveChannels_cpy;
                currentChannel = logic.settings.Channel;
            }   // lock (logic.ssLock)

            if (null == actChannels)
            {
                return;
            }

            int prevChannel = currentChannel;
            int nextChannel = currentChannel;

            for (int i = currentChannel - 1; i >= 0; --i)
            {
                if (actChannels[i])
                {
                    prevChannel = i;
                    break;
                }
            }

            for (int i = currentChannel + 1; i < actChannels.Length; ++i)
            {
                if (actChannels[i])
                {
                    nextChannel = i;
                    break;
                }
            }

            currentChannel = (increment > 0 ? prevChannel : nextChannel);
            // The text is set first so ProcessNewChannel validates and commits it the same way as
            // typed input.
            ChannelSelectionComboBox.Text = (currentChannel + minChannel).ToString();
            ProcessNewChannel();
        }
        
        private void Plot1ScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            // The user's zoom, pan or edited range is stored so SetSettings_OnGuiThread can
            // restore it.
            Range newYAxisRange = this.Plot1ScatterGraph.YAxes[0].Range;
            lock (logic.ssLock)
            {
                logic.settings.YAxisMinimum_mv = newYAxisRange.Minimum;
                logic.settings.YAxisMaximum_mv = newYAxisRange.Maximum;
            }   // lock (logic.ssLock)
            FireSettingsChanged();
        }
        
        /// <summary>
        /// Autoscale: X fits the data exactly, while Y is made symmetric about zero from the larger
        /// absolute extreme and widened by alpha. E.g. Y from -3 to 2 gives ±3 × 1.05 = ±3.15.
        /// </summary>
        private void Plot1ScatterGraph_DoubleClick(object sender, EventArgs e)
        {
            double[] xData = Plot1ScatterGraph.Plots[0].GetXData();
            double[] yData = Plot1ScatterGraph.Plots[0].GetYData();
            // The loop reads both arrays up to yData's length.
            if (null == xData || null == yData || 0 == xData.Length)
                return;
            double minX, maxX, minY, maxY;
            minX = maxX = xData[0];
            minY = maxY = yData[0];
            for (int idx = 1, numPoints = yData.Length; idx < numPoints; ++idx)
            {
                if (xData[idx] < minX)
                    minX = xData[idx];
                else if (xData[idx] > maxX)
                    maxX = xData[idx];
                if (yData[idx] < minY)
                    minY = yData[idx];
                else if (yData[idx] > maxY)
                    maxY = yData[idx];
            }

            maxY = Math.Max(System.Math.Abs(minY), System.Math.Abs(maxY));
            minY = -maxY;
            double midY = 0;
            double extMinY = midY + (1 + alpha) * (minY - midY);
            double extMaxY = midY + (1 + alpha) * (maxY - midY);
            NationalIntrumentsAids.SafeSetXRange(this.Plot1ScatterGraph, minX, maxX);
            NationalIntrumentsAids.SafeSetYRange(this.Plot1ScatterGraph, extMinY, extMaxY);
        }
        
        private void Plot2ScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            Range newYAxisRange = this.Plot2ScatterGraph.YAxes[0].Range;
            lock (logic.ssLock)
            {
                logic.settings.YAxisMinimumSpikes_mv = newYAxisRange.Minimum;
                logic.settings.YAxisMaximumSpikes_mv = newYAxisRange.Maximum;
            }   // lock (logic.ssLock)
            FireSettingsChanged();
        }
        
        private void Plot2ScatterGraph_DoubleClick(object sender, EventArgs e)
        {
            // PlotSpikes can remove every plot, so the count is checked before Plots[0] is read.
            // Only that first plot, the first spike, is used to fit the range.
            if (0 == Plot2ScatterGraph.Plots.Count)
                return;
            double[] xData = Plot2ScatterGraph.Plots[0].GetXData();
            double[] yData = Plot2ScatterGraph.Plots[0].GetYData();
            if (null == xData || null == yData || 0 == xData.Length)
                return;
            double minX, maxX, minY, maxY;
            minX = maxX = xData[0];
            minY = maxY = yData[0];
            for (int idx = 1, numPoints = yData.Length; idx < numPoints; ++idx)
            {
                if (xData[idx] < minX)
                    minX = xData[idx];
                else if (xData[idx] > maxX)
                    maxX = xData[idx];
                if (yData[idx] < minY)
                    minY = yData[idx];
                else if (yData[idx] > maxY)
                    maxY = yData[idx];
            }

            maxY = Math.Max(System.Math.Abs(minY), System.Math.Abs(maxY));
            minY = -maxY;
            double midY = 0;
            double extMinY = midY + (1 + alpha) * (minY - midY);
            double extMaxY = midY + (1 + alpha) * (maxY - midY);
            NationalIntrumentsAids.SafeSetXRange(this.Plot2ScatterGraph, minX, maxX);
            NationalIntrumentsAids.SafeSetYRange(this.Plot2ScatterGraph, extMinY, extMaxY);
        }
       
        private void AutoScaleButton_Click(object sender, EventArgs e)
        {
            // Both double-click handlers ignore their arguments, so null is passed.
            Plot1ScatterGraph_DoubleClick(null, null);
            Plot2ScatterGraph_DoubleClick(null, null);
        }

        /// <summary>
        /// Raised when the spike-graph cursor moves, either by user drag or by the center-cursor
        /// menu item.
        /// </summary>
        public event EventHandler CursorChangedPosition;

        protected void FireCursorChanged()
        {
            if (CursorChangedPosition != null)
                CursorChangedPosition(this, EventArgs.Empty);
        }


        private void Plot2ScatterGraph_CursorChanged(object sender, EventArgs e)
        {
            if (null == Plot2ScatterGraph 
                || Plot2ScatterGraph.Cursors.Count == 0)
            {
                return;
            }

            // A match means the cursor was moved to the stored value, so nothing is stored or
            // raised.
            if (logic.settings.CursorPosition_ms == Plot2ScatterGraph.Cursors[0].XPosition)
                return;  // this is triggered by logic.settings.CursorPosition_ms == value
            
            lock (logic.ssLock)
            { 
                logic.settings.CursorPosition_ms = Plot2ScatterGraph.Cursors[0].XPosition;
            }
            FireCursorChanged();
        }


        /// <summary>
        /// Puts the cursor at half the first plot's X maximum. Since PlotSpikes starts that axis at
        /// 0, this is the midpoint, e.g. 0 to 1.6 ms → 0.8 ms.
        /// </summary>
        private void centerCursorToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (null == Plot2ScatterGraph 
                || Plot2ScatterGraph.Plots.Count == 0
                || Plot2ScatterGraph.Cursors.Count == 0)
            {
                return;     // no plots or no cursor
            }
            lock (logic.ssLock)
            {
                Plot2ScatterGraph.Cursors[0].XPosition
                    = 0.5 * Plot2ScatterGraph.Plots[0].XAxis.Range.Maximum;
                // The stored value is written in the same lock, right after the cursor is moved.
                logic.settings.CursorPosition_ms = Plot2ScatterGraph.Cursors[0].XPosition;
            }

            FireCursorChanged();
        }
        #endregion    // Events
        //-----------------------------------------------------------------------------------------
        #region Designer generated code.
        private System.Windows.Forms.ComboBox ChannelSelectionComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox traceDurationComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel ChartsPanel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// Spike waveform graph: one plot per merged spike, followed by one per centroid.
        /// </summary>
        private NationalInstruments.UI.WindowsForms.ScatterGraph Plot2ScatterGraph;
        private NationalInstruments.UI.ScatterPlot scatterPlot2;
        private NationalInstruments.UI.XAxis xAxis2;
        private NationalInstruments.UI.YAxis yAxis2;
        private NationalInstruments.UI.WindowsForms.ScatterGraph Plot1ScatterGraph;
        /// <summary>
        /// Horizontal-only cursors on the acquired-data graph (no vertical crosshair), both
        /// starting at Y = 0.
        /// </summary>
        private NationalInstruments.UI.XYCursor posThreshCursor;
        private NationalInstruments.UI.ScatterPlot scatterPlot1;
        private NationalInstruments.UI.XAxis xAxis1;
        private NationalInstruments.UI.YAxis yAxis1;
        private NationalInstruments.UI.XYCursor negThreshCursor;
        private System.Windows.Forms.Panel AcquiredDataPanel;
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
        /// Red vertical cursor on the spike graph, whose X position is mirrored in
        /// settings.CursorPosition_ms.
        /// </summary>
        private XYCursor VerticalCursor;
        private ToolStripMenuItem centerCursorToolStripMenuItem1;
        private Label label3;

        // Required by the visual component framework...
        [System.Diagnostics.DebuggerStepThrough()]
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
            this.ExtractedSpikesPanel = new System.Windows.Forms.Panel();
            this.Plot2ScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.ExtractedSpikesContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SpikesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.centerCursorToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.VerticalCursor = new NationalInstruments.UI.XYCursor();
            this.scatterPlot2 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis2 = new NationalInstruments.UI.XAxis();
            this.yAxis2 = new NationalInstruments.UI.YAxis();
            this.SpikeFreqContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SpikeFreqCaptureImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ControlsPanel = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.AutoScaleButton = new System.Windows.Forms.Button();
            this.contentPanel.SuspendLayout();
            this.ChartsPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.AcquiredDataPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot1ScatterGraph)).BeginInit();
            this.RawDataContextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.posThreshCursor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.negThreshCursor)).BeginInit();
            this.ExtractedSpikesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot2ScatterGraph)).BeginInit();
            this.ExtractedSpikesContextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.VerticalCursor)).BeginInit();
            this.SpikeFreqContextMenuStrip.SuspendLayout();
            this.ControlsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Anchor = AnchorStyles.None;
            this.contentPanel.Controls.Add(this.ChartsPanel);
            this.contentPanel.Controls.Add(this.ControlsPanel);
            this.contentPanel.Size = new System.Drawing.Size(395, 138);
            // 
            // ChannelSelectionComboBox
            // 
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
            this.ChannelSelectionComboBox.Location = new System.Drawing.Point(54, 2);
            this.ChannelSelectionComboBox.Name = "ChannelSelectionComboBox";
            this.ChannelSelectionComboBox.Size = new System.Drawing.Size(47, 21);
            this.ChannelSelectionComboBox.TabIndex = 12;
            this.ChannelSelectionComboBox.Text = "1";
            this.ChannelSelectionComboBox.SelectedIndexChanged += new System.EventHandler(this.ChannelSelectionComboBox_SelectedIndexChanged);
            this.ChannelSelectionComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ChannelSelectionComboBox_KeyDown);
            this.ChannelSelectionComboBox.Leave += new System.EventHandler(this.ChannelSelectionComboBox_Leave);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "Channel";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(107, 6);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(109, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = "Show spikes from last";
            // 
            // traceDurationComboBox
            // 
            this.traceDurationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.traceDurationComboBox.FormattingEnabled = true;
            this.traceDurationComboBox.Items.AddRange(new object[] {
            "< 0.5",
            "0.5",
            "1",
            "1.5",
            "2",
            "2.5",
            "3",
            "3.5",
            "4",
            "4.5",
            "5",
            "5.5",
            "6"});
            this.traceDurationComboBox.Location = new System.Drawing.Point(225, 2);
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
            this.ChartsPanel.Size = new System.Drawing.Size(395, 112);
            this.ChartsPanel.TabIndex = 16;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 0F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 0F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.AcquiredDataPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.ExtractedSpikesPanel, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(393, 110);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // AcquiredDataPanel
            // 
            this.AcquiredDataPanel.Controls.Add(this.Plot1ScatterGraph);
            this.AcquiredDataPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AcquiredDataPanel.Location = new System.Drawing.Point(3, 3);
            this.AcquiredDataPanel.Name = "AcquiredDataPanel";
            this.AcquiredDataPanel.Size = new System.Drawing.Size(1, 104);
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
            this.Plot1ScatterGraph.Size = new System.Drawing.Size(1, 104);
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
            this.RawDataContextMenuStrip.Size = new System.Drawing.Size(153, 26);
            // 
            // RawDataToolStripMenuItem
            // 
            this.RawDataToolStripMenuItem.Name = "RawDataToolStripMenuItem";
            this.RawDataToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.RawDataToolStripMenuItem.Text = "Capture Image";
            this.RawDataToolStripMenuItem.Click += new System.EventHandler(this.RawDataToolStripMenuItem_Click);
            // 
            // posThreshCursor
            // 
            this.posThreshCursor.Color = System.Drawing.Color.GhostWhite;
            this.posThreshCursor.HorizontalCrosshairLength = 1F;
            this.posThreshCursor.Plot = this.scatterPlot1;
            this.posThreshCursor.PointStyle = NationalInstruments.UI.PointStyle.None;
            this.posThreshCursor.SnapMode = NationalInstruments.UI.CursorSnapMode.Floating;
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
            // 
            // yAxis1
            // 
            this.yAxis1.Caption = "Potential (mV)";
            this.yAxis1.EditRangeNumericFormatMode = NationalInstruments.UI.NumericFormatMode.CreateSimpleDoubleMode(3);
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
            this.negThreshCursor.SnapMode = NationalInstruments.UI.CursorSnapMode.Floating;
            this.negThreshCursor.VerticalCrosshairLength = 1F;
            this.negThreshCursor.VerticalCrosshairMode = NationalInstruments.UI.CursorCrosshairMode.None;
            this.negThreshCursor.YPosition = 0;
            // 
            // ExtractedSpikesPanel
            // 
            this.ExtractedSpikesPanel.Controls.Add(this.Plot2ScatterGraph);
            this.ExtractedSpikesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ExtractedSpikesPanel.Location = new System.Drawing.Point(3, 3);
            this.ExtractedSpikesPanel.Name = "ExtractedSpikesPanel";
            this.ExtractedSpikesPanel.Size = new System.Drawing.Size(387, 104);
            this.ExtractedSpikesPanel.TabIndex = 17;
            // 
            // Plot2ScatterGraph
            // 
            this.Plot2ScatterGraph.Border = NationalInstruments.UI.Border.None;
            this.Plot2ScatterGraph.Caption = "Spike Waveforms";
            this.Plot2ScatterGraph.CaptionBackColor = System.Drawing.SystemColors.Control;
            this.Plot2ScatterGraph.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.Plot2ScatterGraph.ContextMenuStrip = this.ExtractedSpikesContextMenuStrip;
            this.Plot2ScatterGraph.Cursors.AddRange(new NationalInstruments.UI.XYCursor[] {
            this.VerticalCursor});
            this.Plot2ScatterGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Plot2ScatterGraph.Location = new System.Drawing.Point(0, 0);
            this.Plot2ScatterGraph.Margin = new System.Windows.Forms.Padding(0);
            this.Plot2ScatterGraph.Name = "Plot2ScatterGraph";
            this.Plot2ScatterGraph.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            this.scatterPlot2});
            this.Plot2ScatterGraph.Size = new System.Drawing.Size(387, 104);
            this.Plot2ScatterGraph.TabIndex = 10;
            this.Plot2ScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis2});
            this.Plot2ScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis2});
            this.Plot2ScatterGraph.YAxisRangeChanged += new NationalInstruments.UI.YAxisEventHandler(this.Plot2ScatterGraph_YAxisRangeChanged);
            this.Plot2ScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.Plot1ScatterGraph_PlotAreaMouseWheel);
            this.Plot2ScatterGraph.CursorChanged += new System.EventHandler(this.Plot2ScatterGraph_CursorChanged);
            this.Plot2ScatterGraph.DoubleClick += new System.EventHandler(this.Plot2ScatterGraph_DoubleClick);
            // 
            // ExtractedSpikesContextMenuStrip
            // 
            this.ExtractedSpikesContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SpikesToolStripMenuItem,
            this.centerCursorToolStripMenuItem1});
            this.ExtractedSpikesContextMenuStrip.Name = "ExtractedSpikesContextMenuStrip";
            this.ExtractedSpikesContextMenuStrip.Size = new System.Drawing.Size(153, 70);
            // 
            // SpikesToolStripMenuItem
            // 
            this.SpikesToolStripMenuItem.Name = "SpikesToolStripMenuItem";
            this.SpikesToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.SpikesToolStripMenuItem.Text = "Capture Image";
            this.SpikesToolStripMenuItem.Click += new System.EventHandler(this.SpikesToolStripMenuItem_Click);
            // 
            // centerCursorToolStripMenuItem1
            // 
            this.centerCursorToolStripMenuItem1.Name = "centerCursorToolStripMenuItem1";
            this.centerCursorToolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
            this.centerCursorToolStripMenuItem1.Text = "Center Cursor";
            this.centerCursorToolStripMenuItem1.Click += new System.EventHandler(this.centerCursorToolStripMenuItem1_Click);
            // 
            // VerticalCursor
            // 
            this.VerticalCursor.Color = System.Drawing.Color.Red;
            this.VerticalCursor.HorizontalCrosshairMode = NationalInstruments.UI.CursorCrosshairMode.None;
            this.VerticalCursor.Plot = this.scatterPlot2;
            this.VerticalCursor.PointStyle = NationalInstruments.UI.PointStyle.None;
            this.VerticalCursor.SnapMode = NationalInstruments.UI.CursorSnapMode.NearestPoint;
            // 
            // scatterPlot2
            // 
            this.scatterPlot2.LineColor = System.Drawing.Color.Green;
            this.scatterPlot2.LineColorPrecedence = NationalInstruments.UI.ColorPrecedence.UserDefinedColor;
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
            // SpikeFreqContextMenuStrip
            // 
            this.SpikeFreqContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SpikeFreqCaptureImageToolStripMenuItem});
            this.SpikeFreqContextMenuStrip.Name = "contextMenuStrip1";
            this.SpikeFreqContextMenuStrip.Size = new System.Drawing.Size(153, 26);
            // 
            // SpikeFreqCaptureImageToolStripMenuItem
            // 
            this.SpikeFreqCaptureImageToolStripMenuItem.Name = "SpikeFreqCaptureImageToolStripMenuItem";
            this.SpikeFreqCaptureImageToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.SpikeFreqCaptureImageToolStripMenuItem.Text = "Capture Image";
            // 
            // ControlsPanel
            // 
            this.ControlsPanel.Controls.Add(this.label3);
            this.ControlsPanel.Controls.Add(this.AutoScaleButton);
            this.ControlsPanel.Controls.Add(this.traceDurationComboBox);
            this.ControlsPanel.Controls.Add(this.label1);
            this.ControlsPanel.Controls.Add(this.label2);
            this.ControlsPanel.Controls.Add(this.ChannelSelectionComboBox);
            this.ControlsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ControlsPanel.Location = new System.Drawing.Point(0, 112);
            this.ControlsPanel.Name = "ControlsPanel";
            this.ControlsPanel.Size = new System.Drawing.Size(395, 26);
            this.ControlsPanel.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(281, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(18, 13);
            this.label3.TabIndex = 17;
            this.label3.Text = "(s)";
            // 
            // AutoScaleButton
            // 
            this.AutoScaleButton.Location = new System.Drawing.Point(309, 1);
            this.AutoScaleButton.Name = "AutoScaleButton";
            this.AutoScaleButton.Size = new System.Drawing.Size(75, 23);
            this.AutoScaleButton.TabIndex = 16;
            this.AutoScaleButton.Text = "Autoscale";
            this.AutoScaleButton.UseVisualStyleBackColor = true;
            this.AutoScaleButton.Click += new System.EventHandler(this.AutoScaleButton_Click);
            // 
            // DisplayExtractedSpikesWaveformsGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(395, 165);
            this.Name = "DisplayExtractedSpikesWaveformsGui";
            this.Size = new System.Drawing.Size(395, 165);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            this.ChartsPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.AcquiredDataPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Plot1ScatterGraph)).EndInit();
            this.RawDataContextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.posThreshCursor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.negThreshCursor)).EndInit();
            this.ExtractedSpikesPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Plot2ScatterGraph)).EndInit();
            this.ExtractedSpikesContextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.VerticalCursor)).EndInit();
            this.SpikeFreqContextMenuStrip.ResumeLayout(false);
            this.ControlsPanel.ResumeLayout(false);
            this.ControlsPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
