/*
 * Plots the cumulative spike frequency of one channel as a scatter graph, with one plot for each
 * cluster plus one for cluster -1, and shows phase markers as cursors. UpdateDisplay_OnGuiThread
 * first reads the channel under ssLock. It then holds dataLock while it syncs the channel list and
 * calls PlotFrequencies and UpdatePhaseCursors, and those calls take ssLock inside it. Times are
 * converted from milliseconds into xunits for plotting. Marker times in seconds are converted into
 * the same unit, and a dragged cursor is converted back to seconds before logic.MovePhaseMarker is
 * called. User edits to channel, autoscale and Y range are written under ssLock and then announced
 * with FireSettingsChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using NationalInstruments.UI.WindowsForms;
using NationalInstruments.UI;

using ZenbeLor.Mobius.Logic;
using static ZenbeLor.Mobius.Logic.Magic;
using static ZenbeLor.Mobius.Logic.PhaseMarkers;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    /// <summary>Logic for the DisplaySpikeTrainMeasuresGui changes the graph to display selected channels according to graph drop-down list</summary>
    public partial class DisplaySpikeTrainMeasuresGui : BaseNodeGui
    {
        #region Constants

        /// <summary>
        /// Sizes the three per-channel arrays below.
        /// </summary>
        private const int numChannels = 64;
        /// <summary>
        /// minChannel and maxChannel bound the 1-based number typed into the channel box, so
        /// ProcessNewChannel accepts only 1 to 64.
        /// </summary>
        private const int minChannel = 1;
        private const int maxChannel = 64;
        private const double alpha = 0.05;
        private const double rawMarginFactor = 0.35;
        private const double spikesMarginFactor = 1.1;

        #endregion Constants


        #region Private Fields

        /// <summary>
        /// Set only by the constructors that take a node, so the parameterless constructor leaves
        /// it null.
        /// </summary>
        private readonly DisplaySpikeTrainMeasuresNode logic;

        private double[] spikesMinYValue = new double[numChannels];
        private double[] spikesMaxYValue = new double[numChannels];
        private double[] rawAbsMaxYValue = new double[numChannels];
        /// <summary>
        /// Picks the time conversion in PlotFrequencies and UpdatePhaseCursors. Only "minutes",
        /// "seconds" and "milliseconds" are accepted by PlotFrequencies, and any other value makes
        /// it throw.
        /// </summary>
        private string xunits = "minutes";
        private string yunits = string.Empty;

        #endregion

        #region Constructor

        /// <summary>Gui interface to display extracted spikes using CumulativeSpikeFrequency</summary>
        public DisplaySpikeTrainMeasuresGui()
        {
        }

        /// <summary>Gui interface to display extracted spikes using CumulativeSpikeFrequency</summary>
        /// <param name="nodeLogic">DisplaySpikeTrainMeasuresNode Logic</param>
        public DisplaySpikeTrainMeasuresGui(BaseNodeLogic nodeLogic) : base(nodeLogic)
        {
            // The cast throws unless nodeLogic is a DisplaySpikeTrainMeasuresNode.
            logic = (DisplaySpikeTrainMeasuresNode)nodeLogic;
            InitializeComponent();
            // Controls must exist before settings are written into them, so this follows
            // InitializeComponent.
            SetSettings();
            Plot3ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            tableLayoutPanel1.SetColumnSpan(tableLayoutPanel1.GetControlFromPosition(0, 0), 3);
            SetAcquireGraphInteractionModes();
        }

        /// <summary>Gui interface to display extracted spikes using CumulativeSpikeFrequency</summary>
        /// <param name="nodeLogic">DisplaySpikeTrainMeasuresNode Logic</param>
        public DisplaySpikeTrainMeasuresGui(BaseNodeLogic nodeLogic, string title, string xunits, string yunits) 
            : base(nodeLogic)
        {
            logic = (DisplaySpikeTrainMeasuresNode)nodeLogic;

            // Stored before the components are built, because PlotFrequencies and the marker code
            // read them on every redraw.
            this.xunits = xunits;
            this.yunits = yunits; 

            InitializeComponent();
            SetSettings();
            Plot3ScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            Plot3ScatterGraph.Caption = title;
            Plot3ScatterGraph.YAxes[0].Caption = yunits;
            Plot3ScatterGraph.XAxes[0].Caption = xunits;
            tableLayoutPanel1.SetColumnSpan(tableLayoutPanel1.GetControlFromPosition(0, 0), 3);
            SetAcquireGraphInteractionModes();
        }

        #endregion Constructor


        #region BaseNodeGui Overrides

        /// <summary>Update the GUI based on the new settings object retrieved from the logic.</summary>
        protected override void SetSettings_OnGuiThread()
        {
            #region Update Graph Settings

            lock (logic.ssLock)
            {
                // Settings keep the channel 0-based and the box shows it 1-based, so Channel 4
                // appears as "5".
                ChannelSelectionComboBox.Text = (logic.settings.Channel + 1).ToString();
                AutoScaleCheckBox.Checked = logic.settings.AutoScale;
                // This range from 0 to MaxYValue lasts only until PlotFrequencies sets its own
                // range on the next redraw.
                Plot3ScatterGraph.YAxes[0].Range = new Range(0, logic.settings.MaxYValue);
            }

            #endregion Update Graph Settings

        }

        /// <summary> Sets up the plots. Preparing them to receive data
        /// </summary>
        protected override void UpdateDisplay_OnGuiThread()
        {
            int channel;

            lock (logic.ssLock)
            {
                // Only the channel is copied here. UpdateChannelSelector may still replace it with
                // the first active channel.
                channel = logic.settings.Channel;
            }

            lock (logic.dataLock)
            {
                // Runs before plotting so the channel drawn is one that the box lists.
                channel = UpdateChannelSelector(channel);

                if (logic.FrequencyData != null)
                {
                    PlotFrequencies(logic.FrequencyData, channel);
                    UpdatePhaseCursors();
                }
                else
                {
                    // no data: remove all plots
                    while (Plot3ScatterGraph.Plots.Count != 0)
                    {
                        // Plots are removed from the end and disposed one at a time until none
                        // remain.
                        ScatterPlot lastSpikesPlot = Plot3ScatterGraph.Plots[Plot3ScatterGraph.Plots.Count - 1];
                        Plot3ScatterGraph.Plots.Remove(lastSpikesPlot);
                        lastSpikesPlot.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Plot the Cumulative Frequency Graph
        /// </summary>
        /// <param name="spikeFrequencies">Spike frequency data</param>
        /// <param name="channel">channel number</param>
        private void PlotFrequencies(TypeCumulativeSpikeFrequencyData spikeFrequencies, int channel)
        {
            // Returns before clearing, so the previous plots stay on screen when there is no data.
            if (spikeFrequencies.Data == null)
            {
                return;
            }

            var numSpikes = spikeFrequencies.Data.NumPoints(channel);

            // All plots are rebuilt so that their count matches this channel's cluster count.
            while (Plot3ScatterGraph.Plots.Count != 0)
            {
                ScatterPlot lastSpikesPlot = Plot3ScatterGraph.Plots[Plot3ScatterGraph.Plots.Count - 1];
                Plot3ScatterGraph.Plots.Remove(lastSpikesPlot);
                lastSpikesPlot.Dispose();
            }

            // Starts at -1, so plot index is cluster + 1. With 3 clusters there are 4 plots,
            // indexed 0 to 3.
            for (int cluster = -1; cluster < spikeFrequencies.NumClusters(channel); cluster++)
            {
                ScatterPlot spikesPlot = new ScatterPlot();
                spikesPlot.XAxis = xAxis3;  // set these before we change the ranges so that start off small
                spikesPlot.YAxis = yAxis3;
                spikesPlot.ToolTipsEnabled = true;  // enable "hover" popup tips
                spikesPlot.XAxis.Caption = xunits;
                spikesPlot.YAxis.Caption = yunits;
                                
                Plot3ScatterGraph.Plots.Add(spikesPlot);                
            }

            // Calculate the max frequency (ceilinged for better appearance) for this data
            double maxFreq = 1.0;
            // Autoscale starts from 1.0 and takes the ceiling of any larger cluster maximum, so
            // maxima of 3.2 and 7.6 give 8. MaxValue returns NaN for an empty cluster, and a NaN
            // comparison is false, so that cluster is skipped.
            lock (logic.ssLock)
            {
                if (logic.settings.AutoScale)
                {
                    for (int cluster = -1; cluster < spikeFrequencies.NumClusters(channel); cluster++)
                    {
                        double temp = MaxValue(spikeFrequencies.Data.GetFreqs(channel, cluster));
                        if (temp > maxFreq)
                        { 
                            maxFreq = Math.Ceiling(temp);
                        }
                    }
                }
                else
                {
                    // Without autoscale, the stored maximum is used as it is.
                    maxFreq = logic.settings.MaxYValue;
                }
            }
            // A fixed mode keeps the range set below from being replaced by automatic scaling.
            Plot3ScatterGraph.YAxes[0].Mode = AxisMode.Fixed;

            // Update plot's range
            if ((0 < maxFreq + 1.0) && Plot3ScatterGraph.YAxes[0].Range.Maximum != maxFreq)
            {
                // ignore plot range updates, they happen through the code
                blockEntry = true;
                // A maxFreq of 8 gives a range of 0 to 9. A NaN maximum, or one at or below -1,
                // fails the check above and leaves the range unchanged.
                Plot3ScatterGraph.YAxes[0].Range = new Range(0, maxFreq + 1);
                blockEntry = false;                
            }

            // Collects the largest converted time over all clusters, which then sets the X range.
            double maxX = 0;
            for (int cluster = -1; cluster < spikeFrequencies.NumClusters(channel); cluster++)
            {
                double[] freqTimeList = spikeFrequencies.Data.GetFreqsTime(channel, cluster);

                for (int i = 0; i < freqTimeList.Length; i++)
                {
                    switch (xunits)
                    {
                        case "minutes":
                            // Times are in milliseconds, so 90000 becomes 1.5 minutes or 90
                            // seconds.
                            freqTimeList[i] /= 60000; 
                            break;
                        case "seconds":
                            freqTimeList[i] /= 1000;
                            break;
                        case "milliseconds":
                            break;
                        default:
                            // An unknown unit aborts the whole plot partway through, after the Y
                            // range is already set.
                            throw new Exception("Wrong units.");
                    }
                    if (freqTimeList[i] > maxX)
                        maxX = freqTimeList[i];
                }

                #region Update Plot Properties
                // Colors cycle through Display.LineColors, and cluster -1 takes the first one.
                // With n colors, cluster n - 1 wraps back to the first.
                var color = Display.LineColors[(cluster + 1) % Display.LineColors.Length];

                Plot3ScatterGraph.Plots[cluster + 1].LineColor = color;
                Plot3ScatterGraph.Plots[cluster + 1].PointColor = color;
                Plot3ScatterGraph.Plots[cluster + 1].PointStyle = PointStyle.SolidCircle;
                Plot3ScatterGraph.Plots[cluster + 1].PointSize = new System.Drawing.Size(5,5);

                #endregion Update Plot Properties

                // Frequencies are fetched again here and paired with the converted times.
                Plot3ScatterGraph.Plots[cluster + 1].PlotXY(freqTimeList, spikeFrequencies.Data.GetFreqs(channel, cluster));
            }
            // Update Xaxis range
            if (0 < maxX)
            {
                // The X range runs from 0 to the latest time. When no time is positive, the X axis
                // keeps its previous range.
                Plot3ScatterGraph.XAxes[0].Mode = AxisMode.Fixed;
                Plot3ScatterGraph.XAxes[0].Range = new Range(0,  maxX);
            }
        }

        /// <summary>Updates the phase cursors. </summary>
        private void UpdatePhaseCursors()
        {
            //markers are defined in seconds
            try
            {
                // A single cursor and a single annotation are set up as templates. Each marker
                // gets clones of them, and the templates are disposed at the end.
                XYCursor markerCursor = new XYCursor();
                //  define cursor params
                markerCursor.HorizontalCrosshairMode = CursorCrosshairMode.None;  // don't offer 'free hand' movements
                markerCursor.LabelVisible = false;
                markerCursor.LineStyle = LineStyle.Solid;
                markerCursor.LineWidth = 3;
                markerCursor.Color = System.Drawing.Color.Goldenrod;  // defines line graph, text fonts, etc.
                markerCursor.SnapMode = CursorSnapMode.NearestPoint;
                //marker starting position (i.e. beginning of recording)
                markerCursor.XPosition = 0.0;
                //create marker annotation
                XYPointAnnotation markerAnnotation = new XYPointAnnotation();
                markerAnnotation.CaptionForeColor = System.Drawing.Color.Goldenrod;
                markerAnnotation.ArrowVisible = false;
                markerAnnotation.CaptionVisible = true;
                markerAnnotation.CaptionZOrder = AnnotationZOrder.PlotFront;
                markerAnnotation.CaptionAlignment = new AnnotationCaptionAlignment(BoundsAlignment.None, 0f, 0f);
                markerAnnotation.ShapeVisible = false;
                //marker annotation starting position (i.e. beginning of recording)
                markerAnnotation.XPosition = 0.0;

                ScatterGraph plot = Plot3ScatterGraph;

                //clear old plot cursors and annotations --> strange workaround
                for (int ii = plot.Cursors.Count, i = 0; i < ii; i++)
                {
                    // Cursors and annotations are added in pairs below, so each pass removes one
                    // of each from the front.
                    XYCursor xycDel = plot.Cursors[0];
                    plot.Cursors.Remove(xycDel);
                    xycDel.Dispose();
                    xycDel = null;

                    XYAnnotation xycAnDel = plot.Annotations[0];
                    plot.Annotations.Remove(xycAnDel);
                    xycAnDel.Dispose();
                    xycAnDel = null;
                }

                //create plot cursors with markers from file
                lock (logic.ssLock)
                for (int i = 0; i < logic.settings.PhaseMarkersList.List.Count; i++)
                {
                    // Marker times are held in seconds. 90 s becomes 90000 for milliseconds, or
                    // 1.5 for minutes, and any unit other than seconds or milliseconds is treated
                    // as minutes.
                    double time = xunits == "seconds" ? logic.settings.PhaseMarkersList.List[i].TimeStamp_secs : xunits == "milliseconds" ? logic.settings.PhaseMarkersList.List[i].TimeStamp_secs * 1000 : logic.settings.PhaseMarkersList.List[i].TimeStamp_secs/60;
                    markerCursor.XPosition = time;
                    // The template keeps being moved for the next marker, so each added cursor is
                    // a separate clone.
                    plot.Cursors.Add((XYCursor)markerCursor.Clone());

                    markerAnnotation.XAxis = plot.XAxes[0];
                    markerAnnotation.YAxis = plot.YAxes[0];
                    // The caption sits at the marker's X position at the top of the current Y
                    // range.
                    markerAnnotation.SetPosition(markerCursor.XPosition, plot.YAxes[0].Range.Maximum);
                    markerAnnotation.Caption = "  " + logic.settings.PhaseMarkersList.List[i].PhaseName;

                    plot.Annotations.Add((XYAnnotation)markerAnnotation.Clone());
                }

                // move X-axis when a new marker is inserted
                lock (logic.ssLock)
                {
                    // When a marker has just been added, the X maximum grows by a fifth, so 0 to
                    // 10 becomes 0 to 12. The flag is then cleared, so this happens once per new
                    // marker.
                    if (plot.Cursors.Count > 0 && logic.settings.NewMarker)
                    {
                        plot.XAxes[0].Range = new Range(plot.XAxes[0].Range.Minimum,
                            plot.XAxes[0].Range.Maximum + plot.XAxes[0].Range.Maximum * 0.2);
                        logic.settings.NewMarker = false;
                    }
                }

                plot.PanXY(0.0f, 0.0f); //refresh screen
                markerCursor.Dispose();
                markerCursor = null;
                markerAnnotation.Dispose();
                markerAnnotation = null;
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so a display update never throws from here.
                PDebug.Tag("Problem updating phase cursors. " + ex.Message);
            }

        }

        #endregion

        private void Plot3ScatterGraph_CursorChanged(object sender, EventArgs e)
        {
            ScatterGraph plot = sender as ScatterGraph;
            int count;
            lock (logic.ssLock)
            {
                count = logic.settings.PhaseMarkersList.List.Count;
            }
            // Acts only when the number of cursors equals the number of markers. Events raised
            // while the cursors are being rebuilt are ignored.
            if (count != plot.Cursors.Count)
                return;

            lock (logic.ssLock)
            {

                for (int i = 0; i < plot.Cursors.Count; i++)
                {
                    double time = logic.settings.PhaseMarkersList.List[i].TimeStamp_secs;
                    // The cursor position is converted back to seconds, so 1.5 minutes becomes 90
                    // s and 90000 ms also becomes 90 s.
                    double xPos = xunits == "seconds" ? plot.Cursors[i].XPosition : xunits == "milliseconds" ? plot.Cursors[i].XPosition / 1000 : plot.Cursors[i].XPosition * 60;

                    if (time != (xPos))
                    {
                        // Only the first cursor that differs from its stored time is moved, one
                        // marker per event.
                        MoveMarker(time, xPos);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the marker by its old time. If several match, the last one wins, and if none
        /// match, the index stays 0.
        /// </summary>
        private void MoveMarker(double prevTime_secs, double newTime_secs)
        {
            int index = 0;

            int channel;
            lock (logic.ssLock)
            {
                foreach (PhaseMarker pm in logic.settings.PhaseMarkersList.List)
                {
                    if (pm.TimeStamp_secs == prevTime_secs)
                        index = logic.settings.PhaseMarkersList.List.IndexOf(pm);
                }
            }
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                // Times are passed in seconds together with the current channel.
                logic.MovePhaseMarker(prevTime_secs, newTime_secs, channel, index);
            }
        }

        /// <summary>Calculates maximum value of an array</summary>
        private double MaxValue(double[] values)
        {
            // Returns NaN for null or empty input, and a comparison in PlotFrequencies then
            // ignores that NaN.
            if (values == null || values.Length == 0)
            {
                return double.NaN;
            }
            double max = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > max)
                {
                    max = values[i];
                }
            }
            return max;
        }

        /// <summary>
        /// Leaving the box, choosing an item and pressing Return all go through ProcessNewChannel.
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

        private void ProcessNewChannel()
        {
            int temp;

            bool result = int.TryParse(ChannelSelectionComboBox.Text, out temp);

            int channel;

            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
            }
            // Bad or out-of-range text is replaced by the stored channel, shown 1-based.
            if (!result || temp < minChannel || temp > maxChannel)
            {
                lock (logic.ssLock)
                {
                    ChannelSelectionComboBox.Text = (channel + 1).ToString();
                }
                return;
            }

            // A change is stored 0-based, so "12" becomes Channel 11, and the display is then
            // redrawn and the change announced.
            if (channel != temp - 1)
            {
                lock (logic.ssLock)
                {
                    logic.settings.Channel = temp - 1;
                }
                UpdateDisplay();
                FireSettingsChanged();
            }
        }

        /// <summary>
        /// Rebuilds the box items from ActiveChannels_cpy, but only when the set of listed channels
        /// differs from it. It returns the channel, which may have been moved to the first active
        /// one.
        /// </summary>
        private int UpdateChannelSelector(int channel)
        {
            bool[] isSelectedChannels;
            lock (logic.ssLock)
            {
                // Without an active-channel list, the box and the channel are left as they are.
                if (logic.settings.ActiveChannels_cpy == null)
                    return channel;
                isSelectedChannels = logic.settings.ActiveChannels_cpy;
            }
            lock (ChannelSelectionComboBox)
            {
                bool isChanged = false;

                // Stops at the first mismatch in either direction: an inactive channel that is
                // listed, or an active channel that is not.
                for (int i = 0; i < isSelectedChannels.Length; i++)
                {
                    if (!isSelectedChannels[i])
                    {
                        if (ChannelSelectionComboBox.Items.Contains(i + 1))
                        {
                            isChanged = true;
                            break;
                        }
                    }
                    else if (!ChannelSelectionComboBox.Items.Contains(i + 1))
                    {
                        isChanged = true;
                        break;
                    }
                }

                if (isChanged)
                {
                    ChannelSelectionComboBox.Items.Clear();
                    // Items are added as 1-based integers, which is what the Contains checks above
                    // look for.
                    for (int i = 0; i < isSelectedChannels.Length; i++)
                    {
                        if (isSelectedChannels[i])
                        {
                            ChannelSelectionComboBox.Items.Add(i + 1);
                        }
                    }
                }

                // When no channel is active, the channel is kept even though it is not listed.
                if (ChannelSelectionComboBox.Items.Count > 0)
                {
                    // Make sure the channel in ChannelSelectionComboBox exists in the list
                    if (!ChannelSelectionComboBox.Items.Contains(channel + 1))
                    {
                        lock (logic.ssLock)
                        {
                            // With active channels 3 and 7 and stored Channel 4 (shown as "5"),
                            // Channel becomes 2 and the box selects "3". The selection event that
                            // follows sees no change.
                            logic.settings.Channel = int.Parse(ChannelSelectionComboBox.Items[0].ToString()) - 1;
                            channel = logic.settings.Channel;
                        }
                        ChannelSelectionComboBox.SelectedIndex = 0;
                    }
                }
            }

            return channel;
        }

        protected override void FlushModifications_OnGuiThread()
        {
            // Text still pending in the channel box is applied before the settings are flushed.
            ProcessNewChannel();
        }

        private void SpikeFreqCaptureImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // A clipboard failure is logged instead of thrown.
                Plot3ScatterGraph.ToClipboard();
            }
            catch (Exception ex)
            {
                PDebug.Tag(this, ex.Message);
            }
        }

        private void Plot3ScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            int delta = e.Delta;

            bool[] activeChannels;
            int channel;
            lock (logic.ssLock)
            {
                activeChannels = logic.settings.ActiveChannels_cpy;
                channel = logic.settings.Channel;
            }
            // The wheel can only step through channels once an active-channel list exists.
            if (activeChannels == null)
                return;

            int neededChannelUp = channel;
            int neededChannelDown = channel;

            // get nearest active channels
            for (int i = channel - 1; i >= 0; i--)
            {
                if (activeChannels[i])
                {
                    neededChannelUp = i;
                    break;
                }
            }
            for (int i = channel + 1; i < activeChannels.Length; i++)
            {
                if (activeChannels[i])
                {
                    neededChannelDown = i;
                    break;
                }
            }

            // A positive delta moves to the nearest lower active channel and a negative one to the
            // nearest higher. With 0-based active channels 2, 5 and 9 and channel 5 selected, up
            // gives 2 and down gives 9. When no channel lies in that direction, the channel stays.
            channel = delta > 0 ? neededChannelUp : neededChannelDown;

            // The 1-based text is written first, because ProcessNewChannel reads and validates it
            // from the box.
            ChannelSelectionComboBox.Text = (channel + 1).ToString();
            ProcessNewChannel();
        }

        private void SetAcquireGraphInteractionModes()
        {
            // DragCursor lets the phase-marker cursors be moved, and EditRange lets the user type
            // axis limits.
            Plot3ScatterGraph.InteractionMode = GraphInteractionModes.None |
                                      GraphInteractionModes.ZoomX |
                                      GraphInteractionModes.ZoomY |
                                      GraphInteractionModes.ZoomAroundPoint |
                                      GraphInteractionModes.PanX |
                                      GraphInteractionModes.PanY |
                                      GraphInteractionModes.DragCursor |
                                      GraphInteractionModes.EditRange;
        }


        /// <summary>
        /// True only while PlotFrequencies sets the Y range, so that change made by code is not
        /// saved as MaxYValue.
        /// </summary>
        bool blockEntry = false;
        private void AutoScaleCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.AutoScale = AutoScaleCheckBox.Checked;
                if (!logic.settings.AutoScale)
                {
                    // Turning autoscale off freezes the maximum now on screen, so later plots keep
                    // the same top.
                    logic.settings.MaxYValue = Plot3ScatterGraph.YAxes[0].Range.Maximum;
                }
            }
            FireSettingsChanged();
        }

        private void Plot3ScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
        {
            // Only user zooms or range edits reach this point, and their maximum becomes the
            // stored MaxYValue.
            if (blockEntry)
                return;

            lock (logic.ssLock)
            {
                logic.settings.MaxYValue = e.YAxis.Range.Maximum;
            }
            FireSettingsChanged();
        }
    }
}
