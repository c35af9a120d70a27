/*
 * Edits the filter type and filter parameter of a FilterSpikeDataNode and writes each change into
 * its settings under ssLock. The type list's item index is cast directly to and from
 * FilterTypeEnum, so the list order has to follow the enum.
 * FilterParamComboBox_SelectedIndexChanged is the single place where parameter text is committed:
 * it parses it, clamps it to the range of the stored type, and fires a change only when the value
 * differs. A type change relabels or hides the parameter controls, stores the type, and then
 * re-runs that commit so the parameter fits the new range.
 */
using System;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.NoStimAcquireMed64Data;
using ZenbeLor.Tools.Diagnostics;
namespace ZenbeLor.Mobius.Nodes.Gui
{
    public partial class FilterSpikeDataGui : BaseNodeGui
    {
        /// <summary>
        /// Set only by the constructor that takes a node; the parameterless constructor leaves it
        /// null and creates no controls.
        /// </summary>
        readonly FilterSpikeDataNode logic;
        public FilterSpikeDataGui() : base()
        {
        }

        public FilterSpikeDataGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {

            // Throws InvalidCastException for any other node type; the controls must exist before
            // SetSettings writes into them.
            this.logic = (FilterSpikeDataNode)nodeLogic;
            this.InitializeComponent();
            this.SetSettings();
        }

        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                // The parameter text is written first, because setting SelectedIndex below can
                // raise the type handler, which re-commits whatever text the parameter box holds
                // at that moment.
                this.FilterParamComboBox.Text = logic.settings.FilterParam.ToString();
                // A changed index raises FilterTypeComboBox_SelectedIndexChanged, which takes
                // ssLock again on this same thread (a C# lock is re-entrant) and fires a settings
                // change.
                this.FilterTypeComboBox.SelectedIndex = (int)logic.settings.FilterType;
            }
        }
        protected override void EnableControls_OnGuiThread()
        {
            this.FilterTypeComboBox.Enabled = true;
            this.FilterParamComboBox.Enabled = true;
        }
        protected override void DisableControls_OnGuiThread()
        {
        }
        protected override void FlushModifications_OnGuiThread()
        {
            // Commits parameter text that was typed but never confirmed by Return or by leaving
            // the box.
            this.FilterParamComboBox_SelectedIndexChanged(this, null);
        }

        void FilterParamComboBox_Leave(object sender, EventArgs e)
        {
            this.FilterParamComboBox_SelectedIndexChanged(this, null);
        }
        void FilterParamComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            this.FilterParamComboBox_SelectedIndexChanged(this, null);
        }

        void FilterParamComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double val;
            // Parses with the current culture; text that does not parse is replaced by the stored
            // value, and nothing is stored or fired.
            if (!double.TryParse(FilterParamComboBox.Text, out val))
            {
                lock (logic.ssLock)
                {
                    this.FilterParamComboBox.Text = logic.settings.FilterParam.ToString();
                }
                return;
            }

            lock (logic.ssLock)
            {
                // The range comes from the stored type, not from the list. For example, under
                // Smoothing, 250 becomes 200 and 0.05 becomes 0.1.
                FilterSpikeDataSettings.FilterTypeEnum filterType = logic.settings.FilterType;

                double minValue, maxValue;
                if (filterType == FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass2 ||
                    filterType == FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass9)
                {
                    minValue = 0;
                    maxValue = 10000;
                }
                else if (filterType == FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass2 ||
                        filterType == FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass9)
                {
                    minValue = 0;
                    maxValue = 10000;
                }
                else if (filterType == FilterSpikeDataSettings.FilterTypeEnum.Smoothing ||
                        filterType == FilterSpikeDataSettings.FilterTypeEnum.Smoothing100)
                {
                    minValue = 0.1;
                    maxValue = 200;
                }
                else if (filterType == FilterSpikeDataSettings.FilterTypeEnum.None)
                {
                    minValue = 0;
                    maxValue = 2000;
                }
                else
                    throw PDebug.Ex(this, "Wrong filter type");

                // The box is rewritten only when clamping changes the value, so valid text keeps
                // the user's formatting.
                if (val < minValue)
                {
                    FilterParamComboBox.Text = minValue.ToString();
                    val = minValue;
                }
                else if (val > maxValue)
                {
                    FilterParamComboBox.Text = maxValue.ToString();
                    val = maxValue;
                }
                // Repeated flushes and leaves with an unchanged value raise no event.
                if (val != logic.settings.FilterParam)
                {
                    logic.settings.FilterParam = val;
                    this.FireSettingsChanged();
                }
            }
        }
        void FilterTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int filterType = FilterTypeComboBox.SelectedIndex;

            // Under None the parameter controls are hidden, but the value is still checked below
            // against the 0 to 2000 range.
            if (filterType == (int)FilterSpikeDataSettings.FilterTypeEnum.None)
            {
                FilterParamLabel.Visible = false;
                FilterParamComboBox.Visible = false;
            }
            else
            {
                FilterParamLabel.Visible = true;
                FilterParamComboBox.Visible = true;
            }

            // set correct filter param label
            if (filterType == (int)FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass2 ||
                filterType == (int)FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass9 ||
                filterType == (int)FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass2 ||
                filterType == (int)FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass9)
            {
                FilterParamLabel.Text = "Cutoff freq (Hz)";
            }
            else if (filterType == (int)FilterSpikeDataSettings.FilterTypeEnum.Smoothing ||
                filterType == (int)FilterSpikeDataSettings.FilterTypeEnum.Smoothing100)
            {
                FilterParamLabel.Text = "Window size (ms)";
            }
            else if (filterType >= (int)FilterSpikeDataSettings.FilterTypeEnum.None)
            {
                FilterParamLabel.Text = string.Empty;
            }
            else
            {
                throw PDebug.Ex(this, "Invalid selected index" + filterType);
            }

            lock (logic.ssLock)
            {
                // The index is cast without a range check, so this relies on the list order
                // matching the enum.
                logic.settings.FilterType = (FilterSpikeDataSettings.FilterTypeEnum)filterType;
            }
            this.FireSettingsChanged();
            // Re-checks the parameter against the new type's range; a 5000 Hz cutoff becomes 200
            // when Smoothing is chosen, which fires a second settings change.
            this.FilterParamComboBox_SelectedIndexChanged(this, null);
        }
    }
}
