/*
 * Edits a SaveSpikeDataNode's settings: the filename, whether storage is on, time stamps only or
 * time stamps plus spikes, and a downsampling factor from 1 to 25. SetSettings_OnGuiThread copies
 * the settings into the controls while holding the node's ssLock. Each event handler writes its
 * control's value back under the same lock and then calls FireSettingsChanged outside it. The
 * filename is committed only when the text box loses focus, when Return is pressed, or when the
 * base class flushes modifications.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using NationalInstruments.UI;
using NationalInstruments.UI.WindowsForms;

using NationalInstruments.Analysis;
using NationalInstruments.Analysis.Dsp.Filters;


using ZenbeLor.Mobius.Logic;
using ZenbeLor.Mobius.Logic.Tools;

namespace ZenbeLor.Mobius.Nodes.Gui
{
	/// <summary>
	/// GUI for Save Spike Data Node
	/// </summary>
	public class SaveSpikeDataGui : BaseNodeGui
    {
        #region Instance Fields
        /// <summary>
        /// The node logic passed to the constructor; its ssLock guards every read and write of its
        /// settings from this panel.
        /// </summary>
        private ZenbeLor.Mobius.Logic.SaveSpikeDataNode  logic;
        #endregion

        #region WinForms Designer Fields
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.CheckBox enableStorageCheckBox;
        private System.Windows.Forms.Label FilenameLabel;
        private System.Windows.Forms.GroupBox DataTypeGroupBox;
        private System.Windows.Forms.RadioButton TimeStampsAndSpikesRadioButton;
        private System.Windows.Forms.RadioButton TimeStampsOnlyRadioButton;
        private System.Windows.Forms.ComboBox DownSampleComboBox;
        private System.Windows.Forms.Label OneOverLabel;
        private System.Windows.Forms.Label DownSampleLabel;
        private System.Windows.Forms.Label SpikeLabel;
        #endregion

        #region BaseNodeGui override
        protected override void EnableControls_OnGuiThread()
        {
            textBox1.Enabled = true;
            enableStorageCheckBox.Enabled = true;
        }

        /// <summary>
        /// Only the filename box and the storage checkbox are toggled; the data-type radio buttons
        /// and the downsampling box keep their state.
        /// </summary>
        protected override void DisableControls_OnGuiThread()
        {
            textBox1.Enabled = false;
            enableStorageCheckBox.Enabled = false;
        }
        #endregion

        #region Construction
        /// <summary>
        /// Builds no controls and leaves logic null, so no handler or settings method can run on
        /// this instance.
        /// </summary>
        public SaveSpikeDataGui()
		{
		}

        public SaveSpikeDataGui(BaseNodeLogic nodeLogic): base(nodeLogic) 
        {
            // Throws InvalidCastException if nodeLogic is not a SaveSpikeDataNode.
            logic = (ZenbeLor.Mobius.Logic.SaveSpikeDataNode)nodeLogic;

            InitializeComponent();
            // Must follow InitializeComponent, because it writes into the controls created there.
            SetSettings();
        }
        #endregion

        #region BaseNodeGui override
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                textBox1.Text = Path.GetFileName(logic.settings.Filename);
                enableStorageCheckBox.Checked = logic.settings.StorageEnabled;
                // Setting Checked can raise the radio buttons' CheckedChanged handlers here; they
                // take ssLock again, which succeeds because C# locks are reentrant on the same
                // thread.
                TimeStampsOnlyRadioButton.Checked = logic.settings.TimeStampsOnly;
                TimeStampsAndSpikesRadioButton.Checked = !logic.settings.TimeStampsOnly;
                DownSampleComboBox.Text = logic.settings.DownSampleRate.ToString();
            }
        }
        #endregion

        #region Event Handling
        private void textBox1_Leave(object sender, System.EventArgs e)
        {
            string newFilename = textBox1.Text;
            // An invalid name is reverted to the stored value and no change is signalled.
            if (!StringAids.IsValidFilenameOrEmptyString(newFilename))
            {
                lock (logic.ssLock)
                {
                    textBox1.Text = logic.settings.Filename;
                }
                return;
            }

            // The flag moves the notification outside the lock and skips it when nothing changed,
            // so leaving the box with its text unchanged fires nothing.
            bool fireSettingsChanged = false;
            lock (logic.ssLock)
            {
                if (newFilename != logic.settings.Filename)
                {
                    logic.settings.Filename = newFilename;
                    fireSettingsChanged = true;
                }
            }

            if (fireSettingsChanged)
            {
                FireSettingsChanged();
            }
        }

        private void textBox1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Return commits the name without moving focus.
                textBox1_Leave(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Commits text still pending in the filename box.
        /// </summary>
        protected override void FlushModifications_OnGuiThread()
        {
            textBox1_Leave(this, EventArgs.Empty);
        }

        private void enableStorageCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.StorageEnabled = enableStorageCheckBox.Checked;
            }

            FireSettingsChanged();
        }

        /// <summary>
        /// Switching the data type raises both radio handlers, so FireSettingsChanged runs twice,
        /// and both writes store the same TimeStampsOnly value.
        /// </summary>
        private void TimeStampsOnlyRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.TimeStampsOnly = TimeStampsOnlyRadioButton.Checked;
            }

            FireSettingsChanged();
        }

        private void TimeStampsAndSpikesRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                logic.settings.TimeStampsOnly = !TimeStampsAndSpikesRadioButton.Checked;
            }

            FireSettingsChanged();
        }

        private void DownSampleComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
            {
                // Fires on a list selection, so Text holds one of the items "1" to "25", for
                // example "4" gives DownSampleRate 4.
                logic.settings.DownSampleRate = Convert.ToInt32(DownSampleComboBox.Text);
            }

            FireSettingsChanged();
        }
        #endregion

        #region Designer Created Code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.enableStorageCheckBox = new System.Windows.Forms.CheckBox();
            this.FilenameLabel = new System.Windows.Forms.Label();
            this.DataTypeGroupBox = new System.Windows.Forms.GroupBox();
            this.TimeStampsAndSpikesRadioButton = new System.Windows.Forms.RadioButton();
            this.TimeStampsOnlyRadioButton = new System.Windows.Forms.RadioButton();
            this.OneOverLabel = new System.Windows.Forms.Label();
            this.DownSampleComboBox = new System.Windows.Forms.ComboBox();
            this.DownSampleLabel = new System.Windows.Forms.Label();
            this.SpikeLabel = new System.Windows.Forms.Label();
            this.contentPanel.SuspendLayout();
            this.DataTypeGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.SpikeLabel);
            this.contentPanel.Controls.Add(this.DownSampleLabel);
            this.contentPanel.Controls.Add(this.DownSampleComboBox);
            this.contentPanel.Controls.Add(this.OneOverLabel);
            this.contentPanel.Controls.Add(this.DataTypeGroupBox);
            this.contentPanel.Controls.Add(this.FilenameLabel);
            this.contentPanel.Controls.Add(this.textBox1);
            this.contentPanel.Controls.Add(this.enableStorageCheckBox);
            this.contentPanel.Size = new System.Drawing.Size(376, 76);
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Window;
            this.textBox1.Location = new System.Drawing.Point(10, 25);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(104, 20);
            this.textBox1.TabIndex = 24;
            this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
            this.textBox1.Leave += new System.EventHandler(this.textBox1_Leave);
            // 
            // enableStorageCheckBox
            // 
            this.enableStorageCheckBox.AutoSize = true;
            this.enableStorageCheckBox.Location = new System.Drawing.Point(10, 50);
            this.enableStorageCheckBox.Name = "enableStorageCheckBox";
            this.enableStorageCheckBox.Size = new System.Drawing.Size(97, 17);
            this.enableStorageCheckBox.TabIndex = 26;
            this.enableStorageCheckBox.Text = "Enable storage";
            this.enableStorageCheckBox.UseVisualStyleBackColor = true;
            this.enableStorageCheckBox.CheckedChanged += new System.EventHandler(this.enableStorageCheckBox_CheckedChanged);
            // 
            // FilenameLabel
            // 
            this.FilenameLabel.AutoSize = true;
            this.FilenameLabel.Location = new System.Drawing.Point(7, 7);
            this.FilenameLabel.Name = "FilenameLabel";
            this.FilenameLabel.Size = new System.Drawing.Size(88, 13);
            this.FilenameLabel.TabIndex = 27;
            this.FilenameLabel.Text = "Filename modifier";
            // 
            // DataTypeGroupBox
            // 
            this.DataTypeGroupBox.Controls.Add(this.TimeStampsAndSpikesRadioButton);
            this.DataTypeGroupBox.Controls.Add(this.TimeStampsOnlyRadioButton);
            this.DataTypeGroupBox.Location = new System.Drawing.Point(123, 6);
            this.DataTypeGroupBox.Name = "DataTypeGroupBox";
            this.DataTypeGroupBox.Size = new System.Drawing.Size(157, 62);
            this.DataTypeGroupBox.TabIndex = 28;
            this.DataTypeGroupBox.TabStop = false;
            this.DataTypeGroupBox.Text = "Data type";
            // 
            // TimeStampsAndSpikesRadioButton
            // 
            this.TimeStampsAndSpikesRadioButton.AutoSize = true;
            this.TimeStampsAndSpikesRadioButton.Checked = true;
            this.TimeStampsAndSpikesRadioButton.Location = new System.Drawing.Point(15, 39);
            this.TimeStampsAndSpikesRadioButton.Name = "TimeStampsAndSpikesRadioButton";
            this.TimeStampsAndSpikesRadioButton.Size = new System.Drawing.Size(126, 17);
            this.TimeStampsAndSpikesRadioButton.TabIndex = 1;
            this.TimeStampsAndSpikesRadioButton.TabStop = true;
            this.TimeStampsAndSpikesRadioButton.Text = "Time stamps + spikes";
            this.TimeStampsAndSpikesRadioButton.UseVisualStyleBackColor = true;
            this.TimeStampsAndSpikesRadioButton.CheckedChanged += new System.EventHandler(this.TimeStampsAndSpikesRadioButton_CheckedChanged);
            // 
            // TimeStampsOnlyRadioButton
            // 
            this.TimeStampsOnlyRadioButton.AutoSize = true;
            this.TimeStampsOnlyRadioButton.Location = new System.Drawing.Point(15, 17);
            this.TimeStampsOnlyRadioButton.Name = "TimeStampsOnlyRadioButton";
            this.TimeStampsOnlyRadioButton.Size = new System.Drawing.Size(106, 17);
            this.TimeStampsOnlyRadioButton.TabIndex = 0;
            this.TimeStampsOnlyRadioButton.Text = "Time stamps only";
            this.TimeStampsOnlyRadioButton.UseVisualStyleBackColor = true;
            this.TimeStampsOnlyRadioButton.CheckedChanged += new System.EventHandler(this.TimeStampsOnlyRadioButton_CheckedChanged);
            // 
            // OneOverLabel
            // 
            this.OneOverLabel.AutoSize = true;
            this.OneOverLabel.Location = new System.Drawing.Point(289, 52);
            this.OneOverLabel.Name = "OneOverLabel";
            this.OneOverLabel.Size = new System.Drawing.Size(24, 13);
            this.OneOverLabel.TabIndex = 29;
            this.OneOverLabel.Text = "1 / ";
            // 
            // DownSampleComboBox
            // 
            this.DownSampleComboBox.FormattingEnabled = true;
            this.DownSampleComboBox.Items.AddRange(new object[] {
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10",
            "11",
            "12",
            "13",
            "14",
            "15",
            "16",
            "17",
            "18",
            "19",
            "20",
            "21",
            "22",
            "23",
            "24",
            "25"});
            this.DownSampleComboBox.Location = new System.Drawing.Point(316, 48);
            this.DownSampleComboBox.Name = "DownSampleComboBox";
            this.DownSampleComboBox.Size = new System.Drawing.Size(44, 21);
            this.DownSampleComboBox.TabIndex = 30;
            this.DownSampleComboBox.SelectedIndexChanged += new System.EventHandler(this.DownSampleComboBox_SelectedIndexChanged);
            // 
            // DownSampleLabel
            // 
            this.DownSampleLabel.AutoSize = true;
            this.DownSampleLabel.Location = new System.Drawing.Point(291, 29);
            this.DownSampleLabel.Name = "DownSampleLabel";
            this.DownSampleLabel.Size = new System.Drawing.Size(76, 13);
            this.DownSampleLabel.TabIndex = 31;
            this.DownSampleLabel.Text = "Downsampling";
            // 
            // SpikeLabel
            // 
            this.SpikeLabel.AutoSize = true;
            this.SpikeLabel.Location = new System.Drawing.Point(291, 13);
            this.SpikeLabel.Name = "SpikeLabel";
            this.SpikeLabel.Size = new System.Drawing.Size(34, 13);
            this.SpikeLabel.TabIndex = 32;
            this.SpikeLabel.Text = "Spike";
            // 
            // SaveSpikeDataGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(376, 103);
            this.Name = "SaveSpikeDataGui";
            this.Size = new System.Drawing.Size(376, 103);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.DataTypeGroupBox.ResumeLayout(false);
            this.DataTypeGroupBox.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
