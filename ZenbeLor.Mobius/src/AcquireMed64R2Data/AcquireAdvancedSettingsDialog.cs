/*
 * Shows four checkboxes seeded from the caller's values and copies each box into a private field
 * whenever it changes, so the read-only properties give the user's choices after the form closes.
 * The pre-amp box is inverted: a checked box means no pre-amplifier.
 */
using System;
using System.Windows.Forms;


namespace ZenbeLor.Mobius.AcquireMed64R2Data
{
  /// <summary>
  /// class AcquireAdvancedSettingsDialog.
  /// form allowing user to select various undocumented Acquire settings.
  /// </summary>
  public partial class AcquireAdvancedSettingsDialog : Form
  {
    private bool havePreAmp = true;
    private bool loopBack = false;
    private bool mobiusHeartBeat = false;
    private bool multiplex = false;

    public AcquireAdvancedSettingsDialog(bool havePreAmp, bool loopBack, bool mobiusHeartBeat, bool multiplex)
    {
      this.havePreAmp = havePreAmp;
      this.loopBack = loopBack;
      this.mobiusHeartBeat = mobiusHeartBeat;
      this.multiplex = multiplex;
      // The fields are set before the handlers are wired up, so the Checked assignments below only
      // fire handlers that write back the same values.
      InitializeComponent();
      NoPreCheckBox.Checked = !havePreAmp;
      LoopBackCheckBox.Checked = loopBack;
      MobiusHeartBeatCheckBox.Checked = mobiusHeartBeat;
      MultiplexingCheckBox.Checked = multiplex;
    }

    public bool HavePreAmp
    {
      get
      {
        return havePreAmp;
      }
    }
    public bool LoopBack
    {
      get
      {
        return loopBack;
      }
    }
    public bool MobiusHeartBeat
    {
      get
      {
        return mobiusHeartBeat;
      }
    }
    public bool Multiplex
    {
      get
      {
        return multiplex;
      }
    }

    /// <summary>
    /// This only closes the form. The CheckedChanged handlers have already updated the fields, so
    /// nothing needs copying here.
    /// </summary>
    private void OkButton_Click(object sender, EventArgs e)
    {
      Close();
    }

    private void NoPreCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      // A checked box means no pre-amp, so the field stores the negation.
      havePreAmp = !NoPreCheckBox.Checked;
    }

    private void LoopBackCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      loopBack = LoopBackCheckBox.Checked;
    }

    private void MobiusHeartBeatCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      mobiusHeartBeat = MobiusHeartBeatCheckBox.Checked;
    }

    private void MultiplexingCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      multiplex = MultiplexingCheckBox.Checked;
    }
  }
}
