/*
 * Displays one recording channel as two graphs: a raw-data trace with detected spikes and
 * threshold lines drawn over it, and an overlay of the spike waveforms aligned at their first
 * sample, with cluster centroids when present. UpdateDisplay_OnGuiThread reads the channel under
 * ssLock and then, under dataLock, refreshes the channel list and calls PlotRawData, PlotSpikes
 * and PlotCentroids in that order. PlotCentroids places its plots after the ones PlotSpikes
 * leaves, so the order matters. User actions (channel combo, mouse wheel, duration combo, axis
 * range edits) write into logic.settings under ssLock, then call UpdateDisplay and
 * FireSettingsChanged. SetSettings_OnGuiThread copies the stored settings back into the controls.
 */
using System;
using System.Windows.Forms;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;
using NationalInstruments.UI;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class DisplayExtractedSpikesGui : BaseNodeGui
    {
        #region private members
        private readonly DisplayExtractedSpikesNode logic;

        private const int numChannels = 64;
        /// <summary>
        /// The channel bounds are 1-based, as the combo box shows them; logic.settings.Channel
        /// holds the same channel minus one.
        /// </summary>
        private const int minChannel = 1;
        private const int maxChannel = 64;
        private const double alpha = 0.05; // end points of valu range are lost
        private const double rawMarginFactor = 0.35; // adds space around y range of data (for ISI analysis, the rawMargin should be greater than the spikesMargin)
        private const double spikesMarginFactor = 1.10; // adds space around y range of data

        private double[] spikesMinYValue = new double[numChannels];
        private double[] spikesMaxYValue = new double[numChannels];
        private double[] rawAbsMaxYValue = new double[numChannels];

        private System.Windows.Forms.ComboBox ChannelSelectionComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox traceDurationComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel ChartsPanel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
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
        #endregion

        /// <summary>
        /// Leaves logic null, so no method here that reads logic.settings or the data FIFOs can run
        /// on an instance built this way.
        /// </summary>
        public DisplayExtractedSpikesGui()
        {
        }

        /// <summary>
        /// The node logic is cast to DisplayExtractedSpikesNode, so any other BaseNodeLogic throws
        /// InvalidCastException here. InitializeComponent must run before SetSettings, because
        /// SetSettings writes into the combo boxes and graph axes that it creates.
        /// </summary>
        public DisplayExtractedSpikesGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            logic = (DisplayExtractedSpikesNode)nodeLogic;

            InitializeComponent();

            SetSettings();

            Plot1ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            Plot2ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            // The control in cell (0,0) is AcquiredDataPanel. Spanning it over two of the three
            // equal columns gives the raw trace about two thirds of the width and the spike
            // overlay the remaining third.
            tableLayoutPanel1.SetColumnSpan(tableLayoutPanel1.GetControlFromPosition(0, 0), 2);

            SetGraphInteractionModes();
        }

        /// <summary>
        /// Both graphs get the same interaction flags, so the user can zoom, pan, drag the
        /// threshold cursors and type axis ranges. The resulting range changes reach the
        /// *_YAxisRangeChanged handlers.
        /// </summary>
        private void SetGraphInteractionModes()
        {
            Plot1ScatterGraph.InteractionMode = GraphInteractionModes.ZoomX | GraphInteractionModes.ZoomY | GraphInteractionModes.ZoomAroundPoint | GraphInteractionModes.PanX | GraphInteractionModes.PanY | GraphInteractionModes.DragCursor | GraphInteractionModes.EditRange;
            Plot2ScatterGraph.InteractionMode = GraphInteractionModes.ZoomX | GraphInteractionModes.ZoomY | GraphInteractionModes.ZoomAroundPoint | GraphInteractionModes.PanX | GraphInteractionModes.PanY | GraphInteractionModes.DragCursor | GraphInteractionModes.EditRange;
        }

        #region public methods
        /// <summary>
        /// Restores the controls from the stored settings under ssLock. The combo shows the channel
        /// 1-based. A TraceDuration_ms of -1 selects the first entry ("&lt; 0.5"). Any other
        /// duration is shown in seconds with the invariant culture, so 1500 ms becomes "1.5", the
        /// same text the duration handler parses back. Both Y axes are put in Fixed mode so the
        /// saved ranges are used instead of autoscaling.
        /// </summary>
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                ChannelSelectionComboBox.Text = (logic.settings.Channel + 1).ToString();
                if (logic.settings.TraceDuration_ms == -1)
                {
                    traceDurationComboBox.SelectedIndex = 0;
                }
                else
                {
                    traceDurationComboBox.Text = (logic.settings.TraceDuration_ms / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture);
                }

                Plot1ScatterGraph.YAxes[0].Mode = AxisMode.Fixed;
                Plot1ScatterGraph.YAxes[0].Range = new Range(logic.settings.YAxisMinimum_mv, logic.settings.YAxisMaximum_mv);

                Plot2ScatterGraph.YAxes[0].Mode = AxisMode.Fixed;
                Plot2ScatterGraph.YAxes[0].Range = new Range(logic.settings.YAxisMinimumSpikes_mv, logic.settings.YAxisMaximumSpikes_mv);
            }
        }

        /// <summary>
        /// This funciton is called whenever a data block is received or whenever the settings are changed
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            // The channel is copied out under ssLock so settings are not held locked while
            // plotting. UpdateChannelSelector may replace it with the first active channel if the
            // stored one is no longer in the list. The inner locks take the same dataLock the
            // outer block already holds, which a Monitor lock allows on the same thread.
            int channel; lock (logic.ssLock) channel = logic.settings.Channel;
            lock (logic.dataLock)
            {
                channel = UpdateChannelSelector(channel);
                lock (logic.dataLock) PlotRawData(logic.Med64DataFifo, logic.SpikeDataFifo, channel);
                int numSpikes;
                lock (logic.dataLock) PlotSpikes(logic.SpikeDataFifo, logic.ClusterMeans, channel, logic.settings.SamplingFreq_Hz, out numSpikes);
                lock (logic.dataLock) PlotCentroids(logic.ClusterMeans, channel, logic.settings.SamplingFreq_Hz, numSpikes);
            }
        }

        /// <summary>
        /// Joins every block in the raw-data FIFO into one trace for the channel, picks ms or s
        /// units, sets the X range from the trace duration, positions the two threshold cursors,
        /// and resizes Plot1's plot list to one raw plot plus one plot per spike before drawing the
        /// spikes.
        /// </summary>
        private void PlotRawData(Med64DataFifo med64DataFifo, SpikeDataFifo spikeDataFifo, int channel)
        {
            if ((med64DataFifo == null) || (med64DataFifo.Length == 0))
                return;

            // copy data to x and y vectors
            int xVectorCount = 0;
            for (int i = 0; i < med64DataFifo.Length; i++)
                xVectorCount += med64DataFifo.GetElementAt(i).XValues.Length;

            // The XValues of each block are copied end to end, so the trace spans all buffered
            // blocks in FIFO order. The Y values come from column 'channel' of each block's
            // DataMatrix, one row per sample.
            double[] xVector = new double[xVectorCount + 1]; // add one point
            int index = 0;
            for (int i = 0; i < med64DataFifo.Length; i++)
            {
                double[] xa = med64DataFifo.GetElementAt(i).XValues;
                for (int n = 0; n < xa.Length; n++, index++)
                    xVector[index] = xa[n];
            }

            double[] yVector = new double[xVectorCount + 1]; // add one point
            index = 0;
            for (int i = 0; i < med64DataFifo.Length; i++)
            {
                double[,] ya = med64DataFifo.GetElementAt(i).DataMatrix;
                for (int n = 0; n < ya.GetLength(0); n++, index++)
                    yVector[index] = ya[n, channel];
            }

            // Add one more point to the end so the single points can be seen
            int k = xVectorCount;
            // The extra point repeats the last Y value one sample step further on. For example, x
            // ending 10.0, 10.1 gives a new x of 10.2 with the same y as at 10.1.
            xVector[k] = xVector[k - 1] + (xVector[k - 1] - xVector[k - 2]);
            yVector[k] = yVector[k - 1];

            // Change units from ms to sec
            double traceDuration_ms; lock (logic.ssLock) traceDuration_ms = logic.settings.TraceDuration_ms;
            double maxTraceTime;
            // -1 means "show the whole buffer": the end time is the last x value. Otherwise it is
            // the first x plus the duration. An end time above 1500 switches the axis to seconds
            // and divides every x by 1000.
            if (traceDuration_ms == -1)
                maxTraceTime = xVector[xVector.Length - 1];
            else
                maxTraceTime = xVector[0] + traceDuration_ms;
            bool plotIsInMs;
            string traceXAxisLabel;
            if (maxTraceTime > 1500.0)
            {
                plotIsInMs = false;
                traceXAxisLabel = "Trace time (s)";
                for (int i = 0; i < xVector.Length; i++)
                    xVector[i] /= 1000.0;
            }
            else
            {
                plotIsInMs = true;
                traceXAxisLabel = "Trace time (ms)";
            }

            // Plot data
            if (med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep == -1)
                Plot1ScatterGraph.Caption = string.Format("Trace {0}", med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1);
            else
                Plot1ScatterGraph.Caption = string.Format("Trace {0} -- Step{1}", med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1, med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep + 1);
            scatterPlot1.PlotXY(xVector, yVector);
            Plot1ScatterGraph.Plots[0].LineColor = System.Drawing.Color.Green;
            Plot1ScatterGraph.Plots[0].ToolTipsEnabled = true;
            Plot1ScatterGraph.XAxes[0].Caption = traceXAxisLabel;
            if ((xVector != null) && (xVector.Length > 0))
            {
                Plot1ScatterGraph.XAxes[0].Mode = AxisMode.Fixed;
                // maxXLimit holds the left end of the axis (the first x) and minXLimit the right
                // end, rounded up. For example, in seconds with a first x of 0 and a duration of
                // 2000 ms, the range is 0 to ceil(2.0*10)/10 = 2.0. The range is only set when the
                // right end exceeds the left.
                double maxXLimit = xVector[0];
                double minXLimit;
                if (plotIsInMs)
                {
                    // round up to the nearest ms
                    if (traceDuration_ms == -1)
                        minXLimit = Math.Ceiling(xVector[xVector.Length - 1]);
                    else
                        minXLimit = Math.Ceiling(maxXLimit + traceDuration_ms);
                }
                else
                {
                    // round up to the nearest tenth of a second
                    if (traceDuration_ms == -1)
                        minXLimit = Math.Ceiling(10.0 * xVector[xVector.Length - 1]) / 10.0;
                    else
                        minXLimit = Math.Ceiling((maxXLimit + (traceDuration_ms / 1000.0)) * 10.0) / 10.0;
                }
                if (maxXLimit < minXLimit)
                    Plot1ScatterGraph.XAxes[0].Range = new Range(maxXLimit, minXLimit);
            }

            // threshold cursors
            TypeSpikeData sd = null;
            double negThresh = 0, posThresh = 0;
            // Thresholds come from the first spike-data element only. A threshold of 0 hides its
            // cursor. Cursors[0] and Cursors[1] are posThreshCursor and negThreshCursor, in the
            // order InitializeComponent adds them.
            if (spikeDataFifo.Length > 0)
            {
                sd = spikeDataFifo.GetElementAt(0);
                posThresh = sd.GetPosThreshold_mV(channel);
                negThresh = sd.GetNegThreshold_mV(channel);
            }
            Plot1ScatterGraph.Cursors[0].YPosition = posThresh;
            Plot1ScatterGraph.Cursors[1].YPosition = negThresh;
            Plot1ScatterGraph.Cursors[0].Visible = (posThresh != 0);
            Plot1ScatterGraph.Cursors[1].Visible = (negThresh != 0);

            // get spikes
            System.Collections.ArrayList spikes = new System.Collections.ArrayList();
            if ((spikeDataFifo != null) && (spikeDataFifo.Length != 0))
            {
                for (int n = 0; n < spikeDataFifo.Length; n++)
                {
                    TypeSpikeData sp = spikeDataFifo.GetElementAt(n);

                    if (sp != null)
                    {
                        System.Collections.ArrayList a = sp.SpikesInAllChannels[channel];
                        for (int i = 0; i < a.Count; i++)
                            spikes.Add((Spike)a[i]);
                    }
                }
            }

            int numSpikes = spikes.Count;

            // if there are more plots than there are needed, remove the extra plots
            int numPlots = Plot1ScatterGraph.Plots.Count;
            // Plot 0 stays the raw trace and spike n is drawn by plot n+1. Plots are added or
            // removed at the end so the list length tracks the spike count between updates, and
            // removed plots are disposed. New plots share xAxis1/yAxis1 so spikes overlay the
            // trace.
            int requiredNumPlots = numSpikes + 1; // first plot is the raw data shown as a line graph
            if (numPlots > requiredNumPlots)
            {
                for (int i = 0; i < numPlots - requiredNumPlots; i++)
                {
                    ScatterPlot lastPlot =
                        Plot1ScatterGraph.Plots[Plot1ScatterGraph.Plots.Count - 1];
                    Plot1ScatterGraph.Plots.Remove(lastPlot);
                    lastPlot.Dispose();
                }
            }
            else if (numPlots < requiredNumPlots) // if there are not enough plots to plot all the spikes, add more plots
            {
                for (int i = 0; i < requiredNumPlots - numPlots; i++)
                {
                    ScatterPlot newPlot = new ScatterPlot();
                    newPlot.XAxis = xAxis1;
                    newPlot.YAxis = yAxis1;
                    Plot1ScatterGraph.Plots.Add(newPlot);
                }
            }

            if ((spikes != null) && (spikes.Count > 0))
                PlotSpikesOnRawData(plotIsInMs, spikes, numSpikes);
        }

        /// <summary>
        /// Draws each assigned spike over the raw trace in its cluster colour, cropped of NaN
        /// samples. When the trace is in seconds, its X values are divided by 1000 to match the raw
        /// data.
        /// </summary>
        private void PlotSpikesOnRawData(bool xScaleIsMs, System.Collections.ArrayList spikes, int numSpikes)
        {
            for (int spikeNum = 0; spikeNum < numSpikes; spikeNum++)
            {
                Spike singleSpike = (Spike)spikes[spikeNum];
                if (singleSpike.Cluster != Magic.Clusters.Unassigned)
                {
                    // The colour index is cluster+1 wrapped by the palette length. For example,
                    // with 8 colours, cluster 7 gets colour 0 and cluster 0 gets colour 1.
                    Plot1ScatterGraph.Plots[spikeNum + 1].LineColor = Magic.Display.LineColors[(singleSpike.Cluster + 1) % Magic.Display.LineColors.Length];
                    Plot1ScatterGraph.Plots[spikeNum + 1].LineStyle = LineStyle.Solid;

                    double[] xa = singleSpike.Trace.XValues;
                    double[] ya = singleSpike.Trace.YValues;
                    double[] xVector, yVector;
                    MathAids.CropNans(xa, ya, out xVector, out yVector);
                    if (!xScaleIsMs)
                        for (int j = 0; j < xVector.Length; j++)
                            xVector[j] /= 1000.0;
                    if ((xVector != null) && (yVector != null)) Plot1ScatterGraph.Plots[spikeNum + 1].PlotXY(xVector, yVector);
                    Plot1ScatterGraph.Plots[spikeNum + 1].ToolTipsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Returns the number of plotted spikes
        /// </summary>
        private void PlotSpikes(SpikeDataFifo spikeDataFifo, TypeClusterMeans clusterMeans, int channel, double samplingFreq_Hz, out int numSpikes)
        {
            if ((spikeDataFifo == null) || (spikeDataFifo.Length == 0))
            {
                numSpikes = 0;
                return;
            }

            // When cluster means exist, individual spikes are drawn dotted in their cluster colour
            // so the solid centroids stand out. Otherwise every spike is drawn solid lime.
            bool reClusterCalled = (clusterMeans != null);

            if (double.IsNaN(samplingFreq_Hz))
            {
                PDebug.Tag(this, "Sampling freq is NaN");
                numSpikes = 0;
                return;
            }

            // get spikes
            System.Collections.ArrayList spikes = new System.Collections.ArrayList();
            for (int n = 0; n < spikeDataFifo.Length; n++)
            {
                TypeSpikeData sp = spikeDataFifo.GetElementAt(n);

                if (sp != null)
                {
                    System.Collections.ArrayList a = sp.SpikesInAllChannels[channel];
                    for (int i = 0; i < a.Count; i++)
                        spikes.Add((Spike)a[i]);
                }
            }
            numSpikes = spikes.Count;

            // if there are more plots than there are needed, remove the extra plots
            int numPlots = Plot2ScatterGraph.Plots.Count;
            // Plot2 keeps exactly one plot per spike here, with spike n in plot n. Centroid plots
            // that PlotCentroids appended on an earlier pass are trimmed off, and PlotCentroids
            // adds them back.
            if (numPlots > numSpikes)
            {
                for (int i = 0; i < numPlots - numSpikes; i++)
                {
                    ScatterPlot lastPlot =
                        Plot2ScatterGraph.Plots[Plot2ScatterGraph.Plots.Count - 1];
                    Plot2ScatterGraph.Plots.Remove(lastPlot);
                    lastPlot.Dispose();
                }
            }
            else if (numPlots < numSpikes) // if there are not enough plots to plot all the spikes, add more plots
            {
                for (int i = 0; i < numSpikes - numPlots; i++)
                {
                    ScatterPlot newPlot = new ScatterPlot();
                    newPlot.XAxis = xAxis2;
                    newPlot.YAxis = yAxis2;
                    newPlot.ToolTipsEnabled = true;
                    Plot2ScatterGraph.Plots.Add(newPlot);
                }
            }

            if (numSpikes == 0) return;

            // All spikes share an X axis built from the first spike's sample count, as sample
            // index times the sample period in ms. For example, at 25000 Hz the period is 0.04 ms,
            // so 50 samples span 0 to 1.96 ms. The X axis is fixed to that span when it is
            // positive.
            int n0 = ((Spike)spikes[0]).Trace.XValues.Length;
            double[] xVector = new double[n0];
            double ms_per_sample = 1000.0 / samplingFreq_Hz;
            for (int i = 0; i < n0; i++)
                xVector[i] = i * ms_per_sample;

            Plot2ScatterGraph.XAxes[0].Mode = AxisMode.Fixed;
            if (0 < xVector[n0 - 1])
                Plot2ScatterGraph.XAxes[0].Range = new Range(0, xVector[n0 - 1]);

            for (int spikeNum = 0; spikeNum < numSpikes; spikeNum++)
            {
                Spike spike = (Spike)spikes[spikeNum];

                if (spike.Cluster != Magic.Clusters.Unassigned)
                {
                    // plot the individual spikes
                    if (!reClusterCalled)
                    {
                        Plot2ScatterGraph.Plots[spikeNum].LineColor = System.Drawing.Color.Lime;
                        Plot2ScatterGraph.Plots[spikeNum].LineStyle = LineStyle.Solid;
                    }
                    else
                    {
                        Plot2ScatterGraph.Plots[spikeNum].LineColor = Magic.Display.LineColors[(spike.Cluster + 1) % Magic.Display.LineColors.Length];
                        Plot2ScatterGraph.Plots[spikeNum].LineStyle = LineStyle.Dot;
                    }

                    double[] ya = spike.Trace.YValues;
                    double[] xa, ta;
                    // CropNans removes NaN samples from the shared x vector and the spike's Y
                    // values together, so a shorter spike is drawn over fewer x positions.
                    MathAids.CropNans(xVector, ya, out xa, out ta);
                    if ((xa != null) && (ta != null)) Plot2ScatterGraph.Plots[spikeNum].PlotXY(xa, ta);
                    // Cluster centroid is plotted in PlotCentroids()
                }
                else Plot2ScatterGraph.Plots[spikeNum].ClearData();
            }
        }

        /// <summary>
        /// Draws one solid centroid per cluster on Plot2, after the numSpikes spike plots. The plot
        /// list is grown or shrunk to exactly numSpikes + numClusters. The X axis is built from
        /// centroid 0's length with the same ms-per-sample scale as the spikes.
        /// </summary>
        private void PlotCentroids(TypeClusterMeans clusterMeans, int channel, double samplingFreq_Hz, int numSpikes)
        {
            if (logic.ClusterMeans == null) return;

            if (double.IsNaN(samplingFreq_Hz))
            {
                PDebug.Tag(this, "Sampling freq is NaN");
                return;
            }

            if (clusterMeans == null) return;
            // With no clusters on this channel, no centroid plots are added, and the list keeps
            // the numSpikes plots PlotSpikes left.
            int numClusters = clusterMeans.NumClusters(channel);
            if (numClusters < 1)
                return;

            int requiredNumPlots = numSpikes + numClusters;
            while (Plot2ScatterGraph.Plots.Count > requiredNumPlots)
            {
                ScatterPlot lastPlot =
                    Plot2ScatterGraph.Plots[Plot2ScatterGraph.Plots.Count - 1];
                Plot2ScatterGraph.Plots.Remove(lastPlot);
                lastPlot.Dispose();
            }
            while (Plot2ScatterGraph.Plots.Count < requiredNumPlots)
            {
                ScatterPlot newPlot = new ScatterPlot();
                newPlot.XAxis = xAxis2;
                newPlot.YAxis = yAxis2;
                newPlot.ToolTipsEnabled = true;
                Plot2ScatterGraph.Plots.Add(newPlot);
            }

            double[] centroid0 = clusterMeans.GetCentroid(channel, 0);
            if (centroid0 == null) return;
            int n0 = centroid0.Length;
            double[] xVector = new double[n0];
            double ms_per_sample = 1000.0 / samplingFreq_Hz;
            for (int i = 0; i < n0; i++)
                xVector[i] = i * ms_per_sample;

            for (int i = 0; i < numClusters; i++)
            {
                double[] centroid = clusterMeans.GetCentroid(channel, i);

                int plotNum = numSpikes + i;
                if (plotNum < Plot2ScatterGraph.Plots.Count)
                {
                    // ClusterMapping maps centroid index i to a cluster id. Unassigned centroids
                    // get their plot cleared. Unclustered ones are coloured by their index i
                    // instead of a cluster id, so they still get distinct colours.
                    int cluster = clusterMeans.ClusterMapping[channel][i];
                    if (cluster != Magic.Clusters.Unassigned)
                    {
                        System.Drawing.Color color;
                        if (cluster == Magic.Clusters.Unclustered)
                            color = Magic.Display.LineColors[(i + 1) % Magic.Display.LineColors.Length];
                        else
                            color = Magic.Display.LineColors[(cluster + 1) % Magic.Display.LineColors.Length];
                        Plot2ScatterGraph.Plots[plotNum].LineColor = color;
                        Plot2ScatterGraph.Plots[plotNum].LineStyle = LineStyle.Solid;

                        double[] xC, sC;
                        MathAids.CropNans(xVector, centroid, out xC, out sC);
                        if ((xC != null) && (sC != null)) Plot2ScatterGraph.Plots[plotNum].PlotXY(xC, sC);
                    }
                    else Plot2ScatterGraph.Plots[plotNum].ClearData();
                }
            }
        }

        /// <summary>
        /// Returns the largest element by linear scan, or NaN for a null or empty array.
        /// </summary>
        private double MaxValue(double[] values)
        {
            if ((values == null) || (values.Length == 0))
                return double.NaN;

            double maxValue = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > maxValue)
                    maxValue = values[i];
            }
            return maxValue;
        }
        #endregion

        #region event handlers

        /// <summary>
        /// Leaving the combo, changing its selection and pressing Return all commit the typed
        /// channel the same way.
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
            if (e.KeyCode == Keys.Return)
            {
                ProcessNewChannel();
            }
        }

        /// <summary>
        /// Parses the 1-based text in the combo. A value that does not parse or lies outside 1..64
        /// is discarded and the combo shows the stored channel again. Only a real change is
        /// written, as channel-1, redrawn and reported, so repeated events for the same channel do
        /// nothing.
        /// </summary>
        private void ProcessNewChannel()
        {
            int channel;
            bool success = int.TryParse(ChannelSelectionComboBox.Text, out channel);
            int oldChannel;
            lock (logic.ssLock) oldChannel = logic.settings.Channel;

            if ((!success) || (channel < minChannel) || (channel > maxChannel))
            {
                lock (logic.ssLock) ChannelSelectionComboBox.Text = (oldChannel + 1).ToString();
                return;
            }

            if (oldChannel != channel - 1)
            {
                lock (logic.ssLock) logic.settings.Channel = channel - 1;
                UpdateDisplay();
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Makes the combo list match the active-channel flags of the first raw-data block. If the
        /// current channel is not in the list, the first listed channel becomes the selection and
        /// is stored in settings. Returns the channel to plot.
        /// </summary>
        private int UpdateChannelSelector(int channel)
        {
            if (logic.Med64DataFifo.Length == 0)
                return channel; // nothing to do

            bool[] activeChannels = logic.Med64DataFifo.GetElementAt(0).BlockInfo.ActiveChannels_ref;
            // Syncronize the combo box and my "properties"

            lock (ChannelSelectionComboBox)
            {
                bool clearComboBox = false;
                // A rebuild is triggered when an inactive channel is listed or an active one is
                // missing. The designer fills the list with strings "1".."64", while Contains is
                // asked for ints, so the first pass with data always rebuilds the list as int
                // items.
                for (int i = 0; i < activeChannels.Length; i++)
                {
                    if (!activeChannels[i])
                    {
                        if (!ChannelSelectionComboBox.Items.Contains(i + 1))
                            continue; // channel is invalid, doesn't exist in sweep
                        clearComboBox = true;
                        break;
                    }
                    else if (!ChannelSelectionComboBox.Items.Contains(i + 1))
                    {
                        clearComboBox = true;
                        break;
                    }
                }

                if (clearComboBox)
                {
                    ChannelSelectionComboBox.Items.Clear();
                    for (int i = 0; i < activeChannels.Length; i++)
                        if (activeChannels[i]) ChannelSelectionComboBox.Items.Add(i + 1);
                }
                if ((ChannelSelectionComboBox.Items.Count > 0) && (!ChannelSelectionComboBox.Items.Contains(channel + 1)))
                {
                    lock (logic.ssLock)
                    {
                        // Items[0] holds the lowest active channel, 1-based. It is converted back
                        // to the 0-based setting. Setting SelectedIndex afterwards can raise
                        // SelectedIndexChanged, which runs ProcessNewChannel with a channel that
                        // now matches the setting, so nothing is fired twice.
                        logic.settings.Channel = int.Parse(ChannelSelectionComboBox.Items[0].ToString()) - 1;
                        channel = logic.settings.Channel;
                    }
                    ChannelSelectionComboBox.SelectedIndex = 0;
                }
            }

            return channel;
        }

        /// <summary>
        /// Committing pending edits means applying any channel number typed into the combo but not
        /// yet confirmed.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        { ProcessNewChannel(); }

        /// <summary>
        /// Entry 0 ("&lt; 0.5") stores -1. Any other entry is read as seconds with the invariant
        /// culture and stored as whole milliseconds, so "1.5" becomes 1500. Text that does not
        /// parse leaves the setting and the display unchanged.
        /// </summary>
        private void traceDurationComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (traceDurationComboBox.SelectedIndex == 0)
            {
                lock (logic.ssLock) logic.settings.TraceDuration_ms = -1;
            }
            else
            {
                double value;
                bool success = double.TryParse(traceDurationComboBox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
                if (!success)
                    return;
                lock (logic.ssLock) logic.settings.TraceDuration_ms = (int)(value * 1000.0);
            }
            UpdateDisplay();
            FireSettingsChanged();
        }

        private void SpikesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copies the graph image to the clipboard. A failure is only logged with PDebug.Tag,
            // so the menu never throws.
            try { Plot2ScatterGraph.ToClipboard(); } catch (Exception err) { PDebug.Tag(this, err.Message); }
        }

        private void RawDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try { Plot1ScatterGraph.ToClipboard(); } catch (Exception err) { PDebug.Tag(this, err.Message); }
        }

        /// <summary>
        /// Steps to the nearest active channel: a positive wheel delta moves down, any other delta
        /// moves up. The flags are scanned outward from the current channel. For example, from
        /// channel index 5 with indices 2 and 9 active, wheel up goes to 2 (shown "3"). If no
        /// active channel lies in that direction, the channel stays. The new value is pushed
        /// through the combo text so ProcessNewChannel validates and stores it.
        /// </summary>
        private void Plot1ScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            int delta = e.Delta;

            bool[] activeChannels;
            int channel;

            lock (logic.ssLock)
            {
                activeChannels = logic.settings.ActiveChannels_cpy;
                channel = logic.settings.Channel;
            }

            if (activeChannels == null)
                return;

            int searchLimitLow = channel, searchLimitHi = channel; // symetric about channel
            for (int i = channel - 1; i >= 0; i--)
            {
                if (activeChannels[i])
                {
                    searchLimitLow = i;
                    break;
                }
            }
            for (int i = channel + 1; i < activeChannels.Length; i++)
            {
                if (activeChannels[i])
                {
                    searchLimitHi = i;
                    break;
                }
            }

            channel = (delta > 0) ? searchLimitLow : searchLimitHi;
            ChannelSelectionComboBox.Text = (channel + 1).ToString();

            ProcessNewChannel();
        }

        /// <summary>
        /// Saves the user's zoomed or typed Y range so SetSettings_OnGuiThread restores the same
        /// range later.
        /// </summary>
        private void Plot1ScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            Range range = Plot1ScatterGraph.YAxes[0].Range;
            lock (logic.ssLock)
            {
                logic.settings.YAxisMinimum_mv = range.Minimum;
                logic.settings.YAxisMaximum_mv = range.Maximum;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Autoscales from plot 0 only, which is the raw trace. X spans the data's min to max. Y is
        /// made symmetric about zero with 5% margin. For example, data from -0.3 to 0.2 mV gives a
        /// largest magnitude of 0.3 and a range of -0.315 to 0.315. The ranges are applied through
        /// NationalIntrumentsAids.SafeSetXRange/SafeSetYRange.
        /// </summary>
        private void Plot1ScatterGraph_DoubleClick(object sender, EventArgs e)
        {
            double[] x_ax = Plot1ScatterGraph.Plots[0].GetXData();
            double[] y_ax = Plot1ScatterGraph.Plots[0].GetYData();

            if ((x_ax == null) || (y_ax == null) || (x_ax.Length == 0))
                return;

            double minX = x_ax[0], maxX = x_ax[0];
            double maxAbsY = y_ax[0], minAbsY = y_ax[0];
            for (int i = 1, n = y_ax.Length; i < n; i++)
            {
                if (x_ax[i] < minX) minX = x_ax[i];
                else if (x_ax[i] > maxX) maxX = x_ax[i];
                if (y_ax[i] < minAbsY) minAbsY = y_ax[i];
                else if (y_ax[i] > maxAbsY) maxAbsY = y_ax[i];
            }

            double minScaleX = minX, maxScaleX = maxX;

            double scalar = 0.0;
            maxAbsY = Math.Max(Math.Abs(minAbsY), Math.Abs(maxAbsY));
            minAbsY = -maxAbsY;
            double min = scalar + 1.05 * (minAbsY - scalar);
            double max = scalar + 1.05 * (maxAbsY - scalar);
            NationalIntrumentsAids.SafeSetXRange(Plot1ScatterGraph, minScaleX, maxScaleX);
            NationalIntrumentsAids.SafeSetYRange(Plot1ScatterGraph, min, max);
        }

        /// <summary>
        /// Same as the raw graph, but kept in the separate spike-axis settings so the two graphs
        /// keep independent Y ranges.
        /// </summary>
        private void Plot2ScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            Range range = Plot2ScatterGraph.YAxes[0].Range;
            lock (logic.ssLock)
            {
                logic.settings.YAxisMinimumSpikes_mv = range.Minimum;
                logic.settings.YAxisMaximumSpikes_mv = range.Maximum;
            }
            FireSettingsChanged();
        }

        /// <summary>
        /// Autoscales the spike graph from its first plot only, which holds the first spike on the
        /// channel. Y is symmetric about zero with the same 5% margin as the raw graph.
        /// </summary>
        private void Plot2ScatterGraph_DoubleClick(object sender, EventArgs e)
        {
            if (Plot2ScatterGraph.Plots.Count == 0)
                return;

            double[] x_ax = Plot2ScatterGraph.Plots[0].GetXData();
            double[] y_ax = Plot2ScatterGraph.Plots[0].GetYData();

            if ((x_ax == null) || (y_ax == null) || (x_ax.Length == 0))
                return;

            double minX = x_ax[0], maxX = x_ax[0];
            double maxAbsY = y_ax[0], minAbsY = y_ax[0];
            for (int i = 1, n = y_ax.Length; i < n; i++)
            {
                if (x_ax[i] < minX) minX = x_ax[i];
                else if (x_ax[i] > maxX) maxX = x_ax[i];
                if (y_ax[i] < minAbsY) minAbsY = y_ax[i];
                else if (y_ax[i] > maxAbsY) maxAbsY = y_ax[i];
            }

            double minScaleX = minX, maxScaleX = maxX;

            double scalar = 0.0;
            maxAbsY = Math.Max(Math.Abs(minAbsY), Math.Abs(maxAbsY));
            minAbsY = -maxAbsY;
            double min = scalar + 1.05 * (minAbsY - scalar);
            double max = scalar + 1.05 * (maxAbsY - scalar);
            NationalIntrumentsAids.SafeSetXRange(Plot2ScatterGraph, minScaleX, maxScaleX);
            NationalIntrumentsAids.SafeSetYRange(Plot2ScatterGraph, min, max);
        }


        /// <summary>
        /// The double-click handlers ignore sender and event args, so passing null runs the same
        /// autoscale on both graphs.
        /// </summary>
        private void AutoScaleButton_Click(object sender, EventArgs e)
        {
            Plot1ScatterGraph_DoubleClick(null, null);
            Plot2ScatterGraph_DoubleClick(null, null);
        }
        #endregion



        /// <summary>
        /// Builds the controls. The raw graph gets the two threshold cursors in
        /// positive-then-negative order, which PlotRawData relies on when it indexes Cursors[0] and
        /// Cursors[1]. The spike graph's mouse wheel is also wired to
        /// Plot1ScatterGraph_PlotAreaMouseWheel, so wheeling over either graph steps the channel.
        /// The duration list's first entry stands for TraceDuration_ms = -1.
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
            this.ExtractedSpikesPanel = new System.Windows.Forms.Panel();
            this.Plot2ScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.ExtractedSpikesContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SpikesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scatterPlot2 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis2 = new NationalInstruments.UI.XAxis();
            this.yAxis2 = new NationalInstruments.UI.YAxis();
            this.SpikeFreqContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SpikeFreqCaptureImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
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
            this.ExtractedSpikesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot2ScatterGraph)).BeginInit();
            this.ExtractedSpikesContextMenuStrip.SuspendLayout();
            this.SpikeFreqContextMenuStrip.SuspendLayout();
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
            this.ChannelSelectionComboBox.Location = new System.Drawing.Point(53, 4);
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
            this.label1.Location = new System.Drawing.Point(3, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(46, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "Channel";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(113, 8);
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
            this.traceDurationComboBox.Location = new System.Drawing.Point(181, 4);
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
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33332F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanel1.Controls.Add(this.AcquiredDataPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.ExtractedSpikesPanel, 2, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 191F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(592, 191);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // AcquiredDataPanel
            // 
            this.AcquiredDataPanel.Controls.Add(this.Plot1ScatterGraph);
            this.AcquiredDataPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AcquiredDataPanel.Location = new System.Drawing.Point(3, 3);
            this.AcquiredDataPanel.Name = "AcquiredDataPanel";
            this.AcquiredDataPanel.Size = new System.Drawing.Size(191, 185);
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
            this.Plot1ScatterGraph.Size = new System.Drawing.Size(191, 185);
            this.Plot1ScatterGraph.TabIndex = 9;
            this.Plot1ScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis1});
            this.Plot1ScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis1});
            this.Plot1ScatterGraph.DoubleClick += new System.EventHandler(this.Plot1ScatterGraph_DoubleClick);
            this.Plot1ScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.Plot1ScatterGraph_PlotAreaMouseWheel);
            this.Plot1ScatterGraph.YAxisRangeChanged += new NationalInstruments.UI.YAxisEventHandler(this.Plot1ScatterGraph_YAxisRangeChanged);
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
            this.ExtractedSpikesPanel.Location = new System.Drawing.Point(397, 3);
            this.ExtractedSpikesPanel.Name = "ExtractedSpikesPanel";
            this.ExtractedSpikesPanel.Size = new System.Drawing.Size(192, 185);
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
            this.Plot2ScatterGraph.Size = new System.Drawing.Size(192, 185);
            this.Plot2ScatterGraph.TabIndex = 10;
            this.Plot2ScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis2});
            this.Plot2ScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis2});
            this.Plot2ScatterGraph.DoubleClick += new System.EventHandler(this.Plot2ScatterGraph_DoubleClick);
            this.Plot2ScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.Plot1ScatterGraph_PlotAreaMouseWheel);
            this.Plot2ScatterGraph.YAxisRangeChanged += new NationalInstruments.UI.YAxisEventHandler(this.Plot2ScatterGraph_YAxisRangeChanged);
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
            this.AutoScaleButton.Location = new System.Drawing.Point(249, 3);
            this.AutoScaleButton.Name = "AutoScaleButton";
            this.AutoScaleButton.Size = new System.Drawing.Size(75, 23);
            this.AutoScaleButton.TabIndex = 16;
            this.AutoScaleButton.Text = "Autoscale";
            this.AutoScaleButton.UseVisualStyleBackColor = true;
            this.AutoScaleButton.Click += new System.EventHandler(this.AutoScaleButton_Click);
            // 
            // DisplayExtractedSpikesGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(594, 246);
            this.Name = "DisplayExtractedSpikesGui";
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
            this.ExtractedSpikesPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Plot2ScatterGraph)).EndInit();
            this.ExtractedSpikesContextMenuStrip.ResumeLayout(false);
            this.SpikeFreqContextMenuStrip.ResumeLayout(false);
            this.ControlsPanel.ResumeLayout(false);
            this.ControlsPanel.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
