/*
 * Event handlers for one part of a form that shows measures as pairs of stacked scatter graphs and
 * edits their cursor positions on an acquired-signal graph. Settings live in logic.settings and
 * are guarded by logic.ssLock, and acquired data is guarded by logic.dataLock; handlers read what
 * they need into locals inside the lock, then touch controls outside it. Graph index i in
 * MeasuresSplitContainer.Panel1 and in Panel2 matches measure row i, and that pairing is used
 * throughout. UpdateMeasureCharts pushes the stored cursors onto AcquiredScatterGraph and then
 * calls AcquiredScatterGraph_CursorChanged, which reconciles the six X cursors, writes the main
 * three back to the selected measure and raises FireSettingsChanged.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using NationalInstruments;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using NationalInstruments.Analysis.Math;
using NationalInstruments.Analysis.Dsp;
using NationalInstruments.Analysis.Dsp.Filters;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Math;

namespace ZenbeLor.Mobius.Nodes.Gui
{
  public partial class ExtractEPMeasuresGui : BaseNodeGui
  {
    /// <summary>
    /// Applies the cursor set saved by CopyCursorsToolStripMenuItem_Click to the selected measure,
    /// passing the saved measure, the channel it was taken from and the current channel; until a
    /// copy exists this does nothing.
    /// </summary>
    private void PasteCursorsSingleChannelToolStripMenuItem_Click(object sender, EventArgs e)
    {
      if (measureCopy == null)
        return;

      lock (logic.ssLock)
      {
        logic.settings.MyMeasures.GetMeasure_ref(logic.settings.SelectedMeasure).SetCursorsSingleChannel(
          measureCopy, copiedChannel, logic.settings.Channel);
      }
      // Charts and tables are redrawn before FireSettingsChanged so listeners see the pasted
      // cursors already on screen.
      UpdateMeasureCharts();
      UpdateMeasureTables();
      this.FireSettingsChanged();
    }

    private void CopyCursorsToolStripMenuItem_Click(object sender, EventArgs e)
    {
      lock (logic.ssLock)
      {
        // With no measures the earlier copy, if any, is kept unchanged.
        if (logic.settings.MyMeasures.NumMeasures == 0)
          return;
        measureCopy = logic.settings.MyMeasures.GetMeasure_cpy(logic.settings.SelectedMeasure);
        copiedChannel = logic.settings.Channel;
      }
    }

    /// <summary>
    /// Each wheel event moves the selection by exactly one row, whatever the size of Delta; a
    /// negative Delta moves to the next row.
    /// </summary>
    private void NewChart_MouseWheel(object sender, MouseEventArgs e)
    {
      int clicks = e.Delta;
      int row;
      lock (logic.ssLock)
      {
        row = logic.settings.SelectedMeasure;

        if (clicks < 0) // wheel down, move down
          row++;
        else            // wheel up, move up
          row--;

        // Clamped first at 0, then at the last row: with 3 measures and row 2 selected, wheel down
        // gives 3, which becomes 2.
        row = row < 0 ? 0 : row;
        row = row >= logic.settings.MyMeasures.NumMeasures ? logic.settings.MyMeasures.NumMeasures - 1 : row;
        logic.settings.SelectedMeasure = row;
      }
      // Selects column 1 of the matching grid row so the table follows the charts; the check
      // avoids setting a selection that is already set.
      if (!EPMeasureGridView.Rows[row].Cells[1].Selected)
        EPMeasureGridView.Rows[row].Cells[1].Selected = true;

      UpdateMeasureCharts();
      UpdateMeasureTables();
    }

    #region Channel Selection Functions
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
    /// The combo box shows channels counted from 1, while settings.Channel counts from 0, hence the
    /// +1 and -1 throughout.
    /// </summary>
    private void ProcessNewChannel()
    {
      int newChan;
      bool converted = int.TryParse(ChannelSelectionComboBox.Text, out newChan);
      
      // Text that is not a number or lies outside 1..maxChannel is replaced by the stored channel,
      // so typing "0" puts back the previous value.
      if (!converted || newChan < 1 || newChan > maxChannel)
      {
        int oldChan;
        lock (logic.ssLock)
        {
          oldChan = logic.settings.Channel;
        }
        ChannelSelectionComboBox.Text = (oldChan + 1).ToString();
        return;
      }

      int row;
      bool check;
      lock (logic.ssLock)
      {
        // Re-entering the current channel returns early, raising no refresh and no settings event.
        if (newChan == logic.settings.Channel + 1)   // no change
          return;

        logic.settings.Channel = newChan - 1;
        // The export flag for the new channel is read while the lock is held and applied to the
        // checkbox after it is released.
        check = logic.settings.ActiveChannelExports_ref[newChan - 1];

        // The new channel is already stored at this point even when this returns without
        // refreshing the display.
        if (logic.settings.MyMeasures.NumMeasures == 0  || EPCursorGridView.Rows.Count == 0)
          return;

        // GetRowNumberOfChannel maps the zero-based channel to its row in the cursor grid, which
        // is selected below.
        row = logic.settings.GetRowNumberOfChannel(newChan - 1);
      }

      this.ExportChannelCheckBox.Checked = check;
      EPCursorGridView.Rows[row].Cells[0].Selected = true;
      UpdateDisplay_OnGuiThread();
      // Re-runs the graph click handler with the highlighted graph as sender, so the selected
      // measure and its cursors are redrawn for the new channel.
      this.MeasureScatterGraph_Click(lastDoubleClicked, null);
      FireSettingsChanged();
    }
    #endregion

    #region Right Click Menu functions
    public void CopyAcquiredImageToClipboardToolStripMenuItem1_Click(object sender, EventArgs e)
    {
      try
      {
        // Any failure while copying the image is logged through PDebug.Tag instead of being passed
        // to the caller.
        AcquiredScatterGraph.ToClipboard();
      }
      catch (Exception ex)
      {
        PDebug.Tag(this, ex.Message);
      }
    }
    
    /// <summary>
    /// Joins the samples of the current channel from every element of the data fifo, in fifo order,
    /// and places them on the clipboard one value per line; two elements of 100 and 50 time points
    /// give 150 lines.
    /// </summary>
    public void CopyAcquiredDataToClipboardToolStripMenuItem1_Click(object sender, EventArgs e)
    {
      int channel;
      lock (logic.ssLock)
      {
        // The channel is read under ssLock and the data under dataLock, in two separate steps, so
        // the locks are never held together.
        channel = logic.settings.Channel + 1;
      }

      double[] data;
      lock (logic.dataLock)
      {
        Med64DataFifo draggableQueue = logic.Med64DataFifo_ref;
        if (draggableQueue == null || draggableQueue.Length == 0)
          return;
        int resultArrLen = 0;
        // The first pass only counts samples so the result array can be sized once before copying.
        for (int i = 0; i < draggableQueue.Length; i++)
          resultArrLen += draggableQueue.GetElementAt(i).XValues.Length;

        data = new double[resultArrLen];

        int iter = 0;

        for (int i = 0; i < draggableQueue.Length; i++)
        {
          double[] time_ms = draggableQueue.GetElementAt(i).XValues;
          double[,] dataMatrix = draggableQueue.GetElementAt(i).DataMatrix;
          for (int j = 0; j < time_ms.Length; j++)
          {
            // DataMatrix is indexed as [sample, channel], and the channel is turned back into a
            // zero-based column here.
            data[iter] = dataMatrix[j, channel - 1];
            iter++;
          }
        }
      }

      Clipboard.Clear();
      StringBuilder str = new StringBuilder();
      for (int i = 0; i < data.Length; i++)
      {
        str.Append(data[i]);
        str.Append("\n");
      }
      if (str != null)
      {
        Clipboard.SetDataObject(str.ToString());
      }
    }

    /// <summary>
    /// Copies the Y values of the selected measure's Panel1 graph and then of its Panel2 graph,
    /// each block headed by that graph's Y axis caption; the Panel2 block is added only when it has
    /// values.
    /// </summary>
    public void CopyAmplitudeDataToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
    {
      int selRow;
      lock (logic.ssLock)
      {
        selRow = logic.settings.SelectedMeasure;
        if (selRow < 0 || selRow >= logic.settings.MyMeasures.NumMeasures)
          return;
      }
      // The clipboard is cleared before the null checks, so an early return leaves it empty.
      Clipboard.Clear();
      if (((ScatterGraph)this.MeasuresSplitContainer.Panel1.Controls[selRow]).Plots[0] == null)
        return;
      double[] amp = ((ScatterGraph)this.MeasuresSplitContainer.Panel1.Controls[selRow]).Plots[0].GetYData();
      double[] amp2 = ((ScatterGraph)this.MeasuresSplitContainer.Panel2.Controls[selRow]).Plots[0].GetYData();
      if (amp == null || amp2 == null)
        return;
      StringBuilder str = new StringBuilder();
      str.Append(((ScatterGraph)this.MeasuresSplitContainer.Panel1.Controls[selRow]).Plots[0].YAxis.Caption + "\n");
      for (int i = 0; i < amp.Length; i++)
      {
        str.Append(amp[i]);
        str.Append("\n");
      }
      if (amp2.Length > 0)
      {
        str.Append("\n" + ((ScatterGraph)this.MeasuresSplitContainer.Panel2.Controls[selRow]).Plots[0].YAxis.Caption + "\n");
        for (int i = 0; i < amp2.Length; i++)
        {
          str.Append(amp2[i]);
          str.Append("\n");
        }
      }
      if (str != null)
      {
        Clipboard.SetDataObject(str.ToString());
      }
    }
    
    public void CopyAmpltudeImageToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // Copies the Panel1 graph of the selected measure as an image; a selection outside the
      // measure range copies nothing.
      Clipboard.Clear();
      int row;
      lock (logic.ssLock)
      {
        row = logic.settings.SelectedMeasure;
        if (row < 0 || row >= logic.settings.MyMeasures.NumMeasures)
          return;
      }
      ((ScatterGraph)this.MeasuresSplitContainer.Panel1.Controls[row]).ToClipboard();
    }

    /// <summary>
    /// Same as the amplitude image copy, but for the Panel2 graph paired with the selected measure.
    /// </summary>
    private void shiftedToolStripMenuItem_Click(object sender, EventArgs e)
    {
      Clipboard.Clear();
      int row;
      lock (logic.ssLock)
      {
        row = logic.settings.SelectedMeasure;
        if (row < 0 || row >= logic.settings.MyMeasures.NumMeasures)
          return;
      }
      ((ScatterGraph)this.MeasuresSplitContainer.Panel2.Controls[row]).ToClipboard();
    }

    public void HideMeasureToolStripMenuItem_Click(object sender, EventArgs e)
    {
      int row;
      lock (logic.ssLock)
      {
        row = logic.settings.SelectedMeasure;

      }
      // Hiding goes through the measure grid's cell handler as a click in column 3 of the selected
      // row, so it follows the same path as a click in that cell.
      this.EPMeasureGridView_CellContentClick(null, new DataGridViewCellEventArgs(3, row));
    }

    public void DeleteMeasureToolStripMenuItem_Click(object sender, EventArgs e)
    {
      // Deletion is handed to the row-delete handler with null arguments.
      this.DeleteRowToolStripMenuItem_Click(null, null);
    }

    #endregion right click menu functions

    #region Measure Charts

    /// <summary>
    /// The setting is written only when the combo index differs from the stored value, so
    /// reselecting the same entry raises no settings event.
    /// </summary>
    private void WhichToShowComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      int toShow;

      lock (logic.ssLock)
      {
        toShow = logic.settings.WhichToShow;
      }
      if (WhichToShowComboBox.SelectedIndex != toShow)
      {
        lock (logic.ssLock)
          logic.settings.WhichToShow = WhichToShowComboBox.SelectedIndex;
        FireSettingsChanged();
      }
    }

    /// <summary>
    /// Stacks the visible graphs from top to bottom; each Panel2 graph takes the same height and
    /// location as the Panel1 graph at its index, and only Panel1 visibility is counted.
    /// </summary>
    public void ResizeMeasureCharts()
    {
      int visCount = 0;

      for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
        if (MeasuresSplitContainer.Panel1.Controls[i].Visible == true)
          visCount++;

      if (visCount == 0)
        return;

      // Rows are placed height-1 apart so neighbouring graphs overlap by one pixel, and the last
      // row takes the remainder: a 301-pixel panel with 3 visible graphs gives height 100, rem 4
      // and tops at 0, 99 and 198, with the last graph 104 high.
      var height = MeasuresSplitContainer.Panel1.Size.Height / visCount;
      var rem = MeasuresSplitContainer.Panel1.Size.Height - ((height - 1) * visCount);
      int visIndex = 0;

      for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
      {
        if (MeasuresSplitContainer.Panel1.Controls[i].Visible == true)
        {
          Size size1;
          Size size2;

          if (visIndex != visCount - 1)
          {
            size1 = new Size(MeasuresSplitContainer.Panel1.Size.Width, height);
            size2 = new Size(MeasuresSplitContainer.Panel2.Size.Width, height);
          }
          else
          {
            size1 = new Size(MeasuresSplitContainer.Panel1.Size.Width, height + rem);
            size2 = new Size(MeasuresSplitContainer.Panel2.Size.Width, height + rem);
          }

          MeasuresSplitContainer.Panel1.Controls[i].Size = size1;
          MeasuresSplitContainer.Panel2.Controls[i].Size = size2;

          var point = new Point(0, visIndex * (height - 1));

          MeasuresSplitContainer.Panel1.Controls[i].Location = point;
          MeasuresSplitContainer.Panel2.Controls[i].Location = point;


          // Only the bottom visible pair shows the time caption, so the stacked graphs share one
          // axis label.
          if (visIndex == visCount - 1)
          {
            ((XYGraph)MeasuresSplitContainer.Panel1.Controls[i]).XAxes[0].Caption = "Time (minutes)";
            ((XYGraph)MeasuresSplitContainer.Panel2.Controls[i]).XAxes[0].Caption = "Time (minutes)";
          }
          else
          {
            ((XYGraph)MeasuresSplitContainer.Panel1.Controls[i]).XAxes[0].Caption = string.Empty;
            ((XYGraph)MeasuresSplitContainer.Panel2.Controls[i]).XAxes[0].Caption = string.Empty;
          }
          visIndex++;
        }
      }
    }

    public ContextMenuStrip GetNewMenuStrip()
    {
      // Passing components adds the strip to the form's component container, which disposes it
      // with the form; the strip starts with no items.
      ContextMenuStrip menuStrip = new ContextMenuStrip(components);

      return menuStrip;
    }
    #endregion Measure Charts

    private void EditEPMeasuresButton_Click(object sender, EventArgs e)
    {
      // Showing or hiding the editor panel also stores CursorTableVisible in settings, so the
      // panel state is saved with the other settings.
      if (MainSplitContainer.Panel2Collapsed == true)
      {
        MainSplitContainer.Panel2Collapsed = false;
        EditEPMeasuresButton.Text = "Hide Measures";
        logic.settings.CursorTableVisible = true;
      }
      else
      {
        MainSplitContainer.Panel2Collapsed = true;
        EditEPMeasuresButton.Text = "Edit Measures";
        logic.settings.CursorTableVisible = false;
      }
      FireSettingsChanged();
    }

    #region Modification Initiators
    private void ExtractEPMeasuresGui_Load(object sender, EventArgs e)
    {
      // The layout is set before the charts are coloured and their cursors placed.
      ResizeMeasureCharts();
      this.UpdateMeasureCharts();
    }

    /// <summary>
    /// The clicked graph's index in Panel1 or Panel2 becomes the selected measure; a sender found
    /// in neither panel is ignored.
    /// </summary>
    public void MeasureScatterGraph_Click(object sender, EventArgs e)
    {
      int i = -1;
      if (MeasuresSplitContainer.Panel1.Controls.Contains((ScatterGraph)sender))
        i = MeasuresSplitContainer.Panel1.Controls.IndexOf((ScatterGraph)sender);
      else if (MeasuresSplitContainer.Panel2.Controls.Contains((ScatterGraph)sender))
        i = MeasuresSplitContainer.Panel2.Controls.IndexOf((ScatterGraph)sender);

      if (i < 0)
        return;

      lock (logic.ssLock)
        logic.settings.SelectedMeasure = i;

      if (!EPMeasureGridView.Rows[i].Cells[1].Selected)
        EPMeasureGridView.Rows[i].Cells[1].Selected = true;

      UpdateMeasureCharts();
      UpdateMeasureTables();
    }

    public void UpdateMeasureCharts()
    {
      // Takes the highlight off the previously selected pair before the new pair is chosen below.
      if (lastDoubleClicked != null)
      {
        this.lastDoubleClicked.BackColor = SystemColors.Control;
        this.lastDoubleClickedShifted.BackColor = SystemColors.Control;
      }

      int channel;
      double shift;
      int selMeas;
      Measure measure;
      lock (logic.ssLock)
      {
        selMeas = logic.settings.SelectedMeasure;
        shift = logic.settings.Shift_ms;
        channel = logic.settings.Channel;
        if (logic.settings.MyMeasures.NumMeasures == 0)
        {
          return;
        }
        // GetMeasure_cpy is used so the cursor values can be read after the lock is released.
        measure = logic.settings.MyMeasures.GetMeasure_cpy(selMeas);
      }

      if (MeasuresSplitContainer.Panel1.Controls.Count != 0)
      {
        ScatterGraph dblCk = (ScatterGraph)MeasuresSplitContainer.Panel1.Controls[selMeas];
        ScatterGraph dblCkSh = (ScatterGraph)MeasuresSplitContainer.Panel2.Controls[selMeas];
        dblCk.BackColor = ZenbeLor.Mobius.Logic.Magic.ColorControlDarker;
        dblCkSh.BackColor = ZenbeLor.Mobius.Logic.Magic.ColorControlDarker;
        lastDoubleClicked = dblCk;
        lastDoubleClickedShifted = dblCkSh;
      }
      else
      {
        lastDoubleClicked = null;
        lastDoubleClickedShifted = null;
      }

      Color color;
      // Colours repeat through EPLineColors by index, so with n colours measure n gets the first
      // colour again; the six cursors take the selected measure's colour.
      color = ZenbeLor.Mobius.Logic.Magic.Display.EPLineColors[selMeas % ZenbeLor.Mobius.Logic.Magic.Display.EPLineColors.Length];
      AcquiredScatterGraph.Cursors[0].Color = color;
      AcquiredScatterGraph.Cursors[1].Color = color;
      AcquiredScatterGraph.Cursors[2].Color = color;
      AcquiredScatterGraph.Cursors[3].Color = color;
      AcquiredScatterGraph.Cursors[4].Color = color;
      AcquiredScatterGraph.Cursors[5].Color = color;

      for (int i = 0; i < MeasuresSplitContainer.Panel1.Controls.Count; i++)
      {
        color = ZenbeLor.Mobius.Logic.Magic.Display.EPLineColors[i % ZenbeLor.Mobius.Logic.Magic.Display.EPLineColors.Length];
        ScatterGraph graph = (ScatterGraph)MeasuresSplitContainer.Panel1.Controls[i];
        graph.Plots[0].LineColor = color;
        graph.Plots[0].PointColor = color;
        ScatterGraph graph2 = (ScatterGraph)MeasuresSplitContainer.Panel2.Controls[i];
        graph2.Plots[0].LineColor = color;
        graph2.Plots[0].PointColor = color;
      }

      // The third cursor and its shifted partner are shown only for these five measure types;
      // other types use two cursors.
      if (measure.Type == EPMeasures.MeasureTypes.AreaPopSpike
        || measure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum
        || measure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum
        || measure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum
        || measure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum)
      {
        AcquiredScatterGraph.Cursors[2].Visible = true;
      }
      else
      {
        AcquiredScatterGraph.Cursors[2].Visible = false;
      }
      // With a zero shift the visibility of cursor 5 is left as it was.
      if (shift != 0)
      {
        if (measure.Type == EPMeasures.MeasureTypes.AreaPopSpike
        || measure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum
        || measure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum
        || measure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum
        || measure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum)
        {
          AcquiredScatterGraph.Cursors[5].Visible = true;
        }
        else
        {
          AcquiredScatterGraph.Cursors[5].Visible = false;
        }
      }

      // Cursors 3 to 5 are cursors 0 to 2 moved by Shift_ms and held at 0 or above; with cursor 0
      // at 2.0 ms and a shift of -3, cursor 3 sits at 0.
      AcquiredScatterGraph.Cursors[0].XPosition = measure.GetXCursor(channel, 1);
      AcquiredScatterGraph.Cursors[1].XPosition = measure.GetXCursor(channel, 2);
      AcquiredScatterGraph.Cursors[2].XPosition = measure.GetXCursor(channel, 3);
      AcquiredScatterGraph.Cursors[3].XPosition = (measure.GetXCursor(channel, 1) + shift) < 0.0 ? 0.0 : (measure.GetXCursor(channel, 1) + shift);
      AcquiredScatterGraph.Cursors[4].XPosition = (measure.GetXCursor(channel, 2) + shift) < 0.0 ? 0.0 : (measure.GetXCursor(channel, 2) + shift);
      AcquiredScatterGraph.Cursors[5].XPosition = (measure.GetXCursor(channel, 3) + shift) < 0.0 ? 0.0 : (measure.GetXCursor(channel, 3) + shift);

      // Calling the cursor handler here orders and saves the positions just set, and raises the
      // settings event when they change.
      AcquiredScatterGraph_CursorChanged(null, null);
    }

    #endregion Modification Initiators
    #region Modification Performers
    
    /// <summary>
    /// Finds which single cursor differs from the stored measure, checking the three main cursors
    /// and then the three shifted ones, and acts on the first mismatch only; the moved cursor sets
    /// its partner's position through the shift.
    /// </summary>
    private void AcquiredScatterGraph_CursorChanged(object sender, EventArgs e)
    {
      int channel;
      int selMeas;
      double shift;
      Measure measure;

      lock (logic.ssLock)
      {
        if (logic.settings.MyMeasures.NumMeasures <= 0)
          return;
        channel = logic.settings.Channel;
        selMeas = logic.settings.SelectedMeasure;
        shift = logic.settings.Shift_ms;
        measure = logic.settings.MyMeasures.GetMeasure_cpy(selMeas);
      }

      double c1 = AcquiredScatterGraph.Cursors[0].XPosition;
      double c2 = AcquiredScatterGraph.Cursors[1].XPosition;
      double c3 = AcquiredScatterGraph.Cursors[2].XPosition;
      double s1 = AcquiredScatterGraph.Cursors[3].XPosition;
      double s2 = AcquiredScatterGraph.Cursors[4].XPosition;
      double s3 = AcquiredScatterGraph.Cursors[5].XPosition;

      // Both cursors of a pair stay at 0 or above; with shift -2, dragging cursor 0 to 1.5 gives a
      // partner at -0.5, so cursor 0 is pushed to 2.0 and its partner set to 0.
      if (c1 != measure.GetXCursor(channel, 1))
      {
        c1 = c1 < 0.0 ? 0.0 : c1;
        s1 = c1 + shift;
        if (s1 < 0.0)
        {
          c1 -= s1;
          s1 = 0.0;
        }
      }
      else if (c2 != measure.GetXCursor(channel, 2))
      {
        c2 = c2 < 0.0 ? 0.0 : c2;
        s2 = c2 + shift;
        if (s2 < 0.0)
        {
          c2 -= s2;
          s2 = 0.0;
        }
      }
      else if (c3 != measure.GetXCursor(channel, 3))
      {
        c3 = c3 < 0.0 ? 0.0 : c3;
        s3 = c3 + shift;
        if (s3 < 0.0)
        {
          c3 -= s3;
          s3 = 0.0;
        }
      }
      else if (s1 != (measure.GetXCursor(channel, 1) + shift))
      {
        s1 = s1 < 0.0 ? 0.0 : s1;
        c1 = s1 - shift;
        if (c1 < 0.0)
        {
          s1 -= c1;
          c1 = 0.0;
        }
      }
      else if (s2 != (measure.GetXCursor(channel, 2) + shift))
      {
        s2 = s2 < 0.0 ? 0.0 : s2;
        c2 = s2 - shift;
        if (c2 < 0.0)
        {
          s2 -= c2;
          c2 = 0.0;
        }
      }
      else if (s3 != (measure.GetXCursor(channel, 3) + shift))
      {
        s3 = s3 < 0.0 ? 0.0 : s3;
        c3 = s3 - shift;
        if (c3 < 0.0)
        {
          s3 -= c3;
          c3 = 0.0;
        }
      }
      else
      {
        // When every cursor already matches the stored values, nothing is written and no settings
        // event is raised.
        return;
      }
      double temp;
      temp = 0.0;
      double tempS;
      tempS = 0.0;

      // this should swap the two cursor values
      if (c1 > c2)
      {
        temp = c2;
        tempS = s2;
        c2 = c1;
        s2 = s1;
        c1 = temp;
        s1 = tempS;
      }

      if (measure.Type == EPMeasures.MeasureTypes.AreaPopSpike
        || measure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum
        || measure.Type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum
        || measure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum
        || measure.Type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum)
      {
        // this should swap the other two if necessary
        if (c2 > c3)
        {
          temp = c3;
          tempS = s3;
          c3 = c2;
          s3 = s2;
          c2 = temp;
          s2 = tempS;

          if (c1 > c2)
          {
            temp = c2;
            tempS = s2;
            c2 = c1;
            s2 = s1;
            c1 = temp;
            s1 = tempS;
          }
        }
      }

      // The graph is updated to the sorted order, but only the main three cursors are stored; the
      // shifted ones are derived again from Shift_ms.
      AcquiredScatterGraph.Cursors[0].XPosition = c1;
      AcquiredScatterGraph.Cursors[1].XPosition = c2;
      AcquiredScatterGraph.Cursors[2].XPosition = c3;
      AcquiredScatterGraph.Cursors[3].XPosition = s1;
      AcquiredScatterGraph.Cursors[4].XPosition = s2;
      AcquiredScatterGraph.Cursors[5].XPosition = s3;
      lock (logic.ssLock)
      {
        logic.settings.MyMeasures.GetMeasure_ref(selMeas).SetXCursor(channel, 1, c1);
        logic.settings.MyMeasures.GetMeasure_ref(selMeas).SetXCursor(channel, 2, c2);
        logic.settings.MyMeasures.GetMeasure_ref(selMeas).SetXCursor(channel, 3, c3);
      }

      UpdateMeasureTables();
      FireSettingsChanged();
    }

    private void YCursorsCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      // The checkbox shows or hides cursors 6 and 7 together; their positions are not stored in
      // settings.
      AcquiredScatterGraph.Cursors[6].Visible = YCursorsCheckBox.Checked;
      AcquiredScatterGraph.Cursors[7].Visible = YCursorsCheckBox.Checked;
    }

    #endregion Modification Performers

    #region Measure Table Initiators
    private void AddButton_Click(object sender, EventArgs e)
    {
        int num;
        lock (logic.ssLock)
        {
            num = logic.settings.MyMeasures.NumMeasures;
        }

        // Every measure added by this button starts with the AmplitudeMaximum type.
        AddMeasure(EPMeasures.MeasureTypes.AmplitudeMaximum);
    }
    #endregion
  }
}
