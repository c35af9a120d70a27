namespace ZenbeLor.Mobius.AcquireMed64R3Data
{
    partial class AcquireAdvancedSettingsDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.NoPreCheckBox = new System.Windows.Forms.CheckBox();
            this.OkButton = new System.Windows.Forms.Button();
            this.LoopBackCheckBox = new System.Windows.Forms.CheckBox();
            this.MobiusHeartBeatCheckBox = new System.Windows.Forms.CheckBox();
            this.ProbeTypeGroupBox = new System.Windows.Forms.GroupBox();
            this.OneWellRadioButton = new System.Windows.Forms.RadioButton();
            this.EightWellRadioButton = new System.Windows.Forms.RadioButton();
            this.FourWellRadioButton = new System.Windows.Forms.RadioButton();
            this.ColorWellsCheckBox = new System.Windows.Forms.CheckBox();
            this.ProbeTypeGroupBox.SuspendLayout();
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
            this.OkButton.Location = new System.Drawing.Point(141, 249);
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
            // MobiusHeartBeatCheckBox
            // 
            this.MobiusHeartBeatCheckBox.AutoSize = true;
            this.MobiusHeartBeatCheckBox.Location = new System.Drawing.Point(50, 91);
            this.MobiusHeartBeatCheckBox.Name = "MobiusHeartBeatCheckBox";
            this.MobiusHeartBeatCheckBox.Size = new System.Drawing.Size(273, 17);
            this.MobiusHeartBeatCheckBox.TabIndex = 3;
            this.MobiusHeartBeatCheckBox.Text = "Mobius heartbeat (beep every 500 ms if storing data)";
            this.MobiusHeartBeatCheckBox.UseVisualStyleBackColor = true;
            this.MobiusHeartBeatCheckBox.CheckedChanged += new System.EventHandler(this.MobiusHeartBeatCheckBox_CheckedChanged);
            // 
            // ProbeTypeGroupBox
            // 
            this.ProbeTypeGroupBox.Controls.Add(this.OneWellRadioButton);
            this.ProbeTypeGroupBox.Controls.Add(this.EightWellRadioButton);
            this.ProbeTypeGroupBox.Controls.Add(this.FourWellRadioButton);
            this.ProbeTypeGroupBox.Location = new System.Drawing.Point(50, 138);
            this.ProbeTypeGroupBox.Name = "ProbeTypeGroupBox";
            this.ProbeTypeGroupBox.Size = new System.Drawing.Size(83, 85);
            this.ProbeTypeGroupBox.TabIndex = 4;
            this.ProbeTypeGroupBox.TabStop = false;
            this.ProbeTypeGroupBox.Text = "Probe Type";
            // 
            // OneWellRadioButton
            // 
            this.OneWellRadioButton.AutoSize = true;
            this.OneWellRadioButton.Location = new System.Drawing.Point(10, 19);
            this.OneWellRadioButton.Name = "OneWellRadioButton";
            this.OneWellRadioButton.Size = new System.Drawing.Size(55, 17);
            this.OneWellRadioButton.TabIndex = 2;
            this.OneWellRadioButton.TabStop = true;
            this.OneWellRadioButton.Text = "1 Well";
            this.OneWellRadioButton.UseVisualStyleBackColor = true;
            this.OneWellRadioButton.CheckedChanged += new System.EventHandler(this.OneWellRadioButton_CheckedChanged);
            // 
            // EightWellRadioButton
            // 
            this.EightWellRadioButton.AutoSize = true;
            this.EightWellRadioButton.Location = new System.Drawing.Point(10, 60);
            this.EightWellRadioButton.Name = "EightWellRadioButton";
            this.EightWellRadioButton.Size = new System.Drawing.Size(55, 17);
            this.EightWellRadioButton.TabIndex = 1;
            this.EightWellRadioButton.TabStop = true;
            this.EightWellRadioButton.Text = "8 Well";
            this.EightWellRadioButton.UseVisualStyleBackColor = true;
            this.EightWellRadioButton.CheckedChanged += new System.EventHandler(this.EightWellRadioButton_CheckedChanged);
            // 
            // FourWellRadioButton
            // 
            this.FourWellRadioButton.AutoSize = true;
            this.FourWellRadioButton.Location = new System.Drawing.Point(10, 40);
            this.FourWellRadioButton.Name = "FourWellRadioButton";
            this.FourWellRadioButton.Size = new System.Drawing.Size(55, 17);
            this.FourWellRadioButton.TabIndex = 0;
            this.FourWellRadioButton.TabStop = true;
            this.FourWellRadioButton.Text = "4 Well";
            this.FourWellRadioButton.UseVisualStyleBackColor = true;
            this.FourWellRadioButton.CheckedChanged += new System.EventHandler(this.FourWellRadioButton_CheckedChanged);
            // 
            // ColorWellsCheckBox
            // 
            this.ColorWellsCheckBox.AutoSize = true;
            this.ColorWellsCheckBox.Location = new System.Drawing.Point(151, 177);
            this.ColorWellsCheckBox.Name = "ColorWellsCheckBox";
            this.ColorWellsCheckBox.Size = new System.Drawing.Size(163, 17);
            this.ColorWellsCheckBox.TabIndex = 5;
            this.ColorWellsCheckBox.Text = "Color wells in channel display";
            this.ColorWellsCheckBox.UseVisualStyleBackColor = true;
            this.ColorWellsCheckBox.CheckedChanged += new System.EventHandler(this.ColorWellsCheckBox_CheckedChanged);
            // 
            // AcquireAdvancedSettingsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(369, 305);
            this.Controls.Add(this.ColorWellsCheckBox);
            this.Controls.Add(this.ProbeTypeGroupBox);
            this.Controls.Add(this.MobiusHeartBeatCheckBox);
            this.Controls.Add(this.LoopBackCheckBox);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.NoPreCheckBox);
            this.Name = "AcquireAdvancedSettingsDialog";
            this.Text = "Advanced Settings";
            this.ProbeTypeGroupBox.ResumeLayout(false);
            this.ProbeTypeGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.CheckBox NoPreCheckBox;
        private System.Windows.Forms.Button OkButton;
        private System.Windows.Forms.CheckBox LoopBackCheckBox;
        private System.Windows.Forms.CheckBox MobiusHeartBeatCheckBox;
        private System.Windows.Forms.GroupBox ProbeTypeGroupBox;
        private System.Windows.Forms.RadioButton EightWellRadioButton;
        private System.Windows.Forms.RadioButton FourWellRadioButton;
        private System.Windows.Forms.CheckBox ColorWellsCheckBox;
        private System.Windows.Forms.RadioButton OneWellRadioButton;
    }
}
