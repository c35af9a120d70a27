/*
 * Handles menu, button and chart events for the spike-measure screen. Each measure has two
 * ScatterGraph charts at the same index: an unshifted one in MeasuresSplitContainer.Panel1 and a
 * shifted one in Panel2. Settings are read and written under logic.ssLock and recorded samples
 * under logic.dataLock, and clipboard and control work happens after the lock is released.
 * UpdateMeasureCharts highlights the selected pair, recolors the plots and places six cursors on
 * AcquiredScatterGraph from the selected measure's stored positions.
 * AcquiredScatterGraph_CursorChanged then keeps each shifted cursor at its unshifted partner plus
 * Shift_ms, orders the cursors and writes the unshifted positions back to the measure.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;

namespace ZenbeLor.Mobius.Nodes.Gui
{
  public partial class ExtractSpikeMeasuresGui : BaseNodeGui
  {
    /// <summary>
    /// Puts one sample per line on the clipboard for the configured channel, joining every FIFO
    /// element in order; e.g. two elements of 100 and 50 rows give 150 lines.
    /// </summary>
    public void CopyAcquiredDataToClipboardToolStripMenuItem1_Click(object sender, EventArgs e)
    {
      int channel;
      lock (logic.ssLock)
      {
        // Channel is one-based here and is turned back into the zero-based column index when
        // DataMatrix is read below, so the column used is settings.Channel.
        channel = logic.settings.Channel + 1;
      }
      double[] data;
      lock (logic.dataLock)
      {
        Med64DataFifo eghf = logic.Med64DataFifo_ref;

        // When there is no FIFO or it holds no elements, nothing is copied and the clipboard is
        // left as it was.
        if (eghf == null || eghf.Length == 0)
          return;

        // The first pass sums the row counts so that the output array has its exact size before
        // the second pass fills it.
        int n = eghf.Length;
        int samples = 0;
        for (int i = 0; i < n; ++i)
          samples += eghf.GetElementAt(i).XValues.Length;

        data = new double[samples];

        int k = 0;
        for (int i = 0; i < n; ++i)
        {
          // The row count of each element comes from the length of XValues, and each row j of
          // DataMatrix gives its value in the channel column.
          int y = eghf.GetElementAt(i).XValues.Length;
          double[,] x = eghf.GetElementAt(i).DataMatrix;
          for (int j = 0; j < y; ++j)
          {
            data[k] = x[j, channel - 1];
            ++k;
          }
        }
      }
      // The clipboard is written after dataLock is released, using the copied array.
      Clipboard.Clear();
      System.Text.StringBuilder clip = new System.Text.StringBuilder();
      for (int i = 0; i < data.Length; ++i)
      {
        clip.Append(data[i]);
        clip.Append("\n");
      }
      if (clip != null)
        Clipboard.SetDataObject(clip.ToString());
    }

    /// <summary>
    /// Copies the selected measure's values as text: the unshifted plot's Y-axis caption and Y
    /// data, then a blank line and the shifted plot's caption and data when that plot has any
    /// points.
    /// </summary>
    public void CopyAmplitudeDataToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
    {
      int id;
      lock (logic.ssLock)
      {
        id = logic.settings.SelectedMeasure;
        // Returning inside the lock releases it; an out-of-range selection, including any value
        // when no measures exist, leaves the clipboard untouched.
        if (id < 0 || id >= logic.settings.MyMeasures.NumMeasures)
          return;
      }
      Clipboard.Clear();

      if (((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[id]).Plots[0] == null)
        return;

      // The same index addresses both panels, because Panel1 and Panel2 hold the two charts of a
      // measure at matching positions.
      double[] x = ((NationalInstruments.UI.XYPlot)((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[id]).Plots[0]).GetYData();
      double[] y = ((NationalInstruments.UI.XYPlot)((ScatterGraph)MeasuresSplitContainer.Panel2.Controls[id]).Plots[0]).GetYData();

      if (x == null || y == null)
        return;
      
      System.Text.StringBuilder clip = new System.Text.StringBuilder();

      clip.Append(((Axis)((NationalInstruments.UI.XYPlot)((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[id]).Plots[0]).YAxis).Caption + "\n");
      for (int i = 0; i < x.Length; ++i)
      {
        clip.Append(x[i]);
        clip.Append("\n");
      }
      if (y.Length > 0)
      {
        clip.Append("\n" + ((Axis)((NationalInstruments.UI.XYPlot)((ScatterGraph)MeasuresSplitContainer.Panel2.Controls[id]).Plots[0]).YAxis).Caption + "\n");
        for (int i = 0; i < y.Length; ++i)
        {
          clip.Append(y[i]);
          clip.Append("\n");
        }
      }

      if (clip != null)
        Clipboard.SetDataObject(clip.ToString());
    }

    /// <summary>
    /// Copies the unshifted chart of the selected measure as an image; the clipboard is cleared
    /// before the selection check, so an out-of-range selection leaves it empty.
    /// </summary>
    public void CopyAmpltudeImageToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Clipboard.Clear();
      int id;
      lock (logic.ssLock)
      {
        id = logic.settings.SelectedMeasure;
        if (id < 0 || id >= logic.settings.MyMeasures.NumMeasures)
          return;
      }
      ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[id]).ToClipboard();
    }

    /// <summary>
    /// Works like the image copy above, but for the shifted chart in Panel2.
    /// </summary>
    void shiftedToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Clipboard.Clear();
      int id;
      lock (logic.ssLock)
      {
        id = logic.settings.SelectedMeasure;
        if (id < 0 || id >= logic.settings.MyMeasures.NumMeasures)
          return;
      }
      ((ScatterGraph)MeasuresSplitContainer.Panel2.Controls[id]).ToClipboard();
    }

    /// <summary>
    /// Reuses the grid's cell-click handler as if column 3 of the selected measure's row had been
    /// clicked, so hiding takes the same path as clicking in the table.
    /// </summary>
    public void HideMeasureToolStripMenuItem_Click(object sender, EventArgs e)
    {
      int selectedID;
      lock (logic.ssLock)
      {
        selectedID = logic.settings.SelectedMeasure;
      }
      EPMeasureGridView_CellContentClick(null, new DataGridViewCellEventArgs(3, selectedID));
    }

    /// <summary>
    /// Delegates to the row-delete handler and passes null for both sender and event arguments.
    /// </summary>
    public void DeleteMeasureToolStripMenuItem_Click(object sender, EventArgs e)
    {
      DeleteRowToolStripMenuItem_Click(null, null);
    }

    /// <summary>
    /// Stores the combo index and raises a settings change only when the index differs from
    /// WhichToShow, so setting the combo to the stored value raises nothing.
    /// </summary>
    void WhichToShowComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      int whichToShow;
      lock (logic.ssLock)
      {
        whichToShow = logic.settings.WhichToShow;
      }
      if (WhichToShowComboBox.SelectedIndex != whichToShow)
      {
        lock (logic.ssLock)
        {
          logic.settings.WhichToShow = WhichToShowComboBox.SelectedIndex;
        }
        FireSettingsChanged();
      }
    }

    /// <summary>
    /// Stacks the visible unshifted charts vertically in Panel1 and gives each shifted partner in
    /// Panel2 the same height and position, using each panel's own width.
    /// </summary>
    public void ResizeMeasureCharts()
    {
      int numVisible = 0;

      for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
      {
        if (MeasuresSplitContainer.Panel1.Controls[i].Visible)
          numVisible++;
      }

      if (numVisible == 0)
        return;

      // Example: height 300 with 3 visible charts gives heightDiv 100 and model 300 - 99*3 = 3;
      // charts sit at y = 0, 99 and 198, each one overlapping the chart above by one pixel.
      int heightDiv = MeasuresSplitContainer.Panel1.Size.Height / numVisible;
      int model = (MeasuresSplitContainer.Panel1.Size.Height - ((heightDiv - 1) * numVisible));

      // j counts only visible charts, so hidden charts leave no gap in the stack.
      int j = 0;
      for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; ++i)
      {
        if (MeasuresSplitContainer.Panel1.Controls[i].Visible)
        {
          Size newChartSize;
          Size newChartSizeShifted;
          // The last visible chart gets the extra model rows; in the example above it is 103
          // tall.
          if (j != numVisible - 1)
          {
            newChartSize = new Size(MeasuresSplitContainer.Panel1.Size.Width, heightDiv);
            newChartSizeShifted = new Size(MeasuresSplitContainer.Panel2.Size.Width, heightDiv);
          }
          else
          {
            newChartSize = new Size(MeasuresSplitContainer.Panel1.Size.Width, heightDiv + model);
            newChartSizeShifted = new Size(MeasuresSplitContainer.Panel2.Size.Width, heightDiv + model);
          }

          MeasuresSplitContainer.Panel1.Controls[i].Size = newChartSize;
          MeasuresSplitContainer.Panel2.Controls[i].Size = newChartSizeShifted;
          Point position = new Point(0, j * (heightDiv - 1));
          MeasuresSplitContainer.Panel1.Controls[i].Location = position;
          MeasuresSplitContainer.Panel2.Controls[i].Location = position;

          // Only the last visible chart shows the time caption, so the stacked charts share
          // one labelled axis.
          if (j == numVisible - 1)
          {
            ((XYGraph)MeasuresSplitContainer.Panel1.Controls[i]).XAxes[0].Caption = "Time (minutes)";
            ((XYGraph)MeasuresSplitContainer.Panel2.Controls[i]).XAxes[0].Caption = "Time (minutes)";
          }
          else
          {
            ((XYGraph)MeasuresSplitContainer.Panel1.Controls[i]).XAxes[0].Caption = string.Empty;
            ((XYGraph)MeasuresSplitContainer.Panel2.Controls[i]).XAxes[0].Caption = string.Empty;
          }

          ++j;
        }
      }
    }

    /// <summary>
    /// Passing components adds the menu to the form's container, so it is disposed along with the
    /// form.
    /// </summary>
    public ContextMenuStrip GetNewMenuStrip()
    {
      return (new ContextMenuStrip(this.components));
    }

    /// <summary>
    /// Toggles the measure-edit panel and keeps the button text and CursorTableVisible in step with
    /// it; a settings change is raised on every click.
    /// </summary>
    void EditEPMeasuresButton_Click(object sender, EventArgs e)
    {
      if (MainSplitContainer.Panel2Collapsed)
      {
        MainSplitContainer.Panel2Collapsed = false;
        EditEPMeasuresButton.Text = "Hide Measures";
        lock (logic.ssLock) logic.settings.CursorTableVisible = true;
      }
      else
      {
        MainSplitContainer.Panel2Collapsed = true;
        EditEPMeasuresButton.Text = "Edit Measures";
        lock (logic.ssLock) logic.settings.CursorTableVisible = false;
      }
      FireSettingsChanged();
    }

    /// <summary>
    /// Lays out the charts first, then highlights the selected measure and places its cursors.
    /// </summary>
    void ExtractEPMeasuresGui_Load(object sender, EventArgs e)
    {
      ResizeMeasureCharts();
      UpdateMeasureCharts();
    }

    /// <summary>
    /// Either chart of a pair selects the same measure, because its index in its own panel is used
    /// as the measure index; a sender that is in neither panel is ignored.
    /// </summary>
    public void MeasureScatterGraph_Click(object sender, EventArgs e)
    {
      int index = -1;
      if (MeasuresSplitContainer.Panel1.Controls.Contains((ScatterGraph)sender))
      {
        index = MeasuresSplitContainer.Panel1.Controls.IndexOf((ScatterGraph)sender);
      }
      else if (MeasuresSplitContainer.Panel2.Controls.Contains((ScatterGraph)sender))
      {
        index = MeasuresSplitContainer.Panel2.Controls.IndexOf((ScatterGraph)sender);
      }

      if (index < 0)
        return; 

      lock (logic.ssLock)
      {
        logic.settings.SelectedMeasure = index;
      }

      // Selects cell 1 of the matching grid row, so the table selection follows the clicked chart.
      if (EPMeasureGridView.Rows[index].Cells[1].Selected == false)
        EPMeasureGridView.Rows[index].Cells[1].Selected = true;

      UpdateMeasureCharts();
      UpdateMeasureTables();
    }

    /// <summary>
    /// Clears the previous highlight, darkens the selected pair, colors the plots by index, shows
    /// or hides the third cursors by measure type, and places all six cursors from a copy of the
    /// selected measure.
    /// </summary>
    public void UpdateMeasureCharts()
    {
      // lastDoubleClicked and its shifted partner keep the highlighted pair between calls, so only
      // that pair is reset to the control color.
      if (lastDoubleClicked != null)
      {
        lastDoubleClicked.BackColor = SystemColors.Control;
        lastDoubleClickedShifted.BackColor = SystemColors.Control;
      }

      int channel;
      double shift;
      int selected;
      Measure ep;
      lock (logic.ssLock)
      {
        selected = logic.settings.SelectedMeasure;
        shift = logic.settings.Shift_ms;
        channel = logic.settings.Channel;

        if (logic.settings.MyMeasures.NumMeasures == 0)
          return;

        // A copy is taken so that the measure can be read after ssLock is released.
        ep = logic.settings.MyMeasures.GetMeasure_cpy(selected);
      }

      // With no charts there is no pair to highlight, so the stored pair is cleared.
      if (MeasuresSplitContainer.Panel1.Controls.Count != 0)
      {
        ScatterGraph unshifted = (ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selected];
        ScatterGraph shifted = (ScatterGraph)MeasuresSplitContainer.Panel2.Controls[selected];
        unshifted.BackColor = Magic.ColorControlDarker;
        shifted.BackColor = Magic.ColorControlDarker;
        lastDoubleClicked = unshifted;
        lastDoubleClickedShifted = shifted;
      }
      else
      {
        lastDoubleClicked = null;
        lastDoubleClickedShifted = null;
      }

      //update cursor colors
      Color lineColor = Magic.Display.EPLineColors[selected % Magic.Display.EPLineColors.Length];
      // Cursor color follows the selected index modulo the palette length; e.g. index 7 with a
      // 5-color palette uses color 2, which matches that measure's plot color set below.
      AcquiredScatterGraph.Cursors[0].Color = lineColor;
      AcquiredScatterGraph.Cursors[1].Color = lineColor;
      AcquiredScatterGraph.Cursors[2].Color = lineColor;
      AcquiredScatterGraph.Cursors[3].Color = lineColor;
      AcquiredScatterGraph.Cursors[4].Color = lineColor;
      AcquiredScatterGraph.Cursors[5].Color = lineColor;

      for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
      {
        //update spike line colors
        lineColor = Magic.Display.EPLineColors[i % Magic.Display.EPLineColors.Length];
        ScatterGraph tempScatter = (ScatterGraph)MeasuresSplitContainer.Panel1.Controls[i];
        tempScatter.Plots[0].LineColor = lineColor;
        tempScatter.Plots[0].PointColor = lineColor;
        tempScatter = (ScatterGraph)MeasuresSplitContainer.Panel2.Controls[i];
        tempScatter.Plots[0].LineColor = lineColor;
        tempScatter.Plots[0].PointColor = lineColor;
      }

      // The third cursor is shown only for the area and time-of-amplitude measure types; for any
      // other type cursor 2 is hidden.
      if (ep.Type == EPMeasures.MeasureTypes.AreaPopSpike ||
          ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum || ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax ||
          ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin || ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin ||
          ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax || ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum ||
          ep.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum || ep.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum)
      {
        AcquiredScatterGraph.Cursors[2].Visible = true;
      }
      else
      {
        AcquiredScatterGraph.Cursors[2].Visible = false;
      }

      // Cursor 5's visibility changes only when Shift_ms is nonzero; with zero shift it keeps its
      // previous state.
      if (shift != 0)
      {
        if (ep.Type == EPMeasures.MeasureTypes.AreaPopSpike ||
            ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum || ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax ||
            ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin || ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin ||
            ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax || ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum ||
            ep.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum || ep.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum)
        {
          AcquiredScatterGraph.Cursors[5].Visible = true;
        }
        else
        {
          AcquiredScatterGraph.Cursors[5].Visible = false;
        }
      }

      AcquiredScatterGraph.Cursors[0].XPosition = ep.GetCursor(channel, 1);
      AcquiredScatterGraph.Cursors[1].XPosition = ep.GetCursor(channel, 2);
      AcquiredScatterGraph.Cursors[2].XPosition = ep.GetCursor(channel, 3);
      // Shifted cursors sit at the stored position plus Shift_ms, clamped at 0; e.g. stored 2 with
      // shift -5 gives 0, not -3.
      AcquiredScatterGraph.Cursors[3].XPosition = ((ep.GetCursor(channel, 1) + shift) < 0) ? 0 : ep.GetCursor(channel, 1) + shift;
      AcquiredScatterGraph.Cursors[4].XPosition = ((ep.GetCursor(channel, 2) + shift) < 0) ? 0 : ep.GetCursor(channel, 2) + shift;
      AcquiredScatterGraph.Cursors[5].XPosition = ((ep.GetCursor(channel, 3) + shift) < 0) ? 0 : ep.GetCursor(channel, 3) + shift;

      // Reconciles the positions just set: when a shifted cursor was clamped, it no longer equals
      // stored plus shift, so this call moves the unshifted cursor (2 with shift -5 becomes 5) and
      // saves it.
      AcquiredScatterGraph_CursorChanged(null, null);
    }
    
    /// <summary>
    /// Finds the first cursor whose position differs from the stored measure, checking unshifted 0
    /// to 2 and then shifted 3 to 5, and rebuilds its partner from Shift_ms. It then orders the
    /// cursors, saves the unshifted positions and refreshes the tables; if no cursor moved, it
    /// returns with no change.
    /// </summary>
    void AcquiredScatterGraph_CursorChanged(object sender, EventArgs e)
    {
      int channel;
      int selected;
      double shift;
      Measure ep;
      lock (logic.ssLock)
      {
        if (logic.settings.MyMeasures.NumMeasures <= 0)
          return;
        channel = logic.settings.Channel;
        selected = logic.settings.SelectedMeasure;
        shift = logic.settings.Shift_ms;

        ep = logic.settings.MyMeasures.GetMeasure_cpy(selected);
      }

      double unshiftedStart = AcquiredScatterGraph.Cursors[0].XPosition;
      double unshiftedEnd = AcquiredScatterGraph.Cursors[1].XPosition;
      double unshiftedTimeOfOne = AcquiredScatterGraph.Cursors[2].XPosition;
      double shiftedStart = AcquiredScatterGraph.Cursors[3].XPosition;
      double shiftedEnd = AcquiredScatterGraph.Cursors[4].XPosition;
      double shiftedTimeOfOne = AcquiredScatterGraph.Cursors[5].XPosition;

      // Only one moved cursor is handled per call, in the order of this chain.
      if (unshiftedStart != ep.GetCursor(channel, 1))
      {
        // Both positions stay at 0 or above: e.g. with shift -5, moving the unshifted start to 3
        // gives a shifted start of -2, so the unshifted start is pushed to 5 and the shifted start
        // to 0.
        unshiftedStart = unshiftedStart < 0 ? 0 : unshiftedStart;
        shiftedStart = unshiftedStart + shift;
        if (shiftedStart < 0)
        {
          unshiftedStart -= shiftedStart;
          shiftedStart = 0;
        }
      }
      else if (unshiftedEnd != ep.GetCursor(channel, 2))
      {
        unshiftedEnd = unshiftedEnd < 0 ? 0 : unshiftedEnd;
        shiftedEnd = unshiftedEnd + shift;
        if (shiftedEnd < 0)
        {
          unshiftedEnd -= shiftedEnd;
          shiftedEnd = 0;
        }
      }
      else if (unshiftedTimeOfOne != ep.GetCursor(channel, 3))
      {
        unshiftedTimeOfOne = unshiftedTimeOfOne < 0 ? 0 : unshiftedTimeOfOne;
        shiftedTimeOfOne = unshiftedTimeOfOne + shift;
        if (shiftedTimeOfOne < 0)
        {
          unshiftedTimeOfOne -= shiftedTimeOfOne;
          shiftedTimeOfOne = 0;
        }
      }
      else if (shiftedStart != (ep.GetCursor(channel, 1) + shift))
      {
        // This is the reverse direction: with shift 5, moving the shifted start to 2 gives an
        // unshifted start of -3, so the unshifted start becomes 0 and the shifted start 5.
        shiftedStart = shiftedStart < 0 ? 0 : shiftedStart;
        unshiftedStart = shiftedStart - shift;
        if (unshiftedStart < 0)
        {
          shiftedStart -= unshiftedStart;
          unshiftedStart = 0;
        }
      }
      else if (shiftedEnd != (ep.GetCursor(channel, 2) + shift))
      {
        shiftedEnd = shiftedEnd < 0 ? 0 : shiftedEnd;
        unshiftedEnd = shiftedEnd - shift;
        if (unshiftedEnd < 0)
        {
          shiftedEnd -= unshiftedEnd;
          unshiftedEnd = 0;
        }
      }
      else if (shiftedTimeOfOne != (ep.GetCursor(channel, 3) + shift))
      {
        shiftedTimeOfOne = shiftedTimeOfOne < 0 ? 0 : shiftedTimeOfOne;
        unshiftedTimeOfOne = shiftedTimeOfOne - shift;
        if (unshiftedTimeOfOne < 0)
        {
          shiftedTimeOfOne -= unshiftedTimeOfOne;
          unshiftedTimeOfOne = 0;
        }
      }
      else
      {
        return;
      }

      double tempDouble = 0;
      double tempShifted = 0;

      // If the start passes the end, the two pairs swap so the start stays the smaller value; the
      // shifted values swap with them, so each pair stays offset by Shift_ms.
      if (unshiftedStart > unshiftedEnd)
      {
        tempDouble = unshiftedEnd;
        tempShifted = shiftedEnd;
        unshiftedEnd = unshiftedStart;
        shiftedEnd = shiftedStart;
        unshiftedStart = tempDouble;
        shiftedStart = tempShifted;
      }

      if (ep.Type == EPMeasures.MeasureTypes.AreaPopSpike ||
          ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum || ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax ||
          ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin || ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin ||
          ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax || ep.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum ||
          ep.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum || ep.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum)
      {
        // For types that use the third cursor, the end must not pass it; e.g. end 8 and third 6
        // swap to end 6 and third 8.
        if (unshiftedEnd > unshiftedTimeOfOne)
        {
          tempDouble = unshiftedTimeOfOne;
          tempShifted = shiftedTimeOfOne;
          unshiftedTimeOfOne = unshiftedEnd;
          shiftedTimeOfOne = shiftedEnd;
          unshiftedEnd = tempDouble;
          shiftedEnd = tempShifted;
        }
      }

      AcquiredScatterGraph.Cursors[0].XPosition = unshiftedStart;
      AcquiredScatterGraph.Cursors[1].XPosition = unshiftedEnd;
      AcquiredScatterGraph.Cursors[2].XPosition = unshiftedTimeOfOne;
      AcquiredScatterGraph.Cursors[3].XPosition = shiftedStart;
      AcquiredScatterGraph.Cursors[4].XPosition = shiftedEnd;
      AcquiredScatterGraph.Cursors[5].XPosition = shiftedTimeOfOne;
      // Only the unshifted positions are stored; UpdateMeasureCharts rebuilds the shifted ones
      // from them plus Shift_ms.
      lock (logic.ssLock)
      {
        logic.settings.MyMeasures.GetMeasure_ref(selected).SetCursor(channel, 1, unshiftedStart);
        logic.settings.MyMeasures.GetMeasure_ref(selected).SetCursor(channel, 2, unshiftedEnd);
        logic.settings.MyMeasures.GetMeasure_ref(selected).SetCursor(channel, 3, unshiftedTimeOfOne);
      }
      UpdateMeasureTables();
      FireSettingsChanged();
    }

    /// <summary>
    /// Cursors 6 and 7 are shown or hidden together with the check box.
    /// </summary>
    void YCursorsCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      AcquiredScatterGraph.Cursors[6].Visible = YCursorsCheckBox.Checked;
      AcquiredScatterGraph.Cursors[7].Visible = YCursorsCheckBox.Checked;
    }

    /// <summary>
    /// Adds a new measure of type AmplitudeMaximum.
    /// </summary>
    void AddButton_Click(object sender, EventArgs e)
    {
      int numMeasures;
      lock (logic.ssLock)
      {
        numMeasures = logic.settings.MyMeasures.NumMeasures;
      }
      AddMeasure(EPMeasures.MeasureTypes.AmplitudeMaximum);
    }
   }
}
