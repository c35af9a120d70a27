namespace ZenbeLor.Mobius.Nodes.Gui
{
    partial class ComputeInterspikeGui
    {
        #region Component Designer generated code

        /// <summary> 
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.aveLabel = new System.Windows.Forms.Label();
            this.aveISIValueLabel = new System.Windows.Forms.Label();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.aveISIValueLabel);
            this.contentPanel.Controls.Add(this.aveLabel);
            this.contentPanel.Size = new System.Drawing.Size(173, 71);
            // 
            // aveLabel
            // 
            this.aveLabel.AutoSize = true;
            this.aveLabel.Location = new System.Drawing.Point(22, 12);
            this.aveLabel.Name = "aveLabel";
            this.aveLabel.Size = new System.Drawing.Size(105, 13);
            this.aveLabel.TabIndex = 25;
            this.aveLabel.Text = "Average Channel ISI";
            // 
            // aveISIValueLabel
            // 
            this.aveISIValueLabel.AutoSize = true;
            this.aveISIValueLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.aveISIValueLabel.Location = new System.Drawing.Point(31, 32);
            this.aveISIValueLabel.Name = "aveISIValueLabel";
            this.aveISIValueLabel.Size = new System.Drawing.Size(0, 17);
            this.aveISIValueLabel.TabIndex = 26;
            // 
            // ComputeInterspikeGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(175, 98);
            this.Name = "ComputeInterspikeGui";
            this.Size = new System.Drawing.Size(173, 98);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label aveLabel;
        private System.Windows.Forms.Label aveISIValueLabel;
    }
}
