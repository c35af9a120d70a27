/*
 * Holds two recording-hardware options for a caller: whether a pre-amp is present, and whether
 * loopback is on. The constructor copies the caller's values into private fields and shows them in
 * the checkboxes. Each checkbox change writes straight back to its field. The caller reads the
 * final values through the two read-only properties once the form has closed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZenbeLor.Mobius.Nodes.Gui {
    public class NoStimAcquireAdvancedSettingsDialog : Form {

            private bool havePreAmp=true;
            private bool loopBack;

            private IContainer components = null;
            private CheckBox NoPreCheckBox;
            private Button OkButton;
            private CheckBox LoopBackCheckBox;

            public NoStimAcquireAdvancedSettingsDialog( bool havePreAmp, bool loopBack) {
                this.havePreAmp = havePreAmp;
                this.loopBack = loopBack;
                InitializeComponent();
                // The box is labelled as the absence of a pre-amp, so it shows the inverse of
                // havePreAmp; NoPreCheckBox_CheckedChanged inverts it back.
                NoPreCheckBox.Checked = !havePreAmp;
                LoopBackCheckBox.Checked = loopBack;
            }

            public bool HavePreAmp {
                get { return havePreAmp; }
            }

            public bool LoopBack {
                get { return loopBack; }
            }

            void OkButton_Click(object sender, EventArgs e) {
                this.Close();
            }

            void NoPreCheckBox_CheckedChanged(object sender, EventArgs e) {
                havePreAmp = !NoPreCheckBox.Checked;
            }

            void LoopBackCheckBox_CheckedChanged(object sender, EventArgs e) {
                loopBack = LoopBackCheckBox.Checked;
            }

            protected override void Dispose(bool disposing) {
                if (disposing && (components != null)) {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }

            private void InitializeComponent() {
                this.NoPreCheckBox = new CheckBox();
                this.OkButton = new Button();
                this.LoopBackCheckBox = new CheckBox();
                this.SuspendLayout();
                // 
                // NoPreCheckBox
                // 
                this.NoPreCheckBox.AutoSize = true;
                this.NoPreCheckBox.Location = new Point(50, 24);
                this.NoPreCheckBox.Name = "NoPreCheckBox";
                this.NoPreCheckBox.Size = new Size(276, 17);
                this.NoPreCheckBox.TabIndex = 0;
                this.NoPreCheckBox.Text = "Pre-amp not connected (increase input range by 10x)";
                this.NoPreCheckBox.UseVisualStyleBackColor = true;
                this.NoPreCheckBox.CheckedChanged += new EventHandler(this.NoPreCheckBox_CheckedChanged);
                // 
                // OkButton
                // 
                this.OkButton.Location = new Point(146, 98);
                this.OkButton.Name = "OkButton";
                this.OkButton.Size = new Size(75, 23);
                this.OkButton.TabIndex = 1;
                this.OkButton.Text = "OK";
                this.OkButton.UseVisualStyleBackColor = true;
                this.OkButton.Click += new EventHandler(this.OkButton_Click);
                // 
                // LoopBackCheckBox
                // 
                this.LoopBackCheckBox.AutoSize = true;
                this.LoopBackCheckBox.Location = new Point(50, 58);
                this.LoopBackCheckBox.Name = "LoopBackCheckBox";
                this.LoopBackCheckBox.Size = new Size(287, 17);
                this.LoopBackCheckBox.TabIndex = 2;
                this.LoopBackCheckBox.Text = "Loopback stimuli to main amp input (for debugging only)";
                this.LoopBackCheckBox.UseVisualStyleBackColor = true;
                this.LoopBackCheckBox.Visible = false;
                this.LoopBackCheckBox.CheckedChanged += new EventHandler(this.LoopBackCheckBox_CheckedChanged);
                // 
                // NoStimAcquireAdvancedSettingsDialog
                // 
                this.AutoScaleDimensions = new SizeF(6F, 13F);
                this.AutoScaleMode = AutoScaleMode.Font;
                this.ClientSize = new Size(371, 141);
                this.Controls.Add(this.LoopBackCheckBox);
                this.Controls.Add(this.OkButton);
                this.Controls.Add(this.NoPreCheckBox);
                this.Name = "NoStimAcquireAdvancedSettingsDialog";
                this.Text = "Advanced Settings";
                this.ResumeLayout(false);
                this.PerformLayout();
            }

    }
}
