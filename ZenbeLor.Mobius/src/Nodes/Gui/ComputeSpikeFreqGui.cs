/*
 * Panel that picks how spike frequency is binned, either per trace or over a fixed window chosen
 * in seconds. The window is stored in the node settings in milliseconds. Each change asks the node
 * to reset its accumulated data and fires a settings change. SetSettings_OnGuiThread copies the
 * stored settings back into the controls.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class ComputeSpikeFreqGui : BaseNodeGui
    {
        private Logic.ComputeSpikeFreqNode logic;
        private System.Windows.Forms.ComboBox comboBoxBinningWindowSize;
        private RadioButton radioButtonTrace;
        private RadioButton radioButtonArbitrary;
        private Label label1;

        public ComputeSpikeFreqGui()
        {
        }

        #region ================--- CONSTRUCTORS ---========================================

        public ComputeSpikeFreqGui(Logic.BaseNodeLogic nodeLogic)
            : base(nodeLogic)
        {
            // The given logic must be this node type, or the cast throws.
            logic = (Logic.ComputeSpikeFreqNode)nodeLogic;
            InitializeComponent();
            // This default is overwritten by SetSettings when stored settings exist.
            comboBoxBinningWindowSize.Text = "1";
            SetSettings();
        }

        #endregion =============----------------------------------=========================

        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                // Milliseconds are converted to the seconds that the list shows, so 500 ms appears
                // as "0.5".
                comboBoxBinningWindowSize.Text = (logic.settings.BinningWindowSize_ms / 1000).ToString(System.Globalization.CultureInfo.InvariantCulture);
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
            comboBoxBinningWindowSize.Enabled = radioButtonArbitrary.Checked;
        }

        /// <summary>
        /// Both radio buttons use this handler, so a switch raises it twice. Each call reads
        /// radioButtonTrace.Checked, so the final state is what gets stored. The window list is
        /// only enabled in arbitrary mode. Every call requests a reset, because existing bins were
        /// built with the old mode.
        /// </summary>
        private void radioButtonArbitrary_CheckedChanged(object sender, EventArgs e)
        {
            lock (logic.ssLock)
                logic.settings.BinningByTrace = radioButtonTrace.Checked;
            comboBoxBinningWindowSize.Enabled = radioButtonArbitrary.Checked;
            logic.RequestReset();
            FireSettingsChanged();
        }

        private void comboBoxBinningWindowSize_SelectionChangeCommitted(object sender, EventArgs e)
        {
            double binningWindowSize_s = Double.NaN;
            // If parsing fails, the stored window is kept.
            bool success = Double.TryParse(Convert.ToString(comboBoxBinningWindowSize.SelectedItem), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out binningWindowSize_s);

            if (!success)
                return;

            // Seconds are stored as milliseconds, so picking "0.5" stores 500.
            lock (logic.ssLock)
                logic.settings.BinningWindowSize_ms = binningWindowSize_s * 1000;

            logic.RequestReset();
            FireSettingsChanged();
        }

        // initialize control objects etc
        // for displaying on canvas
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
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
            // ComputeSpikeFreqGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(175, 98);
            this.Name = "ComputeSpikeFreqGui";
            this.Size = new System.Drawing.Size(175, 98);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
