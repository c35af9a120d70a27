/*
 * Keeps the measure table, the per-channel cursor table and two trend graphs per measure in step
 * with the measure list held in logic.settings. Measures are added from a type or rebuilt from the
 * stored settings, always in the same order, so grid row i,
 * MeasuresSplitContainer.Panel1.Controls[i] and Panel2.Controls[i] all belong to measure i. Edits
 * to a row's name or type are written back to the stored measure, both graph captions are
 * relabelled, and FireSettingsChanged is raised. Entering a row stores it as SelectedMeasure, and
 * the cursor table is then refilled for that measure through UpdateMeasureTables. Settings are
 * read and written inside lock(logic.ssLock), and grid and graph work mostly happens after the
 * lock is released.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

using ZenbeLor.Mobius.Utilities;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Magic;

namespace ZenbeLor.Mobius.Nodes.Gui {
    public partial class ExtractEPMeasuresGui : BaseNodeGui {

        /// <summary>
        /// Commits an edit to the name (column 1) or type (column 2) of measure row e.RowIndex;
        /// edits to other columns are ignored here.
        /// </summary>
        private void EPMeasureGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e) {
            int row = e.RowIndex;
            int col = e.ColumnIndex;
            string newValue = null;

            // Measure as it was before the edit, taken with the _cpy getter; its Name and Type are
            // what gets written back into the cell when an edit is refused.
            Measure aMeasure;
            lock (logic.ssLock) {
                aMeasure = logic.settings.MyMeasures.GetMeasure_cpy(row);
            }

            // Column 1 holds the display name, which is also the caption on both of the measure's
            // graphs.
            if (col == 1) {
                // Value is tested for null before ToString is called, and the assignment inside
                // the condition captures the text for use below; an empty entry puts the old name
                // back and returns, so a measure never ends up nameless.
                if ((EPMeasureGridView.Rows[row].Cells[1].Value == null) || (String.IsNullOrEmpty(newValue = EPMeasureGridView.Rows[row].Cells[1].Value.ToString()))) {
                    EPMeasureGridView.Rows[row].Cells[1].Value = aMeasure.Name;
                    return;
                }
                lock (logic.ssLock) {
                    // The _ref getter is used so the stored measure itself is renamed.
                    logic.settings.MyMeasures.GetMeasure_ref(row).Name = newValue;
                }
                ((XYGraph)MeasuresSplitContainer.Panel1.Controls[row]).YAxes[0].Caption = newValue;
                ((XYGraph)MeasuresSplitContainer.Panel2.Controls[row]).YAxes[0].Caption = ">>" + newValue;
                // Raised only after the settings and both captions carry the new name.
                FireSettingsChanged();
            }
            else if (col == 2) {
                // Column 2 holds the type as text; a null or empty entry restores the previous
                // type text and changes nothing else.
                if ((EPMeasureGridView.Rows[row].Cells[2].Value == null) || (String.IsNullOrEmpty(newValue = EPMeasureGridView.Rows[row].Cells[2].Value.ToString()))) {
                    EPMeasureGridView.Rows[row].Cells[2].Value = aMeasure.Type.ToString();
                    return;
                }
                // Shown for every paired-pulse type while Shift_ms is zero.
                string pprError = "This is a paired-pulse measure.\nYou must set 'Shift' to a non-zero value to analyze the second pulse.";
                string selectedMeasureUnits = null;
                EPMeasures.MeasureTypes mt;

                lock (logic.ssLock) {
                    // The text is parsed to a MeasureTypes value inside the lock, because the
                    // switch below reads Shift_ms and writes the stored measure.
                    mt = EPMeasures.ToEPMeasure(newValue);

				    // there are faster ways to do this, but this is the safest and pretty damn foolproof.
				    switch (mt) {
					    // Each plain case stores the type and picks the unit suffix for the name:
					    // uV for amplitudes, ms for times, uV/ms for slopes and uV*ms for areas.
					    case EPMeasures.MeasureTypes.AmplitudePeakToPeak:
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.AmplitudePeakToPeak;
						    selectedMeasureUnits = "(uV)";
						    break;
					    case EPMeasures.MeasureTypes.AmplitudeMinimum:
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.AmplitudeMinimum;
						    selectedMeasureUnits = "(uV)";
						    break;
					    case EPMeasures.MeasureTypes.AmplitudeMaximum:
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.AmplitudeMaximum;
						    selectedMeasureUnits = "(uV)";
						    break;
					    case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum;
						    selectedMeasureUnits = "(ms)";
						    break;
					    case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum;
						    selectedMeasureUnits = "(ms)";
						    break;
                        case EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum:
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum;
						    selectedMeasureUnits = "(ms)";
						    break;
					    case EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum:
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum;
						    selectedMeasureUnits = "(ms)";
						    break;
					    case EPMeasures.MeasureTypes.SlopeLinearFit:
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.SlopeLinearFit;
						    selectedMeasureUnits = "(uV/ms)";
						    break;
					    case EPMeasures.MeasureTypes.Slope1040LinearFit:
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.Slope1040LinearFit;
						    selectedMeasureUnits = "(uV/ms)";
						    break;
                        case EPMeasures.MeasureTypes.Slope1090LinearFit:
                            logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.Slope1090LinearFit;
						    selectedMeasureUnits = "(uV/ms)";
						    break;
					    case EPMeasures.MeasureTypes.AreaAbsolute:
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.AreaAbsolute;
						    selectedMeasureUnits = "(uV*ms)";
						    break;
					    case EPMeasures.MeasureTypes.AreaPopSpike:
                            logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.AreaPopSpike;
						    selectedMeasureUnits = "(uV*ms)";
						    break;

					    // Paired-pulse cases first require Shift_ms to be non-zero; otherwise they
					    // leave the switch with no units, and after the lock is released the
					    // message is shown, the cell gets the previous type text back, and the
					    // method returns before the type, name, captions or FireSettingsChanged
					    // are touched.
					    case EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak:
                            if (logic.settings.Shift_ms == 0)
                                break;
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak;
						    // All paired-pulse types use a percent suffix.
						    selectedMeasureUnits = "(%)";
						    break;
					    case EPMeasures.MeasureTypes.PPRAmplitudeMinimum:
                            if (logic.settings.Shift_ms == 0)
                                break;
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRAmplitudeMinimum;
						    selectedMeasureUnits = "(%)";
						    break;
					    case EPMeasures.MeasureTypes.PPRAmplitudeMaximum:
                            if (logic.settings.Shift_ms == 0)
                                break;
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRAmplitudeMaximum;
						    selectedMeasureUnits = "(%)";
						    break;
					    case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
                            if (logic.settings.Shift_ms == 0)
                                break;
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum;
						    selectedMeasureUnits = "(%)";
						    break;
					    case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
                            if (logic.settings.Shift_ms == 0)
                                break;
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum;
						    selectedMeasureUnits = "(%)";
						    break;
					    case EPMeasures.MeasureTypes.PPRSlopeLinearFit:
                            if (logic.settings.Shift_ms == 0)
                                break;
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRSlopeLinearFit;
						    selectedMeasureUnits = "(%)";
						    break;
					    case EPMeasures.MeasureTypes.PPRSlope1040LinearFit:
                            if (logic.settings.Shift_ms == 0)
                                break;
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRSlope1040LinearFit;
						    selectedMeasureUnits = "(%)";
						    break;
                        case EPMeasures.MeasureTypes.PPRSlope1090LinearFit:
                            if (logic.settings.Shift_ms == 0)
                                break;
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRSlope1090LinearFit;
						    selectedMeasureUnits = "(%)";
						    break;
					    case EPMeasures.MeasureTypes.PPRAreaAbsolute:
                            if (logic.settings.Shift_ms == 0)
                                break;
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRAreaAbsolute;
						    selectedMeasureUnits = "(%)";
						    break;
					    case EPMeasures.MeasureTypes.PPRAreaPopSpike:
                            if (logic.settings.Shift_ms == 0)
                                break;
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.PPRAreaPopSpike;
						    selectedMeasureUnits = "(%)";
						    break;
					    // Text that matches none of the listed types stores None with an empty
					    // suffix, so the name becomes the bare text.
					    default:
						    logic.settings.MyMeasures.GetMeasure_ref(row).Type = EPMeasures.MeasureTypes.None;
						    selectedMeasureUnits = string.Empty;
						    break;
				    }
                }
                if (selectedMeasureUnits == null) {
                    MessageBox.Show(pprError);
                    EPMeasureGridView.Rows[row].Cells[2].Value = aMeasure.Type.ToString();
                    return;
                }
                // Changing the type replaces any custom name with type text plus suffix; for
                // example, choosing AmplitudeMinimum sets the name to "AmplitudeMinimum(uV)".
                EPMeasureGridView.Rows[row].Cells[1].Value = newValue + selectedMeasureUnits;
                
                // The same string labels both graphs, with the second panel's caption prefixed by
                // ">>", matching how the graphs were created.
                string name = newValue + selectedMeasureUnits;
                ((XYGraph)MeasuresSplitContainer.Panel1.Controls[row]).YAxes[0].Caption = name;
                ((XYGraph)MeasuresSplitContainer.Panel2.Controls[row]).YAxes[0].Caption = ">>" + name;

                lock (logic.ssLock) {
                    // The stored name is kept equal to what the grid and graphs now show.
                    logic.settings.MyMeasures.GetMeasure_ref(row).Name = newValue + selectedMeasureUnits;
                }
                // RowEnter is called directly to make this row the SelectedMeasure and refresh the
                // cursor table and charts, because the new type may show or hide the third cursor
                // column; it reads only e.RowIndex, so a null sender is fine.
                EPMeasureGridView_RowEnter(null, new DataGridViewCellEventArgs(col, row));

                FireSettingsChanged();
            }
        }


        /// <summary>
        /// Appends a new measure of the given type with a default name of type plus unit, adds its
        /// grid row and two graphs, and makes it the selected measure.
        /// </summary>
        private void AddMeasure(EPMeasures.MeasureTypes measureType) {
            int num;
            int added;

            // The current row count is the index the new row will receive.
            added = EPMeasureGridView.Rows.Count;
            lock (logic.ssLock) {
                // Comparing the stored count with the grid rows: with 2 rows but only 1 stored
                // measure, num 1 < added 2 and nothing is added; with 2 and 2 the method goes on.
                num = logic.settings.MyMeasures.NumMeasures;
                if (num < added) return;
            }

            // Colour is picked by index and wraps around the palette, so with a palette of length
            // L the measure at index L reuses the first colour; AddMeasuresFromLogic and
            // UpdateMeasureTables use the same rule.
            Color lineColor = Display.EPLineColors[num % Display.EPLineColors.Length];

            // Stays null for types not listed, such as None; concatenating null leaves just the
            // type name.
            string extension = null;
            switch (measureType) {
                case EPMeasures.MeasureTypes.AmplitudePeakToPeak:
                    extension = "(uV)";
                    break;
                case EPMeasures.MeasureTypes.AmplitudeMaximum:
                    extension = "(uV)";
                    break;
                case EPMeasures.MeasureTypes.AmplitudeMinimum:
                    extension = "(uV)";
                    break;
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
                    // The time suffixes carry a leading space, so the name reads
                    // "TimeOfAmplitudeMinimum (ms)", while the other suffixes are joined directly.
                    extension = " (ms)";
                    break;
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
                    extension = " (ms)";
                    break;
                case EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum:
                    extension = " (ms)";
                    break;
                case EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum:
                    extension = " (ms)";
                    break;
                case EPMeasures.MeasureTypes.SlopeLinearFit:
                    extension = "(uV/ms)";
                    break;
                case EPMeasures.MeasureTypes.Slope1090LinearFit:
                    extension = "(uV/ms)";
                    break;
                case EPMeasures.MeasureTypes.Slope1040LinearFit:
                    extension = "(uV/ms)";
                    break;
                case EPMeasures.MeasureTypes.AreaAbsolute:
                    extension = "(uV*ms)";
                    break;
                case EPMeasures.MeasureTypes.AreaPopSpike:
                    extension = "(uV*ms)";
                    break;
                case EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak:
                    extension = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRAmplitudeMaximum:
                    extension = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRAmplitudeMinimum:
                    extension = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
                    extension = " (%)";
                    break;
                case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
                    extension = " (%)";
                    break;
                case EPMeasures.MeasureTypes.PPRSlopeLinearFit:
                    extension = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRSlope1090LinearFit:
                    extension = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRSlope1040LinearFit:
                    extension = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRAreaAbsolute:
                    extension = "(%)";
                    break;
                case EPMeasures.MeasureTypes.PPRAreaPopSpike:
                    extension = "(%)";
                    break;
            }
            // For example, AreaAbsolute gives the name "AreaAbsolute(uV*ms)".
            string name = measureType.ToString() + extension;
            lock (logic.ssLock) {
                // The new measure is sized by the full length of the ActiveChannels array, so it
                // holds cursor slots for every channel, not only the active ones.
                logic.settings.MyMeasures.AddMeasure(new Measure(name, measureType, logic.settings.ActiveChannels_ref.Length, true, double.NaN, double.NaN));
                // The new measure becomes the selected one, at index added.
                logic.settings.SelectedMeasure = added;
                // The count is read again after the add, and that value drives the menu and
                // cursor-table updates below.
                num = logic.settings.MyMeasures.NumMeasures;
            }

            // The cursor copy, paste and apply-to-all menu items are enabled once at least one
            // measure exists.
            if (num > 0) {
                copyCursorsToolStripMenuItem.Enabled = true;
                pasteCursorsToolStripMenuItem.Enabled = true;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = true;
                copyCursorsToolStripMenuItem1.Enabled = true;
                pasteCursorsToolStripMenuItem1.Enabled = true;
            }

            // The grid row is added only after the settings hold the measure, so row and measure
            // indices stay aligned.
            EPMeasureGridView.Rows.Add();
            // The cursor table is shown when the first measure appears.
            if (num == 1) EPCursorGridView.Visible = true;
            // Cell 0 is a colour swatch matching the graph line, cell 1 the name, cell 2 the type
            // text, and cell 3 starts as true.
            EPMeasureGridView.Rows[added].Cells[0].Style.BackColor = lineColor;
            EPMeasureGridView.Rows[added].Cells[1].Value = name;
            EPMeasureGridView.Rows[added].Cells[2].Value = measureType.ToString();
            EPMeasureGridView.Rows[added].Cells[3].Value = true;

            // One graph is appended to each panel so that their control indices match the row
            // index; 10 and -10 go in the positions where AddMeasuresFromLogic passes the
            // measure's YMax and YMin.
            MeasuresSplitContainer.Panel1.Controls.Add(CreateScatterGraph("Experiment time (mins)", name, lineColor, true, 10, -10));
            MeasuresSplitContainer.Panel2.Controls.Add(CreateScatterGraph("Experiment time (mins)", ">>" + name, lineColor, false, 10, -10));
            // Charts are re-laid out after each added graph.
            ResizeMeasureCharts();

            // Selects the new row's name cell.
            EPMeasureGridView.Rows[added].Cells[1].Selected = true;
            FireSettingsChanged();
        }


        // initialize the graph from the logic (when we are loaded after the logic)
        private void AddMeasuresFromLogic() {
            // The flag is set before any work, so a second or re-entrant call returns at once and
            // rows and graphs are never added twice.
            if (loadFromLogicDone) return;
            loadFromLogicDone = true;
            int num = 0;

            lock (logic.ssLock) {
                // The count is read once, and the loop below builds that many rows.
                num = logic.settings.MyMeasures.NumMeasures;
            }

            if (num > 0) EPCursorGridView.Visible = true;

            for (int i = 0; i < num; i++) {
                // Rows are appended, so row i matches measure i only when the grid starts empty.
                EPMeasureGridView.Rows.Add();
                string name, selectedMeasureType;
                Measure aMeasure;

                lock (logic.ssLock) {
                    // Name and type are read under the lock; aMeasure is also used after the lock
                    // for YMax and YMin.
                    aMeasure = logic.settings.MyMeasures.GetMeasure_ref(i);
                    name = aMeasure.Name;
                    selectedMeasureType = aMeasure.Type.ToString();
                }

                EPMeasureGridView.Rows[i].Cells[1].Value = name;
                EPMeasureGridView.Rows[i].Cells[2].Value = selectedMeasureType;
                EPMeasureGridView.Rows[i].Cells[3].Value = true;

                // Same colour rule as in AddMeasure, so a measure keeps its colour whether it was
                // added or reloaded.
                Color lineColor = Display.EPLineColors[i % Display.EPLineColors.Length];

                // Reloaded graphs take the stored YMax and YMin instead of the 10 and -10 that
                // AddMeasure passes.
                MeasuresSplitContainer.Panel1.Controls.Add(CreateScatterGraph("Experiment time (mins)", name, lineColor, true, aMeasure.YMax, aMeasure.YMin));
                MeasuresSplitContainer.Panel2.Controls.Add(CreateScatterGraph("Experiment time (mins)", ">>" + name, lineColor, false, aMeasure.YMax, aMeasure.YMin));
                // Resizing runs once per added pair of graphs.
                ResizeMeasureCharts();

                // Selection moves down with each row, so the last row ends up selected.
                EPMeasureGridView.Rows[i].Cells[1].Selected = true;
            }

            lock (logic.ssLock) {
                // The last measure becomes the selected one; with no measures this stores -1.
                logic.settings.SelectedMeasure = num - 1;
                num = logic.settings.MyMeasures.NumMeasures;
            }

            // Menu items follow the count read back just above: enabled when measures exist and
            // disabled when there are none.
            if (num > 0) {
                copyCursorsToolStripMenuItem.Enabled = true;
                pasteCursorsToolStripMenuItem.Enabled = true;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = true;
                copyCursorsToolStripMenuItem1.Enabled = true;
                pasteCursorsToolStripMenuItem1.Enabled = true;
            }
            else {
                copyCursorsToolStripMenuItem.Enabled = false;
                pasteCursorsToolStripMenuItem.Enabled = false;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = false;
                copyCursorsToolStripMenuItem1.Enabled = false;
                pasteCursorsToolStripMenuItem1.Enabled = false;
            }
        }


        /// <summary>
        /// Stores the entered row as SelectedMeasure before refreshing, because both updates read
        /// SelectedMeasure to choose which measure to show.
        /// </summary>
        private void EPMeasureGridView_RowEnter(object sender, DataGridViewCellEventArgs e) {
            lock (logic.ssLock) {
                logic.settings.SelectedMeasure = e.RowIndex;
            }

            UpdateMeasureTables();
            UpdateMeasureCharts();
        }


        /// <summary>
        /// Shows or hides the third cursor for the selected measure's type, then fills the cursor
        /// table with one row per active channel.
        /// </summary>
        public void UpdateMeasureTables() {
            int selectedMeasure;

            lock (logic.ssLock) {
                selectedMeasure = logic.settings.SelectedMeasure;
            }

            // Returns when the selected index points past the grid rows, for example when settings
            // name a measure whose row has not been built yet.
            if (selectedMeasure >= EPMeasureGridView.Rows.Count) return;

            // A measure of type None leaves the cursor table and cursors as they are.
            if (logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).Type == EPMeasures.MeasureTypes.None) return;

            EPMeasures.MeasureTypes type = logic.settings.MyMeasures.GetMeasure_ref(selectedMeasure).Type;
            // The third cursor column and Cursors[2] are visible only for TimeOfAmplitudeMinimum,
            // TimeOfAmplitudeMaximum, AreaPopSpike and their paired-pulse forms; every other type,
            // including unknown ones, hides them.
            switch (type) {
                case EPMeasures.MeasureTypes.AmplitudePeakToPeak:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.AmplitudeMinimum:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.AmplitudeMaximum:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
                    EPCursorGridView.Columns[3].Visible = true;
                    AcquiredScatterGraph.Cursors[2].Visible = true;
                    break;
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
                    EPCursorGridView.Columns[3].Visible = true;
                    AcquiredScatterGraph.Cursors[2].Visible = true;
                    break;
                case EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.AreaAbsolute:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.AreaPopSpike:
                    EPCursorGridView.Columns[3].Visible = true;
                    AcquiredScatterGraph.Cursors[2].Visible = true;
                    break;
                case EPMeasures.MeasureTypes.SlopeLinearFit:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.Slope1090LinearFit:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.Slope1040LinearFit:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.PPRAmplitudeMinimum:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.PPRAmplitudeMaximum:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
                    EPCursorGridView.Columns[3].Visible = true;
                    AcquiredScatterGraph.Cursors[2].Visible = true;
                    break;
                case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
                    EPCursorGridView.Columns[3].Visible = true;
                    AcquiredScatterGraph.Cursors[2].Visible = true;
                    break;
                case EPMeasures.MeasureTypes.PPRAreaAbsolute:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.PPRAreaPopSpike:
                    EPCursorGridView.Columns[3].Visible = true;
                    AcquiredScatterGraph.Cursors[2].Visible = true;
                    break;
                case EPMeasures.MeasureTypes.PPRSlopeLinearFit:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.PPRSlope1090LinearFit:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                case EPMeasures.MeasureTypes.PPRSlope1040LinearFit:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
                default:
                    EPCursorGridView.Columns[3].Visible = false;
                    AcquiredScatterGraph.Cursors[2].Visible = false;
                    break;
            }

            bool[] activeChannels;
            int numChannels;
            Measure aMeasure;
            int numActiveChannels;
            lock (logic.ssLock) {
                // Channel flags, counts and the measure are taken together under one lock, so the
                // loop below works from one consistent set of values.
                activeChannels = logic.settings.ActiveChannels_cpy;
                numChannels = logic.settings.NumChannels;
                aMeasure = logic.settings.MyMeasures.GetMeasure_cpy(selectedMeasure);
                numActiveChannels = logic.settings.NumActiveChannels;
            }

            bool grow = false;
            // Rows are rebuilt only when their count differs from the number of active channels;
            // otherwise existing rows are overwritten in place.
            if (EPCursorGridView.Rows.Count != numActiveChannels) {
                EPCursorGridView.Rows.Clear();
                grow = true;
            }
            // j counts table rows and i counts channels; with channels [true, false, true], rows 0
            // and 1 get the labels "1" and "3" and the cursors of channels 0 and 2.
            int j = 0;
            for (int i = 0; i < numChannels; i++) {
                if (activeChannels[i]) {
                    if (grow) {
                        EPCursorGridView.Rows.Add();
                    }
                    // Channel labels are 1-based, while i is 0-based.
                    EPCursorGridView.Rows[j].Cells[0].Value = (i + 1).ToString();
                    // Cursors are looked up by channel index i, not by table row j.
                    EPCursorGridView.Rows[j].Cells[1].Value = aMeasure.GetCursor(i, 1);
                    EPCursorGridView.Rows[j].Cells[2].Value = aMeasure.GetCursor(i, 2);
                    // The third cursor value is written only for the same types that make column 3
                    // visible; for other types the hidden cell keeps whatever it held.
                    if ((type == EPMeasures.MeasureTypes.AreaPopSpike) || (type == EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum)
                        || (type == EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum) || (type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum)
                        || (type == EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum) || (type == EPMeasures.MeasureTypes.PPRAreaPopSpike))
                        EPCursorGridView.Rows[j].Cells[3].Value = aMeasure.GetCursor(i, 3);
                    j++;
                }
            }

            // Every measure row's swatch is recoloured by its index, using the same colour rule as
            // the graphs.
            for (int i = 0; i < EPMeasureGridView.Rows.Count; i++) {
                Color lineColor = Display.EPLineColors[i % Display.EPLineColors.Length];
                EPMeasureGridView.Rows[i].Cells[0].Style.BackColor = lineColor;
            }
        }

    }
}
