/*
 * Lets the user edit the list of measures taken from evoked waveforms, keeping three things in
 * step: the grid rows, the measure list in the shared settings, and a pair of trend charts per
 * measure in the two split-container panels. Row i, measure i and the i-th chart in each panel are
 * matched by position alone, so every add appends to all three in the same order. Settings are
 * only touched under logic.ssLock. Each committed change ends with FireSettingsChanged, and a row
 * change pushes the selected measure into settings before the tables and charts are redrawn.
 */
namespace ZenbeLor.Mobius.Nodes.Gui
{
    //.NET imports
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    //Third party imports
    using NationalInstruments.UI.WindowsForms;

    //User defined imports
    using ZenbeLor.Mobius.Logic;

    public partial class ExtractSpikeMeasuresGui : BaseNodeGui
    {
        #region Events

        /// <summary>
        /// Modification of Rows
        /// --------------------
        /// a. Modify Name
        ///   1. EPMeasureGridView Column 1
        ///   2. Measures.Name
        ///   3. Y axis captions of the measure charts
        /// b. Modify type
        ///   1. Measure.Type
        ///   2. Name with units, as in a.
        /// In all cases, the cells above must have a non-empty value.
        /// Paired-pulse types are only accepted when 'Shift' is non-zero.
        /// </summary>
        private void EPMeasureGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            const string ppralert = "This is a paired-pulse measure.\n" +
                                    "You must set \'Shift\' to a non-zero value to analyze the second pulse.";

            int row = e.RowIndex;
            int col = e.ColumnIndex;
            string val = null;
            Measure m;

            // The measure as it was before this edit; its name or type is written back into the
            // cell when the new value is rejected.
            lock (logic.ssLock) m = logic.settings.MyMeasures.GetMeasure_cpy(row);

            if (col == (int) CellColumns.Name)
            {
                // The assignment to val inside the condition only runs when Value is not null,
                // because || short-circuits; an empty string is rejected just like a missing
                // value.
                if (EPMeasureGridView.Rows[row].Cells[(int) CellColumns.Name].Value == null ||
                    String.IsNullOrEmpty((val = EPMeasureGridView.Rows[row].Cells[(int) CellColumns.Name].Value.ToString())))
                {
                    // Restores the previous name and leaves the settings untouched, so no settings
                    // event is raised.
                    EPMeasureGridView.Rows[row].Cells[(int) CellColumns.Name].Value = m.Name;
                    return;
                }

                // Panel1 and Panel2 controls are indexed by the grid row, which holds only because
                // charts are appended in the same order as rows; the Panel2 chart caption carries
                // a ">>" prefix.
                lock (logic.ssLock)
                    logic.settings.MyMeasures.GetMeasure_ref(row).Name = val;

                ((ScatterGraph)MeasuresSplitContainer.Panel1.Controls[row]).YAxes[0].Caption = val;
                ((ScatterGraph)MeasuresSplitContainer.Panel2.Controls[row]).YAxes[0].Caption = ">>" + val;
                // Raised only after both settings and chart captions hold the new name.
                FireSettingsChanged();
            }
            else if (col == (int) CellColumns.Type)
            {
                // Same check as for the name column: null or empty input puts back the stored type
                // and returns.
                if (EPMeasureGridView.Rows[row].Cells[(int) CellColumns.Type].Value == null ||
                    String.IsNullOrEmpty((val = EPMeasureGridView.Rows[row].Cells[(int) CellColumns.Type].Value.ToString())))
                {
                    EPMeasureGridView.Rows[row].Cells[(int) CellColumns.Type].Value = m.Type.ToString();
                    return;
                }

                // Suffix appended to the type text to form the new measure name and axis caption.
                string units = null;

                const string uv = "(uV)";
                const string ms = "(ms)";
                bool shiftIsZero = false;

                lock (logic.ssLock)
                {
                    // The chosen type text is turned back into a measure type; anything the switch
                    // does not list falls to the default branch.
                    EPMeasures.MeasureTypes type = EPMeasures.ToEPMeasure(val);
                    switch (type)
                    {
                        // Amplitude measures are labelled in microvolts.
                        case EPMeasures.MeasureTypes.AmplitudePeakToPeak:
                        case EPMeasures.MeasureTypes.AmplitudeMinimum:
                        case EPMeasures.MeasureTypes.AmplitudeMaximum:
                            units = uv;
                            break;
                        // Timing measures are labelled in milliseconds.
                        case EPMeasures.MeasureTypes.TimeOfAmplitudeMinimum:
                        case EPMeasures.MeasureTypes.TimeOfAmplitudeMaximum:
                        case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax:
                        case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin:
                        case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin:
                        case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax:
                        case EPMeasures.MeasureTypes.TimeFromMinimumToHalfMinimum:
                        case EPMeasures.MeasureTypes.TimeFromMaximumToHalfMaximum:
                            units = ms;
                            break;
                        // Slope measures get a per-millisecond label.
                        case EPMeasures.MeasureTypes.SlopeLinearFit:
                        case EPMeasures.MeasureTypes.Slope1040LinearFit:
                        case EPMeasures.MeasureTypes.Slope1090LinearFit:
                            units = "(uV/ms)";
                            break;
                        // Area measures are labelled as microvolt-milliseconds.
                        case EPMeasures.MeasureTypes.AreaAbsolute:
                        case EPMeasures.MeasureTypes.AreaPopSpike:
                            units = "(uV*ms)";
                            break;
                        // Paired-pulse measures compare the second pulse with the first, so they
                        // are labelled as a percentage.
                        case EPMeasures.MeasureTypes.PPRAmplitudePeakToPeak:
                        case EPMeasures.MeasureTypes.PPRAmplitudeMinimum:
                        case EPMeasures.MeasureTypes.PPRAmplitudeMaximum:
                        case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMinimum:
                        case EPMeasures.MeasureTypes.PPRTimeOfAmplitudeMaximum:
                        case EPMeasures.MeasureTypes.PPRSlopeLinearFit:
                        case EPMeasures.MeasureTypes.PPRSlope1040LinearFit:
                        case EPMeasures.MeasureTypes.PPRSlope1090LinearFit:
                        case EPMeasures.MeasureTypes.PPRAreaAbsolute:
                        case EPMeasures.MeasureTypes.PPRAreaPopSpike:
                            // With Shift_ms at zero, the user is warned, the cell is set back to
                            // the old type and the method returns before the type is stored, so
                            // settings, name and charts stay as they were. The message box is
                            // shown after ssLock is released.
                            if (logic.settings.Shift_ms == 0d)
                            {
                                shiftIsZero = true;
                                break;
                            }
                            units = "(%)";
                            break;
                        // Unlisted types are stored as None with no suffix, so the name becomes
                        // the entered text unchanged.
                        default:
                            type = EPMeasures.MeasureTypes.None;
                            units = string.Empty;
                            break;
                    }
                    // The type is stored inside the same lock in which Shift_ms was checked.
                    if (!shiftIsZero)
                        logic.settings.MyMeasures.GetMeasure_ref(row).Type = type;
                }

                if (shiftIsZero)
                {
                    MessageBox.Show(ppralert);
                    EPMeasureGridView.Rows[row].Cells[(int) CellColumns.Type].Value = m.Type.ToString();
                    return;
                }

                // Changing the type replaces any custom name, e.g. choosing AmplitudeMinimum gives
                // the name "AmplitudeMinimum(uV)".
                string name = val + units;
                EPMeasureGridView.Rows[row].Cells[(int) CellColumns.Name].Value = name;

                ((ScatterGraph) MeasuresSplitContainer.Panel1.Controls[row]).YAxes[0].Caption = name;
                ((ScatterGraph) MeasuresSplitContainer.Panel2.Controls[row]).YAxes[0].Caption = ">>" + name;

                // The name is stored under a second lock, after the grid and chart captions have
                // been updated.
                lock (logic.ssLock)
                    logic.settings.MyMeasures.GetMeasure_ref(row).Name = val + units;

                // Called directly, with a null sender, so the edited row becomes the selected
                // measure and tables and charts are redrawn for the new type.
                EPMeasureGridView_RowEnter(null, new DataGridViewCellEventArgs(col, row));

                FireSettingsChanged();
            }
        }

        #region AddMeasure methods

        /// <summary>
        /// Appends one measure of the given type. The settings list, the grid row and the two
        /// charts are all added at index numMeasures, the count before the add, and the new measure
        /// is selected.
        /// </summary>
        private void AddMeasure( EPMeasures.MeasureTypes measureType )
        {
            int rows;
            // The grid row count is also the index the new row and its charts will get.
            int numMeasures = EPMeasureGridView.Rows.Count;
            lock (logic.ssLock)
            {
                rows = logic.settings.MyMeasures.NumMeasures;
                // Gives up when settings hold fewer measures than the grid shows.
                if (rows < numMeasures)
                    return;
            }
            // Colours repeat through EPLineColors by measure index: with n colours, measure n gets
            // the same colour as measure 0.
            Color color = Magic.Display.EPLineColors[rows % Magic.Display.EPLineColors.Length];

            string units=null, text;
            EPMeasures.MeasureTypes type = measureType;

            // The switch only picks a name suffix; the default branch leaves units null, and
            // string concatenation treats null as empty, so the name is then the bare type name.
            switch (type)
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
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMax:
                    units = " (ms)";
                    break;
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMaxToMin:
                    units = " (ms)";
                    break;
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMin:
                    units = " (ms)";
                    break;
                case EPMeasures.MeasureTypes.TimeOfAmplitudeMinToMax:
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
                default:
                    break;
            }
            // For example, AmplitudeMaximum gives "AmplitudeMaximum(uV)" as the name, the grid
            // text and the chart caption.
            text = measureType.ToString() + units;
            
            lock (logic.ssLock)
            {
                // The new measure is sized to the number of active channels, and its last two
                // arguments are passed as NaN.
                logic.settings.MyMeasures.AddMeasure(
                    new Measure(text, measureType, logic.settings.ActiveChannels_ref.Length, true, double.NaN, double.NaN));
                // Selects the new measure by its index, numMeasures.
                logic.settings.SelectedMeasure = numMeasures;
                // The count is read again after the add, so the check below sees the new measure.
                rows = logic.settings.MyMeasures.NumMeasures;
            }

            // Cursor copy, paste and apply-to-all menu items are enabled once at least one measure
            // exists.
            if (rows > 0)
            {
                copyCursorsToolStripMenuItem.Enabled = true;
                pasteCursorsToolStripMenuItem.Enabled = true;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = true;
                copyCursorsToolStripMenuItem1.Enabled = true;
                pasteCursorsToolStripMenuItem1.Enabled = true;
            }

            // add new user content, of course only interested in last added member
            EPMeasureGridView.Rows.Add();

            // The cursor grid is shown when the first measure appears.
            if (rows == 1) EPCursorGridView.Visible = true;

            // Colour, name, type and Include are set on the row just added at index numMeasures.
            EPMeasureGridView.Rows[numMeasures].Cells[(int) CellColumns.Color].Style.BackColor = color;
            EPMeasureGridView.Rows[numMeasures].Cells[(int) CellColumns.Name].Value = text;
            EPMeasureGridView.Rows[numMeasures].Cells[(int) CellColumns.Type].Value = measureType.ToString();
            EPMeasureGridView.Rows[numMeasures].Cells[(int) CellColumns.Include].Value = true;

            // New charts start with a y range of 10 to -10; only the Panel1 chart gets true for
            // the fourth argument.
            MeasuresSplitContainer.Panel1.Controls.Add(CreateScatterGraph("Experiment time (mins)", text, color, true, 10, -10));
            MeasuresSplitContainer.Panel2.Controls.Add(CreateScatterGraph("Experiment time (mins)", ">>" + text, color, false, 10, -10));

            //must be after controls added to split panel
            ResizeMeasureCharts();

            // selected new measure
            EPMeasureGridView.Rows[numMeasures].Cells[(int) CellColumns.Name].Selected = true;

            // Raised once the settings, grid and charts all include the new measure.
            FireSettingsChanged();
        }

        /// <summary>
        /// Builds the grid rows and charts from measures already held in settings, for example
        /// after loading; the flag makes every call after the first return at once.
        /// </summary>
        private void AddMeasuresFromLogic()
        {
            if (loadFromLogicDone)
                return;
            loadFromLogicDone = true;
            int rows = 0;
            int i;

            lock (logic.ssLock)
                rows = logic.settings.MyMeasures.NumMeasures;

            // The cursor grid is only shown when there is at least one measure to show.
            if (rows > 0) EPCursorGridView.Visible = true;

            // add new user content
            for (i = 0; i < rows; i++)
            {
                // Row i and the two charts added further down belong to measure i, which keeps the
                // index matching that CellEndEdit relies on.
                EPMeasureGridView.Rows.Add();

                string name, type;
                Measure m;
                lock (logic.ssLock)
                {
                    // m is used after the lock is released, for the YMax and YMin of the chart
                    // ranges.
                    m = logic.settings.MyMeasures.GetMeasure_ref(i);
                    name = m.Name;
                    type = m.Type.ToString();
                }
                EPMeasureGridView.Rows[i].Cells[(int) CellColumns.Name].Value = name;
                EPMeasureGridView.Rows[i].Cells[(int) CellColumns.Type].Value = type;
                // Include is set to true for every loaded row, whatever the stored measure holds.
                EPMeasureGridView.Rows[i].Cells[(int) CellColumns.Include].Value = true;

                // Uses the same index-based colour rule as AddMeasure, so a reloaded measure keeps
                // the colour it had when it was added.
                Color color = Magic.Display.EPLineColors[i % Magic.Display.EPLineColors.Length];

                // Unlike a new measure, reloaded charts take the y range stored in the measure.
                MeasuresSplitContainer.Panel1.Controls.Add(CreateScatterGraph("Experiment time (mins)", name, color, true, m.YMax, m.YMin));
                MeasuresSplitContainer.Panel2.Controls.Add(CreateScatterGraph("Experiment time (mins)", ">>" + name, color, false, m.YMax, m.YMin));

                //must be after controls added to split panel
                ResizeMeasureCharts();

                // selected new measure
                EPMeasureGridView.Rows[i].Cells[(int) CellColumns.Name].Selected = true;
            }

            lock (logic.ssLock)
            {
                // The last measure ends up selected; with no measures this sets SelectedMeasure to
                // -1.
                logic.settings.SelectedMeasure = rows - 1;
                rows = logic.settings.MyMeasures.NumMeasures;
            }

            // Unlike AddMeasure, this also disables the cursor menu items when no measures exist.
            if (rows > 0)
            {
                copyCursorsToolStripMenuItem.Enabled = true;
                pasteCursorsToolStripMenuItem.Enabled = true;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = true;
                copyCursorsToolStripMenuItem1.Enabled = true;
                pasteCursorsToolStripMenuItem1.Enabled = true;
            }
            else
            {
                copyCursorsToolStripMenuItem.Enabled = false;
                pasteCursorsToolStripMenuItem.Enabled = false;
                applyCursorsToAllChannellsToolStripMenuItem.Enabled = false;
                copyCursorsToolStripMenuItem1.Enabled = false;
                pasteCursorsToolStripMenuItem1.Enabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Runs when the user enters a row and is also called directly after a type change: the row
        /// index becomes the selected measure in settings, then the tables and charts are redrawn
        /// to match.
        /// </summary>
        private void EPMeasureGridView_RowEnter( object sender, DataGridViewCellEventArgs e )
        {
            // hilight the related waveform and update the stats window

            lock (logic.ssLock)
                logic.settings.SelectedMeasure = e.RowIndex;

            UpdateMeasureTables();
            UpdateMeasureCharts();
        }

        #endregion
    }
}
