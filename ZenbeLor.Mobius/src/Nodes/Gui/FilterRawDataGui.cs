/*
 * Edits a FilterRawDataNode's filter type and its numeric filter parameter. Every way of
 * committing the parameter goes through one method: a selection, Return, leaving the box, a flush,
 * or a change of type. That method parses the text, restores the stored value if parsing fails,
 * and clamps the value to a range chosen by the stored filter type. It then stores the value and
 * fires only if the value changed. Changing the type updates the parameter label, stores the type
 * and then re-checks the parameter, so the old value is clamped to the new type's range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZenbeLor.Mobius.Logic;
using ZenbeLor.Tools.Diagnostics;
using ZenbeLor.Tools.Messaging;

namespace ZenbeLor.Mobius.Nodes.Gui
{
    public class FilterRawDataGui : BaseNodeGui
    {
        private Label FilterParamLabel;
        private ComboBox FilterParamComboBox;
        private Label label2;
        private ComboBox FilterTypeComboBox;

        private void InitializeComponent()
        {
            this.FilterParamLabel = new System.Windows.Forms.Label();
            this.FilterParamComboBox = new System.Windows.Forms.ComboBox();
            this.FilterTypeComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.label2);
            this.contentPanel.Controls.Add(this.FilterTypeComboBox);
            this.contentPanel.Controls.Add(this.FilterParamComboBox);
            this.contentPanel.Controls.Add(this.FilterParamLabel);
            this.contentPanel.Size = new System.Drawing.Size(151, 112);
            // 
            // FilterParamLabel
            // 
            this.FilterParamLabel.AutoSize = true;
            this.FilterParamLabel.Location = new System.Drawing.Point(12, 62);
            this.FilterParamLabel.Name = "FilterParamLabel";
            this.FilterParamLabel.Size = new System.Drawing.Size(61, 13);
            this.FilterParamLabel.TabIndex = 0;
            this.FilterParamLabel.Text = "Filter param";
            // 
            // FilterParamComboBox
            // 
            this.FilterParamComboBox.FormattingEnabled = true;
            this.FilterParamComboBox.Items.AddRange(new object[] {
            "1",
            "5",
            "10",
            "20"});
            this.FilterParamComboBox.Location = new System.Drawing.Point(13, 80);
            this.FilterParamComboBox.Name = "FilterParamComboBox";
            this.FilterParamComboBox.Size = new System.Drawing.Size(127, 21);
            this.FilterParamComboBox.TabIndex = 1;
            this.FilterParamComboBox.SelectedIndexChanged += new System.EventHandler(this.FilterParamComboBox_SelectedIndexChanged);
            this.FilterParamComboBox.Leave += new System.EventHandler(this.FilterParamComboBox_Leave);
            this.FilterParamComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FilterParamComboBox_KeyDown);
            // 
            // FilterTypeComboBox
            // 
            this.FilterTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FilterTypeComboBox.FormattingEnabled = true;
            this.FilterTypeComboBox.Items.AddRange(new object[] {
            "DC remove",
            "Bessel highpass (2 pole)",
            "Bessel highpass (9 pole)",
            "Bessel lowpass (2 pole)",
            "Bessel lowpass (9 pole)",
            "Smoothing",
            "Down-sampling",
            "None"});
            this.FilterTypeComboBox.Location = new System.Drawing.Point(11, 30);
            this.FilterTypeComboBox.Name = "FilterTypeComboBox";
            this.FilterTypeComboBox.Size = new System.Drawing.Size(129, 21);
            this.FilterTypeComboBox.TabIndex = 2;
            this.FilterTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.FilterTypeComboBox_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 13);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Filter type";
            // 
            // FilterRawDataGui
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.MinimumSize = new System.Drawing.Size(151, 139);
            this.Name = "FilterRawDataGui";
            this.Size = new System.Drawing.Size(151, 139);
            this.contentPanel.ResumeLayout(false);
            this.contentPanel.PerformLayout();
            this.ResumeLayout(false);

        }


        /// <summary>
        /// The node whose settings and ssLock every handler uses; it stays null after the
        /// parameterless constructor.
        /// </summary>
        private readonly FilterRawDataNode logic;

        public FilterRawDataGui()
        {
        }

        public FilterRawDataGui(BaseNodeLogic nodeLogic)
            : base (nodeLogic)
        {
            // The cast throws InvalidCastException if the logic is not a FilterRawDataNode.
            this.logic = (FilterRawDataNode) nodeLogic;
            
            InitializeComponent();

            SetSettings();
        }
 
        protected override void SetSettings_OnGuiThread()
        {
            lock (logic.ssLock)
            {
                // Casting the enum to an index assumes the enum values match the list positions 0
                // to 7; a changed index runs the type handler, which stores the type again and
                // re-checks the parameter.
                FilterTypeComboBox.SelectedIndex = (int) logic.settings.FilterType;
                // Text is used rather than an index because the box is editable, so the value need
                // not be 1, 5, 10 or 20.
                FilterParamComboBox.Text = logic.settings.FilterParam.ToString();
            }
        }
        #region disable/enable controls
        protected override void EnableControls_OnGuiThread()
        {
            FilterTypeComboBox.Enabled = true;
            FilterParamComboBox.Enabled = true;
        }

        protected override void DisableControls_OnGuiThread()
        {
        }
        #endregion

        protected override void FlushModifications_OnGuiThread()
        {
            // Null arguments are fine here because the handler never reads sender or e.
            this.FilterParamComboBox_SelectedIndexChanged(this, null);
        }

        #region filter param logic
        private void FilterParamComboBox_Leave(object sender, EventArgs e)
        {
            this.FilterParamComboBox_SelectedIndexChanged(this, null);
        }
        private void FilterParamComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Other keys only edit the text; the value is committed only on Return.
            if (e.KeyCode != Keys.Return)
                return;
            this.FilterParamComboBox_SelectedIndexChanged(this, null);
        }

        private void FilterParamComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            double newParam;
            // Text that cannot be parsed, such as an empty box or letters, puts the stored value
            // back without clamping or firing a change.
            if (!Double.TryParse(this.FilterParamComboBox.Text, out newParam))
            {
                lock (logic.ssLock)
                {
                    FilterParamComboBox.Text = logic.settings.FilterParam.ToString();
                }
                return;
            }

            lock (logic.ssLock)
            {
                // The range comes from the stored type, not from the type box, so the type handler
                // must store the new type before calling here.
                FilterRawDataSettings.FilterTypeEnum curFiltType = logic.settings.FilterType;
                double min, max;
                if (curFiltType == FilterRawDataSettings.FilterTypeEnum.DC_Remove)
                {
                    min = 0.5;
                    max = 5000;
                }
                else if (curFiltType == FilterRawDataSettings.FilterTypeEnum.BesselHighPass2 ||
                         curFiltType == FilterRawDataSettings.FilterTypeEnum.BesselHighPass9)
                {
                    min = 0;
                    max = 10 * 1000;
                }
                else if (curFiltType == FilterRawDataSettings.FilterTypeEnum.BesselLowPass2 ||
                         curFiltType == FilterRawDataSettings.FilterTypeEnum.BesselLowPass9)
                {
                    min = 0;
                    max = 10 * 1000;
                }
                else if (curFiltType == FilterRawDataSettings.FilterTypeEnum.Smoothing)
                {
                    min = 0.1;
                    max = 200;
                }
                else if (curFiltType == FilterRawDataSettings.FilterTypeEnum.DownSampling)
                {
                    min = 0.004;
                    max = 20 * 1000;
                }
                else if (curFiltType == FilterRawDataSettings.FilterTypeEnum.None)
                {
                    min = 0;
                    max = 2000;
                }
                else
                {
                    // This throw is reached only for a FilterType value outside the members tested
                    // above.
                    throw PDebug.Ex(this, "Wrong filter type");
                }

                // Both bounds are inclusive; with Smoothing, an entry of 500 becomes 200 and an
                // entry of 0.05 becomes 0.1, in the box as well as in the stored value.
                if (newParam < min)
                {
                    this.FilterParamComboBox.Text = min.ToString();
                    newParam = min;
                }
                else if (newParam > max)
                {
                    this.FilterParamComboBox.Text = max.ToString();
                    newParam = max;
                }


                // The comparison is exact, so re-entering the same value fires nothing; here
                // FireSettingsChanged runs while ssLock is still held.
                if (newParam != logic.settings.FilterParam)
                {
                    logic.settings.FilterParam = newParam;
                    FireSettingsChanged();
                }
            }
        }
        #endregion filter param logic

        private void FilterTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Positions follow the list order: 0 DC remove, 1 to 4 the Bessel filters, 5
            // Smoothing, 6 Down-sampling, 7 None.
            int index = this.FilterTypeComboBox.SelectedIndex;
            if (index == 7 /*None*/)
            {
                this.FilterParamLabel.Visible = false;
                this.FilterParamComboBox.Visible = false;
            }
            else
            {
                this.FilterParamLabel.Visible = true;
                this.FilterParamComboBox.Visible = true;
            }

            // The label names the unit the parameter has for this type; for None the previous
            // label text is kept.
            if (index == 0)
                FilterParamLabel.Text = "Typical spike length (ms)";
            else if (index == 1 || index == 2 || index == 3 || index == 4)
                FilterParamLabel.Text = "Cutoff freq (Hz)";
            else if (index == 5)
                FilterParamLabel.Text = "Window size (ms)";
            else if (index == 6)
                FilterParamLabel.Text = "Sampling freq (Hz)";
            else if (index == 7)
                //ignore...
                ;
            else
                throw PDebug.Ex(this, "Invalid selected index" + index);

            lock (logic.ssLock)
            {
                // The type is stored before the parameter is re-checked below, because that check
                // takes its range from the stored type.
                logic.settings.FilterType = (FilterRawDataSettings.FilterTypeEnum)index;    
            }
            FireSettingsChanged();

            // This re-clamps the current value: switching from DC remove with 2000 to Smoothing
            // stores 200.
            FilterParamComboBox_SelectedIndexChanged(this, null);
        }
    }
}
