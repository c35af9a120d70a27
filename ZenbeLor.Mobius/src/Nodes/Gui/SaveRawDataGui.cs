/*
 * Edits the storage settings of a SaveRawDataNode: a file name modifier, a format index, an enable
 * flag and an all-in-one-file flag. The constructor builds the controls and then calls
 * SetSettings, which copies the node's settings into them under the node's ssLock. Each control
 * handler writes its value back under that same lock and then calls FireSettingsChanged. The
 * filename box is the exception: it commits only on Return, on leaving the box, or on a flush, and
 * it rejects an invalid name by restoring the stored one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;
using ZenbeLor.Tools.Messaging;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class SaveRawDataGui : BaseNodeGui
    {
        private TextBox textBox1;
        private RadioButton OneChannelPerFileRadioButton;
        private RadioButton AllInOneRadioButton;
        private ComboBox FormatComboBox;
        private Label label1;
        private Label label2;
        private CheckBox enableStorageCheckBox;

        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.AllInOneRadioButton = new System.Windows.Forms.RadioButton();
            this.OneChannelPerFileRadioButton = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.FormatComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.enableStorageCheckBox = new System.Windows.Forms.CheckBox();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.enableStorageCheckBox);
            this.contentPanel.Controls.Add(this.OneChannelPerFileRadioButton);
            this.contentPanel.Controls.Add(this.label2);
            this.contentPanel.Controls.Add(this.FormatComboBox);
            this.contentPanel.Controls.Add(this.label1);
            this.contentPanel.Controls.Add(this.AllInOneRadioButton);
            this.contentPanel.Controls.Add(this.textBox1);
            this.contentPanel.Size = new System.Drawing.Size(204, 131);
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Window;
            this.textBox1.Location = new System.Drawing.Point(10, 22);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(183, 20);
            this.textBox1.TabIndex = 24;
            this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
            this.textBox1.Leave += new System.EventHandler(this.textBox1_Leave);
            // 
            // AllInOneRadioButton
            // 
            this.AllInOneRadioButton.AutoSize = true;
            this.AllInOneRadioButton.Checked = true;
            this.AllInOneRadioButton.Location = new System.Drawing.Point(10, 90);
            this.AllInOneRadioButton.Name = "AllInOneRadioButton";
            this.AllInOneRadioButton.Size = new System.Drawing.Size(130, 17);
            this.AllInOneRadioButton.TabIndex = 27;
            this.AllInOneRadioButton.TabStop = true;
            this.AllInOneRadioButton.Text = "All channels in one file";
            this.AllInOneRadioButton.UseVisualStyleBackColor = true;
            this.AllInOneRadioButton.Visible = false;
            this.AllInOneRadioButton.CheckedChanged += new System.EventHandler(this.AllInOneRadioButton_CheckedChanged);
            // 
            // OneChannelPerFileRadioButton
            // 
            this.OneChannelPerFileRadioButton.AutoSize = true;
            this.OneChannelPerFileRadioButton.Location = new System.Drawing.Point(10, 107);
            this.OneChannelPerFileRadioButton.Name = "OneChannelPerFileRadioButton";
            this.OneChannelPerFileRadioButton.Size = new System.Drawing.Size(120, 17);
            this.OneChannelPerFileRadioButton.TabIndex = 28;
            this.OneChannelPerFileRadioButton.Text = "One channel per file";
            this.OneChannelPerFileRadioButton.UseVisualStyleBackColor = true;
            this.OneChannelPerFileRadioButton.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 45);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(39, 13);
            this.label1.TabIndex = 29;
            this.label1.Text = "Format";
            // 
            // FormatComboBox
            // 
            this.FormatComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FormatComboBox.FormattingEnabled = true;
            this.FormatComboBox.Items.AddRange(new object[] {
            "Doubles",
            "Shorts",
            "ASCII"});
            this.FormatComboBox.Location = new System.Drawing.Point(10, 61);
            this.FormatComboBox.Name = "FormatComboBox";
            this.FormatComboBox.Size = new System.Drawing.Size(99, 21);
            this.FormatComboBox.TabIndex = 30;
            this.FormatComboBox.SelectedIndexChanged += new System.EventHandler(this.FormatComboBox_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 5);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 13);
            this.label2.TabIndex = 31;
            this.label2.Text = "Filename modifier";
            // 
            // enableStorageCheckBox
            // 
            this.enableStorageCheckBox.AutoSize = true;
            this.enableStorageCheckBox.Location = new System.Drawing.Point(125, 63);
            this.enableStorageCheckBox.Name = "enableStorageCheckBox";
            this.enableStorageCheckBox.Size = new System.Drawing.Size(59, 17);
            this.enableStorageCheckBox.TabIndex = 32;
            this.enableStorageCheckBox.Text = "Enable";
            this.enableStorageCheckBox.UseVisualStyleBackColor = true;
            this.enableStorageCheckBox.CheckedChanged += new System.EventHandler(this.enableStorageCheckBox_CheckedChanged);
            // 
            // SaveRawDataGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(204, 158);
            this.Name = "SaveRawDataGui";
            this.Size = new System.Drawing.Size(204, 158);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        protected override void EnableControls_OnGuiThread()
        {
            textBox1.Enabled = true;
            FormatComboBox.Enabled = true;
            AllInOneRadioButton.Enabled = true;
            OneChannelPerFileRadioButton.Enabled = true;
            enableStorageCheckBox.Enabled = true;            
        }

        protected override void DisableControls_OnGuiThread()
        {
            textBox1.Enabled = false;
            FormatComboBox.Enabled = false;
            AllInOneRadioButton.Enabled = false;
            OneChannelPerFileRadioButton.Enabled = false;
            enableStorageCheckBox.Enabled = false;
        }

        /// <summary>
        /// The node whose settings and ssLock every handler uses; it stays null after the
        /// parameterless constructor.
        /// </summary>
        private readonly SaveRawDataNode logic;

        public SaveRawDataGui()
        {
        }

        public SaveRawDataGui(BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // The cast throws InvalidCastException for any other node type; InitializeComponent
            // must run before SetSettings because the settings are written into the controls it
            // creates.
            this.logic = (SaveRawDataNode) nodeLogic;
            this.InitializeComponent();
            this.SetSettings();
        }

        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                textBox1.Text = logic.settings.Filename;
                // The index follows the item order Doubles, Shorts, ASCII, so a stored 1 shows
                // Shorts; a changed index raises the format handler on this thread, which
                // re-enters ssLock without blocking because Monitor locks are reentrant.
                FormatComboBox.SelectedIndex = logic.settings.Format;
                enableStorageCheckBox.Checked = logic.settings.StorageEnabled;
                // Only one button is set, because checking one radio button in the same container
                // clears the other.
                if (logic.settings.AllInOneFile)
                {
                    AllInOneRadioButton.Checked = true;
                }
                else
                {
                    OneChannelPerFileRadioButton.Checked = true;
                }
            }
        }

        private void FormatComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.Format = FormatComboBox.SelectedIndex;
            }
            // This runs after the lock is released, so listeners are not called while ssLock is
            // held.
            FireSettingsChanged();
        }

        private void AllInOneRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.AllInOneFile = AllInOneRadioButton.Checked;
            }
            FireSettingsChanged();
        }

        #region invalidfilename logic
        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Return commits the text exactly as leaving the box does.
                textBox1_Leave(this, EventArgs.Empty);
            }
        }
        private void textBox1_Leave(object sender, EventArgs e)
        {
            string newFilename = textBox1.Text;

            // An empty string passes this check, so clearing the box is accepted as a valid
            // modifier.
            if (!StringAids.IsValidFilenameOrEmptyString(newFilename))
            {
                lock (logic.ssLock)
                {
                    // Invalid text is discarded: the box shows the stored name again and no change
                    // is fired.
                    textBox1.Text = logic.settings.Filename;    //Restore the original!
                }
                return;
            }

            // The flag lets the notification run outside the lock and only when the name really
            // differs, so pressing Return twice on the same text fires once.
            bool haveChange = false;

            lock (logic.ssLock)
            {
                if (newFilename != logic.settings.Filename)
                {
                    logic.settings.Filename = newFilename;
                    haveChange = true;
                }
            }

            if (haveChange)
            {
                FireSettingsChanged();
            }
        }
        #endregion

        protected override void FlushModifications_OnGuiThread()
        {
            // This commits any text still pending in the filename box, which is the only control
            // that does not write on every change.
            textBox1_Leave(this, EventArgs.Empty);
        }

        private void enableStorageCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.StorageEnabled = enableStorageCheckBox.Checked;
            }
            FireSettingsChanged();
        }
    }
}
