namespace ZenbeLor.Mobius.GridDisplay4x4
{
    partial class GridDisplay4x4Gui
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.GridToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.GridControl1 = new ZenbeLor.Mobius.Logic.Gui.Common.Grid4x4Control();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.GridControl1);
            this.contentPanel.Size = new System.Drawing.Size(367, 223);
            // 
            // GridToolTip
            // 
            this.GridToolTip.AutomaticDelay = 250;
            this.GridToolTip.ShowAlways = true;
            // 
            // GridControl1
            // 
            this.GridControl1.AutoScaleCheckBoxSetting = false;
            this.GridControl1.AutoScroll = true;
            this.GridControl1.BackgroundColor = System.Drawing.Color.Black;
            this.GridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GridControl1.HighlightChannelCol = 0;
            this.GridControl1.HighlightChannelRow = 0;
            this.GridControl1.InitialChannel = 0;
            this.GridControl1.Location = new System.Drawing.Point(0, 0);
            this.GridControl1.MinimumSize = new System.Drawing.Size(10, 10);
            this.GridControl1.MinorDivisions = true;
            this.GridControl1.Name = "GridControl1";
            this.GridControl1.NumGridCols = 4;
            this.GridControl1.NumGridRows = 4;
            this.GridControl1.SharedThresholds = null;
            this.GridControl1.Size = new System.Drawing.Size(367, 223);
            this.GridControl1.TabIndex = 0;
            this.GridControl1.XMaxRange_ms = double.NaN;
            this.GridControl1.YMaxRange_uV = double.NaN;
            // 
            // GridDisplay4x4Gui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(367, 250);
            this.Name = "GridDisplay4x4Gui";
            this.Size = new System.Drawing.Size(367, 250);
            this.contentPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolTip GridToolTip;
        private ZenbeLor.Mobius.Logic.Gui.Common.Grid4x4Control GridControl1;
    }
}
