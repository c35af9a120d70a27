/*
 * Lets the user pick the one electrode a stimulator drives: one radio button per electrode,
 * labelled 1..64, eight to a row as on the 8x8 probe. ActiveChannel is zero-based; it starts at
 * the channel given and changes only when the dialog is closed with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZenbeLor.Mobius
{
    /// <summary>
    /// Dialog that picks the stimulation target channel.
    /// </summary>
    public class StimChannelsDialog : Form
    {
        /// <summary>
        /// Index i holds the button for zero-based channel i; the array is sized by the probe's
        /// electrode count, not by anything passed in.
        /// </summary>
        private readonly RadioButton[] buttons;
        private int activeChannel;

        public StimChannelsDialog(int currentChannel)
        {
            InitializeComponent();
            // Kept as given even if it is outside 0..NumElectrodes-1. In that case no button
            // starts checked, and ActiveChannel returns this value unless the user picks one.
            activeChannel = currentChannel;
            buttons = new RadioButton[Logic.Magic.Probe.NumElectrodes];
            channelsPanel.SuspendLayout();
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i] = new RadioButton();
                buttons[i].Text = (i + 1).ToString();
                // Radio buttons that share channelsPanel as their parent exclude each other, so
                // checking one clears the rest.
                buttons[i].Checked = i == currentChannel;
                buttons[i].AutoSize = false;
                buttons[i].Size = new Size(45, 20);
                channelsPanel.Controls.Add(buttons[i]);
                // A new row after every eighth channel.
                channelsPanel.SetFlowBreak(buttons[i], (i + 1) % Logic.Magic.Probe.NumCols == 0);
            }
            channelsPanel.ResumeLayout();
        }

        /// <summary>
        /// The chosen channel, zero-based.
        /// </summary>
        public int ActiveChannel
        {
            get { return activeChannel; }
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Runs only on OK; Cancel leaves activeChannel at its starting value. If no button is
            // checked, the loop changes nothing.
            for (int i = 0; i < buttons.Length; i++)
                if (buttons[i].Checked)
                    activeChannel = i;
        }

        /// <summary>
        /// OK and Cancel both carry DialogResult values, so either one closes the dialog; only OK
        /// is wired to OkButton_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.channelsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // channelsPanel
            // 
            this.channelsPanel.AutoScroll = true;
            this.channelsPanel.Location = new System.Drawing.Point(12, 12);
            this.channelsPanel.Name = "channelsPanel";
            this.channelsPanel.Size = new System.Drawing.Size(420, 220);
            this.channelsPanel.TabIndex = 0;
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(276, 242);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(357, 242);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // StimChannelsDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(444, 277);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.channelsPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StimChannelsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Stimulation Channel";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.FlowLayoutPanel channelsPanel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
    }
}
