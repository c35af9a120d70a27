/*
 * Collects activation keys for this machine. The constructor shows the hardware serial from
 * CopyProtection and, when keys.txt exists in the startup folder, fills the text box from it. Load
 * replaces the text with the contents of any file the user picks. OK writes the trimmed text and
 * one newline to a temporary file, hands that file to ActivationKeys.Save, deletes it, then closes
 * the dialog with DialogResult.OK.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Application
{
    /// <summary>
    /// Help > Activation: shows this machine's hardware serial, which the keys are issued for, and
    /// takes the keys the user types or loads from a file. On OK they become the keys file next to
    /// the program (ActivationKeys.Save); the caller then has CopyProtection read it again. The
    /// dialog makes no key and checks none.
    /// </summary>
    public class ActivationDialog : Form
    {
        /// <summary>
        /// Fixed when the type loads, from the startup folder; this class only reads it, to show
        /// the keys already stored.
        /// </summary>
        static readonly string keysFilePath = Path.Combine(System.Windows.Forms.Application.StartupPath, "keys.txt");

        public ActivationDialog(CopyProtection copyProtection)
        {
            InitializeComponent();
            serialTextBox.Text = copyProtection.GetHardwareSerialHexString();
            if (File.Exists(keysFilePath))
            {
                keysTextBox.Text = File.ReadAllText(keysFilePath);
            }
        }

        private void loadButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "Keys files (*.txt)|*.txt|All files (*.*)|*.*";
                openFileDialog.Title = "Load Keys File";
                if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    keysTextBox.Text = File.ReadAllText(openFileDialog.FileName);
                }
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // An empty keys file would end the demo period, so nothing is stored without keys.
            if (keysTextBox.Text.Trim().Length == 0)
            {
                // Returning here leaves DialogResult unset, so the dialog stays open: the OK
                // button has no DialogResult of its own.
                return;
            }
            string tempFile = Path.GetTempFileName();
            // Trimming drops blank lines at both ends, and the one added newline ends the last key
            // line.
            File.WriteAllText(tempFile, keysTextBox.Text.Trim() + Environment.NewLine);
            ActivationKeys.Save(tempFile);
            File.Delete(tempFile);
            DialogResult = DialogResult.OK;
        }

        #region Designer

        private Label serialLabel;
        private TextBox serialTextBox;
        private Label keysLabel;
        private TextBox keysTextBox;
        private Button loadButton;
        private Button okButton;
        private Button cancelButton;

        private void InitializeComponent()
        {
            this.serialLabel = new System.Windows.Forms.Label();
            this.serialTextBox = new System.Windows.Forms.TextBox();
            this.keysLabel = new System.Windows.Forms.Label();
            this.keysTextBox = new System.Windows.Forms.TextBox();
            this.loadButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // serialLabel
            // 
            this.serialLabel.Location = new System.Drawing.Point(12, 15);
            this.serialLabel.Name = "serialLabel";
            this.serialLabel.Size = new System.Drawing.Size(110, 20);
            this.serialLabel.Text = "Hardware serial:";
            // 
            // serialTextBox
            // 
            this.serialTextBox.Location = new System.Drawing.Point(124, 12);
            this.serialTextBox.Name = "serialTextBox";
            this.serialTextBox.ReadOnly = true;
            this.serialTextBox.Size = new System.Drawing.Size(300, 20);
            // 
            // keysLabel
            // 
            this.keysLabel.Location = new System.Drawing.Point(12, 44);
            this.keysLabel.Name = "keysLabel";
            this.keysLabel.Size = new System.Drawing.Size(412, 20);
            this.keysLabel.Text = "Activation keys (one \"module,index,key\" line each):";
            // 
            // keysTextBox
            // 
            this.keysTextBox.AcceptsReturn = true;
            this.keysTextBox.Location = new System.Drawing.Point(12, 66);
            this.keysTextBox.Multiline = true;
            this.keysTextBox.Name = "keysTextBox";
            this.keysTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.keysTextBox.Size = new System.Drawing.Size(412, 180);
            this.keysTextBox.WordWrap = false;
            // 
            // loadButton
            // 
            this.loadButton.Location = new System.Drawing.Point(12, 256);
            this.loadButton.Name = "loadButton";
            this.loadButton.Size = new System.Drawing.Size(110, 24);
            this.loadButton.Text = "Load from file...";
            this.loadButton.Click += new System.EventHandler(this.loadButton_Click);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(268, 256);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 24);
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(349, 256);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 24);
            this.cancelButton.Text = "Cancel";
            // 
            // ActivationDialog
            // 
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(436, 292);
            this.Controls.Add(this.serialLabel);
            this.Controls.Add(this.serialTextBox);
            this.Controls.Add(this.keysLabel);
            this.Controls.Add(this.keysTextBox);
            this.Controls.Add(this.loadButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivationDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Activation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
