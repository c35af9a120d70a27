/*
 * Shows the evoked-response measure screen. It plots the raw trace of the selected channel from
 * the logic's data FIFO, one small trend chart per measure, and, when the shift is non-zero, the
 * shifted measures. Settings are read and written under logic.ssLock and data buffers under
 * logic.dataLock. Where both locks are needed, ssLock is taken first. User edits to shift,
 * channel, scaling and cursors change the settings, then call FireSettingsChanged and redraw the
 * charts and tables. The raw-graph axis range is cached in fields so that each new trace keeps the
 * user's zoom.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using NationalInstruments.Analysis.Math;
using NationalInstruments.DAQmx;
using System.Windows.Forms;
using System.Diagnostics;
using ZenbeLor.Mobius.Gui;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Nodes;
using ZenbeLor.Tools.Math;

namespace ZenbeLor.Mobius.Nodes.Gui {
    public partial class ExtractEPMeasuresGui : BaseNodeGui {

        // used to set all cursor measure values at once
        private double applyToAllValue = double.NaN;

        // records channel of copied measure
        private int copiedChannel = -1;

        /// <summary>
        /// The four cached limits of the raw-trace graph stay NaN until an autoscale or a user
        /// range change sets them. While any of them is NaN, PlotRawData autoscales instead of
        /// restoring a fixed range.
        /// </summary>
        private double xMinAxis = double.NaN;
        private double xMaxAxis = double.NaN;
        private double yMinAxis = double.NaN;
        private double yMaxAxis = double.NaN;

        /// <summary>
        /// Does no initialization: logic stays unset and no components are created, so only the
        /// other constructor yields a working screen.
        /// </summary>
        public ExtractEPMeasuresGui() {
        }

        /// <summary>
        /// Casts the node logic to ExtractEPMeasuresNode, so it must be passed that type or the
        /// cast throws. It builds the components before touching any control.
        /// </summary>
        public ExtractEPMeasuresGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic) {

            logic = (ExtractEPMeasuresNode)nodeLogic;

            InitializeComponent();

            // A node with no measures gets three default measures, so the measure charts and
            // tables never start empty.
            if (logic.settings.MyMeasures.NumMeasures == 0) {
				AddMeasure(EPMeasures.MeasureTypes.AmplitudePeakToPeak);
				AddMeasure(EPMeasures.MeasureTypes.SlopeLinearFit);
				AddMeasure(EPMeasures.MeasureTypes.AreaAbsolute);
            }

            // turn off the autorange option, so AxisRange will work.
            AcquiredScatterGraph.XAxes[0].Mode = AxisMode.Fixed;
            AcquiredScatterGraph.YAxes[0].Mode = AxisMode.Fixed;
            // Only cursor dragging is allowed at first. Zoom and pan are enabled by
            // SetAcquireGraphInteractionModes after the first autoscale in PlotRawData.
            AcquiredScatterGraph.InteractionMode = GraphInteractionModes.DragCursor;

            // the following triggers the chart to update when the control is loaded.
            WhichToShowComboBox.SelectedItem = 8;
            // Attached here rather than in the designer code, so leaving a cell can end an edit in
            // progress.
            EPMeasureGridView.CellMouseLeave += new DataGridViewCellEventHandler(EPMeasureGridView_CellMouseLeave);

            AcquiredScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
        }

        void EPMeasureGridView_CellMouseLeave(object sender, DataGridViewCellEventArgs e) {
            // Because the mouse is immediaty capture by the splitter's mouse down event - and the line is then draggable
            // even after the mouse is released - anyway, releasing here works for now.
            if (e.ColumnIndex != 2) return;
            EPMeasureGridView.EndEdit();
        }

        /// <summary>
        /// Cursors 3 to 5 of the raw graph and the lower measures panel belong to the shifted
        /// analysis. They are shown for any non-zero shift, negative values included, and hidden
        /// only for exactly zero.
        /// </summary>
        private void SetShiftCursorVisibility(double shift_ms) {
            if (shift_ms != 0) {
                AcquiredScatterGraph.Cursors[3].Visible = true;
                AcquiredScatterGraph.Cursors[4].Visible = true;
                AcquiredScatterGraph.Cursors[5].Visible = true;
                MeasuresSplitContainer.Panel2Collapsed = false;
            } else {
                AcquiredScatterGraph.Cursors[3].Visible = false;
                AcquiredScatterGraph.Cursors[4].Visible = false;
                AcquiredScatterGraph.Cursors[5].Visible = false;
                MeasuresSplitContainer.Panel2Collapsed = true;
            }
        }

        /// <summary>
        /// Losing focus, pressing Enter and choosing a list item all go through the same validation
        /// in UpdateShiftComboBox.
        /// </summary>
        private void ShiftComboBox_Leave(object sender, EventArgs e) {
            UpdateShiftComboBox();
        }

        private void ShiftComboBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Enter) {
                UpdateShiftComboBox();
            }
        }

        private void ShiftComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            UpdateShiftComboBox();
        }

        /// <summary>
        /// Parses the shift in milliseconds. Unparseable text is replaced with the stored value. A
        /// zero shift is refused while any paired-pulse measure exists. An unchanged value returns
        /// early. Otherwise the shift is stored, downstream recomputation is flagged, the shifted
        /// data buffer is reset, and the charts are resized and redrawn for the current channel.
        /// </summary>
        private void UpdateShiftComboBox() {
            double shift_ms;

            // validate text in ComboBox
            if (!double.TryParse(ShiftComboBox.Text, out shift_ms)) {
                // Puts back the last accepted shift so the box never shows a value that the
                // settings don't hold.
                lock (logic.ssLock) {
                    shift_ms = logic.settings.Shift_ms;
                    ShiftComboBox.Text = shift_ms.ToString();
                }
                return;
            }

            if (shift_ms == 0) {
                bool has_paired_pulse_ratio = false;
                lock (logic.ssLock) {
                    for (int rr = 0; rr < logic.settings.MyMeasures.NumMeasures; rr++) {
                        Measure m = logic.settings.MyMeasures.GetMeasure_cpy(rr);
                        // Any measure whose type value is 18 or more sets the flag that blocks a
                        // zero shift.
                        if ((int)m.Type >= 18) {
                            has_paired_pulse_ratio = true;
                            break;
                        }
                    }

                    if (has_paired_pulse_ratio) {
                        shift_ms = logic.settings.Shift_ms;
                    }
                }
                if (has_paired_pulse_ratio) {
                    MessageBox.Show("A zero 'Shift' setting will disable paired-pulse analysis.\nRemove your paired-pulse ratio measures first.");
                    // Clears the list selection so that the restored previous value is shown
                    // as free text instead of the chosen zero entry.
                    ShiftComboBox.SelectedIndex = -1;
                    ShiftComboBox.Text = shift_ms.ToString();
                    return;
                }
            }

            int channel;

            lock (logic.ssLock) {
                // has shift changed recently?
                if (logic.settings.Shift_ms == shift_ms) {
                    return;
                }

                logic.settings.Shift_ms = shift_ms;

                // The settings have changed, so recompute the data
                logic.settings.UpdateDownstream = true;

                // dataLock is taken inside ssLock here. Other code that needs both must take them
                // in the same order.
                lock (logic.dataLock) {
                    if (logic.ShiftedMeasuresData_ref != null) {
                        // The shifted results were computed with the old shift, so they are
                        // cleared and sized to the current channel and measure counts.
                        logic.ShiftedMeasuresData_ref.Reset(logic.settings.NumChannels, logic.settings.MyMeasures.NumMeasures);
                    }
                }

                // The channel is copied out so that plotting below can run without holding ssLock.
                channel = logic.settings.Channel; // will want to plot shifted data for selected channel
            }

            // Notification and all control updates happen after both locks are released.
            FireSettingsChanged();
            SetShiftCursorVisibility(shift_ms);

            MeasuresSplitContainer.Panel2Collapsed = (shift_ms == 0) ? true : false;

            ResizeMeasureCharts();
            UpdateMeasureCharts();
            PlotShiftedMeasures(channel);
        }

        /// <summary>
        /// Draws one measure's trend for one channel on the given chart, with time converted to
        /// minutes. The Y range is either fitted to this data and the optional other data set, or
        /// taken from the measure's stored YMin and YMax. It returns without drawing when the data,
        /// the channel entry or the measure index is missing.
        /// </summary>
        private void PlotCummulativeEPMeasure(CumulativeEPMeasuresData epMeasures, CumulativeEPMeasuresData epMeasuresOther, int channel, int selectedMeasure, ScatterGraph chart) {
            // if there is noting in our data queue OR the channel can't be plotted, return.
            if (epMeasures == null || epMeasures.Measures == null || epMeasures.Measures[channel] == null) {
                return;
            }

            // Guards the jagged arrays below: a measure index past NumMeasures would index beyond
            // them.
            if ((int)selectedMeasure >= epMeasures.NumMeasures) {
                return;
            }

            double[] measureTime_s = epMeasures.MeasureTimes[channel][selectedMeasure];

            if (measureTime_s == null || measureTime_s.Length == 0) return;

            // Convert to seconds to minutes - XAxis Value
            double[] measureTime_min = new double[measureTime_s.Length];
            // Measure times are in seconds, and the X axis shows minutes: 90 s becomes 1.5 min.
            for (int ii = 0; ii < measureTime_min.Length; ii++) {
                measureTime_min[ii] = measureTime_s[ii] / 60;
            }

            chart.XAxes[0].Mode = AxisMode.Fixed;
			// The X range spans the first to the last time sample, so the chart always shows the
			// whole recorded history.
			NationalIntrumentsAids.SafeSetXRange(chart, measureTime_min[0], measureTime_min[measureTime_min.Length - 1]);

            double max = double.NaN;
            double min = double.NaN;

            // measure time is given in seconds, y data given in volts
            double rangeMax, rangeMin;
            bool autoScale;
            // Takes a snapshot of the scaling settings under the lock. Drawing then proceeds
            // without holding it.
            lock (logic.ssLock) {
                autoScale = logic.settings.AutoScaleMeasures;
                rangeMax = logic.settings.MyMeasures.GetMeasure_ref((int)selectedMeasure).YMax;
                rangeMin = logic.settings.MyMeasures.GetMeasure_ref((int)selectedMeasure).YMin;
            }

            // Fitting is used when autoscale is on or when either stored limit is NaN. So a
            // measure that has never been scaled by hand still gets a fitted range.
            if (autoScale || double.IsNaN(rangeMax) || double.IsNaN(rangeMin)) {
                max = Math.Ceiling(MaxValue(epMeasures.Measures[channel][selectedMeasure]));
                min = Math.Floor(MinValue(epMeasures.Measures[channel][selectedMeasure]));

                // When other data is given for the same channel and measure, the range grows to
                // cover both, so the two sets share one scale.
                if (epMeasuresOther != null && epMeasuresOther.Measures != null &&
                    epMeasuresOther.Measures[channel] != null &&
                    epMeasuresOther.Measures[channel][(int)selectedMeasure] != null) {
                    double max2 = Math.Ceiling(MaxValue(epMeasuresOther.Measures[channel][(int)selectedMeasure]));
                    double min2 = Math.Floor(MinValue(epMeasuresOther.Measures[channel][(int)selectedMeasure]));

                    max = max >= max2 ? max : max2;
                    min = min <= min2 ? min : min2;
                }

                // Now add a bit to the ends of the range to make the graph look better
                const double borderPercent = .1d;

                // For a minimum of -2.3 and a maximum of 4.1, flooring and ceiling give -3 and 5.
                // The range is 8, the border is 0.8, and the axis becomes -3.8 to 5.8.
                double range = max - min;
                double border = borderPercent * range;

                NationalIntrumentsAids.SafeSetYRange(chart, min - border, max + border);
            }
            else {
                max = rangeMax;
                min = rangeMin;
                NationalIntrumentsAids.SafeSetYRange(chart, min, max);
            }

            // The values are cloned so that the helper below works on a copy and not on the stored
            // measure array.
            double[] plotMeasures = (double[])epMeasures.Measures[channel][(int)selectedMeasure].Clone();

            // Time and value arrays are passed together so they stay paired point for point. When
            // either result is null, the plot is cleared instead.
            MathAids.CropNans(measureTime_min, plotMeasures, out double[] measureTime_min_cropped, out double[] plotMeasures_cropped);

            if (measureTime_min_cropped != null && plotMeasures_cropped != null) {
                chart.Plots[0].PlotXY(measureTime_min_cropped, plotMeasures_cropped);
            }
            else {
                chart.Plots[0].ClearData();
            }
        }

        /// <summary>
        /// Stores the autoscale choice. Turning autoscale off freezes each chart's current Y range
        /// into its measure, so the fixed-range branch of PlotCummulativeEPMeasure shows what is on
        /// screen now.
        /// </summary>
        private void AutoScaleCheckBox_CheckedChanged(object sender, EventArgs e) {
            lock (logic.ssLock) {
                logic.settings.AutoScaleMeasures = AutoScaleCheckBox.Checked;

            if (!AutoScaleCheckBox.Checked) { //if auto-scale is NOT checked, pass ranges
                // Chart position in Panel1 is taken as the measure index, so chart order must
                // match measure order.
                for (int ii = 0; ii < MeasuresSplitContainer.Panel1.Controls.Count; ii++) {
                    Range tempRange = ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[ii]).YAxes[0].Range;
                    logic.settings.MyMeasures.GetMeasure_ref(ii).YMin = tempRange.Minimum;
                    logic.settings.MyMeasures.GetMeasure_ref(ii).YMax = tempRange.Maximum;
                }
            }
            }

            FireSettingsChanged();
        }

        /// <summary>
        /// Saves a Y-range change as the selected measure's fixed limits. The range is read from
        /// the chart at the selected measure's position in Panel1, not from the sender.
        /// </summary>
        private void newChart_YAxisRangeChanged(object sender, YAxisEventArgs e) {
            lock (logic.ssLock) {
                int selectedMeasure = logic.settings.SelectedMeasure;
                Range tempRange = ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[(int)selectedMeasure]).YAxes[0].Range;
                logic.settings.MyMeasures.GetMeasure_ref((int)selectedMeasure).YMin = tempRange.Minimum;
                logic.settings.MyMeasures.GetMeasure_ref((int)selectedMeasure).YMax = tempRange.Maximum;
            }
        }

        /// <summary>
        /// Joins all blocks in the FIFO into one trace for the given channel column, sets the
        /// caption from the first block's trace or step numbers, and plots the result. The cached
        /// axis range is reapplied if one exists; otherwise the graph is autoscaled once.
        /// </summary>
        private void PlotRawData(Med64DataFifo med64DataFifo, int channel) {
            // Plot ALL data (which is passed here as a FIFO)
            double[] xValues;
            double[,] yValues;
            double[] time;
            double[] measureData;

			// The FIFO is read under dataLock, and the arrays are filled there, so the plot call
			// below works on private copies.
			lock (logic.dataLock) {
                if (med64DataFifo == null || med64DataFifo.Length == 0) {
                    return;
                }

                // The old GUI put this in, so I'm putting it in here.
				if (med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep == -1) {
					AcquiredScatterGraph.Caption = string.Format("Trace {0}", (med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1));
				} else {
					AcquiredScatterGraph.Caption = string.Format("Step {0}-{1}", med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep + 1, med64DataFifo.GetElementAt(0).BlockInfo.StimulationLoop + 1);
				}

				// new strategy - compute the total number of xValues, then just populate them all into an array
				int numXValues = 0;
				for (int currentElement = 0; currentElement < med64DataFifo.Length; currentElement++) {
					numXValues += med64DataFifo.GetElementAt(currentElement).XValues.Length;
				}

				// extra is to add one more point to the end of the values
				time = new double[numXValues + 1];
				measureData = new double[numXValues + 1];

				// gather the values
				int count = 0;
				double firstTime = 0;
                for (int elementIndex = 0; elementIndex < med64DataFifo.Length; elementIndex++) {
					xValues = med64DataFifo.GetElementAt(elementIndex).XValues;
					yValues = med64DataFifo.GetElementAt(elementIndex).DataMatrix;

					for (int pointIndex = 0; pointIndex < xValues.Length; pointIndex++) {
						// Times are taken relative to the first x value of the first block, so the
						// joined trace starts at zero.
						if (count == 0) firstTime = xValues[0];
						time[count] = (xValues[pointIndex]-firstTime);
						// Samples are multiplied by 1000 before plotting. The clipboard export
						// writes them unscaled.
						measureData[count] = yValues[pointIndex, channel] * 1000;
						count++;
					}
				}

                // extend the data by one point to smooth out the end.
                int lastInd = numXValues;
                // The last time is extended by one more step of the final interval. Times 0.98 and
                // 0.99 give 1.00, and the value repeats the last sample. This needs at least two
                // real samples.
                time[lastInd] = (2 * time[lastInd - 1]) - time[lastInd - 2];
                measureData[lastInd] = measureData[lastInd - 1];
            }

            // Plotting happens outside dataLock.
            scatterPlot1.PlotXY(time, measureData);

            // turning off to keep a constant range
            if (!double.IsNaN(xMinAxis) && !double.IsNaN(xMaxAxis) && !double.IsNaN(yMinAxis) && !double.IsNaN(yMaxAxis)) {
				NationalIntrumentsAids.SafeSetXRange(AcquiredScatterGraph, xMinAxis, xMaxAxis);
				NationalIntrumentsAids.SafeSetYRange(AcquiredScatterGraph, yMinAxis, yMaxAxis);
			}
			else {
				// The first trace is fitted. Autoscale sets all four cached limits, and full zoom
				// and pan are enabled, so later traces keep whatever range the user sets.
				AutoScaleButton_Click(this, EventArgs.Empty);
				SetAcquireGraphInteractionModes();
			}
		}

		/// <summary>
		/// Adds zoom, pan and range editing to the cursor dragging that the constructor enabled.
		/// </summary>
		private void SetAcquireGraphInteractionModes() {
			AcquiredScatterGraph.InteractionMode = GraphInteractionModes.ZoomX 
												 | GraphInteractionModes.ZoomY
												 | GraphInteractionModes.ZoomAroundPoint
												 | GraphInteractionModes.PanX
												 | GraphInteractionModes.PanY
												 | GraphInteractionModes.DragCursor
												 | GraphInteractionModes.EditRange;
		}

        /// <summary>
        /// Records any X-range change, whether from the user or from code, in the cache so that the
        /// next PlotRawData restores it.
        /// </summary>
        private void AcquiredScatterGraph_XAxisRangeChanged(object sender, XAxisEventArgs e) {
			double minimum = AcquiredScatterGraph.XAxes[0].Range.Minimum;
			double maximum = AcquiredScatterGraph.XAxes[0].Range.Maximum;
            AcquiredScatterGraph.XAxes[0].Range = new NationalInstruments.UI.Range(minimum, maximum);

            xMinAxis = minimum;
            xMaxAxis = maximum;
        }

        private void AcquiredScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e) {
			double minimum = AcquiredScatterGraph.YAxes[0].Range.Minimum;
			double maximum = AcquiredScatterGraph.YAxes[0].Range.Maximum;
			AcquiredScatterGraph.YAxes[0].Range = new NationalInstruments.UI.Range(minimum, maximum);

            yMinAxis = minimum;
            yMaxAxis = maximum;
        }

        /// <summary>
        /// Fits X to the plotted data's extent and Y to a range symmetric about zero. Each axis
        /// limit is cached only when the helper reports that the range was applied.
        /// </summary>
        private void AutoScaleButton_Click(object sender, EventArgs e) {
            // Y Axis Max/Min
            double[] XData = AcquiredScatterGraph.Plots[0].GetXData();
            double[] YData = AcquiredScatterGraph.Plots[0].GetYData();

            // An empty or missing plot leaves the axes and the cache untouched.
            if (XData == null || YData == null || XData.Length == 0) return;

            double X_min = XData[0];
            double X_max = XData[0];
            double Y_min = YData[0];
            double Y_max = YData[0];

            // The loop runs over YData's length and reads XData at the same index, so both arrays
            // must be the same length.
            for (int ii = 1; ii < YData.Length; ii++) {
                if (XData[ii] < X_min) {
                    X_min = XData[ii];
                }
                if (XData[ii] > X_max) {
                    X_max = XData[ii];
                }

                if (YData[ii] < Y_min) {
                    Y_min = YData[ii];
                }
                if (YData[ii] > Y_max) {
                    Y_max = YData[ii];
                }
            }

            double x_min = X_min;
            double x_max = X_max;

            // make Y0 symmetrical about zero
            Y_max = Math.Max(Math.Abs(Y_min), Math.Abs(Y_max));
            Y_min = -Y_max;
            double borderPercent = 0.05;
            const double Y_Zero = 0;
            double y_min = Math.Floor(Y_Zero + ((1 + borderPercent) * (Y_min - Y_Zero)));
            double y_max = Math.Ceiling(Y_Zero + ((1 + borderPercent) * (Y_max - Y_Zero)));

			// If the helper refuses a range, the previous cached limits stay in place.
			if (NationalIntrumentsAids.SafeSetXRange(AcquiredScatterGraph, x_min, x_max)) {
                xMinAxis = x_min;
                xMaxAxis = x_max;
            }

			if (NationalIntrumentsAids.SafeSetYRange(AcquiredScatterGraph, y_min, y_max)) {
                yMinAxis = y_min;
                yMaxAxis = y_max;
            }
        }

        /// <summary>
        /// Returns the largest finite value, skipping NaN and infinities. The result is NaN for
        /// null, empty or all-non-finite input, and that NaN then passes into the auto Y range.
        /// </summary>
        private double MaxValue(double[] values) {
            if (values == null || values.Length == 0) return double.NaN;

            double value = double.MinValue;

            for (int i = 0; i < values.Length; i++) {
                if (!double.IsNaN(values[i]) && !double.IsInfinity(values[i]) && values[i] > value) {
                    value = values[i];
                }
            }

            // If the sentinel survives the loop, no finite value was found.
            if (value == double.MinValue) {
                value = double.NaN;
            }

            return value;
        }

        /// <summary>
        /// Mirror of MaxValue for the smallest finite value, with the same NaN results.
        /// </summary>
        private double MinValue(double[] values) {
            if (values == null || values.Length == 0) return double.NaN;

            double value = double.MaxValue;

            for (int i = 0; i < values.Length; i++) {
                if (!double.IsNaN(values[i]) && !double.IsInfinity(values[i])
                    && !double.IsNaN(values[i]) && values[i] < value) {
                    value = values[i];
                }
            }

            if (value == double.MaxValue) {
                value = double.NaN;
            }

            return value;
        }

        /// <summary>
        /// Builds one measure trend chart with its own axes, grid and point style. It wires the
        /// chart to the shared context menu and to the handlers for selection, wheel cycling and
        /// Y-range saving. Size and position are placeholders, set later when the charts are laid
        /// out.
        /// </summary>
        public ScatterGraph CreateScatterGraph(string xAxisCaption, string yAxisCaption, System.Drawing.Color plotColor, bool solidLine, double maxYValue, double minYValue) {
            // Used to create each of the small measure charts (each sub chart)
            ScatterPlot newPlot = new ScatterPlot();
            newPlot.LineColor = plotColor;
            newPlot.PointColor = plotColor;
            newPlot.PointStyle = PointStyle.SolidCircle;
            newPlot.PointSize = new System.Drawing.Size(5, 5);
            newPlot.LineStyle = solidLine ? LineStyle.Solid : LineStyle.Dash;

            XAxis temp_XAxis0 = new XAxis();
            YAxis temp_YAxis0 = new YAxis();
            newPlot.XAxis = temp_XAxis0;
            newPlot.YAxis = temp_YAxis0;
            newPlot.YAxis.Mode = AxisMode.Fixed;
            newPlot.ToolTipsEnabled = true;
            temp_XAxis0.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            temp_XAxis0.MajorDivisions.GridLineStyle = LineStyle.Dot;
            temp_XAxis0.MajorDivisions.GridVisible = true;

            temp_YAxis0.Caption = yAxisCaption;
            temp_YAxis0.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            temp_YAxis0.MajorDivisions.GridLineStyle = LineStyle.Dot;
            temp_YAxis0.MajorDivisions.GridVisible = true;

            // A NaN or infinite limit, or a minimum not below the maximum, falls back to 0 to 10.
            // For example, limits of 5 and 5 give 0 to 10.
            if (double.IsNaN(minYValue) || double.IsNaN(maxYValue) || double.IsInfinity(minYValue) || double.IsInfinity(maxYValue) || minYValue >= maxYValue) {
                temp_YAxis0.Range = new NationalInstruments.UI.Range(0, 10);
            }
            else {
                temp_YAxis0.Range = new NationalInstruments.UI.Range(minYValue, maxYValue);
            }

            ScatterGraph newChart = new ScatterGraph();
            newChart.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
            newChart.Border = Border.Solid;
            newChart.CaptionBackColor = System.Drawing.SystemColors.Control;
            newChart.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            newChart.ContextMenuStrip = this.MeasureChartContextMenuStrip;
            newChart.Dock = DockStyle.None;
            newChart.Location = new System.Drawing.Point(0, 0);
            newChart.Margin = new Padding(0);
            // The Y caption also becomes the control name, so captions identify the charts.
            newChart.Name = yAxisCaption;
            newChart.Plots.AddRange(new ScatterPlot[] { newPlot });
            newChart.Size = new System.Drawing.Size(100, 100);
            newChart.TabIndex = 25;
            newChart.XAxes.AddRange(new XAxis[] { temp_XAxis0 });
            newChart.YAxes.AddRange(new YAxis[] { temp_YAxis0 });

            newChart.InteractionMode = GraphInteractionModes.ZoomX |
                                       GraphInteractionModes.ZoomY |
                                       GraphInteractionModes.ZoomAroundPoint |
                                       GraphInteractionModes.PanX |
                                       GraphInteractionModes.PanY |
                                       GraphInteractionModes.DragCursor |
                                       GraphInteractionModes.EditRange;
            // Every chart shares these handlers. The Y-range handler saves limits for the selected
            // measure, whichever chart raised the event.
            newChart.CursorChanged += new EventHandler(newChart_CursorChanged);
            newChart.MouseDown += new MouseEventHandler(MeasureScatterGraph_Click);
            newChart.MouseWheel += new MouseEventHandler(this.NewChart_MouseWheel);
            newChart.YAxisRangeChanged += new YAxisEventHandler(this.newChart_YAxisRangeChanged);
            newChart.YAxes[0].EditRangeNumericFormatMode = NumericFormatMode.CreateGenericMode("0.###");
            return newChart;
        }

        /// <summary>
        /// Applies the copied measure's cursors to the selected measure on every channel. It does
        /// nothing until something has been copied.
        /// </summary>
        private void PasteCursorsAllChannelsToolStripMenuItem_Click(object sender, EventArgs e) {
            if (measureCopy == null) {
                return;
            }

            lock (logic.ssLock) {
                logic.settings.MyMeasures.GetMeasure_ref((int)logic.settings.SelectedMeasure).SetCursorsAllChannels(measureCopy);
            }

            UpdateMeasureCharts();
            UpdateMeasureTables();

            FireSettingsChanged();
        }

        /// <summary>
        /// Applies the cursors that were copied from copiedChannel to the currently selected
        /// channel of the selected measure.
        /// </summary>
        private void PasteCursorsSingleChannelToolStripMenuItem_Click(object sender, EventArgs e) {
            if (measureCopy == null) {
                return;
            }

            lock (logic.ssLock) {
                logic.settings.MyMeasures.GetMeasure_ref((int)logic.settings.SelectedMeasure).SetCursorsSingleChannel(measureCopy, copiedChannel, logic.settings.Channel);
            }

            UpdateMeasureCharts();
            UpdateMeasureTables();

            FireSettingsChanged();
        }

        /// <summary>
        /// Stores the selected measure and the channel it came from. The single-channel paste needs
        /// that source channel.
        /// </summary>
        private void CopyCursorsToolStripMenuItem_Click(object sender, EventArgs e) {
            lock (logic.ssLock) {
                if (logic.settings.MyMeasures.NumMeasures == 0) {
                    return;
                }

                measureCopy = logic.settings.MyMeasures.GetMeasure_cpy((int)logic.settings.SelectedMeasure);
                copiedChannel = logic.settings.Channel;
            }
        }

        /// <summary>
        /// Scrolling down (negative delta) selects the next measure, scrolling up the previous one,
        /// clamped to the valid indexes. The grid selection is updated to match, and the charts and
        /// tables are redrawn.
        /// </summary>
        private void NewChart_MouseWheel(object sender, MouseEventArgs e) {
            int mouseMovement = e.Delta;
            int selectedMeasure;

            lock (logic.ssLock) {
                selectedMeasure = (int)logic.settings.SelectedMeasure; // copy out just to be safe

                // With 3 measures and measure 2 selected, scrolling down gives 3, which is clamped
                // back to 2.
                selectedMeasure = mouseMovement < 0 ? selectedMeasure + 1 : selectedMeasure - 1;
                selectedMeasure = selectedMeasure < 0 ? 0 : selectedMeasure;
                selectedMeasure = selectedMeasure >= logic.settings.MyMeasures.NumMeasures ? (logic.settings.MyMeasures.NumMeasures - 1) : selectedMeasure;

                logic.settings.SelectedMeasure = selectedMeasure;
            }

            // Selecting the cell only when it is not already selected avoids raising selection
            // events again.
            if (!EPMeasureGridView.Rows[selectedMeasure].Cells[1].Selected) {
                EPMeasureGridView.Rows[selectedMeasure].Cells[1].Selected = true;
            }

            UpdateMeasureCharts();
            UpdateMeasureTables();
        }

        /// <summary>
        /// As with the shift box, focus loss, list choice and Enter all go through
        /// ProcessNewChannel.
        /// </summary>
        private void ChannelSelectionComboBox_Leave(object sender, EventArgs e) {
            ProcessNewChannel();
        }

        private void ChannelSelectionComboBox_SelectedIndexChanged(object sender, EventArgs e) {
            ProcessNewChannel();
        }

        private void ChannelSelectionComboBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.Enter) {
                ProcessNewChannel();
            }
        }

        /// <summary>
        /// Reads a 1-based channel from the box and stores it 0-based: "12" becomes Channel 11.
        /// Invalid or out-of-range text restores the stored channel. An unchanged channel returns
        /// early. After a change, the export checkbox and the cursor row are synced, the display is
        /// refreshed and the settings change is announced.
        /// </summary>
        private void ProcessNewChannel() {
            // validate text in ComboBox
            bool parsed = int.TryParse(ChannelSelectionComboBox.Text, out int txt_box_channel);

            // The text box deals with channels 1-64 - we 0-63 - check for that
            if (!parsed || txt_box_channel < 1 || txt_box_channel > maxChannel) {
                // Shows the stored 0-based channel again as its 1-based label.
                lock (logic.ssLock) {
                    // put the old value back into the combo box
                    int channel = (int)logic.settings.Channel;
                    ChannelSelectionComboBox.Text = (channel + 1).ToString();
                }
                return;
            }

            int amplifierChannelIndex;
            bool exportActive; // Used for checkbox state

            // When there are no measures or cursor rows, the new channel is still stored, but the
            // checkbox, display and notification below are skipped.
            lock (logic.ssLock) {
                // has channel changed recently?
                if (txt_box_channel == logic.settings.Channel+1) return;

                // Update the channel selction.
                logic.settings.Channel = txt_box_channel - 1;

                exportActive = logic.settings.ActiveChannelExports_ref[(int)txt_box_channel - 1];

                if (logic.settings.MyMeasures.NumMeasures == 0 || EPCursorGridView.Rows.Count == 0) return;
                // The cursor grid's row order can differ from channel order, so the row is looked
                // up instead of using the channel index.
                amplifierChannelIndex = logic.settings.GetRowNumberOfChannel((int)txt_box_channel - 1);
            }
            ExportChannelCheckBox.Checked = exportActive;
            EPCursorGridView.Rows[amplifierChannelIndex].Cells[0].Selected = true;

            UpdateDisplay_OnGuiThread();
            // Replays a click on the last double-clicked chart, so the chart selection is applied
            // to the new channel.
            MeasureScatterGraph_Click(lastDoubleClicked, null);

            FireSettingsChanged();
        }

        /// <summary>
        /// A clipboard failure is logged and swallowed, so the menu action never throws.
        /// </summary>
        public void CopyAcquiredImageToClipboardToolStripMenuItem1_Click(object sender, EventArgs e) {
			try {
				AcquiredScatterGraph.ToClipboard();
			}
			catch (Exception ex) {
				PDebug.Tag(this, ex.Message);
			}
        }

        /// <summary>
        /// Copies the selected channel's samples from every FIFO block to the clipboard as text,
        /// one unscaled value per line, without times.
        /// </summary>
        public void CopyAcquiredDataToClipboardToolStripMenuItem1_Click(object sender, EventArgs e) {
            // Plot ALL data (which is passed here as a FIFO)
            int channel;

            lock (logic.ssLock) {
                // The channel is held 1-based here, and 1 is subtracted again when the data matrix
                // is indexed.
                channel = logic.settings.Channel + 1;
            }

            double[] xValues = null;

            lock (logic.dataLock) {
                Med64DataFifo fifo = logic.Med64DataFifo_ref;

                if (fifo == null || fifo.Length == 0) {
                    return;
                }

                // new strategy - compute the total number of xValues, then just populate them all into an array
                int numXValues = 0;
                for (int currentElement = 0; currentElement < fifo.Length; currentElement++) { //count the nuber of data points for array initialization
                    numXValues += fifo.GetElementAt(currentElement).XValues.Length;
                }

                // The array named xValues collects only the amplitude samples of the selected
                // channel.
                xValues = new double[numXValues]; //no time values needed (only amplitude data)

                int ii = 0;
                for (int elementIndex = 0; elementIndex < fifo.Length; elementIndex++) {
                    double[] tempXValues = fifo.GetElementAt(elementIndex).XValues; //tempY = data
                    double[,] tempYValues = fifo.GetElementAt(elementIndex).DataMatrix;
                    for (int ind = 0; ind < tempXValues.Length; ind++) {
                        // copy out the values
                        xValues[ii] = tempYValues[ind, channel - 1]; //offset: Channel/Row Index is 0-63
                        ii++;
                    }
                }
            }

            // The clipboard is cleared even when the text that follows is empty.
            System.Windows.Forms.Clipboard.Clear();

            StringBuilder output = new StringBuilder();

            // Values are written with the current culture's number format, each followed by a
            // newline.
            for (int i = 0; i < xValues.Length; i++) {
                output.Append(xValues[i]);
                output.Append("\n");
            }
            if (output != null) {
                System.Windows.Forms.Clipboard.SetDataObject(output.ToString());
            }
        }
    }
}
