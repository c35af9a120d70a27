namespace ZenbeLor.Mobius.Logic.Nodes.GridDisplay
{
	partial class GridControl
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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.GridPanel = new System.Windows.Forms.Panel();
            this.grControl1 = new GRV11.GRControl();
            this.button1 = new System.Windows.Forms.Button();
            this.AutoscaleCheckBox = new System.Windows.Forms.CheckBox();
            this.XRangeComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.YRangeComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ControlsPanel = new System.Windows.Forms.Panel();
            this.NumsCheckBox = new System.Windows.Forms.CheckBox();
            this.GridCheckBox = new System.Windows.Forms.CheckBox();
            this.CaptureButton = new System.Windows.Forms.Button();
            this.ControlsButton = new System.Windows.Forms.Button();
            this.GridPanel.SuspendLayout();
            this.ControlsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // GridPanel
            // 
            this.GridPanel.Controls.Add(this.grControl1);
            this.GridPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GridPanel.Location = new System.Drawing.Point(0, 0);
            this.GridPanel.Name = "GridPanel";
            this.GridPanel.Size = new System.Drawing.Size(732, 471);
            this.GridPanel.TabIndex = 11;
            // 
            // grControl1
            // 
            this.grControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.grControl1.Location = new System.Drawing.Point(0, 0);
            this.grControl1.Name = "grControl1";
            this.grControl1.Size = new System.Drawing.Size(732, 460);
            this.grControl1.TabIndex = 0;
            this.grControl1.Text = "grControl1";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(3, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(99, 23);
            this.button1.TabIndex = 5;
            this.button1.Text = "Autoscale Once";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.AutoscaleOnceButton_Click);
            // 
            // AutoscaleCheckBox
            // 
            this.AutoscaleCheckBox.AutoSize = true;
            this.AutoscaleCheckBox.Location = new System.Drawing.Point(114, 9);
            this.AutoscaleCheckBox.Name = "AutoscaleCheckBox";
            this.AutoscaleCheckBox.Size = new System.Drawing.Size(73, 17);
            this.AutoscaleCheckBox.TabIndex = 3;
            this.AutoscaleCheckBox.Text = "Autoscale";
            this.AutoscaleCheckBox.UseVisualStyleBackColor = true;
            this.AutoscaleCheckBox.CheckedChanged += new System.EventHandler(this.AutoscaleCheckBox_CheckedChanged);
            // 
            // XRangeComboBox
            // 
            this.XRangeComboBox.FormattingEnabled = true;
            this.XRangeComboBox.Items.AddRange(new object[] {
            "20",
            "50",
            "100",
            "200",
            "300",
            "400",
            "500"});
            this.XRangeComboBox.Location = new System.Drawing.Point(465, 6);
            this.XRangeComboBox.Name = "XRangeComboBox";
            this.XRangeComboBox.Size = new System.Drawing.Size(68, 21);
            this.XRangeComboBox.TabIndex = 4;
            this.XRangeComboBox.SelectedIndexChanged += new System.EventHandler(this.XRangeComboBox_SelectedIndexChanged);
            this.XRangeComboBox.Leave += new System.EventHandler(this.XRangeComboBox_Leave);
            this.XRangeComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.XRangeComboBox_KeyDown);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(201, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Voltage (uV/div)";
            // 
            // YRangeComboBox
            // 
            this.YRangeComboBox.FormattingEnabled = true;
            this.YRangeComboBox.Items.AddRange(new object[] {
            "1",
            "2.5",
            "5",
            "10",
            "25",
            "50",
            "100",
            "250",
            "500",
            "1000",
            "2000",
            "2500",
            "5000"});
            this.YRangeComboBox.Location = new System.Drawing.Point(293, 6);
            this.YRangeComboBox.Name = "YRangeComboBox";
            this.YRangeComboBox.Size = new System.Drawing.Size(63, 21);
            this.YRangeComboBox.TabIndex = 0;
            this.YRangeComboBox.SelectedIndexChanged += new System.EventHandler(this.YRangeComboBox_SelectedIndexChanged);
            this.YRangeComboBox.Leave += new System.EventHandler(this.YRangeComboBox_Leave);
            this.YRangeComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.YRangeComboBox_KeyDown);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(371, 10);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Duration (ms/div)";
            // 
            // ControlsPanel
            // 
            this.ControlsPanel.Controls.Add(this.NumsCheckBox);
            this.ControlsPanel.Controls.Add(this.GridCheckBox);
            this.ControlsPanel.Controls.Add(this.CaptureButton);
            this.ControlsPanel.Controls.Add(this.button1);
            this.ControlsPanel.Controls.Add(this.AutoscaleCheckBox);
            this.ControlsPanel.Controls.Add(this.XRangeComboBox);
            this.ControlsPanel.Controls.Add(this.label1);
            this.ControlsPanel.Controls.Add(this.YRangeComboBox);
            this.ControlsPanel.Controls.Add(this.label2);
            this.ControlsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ControlsPanel.Location = new System.Drawing.Point(0, 471);
            this.ControlsPanel.Name = "ControlsPanel";
            this.ControlsPanel.Size = new System.Drawing.Size(732, 29);
            this.ControlsPanel.TabIndex = 12;
            // 
            // NumsCheckBox
            // 
            this.NumsCheckBox.AutoSize = true;
            this.NumsCheckBox.Checked = true;
            this.NumsCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.NumsCheckBox.Location = new System.Drawing.Point(678, 10);
            this.NumsCheckBox.Name = "NumsCheckBox";
            this.NumsCheckBox.Size = new System.Drawing.Size(46, 17);
            this.NumsCheckBox.TabIndex = 8;
            this.NumsCheckBox.Text = "CHs";
            this.NumsCheckBox.UseVisualStyleBackColor = true;
            this.NumsCheckBox.CheckedChanged += new System.EventHandler(this.NumsCheckBox_CheckedChanged);
            // 
            // GridCheckBox
            // 
            this.GridCheckBox.AutoSize = true;
            this.GridCheckBox.Checked = true;
            this.GridCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.GridCheckBox.Location = new System.Drawing.Point(626, 10);
            this.GridCheckBox.Name = "GridCheckBox";
            this.GridCheckBox.Size = new System.Drawing.Size(47, 17);
            this.GridCheckBox.TabIndex = 7;
            this.GridCheckBox.Text = "Divs";
            this.GridCheckBox.UseVisualStyleBackColor = true;
            this.GridCheckBox.CheckedChanged += new System.EventHandler(this.GridCheckBox_CheckedChanged);
            // 
            // CaptureButton
            // 
            this.CaptureButton.Location = new System.Drawing.Point(543, 5);
            this.CaptureButton.Name = "CaptureButton";
            this.CaptureButton.Size = new System.Drawing.Size(75, 23);
            this.CaptureButton.TabIndex = 6;
            this.CaptureButton.Text = "Capture";
            this.CaptureButton.UseVisualStyleBackColor = true;
            this.CaptureButton.Click += new System.EventHandler(this.CaptureButton_Click);
            // 
            // ControlsButton
            // 
            this.ControlsButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ControlsButton.Location = new System.Drawing.Point(0, 461);
            this.ControlsButton.Name = "ControlsButton";
            this.ControlsButton.Size = new System.Drawing.Size(732, 10);
            this.ControlsButton.TabIndex = 13;
            this.ControlsButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.ControlsButton.UseVisualStyleBackColor = true;
            this.ControlsButton.Click += new System.EventHandler(this.ControlsButton_Click);
            // 
            // GridControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ControlsButton);
            this.Controls.Add(this.GridPanel);
            this.Controls.Add(this.ControlsPanel);
            this.MinimumSize = new System.Drawing.Size(732, 500);
            this.Name = "GridControl";
            this.Size = new System.Drawing.Size(732, 500);
            this.GridPanel.ResumeLayout(false);
            this.ControlsPanel.ResumeLayout(false);
            this.ControlsPanel.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

        private System.Windows.Forms.Panel GridPanel;
        private GRV11.GRControl grControl1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.CheckBox AutoscaleCheckBox;
        private System.Windows.Forms.ComboBox XRangeComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox YRangeComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel ControlsPanel;
        private System.Windows.Forms.Button ControlsButton;
        private System.Windows.Forms.CheckBox NumsCheckBox;
        private System.Windows.Forms.CheckBox GridCheckBox;
        private System.Windows.Forms.Button CaptureButton;
	}
}
