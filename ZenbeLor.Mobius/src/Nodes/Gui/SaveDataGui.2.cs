/*
 * A WinForms panel that edits a SaveDataNode's filename modifier and storage-enabled flag.
 * Settings are read and written under the node's ssLock, and FireSettingsChanged is raised after
 * the lock is released. Typed text is committed when focus leaves the box, when Return is pressed
 * or when the base class asks for pending edits to be flushed.
 */
using System;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using System.IO;
using System.Drawing;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Nodes.Gui
{
	public class SaveDataGui : BaseNodeGui
	{
        private SaveDataNode logic;
        private TextBox textBox1;
        private CheckBox enableStorageCheckBox;
        private Label label1;

        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.enableStorageCheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.label1);
            this.contentPanel.Controls.Add(this.textBox1);
            this.contentPanel.Controls.Add(this.enableStorageCheckBox);
            this.contentPanel.Size = new System.Drawing.Size(148, 66);
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Window;
            this.textBox1.Location = new System.Drawing.Point(6, 21);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(129, 20);
            this.textBox1.TabIndex = 24;
            this.textBox1.Leave += new System.EventHandler(this.textBox1_Leave);
            this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
            // 
            // enableStorageCheckBox
            // 
            this.enableStorageCheckBox.AutoSize = true;
            this.enableStorageCheckBox.Location = new System.Drawing.Point(6, 46);
            this.enableStorageCheckBox.Name = "enableStorageCheckBox";
            this.enableStorageCheckBox.Size = new System.Drawing.Size(59, 17);
            this.enableStorageCheckBox.TabIndex = 26;
            this.enableStorageCheckBox.Text = "Enable";
            this.enableStorageCheckBox.UseVisualStyleBackColor = true;
            this.enableStorageCheckBox.CheckedChanged += new System.EventHandler(this.enableStorageCheckBox_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 4);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 13);
            this.label1.TabIndex = 27;
            this.label1.Text = "Filename modifier";
            // 
            // SaveDataGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(148, 93);
            this.Name = "SaveDataGui";
            this.Size = new System.Drawing.Size(148, 93);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        protected override void EnableControls_OnGuiThread()
        {
            this.textBox1.Enabled = true;
            this.enableStorageCheckBox.Enabled = true;
        }

        protected override void DisableControls_OnGuiThread()
        {
            this.textBox1.Enabled = false;
            this.enableStorageCheckBox.Enabled = false;
        }

		public SaveDataGui()
		{
		}

		public SaveDataGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // logic must be set before SetSettings runs, because SetSettings reads the node's
            // settings.
            this.logic = (SaveDataNode)nodeLogic;
            InitializeComponent();
            this.SetSettings();
        }

		protected override void SetSettings_OnGuiThread()
		{
			lock (this.logic.ssLock)
			{
				// Only the name part of the stored path is shown.
				this.textBox1.Text = Path.GetFileName(this.logic.settings.Filename);
				this.enableStorageCheckBox.Checked = this.logic.settings.StorageEnabled;
			}
		}

        private void textBox1_Leave(object sender, EventArgs e)
        {
			string s = this.textBox1.Text;
			
            // Invalid text is replaced by the stored Filename and nothing is committed.
            if (!StringAids.IsValidFilenameOrEmptyString(s)) // allow empty string
			{
				lock (this.logic.ssLock)
					this.textBox1.Text = this.logic.settings.Filename;
				return;
			}

			bool somethingChanged = false;
			lock (this.logic.ssLock)
			{
				// The settings-changed event fires only when the text differs from the stored
				// Filename.
				if (s != this.logic.settings.Filename)
				{
					this.logic.settings.Filename = s;
					somethingChanged = true;
				}
			}
			if (somethingChanged)
				this.FireSettingsChanged();
        }

        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                this.textBox1_Leave(this, EventArgs.Empty);
        }

        protected override void FlushModifications_OnGuiThread()
        {
            this.textBox1_Leave(this, EventArgs.Empty);
        }

        private void enableStorageCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (this.logic.ssLock)
            {
                this.logic.settings.StorageEnabled = this.enableStorageCheckBox.Checked;
            }
            // Fires on every toggle, whereas the filename fires only when it changes.
            this.FireSettingsChanged();
        }

    

	}
}
