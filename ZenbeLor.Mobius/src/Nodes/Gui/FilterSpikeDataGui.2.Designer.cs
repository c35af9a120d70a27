namespace ZenbeLor.Mobius.Nodes.Gui
{
    partial class FilterSpikeDataGui
    {
        private System.Windows.Forms.Label FilterParamLabel;
        private System.Windows.Forms.ComboBox FilterParamComboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox FilterTypeComboBox;

        private void InitializeComponent()
        {
            this.FilterParamLabel = new System.Windows.Forms.Label();
            this.FilterParamComboBox = new System.Windows.Forms.ComboBox();
            this.FilterTypeComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.label2);
            this.contentPanel.Controls.Add(this.FilterTypeComboBox);
            this.contentPanel.Controls.Add(this.FilterParamComboBox);
            this.contentPanel.Controls.Add(this.FilterParamLabel);
            this.contentPanel.Size = new System.Drawing.Size(151, 112);
            // 
            // FilterParamLabel
            // 
            this.FilterParamLabel.AutoSize = true;
            this.FilterParamLabel.Location = new System.Drawing.Point(10, 62);
            this.FilterParamLabel.Name = "FilterParamLabel";
            this.FilterParamLabel.Size = new System.Drawing.Size(61, 13);
            this.FilterParamLabel.TabIndex = 0;
            this.FilterParamLabel.Text = "Filter param";
            // 
            // FilterParamComboBox
            // 
            this.FilterParamComboBox.FormattingEnabled = true;
            this.FilterParamComboBox.Items.AddRange(new object[] {
            "1",
            "5",
            "10",
            "20",
            "500",
            "1000",
            "2500",
            "5000"});
            this.FilterParamComboBox.Location = new System.Drawing.Point(11, 80);
            this.FilterParamComboBox.Name = "FilterParamComboBox";
            this.FilterParamComboBox.Size = new System.Drawing.Size(126, 21);
            this.FilterParamComboBox.TabIndex = 1;
            this.FilterParamComboBox.SelectedIndexChanged += new System.EventHandler(this.FilterParamComboBox_SelectedIndexChanged);
            this.FilterParamComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FilterParamComboBox_KeyDown);
            this.FilterParamComboBox.Leave += new System.EventHandler(this.FilterParamComboBox_Leave);
            // 
            // FilterTypeComboBox
            // 
            this.FilterTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FilterTypeComboBox.FormattingEnabled = true;
            this.FilterTypeComboBox.Items.AddRange(new object[] {
            "Bessel highpass 2 pole",
            "Bessel highpass 9 pole",
            "Bessel lowpass 2 pole",
            "Bessel lowpass 9 pole",
            "Smoothing",
            "Smoothing (After 100ms)",
            "None"});
            this.FilterTypeComboBox.Location = new System.Drawing.Point(7, 30);
            this.FilterTypeComboBox.Name = "FilterTypeComboBox";
            this.FilterTypeComboBox.Size = new System.Drawing.Size(137, 21);
            this.FilterTypeComboBox.TabIndex = 2;
            this.FilterTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.FilterTypeComboBox_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 13);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Filter type";
            // 
            // FilterSpikeDataGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(151, 139);
            this.Name = "FilterSpikeDataGui";
            this.Size = new System.Drawing.Size(151, 139);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
