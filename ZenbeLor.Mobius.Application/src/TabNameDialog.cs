/*
 * Modal dialog holding one text box for a tab name, closed by OK or Cancel, which Enter and Esc
 * also trigger.
 */
using System.Windows.Forms;

namespace ZenbeLor.Mobius.Application
{
    /// <summary>
    /// Asks for the name of a layout tab (Layout > Add Tab, Rename Tab). TabName is the text shown
    /// on opening and the text typed when the dialog returns OK.
    /// </summary>
    public class TabNameDialog : Form
    {
        public string TabName
        {
            // Leading and trailing white space is removed on read but not on write, so a name of
            // only spaces reads back as an empty string.
            get { return tabNameTextBox.Text.Trim(); }
            set { tabNameTextBox.Text = value; }
        }

        public TabNameDialog()
        {
            InitializeComponent();
        }

        #region Designer

        private Label tabNameLabel;
        private TextBox tabNameTextBox;
        private Button okButton;
        private Button cancelButton;

        private void InitializeComponent()
        {
            this.tabNameLabel = new System.Windows.Forms.Label();
            this.tabNameTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tabNameLabel
            // 
            this.tabNameLabel.Location = new System.Drawing.Point(12, 15);
            this.tabNameLabel.Name = "tabNameLabel";
            this.tabNameLabel.Size = new System.Drawing.Size(70, 20);
            this.tabNameLabel.Text = "Tab name:";
            // 
            // tabNameTextBox
            // 
            this.tabNameTextBox.Location = new System.Drawing.Point(84, 12);
            this.tabNameTextBox.Name = "tabNameTextBox";
            this.tabNameTextBox.Size = new System.Drawing.Size(196, 20);
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(124, 46);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 24);
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(205, 46);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 24);
            this.cancelButton.Text = "Cancel";
            // 
            // TabNameDialog
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(292, 82);
            this.Controls.Add(this.tabNameLabel);
            this.Controls.Add(this.tabNameTextBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TabNameDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Tab Name";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
