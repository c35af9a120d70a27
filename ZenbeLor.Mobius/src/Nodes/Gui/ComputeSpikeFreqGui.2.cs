/*
 * Lets the user choose how spike frequency is binned: per trace, or over a fixed window chosen in
 * seconds and stored in milliseconds. Each change writes the setting under ssLock, asks the node
 * to reset and fires a settings change.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using ZenbeLor.Tools.Math;
using ZenbeLor.Tools.Diagnostics;


namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class ComputeSpikeFreqGui : BaseNodeGui
    {
        private ComboBox comboBoxBinningWindowSize;
        private RadioButton radioButtonTrace;
        private RadioButton radioButtonArbitrary;
        private Label label1;
        private ZenbeLor.Mobius.Logic.ComputeSpikeFreqNode logic;

        public ComputeSpikeFreqGui() { }

        public ComputeSpikeFreqGui(ZenbeLor.Mobius.Logic.BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            logic = (ZenbeLor.Mobius.Logic.ComputeSpikeFreqNode)nodeLogic;
            InitializeComponent();       
            // Placeholder text that the SetSettings call below replaces with the stored window.
            comboBoxBinningWindowSize.Text = "1";
            SetSettings();
        }

        protected override void SetSettings_OnGuiThread()
        {
            lock(logic.ssLock)
            {
                // Milliseconds are shown as seconds with invariant formatting, e.g. 500 shows as
                // "0.5".
                comboBoxBinningWindowSize.Text = (logic.settings.BinningWindowSize_ms / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture);
                radioButtonTrace.Checked = logic.settings.BinningByTrace;
            }
        }

        protected override void DisableControls_OnGuiThread()
        {
        }

        protected override void EnableControls_OnGuiThread()
        {
            radioButtonTrace.Enabled = true;
            radioButtonArbitrary.Enabled = true;
            // The window list is usable only while arbitrary mode is checked.
            comboBoxBinningWindowSize.Enabled = radioButtonArbitrary.Checked;
        }

        /// <summary>
        /// Both radio buttons share this handler, so a switch runs it twice; each run stores
        /// radioButtonTrace.Checked, leaving the final state, and each run requests a reset.
        /// </summary>
        void radioButtonArbitrary_CheckedChanged(object sender, EventArgs e)
        {
            lock(logic.ssLock)
            {
                logic.settings.BinningByTrace = radioButtonTrace.Checked;
            }
            comboBoxBinningWindowSize.Enabled = radioButtonArbitrary.Checked;
            logic.RequestReset();
            FireSettingsChanged();
        }

        void comboBoxBinningWindowSize_SelectionChangeCommitted(object sender, EventArgs e)
        {
            double ws = double.NaN;
            // Parses the selected item with invariant culture; if that fails, nothing is stored
            // and no reset is requested.
            bool isDouble = double.TryParse(Convert.ToString(comboBoxBinningWindowSize.SelectedItem), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ws);
            if(!isDouble) { return; }
            lock(logic.ssLock)
            {
                // Picking "2" stores 2000 ms.
                logic.settings.BinningWindowSize_ms = ws * 1000.0;
            }
            logic.RequestReset();
            FireSettingsChanged();
        }

        private void InitializeComponent()
        {
            this.comboBoxBinningWindowSize = new System.Windows.Forms.ComboBox();
            this.radioButtonArbitrary = new System.Windows.Forms.RadioButton();
            this.radioButtonTrace = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.label1);
            this.contentPanel.Controls.Add(this.radioButtonArbitrary);
            this.contentPanel.Controls.Add(this.radioButtonTrace);
            this.contentPanel.Controls.Add(this.comboBoxBinningWindowSize);
            this.contentPanel.Size = new System.Drawing.Size(175, 71);
            // 
            // comboBoxBinningWindowSize
            // 
            this.comboBoxBinningWindowSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxBinningWindowSize.FormattingEnabled = true;
            this.comboBoxBinningWindowSize.Items.AddRange(new object[] {
            "0.5",
            "1",
            "2",
            "3",
            "4",
            "5",
            "10",
            "20",
            "30",
            "40",
            "50",
            "60",
            "120",
            "180"});
            this.comboBoxBinningWindowSize.Location = new System.Drawing.Point(100, 45);
            this.comboBoxBinningWindowSize.Name = "comboBoxBinningWindowSize";
            this.comboBoxBinningWindowSize.Size = new System.Drawing.Size(63, 21);
            this.comboBoxBinningWindowSize.TabIndex = 18;
            this.comboBoxBinningWindowSize.SelectionChangeCommitted += new System.EventHandler(this.comboBoxBinningWindowSize_SelectionChangeCommitted);
            // 
            // radioButtonArbitrary
            // 
            this.radioButtonArbitrary.AutoSize = true;
            this.radioButtonArbitrary.Checked = true;
            this.radioButtonArbitrary.Location = new System.Drawing.Point(6, 46);
            this.radioButtonArbitrary.Name = "radioButtonArbitrary";
            this.radioButtonArbitrary.Size = new System.Drawing.Size(77, 17);
            this.radioButtonArbitrary.TabIndex = 24;
            this.radioButtonArbitrary.TabStop = true;
            this.radioButtonArbitrary.Text = "Arbitrary (s)";
            this.radioButtonArbitrary.UseVisualStyleBackColor = true;
            this.radioButtonArbitrary.CheckedChanged += new System.EventHandler(this.radioButtonArbitrary_CheckedChanged);
            // 
            // radioButtonTrace
            // 
            this.radioButtonTrace.AutoSize = true;
            this.radioButtonTrace.Location = new System.Drawing.Point(6, 27);
            this.radioButtonTrace.Name = "radioButtonTrace";
            this.radioButtonTrace.Size = new System.Drawing.Size(53, 17);
            this.radioButtonTrace.TabIndex = 23;
            this.radioButtonTrace.Text = "Trace";
            this.radioButtonTrace.UseVisualStyleBackColor = true;
            this.radioButtonTrace.CheckedChanged += new System.EventHandler(this.radioButtonArbitrary_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(102, 13);
            this.label1.TabIndex = 25;
            this.label1.Text = "Binning window size";
            // 
            // BaseNodeGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(175, 98);
            this.Name = "ComputeSpikeFreqGui";
            this.Size = new System.Drawing.Size(175, 98);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
