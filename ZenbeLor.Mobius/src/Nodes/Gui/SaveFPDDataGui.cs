/*
 * Lets the user set a save node's filename modifier and choose, with four check boxes, which
 * averaged result types are written. Controls are loaded from the node's settings under ssLock,
 * and each edit is written back under the same lock and followed by FireSettingsChanged. Text is
 * committed when the box is left, on Return, or on a flush; check boxes are committed at once.
 */
using System;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using System.IO;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Nodes.Gui
{
	/// <summary>
	/// Screen of the save_fpd_data node: file name modifier and one check box per FPD result file.
	/// </summary>
	public class SaveFPDDataGui : BaseNodeGui
	{
        /// <summary>
        /// Cast once from the base node logic so that settings and ssLock can be reached; a node of
        /// any other type makes the constructor throw InvalidCastException.
        /// </summary>
        private SaveFPDDataNode logic;
        private TextBox textBox1;
        private Label label1;
        private CheckBox beatAveCheckBox;
        private CheckBox firstPeakAveCheckBox;
        private CheckBox fpdAveCheckBox;
        private CheckBox cfpdAveCheckBox;

        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.beatAveCheckBox = new System.Windows.Forms.CheckBox();
            this.firstPeakAveCheckBox = new System.Windows.Forms.CheckBox();
            this.fpdAveCheckBox = new System.Windows.Forms.CheckBox();
            this.cfpdAveCheckBox = new System.Windows.Forms.CheckBox();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.label1);
            this.contentPanel.Controls.Add(this.textBox1);
            this.contentPanel.Controls.Add(this.beatAveCheckBox);
            this.contentPanel.Controls.Add(this.firstPeakAveCheckBox);
            this.contentPanel.Controls.Add(this.fpdAveCheckBox);
            this.contentPanel.Controls.Add(this.cfpdAveCheckBox);
            this.contentPanel.Size = new System.Drawing.Size(148, 134);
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
            // beatAveCheckBox
            // 
            this.beatAveCheckBox.AutoSize = true;
            this.beatAveCheckBox.Location = new System.Drawing.Point(6, 46);
            this.beatAveCheckBox.Name = "beatAveCheckBox";
            this.beatAveCheckBox.TabIndex = 25;
            this.beatAveCheckBox.Text = "Beat rate";
            this.beatAveCheckBox.UseVisualStyleBackColor = true;
            this.beatAveCheckBox.CheckedChanged += new System.EventHandler(this.fileTypeCheckBox_CheckedChanged);
            // 
            // firstPeakAveCheckBox
            // 
            this.firstPeakAveCheckBox.AutoSize = true;
            this.firstPeakAveCheckBox.Location = new System.Drawing.Point(6, 67);
            this.firstPeakAveCheckBox.Name = "firstPeakAveCheckBox";
            this.firstPeakAveCheckBox.TabIndex = 26;
            this.firstPeakAveCheckBox.Text = "First peak";
            this.firstPeakAveCheckBox.UseVisualStyleBackColor = true;
            this.firstPeakAveCheckBox.CheckedChanged += new System.EventHandler(this.fileTypeCheckBox_CheckedChanged);
            // 
            // fpdAveCheckBox
            // 
            this.fpdAveCheckBox.AutoSize = true;
            this.fpdAveCheckBox.Location = new System.Drawing.Point(6, 88);
            this.fpdAveCheckBox.Name = "fpdAveCheckBox";
            this.fpdAveCheckBox.TabIndex = 28;
            this.fpdAveCheckBox.Text = "FPD";
            this.fpdAveCheckBox.UseVisualStyleBackColor = true;
            this.fpdAveCheckBox.CheckedChanged += new System.EventHandler(this.fileTypeCheckBox_CheckedChanged);
            // 
            // cfpdAveCheckBox
            // 
            this.cfpdAveCheckBox.AutoSize = true;
            this.cfpdAveCheckBox.Location = new System.Drawing.Point(6, 109);
            this.cfpdAveCheckBox.Name = "cfpdAveCheckBox";
            this.cfpdAveCheckBox.TabIndex = 29;
            this.cfpdAveCheckBox.Text = "Corrected FPD";
            this.cfpdAveCheckBox.UseVisualStyleBackColor = true;
            this.cfpdAveCheckBox.CheckedChanged += new System.EventHandler(this.fileTypeCheckBox_CheckedChanged);
            // 
            // SaveFPDDataGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(148, 161);
            this.Name = "SaveFPDDataGui";
            this.Size = new System.Drawing.Size(148, 161);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        protected override void EnableControls_OnGuiThread()
        {
            this.textBox1.Enabled = true;
            this.beatAveCheckBox.Enabled = true;
            this.firstPeakAveCheckBox.Enabled = true;
            this.fpdAveCheckBox.Enabled = true;
            this.cfpdAveCheckBox.Enabled = true;
        }

        protected override void DisableControls_OnGuiThread()
        {
            this.textBox1.Enabled = false;
            this.beatAveCheckBox.Enabled = false;
            this.firstPeakAveCheckBox.Enabled = false;
            this.fpdAveCheckBox.Enabled = false;
            this.cfpdAveCheckBox.Enabled = false;
        }

		public SaveFPDDataGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            this.logic = (SaveFPDDataNode)nodeLogic;
            InitializeComponent();
            this.SetSettings();
        }

		protected override void SetSettings_OnGuiThread()
		{
			// Setting Checked here raises fileTypeCheckBox_CheckedChanged when the value differs,
			// and that handler locks ssLock again; Monitor locks are re-entrant on the same
			// thread, so this does not block.
			lock (this.logic.ssLock)
			{
				FPDStorageFileTypes types = this.logic.settings.EnabledFileTypes;
				this.textBox1.Text = Path.GetFileName(this.logic.settings.Filename);
				this.beatAveCheckBox.Checked = types.BeatAve;
				this.firstPeakAveCheckBox.Checked = types.FirstPeakAve;
				this.fpdAveCheckBox.Checked = types.FPDAve;
				this.cfpdAveCheckBox.Checked = types.CFPDAve;
			}
		}

        private void textBox1_Leave(object sender, EventArgs e)
        {
			string s = this.textBox1.Text;

            // Invalid text is dropped and the stored value is put back, so settings only receive a
            // valid name or an empty string.
            if (!StringAids.IsValidFilenameOrEmptyString(s)) // allow empty string
			{
				lock (this.logic.ssLock)
					this.textBox1.Text = this.logic.settings.Filename;
				return;
			}

			bool somethingChanged = false;
			lock (this.logic.ssLock)
			{
				if (s != this.logic.settings.Filename)
				{
					this.logic.settings.Filename = s;
					somethingChanged = true;
				}
			}
			// Listeners are notified after the lock is released, and only when the stored value
			// actually changed.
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

        private void fileTypeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The struct is rebuilt from all four boxes rather than only the one that changed,
            // because C# requires every field of this uninitialised local to be assigned before it
            // can be stored.
            FPDStorageFileTypes types;
            types.BeatAve = this.beatAveCheckBox.Checked;
            types.FirstPeakAve = this.firstPeakAveCheckBox.Checked;
            types.FPDAve = this.fpdAveCheckBox.Checked;
            types.CFPDAve = this.cfpdAveCheckBox.Checked;
            lock (this.logic.ssLock)
            {
                this.logic.settings.EnabledFileTypes = types;
            }
            this.FireSettingsChanged();
        }
	}
}
