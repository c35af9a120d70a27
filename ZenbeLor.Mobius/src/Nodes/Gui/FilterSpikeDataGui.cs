/*
 * Lets the user pick the filter type and its parameter for a FilterSpikeDataNode, and writes each
 * change into the node settings under ssLock. The item order of the type list is cast directly to
 * and from FilterTypeEnum, so it must match the enum's values. Every route that commits the
 * parameter text goes through FilterParamComboBox_SelectedIndexChanged, which validates and clamps
 * it. Those routes are leaving the box, pressing Return, a list selection, a flush and a type
 * change.
 */
using System;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Nodes.Gui {
  public partial class FilterSpikeDataGui : BaseNodeGui {
    readonly FilterSpikeDataNode logic;
    public FilterSpikeDataGui() {
    }

    public FilterSpikeDataGui(BaseNodeLogic nodeLogic)
      : base(nodeLogic) {

      logic = (FilterSpikeDataNode)nodeLogic;

      InitializeComponent();
      SetSettings();
    }

    #region MustOverride

    protected override void SetSettings_OnGuiThread() {
      lock (logic.ssLock) {
        FilterParamComboBox.Text = logic.settings.FilterParam.ToString();
        // Setting SelectedIndex here raises FilterTypeComboBox_SelectedIndexChanged when the index
        // changes; that handler takes ssLock again on the same thread and fires a settings change.
        FilterTypeComboBox.SelectedIndex = (int)logic.settings.FilterType;
      }
    }

    protected override void EnableControls_OnGuiThread() {
      FilterTypeComboBox.Enabled = true;
      FilterParamComboBox.Enabled = true;
    }

    protected override void DisableControls_OnGuiThread() {
    }

    protected override void FlushModifications_OnGuiThread() {
      FilterParamComboBox_SelectedIndexChanged(this, null);
    }
    #endregion


    private void FilterParamComboBox_Leave(object sender, EventArgs e) {
      FilterParamComboBox_SelectedIndexChanged(this, null);
    }

    private void FilterParamComboBox_KeyDown(object sender, KeyEventArgs e) {
      if (e.KeyCode == Keys.Return) {
        FilterParamComboBox_SelectedIndexChanged(this, null);
      }
    }

    /// <summary>
    /// Text that does not parse as a number is replaced by the stored value. A parsed value is
    /// clamped to the range for the current type, so 12000 for a lowpass becomes 10000. Settings
    /// change only when the result differs from the stored value.
    /// </summary>
    private void FilterParamComboBox_SelectedIndexChanged(object sender, EventArgs e) {
      double d; // current filter param
      FilterSpikeDataSettings.FilterTypeEnum filterType;
      double minParam, maxParam;
      if (!Double.TryParse(FilterParamComboBox.Text, out d)) {
        lock (logic.ssLock) {
          FilterParamComboBox.Text = logic.settings.FilterParam.ToString();
        }
        return;
      }
      lock (logic.ssLock) {
        filterType = logic.settings.FilterType;
        if (filterType == FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass2 || 
            filterType == FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass9) {
          minParam = 0;
          maxParam = 10000;
        }
        else if (filterType == FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass2 || 
                 filterType == FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass9) {
          minParam = 0;
          maxParam = 10000;
        }
        else if (filterType == FilterSpikeDataSettings.FilterTypeEnum.None) {
          minParam = 0;
          maxParam = 2000;
        }
        else {
          // Reached only for an enum value not covered above.
          throw PDebug.Ex(this, "Wrong filter type");
        }
        // check that its a valid param
        if (d < minParam) {
          FilterParamComboBox.Text = minParam.ToString();
          d = minParam;
        }
        else if (d > maxParam) {
          FilterParamComboBox.Text = maxParam.ToString();
          d = maxParam;
        }
        if (d != logic.settings.FilterParam) {
          logic.settings.FilterParam = d;
          FireSettingsChanged();
        }
      }     
    }

    /// <summary>
    /// Hides the parameter controls for None and labels them for the Bessel types. It throws for a
    /// negative index, such as -1 when nothing is selected.
    /// </summary>
    private void FilterTypeComboBox_SelectedIndexChanged(object sender, EventArgs e) {
      int t = FilterTypeComboBox.SelectedIndex;
      if (t == (int)FilterSpikeDataSettings.FilterTypeEnum.None ) {
        FilterParamLabel.Visible = FilterParamComboBox.Visible = false;
      }
      else {
        FilterParamLabel.Visible = FilterParamComboBox.Visible = true;
      }

      // set text in filter param label
      if (t == (int)FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass2 ||
          t == (int)FilterSpikeDataSettings.FilterTypeEnum.BesselHighPass9 ||
          t == (int)FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass2 ||
          t == (int)FilterSpikeDataSettings.FilterTypeEnum.BesselLowPass9) {

        FilterParamLabel.Text = "Cutoff freq (Hz)";
      }
      else if (t >= (int)FilterSpikeDataSettings.FilterTypeEnum.None) {
        FilterParamLabel.Text = String.Empty;
      }
      else {
        throw PDebug.Ex(this, "Invalid selected index" + t);
      }

      // Update logic settings
      lock (logic.ssLock) {
        logic.settings.FilterType = (FilterSpikeDataSettings.FilterTypeEnum)t;
      }


      FireSettingsChanged();
      // Re-checks the current parameter against the new type's range; for example, 5000 is clamped
      // to 2000 when switching to None.
      FilterParamComboBox_SelectedIndexChanged(this, null);

    }


  }
}
