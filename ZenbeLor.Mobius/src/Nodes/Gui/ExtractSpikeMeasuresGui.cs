/*
 * Shows one channel's raw voltage traces and, beside them, one small chart per spike measure
 * plotted against time in minutes. Panel state lives in `logic.settings` under `logic.ssLock`, and
 * the shared data lives under `logic.dataLock`. Where both are needed, `dataLock` is taken inside
 * `ssLock`. Combo-box handlers parse and range-check user input, write it into the settings, call
 * `FireSettingsChanged`, then redraw. The raw graph keeps the user's zoom across datasets through
 * the cached axis fields. Cursor copy and paste go through a measure copy plus the channel it came
 * from.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NationalInstruments.UI;
using ZenbeLor.Mobius.Logic;
using NationalInstruments.UI.WindowsForms;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Math;

namespace ZenbeLor.Mobius.Nodes.Gui
{
	public partial class ExtractSpikeMeasuresGui : BaseNodeGui
	{
		private double applyToAllValue = double.NaN;
		/// <summary>
		/// Source channel of the last cursor copy, 0-based; stays -1 until Copy Cursors runs, and
		/// single-channel paste reads it.
		/// </summary>
		private int copiedChannel = -1;
		/// <summary>
		/// NaN in any of these four means the raw graph has no remembered range yet, so the next
		/// raw plot autoscales instead of restoring them.
		/// </summary>
		private double xMinAxis = double.NaN; // axis settings are not kept in the saved settings
		private double xMaxAxis = double.NaN;
		private double yMinAxis = double.NaN;
		private double yMaxAxis = double.NaN;
		#region CTOR
		public ExtractSpikeMeasuresGui()
		{
		}
		/// <summary>
		/// The cast to `ExtractSpikeMeasuresNode` must come first because `SetSettings` and the
		/// default-measure check read `logic`. A node with no measures gets three default ones. The
		/// raw graph starts with fixed axes and cursor dragging only; the first raw plot autoscales
		/// and then turns on zoom and pan.
		/// </summary>
		public ExtractSpikeMeasuresGui(BaseNodeLogic nodeLogic)
			: base(nodeLogic)
		{
			logic = (ExtractSpikeMeasuresNode)nodeLogic;
			InitializeComponent();
			SetSettings();

			if (logic.settings.MyMeasures.NumMeasures == 0)
			{
				AddMeasure(EPMeasures.MeasureTypes.AmplitudePeakToPeak);
				AddMeasure(EPMeasures.MeasureTypes.SlopeLinearFit);
				AddMeasure(EPMeasures.MeasureTypes.AreaAbsolute);
			}

			// Fixed mode keeps each new dataset from rescaling the axes on its own; ranges are set
			// explicitly by `PlotRawData` and `AutoScaleButton_Click`.
			this.AcquiredScatterGraph.XAxes[0].Mode = AxisMode.Fixed;
			this.AcquiredScatterGraph.YAxes[0].Mode = AxisMode.Fixed;
			this.AcquiredScatterGraph.InteractionMode = GraphInteractionModes.DragCursor; // disable dragging the plots with the mouse

			WhichToShowComboBox.SelectedItem = 8; // CountSpikes, by default (we don't save this setting)

			EPMeasureGridView.CellMouseLeave += new DataGridViewCellEventHandler(EPMeasureGridView_CellMouseLeave);

			this.AcquiredScatterGraph.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;

		}
		#endregion

		#region Private Event Handlers
		/// <summary>
		/// Commits a pending edit in grid column 2 as soon as the mouse leaves that cell, so the
		/// value is stored without the user pressing Enter.
		/// </summary>
		void EPMeasureGridView_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex != 2) { return; }
			EPMeasureGridView.EndEdit();
		}
		#endregion
		/// <summary>
		/// Cursors 3 to 5 and the second measure panel belong to the shifted analysis, so they are
		/// shown only while the shift is non-zero.
		/// </summary>
		private void SetShiftCursorVisibility(double shift_ms)
		{
			if (shift_ms != 0.0)
			{
				this.AcquiredScatterGraph.Cursors[3].Visible = true;
				this.AcquiredScatterGraph.Cursors[4].Visible = true;
				this.AcquiredScatterGraph.Cursors[5].Visible = true;
				MeasuresSplitContainer.Panel2Collapsed = false;
			}
			else
			{
				this.AcquiredScatterGraph.Cursors[3].Visible = false;
				this.AcquiredScatterGraph.Cursors[4].Visible = false;
				this.AcquiredScatterGraph.Cursors[5].Visible = false;
				MeasuresSplitContainer.Panel2Collapsed = true;
			}
		}
		#region GUI Events
		private void ShiftComboBox_Leave(object sender, EventArgs e)
		{
			UpdateShiftComboBox();
		}
		private void ShiftComboBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Return) { return; }
			UpdateShiftComboBox();
		}
		private void ShiftComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateShiftComboBox();
		}

		/// <summary>
		/// Reached from Leave, Return and list selection, so one user action can arrive here more
		/// than once. Unparsable text reverts to the stored shift. Zero is refused while any
		/// paired-pulse measure exists. A value equal to the stored one returns before anything is
		/// fired or redrawn.
		/// </summary>
		private void UpdateShiftComboBox()
		{
			double val;

			if (!double.TryParse(ShiftComboBox.Text, out val))
			{
				lock (logic.ssLock)
				{
					val = logic.settings.Shift_ms;
					ShiftComboBox.Text = val.ToString();
				}
				return;
			}

			// CAVEAT EMPTOR:  free use of return and continue statements here means should not wrap everything below in lock(logic.ssLock) if frequently used
			// if paired-pulse user chosen, don't allow user to turn off analysis by setting shift to zero, would leave a paired-pulse protocol in a state that's not self-consistent
			if (val == 0.0)
			{
				bool userWantsToTurnOffAnalysis = false;
				lock (logic.ssLock)
				{
					for (int i = 0; i < logic.settings.MyMeasures.NumMeasures; i++)
					{
						Measure measure = logic.settings.MyMeasures.GetMeasure_cpy(i);
						// The `>=` test treats every measure type at or after `PairedPulseRatio`
						// in the enum order as paired-pulse.
						if (measure.Type >= EPMeasures.MeasureTypes.PairedPulseRatio)
						{
							userWantsToTurnOffAnalysis = true;
							break;
						}
					}
					if (userWantsToTurnOffAnalysis)
					{
						val = logic.settings.Shift_ms;
					}
				}
				// The message box is shown after ssLock is released.
				if (userWantsToTurnOffAnalysis)
				{
					MessageBox.Show("A zero 'Shift' setting will disable paired-pulse analysis.\nRemove your paired-pulse ratio measures first.");
					// Clearing the selection first keeps the rejected zero from staying
					// selected in the list while the old value is written back as text.
					ShiftComboBox.SelectedIndex = -1;
					ShiftComboBox.Text = val.ToString();
					return;
				}
			}

			int channel;

			lock (logic.ssLock) // don't wrap everything in ssLock grab, so we can simplify if-continue statements using if(shift_ms == val) return;
			{
				// This equality return is what absorbs the duplicate Leave/Return/selection events
				// without refiring `FireSettingsChanged`.
				if (logic.settings.Shift_ms == val) { return; }
				logic.settings.Shift_ms = val;
				logic.settings.UpdateDownstream = true;
				// `dataLock` is nested inside `ssLock` here. Any code that takes both must use the
				// same order, or two threads can deadlock.
				lock (logic.dataLock)
				{
					// Results computed with the old shift no longer apply, so the shifted store is
					// cleared and resized to channels × measures.
					if(logic.ShiftedMeasuresData_ref != null)
						logic.ShiftedMeasuresData_ref.Reset(logic.settings.NumChannels, logic.settings.MyMeasures.NumMeasures);
				}
				// Channel is read while the lock is held so the plotting after the lock uses the
				// same channel the settings had at this moment.
				channel = logic.settings.Channel;
			}
			FireSettingsChanged(); // they can still cancel save
			SetShiftCursorVisibility(val);
			MeasuresSplitContainer.Panel2Collapsed = (val == 0.0) ? true : false;
			ResizeMeasureCharts();
			UpdateMeasureCharts(); // axis auto-scaling may have changed
			PlotShiftedMeasures(channel);
		}



		/// <summary>
		/// Plots one measure of one channel against time in minutes. `epMeasuresOther` is used only
		/// to widen the autoscaled y range, so two charts fed different data sets share one scale.
		/// Any exception is shown in a message box rather than propagated.
		/// </summary>
		private void PlotCumulativeEPMeasure(CumulativeEPMeasuresData epMeasures, CumulativeEPMeasuresData epMeasuresOther, int channel, int selectedMeasure, ScatterGraph chart)
		{
			try
			{
				if (epMeasures == null || epMeasures.Measures == null || epMeasures.Measures[channel] == null)
				{
					return; // nothing to plot or trying to plot a null channel, caused crashes, e.g. if chip improperly recognized
				}
				if (selectedMeasure >= epMeasures.NumMeasures)
				{
					return;
				}
				// Times are indexed [channel][measure] and are in seconds; 90 s becomes 1.5 min
				// below.
				double[] time = epMeasures.MeasureTimes[channel][selectedMeasure];
				if (time == null || time.Length == 0)
				{
					return;
				}
				// convert to minutes
				double[] minutes = new double[time.Length];
				for (int i = 0; i < minutes.Length; i++)
				{
					minutes[i] = time[i] / 60.0;
				}

				chart.XAxes[0].Mode = AxisMode.Fixed;
				// The x axis spans the first to the last time point.
				NationalIntrumentsAids.SafeSetXRange(chart, minutes[0], minutes[minutes.Length - 1]);

				double max = double.NaN;
				double min = double.NaN;
				bool autoScale;
				double ymax;
				double ymin;
				lock (logic.ssLock)
				{
					autoScale = logic.settings.AutoScaleMeasures;
					ymax = logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).YMax;
					ymin = logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).YMin;
				}
				// Autoscale applies when the setting is on or when either stored limit is still
				// NaN.
				if (autoScale || double.IsNaN(ymax) || double.IsNaN(ymin))
				{
					// Limits are rounded outward to whole numbers, then padded by 10% of their
					// span. Example: data from 0.3 to 4.2 gives min 0 and max 5, a pad of 0.5, and
					// a range of -0.5 to 5.5.
					max = Math.Ceiling(MaxValue(epMeasures.Measures[channel][selectedMeasure]));
					min = Math.Floor(MinValue(epMeasures.Measures[channel][selectedMeasure]));
					if (epMeasuresOther != null && epMeasuresOther.Measures != null && epMeasuresOther.Measures[channel] != null && epMeasuresOther.Measures[channel][selectedMeasure] != null)
					{
						double othermax = Math.Ceiling(MaxValue(epMeasuresOther.Measures[channel][selectedMeasure]));
						double othermin = Math.Floor(MinValue(epMeasuresOther.Measures[channel][selectedMeasure]));
						max = max >= othermax ? max : othermax;
						min = min <= othermin ? min : othermin;
					}

					// Pad the max and min with 10% of their delta:
					double padFraction = 0.1;
					double delta = max - min;
					double PadDelta = padFraction * delta;
					NationalIntrumentsAids.SafeSetYRange(chart, min - PadDelta, max + PadDelta);
				}
				else
				{
					max = ymax;
					min = ymin;
					NationalIntrumentsAids.SafeSetYRange(chart, min, max);
				}
				double[] ydata = (double[])epMeasures.Measures[channel][selectedMeasure].Clone();
				double[] plotTime;
				double[] plotYdata;
				MathAids.CropNans(minutes, ydata, out plotTime, out plotYdata);
				if (plotTime != null && plotYdata != null)
				{
					chart.Plots[0].PlotXY(plotTime, plotYdata);
				}
				else
				{
					chart.Plots[0].ClearData(); // not enough data to plot
				}
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}
		/// <summary>
		/// Turning autoscale off copies each chart's current y range into its measure, so the
		/// manual scale starts from what is on screen. Chart i in Panel1 is taken to be measure i,
		/// so the two orders must match.
		/// </summary>
		private void AutoScaleCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			lock (logic.ssLock)
			{
				logic.settings.AutoScaleMeasures = AutoScaleCheckBox.Checked;
			}
			if (!AutoScaleCheckBox.Checked)
			{
				for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
				{
					Range newRange = ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[i]).YAxes[0].Range;
					logic.settings.MyMeasures.GetMeasure_ref(i).YMin = newRange.Minimum;
					logic.settings.MyMeasures.GetMeasure_ref(i).YMax = newRange.Maximum;
				}
			}
			FireSettingsChanged(); // they can still cancel save
		}

		/// <summary>
		/// Always writes to the selected measure whichever chart raised the event, again taking the
		/// Panel1 control order to match the measure order.
		/// </summary>
		private void newChart_YAxisRangeChanged(object sender, YAxisEventArgs e)
		{
			lock (logic.ssLock)
			{
				int selectedMeasure = logic.settings.SelectedMeasure;
				Range newRange = ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selectedMeasure]).YAxes[0].Range;
				logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).YMin = newRange.Minimum;
				logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).YMax = newRange.Maximum;
			}
		}

		#region Raw Plotter
		/// <summary>
		/// Joins every block in the FIFO into one trace for one channel, scaled by 1000 into mV. A
		/// channel flagged as having no spikes is cleared instead. The caption reads "Sync Firing
		/// Event n" when `StimulationStep` is -1, otherwise "Step s-l", both shown 1-based. After
		/// plotting, the remembered axis range is restored. The first call autoscales instead and
		/// unlocks zooming and panning.
		/// </summary>
		private void PlotRawData(Med64DataFifo med64DataFifo, int channel, ScatterPlot scatterPlot, Color lineColor)
		{
			if (scatterPlot != null && logic.settings.ChannelsWithSpikes != null && !logic.settings.ChannelsWithSpikes[channel]) { scatterPlot.ClearData(); return; }

			double[] xdata;
			double[] ydata;
			lock (logic.dataLock)
			{
				if (med64DataFifo == null || med64DataFifo.Length == 0) { return; }
				if (med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep == -1)
				{
					AcquiredScatterGraph.Caption = string.Format("Sync Firing Event {0}", med64DataFifo.GetElementAt(0).BlockInfo.TraceNumber + 1);
				}
				else
				{
					AcquiredScatterGraph.Caption = string.Format("Step {0}-{1}", med64DataFifo.GetElementAt(0).BlockInfo.StimulationStep + 1, med64DataFifo.GetElementAt(0).BlockInfo.StimulationLoop + 1);
				}
				// First pass only counts samples so both arrays can be allocated once at their
				// final size.
				int N = 0; // total length of x AND y datasets
				for (int i = 0; i < med64DataFifo.Length; i++)
				{
					N += med64DataFifo.GetElementAt(i).XValues.Length;
				}
				xdata = new double[N + 1]; // + 1 so we can append an extra element to ensure the entire last interval gets painted, see below
				ydata = new double[N + 1];

				int ctr = 0;
				for (int i = 0; i < med64DataFifo.Length; i++)
				{
					double[] xArray = med64DataFifo.GetElementAt(i).XValues;
					double[,] dataMatrix = med64DataFifo.GetElementAt(i).DataMatrix;
					for (int j = 0; j < xArray.Length; j++)
					{
						xdata[ctr] = xArray[j];
						ydata[ctr] = 1000d * dataMatrix[j, channel]; // back to mV...for human perception...
						ctr++;
					}
				}
				// cap off the dataset (by extension, not averaging, in case they have non-zero mean)
				int last_element = N;
				// Adds one point one step past the end, holding the last y value. Example: last x
				// values 0.0099 and 0.0100 give a new point at 0.0101.
				xdata[last_element] = 2.0 * xdata[last_element - 1] - xdata[last_element - 2]; // extend by previous interval for a rough extrapolation
				ydata[last_element] = ydata[last_element - 1];
			}
			try
			{
				scatterPlot.LineColor = lineColor;
				scatterPlot.PointColor = lineColor;
				scatterPlot.PlotXY(xdata, ydata);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message);
			}
			if (double.IsNaN(this.xMinAxis) || double.IsNaN(xMaxAxis) || double.IsNaN(yMinAxis) || double.IsNaN(yMaxAxis))
			{
				AutoScaleButton_Click(this, EventArgs.Empty);
				SetAcquireGraphInteractionModes();
				return;
			}
			NationalIntrumentsAids.SafeSetXRange(AcquiredScatterGraph, xMinAxis, xMaxAxis);
			NationalIntrumentsAids.SafeSetYRange(AcquiredScatterGraph, yMinAxis, yMaxAxis);
		}

		/// <summary>
		/// Called only after the first autoscale, so zoom and pan are never offered on an empty
		/// graph.
		/// </summary>
		private void SetAcquireGraphInteractionModes()
		{
			this.AcquiredScatterGraph.InteractionMode = GraphInteractionModes.ZoomX | GraphInteractionModes.ZoomY | GraphInteractionModes.ZoomAroundPoint | GraphInteractionModes.PanX | GraphInteractionModes.PanY | GraphInteractionModes.DragCursor | GraphInteractionModes.EditRange;
		}
		#endregion

		/// <summary>
		/// Caches the new x range so the next dataset plotted by `PlotRawData` keeps the user's
		/// zoom.
		/// </summary>
		private void AcquiredScatterGraph_XAxisRangeChanged(object sender, XAxisEventArgs e)
		{
			Range xRange = this.AcquiredScatterGraph.XAxes[0].Range;
			double xMin = xRange.Minimum;
			double xMax = xRange.Maximum;
			this.AcquiredScatterGraph.XAxes[0].Range = new Range(xMin, xMax);
			this.xMinAxis = xMin; // so we can retain this axis while changing dataset
			this.xMaxAxis = xMax;
		}
		/// <summary>
		/// Same caching for the y range.
		/// </summary>
		private void AcquiredScatterGraph_YAxisRangeChanged(object sender, YAxisEventArgs e)
		{
			Range yRange = this.AcquiredScatterGraph.YAxes[0].Range;
			double yMin = yRange.Minimum;
			double yMax = yRange.Maximum;
			this.AcquiredScatterGraph.YAxes[0].Range = new Range(yMin, yMax);
			this.yMinAxis = yMin; // so we can retain this axis while changing dataset
			this.yMaxAxis = yMax;
		}

		/// <summary>
		/// X spans the data's own minimum to maximum. Y is made symmetric about zero from the
		/// largest absolute value, widened 5% and rounded outward. Example: y from -0.8 to 2.3
		/// gives ±2.3, then ±2.415, then -3 to 3. The cached fields change only when the matching
		/// set call reports success.
		/// </summary>
		private void AutoScaleButton_Click(object sender, EventArgs e)
		{
			double[] xvalues = AcquiredScatterGraph.Plots[0].GetXData();
			double[] yvalues = AcquiredScatterGraph.Plots[0].GetYData();
			// don't set caption, this will get set on new plot
			// don't clear data, if they autoscale a non-displayed column, want to keep data
			if (xvalues == null || yvalues == null || xvalues.Length == 0) { return; }

			double minX = xvalues[0];
			double maxX = xvalues[0];
			double minY = yvalues[0];
			double maxY = yvalues[0];
			for(int i = 1, iEnd = yvalues.Length; i < iEnd; i++)
			{
				if(xvalues[i] < minX)
				{
					minX = xvalues[i];
				}
				else if(xvalues[i] > maxX)
				{
					maxX = xvalues[i];
				}
				if(yvalues[i] < minY)
				{
					minY = yvalues[i];
				}
				else if(yvalues[i] > maxY)
				{
					maxY = yvalues[i];
				}
			}

			double minX2 = minX;
			double maxX2 = maxX;

			// Symmetry keeps the zero baseline centred whatever the polarity of the spikes.
			maxY = Math.Max(Math.Abs(minY), Math.Abs(maxY));
			minY = -maxY;
			double baseline = 0;
			double minY2 = Math.Floor(baseline + 1.05 * (minY - baseline));
			double maxY2 = Math.Ceiling(baseline + 1.05 * (maxY - baseline));

			if (NationalIntrumentsAids.SafeSetXRange(AcquiredScatterGraph, minX2, maxX2))
			{
				xMinAxis = minX2;
				xMaxAxis = maxX2;
			}

			if (NationalIntrumentsAids.SafeSetYRange(AcquiredScatterGraph, minY2, maxY2))
			{
				yMinAxis = minY2;
				yMaxAxis = maxY2;
			}
		}

		/// <summary>
		/// Skips NaN and infinite entries. Returns NaN for null, empty or all-non-finite input, so
		/// callers can test one value.
		/// </summary>
		private double MaxValue(double[] values)
		{
			if (values == null || values.Length == 0) { return double.NaN; }
			double maxValue = double.MinValue;
			for (int i = 0; i < values.Length; i++)
			{
				if (double.IsNaN(values[i]) || double.IsInfinity(values[i])) { continue; }
				if (values[i] > maxValue)
				{
					maxValue = values[i];
				}
			}
			if (maxValue == double.MinValue) { maxValue = double.NaN; }
			return maxValue;
		}
		/// <summary>
		/// Mirror of `MaxValue` with the same NaN rules.
		/// </summary>
		private double MinValue(double[] values)
		{
			if (values == null || values.Length == 0) { return double.NaN; }
			double minValue = double.MaxValue;
			for (int i = 0; i < values.Length; i++)
			{
				if (double.IsNaN(values[i]) || double.IsInfinity(values[i])) { continue; }
				if (values[i] < minValue)
				{
					minValue = values[i];
				}
			}
			if (minValue == double.MaxValue) { minValue = double.NaN; }
			return minValue;
		}
		/// <summary>
		/// Builds one measure chart with its own axes and a fixed y range. Every chart gets the
		/// same handlers for cursor moves, click selection, wheel stepping and saving the y range.
		/// The chart's `Name` is the y caption, and its 100×100 size is only a starting value.
		/// </summary>
		public ScatterGraph CreateScatterGraph(string xAxisCaption, string yAxisCaption, Color plotColor, bool solidLine, double maxYValue, double minYValue)
		{
			ScatterGraph newChart = new ScatterGraph();
			ScatterPlot scatterPlot = new ScatterPlot();
			scatterPlot.LineColor = plotColor;
			scatterPlot.PointColor = plotColor;
			scatterPlot.PointStyle = PointStyle.SolidCircle;
			scatterPlot.PointSize = new Size(5, 5);

			if (solidLine)
			{
				scatterPlot.LineStyle = LineStyle.Solid;
			}
			else
			{
				scatterPlot.LineStyle = LineStyle.Dash;
			}
			XAxis xAxis = new XAxis();
			xAxis.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
			xAxis.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
			xAxis.MajorDivisions.GridVisible = true;
			scatterPlot.XAxis = xAxis;
			YAxis yAxis = new YAxis();
			yAxis.Caption = yAxisCaption;
			yAxis.MajorDivisions.GridColor = System.Drawing.SystemColors.ControlDarkDark;
			yAxis.MajorDivisions.GridLineStyle = NationalInstruments.UI.LineStyle.Dot;
			yAxis.MajorDivisions.GridVisible = true;
			scatterPlot.YAxis = yAxis;
			yAxis.Mode = AxisMode.Fixed; // not autoscale
			// NaN, infinite or non-increasing limits fall back to 0 to 10; for example min 5 and
			// max 5 gives 0 to 10.
			if (double.IsNaN(minYValue) || double.IsNaN(maxYValue) || double.IsInfinity(minYValue) || double.IsInfinity(maxYValue) || minYValue >= maxYValue)
			{
				yAxis.Range = new Range(0, 10);
			}
			else
			{
				yAxis.Range = new Range(minYValue, maxYValue);
			}
			scatterPlot.ToolTipsEnabled = true;
			newChart.PlotAreaColor = logic.ProtocolSettings.ChartBackColor;
			newChart.Border = Border.Solid;
			newChart.CaptionBackColor = System.Drawing.SystemColors.Control;
			newChart.CaptionForeColor = System.Drawing.SystemColors.ControlText;
			newChart.ContextMenuStrip = MeasureChartContextMenuStrip;
			newChart.Dock = System.Windows.Forms.DockStyle.None;
			newChart.Location = new System.Drawing.Point(0, 0);
			newChart.Margin = new System.Windows.Forms.Padding(0);
			newChart.Name = yAxisCaption;
			newChart.Plots.AddRange(new NationalInstruments.UI.ScatterPlot[] {
            scatterPlot});
			newChart.Size = new System.Drawing.Size(100, 100);
			newChart.TabIndex = 25;
			newChart.XAxes.AddRange(new NationalInstruments.UI.XAxis[] {
            xAxis});
			newChart.YAxes.AddRange(new NationalInstruments.UI.YAxis[] {yAxis});
			newChart.InteractionMode = GraphInteractionModes.ZoomX | GraphInteractionModes.ZoomY | GraphInteractionModes.ZoomAroundPoint | GraphInteractionModes.PanX | GraphInteractionModes.PanY | GraphInteractionModes.DragCursor | GraphInteractionModes.EditRange;
			newChart.CursorChanged += newChart_CursorChanged;
			newChart.MouseDown += new MouseEventHandler(MeasureScatterGraph_Click);
			newChart.MouseWheel += new MouseEventHandler(NewChart_MouseWheel);
			newChart.YAxisRangeChanged += new YAxisEventHandler(newChart_YAxisRangeChanged);
			newChart.YAxes[0].EditRangeNumericFormatMode = NumericFormatMode.CreateGenericMode("0.###");

			return newChart;
		}
		#endregion

		#region Context Menu
		/// <summary>
		/// Applies the copied measure's cursors to every channel of the selected measure. It does
		/// nothing until a copy has been made.
		/// </summary>
		private void PasteCursorsAllChannelsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (measureCopy == null) { return; }
			lock (logic.ssLock)
			{
				logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).SetCursorsAllChannels(measureCopy);
			}
			UpdateMeasureCharts();
			UpdateMeasureTables();
			FireSettingsChanged(); // they can still cancel save
		}

		/// <summary>
		/// Moves cursors from the channel they were copied from to the channel now shown, within
		/// the selected measure.
		/// </summary>
		private void PasteCursorsSingleChannelToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (measureCopy == null) { return; }
			lock (logic.ssLock)
			{
				logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).SetCursorsSingleChannel(measureCopy, copiedChannel, logic.settings.Channel);
			}
			UpdateMeasureCharts();
			UpdateMeasureTables();
			FireSettingsChanged(); // they can still cancel save
		}
		/// <summary>
		/// `GetMeasure_cpy` takes a copy, so later edits to the measure don't change what will be
		/// pasted. The source channel is kept beside it for single-channel paste.
		/// </summary>
		private void CopyCursorsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			lock (logic.ssLock)
			{
				if (logic.settings.MyMeasures.NumMeasures == 0) { return; }
				measureCopy = logic.settings.MyMeasures.GetMeasure_cpy(logic.settings.SelectedMeasure);
				copiedChannel = logic.settings.Channel;
			}
		}

		/// <summary>
		/// Wheel down (negative delta) selects the next measure and wheel up the previous one,
		/// clamped to 0 to NumMeasures-1. Example: with 3 measures and measure 2 selected, wheel
		/// down stays on 2.
		/// </summary>
		private void NewChart_MouseWheel(object sender, MouseEventArgs e)
		{
			int dir = e.Delta;
			int relocatee;
			lock (logic.ssLock)
			{
				relocatee = logic.settings.SelectedMeasure;
				relocatee = dir < 0 ? relocatee + 1 : relocatee - 1;
				relocatee = relocatee < 0 ? 0 : relocatee;
				relocatee = relocatee >= logic.settings.MyMeasures.NumMeasures ? logic.settings.MyMeasures.NumMeasures - 1 : relocatee;
				logic.settings.SelectedMeasure = relocatee;
			}
			if (!EPMeasureGridView.Rows[relocatee].Cells[1].Selected)
			{
				EPMeasureGridView.Rows[relocatee].Cells[1].Selected = true; // saves us some duplicate code
			}
			UpdateMeasureCharts();
			UpdateMeasureTables();
		}
		#endregion

		#region channel combobox handlers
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
			if (e.KeyCode != Keys.Return) { return; }
			ProcessNewChannel();
		}

		/// <summary>
		/// The combo box shows 1-based channels, while `settings.Channel` is 0-based. Bad or
		/// out-of-range text restores the current channel, and the same channel returns early
		/// because Leave, Return and selection can all fire for one change. After a real change,
		/// the export box, cursor-grid row, display and last double-clicked chart are brought up to
		/// date.
		/// </summary>
		private void ProcessNewChannel()
		{
			try
			{
				int value;
				bool parseSuccess = int.TryParse(ChannelSelectionComboBox.Text, out value);
				if (!parseSuccess || value < 1 || value > maxChannel)
				{
					int oldValue;
					lock (logic.ssLock)
					{
						oldValue = logic.settings.Channel;
					}
					ChannelSelectionComboBox.Text = (oldValue + 1).ToString(); // re-insert old value into textbox text
					return;
				}
				bool export;
				bool hasRows;
				int index = 0;
				lock (logic.ssLock)
				{
					if (value == logic.settings.Channel + 1) {
						return; // no change
					}
					logic.settings.Channel = value - 1;
					export = logic.settings.ActiveChannelExports_ref[value - 1]; // ref is ok since reading a bool
					// With no measures or no cursor rows there is no table row to highlight, so
					// the channel change is stored and raised but nothing is redrawn here.
					hasRows = logic.settings.MyMeasures.NumMeasures != 0 && EPCursorGridView.Rows.Count != 0;
					if (hasRows)
					{
						index = logic.settings.GetRowNumberOfChannel(value - 1);
					}
				}
				ExportChannelCheckBox.Checked = export;
				if (!hasRows)
				{
					FireSettingsChanged();
					return;
				}
				EPCursorGridView.Rows[index].Cells[0].Selected = true; // update the right measuretable highlight, based on new channel
				UpdateDisplay_OnGuiThread();
				MeasureScatterGraph_Click(lastDoubleClicked, null); // event args are not used
				FireSettingsChanged(); // they can still cancel save
			}
			catch (Exception e)
			{
				throw new Exception(e.Message);
			}
		}

		/// <summary>
		/// Returns the channel to display, 0-based. The dropdown is rebuilt only when its items
		/// differ from the active channels, so an unchanged list keeps its selection. A channel
		/// that is no longer active falls back to the first active one, and the settings are
		/// updated to match.
		/// </summary>
		private int UpdateChannelSelector(int channel)
		{
			bool[] activeChannels;
			bool recreateDropdown;
			lock (logic.ssLock)
			{
				if (logic.settings.ActiveChannels_cpy == null)
				{
					return channel; // no chip turned on yet
				}
				activeChannels = logic.settings.ActiveChannels_cpy;
			}
			lock (ChannelSelectionComboBox)
			{
				recreateDropdown = false;
				// Any channel whose active flag disagrees with its presence in the list forces a
				// rebuild; items are boxed 1-based ints.
				for (int i = 0; i < activeChannels.Length; i++)
				{
					if (activeChannels[i])
					{
						if (ChannelSelectionComboBox.Items.Contains(i + 1)) { continue; }
					}
					else
					{
						if (!ChannelSelectionComboBox.Items.Contains(i + 1)) { continue; }
					}
					recreateDropdown = true;
					break;
				}
				if (recreateDropdown)
				{
					ChannelSelectionComboBox.Items.Clear();
					for (int i = 0; i < activeChannels.Length; i++)
					{
						if (!activeChannels[i]) { continue; }
						ChannelSelectionComboBox.Items.Add(i + 1);
					}
				}
				if (!ChannelSelectionComboBox.Items.Contains(channel + 1))
				{
					lock (logic.ssLock)
					{
						logic.settings.Channel = (int)ChannelSelectionComboBox.Items[0] - 1; // try to keep them out of trouble
						channel = logic.settings.Channel;
					}
					ChannelSelectionComboBox.SelectedIndex = 0;
				}
			}
			return channel;
		}

		#endregion
		#region Copy to clipboard
		/// <summary>
		/// Puts an image of the raw graph on the clipboard; a failure is only logged through
		/// `PDebug`.
		/// </summary>
		public void CopyAcquiredImageToClipboardToolStripMenuItem1_Click(object sender, EventArgs e)
		{
			try
			{
				AcquiredScatterGraph.ToClipboard();
			}
			catch (Exception ex)
			{
				PDebug.Tag(this, ex.Message);
			}
		}

		#endregion
	}
}
