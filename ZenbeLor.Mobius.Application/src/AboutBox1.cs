using System;
using System.Windows.Forms;

namespace ZenbeLor.Mobius.Application
{
    /// <summary>
    /// Help > About: product, version, revision and build date from SvnInfo.
    /// </summary>
    public class AboutBox1 : Form
    {
        public AboutBox1()
        {
            // The labels are null until InitializeComponent creates them, so it must run before
            // any Text is set.
            InitializeComponent();
            productLabel.Text = MainWindow.ProductNameString;
            versionLabel.Text = String.Format("Version {0}, revision {1}", SvnInfo.VersionNumber, SvnInfo.Revision);
            dateLabel.Text = String.Format("Built {0}", SvnInfo.DateAndTime);
            copyrightLabel.Text = String.Format("Copyright {0}", SvnInfo.CopyrightHolder);
        }

        #region Designer

        private Label productLabel;
        private Label versionLabel;
        private Label dateLabel;
        private Label copyrightLabel;
        private Button okButton;

        private void InitializeComponent()
        {
            this.productLabel = new System.Windows.Forms.Label();
            this.versionLabel = new System.Windows.Forms.Label();
            this.dateLabel = new System.Windows.Forms.Label();
            this.copyrightLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // productLabel
            // 
            this.productLabel.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont.FontFamily, 12F, System.Drawing.FontStyle.Bold);
            this.productLabel.Location = new System.Drawing.Point(12, 12);
            this.productLabel.Name = "productLabel";
            this.productLabel.Size = new System.Drawing.Size(268, 24);
            // 
            // versionLabel
            // 
            this.versionLabel.Location = new System.Drawing.Point(12, 42);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(268, 20);
            // 
            // dateLabel
            // 
            this.dateLabel.Location = new System.Drawing.Point(12, 64);
            this.dateLabel.Name = "dateLabel";
            this.dateLabel.Size = new System.Drawing.Size(268, 20);
            // 
            // copyrightLabel
            // 
            this.copyrightLabel.Location = new System.Drawing.Point(12, 86);
            this.copyrightLabel.Name = "copyrightLabel";
            this.copyrightLabel.Size = new System.Drawing.Size(268, 20);
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(205, 116);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 24);
            this.okButton.Text = "OK";
            // 
            // AboutBox1
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(292, 152);
            this.Controls.Add(this.productLabel);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.dateLabel);
            this.Controls.Add(this.copyrightLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox1";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About Mobius";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
