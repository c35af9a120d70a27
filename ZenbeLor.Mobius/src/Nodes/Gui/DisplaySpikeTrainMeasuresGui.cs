/*
 * Plots spike frequency against time for one channel on a single scatter graph, with one plot per
 * cluster, and overlays one draggable cursor and label per phase marker. A refresh from the base
 * class reads the channel under ssLock, then under dataLock reconciles the channel list with the
 * active-channel flags, replots the clusters and rebuilds the cursors in that order. Every way of
 * picking a channel (list choice, Enter, leaving the box, a flush or the mouse wheel) goes through
 * ProcessNewChannel, which validates the 1-based text, stores it 0-based and triggers a refresh.
 * Dragging a cursor raises CursorChanged, which finds the one cursor whose minute position no
 * longer matches its marker's seconds and hands the move to the logic.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using ZenbeLor.Mobius.Logic;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    /// <summary>
    /// Node view for the spike-frequency chart; all state it shares with the node is read or
    /// written under logic.ssLock (settings) or logic.dataLock (FrequencyData).
    /// </summary>
    public class DisplaySpikeTrainMeasuresGui : BaseNodeGui
    {
        /// <summary>
        /// The selector shows channels 1-based within minChannel..maxChannel, while
        /// settings.Channel holds them 0-based.
        /// </summary>
        private const int numChannels = 64;
        private const int minChannel = 1;
        private const int maxChannel = 64;
        private const double alpha = 0.05;//p-value to calculate confidence intervals for histograms
        private const double rawMarginFactor = 0.35;
        private const double spikesMarginFactor = 1.1;
        /// <summary>
        /// Set only by the constructors that take a node; every settings access below goes through
        /// it under ssLock.
        /// </summary>
        private readonly DisplaySpikeTrainMeasuresNode logic = null;
        private double[] spikesMinYValue = new double[numChannels];
        private double[] spikesMaxYValue = new double[numChannels];
        private double[] rawAbsMaxYValue = new double[numChannels];
        private ComboBox ChannelSelectionComboBox;
        private Label label1;
        private Panel ChartsPanel;
        private TableLayoutPanel tableLayoutPanel1;
        private ContextMenuStrip SpikeFreqContextMenuStrip;
        private System.ComponentModel.IContainer components;
        private ToolStripMenuItem SpikeFreqCaptureImageToolStripMenuItem;
        private ContextMenuStrip ExtractedSpikesContextMenuStrip;
        private ContextMenuStrip RawDataContextMenuStrip;
        private ToolStripMenuItem SpikesToolStripMenuItem;
        private ToolStripMenuItem RawDataToolStripMenuItem;
        private Panel ControlsPanel;
        private ScatterGraph Plot3ScatterGraph;
        private ScatterPlot scatterPlot3;
        private XAxis xAxis3;
        private YAxis yAxis3;
        private Panel panel2;

        /// <summary>
        /// Builds no controls and leaves logic null, so the other members are only usable on
        /// instances built with a node.
        /// </summary>
        public DisplaySpikeTrainMeasuresGui()
        {
        }

        public DisplaySpikeTrainMeasuresGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // logic must be set before SetSettings, and the controls must exist before it, because
            // it writes the channel into the combo box.
            logic = (DisplaySpikeTrainMeasuresNode)nodeLogic;
            InitializeComponent();
            SetSettings();
            Plot3ScatterGraph.PlotAreaColor = (logic.ProtocolSettings).ChartBackColor;
            // Cell (0,0) holds panel2 with the graph; spanning all three 33% columns lets the
            // graph fill the table's full width.
            tableLayoutPanel1.SetColumnSpan(tableLayoutPanel1.GetControlFromPosition(0, 0), 3);
        }

        /// <summary>
        /// Same as the node constructor, but replaces the graph caption with version and the Y axis
        /// caption with units.
        /// </summary>
        public DisplaySpikeTrainMeasuresGui(BaseNodeLogic nodeLogic, string version, string units)
            : base(nodeLogic)
        {
            logic = (DisplaySpikeTrainMeasuresNode)nodeLogic;
            InitializeComponent();
            SetSettings();
            Plot3ScatterGraph.PlotAreaColor = (logic.ProtocolSettings).ChartBackColor;
            Plot3ScatterGraph.Caption = version;
            Plot3ScatterGraph.YAxes[0].Caption = units;
            tableLayoutPanel1.SetColumnSpan(tableLayoutPanel1.GetControlFromPosition(0, 0), 3);
        }

        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                // Stored 0-based, shown 1-based: Channel 4 appears as "5".
                ChannelSelectionComboBox.Text = (logic.settings.Channel + 1).ToString();
            }
        }

        protected override void UpdateDisplay_OnGuiThread()
        {
            //lock scope of ssLock to get channel number
            int channel;
            // The channel is copied out and ssLock released before dataLock is taken;
            // UpdateChannelSelector later takes ssLock inside dataLock.
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
            }

            lock (logic.dataLock)
            {
                // The selector may switch to another channel when the stored one is no longer
                // active, so the returned value is what gets plotted.
                channel = UpdateChannelSelector(channel);
                if (logic.FrequencyData != null)//if frequency data calculated
                {
                    PlotFrequencies(logic.FrequencyData, channel);

                    // Cursors are rebuilt after plotting because labels sit at the new Y maximum
                    // and a new marker widens the X range PlotFrequencies just set.
                    UpdatePhaseCursors();
                }//end if frequency data calculated
                else//else clear displays
                {
                    // Without data every plot is removed and disposed, last first; cursors and
                    // labels stay as they were.
                    while (Plot3ScatterGraph.Plots.Count > 0)
                    {
                        ScatterPlot lastScatterPlot = Plot3ScatterGraph.Plots[Plot3ScatterGraph.Plots.Count - 1];
                        Plot3ScatterGraph.Plots.Remove(lastScatterPlot);
                        lastScatterPlot.Dispose();
                    }
                }
            }//end lock(logic.dataLock)
        }

        /// <summary>
        /// Rebuilds one plot per cluster plus one for cluster -1, so the plot for a cluster is at
        /// index cluster + 1, then sets fixed axis ranges and plots each cluster's frequencies
        /// against time in minutes.
        /// </summary>
        private void PlotFrequencies(TypeCumulativeSpikeFrequencyData spikeFrequencies, int channel)
        {
            if (spikeFrequencies.Data == null)
            {
                return;
            }
            int numSamps = spikeFrequencies.Data.NumPoints(channel);

            //first clear all the old data off the graphs
            while (Plot3ScatterGraph.Plots.Count > 0)
            {
                ScatterPlot lastScatterPlot = Plot3ScatterGraph.Plots[Plot3ScatterGraph.Plots.Count - 1];
                Plot3ScatterGraph.Plots.Remove(lastScatterPlot);
                lastScatterPlot.Dispose();
            }

            //create a new plot for each cluster +1 for invalid spikes
            for (int plot = -1; plot < spikeFrequencies.NumClusters(channel); plot++)
            {
                ScatterPlot p = new ScatterPlot();
                p.XAxis = xAxis3;
                p.YAxis = yAxis3;
                p.ToolTipsEnabled = true;
                Plot3ScatterGraph.Plots.Add(p);
            }

            //first pass though data to set Y scale
            double maxYVal = 1;
            // The Y maximum starts at 1 and takes the ceiling of the largest frequency: cluster
            // maxima 3.2 and 7.6 give 8 and a range of 0 to 9. Empty clusters yield NaN from
            // MaxValue, which never compares greater, so they are ignored.
            for (int cluster = -1; cluster < spikeFrequencies.NumClusters(channel); cluster++)
            {
                double maxDataVal = MaxValue(spikeFrequencies.Data.GetFreqs(channel,cluster));
                if (maxDataVal > maxYVal)
                {
                    maxYVal = Math.Ceiling(maxDataVal);
                }
            }//end first pass though data to set Y scale
            ((Axis)Plot3ScatterGraph.YAxes[0]).Mode = AxisMode.Fixed;
            if (0d < maxYVal + 1d)
            {
                ((Scale)Plot3ScatterGraph.YAxes[0]).Range = new NationalInstruments.UI.Range(0d, maxYVal + 1d);
            }
            //end set y scale

            double maxXdata = 0d;
            //now set the plot data
            for (int cluster = -1; cluster < spikeFrequencies.NumClusters(channel); cluster++)
            {
                // Times arrive in milliseconds and are divided in place: 90000 ms becomes 1.5
                // minutes; maxXdata keeps the largest converted time across clusters.
                double[] tampedData = spikeFrequencies.Data.GetFreqsTime(channel, cluster);
                for (int index = 0; index < tampedData.Length; index++)
                {
                    tampedData[index] = tampedData[index] / (1000d * 60d);//conversion from ms to mins
                    if (tampedData[index] > maxXdata)
                    {
                        maxXdata = tampedData[index];
                    }
                }
                // Colour is picked by plot index modulo the palette length, so cluster -1 always
                // gets the first colour and colours repeat once clusters outnumber the palette.
                System.Drawing.Color color = Magic.Display.LineColors[(cluster + 1) % Magic.Display.LineColors.Length];
                Plot3ScatterGraph.Plots[cluster + 1].LineColor = color;
                Plot3ScatterGraph.Plots[cluster + 1].PointColor = color;
                Plot3ScatterGraph.Plots[cluster + 1].PointStyle = PointStyle.SolidCircle;
                Plot3ScatterGraph.Plots[cluster + 1].PointSize = new System.Drawing.Size(5, 5);
                Plot3ScatterGraph.Plots[cluster + 1].PlotXY(tampedData, spikeFrequencies.Data.GetFreqs(channel, cluster));
            }//end now set plot data
            //don't update time scale if no data has been added
            if (0d < maxXdata)
            {
                ((Axis)Plot3ScatterGraph.XAxes[0]).Mode = AxisMode.Fixed;
                ((Scale)Plot3ScatterGraph.XAxes[0]).Range = new NationalInstruments.UI.Range(0d, maxXdata);
            }
        }//end PlotFrequencies

        /// <summary>
        /// Replaces all cursors and annotations with one cloned cursor and label per phase marker,
        /// then widens the X range once when a marker has just been added. Any exception is logged
        /// and not rethrown, so a failure leaves the graph partly rebuilt.
        /// </summary>
        private void UpdatePhaseCursors()
        {
            try
            {
                // Template only: each marker gets a clone, so the same object can be repositioned
                // for every marker and disposed at the end.
                XYCursor phaseCursor = new XYCursor();
                #region set default phase cursor properties
                phaseCursor.HorizontalCrosshairMode = CursorCrosshairMode.None;
                phaseCursor.LabelVisible = false;
                phaseCursor.LineStyle = LineStyle.Solid;
                phaseCursor.LineWidth = 3;
                phaseCursor.Color = System.Drawing.Color.Goldenrod;
                phaseCursor.SnapMode = CursorSnapMode.ToPlot;
                phaseCursor.XPosition = 0d;
                #endregion

                //default label properties
                XYPointAnnotation phaseLabel = new XYPointAnnotation();
                phaseLabel.CaptionForeColor = System.Drawing.Color.Goldenrod;
                phaseLabel.ArrowVisible = false;
                phaseLabel.CaptionVisible = true;
                phaseLabel.CaptionZOrder = AnnotationZOrder.AboveGridAndAxisAndPlot;
                phaseLabel.CaptionAlignment = new AnnotationCaptionAlignment(BoundsAlignment.None, 0f, 0f);
                phaseLabel.ShapeVisible = false;
                phaseLabel.XPosition = 0;

                ScatterGraph gui = Plot3ScatterGraph;

                #region clear old phase markers
                int numMarkers = 0;

                // The count is captured first because it shrinks during removal; index 0 is taken
                // each time, and each cursor is assumed to be paired with the annotation at the
                // same position.
                int prevMarkers = gui.Cursors.Count;
                for (int index = 0; index < prevMarkers; index++)
                {
                    XYCursor oldCursor = gui.Cursors[0];
                    gui.Cursors.Remove(oldCursor);
                    oldCursor.Dispose();
                    oldCursor = null;

                    XYAnnotation oldAnnot = gui.Annotations[0];
                    gui.Annotations.Remove(oldAnnot);
                    oldAnnot.Dispose();
                    oldAnnot = null;
                }
                #endregion

                lock (logic.ssLock)
                {
                numMarkers = logic.settings.PhaseMarkersList.List.Count;
                for (int phase = 0; phase < numMarkers; phase++)
                {
                    // Marker time in seconds divided by 60 matches the minute-based X axis: 150 s
                    // sits at 2.5 minutes.
                    phaseCursor.XPosition = logic.settings.PhaseMarkersList.List[phase].TimeStamp_secs / 60;//convert to minutes for scatter plot data
                    gui.Cursors.Add((XYCursor)phaseCursor.Clone());
                    phaseLabel.XAxis = gui.XAxes[0];
                    phaseLabel.YAxis = gui.YAxes[0];
                    // Labels are pinned to the top of the Y range that PlotFrequencies has just
                    // fixed.
                    phaseLabel.SetPosition((logic.settings.PhaseMarkersList.List[phase].TimeStamp_secs / 60), gui.YAxes[0].Range.Maximum);
                    phaseLabel.Caption = "  " + logic.settings.PhaseMarkersList.List[phase].PhaseName;
                    gui.Annotations.Add((XYAnnotation)phaseLabel.Clone());
                }
                }
                //if this is a new marker and if there is a maker that can be moved, make space for phase name on new marker
                lock (logic.ssLock)
                {
                    // NewMarker is a one-shot request: the X maximum grows by 20% (0 to 10 becomes
                    // 0 to 12) to leave room for the new label, and clearing the flag stops later
                    // refreshes from widening it again.
                    if ((gui.Cursors.Count > 0) && (logic.settings.NewMarker))
                    {
                        ((Scale)gui.XAxes[0]).Range = new Range(gui.XAxes[0].Range.Minimum, gui.XAxes[0].Range.Maximum + (gui.XAxes[0].Range.Maximum * 0.2d));
                        logic.settings.NewMarker = false;
                    }
                }

                // Only the clones stay on the graph; the templates are released here.
                phaseCursor.Dispose();
                phaseCursor = null;

                phaseLabel.Dispose();
                phaseLabel = null;
            }
            catch (Exception e)
            {
                ZenbeLor.Tools.Diagnostics.PDebug.Tag("Problem updating phase cursors. " + e.Message);
            }
        }//end UpdatePhaseCursors

        /// <summary>
        /// Fires both for drags and while cursors are being rebuilt. A count mismatch with the
        /// marker list means a rebuild is in progress, so nothing is moved.
        /// </summary>
        private void Plot3ScatterGraph_CursorChanged(object sender, EventArgs e)
        {
            ScatterGraph graph = sender as ScatterGraph;
            lock (logic.ssLock)//verify that phase marker lists have the same length
            {
                //if phase list and cursors are different lengths, new cursors are being added, no change has been made to the cursors, return.
                if (logic.settings.PhaseMarkersList.List.Count != graph.Cursors.Count)
                {
                    return;
                }
            }

            //otherwise, probe cursors for change in time stamp

            lock (logic.ssLock)//lock while examining new timestamps
            {
                // The first cursor whose minute position differs from its marker's seconds/60 is
                // treated as the dragged one and converted back to seconds (2.75 min becomes 165
                // s); only one marker moves per event. MoveMarker takes ssLock again, which is
                // allowed because lock is re-entrant on the same thread.
                for (int i = 0; i < graph.Cursors.Count; i++)//there should never be more cursors than actual phase markers
                {
                    if (logic.settings.PhaseMarkersList.List[i].TimeStamp_secs / 60 != graph.Cursors[i].XPosition)
                    {
                        MoveMarker(logic.settings.PhaseMarkersList.List[i].TimeStamp_secs, (graph.Cursors[i].XPosition * 60));//find out of sync cursor and move it
                        break;
                    }
                }
            }//end lock to examine new timestamps
        }//end Plot3ScatterGraph_CursorChanged

        /// <summary>
        /// Finds the marker's index by exact time equality (the last match wins if times repeat; it
        /// stays 0 if none match) and asks the logic to move it on the current channel, as a manual
        /// edit would.
        /// </summary>
        private void MoveMarker(double prevTime_secs, double newTime_secs)
        {
            int index = 0;//find index of selected marker
            lock (logic.ssLock)
            {
                foreach (PhaseMarkers.PhaseMarker pm in logic.settings.PhaseMarkersList.List)
                {
                    if (pm.TimeStamp_secs == prevTime_secs)
                    {
                        index = logic.settings.PhaseMarkersList.List.IndexOf(pm);
                    }
                }
            }

            int channel;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
                logic.MovePhaseMarker(prevTime_secs, newTime_secs, channel, index);//call logic.MovePhasemarker as though manual edit was made
            }
        }//end MoveMarker

        /// <summary>
        /// Returns the maximum value in the array, or double.NaN if the array is null or empty.
        /// </summary>
        /// <param name="values">An array of doubles, each differnet from double.NaN.</param>
        private double MaxValue(double[] values)
        {
            if ((values == null) || (values.Length == 0))
            {
                return double.NaN;
            }
            double maxValue = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > maxValue)
                {
                    maxValue = values[i];
                }
            }
            return maxValue;
        }//end MaxValue

        /// <summary>
        /// Designer layout: the graph sits in panel2 at cell (0,0) of the table, and the controls
        /// panel is docked at the bottom with a combo box preloaded with the strings "1" to "64".
        /// Wires the combo's select, leave and key events, the graph's wheel and cursor events, and
        /// the capture menu item.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ChannelSelectionComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ChartsPanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.Plot3ScatterGraph = new NationalInstruments.UI.WindowsForms.ScatterGraph();
            this.SpikeFreqContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SpikeFreqCaptureImageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scatterPlot3 = new NationalInstruments.UI.ScatterPlot();
            this.xAxis3 = new NationalInstruments.UI.XAxis();
            this.yAxis3 = new NationalInstruments.UI.YAxis();
            this.RawDataContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.RawDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ExtractedSpikesContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SpikesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ControlsPanel = new System.Windows.Forms.Panel();
            this.contentPanel.SuspendLayout();
            this.ChartsPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Plot3ScatterGraph)).BeginInit();
            this.SpikeFreqContextMenuStrip.SuspendLayout();
            this.RawDataContextMenuStrip.SuspendLayout();
            this.ExtractedSpikesContextMenuStrip.SuspendLayout();
            this.ControlsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.ChartsPanel);
            this.contentPanel.Controls.Add(this.ControlsPanel);
            this.contentPanel.Size = new System.Drawing.Size(548, 196);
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
            // ChartsPanel
            // 
            this.ChartsPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ChartsPanel.Controls.Add(this.tableLayoutPanel1);
            this.ChartsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ChartsPanel.Location = new System.Drawing.Point(0, 0);
            this.ChartsPanel.Name = "ChartsPanel";
            this.ChartsPanel.Size = new System.Drawing.Size(548, 170);
            this.ChartsPanel.TabIndex = 16;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33332F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(546, 168);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.Plot3ScatterGraph);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(3, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(175, 162);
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
            this.Plot3ScatterGraph.Size = new System.Drawing.Size(175, 162);
            this.Plot3ScatterGraph.TabIndex = 11;
            this.Plot3ScatterGraph.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            this.xAxis3});
            this.Plot3ScatterGraph.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {
            this.yAxis3});
            this.Plot3ScatterGraph.PlotAreaMouseWheel += new System.Windows.Forms.MouseEventHandler(this.Plot3ScatterGraph_PlotAreaMouseWheel);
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
            this.xAxis3.Caption = "Time (minutes)";
            this.xAxis3.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.xAxis3.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.xAxis3.MajorDivisions.GridVisible = true;
            // 
            // yAxis3
            // 
            this.yAxis3.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.yAxis3.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
            this.yAxis3.MajorDivisions.GridVisible = true;
            this.yAxis3.Mode = NationalInstruments.UI.AxisMode.Fixed;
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
            // 
            // ControlsPanel
            // 
            this.ControlsPanel.Controls.Add(this.label1);
            this.ControlsPanel.Controls.Add(this.ChannelSelectionComboBox);
            this.ControlsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ControlsPanel.Location = new System.Drawing.Point(0, 170);
            this.ControlsPanel.Name = "ControlsPanel";
            this.ControlsPanel.Size = new System.Drawing.Size(548, 26);
            this.ControlsPanel.TabIndex = 2;
            // 
            // DisplaySpikeTrainMeasuresGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(548, 223);
            this.Name = "DisplaySpikeTrainMeasuresGui";
            this.Size = new System.Drawing.Size(548, 223);
            this.Controls.SetChildIndex(this.contentPanel, 0);
            this.contentPanel.ResumeLayout(false);
            this.ChartsPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Plot3ScatterGraph)).EndInit();
            this.SpikeFreqContextMenuStrip.ResumeLayout(false);
            this.RawDataContextMenuStrip.ResumeLayout(false);
            this.ExtractedSpikesContextMenuStrip.ResumeLayout(false);
            this.ControlsPanel.ResumeLayout(false);
            this.ControlsPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        private void ChannelSelectionComboBox_Leave(object sender, EventArgs e)
        {
            ProcessNewChannel();
        }

        private void ChannelSelectionComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ProcessNewChannel();
        }

        /// <summary>
        /// Only Enter commits typed text; other keys just edit until the box loses focus or
        /// modifications are flushed.
        /// </summary>
        private void ChannelSelectionComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                ProcessNewChannel();
            }
        }

        /// <summary>
        /// Parses the box text as a 1-based channel checked against the fixed 1..64 bounds, not the
        /// active list. On failure it rewrites the box from settings; on success it stores the
        /// 0-based value ("12" becomes Channel 11), refreshes and raises SettingsChanged only when
        /// the channel actually changed.
        /// </summary>
        private void ProcessNewChannel()
        {
            int newChannel;
            bool success = int.TryParse(ChannelSelectionComboBox.Text, out newChannel);
            int channel;
            lock (logic.ssLock)
            {
                channel = logic.settings.Channel;
            }
            if (!success || ((newChannel < minChannel) || (newChannel > maxChannel)))//if channel is outside limits
            {
                lock (logic.ssLock)
                {
                    ChannelSelectionComboBox.Text = (channel + 1).ToString();//reset channel selector box
                }
                return;//return if can't parse to int
            }
            else
            {
                if (channel != (newChannel - 1))
                {
                    lock (logic.ssLock)//if a new and valid channel has been parsed
                    {
                        logic.settings.Channel = (newChannel - 1);
                    }
                    // The setting is written before UpdateDisplay so the refresh reads the new
                    // channel.
                    UpdateDisplay();//update channel
                    FireSettingsChanged();//update mobius display
                }//end if channel has changed
            }
        }

        /// <summary>
        /// Returns the channel unchanged when there are no active flags. Otherwise it rebuilds the
        /// list from the flags if any channel's membership disagrees, and falls back to the first
        /// listed channel when the current one is not listed.
        /// </summary>
        private int UpdateChannelSelector(int channel)
        {
            lock (logic.ssLock)//check for active channel flags
            {
                if (logic.settings.ActiveChannels_cpy == null)
                {
                    return channel;
                }
            }
            bool[] activeChannels;
            lock (logic.ssLock)//get active channel flags
            {
                activeChannels = logic.settings.ActiveChannels_cpy;
            }

            lock (ChannelSelectionComboBox)
            {
                bool updateChannels = false;
                #region determine if channels combo needs updating
                // Stops at the first disagreement; one is enough to trigger a full rebuild.
                for (int index = 0; index != activeChannels.Length; index++)
                {
                    if (activeChannels[index])
                    {
                        // Items added in the rebuild are boxed ints, while the designer preloads
                        // strings; Contains uses Equals, so an int never matches "5", and the
                        // first pass with flags always rebuilds.
                        if (!ChannelSelectionComboBox.Items.Contains(index + 1))
                        {
                            updateChannels = true;
                            break;
                        }
                    }
                    else
                    {
                        if (ChannelSelectionComboBox.Items.Contains(index + 1))
                        {
                            updateChannels = true;
                            break;
                        }
                    }
                }
                #endregion

                //update channel selector combo box
                if (updateChannels)
                {
                    ChannelSelectionComboBox.Items.Clear();
                    for (int index = 0; index != activeChannels.Length; index++)
                    {
                        if (activeChannels[index])
                        {
                            ChannelSelectionComboBox.Items.Add(index + 1);
                        }
                    }
                }
                if ((ChannelSelectionComboBox.Items.Count > 0) && !ChannelSelectionComboBox.Items.Contains(channel + 1))
                {
                    lock (logic.ssLock)
                    {
                        // The first listed item becomes the channel, stored 0-based (item 3 gives
                        // Channel 2). Setting SelectedIndex then raises SelectedIndexChanged, and
                        // ProcessNewChannel sees no change because settings were updated first.
                        logic.settings.Channel = Convert.ToInt32(ChannelSelectionComboBox.Items[0]) - 1;//change settings to a good channel
                        channel = logic.settings.Channel;
                    }
                    ChannelSelectionComboBox.SelectedIndex = 0;
                }
            }
            return channel;//channel to display
        }

        /// <summary>
        /// This method is called on the GUI thread from the base class
        /// after the UpdateDisplay_OnGuiThread() method has been called.
        /// It should finish any unfinished modifications to the node's
        /// associated protocol object and/or software settings object. This
        /// is the opportunity for any just-lost-focus ComboBoxs, etc. to
        /// finish processing. For example, if you need to check a ComboBox
        /// on the GUI thread, and (re)schedule something based upon ComboBox
        /// selection change, you should test/update it here.
        /// Note: If you need to set a value of the protocol object and/or
        /// software settings object, you should either lock(ssLock) and
        /// set the value here on the GUI thread, or use Invoke... and 
        /// do the locking from within the logic thread.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
            // Commits text typed into the channel box that was never confirmed with Enter or by
            // leaving the box.
            ProcessNewChannel();
        }

        /// <summary>
        /// Copies the chart image to the clipboard; clipboard or rendering errors are logged, not
        /// thrown.
        /// </summary>
        private void SpikeFreqCaptureImageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                this.Plot3ScatterGraph.ToClipboard();
            }
            catch (Exception ex)
            {
                ZenbeLor.Tools.Diagnostics.PDebug.Tag(this, ex.Message);
            }
        }

        /// <summary>
        /// A positive wheel delta moves to the nearest active channel below the current one, and
        /// zero or a negative delta to the nearest above; with none in that direction the channel
        /// stays. With 0-based active channels {2, 5, 9} and channel 5, wheel up gives 2 and wheel
        /// down gives 9. The result is written as 1-based text and committed through
        /// ProcessNewChannel.
        /// </summary>
        private void Plot3ScatterGraph_PlotAreaMouseWheel(object sender, MouseEventArgs e)
        {
            int scroll = e.Delta;

            bool[] activeChannels;
            int prevChannel;
            lock (logic.ssLock)//get active channel flags and current channel
            {
                activeChannels = logic.settings.ActiveChannels_cpy;
                prevChannel = logic.settings.Channel;
            }
            if (activeChannels == null)
            {
                return;
            }

            int newPrevChannel = prevChannel;
            int newNextChannel = prevChannel;
            for (int index = prevChannel - 1; index >= 0; index--)
            {
                if (activeChannels[index])
                {
                    newPrevChannel = index;
                    break;
                }
            }
            for (int index = prevChannel + 1; index < activeChannels.Length; index++)
            {
                if (activeChannels[index])
                {
                    newNextChannel = index;
                    break;
                }
            }
            prevChannel = (scroll > 0) ? newPrevChannel : newNextChannel;
            ChannelSelectionComboBox.Text = (prevChannel + 1).ToString();
            ProcessNewChannel();
        }//end Plot3ScatterGraph_PlotAreaMouseWheel
    }
}
