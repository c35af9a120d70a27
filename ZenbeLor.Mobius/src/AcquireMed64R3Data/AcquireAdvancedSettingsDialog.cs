/*
 * Dialog that edits the advanced acquisition options. The constructor seeds private fields and the
 * matching controls, each control's CheckedChanged handler copies its new state back into its
 * field, and the caller reads the results through the getters after the dialog closes.
 */
using System;
using System.Windows.Forms;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.AcquireMed64R3Data
{
    public partial class AcquireAdvancedSettingsDialog : Form
    {
        // Properies

        private bool havePreAmp = true;
        public bool HavePreAmp
        { get { return this.havePreAmp; } }

        private bool loopBack = false;
        public bool LoopBack
        { get { return this.loopBack; } }

        private bool mobiusHeartBeat = false;
        public bool MobiusHeartBeat
        { get { return this.mobiusHeartBeat; } }

        private int numWells = 1;
        public int NumWells
        { get { return this.numWells; } }

        private bool colorWells = true;
        public bool ColorWells
        { get { return this.colorWells; } }

        private bool acqWarningBeep = false;
        public bool AcqWarningBeep
        { get { return this.acqWarningBeep; } }

        public AcquireAdvancedSettingsDialog(bool havePreAmp, bool loopBack, bool mobiusHeartBeat, int numWells, bool colorWells)
        {
            this.havePreAmp = havePreAmp;
            this.loopBack = loopBack;
            this.mobiusHeartBeat = mobiusHeartBeat;
            this.numWells = numWells;
            this.colorWells = colorWells;


            // Must come before the lines below, since the controls exist only after this call.
            // Setting Checked then raises the handlers, which write back the same values.
            InitializeComponent();

            // The checkbox means no pre-amp, so its state is the inverse of havePreAmp.
            this.NoPreCheckBox.Checked = !havePreAmp;
            this.LoopBackCheckBox.Checked = loopBack;
            this.MobiusHeartBeatCheckBox.Checked = mobiusHeartBeat;
            this.ColorWellsCheckBox.Checked = colorWells;
            // Any count other than 1, 4 or 8 leaves every radio button unchecked, and numWells
            // keeps the passed value until the user picks one.
            if (numWells == 1)
            {
                this.OneWellRadioButton.Checked = true;

            }
            else if (numWells == 4)
            {
                this.FourWellRadioButton.Checked = true;

            }
            else if (numWells == 8)
            {
                this.EightWellRadioButton.Checked = true;
            }


            return;
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            this.Close();
            return;
        }

        private void NoPreCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.havePreAmp = !this.NoPreCheckBox.Checked;
            return;
        }

        private void LoopBackCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.loopBack = this.LoopBackCheckBox.Checked;
            return;
        }

        private void MobiusHeartBeatCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.mobiusHeartBeat = this.MobiusHeartBeatCheckBox.Checked;
            return;
        }

        private void OneWellRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged also fires on the button losing its check, so only the newly checked
            // button sets numWells.
            if (OneWellRadioButton.Checked == true)
                this.numWells = 1;
            return;
        }

        private void FourWellRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (FourWellRadioButton.Checked == true)
                this.numWells = 4;
            return;
        }

        private void EightWellRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (EightWellRadioButton.Checked == true)
                this.numWells = 8;
            return;
        }

        private void ColorWellsCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.colorWells = this.ColorWellsCheckBox.Checked;
            return;
        }



    }
}
