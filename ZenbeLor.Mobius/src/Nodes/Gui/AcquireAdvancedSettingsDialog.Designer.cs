using System;
using System.Windows.Forms;
using ZenbeLor.Tools.Diagnostics;


namespace ZenbeLor.Mobius.Nodes.Gui
{
    /// <summary>
    /// Dialog for advanced acquisition settings.
    /// </summary>
 	public class AcquireAdvancedSettingsDialog : System.Windows.Forms.Form
	{
		private bool loopBack;

	    private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox NoPreCheckBox;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.CheckBox LoopBackCheckBox;
		private bool havePreAmp = true;

        public AcquireAdvancedSettingsDialog(bool havePreAmp, bool loopBack)
		{
			this.havePreAmp = havePreAmp;
			this.loopBack = loopBack;

			InitializeComponent();
						
			NoPreCheckBox.Checked = !havePreAmp;
			LoopBackCheckBox.Checked = loopBack;			
		}

		public bool HavePreAmp { get { return havePreAmp; } }
		public bool LoopBack { get { return loopBack; } }

        private void OkButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void NoPreCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            havePreAmp = !NoPreCheckBox.Checked;
        }

        private void LoopBackCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            loopBack = LoopBackCheckBox.Checked;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.NoPreCheckBox = new System.Windows.Forms.CheckBox();
            this.OkButton = new System.Windows.Forms.Button();
            this.LoopBackCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // NoPreCheckBox
            // 
            this.NoPreCheckBox.AutoSize = true;
            this.NoPreCheckBox.Location = new System.Drawing.Point(50, 24);
            this.NoPreCheckBox.Name = "NoPreCheckBox";
            this.NoPreCheckBox.Size = new System.Drawing.Size(276, 17);
            this.NoPreCheckBox.TabIndex = 0;
            this.NoPreCheckBox.Text = "Pre-amp not connected (increase input range by 10x)";
            this.NoPreCheckBox.UseVisualStyleBackColor = true;
            this.NoPreCheckBox.CheckedChanged += new System.EventHandler(this.NoPreCheckBox_CheckedChanged);
            // 
            // OkButton
            // 
            this.OkButton.Location = new System.Drawing.Point(146, 135);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 1;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // LoopBackCheckBox
            // 
            this.LoopBackCheckBox.AutoSize = true;
            this.LoopBackCheckBox.Location = new System.Drawing.Point(50, 58);
            this.LoopBackCheckBox.Name = "LoopBackCheckBox";
            this.LoopBackCheckBox.Size = new System.Drawing.Size(287, 17);
            this.LoopBackCheckBox.TabIndex = 2;
            this.LoopBackCheckBox.Text = "Loopback stimuli to main amp input (for debugging only)";
            this.LoopBackCheckBox.UseVisualStyleBackColor = true;
            this.LoopBackCheckBox.CheckedChanged += new System.EventHandler(this.LoopBackCheckBox_CheckedChanged);
            // 
            // AcquireAdvancedSettingsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(371, 184);
            this.Controls.Add(this.LoopBackCheckBox);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.NoPreCheckBox);
            this.Name = "AcquireAdvancedSettingsDialog";
            this.Text = "Advanced Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

       
    }
}
