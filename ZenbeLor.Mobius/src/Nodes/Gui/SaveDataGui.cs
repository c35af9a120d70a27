/*
 * A small panel lets the user edit a filename modifier and switch data storage on or off for a
 * SaveDataNode. Settings are loaded from the node's settings under its ssLock. Edits are written
 * back under the same lock, and FireSettingsChanged is called after the lock is released. Text is
 * committed when the box loses focus, when Return is pressed, or when pending edits are flushed.
 * The checkbox commits on every change.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Math;
using ZenbeLor.Tools.Diagnostics;

namespace ZenbeLor.Mobius.Nodes.Gui
{
	/// <summary>
	/// Summary description for SaveDataGui.
	/// </summary>
	public class SaveDataGui : BaseNodeGui
	{

        #region Fields

        /// <summary>
        /// Node whose settings and ssLock this panel reads and writes; only the constructor that
        /// takes a node sets it.
        /// </summary>
        private ZenbeLor.Mobius.Logic.SaveDataNode logic;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.CheckBox enableStorageCheckBox;
        private System.Windows.Forms.Label label1;

        #endregion Fields

        #region Methods


        //stops the iteration/components from being misadjusted when disabled: disables the controls and returns the setting of the control//
        override protected void DisableControls_OnGuiThread()
        {
            textBox1.Enabled = false;
            enableStorageCheckBox.Enabled = false;
        }

        //restores the iterator/components to original component state prior to disabling: reenables the controls previously disabled//
        override protected void EnableControls_OnGuiThread()
        {
            textBox1.Enabled = true;
            enableStorageCheckBox.Enabled = true;
        }
        

        /// <summary>
        /// Constructor for the GUI
        /// </summary>
        /// <param name="nodeLogic"></param>
        public SaveDataGui(BaseNodeLogic nodeLogic) : base(nodeLogic)
        {
            // The cast throws InvalidCastException for any other node type. The controls must be
            // built before the settings are loaded into them.
            logic = (SaveDataNode) nodeLogic;
            InitializeComponent();
            // load the settings into the display
            SetSettings();
        }

        /// <summary>
        /// Builds no child controls and sets no logic.
        /// </summary>
        public SaveDataGui()
		{
		}


        /// <summary>
		/// Sets the settings on the GUI thread.
		/// </summary>
        override protected void SetSettings_OnGuiThread()
        {
            // Lock the settings structure when accessing read/write, but do not issue a Trigger or Invalidate in the code below.
            lock (logic.ssLock) {
                // Shows only the file-name part of the stored Filename, dropping any directory.
                textBox1.Text = Path.GetFileName(logic.settings.Filename);
                enableStorageCheckBox.Checked = logic.settings.StorageEnabled;
            }
        }




        private void textBox1_Leave(object sender, System.EventArgs e)
        {
            string fname = textBox1.Text;


            // Invalid text is replaced by the stored Filename and nothing is saved; empty text
            // counts as valid.
            if ( !StringAids.IsValidFilenameOrEmptyString(fname) ) {
                // no change here
                lock(logic.ssLock) { textBox1.Text = logic.settings.Filename; }  
                return;
            }

            bool changed = false;
            lock (logic.ssLock) {
                // Only a real change is stored and announced, so repeated Leave, Return or flush
                // calls with the same text fire nothing.
                if (fname != logic.settings.Filename) {
                    logic.settings.Filename = fname;
                    changed = true;
                }
            }
            // Fired after the lock is released, which keeps to the rule of no triggers while
            // ssLock is held.
            if (changed) {
                FireSettingsChanged();
            }

        }

        private void textBox1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Return commits the text at once through the same path as losing focus.
            if (e.KeyCode == Keys.Return) {
                textBox1_Leave(this, EventArgs.Empty);
            }
        }





        override protected void FlushModifications_OnGuiThread()
        {
            // Commits any pending edit, because the text is otherwise saved only on Leave or
            // Return.
            textBox1_Leave(this, System.EventArgs.Empty);
        }

        /// <summary>
        /// CheckedChanged also fires when SetSettings_OnGuiThread assigns a different Checked
        /// value, so loading settings can announce a change too. There is no equality check here.
        /// </summary>
        private void enableStorageCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            lock (logic.ssLock) {
                logic.settings.StorageEnabled = enableStorageCheckBox.Checked;
            }
            FireSettingsChanged();
        }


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
        #endregion Methods

	}
}
