/*
 * Asks for a folder to clone the workflows of the working folder into. The source path is shown
 * read-only, and the destination can be typed or picked with Browse. OK closes the dialog only
 * after Directory.CreateDirectory has succeeded for the destination. The caller reads the trimmed
 * DestinationPath after DialogResult.OK.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ZenbeLor.Mobius.Application
{
    /// <summary>
    /// Working Directory > Clone workflows: shows the working folder the workflows are copied from
    /// and asks for the folder they are copied to. On OK the destination folder exists (it is made
    /// if needed) and DestinationPath holds it.
    /// </summary>
    public class CloneExperimentDialog : Form
    {
        public string DestinationPath
        {
            // Trimmed, so a path of only spaces reads as empty and OK ignores it.
            get { return destinationTextBox.Text.Trim(); }
            set { destinationTextBox.Text = value; }
        }

        public CloneExperimentDialog(string sourcePath)
        {
            InitializeComponent();
            sourceTextBox.Text = sourcePath;
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.ShowNewFolderButton = true;
                // Browsing starts at the typed destination, or at the source folder while none is
                // typed.
                folderBrowserDialog.SelectedPath = string.IsNullOrEmpty(DestinationPath) ? sourceTextBox.Text : DestinationPath;
                if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                {
                    DestinationPath = folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(DestinationPath))
            {
                return;
            }
            try
            {
                // CreateDirectory does nothing when the folder already exists, so an existing
                // folder is accepted. A bad path or missing rights throws; the message is shown
                // and the dialog stays open.
                Directory.CreateDirectory(DestinationPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Clone workflows", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        #region Designer

        private Label sourceLabel;
        private TextBox sourceTextBox;
        private Label destinationLabel;
        private TextBox destinationTextBox;
        private Button browseButton;
        private Button okButton;
        private Button cancelButton;

        private void InitializeComponent()
        {
            this.sourceLabel = new System.Windows.Forms.Label();
            this.sourceTextBox = new System.Windows.Forms.TextBox();
            this.destinationLabel = new System.Windows.Forms.Label();
            this.destinationTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // sourceLabel
            // 
            this.sourceLabel.Location = new System.Drawing.Point(12, 15);
            this.sourceLabel.Name = "sourceLabel";
            this.sourceLabel.Size = new System.Drawing.Size(80, 20);
            this.sourceLabel.Text = "From:";
            // 
            // sourceTextBox
            // 
            this.sourceTextBox.Location = new System.Drawing.Point(94, 12);
            this.sourceTextBox.Name = "sourceTextBox";
            this.sourceTextBox.ReadOnly = true;
            this.sourceTextBox.Size = new System.Drawing.Size(330, 20);
            // 
            // destinationLabel
            // 
            this.destinationLabel.Location = new System.Drawing.Point(12, 45);
            this.destinationLabel.Name = "destinationLabel";
            this.destinationLabel.Size = new System.Drawing.Size(80, 20);
            this.destinationLabel.Text = "To folder:";
            // 
            // destinationTextBox
            // 
            this.destinationTextBox.Location = new System.Drawing.Point(94, 42);
            this.destinationTextBox.Name = "destinationTextBox";
            this.destinationTextBox.Size = new System.Drawing.Size(250, 20);
            // 
            // browseButton
            // 
            this.browseButton.Location = new System.Drawing.Point(349, 40);
            this.browseButton.Name = "browseButton";
            this.browseButton.Size = new System.Drawing.Size(75, 24);
            this.browseButton.Text = "Browse...";
            this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(268, 76);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 24);
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(349, 76);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 24);
            this.cancelButton.Text = "Cancel";
            // 
            // CloneExperimentDialog
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(436, 112);
            this.Controls.Add(this.sourceLabel);
            this.Controls.Add(this.sourceTextBox);
            this.Controls.Add(this.destinationLabel);
            this.Controls.Add(this.destinationTextBox);
            this.Controls.Add(this.browseButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CloneExperimentDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Clone Workflows";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
