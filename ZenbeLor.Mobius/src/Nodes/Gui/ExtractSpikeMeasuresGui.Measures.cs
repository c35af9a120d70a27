/*
 * Keeps the measure grid, the per-measure scatter graphs in both split-container panels and the
 * measure list in the node's settings in step with one another. Grid row i, the i-th control of
 * Panel1, the i-th control of Panel2 and measure i in settings all describe the same measure, so
 * every path adds or edits all four together. AddMeasure appends a new measure,
 * AddMeasuresFromLogic rebuilds the rows and graphs once from measures already held in settings,
 * and CellEndEdit applies name or type edits. Every read or write of logic.settings happens inside
 * lock(logic.ssLock), and each edit that changes settings ends with FireSettingsChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Nodes;
using Display = ZenbeLor.Mobius.Logic.Magic.Display;

namespace ZenbeLor.Mobius.Nodes.Gui {
    public partial class ExtractSpikeMeasuresGui : BaseNodeGui  {

        /// <summary>
        /// Handles an edit of the name cell (column 1) or the type cell (column 2) of a measure
        /// row. An empty or null cell is treated as a cancelled edit, and the previous value is put
        /// back from a copy of the stored measure. Edits to other columns change nothing here.
        /// </summary>
        private void EPMeasureGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)  {
            int rowIndex = e.RowIndex;
            int columnIndex = e.ColumnIndex;
            string nameStringTemp = null;
            Measure tempMeasure;
            lock (logic.ssLock) {
                // A copy is taken under the lock so the old name and type stay available for
                // restoring the cell, even if the stored measure changes later.
                tempMeasure = logic.settings.MyMeasures.GetMeasure_cpy(rowIndex);
            }

            // Column 1 holds the measure name shown on the graph axes.
            if (columnIndex == 1)
            {
                // The null test comes first, so ToString is never called on a null cell value. The
                // assignment inside the condition keeps the cell text for the branch that follows.
                if (EPMeasureGridView.Rows[rowIndex].Cells[1].Value == null || String.IsNullOrEmpty(nameStringTemp = EPMeasureGridView.Rows[rowIndex].Cells[1].Value.ToString())) {
                    // Puts the stored name back so the grid never shows a blank name.
                    EPMeasureGridView.Rows[rowIndex].Cells[1].Value = tempMeasure.Name;
                } else {
                    lock (logic.ssLock) {
                        // Changes the live measure in settings through GetMeasure_ref, not the
                        // copy in tempMeasure. The two Y-axis captions after this are found by the
                        // same row index, because the graph controls are stored in the same order
                        // as the rows.
                        logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Name = nameStringTemp;
                    }                    
                    ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[rowIndex]).YAxes[0].Caption = nameStringTemp;
                    ((ScatterGraph)MeasuresSplitContainer.Panel2.Controls[rowIndex]).YAxes[0].Caption = ">>" + nameStringTemp;
                    // Fired only when a name was actually stored. A restored blank edit does not
                    // fire it.
                    FireSettingsChanged();
                }
            }
            else if (columnIndex == 2) {
                // Column 2 holds the measure type as the text of an EPMeasures.MeasureTypes value,
                // and it is parsed with EPMeasures.ToEPMeasure.
                if (EPMeasureGridView.Rows[rowIndex].Cells[2].Value == null ||
                    String.IsNullOrEmpty(nameStringTemp = EPMeasureGridView.Rows[rowIndex].Cells[2].Value.ToString())) 
                {
                    // Restores the previous type text when the cell is cleared.
                    EPMeasureGridView.Rows[rowIndex].Cells[2].Value = tempMeasure.Type.ToString();
                } else {
                    // Shown, and the edit refused, when a paired-pulse (PPR) type is picked while
                    // the Shift_ms setting is zero.
                    String shiftMessage = "This is a paired-pulse measure." + "\n" + "You must set 'Shift' to a non-zero value to analyze the second pulse.";
                    String unitsString = null;
                    // Set inside the switch but acted on only after the lock is released.
                    bool shiftRequired = false;
                    lock (logic.ssLock) {
                        // Text that does not match a known type falls to the default case, which
                        // sets the type to None with no units.
                        EPMeasures.MeasureTypes em = EPMeasures.ToEPMeasure(nameStringTemp);
                        switch (em)
                        {
                            // Each plain case stores the chosen type on the live measure and picks
                            // the unit suffix that will be added to its name. Amplitudes use uV,
                            // times ms, slopes uV/ms, areas uV*ms, and every PPR type %.
                            case EPMeasures.MeasureTypes.AmplitudePeakToPeak:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.AmplitudePeakToPeak;
                                unitsString = "(uV)";
                                break;
                            case EPMeasures.MeasureTypes.AmplitudeMinimum:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.AmplitudeMinimum;
                                unitsString = "(uV)";
                                break;
                            case EPMeasures.MeasureTypes.AmplitudeMaximum:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.AmplitudeMaximum;
                                unitsString = "(uV)";
                                break;
                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum;
                                unitsString = "(ms)";
                                break;
                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum;
                                unitsString = "(ms)";
                                break;
                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax;
                                unitsString = "(ms)";
                                break;
                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin;
                                unitsString = "(ms)";
                                break;
                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin;
                                unitsString = "(ms)";
                                break;
                            case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax;
                                unitsString = "(ms)";
                                break;
                            case EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum;
                                unitsString = "(ms)";
                                break;
                            case EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum;
                                unitsString = "(ms)";
                                break;
                            case EPMeasures.MeasureTypes.TimeOfCrossingHorizCursor:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.TimeOfCrossingHorizCursor;
                                unitsString = "(ms)";
                                break;
                            case EPMeasures.MeasureTypes.TimeOfSlopeCrossingHorizCursor:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.TimeOfSlopeCrossingHorizCursor;
                                unitsString = "(ms)";
                                break;
                            case EPMeasures.MeasureTypes.SlopeLinearFit:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.SlopeLinearFit;
                                unitsString = "(uV/ms)";
                                break;
                            case EPMeasures.MeasureTypes.Slope1040LinearFit:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.Slope1040LinearFit;
                                unitsString = "(uV/ms)";
                                break;
                            case EPMeasures.MeasureTypes.Slope1090LinearFit:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.Slope1090LinearFit;
                                unitsString = "(uV/ms)";
                                break;
                            case EPMeasures.MeasureTypes.AreaAbsolute:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.AreaAbsolute;
                                unitsString = "(uV*ms)";
                                break;
                            case EPMeasures.MeasureTypes.AreaPopSpike:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.AreaPopSpike;
                                unitsString = "(uV*ms)";
                                break;
                            // Every PPR case follows the same pattern. If Shift_ms is zero, it
                            // flags shiftRequired, puts the old type text back in the cell and
                            // breaks out of the switch before storing anything. The break inside
                            // the lock leaves the whole switch, and re-entering ssLock on the same
                            // thread is allowed by Monitor.
                            case EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak:
                                lock (logic.ssLock) {
                                    if (logic.settings.Shift_ms == 0) {
                                        shiftRequired = true;
                                        EPMeasureGridView.Rows[rowIndex].Cells[2].Value = tempMeasure.Type.ToString();
                                        break;
                                    }
                                }
                                // Reached only when Shift_ms is non-zero, so the PPR type is
                                // stored only when a second pulse can be analysed.
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak;
                                unitsString = "(%)";
                                break;
                            case EPMeasures.MeasureTypes.PPRAmplitudeMinimum:
                                lock (logic.ssLock) {
                                    if (logic.settings.Shift_ms == 0) {
                                        shiftRequired = true;
                                        EPMeasureGridView.Rows[rowIndex].Cells[2].Value = tempMeasure.Type.ToString();
                                        break;
                                    }
                                }
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.PPRAmplitudeMinimum;
                                unitsString = "(%)";
                                break;
                            case EPMeasures.MeasureTypes.PPRAmplitudeMaximum:
                                lock (logic.ssLock) {
                                    if (logic.settings.Shift_ms == 0) {
                                        shiftRequired = true;
                                        EPMeasureGridView.Rows[rowIndex].Cells[2].Value = tempMeasure.Type.ToString();
                                        break;
                                    }
                                }
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.PPRAmplitudeMaximum;
                                unitsString = "(%)";
                                break;
                            case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
                                lock (logic.ssLock) {
                                    if (logic.settings.Shift_ms == 0) {
                                        shiftRequired = true;
                                        EPMeasureGridView.Rows[rowIndex].Cells[2].Value = tempMeasure.Type.ToString();
                                        break;
                                    }
                                }
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum;
                                unitsString = "(%)";
                                break;
                            case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
                                lock (logic.ssLock) {
                                    if (logic.settings.Shift_ms == 0) {
                                        shiftRequired = true;
                                        EPMeasureGridView.Rows[rowIndex].Cells[2].Value = tempMeasure.Type.ToString();
                                        break;
                                    }
                                }
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum;
                                unitsString = "(%)";
                                break;
                            case EPMeasures.MeasureTypes.PPRSlopeLinearFit:
                                lock (logic.ssLock) {
                                    if (logic.settings.Shift_ms == 0) {
                                        shiftRequired = true;
                                        EPMeasureGridView.Rows[rowIndex].Cells[2].Value = tempMeasure.Type.ToString();
                                        break;
                                    }
                                }
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.PPRSlopeLinearFit;
                                unitsString = "(%)";
                                break;
                            case EPMeasures.MeasureTypes.PPRSlope1040LinearFit:
                                lock (logic.ssLock) {
                                    if (logic.settings.Shift_ms == 0) {
                                        shiftRequired = true;
                                        EPMeasureGridView.Rows[rowIndex].Cells[2].Value = tempMeasure.Type.ToString();
                                        break;
                                    }
                                }
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.PPRSlope1040LinearFit;
                                unitsString = "(%)";
                                break;
                            case EPMeasures.MeasureTypes.PPRSlope1090LinearFit:
                                lock (logic.ssLock) {
                                    if (logic.settings.Shift_ms == 0) {
                                        shiftRequired = true;
                                        EPMeasureGridView.Rows[rowIndex].Cells[2].Value = tempMeasure.Type.ToString();
                                        break;
                                    }
                                }
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.PPRSlope1090LinearFit;
                                unitsString = "(%)";
                                break;
                            case EPMeasures.MeasureTypes.PPRAreaAbsolute:
                                lock (logic.ssLock) {
                                    if (logic.settings.Shift_ms == 0) {
                                        shiftRequired = true;
                                        EPMeasureGridView.Rows[rowIndex].Cells[2].Value = tempMeasure.Type.ToString();
                                        break;
                                    }
                                }
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.PPRAreaAbsolute;
                                unitsString = "(%)";
                                break;
                            case EPMeasures.MeasureTypes.PPRAreaPopSpike:
                                lock (logic.ssLock) {
                                    if (logic.settings.Shift_ms == 0) {
                                        shiftRequired = true;
                                        EPMeasureGridView.Rows[rowIndex].Cells[2].Value = tempMeasure.Type.ToString();
                                        break;
                                    }
                                }
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.PPRAreaPopSpike;
                                unitsString = "(%)";
                                break;
                            // An unrecognised type text makes the measure None with an empty
                            // suffix. The name then becomes just the entered text.
                            default:
                                logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Type = EPMeasures.MeasureTypes.None;
                                unitsString = String.Empty;
                                break;
                        }
                    }
                        
                    // The message box is shown only after ssLock has been released, so the modal
                    // dialog does not hold the lock while it waits. Returning here skips renaming,
                    // captions and FireSettingsChanged, so a refused PPR edit leaves settings
                    // unchanged.
                    if (shiftRequired) {
                        MessageBox.Show(shiftMessage);
                        return;
                    }
                    // A type change also renames the measure to the type text plus its units. For
                    // example, entering AreaAbsolute gives the name "AreaAbsolute(uV*ms)", the
                    // Panel1 caption "AreaAbsolute(uV*ms)" and the Panel2 caption
                    // ">>AreaAbsolute(uV*ms)".
                    EPMeasureGridView.Rows[rowIndex].Cells[1].Value = nameStringTemp + unitsString;
                    string combinedString = nameStringTemp + unitsString;
                    ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[rowIndex]).YAxes[0].Caption = combinedString;
                    ((ScatterGraph)MeasuresSplitContainer.Panel2.Controls[rowIndex]).YAxes[0].Caption = ">>" + combinedString;
                    // The stored name is updated to match the grid cell and the captions, so a
                    // later rebuild from settings shows the same text.
                    lock (logic.ssLock) {
                            logic.settings.MyMeasures.GetMeasure_ref(rowIndex).Name = nameStringTemp + unitsString;
                    }
                    // Called directly with a null sender, which the handler does not use. It
                    // re-selects this row in settings and refreshes the measure tables and charts
                    // for the new type.
                    EPMeasureGridView_RowEnter(null, new DataGridViewCellEventArgs(columnIndex, rowIndex));
                    FireSettingsChanged();
                }
            }
        }
    
    
        /// <summary>
        /// Appends one measure of the given type with a default name of the type plus units. It
        /// stores the measure in settings, adds a grid row and adds one scatter graph to each
        /// panel. New graphs start with a Y range of 10 to -10 and use a line color taken from a
        /// palette by measure index.
        /// </summary>
        void AddMeasure(EPMeasures.MeasureTypes measureType){
            int tempMeasures;
            // The grid row count before adding is the index the new row will get, and it is also
            // used as the new SelectedMeasure.
            int gridMeasures = EPMeasureGridView.Rows.Count;
            lock (logic.ssLock) {
                tempMeasures = logic.settings.MyMeasures.NumMeasures;

                // Leaves without adding anything when settings hold fewer measures than the grid
                // has rows, so rows, graphs and measures keep lining up by index.
                if (tempMeasures < gridMeasures)
                    return;
            }
            // Assign a color to the line...
            Color lineColor = Display.EPLineColors[tempMeasures % Display.EPLineColors.Length];
            // Detect units...
            string unitsString = null;
            // Types not listed here leave unitsString null, and string concatenation turns that
            // into nothing. The name is then just the type text. The time types and the two PPR
            // time types get a suffix with a leading space, for example "TimeOfAmplitudeMinimum
            // (ms)".
            switch (measureType)
            {
                case EPMeasures.MeasureTypes.AmplitudePeakToPeak:
                case EPMeasures.MeasureTypes.AmplitudeMaximum:
                case EPMeasures.MeasureTypes.AmplitudeMinimum:
                    unitsString = "(uV)";break;
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax:
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin:
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin:
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax:
                case EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum:
                case EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum:
                case EPMeasures.MeasureTypes.TimeOfCrossingHorizCursor:
                case EPMeasures.MeasureTypes.TimeOfSlopeCrossingHorizCursor:
                    unitsString = " (ms)";break;
                case EPMeasures.MeasureTypes.SlopeLinearFit:
                case EPMeasures.MeasureTypes.Slope1090LinearFit:
                case EPMeasures.MeasureTypes.Slope1040LinearFit:
                    unitsString = "(uV/ms)";break;
                case EPMeasures.MeasureTypes.AreaAbsolute:
                case EPMeasures.MeasureTypes.AreaPopSpike:
                    unitsString = "(uV*ms)";break;
                case EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak:
                case EPMeasures.MeasureTypes.PPRAmplitudeMaximum:
                case EPMeasures.MeasureTypes.PPRAmplitudeMinimum:
                    unitsString = "(%)";break;
                case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
                case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
                    unitsString = " (%)";break;
                case EPMeasures.MeasureTypes.PPRSlopeLinearFit:
                case EPMeasures.MeasureTypes.PPRSlope1090LinearFit:
                case EPMeasures.MeasureTypes.PPRSlope1040LinearFit:
                    unitsString = "(%)";break;
                case EPMeasures.MeasureTypes.PPRAreaAbsolute:
                case EPMeasures.MeasureTypes.PPRAreaPopSpike:
                    unitsString = "(%)";break;
            }
            String nameString = measureType.ToString() + unitsString;
            // Update a node-side settings... need to make sure these are added in this order!
            lock(logic.ssLock) {
                // The new measure gets one slot per active channel, with NaN for its two numeric
                // limits. Its SelectedMeasure is set to the index of the grid row that is about to
                // be added.
                logic.settings.MyMeasures.AddMeasure(new Measure(nameString, measureType, 
                    logic.settings.ActiveChannels_ref.Length, 
                    true,double.NaN,double.NaN));
                logic.settings.SelectedMeasure = gridMeasures;
                // The count is read again after adding, and it drives the menu items and the
                // cursor grid below.
                tempMeasures = logic.settings.MyMeasures.NumMeasures;
            }
            
            // The copy, paste and apply-to-all-channels cursor menu items become usable once at
            // least one measure exists.
            if (tempMeasures > 0) {
                copyCursorsToolStripMenuItem.Enabled = true;
                pasteCursorsToolStripMenuItem.Enabled = true;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = true;
                copyCursorsToolStripMenuItem1.Enabled = true;
                pasteCursorsToolStripMenuItem1.Enabled = true;
            }
            // Update the grid itself...
            EPMeasureGridView.Rows.Add();
            // The cursor grid appears when the first measure is added.
            if(tempMeasures == 1) {
                EPCursorGridView.Visible = true;
            }
            // Cell 0 shows only the line color, cell 1 the name, cell 2 the type text and cell 3 a
            // flag that starts as true.
            EPMeasureGridView.Rows[gridMeasures].Cells[0].Style.BackColor = lineColor;
            EPMeasureGridView.Rows[gridMeasures].Cells[1].Value = nameString;
            EPMeasureGridView.Rows[gridMeasures].Cells[2].Value = measureType.ToString();
            EPMeasureGridView.Rows[gridMeasures].Cells[3].Value = true;
            // Add the display graphs...
            MeasuresSplitContainer.Panel1.Controls.Add(CreateScatterGraph("Experiment time (mins)",nameString,
                lineColor,true,10d,-10d));
            // The Panel2 graph gets the same name with a ">>" prefix. CellEndEdit writes its
            // captions the same way. It is created with true in the fourth argument for Panel1 and
            // false for Panel2.
            MeasuresSplitContainer.Panel2.Controls.Add(CreateScatterGraph("Experiment time (mins)",">>" + nameString,
                lineColor,false,10d,-10d));
            
            // Called after both graphs are in place, so the charts are laid out with the new one
            // included.
            ResizeMeasureCharts();
            // Selects the name cell of the new row.
            EPMeasureGridView.Rows[gridMeasures].Cells[1].Selected = true;
            FireSettingsChanged();
        }

        /// <summary>
        /// Builds one grid row and two graphs for each measure already stored in settings. It runs
        /// at most once, because loadFromLogicDone stays set after the first call. Unlike
        /// AddMeasure, the graphs take the Y limits stored in each measure rather than 10 and -10.
        /// </summary>
        void AddMeasuresFromLogic() {
            // Get rid of redundant calls from OnDisplayLoad...
            if (loadFromLogicDone) return;
            // The flag is set before any work, so a repeated call returns at once even if the
            // first call is still building rows.
            loadFromLogicDone = true;
            // Add all the measures one by one from the node itself...
            int logicMeasures = 0;
            // Only the count is read here. Each measure is read again under the lock inside the
            // loop.
            lock (logic.ssLock) {
                logicMeasures = logic.settings.MyMeasures.NumMeasures;
            }
            if (logicMeasures > 0) {
                EPCursorGridView.Visible = true;
            }
            // Rows are added in the same order as the stored measures, so row o, graph o in each
            // panel and measure o match by index.
            for (int o = 0; o < logicMeasures; o++)
            {
                EPMeasureGridView.Rows.Add();

                string name;
                string type;
                double yMax;
                double yMin;
                lock (logic.ssLock) {
                    // Values are copied out under the lock, so the grid and graph work below runs
                    // without holding ssLock.
                    Measure m = logic.settings.MyMeasures.GetMeasure_ref(o);
                    name = m.Name;
                    type = m.Type.ToString();
                    yMax = m.YMax;
                    yMin = m.YMin;
                }

                // Add a table row ...
                EPMeasureGridView.Rows[o].Cells[1].Value = name;
                EPMeasureGridView.Rows[o].Cells[2].Value = type;
                EPMeasureGridView.Rows[o].Cells[3].Value = true;
                // Add the display graphs...
                Color lineColor = Display.EPLineColors[o % Display.EPLineColors.Length];
                MeasuresSplitContainer.Panel1.Controls.Add(CreateScatterGraph("Experiment time (mins)", name,
                    lineColor, true, yMax, yMin));
                MeasuresSplitContainer.Panel2.Controls.Add(CreateScatterGraph("Experiment time (mins)", ">>" + name,
                    lineColor, false, yMax, yMin));
                // Called once per added measure, so the layout is redone after each pair of
                // graphs.
                ResizeMeasureCharts();
                EPMeasureGridView.Rows[o].Cells[1].Selected = true;
            }
            // Select the last row (Updates the cursor & analysis tables...)
            lock (logic.ssLock) {
                // Selects the last measure. With no stored measures this stores -1.
                logic.settings.SelectedMeasure = logicMeasures-1;
                logicMeasures = logic.settings.MyMeasures.NumMeasures;
            }

            // Unlike AddMeasure, this also turns the cursor menu items off when there are no
            // measures.
            if(logicMeasures > 0) {
                copyCursorsToolStripMenuItem.Enabled = true;
                pasteCursorsToolStripMenuItem.Enabled = true;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = true;
                copyCursorsToolStripMenuItem1.Enabled = true;
                pasteCursorsToolStripMenuItem1.Enabled = true; 
            } else {
                copyCursorsToolStripMenuItem.Enabled = false;
                pasteCursorsToolStripMenuItem.Enabled = false;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = false;
                copyCursorsToolStripMenuItem1.Enabled = false;
                pasteCursorsToolStripMenuItem1.Enabled = false;
            }
        }

        /// <summary>
        /// Runs when a grid row gains focus, and is also called directly from CellEndEdit. It
        /// records the row as the selected measure in settings, then refreshes the measure tables
        /// and charts, which are updated after the selection is stored.
        /// </summary>
        private void EPMeasureGridView_RowEnter(object sender, DataGridViewCellEventArgs e) {
            // Update 'current selection' property used internally for UI adjustments (for edit fields, etc...)
            lock (logic.ssLock) {
                logic.settings.SelectedMeasure = e.RowIndex;
            }

            UpdateMeasureTables();
            UpdateMeasureCharts();
        }
    }
}
