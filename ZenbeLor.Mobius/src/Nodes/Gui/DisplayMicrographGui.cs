/*
 * Shows one image file inside a node panel and lets the user pick the file, turn it by quarter
 * turns, and switch between a stretched view and one that keeps the aspect ratio. Each user action
 * changes the picture box first. It then writes the matching field of the logic node's settings
 * under logic.ssLock and calls FireSettingsChanged. SetSettings_OnGuiThread works the other way:
 * it reloads the stored file, reapplies the stored rotation count and restores the lock checkbox.
 * The folder of the last loaded file sits in a static field, so every instance of this panel
 * shares it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class DisplayMicrographGui : BaseNodeGui
    {
        private readonly ZenbeLor.Mobius.Logic.DisplayMicrographNode logic;

        //Members
        private System.Windows.Forms.Panel LowerPanel;
        private System.Windows.Forms.Panel UpperPanel;
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.PictureBox MicrographPictureBox;
        private System.Windows.Forms.Button MicrographOpenButton;
        private System.Windows.Forms.TextBox MicrographTextBox;
        private System.Windows.Forms.Label MicrographLabel;
        private System.Windows.Forms.Button RotateButton;
        private System.Windows.Forms.CheckBox AspectCheckBox;
        /// <summary>
        /// Static, so one value serves all instances; null until the first dialog or successful
        /// load sets it.
        /// </summary>
        private static string PersistentOpenPath = null;

        private void InitializeComponent()
        {
            this.LowerPanel = new System.Windows.Forms.Panel();
            this.AspectCheckBox = new System.Windows.Forms.CheckBox();
            this.RotateButton = new System.Windows.Forms.Button();
            this.MicrographOpenButton = new System.Windows.Forms.Button();
            this.MicrographTextBox = new System.Windows.Forms.TextBox();
            this.MicrographLabel = new System.Windows.Forms.Label();
            this.UpperPanel = new System.Windows.Forms.Panel();
            this.MicrographPictureBox = new System.Windows.Forms.PictureBox();
            this.contentPanel.SuspendLayout();
            this.LowerPanel.SuspendLayout();
            this.UpperPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.MicrographPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
            this.contentPanel.Controls.Add(this.UpperPanel);
            this.contentPanel.Controls.Add(this.LowerPanel);
            this.contentPanel.Size = new System.Drawing.Size(445, 266);
            // 
            // LowerPanel
            // 
            this.LowerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.LowerPanel.Controls.Add(this.AspectCheckBox);
            this.LowerPanel.Controls.Add(this.RotateButton);
            this.LowerPanel.Controls.Add(this.MicrographOpenButton);
            this.LowerPanel.Controls.Add(this.MicrographTextBox);
            this.LowerPanel.Controls.Add(this.MicrographLabel);
            this.LowerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.LowerPanel.Location = new System.Drawing.Point(0, 235);
            this.LowerPanel.Name = "LowerPanel";
            this.LowerPanel.Size = new System.Drawing.Size(445, 31);
            this.LowerPanel.TabIndex = 16;
            // 
            // AspectCheckBox
            // 
            this.AspectCheckBox.AutoSize = true;
            this.AspectCheckBox.Location = new System.Drawing.Point(352, 8);
            this.AspectCheckBox.Name = "AspectCheckBox";
            this.AspectCheckBox.Size = new System.Drawing.Size(50, 17);
            this.AspectCheckBox.TabIndex = 4;
            this.AspectCheckBox.Text = "Lock";
            this.AspectCheckBox.UseVisualStyleBackColor = true;
            this.AspectCheckBox.CheckedChanged += new System.EventHandler(this.AspectCheckBox_CheckedChanged);
            // 
            // RotateButton
            // 
            this.RotateButton.Location = new System.Drawing.Point(290, 4);
            this.RotateButton.Name = "RotateButton";
            this.RotateButton.Size = new System.Drawing.Size(57, 23);
            this.RotateButton.TabIndex = 3;
            this.RotateButton.Text = "Rotate";
            this.RotateButton.UseVisualStyleBackColor = true;
            this.RotateButton.Click += new System.EventHandler(this.RotateButton_Click);
            // 
            // MicrographOpenButton
            // 
            this.MicrographOpenButton.Location = new System.Drawing.Point(253, 4);
            this.MicrographOpenButton.Name = "MicrographOpenButton";
            this.MicrographOpenButton.Size = new System.Drawing.Size(33, 23);
            this.MicrographOpenButton.TabIndex = 2;
            this.MicrographOpenButton.Text = "...";
            this.MicrographOpenButton.UseVisualStyleBackColor = true;
            this.MicrographOpenButton.Click += new System.EventHandler(this.MicrographOpenButton_Click);
            // 
            // MicrographTextBox
            // 
            this.MicrographTextBox.Location = new System.Drawing.Point(36, 6);
            this.MicrographTextBox.Name = "MicrographTextBox";
            this.MicrographTextBox.Size = new System.Drawing.Size(212, 20);
            this.MicrographTextBox.TabIndex = 1;
            // 
            // MicrographLabel
            // 
            this.MicrographLabel.AutoSize = true;
            this.MicrographLabel.Location = new System.Drawing.Point(9, 8);
            this.MicrographLabel.Name = "MicrographLabel";
            this.MicrographLabel.Size = new System.Drawing.Size(23, 13);
            this.MicrographLabel.TabIndex = 0;
            this.MicrographLabel.Text = "File";
            // 
            // UpperPanel
            // 
            this.UpperPanel.Controls.Add(this.MicrographPictureBox);
            this.UpperPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UpperPanel.Location = new System.Drawing.Point(0, 0);
            this.UpperPanel.Name = "UpperPanel";
            this.UpperPanel.Size = new System.Drawing.Size(445, 235);
            this.UpperPanel.TabIndex = 17;
            // 
            // MicrographPictureBox
            // 
            this.MicrographPictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MicrographPictureBox.Location = new System.Drawing.Point(0, 0);
            this.MicrographPictureBox.Name = "MicrographPictureBox";
            this.MicrographPictureBox.Size = new System.Drawing.Size(445, 235);
            this.MicrographPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.MicrographPictureBox.TabIndex = 0;
            this.MicrographPictureBox.TabStop = false;
            // 
            // BaseNodeGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(229, 181);
            this.Name = "DisplayMicrographGui";
            this.Size = new System.Drawing.Size(445, 293);
            this.contentPanel.ResumeLayout(false);
            this.LowerPanel.ResumeLayout(false);
            this.LowerPanel.PerformLayout();
            this.UpperPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize) (this.MicrographPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Leaves logic null and builds no controls.
        /// </summary>
        public DisplayMicrographGui()
        {
        }

        public DisplayMicrographGui(ZenbeLor.Mobius.Logic.BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // The cast throws if the node logic is of another type.
            logic = (ZenbeLor.Mobius.Logic.DisplayMicrographNode)nodeLogic;
            InitializeComponent();
        }

        protected override void SetSettings_OnGuiThread()
        {
            UpdateMicrographFile(logic.settings.MicrographFile);
            // Load replaces the image with an unrotated one, so applying the stored count restores
            // the saved orientation; a count of 5 gives one quarter turn.
            RotateMicrograph(MicrographPictureBox, logic.settings.RotationCount);
            // Assigning Checked raises CheckedChanged when the value differs, so loading settings
            // also runs AspectCheckBox_CheckedChanged and fires a settings change.
            AspectCheckBox.Checked = logic.settings.AspectRatioLock;
        }

        protected override void UpdateDisplay_OnGuiThread()
        {
        }

        protected override void FlushModifications_OnGuiThread()
        {
        }

        private void MicrographOpenButton_Click(Object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Image Files(*.BMP;*.JPG;*.PNG;*TIFF)|*.BMP;*.JPG;*.PNG;*.TIFF|All files (*.*)|*.*";
            // On first use this starts in the protocol base directory, or the desktop when that is
            // empty; after that it starts in the folder of the last loaded file.
            if(String.IsNullOrEmpty(DisplayMicrographGui.PersistentOpenPath))
            {
                string baseDir = logic.ProtocolSettings.BaseDirectory;
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                DisplayMicrographGui.PersistentOpenPath = String.IsNullOrEmpty(baseDir) ? desktop : baseDir;
            }
            dialog.InitialDirectory = DisplayMicrographGui.PersistentOpenPath;
            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            dialog.DefaultExt = "jpg";
            dialog.Multiselect = false;
            dialog.ShowReadOnly = false;
            dialog.Title = "Open Micrograph";
            dialog.ValidateNames = true;
            dialog.RestoreDirectory = true;
            if(dialog.ShowDialog() == DialogResult.OK)
            {
                string filePath = dialog.FileName;
                dialog.Dispose();
                bool success = UpdateMicrographFile(filePath);
                if(success)
                {
                    // Settings change only after a successful load, and the rotation count goes
                    // back to 0 because the new image is unrotated.
                    lock(logic.ssLock) { logic.settings.MicrographFile = filePath; logic.settings.RotationCount = 0; }
                    FireSettingsChanged();
                }
            }
        }

        /// <summary>
        /// Returns false without a message for an empty or missing path. On a load exception it
        /// returns false after showing the exception text, and that box opens only after ssLock is
        /// released. On success it records the folder and shows the bare file name.
        /// </summary>
        private bool UpdateMicrographFile(string filePath)
        {
            string problem = null;
            lock(logic.ssLock)
            {
                if(String.IsNullOrEmpty(filePath)) { return false; }
                if(!File.Exists(filePath)) { return false; }
                try
                {
                    MicrographPictureBox.Load(filePath);
                    FileInfo finfo = new FileInfo(filePath);
                    DisplayMicrographGui.PersistentOpenPath = finfo.DirectoryName;
                    MicrographTextBox.Text = finfo.Name;
                    return true;
                }
                catch(Exception ex)
                {
                    problem = ex.Message;
                }
            }
            MessageBox.Show("Problem opening micrograph image: " + problem);
            return false;
        }

        private void RotateButton_Click(object sender, EventArgs e)
        {
            // Without an image nothing turns, so the stored count is not raised for nothing.
            if(MicrographPictureBox.Image == null) { return; }
            RotateMicrograph(MicrographPictureBox, 1);
            lock(logic.ssLock) { logic.settings.RotationCount += 1; }
            FireSettingsChanged();
        }

        private void RotateMicrograph(PictureBox micrographBox, int rotations)
        {
            // Four quarter turns are a full circle, so only the remainder matters: 6 becomes 2,
            // and 4 does nothing.
            rotations %= 4;
            if(rotations == 0) { return; }

            Image image = MicrographPictureBox.Image;
            if(image == null)
            {
                MessageBox.Show("There is no image to rotate - please load image file.");
                return;
            }

            for(int i = 0; i < rotations; ++i)
            {
                image.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
            }

            // RotateFlip changes the bitmap in place, so the image is assigned again for the box
            // to show the new orientation.
            MicrographPictureBox.Image = image;
        }

        private void AspectCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Zoom keeps the aspect ratio; StretchImage fills the box and may distort the image.
            if(AspectCheckBox.Checked)
            {
                MicrographPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            }
            else
            {
                MicrographPictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            }
            lock(logic.ssLock) { logic.settings.AspectRatioLock = AspectCheckBox.Checked; }
            FireSettingsChanged();
        }
    }
}
