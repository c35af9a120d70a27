/*
 * Keeps three things in step: the measure grid, the pair of scatter graphs for each measure, and
 * the logic's measure list. A grid row index is also the index of a measure in
 * logic.settings.MyMeasures and of its two graphs in the MeasuresSplitContainer panels. Adding,
 * loading and editing therefore touch all three at the same index. Reads and writes of
 * logic.settings happen under logic.ssLock, while grid and graph changes are made after the lock
 * is released. Edits end with FireSettingsChanged, and entering a row records it as the selected
 * measure before the cursor table and charts are refreshed.
 */
using System;
using NIUI = NationalInstruments.UI;
using System.Windows.Forms;
using System.Runtime.Remoting.Messaging;
using ZenbeLor.Mobius.Logic;

using ZenbeLor.Tools.Math;

namespace ZenbeLor.Mobius.Nodes.Gui
{
	public partial class ExtractEPMeasuresGui : BaseNodeGui
	{
        /// <summary>
        /// Reacts only to edits in column 1 (name) and column 2 (type); an edit in any other column
        /// passes through without effect.
        /// </summary>
        private void EPMeasureGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // When the user changes the name or type of a measure, fire a settings update.
            int row = e.RowIndex;
            int col = e.ColumnIndex;
            String theString = null;
            Measure m;
            lock (logic.ssLock)
            {
                // A copy of the measure is taken before any change, so a rejected edit can put the
                // previous name or type back into the cell.
                m = logic.settings.MyMeasures.GetMeasure_cpy(row);
            }
            if (col == 1) // Measure column
            {
                // The assignment inside the condition captures the text only when the cell is not
                // null. An empty string also counts as blank, and the cell then gets the name from
                // the copy taken above.
                if (EPMeasureGridView.Rows[row].Cells[1].Value == null || String.IsNullOrEmpty(theString = EPMeasureGridView.Rows[row].Cells[1].Value.ToString()))
                {
                    // Blank name cannot be allowed
                    EPMeasureGridView.Rows[row].Cells[1].Value = m.Name;
                }
                else // Update measure name in logic and graph axis caption
                {
                    lock (logic.ssLock)
                    {
                        // Renames the stored measure through the reference, then updates the
                        // y-axis captions of the two graphs at the same index; the shifted graph's
                        // caption carries a ">>" prefix.
                        logic.settings.MyMeasures.GetMeasure_ref(row).Name = theString;
                    }
                    ((NIUI.WindowsForms.XYGraph)MeasuresSplitContainer.Panel1.Controls[row]).YAxes[0].Caption = theString;
                    ((NIUI.WindowsForms.XYGraph)MeasuresSplitContainer.Panel2.Controls[row]).YAxes[0].Caption = ">>" + theString;
                    FireSettingsChanged();
                }
            }
            else if (col == 2) // Type column
            {
                if (EPMeasureGridView.Rows[row].Cells[2].Value == null || String.IsNullOrEmpty(theString = EPMeasureGridView.Rows[row].Cells[2].Value.ToString()))
                {
                    // Blank type cannot be allowed
                    EPMeasureGridView.Rows[row].Cells[2].Value = m.Type.ToString();
                }
                else // Update measure type in logic and graph caption
                {
					// The warning text is used only if units is still null after the switch below.
					String msg = "This is a paired-pulse measure.\nYou must set 'Shift' to a non-zero value to analyze the second pulse.";
					String units = null;
					lock (logic.ssLock)
					{
						// The cell text is parsed into a type; a value that matches no case below
						// falls to default, which stores None with empty units, so the row is
						// accepted with no suffix.
						EPMeasures.MeasureTypes mType = EPMeasures.ToEPMeasure(theString);
						switch (mType)
						{
							case EPMeasures.MeasureTypes.AmplitudePeakToPeak:
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.AmplitudePeakToPeak;
								units = "(uV)";
								break;
							case EPMeasures.MeasureTypes.AmplitudeMinimum:
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.AmplitudeMinimum;
								units = "(uV)";
								break;
							case EPMeasures.MeasureTypes.AmplitudeMaximum:
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.AmplitudeMaximum;
								units = "(uV)";
								break;
							case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum;
								units = "(ms)";
								break;
							case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum;
								units = "(ms)";
								break;
							case EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum:
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum;
								units = "(ms)";
								break;
							case EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum:
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum;
								units = "(ms)";
								break;
							case EPMeasures.MeasureTypes.SlopeLinearFit:
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.SlopeLinearFit;
								units = "(uV/ms)";
								break;
							case EPMeasures.MeasureTypes.Slope1040LinearFit:
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.Slope1040LinearFit;
								units = "(uV/ms)";
								break;
							case EPMeasures.MeasureTypes.Slope1090LinearFit:
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.Slope1090LinearFit;
								units = "(uV/ms)";
								break;
							case EPMeasures.MeasureTypes.AreaAbsolute:
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.AreaAbsolute;
								units = "(uV*ms)";
								break;
							case EPMeasures.MeasureTypes.AreaPopSpike:
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.AreaPopSpike;
								units = "(uV*ms)";
								break;
							case EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak:
								// For paired-pulse types the inner lock re-enters ssLock, which
								// this thread already holds. The break inside it leaves the
								// switch, so with Shift_ms equal to zero the type is not stored
								// and units stays null.
								lock (logic.ssLock)
								{
									if (logic.settings.Shift_ms == 0) { break; }
								}
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak;
								units = "(%)";
								break;
							case EPMeasures.MeasureTypes.PPRAmplitudeMinimum:
								lock (logic.ssLock)
								{
									if (logic.settings.Shift_ms == 0) { break; }
								}
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRAmplitudeMinimum;
								units = "(%)";
								break;
							case EPMeasures.MeasureTypes.PPRAmplitudeMaximum:
								lock (logic.ssLock)
								{
									if (logic.settings.Shift_ms == 0) { break; }
								}
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRAmplitudeMaximum;
								units = "(%)";
								break;
							case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
								lock (logic.ssLock)
								{
									if (logic.settings.Shift_ms == 0) { break; }
								}
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum;
								units = "(%)";
								break;
							case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
								lock (logic.ssLock)
								{
									if (logic.settings.Shift_ms == 0) { break; }
								}
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum;
								units = "(%)";
								break;
							case EPMeasures.MeasureTypes.PPRSlopeLinearFit:
								lock (logic.ssLock)
								{
									if (logic.settings.Shift_ms == 0) { break; }
								}
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRSlopeLinearFit;
								units = "(%)";
								break;
							case EPMeasures.MeasureTypes.PPRSlope1040LinearFit:
								lock (logic.ssLock)
								{
									if (logic.settings.Shift_ms == 0) { break; }
								}
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRSlope1040LinearFit;
								units = "(%)";
								break;
							case EPMeasures.MeasureTypes.PPRSlope1090LinearFit:
								lock (logic.ssLock)
								{
									if (logic.settings.Shift_ms == 0) { break; }
								}
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRSlope1090LinearFit;
								units = "(%)";
								break;
							case EPMeasures.MeasureTypes.PPRAreaAbsolute:
								lock (logic.ssLock)
								{
									if (logic.settings.Shift_ms == 0) { break; }
								}
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRAreaAbsolute;
								units = "(%)";
								break;
							case EPMeasures.MeasureTypes.PPRAreaPopSpike:
								lock (logic.ssLock)
								{
									if (logic.settings.Shift_ms == 0) { break; }
								}
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRAreaPopSpike;
								units = "(%)";
								break;
							default:
								logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.None;
								units = String.Empty;
								break;
						}
					}
					
					// units is null only when a paired-pulse type was refused because Shift_ms is
					// zero. The user is warned, the cell goes back to the previous type from the
					// copy, and nothing else is touched.
					if (units == null) { MessageBox.Show(msg); EPMeasureGridView.Rows[row].Cells[2].Value = m.Type.ToString(); return; }
					// Changing the type also renames the measure to the type text plus its units.
					// For example, choosing SlopeLinearFit gives "SlopeLinearFit(uV/ms)" in the
					// name cell, both graph captions and the stored Name.
					EPMeasureGridView.Rows[row].Cells[1].Value = theString + units;
					theString = theString + units;
					((NIUI.WindowsForms.XYGraph)MeasuresSplitContainer.Panel1.Controls[row]).YAxes[0].Caption = theString;
					((NIUI.WindowsForms.XYGraph)MeasuresSplitContainer.Panel2.Controls[row]).YAxes[0].Caption = ">>" + theString;
					lock (logic.ssLock)
					{
						logic.settings.MyMeasures.GetMeasure_ref(row).Name = theString;
					}
					// Calling the row-entry handler directly marks this row as selected and
					// refreshes the cursor table, whose third-cursor column depends on the new
					// type.
					EPMeasureGridView_RowEnter(null, new DataGridViewCellEventArgs(col, row));
					FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Appends a measure of the given type. It stores the measure in logic and selects it, then
        /// adds a grid row plus a main and a shifted graph so that all three sit at the end of
        /// their lists.
        /// </summary>
        private void AddMeasure(EPMeasures.MeasureTypes measureType)
        {
            int i;
            int newRowIndex = EPMeasureGridView.Rows.Count;
            lock (logic.ssLock)
            {
                i = logic.settings.MyMeasures.NumMeasures;
                // Stops when logic holds fewer measures than the grid has rows.
                if (i < newRowIndex) { return; }
            }
            // The line colour cycles through the palette: with n colours, the measure at index n
            // reuses colour 0.
            System.Drawing.Color c = Magic.Display.EPLineColors[i % Magic.Display.EPLineColors.Length];
            String units = null;      
            // Types without a case here, such as None, leave units null; concatenating null adds
            // nothing, so the name is just the type name. Some suffixes start with a space, and
            // that space becomes part of the name.
            switch (measureType)
            {
                case EPMeasures.MeasureTypes.AmplitudePeakToPeak:
                    units = "(uV)";
                    break;
                case EPMeasures.MeasureTypes.AmplitudeMaximum:
                    units = "(uV)";
                    break;
                case EPMeasures.MeasureTypes.AmplitudeMinimum:
                    units = "(uV)";
                    break;
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
                    units = " (ms)";
                    break;
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
                    units = " (ms)";
                    break;
                case EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum:
                    units = " (ms)";
                    break;
                case EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum:
                    units = " (ms)";
                    break;
                case EPMeasures.MeasureTypes.SlopeLinearFit:
                    units = "(uV/ms)";
                    break;
                case EPMeasures.MeasureTypes.Slope1090LinearFit:
                    units = "(uV/ms)";
                    break;
                case EPMeasures.MeasureTypes.Slope1040LinearFit:
                    units = "(uV/ms)";
                    break;
                case EPMeasures.MeasureTypes.AreaAbsolute:
                    units = "(uV*ms)";
                    break;
                case EPMeasures.MeasureTypes.AreaPopSpike:
                    units = "(uV*ms)";
                    break;
                case EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak:
                    units = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRAmplitudeMaximum:
                    units = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRAmplitudeMinimum:
                    units = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
                    units = " (%)";
                    break;
                case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
                    units = " (%)";
                    break;
                case EPMeasures.MeasureTypes.PPRSlopeLinearFit:
                    units = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRSlope1090LinearFit:
                    units = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRSlope1040LinearFit:
                    units = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRAreaAbsolute:
                    units = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRAreaPopSpike:
                    units = "(%)";
                    break;
            }

            // For example, AmplitudePeakToPeak gives "AmplitudePeakToPeak(uV)" and
            // TimeOfAmplitudeMinimum gives "TimeOfAmplitudeMinimum (ms)".
            String theMeasureString = measureType.ToString() + units;

            lock (logic.ssLock) // Write new measure string to logic. Note the cell selection will change the current measure
            {
                logic.settings.MyMeasures.AddMeasure(
                    new Measure
                    (
                        theMeasureString,
                        measureType,
                        logic.settings.ActiveChannels_ref.Length,
                        true,
                        Double.NaN,
                        Double.NaN
                    )
                );
                // Selection is set by grid position, to the row that is about to be added.
                logic.settings.SelectedMeasure = newRowIndex;
                i = logic.settings.MyMeasures.NumMeasures;
            }
            // i is re-read after the add, so it counts the new measure.
            if (i > 0) // Enable cursor copy/paste (can't copy without a measure)
            {
                copyCursorsToolStripMenuItem.Enabled = true;
                pasteCursorsToolStripMenuItem.Enabled = true;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = true;
                copyCursorsToolStripMenuItem1.Enabled = true;
                pasteCursorsToolStripMenuItem1.Enabled = true;
            }
            EPMeasureGridView.Rows.Add();
            // Only the first measure makes the cursor grid visible; deleting the last measure
            // hides it again.
            if (i == 1) // First measure - make cursor visible
            {
                EPCursorGridView.Visible = true;
            }
            EPMeasureGridView.Rows[newRowIndex].Cells[0].Style.BackColor = c;
            EPMeasureGridView.Rows[newRowIndex].Cells[1].Value = theMeasureString;
            EPMeasureGridView.Rows[newRowIndex].Cells[2].Value = measureType.ToString();
            EPMeasureGridView.Rows[newRowIndex].Cells[3].Value = true;
            // Graphs are appended to both panels in row order, which the name and type edits rely
            // on when they index Panel1.Controls[row] and Panel2.Controls[row]. New graphs start
            // with a y range of 10 to -10.
            MeasuresSplitContainer.Panel1.Controls.Add(CreateScatterGraph("Experiment time (mins)", theMeasureString, c, true, 10, -10));
            MeasuresSplitContainer.Panel2.Controls.Add(CreateScatterGraph("Experiment time (mins)", ">>" + theMeasureString, c, false, 10, -10));
            ResizeMeasureCharts();
            EPMeasureGridView.Rows[newRowIndex].Cells[1].Selected = true;
            FireSettingsChanged();
        }


        /// <summary>
        /// Builds grid rows and graph pairs for the measures already held in logic.
        /// loadFromLogicDone makes this run at most once per instance, even when the first call
        /// finds no measures.
        /// </summary>
        private void AddMeasuresFromLogic()
        {
            if (loadFromLogicDone) return;
            loadFromLogicDone = true;
            int i = 0;
            lock (logic.ssLock)
            {
                i = logic.settings.MyMeasures.NumMeasures;
            }
            if (i > 0) { EPCursorGridView.Visible = true; }
            for (int j = 0; j < i; j++)
            {
                EPMeasureGridView.Rows.Add();
                String measureName;
                String measureType;
                Measure m;
                lock (logic.ssLock)
                {
                    // Only the name and type are read under the lock. m stays a reference, and its
                    // YMax and YMin are read after the lock is released to set each graph's y
                    // range.
                    m = logic.settings.MyMeasures.GetMeasure_ref(j);
                    measureName = m.Name;
                    measureType = m.Type.ToString();
                }
                EPMeasureGridView.Rows[j].Cells[1].Value = measureName;
                EPMeasureGridView.Rows[j].Cells[2].Value = measureType;
                EPMeasureGridView.Rows[j].Cells[3].Value = true;
                System.Drawing.Color c = Magic.Display.EPLineColors[j % Magic.Display.EPLineColors.Length];
                MeasuresSplitContainer.Panel1.Controls.Add(CreateScatterGraph("Experiment time (mins)", measureName, c, true, m.YMax, m.YMin));
                MeasuresSplitContainer.Panel2.Controls.Add(CreateScatterGraph("Experiment time (mins)", ">>" + measureName, c, false, m.YMax, m.YMin));
                ResizeMeasureCharts();
                EPMeasureGridView.Rows[j].Cells[1].Selected = true;
            }
            lock (logic.ssLock) // Grid selection fires settings updates, trigger these last
            {
                // Selects the last loaded measure, or -1 when there are none.
                logic.settings.SelectedMeasure = i - 1;
                i = logic.settings.MyMeasures.NumMeasures;
            }
            if (i > 0) // Enable cursor copy/paste
            {
                copyCursorsToolStripMenuItem.Enabled = true;
                pasteCursorsToolStripMenuItem.Enabled = true;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = true;
                copyCursorsToolStripMenuItem1.Enabled = true;
                pasteCursorsToolStripMenuItem1.Enabled = true;
            }
            else // Disable cursor copy/paste
            {
                copyCursorsToolStripMenuItem.Enabled = false;
                pasteCursorsToolStripMenuItem.Enabled = false;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = false;
                copyCursorsToolStripMenuItem1.Enabled = false;
                pasteCursorsToolStripMenuItem1.Enabled = false;
            }
        }

        /// <summary>
        /// Entering any row makes it the selected measure. UpdateMeasureTables takes ssLock itself,
        /// so it is called only after this lock is released.
        /// </summary>
        private void EPMeasureGridView_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.SelectedMeasure = e.RowIndex;
            }
            UpdateMeasureTables();
			UpdateMeasureCharts();
        }
	}
}
