/*
 * Modal dialog whose two check boxes hold the values of DoNotSaveHash and DoNotVerifyHash. Values
 * set before showing appear checked. Values read afterwards are whatever the boxes show, even
 * after Cancel, so the caller must test for an OK result itself.
 */
using System.Windows.Forms;

namespace ZenbeLor.Mobius.Application.SettingsDialog
{
    /// <summary>
    /// Workflow > Settings: whether recorded data files get no hash file and whether replayed data
    /// files are not checked against theirs. The caller copies both flags into the protocol on OK.
    /// </summary>
    public class SettingsDialog : Form
    {
        public bool DoNotSaveHash
        {
            get { return doNotSaveHashCheckBox.Checked; }
            set { doNotSaveHashCheckBox.Checked = value; }
        }

        public bool DoNotVerifyHash
        {
            get { return doNotVerifyHashCheckBox.Checked; }
            set { doNotVerifyHashCheckBox.Checked = value; }
        }

        public SettingsDialog()
        {
            InitializeComponent();
        }

        #region Designer

        private CheckBox doNotSaveHashCheckBox;
        private CheckBox doNotVerifyHashCheckBox;
        private Button okButton;
        private Button cancelButton;

        private void InitializeComponent()
        {
            this.doNotSaveHashCheckBox = new System.Windows.Forms.CheckBox();
            this.doNotVerifyHashCheckBox = new System.Windows.Forms.CheckBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // doNotSaveHashCheckBox
            // 
            this.doNotSaveHashCheckBox.Location = new System.Drawing.Point(12, 12);
            this.doNotSaveHashCheckBox.Name = "doNotSaveHashCheckBox";
            this.doNotSaveHashCheckBox.Size = new System.Drawing.Size(268, 20);
            this.doNotSaveHashCheckBox.Text = "Do not save hash files of recorded data";
            // 
            // doNotVerifyHashCheckBox
            // 
            this.doNotVerifyHashCheckBox.Location = new System.Drawing.Point(12, 38);
            this.doNotVerifyHashCheckBox.Name = "doNotVerifyHashCheckBox";
            this.doNotVerifyHashCheckBox.Size = new System.Drawing.Size(268, 20);
            this.doNotVerifyHashCheckBox.Text = "Do not verify hash files of replayed data";
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(124, 70);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 24);
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(205, 70);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 24);
            this.cancelButton.Text = "Cancel";
            // 
            // SettingsDialog
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(292, 106);
            this.Controls.Add(this.doNotSaveHashCheckBox);
            this.Controls.Add(this.doNotVerifyHashCheckBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Workflow Settings";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
