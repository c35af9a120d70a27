namespace ZenbeLor.Mobius.AcquireMed64R2Data
{
  partial class AcquireAdvancedSettingsDialog
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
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
      this.MobiusHeartBeatCheckBox = new System.Windows.Forms.CheckBox();
      this.MultiplexingCheckBox = new System.Windows.Forms.CheckBox();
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
      this.OkButton.Location = new System.Drawing.Point(145, 181);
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
      // MultiplexingCheckBox
      // 
      this.MultiplexingCheckBox.AutoSize = true;
      this.MultiplexingCheckBox.Location = new System.Drawing.Point(50, 126);
      this.MultiplexingCheckBox.Name = "MultiplexingCheckBox";
      this.MultiplexingCheckBox.Size = new System.Drawing.Size(245, 17);
      this.MultiplexingCheckBox.TabIndex = 5;
      this.MultiplexingCheckBox.Text = "Enable multiplexing (requires special hardware)";
      this.MultiplexingCheckBox.UseVisualStyleBackColor = true;
      this.MultiplexingCheckBox.CheckedChanged += new System.EventHandler(this.MultiplexingCheckBox_CheckedChanged);
      // 
      // AcquireAdvancedSettingsDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(369, 236);
      this.Controls.Add(this.MultiplexingCheckBox);
      this.Controls.Add(this.MobiusHeartBeatCheckBox);
      this.Controls.Add(this.LoopBackCheckBox);
      this.Controls.Add(this.OkButton);
      this.Controls.Add(this.NoPreCheckBox);
      this.Name = "AcquireAdvancedSettingsDialog";
      this.Text = "Advanced Settings";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.CheckBox NoPreCheckBox;
    private System.Windows.Forms.Button OkButton;
    private System.Windows.Forms.CheckBox LoopBackCheckBox;
    private System.Windows.Forms.CheckBox MobiusHeartBeatCheckBox;
    private System.Windows.Forms.CheckBox MultiplexingCheckBox;
  }
}
