/*
 * Lets the user tick the active channels. The dialog edits the bool array it is given: one check
 * box per entry, labelled 1..n, eight to a row as on the 8x8 probe. Only OK writes the boxes back
 * into the array; Cancel leaves it as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenbeLor.Mobius
{
    /// <summary>
    /// Dialog that edits a bool[] of active channels in place.
    /// </summary>
    public partial class ActiveChannelsDialog : Form
    {
        private readonly bool[] channels;
        private readonly CheckBox[] boxes;

        public ActiveChannelsDialog(bool[] channels)
        {
            InitializeComponent();
            this.channels = channels;
            boxes = new CheckBox[channels.Length];
            channelsPanel.SuspendLayout();
            for (int i = 0; i < channels.Length; i++)
            {
                boxes[i] = new CheckBox();
                boxes[i].Text = (i + 1).ToString();
                boxes[i].Checked = channels[i];
                boxes[i].AutoSize = false;
                boxes[i].Size = new Size(45, 20);
                channelsPanel.Controls.Add(boxes[i]);
                // A new row after every eighth channel.
                channelsPanel.SetFlowBreak(boxes[i], (i + 1) % Logic.Magic.Probe.NumCols == 0);
            }
            channelsPanel.ResumeLayout();
        }

        private void SetAll(bool value)
        {
            foreach (CheckBox box in boxes)
                box.Checked = value;
        }

        private void AllButton_Click(object sender, EventArgs e)
        {
            SetAll(true);
        }

        private void NoneButton_Click(object sender, EventArgs e)
        {
            SetAll(false);
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < boxes.Length; i++)
                channels[i] = boxes[i].Checked;
        }
    }
}
